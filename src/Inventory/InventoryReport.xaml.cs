/*
 * Shows a paged stock report of inventory-tracked goods in a WPF user control, with optional cost,
 * double-unit and low-stock views. RefreshGrid drives each search: it fixes whether cost is shown,
 * then LoadGoodsFromDB builds and runs the goods query into mDataSetGoods, merges on-hand,
 * in-transit and latest-cost figures by goods_id, drops filtered rows, and has UpdateData fill
 * derived columns and totals. ShowPaging then slices that one in-memory table into the grid, and
 * the paging buttons and page-size box only re-slice it without querying again. mblnFirstTimeLoad
 * keeps InitCtrls from writing user settings back to the ini store, and the first Loaded event
 * runs the initial search.
 */
using System;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MySql.Data.MySqlClient;
using System.Windows.Controls.Primitives;
using seltalor.MyClass;

namespace seltalor.Inventory
{
    public partial class InventoryReport : UserControl
    {
        /// <summary>
        /// Grid column positions in the XAML column order; each must move with its column, or the
        /// visibility switches below hide the wrong one. Columns 15 to 18 are also toggled by
        /// number with the double-unit setting, and INDEX_UDF1 starts five consecutive UDF columns.
        /// </summary>
        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;
        private const int INDEX_UNIT_COST = 9;
        private const int INDEX_COST_AMOUNT = 10;
        private const int INDEX_MIN_INVENTORY = 13;
        private const int INDEX_LU = 14;
        private const int INDEX_UDF1 = 20;

        /// <summary>
        /// Holds the whole result of the last search; table 0, filled as "inventory" by
        /// MakeDataSet, is the source for paging, totals, export and row numbering.
        /// </summary>
        DataSet mDataSetGoods = new DataSet();
        string mstrCurCategoryID;
        string mstrCurCategoryName;
        /// <summary>
        /// -1 means no category chosen; LoadGoodsFromDB filters by category only for a level above
        /// 0, so a root pick also means no filter.
        /// </summary>
        int mintCurCategoryLevel = -1;

        /// <summary>
        /// Page state shared by ShowPaging and grd_LoadingRow; mintTotalPage is rebuilt on each
        /// ShowPaging from the current row count.
        /// </summary>
        int mintCurPage = 1;
        int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        int mintTotalPage;

        /// <summary>
        /// Captured once per RefreshGrid and read by LoadGoodsFromDB, UpdateData and export; the
        /// unit_cost and cost_amount columns exist in the table only when it was true for the
        /// query, so the checkbox is not read directly after that.
        /// </summary>
        bool mblnNeedShowCost;
        /// <summary>
        /// Stays true until the first Loaded event; while true, the checkbox and page-size handlers
        /// skip their ini writes, so values loaded in InitCtrls are not saved back.
        /// </summary>
        bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Goods id of the grid's selected row, kept by grd_SelectionChanged for the double-click
        /// detail view; null when nothing is selected.
        /// </summary>
        string mstrGoodsID;

        /// <summary>
        /// Bound to progressBar.SetValue in InitCtrls. Being static, it is shared by every
        /// instance, and each new instance's InitCtrls rebinds it to that instance's progress bar.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        public void ShowProgressBar(double dblProgress)
        {
            // Runs SetValue through the dispatcher at Background priority; InitCtrls must have
            // assigned the delegate first.
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }
        public void SetProgressBarVisible(bool blnIsVisible)
        {

            // Showing the bar resets it to 0; hiding leaves its value as it is and uses Hidden, so
            // the bar keeps its layout space.
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;
            }
        }

        public InventoryReport()
        {
            try
            {
                InitializeComponent();

                mblnFirstTimeLoad = true;

                InitCtrls();
                // The grid and paging bar stay collapsed from here until a search succeeds; the
                // first data load waits for uc_Loaded.
                SetVisible(false);
            }
            catch (Exception ex)
            {
                // Any setup error is only shown in a message box; the control is still created.
                MessageBox.Show(ex.Message);
            }
        }
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // A new search always starts at page 1, whatever page was being shown.
                mintCurPage = 1;

                // Cost visibility is fixed here, before the query, because LoadGoodsFromDB adds
                // the cost columns and runs the cost calculation only when this flag is true.
                mblnNeedShowCost = NeedShowCost();

                // Cleared so that a search without cost, or a failed one, does not leave an older
                // total on screen.
                txtTotalCost.Text = "";

