/*
 * Code-behind for a goods entry and edit control that shows single-spec or multi-spec layouts and
 * loads each goods item's opening stock per warehouse from MySQL. The constructor runs control
 * setup, variable reset and spec-type loading in that order, and each step catches its own
 * exceptions and shows them in a message box. Stock loading feeds two shared collections:
 * mlstInitial (one row per warehouse for a single-spec item) and mlstSpecSource (one entry per
 * spec, each with its own colInitial rows and totals). UpdateSmallUnitNameOnInitialDataGrid writes
 * a unit name into whichever of the two the checked radio button selects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Printing;
using System.Drawing.Printing;
using System.Web.Script.Serialization;
using System.Security;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Data.OleDb;

using MySql.Data.MySqlClient;
using seltalor.MyClass;
using Microsoft.Win32;
using seltalor.GoodsFolder;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Goods_Edit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        //记上一次录入或修改时的单右商品类型
        private int mintOPType;

        //当前商品ID，从外面取
        private string mstrCurGoodsID;

        //以下两个是供多规格商品录入或修改时用，其它操作不用
        private string mstrCurGroupID;

        /// <summary>
        /// Column index in grdSpecs of the barcode column, which InitCtrls shows or collapses along
        /// with the barcode textbox and checkbox according to SysPara.EnabledBarcode.
        /// </summary>
        private const int GRID_INDEX_BARCODE = 5;

        //以下变量对应商品价格体系的id标识
        private const int PRICE_TAG_PURCHASE = 1;
        private const int PRICE_TAG_RETAIL = 2;
        private const int PRICE_TAG_WHOLESALE = 3;
        private const int PRICE_TAG_UDF_PRICE1 = 4;
        private const int PRICE_TAG_UDF_PRICE2 = 5;
        private const int PRICE_TAG_UDF_PRICE3 = 6;
        private const int PRICE_TAG_UDF_PRICE4 = 7;
        private const int PRICE_TAG_UDF_PRICE5 = 8;
        /// <summary>
        /// The _B tags repeat the first eight under the same names, each 8 higher, so
        /// PRICE_TAG_RETAIL (2) pairs with PRICE_TAG_RETAIL_B (10).
        /// </summary>
        private const int PRICE_TAG_PURCHASE_B = 9;
        private const int PRICE_TAG_RETAIL_B = 10;
        private const int PRICE_TAG_WHOLESALE_B = 11;
        private const int PRICE_TAG_UDF_PRICE1_B = 12;
        private const int PRICE_TAG_UDF_PRICE2_B = 13;
        private const int PRICE_TAG_UDF_PRICE3_B = 14;
        private const int PRICE_TAG_UDF_PRICE4_B = 15;
        private const int PRICE_TAG_UDF_PRICE5_B = 16;

        //库位字段有没有加，影响列的索引
        private const int INDEX_GOODS_LOCATION_SINGLE_SPEC = 5;
        /// <summary>
        /// InitCtrls uses this as the grdSpecs column index for the location column, and the
        /// literal 5 it uses for grdInitialDataSingleSpec matches INDEX_GOODS_LOCATION_SINGLE_SPEC;
        /// both must move if columns are inserted before them.
        /// </summary>
        private const int INDEX_GOODS_LOCATION_MULTI_SPEC = 24;//20181002





        /// <summary>
        /// Reset to false by InitVarialbe each time the variables are reinitialised.
        /// </summary>
        private bool mblnNeedToSavePicSingleSpec = false;
        /// <summary>
        /// One entry per spec; LoadInitialDataMultiSpec refills each entry's colInitial and sets
        /// its total quantity, average cost and joined locations.
        /// </summary>
        private ObservableCollection<SpecSourceClass> mlstSpecSource = new ObservableCollection<SpecSourceClass>();
        private ObservableCollection<SpecSourceClass> mlstSpecSourceOldData = new ObservableCollection<SpecSourceClass>();
        private ObservableCollection<SpecSourceClass> mlstSpecSourceForInitialData = new ObservableCollection<SpecSourceClass>();
        private ObservableCollection<SpecTypeClass> mlstSpecType = new ObservableCollection<SpecTypeClass>();
        private ObservableCollection<SpecTypeClass> mlstSpecTypeTmp = new ObservableCollection<SpecTypeClass>();
        private List<SpecClass> mlstSpec = new List<SpecClass>();
        private List<SpecClass> mlstSpecChecked = new List<SpecClass>();




        /// <summary>
        /// InitializeComponent must run first because InitCtrls reads named controls and grid
        /// columns; if any step throws, the message is shown and the later steps are skipped, so
        /// the control can be left partly set up.
        /// </summary>
        public GoodsEdit()
        {
            try
            {
                this.InitializeComponent();
                this.InitCtrls();
                this.InitVarialbe();
                this.LoadSpecTypeFromDB(false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Refills the application-wide WarehouseSource collection in place, so anything bound to
        /// that same instance sees the new list; with blnNeedCloseCnn false the connection is
        /// neither closed before nor after, leaving it as the caller had it.
        /// </summary>
        private void LoadWarehouse(int intOPType, bool blnNeedCloseCnn = true)
        {
            string strSQL;
            MySqlDataReader drTemp = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                //**********先加载一个库
                WarehouseCollection lstWarehouses;
                lstWarehouses = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                lstWarehouses.Clear();
                strSQL = "select * from warehouse where owner_id=@owner_id";
                // In add mode only warehouses with is_valid = 1 are listed; in other modes invalid
                // ones are kept so data already tied to them can still be shown.
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    //新增模式下，只读取 可用的库
                    strSQL = strSQL + " and is_valid = 1 ";
                }
                strSQL = strSQL + " order by warehouse_name ";
                MySqlCommand MyCommandTemp = new MySqlCommand(strSQL, MysqlClass.Connection);
                MyCommandTemp.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                drTemp = MyCommandTemp.ExecuteReader();
                while (drTemp.Read())
                {
                    WarehouseClass wh = new WarehouseClass();
                    wh.WarehouseID = drTemp["warehouse_id"].ToString();
                    wh.WarehouseName = drTemp["warehouse_name"].ToString();

                    lstWarehouses.Add(wh);
                }
                // Stores back the same instance that was cleared and refilled above.
                Application.Current.Resources["WarehouseSource"] = lstWarehouses;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closing the reader before the connection matters because MySQL allows only one
                // open reader per connection.
                if (drTemp != null)
                {
                    if (!drTemp.IsClosed)
                    {
                        drTemp.Close();
                    }
                }
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }


            }

        }


        /// <summary>
        /// Writes the name into mlstInitial when single spec is checked, otherwise into
        /// SmallUnitName of every mlstSpecSource entry; empty lists leave nothing changed.
        /// </summary>
        private void UpdateSmallUnitNameOnInitialDataGrid(string strSmallUnitName)
        {
            int i = 0;
            try
            {
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    for (i = 0; i < mlstInitial.Count; i++)
                    {
                        mlstInitial[i].UnitName = strSmallUnitName;
                    }

                }
                else
                {
                    for (i = 0; i < mlstSpecSource.Count; i++)
                    {
                        mlstSpecSource[i].SmallUnitName = strSmallUnitName;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one row per warehouse of the owner with quantity, cost and amount "0", then,
        /// outside add mode and with a goods ID, overlays the stored goods_initial values onto the
        /// matching rows. For example with warehouses A and B and a stored row only for B, A stays
        /// at zero and B gets its values rounded, such as qty 3.456 with QtyDP 2 giving "3.46".
        /// </summary>
        private void LoadInitialDataSingleSpec(int intOPType, string strGoodsID, string strSmallUnitName)
        {
            string strSQL, strWarehouseID;
            int i = 0;
            MySqlDataReader drTemp = null;

            try
            {

                // Closes any connection left open before the first query; the finally block closes
                // it again at the end.
                MysqlClass.CloseCnn();
                mlstInitial.Clear();

                //**********先加载一个库
                strSQL = "select * from warehouse where owner_id=@owner_id";
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    //新增模式下，只读取 可用的库
                    strSQL = strSQL + " and is_valid=1 ";
                }
                strSQL = strSQL + " order by warehouse_name asc ";
                MySqlCommand MyCommandTemp = new MySqlCommand(strSQL, MysqlClass.Connection);
                MyCommandTemp.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                drTemp = MyCommandTemp.ExecuteReader();
                while (drTemp.Read())
                {
                    InitialClass init = new InitialClass();
                    init.WarehouseID = drTemp["warehouse_id"].ToString();
                    init.WarehouseName = drTemp["warehouse_name"].ToString();
                    init.InitialQty = "0";
                    init.UnitCost = "0";
                    init.Amount = "0";
                    mlstInitial.Add(init);
                }
                // The first reader must be closed before the second ExecuteReader runs on the same
                // connection.
                if (drTemp != null)
                {
                    if (!drTemp.IsClosed)
                    {
                        drTemp.Close();
                    }
                    drTemp = null;
                }
                //**********有商品ID传进来说明不是新增，才读取现在的库
                if (intOPType != gConst.OP_TYPE_ADD)
                {
                    if (strGoodsID != null)
                    {
                        strSQL = "select *  from goods_initial   where goods_id=@goods_id order by warehouse_id asc";
                        MyCommandTemp = new MySqlCommand(strSQL, MysqlClass.Connection);
                        MyCommandTemp.Parameters.AddWithValue("@goods_id", strGoodsID);
                        drTemp = MyCommandTemp.ExecuteReader();
                        while (drTemp.Read())
                        {
                            strWarehouseID = drTemp["warehouse_id"].ToString();
                            // Matching is by warehouse ID string and stops at the first hit; a
                            // stored row whose warehouse is not in the list (for example an
                            // invalid one) is dropped.
                            for (i = 0; i <= mlstInitial.Count - 1; i++)
                            {
                                if (string.Compare(mlstInitial[i].WarehouseID, strWarehouseID) == 0)
                                {
                                    mlstInitial[i].InitialQty = Math.Round(decimal.Parse(drTemp["initial_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                                    mlstInitial[i].UnitCost = Math.Round(decimal.Parse(drTemp["initial_unit_cost"].ToString()), gVar.SysPara.PriceDP).ToString();
                                    mlstInitial[i].Amount = Math.Round(decimal.Parse(drTemp["initial_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                    // The unit name is set only on rows that had stored data, so
                                    // rows still at zero keep whatever UnitName the new
                                    // InitialClass carries.
                                    if (strSmallUnitName != null)
                                    {
                                        mlstInitial[i].UnitName = strSmallUnitName;
                                    }

                                    //库位，暂时写只适用于单规格的逻辑代码
                                    mlstInitial[i].GoodsLocation = drTemp["location"].ToString();

                                    break;
                                }
                            }
                        }
                    }
                }
                if (drTemp != null)
                {
                    if (!drTemp.IsClosed)
                    {
                        drTemp.Close();
                    }
                    drTemp = null;
                }
                // Setting ItemsSource to null first makes the grid rebind even though the same
                // mlstInitial instance is assigned again.
                grdInitialDataSingleSpec.ItemsSource = null;
                grdInitialDataSingleSpec.ItemsSource = mlstInitial;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drTemp != null)
                {
                    if (!drTemp.IsClosed)
                    {
                        drTemp.Close();
                    }
                    drTemp = null;
                }
                MysqlClass.CloseCnn();

            }

        }

        /// <summary>
        /// For every mlstSpecSource entry, reloads that spec's stock rows per warehouse and derives
        /// its totals; if the list is empty nothing is queried. Unlike LoadInitialDataSingleSpec it
        /// does not call MysqlClass.CloseCnn, and strGroupID and intOPType are not read.
        /// </summary>
        private void LoadInitialDataMultiSpec(int intOPType, string strGroupID, string strSmallUnitName)
        {
            string strSQL, strTmpGoodsID;
            string strTmpAllGoodsLocation = null;
            MySqlDataReader drTemp = null;
            int i;

            decimal decInitialTotalQty;
            decimal decAvgUnitCost;
            decimal decGoodsAmount;

            try
            {
                for (i = 0; i < mlstSpecSource.Count; i++)
                {
                    strTmpGoodsID = mlstSpecSource[i].GoodsID;
                    decInitialTotalQty = 0;
                    decAvgUnitCost = 0;
                    decGoodsAmount = 0;
                    mlstSpecSource[i].colInitial.Clear();

                    // The WHERE clause filters on goods_initial.goods_id, so rows without a
                    // goods_initial match drop out and the left join keeps only warehouses that
                    // have stored data for this spec.
                    strSQL = "select goods_initial.*,warehouse.warehouse_name " +
                        " from warehouse " +
                        " left join goods_initial on warehouse.warehouse_id=goods_initial.warehouse_id " +
                        " where goods_initial.goods_id=@goods_id" +
                        " order by goods_initial.warehouse_id asc ";

                    MySqlCommand MyCommandTemp = new MySqlCommand(strSQL, MysqlClass.Connection);
                    MyCommandTemp.Parameters.AddWithValue("@goods_id", strTmpGoodsID);
                    drTemp = MyCommandTemp.ExecuteReader();
                    strTmpAllGoodsLocation = null;
                    while (drTemp.Read())
                    {
                        InitialClass init = new InitialClass();
                        init.WarehouseID = drTemp["warehouse_id"].ToString();
                        init.WarehouseName = drTemp["warehouse_name"].ToString();
                        if (strSmallUnitName != null)
                        {
                            init.UnitName = strSmallUnitName;
                        }
                        init.InitialQty = Math.Round(decimal.Parse(drTemp["initial_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                        init.UnitCost = Math.Round(decimal.Parse(drTemp["initial_unit_cost"].ToString()), gVar.SysPara.PriceDP).ToString();
                        init.Amount = Math.Round(decimal.Parse(drTemp["initial_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                        init.GoodsLocation = drTemp["location"].ToString();
                        if (drTemp["location"] != null)
                        {
                            init.GoodsLocation = drTemp["location"].ToString();
                            // Locations are joined with commas: "A1" then "B2" gives "A1,B2"; the
                            // first one is appended to null, which in C# yields just "A1".
                            if (strTmpAllGoodsLocation != null)
                            {
                                strTmpAllGoodsLocation = strTmpAllGoodsLocation + ",";
                            }
                            strTmpAllGoodsLocation = strTmpAllGoodsLocation + init.GoodsLocation;
                        }

                        // Totals are summed from the already rounded strings, so they add up the
                        // displayed values, not the raw database values.
                        decInitialTotalQty = decInitialTotalQty + decimal.Parse(init.InitialQty);
                        decGoodsAmount = decGoodsAmount + decimal.Parse(init.Amount);

                        mlstSpecSource[i].colInitial.Add(init);
                    }

                    if (drTemp != null)
                    {
                        if (!drTemp.IsClosed)
                        {
                            drTemp.Close();
                        }
                        drTemp = null;
                    }

                    // Average cost is total amount over total quantity, e.g. amounts 100 and 50
                    // over quantities 10 and 5 give 150 / 15 = 10; a zero total quantity gives 0
                    // instead of dividing by zero.
                    if (decInitialTotalQty != 0)
                    {
                        decAvgUnitCost = decGoodsAmount / decInitialTotalQty;
                    }
                    else
                    {
                        decAvgUnitCost = 0;
                    }

                    // Rounding uses the system decimal places for quantity and price, matching the
                    // per-row values above.
                    mlstSpecSource[i].InitialTotalQty = Math.Round(decInitialTotalQty, gVar.SysPara.QtyDP).ToString();
                    mlstSpecSource[i].AvgUnitCost = Math.Round(decAvgUnitCost, gVar.SysPara.PriceDP).ToString();
                    mlstSpecSource[i].GoodsAllLocation = strTmpAllGoodsLocation;

                    if (drTemp != null)
                    {
                        if (!drTemp.IsClosed)
                        {
                            drTemp.Close();
                        }
                        drTemp = null;
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (drTemp != null)
                {
                    if (!drTemp.IsClosed)
                    {
                        drTemp.Close();
                    }
                    drTemp = null;
                }

            }
        }



        //控件初始化
        private void InitCtrls()
        {
            try
            {
                // Clears the current category state so each setup starts with no category chosen.
                mstrCurCategoryID = "";
                mstrCurCategoryName = null;

                //是否显示条码列
                if (gVar.SysPara.EnabledBarcode)
                {
                    txtBarcode.Visibility = Visibility.Visible;
                    chkAutoGenBarcode.Visibility = Visibility.Visible;
                    grdSpecs.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    txtBarcode.Visibility = Visibility.Collapsed;
                    chkAutoGenBarcode.Visibility = Visibility.Collapsed;
                    grdSpecs.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                //********隐藏多规格面版的部分不用的控件
                spSepc1.Visibility = Visibility.Collapsed;
                spSepc2.Visibility = Visibility.Collapsed;
                spSepc3.Visibility = Visibility.Collapsed;

                cboBigUnit.Visibility = Visibility.Collapsed;
                txtOne.Visibility = Visibility.Collapsed;
                txtEqualSign.Visibility = Visibility.Collapsed;
                txtConversionRate.Visibility = Visibility.Collapsed;
                txtSmallUnit.Visibility = Visibility.Collapsed;
                spPriceForBigUnit.Visibility = Visibility.Collapsed;

                //隐藏所有检查多选后生成数据网格里的控件
                grdSpecs.Visibility = Visibility.Collapsed;
                // Columns 1 to 3 of grdSpecs are hidden from the start along with the grid itself.
                grdSpecs.Columns[1].Visibility = Visibility.Collapsed;
                grdSpecs.Columns[2].Visibility = Visibility.Collapsed;
                grdSpecs.Columns[3].Visibility = Visibility.Collapsed;

                //初始化库存资料界面
                if (gVar.SysPara.EnabledGoodsLocation)
                {
                    txtTitleOfInitialData.Text = gFun.ReadTextFromLanguage("10626"); //"初始化库存." & str商品单位	
                    grdInitialDataSingleSpec.Columns[5].Visibility = Visibility.Visible;
                    grdSpecs.Columns[INDEX_GOODS_LOCATION_MULTI_SPEC].Visibility = Visibility.Visible;
                }
                else
                {
                    txtTitleOfInitialData.Text = gFun.ReadTextFromLanguage("10043"); //"初始化库存"
                    grdInitialDataSingleSpec.Columns[5].Visibility = Visibility.Collapsed;
                    grdSpecs.Columns[INDEX_GOODS_LOCATION_MULTI_SPEC].Visibility = Visibility.Collapsed;
                }

                //********加载下拉控件数据
                string strSQL = "select * from brand where owner_id=" + gVar.gstrOwnerID + " order by brand_name";
                sysFun.cboLoadFromDB(cboBrand, strSQL, true, false, 0);

                strSQL = "select * from goods_grade where owner_id=" + gVar.gstrOwnerID + " order by grade_id";
                sysFun.cboLoadFromDB(cboGrade, strSQL, true, false, 0);

                strSQL = "select * from production_place where owner_id=" + gVar.gstrOwnerID + " order by name";
                sysFun.cboLoadFromDB(cboProductionPlace, strSQL, true, false, 0);

                strSQL = "select unit_id,unit_name from unit where owner_id=" + gVar.gstrOwnerID + " order by unit_name";
                sysFun.cboLoadFromDB(cboSmallUnit, strSQL, true, false, 0);

                strSQL = "select unit_id,unit_name from unit where owner_id=" + gVar.gstrOwnerID + " order by unit_name";
                sysFun.cboLoadFromDB(cboBigUnit, strSQL, true, false, 0);

                // The remove-picture icon starts hidden.
                imgRemovePic.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }



        //全局变量初始化
        private void InitVarialbe()
        {
            // Each list is cleared rather than replaced, so anything that holds the same instance
            // sees it empty.
            try
            {
                //供多规格初始化录入用 独立于 mlstSpec;
                if (mlstSpec != null)
                {
                    mlstSpec.Clear();
                }

                if (mlstSpecChecked != null)
                {
                    mlstSpecChecked.Clear();
                }

                if (mlstSpecTypeTmp != null)
                {
                    mlstSpecTypeTmp.Clear();
                }

                mblnNeedToSavePicSingleSpec = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Both radio buttons call the same routine, so changes to the spec and unit layout belong
        /// in SetVisibleForSpecAndUnit and not in these handlers.
        /// </summary>
        private void rdobtnSingleSpec_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleForSpecAndUnit();
        }

        private void rdobtnMultiSpec_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleForSpecAndUnit();
        }

    }







}
