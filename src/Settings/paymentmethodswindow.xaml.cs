/*
 * Lists the owner's settlement_account rows as payment methods, opens PaymentMethodSetupWindow to
 * add or edit them, and deletes unused ones. LoadDataFromDB fills the grid and computes per-row
 * edit and delete flags from the user's permissions and each row's is_reserved value. At the end
 * it clears the global gVar.NeedRefreshPaymentMode. Each dialog path sets that flag to false
 * before ShowDialog and reloads only if it is true afterwards. The selected row's account_id is
 * kept in mstrID for double-click editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;
using seltalor.MyClass;

namespace seltalor.Settings
{
    public partial class PaymentMethodsWindow
    {
        public PaymentMethodsWindow()
        {
            try
            {
                InitializeComponent();
                LoadDataFromDB();
                Permission();
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }
        /// <summary>
        /// The add image is visible for admins or for users with PaymentModeAdd, and hidden
        /// otherwise.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentModeAdd == 1)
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
                // Reserved accounts (is_reserved desc) are listed first, then the rest by name.
                // The constant 0 columns create the flag columns that the loop below fills in.
                var mysqlCom = new MySqlCommand("select *,  0 as has_right_edit, 0 as has_right_delete "
                    + " from settlement_account "
                    + " where owner_id=@owner_id"
                        + " order by is_reserved desc,account_name asc",MysqlClass.Connection ) { CommandTimeout = gConst.TIMEOUT_CMD };
                mysqlCom.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                var adapter = new MySqlDataAdapter(mysqlCom); 

                adapter.Fill(ds, "ds");

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int hasRightEdit = 0;
                    int hasRightDelete = 0;

                    // is_reserved must hold integer text. A value that Int32.Parse rejects throws,
                    // the catch shows the message, and the grid keeps its previous source.
                    int intIsReserved = Int32.Parse(ds.Tables[0].Rows[i]["is_reserved"].ToString());

                    // Reserved rows can never be deleted, not even by an admin, but they stay
                    // editable. Example: an admin with is_reserved 1 gets edit 1 and delete 0. A
                    // non-admin with PaymentModeDelete 1 and is_reserved 0 gets delete 1.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        hasRightEdit = 1;
                        if(intIsReserved == 0)
                        {
                            hasRightDelete = 1;
                        }

                    }
                    else
                    {
                        if (gVar.gUser.PaymentModeEdit == 1)
                        {
                            hasRightEdit = 1;
                        }


                        if (gVar.gUser.PaymentModeDelete == 1 && intIsReserved == 0)
                        {
                            hasRightDelete = 1;
                        }
                    }


                    ds.Tables[0].Rows[i]["has_right_edit"] = hasRightEdit;
                    ds.Tables[0].Rows[i]["has_right_delete"] = hasRightDelete;
                }

                grd.ItemsSource = ds.Tables[0].DefaultView;
                this.txtTotal.Text = ds.Tables[0].Rows.Count.ToString();

                // Cleared after each successful load, so a later true means something changed
                // since this load.
                gVar.NeedRefreshPaymentMode = false;
            }
            catch(Exception s)
            {
                MessageBox.Show(s.Message);
            }
            
        }
        void ShowEdit(string strID)
        {
            // Reset before the try, so a value set earlier cannot cause a reload unrelated to this
            // dialog.
            gVar.NeedRefreshPaymentMode = false;
            try
            {
                // The setup window is owned by the hosting window, so ShowDialog blocks here until
                // it closes.
                var checkwindow = new PaymentMethodSetupWindow() { Owner = (PaymentMethodsWindow)Window.GetWindow(this) };
                checkwindow.PassParameters(gConst.OP_TYPE_EDIT, strID);
                checkwindow.ShowDialog();
                if (gVar.NeedRefreshPaymentMode == true)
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
            // The image's Tag holds the account id. Unlike the other handlers, this one has no
            // catch.
            string strID = (sender as Image).Tag.ToString();
            ShowEdit(strID);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn(false);
                string strID = (sender as Image).Tag.ToString();
                // Accounts that sysFun.IsUsedSA reports as in use are refused before the
                // confirmation is shown.
                if (sysFun.IsUsedSA(strID) == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"),
                                    gFun.ReadTextFromLanguage("30021"),
                                    System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }

                if (DeleteClass.DeleteSA(strID) == true)
                {
                    // After DeleteClass.DeleteSA returns true, sysFun.SetFlagOfPaymentMode(true)
                    // is called before the reload, and the success message follows.
                    sysFun.SetFlagOfPaymentMode(true);
                    LoadDataFromDB();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// Does the same as imgAdd_MouseLeftButtonDown: opens the setup dialog in add mode and
        /// reloads if the flag comes back true.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            gVar.NeedRefreshPaymentMode = false;
            var checkwindow = new PaymentMethodSetupWindow() { Owner = (PaymentMethodsWindow)Window.GetWindow(this) };
            checkwindow.PassParameters(gConst.OP_TYPE_ADD);
            checkwindow.ShowDialog();
            if (gVar.NeedRefreshPaymentMode == true)
            {
                LoadDataFromDB();
            }
        }
        private bool HasRightModify(string strID,bool blnShowMsg=true)
        {
            bool blnRet = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentModeEdit == 1)
                {
                    blnRet = true;
                }
                else
                {
                    blnRet = false;
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
            return blnRet;
        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // No row is selected, so there is nothing to edit.
                if (mstrID == null) { return; }

             
                // Non-admins need PaymentModeEdit, the same rule as for the edit flag; otherwise
                // the double-click does nothing.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PaymentModeEdit == 1)
                {
                    ShowEdit(mstrID);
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
        /// account_id of the selected grid row, or null when nothing is selected.
        /// </summary>
        private string mstrID;

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    var row = (DataRowView)grd.SelectedItem;
                    // The selected item is a DataRowView because the grid is bound to the
                    // DataTable's DefaultView.
                    mstrID = row.Row["account_id"].ToString();
                }
                else
                {
                    mstrID = null;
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

        /// <summary>
        /// Add mode passes no id to the setup dialog.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gVar.NeedRefreshPaymentMode = false;
            var checkwindow = new PaymentMethodSetupWindow() { Owner = (PaymentMethodsWindow)Window.GetWindow(this) };
            checkwindow.PassParameters(gConst.OP_TYPE_ADD);
            checkwindow.ShowDialog();
            if (gVar.NeedRefreshPaymentMode == true)
            {
                LoadDataFromDB();
            }
        }

    }
}
