/*
 * Lists the current owner's delivery routes in a grid and total, and opens DeliveryRouteEditWindow
 * to add or edit a route or deletes one after checks. LoadDataFromDB refills the grid, and it runs
 * again after any change that reports success. Adding and editing both use a modal dialog and a
 * static refresh flag. The flag is cleared before the dialog opens, Feedback can set it while the
 * dialog is open, and the list reloads only if the flag is set when the dialog closes. The user's
 * admin and route flags decide whether the add icon shows and which rights each row carries.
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
    /// DeliveryRouteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeliveryRouteWindow : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares one value and Feedback can set it
        /// without a window reference. Each dialog path resets it first, so an earlier true does
        /// not cause a reload.
        /// </summary>
        private static bool mblnNeedRefersh = false;
        /// <summary>
        /// Route id of the selected grid row, read from its row_id column. It is null when nothing
        /// is selected, and a double click then does nothing.
        /// </summary>
        private string mstrRowID = null;

        public DeliveryRouteWindow()
        {
            try
            {
                InitializeComponent();

                // The data loads before Permission runs. Each method catches its own exceptions,
                // so a failed load still lets Permission set the add icon.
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
                // Hidden, unlike Collapsed, keeps the icon's layout space, so the window layout
                // stays the same whatever the user's rights.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.RouteAdd == 1)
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

                // The two constant columns add has_right_edit and has_right_delete to the filled
                // table, so the loop below can write a value into each row.
                strSQL = "select *,"
                       + " 0 as has_right_edit,"
                       + " 0 as has_right_delete "
                       + " from route "
                       + " where owner_id=" + gVar.gstrOwnerID
                       + " order by note ";

                MySqlCommand comm = new MySqlCommand(strSQL, MysqlClass.Connection);
                comm.CommandTimeout = gConst.TIMEOUT_CMD;
                MySqlDataAdapter adapter = new MySqlDataAdapter(comm);

                DataSet ds = new DataSet();
                adapter.Fill(ds, "ds");

                // The rights depend only on the user, so every row gets the same pair. For
                // example, a non-admin with RouteEdit 1 and RouteDelete 0 gets 1 and 0 on every
                // row. An empty result skips the loop, and the total shows 0.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int intUpdateFlag = 0, intDeleteFlag = 0;
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intUpdateFlag = 1;
                        intDeleteFlag = 1;
                    }
                    else
                    {
                        if (gVar.gUser.RouteEdit == 1)
                        {
                            intUpdateFlag = 1;
                        }
                        if (gVar.gUser.RouteDelete == 1)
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
                // Cleared first, so only a Feedback call made during this dialog can trigger the
                // reload.
                mblnNeedRefersh = false;
                DeliveryRouteEditWindow frm = new DeliveryRouteEditWindow();
                frm.Owner = Window.GetWindow(this);
                frm.PassParameters(gConst.OP_TYPE_EDIT, strID);
                // ShowDialog blocks until the edit window closes, so the check below sees the flag
                // as that window left it.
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
                // The Tag of the clicked image holds its row's route id.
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
                // One matching address is enough, so the query stops at the first. If the query
                // throws, the message is shown and false is returned.
                if (MysqlClass.ExistedData("select address_id from customer_supplier_addr where route_id= " + strID + " and owner_id=" + gVar.gstrOwnerID + "  limit 0,1"))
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

                // A route that an address still references is kept, and the user only sees a
                // message.
                if (IsUsed(strID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30015"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The list reloads and the success message shows only when DeleteRoute returns
                    // true. A No answer leaves the grid as it is.
                    if (DeleteClass.DeleteRoute(strID))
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

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }

                // Uses the same admin and RouteEdit flags that set each row's edit right.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.RouteEdit == 1)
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
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView rv = (DataRowView)grd.SelectedItem;
                    mstrRowID = rv.Row["row_id"].ToString();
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
            DeliveryRouteEditWindow frm = new DeliveryRouteEditWindow();
            frm.Owner = Window.GetWindow(this);
            // No id is passed in add mode, so the editor starts empty.
            frm.PassParameters(gConst.OP_TYPE_ADD);
            frm.ShowDialog();
            if (mblnNeedRefersh)
            {
                LoadDataFromDB();
            }
        }
    }
}
