/*
 * Builds a stock report for each inventory-tracked goods item over a chosen date range. For each
 * item it shows the opening quantity and cost, the movements in the range by voucher type, and the
 * closing balance. A search runs RefreshGrid, which recalculates costs and then calls
 * LoadGoodsFromDB. That method loads the goods list into mDataSet and fills its columns through a
 * series of stock_io queries, and CalData then derives unit costs, amounts and totals. Every
 * result row stays in mDataSet: ShowGoodsForPaging and the paging buttons only slice it for the
 * grid, while the export sends it whole. Which columns, totals and actions are shown depends on
 * the user permissions and system parameters read once in InitCtrls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.Windows.Threading;
using seltalor.GoodsFolder;

namespace seltalor.Inventory
{
    /// <summary>
    /// StockInOutSummary.xaml 的交互逻辑
    /// </summary>
    public partial class StockInOutSummary : UserControl
    {


        #region Constants
        //Indexes
        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;
        /// <summary>
        /// Each cost group is a unit-cost column followed directly by its amount column, three
        /// positions after the previous group. InitCtrls shows or hides these columns by position
        /// alone, so the values must match the column order of grd.
        /// </summary>
        private const int INDEX_BEGINNING_UNIT_COST = 9;
        private const int INDEX_BEGINNING_AMOUNT = 10;
        private const int INDEX_PI_UNIT_COST = 12;
        private const int INDEX_PI_AMOUNT = 13;
        private const int INDEX_PR_UNIT_COST = 15;
        private const int INDEX_PR_AMOUNT = 16;
        private const int INDEX_SB_UNIT_COST = 18;
        private const int INDEX_SB_AMOUNT = 19;
        private const int INDEX_SR_UNIT_COST = 21;
        private const int INDEX_SR_AMOUNT = 22;
        private const int INDEX_IGR_UNIT_COST = 24;
        private const int INDEX_IGR_AMOUNT = 25;
        private const int INDEX_IGI_UNIT_COST = 27;
        private const int INDEX_IGI_AMOUNT = 28;
        private const int INDEX_TRANS_IN_UNIT_COST = 30;
        private const int INDEX_TRANS_IN_AMOUNT = 31;
        private const int INDEX_TRANS_OUT_UNIT_COST = 33;
        private const int INDEX_TRANS_OUT_AMOUNT = 34;
        private const int INDEX_COUNT_UNIT_COST = 36;
        private const int INDEX_COUNT_AMOUNT = 37;
        private const int INDEX_BALANCE_UNIT_COST = 39;
        private const int INDEX_BALANCE_AMOUNT = 40;
        /// <summary>
        /// Only UDF1 has a constant. InitCtrls reaches UDF2 to UDF5 by adding 1 each time, at 43 to
        /// 46, so those five grid columns must stay consecutive.
        /// </summary>
        private const int INDEX_UDF1 = 42;

        #endregion Constants

        /// <summary>
        /// Holds every row of the last search in a single table named "data", read back everywhere
        /// as Tables[0]. The grid shows one page of it, while CalData and the export use all of it.
        /// Its figure columns hold text, so values are parsed into decimals and formatted back into
        /// strings.
        /// </summary>
        private DataSet mDataSet = new DataSet();

        /// <summary>
        /// Paging state. mintCurPage is 1-based and also feeds the row numbers in grd_LoadingRow.
        /// mintTotalPage and mintTotal are recomputed from the row count by each ShowGoodsForPaging
        /// call.
        /// </summary>
        private int mintCurPage = 1;
        private int mintTotalPage = 0;
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        private int mintTotal = 0;

        /// <summary>
        /// Local copy of the category chosen through the shared gVar category fields.
        /// LoadGoodsFromDB filters by category only when the ID is set and the level is above zero,
        /// so the starting -1 and the 0 set in InitCtrls both mean no category filter.
        /// </summary>
        private string? mstrCurCategoryID = null;
        private string? mstrCurCategoryName = null;
        private int mintCurCategoryLevel = -1;
        /// <summary>
        /// True from construction until uc_Loaded runs. While it is set,
        /// cboPageSize_SelectionChanged ignores the selection made as InitCtrls fills the combo, so
        /// that initial fill neither re-pages the grid nor saves a page size.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        //Progressbar
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so one delegate is shared by every instance of this control. InitCtrls rebinds
        /// it to this instance's progressBar.SetValue, and ShowProgressBar depends on it being
        /// bound first.
        /// </summary>
        private static UpdateProgressBarDelegate? mDelegateProgressBar;

        /// <summary>
        /// Set by grd_SelectionChanged from the selected row's goods_id and read by the
        /// double-click handler to open the detail report. It is null when no row is selected.
        /// </summary>
        private string? mstrGoodsID;//Selected goods id
        public StockInOutSummary()
        {
            try
            {
                this.InitializeComponent();
                MysqlClass.CloseCnn(false);
                mblnFirstTimeLoad = true;
                // InitCtrls must run after InitializeComponent has created the named controls. It
                // also binds the progress-bar delegate before any refresh can call
                // ShowProgressBar.
                this.InitCtrls();
                // The grid, paging bar and totals stay hidden until a search succeeds; RefreshGrid
                // reveals them only after a successful load.
                this.SetVisible(false);//Set false visible
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region Update progressbar
        //Use delegate, update progressbar from another thread
        public void ShowProgressBar(double dblProgress)
        {
            // Dispatcher.Invoke at Background priority waits until pending higher-priority
            // dispatcher work, such as layout and rendering, has been processed. This lets the bar
            // repaint while the search blocks the UI thread. The value is boxed and handed to
            // DependencyObject.SetValue for ProgressBar.ValueProperty.
            Dispatcher.Invoke(StockInOutSummary.mDelegateProgressBar!, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }

        public void SetProgressBarVisible(bool blnIsVisible)
        {
            // Collapsed removes the bar from the layout. InitCtrls starts it as Hidden instead,
            // which keeps its space.
            if (blnIsVisible)
            {
                this.progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                this.progressBar.Visibility = Visibility.Collapsed;
            }
        }
        #endregion Update progressbar

        /// <summary>
        /// Called by the search button with the default true and by the Enter key in txtKeywords
        /// with false. The flag is passed straight through to LoadGoodsFromDB.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                // The wait cursor and the disabled search button prevent a second search from
                // starting mid-run. The finally block restores both on every exit path, including
                // the early return after a failed cost recalculation.
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSearch.IsEnabled = false;
                // The results are hidden first and revealed only after a successful load. A failed
                // or aborted search therefore leaves the old results hidden, and the progress bar
                // stays visible because only the success path collapses it again.
                this.SetVisible(false);
                SetProgressBarVisible(true);
                ShowProgressBar(0);

                //Recalculate inventory
                if (!CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY, this, false)) { return; }

                //Load goods
                this.mintCurPage = 1;
                // CostClass.CaculateAllCost runs before this point, and a false result ends the
                // refresh early. LoadGoodsFromDB shows its own message and returns false for
                // missing or reversed dates or any error, so nothing below runs in those cases.
                if (LoadGoodsFromDB(blnNeedCloseCnn))
                {
                    // A new search always opens on page 1; LoadGoodsFromDB has already reset
                    // mintCurPage to 1 as well.
                    ShowGoodsForPaging(this.mintCurPage);

                    ShowProgressBar(100);

                    //Save default warehouse
                    if (cboWarehouse.SelectedValue != null)
                    {
                        // The warehouse choice is saved only after a successful load, under this
                        // report's message ID and the current user. InitCtrls reads it back as the
                        // default next time.
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY, "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
                    }
                    this.SetVisible(true);

                    SetProgressBarVisible(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                this.btnSearch.IsEnabled = true;
            }
        }

        /// <summary>
        /// Initiate controls
        /// </summary>
        private void InitCtrls()
        {
            // Runs once, from the constructor. Any exception shows its message and skips the
            // remaining setup steps, so later controls in this method are left unconfigured.
            try
            {
                sysFun.cboLoadGoodsStatus(this.cboStatus, 1);//1=All

                //Delegate for update progressbar only
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);

                //Reset goods category
                gVar.CategoryID = null;
                gVar.CategoryName = null;
                gVar.CategoryLevel = 0;
                // The shared category fields are cleared before being copied, so a category left
                // in the globals does not carry over into this report. Level 0 makes
                // LoadGoodsFromDB skip the category filter until the user picks one.
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;

                this.txtCategory.Text = gFun.ReadTextFromLanguage("10062");	//10062=>All Category

                //Show, hide specifical columns
                sysFun.SetVisibleGridForItemBase(this.grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);//Barcode,Brand,Model,Spec

                // Each of the five UDF flags either shows its grid column with the configured
                // header or collapses it. LoadGoodsFromDB selects the matching goods_udf columns
                // under the same individual flags, but only when the EnabledGoodsUDF master switch
                // is also on.
                int intUDFIndex = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intUDFIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Collapsed;
                }
                intUDFIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intUDFIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Collapsed;
                }
                intUDFIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intUDFIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Collapsed;
                }
                intUDFIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intUDFIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Collapsed;
                }
                intUDFIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intUDFIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    this.grd.Columns[intUDFIndex].Visibility = Visibility.Collapsed;
                }

                //Set visible columns unit cost
                if (gVar.gUser.CanViewCost())
                {
                    // The cost permission governs every unit-cost and amount column and every cost
                    // summary panel, all together. CalData checks the same permission, so without
                    // it those cells and cost totals are never filled either.
                    this.grd.Columns[INDEX_BEGINNING_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_BEGINNING_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_PI_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_PI_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_PR_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_PR_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_SB_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_SB_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_SR_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_SR_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_IGR_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_IGR_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_IGI_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_IGI_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_TRANS_IN_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_TRANS_IN_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_TRANS_OUT_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_TRANS_OUT_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_COUNT_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_COUNT_AMOUNT].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_BALANCE_UNIT_COST].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_BALANCE_AMOUNT].Visibility = Visibility.Visible;

                    this.spBeginningCost.Visibility = Visibility.Visible;
                    this.spPICost.Visibility = Visibility.Visible;
                    this.spPRCost.Visibility = Visibility.Visible;
                    this.spSBCost.Visibility = Visibility.Visible;
                    this.spSRCost.Visibility = Visibility.Visible;
                    this.spISICost.Visibility = Visibility.Visible;
                    this.spISOCost.Visibility = Visibility.Visible;
                    this.spTransInCost.Visibility = Visibility.Visible;
                    this.spTransOutCost.Visibility = Visibility.Visible;
                    this.spCountCost.Visibility = Visibility.Visible;
                    this.spBalanceCost.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_BEGINNING_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_BEGINNING_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_PI_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_PI_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_PR_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_PR_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_SB_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_SB_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_SR_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_SR_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_IGR_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_IGR_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_IGI_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_IGI_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_TRANS_IN_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_TRANS_IN_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_TRANS_OUT_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_TRANS_OUT_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_COUNT_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_COUNT_AMOUNT].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_BALANCE_UNIT_COST].Visibility = Visibility.Collapsed;
                    this.grd.Columns[INDEX_BALANCE_AMOUNT].Visibility = Visibility.Collapsed;

                    //Others
                    this.spBeginningCost.Visibility = Visibility.Collapsed;
                    this.spPICost.Visibility = Visibility.Collapsed;
                    this.spPRCost.Visibility = Visibility.Collapsed;
                    this.spSBCost.Visibility = Visibility.Collapsed;
                    this.spSRCost.Visibility = Visibility.Collapsed;
                    this.spISICost.Visibility = Visibility.Collapsed;
                    this.spISOCost.Visibility = Visibility.Collapsed;
                    this.spTransInCost.Visibility = Visibility.Collapsed;
                    this.spTransOutCost.Visibility = Visibility.Collapsed;
                    this.spCountCost.Visibility = Visibility.Collapsed;
                    this.spBalanceCost.Visibility = Visibility.Collapsed;
                }

                //Show or hide export button
                if ((gVar.gUser.StockInOutSummaryReportExport == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    // The export button needs either the report's own export right or admin
                    // status; each flag is compared with the value 1.
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }

                //Show or hide grid column for goods detail
                if ((gVar.gUser.InventoryReportView == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    // Column 0 is shown under the same rule that grd_MouseDoubleClick checks
                    // before opening the detail report. Users who cannot see the column cannot
                    // reach that report by double-click either.
                    this.grd.Columns[0].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[0].Visibility = Visibility.Collapsed;
                }

                // AddDays(1 - Day) moves back to the first day of the current month: on the 17th
                // it adds -16. The time of day is kept, but LoadGoodsFromDB reformats both dates
                // with gFun.FormatDateTime before building its filters.
                this.dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                this.dateTo.SelectedDate = DateTime.Now;
                // The saved page size, "20" if none is stored, selects the combo item.
                // mblnFirstTimeLoad is still true at this point, so the combo's SelectionChanged
                // handler does nothing for this selection.
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY, "PAGE_SIZE", "20"), 500);
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue!.ToString()!);

                //Warehouse 
                WarehouseClass.cboLoadWarehouseWithTextAll(this.cboWarehouse, 0);
                // The saved warehouse ID, "-1" if none is stored, is applied by value. When no
                // item carries that value, SelectedValue stays null and the first item is selected
                // instead.
                this.cboWarehouse.SelectedValue = sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY, "DEF_WAREHOUSE_ID_CBO", "-1");
                if (this.cboWarehouse.SelectedValue == null) { this.cboWarehouse.SelectedIndex = 0; }

                this.SetVisible(false);
                // Hidden rather than Collapsed keeps the bar's space in the layout at start; later
                // hiding goes through SetProgressBarVisible, which collapses it.
                this.progressBar.Visibility = Visibility.Hidden;

                //Set symbol
                this.txtSymbolBeginning.Text = gVar.PrimaryCurrency.CurrencySymbol;
                // Every currency label shows the primary currency's symbol. This matches the
                // currency columns LoadGoodsFromDB adds to each row, whose exchange rate is fixed
                // at 1.
                this.txtSymbolBalance.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol1.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol2.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol3.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol4.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol5.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol6.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol7.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol8.Text = gVar.PrimaryCurrency.CurrencySymbol;
                this.txtSymbol9.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Search and refresh the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Uses the default blnNeedCloseCnn of true, unlike the Enter-key path in
            // txtKeywords_KeyDown.
            this.RefreshGrid();
        }

        /// <summary>
        /// Export to excel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string? strWarehouseName = null;
            string? strDateFrom = null;
            string? strDateTo = null;
            try
            {
                // The count is read from the text box that ShowGoodsForPaging fills, so it
                // reflects the last completed search, not the current filter inputs.
                if (int.Parse(this.txtTotalRecords.Text) <= 0) { MessageBox.Show(gFun.ReadTextFromLanguage("30022")); return; }//30022=>Error, no data

                // The header dates use gFun.FormatDate and are read from the pickers at export
                // time. Changing a picker after a search therefore changes the export header but
                // not the exported rows.
                strDateFrom = gFun.FormatDate((DateTime)this.dateFrom.SelectedDate!);
                strDateTo = gFun.FormatDate((DateTime)this.dateTo.SelectedDate!);

                //Warehouse
                if (cboWarehouse.SelectedValue == null)
                {
                    // With no warehouse selected, the name falls back to language text 10061;
                    // otherwise the combo's displayed text is used.
                    strWarehouseName = gFun.ReadTextFromLanguage("10061");
                }
                else
                {
                    strWarehouseName = cboWarehouse.Text;
                }

                // The whole mDataSet goes to the export, every page of it, together with the total
                // text boxes exactly as displayed. The bar is made visible here and collapsed only
                // when ExportStockInOutSummaryReport returns true, so a false result or an
                // exception leaves it showing.
                this.progressBar.Visibility = Visibility.Visible;
                this.ShowProgressBar(0);
                //Export excel
                if (ExcelHelper.ExportStockInOutSummaryReport(this
                                                                , this.mDataSet
                                                                , strDateFrom
                                                                , strDateTo
                                                                , strWarehouseName
                                                                , this.txtTotalBeginingQTY.Text
                                                                , this.txtTotalPIQTY.Text
                                                                , this.txtTotalPRQTY.Text
                                                                , this.txtTotalSBQTY.Text
                                                                , this.txtTotalSRQTY.Text
                                                                , this.txtTotalISIQTY.Text
                                                                , this.txtTotalISOQTY.Text
                                                                , this.txtTotalTransInQTY.Text
                                                                , this.txtTotalTransOutQTY.Text
                                                                , this.txtTotalCountQTY.Text
                                                                , this.txtTotalBalanceQTY.Text
                                                                , this.txtTotalBeginingCost.Text
                                                                , this.txtTotalPICost.Text
                                                                , this.txtTotalPRCost.Text
                                                                , this.txtTotalSBCost.Text
                                                                , this.txtTotalSRCost.Text
                                                                , this.txtTotalISICost.Text
                                                                , this.txtTotalISOCost.Text
                                                                , this.txtTotalTransInCost.Text
                                                                , this.txtTotalTransOutCost.Text
                                                                , this.txtTotalCountCost.Text
                                                                , this.txtTotalBalanceCost.Text
                                                                ))
                {
                    SetProgressBarVisible(false);//Exported sucessfully, set invisible
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this))!.OpenTab(sender, e, intMsgID);
        }

        /// <summary>
        /// Fill empty unit cost with the initial unit cost of goods
        /// </summary>
        /// <param name="strFiledNameUnitCost">Unit cost field name</param>
        private void UpdateUnitCostBeginOrEnd(string strFiledNameUnitCost)
        {
            // Called twice by LoadGoodsFromDB: first for begin_ucost, then for balance_ucost, each
            // time after the latest stock_io unit costs have been copied in. Rows whose field
            // still holds the empty string from the goods query take the goods' initial_unit_cost
            // instead.
            try
            {
                // Collecting the distinct goods IDs of the empty rows lets a single IN query fetch
                // every initial cost at once. For example, empty rows for goods 5 and 9 produce
                // "IN (5,9)".
                List<int> lstGoodsIDs = mDataSet.Tables[0].AsEnumerable()
                                        .Where(row => row.Field<string>(strFiledNameUnitCost).Length <= 0)
                                        .Select(row => row.Field<int>("goods_id"))
                                        .Distinct()
                                        .ToList();
                // When no row is empty the query is skipped, since an empty list would build "IN
                // ()", which MySQL does not accept.
                if (lstGoodsIDs.Count > 0)
                {
                    string strGoodsIDs = string.Join(",", lstGoodsIDs);
                    Dictionary<int, decimal> dicInitialUnitCost = MysqlClass.GetDataTable("SELECT goods_id, initial_unit_cost FROM goods WHERE goods_id IN (" + strGoodsIDs + ")")
                                        .AsEnumerable()
                                        .ToDictionary(row => row.Field<int>("goods_id"), row => row.Field<decimal>("initial_unit_cost"));

                    foreach (DataRow dr in mDataSet.Tables[0].Rows)
                    {
                        // Uses the same empty test as the selection above. A goods ID that is
                        // absent from the dictionary leaves its cell empty.
                        if (dr.Field<string>(strFiledNameUnitCost) == "")
                        {
                            int intGoodsID = dr.Field<int>("goods_id");
                            decimal dblUnitCost;
                            if (dicInitialUnitCost.TryGetValue(intGoodsID, out dblUnitCost))
                            {
                                // The initial cost is written back as text formatted to
                                // UnitCostDP, the same precision requested when stock_io costs are
                                // copied in. CalData therefore parses both kinds of value the same
                                // way.
                                dr[strFiledNameUnitCost] = gFun.Thousands(dblUnitCost, gVar.SysPara.UnitCostDP);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region 基础资料
        /// <summary>
        /// Load goods from database
        /// </summary>
        private bool LoadGoodsFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            // Runs the whole query sequence for one search. It validates the dates, loads the
            // goods list into mDataSet, and then fills in order: opening quantity and unit cost,
            // the nine movement quantity and cost pairs, and closing quantity and unit cost,
            // before CalData derives the amounts. Every later step updates Tables[0] keyed on
            // goods_id, so the goods query must run first. It returns true only when all steps
            // finish; errors show a message and return false.
            string strSQL;
            string? strWarehouseID = null;

            string strDateFrom;
            string strDateTo;

            string strWhereJoinSource;
            string? strGoodsIDsWithBrackets = null;

            string? strWhereCategory = null;
            string? strGoodsStatus = null;
            string strWhereStockIO;
            string strWherePeriod;
            string strWhereWarehouse;

            // Set only by the keyword and goods-code filters, and it decides whether the later
            // stock queries receive an explicit goods ID list. Status and category reach those
            // queries as separate arguments instead.
            bool blnHasWhere = false;
            string strWhereReference;
            Int32 i;
            int intVoucherTypeID;
            DataTable dt;

            try
            {
                //Check date
                if (dateFrom.SelectedDate == null) { MessageBox.Show(gFun.ReadTextFromLanguage("30016")); return false; }
                if (dateTo.SelectedDate == null) { MessageBox.Show(gFun.ReadTextFromLanguage("30017")); return false; }
                // An end date before the start date is rejected, while equal dates are accepted.
                if (dateTo.SelectedDate < dateFrom.SelectedDate) { MessageBox.Show(gFun.ReadTextFromLanguage("30023")); return false; }

                // The two calls differ only in the first boolean, which is true for the end date.
                // The resulting strings feed the period filter and the opening and closing cutoffs
                // below.
                strDateFrom = gFun.FormatDateTime((DateTime)dateFrom.SelectedDate!, false, false);
                strDateTo = gFun.FormatDateTime((DateTime)dateTo.SelectedDate!, true, false);

                // DataSet.Clear removes the rows but keeps the "data" table and its columns. The
                // Fill below therefore adds fresh rows to that same table rather than creating
                // another.
                mDataSet.Clear();
                this.mintCurPage = 1;
                // Clearing the record count and the grid source before querying means a search
                // that fails part-way shows nothing from the previous run.
                this.ClearCtrls();

                //Search stock io where
                strWherePeriod = " and stock_io.voucher_date>=" + gFun.SngQuote(strDateFrom) + " and stock_io.voucher_date<=" + gFun.SngQuote(strDateTo);
                // A warehouse value of 0 and no selection both mean all warehouses: no warehouse
                // clause on stock_io and a null ID for the helper queries. A selected value that
                // is not an integer throws, and the catch ends the search.
                if ((cboWarehouse.SelectedValue != null) && (int.Parse(cboWarehouse.SelectedValue.ToString()!) != 0))
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                    strWhereWarehouse = " and stock_io.warehouse_id=" + strWarehouseID;
                }
                else
                {
                    strWarehouseID = null;
                    strWhereWarehouse = "";
                }

                // Returns one row per inventory-tracked goods item of the current owner, and
                // DISTINCT collapses any rows the left joins repeat. An is_valid of 0 picks
                // language text 10060 and any other value picks 10059; status_color is Black for 1
                // and Red otherwise.
                strSQL = "select distinct goods.goods_id,goods_code,goods_category.category_name,goods_name ,tblsmall_unit.unit_name as small_unit_name,goods.remark "
                            + ",goods.is_valid "
                            + ",if (goods.is_valid=0," + gFun.SngQuote(gFun.ReadTextFromLanguage("10060")) + "," + gFun.SngQuote(gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note"
                            + ", (CASE goods.is_valid when 1 then 'Black'  else 'Red' end) as status_color";

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1) { strSQL += ",goods.udf1 as goods_udf1"; }
                    if (gVar.SysPara.EnabledGoodsUDF2) { strSQL += ",goods.udf2 as goods_udf2"; }
                    if (gVar.SysPara.EnabledGoodsUDF3) { strSQL += ",goods.udf3 as goods_udf3"; }
                    if (gVar.SysPara.EnabledGoodsUDF4) { strSQL += ",goods.udf4 as goods_udf4"; }
                    if (gVar.SysPara.EnabledGoodsUDF5) { strSQL += ",goods.udf5 as goods_udf5"; }
                }

                // Selecting brand_name relies on the brand join, which is added below under the
                // same EnabledBrand flag.
                if (gVar.SysPara.EnabledBarcode) { strSQL += ",barcode"; }
                if (gVar.SysPara.EnabledBrand) { strSQL += ",brand.brand_name"; }
                if (gVar.SysPara.EnabledModel) { strSQL += ",model"; }
                if (gVar.SysPara.EnabledSpec) { strSQL += ",spec"; }

                // The placeholder columns are all string literals, so every figure column holds
                // text. The opening and closing quantity and unit cost start as the empty string,
                // which UpdateUnitCostBeginOrEnd tests for. Every movement quantity and cost
                // starts as '0'.
                strSQL += ",''  as  begin_qty";
                strSQL += ",''  as  begin_ucost";
                strSQL += ",''  as  begin_cost";

                strSQL += ",'0'  as  pi_qty";
                strSQL += ",'' as pi_ucost";
                strSQL += ",'0'  as  pi_cost";

                strSQL += ",'0'  as  pr_qty";
                strSQL += ",'' as pr_ucost";
                strSQL += ",'0'  as  pr_cost";

                strSQL += ",'0'  as  sb_qty";
                strSQL += ",'' as sb_ucost";
                strSQL += ",'0'  as  sb_cost";

                strSQL += ",'0'  as  sr_qty";
                strSQL += ",'' as sr_ucost";
                strSQL += ",'0'  as  sr_cost";

                strSQL += ",'0'  as  igr_qty";
                strSQL += ",'' as igr_ucost";
                strSQL += ",'0'  as  igr_cost";

                strSQL += ",'0'  as  igi_qty";
                strSQL += ",'' as igi_ucost";
                strSQL += ",'0'  as  igi_cost";

                strSQL += ",'0'  as  trans_in_qty";
                strSQL += ",'0' as trans_in_ucost ";
                strSQL += ",'0'  as  trans_in_cost";

                strSQL += ",'0'  as  trans_out_qty";
                strSQL += ",'0' as trans_out_ucost";
                strSQL += ",'0'  as  trans_out_cost";

                strSQL += ",'0'  as  adjustment_qty";
                strSQL += ",'0' as adjustment_ucost";
                strSQL += ",'0'  as  adjustment_cost";

                strSQL += ",''  as  balance_qty";
                strSQL += ",''  as  balance_ucost";
                strSQL += ",'0'  as  balance_cost";

                // The currency columns are the same constants in every row: the primary currency's
                // symbol and code, its combined code-and-symbol text, and an exchange rate of 1.
                strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new "
                        + ",1 as ex_rate_new "
                        + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new "
                        + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol "
                       ;

                //from and where
                strWhereJoinSource = " from goods "
                             + " left join goods_category on goods.category_id=goods_category.category_id ";
                // Left joins keep goods that have no category, brand or unit in the list, with
                // those columns null.
                if (gVar.SysPara.EnabledBrand) { strWhereJoinSource += " left join brand on goods.brand_id=brand.brand_id "; }
                strWhereJoinSource += " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id ";

                // The owner and track_inventory conditions are always applied. Status, keywords,
                // goods code and category are appended only when they are set.
                strWhereReference = "  where goods.owner_id=" + gVar.gstrOwnerID;
                strWhereReference += " and goods.track_inventory=1";//Track inventory

                // Status index 0 adds no condition and leaves strGoodsStatus null, so the
                // inventory quantity helpers apply no status filter either.
                if (cboStatus.SelectedIndex == 1)//Valid
                {
                    strWhereReference += " and goods.is_valid =1 ";
                    strGoodsStatus = "1";
                }
                else if (cboStatus.SelectedIndex == 2)//Stop
                {
                    strWhereReference += " and goods.is_valid =0 ";
                    strGoodsStatus = "0";
                }


                //Keywords
                string strKeywords = this.txtKeywords.Text.Trim();
                // The keyword condition text comes from sysFun.GetWhereGoodsSearch and is appended
                // to the WHERE clause as it is returned.
                if (strKeywords.Length > 0)
                {
                    blnHasWhere = true;
                    strWhereReference += sysFun.GetWhereGoodsSearch(strKeywords, false);
                }
                //Goods code
                string strGoodsCode = this.txtGoodsCode.Text.Trim();
                if (strGoodsCode.Length > 0)
                {
                    blnHasWhere = true;
                    // gFun.SqlLike builds the LIKE operand from the trimmed code.
                    strWhereReference += " and goods.goods_code like  " + gFun.SqlLike(strGoodsCode);
                }

                //Category
                if (mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                {
                    // The returned ID list is used here as an IN list on goods.category_id, and it
                    // is passed on to GetInventoryQtySuDataTable for the opening and closing
                    // quantities. An empty result adds no category condition.
                    strWhereCategory = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strWhereCategory.Length > 0)
                    {
                        strWhereReference += " and goods.category_id in " + strWhereCategory;
                    }
                }

                // The query runs on the shared MysqlClass.Connection with gConst.TIMEOUT_CMD as
                // its timeout. Fill adds the goods rows to the "data" table, which every later
                // step updates in place.
                strSQL += strWhereJoinSource + strWhereReference;
                MySqlDataAdapter dataAdapter = new MySqlDataAdapter();
                dataAdapter.SelectCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                dataAdapter.SelectCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                dataAdapter.Fill(mDataSet, "data");

                // The progress marks are 70 once the goods list is loaded, 90 after the movement
                // passes, 95 after CalData, and 100 once RefreshGrid has shown the first page.
                ShowProgressBar(70);

                // The goods ID list is built from the rows just loaded. Without a keyword or code
                // filter it stays null, and the helper queries are not limited by goods ID.
                if (blnHasWhere)
                {
                    //Goods_id
                    strGoodsIDsWithBrackets = sysFun.GetAllGoodsIDsInDataTable(mDataSet.Tables[0],true);
                }

                //Get begin goods qty su
                strWhereStockIO = " and stock_io.voucher_date<" + gFun.SngQuote(strDateFrom);
                // The opening position counts everything strictly before the start date, so a
                // voucher dated on the start date is a movement, not opening stock. The summed
                // quantity is copied into begin_qty.
                dt = InventoryClass.GetInventoryQtySuDataTable(strWarehouseID, strGoodsIDsWithBrackets, null, null, strWhereStockIO, null, strWhereCategory, strGoodsStatus, "1");
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSet.Tables[0], dt, "goods_id", "inventory_qty_su", "begin_qty", false, 2);

                //Get begin unit cost
                DataTable dtEndUnitCost = GetUnitCostSuDataTable(strWarehouseID, strGoodsIDsWithBrackets, strWhereStockIO);
                // The opening unit cost is the avg_unit_cost_su of each item's latest stock_io row
                // before the start date, formatted to UnitCostDP. Items still empty afterwards get
                // their initial cost from UpdateUnitCostBeginOrEnd.
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSet.Tables[0], dtEndUnitCost, "goods_id", "avg_unit_cost_su", "begin_ucost", true, gVar.SysPara.UnitCostDP);
                UpdateUnitCostBeginOrEnd("begin_ucost");

                string strFiledNameQty;
                string strFiledNameCost;

                // Nine passes, one per movement column pair, each a grouped sum over stock_io rows
                // inside the period and warehouse filter. Passes 5 and 9 keep the sign of
                // qty_small_unit; the other seven sum absolute values, so negative rows count as
                // positive quantities.
                for (i = 1; i <= 9; i++)
                {
                    strSQL = "select goods_id";
                    if ((i == 1) || (i == 2) || (i == 3) || (i == 4) || (i == 6) || (i == 7) || (i == 8))
                    {
                        strSQL += ",sum(abs(qty_small_unit))";
                    }
                    else
                    {
                        strSQL += ",sum(qty_small_unit)";
                    }
                    // The default branch keeps the type ID and both field names definitely
                    // assigned under C# rules. With i confined to 1 through 9, it is not reached.
                    switch (i)
                    {
                        case 1:
                            intVoucherTypeID = gConst.DOC_TYPE_PURCHASE_RECEIPT;
                            strFiledNameQty = "pi_qty";
                            strFiledNameCost = "pi_cost";
                            break;
                        case 2:
                            intVoucherTypeID = gConst.DOC_TYPE_PR;
                            strFiledNameQty = "pr_qty";
                            strFiledNameCost = "pr_cost";
                            break;
                        case 3:
                            intVoucherTypeID = gConst.DOC_TYPE_SB;
                            strFiledNameQty = "sb_qty";
                            strFiledNameCost = "sb_cost";
                            break;
                        case 4:
                            intVoucherTypeID = gConst.DOC_TYPE_SR;
                            strFiledNameQty = "sr_qty";
                            strFiledNameCost = "sr_cost";
                            break;
                        case 5:
                            intVoucherTypeID = gConst.DOC_TYPE_IGR;
                            strFiledNameQty = "igr_qty";
                            strFiledNameCost = "igr_cost";
                            break;
                        case 6:
                            intVoucherTypeID = gConst.DOC_TYPE_IGI;
                            strFiledNameQty = "igi_qty";
                            strFiledNameCost = "igi_cost";
                            break;
                        case 7:
                            intVoucherTypeID = gConst.DOC_TYPE_INVENTORY_TRANSFER;
                            strFiledNameQty = "trans_in_qty";
                            strFiledNameCost = "trans_in_cost";
                            break;
                        case 8:
                            intVoucherTypeID = gConst.DOC_TYPE_INVENTORY_TRANSFER;
                            strFiledNameQty = "trans_out_qty";
                            strFiledNameCost = "trans_out_cost";
                            break;
                        case 9:
                            intVoucherTypeID = gConst.DOC_TYPE_INVENTORY_ADJUSTMENT;
                            strFiledNameQty = "adjustment_qty";
                            strFiledNameCost = "adjustment_cost";
                            break;

                        default:
                            return false;
                    }
                    strSQL += " as " + strFiledNameQty;
                    // Passes 1 and 2 take their cost from taxed_amount. It is multiplied by
                    // ex_rate when multi-currency purchasing is on, and
                    // amount_freight*ex_rate_shipping is added when shipping is on, all inside one
                    // abs(). The other passes value each row at its avg_unit_cost_su.
                    if ((i == 1) || (i == 2))
                    {
                        strSQL += ",sum(abs(taxed_amount";
                        if (gVar.SysPara.EnableMCurrencyPurchase) { strSQL += "*ex_rate"; }
                        if (gVar.SysPara.EnabledShippingInPurchasing) { strSQL += "+amount_freight*ex_rate_shipping"; }
                        strSQL += "))";
                    }
                    else if (i == 9)
                    {
                        // Example for pass 9: rows of +3 and -5 at a unit cost of 2 give a
                        // quantity of -2 and a cost of -4.
                        strSQL += ",sum(qty_small_unit*avg_unit_cost_su) "; //Adjustment keep original value, not abs()
                    }
                    else
                    {
                        // Example for the absolute passes: rows of -4 and -6 at a unit cost of 2.5
                        // give a quantity of 10 and a cost of 25.
                        strSQL += ",sum(abs(qty_small_unit)*avg_unit_cost_su) ";
                    }
                    strSQL += " as " + strFiledNameCost;

                    // Both ends of the date range come from strWherePeriod and are inclusive.
                    // voucher_type_id restricts the rows to this pass's voucher type, and owner_id
                    // to the current owner.
                    strSQL += " from stock_io "
                                + "  where owner_id=" + gVar.gstrOwnerID
                                + strWherePeriod
                                + " and voucher_type_id= " + intVoucherTypeID.ToString()
                                + strWhereWarehouse;
                    // Transfers in and out share voucher type 30. Only the sign of qty_small_unit
                    // separates them: this pass (trans_in) takes the destination's rows, qty > 0.
                    // Swapping the two filters swaps the columns.
                    if (i == 7)
                    {
                        strSQL += " and stock_io.qty_small_unit>0 ";
                    }
                    // This pass (trans_out) takes the source's type-30 rows, qty < 0, the mirror
                    // of the trans_in filter above.
                    if (i == 8)
                    {
                        strSQL += " and stock_io.qty_small_unit<0 ";
                    }
                    // Grouping by goods_id yields at most one result row per goods item, so each
                    // result maps to a single report row.
                    strSQL += " group by goods_id ";


                    // Quantity and cost are copied in a single call: quantity rounded to QtyDP and
                    // cost to AmountDP, with blnIgnoreZero false.
                    DataTable dtTypeTotals = MysqlClass.GetDataTable(strSQL);
                    InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSet.Tables[0]
                                                            , dtTypeTotals
                                                            , "goods_id"
                                                            , strFiledNameQty //sourceField
                                                            , strFiledNameQty //destField
                                                            , true //blnNumberic
                                                            , gVar.SysPara.QtyDP //NumericDecimals
                                                            , false //blnIgnoreZero
                                                            , strFiledNameCost //sourceField_1
                                                            , strFiledNameCost //destField_1
                                                            , true //blnNumberic_1
                                                            , gVar.SysPara.AmountDP //NumericDecimals_1
                                                            );

                }

                ShowProgressBar(90);

                // The closing cutoff includes the end date (<=), so vouchers dated on the end date
                // count in the balance. With no stock_io prefix, GetUnitCostSuDataTable has no
                // alias to rewrite in this clause.
                strWhereStockIO = " and voucher_date <= " + gFun.SngQuote(strDateTo);

                DataTable dtCurrent = InventoryClass.GetInventoryQtySuDataTable(strWarehouseID, strGoodsIDsWithBrackets, null, null, strWhereStockIO, null, strWhereCategory, strGoodsStatus, "1");
                // The closing quantity and unit cost mirror the opening step at the later cutoff,
                // and empty unit costs again fall back to initial_unit_cost.
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSet.Tables[0], dtCurrent, "goods_id", "inventory_qty_su", "balance_qty", false, 2);

                DataTable dtCurrentUnitCost = GetUnitCostSuDataTable(strWarehouseID, strGoodsIDsWithBrackets, strWhereStockIO);
                InventoryClass.UpdateFiledValueBetweenTwoDataTables(mDataSet.Tables[0], dtCurrentUnitCost, "goods_id", "avg_unit_cost_su", "balance_ucost", true, gVar.SysPara.UnitCostDP);
                UpdateUnitCostBeginOrEnd("balance_ucost");
                // CalData runs last because it reads every column filled above.
                CalData();

                ShowProgressBar(95);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }


        /// <summary>
        /// Get the latest average unit cost in small unit of each goods
        /// </summary>
        /// <param name="strWarehouseID">warehouse id</param>
        /// <param name="strGoodsIDsWithBrackets">Goods ids quoted with brackets</param>
        /// <param name="strWhereStockIO">where after table stock_io,for example:" and voucher_type_id=6 "</param>
        /// <returns></returns>
        private static DataTable GetUnitCostSuDataTable(string? strWarehouseID = null, string? strGoodsIDsWithBrackets = null, string? strWhereStockIO = null)
        {
            // Returns one row per goods item with the avg_unit_cost_su of its most recent stock_io
            // row under the filters. The subquery finds the latest voucher_date, the join fetches
            // every row on that date, and the LINQ step keeps the row with the highest row_id. On
            // error it shows the message and returns this new, column-less table.
            DataTable dtRes = new DataTable();
            try
            {
                string strOwnerID = gVar.gstrOwnerID;

                //Get historical unit cost
                string strSQL;
                DataTable dt;

                //Where goods
                string strWhereGoods = "";
                // Each optional filter is written without a table alias for the subquery and
                // rewritten below for the outer query. Null and empty inputs both mean no filter.
                if (strGoodsIDsWithBrackets != null && strGoodsIDsWithBrackets.Length > 0)
                {
                    strWhereGoods = " AND goods_id IN " + strGoodsIDsWithBrackets;
                }

                //Where warehouse
                string strWhereWarehouse = "";
                if (strWarehouseID != null && strWarehouseID.Length > 0)
                {
                    strWhereWarehouse = " AND warehouse_id = " + strWarehouseID;
                }

                //Other where
                string strWhereOther = "";
                if (strWhereStockIO != null && strWhereStockIO.Length > 0)
                {
                    strWhereOther = strWhereStockIO;
                }

                // The outer WHERE repeats the filters because the join matches only on goods and
                // date; without them, rows from other warehouses dated on the same latest date
                // would join too. Replace maps goods_id, warehouse_id and the stock_io prefix onto
                // the si alias, so " and stock_io.voucher_date<" becomes " and si.voucher_date<".
                strSQL = "SELECT distinct si.row_id,si.goods_id, si.avg_unit_cost_su, si.voucher_date "
                            + "FROM  stock_io si "
                            + " INNER JOIN( SELECT goods_id, MAX(voucher_date) AS max_voucher_date "
                            + " FROM stock_io "
                            + " WHERE owner_id = " + strOwnerID + strWhereGoods + strWhereWarehouse + strWhereOther
                            + " GROUP BY goods_id) as latest " +
                            "   ON si.goods_id = latest.goods_id " +
                            "   AND si.voucher_date = latest.max_voucher_date " +
                            "   where si.owner_id = " + strOwnerID + strWhereGoods.Replace("goods_id", "si.goods_id") + strWhereWarehouse.Replace("warehouse_id", "si.warehouse_id") +  strWhereOther.Replace("stock_io", "si");
                            
                dt = MysqlClass.GetDataTable(strSQL);

                // CopyToDataTable throws on an empty sequence, so an empty result is returned as
                // the query's own table, which keeps its column schema.
                if (dt.Rows.Count > 0)
                {
                    // Several rows can share the latest date, so each goods group is ordered by
                    // row_id descending and the first row kept. For example, rows 101 and 105 on
                    // that date give row 105's cost. The casts expect goods_id as Int32 and row_id
                    // as Int64; any other column type throws, and the catch returns the empty
                    // table.
                    DataTable dtQty = dt.AsEnumerable()
                                    .GroupBy(r => r.Field<Int32>("goods_id"))
                                    .Select(g => g.OrderByDescending(r => r.Field<Int64>("row_id")).First())
                                    .CopyToDataTable();
                    dtRes = dtQty;
                }
                else
                {
                    dtRes = dt;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dtRes;
        }

        /// <summary>
        /// Converts the text columns to numbers row by row. Opening and closing amounts are
        /// quantity times unit cost, while each movement's unit cost is its cost divided by its
        /// quantity. Quantities are always totalled, but per-row costs and cost totals only when
        /// the user may view cost. A cell that does not parse throws; because the total boxes are
        /// set after the loop, the catch then leaves every total unwritten.
        /// </summary>
        private void CalData()
        {
            Int32 i;

            decimal dblTemp;
            // dblQty accumulates the opening quantity total, and the Count variables accumulate
            // the adjustment columns.
            decimal dblQty = 0;
            decimal dblUCost;
            decimal dblAmount;
            decimal dblBegCost = 0;
            decimal dblPIQty = 0;
            decimal dblPICost = 0;
            decimal dblPRQty = 0;
            decimal dblPRCost = 0;
            decimal dblSBQty = 0;
            decimal dblSBCost = 0;
            decimal dblSRQty = 0;
            decimal dblSRCost = 0;
            decimal dblIGRQty = 0;
            decimal dblIGRCost = 0;
            decimal dblIGIQty = 0;
            decimal dblIGICost = 0;
            decimal dblTransInQty = 0;
            decimal dblTransInCost = 0;
            decimal dblTransOutQty = 0;
            decimal dblTransOutCost = 0;
            decimal dblCountQty = 0;
            decimal dblCountCost = 0;
            decimal dblCurrentQty = 0;
            decimal dblBalanceCost = 0;
            try
            {
                //Calculate data
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    //Begin qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["begin_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        // decimal.Parse with its default styles accepts group separators, so
                        // values previously written back as formatted text parse again. Example:
                        // begin_qty 12 with begin_ucost 2.50 gives begin_cost 30.00 at two amount
                        // decimals.
                        dblUCost = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["begin_ucost"].ToString()!), gVar.SysPara.UnitCostDP);
                        dblAmount = gFun.MyRound(dblTemp * dblUCost, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["begin_cost"] = gFun.Thousands(dblAmount, gVar.SysPara.AmountDP);
                        dblBegCost += dblAmount;
                    }

                    //PI qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["pi_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblPIQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["pi_cost"].ToString()!), gVar.SysPara.AmountDP);
                        // The unit cost is derived from the rounded cost and quantity, with 0
                        // substituted when the quantity is 0 so there is no division by zero.
                        // Example: a pi_cost of 123.45 over a pi_qty of 10 gives 12.345, which is
                        // then formatted to UnitCostDP.
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["pi_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblPICost += dblAmount;
                    }

                    //PR qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["pr_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblPRQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["pr_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["pr_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblPRCost += dblAmount;
                    }

                    //SB qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["sb_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblSBQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["sb_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["sb_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblSBCost += dblAmount;
                    }

                    //SR qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["sr_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblSRQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["sr_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["sr_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblSRCost += dblAmount;
                    }

                    //IGR qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["igr_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblIGRQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["igr_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["igr_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblIGRCost += dblAmount;
                    }

                    //IGI qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["igi_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblIGIQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["igi_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["igi_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblIGICost += dblAmount;
                    }

                    //Trans  In qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["trans_in_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblTransInQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["trans_in_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["trans_in_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblTransInCost += dblAmount; ;
                    }

                    //Trans  Out qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["trans_out_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblTransOutQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["trans_out_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        mDataSet.Tables[0].Rows[i]["trans_out_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblTransOutCost += dblAmount;
                    }

                    //Adujustment  qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["adjustment_qty"].ToString()!), gVar.SysPara.QtyDP);
                    // Adjustment figures go into the Count totals and the txtTotalCount boxes.
                    // Both keep their sign, so these totals can be negative.
                    dblCountQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        dblAmount = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["adjustment_cost"].ToString()!), gVar.SysPara.AmountDP);
                        dblUCost = (dblTemp == 0) ? 0 : dblAmount / dblTemp;
                        // Cost and quantity both carry a sign here, so two negatives give a
                        // positive unit cost: -4 over -2 gives 2.
                        mDataSet.Tables[0].Rows[i]["adjustment_ucost"] = gFun.Thousands(dblUCost, gVar.SysPara.UnitCostDP);
                        dblCountCost += dblAmount;
                    }

                    //End qty
                    dblTemp = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["balance_qty"].ToString()!), gVar.SysPara.QtyDP);
                    dblCurrentQty += dblTemp;
                    if (gVar.gUser.CanViewCost())
                    {
                        // The closing amount is closing quantity times closing unit cost, like the
                        // opening step, rather than the division used for movements.
                        dblUCost = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["balance_ucost"].ToString()!), gVar.SysPara.UnitCostDP);
                        dblAmount = gFun.MyRound(dblTemp * dblUCost, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["balance_cost"] = gFun.Thousands(dblAmount, gVar.SysPara.AmountDP);
                        dblBalanceCost += dblAmount;
                    }

                }

                //Show total
                this.txtTotalBeginingQTY.Text = gFun.Thousands(dblQty, gVar.SysPara.QtyDP);
                this.txtTotalPIQTY.Text = gFun.Thousands(dblPIQty, gVar.SysPara.QtyDP);
                this.txtTotalPRQTY.Text = gFun.Thousands(dblPRQty, gVar.SysPara.QtyDP);
                this.txtTotalSBQTY.Text = gFun.Thousands(dblSBQty, gVar.SysPara.QtyDP);
                this.txtTotalSRQTY.Text = gFun.Thousands(dblSRQty, gVar.SysPara.QtyDP);
                // The ISI and ISO total boxes receive the IGR and IGI sums.
                this.txtTotalISIQTY.Text = gFun.Thousands(dblIGRQty, gVar.SysPara.QtyDP);
                this.txtTotalISOQTY.Text = gFun.Thousands(dblIGIQty, gVar.SysPara.QtyDP);
                this.txtTotalTransInQTY.Text = gFun.Thousands(dblTransInQty, gVar.SysPara.QtyDP);
                this.txtTotalTransOutQTY.Text = gFun.Thousands(dblTransOutQty, gVar.SysPara.QtyDP);
                this.txtTotalCountQTY.Text = gFun.Thousands(dblCountQty, gVar.SysPara.QtyDP);
                this.txtTotalBalanceQTY.Text = gFun.Thousands(dblCurrentQty, gVar.SysPara.QtyDP);

                // Without the cost permission, the cost total boxes are not written at all. They
                // keep whatever text they already hold, and btnExport passes that text on as it
                // stands.
                if (gVar.gUser.CanViewCost())
                {
                    this.txtTotalBeginingCost.Text = gFun.Thousands(dblBegCost, gVar.SysPara.AmountDP);
                    this.txtTotalPICost.Text = gFun.Thousands(dblPICost, gVar.SysPara.AmountDP);
                    this.txtTotalPRCost.Text = gFun.Thousands(dblPRCost, gVar.SysPara.AmountDP);
                    this.txtTotalSBCost.Text = gFun.Thousands(dblSBCost, gVar.SysPara.AmountDP);
                    this.txtTotalSRCost.Text = gFun.Thousands(dblSRCost, gVar.SysPara.AmountDP);
                    this.txtTotalISICost.Text = gFun.Thousands(dblIGRCost, gVar.SysPara.AmountDP);
                    this.txtTotalISOCost.Text = gFun.Thousands(dblIGICost, gVar.SysPara.AmountDP);
                    this.txtTotalTransInCost.Text = gFun.Thousands(dblTransInCost, gVar.SysPara.AmountDP);
                    this.txtTotalTransOutCost.Text = gFun.Thousands(dblTransOutCost, gVar.SysPara.AmountDP);
                    this.txtTotalCountCost.Text = gFun.Thousands(dblCountCost, gVar.SysPara.AmountDP);
                    this.txtTotalBalanceCost.Text = gFun.Thousands(dblBalanceCost, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion 基础资料

        /// <summary>
        /// Set visible
        /// </summary>
        /// <param name="blnVisible"></param>
        private void SetVisible(bool blnVisible)
        {
            // Hidden keeps the paging bar, totals and grid in the layout while they are invisible,
            // so the control does not reflow when results appear.
            try
            {

                if (blnVisible)
                {
                    this.scrPaging.Visibility = Visibility.Visible;
                    this.scrTotal.Visibility = Visibility.Visible;
                    this.grd.Visibility = Visibility.Visible;
                }
                else
                {
                    this.scrPaging.Visibility = Visibility.Hidden;
                    this.scrTotal.Visibility = Visibility.Hidden;
                    this.grd.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clear controls before search each time
        /// </summary>
        private void ClearCtrls()
        {
            // Only the record count and the grid source are reset here. LoadGoodsFromDB clears
            // mDataSet itself, and CalData rewrites the totals.
            try
            {
                this.txtTotalRecords.Text = "";
                this.grd.ItemsSource = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Show goods by page
        /// </summary>
        /// <param name="intCurPage">Current Page</param>
        private void ShowGoodsForPaging(Int32 intCurPage)
        {
            Int32 intTemp;

            try
            {
                // The page size is re-read from the combo on every call and stored in
                // mintPageSize, which grd_LoadingRow also uses for row numbers.
                // gConst.DEFAULT_PAGE_SIZE is used when nothing is selected.
                if (this.cboPageSize.SelectedValue == null)
                {
                    intTemp = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intTemp = int.Parse(this.cboPageSize.SelectedValue!.ToString()!);
                }
                this.mintPageSize = intTemp;

                mintTotal = mDataSet.Tables[0].Rows.Count;


                this.txtTotalRecords.Text = Convert.ToString(mintTotal);
                // Ceiling division: 45 rows at 20 per page give 2 full pages plus a remainder of
                // 5, so 3 pages.
                mintTotalPage = mintTotal / intTemp;
                if ((mintTotal % intTemp) > 0) { mintTotalPage += 1; }

                //If only 1 page, or no record
                if (mintTotalPage <= 0) { mintTotalPage = 1; }
                // Zero rows still count as one page, so the label reads "1 / 1". The requested
                // page is clamped into the range 1 to mintTotalPage for this call only; the
                // mintCurPage field is not changed here.
                if (intCurPage < 1) { intCurPage = 1; }
                else if (intCurPage > mintTotalPage) { intCurPage = mintTotalPage; }

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // Navigation buttons: none when there is a single page; next and last on the first
                // page; all four in between; first and previous on the last page.
                if (mintTotalPage <= 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;

                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if ((intCurPage > 1) && (intCurPage < mintTotalPage))
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else //Last page
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }

                if (mintTotal > 0)
                {
                    // DataTablePaging receives (page - 1) * page size and the page size, for
                    // example 40 and 20 for page 3. The result's DefaultView becomes the grid
                    // source.
                    this.grd.ItemsSource = gFun.DataTablePaging(mDataSet.Tables[0], (intCurPage - 1) * mintPageSize, mintPageSize).DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs a full refresh, cost recalculation included, and marks the key as handled
            // so it does not bubble further.
            if (e.Key == Key.Return)
            {
                this.RefreshGrid(false);
                e.Handled = true;
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // From this point on, page size changes re-page the grid and are saved.
            mblnFirstTimeLoad = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-click needs the same permission that shows column 0, plus a goods ID kept
                // by grd_SelectionChanged.
                if ((gVar.gUser.InventoryReportView == 1) || (gVar.gUser.IsAdmin == 1))
                {
                    if (mstrGoodsID != null)
                    {
                        this.ShowDetail(sender, e, mstrGoodsID);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Hide tool tip box when mouse leave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // gVar.SmallTooltip is shared, and grd_SelectionChanged also closes it.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            ShowGoodsForPaging(this.mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowGoodsForPaging call, so this jumps to the last
            // page of the current results.
            this.mintCurPage = this.mintTotalPage;
            ShowGoodsForPaging(this.mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page only when past page 1. A value below 1 is reset to 1 without
            // re-showing the grid.
            if (this.mintCurPage > 1)
            {
                this.mintCurPage -= 1;
                ShowGoodsForPaging(this.mintCurPage);
            }
            else if (this.mintCurPage < 1)
            {
                this.mintCurPage = 1;
            }
        }

        /// <summary>
        /// Set serial numbers for each row 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row header numbers continue across pages: with a page size of 20, the first row on
            // page 2 shows 21. GetIndex gives the row's position within the current page.
            e.Row.Header = e.Row.GetIndex() + 1 + (this.mintCurPage - 1) * this.mintPageSize;
        }

        private void ShowDetail(object sender, MouseButtonEventArgs e, string strGoodsID)
        {
            // Opens the detail report tab for one goods item with the search's warehouse and
            // dates. Unlike LoadGoodsFromDB, a selected warehouse value of 0 is passed on as "0",
            // not turned into null.
            string? strWarehouseID = null;
            string? strDateFrom = null;
            string? strDateTo = null;
            try
            {
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseID = null;//null means all warehouse
                }
                else
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }
                // A start date is required. The end date is optional and passed as null when the
                // picker is empty.
                if (this.dateFrom.SelectedDate == null) { MessageBox.Show(gFun.ReadTextFromLanguage("30296")); return; }
                strDateFrom = gFun.FormatDate((DateTime)dateFrom.SelectedDate!);

                if (this.dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate((DateTime)dateTo.SelectedDate!);
                }

                ((MainWindow)Window.GetWindow(this))!.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_DETAIL_REPORT, -1, strGoodsID, "1", strDateTo, strWarehouseID, null, strDateFrom);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Tag of the clicked Image supplies the goods ID, so every such image in the grid
            // must carry one.
            string strGoodsID = (sender as System.Windows.Controls.Image)!.Tag.ToString()!;
            ShowDetail(sender, e, strGoodsID);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raising Click on btnSelectCategory sends a double-click on the text box through the
            // same handler as the button.
            this.txtCategory.Dispatcher.Invoke(() => { this.btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); });
        }

        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the window closes, so the gVar fields read next hold
                // whatever it left there. The new category takes effect only at the next search.
                CategoryWindow CategoryWindow = new CategoryWindow();
                CategoryWindow.Owner = (MainWindow)Window.GetWindow(this);

                CategoryWindow.ReceiveData(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY);
                CategoryWindow.ShowDialog();

                //CategoryWindow transfer data back
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;

                //Show selected category
                if (mstrCurCategoryName != null)
                {
                    // When a name is set, the box shows the full category path. When it is null,
                    // the previous text stays, although the stored ID and level have already been
                    // replaced.
                    this.txtCategory.Text = GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    this.txtCategory.Visibility = Visibility.Visible;
                }
                else//No category selected
                {
                    this.txtCategory.Visibility = Visibility.Visible;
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
                // Any selection change closes the shared tooltip first.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dataRowView = (DataRowView)grd.SelectedItem;
                    // goods_id is kept as a string for ShowDetail. An empty selection clears it,
                    // so a later double-click does nothing.
                    mstrGoodsID = dataRowView.Row["goods_id"].ToString();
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
            // At or past the last page, the index is pinned to mintTotalPage without re-showing
            // the grid.
            if (this.mintCurPage >= this.mintTotalPage)
            {
                this.mintCurPage = this.mintTotalPage;
            }
            else
            {
                this.mintCurPage += 1;
                ShowGoodsForPaging(this.mintCurPage);
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during construction; see mblnFirstTimeLoad. A real change returns to page 1
            // and re-slices mDataSet without querying the database again. Only a non-null choice
            // is saved as the user's default page size.
            if (!mblnFirstTimeLoad)
            {
                this.mintCurPage = 1;
                if (this.cboPageSize.SelectedValue == null)
                {
                    this.mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue!.ToString()!);
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY, "PAGE_SIZE", this.cboPageSize.SelectedValue!.ToString()!);
                }
                ShowGoodsForPaging(this.mintCurPage);
            }
        }
    }
}
