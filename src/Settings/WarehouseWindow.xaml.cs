/*
 * Lists the current owner's warehouses in a grid, reserved ones first, and lets users add, edit
 * and delete them according to their rights. LoadDataFromDB runs the query and hides invalid
 * warehouses unless chkShowInValidWarehouses is checked. It also fills two per-row flags for the
 * edit and delete icons. Add and edit open WarehouseEditWindow modally; gVar.NeedRefreshWarehouse
 * is cleared before the dialog and read after it to decide on a reload, which also sets
 * gVar.NeedReloadWarehouse. The checkbox state is stored per message id and user, and grid
 * selection keeps mstrWarehouseID current for double-click editing.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// WarehouseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WarehouseWindow : Window
    {
        /// <summary>
        /// Id of the selected grid row, or null when nothing is selected; only grd_SelectionChanged
        /// sets it.
        /// </summary>
        private string mstrWarehouseID;

        public WarehouseWindow()
        {

            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn();

                // InitCtrls must set the checkbox before the first load, because LoadDataFromDB
                // reads the checkbox state to build its filter.
                InitCtrls();
                LoadDataFromDB(false);
                this.Permission();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void InitCtrls()
        {
            try
            {
                // In the first two branches the checkbox is hidden and unchecked, so only valid
                // warehouses are listed. Otherwise its state comes from the stored setting, which
                // defaults to "0"; int.Parse throws if the stored text is not a number.
                if (gVar.gblnIsUsingOnlineTrial && gVar.gblnHasExpired)//在线试用过期
                {
                    this.chkShowInValidWarehouses.IsChecked = false;
                    this.chkShowInValidWarehouses.Visibility = Visibility.Collapsed;
                }
                else if (gVar.gLicense != null && gVar.gLicense.EditionType == 1)//个人版
                {
                    this.chkShowInValidWarehouses.IsChecked = false;
                    this.chkShowInValidWarehouses.Visibility = Visibility.Collapsed;
                }
                else//经销商
                {
                    this.chkShowInValidWarehouses.Visibility = Visibility.Visible;
                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_WAREHOUSE, "show_disabled_warehouse", "0")) == 1)
                    {
                        this.chkShowInValidWarehouses.IsChecked = true;
                    }
                    else
                    {
                        this.chkShowInValidWarehouses.IsChecked = false;
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void Permission()
        {
            try
            {
                // Hidden rather than Collapsed keeps the icon's layout space.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.WarehouseAdd == 1) { this.imgAdd.Visibility = Visibility.Visible; }
                else { this.imgAdd.Visibility = Visibility.Hidden; }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void LoadDataFromDB(bool blnCloseCnn)
        {
            try
            {
                if (blnCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                string strSQL;
                DataSet ds = new DataSet();

                // has_right_edit and has_right_delete are selected as 0 placeholders so the
                // DataTable has columns the loop below can write. The valid and invalid status
                // texts come from ReadTextFromLanguage and are passed as parameters.
                strSQL = "select warehouse.*,  if (is_valid=1,@valid_name,@invalid_name)  as status_name, 0 as has_right_edit, 0 as has_right_delete  from warehouse  left join status_def on warehouse.is_valid=status_def.status_id  where warehouse.owner_id=@owner_id";
                if (this.chkShowInValidWarehouses.IsChecked == false)
                {
                    strSQL += " and is_valid= 1 ";
                }
                // Reserved warehouses (is_reserved 1) sort first, then by name.
                strSQL += " order by is_reserved desc,warehouse_name asc";

                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@valid_name", gFun.ReadTextFromLanguage("10059"));
                cmd.Parameters.AddWithValue("@invalid_name", gFun.ReadTextFromLanguage("10060"));
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                MySqlDataAdapter ada = new MySqlDataAdapter(cmd);
                ada.Fill(ds, "ds");

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;

                    // Admins always get edit. Delete needs admin rights or WarehouseDelete, and
                    // the warehouse must not be reserved. E.g. a non-admin with WarehouseEdit 1
                    // and WarehouseDelete 1 on a reserved row gets edit 1 and delete 0.
                    int intIsReserved = int.Parse(ds.Tables[0].Rows[i]["is_reserved"].ToString());

                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        if (intIsReserved == 0) { intHasRightDelete = 1; }
                    }
                    else
                    {
                        if(gVar.gUser.WarehouseEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.WarehouseDelete == 1 && intIsReserved == 0)
                        {
                            intHasRightDelete = 1;
                        }
                    }

                    ds.Tables[0].Rows[i]["has_right_edit"] = intHasRightEdit;
                    ds.Tables[0].Rows[i]["has_right_delete"] = intHasRightDelete;
                }

                this.grd.ItemsSource = ds.Tables[0].DefaultView;

                // The total counts only the rows shown, so it drops when invalid warehouses are
                // hidden.
                this.txtTotal.Text = ds.Tables[0].Rows.Count.ToString();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void ShowEdit(string strID)
        {
            // Reset before opening so that only a save in this dialog can set the flag again.
            gVar.NeedRefreshWarehouse = false;

            try
            {
                WarehouseEditWindow w = new WarehouseEditWindow() { Owner = Window.GetWindow(this) };
                w.PassParameters(gConst.OP_TYPE_EDIT, strID);
                w.ShowDialog();

                if (gVar.NeedRefreshWarehouse)
                {
                    gVar.NeedReloadWarehouse = true;
                    this.LoadDataFromDB(false);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The icon's Tag carries the warehouse id of its row.
            string strID = (sender as Image).Tag.ToString();
            ShowEdit(strID);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();

                string strID = (sender as Image).Tag.ToString();

                bool blnIsReserved;
                // The reserved state is read again from the database rather than from the grid, so
                // the rule holds even if the grid is stale.
                using (MySqlCommand cmd = new MySqlCommand("select * from warehouse where warehouse_id=@warehouse_id and is_reserved=1 ", MysqlClass.Connection))
                {
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    cmd.Parameters.AddWithValue("@warehouse_id", strID);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        blnIsReserved = reader.Read();
                    }
                }

                if (blnIsReserved)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30302"));//该仓库为系统预定义的仓库，不允许删除！
                    return;
                }

                // Deletion is refused while WarehouseClass.WarehouseIsUsed reports the warehouse
                // in use. The confirmation appears only after both checks pass.
                if (WarehouseClass.WarehouseIsUsed(strID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30303"));//该仓库已被使用，不允许删除！
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (DeleteClass.DeleteWarehouse(strID))
                    {
                        gVar.NeedReloadWarehouse = true;
                        LoadDataFromDB(false);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));//delete success
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            // grd is null until InitializeComponent has connected it, so a checkbox change raised
            // earlier loads nothing. The setting is written only when the reload runs.
            if (this.grd != null)
            {
                LoadDataFromDB(true);
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_WAREHOUSE, "show_disabled_warehouse", "1");
            }
        }

        private void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.grd != null)
            {
                LoadDataFromDB(true);
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_WAREHOUSE, "show_disabled_warehouse", "0");
            }
        }

        private bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            bool blnRet = false;

            try
            {
                // Same edit rule as has_right_edit in LoadDataFromDB.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.WarehouseEdit == 1)
                {
                    blnRet = true;
                }
                else
                {
                    blnRet = false;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            return blnRet;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrWarehouseID is null when no row is selected, so double-clicking empty grid
                // space does nothing.
                if (mstrWarehouseID == null) { return; }

                if (!HasRightModify(mstrWarehouseID)) { return; }

                ShowEdit(mstrWarehouseID);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // Any selection change closes the shared small tooltip.
                gVar.SmallTooltip.IsOpen = false;

                if (this.grd.SelectedItem != null)
                {
                    DataRowView curRow = (DataRowView)this.grd.SelectedItem;

                    this.mstrWarehouseID = curRow.Row["warehouse_id"].ToString();
                }
                else
                {
                    this.mstrWarehouseID = null;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When the warehouse count check returns true, no dialog is opened.
            if (sysFun.IsOverRestrictedQtyOfWarehouse(true))
            {
                return;
            }

            gVar.NeedRefreshWarehouse = false;

            WarehouseEditWindow w = new WarehouseEditWindow() { Owner = Window.GetWindow(this) };
            w.PassParameters(gConst.OP_TYPE_ADD);
            w.ShowDialog();

            // Only a successful insert sets the flag, so closing the dialog without saving causes
            // no reload.
            if (gVar.NeedRefreshWarehouse)
            {
                gVar.NeedReloadWarehouse = true;
                this.LoadDataFromDB(false);
            }
        }


    }
}
