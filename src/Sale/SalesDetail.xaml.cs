/*
 * Shows sales and sales-return lines in a filterable, paged grid for a user control, with totals
 * and optional per-currency subtotals. A search reads the filter controls, builds one MySQL query
 * whose columns and joins follow the system parameters, and fills mDataSet with every matching
 * row. ShowSummary and then SummaryByCurrency compute totals from that data set. ShowCurPage hands
 * one page of rows to the grid, so paging works on memory only and a new search is needed to see
 * database changes. Selecting or clicking a row opens the voucher in a main-window tab, in edit or
 * view mode depending on the user's rights.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.Model;
using seltalor.MyClass;
using MySql.Data.MySqlClient;

namespace seltalor.Sale
{
    public partial class SalesDetail : UserControl
    {
        #region "variables"
        /// <summary>
        /// Positions in grd.Columns, each written as a base number plus one. InitCtrls uses them to
        /// show or hide columns, so they must be updated whenever the grid's column order changes.
        /// </summary>
        private const int INDEX_CUSTOMER_PO_NO = 4 + 1;
        private const int INDEX_BARCODE = 6 + 1;
        private const int INDEX_BRAND = 7 + 1;
        private const int INDEX_MODEL = 9 + 1;
        private const int INDEX_SPEC = 10 + 1;
        private const int INDEX_CURRENCY = 13 + 1;
        private const int INDEX_EX_RATE = 14 + 1;
        private const int INDEX_UNIT_PRICE = 15 + 1;
        private const int INDEX_OFF = 16 + 1;
        private const int INDEX_DISCOUNTED_PRICE = 17 + 1;
        private const int INDEX_AMOUNT = 18 + 1;
        private const int INDEX_TAX_RATE = 19 + 1;
        private const int INDEX_PRICE_TAX_INCLUSIVE = 20 + 1;
        private const int INDEX_AMOUNT_TAX_INCLUSIVE = 21 + 1;
        private const int INDEX_TAX = 22 + 1;
        /// <summary>
        /// The first of five adjacent user-defined columns. InitCtrls walks positions 25 to 29 from
        /// here by incrementing an index, so the five UDF columns must stay consecutive.
        /// </summary>
        private const int INDEX_UDF1 = 24 + 1;
        private const int INDEX_BATCH_NO = 30 + 1;
        private const int INDEX_EXPIRATION_DATE = 31 + 1;

        /// <summary>
        /// Customer list bound to cboCustomer. It is filled by LoadCustomers and searched as the
        /// user types.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// The last key event seen in cboCustomer. The mouse-down handler uses it to repeat a
        /// search that ended without a selection.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer;
        /// <summary>
        /// Holds every row of the last search, not only the visible page. Paging, totals, export
        /// and edit-right checks all read its first table.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// The 1-based page shown. It is also used to number row headers and to find the current
        /// page's rows in HasRightModifyVoucher.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Derived by ShowCurPage from mintTotal and mintPageSize. The last-page and next-page
        /// buttons rely on it.
        /// </summary>
        private int mintTotalPage = 0;
        private int mintTotal = 0;
        /// <summary>
        /// sbid of the grid's selected row, or null when nothing is selected. The double-click
        /// handler uses it to open the voucher.
        /// </summary>
        private string mstrSBID;
        /// <summary>
        /// True until the first Loaded event. While set, the page-size and checkbox handlers
        /// neither persist settings nor reload, so the initial values assigned during setup are not
        /// written back.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Set by ShowSummary. SummaryByCurrency reads it to decide whether per-currency subtotals
        /// are built, so ShowSummary must run first.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS = false;
        /// <summary>
        /// Replaced by the primary currency when multi-currency sales are off; otherwise filled
        /// from the data set by GetUnifiedCurrencyFromDataSet.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();

        // for new sumamry method
        List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();
        #endregion

        /// <summary>
        /// Named controls are created first because InitCtrls and Permission read and change them.
        /// The grid and the bottom panel stay hidden until the first search has results to show.
        /// </summary>
        public SalesDetail()
        {
            try
            {
                this.InitializeComponent();
                this.InitCtrls();
                this.Permission();
                this.SetVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Forces a reload of the customer list from the database and shows the wait cursor
        /// meanwhile.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            this.LoadCustomers(true, true);
        }

        /// <summary>
        /// Shows or hides the grid together with the bottom totals panel. Hidden keeps their layout
        /// space reserved, so the rest of the view does not jump.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible == true)
                {
                    this.grd.Visibility = Visibility.Visible;
                    this.spBottom.Visibility = Visibility.Visible;

                }
                else
                {
                    this.grd.Visibility = Visibility.Hidden;
                    this.spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Any page-size change returns the view to page one. The chosen size is stored per user
        /// under the PAGE_SIZE key so InitCtrls can restore it next time. A null selection falls
        /// back to 20 rows without saving.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (this.mblnFirstTimeLoad == false)
            {
                //Restore to first page after changing page size
                this.mintCurPage = 1;

                if (this.cboPageSize.SelectedValue == null)
                {
                    this.mintPageSize = 20;
                }
                else
                {
                    this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                    if (this.cboPageSize.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALES_DETAIL, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());
                    }
                }
                this.ShowCurPage(this.mintCurPage);

            }
        }

        /// <summary>
        /// With Return, a typed text that matches a customer and has a selection triggers the
        /// search directly. Otherwise the list is searched again. For any other key, the list is
        /// searched again only when the box text is empty.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedReload = false;

            try
            {
                //Set variable
                this.mLastKeyEventSearchCustomer = e;

                if (e.Key == Key.Return)
                {
                    bool blnIsMatch = sysFun.cboCSTextMatch(sender, this.mcolCustomers); //MUST use current cbo

                    if ((sender as ComboBox).SelectedValue == null || blnIsMatch == false)
                    {
                        blnNeedReload = true;
                    }
                    else //Matched and selected, do search (no need to SearchCustomerSupplierOnComboBox())
                    {
                        //Do search
                        if (blnIsMatch == true)
                        {
                            this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                            return; //Don't go further
                        }
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length > 0)
                    {
                        blnNeedReload = false;
                    }
                    else
                    {
                        blnNeedReload = true;
                    }
                }

                if (blnNeedReload == true)
                {
                    // Loads the list on demand when it is still empty, then searches only if the
                    // load produced entries, so an empty list is never searched.
                    if (this.mcolCustomers.Count == 0)
                    {
                        this.LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }
                    if (this.mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, this.mcolCustomers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills mcolCustomers from the shared in-memory customer collection after
        /// LoadCSToCollectionFromDB reports success. When it reports failure, mcolCustomers is left
        /// as it was. The wait cursor is cleared in finally even when an exception is shown.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors) Mouse.OverrideCursor = Cursors.Wait;
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(this.cboCustomer, ref this.mcolCustomers, true, true, false, true);
                    // Clears the shared flag so later clicks on cboCustomer don't reload again
                    // until another part of the program sets it.
                    gVar.NeedRefreshCustomer_Sold = false;
                }

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors) Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Runs before the drop-down opens. It reloads customers when the shared or local list is
        /// empty or a shared flag asks for it, and binds the list when the box has no source or is
        /// empty with no text.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                //Reload when necessary
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_Sold || gVar.NeedReloadCustomerComboBox)
                {
                    this.LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                //Set to collection view
                if (cboCustomer.ItemsSource == null
                   || ((cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                  )
                {
                    cboCustomer.ItemsSource = this.mcolCustomers;
                }

                //Search and get new data (only when not found by last search)
                if (cboCustomer.SelectedValue == null && this.mLastKeyEventSearchCustomer != null
                    && this.mLastKeyEventSearchCustomer.Key != Key.Return)
                {
                    // Repeats the last typed search so the drop-down shows filtered entries. It is
                    // skipped after Return, which KeyUp has already handled.
                    sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearchCustomer, this.mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region "functions"
        /// <summary>
        /// Applies user rights and tax settings to controls that InitCtrls does not handle. Export
        /// is shown only to users with the export right or to admins.
        /// </summary>
        private void Permission()
        {
            try
            {
                //Export
                if (gVar.gUser.SalesDetailsExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }

                //Separate tax inclusive panel and tax line
                if (gVar.SysPara.EnabledSalesTax)
                {
                    this.spTotalTax.Visibility = Visibility.Visible;
                    this.spTotalAmountTaxInclusive.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed, so the totals row keeps its layout whether or
                    // not tax totals are shown.
                    this.spTotalTax.Visibility = Visibility.Hidden;
                    this.spTotalAmountTaxInclusive.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets filter defaults and column visibility from system parameters. It runs once, from
        /// the constructor, and must match the columns that LoadDataFromDB selects.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                //Init set
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    // Only a false flag is recomputed. Once the flag is true it stays true here,
                    // because it is left to the customer loader to act on it.
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

                //Common
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_SALES_DETAIL, "PAGE_SIZE", "20"), 500);
                // Reads the size back from the combo box, which cboLoadPaging has just filled
                // using the stored PAGE_SIZE value with 20 as the default.
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                // Start date is the first day of the month three months back. For example, on day
                // 15 the date is moved 3 months back and then 14 days earlier, landing on day 1.
                this.dateFrom.SelectedDate = DateTime.Now.AddMonths(-3).AddDays(1 - DateTime.Now.Day);
                sysFun.LoadSBVoucherType(this.cboDocType);

                WarehouseClass.cboLoadWarehouse(cboWarehouse, true);

                //Visible
                sysFun.SetVisibleGridForItemBase(this.grd, INDEX_BARCODE, INDEX_BRAND
                    , INDEX_MODEL, INDEX_SPEC);

                // The five UDF columns are handled in order, each taking its header text from the
                // matching system parameter name when enabled.
                int intIndex = INDEX_UDF1;
                // UDF
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }
                intIndex++;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }
                intIndex++;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }
                intIndex++;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }
                intIndex++;

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    // visible column
                    this.grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Hidden;
                }

                //Hide batch no
                this.grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Hidden;
                // Both batch columns are hidden first. The expiration column is shown only when
                // batch numbers and expiration dates are both enabled.
                this.grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Hidden;
                if (gVar.SysPara.EnabledBatchNo)
                {
                    this.grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;

                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        this.grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    }
                }

                //Hide discount
                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    this.grd.Columns[INDEX_OFF].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_DISCOUNTED_PRICE].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_OFF].Visibility = Visibility.Hidden;
                    this.grd.Columns[INDEX_DISCOUNTED_PRICE].Visibility = Visibility.Hidden;
                }

                //Tax
                int intPriceColumnForIndex;
                // Picks the price column passed to SetGridTemplateColumnStyle. The discounted
                // price is chosen when row discounts are on, otherwise the unit price. The
                // tax-inclusive price overrides either choice when sales tax, taxed prices and
                // tax-inclusive pricing are all enabled.
                if (gVar.SysPara.EnabledSingleRowDiscount) intPriceColumnForIndex = INDEX_DISCOUNTED_PRICE;
                else intPriceColumnForIndex = INDEX_UNIT_PRICE;

                if (gVar.SysPara.EnabledSalesTax)
                {
                    this.grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_PRICE_TAX_INCLUSIVE].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_AMOUNT_TAX_INCLUSIVE].Visibility = Visibility.Visible;
                    this.grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;

                    if (gVar.SysPara.EnabledSalesTaxedPrice &&
                        gVar.SysPara.IsSalesPriceTaxInclusive)
                    {
                        intPriceColumnForIndex = INDEX_PRICE_TAX_INCLUSIVE;
                    }
                }
                else
                {
                    this.grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Hidden;
                    this.grd.Columns[INDEX_PRICE_TAX_INCLUSIVE].Visibility = Visibility.Hidden;
                    this.grd.Columns[INDEX_AMOUNT_TAX_INCLUSIVE].Visibility = Visibility.Hidden;
                    this.grd.Columns[INDEX_TAX].Visibility = Visibility.Hidden;
                }

                //Change the price column for index/indicator
                sysFun.SetGridTemplateColumnStyle(this.grd, intPriceColumnForIndex, true);

                //Currency

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    this.grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Hidden;
                }

                // The currency column is shown whenever a primary currency code exists, even with
                // multi-currency off. The exchange-rate column depends only on the multi-currency
                // setting.
                if (gVar.PrimaryCurrency.CurrencyCode != null
                    && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                {
                    this.grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <param name="intCurPage"> 1 or above</param>
        private void ShowCurPage(int intCurPage)
        {
            // Recomputes the page count with ceiling division, clamps the requested page, updates
            // the paging buttons, and binds one page of mDataSet to the grid. For example, 45 rows
            // at 20 per page gives 45/20 = 2 plus 1 for the remainder of 5, so 3 pages.
            try
            {
                //Update for total page text
                this.mintTotalPage = this.mintTotal / this.mintPageSize;
                if ((this.mintTotal % this.mintPageSize) > 0)
                {
                    this.mintTotalPage = this.mintTotalPage + 1;
                }

                // With no rows the count would be 0. Forcing 1 keeps the label at "1 / 1" and lets
                // the page clamp below land on 1.
                if (this.mintTotalPage <= 0) this.mintTotalPage = 1;

                //Out of range
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > this.mintTotalPage)
                {
                    intCurPage = this.mintTotalPage;
                }
                // The clamped value is used here and for the rows below, but mintCurPage itself is
                // not changed.
                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + this.mintTotalPage.ToString();

                //Paging Button enable/disable
                if (this.mintTotalPage <= 1)
                { //only one page
                    // All four buttons are collapsed for a single page. On the first page only
                    // next and last show, on middle pages all four show, and on the last page only
                    // first and previous show.
                    this.btnFirstPage.Visibility = Visibility.Collapsed;
                    this.btnNextPage.Visibility = Visibility.Collapsed;
                    this.btnPrevPage.Visibility = Visibility.Collapsed;
                    this.btnLastPage.Visibility = Visibility.Collapsed;
                }
                else if (intCurPage == 1)
                { //at the first page
                    this.btnFirstPage.Visibility = Visibility.Collapsed;
                    this.btnPrevPage.Visibility = Visibility.Collapsed;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < this.mintTotalPage)
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else //when last page
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Collapsed;
                    this.btnLastPage.Visibility = Visibility.Collapsed;
                }

                //Copy data
                int start = this.mintPageSize * (intCurPage - 1);
                // Offset of the page's first row. For example, page 3 at 20 rows per page starts
                // at row 40.
                if (start < 0) start = 0;

                int stop = start + this.mintPageSize - 1; //e.g. 0-9 or 10-19 ...
                if (stop > this.mDataSet.Tables[0].Rows.Count - 1)
                {
                    stop = this.mDataSet.Tables[0].Rows.Count;
                }

                //Add data
                if (this.mintTotal > 0)
                {
                    // DataTablePaging receives the start offset and the page size. The resulting
                    // view's rows are what the grid shows and what LoadingRow numbers.
                    this.grd.ItemsSource = gFun.DataTablePaging(this.mDataSet.Tables[0], start, this.mintPageSize).DefaultView;
                }
                else
                {
                    this.grd.ItemsSource = null;
                }
                //Common
                this.SetVisible(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Paging handlers update mintCurPage and redraw. They only read the data already in
        /// mDataSet and do not query again.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            this.ShowCurPage(this.mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses the page count from the last ShowCurPage, which is current after every search
            // or page-size change.
            this.mintCurPage = this.mintTotalPage;
            this.ShowCurPage(this.mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn. A value below 1 is only corrected back to 1.
            if (this.mintCurPage > 1)
            {
                this.mintCurPage = this.mintCurPage - 1;
                this.ShowCurPage(this.mintCurPage);
            }
            else
            {
                if (this.mintCurPage < 1) this.mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or beyond the last page the page is pinned to mintTotalPage without redrawing.
            if (this.mintCurPage >= this.mintTotalPage)
            {
                this.mintCurPage = this.mintTotalPage;
            }
            else
            {
                this.mintCurPage = this.mintCurPage + 1;
                this.ShowCurPage(this.mintCurPage);
            }
        }

        /// <summary>
        /// Runs a full search. It resets to page one, hides the grid while loading, queries, then
        /// shows the first page. The button is disabled meanwhile so a second click can't start an
        /// overlapping query. LoadDataFromDB shows its own errors, so ShowCurPage still runs
        /// afterwards.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.btnSearch.IsEnabled = false;
                this.mintCurPage = 1;

                //Quick scroll and adjust to 0
                this.SetVisible(false);

                this.LoadDataFromDB();

                //Show first page
                this.ShowCurPage(this.mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports the whole last search, not just the visible page, together with the totals as
        /// displayed text and the per-currency summary list. With no rows it only shows a language
        /// text and exports nothing.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strStartDate = null;
            string strEndDate = null;
            try
            {
                if (this.mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                }
                else
                {
                    this.btnExport.IsEnabled = false;
                    Mouse.OverrideCursor = Cursors.Wait;

                    // An empty date picker leaves its bound as null in the export.
                    if (this.dateFrom.SelectedDate.HasValue)
                    {
                        strStartDate = gFun.FormatDate((DateTime)this.dateFrom.SelectedDate.Value);
                    }
                    if (this.dateTo.SelectedDate.HasValue)
                    {
                        strEndDate = gFun.FormatDate((DateTime)this.dateTo.SelectedDate.Value);
                    }

                    // The totals are taken as already formatted text from the summary controls
                    // that ShowSummary filled, so the export matches the screen.
                    string strAmountTitle = this.txtTotalAmount.Text;
                    string strCurrencyCode = this.txtCurrencyCodeTotal.Text;
                    string strCurrencySymbol = this.txtSymbolTotalAmount.Text;

                    ExcelHelper.ExportSalesDetail(this.mDataSet,
                        strStartDate, strEndDate,
                        this.txtTotalQty.Text,
                        strCurrencyCode,
                        strCurrencySymbol,
                        strAmountTitle,
                        this.txtTotalAmountTaxInclusive.Text, this.txtTotalTax.Text,
                        true, this.mlstSummaryByCurrency);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Assumes the window hosting this control is the MainWindow and asks it to open the tab
        /// for the given message ID.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this))
                .OpenTab(sender, e, intMsgID);
        }


        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Decides whether the voucher opens in edit mode. Admins pass, and so do users with edit
        /// rights who may edit other users' vouchers. Other editors pass only if the row's
        /// has_right_edit column, computed by the query, is 1. Users without edit rights fail.
        /// </summary>
        private bool HasRightModifyVoucher(string strSBID)
        {
            bool blnPass = false;
            try
            {
                //Admin
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnPass = true;
                }//edit
                else if (gVar.gUser.SbEdit == 1)
                {
                    //edit other user's voucher
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnPass = true;
                    }
                    else
                    {
                        // Only the current page's rows are scanned. For example, page 2 at 20 rows
                        // covers rows 20 to 39, cut down to the last row index when fewer rows
                        // exist. The double-clicked row is always on that page.
                        int start = this.mintPageSize * (this.mintCurPage - 1);
                        if (start < 0) start = 0;

                        int stop = start + this.mintPageSize - 1; //e.g. 0-9 or 10-19 ...
                        if (stop > this.mDataSet.Tables[0].Rows.Count - 1)
                        {
                            stop = this.mDataSet.Tables[0].Rows.Count - 1;
                        }

                        for (int intCursor = start; intCursor <= stop; intCursor++)
                        {
                            // The first row with a matching sbid decides the result. Every row of
                            // one voucher carries the same has_right_edit value, since the query
                            // derives it from the voucher's creator.
                            if (strSBID == this.mDataSet.Tables[0].Rows[intCursor]["sbid"].ToString())
                            {
                                if (int.Parse(this.mDataSet.Tables[0].Rows[intCursor]["has_right_edit"].ToString()) == 1)
                                {
                                    blnPass = true;
                                    break;
                                }
                                else
                                {
                                    break;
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
            return blnPass;
        }

        /// <summary>
        /// Opens the selected row's voucher, in edit mode when HasRightModifyVoucher allows it and
        /// in view mode otherwise. Nothing happens when no row is selected.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.mstrSBID == null) return;

                int intOPType;
                if (HasRightModifyVoucher(this.mstrSBID))
                {
                    intOPType = gConst.OP_TYPE_EDIT;
                }
                else
                {
                    intOPType = gConst.OP_TYPE_VIEW; //VIEW mode
                }

                ViewEdit(sender, e, this.mstrSBID, intOPType);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one subtotal entry per currency_id for the scroll panel and the export, but only
        /// when ShowSummary found several currencies. LoadDataFromDB clears the list and hides the
        /// panel before each query, so entries from earlier searches don't pile up.
        /// </summary>
        private void SummaryByCurrency()
        {
            // Declared outside the loop. With sales tax off they stay 0, so each entry shows zero
            // tax values that IsVisibleTax lets the view hide.
            decimal decTotalTax = 0, decTotalTaxedAmount = 0;
            try
            {
                if (!this.mblnHasMultiCurrencyInDS) return;

                var results = from r in this.mDataSet.Tables[0].Rows.Cast<DataRow>()
                              group r by r["currency_id"];
                foreach (var ccy in results)
                {
                    // Code and symbol come from the group's first row. Rows with the same
                    // currency_id share the values joined from the currency table.
                    string strCurrencyId = ccy.Key.ToString();
                    string strCurrencyCode = ccy.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = ccy.First()["currency_symbol_new"].ToString();
                    // Amounts are summed in their own currency, without the exchange rate that
                    // ShowSummary applies for the grand total.
                    decimal decTotalAmount = ccy.Sum(r => Convert.ToDecimal(r["amount_new"]));
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        decTotalTax = ccy.Sum(r => Convert.ToDecimal(r["tax_new"]));
                        decTotalTaxedAmount = ccy.Sum(r => Convert.ToDecimal(r["taxed_amount_new"]));

                    }
                    this.mlstSummaryByCurrency.Add(new SalesSummaryModel()
                    {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalAmount = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP),
                        TotalTax = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP),
                        TotalTaxedAmount = gFun.Thousands(decTotalTaxedAmount, gVar.SysPara.AmountDP),
                        IsVisibleTax = gVar.SysPara.EnabledSalesTax
                    });
                }
                // Bound only after the loop finishes, so the panel shows the complete list.
                this.itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                this.scrSummaryByCurrency.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Computes grand totals over all rows of mDataSet and shows them with the currency symbol
        /// and code. When the query holds several currencies, each line's amount, taxed amount and
        /// tax is converted to the primary currency with its exchange rate before being added. It
        /// also rewrites voucher_date_new in each row to the system date format, so it must run
        /// once per fill.
        /// </summary>
        private void ShowSummary()
        {
            string strCurrencySymbol;
            string strCurrencyCode;
            int intLoop;

            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            decimal decTotalTax = 0;
            decimal decTotalTaxedAmount = 0;

            decimal decQty;
            decimal decAmount = 0;
            decimal decExRate;

            decimal decTaxedAmount = 0;
            decimal decTax = 0;

            try
            {
                bool blnHasMultiCurrency;
                // With multi-currency off, the primary currency is used as is. Otherwise
                // GetUnifiedCurrencyFromDataSet inspects the rows and reports whether more than
                // one currency is present.
                if (!gVar.SysPara.EnableMCurrencySales)
                {
                    this.moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrency = false;
                }
                else
                {

                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref this.moCurrency
                                                                , this.mDataSet);

                    blnHasMultiCurrency = this.moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = this.moCurrency.CurrencySymbol;
                    strCurrencyCode = this.moCurrency.CurrencyCode;
                }

                this.mblnHasMultiCurrencyInDS = blnHasMultiCurrency;
                this.txtCurrencyCodeTotal.Text = strCurrencyCode;
                this.txtSymbolTotalAmount.Text = strCurrencySymbol;
                this.txtSymbolTotalAmountTaxInclusive.Text = strCurrencySymbol;

                // Each row is parsed from the text columns the query produced. The quantity total
                // is never converted, while amounts are converted only in the multi-currency case.
                for (intLoop = 0; intLoop < this.mDataSet.Tables[0].Rows.Count; intLoop++)
                {
                    //format datetime
                    this.mDataSet.Tables[0].Rows[intLoop]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(this.mDataSet.Tables[0].Rows[intLoop]["voucher_date_new"].ToString());

                    //Parse
                    decQty = decimal.Parse(this.mDataSet.Tables[0].Rows[intLoop]["qty_new"].ToString());
                    decAmount = decimal.Parse(this.mDataSet.Tables[0].Rows[intLoop]["amount_new"].ToString());
                    decExRate = decimal.Parse(this.mDataSet.Tables[0].Rows[intLoop]["ex_rate"].ToString());

                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        decTaxedAmount = decimal.Parse(this.mDataSet.Tables[0].Rows[intLoop]["taxed_amount_new"].ToString());
                        decTax = decimal.Parse(this.mDataSet.Tables[0].Rows[intLoop]["tax_new"].ToString());
                    }

                    //Calc
                    decTotalQty = decTotalQty + decQty;


                    if (blnHasMultiCurrency)
                    {
                        // Converts to the primary currency and rounds to AmountDP. For example, an
                        // amount of 100 at rate 7.8 with 2 decimals adds 780.00.
                        decAmount = gFun.MyRound(decAmount * decExRate, gVar.SysPara.AmountDP);

                        if (gVar.SysPara.EnabledSalesTax)
                        {
                            decTaxedAmount = gFun.MyRound(decTaxedAmount * decExRate, gVar.SysPara.AmountDP);
                            decTax = gFun.MyRound(decTax * decExRate, gVar.SysPara.AmountDP);
                        }
                        // In the multi-currency branch the tax is converted and added here. In the
                        // single-currency branch it is added further down, and only when sales tax
                        // is enabled, so each line's tax is counted once in either case.
                        decTotalTax = decTotalTax + decTax;
                    }

                    decTotalAmount = decTotalAmount + decAmount;


                    // Taxed amounts and tax are read and added only when sales tax is on.
                    // Otherwise they are left at 0 and their totals are not shown.
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        decTotalTaxedAmount = decTotalTaxedAmount + decTaxedAmount;

                        if (!blnHasMultiCurrency)
                            decTotalTax = decTotalTax + decTax;
                    }

                }

                // Quantity and amount use their own decimal-place settings for the
                // thousands-separated text that export also reads.
                this.txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                this.txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);

                if (gVar.SysPara.EnabledSalesTax)
                {
                    this.txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                    this.txtTotalAmountTaxInclusive.Text = gFun.Thousands(decTotalTaxedAmount, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message);
            }
        }

        /// <summary>
        /// Builds and runs the detail query from the filter controls and system parameters, stores
        /// the rows in mDataSet, updates the record count, and runs ShowSummary and then
        /// SummaryByCurrency in that order. Column aliases ending in _new are the names that
        /// ShowSummary, SummaryByCurrency and the export read, so they must stay in step with those
        /// methods.
        /// </summary>
        private DataSet LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            try
            {
                // clear summary by currency
                this.mlstSummaryByCurrency.Clear();
                this.itemsSummaryByCurrency.ItemsSource = null;
                this.scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                ////Query
                string strSql = "";
                // distinct removes repeated rows that the joins below could produce.
                // stock_io.row_id is kept so rows stay distinct and can be ordered.
                strSql = "SELECT distinct stock_io.row_id,stock_io.is_small_unit,stock_io.sort_id"; //stock_io.row_id is for sorting

                //Items
                if (gVar.SysPara.EnabledBarcode)
                {
                    strSql += " ,goods.barcode";
                }

                strSql += " ,goods.goods_code,goods.goods_name, goods.model,goods.spec";

                if (gVar.SysPara.EnabledBrand)
                {
                    strSql += ",brand.brand_name";
                }

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    strSql += ",sb.customer_po_no";
                }

                // UDF columns need both the master UDF switch and the individual switch. The
                // aliases goods_udf1 to goods_udf5 keep them apart from other udf columns.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSql += ",goods.udf1 as goods_udf1";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSql += ",goods.udf2 as goods_udf2";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSql += ",goods.udf3 as goods_udf3";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSql += ",goods.udf4 as goods_udf4";
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSql += ",goods.udf5 as goods_udf5";
                    }
                }

                strSql += " ,warehouse.warehouse_name ";
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSql += ",goods_batch_no.batch_no ";

                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        strSql += ",goods_batch_no.displayed_expiration_date";
                    }
                }

                //Unit
                strSql += ",current_unit.unit_name as unit_name_new ";

                //Unit price, amount, tax,rate..
                strSql += " ,round(-stock_io.qty," + gVar.SysPara.QtyDP.ToString() + ") as qty_new";
                // The quantity above flips the sign of stock_io.qty and rounds to QtyDP. Unit
                // price rounds to PriceDP.
                strSql += " ,round(stock_io.unit_price," + gVar.SysPara.PriceDP.ToString() + ") as unit_price_new";

                //Discount
                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    strSql += " ,round(stock_io.price_after_discount," + gVar.SysPara.PriceDP.ToString() + ") as disc_price_new";

                    // On international installs the shown rate is 100 minus the stored rate. For
                    // example, a stored 85 shows "15%" there and "85%" otherwise.
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        strSql += ",CONCAT(round(100-stock_io.discount_rate,2),'%') as discount_rate_new";
                    }
                    else
                    {
                        strSql += ",CONCAT(round(stock_io.discount_rate,2),'%') as discount_rate_new";
                    }
                }

                // FORMAT returns text rounded to AmountDP in the MySQL locale from GetMySQLLocale,
                // and ShowSummary later parses it back to decimal.
                strSql += " ,FORMAT(stock_io.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";

                //Tax
                if (gVar.SysPara.EnabledSalesTax)
                {
                    strSql += ",CONCAT(round(stock_io.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "),'%') as tax_rate_new";
                    strSql += ",FORMAT(stock_io.taxed_disc_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_price_new";
                    strSql += ",FORMAT(stock_io.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_amount_new";

                    strSql += ",FORMAT(stock_io.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";
                }

                strSql += ",stock_io.remark ";

                //From table: STOCK_IO
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    // On international installs a sale shows its invoice number and a return its
                    // voucher number. Elsewhere the voucher number is always used.
                    strSql += ",if(sb.is_return=0,sb.invoice_no,sb.voucher_no) as doc_no ";
                }
                else
                {
                    strSql += ",sb.voucher_no as doc_no";
                }

                strSql += " ,so.voucher_no as so_no";

                strSql += ",sb.sbid,sb.voucher_date,sb.is_return "; //row_id,is_small_unit,voucher_date=stock_io.stock_date in this case (20 sep 2011)
                // Text form of the voucher date that ShowSummary rewrites in the system format.
                // The raw voucher_date is kept for sorting.
                strSql += " ,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new";

                // is_return=1 is labelled with the DOC_TYPE_SR voucher type name and the rest with
                // the DOC_TYPE_SB name. The WHERE clause below limits rows to these two voucher types.
                strSql += ",(case when sb.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_SR
                                                                            )) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(
                                                                                gConst.DOC_TYPE_SB)) + " end ) as doc_type ";


                // Reserved retail and wholesale customers are shown with texts read by language ID
                // instead of their stored names.
                strSql += ",(case when customer_supplier.is_reserved=" + gConst.RESERVED_CUSTOMER_RETAIL.ToString("d")
                + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved="
                + gConst.RESERVED_CUSTOMER_WHOLESALE.ToString("d") + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519"))
                 + " else customer_supplier.cs_name end) as customer_name ,customer_supplier.cs_code";

                //Currency
                strSql += ",stock_io.currency_id,stock_io.ex_rate ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSql += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";

                    // Rows in the primary currency get an empty rate text. Others get "1 <code> =
                    // <rate> <primary code>" with the rate formatted to ExchangeRateDP.
                    strSql += ",if(stock_io.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString()
                              + ",'',Concat('1 ',currency.currency_code,' = ', "
                              + "FORMAT(stock_io.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", "
                              + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode)
                              + ")) as ex_rate_new ";

                    // STRCMP is non-zero when code and symbol differ. Then both are shown,
                    // otherwise the code alone followed by a space.
                    strSql += ",if(STRCMP(currency.currency_code,currency.currency_symbol),"
                               + " Concat(currency.currency_code, ' ',currency.currency_symbol)"
                               + ",Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency the currency columns are constants of the primary
                    // currency and the rate text is 1, so later code reads the same column names
                    // in both modes.
                    strSql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSql += ",1 as ex_rate_new ";
                    strSql += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSql += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                //Common
                strSql += " ,(case when " + gVar.gUser.IsAdmin.ToString() + "=1 then 1 "
                        + " when (" + gVar.gUser.SbEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1 "
                        + "when (" + gVar.gUser.SbEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString()
                        + "=0 and sb.created_by=" + gVar.gUser.UserID.ToString() + ") then 1 "
                        + "when (" + gVar.gUser.SbEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString()
                        + "=0 and sb.created_by!=" + gVar.gUser.UserID.ToString() + ") then 0 else 0 end) as has_right_edit ";

                // The has_right_edit column above is computed per row from the current user's
                // flags, written into the SQL, and the voucher's creator. HasRightModifyVoucher
                // reads it for users who may edit only their own vouchers.
                strSql += ",prepare_person.fullname as prepared_by_name,sales.fullname as sales_name ";

                // goods is an inner join, so movement lines whose goods row is missing are left
                // out. All other tables are left joins and may yield nulls.
                strSql += " from stock_io "
                          + " inner join goods on goods.goods_id=stock_io.goods_id "
                           + " left join unit as current_unit on current_unit.unit_id=stock_io.unit_id ";

                if (gVar.SysPara.EnabledBrand)
                {
                    strSql += " left join brand on brand.brand_id = goods.brand_id ";
                }

                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSql += " left join goods_batch_no on goods_batch_no.batch_id =stock_io.batch_id ";
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSql += " left join currency on stock_io.currency_id=currency.row_id ";
                }

                strSql += " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id "
                       + " left join sb on sb.sbid=stock_io.voucher_id "
                       + " left join so on so.soid=stock_io.soid "
                        + " left join employee as sales on sales.row_id=sb.sales_id "
                       + " left join user as prepare_person on prepare_person.user_id=sb.created_by "
                       + " left join customer_supplier on customer_supplier.row_id=sb.customer_id ";



                //Where            
                //Mandatory
                string strWhere = " where stock_io.owner_id=" + gVar.gstrOwnerID
                                  + " and  stock_io.voucher_type_id in (" + gConst.DOC_TYPE_SB.ToString("d")
                                  + "," + gConst.DOC_TYPE_SR.ToString("d") + ")";

                //Date
                if (this.dateFrom.SelectedDate.HasValue)
                {
                    // The fixed filter before this limits rows to the current owner and to the two
                    // voucher types that doc_type labels.
                    strWhere += " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(this.dateFrom.SelectedDate.Value, false, false));
                }

                if (this.dateTo.SelectedDate.HasValue)
                {
                    strWhere += " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(this.dateTo.SelectedDate.Value, true, false));
                }

                //Type
                if (this.cboDocType.SelectedValue != null)
                {
                    string strVoucherType = this.cboDocType.SelectedValue.ToString();
                    // The type combo box holds message IDs. The sales ID keeps non-returns, the
                    // return ID keeps returns, and any other value adds no filter.
                    if (int.Parse(strVoucherType) == gConst.MSG_ID_SB)
                    {
                        strWhere += " and sb.is_return=0";
                    }
                    else if (int.Parse(strVoucherType) == gConst.MSG_ID_SR)
                    {
                        strWhere += " and sb.is_return=1";
                    }
                }

                object objWarehouseID = null;
                if (this.cboWarehouse.SelectedValue != null)
                {
                    objWarehouseID = this.cboWarehouse.SelectedValue;
                    // Warehouse and customer IDs are sent as command parameters and are bound only
                    // when their filter is set.
                    strWhere += " and stock_io.warehouse_id=@warehouse_id";
                }

                //Keywords
                string strKeyword = this.txtKeywords.Text.Trim();
                if (strKeyword.Length > 0)
                {
                    // One keyword is matched with LIKE against many fields joined by OR inside a
                    // single bracket, so it widens the match without undoing the date, type and
                    // other filters.
                    strWhere += " and (goods.goods_code like " + gFun.SqlLike(strKeyword) + " or goods.goods_name like " + gFun.SqlLike(strKeyword);

                    if (gVar.SysPara.EnabledBrand)
                    {
                        strWhere += " or brand.brand_name like " + gFun.SqlLike(strKeyword);
                    }

                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere += " or goods.barcode like " + gFun.SqlLike(strKeyword);
                    }

                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When the keyword parses as a GS1 code, its GTIN is matched against
                        // barcodes as well.
                        GS1Class objGS1 = sysFun.ParseGS1(strKeyword);
                        if (objGS1 != null)
                        {
                            strWhere += " or goods.barcode like " + gFun.SqlLike(objGS1.GTIN);
                        }
                    }

                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        strWhere += " or sb.customer_po_no like " + gFun.SqlLike(strKeyword);
                    }

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            strWhere += " or goods.udf1 like " + gFun.SqlLike(strKeyword);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            strWhere += " or goods.udf2 like " + gFun.SqlLike(strKeyword);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            strWhere += " or goods.udf3 like " + gFun.SqlLike(strKeyword);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            strWhere += " or goods.udf4 like " + gFun.SqlLike(strKeyword);
                        }

                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            strWhere += " or goods.udf5 like " + gFun.SqlLike(strKeyword);
                        }
                    }

                    strWhere += " or goods.model like " + gFun.SqlLike(strKeyword) + " or goods.spec like " + gFun.SqlLike(strKeyword) + " or goods.remark like " + gFun.SqlLike(strKeyword)
                                + " or sb.voucher_no like " + gFun.SqlLike(strKeyword) + " or sb.invoice_no like " + gFun.SqlLike(strKeyword)
                                + " or sb.description like " + gFun.SqlLike(strKeyword)
                                + " or so.voucher_no like " + gFun.SqlLike(strKeyword) + ")";
                }

                //Customer
                object objCustomerID = null;
                // The customer filter applies only when a value is selected and the box still
                // shows text, so clearing the text removes the filter.
                if (this.cboCustomer.SelectedValue != null && this.cboCustomer.Text.Trim().Length > 0) //MUST check Text together due to combobox
                {
                    objCustomerID = this.cboCustomer.SelectedValue;
                    strWhere = strWhere + " and sb.customer_id=@customer_id";
                }

                //Items Code
                string strGoodsCode = this.txtGoodsCode.Text.Trim();
                // Unlike the keyword, the goods code is a separate AND filter on goods_code alone.
                if (strGoodsCode.Length > 0)
                {
                    strWhere = strWhere + " and goods.goods_code like " + gFun.SqlLike(strGoodsCode);
                }

                //Append
                if (strWhere.Length > 0) strSql += strWhere;

                //sort
                strSql += " order by sb.voucher_date desc,doc_no asc,stock_io.sort_id asc,stock_io.row_id asc";

                //Exec
                this.mDataSet.Clear();
                // Runs on the shared connection from MysqlClass. Rows go into the table named
                // data, which the rest of the class reaches as Tables[0].
                MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
                cmd.CommandTimeout = gConst.TIMEOUT_CMD; //100 seconds
                if (objWarehouseID != null)
                {
                    cmd.Parameters.AddWithValue("@warehouse_id", objWarehouseID.ToString());
                }
                if (objCustomerID != null)
                {
                    cmd.Parameters.AddWithValue("@customer_id", objCustomerID.ToString());
                }
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);
                da.Fill(this.mDataSet, "data");

                //Total
                this.mintTotal = this.mDataSet.Tables[0].Rows.Count;
                // mintTotal drives the page count in ShowCurPage. A value of 0 makes ShowCurPage
                // clear the grid instead of paging.
                this.txtTotalRecords.Text = this.mintTotal.ToString();

                //Count summary
                this.ShowSummary();
                // Must follow ShowSummary, which sets mblnHasMultiCurrencyInDS and rewrites the
                // date column.
                this.SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return this.mDataSet;
        }

        /// <summary>
        /// Opens the voucher whose sbid is stored in the clicked image's Tag, always in view mode.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSBID = (sender as Image).Tag.ToString();
                ViewEdit(sender, e, strSBID, gConst.OP_TYPE_VIEW);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Return in the keyword box runs the same search as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. For example, the 5th row (index 4) on page 3 at 20 per
            // page shows 4 + 1 + 40 = 45.
            e.Row.Header = e.Row.GetIndex() + 1 + (this.mintCurPage - 1) * this.mintPageSize;
        }

        /// <summary>
        /// After the first Loaded event, page-size and checkbox changes count as user actions and
        /// are saved.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad)
            {
                this.mblnFirstTimeLoad = false;
            }
        }

        /// <summary>
        /// Makes sure cboCustomer has a loaded, bound list before a customer is selected by code.
        /// It has the same reload and binding rules as the mouse-down handler, without repeating
        /// the typed search.
        /// </summary>
        private void SetcboCustomerItemsSource()
        {
            try
            {
                //Reload when necessary
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_Sold || gVar.NeedReloadCustomerComboBox)
                {
                    this.LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                //Set to collection view
                if (cboCustomer.ItemsSource == null
                   || ((cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                  )
                {
                    cboCustomer.ItemsSource = this.mcolCustomers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point for other views. When both a customer ID and a goods code are given, it sets
        /// those filters, clears keywords, searches from two years back with no end date, and binds
        /// the customer list first so SelectedValue can match an item. With either argument missing
        /// the current filters are kept. A search runs in both cases.
        /// </summary>
        public void ReceiveData(string strCustomerID = null, string strGoodsCode = null)
        {
            try
            {
                if (strCustomerID != null && strGoodsCode != null)
                {
                    SetcboCustomerItemsSource();
                    this.cboCustomer.SelectedValue = strCustomerID;
                    this.txtGoodsCode.Text = strGoodsCode;
                    this.txtKeywords.Text = null;
                    this.dateFrom.SelectedDate = DateTime.Now.AddYears(-2);
                    this.dateTo.SelectedDate = null;
                }
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Opens the voucher from the image's Tag in edit mode, without the HasRightModifyVoucher
        /// check that double-click uses.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSBID = (sender as Image).Tag.ToString();
                ViewEdit(sender, e, strSBID, gConst.OP_TYPE_EDIT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks the database to tell a return from a sale. A return opens the return tab with
        /// system parameter "1", and a sale opens the sales tab with none. The sbid is passed as
        /// the record to open.
        /// </summary>
        private void ViewEdit(object sender, MouseButtonEventArgs e, string strSBID, int intOPType)
        {
            try
            {
                string strPara;
                int intMsgID;
                if (MysqlClass.ExistedData("select sbid from sb where sbid=" + strSBID + " and is_return=1 "))
                {
                    intMsgID = gConst.MSG_ID_SR;
                    strPara = 1.ToString();
                }
                else
                {
                    intMsgID = gConst.MSG_ID_SB;
                    strPara = null;
                }

                ((MainWindow)Window.GetWindow(this))
                    .OpenTab(sender, e, intMsgID, intOPType, confirmedID: strSBID, systemPara: strPara);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the drop-down as soon as text is typed, so the search results from KeyUp are
        /// visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Stores the export currency-symbol choice per user under SHOW_CURRENCY_SYMBOL, as "1"
        /// when checked and "0" when unchecked.
        /// </summary>
        private void chkExportCurrencySymbol_Checked(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad) return;
            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALES_DETAIL, "SHOW_CURRENCY_SYMBOL", "1");
        }

        private void chkExportCurrencySymbol_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad) return;

            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALES_DETAIL, "SHOW_CURRENCY_SYMBOL", "0");
        }

        /// <summary>
        /// Copies the clicked grid cell through the shared helper.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        /// <summary>
        /// Keeps mstrSBID in step with the grid selection for the double-click handler and closes
        /// the shared tooltip on every change.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Always hide tool tip
                gVar.SmallTooltip.IsOpen = false;

                if (this.grd.SelectedItem != null)
                {
                    DataRowView drvSelected = (DataRowView)this.grd.SelectedItem;
                    mstrSBID = drvSelected.Row["sbid"].ToString();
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

        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion
    }
}
