/*
 * Lists the current owner's income categories by name in a grid with a total. It opens
 * IncomeCategoryEditWindow to add or edit a category, and deletes one only when no income voucher
 * uses it and the user confirms. Add and edit both run the edit window as a modal dialog. A static
 * flag, cleared before the dialog and set through Feedback by the edit window on a successful
 * save, decides whether LoadDataFromDB refills the grid afterwards. The user's admin and
 * income-category flags control the add icon, the per-row edit and delete rights, and double-click
 * editing.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// IncomeCategoryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeCategoryWindow : Window
    {
        /// <summary>
        /// Static, so IncomeCategoryEditWindow can set it through Feedback without a reference to
        /// this window. Every instance of this window shares it.
        /// </summary>
        private static bool mblnNeedRefersh = false;
        /// <summary>
        /// Category id of the selected row, read from category_id. It is null with no selection,
        /// which makes a double click do nothing.
        /// </summary>
        private string mstrRowID = null;

        public IncomeCategoryWindow()
        {
            try
            {
                InitializeComponent();

                // Both calls catch their own exceptions, so a failed load still leaves the add
                // icon set by Permission.
                LoadDataFromDB();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // Hidden keeps the icon's layout space, so the layout stays the same whatever the
                // user's rights.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.IncomeCategoryAdd == 1)
                {
                    this.imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    this.imgAdd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB()
        {
            try
            {
                string strSQL = "";

                MysqlClass.CloseCnn();

                // The constant columns give the filled table has_right_edit and has_right_delete,
                // which the loop below sets per row.
                strSQL = "select *,"
                       + " 0 as has_right_edit,"
                       + " 0 as has_right_delete "
                       + " from income_category "
                       + " where owner_id=" + gVar.gstrOwnerID
                       + " order by category_name ";

                MySqlCommand comm = new MySqlCommand(strSQL, MysqlClass.Connection);
                comm.CommandTimeout = gConst.TIMEOUT_CMD;
                MySqlDataAdapter adapter = new MySqlDataAdapter(comm);

                DataSet ds = new DataSet();
                adapter.Fill(ds, "ds");

                // Every row gets the same pair, because the rights depend only on the user. For
                // example, IncomeCategoryEdit 0 and IncomeCategoryDelete 1 gives 0 and 1 on each
                // row. An empty table skips the loop and shows a total of 0.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int intUpdateFlag = 0, intDeleteFlag = 0;
                    // Admin gets both rights. Other users get them from their IncomeCategoryEdit
                    // and IncomeCategoryDelete flags.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intUpdateFlag = 1;
                        intDeleteFlag = 1;
                    }
                    else
                    {
                        if (gVar.gUser.IncomeCategoryEdit == 1)
                        {
                            intUpdateFlag = 1;
                        }
                        if (gVar.gUser.IncomeCategoryDelete == 1)
                        {
                            intDeleteFlag = 1;
                        }
                    }
                    ds.Tables[0].Rows[i]["has_right_edit"] = intUpdateFlag;
                    ds.Tables[0].Rows[i]["has_right_delete"] = intDeleteFlag;
                }
                grd.ItemsSource = ds.Tables[0].DefaultView;

                txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowEdit(string strID)
        {
            try
            {
                // Reset first, so a true left from an earlier dialog cannot cause a reload.
                mblnNeedRefersh = false;
                IncomeCategoryEditWindow frm = new IncomeCategoryEditWindow();
                frm.Owner = Window.GetWindow(this);
                frm.PassParameters(gConst.OP_TYPE_EDIT, strID);
                // Modal, so the check below runs only after the edit window has closed and any
                // Feedback call has happened.
                frm.ShowDialog();
                if (mblnNeedRefersh)
                {
                    LoadDataFromDB();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Tag of the clicked image holds its row's category id.
                string strID = (sender as Image).Tag.ToString();
                ShowEdit(strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;
        }

        private Boolean IsUsed(string strID)
        {
            Boolean blnIsUsed = false;
            try
            {
                // Counts only money_io rows whose voucher type is the income type, and stops at
                // the first. If the query throws, a message is shown and false is returned.
                if (MysqlClass.ExistedData("select row_id from money_io where income_expense_category_id= " + strID + " and voucher_type_id=" + gConst.DOC_TYPE_INCOME.ToString() + " and owner_id=" + gVar.gstrOwnerID + "  limit 0,1"))
                {
                    blnIsUsed = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsUsed;
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();

                string strID = (sender as Image).Tag.ToString();

                // A category still in use is kept, and the user only sees a message.
                if (IsUsed(strID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30015"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Reload and the success message follow only a true result from
                    // DeleteIncomeCategory.
                    if (DeleteClass.DeleteIncomeCategory(strID))
                    {
                        LoadDataFromDB();

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            // Checking and unchecking both rerun the same load.
            LoadDataFromDB();
        }

        private void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            LoadDataFromDB();
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }

                // Double click uses IncomeCategoryEdit, the same flag that sets the per-row Edit
                // icon.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.IncomeCategoryEdit == 1)
                {
                    ShowEdit(mstrRowID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any open small tooltip is closed whenever the selection changes.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView rv = (DataRowView)grd.SelectedItem;
                    mstrRowID = rv.Row["category_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mblnNeedRefersh = false;
            IncomeCategoryEditWindow frm = new IncomeCategoryEditWindow();
            frm.Owner = Window.GetWindow(this);
            // Add mode passes no id, so the editor starts with an empty name.
            frm.PassParameters(gConst.OP_TYPE_ADD);
            frm.ShowDialog();
            if (mblnNeedRefersh)
            {
                LoadDataFromDB();
            }
        }
    }
}
