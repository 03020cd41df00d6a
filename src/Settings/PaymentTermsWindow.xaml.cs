/*
 * Lists the current owner's payment terms in a grid sorted by note and lets the user add, edit or
 * delete them according to the flags on MyClass.gVar.gUser. Each row carries two literal columns,
 * has_right_edit and has_right_delete, computed from those flags when the query is built. Add and
 * edit open a modal setup window after clearing the global NeedRefreshPaymentTerms_PaymentTerms
 * flag. The grid is reloaded only if that flag is true once the dialog closes. Deletion is refused
 * for terms reported as in use, needs a Yes confirmation, and reloads the grid on success.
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
    /// PaymentTermsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PaymentTermsWindow : Window
    {
        /// <summary>
        /// row_id and note of the selected grid row, kept by grd_SelectionChanged; both are null
        /// when nothing is selected.
        /// </summary>
        string mstrID = null;
        string mstrName = null;
        public PaymentTermsWindow()
        {
            try
            {
                InitializeComponent();

                // Data is loaded before Permission runs; each catches its own errors, so a failed
                // load still lets the permission settings apply.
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
            // imgAdd is set to Hidden, not Collapsed, so it keeps its layout space. The first grid
            // column is removed only when the user is not admin and has neither edit nor delete
            // rights; for example admin 0, edit 0, delete 1 keeps it visible.
            try
            {
                //新增
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.PaymentTermsAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Hidden;
                }

                //编辑 删除
                if (MyClass.gVar.gUser.IsAdmin == 0 && MyClass.gVar.gUser.PaymentTermsEdit == 0 && MyClass.gVar.gUser.PaymentTermsDelete == 0)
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

                // Example: a non-admin with edit 1 and delete 0 gets "select *,1 as has_right_edit
                // ,0 as has_right_delete  from payment_terms  where owner_id=@owner_id order by
                // note asc"; the flags are literals, so every row gets the same values.
                strSQL = "select *";

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.PaymentTermsEdit == 1)
                {
                    strSQL = strSQL + ",1 as " + "has_right_edit ";
                }
                else
                {
                    strSQL = strSQL + ",0 as " + "has_right_edit ";
                }

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.PaymentTermsDelete == 1)
                {
                    strSQL = strSQL + ",1 as " + "has_right_delete ";
                }
                else
                {
                    strSQL = strSQL + ",0 as " + "has_right_delete ";
                }

                // Only the owner id is a parameter; the rest of the statement is built from fixed
                // text.
                strSQL = strSQL + " from payment_terms " + " where " + "owner_id=@owner_id";
                strSQL += " order by " + "note asc";
                MySqlDataAdapter mda = new MySqlDataAdapter(new MySqlCommand(strSQL, MyClass.MysqlClass.Connection));
                mda.SelectCommand.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                mda.SelectCommand.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                // Fill names the table "ds", and the new DataSet holds only that table, so
                // Tables[0] is this result.
                mda.Fill(ds, "ds");

                // The grid binds to the DataView, and txtTotal shows the row count, which is 0
                // when the owner has no terms.
                grd.ItemsSource = ds.Tables[0].DefaultView;
                txtTotal.Text = ds.Tables[0].Rows.Count.ToString();

                // Cleared after a successful load so a stale true cannot trigger another reload;
                // on an exception the flag and the old grid contents stay as they were.
                MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms = false;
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
            // Cleared before the dialog opens so that only a change made while it is open causes a
            // reload.
            MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms = false;

            try
            {
                PaymentTermsSetupWindow pw = new PaymentTermsSetupWindow() { Owner = Window.GetWindow(this) };
                pw.ReceiveData(MyClass.gConst.OP_TYPE_EDIT, strID);
                // ShowDialog blocks until the setup window closes, so the flag check below sees
                // its final state.
                pw.ShowDialog();

                if (MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms)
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
            // The row id is read from the Tag of the clicked image.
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

                // Terms that sysFun reports as in use are not deleted; the user gets a message and
                // nothing else happens.
                if (MyClass.sysFun.IsUsedPaymentTerms(strID))
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30060"));
                    return;
                }


                // Deletion needs an explicit Yes; on success the grid is reloaded before the
                // message, so the row is already gone when the message appears.
                if (System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (MyClass.DeleteClass.DeletePaymentTerms(strID))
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

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms = false;

            // Opens PaymentMethodSetupWindow in add mode through PassParameters; the grid reloads
            // only if NeedRefreshPaymentTerms_PaymentTerms is true after it closes.
            PaymentMethodSetupWindow sw = new PaymentMethodSetupWindow() { Owner = Window.GetWindow(this) };
            sw.PassParameters(MyClass.gConst.OP_TYPE_ADD, null);
            sw.ShowDialog();

            if (MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms)
            {
                LoadDataFromDB();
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
                // The result depends only on the admin and edit flags; strID and blnShowMsg do not
                // affect it.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.PaymentTermsEdit == 1)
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
                // mstrID comes from the last selection change, so a double-click with no row
                // selected does nothing.
                if (mstrID == null)
                {
                    return;
                }

                // Same test as for the edit column, admin or edit right; for other users the
                // double-click has no effect.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.PaymentTermsEdit == 1)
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
            // The shared tooltip is closed whenever the pointer leaves the grid or the selection
            // changes.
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
                    // Only row_id and note are kept; the row view itself is not stored.
                    mstrID = myDataRowView.Row["row_id"].ToString();
                    mstrName = myDataRowView.Row["note"].ToString();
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
            // Same sequence as ShowEdit (clear the flag, open modally, reload if flagged), in add
            // mode with a null id, but without a try/catch here.
            MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms = false;

            PaymentTermsSetupWindow pw = new PaymentTermsSetupWindow() { Owner = Window.GetWindow(this) };
            pw.ReceiveData(MyClass.gConst.OP_TYPE_ADD, null);
            pw.ShowDialog();

            if (MyClass.gVar.NeedRefreshPaymentTerms_PaymentTerms)
            {
                LoadDataFromDB();
            }
        }
    }
}
