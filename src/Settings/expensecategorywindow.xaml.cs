/*
 * Lists the current owner's expense categories in a grid, opens ExpenseCategoryEditWindow to add
 * or edit them, and deletes unused ones. LoadDataFromDB reads the rows and writes per-row edit and
 * delete flags, derived from the user's permissions, into extra columns. Refreshing after a dialog
 * relies on the static mblnNeedRefersh flag: the caller clears it, shows the dialog modally, and
 * reloads only if the dialog called Feedback(true) in the meantime. The selected row's category_id
 * is tracked in mstrRowID for double-click editing, while the edit and delete images carry the id
 * in their Tag.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Settings
{
    public partial class ExpenseCategoryWindow
    {
        /// <summary>
        /// Static, so it is shared by every instance of this window. It must be cleared before each
        /// dialog is shown, or a true left over from an earlier dialog would trigger a reload.
        /// </summary>
        private static bool mblnNeedRefersh;
        public ExpenseCategoryWindow()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn(false);
                LoadDataFromDB();
                Permission();
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// The add image is shown for admins or for users with ExpenseCategoryAdd. Hidden keeps the
        /// image's layout space.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ExpenseCategoryAdd == 1)
                {
                    imgAdd.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAdd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }

        }

        private void LoadDataFromDB()
        {
            try
            {
                DataSet ds = new DataSet();
                // The two constant 0 columns create has_right_edit and has_right_delete in the
                // filled DataTable, so the loop below can overwrite them row by row.
                var mysqlCom = new MySqlCommand("select *,  0 as has_right_edit, 0 as has_right_delete " + " from expense_category " + " where owner_id=@owner_id"
                    + " order by category_name ", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                mysqlCom.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                var adapter = new MySqlDataAdapter(mysqlCom);
                adapter.Fill(ds, "ds");

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int hasRightEdit = 0;
                    int hasRightDelete = 0;

                    // Both flags depend only on the user, so every row gets the same values. An
                    // admin gets 1 and 1. For any other user each flag follows its own permission;
                    // for example, ExpenseCategoryEdit 1 and ExpenseCategoryDelete 0 give 1 and 0.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        hasRightEdit = 1;
                        hasRightDelete = 1;
                    }
                    else
                    {
                        if (gVar.gUser.ExpenseCategoryEdit == 1)
                        {
                            hasRightEdit = 1;
                        }


                        if (gVar.gUser.ExpenseCategoryDelete == 1)
                        {
                            hasRightDelete = 1;
                        }
                    }


                    ds.Tables[0].Rows[i]["has_right_edit"] = hasRightEdit;
                    ds.Tables[0].Rows[i]["has_right_delete"] = hasRightDelete;
                }

                grd.ItemsSource = ds.Tables[0].DefaultView;
                // The total is the number of rows loaded, which is zero for an owner with no
                // categories.
                this.txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }

        }
        void ShowEdit(string strID)
        {
            try
            {
                // Cleared before the modal dialog, so only a save made in this dialog can cause
                // the reload below.
                mblnNeedRefersh = false;
                var checkwindow = new ExpenseCategoryEditWindow() { Owner = Window.GetWindow(this) };
                checkwindow.PassParameters(gConst.OP_TYPE_EDIT, strID);
                checkwindow.ShowDialog();
                if (mblnNeedRefersh == true)
                {
                    LoadDataFromDB();
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }

        }
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag holds the category id. A missing Tag throws, and the catch
                // reports the error.
                string strID = (sender as Image).Tag.ToString();
                ShowEdit(strID);
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }

        }

        /// <summary>
        /// Called by the edit dialog after a successful insert or update, and read by ShowEdit and
        /// imgAdd_MouseLeftButtonDown once ShowDialog returns.
        /// </summary>
        static public void Feedback(bool blnNeedRefersh)
        {
            mblnNeedRefersh = blnNeedRefersh;
        }

        /// <summary>
        /// Returns true when money_io has at least one row of this owner, with voucher type
        /// gConst.DOC_TYPE_EXPENSE, that points to the category; limit 0,1 stops at the first
        /// match. If the query throws, the message is shown and false is returned.
        /// </summary>
        private bool IsUsed(string strID)
        {
            bool blnRet = false;
            try
            {
                using (var cmd = new MySqlCommand("select row_id from money_io where income_expense_category_id=@category_id"
                    + " and voucher_type_id=@voucher_type_id"
                    + " and owner_id=@owner_id"
                    + "  limit 0,1", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD })
                {
                    cmd.Parameters.AddWithValue("@category_id", strID);
                    cmd.Parameters.AddWithValue("@voucher_type_id", gConst.DOC_TYPE_EXPENSE);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    if (cmd.ExecuteScalar() != null)
                    {
                        blnRet = true;
                        return blnRet;
                    }
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
            return blnRet;
        }
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn(false);
                string strID = (sender as Image).Tag.ToString();
                // The order matters: the usage check comes first, then the Yes/No confirmation,
                // and only then DeleteClass.DeleteExpenseCategory. The list reloads and the
                // success message shows only if that call returns true.
                if (IsUsed(strID) == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30015"));
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"),
                                    gFun.ReadTextFromLanguage("30021"),
                                    System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }

                if (DeleteClass.DeleteExpenseCategory(strID) == true)
                {
                    LoadDataFromDB();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }

        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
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
                // Nothing is selected, so there is no row to edit.
                if (mstrRowID == null) { return; }


                // A double-click does nothing for users without edit rights.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ExpenseCategoryEdit == 1)
                {
                    ShowEdit(mstrRowID);
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// category_id of the grid's selected row, or null when nothing is selected.
        /// grd_SelectionChanged sets it and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrRowID;

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    var row = (DataRowView)grd.SelectedItem;
                    // The selected item is cast to DataRowView because the grid's source is the
                    // DataTable's DefaultView.
                    mstrRowID = row.Row["category_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Uses the same refresh steps as ShowEdit, but opens the dialog in add mode with no
            // id.
            mblnNeedRefersh = false;
            var checkwindow = new ExpenseCategoryEditWindow() { Owner = Window.GetWindow(this) };
            checkwindow.PassParameters(gConst.OP_TYPE_ADD);
            checkwindow.ShowDialog();
            if (mblnNeedRefersh == true)
            {
                LoadDataFromDB();
            }
        }
    }
}
