/*
 * Shows a paged sales-volume report: one row per goods item with summed quantity and amount from
 * stock_io rows of voucher types DOC_TYPE_SB and DOC_TYPE_SR, filtered by date range, keyword,
 * category, warehouse and customer. The constructor sets up columns, page size and filters, then
 * raises the search button's Click, so the first load uses the defaults. Each search runs
 * LoadDataFromDB, which puts the whole result into mDataSet and fills the totals. ShowCurPage then
 * cuts the current page out of that table in memory, using the shared fields mintCurPage,
 * mintTotal and mintPageSize. Page size and last warehouse are saved per user under
 * MSG_ID_SALES_QTY, and export passes the same data set and totals to ExcelHelper.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;
using seltalor.MyClass;
using seltalor.GoodsFolder;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace seltalor.Sale
{
    /// <summary>
    /// SalesVolume.xaml 的交互逻辑
    /// </summary>
    public partial class SalesVolume : UserControl
    {
        /// <summary>
        /// Local customer list that the customer combo box binds to and that the key-up filtering
        /// searches. LoadCustomers passes it by ref to CopyToColCSFromMem, so that call may replace
        /// the instance.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();


        /// <summary>
        /// Holds the last query result as table 0 (named "data"). Paging only cuts rows from this
        /// table, so changing page never queries the database again. Export also reads it.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        private int mintCurPage = 1;
        /// <summary>
        /// Derived in ShowCurPage from mintTotal and mintPageSize. It is never less than 1.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Row count of the last query. It is set by LoadDataFromDB and decides whether the grid
        /// gets any items.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// Starts at the default and is replaced in InitCtrls by the page size saved for this user.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// The mouse-down handler replays this event, so opening the dropdown by mouse filters by
        /// the text typed last.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer = null;//记录上一次按键输入

        /// <summary>
        /// Column indexes into grd.Columns. They must match the column order declared in the XAML,
        /// or the wrong columns are hidden or renamed.
        /// </summary>
        private const int INDEX_OP = 0;

        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
  
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;

        private const int INDEX_QTY_LU = 9;
        private const int INDEX_CONVERSATION_RATE = 10;

        /// <summary>
        /// First of five consecutive user-defined columns. InitCtrls addresses them as INDEX_UDF1 +
        /// 0 to + 4, which is columns 13 to 17.
        /// </summary>
        private const int INDEX_UDF1 = 13;

        /// <summary>
        /// Stays true until uc_Loaded runs. While it is true, SelectionChanged events raised while
        /// InitCtrls fills the page-size list neither re-page nor write the ini.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        
        /// <summary>
        /// Category filter taken from the category window. Level -1 means none is chosen, and
        /// LoadDataFromDB filters only when the ID is non-null and the level is above 0.
        /// </summary>
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        private int mintCurCategoryLevel = -1;
        /// <summary>
        /// Order matters here. InitCtrls sets the page size, dates and warehouse before the search
        /// runs, and SetVisible(false) keeps the grid hidden until ShowCurPage shows it. Raising
        /// Click runs btnSearch_Click at once, with the dates set to the start of this month
        /// through today.
        /// </summary>
        public SalesVolume()
        {
            try
            {
                this.InitializeComponent();
                this.InitCtrls();
                this.Permission();
                SetVisible(false);
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }  
            catch (Exception er)
            {
                MessageBox.Show(er.Message);

            }            
        }
        /// <summary>
        /// Context-menu refresh. It reloads the customer list from the database (reload flag true)
        /// and shows the wait cursor meanwhile.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            this.LoadCustomers(true,true);
        }


        /// <summary>
        /// 窗体的表格是否显示
        /// </summary>
        /// <param name="blnIsVisible">True:显示 False:不显示</param>
        private void SetVisible(bool blnIsVisible)
        {
            // The grid and the bottom panel are always shown or collapsed together.
            try
            {
                //窗体的表格可见
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// Changing the page size returns to page 1 and re-slices the loaded data without a new
        /// query. A null selection falls back to the default and saves nothing. Any other value is
        /// parsed and saved as this user's page size.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == false)
            {
                mintCurPage = 1;

                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    if (cboPageSize.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALES_QTY, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
                }
                this.ShowCurPage(mintCurPage);
            }

        }

        /// <summary>
        /// 供应商/客户自动匹配
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            // On Return, text that matches an entry runs the search at once. Text that does not
            // match, or no selection, falls through to list filtering. For any other key the
            // filter runs only when the text has been cleared.
            bool blnSearch = false;
            try
            {

                mLastKeyEventSearchCustomer = e;//保存上次按键的状态                     
                if (e.Key == Key.Return)
                {
                    bool blnMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || blnMatch == false)
                    {
                        blnSearch = true;
                    }
                    else if (blnMatch == true)
                    {
                        //搜索
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnSearch = true;
                    }
                    else
                    {
                        blnSearch = false;
                    }
                }

                if (blnSearch == true)
                {
                    // Customers are loaded on first need, passing the global reload flag through.
                    if (mcolCustomers.Count == 0)
                    {
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);

                    }
                }


            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// 读取往来单位记录并存储到MEMORY
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            // The wait cursor is optional and always cleared in finally, even when loading throws.
            // The local list is refreshed and the report's refresh flag cleared only when
            // LoadCSToCollectionFromDB returns true.
            try
            {
                if (blnShowWaitCursors) { Mouse.OverrideCursor = Cursors.Wait; }

                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true);
                    gVar.NeedRefreshCustomer_SalesQtyReport = false;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                if (blnShowWaitCursors) { Mouse.OverrideCursor = null; }
            }
        }

        /// <summary>
        /// Runs before the dropdown opens. It reloads when the shared list or the local list is
        /// empty, or when either refresh flag is set.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_SalesQtyReport == true || gVar.NeedReloadCustomerComboBox==true)
                {
                    LoadCustomers(true,gVar.NeedReloadCustomerComboBox);
                }

                // Binds the local list only when the box is unbound, or when it is empty and has
                // no text. An existing binding that already has text is left as it is.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    this.cboCustomer.ItemsSource = mcolCustomers;
                }
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearchCustomer != null)
                {

                    // The last key is replayed unless it was Return, which KeyUp has already
                    // handled through matching or searching.
                    if (mLastKeyEventSearchCustomer.Key != Key.Return)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
                    }
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        /// <summary>
        /// 窗体所有子元素显示控制
        /// </summary>
        private void Permission()
        {
            try
            {
                // The export button is visible only when SalesQtyExport or IsAdmin equals 1. Any
                // other value hides it.
                if (gVar.gUser.SalesQtyExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }



            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);

            }

        }

        /// <summary>
        /// 初始化窗口所有控件
        /// </summary>
        private void InitCtrls()
        {

            try
            {
                // The check runs only while the flag is false, so a reload already requested
                // elsewhere is not cleared here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

                //每页记录数下拉列表初始化
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_SALES_QTY, "PAGE_SIZE", "20"));
                // cboLoadPaging must leave an item selected, using the saved value or "20". If
                // this throws, the catch skips every later setup step, including the progress-bar
                // delegate.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                //设定列标题文字
                //----------------
                grd.Columns[INDEX_OP].Visibility = Visibility.Collapsed;
                // The operation column is always hidden. Visibility of the barcode, brand, model
                // and spec columns is left to the shared helper.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);


                //----------------
                if (gVar.SysPara.EnabledDoubleUnits == true)
                {
                    // The big-unit quantity and conversion-rate columns appear only with double
                    // units enabled. They match the extra columns LoadDataFromDB selects in that
                    // mode.
                    grd.Columns[INDEX_QTY_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Visible;
                }
                else//==false
                {
                    grd.Columns[INDEX_QTY_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Collapsed;
                }

                // Each UDF column is shown only when its system flag is on, and then takes the
                // configured name as its header.
                if (gVar.SysPara.EnabledGoodsUDF1 == true)
                {
                    grd.Columns[INDEX_UDF1].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UDF1].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[INDEX_UDF1].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF2 == true)
                {
                    grd.Columns[INDEX_UDF1 + 1].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UDF1 + 1].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[INDEX_UDF1 + 1].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF3 == true)
                {
                    grd.Columns[INDEX_UDF1 + 2].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UDF1 + 2].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[INDEX_UDF1 + 2].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF4 == true)
                {
                    grd.Columns[INDEX_UDF1 + 3].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UDF1 + 3].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[INDEX_UDF1 + 3].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF5 == true)
                {
                    grd.Columns[INDEX_UDF1 + 4].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UDF1 + 4].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[INDEX_UDF1 + 4].Visibility = Visibility.Collapsed;
                }
            

            //设定默认日期
            dateFrom.SelectedDate = DateTime.Now.AddDays(1-DateTime.Now.Day);
            dateTo.SelectedDate = DateTime.Now;

            //仓库列表初始化
            WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse);

            // Saved warehouse ID, defaulting to "-1". If the list has no item with that value,
            // SelectedValue stays null and the first item is selected instead.
            string strWarehouseID = sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_SALES_QTY, "DEF_WAREHOUSE_ID_CBO", "-1");

            cboWarehouse.SelectedValue = strWarehouseID;
            //如果找不到原有仓库编码，则设为初始状态
            if (cboWarehouse.SelectedValue == null)
            {
                cboWarehouse.SelectedIndex = 0;
            }
            // The delegate is static, so it refers to the progress bar of the most recently built
            // instance of this control. ShowProgressBar on any instance updates that bar.
            mDelegateProgressBar = this.progressBar.SetValue;
            progressBar.Visibility = Visibility.Hidden;
            ShowProgressBar(0);
        }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);

            }
        }
        #region 进度条
        /// <summary>
        /// Same shape as DependencyObject.SetValue, so the bar's SetValue can be stored and run
        /// through the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Dispatcher.Invoke is synchronous. At Background priority it waits until higher-priority
        /// work, such as layout and rendering, is done, so the bar can repaint during long work on
        /// the UI thread.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, dblProgress });
        }
        /// <summary>
        /// Showing the bar always resets it to 0. Hiding it uses Collapsed, which removes the space
        /// it takes.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        ///  显示指定页面的数据。首先判断页号。然后得到该页面的数据并显示。
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                /* 判断页面是否有效 */
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                    mintTotalPage++;

                if (mintTotalPage <= 0)
                    mintTotalPage = 1;

                // The requested page is clamped to the range 1..mintTotalPage and written back to
                // mintCurPage.
                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                /* 显示指定页号,更新页面控制 */
                mintCurPage = intCurPage;
                // Shows the page as "current / total", for example "3 / 3".
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // Uses Hidden rather than Collapsed, so the pager layout does not shift as buttons
                // appear. A single page hides all four buttons, and the first and last pages hide
                // the buttons that cannot move further.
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

                /* 绑定数据集到记录集，记录集自动绑定到DataGrid控件，通过索引与字段绑定 */
                int intStartIndex;
                // Zero-based first row of the page. Page 3 at size 20 starts at row 40, which in
                // the 45-row example shows rows 40 to 44.
                intStartIndex = mintPageSize * (intCurPage - 1);
                if (intStartIndex < 0)
                {
                    intStartIndex = 0;
                }

                if (mintTotal > 0)
                {
                    // DataTablePaging returns the rows of the requested range, and its DefaultView
                    // becomes the grid source. With no rows the source is cleared instead.
                    grd.ItemsSource = (gFun.DataTablePaging(mDataSet.Tables[0], intStartIndex, mintPageSize)).DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
                // The grid is shown even when the result is empty, undoing the hide that the
                // search started with.
                SetVisible(true);
            }

            catch (Exception er)
            {
                MessageBox.Show(er.Message);

            }
        }
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Sets the page and lets ShowCurPage apply the clamping and the button states.
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only from page 2 or higher. On page 1 nothing is re-rendered.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward only before the last page. On the last page the page number is just
            // held at mintTotalPage.
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling the button blocks a second search while the query runs. The finally
                // block enables it again and clears the wait cursor.
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Each search starts at page 1 and hides the grid until the new page is shown.
                mintCurPage = 1;
                SetVisible(false);
                // LoadDataFromDB shows its own errors, so ShowCurPage still runs afterwards with
                // whatever mintTotal and mDataSet hold at that point.
                LoadDataFromDB();
                ShowCurPage(mintCurPage);

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;

            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strFromDate = null; ;
            string strToDate = null;
            string strCustomer = null;
            try
            {

                // An empty result shows a message from the language table and does not export.
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                this.btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // The progress bar starts visible at 0. It is hidden again only when
                // ExportSalesVolume returns true.
                SetProgressBarVisible(true);

                if (dateFrom.SelectedDate.HasValue)
                {
                    strFromDate = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }

                if (dateTo.SelectedDate.HasValue)
                {
                    strToDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                // The customer name is used only when a customer is selected and the text is not
                // blank. Otherwise it stays null.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strCustomer = cboCustomer.Text.Trim();
                }

                string strWarehouse;
                // With no warehouse selected, a language text is used as the warehouse label.
                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouse = gFun.ReadTextFromLanguage("10061");
                }
                else
                {
                    strWarehouse = cboWarehouse.Text;
                }


                // Combines the displayed symbol and total, for example "$" and "1,234.50" into
                // "$1,234.50".
                string strTotalAmountPSC = this.txtSymbolTotalAmount.Text + this.txtTotalAmount.Text;


                if (ExcelHelper.ExportSalesVolume(this, mDataSet, strFromDate, strToDate, this.txtCurrencyCodeTotal.Text, this.txtTotalQty.Text, strTotalAmountPSC, strCustomer, strWarehouse))
                {
                    this.progressBar.Visibility = Visibility.Hidden;
                }


            }

            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
            finally
            {
                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;

            }

        }

        /// <summary>
        /// 通用查看处理方式
        /// </summary>
        /// <param name="intMsgID"></param>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // Requires this control to be hosted in a MainWindow, which opens the tab for the
            // given message ID.
            MainWindow win = (MainWindow)Window.GetWindow(this);
            win.OpenTab(sender, e, intMsgID);

        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the shared small tooltip when the mouse leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Builds one aggregate query grouped by goods item, fills mDataSet, and then computes the
        /// report totals and big-unit texts row by row in C#.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strCondition;
            string strRemark;
            int i;

            string strSmallUnitName;
            string strBigUnitName;
            string strWarehouseID = null;
            string strCustomerID = null;

            Decimal dStockQty;
            Decimal dConversionRate;
            Decimal dAmount;

            Decimal dTotalQty;
            Decimal dTotalAmount;

            dTotalQty = 0;
            dTotalAmount = 0;

            try
            {
                strSQL = "SELECT distinct stock_io.goods_id";

                strSQL += ",goods.unit_conversion_rate ";

                // Quantity is selected twice: as locale-formatted text for display, and as a
                // rounded number for the ORDER BY. Sorting by the formatted text would compare
                // strings. The sum is negated, so rows of -5 and +2 give 3.
                strSQL += ",FORMAT(-sum(stock_io.qty_small_unit)," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_small_unit ";
                strSQL += ",round(-sum(stock_io.qty_small_unit)," + gVar.SysPara.QtyDP.ToString() + ") as total_qty_su_number ";

                // Amounts use taxed or untaxed values according to the system setting. Each row is
                // multiplied by its own ex_rate before summing, which is why the currency columns
                // below are fixed to the primary currency with rate 1.
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    strSQL += ",FORMAT(sum(stock_io.taxed_amount*stock_io.ex_rate)," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount ";

                }
                else
                {
                    strSQL += ",FORMAT(sum(stock_io.amount*stock_io.ex_rate)," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount ";
                }

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    // total_qty_big_unit starts empty and is filled in the loop below.
                    // conversion_rate_text reads, for example, "1box=12.00pc" with big unit box,
                    // rate 12, two decimals and small unit pc. It is null for single-unit goods.
                    strSQL += ",if(goods.enabled_double_units=1,1,0) as  is_dual_units_item,tblbig_unit.unit_name as big_unit_name,'' as total_qty_big_unit";
                    strSQL += ",if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + gVar.SysPara.ConversationRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),tblsmallunit.unit_name)) as conversion_rate_text";
                }
                else
                {
                    // Constant columns keep the same names available for binding when double units
                    // are off. total_qty_big_unit is not selected here, and the loop writes it
                    // only in double-unit mode.
                    strSQL += ",0 as  is_dual_units_item,'' as conversion_rate_text,'' as big_unit_name";
                }


                strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                strSQL += ",1 as ex_rate_new ";
                strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";

                strSQL += " ,goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name,goods_category.category_name, goods.model,goods.spec,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, tblsmallunit.unit_name as small_unit_name ";


                strSQL += " from goods ";
                // The inner join keeps only goods that have stock movements. The left joins keep
                // rows that lack a brand, category or unit. The join on voucher_id is used by the
                // customer filter.
                strSQL += " inner join stock_io on goods.goods_id=stock_io.goods_id ";

                strSQL += " left join brand on brand.brand_id=goods.brand_id ";
                strSQL += " left join goods_category on goods.category_id = goods_category.category_id ";
                strSQL += " left join unit as tblsmallunit on tblsmallunit.unit_id=goods.small_unit_id ";
                strSQL += " left join sb on sb.sbid=stock_io.voucher_id ";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL += " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id ";
                }

                // Rows are limited to the current owner through a parameter and to the two voucher
                // types.
                strCondition = " where stock_io.owner_id=@owner_id and  (stock_io.voucher_type_id=" + gConst.DOC_TYPE_SB + " or stock_io.voucher_type_id=" + gConst.DOC_TYPE_SR + ")";

                if (dateFrom.SelectedDate.HasValue)
                {
                    strCondition = strCondition + " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false));
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strCondition = strCondition + " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));

                }

                // The keyword is trimmed and lowercased. It is then matched with SqlLike against
                // seven goods and brand fields inside one OR group.
                strRemark = txtKeywords.Text.Trim().ToLower();
                if (strRemark.Length > 0)
                {
                    strCondition = strCondition + " and (goods.goods_name like " + gFun.SqlLike(strRemark)
                        + " or brand.brand_name like " + gFun.SqlLike(strRemark)
                        + " or goods.goods_code like " + gFun.SqlLike(strRemark)
                        + " or goods.barcode like " + gFun.SqlLike(strRemark)
                        + " or goods.model like " + gFun.SqlLike(strRemark)
                        + " or goods.spec like " + gFun.SqlLike(strRemark)
                        + " or goods.remark like " + gFun.SqlLike(strRemark);
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // If the keyword parses as a GS1 string, its GTIN is also matched against
                        // barcodes. The closing parenthesis is appended after this, so that clause
                        // stays inside the OR group.
                        GS1Class gs = sysFun.ParseGS1(strRemark);
                        if (gs != null)
                        {
                            strCondition += " or goods.barcode like " + gFun.SqlLike(gs.GTIN);
                        }
                    }
                    strCondition += ")";
                }
                if (mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                {
                    // Returns a list ready for SQL IN. An empty result adds no category filter.
                    string strAllEqualCategoryID = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);
                    if (strAllEqualCategoryID.Length > 0)
                    {
                        strCondition = strCondition + " and goods.category_id in " + strAllEqualCategoryID;
                    }
                }

                // A warehouse value of 0 means all warehouses. Any other value is parsed as an int
                // and filters through a parameter.
                if (cboWarehouse.SelectedValue != null && int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                    strCondition = strCondition + " and stock_io.warehouse_id=@warehouse_id";
                }
                // Both a selected value and non-blank text are needed before the customer filter
                // is applied.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strCustomerID = cboCustomer.SelectedValue.ToString();
                    strCondition = strCondition + " and sb.customer_id=@customer_id";
                }
                if (strCondition.Length > 0)
                {
                    strSQL = strSQL + strCondition;
                }

                // Groups per goods item and sorts by numeric quantity, highest first, with goods
                // code breaking ties.
                strSQL += " group by stock_io.goods_id ";
                strSQL += " order by total_qty_su_number desc,goods.goods_code asc";

                // Clear empties rows but keeps the "data" table. Later fills go into that same
                // table, so it stays Tables[0].
                mDataSet.Clear();
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // Each parameter is added only when its clause was added above.
                if (strWarehouseID != null)
                {
                    cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                if (strCustomerID != null)
                {
                    cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                }

                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                da.Fill(mDataSet, "data");
                mintTotal = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = mintTotal.ToString();

                
                
                dTotalQty = 0;
                dTotalAmount = 0;
                for (i = 0; i <= mDataSet.Tables[0].Rows.Count - 1; i++)
                {

                    // The formatted strings are parsed back to Decimal and rounded per row before
                    // summing. The totals are therefore sums of the rounded row values.
                    dStockQty = gFun.MyRound(Decimal.Parse(mDataSet.Tables[0].Rows[i]["total_qty_small_unit"].ToString()), gVar.SysPara.QtyDP);
                    dTotalQty += dStockQty;

                    // Big-unit text is computed only for double-unit goods while the mode is on,
                    // from the small-unit quantity, the rounded rate and both unit names.
                    if (gVar.SysPara.EnabledDoubleUnits && int.Parse(mDataSet.Tables[0].Rows[i]["is_dual_units_item"].ToString()) == 1)
                    {
                        dConversionRate = gFun.MyRound(Decimal.Parse(mDataSet.Tables[0].Rows[i]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                        strSmallUnitName = mDataSet.Tables[0].Rows[i]["small_unit_name"].ToString();
                        strBigUnitName = mDataSet.Tables[0].Rows[i]["big_unit_name"].ToString();
                        mDataSet.Tables[0].Rows[i]["total_qty_big_unit"] = InventoryClass.ConvertToLargeUnit(dStockQty, dConversionRate, strSmallUnitName, strBigUnitName);

                    }

                    dAmount = gFun.MyRound(Decimal.Parse(mDataSet.Tables[0].Rows[i]["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    dTotalAmount = dTotalAmount + dAmount;

                }

                // Totals are shown in the primary currency, formatted with thousands separators to
                // the configured decimals.
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtTotalQty.Text = gFun.Thousands(dTotalQty, gVar.SysPara.QtyDP);
                txtSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
                txtTotalAmount.Text = gFun.Thousands(dTotalAmount, gVar.SysPara.AmountDP);

                // The warehouse is saved as this user's default only after the query and totals
                // succeed.
                if (cboWarehouse.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALES_QTY, "DEF_WAREHOUSE_ID_CBO", cboWarehouse.SelectedValue.ToString());
                }

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);

            }
        }


        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strFromDate = null;
            string strToDate = null;

            try
            {
                // The clicked image carries the goods ID in its Tag. The invoice list opens as a
                // new tab, filtered by that ID and the current date range, with a null date for
                // any missing bound.
                string strGoodsID = (sender as Image).Tag.ToString();
                if (dateFrom.SelectedDate.HasValue)
                {
                    strFromDate = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strToDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                MainWindow win = (MainWindow)Window.GetWindow(this);

                win.OpenTab(sender, e, gConst.MSG_ID_INVOICE_LIST, -1, strGoodsID, strFromDate, strToDate);
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row numbers continue across pages. For example, the first row of page 3 at size 20
            // is 0 + 1 + 2 × 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // From this point on, page-size changes re-page and are saved.
            mblnFirstTimeLoad = false;
        }




        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the category text runs the same handler as the select button. Invoke
            // on the UI thread runs it at once.
            this.txtCategory.Dispatcher.Invoke((Action)(() =>
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }));
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //弹出下拉框
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CategoryWindow w = new CategoryWindow();
                w.Owner = (MainWindow)Window.GetWindow(this);
                // ShowDialog blocks until the window closes. The selection is then read back from
                // the gVar category fields and takes effect at the next search; no search is
                // started here.
                w.ReceiveData(360);
                w.ShowDialog();
                mstrCurCategoryID = gVar.CategoryID;
                mstrCurCategoryName = gVar.CategoryName;
                mintCurCategoryLevel = gVar.CategoryLevel;

                if (mstrCurCategoryName != null)
                {
                    // Shows the category's full path built from its ID, name and level.
                    this.txtCategory.Text = GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);

                    this.txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtCategory.Visibility = Visibility.Visible;
                }

            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {

            // Copies the clicked cell of the grid through the shared helper.
            sysFun.CopyGridCell(e, grd);

        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Closes the shared tooltip whenever the selected row changes.
                gVar.SmallTooltip.IsOpen = false;
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