                if (mblnNeedShowCost)
                {
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_COST_AMOUNT].Visibility = Visibility.Visible;
                    spTotalCost.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_COST_AMOUNT].Visibility = Visibility.Collapsed;
                    spTotalCost.Visibility = Visibility.Collapsed;
                }

                // On failure the previous page stays in the grid; on success the page is rebuilt
                // from page 1 and the chosen warehouse is saved as this user's default for the
                // next InitCtrls.
                if (LoadGoodsFromDB(blnNeedCloseCnn))
                {
                    ShowPaging(mintCurPage);
                    SetVisible(true);
                    if (cboWarehouse.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in every outcome, so uc_Loaded will not re-run the search until other
                // code sets the flag again.
                gVar.NeedRefresh_InventoryReport = false;
                Mouse.OverrideCursor = null;
            }
        }
        private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadGoodsStatus(cboStatus, 1);

                SetProgressBarVisible(false);


                txtCurrencyCodeSummary.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtSymbolTotalCost.Text = gVar.PrimaryCurrency.CurrencySymbol;

                //read export right
                if (gVar.gUser.InventoryReportExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                // The minimum-stock column and the low-stock checkbox appear together;
                // LoadGoodsFromDB adds min_stock_new to the query under the same test.
                if (sysFun.CanUseInventoryAlert())
                {
                    grd.Columns[INDEX_MIN_INVENTORY].Visibility = Visibility.Visible;
                    chkOnlyShowInventoryAlertProducts.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_MIN_INVENTORY].Visibility = Visibility.Collapsed;
                    chkOnlyShowInventoryAlertProducts.Visibility = Visibility.Collapsed;
                }

                // Double units switch on the large-unit column at INDEX_LU and the four columns
                // after it; UpdateData fills the matching *_lu text columns.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    grd.Columns[INDEX_LU].Visibility = Visibility.Visible;

                    grd.Columns[15].Visibility = Visibility.Visible;
                    grd.Columns[16].Visibility = Visibility.Visible;
                    grd.Columns[17].Visibility = Visibility.Visible;
                    grd.Columns[18].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_LU].Visibility = Visibility.Collapsed;

                    grd.Columns[15].Visibility = Visibility.Collapsed;
                    grd.Columns[16].Visibility = Visibility.Collapsed;
                    grd.Columns[17].Visibility = Visibility.Collapsed;
                    grd.Columns[18].Visibility = Visibility.Collapsed;
                }

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                #region udf
                // Each of the five UDF flags shows its column and sets its header from the
                // configured name; udfIndex steps by one after each, so the columns must stay
                // adjacent from INDEX_UDF1.
                int udfIndex = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Visible;
                    grd.Columns[udfIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Collapsed;
                }
                udfIndex++;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Visible;
                    grd.Columns[udfIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Collapsed;
                }
                udfIndex++;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Visible;
                    grd.Columns[udfIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Collapsed;
                }
                udfIndex++;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Visible;
                    grd.Columns[udfIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Collapsed;
                }
                udfIndex++;

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Visible;
                    grd.Columns[udfIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[udfIndex].Visibility = Visibility.Collapsed;
                }
                #endregion


                // Cost columns start hidden for everyone; only users who may view cost get the
                // checkbox, and RefreshGrid shows the columns when that box is ticked.
                chkShowCost.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_COST_AMOUNT].Visibility = Visibility.Collapsed;
                spTotalCost.Visibility = Visibility.Collapsed;
                if (gVar.gUser.CanViewCost())
                {
                    chkShowCost.Visibility = Visibility.Visible;
                }

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    imgTooltipSmallUnit.Visibility = Visibility.Visible;
                }
                else
                {
                    imgTooltipSmallUnit.Visibility = Visibility.Collapsed;
                }

                //default value
                dateInventory.SelectedDate = null;

                // Page size comes from this user's saved PAGE_SIZE, defaulting to 20; any
                // SelectionChanged this raises is ignored because mblnFirstTimeLoad is still true.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "PAGE_SIZE", "20"), 500);



                //Load Warehouse
                WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse, 0);
                // Uses the saved default warehouse, or -1 when none was saved; if no item carries
                // that value, SelectedValue stays null and the first item is chosen instead.
                cboWarehouse.SelectedValue = sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "DEF_WAREHOUSE_ID_CBO", "-1");
                if (cboWarehouse.SelectedValue==null)
                {
                    cboWarehouse.SelectedIndex = 0;

                }

                // The saved flag is 1 or 0, and the Checked handler skips its ini write during
                // first load; a non-numeric saved value throws, and the catch below then skips the
                // remaining setup.
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "HIDE_ZERO_INVENTORY", "0"))==1)
                {
                    chkHideZeroInventory.IsChecked = true;
                }
                else
                {
                    chkHideZeroInventory.IsChecked = false;
                }

                //Init ProgressBar
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // These calls must come after the delegate assignment above, since ShowProgressBar
                // invokes that delegate.
                SetProgressBarVisible(false);
                ShowProgressBar(0);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDate;
            string strWarehouseName = null;

            try
            {
                // An empty result ends here, before the button is disabled or the cursor changed.
                if (mDataSetGoods.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                // The button is disabled for the length of the export; the finally block restores
                // it and the cursor.
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                // Without a chosen date, strDate stays null for the export.
                if (dateInventory.SelectedDate != null)
                {
                    strDate = gFun.FormatDate(dateInventory.SelectedDate.Value);
                }
                else
                {
                    strDate = null;
                }



                // With no warehouse selected, the export uses a language-table text instead of the
                // combo text.
                if (cboWarehouse.SelectedValue==null)
                {
                    strWarehouseName=gFun.ReadTextFromLanguage("10061");

                }
                else
                {
                    strWarehouseName= cboWarehouse.Text;
                }


                // Exports the whole in-memory table, not just the visible page, together with the
                // on-screen totals; the bar is hidden only when the export reports success.
                if (ExcelHelper.ExportInventoryReport(this, mDataSetGoods, strDate, strWarehouseName
                    , txtTotalQty.Text, txtTotalQtyBeingPurchased.Text, mblnNeedShowCost, txtTotalCost.Text))
                {
                    SetProgressBarVisible(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every path, including a thrown exception, so the button is re-enabled
                // after each export attempt.
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // The host window is cast to MainWindow, and the cast throws for any other window
            // type.
            Window win = Window.GetWindow(this);
            MainWindow mainWin = (MainWindow)win;
            mainWin.OpenTab(sender, e, intMsgID);
        }
        private bool NeedShowCost()
        {
            // Needs both the user's cost permission and the checkbox; the checkbox alone is not
            // enough.
            if (gVar.gUser.CanViewCost())
            {
                if (chkShowCost.IsChecked == true)
                {
                    return true;
                }
            }
            return false;
        }
        private bool LoadGoodsFromDB(bool blnNeedCloseCnn = true)
        {

            string strSqlSelect = null;
            string strSqlFrom = null;
            string strSqlWhere = null;

            //Search string
            string strKeywords = null;
            string strGoodsCode = null;
            string strSearch = null;

            string strGoodsStatus = null;
            string strCategoryAllID = null;

            string strWarehouseID = null;
            string strInventoryDate = null;

            bool blnExistsSearchIDs = false; //table GOODS exists search goods ids

            DataTable dtInventoryQty;
            DataTable dtInTransitQty;
            bool blnSuccess = false;

            try
            {
                // With cost shown, all costs are recalculated first, with this control passed in;
                // a false result ends the load before mDataSetGoods is cleared, so the old rows
                // remain.
                if (mblnNeedShowCost)
                {
                    SetProgressBarVisible(true);
                    if (CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_REPORT, this))
                    {

                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    ShowProgressBar(0);
                }

                //Get Warehouse ID
                if (chkOnlyShowInventoryAlertProducts.IsChecked==true)
                {
                    // The low-stock view forces the warehouse combo to 0; this also changes the
                    // visible selection and, after a successful load, the saved default warehouse.
                    cboWarehouse.SelectedValue = 0;
                }




                // A null or 0 warehouse leaves strWarehouseID null, so the stock, in-transit and
                // cost queries get no warehouse id; int.Parse assumes the selected value is
                // numeric.
                if (cboWarehouse.SelectedValue != null && int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                else
                {
                    strWarehouseID = null;
                }

                //Inventory date

                if (dateInventory.SelectedDate != null)
                {
                    // The date is passed as a formatted date-time; without one, strInventoryDate
                    // stays null.
                    strInventoryDate = gFun.FormatDateTime(dateInventory.SelectedDate.Value, true);
                }

                // Clears the rows of the previous search; MakeDataSet clears again before filling.
                mDataSetGoods.Clear();
                // DISTINCT goods columns, plus a language text for valid or invalid status and a
                // colour: Black for is_valid 1 and Red otherwise.
                strSqlSelect = "SELECT DISTINCT goods.owner_id,goods.goods_id,goods_code,goods.category_id,goods_category.category_name,goods_name,tblsmall_unit.unit_name as small_unit_name,goods.remark,goods.is_valid,goods.enabled_inventory_alert,goods.min_stock,if (goods.is_valid=0," + gFun.SngQuote(gFun.ReadTextFromLanguage("10060")) + "," + gFun.SngQuote(gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note ,(CASE goods.is_valid  WHEN 1 THEN 'Black'  ELSE 'Red' END) as status_color";

                if (gVar.SysPara.EnabledBarcode)
                {
                    strSqlSelect = strSqlSelect + ",barcode";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    strSqlSelect = strSqlSelect + ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledModel)
                {
                    strSqlSelect = strSqlSelect + ",model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strSqlSelect = strSqlSelect + ",spec";
                }
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    // With double units, the rate text reads 1, the big unit name, =, the rate
                    // formatted to ConversationRateDP places, then the small unit name; goods with
                    // enabled_double_units 0 get NULL for both this text and big_unit_name.
                    strSqlSelect = strSqlSelect + ",enabled_double_units,unit_conversion_rate,IF(enabled_double_units=0,NULL,CONCAT_WS('','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + gVar.SysPara.ConversationRateDP + "),tblsmall_unit.unit_name)) AS new_unit_conversion_rate,IF(enabled_double_units=0,null,tblbig_unit.unit_name) AS big_unit_name ";
                }

                //UDF
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSqlSelect = strSqlSelect + ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSqlSelect = strSqlSelect + ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSqlSelect = strSqlSelect + ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSqlSelect = strSqlSelect + ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSqlSelect = strSqlSelect + ",goods.udf5 as goods_udf5";
                    }
                }

                // Quantity columns are seeded with 0 so that decimal.Parse in UpdateData and
                // RemoveRowsInDataTable meets a number before the merges below overwrite them;
                // is_updated_total_qty 0 tells UpdateData that total_qty is still to be computed.
                strSqlSelect = strSqlSelect + ",CONVERT(0,DECIMAL(16,6)) as inventory_qty_su,CONVERT(0,DECIMAL(16,6)) as in_transit_qty_su,CONVERT(0,DECIMAL(16,6)) AS total_qty,0 AS is_updated_total_qty ";//库存合计
                // Text columns for the large-unit display, filled by UpdateData;
                // updated_inventory_qty_lu 0 marks a row not yet formatted.
                strSqlSelect = strSqlSelect + ",'' AS inventory_qty_lu,'' AS in_transit_qty_lu,0 AS updated_inventory_qty_lu,'' as total_qty_lu"; //use lu

                //cost
                if (mblnNeedShowCost)
                {
                    // Cost columns start empty, and the primary currency's symbol, code and a rate
                    // of 1 are added as constants on every row.
                    strSqlSelect = strSqlSelect + ",'' as unit_cost, '' as cost_amount"
                                                + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ,1 as ex_rate_new ," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";  //底部货币数据信息 
                }

                //Minimum Inventory level
                if (sysFun.CanUseInventoryAlert() == true)
                {
                    // min_stock_new is the rounded display value; the raw min_stock selected above
                    // is what the low-stock filter compares.
                    strSqlSelect = strSqlSelect + " ,ROUND(goods.min_stock," + gVar.SysPara.QtyDP + ") AS min_stock_new ";
                }

                //From
                strSqlFrom = " FROM goods ";
                // LEFT JOINs keep goods whose category or small unit is missing, with NULL names.
                strSqlFrom = strSqlFrom +
                                   @" LEFT JOIN goods_category ON goods.category_id=goods_category.category_id 
                                      LEFT JOIN unit tblsmall_unit ON goods.small_unit_id=tblsmall_unit.unit_id ";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSqlFrom = strSqlFrom + " LEFT JOIN unit tblbig_unit ON goods.big_unit_id=tblbig_unit.unit_id ";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    strSqlFrom = strSqlFrom + " LEFT JOIN brand ON goods.brand_id=brand.brand_id ";
                }

                //where,
                strSqlWhere = " WHERE goods.owner_id=" + gVar.gstrOwnerID;
                // Only this owner's goods, and only those with inventory tracking on, are listed.
                strSqlWhere = strSqlWhere + " and goods.track_inventory=1 ";

                //search condition
                strKeywords = txtKeywords.Text.Trim().ToLower();
                // Keywords are trimmed and lowercased; a keyword or code filter sets
                // blnExistsSearchIDs, so the follow-up quantity queries are limited to the goods
                // actually found.
                if (strKeywords.Length > 0)
                {
                    blnExistsSearchIDs = true;
                    strSqlWhere = strSqlWhere + sysFun.GetWhereGoodsSearch(strKeywords);
                }

                //Goods Status
                if (cboStatus.SelectedIndex == 1)
                {
                    // Status index 1 keeps valid goods and index 2 invalid ones; any other index
                    // applies no status filter, and strGoodsStatus carries the same choice to the
                    // quantity queries.
                    strSqlWhere = strSqlWhere + " and goods.is_valid =1 ";
                    strGoodsStatus = "1";
                }
                else if (cboStatus.SelectedIndex == 2)
                {
                    strSqlWhere = strSqlWhere + " and goods.is_valid =0 ";
                    strGoodsStatus = "0";
                }
                else
                {
                    strGoodsStatus = null;
                }

                //goods Code
                strGoodsCode = txtGoodsCode.Text.Trim();
                if (strGoodsCode.Length > 0)
                {
                    blnExistsSearchIDs = true;
                    // The goods code is matched with LIKE through gFun.SqlLike; unlike keywords,
                    // it is not lowercased.
                    strSqlWhere = strSqlWhere + " and goods.goods_code like  " + gFun.SqlLike(strGoodsCode) + "";
                }

                //Goods Category
                if (mstrCurCategoryID != null && mintCurCategoryLevel > 0) //0 is root
                {
                    // Only a category below the top level adds a filter, since -1 means none; the
                    // id list from GetAllCategoryID is placed after IN as it is, and an empty list
                    // adds nothing.
                    strCategoryAllID = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strCategoryAllID.Length > 0)
                    {
                        strSqlWhere = strSqlWhere + " and goods.category_id in " + strCategoryAllID + "";
                    }
                }


                strSqlSelect = strSqlSelect + strSqlFrom;
                strSqlSelect = strSqlSelect + strSqlWhere;

                // Ordering by goods code fixes the row order that paging, row numbers and export
                // follow.
                strSqlSelect = strSqlSelect + @" order by goods.goods_code" ;


                // Later steps still run when this fails; this result is what the whole method
                // returns.
                blnSuccess = MakeDataSet(strSqlSelect);
                //get goods ids
                if (blnExistsSearchIDs)
                {
                    // The goods ids of the fetched rows become the narrowing filter; without
                    // keyword or code filters, strSearch stays null and the quantity queries are
                    // narrowed only by warehouse, date, category and status.
                    strSearch = sysFun.GetAllGoodsIDsInDataTable(mDataSetGoods.Tables[0], true);
                }

               

                // Stock on hand in small units is fetched and written into each goods row's
                // inventory_qty_su by matching goods_id; in-transit purchase quantities follow the
                // same way into in_transit_qty_su.
                dtInventoryQty = InventoryClass.GetInventoryQtySuDataTable(strWarehouseID, strSearch, null, null, null, strInventoryDate, strCategoryAllID, strGoodsStatus, "1");
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSetGoods.Tables[0], dtInventoryQty, "goods_id", "inventory_qty_su", "inventory_qty_su", false, 2, false);

                dtInTransitQty = InventoryClass.GetPurchaseInTransitQtySuDataTable(strWarehouseID, strSearch, strInventoryDate, strCategoryAllID, strGoodsStatus);
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSetGoods.Tables[0], dtInTransitQty, "goods_id", "in_transit_qty_su", "in_transit_qty_su", false, 2, false);

                //Get Unit Cost
                if (mblnNeedShowCost)
                {
                    // Latest unit cost is merged into unit_cost only when cost is shown, rounded
                    // by UnitCostDP.
                    DataTable dtLatestUnitCost = InventoryClass.GetLatestUnitCostSuDataTable(strWarehouseID, strSearch, strInventoryDate, strCategoryAllID, strGoodsStatus);
                    InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSetGoods.Tables[0], dtLatestUnitCost, "goods_id", "unit_cost", "unit_cost", true, gVar.SysPara.UnitCostDP, false);
                }

                //If Hide Zero Inventory, and Low Stock Alert
                //is checked true, so remove it
                if (chkHideZeroInventory.IsChecked==true||chkOnlyShowInventoryAlertProducts.IsChecked==true)
                {
                    // Rows are removed before UpdateData, so totals, paging and export cover only
                    // the rows left.
                    RemoveRowsInDataTable(mDataSetGoods.Tables[0], chkHideZeroInventory.IsChecked == true, chkOnlyShowInventoryAlertProducts.IsChecked == true);
                }
              

                ShowProgressBar(80);
                // Derived columns and totals are computed only when the goods query succeeded.
                if (blnSuccess)
                {
                    UpdateData();
                    ShowProgressBar(100);
                }
                SetProgressBarVisible(false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }

        /// <summary>
        /// Walks the rows backwards so that RemoveAt does not shift rows not yet visited. When both
        /// flags are set, a row kept by the zero-total test still goes through the low-stock test.
        /// </summary>
        public static void RemoveRowsInDataTable(DataTable dtOriginal,bool blnHideTotalQtyZero, bool blnShowOnlyLowStockAlert = false)
        {
                decimal curInventoryQtySU;
                decimal curInTransitQtySU;
                decimal curMinStock;

            try
            {

                //Remove Rows
                for (int i = dtOriginal.Rows.Count - 1; i >= 0; i--)
                {
                    // A row goes when on hand plus in transit is exactly 0, for example 5 on hand
                    // and -5 in transit; continue then skips the low-stock test for the removed
                    // index.
                    if (blnHideTotalQtyZero)
                    {
                        curInventoryQtySU = decimal.Parse(dtOriginal.Rows[i]["inventory_qty_su"].ToString());
                        curInTransitQtySU = decimal.Parse(dtOriginal.Rows[i]["in_transit_qty_su"].ToString());

                        if (curInventoryQtySU + curInTransitQtySU == 0)
                        {
                            dtOriginal.Rows.RemoveAt(i);
                            continue;
                        }
                    }
                    // The low-stock filter also needs the system-wide alert switch; with that off,
                    // the flag has no effect.
                    if (blnShowOnlyLowStockAlert && gVar.SysPara.EnabledInventoryAlert)
                    {
                        // Rows with alerts off, or with no minimum, are dropped; others stay only
                        // when on hand plus in transit does not exceed min_stock, so 3 on hand, 2
                        // in transit and a minimum of 5 stays, while a minimum of 4 drops it.
                        if (int.Parse(dtOriginal.Rows[i]["enabled_inventory_alert"].ToString()) == 1)
                        {
                            if (dtOriginal.Rows[i]["min_stock"] == DBNull.Value)
                            {
                                dtOriginal.Rows.RemoveAt(i);
                            }
                            else
                            {
                                curInventoryQtySU = decimal.Parse(dtOriginal.Rows[i]["inventory_qty_su"].ToString());
                                curInTransitQtySU = decimal.Parse(dtOriginal.Rows[i]["in_transit_qty_su"].ToString());
                                curMinStock = decimal.Parse(dtOriginal.Rows[i]["min_stock"].ToString());

                                if ((curInventoryQtySU + curInTransitQtySU) > (curMinStock))
                                {
                                    dtOriginal.Rows.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            dtOriginal.Rows.RemoveAt(i);
                        }

                    }
                }



            }
            catch (Exception ex)
            {
                // An exception stops the loop and leaves the rows removed so far; LoadGoodsFromDB
                // carries on with the partial table.
                MessageBox.Show(ex.Message);
            }
        }
        private bool MakeDataSet(string strSql)
        {
            bool blnSuccess = false;
            try
            {
                mDataSetGoods.Clear();
                // Uses the shared MysqlClass.Connection with gConst.TIMEOUT_CMD as the timeout;
                // Fill opens the connection if it is closed and closes it again, and leaves an
                // open one open.
                MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                // Fill adds rows to the table named inventory and creates it on first use, so
                // Tables[0] exists only after a first successful fill.
                da.Fill(mDataSetGoods, "inventory");
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnSuccess;
        }
        private void ShowPaging(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                int intStartIndex;
                int intRecordCount;
                int intCurPageSize;

                // Page size comes from the combo, falling back to gConst.DEFAULT_PAGE_SIZE when
                // nothing is selected; int.Parse assumes a numeric value.
                if (cboPageSize.SelectedValue == null)
                {
                    intCurPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intCurPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intCurPageSize;

                intRecordCount = mDataSetGoods.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRecordCount);

                // Ceiling division: 45 rows at 20 per page give 2 full pages plus a remainder of
                // 5, so 3 pages; 0 rows are lifted to 1 page.
                mintTotalPage = intRecordCount / intCurPageSize;
                if (intRecordCount % intCurPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                // Pages below 1, such as 0 from the previous-page button on page 1, are lifted to
                // 1; there is no upper clamp here.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }

                // Stored before ItemsSource is set, so grd_LoadingRow numbers the new page's rows.
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // With one page, all four buttons are hidden; page 1 hides first and previous, a
                // middle page shows all four, and a page at or past the last hides next and last.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;

                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                if (mDataSetGoods.Tables[0].Rows.Count > 0)
                {
                    // Page 3 at 20 per page starts at row index 40; gFun.DataTablePaging returns
                    // the slice, and a null slice empties the grid.
                    intStartIndex = (intCurPage - 1) * mintPageSize;
                    DataTable dtPage = gFun.DataTablePaging(mDataSetGoods.Tables[0], intStartIndex, mintPageSize);
                    if (dtPage != null)
                    {
                        grd.ItemsSource = dtPage.DefaultView;
                    }
                    else
                    {
                        grd.ItemsSource = null;
                    }
                }
                else
                {
                    grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Walks every row of table 0, not just the shown page, and does not use intCurPage.
        /// Per-row quantities are rounded to QtyDP before summing, so the totals are sums of
        /// rounded values.
        /// </summary>
        private void UpdateData(int intCurPage = 1)
        {
            int intStartIndex;
            int intEndIndex;

            //current record 
            decimal curInventoryQtySU = 0;
            decimal curInTransitQtySU = 0;
            decimal curInventoryQtyLU = 0;

            decimal unitConversionRate = 0;
            decimal curUnitCost;
            decimal curCostAmount;

            //total
            decimal totalInventoryQty = 0;
            decimal totalInTransitQty = 0;
            decimal totalCostAmount = 0;

            string strTemp = null;

            try
            {
                if (mDataSetGoods.Tables[0].Rows.Count > 0)
                {
                    for (intStartIndex = 0, intEndIndex = mDataSetGoods.Tables[0].Rows.Count - 1; intStartIndex <= intEndIndex; intStartIndex++)
                    {
                        curInventoryQtySU = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);
                        totalInventoryQty = totalInventoryQty + curInventoryQtySU;//合计

                        curInTransitQtySU = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["in_transit_qty_su"].ToString()), gVar.SysPara.QtyDP);
                        totalInTransitQty = totalInTransitQty + curInTransitQtySU;

                        // total_qty is on hand plus in transit, written once per row and marked by
                        // is_updated_total_qty; txtTotalQty below sums only the on-hand part.
                        if (int.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["is_updated_total_qty"].ToString()) == 0)
                        {
                            mDataSetGoods.Tables[0].Rows[intStartIndex]["total_qty"] = gFun.MyRound(curInventoryQtySU + curInTransitQtySU, gVar.SysPara.QtyDP);
                            mDataSetGoods.Tables[0].Rows[intStartIndex]["is_updated_total_qty"] = 1;
                        }

                        if (mblnNeedShowCost)
                        {
                            // Cost amount is on-hand quantity times unit cost, rounded to AmountDP
                            // and stored as thousands-formatted text; 12 on hand at 2.5 gives 30.
                            // In-transit stock has no share in cost.
                            curUnitCost = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["unit_cost"].ToString()), gVar.SysPara.UnitCostDP);
                            curCostAmount = gFun.MyRound(curInventoryQtySU * curUnitCost, gVar.SysPara.AmountDP);
                            totalCostAmount = totalCostAmount + curCostAmount;
                            mDataSetGoods.Tables[0].Rows[intStartIndex]["cost_amount"] = gFun.Thousands(curCostAmount, gVar.SysPara.AmountDP);
                        }

                        //Enabled Double Unit
                        if (gVar.SysPara.EnabledDoubleUnits)
                        {
                            // Only goods with double units on, and not yet formatted, get
                            // large-unit text; updated_inventory_qty_lu is set to 1 afterwards
                            // even when the rate is 0.
                            if (int.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["enabled_double_units"].ToString()) == 1)
                            {
                                if (int.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["updated_inventory_qty_lu"].ToString()) == 0)
                                {
                                    //库存数量 LU
                                    strTemp = null;
                                    unitConversionRate = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                    // A zero rate leaves inventory_qty_lu null and skips the
                                    // in-transit and total text, which avoids dividing by zero.
                                    if (unitConversionRate != 0)
                                    {
                                        curInventoryQtySU = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);

                                        // The (int) cast truncates the quotient toward zero, and %
                                        // keeps the small-unit remainder: 30 at a rate of 12 gives
                                        // 2 big + 6 small, 24 gives just 2 big, and -30 gives -2
                                        // big + -6 small.
                                        strTemp = gFun.Thousands((int)(curInventoryQtySU / unitConversionRate), gVar.SysPara.QtyDP);

                                        curInventoryQtyLU = curInventoryQtySU % unitConversionRate;
                                        if (curInventoryQtyLU != 0)
                                        {
                                            strTemp = strTemp + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["big_unit_name"].ToString() + " + " + gFun.Thousands(curInventoryQtyLU, gVar.SysPara.QtyDP) + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["small_unit_name"].ToString();
                                        }
                                        else
                                        {
                                            strTemp = strTemp + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["big_unit_name"].ToString();
                                        }
                                    }
                                    mDataSetGoods.Tables[0].Rows[intStartIndex]["inventory_qty_lu"] = strTemp;
                                    if (unitConversionRate != 0)
                                    {

                                    //采购在途数量 LU
                                    curInTransitQtySU = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["in_transit_qty_su"].ToString()), gVar.SysPara.QtyDP);
                                    // The in-transit quantity is split the same way into
                                    // in_transit_qty_lu, reusing the rate from above.
                                    strTemp = gFun.Thousands((int)(curInTransitQtySU / unitConversionRate), gVar.SysPara.QtyDP);

                                    curInventoryQtyLU = curInTransitQtySU % unitConversionRate;
                                    if (curInventoryQtyLU != 0)
                                    {
                                        strTemp = strTemp + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["big_unit_name"].ToString() + " + " + gFun.Thousands(curInventoryQtyLU, gVar.SysPara.QtyDP) + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["small_unit_name"].ToString();
                                    }
                                    else
                                    {
                                        strTemp = strTemp + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["big_unit_name"].ToString();
                                    }

                                    mDataSetGoods.Tables[0].Rows[intStartIndex]["in_transit_qty_lu"] = strTemp;

                                    //合计
                                    decimal curTotalQty = gFun.MyRound(decimal.Parse(mDataSetGoods.Tables[0].Rows[intStartIndex]["total_qty"].ToString()), gVar.SysPara.QtyDP);
                                    // The combined total_qty is split the same way into
                                    // total_qty_lu.
                                    strTemp = gFun.Thousands((int)(curTotalQty / unitConversionRate), gVar.SysPara.QtyDP);

                                    curInventoryQtyLU = curTotalQty % unitConversionRate;
                                    if (curInventoryQtyLU != 0)
                                    {
                                        strTemp = strTemp + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["big_unit_name"].ToString() + " + " + gFun.Thousands(curInventoryQtyLU, gVar.SysPara.QtyDP) + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["small_unit_name"].ToString();
                                    }
                                    else
                                    {
                                        strTemp = strTemp + " " + mDataSetGoods.Tables[0].Rows[intStartIndex]["big_unit_name"].ToString();
                                    }

                                    mDataSetGoods.Tables[0].Rows[intStartIndex]["total_qty_lu"] = strTemp;
                                    }

                                    mDataSetGoods.Tables[0].Rows[intStartIndex]["updated_inventory_qty_lu"] = 1;

                                }
                            }
                        }

                    }
                }

                // Footer totals are written even when the table is empty, showing zero; total cost
                // is written only in cost mode and otherwise stays as RefreshGrid cleared it.
                txtTotalQty.Text = gFun.Thousands(totalInventoryQty, gVar.SysPara.QtyDP);
                txtTotalQtyBeingPurchased.Text = gFun.Thousands(totalInTransitQty, gVar.SysPara.QtyDP);

                if (mblnNeedShowCost)
                {
                    txtTotalCost.Text = gFun.Thousands(totalCostAmount, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter raises the search button's Click, so it runs the same path as a mouse
                // click.
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }



        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // The first Loaded runs the initial search and ends first-load mode; later Loaded
            // events search again only when NeedRefresh_InventoryReport was set elsewhere.
            if (mblnFirstTimeLoad)
            {
                mblnFirstTimeLoad = false;
                txtKeywords.Focus();
                RefreshGrid();
            }
            else
            {
                if (gVar.NeedRefresh_InventoryReport)
                {
                    RefreshGrid();
                }
            }
        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the detail view only when a row is selected, using the id kept by
                // grd_SelectionChanged.
                if (mstrGoodsID != null)
                {
                    ShowDetail(sender, e, mstrGoodsID);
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
        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the category text acts like pressing the category button.
            txtCategory.Dispatcher.Invoke(() =>
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            );
        }
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowPaging(mintCurPage);
        }
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page count worked out by the last ShowPaging.
            mintCurPage = mintTotalPage;
            ShowPaging(mintCurPage);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintCurPage - 1;
            // From page 1 this yields 0, which ShowPaging lifts back to 1.
            if (mintCurPage < 0)
            {
                mintCurPage = 1;
            }
            ShowPaging(mintCurPage);
        }
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row numbers continue across pages: the first row of page 3 at 20 per page is 0 + 1 +
            // 40 = 41.
            e.Row.Header = (e.Row.GetIndex() + 1) + ((mintCurPage - 1) * mintPageSize);
        }
        private void ShowDetail(object sender, MouseButtonEventArgs e, string strGoodsID)
        {
            //0:All warehouse
            string strWarehouseID = null;
            string strQueryDate = null;

            try
            {
                // A null combo value falls back to gConst.ID_FOR_ALL_WAREHOUSE; the date is sent
                // as a date only, while the report query used a date-time.
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseID = gConst.ID_FOR_ALL_WAREHOUSE.ToString();
                }
                else
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }

                if (dateInventory.SelectedDate != null)
                {
                    strQueryDate = gFun.FormatDate(dateInventory.SelectedDate.Value);
                }


                Window win = Window.GetWindow(this);
                MainWindow mainWin = (MainWindow)win;
                // Opens the detail report tab with the goods id, date and warehouse; the host
                // window must be MainWindow.
                mainWin.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_DETAIL_REPORT, -1, strGoodsID,null, strQueryDate, strWarehouseID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag carries the goods id of its row.
            string goodsID = (sender as Image).Tag.ToString();
            ShowDetail(sender, e, goodsID);
        }
        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBar.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void SetVisibleInventoryDate(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    // The date picker is only hidden here; its selected date is kept and still
                    // filters the next search.
                    dateInventory.Visibility = Visibility.Visible;
                }
                else
                {
                    dateInventory.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void chkSpecifyInventoryDate_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(true);
        }
        private void chkSpecifyInventoryDate_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(false);
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Resets these search inputs only; the grid keeps the last result until the next
                // search, and the status, warehouse, code and checkbox filters are left as they
                // are.
                txtKeywords.Text = "";
                txtCategory.Text = "";
                mstrCurCategoryID = null;
                mstrCurCategoryName = null;
                mintCurCategoryLevel = -1;
                dateInventory.SelectedDate = null;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void chkHideZeroInventory_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped during first load, so InitCtrls applying the saved value does not write it
            // back.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "HIDE_ZERO_INVENTORY", "1");
        }

        private void chkHideZeroInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "HIDE_ZERO_INVENTORY", "0");
        }


        private void txtDocNo_KeyDown(object sender, KeyEventArgs e)
        {
        }
        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The modal dialog reports its pick through gVar.CategoryID, CategoryName and
                // CategoryLevel, which are read after ShowDialog returns.
                var CategoryWin = new GoodsFolder.CategoryWindow();
                CategoryWin.Owner = Window.GetWindow(this) as MainWindow;
                CategoryWin.ReceiveData(gConst.MSG_ID_INVENTORY_REPORT);
                CategoryWin.ShowDialog();

                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;

                // With a name, the box shows the full category path; either way the box is made
                // visible.
                if (mstrCurCategoryName != null)
                {
                    txtCategory.Text = GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // Rows are DataRowView items from the page table's DefaultView.
                    DataRowView oneRview = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = oneRview.Row["goods_id"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // This has no upper bound of its own; ShowPaging hides the next button on the last
            // page.
            mintCurPage = mintCurPage + 1;
            ShowPaging(mintCurPage);
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during first load, when InitCtrls fills the combo from the saved size.
            if (!mblnFirstTimeLoad)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                    // Only a real selection is saved as PAGE_SIZE; the re-slice uses the rows
                    // already in memory, with no new query.
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_REPORT, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }

                ShowPaging(mintCurPage);
            }
        }
    }
}
