/*
 * Backs a window that edits a goods item's low-stock alert: a switch on the goods row plus one
 * minimum quantity per warehouse, in small units. ReceiveData must be called first; it fills the
 * header fields and checkbox and then LoadDataFromDB fills the static grid list. Rows are marked
 * hidden rather than removed, so btnSave_Click can decide per row whether to insert, update or
 * delete. It does this inside one MySQL transaction and reloads the list after a commit. The row
 * list is static, so every open instance of this window shares the same rows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

///缺货提醒设置子窗口后台代码
namespace seltalor.GoodsFolder
{
    /// <summary>
    /// 缺货提醒设置子窗口
    /// </summary>
    public partial class InventoryAlertEditWindow : Window
    {
        //mlstData为明细数据
        private static ObservableCollection<MyClass.InventoryAlertClass> mlstData = new System.Collections.ObjectModel.ObservableCollection<MyClass.InventoryAlertClass>();
        /// <summary>
        /// Set by ReceiveData and read by btnSave_Click, which parses it as a long before building
        /// SQL with it.
        /// </summary>
        private string mstrGoodsID;     //Goods Id
        //小包装单位名称
        private string mstrSmallUnitName;

        //构造函数
        public InventoryAlertEditWindow()
        {
            try
            {
                // Controls must exist before Permission touches the checkbox and save button.
                InitializeComponent();

                MyClass.MysqlClass.CloseCnn();

                InitCtrls();
                // Editing requires IsAdmin or GoodsEdit equal to 1; LoadDataFromDB uses the same
                // rule for the remove button.
                Permission();   //权限管理

                MyClass.WarehouseClass.LoadWarehouseToAppRes(MyClass.gVar.NeedReloadWarehouse, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //初始化显示仓库
        private string ShowInitWarehouses()
        {
            int i = 0;
            MyClass.WarehouseCollection lst;
            MyClass.InventoryAlertClass myData;
            string strRet = null;

            try
            {
                // One grid row is built per warehouse in the WarehouseSource application resource;
                // RowID -1 marks each row as new, so a save inserts it.
                lst = Application.Current.Resources["WarehouseSource"] as MyClass.WarehouseCollection;
                mlstData.Clear();
                i = 0;
                while (i < lst.Count)
                {
                    myData = new MyClass.InventoryAlertClass();
                    myData.SN = i + 1;
                    myData.RowID = -1;
                    myData.IsVisible = true;
                    // Every row shows the small unit name because min_qty_small_unit is stored in
                    // that unit.
                    myData.UnitName = mstrSmallUnitName; //将小包装单位写到表格
                    myData.WarehouseID = lst[i].WarehouseID;
                    myData.WarehouseName = lst[i].WarehouseName;
                    myData.IsVisibleRemoveBtn = true;
                    mlstData.Add(myData);

                    i++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRet;
        }

        //控件初始化
        private void InitCtrls()
        {
        }

        //取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //权限管理
        private void Permission()
        {
            try
            {
                // Without edit rights, the checkbox is disabled and the save button is collapsed,
                // so the window only displays data.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.GoodsEdit == 1)
                {
                    chkEnableInventoryAlert.IsEnabled = true;
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    chkEnableInventoryAlert.IsEnabled = false;
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //删除某行数据
        private void RemoveData(int intSN)
        {
            try
            {
                // The row is found by SN rather than list index, because SN is what the image Tag
                // carries.
                for (int i = 0; i < mlstData.Count; i++)
                {
                    if (mlstData[i].SN == intSN)
                    {
                        // The row stays in the list so btnSave_Click can still see its RowID and
                        // delete the database row; hidden rows are skipped by validation and
                        // duplicate checks.
                        mlstData[i].IsVisible = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //删除某行单据数据
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strSN;
            try
            {
                // The remove image's Tag holds the row's SN, which is shown in the confirmation
                // text and parsed back to an int.
                strSN = (sender as Image).Tag.ToString();
                if(strSN==null)
                {
                    return;
                }
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10694") + "\n" + MyClass.gFun.ReadTextFromLanguage("30089") + strSN, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RemoveData(int.Parse(strSN));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //检验是否有重复的仓库
        private bool ExistDuplicateWarehouse()
        {
            int i, j;
            Boolean blnExist = false;

            try
            {
                // Only visible rows that have a warehouse are compared, and the IDs are compared
                // as integers. Example: visible rows SN 2 and SN 4 both with warehouse "3" give a
                // message naming "2,4" and a result of true. The scan stops at the first pair
                // found.
                for (i = 0; i < mlstData.Count; i++)
                {
                    if (mlstData[i].IsVisible && mlstData[i].WarehouseID != null)
                    {
                        int intWarehouseID = int.Parse(mlstData[i].WarehouseID);
                        for (j = 0; j < mlstData.Count; j++)
                        {
                            if (j != i && mlstData[j].IsVisible && mlstData[j].WarehouseID != null)
                            {
                                if (intWarehouseID == int.Parse(mlstData[j].WarehouseID))
                                {
                                    blnExist = true;
                                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10915") + "\n" + MyClass.gFun.ReadTextFromLanguage("30089") + mlstData[i].SN.ToString() + "," + mlstData[j].SN.ToString());
                                    return blnExist;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        //保存数据
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strSQL;
            string strMinQty;
            string strWarehouseID;
            string strGoodsID;
            int i;
            int intEnabled = 0;
            MySql.Data.MySqlClient.MySqlTransaction blnMysqlTransaction = null;
            Boolean blnTransaction = false;
            Boolean blnCommit = false;

            try
            {
                // First gate: any visible row with no warehouse chosen stops the save, and the
                // message names that row's SN. This runs whether or not alerts are enabled.
                for (i = 0; i < mlstData.Count; i++)
                {
                    if (mlstData[i].IsVisible && mlstData[i].WarehouseID == null)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30052") + "\n" + MyClass.gFun.ReadTextFromLanguage("30089") + mlstData[i].SN.ToString());
                        return;
                    }
                }

                if (chkEnableInventoryAlert.IsChecked == true)
                {
                    intEnabled = 1;

                    // Duplicates only block the save when alerts are enabled, because the detail
                    // rows are written only in that case.
                    if (ExistDuplicateWarehouse())
                    {
                        return;
                    }
                }
                else
                {
                    intEnabled = 0;
                }

                MyClass.MysqlClass.CloseCnn();
                // From here on, every exit path reaches finally. It commits only if blnCommit was
                // set and otherwise rolls back, so a negative ExecuteSQL result or an exception
                // undoes the goods flag update as well.
                blnMysqlTransaction = MyClass.MysqlClass.Connection.BeginTransaction();
                blnTransaction = true;

                // Parsing as long means a null or non-numeric goods ID throws before any SQL is
                // run, and the catch then leads to a rollback.
                strGoodsID = long.Parse(this.mstrGoodsID).ToString();

                strSQL = "update goods set enabled_inventory_alert=" + intEnabled.ToString() + " where goods_id=" + strGoodsID + " and owner_id=" + MyClass.gVar.gstrOwnerID;
                if (MyClass.MysqlClass.ExecuteSQL(strSQL) < 0)
                {
                    return;
                }

                // When alerts are disabled, only the goods flag changes; existing
                // goods_inventory_alert rows are left in the table.
                if (intEnabled == 1)
                {
                    for (i = 0; i < mlstData.Count; i++)
                    {
                        if (mlstData[i].IsVisible)
                        {
                            if (mlstData[i].MinQty == null)
                            {
                                // An empty minimum quantity is saved as 0.
                                strMinQty = "0";
                            }
                            else
                            {
                                // Invariant culture keeps the decimal separator a dot in the SQL
                                // text whatever the machine's culture is.
                                strMinQty = decimal.Parse(mlstData[i].MinQty).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            strWarehouseID = int.Parse(mlstData[i].WarehouseID).ToString();
                            // A visible row with RowID -1 is inserted and any other visible row is
                            // updated by its RowID. A hidden row with a RowID is deleted, for
                            // example RowID 17 gives a delete with row_id=17. A hidden row that
                            // was never saved is simply dropped.
                            if (mlstData[i].RowID == -1)                            
                            {
                                strSQL = "insert into goods_inventory_alert(owner_id,goods_id,warehouse_id,min_qty_small_unit) values(" + MyClass.gVar.gstrOwnerID + "," + strGoodsID + "," + strWarehouseID + "," + strMinQty + ")";
                            }
                            else
                            {
                                strSQL = "update goods_inventory_alert set  warehouse_id=" + strWarehouseID + ", min_qty_small_unit=" + strMinQty + " where owner_id=" + MyClass.gVar.gstrOwnerID + " and row_id=" + mlstData[i].RowID.ToString() + " and goods_id=" + strGoodsID;
                            }
                            if (MyClass.MysqlClass.ExecuteSQL(strSQL) < 0)
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (mlstData[i].RowID != -1)
                            {
                                strSQL = "delete from goods_inventory_alert  where owner_id=" + MyClass.gVar.gstrOwnerID + " and goods_id=" + strGoodsID + " and row_id=" + mlstData[i].RowID.ToString();
                                if (MyClass.MysqlClass.ExecuteSQL(strSQL) < 0)
                                {
                                    return;
                                }
                            }
                        }
                    }   
                }
    
                // Reached only if every statement returned a non-negative result.
                blnCommit = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (blnTransaction)
                {
                    if (blnCommit)
                    {
                        blnMysqlTransaction.Commit();
                        // The reload after commit replaces the -1 RowIDs with the database
                        // row_ids, so saving again updates those rows instead of inserting them
                        // twice.
                        LoadDataFromDB(mstrGoodsID,mstrSmallUnitName);
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        // Also reached when validation returns early after the transaction has
                        // started. Before that point blnTransaction is false, so nothing is
                        // committed or rolled back.
                        blnMysqlTransaction.Rollback();
                    }
                }
            }
        }

        //接收数据
        public void ReceiveData(string strGoodsID)
        {
            MySql.Data.MySqlClient.MySqlDataReader _reader = null;
            try
            {
                // The unit name is reset so that, if no goods row comes back, LoadDataFromDB
                // receives null and leaves the unit column unset.
                mstrGoodsID = strGoodsID;
                mstrSmallUnitName = null;
                //获取商品资料
                MySql.Data.MySqlClient.MySqlCommand com = new MySql.Data.MySqlClient.MySqlCommand("select goods_code,goods_name,model,spec,enabled_inventory_alert,unit.unit_name ,brand.brand_name,enabled_batch_no  "
                    + " from goods "
                    + " inner join unit on unit.unit_id=goods.small_unit_id "
                    + " left join brand on brand.brand_id=goods.brand_id "
                    + " where goods_id=@goods_id", MyClass.MysqlClass.Connection);
                com.Parameters.AddWithValue("@goods_id", strGoodsID);
                com.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                _reader = com.ExecuteReader();
                if (_reader.Read())
                {
                    txtGoodsCode.Text = _reader["goods_code"].ToString();
                    txtBrand.Text = _reader["brand_name"].ToString();
                    txtGoodsName.Text = _reader["goods_name"].ToString();
                    txtModel.Text = _reader["model"].ToString();
                    txtSpec.Text = _reader["spec"].ToString();
                    mstrSmallUnitName = _reader["unit_name"].ToString();

                    if (int.Parse(_reader["enabled_inventory_alert"].ToString()) == 1)
                    {
                        // Setting IsChecked also raises the Checked or Unchecked handler; the grid
                        // visibility is set here as well, so it matches even when the value does
                        // not change.
                        chkEnableInventoryAlert.IsChecked = true;
                        grd.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkEnableInventoryAlert.IsChecked = false;
                        grd.Visibility = Visibility.Hidden;
                    }
                }
                if (_reader != null)
                {
                    if (!_reader.IsClosed)
                    {
                        // The reader is closed before LoadDataFromDB, because that method runs a
                        // second reader on the same shared connection and MySQL allows only one
                        // open reader per connection.
                        _reader.Close();
                    }
                    _reader = null;
                }
                LoadDataFromDB(strGoodsID,mstrSmallUnitName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (_reader != null)
                {
                    if (!_reader.IsClosed)
                    {
                        _reader.Close();
                    }
                    _reader = null;
                }
            }
        }

        //读取数据
        private void LoadDataFromDB(string strGoodsID, string strSmallUnitName)
        {
            int i = 0;
            MySql.Data.MySqlClient.MySqlDataReader _reader = null;
            Boolean blnRemoveable = true;

            try
            {
                // Clearing first means a reload after saving replaces the rows instead of
                // appending to them.
                mlstData.Clear();

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.GoodsEdit == 1)
                {
                    blnRemoveable = true;
                }
                else
                {
                    blnRemoveable = false;
                }

                MySql.Data.MySqlClient.MySqlCommand com = new MySql.Data.MySqlClient.MySqlCommand("select goods_inventory_alert.*,warehouse.warehouse_name " 
                    + " from goods_inventory_alert " 
                    + " left join warehouse on warehouse.warehouse_id=goods_inventory_alert.warehouse_id " 
                    + " where goods_inventory_alert.goods_id=@goods_id and goods_inventory_alert.owner_id=@owner_id" 
                    + " order by goods_inventory_alert.row_id asc", MyClass.MysqlClass.Connection);
                com.Parameters.AddWithValue("@goods_id", strGoodsID);
                com.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                com.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                _reader = com.ExecuteReader();
                i = 0;
                while (_reader.Read())
                {
                    // SN is renumbered 1, 2, 3 in row_id order on every load, so SN values are
                    // positions in the grid and not database keys.
                    i = i + 1;
                    MyClass.InventoryAlertClass myData = new MyClass.InventoryAlertClass();
                    myData.SN = i;
                    myData.IsVisible = true;
                    
                    myData.RowID = int.Parse(_reader["row_id"].ToString());
                    myData.WarehouseID = _reader["warehouse_id"].ToString();
                    myData.WarehouseName = _reader["warehouse_name"].ToString();
                    // The stored quantity is rounded to SysPara.QtyDP decimal places for display,
                    // which matches the precision the KeyDown filter allows.
                    myData.MinQty = MyClass.gFun.MyRound(decimal.Parse(_reader["min_qty_small_unit"].ToString()), MyClass.gVar.SysPara.QtyDP).ToString();
                    if (strSmallUnitName != null)
                    {
                        myData.UnitName = strSmallUnitName;
                    }
                    // Loaded rows get a remove button only for users with edit rights, whereas new
                    // and default rows always get one.
                    myData.IsVisibleRemoveBtn = blnRemoveable;
                    mlstData.Add(myData);
                }
                if (_reader != null)
                {
                    if (!_reader.IsClosed)
                    {
                        _reader.Close();
                    }
                    _reader = null;
                }
                
                // A goods item with no saved alerts starts with one blank row per warehouse
                // instead of an empty grid.
                if(mlstData.Count<=0)
                {
                    ShowInitWarehouses();
                }

                //Show Datagrid    
                grd.ItemsSource = null;
                // Assigning null first forces the grid to rebind, even though the same collection
                // object is assigned again.
                grd.ItemsSource = mlstData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (_reader != null)
                {
                    if (!_reader.IsClosed)
                    {
                        _reader.Close();
                    }
                    _reader = null;
                }
            }
        }

        //在TextBox中不可以输入其它字符
        private void txtMinQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set to the helper's result; in WPF a true value stops the key from
            // reaching the TextBox, so only keys the helper accepts for a decimal with QtyDP
            // places get through.
            e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, MyClass.gVar.SysPara.QtyDP, false);
        }

        //添加新行
        private void NewRow(int intSN)
        {
            try
            {
                MyClass.InventoryAlertClass myData = new MyClass.InventoryAlertClass();
                myData.SN = intSN;
                myData.RowID= -1;
                myData.IsVisible = true;
                myData.UnitName = mstrSmallUnitName; //将小包装单位写到表格
                // A null warehouse makes btnSave_Click refuse to save until one is chosen for this
                // row.
                myData.WarehouseID = null;
                myData.WarehouseName = null;
                myData.IsVisibleRemoveBtn = true;
                mlstData.Add(myData);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkEnableInventoryAlert_Checked(object sender, RoutedEventArgs e)
        {
            // Only the grid's visibility changes here; the rows are kept, and whether they are
            // saved depends on the checkbox state at save time.
            grd.Visibility = Visibility.Visible;
        }

        private void chkEnableInventoryAlert_Unchecked(object sender, RoutedEventArgs e)
        {
            grd.Visibility = Visibility.Hidden;
        }

        //添加新行
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intSN;
            try
            {
                if (mlstData.Count > 0)
                {
                    // The new SN follows the last row's SN, so hidden rows still count. Example:
                    // rows 1, 2 and 3 with row 3 removed give a new row 4, so SN values never
                    // repeat within the list.
                    intSN = mlstData[mlstData.Count - 1].SN + 1;
                }
                else
                {
                    intSN = 1;
                }
                NewRow(intSN);
                // Scrolls to the row just appended, which is at the end of the list.
                MyClass.sysFun.DatagridScrollIntoRow(grd, mlstData.Count - 1,false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
