/*
 * Shows the current owner's units in a grid sorted by unit_name and offers add, edit and delete
 * depending on the IsAdmin, UnitAdd, UnitEdit and UnitDelete flags of the logged-in user. The
 * select adds literal has_right_edit and has_right_delete columns to every row so the grid can
 * read the user's rights per row. Add and edit run UnitSetupWindow modally.
 * MyClass.gVar.NeedRefreshUnit_Unit is cleared before the dialog and checked after it to decide
 * whether to reload. Deleting first checks whether the unit is in use, then asks for confirmation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;

namespace seltalor.Settings
{
    /// <summary>
    /// UnitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UnitWindow : Window
    {
        /// <summary>
        /// The key here is unit_id, not row_id; both fields follow the grid selection and reset to
        /// null when it is empty.
        /// </summary>
        string mstrID = null;
        string mstrName = null;

        public UnitWindow()
        {
            try
            {
                InitializeComponent();

                // Data is loaded first and rights applied second; each step reports its own
                // failure and the other still runs.
                LoadDataFromDB();

                Permission();
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        #region "权限"

        /// <summary>
        /// 用户权限
        /// </summary>
        void Permission()
        {
            // The add icon uses Hidden, which keeps its space in the layout. Column 0 collapses
            // only when admin, edit and delete are all 0; any one of them set to 1 keeps it.
            try
            {
                //新增
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.UnitAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Hidden;
                }

                //编辑 删除
                if (MyClass.gVar.gUser.IsAdmin == 0 && MyClass.gVar.gUser.UnitEdit == 0 && MyClass.gVar.gUser.UnitDelete == 0)
                {
                    grd.Columns[0].Visibility = Visibility.Collapsed;
                }
                else
                {
                    grd.Columns[0].Visibility = Visibility.Visible;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        #endregion

        #region  "数据处理"

        /// <summary>
        /// 装载数据
        /// </summary>
        void LoadDataFromDB()
        {
            try
            {
                MyClass.MysqlClass.CloseCnn();

                string strSQL;
                DataSet ds = new DataSet();

                // With IsAdmin 1 both literals are 1 whatever UnitEdit and UnitDelete hold; with
                // all three 0 each row gets 0,0 and the statement ends "from unit  where
                // owner_id=@owner_id order by unit_name asc".
                strSQL = "select *";

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.UnitEdit == 1)
                {
                    strSQL = strSQL + ",1 as " + "has_right_edit ";
                }
                else
                {
                    strSQL = strSQL + ",0 as " + "has_right_edit ";
                }

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.UnitDelete == 1)
                {
                    strSQL = strSQL + ",1 as " + "has_right_delete ";
                }
                else
                {
                    strSQL = strSQL + ",0 as " + "has_right_delete ";
                }

                strSQL = strSQL + " from unit " + " where " + "owner_id=@owner_id";
                strSQL += " order by " + "unit_name asc";
                MySqlDataAdapter mda = new MySqlDataAdapter(new MySqlCommand(strSQL, MyClass.MysqlClass.Connection));
                mda.SelectCommand.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                mda.SelectCommand.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                // The single table filled into the new DataSet is the one read as Tables[0].
                mda.Fill(ds, "ds");

                grd.ItemsSource = ds.Tables[0].DefaultView;
                txtTotal.Text = ds.Tables[0].Rows.Count.ToString();

                // Reset after each successful reload; a failed load leaves the flag and the
                // previous rows in place.
                MyClass.gVar.NeedRefreshUnit_Unit = false;
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 显示编辑窗口
        /// </summary>
        void ShowEdit(string strID)
        {
            // The flag is cleared up front so that only a save done inside the dialog can set it
            // and trigger a reload.
            MyClass.gVar.NeedRefreshUnit_Unit = false;
            try
            {
                UnitSetupWindow uw = new UnitSetupWindow() { Owner = Window.GetWindow(this) };
                uw.ReceiveData(MyClass.gConst.OP_TYPE_EDIT, strID);
                // The call is modal, so the code after this line runs only once the setup window
                // has closed.
                uw.ShowDialog();

                if (MyClass.gVar.NeedRefreshUnit_Unit)
                {
                    LoadDataFromDB();
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }
       private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The unit id is read from the Tag of the clicked image.
            string strID = (sender as Image).Tag.ToString();
            ShowEdit(strID);
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MyClass.MysqlClass.CloseCnn();

                string strID = (sender as Image).Tag.ToString();

                // Units that sysFun reports as in use are kept, and a message is shown instead of
                // the confirmation.
                if (MyClass.sysFun.IsUsedUnit(strID))
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30060"));
                    return;
                }

                if (System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // After DeleteUnit reports success the grid is reloaded and then the success
                    // text is shown; a false result shows nothing.
                    if (MyClass.DeleteClass.DeleteUnit(strID))
                    {
                        LoadDataFromDB();
                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 是否有修改权限
        /// </summary>
        bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            bool blnRealValue = false;

            try
            {
                // Depends only on IsAdmin and UnitEdit; the parameters play no part in the result.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.UnitEdit == 1)
                {
                    blnRealValue = true;
                }
                else
                {
                    blnRealValue = false;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnRealValue;
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens without a current selection, since mstrID is only set by
                // grd_SelectionChanged.
                if (mstrID == null)
                {
                    return;
                }

                // Only admins or users with UnitEdit can open the editor this way; delete rights
                // alone do not allow it.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.UnitEdit == 1)
                {
                    ShowEdit(mstrID);
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }              

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView myDataRowView = (DataRowView)grd.SelectedItem;
                    // This list reads unit_id and unit_name, where the payment terms list reads
                    // row_id and note.
                    mstrID = myDataRowView.Row["unit_id"].ToString();
                    mstrName = myDataRowView.Row["unit_name"].ToString();
                }
                else
                {
                    mstrID = null;
                    mstrName = null;
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            MyClass.sysFun.CopyGridCell(e, grd);
        }
        #endregion

       
        //添加按钮事件
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Follows the ShowEdit sequence in add mode with a null id; errors here are not caught
            // locally.
            MyClass.gVar.NeedRefreshUnit_Unit = false;
            UnitSetupWindow uw = new UnitSetupWindow() { Owner = Window.GetWindow(this) };
            uw.ReceiveData(MyClass.gConst.OP_TYPE_ADD, null);
            uw.ShowDialog();

            if (MyClass.gVar.NeedRefreshUnit_Unit)
            {
                LoadDataFromDB();
            }
        }

    }
}
