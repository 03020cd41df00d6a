/*
 * Shows purchase receipt and purchase return item lines from the database in a paged, filterable
 * grid, with quantity, amount and tax totals. A search starts from the button, from Enter in the
 * keyword box or from ReceiveData. It runs LoadDataFromDB, which builds a MySQL query from the
 * filter controls and system settings, fills mDataSet with every matching row, and calls
 * ShowSummary and, for mixed currencies, SummaryByCurrency. ShowCurPage then slices mDataSet in
 * memory for the current page, so paging never queries again. Supplier choices are cached in
 * mcolSuppliers and reloaded on demand, and double-clicks and row icons open the voucher in
 * another tab.
 */
using seltalor.Model;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    public partial class PurchaseDetails : UserControl
    {
        // Grid column indices
        private const int INDEX_BARCODE = 6;
        /// <summary>
        /// These numbers must match the column order of grd in the XAML, because the columns are
        /// addressed by position, not by name.
        /// </summary>
        private const int INDEX_BRAND = 7;
        private const int INDEX_MODEL = 9;
        private const int INDEX_SPEC = 10;
        /// <summary>
        /// Columns from currency to tax (13 to 18) form the price section, which InitCtrls shows
        /// only to users who may view cost.
        /// </summary>
        private const int INDEX_CURRENCY = 13;
        private const int INDEX_EX_RATE = 14;
        private const int INDEX_UNIT_PRICE = 15;
        private const int INDEX_AMOUNT = 16;
        private const int INDEX_TAX_RATE = 17;
        private const int INDEX_TAX = 18;
        /// <summary>
        /// The five goods UDF columns sit one after another from this index, 20 to 24, and
        /// InitCtrls reaches them by incrementing it.
        /// </summary>
        private const int INDEX_UDF1 = 20;
        private const int INDEX_BATCH_NO = 26;
        private const int INDEX_EXPIRATION_DATE = 27;

        // Events
        private KeyEventArgs mLastKeyEventSearchCustomer;

        // Private properties
        private ObservableCollection<seltalor.MyClass.CSClass> mcolSuppliers = new ObservableCollection<seltalor.MyClass.CSClass>();

        /// <summary>
        /// Page count, recomputed by ShowCurPage from mintTotal and mintPageSize; it is at least 1
        /// after the first redraw.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Number of rows that the last search put into mDataSet.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// Holds every row of the last search; paging, totals, the rights lookup and the export all
        /// read its first table.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// Current page, counted from 1.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page, taken from the saved per-user setting in InitCtrls.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// True until uc_Loaded runs; the handlers that persist settings ignore events while it is
        /// set.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Currency that ShowSummary found for the last result; it is replaced by the primary
        /// currency when multi-currency purchasing is off.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// Set by ShowSummary; true when the last result mixes currencies, which switches totals to
        /// converted amounts and enables the per-currency summary.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS = false;
        /// <summary>
        /// Per-currency totals built by SummaryByCurrency, shown on screen and passed to the
        /// export; cleared at the start of each load.
        /// </summary>
        private List<PurchaseSummaryModel> mlstSummaryByCurrency = new List<PurchaseSummaryModel>();
        /// <summary>
        /// piid of the selected grid row, or null when no row is selected.
        /// </summary>
        private string mstrSBID;
        /// <summary>
        /// 1 when the last load treated prices as tax-inclusive, else 0.
        /// </summary>
        private int mintIsTaxInclusive;

        /// <summary>
        /// Order matters: InitializeComponent creates the named controls that the other steps
        /// touch. InitCtrls prepares filters and columns before Permission, whose summary
        /// visibility then wins. The grid and bottom panel start hidden until the first search
        /// fills them. Any exception from these steps is shown in a message box instead of aborting
        /// construction.
        /// </summary>
        public PurchaseDetails()
        {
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

        /// <summary>
        /// The context-menu refresh forces a reload of the supplier list from the database, with
        /// the wait cursor shown.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadSuppliers(true, true);
        }

        /// <summary>
        /// Shows or collapses the grid and the bottom panel together; btnSearch_Click hides them
        /// while loading and ShowCurPage reveals them afterwards.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignored until uc_Loaded clears mblnFirstTimeLoad, so the selection made while
        /// cboLoadPaging fills the box in InitCtrls neither resets paging nor writes the setting
        /// back. After that, a change jumps to page 1, saves the new size per user, and redraws
        /// from the rows already in mDataSet without querying again.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnFirstTimeLoad)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue == null)
                {
                    // With no selected size, the page size falls back to 20, the same default that
                    // InitCtrls reads.
                    mintPageSize = 20;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    if (cboPageSize.SelectedValue != null)
                    {
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_DETAILS, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
                }
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Enter with text that exactly matches a supplier runs the search at once through the
        /// search button. Enter without an exact match or selection, or any other key while the box
        /// is empty, runs the incremental supplier search over mcolSuppliers instead. Other keys
        /// with text present do nothing here.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnFocusOnSearch = false;
            try
            {
                // Kept so that cboSupplier_PreviewMouseLeftButtonDown can replay the last key as a
                // search when the box is clicked.
                mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)
                {
                    bool blnExactMatch = sysFun.cboCSTextMatch(sender, mcolSuppliers);
                    if (((ComboBox)sender).SelectedValue == null || !blnExactMatch)
                    {
                        blnFocusOnSearch = true;
                    }
                    else if (blnExactMatch)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        // Returning here skips the supplier search below, since the search button
                        // has already been raised.
                        return;
                    }
                }
                else
                {
                    if (((ComboBox)sender).Text.Trim().Length > 0)
                    {
                        blnFocusOnSearch = false;
                    }
                    else
                    {
                        blnFocusOnSearch = true;
                    }
                }

                if (blnFocusOnSearch)
                {
                    // Loads suppliers first if the local list is empty; the search runs only if
                    // that produced at least one entry.
                    if (mcolSuppliers.Count == 0)
                    {
                        LoadSuppliers(true, gVar.NeedReloadSupplier);
                    }
                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks sysFun to load the shared supplier cache from the database, forced when
        /// blnReloadData is true. Only when that reports success are the suppliers copied into
        /// mcolSuppliers, which is bound to cboSupplier, and the refresh flag cleared so the click
        /// and item-source checks stop reloading. The finally block restores the cursor even when
        /// loading throws.
        /// </summary>
        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, true, false, true);
                    gVar.NeedRefreshSupplier_ReceiveItemsDetails = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Before the drop-down opens, suppliers are reloaded when either cache is empty or a
        /// global flag asks for it. mcolSuppliers is bound if the box has no source, or has no
        /// items and no text. When nothing is selected but a key other than Enter was typed
        /// earlier, the incremental search is rerun with that key so the list shows matching
        /// suppliers.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_ReceiveItemsDetails || gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                if (cboSupplier.SelectedValue == null && mLastKeyEventSearchCustomer != null && mLastKeyEventSearchCustomer.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolSuppliers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true as soon as one row of the first table carries a non-null currency_id that
        /// differs from primaryCurrencyId. An empty or missing table, or multi-currency purchasing
        /// turned off, gives false without looking at rows. Rows with a null id, or a table without
        /// the column, never count as foreign. Example: with primary id 1 and rows holding 1, 1, 3,
        /// it returns true at the third row.
        /// </summary>
        public bool HasMultiCurrencyInDataSet(DataSet ds, int primaryCurrencyId)
        {
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return false;
            if (!gVar.SysPara.EnableMCurrencyPurchase)
                return false;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                if (row.Table.Columns.Contains("currency_id")
                    && row["currency_id"] != DBNull.Value
                    && Convert.ToInt32(row["currency_id"]) != primaryCurrencyId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the visibility of the export button and of the amount summaries from the current
        /// user's rights.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.SalesDetailsExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Hidden;
                }

                // show / hide displayed amount and currency
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;
                // Both amount summary areas stay collapsed unless the user may view cost, in line
                // with the price columns hidden in InitCtrls.
                spTotalAmountSummary.Visibility = Visibility.Collapsed;
                if (gVar.gUser.CanViewCost())
                {
                    scrSummaryByCurrency.Visibility = Visibility.Visible;
                    spTotalAmountSummary.Visibility = Visibility.Visible;
                }

                // export btn
                btnExport.Visibility = Visibility.Collapsed;
                // This later check sets the final visibility of btnExport, whatever the earlier
                // SalesDetailsExport check decided: only admins or users with
                // PurchaseDetailsExport see it.
                if (gVar.gUser.PurchaseDetailsExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prepares the filter controls and the grid columns from system settings and the user's
        /// rights, and is called from the constructor.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                // A pending reload request is kept; otherwise sysFun.NeedReloadCS decides whether
                // the supplier cache needs reloading.
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = sysFun.NeedReloadCS(true);
                }

                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_DETAILS, "PAGE_SIZE", "20"), 500);
                // Parses the selected page size, so cboLoadPaging must leave an item selected; a
                // null here throws, and the catch below then skips the rest of the column setup.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // The start date is the first day of the month six months back. If today is day
                // 15, going back six months and then adding 1 - 15 = -14 days lands on day 1 of
                // that month. The time of day is kept.
                dateFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);
                sysFun.LoadPurchaseVoucherType(cboDocType);
                // The warehouse list includes an "all" option; LoadDataFromDB filters by warehouse
                // whenever the selection is non-null.
                WarehouseClass.cboLoadWarehouse(cboWarehouse, needAllOption: true);

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                // The five UDF columns are handled in turn by incrementing index from INDEX_UDF1;
                // each enabled one gets its configured name as header, and the rest collapse.
                int index = INDEX_UDF1;
                // udf1
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // udf2
                index += 1;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // udf3
                index += 1;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // udf4
                index += 1;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // udf5
                index += 1;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // batch no
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                // Both batch columns start collapsed; the expiry column can appear only when batch
                // numbers are also enabled.
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledBatchNo)
                {
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    }
                }

                // price section
                grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                // The price columns start collapsed and appear only for users who may view cost.
                // Within that, the currency column needs a primary currency code, the
                // exchange-rate column needs multi-currency purchasing, and the tax columns need
                // purchase tax.
                if (gVar.gUser.CanViewCost())
                {
                    // currency
                    if (gVar.PrimaryCurrency.CurrencyCode != null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                    }

                    // ex rate
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                    }

                    // price amount
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;

                    // tax section
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    }
                }

                // change grid header for is tax inclusive
                int intIsTaxlusive;
                // Prices count as tax-inclusive only when purchase tax is enabled and set to
                // inclusive. LoadDataFromDB applies the same rule to mintIsTaxInclusive, so the
                // headers and the queried price columns agree.
                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    intIsTaxlusive = 1;
                }
                else
                {
                    intIsTaxlusive = 0;
                }
                // DispalyedPriceClass relabels the unit price and amount headers according to the
                // tax-inclusive flag.
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(
                    gConst.DOC_CATEGORY_PURCHASE, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, intIsTaxlusive);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the page count from mintTotal and mintPageSize, clamps the requested page
        /// into range, updates the page label and navigation buttons, and binds the grid to that
        /// page of mDataSet's first table. Example: 45 rows at 20 per page gives 45 / 20 = 2 with
        /// remainder 5, so 3 pages. Page 3 then starts at row 40 with 20 rows requested, of which
        /// only rows 40 to 44 exist. An empty result still counts as one page and unbinds the grid.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage += 1;
                }
                // Keeping at least one page means the label never reads 1 / 0 and the clamp below
                // never gives page 0.
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Navigation buttons: all hidden for a single page, first and previous hidden on
                // page 1, next and last hidden on the final page, and all shown in between.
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

                // intStart is the zero-based first row of the page; the clamp keeps it from going
                // negative.
                int intStart = mintPageSize * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                int intEnd = intStart + mintPageSize - 1;
                if (intEnd > mDataSet.Tables[0].Rows.Count - 1)
                {
                    intEnd = mDataSet.Tables[0].Rows.Count - 1;
                }

                if (mintTotal > 0)
                {
                    // The page view becomes the grid source; HasRightModifyVoucher later looks up
                    // rows in mDataSet using this same start offset.
                    grd.ItemsSource = gFun.DataTablePaging(mDataSet.Tables[0], intStart, mintPageSize).DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }

                // The grid appears only here, after a search has loaded data.
                SetVisible(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The navigation handlers only adjust mintCurPage; ShowCurPage does the clamping and the
        /// redraw.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Previous redraws only when there is an earlier page; a page below 1 is reset without a
        /// redraw.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        /// <summary>
        /// Next redraws only below the last page; otherwise the page is pinned to mintTotalPage.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage += 1;
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// The button is disabled and the wait cursor shown during the query, so a second click
        /// cannot start another load. Paging restarts at page 1 and the grid stays hidden until
        /// ShowCurPage rebinds it. LoadDataFromDB reports its own errors, so ShowCurPage still runs
        /// on whatever rows mDataSet holds. The finally block re-enables the button in every case.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnSearch.IsEnabled = false;
                mintCurPage = 1;
                SetVisible(false);
                LoadDataFromDB();
                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports every row of the last search, not only the current page. The date range and the
        /// totals go with it exactly as ShowSummary wrote them in the text boxes, along with the
        /// per-currency summary list. Dates left empty are passed as null. With no rows, a message
        /// read through gFun.ReadTextFromLanguage is shown and nothing is exported.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                string intTotalQty = txtTotalQty.Text;
                string strTotalAmount = txtTotalAmount.Text;
                string strTotalTax = txtTotalTax.Text;
                string strCurrencyCodeTotal = txtCurrencyCodeTotal.Text;
                string strCurrencySymbol = txtCurrencySymbolSummary1.Text;

                ExcelHelper.ExportPurchaseDetails(mDataSet, strDateFrom, strDateTo, intTotalQty, strCurrencyCodeTotal, strCurrencySymbol,
                                                    strTotalAmount, strTotalTax, true, mlstSummaryByCurrency);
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
        /// Opens another module tab by message id through the hosting MainWindow, with no document
        /// id; this control must sit inside a MainWindow or the cast throws.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow objParent = (MainWindow)Window.GetWindow(this);
            objParent.OpenTab(sender, e, intMsgID, -1, null, null, null, null, null, null);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Decides whether the given voucher opens for editing. Admins always may. Anyone else
        /// needs SbEdit, and then either EditOtherVoucher or a has_right_edit value of 1 on the row
        /// with this piid, which the query computed. Only rows of the current page are scanned,
        /// using ShowCurPage's start offset: page 2 at 20 per page checks rows 20 to 39. If no row
        /// matches, or anything throws, the result is false.
        /// </summary>
        private bool HasRightModifyVoucher(string strPIID)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else
                {
                    if (gVar.gUser.SbEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnHasRight = true;
                        }
                        else
                        {
                            int intStart = mintPageSize * (mintCurPage - 1);
                            if (intStart < 0)
                            {
                                intStart = 0;
                            }
                            int intEnd = intStart + mintPageSize - 1;
                            if (intEnd > mDataSet.Tables[0].Rows.Count - 1)
                            {
                                intEnd = mDataSet.Tables[0].Rows.Count - 1;
                            }
                            // Stops at the first row with this piid. A voucher's item rows all
                            // share one has_right_edit value, since the query derives it only from
                            // user flags and the voucher's creator.
                            for (int i = intStart; i <= intEnd; i++)
                            {
                                if (strPIID == mDataSet.Tables[0].Rows[i]["piid"].ToString())
                                {
                                    if (Int32.Parse(mDataSet.Tables[0].Rows[i]["has_right_edit"].ToString()) == 1)
                                    {
                                        blnHasRight = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }

        /// <summary>
        /// A double-click opens the voucher of the selected row (mstrSBID, set by
        /// grd_SelectionChanged) in edit mode when HasRightModifyVoucher allows it, and in view
        /// mode otherwise; with no selected row it does nothing.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSBID == null)
                {
                    return;
                }
                int intOPType;
                if (HasRightModifyVoucher(mstrSBID) == true)
                {
                    // edit
                    intOPType = gConst.OP_TYPE_EDIT;
                }
                else
                {
                    // view
                    intOPType = gConst.OP_TYPE_VIEW;
                }
                ViewEdit(sender, e, mstrSBID, intOPType);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Totals all rows of mDataSet, not only the visible page, and writes them to the summary
        /// text boxes. It also rewrites voucher_date_new in every row into the system date format,
        /// which the grid and the export then show. Quantities always appear; amounts and tax are
        /// summed and shown only for users who may view cost.
        /// </summary>
        private void ShowSummary()
        {
            try
            {
                string strCurrencyCode;
                string strCurrencySymbol;
                bool blnHasMultiCurrency;

                int intIsReturn;
                decimal decQty;
                decimal decTotalQty = 0;
                decimal decAmount = 0;
                decimal decTax = 0;

                decimal decPurchase = 0;
                decimal decPurchaseReturn = 0;
                decimal decTotalPurchaseAmount = 0;
                decimal decTotalPurchaseReturnAmount = 0;

                // With multi-currency purchasing, CurrencyClass inspects the fetched rows for a
                // common currency and for a mix of several; that result decides whether the
                // amounts below are converted by ex_rate.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // currency taken from the rows of the query
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    blnHasMultiCurrency = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    // Multi-currency disabled: always use primary currency
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrency = false;
                }
                // Stored for LoadDataFromDB, which builds the per-currency summary only when this
                // is true.
                mblnHasMultiCurrencyInDS = blnHasMultiCurrency;

                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtCurrencySymbolSummary1.Text = strCurrencySymbol;
                txtCurrencySymbolSummary2.Text = strCurrencySymbol;
                txtCurrencySymbolSummary3.Text = strCurrencySymbol;

                bool blnCanViewCost = gVar.gUser.CanViewCost();

                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    mDataSet.Tables[0].Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataSet.Tables[0].Rows[i]["voucher_date_new"].ToString());

                    // An is_return of 0 marks a purchase receipt row and any other value a return;
                    // the quantity goes into the matching subtotal and always into the grand
                    // total.
                    intIsReturn = int.Parse(mDataSet.Tables[0].Rows[i]["is_return"].ToString());
                    // Qty
                    decQty = decimal.Parse(mDataSet.Tables[0].Rows[i]["qty_new"].ToString());
                    if (intIsReturn == 0)
                    {
                        decPurchase += decQty;
                    }
                    else
                    {
                        decPurchaseReturn += decQty;
                    }
                    decTotalQty += decQty;

                    // Price
                    if (blnCanViewCost)
                    {
                        // These columns arrive as text made by MySQL FORMAT with thousands
                        // separators, so parsing relies on the current culture reading the locale
                        // chosen by gFun.GetMySQLLocale.
                        decimal decNewAmount = decimal.Parse(mDataSet.Tables[0].Rows[i]["amount_new"].ToString());
                        decimal decNewexRate = decimal.Parse(mDataSet.Tables[0].Rows[i]["ex_rate"].ToString());
                        decimal decNewTax = decimal.Parse(mDataSet.Tables[0].Rows[i]["tax_new"].ToString());
                        // Mixed currencies are converted to the primary currency by multiplying by
                        // ex_rate, so 100 at a rate of 7.8 adds 780. With a single currency, the
                        // raw amounts are added in that currency.
                        if (mblnHasMultiCurrencyInDS)
                        {
                            decAmount += decNewAmount * decNewexRate;
                            decTax += decNewTax * decNewexRate;
                        }
                        else
                        {
                            decAmount += decNewAmount;
                            decTax += decNewTax;
                        }

                        // The purchase and return amount subtotals are always multiplied by
                        // ex_rate, whichever branch above ran.
                        if (intIsReturn == 0)
                        {
                            // not return goods
                            decTotalPurchaseAmount += decNewAmount * decNewexRate;
                        }
                        else
                        {
                            // return goods
                            decTotalPurchaseReturnAmount += decNewAmount * decNewexRate;
                        }
                    }
                }

                txtTotalPurchaseQty.Text = gFun.Thousands(decPurchase, gVar.SysPara.QtyDP);
                txtTotalReturnQty.Text = gFun.Thousands(decPurchaseReturn, gVar.SysPara.QtyDP);
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                if (blnCanViewCost)
                {
                    txtTotalPurchaseAmount.Text = gFun.Thousands(decTotalPurchaseAmount, gVar.SysPara.AmountDP);
                    txtTotalReturnAmount.Text = gFun.Thousands(decTotalPurchaseReturnAmount, gVar.SysPara.AmountDP);
                    txtTotalTax.Text = gFun.Thousands(decTax, gVar.SysPara.AmountDP);
                    // When prices exclude tax, the grand total adds the tax: an amount of 1,000
                    // and tax of 50 show 1,050. When tax-inclusive, amount_new already came from
                    // taxed_amount and is shown as summed.
                    if (mintIsTaxInclusive == 0)
                    {
                        decAmount += decTax;
                    }
                    txtTotalAmount.Text = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds and runs the search query, replaces the contents of mDataSet and recomputes the
        /// totals. It does not rebind the grid; btnSearch_Click does that through ShowCurPage. The
        /// selected columns, joins and keyword targets follow system settings, so the fetched
        /// table's columns vary with configuration.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            try
            {
                // The previous per-currency summary is cleared first, so a search that finds one
                // currency leaves no old groups on screen or in the export.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                string strCon;
                string strTemp;

                // Same tax-inclusive rule as InitCtrls; ShowSummary reads mintIsTaxInclusive
                // afterwards to decide whether tax is added to the total.
                if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    mintIsTaxInclusive = 1;
                }
                else
                {
                    mintIsTaxInclusive = 0;
                }

                strCon = "SELECT distinct stock_io.row_id,stock_io.is_small_unit,stock_io.sort_id";
                strCon += " ,goods.goods_code,goods.goods_name";
                if (gVar.SysPara.EnabledBarcode)
                {
                    strCon += " ,goods.barcode";
                }
                if (gVar.SysPara.EnabledModel)
                {
                    strCon += ",goods.model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strCon += ",goods.spec";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    strCon += ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strCon += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strCon += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strCon += ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strCon += ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strCon += ",goods.udf5 as goods_udf5";
                    }
                }
                strCon += " ,warehouse.warehouse_name ";
                
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strCon += ",goods_batch_no.batch_no ";
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        strCon += ",goods_batch_no.displayed_expiration_date";
                    }
                }
                strCon += ",current_unit.unit_name as unit_name_new ";

                // Quantities, prices, amounts and tax are formatted by MySQL FORMAT with the
                // configured decimal places and locale. The grid therefore shows them as text, and
                // ShowSummary and SummaryByCurrency parse them back.
                strCon += " ,FORMAT(stock_io.qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as qty_new";

                // Tax-inclusive mode reads taxed_price and taxed_amount, and otherwise the net
                // unit_price and amount. Both use the same aliases, so later code need not know
                // which was chosen.
                if (mintIsTaxInclusive == 1)
                {
                    strCon += " ,FORMAT(stock_io.taxed_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as price_new";
                    strCon += " ,FORMAT(stock_io.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";
                }
                else
                {
                    strCon += " ,FORMAT(stock_io.unit_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as price_new";
                    strCon += " ,FORMAT(stock_io.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";
                }
                // The tax rate text gets a trailing percent sign.
                strCon += " ,CONCAT(FORMAT(stock_io.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_new";
                strCon += " ,FORMAT(stock_io.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new";

                strCon += ",stock_io.remark ";
                strCon += ",pi.voucher_no as doc_no";
                strCon += " ,po.voucher_no as po_no";

                // doc_type holds the voucher type name, chosen per row by is_return;
                // voucher_date_new is a text date that ShowSummary later reformats.
                strCon += ",pi.piid,pi.voucher_date,pi.is_return  ,DATE_FORMAT(pi.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,(case when pi.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_PR)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_PURCHASE_RECEIPT)) + " end ) as doc_type ,customer_supplier.cs_name ,customer_supplier.cs_code";

                // multi currency section
                strCon += ",stock_io.currency_id,stock_io.ex_rate ";
                // currency_id and ex_rate are always selected, because ShowSummary and
                // SummaryByCurrency need them. With multi-currency purchasing, ex_rate_new is
                // empty for primary-currency rows and otherwise reads "1 CODE = rate PRIMARY".
                // currency_code_and_symbol shows code and symbol when they differ (STRCMP
                // non-zero) and only the code when they are equal. Without multi-currency, the
                // same aliases are filled with primary-currency constants.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strCon += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strCon += ",if(stock_io.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(stock_io.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    strCon += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    strCon += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strCon += ",1 as ex_rate_new ";
                    strCon += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strCon += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // has_right_edit is worked out in SQL from the user's flags, embedded as numbers.
                // It is 1 for admins, 1 for PiEdit with EditOtherVoucher, 1 for PiEdit on vouchers
                // the user created, and 0 in every other case. HasRightModifyVoucher reads it per
                // row.
                strCon += " ,(case when " + gVar.gUser.IsAdmin.ToString() + "=1 then 1 ";
                strCon += " when (" + gVar.gUser.PiEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1 ";
                strCon += " when (" + gVar.gUser.PiEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and pi.created_by=" + gVar.gUser.UserID.ToString() + ") then 1 ";
                strCon += " when (" + gVar.gUser.PiEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and pi.created_by!=" + gVar.gUser.UserID.ToString() + ") then 0 ";
                strCon += " else 0 end) as has_right_edit ";

                strCon += ",prepare_person.fullname as prepared_by_name,employee.fullname as purchaser";

                // Only goods is an inner join, so rows without a matching goods record are
                // dropped; every other lookup is a left join and may yield nulls.
                strCon += " from stock_io " +
                    " inner join goods on goods.goods_id=stock_io.goods_id " +
                    " left join unit as current_unit on current_unit.unit_id=stock_io.unit_id ";

                // The brand join is added under the same flag as the brand column and the brand
                // keyword clause, both of which need it.
                if (gVar.SysPara.EnabledBrand)
                {
                    strCon += " left join brand on brand.brand_id = goods.brand_id ";
                }

                if (gVar.SysPara.EnabledBatchNo)
                {
                    strCon += " left join goods_batch_no on goods_batch_no.batch_id =stock_io.batch_id ";
                }

                // multi currency section
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strCon += " left join currency on stock_io.currency_id=currency.row_id ";
                }

                strCon += " left join warehouse on warehouse.warehouse_id=stock_io.warehouse_id " +
                    " left join pi on pi.piid=stock_io.voucher_id " +
                    " left join po on po.poid=stock_io.poid " +
                    " left join employee on employee.row_id=pi.buyer_id " +
                    " left join user as prepare_person on prepare_person.user_id=pi.created_by " +
                    " left join customer_supplier on customer_supplier.row_id=pi.supplier_id ";
                // Rows are limited to the owner in gVar.gstrOwnerID and to two voucher type ids.
                strCon += " where stock_io.owner_id=" + gVar.gstrOwnerID + " and  (stock_io.voucher_type_id=12 or stock_io.voucher_type_id=13)";

                // date
                if (dateFrom.SelectedDate != null)
                {
                    // Either date may be left empty, which leaves that side of the range open.
                    strCon += " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate != null)
                {
                    strCon += " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateTo.SelectedDate.Value, true));
                }

                // doc type
                if (cboDocType.SelectedValue != null)
                {
                    // Only the receipt and return message ids narrow the rows by is_return; any
                    // other selected value adds no condition.
                    string strType = cboDocType.SelectedValue.ToString();
                    if (int.Parse(strType) == gConst.MSG_ID_PURCHASE_RECEIPT)
                    {
                        strCon += " and pi.is_return=0";
                    }
                    else if (int.Parse(strType) == gConst.MSG_ID_PURCHASE_RETURN)
                    {
                        strCon += " and pi.is_return=1";
                    }
                }

                // warehouse
                bool blnFilterWarehouse = cboWarehouse.SelectedValue != null;
                // Warehouse and supplier ids go in as command parameters added after the text is
                // built, so the flags computed here must match the ones used when adding them
                // below.
                if (blnFilterWarehouse)
                {
                    strCon += " and stock_io.warehouse_id=@warehouse_id";
                }

                // keywords
                strTemp = txtKeywords.Text.Trim();
                // The keyword is matched with LIKE across goods, supplier and voucher fields, all
                // joined by OR inside one bracketed group, so it narrows the other conditions
                // instead of widening them. Brand and barcode are searched only when enabled;
                // model, spec and remark are always searched.
                if (strTemp.Length > 0)
                {
                    strCon += " and (goods.goods_code like " + gFun.SqlLike(strTemp);
                    strCon += " or goods.goods_name like " + gFun.SqlLike(strTemp);

                    if (gVar.SysPara.EnabledBrand)
                    {
                        strCon += " or brand.brand_name like " + gFun.SqlLike(strTemp);
                    }

                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strCon += " or goods.barcode like " + gFun.SqlLike(strTemp);
                    }

                    // gs
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When GS1 parsing is enabled and the keyword parses, the extracted GTIN
                        // is also matched against the barcode, so a scanned composite code finds
                        // the item.
                        GS1Class gs = sysFun.ParseGS1(strTemp);
                        if (gs != null)
                        {
                            strCon += " or goods.barcode like " + gFun.SqlLike(gs.GTIN);
                        }
                    }

                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            strCon += " or goods.udf1 like " + gFun.SqlLike(strTemp);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            strCon += " or goods.udf2 like " + gFun.SqlLike(strTemp);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            strCon += " or goods.udf3 like " + gFun.SqlLike(strTemp);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            strCon += " or goods.udf4 like " + gFun.SqlLike(strTemp);
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            strCon += " or goods.udf5 like " + gFun.SqlLike(strTemp);
                        }
                    }

                    strCon += " or customer_supplier.cs_code like " + gFun.SqlLike(strTemp);
                    strCon += " or customer_supplier.cs_name like " + gFun.SqlLike(strTemp);
                    strCon += " or goods.model like " + gFun.SqlLike(strTemp);
                    strCon += " or goods.spec like " + gFun.SqlLike(strTemp);
                    strCon += " or goods.remark like " + gFun.SqlLike(strTemp);

                    strCon += " or pi.voucher_no like " + gFun.SqlLike(strTemp);
                    strCon += " or pi.description like " + gFun.SqlLike(strTemp);
                    strCon += " or po.voucher_no like " + gFun.SqlLike(strTemp);

                    strCon += ")";
                }

                // supplier/customer
                bool blnFilterSupplier = cboSupplier.SelectedValue != null && cboSupplier.Text.Trim().Length > 0;
                // The supplier filter needs both a selected value and visible text, so clearing
                // the text alone turns it off.
                if (blnFilterSupplier)
                {
                    strCon += " and pi.supplier_id=@supplier_id";
                }

                // goods code
                strTemp = txtGoodsCode.Text.Trim();
                if (strTemp.Length > 0)
                {
                    strCon += " and goods.goods_code like " + gFun.SqlLike(strTemp);
                }

                // Newest vouchers come first, then each voucher's lines in their stored order.
                strCon += " order by pi.voucher_date desc,doc_no asc,stock_io.sort_id asc,stock_io.row_id asc";

                // Clear empties the rows of the existing tables; Fill then loads into the table
                // named "data", which stays Tables[0] for all other methods.
                mDataSet.Clear();
                MySqlCommand objCmd = new MySqlCommand(strCon, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                if (blnFilterWarehouse)
                {
                    objCmd.Parameters.AddWithValue("@warehouse_id", cboWarehouse.SelectedValue.ToString());
                }
                if (blnFilterSupplier)
                {
                    objCmd.Parameters.AddWithValue("@supplier_id", cboSupplier.SelectedValue.ToString());
                }
                MySqlDataAdapter objDA = new MySqlDataAdapter(objCmd);
                objDA.Fill(mDataSet, "data");
                // mintTotal drives the page count and the record count label.
                mintTotal = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = mintTotal.ToString();

                ShowSummary();

                // Populate per-currency summary only when multiple currencies present
                if (mblnHasMultiCurrencyInDS && gVar.gUser.CanViewCost())
                {
                    // ShowSummary must run first, because it sets mblnHasMultiCurrencyInDS.
                    SummaryByCurrency();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Groups all fetched rows by currency_id and builds one PurchaseSummaryModel per currency,
        /// summed in that currency's own amounts with no conversion. Code, symbol and rate text
        /// come from the first row of each group. Example: one currency with purchase amounts 100
        /// and 50 and a return of 30 gives purchase 150, return 30 and total 180. Tax sums every
        /// row, whatever its is_return value.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (!gVar.gUser.CanViewCost()) return;
                mlstSummaryByCurrency.Clear();
                // GroupBy compares the boxed currency_id values with Equals, so equal ids from
                // different rows fall into one group.
                var grouped = mDataSet.Tables[0]
                    .Rows.Cast<DataRow>()
                    .GroupBy(r => r["currency_id"]);

                foreach (var group in grouped)
                {
                    string currencyCode   = group.First()["currency_code_new"].ToString();
                    string currencySymbol = group.First()["currency_symbol_new"].ToString();
                    string exchangeRate   = group.First()["ex_rate_new"].ToString();

                    // Convert.ToDecimal parses the FORMAT text with the current culture, as
                    // ShowSummary does.
                    decimal totalPurchaseAmt = group
                        .Where(r => Convert.ToInt32(r["is_return"]) == 0)
                        .Sum(r => Convert.ToDecimal(r["amount_new"]));

                    decimal totalReturnAmt = group
                        .Where(r => Convert.ToInt32(r["is_return"]) == 1)
                        .Sum(r => Convert.ToDecimal(r["amount_new"]));

                    decimal totalTaxAmt = group.Sum(r => Convert.ToDecimal(r["tax_new"]));

                    decimal totalAmount = totalPurchaseAmt + totalReturnAmt;

                    mlstSummaryByCurrency.Add(new PurchaseSummaryModel
                    {
                        CurrencySymbol      = currencySymbol,
                        CurrencyCode        = currencyCode,
                        TotalPurchaseAmount = gFun.Thousands(totalPurchaseAmt, gVar.SysPara.AmountDP),
                        TotalReturnAmount   = gFun.Thousands(totalReturnAmt,   gVar.SysPara.AmountDP),
                        TotalAmount         = gFun.Thousands(totalAmount,       gVar.SysPara.AmountDP),
                        TotalTax            = gFun.Thousands(totalTaxAmt,       gVar.SysPara.AmountDP),
                        ExchangeRate        = exchangeRate,
                    });
                }

                // The list is shown on screen and the same list is what btnExport_Click passes to
                // the export.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility    = Visibility.Visible;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// The view icon's Tag carries the row's piid; this opens the voucher read-only, regardless
        /// of rights.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPIID = ((Image)sender).Tag.ToString();
                ViewEdit(sender, e, strPIID, gConst.OP_TYPE_VIEW);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box runs the search as if the button were clicked.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Row headers number rows across pages: the first row on page 3 at 20 per page shows 0 + 1
        /// + 2 * 20 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Ends the initial-loading phase, after which the page-size and currency-symbol handlers
        /// save changes; later Loaded events change nothing.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                mblnFirstTimeLoad = false;
            }
        }

        /// <summary>
        /// Makes sure cboSupplier has suppliers loaded and bound before a value is assigned to it,
        /// using the same reload conditions as the click handler.
        /// </summary>
        private void SetSuppliertemsSource()
        {
            try
            {
                // reload suppliers
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_ReceiveItemsDetails || gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Entry point for other screens. When both a supplier id and a goods code are given, the
        /// filters are set to them, with a start date two years back, no end date and no keywords;
        /// the doc type and warehouse filters stay as they are. A search then runs in every case,
        /// so a call with no arguments repeats the search with the current filters.
        /// </summary>
        public void ReceiveData(string strSupplierID = null, string strGoodsCode = null)
        {
            try
            {
                if (strSupplierID != null && strGoodsCode != null)
                {
                    // Suppliers are bound first, so that setting SelectedValue can find the
                    // matching item.
                    SetSuppliertemsSource();
                    cboSupplier.SelectedValue = strSupplierID;
                    txtGoodsCode.Text = strGoodsCode;
                    txtKeywords.Text = null;
                    dateFrom.SelectedDate = DateTime.Now.AddYears(-2);
                    dateTo.SelectedDate = null;
                }
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// The edit icon's Tag carries the piid; this opens the voucher for editing without
        /// consulting HasRightModifyVoucher.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPIID = ((Image)sender).Tag.ToString();
                ViewEdit(sender, e, strPIID, gConst.OP_TYPE_EDIT);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the voucher in pi to decide whether it is a return, then opens the matching
        /// module tab with the piid and operation type; returns also pass RETURN_FLAG. A piid not
        /// found as a return opens as a purchase receipt.
        /// </summary>
        private void ViewEdit(object sender, MouseButtonEventArgs e, string strPIID, int intOPType)
        {
            try
            {
                MainWindow objParent = (MainWindow)Window.GetWindow(this);

                string strReceiveDetail;
                int intMsgID;

                if (MysqlClass.ExistedData("select piid from pi where piid=" + strPIID + " and is_return=1 ", false))
                {
                    intMsgID = gConst.MSG_ID_PURCHASE_RETURN;
                    strReceiveDetail = gConst.RETURN_FLAG.ToString();
                }
                else
                {
                    intMsgID = gConst.MSG_ID_PURCHASE_RECEIPT;
                    strReceiveDetail = null;
                }

                objParent.OpenTab(sender, e, intMsgID, intOPType, strPIID, strReceiveDetail, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Typing into the combo box opens its drop-down, so the matches stay visible while typing.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!((ComboBox)sender).IsDropDownOpen)
            {
                ((ComboBox)sender).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Saves the currency-symbol export choice per user; this is skipped during initial
        /// loading, so the starting state is not written back.
        /// </summary>
        private void chkExportCurrencySymbol_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_DETAILS, "SHOW_CURRENCY_SYMBOL", "1");
        }

        private void chkExportCurrencySymbol_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_DETAILS, "SHOW_CURRENCY_SYMBOL", "0");
        }

        /// <summary>
        /// Copies the clicked grid cell through sysFun.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the tooltip and records the selected row's piid for the double-click handler;
        /// mstrSBID becomes null when nothing is selected.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dr = (DataRowView)grd.SelectedItem;
                    mstrSBID = dr.Row["piid"].ToString();
                }
                else
                {
                    mstrSBID = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
