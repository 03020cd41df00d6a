/*
 * Builds a gross-profit report over sales and sales-return documents in a WPF user control. It
 * queries MySQL with the user's filters, works out revenue, cost, profit and margin for each
 * document and, if chosen, for each stock line, totals them, and shows the result one page at a
 * time. A search runs through RefreshGrid: CostClass.CaculateAllCost runs first, then
 * LoadDataFromDB builds and runs the SQL into mDataSet, CalTotal rewrites that table's display
 * columns and fills the summary boxes, and ShowCurPage binds one slice to grd. mDataSet,
 * mintCurPage, mintPageSize and mintTotalPage are shared by the paging buttons, the detail-window
 * lookup and the export. Page size, sort order and the detail checkbox are saved per user through
 * sysFun ini helpers and restored in InitCtrls.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for GrossProfit.xaml
    /// </summary>
    public partial class GrossProfit : UserControl
    {
        /// <summary>
        /// Creates a new GrossProfit Report instance.
        /// </summary>
        public GrossProfit()
        {
            // InitializeComponent has to come first because InitCtrls and Permission both touch
            // named controls such as grd and cboPageSize. The grid and the summary panel stay
            // hidden until the first search fills them. Any exception is shown in a message box,
            // and the control is still created.
            try
            {

                InitializeComponent();
                InitCtrls();
                Permission();
                SetVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "Init Control"

        #region delegates
        //The delegate and its attributes.
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Because this field is static, every instance shares it. It is reassigned in InitCtrls,
        /// so it always points at SetValue on the progressBar of the most recently initialised
        /// control.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        #endregion

        #region "Colucm Index"
        /// <summary>
        /// Positions in grd.Columns. They must match the actual column order of the grid, or the
        /// visibility toggles below will hide or show the wrong columns.
        /// </summary>
        private const int INDEX_CURRENCY = 8;
        private const int INDEX_EX_RATE = 9;
        private const int INDEX_SUBTOTAL = 10;
        private const int INDEX_ADJUSTMENT = 11;
        private const int INDEX_TAX = 16;
        private const int INDEX_SHIPPING = 17;

        /// <summary>
        /// INDEX_ITEM_CODE through INDEX_REMARK (23 to 44) bound the run of item-detail columns
        /// that SetGrdVisible switches on and off together.
        /// </summary>
        private const int INDEX_ITEM_CODE = 23;
        private const int INDEX_BARCODE = 24;
        private const int INDEX_BRAND = 25;
        private const int INDEX_MODEL = 27;
        private const int INDEX_SPEC = 28;
        /// <summary>
        /// UDF1 sits at 29, and SetGrdVisible treats the four columns after it (30 to 33) as UDF2
        /// to UDF5, so these five columns must stay next to each other.
        /// </summary>
        private const int INDEX_UDF1 = 29;

        /// <summary>
        /// The batch-number and remark columns fall inside the 23–44 detail range, so both are
        /// collapsed whenever the detail view is off.
        /// </summary>
        private const int INDEX_BATCH_NO = 35;
        private const int INDEX_REMARK = 44;
        #endregion

        /// <summary>
        /// Captured from chkShowDetail when LoadDataFromDB runs, not when the box is clicked. The
        /// export therefore uses the layout of the data that is actually loaded.
        /// </summary>
        bool mblnShowDetail = false;
        /// <summary>
        /// sbid of the row selected in grd. grd_SelectionChanged keeps it current and the
        /// double-click handler reads it; it is null when nothing is selected.
        /// </summary>
        string mstrSBID;



        //For Paging
        private int mintTotalPage;
        /// <summary>
        /// Holds the whole result of the last search in a single table named "data", read
        /// everywhere as Tables[0]. Paging, the detail-window lookup and the export all read from
        /// it, and it is cleared and refilled on each load.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// One-based page number. Every search resets it to 1.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page. InitCtrls replaces this default with the saved combo selection.
        /// </summary>
        private int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;



        /// <summary>
        /// Last key event from cboCustomer. cboCustomer_PreviewMouseLeftButtonDown replays it so a
        /// reopened dropdown keeps the filter the user had typed.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer;


        /// <summary>
        /// Filled by CurrencyClass.GetUnifiedCurrencyFromDataSet in CalTotal, which decides the
        /// symbol, code and multi-currency flag used for the totals.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();


        /// <summary>
        /// The context-menu refresh forces a reload of the customer list from the database, with a
        /// wait cursor shown.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        //We call this method to show or hide the grid.
        private void SetVisible(Boolean blnIsVisible)
        {
            try
            {
                // Hidden keeps the layout space of the grid and summary panel reserved, so the
                // window does not jump when they reappear.
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spSummarry.Visibility = Visibility.Visible;

                }
                else
                {
                    grd.Visibility = Visibility.Hidden;
                    spSummarry.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works in two passes. The first pass shows or collapses every detail column from 23 to
        /// 44. When detail is on, the second pass collapses or relabels some of those columns
        /// according to system parameters. The passes must stay in this order, because the first
        /// pass would otherwise undo the per-feature hiding.
        /// </summary>
        private void SetGrdVisible(bool blnShowDetail)
        {
            try
            {
                int intCount;

                //Visible level1 first


                for (int i = INDEX_ITEM_CODE; i <= INDEX_REMARK; i++)
                {
                    if (blnShowDetail)
                    {
                        grd.Columns[i].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }



                //Visible level2
                if (blnShowDetail)
                {

                    // Hands the barcode, brand, model and spec column indexes to the shared
                    // item-column helper, which decides their visibility.
                    sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                    //batch no.
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        // The batch column is shown only when batch numbers are enabled. This
                        // matches LoadDataFromDB, which selects goods_batch_no.batch_no only in
                        // that case.
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                    }

                    //UDFs
                    //item UDF1
                    intCount = INDEX_UDF1;
                    // Each enabled UDF column is shown and its header is replaced with the
                    // configured name. Disabled ones collapse and keep whatever header they had.
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        grd.Columns[intCount].Visibility = Visibility.Visible;
                        grd.Columns[intCount].Header = gVar.SysPara.GoodsUDFName1;
                    }
                    else
                    {
                        grd.Columns[intCount].Visibility = Visibility.Collapsed;
                    }
                    //item UDF2
                    intCount = intCount + 1;
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        grd.Columns[intCount].Visibility = Visibility.Visible;
                        grd.Columns[intCount].Header = gVar.SysPara.GoodsUDFName2;
                    }
                    else
                    {
                        grd.Columns[intCount].Visibility = Visibility.Collapsed;
                    }
                    //item UDF3
                    intCount = intCount + 1;
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        grd.Columns[intCount].Visibility = Visibility.Visible;
                        grd.Columns[intCount].Header = gVar.SysPara.GoodsUDFName3;
                    }
                    else
                    {
                        grd.Columns[intCount].Visibility = Visibility.Collapsed;
                    }
                    //item UDF4
                    intCount = intCount + 1;
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        grd.Columns[intCount].Visibility = Visibility.Visible;
                        grd.Columns[intCount].Header = gVar.SysPara.GoodsUDFName4;
                    }
                    else
                    {
                        grd.Columns[intCount].Visibility = Visibility.Collapsed;
                    }
                    //item UDF5
                    intCount = intCount + 1;
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        grd.Columns[intCount].Visibility = Visibility.Visible;
                        grd.Columns[intCount].Header = gVar.SysPara.GoodsUDFName5;
                    }
                    else
                    {
                        grd.Columns[intCount].Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called only from the constructor. It shows or collapses the exchange-rate, adjustment,
        /// tax and shipping columns, and the matching total panels, from system parameters read at
        /// creation time.
        /// </summary>
        private void Permission()
        {
            try
            {

                // The exchange-rate column only carries data when multi-currency sales are on;
                // otherwise every document is in the primary currency.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledAdjustment)
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
                    spTotalAdjustment.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
                    spTotalAdjustment.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesTax)
                {
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    spTotalTax.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                    spTotalTax.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
                    spTotalShipping.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
                    spTotalShipping.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //Here we Initial something
        private void InitCtrls()
        {
            try
            {
                //Load customer to combos
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    // Only sets the flag when it is not already true, so a reload already
                    // requested elsewhere is never cleared here.
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }
                //Load Sales to combo
                EmployeeClass.cboLoadEmployee(cboSales, MyClass.gConst.MSG_ID_GROSS_PROFIT);

                //是否显示明细项目数据
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_GROSS_PROFIT, "SHOW_ITEM_DETAIL", "-1")) == 1)
                {
                    // Only a stored value of 1 ticks the box. The default "-1", used when nothing
                    // is saved, leaves it unticked.
                    chkShowDetail.IsChecked = true;
                }
                else
                {
                    chkShowDetail.IsChecked = false;
                }

                //For Progress bar
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // The delegate must be assigned, as on the line above, before ShowProgressBar is
                // called, because ShowProgressBar invokes it.
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0);

                // Defaults the range to the first day of the current month. On the 17th, AddDays(1
                // − 17) moves back 16 days to the 1st. The time of day is kept.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(0).AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                //Refresh Grid
                grd.ItemsSource = null;
                // Restores the saved sort order, falling back to descending when none is stored.
                sysFun.LoadSort(cboSort, int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_GROSS_PROFIT, "SORT", MyClass.gConst.SORT_DESC.ToString())));

                //doc no search textbox watermark
                string strWatermarkVoucher;
                // The hint depends on the same flag that LoadDataFromDB uses to pick invoice_no or
                // voucher_no as doc_no, so the watermark matches the numbers shown.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strWatermarkVoucher = gFun.ReadTextFromLanguage("11200");
                }
                else {
                    strWatermarkVoucher = gFun.ReadTextFromLanguage("10787");
                }
                MaterialDesignThemes.Wpf.HintAssist.SetHint(txtDocNo, strWatermarkVoucher);


                // Loads the page-size choices with the saved value selected.
                // cboPageSize_SelectionChanged ignores this load because mblnFirstTimeLoad is
                // still true.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_GROSS_PROFIT, "PAGE_SIZE", MyClass.gConst.DEFAULT_PAGE_SIZE.ToString()));
                // If no item ended up selected, SelectedValue is null, and the resulting exception
                // is caught and shown below.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Finds the document's number, date and customer in the rows of the current page, then
        /// either brings forward a GrossProfitDetails window already showing that sbid or opens a
        /// new one. If the sbid is not on the current page, nothing happens.
        /// </summary>
        private void ShowDetailWindow(string strSBID)
        {
            #region define variables
            string strDocNo = null;
            string strVoucherDate = null;
            string strCSCode = null;
            string strCSName = null;

            int intBeginIndex, intEndIndex;


            //判断是否需要新开窗口显示
            Boolean blnNeedShowNewWin = true;
            #endregion

            try
            {
                //Fetch doc_no
                intBeginIndex = mintPageSize * (mintCurPage - 1);
                // Page window: with a page size of 50 on page 3, the start index is 50 × 2 = 100.
                if (intBeginIndex < 0)
                {
                    intBeginIndex = 0;
                }
                // The end index is clamped to the last row. With 120 rows, page 3 spans indexes
                // 100 to 119 instead of 100 to 149.
                intEndIndex = intBeginIndex + mintPageSize - 1;
                if (intEndIndex > mDataSet.Tables[0].Rows.Count - 1)
                {
                    intEndIndex = mDataSet.Tables[0].Rows.Count - 1;
                }

                // Stops at the first row with this sbid. In detail mode, CalTotal leaves document
                // fields only on a document's first row.
                for (int i = intBeginIndex; i <= intEndIndex; i++)
                {
                    if (strSBID.Equals(mDataSet.Tables[0].Rows[i]["sbid"].ToString()))
                    {
                        strDocNo = mDataSet.Tables[0].Rows[i]["doc_no"].ToString();
                        strVoucherDate = mDataSet.Tables[0].Rows[i]["voucher_date_new"].ToString();
                        strCSCode = mDataSet.Tables[0].Rows[i]["cs_code"].ToString();
                        strCSName = mDataSet.Tables[0].Rows[i]["customer_name"].ToString();
                        break;
                    }
                }
                // strDocNo stays null only when no row on this page matches, and in that case no
                // window is opened.
                if (strDocNo == null)
                {
                    return;
                }



                //打开新的详细信息窗口
                GrossProfitDetails objShow = null;
                blnNeedShowNewWin = true;
                // Scans the application's open windows so that a second request for the same
                // document reuses its window instead of opening a duplicate.
                foreach (Window win in Application.Current.Windows)
                {
                    if (win is GrossProfitDetails)
                    {
                        objShow = (GrossProfitDetails)win;
                        if (strSBID.Equals(objShow.GetSBID()))
                        {
                            blnNeedShowNewWin = false;
                            break;
                        }
                    }
                }
                // Only a new window gets ReceiveData. A reused window keeps the data it was opened
                // with.
                if (blnNeedShowNewWin)
                {
                    objShow = new GrossProfitDetails();
                    objShow.ReceiveData(strSBID, strDocNo, strVoucherDate, strCSCode, strCSName);
                }

                // Activate brings an existing window, which may be behind others, to the front.
                objShow.Show();
                objShow.Activate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The view icon's Tag carries the row's sbid. An empty tag means there is no
                // document to open.
                string strTag = ((System.Windows.Controls.Image)sender).Tag.ToString();
                if (strTag == null || strTag.Length <= 0)
                    return;

                ShowDetailWindow(strTag);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignored until uc_Loaded clears mblnFirstTimeLoad, so the combo being filled during
        /// start-up does not page or save anything. After that, a change goes back to page 1 and
        /// re-pages mDataSet without querying again.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnFirstTimeLoad)
            {
                mintCurPage = 1;
                // With no selection, the default size is used and nothing is saved. A real choice
                // is also written to the ini so the next session restores it.
                if (cboPageSize.SelectedValue == null)
                    mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_GROSS_PROFIT, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                ShowCurPage(mintCurPage);
            }
        }


        #endregion

        #region "Control Handlers"
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // ShowCurPage clamps the page number and redraws. The buttons it hides keep these
            // handlers from running at the ends of the range.
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage is recomputed by every ShowCurPage call, so this always jumps to the
            // last page of the current result.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing on page 1, so the page number never drops below 1.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Already on the last page, or beyond it, simply stays on the last page without
            // redrawing.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage = mintCurPage + 1;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Refresh the grid and show first page.
        /// </summary>
        /// <remarks></remarks>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            // blnErr becomes true only when every step succeeds. Only then does the finally block
            // show the grid and collapse the progress bar. If the cost step fails or an exception
            // occurs, the grid stays hidden, but the search button and cursor are still restored.
            Boolean blnErr = false;
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                SetVisible(false);
                SetProgressBarVisible(true);

                // If the cost calculation returns false, the method returns before any query, and
                // mDataSet keeps the previous result.
                if (!CostClass.CaculateAllCost(MyClass.gConst.MSG_ID_GROSS_PROFIT, this, false))
                    return;

                // A new result always starts on page 1.
                mintCurPage = 1;
                // The argument is passed on as LoadDataFromDB's only parameter.
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);
                ShowProgressBar(100);
                // Clears the global flag so that uc_Loaded does not run the search again when the
                // tab is shown next.
                gVar.NeedRefreshGrossProfit = false;
                blnErr = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnErr)
                {
                    SetVisible(true);
                    progressBar.Visibility = Visibility.Collapsed;
                }
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the same path as the Enter key in the document-number box, passing false.
                RefreshGrid(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = "";
            string strDateTo = "";

            try
            {
                // Refuses to export an empty result and shows a language-table message instead.
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10638"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // Missing dates are passed as empty strings, and set ones in the short date format
                // of the current culture.
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                }
                if (dateTo.SelectedDate != null)
                {
                    strDateTo = dateTo.SelectedDate.Value.ToShortDateString();
                }

                // The summary figures are passed as the already formatted text of the total boxes,
                // so the workbook repeats exactly what CalTotal displayed. mblnShowDetail tells it
                // which layout the loaded rows have.
                if (ExcelHelper.ExportGrossProfit(this, mDataSet, txtTotalDocs.Text, txtTotalRecords.Text, strDateFrom, strDateTo, txtTotalSalesRevenue.Text, txtTotalCost.Text, txtTotalGrossProfit.Text, txtGrossProfitRate.Text, txtTotalTax.Text, txtTotalShipping.Text, txtTotalOtherFees.Text, txtTotalAmountAfterDisc.Text, txtTotalPaid.Text, mblnShowDetail))
                    progressBar.Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Expects the control to be hosted in a MainWindow and forwards the tab request to it.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgID);
        }

        //We transfer the value in the get from thread to the progressbar through the delegate.
        public void ShowProgressBar(double dblProgress)
        {
            // Dispatcher.Invoke runs the setter synchronously on the control's UI thread, so this
            // can be called from another thread. Background priority lets pending render work run
            // first, so the bar can repaint.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, RangeBase.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Showing the bar always resets it to 0, so an earlier run's value is never displayed.
        /// </summary>
        public void SetProgressBarVisible(Boolean blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }

        //We get data from database
        private void LoadDataFromDB(bool blnShowMsg = true)
        {
            string strSQL;
            MySqlDataReader MyData = null;
            string strCondition = "";
            string strParam;
            bool blnShowDetail2;

            try
            {
                //Confirm input is valid
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // The range check applies only when both dates are set. It returns without
                    // touching mDataSet, so the caller then pages the previous result.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023")); // show info: date is wrong.
                        return;
                    }
                }

                //show detail?
                if (chkShowDetail.IsChecked == true)
                {
                    // The checkbox is read once here, and the same value drives the column
                    // visibility, the SQL shape and CalTotal, keeping all three consistent for
                    // this load.
                    blnShowDetail2 = true;
                }
                else {
                    blnShowDetail2 = false;
                }
                mblnShowDetail = blnShowDetail2;
                SetGrdVisible(blnShowDetail2);

                //Clear dataset first
                mDataSet.Clear();

                //Prepare Sql
                strSQL = @"select distinct '' as sn,1 as is_visible_view_icon,sb.sbid,sb.voucher_date ,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d') as voucher_date_new,customer_supplier.cs_code ";

                // The doc type is worked out in SQL from is_return, using the quoted sales-return
                // or sales name. Amounts below are formatted by MySQL FORMAT with locale
                // separators, and CalTotal reads them back with decimal.Parse, so
                // gFun.GetMySQLLocale must produce text the current .NET culture can parse.
                strSQL = strSQL + " ,(case when sb.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(MyClass.gConst.DOC_TYPE_SR)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(MyClass.gConst.DOC_TYPE_SB)) + " end ) as doc_type ";

                // Reserved retail and wholesale customers show a language-table text instead of
                // their stored cs_name. Every other customer shows cs_name.
                strSQL = strSQL + ",(case when customer_supplier.is_reserved=" + MyClass.gConst.RESERVED_CUSTOMER_RETAIL + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved=" + MyClass.gConst.RESERVED_CUSTOMER_WHOLESALE + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " else customer_supplier.cs_name end) as customer_name";

                //total qty
                strSQL = strSQL + ",format(sb.total_qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as total_qty_new ";

                //total_amount
                strSQL = strSQL + ",format(sb.total_amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_new";

                //total_amount_after_discount
                strSQL = strSQL + ",format(sb.total_amount_after_discount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_amount_after_disc_new";


                //subtotal
                strSQL = strSQL + ",format(sb.subtotal," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as subtotal_new";

                //adjustment
                strSQL = strSQL + ",format(sb.adjustment," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as adjustment_new";


                //subtotal - (total_amount - total_amount_after_discount)
                strSQL = strSQL + ",format(sb.subtotal-(sb.total_amount-sb.total_amount_after_discount)," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as revenue_cc, '' as revenue_pri";

                //total paid
                strSQL = strSQL + ",format(sb.amount_received," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as total_paid_new ";

                //total tax
                strSQL = strSQL + ",format(sb.tax," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as tax_new ";

                //total shipping
                strSQL = strSQL + ",format(sb.shipping," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as shipping_new ";

                //total_other_fees
                strSQL = strSQL + ",format(sb.other_fees," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as other_fees_new ";


                // currency_id and ex_rate are returned raw. CalTotal multiplies and divides by
                // ex_rate, and the currency helper reads the currency columns.
                strSQL = strSQL + ",employee.fullname as sales_name,user.fullname as created_by_name,sb.currency_id,sb.ex_rate";

                //doc no
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    // In international mode, returns show voucher_no and sales show invoice_no.
                    // Otherwise every document shows voucher_no.
                    strSQL = strSQL + @" ,(case when sb.is_return=1 then sb.voucher_no  else sb.invoice_no  end ) as doc_no ";
                }
                else
                {
                    strSQL = strSQL + ",sb.voucher_no as doc_no ";
                }

                //currency
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // is_visible_pri_currency is 0 for documents already in the primary currency.
                    // ex_rate_note reads "1 <doc code> = <rate> <primary code>" and is empty for
                    // primary-currency documents. currency_code_and_symbol adds the symbol only
                    // when STRCMP finds it differs from the code.
                    strSQL = strSQL + ",1 as is_enable_mcurrency";
                    strSQL = strSQL + @",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID + @",0,1) as is_visible_pri_currency ";
                    strSQL = strSQL + ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strSQL = strSQL + @",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID + @",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sb.ex_rate, "
                        + gVar.SysPara.ExchangeRateDP + @", " + gFun.GetMySQLLocale() + @"),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_note ";
                    //currency code and symbol
                    strSQL = strSQL + ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, every document-currency column is a constant holding
                    // the primary currency.
                    strSQL = strSQL + @",0 as is_enable_mcurrency";
                    strSQL = strSQL + @",0 as is_visible_pri_currency ";
                    strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + @" as currency_symbol_new ";
                    strSQL = strSQL + @",'' as ex_rate_note ";
                    strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + @" as currency_code_new ";
                    strSQL = strSQL + @"," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + @" as currency_code_and_symbol ";
                }
                // The _pri columns always describe the primary currency, in both branches.
                strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + @" as currency_symbol_pri ";
                strSQL = strSQL + @"," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + @" as currency_code_pri ";
                strSQL = strSQL + @"," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + @" as currency_code_and_symbol_pri ";

                //cost
                strSQL = strSQL + @",format((select sum(round(avg_unit_cost_su*(-qty_small_unit)," + gVar.SysPara.AmountDP + @")) from stock_io  where stock_io.owner_id =" + gVar.gstrOwnerID + @" and stock_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_SB + @"," + MyClass.gConst.DOC_TYPE_SR + @") and  stock_io.voucher_id=sb.sbid group by stock_io.voucher_id)," + gVar.SysPara.AmountDP + @"," + gFun.GetMySQLLocale() + @")  as  sales_cost_pri ";

                //gross profit
                strSQL = strSQL + ",'0' as sales_cost_cc,'' as gross_profit_cc,'' as gross_profit_pri,'' as gross_profit_rate";


                // Detail mode adds one row per stock_io line. Because row_id is selected, distinct
                // no longer merges them, and the document columns repeat on each line until
                // CalTotal blanks the repeats.
                if (blnShowDetail2)
                {

                    //add  stock_io fields
                    strSQL = strSQL + ",stock_io.row_id,stock_io.goods_id ,goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name ,goods.model,goods.spec,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3 ,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5,stock_io.remark";
                    // qty_new negates stock_io.qty. The average cost is per small unit; for a
                    // large-unit line it is multiplied by unit_conversion_rate, so a small-unit
                    // cost of 2.50 with a rate of 12 shows as 30.00. The empty-string columns are
                    // placeholders that CalTotal fills.
                    strSQL = strSQL + @" ,unit.unit_name,warehouse.warehouse_name ,format(-stock_io.qty," + gVar.SysPara.QtyDP + "," + gFun.GetMySQLLocale() + ") as qty_new ,format(stock_io.price_after_discount," + gVar.SysPara.PriceDP + "," + gFun.GetMySQLLocale() + ") as unit_price_new ,format(stock_io.amount," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as amount_new ,(case when stock_io.is_small_unit=1 then  format(stock_io.avg_unit_cost_su," + gVar.SysPara.UnitCostDP + "," + gFun.GetMySQLLocale() + ") else  format(stock_io.avg_unit_cost_su*goods.unit_conversion_rate," + gVar.SysPara.UnitCostDP + "," + gFun.GetMySQLLocale() + ") end) as avg_unit_cost_pri,'' as avg_unit_cost_cc,'' as item_cost_cc,'' as item_cost_pri,'' as item_gross_profit_cc,'' as item_gross_profit_pri,'' as item_gross_profit_rate ";

                    //add batch no.
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        // Selected only when batch numbers are enabled, just like the batch join
                        // and the batch column.
                        strSQL = strSQL + ",goods_batch_no.batch_no ";
                    }
                }

                //From table
                strSQL = strSQL + " from sb ";

                // Left joins keep documents whose customer, salesperson or creator row is missing;
                // those names come back NULL.
                strSQL = strSQL + " left join customer_supplier on customer_supplier.row_id=sb.customer_id ";
                strSQL = strSQL + " left join employee on employee.row_id=sb.sales_id ";
                strSQL = strSQL + " left join user on user.user_id=sb.created_by ";


                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // The currency join is added only in the multi-currency case, which is the
                    // only branch whose SELECT refers to currency columns.
                    strSQL = strSQL + " left join currency on sb.currency_id=currency.row_id ";
                }

                if (blnShowDetail2)
                {

                    // In detail mode the inner join drops documents with no stock lines, while
                    // summary mode still lists them.
                    strSQL = strSQL + " inner join stock_io on stock_io.voucher_id=sb.sbid ";
                    strSQL = strSQL + " left join warehouse on stock_io.warehouse_id=warehouse.warehouse_id ";
                    strSQL = strSQL + " left join goods on goods.goods_id=stock_io.goods_id ";
                    strSQL = strSQL + " left join brand on brand.brand_id=goods.brand_id ";
                    strSQL = strSQL + " left join unit on unit.unit_id=stock_io.unit_id ";
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        strSQL = strSQL + " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                    }
                }

                // Only the current owner's documents with is_valid = 1 are reported.
                strSQL = strSQL + @"  where sb.owner_id=" + gVar.gstrOwnerID + " and sb.is_valid=" + 1 + " ";
                if (blnShowDetail2)
                {
                    // Restricts the joined stock lines to the sales and sales-return voucher
                    // types.
                    strSQL = strSQL + " and (stock_io.voucher_type_id =" + MyClass.gConst.DOC_TYPE_SB + " or stock_io.voucher_type_id =" + MyClass.gConst.DOC_TYPE_SR + ")";
                }

                #region init search condition

                //doc no search
                strParam = txtDocNo.Text.Trim();
                // The search text is matched against both invoice_no and voucher_no, whichever
                // number the grid displays.
                if (strParam.Length > 0)
                {
                    strCondition = strCondition + " and  (sb.invoice_no like " + gFun.SqlLike(strParam) + " or sb.voucher_no like " + gFun.SqlLike(strParam) + ")";
                }

                //sales search
                if (cboSales.SelectedValue != null)
                {
                    // Filters on the selected salesperson's id.
                    strCondition = strCondition + " and sb.sales_id=" + cboSales.SelectedValue.ToString();
                }

                //customer search
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    // Both a selection and non-blank text are needed, so clearing the box drops
                    // the customer filter even if an old SelectedValue remains.
                    strCondition = strCondition + " and  sb.customer_id= " + cboCustomer.SelectedValue.ToString();
                }

                //Date From and To
                if (dateFrom.SelectedDate != null)
                {

                    // Both date bounds are inclusive comparisons on sb.voucher_date, built with
                    // gFun.FormatDateTime.
                    strCondition = strCondition + " and sb.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false));
                }
                if (dateTo.SelectedDate != null)
                {
                    strCondition = strCondition + " and sb.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true));
                }

                //goods search
                strParam = txtGoodsCode.Text.Trim();
                if (strParam.Length > 0)
                {
                    // In detail mode the goods code filters the lines themselves, so only matching
                    // lines appear. In summary mode the subquery keeps whole documents that
                    // contain any matching line, and applies the same date bounds to stock_io to
                    // narrow it.
                    if (blnShowDetail2)
                    {
                        strCondition = strCondition + " and goods.goods_code like " + gFun.SqlLike(strParam);
                    }
                    else
                    {
                        strCondition = strCondition + " and sb.sbid in (select distinct stock_io.voucher_id as sbid from stock_io "
                            + " inner join goods on stock_io.goods_id=goods.goods_id "
                            + " where stock_io.owner_id=" + gVar.gstrOwnerID + @" and (stock_io.voucher_type_id =" + MyClass.gConst.DOC_TYPE_SB
                            + " or stock_io.voucher_type_id =" + MyClass.gConst.DOC_TYPE_SR + ") "
                            + " and goods.goods_code like " + gFun.SqlLike(strParam);

                        if (dateFrom.SelectedDate != null)
                        {
                            strCondition = strCondition + " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value, false));
                        }
                        if (dateTo.SelectedDate != null)
                        {
                            strCondition = strCondition + " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true));
                        }

                        // Closes the parenthesis opened by the sbid IN subquery.
                        strCondition += ")";
                    }
                }


                #endregion



                if (strCondition.Length > 0)
                {
                    strSQL = strSQL + strCondition;
                }

                strSQL = strSQL + " order by sb.voucher_date ";
                // Ties on voucher_date are broken by sbid in the same direction, which keeps each
                // document's rows together. CalTotal relies on that to number documents and blank
                // repeat rows.
                if (int.Parse(cboSort.SelectedValue.ToString()) == MyClass.gConst.SORT_DESC)
                {
                    strSQL = strSQL + " desc,sb.sbid desc ";
                }
                else
                {
                    strSQL = strSQL + " asc,sb.sbid asc ";
                }
                if (blnShowDetail2)
                {
                    // Within one document, detail lines come out in stock_io row_id order.
                    strSQL += ",stock_io.row_id asc ";
                }

                var adapter = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD });
                // mDataSet.Clear removed the rows but kept the "data" table, so Fill loads into it
                // and it stays Tables[0].
                adapter.Fill(mDataSet, "data");
                // In detail mode this counts item lines, not documents. CalTotal puts the document
                // count in txtTotalDocs.
                this.txtTotalRecords.Text = mDataSet.Tables[0].Rows.Count.ToString();

                //Calculate total (It must be after loading data from db)
                CalTotal(blnShowDetail2);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyData != null)
                {
                    if (!MyData.IsClosed)
                        MyData.Close();
                    MyData = null;
                }
            }
        }

        //We calculate something and give them to the textbox in spTotal
        private void CalTotal(Boolean blnShowDetail)
        {
            int i;
            int intSN = 0;
            decimal dblQty;
            decimal dblAmount;
            decimal dblTotalSalesRevenue = 0;
            decimal dblTotalCost = 0;
            decimal dblGrossProfit;
            decimal dblGrossProfitRate;

            decimal dblSubtotal = 0;
            decimal dblTax = 0;
            decimal dblShipping = 0;
            decimal dblOtherFees = 0;
            decimal dblAdjustment = 0;
            decimal dblTotalAmount = 0;
            decimal dblTotalAmountAfterDisc = 0;
            decimal dblTotalPaid = 0;



            decimal dblRevenue;
            decimal dblRevenuePri;
            decimal dblSalesCost;
            decimal dblSalesCostPri;
            decimal dblExRate;

            string strSBID = "";

            decimal dblUnitCostPri;
            decimal dblUnitCostCC;
            decimal dblItemGrossProfitPri;
            decimal dblItemGrossProfitRate;

            string strSymbol, strCode;
            bool blnHasMCurrency = false;
            try
            {

                // When multi-currency is enabled, the helper inspects the loaded rows. If they
                // span several currencies, totals are converted to the primary currency with each
                // document's ex_rate; otherwise they are summed in the single document currency
                // and shown with its symbol.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    blnHasMCurrency = moCurrency.HasMultiCurrenciesInQuery;
                    strSymbol = moCurrency.CurrencySymbol;
                    strCode = moCurrency.CurrencyCode;
                }
                else
                {
                    strSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMCurrency = false;
                }


                // strSBID holds the previous row's sbid, starting as "", so the first row of each
                // document, and only that row, takes the document-level branch below.
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    //Voucher Date
                    if (!(mDataSet.Tables[0].Rows[i]["voucher_date_new"] == null))
                    {
                        // Rewrites the yyyy-MM-dd text from SQL in the system date format. Blank
                        // dates are left as they are.
                        if (mDataSet.Tables[0].Rows[i]["voucher_date_new"].ToString().Length > 0)
                        {
                            mDataSet.Tables[0].Rows[i]["voucher_date_new"] = gFun.FoarmatDateWithSysFormat(mDataSet.Tables[0].Rows[i]["voucher_date_new"].ToString());
                        }
                    }

                    string tempsbid = mDataSet.Tables[0].Rows[i]["sbid"].ToString();
                    // Parsed on every row because the item-cost conversions further down also
                    // divide by it.
                    dblExRate = decimal.Parse(mDataSet.Tables[0].Rows[i]["ex_rate"].ToString());

                    //column sn
                    if (tempsbid != strSBID)
                    {
                        // intSN counts documents, not rows, so in detail mode sn numbers 1, 2, 3
                        // per document and ends up in txtTotalDocs.
                        intSN = intSN + 1;
                        mDataSet.Tables[0].Rows[i]["sn"] = intSN.ToString();
                        // revenue_cc was computed in SQL as subtotal minus the discount
                        // (total_amount − total_amount_after_discount). With a subtotal of 1000,
                        // total_amount 1100 and 1050 after discount, revenue is 1000 − 50 = 950.
                        dblRevenue = decimal.Parse(mDataSet.Tables[0].Rows[i]["revenue_cc"].ToString());

                        // Converts to the primary currency: 950 × ex_rate 7.1 gives 6745.00 with
                        // two amount decimals.
                        dblRevenuePri = gFun.MyRound(dblRevenue * dblExRate, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["revenue_pri"] = gFun.Thousands(dblRevenuePri, gVar.SysPara.AmountDP);
                        string strSalesCostPri = mDataSet.Tables[0].Rows[i]["sales_cost_pri"].ToString();
                        // sales_cost_pri sums round(avg_unit_cost_su × −qty_small_unit) over the
                        // document's sales and sales-return stock rows. A document with no stock
                        // rows yields NULL, reads as "", and is treated as 0.
                        dblSalesCostPri = strSalesCostPri.Length > 0 ? decimal.Parse(strSalesCostPri) : 0;

                        // Cost back in document currency: 4260 primary ÷ 7.1 = 600.00.
                        dblSalesCost = gFun.MyRound(dblSalesCostPri / dblExRate, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["sales_cost_cc"] = gFun.Thousands(dblSalesCost, gVar.SysPara.AmountDP);

                        // Profit 950 − 600 = 350 in document currency, and 350 × 7.1 = 2485.00 in
                        // the primary currency.
                        dblGrossProfit = dblRevenue - dblSalesCost;
                        var dblGrossProfitPri = gFun.MyRound(dblGrossProfit * dblExRate, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["gross_profit_cc"] = gFun.Thousands(dblGrossProfit, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["gross_profit_pri"] = gFun.Thousands(dblGrossProfitPri, gVar.SysPara.AmountDP);
                        // With mixed currencies, every amount is moved to the primary currency by
                        // multiplying by this document's ex_rate and rounding. Otherwise the
                        // document-currency figures are added as they are. These columns are read
                        // here, before the repeat rows of this document are blanked.
                        if (blnHasMCurrency)
                        {
                            dblTotalSalesRevenue = dblTotalSalesRevenue + dblRevenuePri;
                            dblTotalCost += dblSalesCostPri;
                            dblSubtotal += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["subtotal_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblTax += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["tax_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblShipping += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["shipping_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblOtherFees += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["other_fees_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblAdjustment += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["adjustment_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblTotalAmount += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["total_amount_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblTotalAmountAfterDisc += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["total_amount_after_disc_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);
                            dblTotalPaid += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["total_paid_new"].ToString()) * dblExRate, gVar.SysPara.AmountDP);

                        }
                        else
                        {
                            dblTotalSalesRevenue = dblTotalSalesRevenue + dblRevenue;
                            dblTotalCost += dblSalesCost;
                            dblSubtotal += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["subtotal_new"].ToString()), gVar.SysPara.AmountDP);
                            dblTax += decimal.Parse(mDataSet.Tables[0].Rows[i]["tax_new"].ToString());
                            dblShipping += decimal.Parse(mDataSet.Tables[0].Rows[i]["shipping_new"].ToString());
                            dblOtherFees += decimal.Parse(mDataSet.Tables[0].Rows[i]["other_fees_new"].ToString());
                            dblTotalAmount += decimal.Parse(mDataSet.Tables[0].Rows[i]["total_amount_new"].ToString());
                            dblTotalAmountAfterDisc += decimal.Parse(mDataSet.Tables[0].Rows[i]["total_amount_after_disc_new"].ToString());
                            dblAdjustment += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["adjustment_new"].ToString()), gVar.SysPara.AmountDP);
                            dblTotalPaid += decimal.Parse(mDataSet.Tables[0].Rows[i]["total_paid_new"].ToString());

                        }

                        //Caculate Gross Profit Rate
                        if (dblRevenue != 0)
                        {
                            // Rate = 350 ÷ 950 × 100 = 36.842…, shown as 36.84%. Zero revenue
                            // gives 0% instead of dividing by zero.
                            dblGrossProfitRate = dblGrossProfit / dblRevenue * 100;
                        }
                        else
                        {
                            dblGrossProfitRate = 0;
                        }
                        mDataSet.Tables[0].Rows[i]["gross_profit_rate"] = gFun.MyRound(dblGrossProfitRate, 2).ToString() + "%";
                    }
                    else
                    {
                        //Show blank for same doc
                        mDataSet.Tables[0].Rows[i]["sn"] = DBNull.Value;
                        // Repeat rows of a document lose their document fields and the view icon,
                        // so the grid shows them once. Their figures were already counted on the
                        // first row. sbid is kept, so selecting any line still identifies the
                        // document.
                        mDataSet.Tables[0].Rows[i]["is_visible_view_icon"] = 0;
                        mDataSet.Tables[0].Rows[i]["voucher_date_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["doc_type"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["doc_no"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["cs_code"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["customer_name"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["total_qty_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["currency_code_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["ex_rate_note"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["subtotal_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["adjustment_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["revenue_cc"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["revenue_pri"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["sales_cost_cc"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["sales_cost_pri"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["gross_profit_cc"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["gross_profit_pri"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["gross_profit_rate"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["tax_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["shipping_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["other_fees_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["total_amount_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["total_amount_after_disc_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["total_paid_new"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["sales_name"] = DBNull.Value;
                        mDataSet.Tables[0].Rows[i]["created_by_name"] = DBNull.Value;


                    }

                    //中间一段数据是商品明细项目

                    //Avg Unit cost in cc
                    if (blnShowDetail)
                    {
                        // The item columns exist only in detail mode, which is why this block is
                        // guarded by the same flag the query used.
                        dblQty = decimal.Parse(mDataSet.Tables[0].Rows[i]["qty_new"].ToString());


                        dblUnitCostPri = decimal.Parse(mDataSet.Tables[0].Rows[i]["avg_unit_cost_pri"].ToString());

                        // The unit cost in document currency is rounded to UnitCostDP: 30.00 ÷ 7.1
                        // = 4.22535…, which is 4.2254 with four decimals.
                        dblUnitCostCC = gFun.MyRound(dblUnitCostPri / dblExRate, gVar.SysPara.UnitCostDP);
                        mDataSet.Tables[0].Rows[i]["avg_unit_cost_cc"] = gFun.Thousands(dblUnitCostCC, gVar.SysPara.UnitCostDP);
                        //item cost
                        var dblItemCostPri = gFun.MyRound(dblUnitCostPri * dblQty, gVar.SysPara.AmountDP);
                        var dblItemCostCC = gFun.MyRound(dblUnitCostCC * dblQty, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["item_cost_pri"] = gFun.Thousands(dblItemCostPri, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["item_cost_cc"] = gFun.Thousands(dblItemCostCC, gVar.SysPara.AmountDP);

                        //Item Gross Profit
                        dblAmount = decimal.Parse(mDataSet.Tables[0].Rows[i]["amount_new"].ToString());
                        // For a line amount of 60, the primary-currency profit is round(60 × 7.1)
                        // − 300 = 126.00, and the document-currency profit is 60 − 42.25 = 17.75.
                        dblItemGrossProfitPri = gFun.MyRound(dblAmount * dblExRate, gVar.SysPara.AmountDP) - dblItemCostPri;
                        var dblItemGrossProfitCC = dblAmount - dblItemCostCC;

                        mDataSet.Tables[0].Rows[i]["item_gross_profit_pri"] = gFun.Thousands(dblItemGrossProfitPri, gVar.SysPara.AmountDP);
                        mDataSet.Tables[0].Rows[i]["item_gross_profit_cc"] = gFun.Thousands(dblItemGrossProfitCC, gVar.SysPara.AmountDP);
                        //caculate item_gross_profit_rate
                        if (dblAmount != 0)
                        {
                            // The line rate uses the document-currency figures: 17.75 ÷ 60 × 100 =
                            // 29.58%. A zero amount gives 0%.
                            dblItemGrossProfitRate = gFun.MyRound(dblItemGrossProfitCC / dblAmount * 100, 2);
                        }
                        else
                        {
                            dblItemGrossProfitRate = 0;
                        }
                        mDataSet.Tables[0].Rows[i]["item_gross_profit_rate"] = dblItemGrossProfitRate.ToString() + "%";
                    }
                    //结尾保存这一次的 sbid
                    strSBID = tempsbid;
                }


                // Every total shares one symbol and code, taken from the currency chosen at the
                // start of this method.
                txtTotalDocs.Text = intSN.ToString();
                txtCurrencyCodeTotal.Text = strCode;
                txtTotalSalesRevenue.Text = strSymbol + gFun.Thousands(dblTotalSalesRevenue, gVar.SysPara.AmountDP);
                txtTotalCost.Text = strSymbol + gFun.Thousands(dblTotalCost, gVar.SysPara.AmountDP);

                // The overall rate comes from the totals, not from an average of the document
                // rates. Revenues 950 + 50 and costs 600 + 100 give 300 ÷ 1000 = 30.00%.
                var dblTotalGrossProfit = gFun.MyRound(dblTotalSalesRevenue - dblTotalCost, gVar.SysPara.AmountDP);
                txtTotalGrossProfit.Text = strSymbol + gFun.Thousands(dblTotalGrossProfit, gVar.SysPara.AmountDP);
                if (dblTotalSalesRevenue != 0)
                {
                    dblGrossProfitRate = gFun.MyRound(dblTotalGrossProfit / dblTotalSalesRevenue * 100, 2);
                }
                else
                {
                    dblGrossProfitRate = 0;
                }
                txtGrossProfitRate.Text = dblGrossProfitRate.ToString() + "%";


                // These summary boxes show the running sums built on each document's first row, in
                // the same currency as the profit totals.
                txtTotalSubtotal.Text = strSymbol + gFun.Thousands(dblSubtotal, gVar.SysPara.AmountDP);
                txtTotalTax.Text = strSymbol + gFun.Thousands(dblTax, gVar.SysPara.AmountDP);
                txtTotalShipping.Text = strSymbol + gFun.Thousands(dblShipping, gVar.SysPara.AmountDP);
                txtTotalOtherFees.Text = strSymbol + gFun.Thousands(dblOtherFees, gVar.SysPara.AmountDP);
                txtTotalAdjustment.Text = strSymbol + gFun.Thousands(dblAdjustment, gVar.SysPara.AmountDP);
                txtTotalAmountAfterDisc.Text = strSymbol + gFun.Thousands(dblTotalAmountAfterDisc, gVar.SysPara.AmountDP);
                txtTotalPaid.Text = strSymbol + gFun.Thousands(dblTotalPaid, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //We show data by page and set paging label's content
        private void ShowCurPage(int intCurPage)
        {
            int intBeginIndex;
            int intEndIndex;

            try
            {
                // Ceiling division: 120 rows with a size of 50 gives 2 full pages plus 1 partial
                // page, so 3. An empty result still counts as one page.
                mintTotalPage = mDataSet.Tables[0].Rows.Count / mintPageSize;
                if (mDataSet.Tables[0].Rows.Count % mintPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // The clamp only changes the parameter; mintCurPage keeps the value the caller
                // set.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                // Shown as "current / total", for example "2 / 3".
                txtCurPageNo.Text = intCurPage + " / " + mintTotalPage;


                //Refresh paging button's visibility
                if (mintTotalPage <= 1)
                {
                    // With a single page all four buttons hide. The first page hides First and
                    // Prev, the last page hides Next and Last, and middle pages show all four.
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

                // Start index for the slice: page 2 with a size of 50 starts at row 50.
                intBeginIndex = mintPageSize * (intCurPage - 1);
                if (intBeginIndex < 0)
                {
                    intBeginIndex = 0;
                }
                intEndIndex = intBeginIndex + mintPageSize - 1;
                if (intEndIndex > mDataSet.Tables[0].Rows.Count - 1)
                {
                    intEndIndex = mDataSet.Tables[0].Rows.Count - 1;
                }


                // gFun.DataTablePaging receives the start index and the page size. A null result
                // leaves the grid empty.
                DataTable tblCur = MyClass.gFun.DataTablePaging(mDataSet.Tables[0], intBeginIndex, mintPageSize);
                if (tblCur != null)
                {
                    grd.ItemsSource = tblCur.DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }


                //Show Grid
                SetVisible(true);

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter starts a search. Handled stops the key from being processed further by the text
        /// box.
        /// </summary>
        private void txtDocNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                RefreshGrid(false);
            }
        }

        /// <summary>
        /// Fills the shared customer list from the database, forcing a reload when blnReloadData is
        /// true, then copies it into mcolCustomers for cboCustomer. The local refresh flag is
        /// cleared only when loading succeeds.
        /// </summary>
        private void LoadCustomers(Boolean blnShowWaitCursors, Boolean blnReloadData = false)
        {
            try
            {

                if (blnShowWaitCursors) // show wait cursor
                    Mouse.OverrideCursor = Cursors.Wait;

                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {

                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_GrossProfit = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor is reset only when this call set it, so a wait cursor set by a caller
                // is not cleared early.
                if (blnShowWaitCursors) // customer cursor
                    Mouse.OverrideCursor = null;
            }
        }

        #endregion



        #region "Other Methods"

        //Collection for customers
        private ObservableCollection<MyClass.CSClass> mcolCustomers = new ObservableCollection<MyClass.CSClass>();

        //Flag indicates the control is being loaded for the first time.
        private Boolean mblnFirstTimeLoad = true;


        /// <summary>
        /// WPF raises Loaded each time the control re-enters the visual tree, for example when its
        /// tab is shown again. The first time it only focuses the search button, without querying.
        /// Later it searches again only if another part of the program set NeedRefreshGrossProfit.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                // Clearing this flag also lets cboPageSize_SelectionChanged act from now on.
                mblnFirstTimeLoad = false;
                //Show Data
                btnSearch.Focus();
            }
            else
            {
                if (gVar.NeedRefreshGrossProfit)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }


        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                Boolean blnShowAll = false;
                // Saved for cboCustomer_PreviewMouseLeftButtonDown, which replays it to restore
                // the filter.
                this.mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)
                {

                    // On Enter, a selection that matches the typed text starts a search at once.
                    // An unmatched or empty selection falls through to show the full list instead.
                    Boolean blnMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if (((ComboBox)sender).SelectedValue == null || blnMatch == false)
                    {
                        blnShowAll = true;
                    }
                    else
                    {
                        if (blnMatch)
                        {
                            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                            return;
                        }
                    }
                }
                else if (((ComboBox)sender).Text.Trim().Length <= 0)
                {
                    blnShowAll = true;
                }
                else
                {
                    blnShowAll = false;
                }

                if (blnShowAll)
                {
                    // The list is loaded lazily the first time it is needed, reloading from the
                    // database if the global flag asks for it.
                    if (mcolCustomers.Count == 0)
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        #endregion


        #region Events

        /// <summary>
        /// Only saves the choice; the new order applies at the next search.
        /// </summary>
        private void cboSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSort.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_GROSS_PROFIT, "SORT", cboSort.SelectedValue.ToString());
            }
        }


        /// <summary>
        /// The checkbox only saves the setting. The grid changes layout at the next search, since
        /// mblnShowDetail is set in LoadDataFromDB.
        /// </summary>
        private void chkShowDetail_Checked(object sender, RoutedEventArgs e)
        {
            SaveINIShowDetail(true);
        }

        private void chkShowDetail_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveINIShowDetail(false);
        }

        /// <summary>
        /// mstrSBID is kept up to date by grd_SelectionChanged, so a double-click on any line opens
        /// its document.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mstrSBID != null)
            {
                ShowDetailWindow(mstrSBID);
            }
        }

        private void imgViewInventoryDetail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A row without a tag has nothing to open. Otherwise the tag value is handed to
                // the inventory-detail tab through MainWindow.OpenTab.
                if (((Image)sender).Tag == null)
                    return;
                string strTag = ((Image)sender).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, MyClass.gConst.MSG_ID_INVENTORY_DETAIL_REPORT, -1, strTag, "1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through the shared helper.
            sysFun.CopyGridCell(e, grd);
        }



        #endregion

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip so it does not stay open after the pointer leaves
            // the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Opens the dropdown as soon as the user types, so the matches the KeyUp handler
            // produces are visible.
            if (!((ComboBox)sender).IsDropDownOpen)
            {
                ((System.Windows.Controls.ComboBox)sender).IsDropDownOpen = true;
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The tooltip is closed on every selection change, and the new row's sbid is
                // stored; it becomes null when the selection is cleared.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView mvarDataRow = (System.Data.DataRowView)grd.SelectedItem;
                    mstrSBID = mvarDataRow.Row["sbid"].ToString();
                }
                else
                {
                    mstrSBID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes 1 or 0, which InitCtrls reads back, ticking the box only for 1.
        /// </summary>
        private void SaveINIShowDetail(bool blnShowDetail)
        {
            try
            {
                int intValToWirte;
                if (blnShowDetail)
                {
                    intValToWirte = 1;
                }
                else
                {
                    intValToWirte = 0;
                }
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_GROSS_PROFIT, "SHOW_ITEM_DETAIL", intValToWirte.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //因为有些程序比较少先打开 ，这个时候该窗口可能不会更新为最新的CS列表，所以在下拉之前需要检查一下
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_GrossProfit || gVar.NeedReloadCustomerComboBox)
                {
                    // Reloads when the shared or local list is empty, or when either refresh flag
                    // is set, forcing a database reload only when NeedReloadCustomerComboBox asks
                    // for it.
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                //避免当客户超过S之后，ComboBox控件会出错
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    // Binds the combo to mcolCustomers if it has no source yet, or if it is empty
                    // while the text box is blank.
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                //重新下拉时保持选择匹配
                if (cboCustomer.SelectedValue == null && this.mLastKeyEventSearchCustomer != null && this.mLastKeyEventSearchCustomer.Key != Key.Return)
                {
                    // Replays the last non-Enter key search when nothing is selected, so the
                    // dropdown opens already filtered to what the user typed.
                    sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearchCustomer, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
