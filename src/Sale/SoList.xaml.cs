/*
 * Lists sales orders in a WPF user control. LoadDataFromDB builds one MySQL query from the filter
 * controls and system settings, fills mDataSet with every matching order, and then has ShowSummary
 * and SummaryByCurrency total that result. ShowCurPage never queries the database: it copies one
 * page of rows out of mDataSet into a new table, stamps per-row edit, delete and ship rights and
 * display dates on that copy, and binds the copy to grd. The paging buttons, the row-header
 * numbering and ShowCurPage share the paging state held in mintCurPage, mintPageSize and
 * mintTotalPage. Row icons and double-clicks check gVar.gUser rights and then open other tabs
 * through MainWindow.OpenTab, and global gVar flags such as NeedRefreshSOList decide whether
 * uc_Loaded reruns the query when the control is shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using seltalor.Model;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for SoList.xaml
    /// </summary>
    public partial class SoList : UserControl
    {
        #region Col Index of cell
        /// <summary>
        /// Zero-based positions in grd.Columns that Permission uses to show, hide or relabel
        /// columns. They must match the column order declared in the XAML, or the wrong column gets
        /// toggled. INDEX_CUSTOM_FIELD1 is the first custom-field column and is handed to
        /// SetCustomFiledVisibleOnGrid as a starting point.
        /// </summary>
        private const int INDEX_CUSTOMER_PO_NO = 5;
        private const int INDEX_PAYMENT_TERMS = 6;
        private const int INDEX_DELIVERY_WAY = 7;
        private const int INDEX_SHIP_DATE = 8;
        private const int INDEX_CURRENCY = 14;
        private const int INDEX_EX_RATE = 15;
        private const int INDEX_SUBTOTAL = 16;
        private const int INDEX_TAX_RATE = 17;
        private const int INDEX_TAX = 18;
        private const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 19;
        private const int INDEX_SHIPPING = 20;
        private const int INDEX_OTHER_FEES = 21;
        private const int INDEX_ADJUSTMENT = 22;
        private const int INDEX_CUSTOM_FIELD1 = 26;
        #endregion

        /// <summary>
        /// Result of the last query across all pages. Table 0 holds every matching order, and
        /// ShowCurPage copies one page at a time out of it. The field is null until the first
        /// LoadDataFromDB, which replaces it with a fresh DataSet on each run.
        /// </summary>
        private DataSet mDataSet = null;
        /// <summary>
        /// One-based page number. ShowCurPage clamps it into the range 1..mintTotalPage and stores
        /// the result back here.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page as last applied by ShowCurPage. grd_LoadingRow reads it to number rows
        /// continuously across pages.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Page count computed by ShowCurPage. It stays zero until the first page is shown and is
        /// read by the last and next buttons.
        /// </summary>
        private int mintTotalPage = 0;
        /// <summary>
        /// soid of the selected grid row. grd_SelectionChanged keeps it current and
        /// grd_MouseDoubleClick reads it; it is null when nothing is selected.
        /// </summary>
        private string mstrSOID;
        /// <summary>
        /// Customer list bound to cboCustomer. LoadCustomers fills it from the shared customer
        /// store.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Last KeyUp event seen on cboCustomer. The mouse-down handler replays it to rerun the
        /// customer search when the user opens the drop-down after typing.
        /// </summary>
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearchCustomer;
        /// <summary>
        /// Lets uc_Loaded move focus to the keyword box only on the first Loaded event, not every
        /// time the control is shown again.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Currency behind the summary totals. ShowSummary sets it and btnExport_Click passes it to
        /// the export.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// One entry per currency found in the last result. SummaryByCurrency builds it, the export
        /// receives it, and it is cleared at the start of every query.
        /// </summary>
        private List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();
        /// <summary>
        /// True when the last result mixes currencies. ShowSummary sets it and SummaryByCurrency
        /// reads it, so ShowSummary has to run first.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS = false;

        public SoList()
        {
            try
            {
                this.InitializeComponent();

                // the gvar.webdbcnn had been opened. system wont close db cnn automatic.
                gVar.NeedRefreshQtnList = false;
                // RefreshGrid below is called with false, so LoadDataFromDB does not close the
                // connection a second time.
                MysqlClass.CloseCnn();

                // InitCtrls must run before RefreshGrid because it sets the default voucher start
                // date and fills cboPageSize, and the first query and first page read both of
                // them. Permission runs last and only changes button and column visibility. If any
                // step throws, a message box is shown and the control keeps whatever state it had
                // reached.
                InitCtrls();
                RefreshGrid(false);
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Forces a reload of customers from the database (second argument true) and shows the
            // wait cursor while it runs.
            LoadCustomers(true, true);
        }

        private void cboCustomer_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Decides whether to fall through to the combo search below. If Enter is pressed with
            // a selected value that matches the text, the search button runs and the handler
            // stops. If Enter is pressed with no selection or a mismatch, or any other key leaves
            // the box empty, the combo search runs. Any other key that leaves text in the box
            // changes nothing.
            bool blnClearSelectedValue = false;
            try
            {
                // Kept so that cboCustomer_PreviewMouseLeftButtonDown can rerun the search with
                // this same key event.
                mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)  // if return key is pressed, no filter edit content. 
                {
                    bool blnMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || (!blnMatch))
                        blnClearSelectedValue = true;
                    else if (blnMatch)
                    {
                        // Raising Click runs btnSearch_Click, which reloads the grid filtered by
                        // the chosen customer.
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                    // else do nothing if isn't blnClearSelectedValue
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                    blnClearSelectedValue = true;
                else
                    blnClearSelectedValue = false;

                if (blnClearSelectedValue)
                {
                    // Customers are loaded lazily on the first key press if the list is still
                    // empty. The combo search runs only when at least one customer exists.
                    if (mcolCustomers.Count == 0)
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    if (mcolCustomers.Count > 0)
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills mcolCustomers from the shared customer store. LoadCSToCollectionFromDB loads the
        /// store, and blnReloadData forces a database read. Only when that call reports success is
        /// the data copied into the combo's collection and the SO-list refresh flag cleared. The
        /// wait cursor is reset in finally even if loading throws.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = Cursors.Wait;
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_SOList = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                    Mouse.OverrideCursor = null;
            }
        }

        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reloads customers before the drop-down opens when the global or local list is
                // empty, or when either global flag asks for a refresh. The reload reads the
                // database only when NeedReloadCustomerComboBox is set.
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_SOList || gVar.NeedReloadCustomerComboBox)
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                //if itemSource is null or Items is nothing and text is nothing then populuate the source, in case user just change the language.
                if (this.cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                    this.cboCustomer.ItemsSource = this.mcolCustomers;

                // mLastKeyEventSearchCustomer not nothing and key <> return, means user triger this cbo's mouse down event by manual instead of we search it.
                if (this.cboCustomer.SelectedValue == null && mLastKeyEventSearchCustomer != null && mLastKeyEventSearchCustomer.Key != Key.Return)
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies user rights and system settings to the toolbar and grid. The add button follows
        /// SoAdd, the summary panel follows SoViewSummary, and export needs both SoViewSummary and
        /// SoListExport; admins get all three. Optional grid columns are then shown or hidden
        /// according to SysPara switches.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.SoAdd == 1 || gVar.gUser.IsAdmin == 1)
                    btnAddNewOrder.Visibility = Visibility.Visible;
                else
                    btnAddNewOrder.Visibility = Visibility.Collapsed;

                // Both panels start collapsed and only become visible inside the check below, so a
                // user without the summary right never sees export even when SoListExport is set.
                this.spSummary.Visibility = System.Windows.Visibility.Collapsed;
                this.btnExport.Visibility = System.Windows.Visibility.Collapsed;
                if (gVar.gUser.SoViewSummary == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.spSummary.Visibility = System.Windows.Visibility.Visible;

                    if (gVar.gUser.SoListExport == 1 || gVar.gUser.IsAdmin == 1)
                        btnExport.Visibility = System.Windows.Visibility.Visible;
                }

                // One column serves as either ship date or due date depending on
                // SeparateShipDateSO; only its header text changes.
                if (MyClass.gVar.SysPara.SeparateShipDateSO)
                    grd.Columns[INDEX_SHIP_DATE].Header = gFun.ReadTextFromLanguage("10550"); // ship date
                else
                    grd.Columns[INDEX_SHIP_DATE].Header = gFun.ReadTextFromLanguage("10149");   // due date

                // multi currency
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;

                #region tax
                // All tax columns start hidden. With sales tax on, the tax column always shows. If
                // taxed prices are enabled and prices are tax-inclusive, the subtotal is swapped
                // for the tax-inclusive subtotal. If taxed prices are enabled but not inclusive,
                // nothing else changes. If taxed prices are disabled, subtotal and tax rate show
                // and the inclusive column stays hidden.
                this.grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                if (MyClass.gVar.SysPara.EnabledSalesTax)
                {
                    this.grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;

                    // chk if taxInxclusive is enable
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (gVar.SysPara.IsSalesPriceTaxInclusive)
                        {
                            grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Collapsed;
                            grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Visible;
                        this.grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                    }

                }
                #endregion

                // customer po no
                if (gVar.SysPara.EnabledCustomerPONo)
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Collapsed;

                // payment terms
                if (gVar.SysPara.EnabledPaymentTerms)
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;

                // delivery way
                if (gVar.SysPara.EnabledDeliveryWay)
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;

                #region shiping
                // shipping
                if (gVar.SysPara.EnabledShippingInSales)
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
                #endregion

                #region other fees
                if (gVar.SysPara.EnabledOtherFeesSales)
                    grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Collapsed;
                #endregion

                #region adjustment
                if (gVar.SysPara.EnabledAdjustment)
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
                else
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
                #endregion

                // custom fields
                sysFun.SetCustomFiledVisibleOnGrid(gConst.MSG_ID_SO, grd, INDEX_CUSTOM_FIELD1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True for admins and for users with SoViewSummary. Both ShowSummary and SummaryByCurrency
        /// are gated on it.
        /// </summary>
        private bool CanViewSummary()
        {
            if (MyClass.gVar.gUser.SoViewSummary == 1 || MyClass.gVar.gUser.IsAdmin == 1)
                return true;
            return false;
        }

        /// <summary>
        /// SummaryByCurrency
        /// </summary>
        private void SummaryByCurrency()
        {
            // Builds per-currency entries only when the user may see summaries and the result
            // mixes currencies; with a single currency, ShowSummary's totals are enough. Rows are
            // grouped by currency_id, code and symbol are taken from each group's first row, and
            // the formatted amount and deposit columns are summed per group. For example, rows of
            // 100 and 50 in one currency and 20 in another give two entries, totalling 150 and 20.
            // Entries are appended, so the list must have been cleared beforehand, as
            // LoadDataFromDB does.
            try
            {
                // no right to view the summary, or the queried orders are in only one currency
                if (!CanViewSummary() || !mblnHasMultiCurrencyInDS)
                    return;

                // group by currency id
                IEnumerable<IGrouping<object, DataRow>> ListCurrencyGroup = mDataSet.Tables[0].Rows.Cast<System.Data.DataRow>().GroupBy(r => r["currency_id"]);
                foreach (var oItem in ListCurrencyGroup)
                {
                    var CurrencyID = oItem.Key.ToString();
                    var CurrencyCode = oItem.First()["currency_code_new"].ToString();
                    var CurrencySymbol = oItem.First()["currency_symbol_new"].ToString();

                    var totalAmount = oItem.Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"]));
                    var totalDeposit = oItem.Sum(r => Convert.ToDecimal(r["deposit_new"]));

                    mlstSummaryByCurrency.Add(new SalesSummaryModel()
                    {
                        CurrencySymbol = CurrencySymbol,
                        CurrencyCode = CurrencyCode,
                        TotalAmount = gFun.Thousands(totalAmount, gVar.SysPara.AmountDP),
                        TotalDeposit = gFun.Thousands(totalDeposit, gVar.SysPara.AmountDP)
                    });
                }

                // The per-currency panel becomes visible only here. InitCtrls and LoadDataFromDB
                // hide it again.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                this.scrSummaryByCurrency.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets up the filters once, at construction. It clears the per-currency summary, decides
        /// whether the customer combo needs a reload, fills the salesperson combo, and sets the
        /// default voucher start date, the page sizes and the status list.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // reset summaryByCurrency control
                mlstSummaryByCurrency.Clear();
                this.itemsSummaryByCurrency.ItemsSource = null;
                this.scrSummaryByCurrency.Visibility = System.Windows.Visibility.Collapsed;

                // sysFun is asked only when the flag is not already set, so a pending reload
                // request is never cleared here.
                if (gVar.NeedReloadCustomerComboBox == false)
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);

                // employee sales
                EmployeeClass.cboLoadEmployee(this.cboSales, -1, null, true, true, true, true, false, false);
                
                // The default start date is the first day of the month six months back. On the
                // 15th, AddMonths(-6) lands on the 15th six months earlier, and AddDays(1 - 15)
                // moves back 14 days to the 1st. The end date is left empty, so the range is
                // open-ended.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);
                // The page size is restored from the per-user ini setting for this list, falling
                // back to "20" when none was saved. 500 is also passed to cboLoadPaging.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_SO_LIST, "PAGE_SIZE", "20"), 500);
                this.cboOrderStatus.ItemsSource = gVar.lstSalesOrderStatus;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reruns the query and shows page 1. The page is reset first so that a shorter result does
        /// not keep pointing at an old page. NeedRefreshSOList is cleared so uc_Loaded does not
        /// reload the same data again.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                mintCurPage = 1;
                // called by NeedCloseCnn() when reload DB Settings in Login window
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);
                gVar.NeedRefreshSOList = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowSummary()
        {
            try
            {
                // Totals quantities, amounts and deposits over every row in mDataSet, not just the
                // visible page. LoadDataFromDB resets mblnHasMultiCurrencyInDS before calling
                // here, so on that path only the summary right can stop this method.
                if (!CanViewSummary() || mblnHasMultiCurrencyInDS)
                    return;

                decimal decTotalQty = default(decimal);
                decimal decTotalShippedQty = default(decimal);
                decimal decTotalUnshippedQty = default(decimal);
                decimal decTotalAmount = default(decimal);
                decimal decTotalDeposite = default(decimal);

                // chk multiCurrency
                string strCurCodeSymbol;
                string strCurSymbol;
                string strCurCode;
                bool blnHasMultiCurrencyInDS;

                // With multi-currency sales, GetUnifiedCurrencyFromDataSet fills moCurrency from
                // the result and reports whether several currencies occur. Otherwise the primary
                // currency is used and the flag is false.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    blnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strCurSymbol = moCurrency.CurrencySymbol;
                    strCurCodeSymbol = moCurrency.CurrencyCodeAndSymbol;
                    strCurCode = moCurrency.CurrencyCode;
                }
                else
                {
                    moCurrency = (CurrencyClass)gVar.PrimaryCurrency;
                    strCurSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurCodeSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    strCurCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrencyInDS = false;
                }
                // Stored before summing so that SummaryByCurrency, called right after this method,
                // knows whether per-currency entries are needed.
                this.mblnHasMultiCurrencyInDS = blnHasMultiCurrencyInDS;

                for (int intLoop = 0; intLoop <= mDataSet.Tables[0].Rows.Count - 1; intLoop++)
                {
                    // The raw numeric columns are parsed here, not the FORMAT-ed "_new" display
                    // strings.
                    decimal decCurTotalQty = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["total_order_qty"].ToString());
                    decimal decCurTotalShippedQty = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["total_shiped_qty"].ToString());
                    decTotalQty += decCurTotalQty;
                    decTotalShippedQty += decCurTotalShippedQty;

                    decimal decEX_Rate = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["ex_rate"].ToString());
                    decimal decCurTotalAmount = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["total_amount_after_discount"].ToString());
                    decimal decCurTotalDeposite = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["deposit"].ToString());

                    // With mixed currencies, each order's amount and deposit are multiplied by its
                    // ex_rate and rounded to AmountDP before being added, so the totals share one
                    // currency. For example, 100.00 at ex_rate 7.2 adds 720.00. With a single
                    // currency the raw values are added unchanged.
                    if (blnHasMultiCurrencyInDS)
                    {
                        decCurTotalAmount = gFun.MyRound(decCurTotalAmount * decEX_Rate, gVar.SysPara.AmountDP);
                        decCurTotalDeposite = gFun.MyRound(decCurTotalDeposite * decEX_Rate, gVar.SysPara.AmountDP);
                    }

                    decTotalAmount = decTotalAmount + decCurTotalAmount;
                    decTotalDeposite = decTotalDeposite + decCurTotalDeposite;
                }
                // The unshipped total is derived from the two sums rather than read from
                // unshipped_qty_new.
                decTotalUnshippedQty = decTotalQty - decTotalShippedQty;
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                txtTotalShippedQty.Text = gFun.Thousands(decTotalShippedQty, gVar.SysPara.QtyDP);
                txtTotalUnshippedQty.Text = gFun.Thousands(decTotalUnshippedQty, gVar.SysPara.QtyDP);
                // Code and symbol come from the currency chosen above: the unified query currency
                // or the primary currency.
                txtCurrencyCodeSummary.Text = strCurCode;
                txtSymbolTotalAmount.Text = strCurSymbol;
                txtSymbolTotalDeposite.Text = strCurSymbol;
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                txtTotalDeposite.Text = gFun.Thousands(decTotalDeposite, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the order query from the filter controls into a new mDataSet and then updates both
        /// summaries; paging is left to the caller. Keyword text, date bounds and settings are
        /// written into the SQL text. The customer, salesperson and single-status filters go in as
        /// MySqlParameters.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQLText;
            string strCustomerIDList = "";
            string strWhere = "";
            List<MySqlParameter> lstParams = new List<MySqlParameter>();

            try
            {
                // called by NeedCloseCnn() when reload DB Settings in Login window
                if (blnNeedCloseCnn)
                    MysqlClass.CloseCnn();

                // reset summaryByCurrency control
                mlstSummaryByCurrency.Clear();
                this.itemsSummaryByCurrency.ItemsSource = null;
                this.scrSummaryByCurrency.Visibility = System.Windows.Visibility.Collapsed;
                mblnHasMultiCurrencyInDS = false;

                if (mDataSet != null)
                    mDataSet = null;
                mDataSet = new DataSet();

                // Keywords are trimmed and lower-cased. An empty string means no keyword clause is
                // added.
                string strKeywords = txtKeywords.Text.Trim().ToLower();
                strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                    strCustomerIDList = sysFun.GetAllCustomerIDByContactInfo(strKeywords);

                // Selects every so column plus display columns. Dates are returned as text, status
                // gets a localized name and a colour, and quantities and amounts are formatted by
                // MySQL FORMAT with the configured decimals and locale. unshipped_qty_new shows 0
                // when shipped exceeds ordered, and the description is cut to MAX_LEN_SHOW_DESC
                // with '...'. The has_right_* columns are zero placeholders that ShowCurPage fills
                // per row. DISTINCT is needed because the joins to so_detail and goods produce one
                // row per order line.
                strSQLText = "select distinct so.*,payment_terms.note as payment_terms_note, DATE_FORMAT(so.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new, DATE_FORMAT(so.voucher_date, '%Y-%m-%d')  as voucher_date_new, ( CASE so.status_id  when " + gConst.STATUS_DONE.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10555")) + " when " + gConst.STATUS_PARTLY_DONE.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10553")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10552")) + " end) as status_name, DATE_FORMAT(so.ship_date, '%Y-%m-%d')  as ship_date_new, FORMAT(so.total_order_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_order_qty_new,  FORMAT(so.total_shiped_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_shiped_qty_new,  if ((so.total_order_qty-so.total_shiped_qty)>=0,FORMAT(so.total_order_qty-so.total_shiped_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + "),0)  as unshipped_qty_new,  FORMAT(so.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new,  CONCAT(FORMAT(so.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_note, FORMAT(so.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new,  delivery_way.note as delivery_way_note,settlement_account.account_name as payment_method_note,if (char_length(so.description)>" + gConst.MAX_LEN_SHOW_DESC.ToString() + ",Concat(SUBSTRING(so.description, 1, " + gConst.MAX_LEN_SHOW_DESC.ToString() + "),'...'),so.description) as desc_new  ,FORMAT(so.taxed_subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new,  FORMAT(so.other_fees," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as other_fees_new,  FORMAT(so.shipping," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as shipping_new,  FORMAT(so.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new,  FORMAT(so.adjustment," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as adjustment_new,  FORMAT(so.total_amount_after_discount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_after_discount_new,  FORMAT(so.deposit," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as deposit_new, customer_supplier.cs_name as customer_name,customer_supplier.cs_code, sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, ( CASE so.status_id  when " + gConst.STATUS_DONE.ToString() + " then 'Green'  when " + gConst.STATUS_PARTLY_DONE.ToString() + " then 'Blue'  else 'Red' end) as StatusColor, ( CASE so.status_id  when " + gConst.STATUS_DONE.ToString() + " then 0  else 1 end) as is_visible_of_ship_btn , sq.voucher_no as qtn_no, 0 as has_right_ship_invoice, 0 as has_right_ship_sb, 0 as has_right_edit, 0 as has_right_delete, so.currency_id,so.ex_rate ";
                // multi curreny relatived
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    // Each order's currency symbol and code come from the joined currency table.
                    strSQLText += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // ex_rate_new is empty for orders in the primary currency. Otherwise it reads
                    // "1 <order currency code> = <rate> <primary code>", with the rate formatted
                    // to ExchangeRateDP decimals.
                    strSQLText += ",if(so.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(so.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is non-zero when code and symbol differ, which gives "code symbol";
                    // when they are equal, the result is the code followed by a single space.
                    strSQLText += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, every row gets the primary currency as literals and
                    // a rate of 1, so later readers of these columns work the same way in both
                    // modes.
                    strSQLText += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new " ;
                    strSQLText += ",1 as ex_rate_new ";
                    strSQLText += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQLText += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // Left joins keep orders that have no details, customer, salesperson, quotation or
                // other linked record.
                strSQLText += " from so  left join so_detail on so_detail.soid =so.soid   left join settlement_account on so.settlement_account_id=settlement_account.account_id  left join goods on goods.goods_id=so_detail.goods_id  left join customer_supplier on customer_supplier.row_id=so.customer_id  left join payment_terms on payment_terms.row_id=so.payment_tearms_id  left join employee as sales on sales.row_id=so.sales_id  left join user as prepare_person on prepare_person.user_id=so.created_by  left join user as modify_person on modify_person.user_id=so.modified_by  left join sq on sq.sqid=so.sqid  left join delivery_way on delivery_way.row_id=so.delivery_way_id ";
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                    strSQLText += " left join currency on so.currency_id=currency.row_id ";
                // Every query is limited to the current owner. Because the WHERE clause always
                // starts with this condition, later filters begin with "and" and strWhere is never
                // empty.
                strWhere = "  where so.owner_id = " + gVar.gstrOwnerID;

                if (strKeywords.Length > 0)
                {
                    // The keyword group opens a parenthesis, and each enabled optional field adds
                    // another "or" term. The group is closed after the customer PO term, so any
                    // new OR term must be added before that closing parenthesis.
                    strWhere = strWhere + " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or so_detail.remark like " + gFun.SqlLike(strKeywords) + " or so.voucher_no like " + gFun.SqlLike(strKeywords) + " or sq.voucher_no like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) + " or so.description like " + gFun.SqlLike(strKeywords);
                    if (strCustomerIDList.Length > 0)
                        strWhere = strWhere + " or so.customer_id in (" + strCustomerIDList + ")";

                    if (gVar.SysPara.EnabledModel)
                        strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledSpec)
                        strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledBarcode)
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When GS1 DataBar parsing is enabled and the keywords parse as a GS1
                        // string, the extracted GTIN is also matched against barcodes.
                        GS1Class gs1 = sysFun.ParseGS1(strKeywords);
                        if (gs1 != null)
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(gs1.GTIN);
                    }

                    // optimez  query 
                    if (gVar.SysPara.EnabledSoCustomFileds)
                    {
                        if (gVar.SysPara.EnabledSoCustomFiled1)
                            strWhere = strWhere + " or so.custom_field1 like " + gFun.SqlLike(strKeywords);
                        if (gVar.SysPara.EnabledSoCustomFiled2)
                            strWhere = strWhere + " or so.custom_field2 like " + gFun.SqlLike(strKeywords);
                        if (gVar.SysPara.EnabledSoCustomFiled3)
                            strWhere = strWhere + " or so.custom_field3 like " + gFun.SqlLike(strKeywords);
                        if (gVar.SysPara.EnabledSoCustomFiled4)
                            strWhere = strWhere + " or so.custom_field4 like " + gFun.SqlLike(strKeywords);
                        if (gVar.SysPara.EnabledSoCustomFiled5)
                            strWhere = strWhere + " or so.custom_field5 like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledCustomerPONo)
                        strWhere = strWhere + " or so.customer_po_no like " + gFun.SqlLike(strKeywords);
                    strWhere = strWhere + " )";
                }

                // The customer filter needs both a selected value and non-empty text, so clearing
                // the text drops the filter even if a value is still selected.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + " and so.customer_id=@customer_id";
                    lstParams.Add(new MySqlParameter("@customer_id", cboCustomer.SelectedValue.ToString()));
                }
                if (cboSales.SelectedValue != null)
                {
                    string tmpSalerID = cboSales.SelectedValue.ToString();
                    strWhere = strWhere + " and so.sales_id=@sales_id";
                    lstParams.Add(new MySqlParameter("@sales_id", tmpSalerID));
                }
                if (cboOrderStatus.SelectedValue != null)
                {
                    string strStatus = cboOrderStatus.SelectedValue.ToString();
                    // The "not done" pseudo-status expands to not-started or partly-done. Any
                    // other status value is compared directly.
                    if (int.Parse(strStatus) == gConst.STATUS_NOT_DONE)
                        strWhere = strWhere + " and (so.status_id=" + gConst.STATUS_NOT_STARTED_YET.ToString() + " or so.status_id=" + gConst.STATUS_PARTLY_DONE.ToString() + ")";
                    else
                    {
                        strWhere = strWhere + " and so.status_id=@status_id";
                        lstParams.Add(new MySqlParameter("@status_id", strStatus));
                    }
                }

                // Date bounds are inclusive at both ends and compare against formatted, quoted
                // date strings.
                if (dateVoucherFrom.SelectedDate.HasValue)
                    strWhere = strWhere + " and so.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                if (dateVoucherTo.SelectedDate.HasValue)
                    strWhere = strWhere + " and so.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                if (dateShipFrom.SelectedDate.HasValue)
                    strWhere = strWhere + " and so.ship_date>=" + gFun.SngQuote(gFun.FormatDate(dateShipFrom.SelectedDate.Value));
                if (dateShipTo.SelectedDate.HasValue)
                    strWhere = strWhere + " and so.ship_date<=" + gFun.SngQuote(gFun.FormatDate(dateShipTo.SelectedDate.Value));

                if (strWhere.Length > 0)
                    strSQLText = strSQLText + strWhere;
                // Newest voucher date first; soid in descending order breaks ties between vouchers
                // on the same day.
                strSQLText = strSQLText + " order by so.voucher_date desc,so.soid desc ";

                // Runs on MysqlClass's shared connection with the TIMEOUT_CMD command timeout.
                MySqlCommand oCmd = new MySqlCommand(strSQLText, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                oCmd.Parameters.AddRange(lstParams.ToArray());
                MySqlDataAdapter oda = new MySqlDataAdapter(oCmd);
                // Results go into the only table of the new DataSet, which is why the rest of the
                // class reads it as Tables[0].
                oda.Fill(mDataSet, "Orders");

                // Order matters here: ShowSummary sets mblnHasMultiCurrencyInDS, and
                // SummaryByCurrency reads it.
                ShowSummary();
                SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ClearCtrls()
        {
            try
            {
                // Resets the keyword, salesperson, status and all four date pickers, including the
                // default voucher start date from InitCtrls, so the next search covers all dates.
                // cboCustomer is left as it is, and the grid keeps its rows until a search runs.
                txtKeywords.Text = "";
                cboSales.SelectedItem = null;
                cboOrderStatus.SelectedItem = null;
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages. On page 2 with 20 rows per page, the first row gets 0 + 1
            // + (2 - 1) * 20 = 21.
            e.Row.Header = ((e.Row.GetIndex() + 1) + ((mintCurPage - 1) * mintPageSize));
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens and re-enabled in finally, even if
                // OpenTab throws. The clicked image's Tag holds the order's soid.
                grd.IsEnabled = false;
                string strSOID = (sender as Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_VIEW, strSOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        #region "HasRightModifyVoucher"
        /// <summary>
        /// Admins may always edit. Everyone else needs SoEdit, and without EditOtherVoucher the
        /// order's created_by is read from the database and must equal the current user. A user
        /// without SoEdit gets false with no message; blnShowMsg controls only the not-your-voucher
        /// message. Any exception is shown and yields false.
        /// </summary>
        private bool HasRightModifyVoucher(string strSOID, bool blnShowMsg = true)
        {
            bool blnResult = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                    blnResult = true;
                else
                {
                    if (gVar.gUser.SoEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)   // can edit other voucher
                            blnResult = true;
                        else
                        {
                            int intCurCreatedBy = int.Parse(MysqlClass.GetOneFieldValue("select created_by from so where soid=" + strSOID, false));
                            if (intCurCreatedBy != gVar.gUser.UserID)
                            {
                                if (blnShowMsg)
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                blnResult = false;
                            }
                            else
                                blnResult = true;    // had self right
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        #endregion

        /// <summary>
        /// Follows the same rules with SoDelete but has no try/catch, so database or parse errors
        /// propagate to the caller. The not-your-voucher message is always shown here.
        /// </summary>
        private bool HasRightDeleteVoucher(string strSOID)
        {
            if (gVar.gUser.IsAdmin == 1)
                return true;
            if (gVar.gUser.SoDelete != 1)
                return false;
            if (gVar.gUser.EditOtherVoucher == 1)
                return true;
            int intCurCreatedBy = int.Parse(MysqlClass.GetOneFieldValue("select created_by from so where soid=" + strSOID, false));
            if (intCurCreatedBy == gVar.gUser.UserID)
                return true;
            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
            return false;
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Rights are checked first, so the grid is disabled only when a tab is actually
                // opened.
                string strSOID = (sender as Image).Tag.ToString();
                if (!HasRightModifyVoucher(strSOID))
                    return;

                grd.IsEnabled = false;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_EDIT, strSOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strSOID;
            string strVoucherNo = null;
            MySqlDataReader objMySQLReader = null;
            int intQtnID = -1;

            try
            {
                // Deletes an order only after a rights check, a status check and user
                // confirmation. Only not-started or partly-done orders can be deleted; any other
                // status shows a message instead.
                strSOID = (sender as Image).Tag.ToString();

                if (!HasRightDeleteVoucher(strSOID))
                    return;

                // If GetOrderStatus returned null, int.Parse throws and the catch below shows the
                // error.
                switch (int.Parse(GetOrderStatus(strSOID)))
                {
                    case gConst.STATUS_NOT_STARTED_YET:
                    case gConst.STATUS_PARTLY_DONE:
                        {
                            #region "delete"
                            // get voucher no of the record that will be deleted.
                            MysqlClass.CloseCnn();
                            // Reads the voucher number for the confirmation text and the sqid of
                            // any linked quotation. intQtnID stays -1 when no row is found.
                            MySqlCommand oCmd = new MySqlCommand("select voucher_no,sqid from so where soid =@soid", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                            oCmd.Parameters.AddWithValue("@soid", strSOID);
                            objMySQLReader = oCmd.ExecuteReader();
                            if (objMySQLReader.Read())
                            {
                                strVoucherNo = objMySQLReader["voucher_no"].ToString();
                                intQtnID = int.Parse(objMySQLReader["sqid"].ToString());
                            }
                            // The reader is closed before the dialog and the delete, since a MySQL
                            // connection allows only one open reader at a time and DeleteSO uses
                            // the shared connection.
                            if (objMySQLReader != null)
                            {
                                if (!objMySQLReader.IsClosed)
                                    objMySQLReader.Close();
                                objMySQLReader = null;
                            }

                            if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                            {
                                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                                // On success, other views are flagged to reload and this list is
                                // requeried at page 1. The quotation list is flagged only when the
                                // order had a quotation id of zero or more.
                                if (DeleteClass.DeleteSO(strSOID, intQtnID))
                                {
                                    gVar.NeedRefreshRunningAccount = true;
                                    gVar.NeedRefreshReceivePaymentQuery = true;
                                    gVar.NeedRefreshData_CustomerDue = true;
                                    gVar.NeedRefreshStatement_CustomerStatement = true;
                                    gVar.NeedRefreshSOFollowUp = true;
                                    RefreshGrid(true);
                                    if (intQtnID >= 0)
                                        gVar.NeedRefreshQtnList = true;
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                                }
                            }
                            #endregion

                            break;
                        }

                    default:
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30248"));
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor is reset even when the user answers No or an error occurs. The reader
                // is closed here if an exception left it open.
                Mouse.OverrideCursor = null;
                if (objMySQLReader != null)
                {
                    if (!objMySQLReader.IsClosed)
                        objMySQLReader.Close();
                    objMySQLReader = null;
                }
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the page count from the last ShowCurPage; ShowCurPage clamps it again.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page. On page 1 nothing is redrawn.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
                mintCurPage = 1;
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the value is only clamped and nothing is redrawn.
            if (mintCurPage >= this.mintTotalPage)
                mintCurPage = this.mintTotalPage;
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Reloads from the database, closing the connection first, and returns to page 1.
            RefreshGrid(true);
        }

        private string GetOrderStatus(string strSOID)
        {
            // Reads one order's status_id as a string. On error it shows the message and returns
            // null, and callers' int.Parse then throws into their own catch.
            string strResult = null;
            try {
                strResult = MysqlClass.GetOneFieldValue("select status_id from  so where soid=" + strSOID, false); 
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Orders already done cannot be shipped. Other orders open a new SB voucher tab in
                // add-from-order mode, keyed by this soid.
                string strSOID = (sender as Image).Tag.ToString();
                string strStatusID = GetOrderStatus(strSOID);
                if (int.Parse(strStatusID) == gConst.STATUS_DONE)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30249"));
                    return;
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_SB, gConst.OP_TYPE_ADD_FROM_ORDER, strSOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as clicking the button.
            if (e.Key == Key.Return)
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only the filters are reset; the results stay until the next search.
            ClearCtrls();
        }

        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            // Permission sets this button's visibility; the handler itself checks no rights.
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_ADD);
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
                // Nothing happens when no row is selected. Otherwise the edit tab opens when
                // HasRightModifyVoucher allows it, with its messages suppressed, and the view tab
                // opens when it does not.
                if (mstrSOID == null)
                    return;

                grd.IsEnabled = false;
                MainWindow mw = ((MainWindow)Window.GetWindow(this));
                bool blnHasRightModifyVoucher = HasRightModifyVoucher(mstrSOID,false);
                if (blnHasRightModifyVoucher)
                    mw.OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_EDIT, mstrSOID);
                else
                    mw.OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_VIEW, mstrSOID);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip. grd_SelectionChanged does the same.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change in the customer combo reruns the full search immediately.
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter here runs the search. The KeyUp handler separately decides whether Enter
            // should also trigger it.
            if (e.Key == Key.Return)
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Requeries when another part of the application set NeedRefreshSOList since the
            // control was last shown.
            if (gVar.NeedRefreshSOList)
                RefreshGrid(true);

            if (mblnFirstTimeLoad)
            {
                txtKeywords.Focus();
                mblnFirstTimeLoad = false;
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                DataGrid grdSO = ((DataGrid)sender);
                if (grdSO.SelectedItem != null)
                {
                    // SelectedItem is a DataRowView from the page table bound in ShowCurPage, and
                    // soid is read from its row.
                    DataRowView drv = (DataRowView)(grdSO.SelectedItem);
                    this.mstrSOID = drv.Row["soid"].ToString();
                }
                else
                    mstrSOID = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region mnuitemCopyCell_Click
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copying the clicked cell is delegated to sysFun with the event and the grid.
            sysFun.CopyGridCell(e, grd);
        }
        #endregion
        #region "cboCustomer_PreviewTextInput"
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Opens the drop-down as soon as the user types.
            if (!(sender as ComboBox).IsDropDownOpen)
                (sender as ComboBox).IsDropDownOpen = true;
        }
        #endregion

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string dtFrom = null;
            string dtTo = null;
            try
            {
                // Export needs at least one row in the last result. Only the voucher date bounds
                // are passed, as null when unset. The totals are passed as the text in the summary
                // boxes, so they reflect the last ShowSummary.
                if (mDataSet == null || mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                #region Date
                if (dateVoucherFrom.SelectedDate.HasValue)
                    dtFrom = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                if (dateVoucherTo.SelectedDate.HasValue)
                    dtTo = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                #endregion

                // The button is disabled and the wait cursor shown while exporting; both are
                // restored in finally.
                this.btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                ExcelHelper.ExportSoList(this, mDataSet, moCurrency, dtFrom, dtTo, txtTotalQty.Text, txtTotalShippedQty.Text, txtTotalUnshippedQty.Text, txtTotalAmount.Text, txtTotalDeposite.Text, this.mlstSummaryByCurrency);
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

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Until the first query has run, mDataSet is null and there is nothing to page.
            if (mDataSet == null)
                return;
            mintCurPage = 1;
            // The chosen size is saved per user so InitCtrls restores it next time, and the view
            // returns to page 1.
            if (cboPageSize.SelectedValue != null)
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SO_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Shows one page of mDataSet in grd without querying. It recomputes page size, page count
        /// and button visibility, copies that page's rows into a new table, fills per-row rights
        /// and display dates there, and binds the copy. Only the copy is changed, so mDataSet keeps
        /// the raw query values and rights are recomputed every time a page is shown.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intStartRow;
                int intEndRow;
                int intTotalPageSize; // every page data size
                // The page size comes from the combo, falling back to DEFAULT_PAGE_SIZE when
                // nothing is selected.
                if (cboPageSize.SelectedValue == null)
                    intTotalPageSize = gConst.DEFAULT_PAGE_SIZE;
                else
                    intTotalPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                mintPageSize = intTotalPageSize;

                int intTotalRecords = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);
                // The page count rounds up. 45 rows at 20 per page is 2 full pages with a
                // remainder of 5, so 3 pages. An empty result still counts as 1 page.
                mintTotalPage = intTotalRecords / intTotalPageSize;
                if (intTotalRecords % intTotalPageSize > 0)
                    mintTotalPage = mintTotalPage + 1;
                if (mintTotalPage <= 0)
                    mintTotalPage = 1;
                // The requested page is clamped into range, stored as the current page, and shown
                // as text such as "2 / 3".
                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // A single page hides all four buttons. The first page hides first and previous,
                // the last page hides next and last, and middle pages show all four.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                int intLoop;
                System.Data.DataTable tblCopy = new DataTable();
                // Clone copies only the columns, so the page table starts empty with the same
                // schema.
                tblCopy = mDataSet.Tables[0].Clone();
                // Copies rows from start to end inclusive, with end clamped to the last record.
                // Page 3 of 45 rows at 20 per page copies rows 40 to 44. With no rows, end is -1
                // and nothing is copied.
                intStartRow = intTotalPageSize * (intCurPage - 1);
                if (intStartRow < 0)
                    intStartRow = 0;
                intEndRow = intStartRow + (intTotalPageSize - 1);
                if (intEndRow > intTotalRecords - 1)
                    intEndRow = intTotalRecords - 1;

                for (intLoop = intStartRow; intLoop <= intEndRow; intLoop++)
                {
                    tblCopy.ImportRow(mDataSet.Tables[0].Rows[intLoop]);
                }

                // DetermineEditDelete Rights, check wethter system should allow the edit and delete the order
                for (intLoop = 0; intLoop <= tblCopy.Rows.Count - 1; intLoop++)
                {
                    #region "hasright"
                    int blnHasRight_Edit = 0;
                    int blnHasRight_Delete = 0;
                    int blnHasRight_ShipVoucher = 0;
                    int intCurStatus = int.Parse(tblCopy.Rows[intLoop]["status_id"].ToString());
                    int intCurCreatedBy = int.Parse(tblCopy.Rows[intLoop]["created_by"].ToString());

                    // Admins may edit and delete any order. Others need SoEdit or SoDelete, and
                    // for orders created by someone else they also need EditOtherVoucher.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        blnHasRight_Edit = 1;
                        blnHasRight_Delete = 1;
                    }
                    else
                    {
                        if (intCurCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.SoEdit == 1)
                                blnHasRight_Edit = 1;
                            if (gVar.gUser.SoDelete == 1)
                                blnHasRight_Delete = 1;
                        }
                        else
                        {
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.SoEdit == 1)
                                    blnHasRight_Edit = 1;
                                if (gVar.gUser.SoDelete == 1)
                                    blnHasRight_Delete = 1;
                            }
                        }
                    }

                    //determine ship voucher right
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SbAdd == 1)
                    {
                        // Shipping is allowed for admins or users with SbAdd, and only on orders
                        // not yet done.
                        if (intCurStatus != gConst.STATUS_DONE)
                        {
                            blnHasRight_ShipVoucher = 1;
                        }
                    }

                    // The ship right sets exactly one of two flags: invoice when
                    // gblnIsInstalledInternationalSW, otherwise SB. Without the ship right, both
                    // flags keep the 0 from the SQL.
                    if (blnHasRight_ShipVoucher == 1)
                    {
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            tblCopy.Rows[intLoop]["has_right_ship_invoice"] = 1;  // add default shipping invoice from SO
                            tblCopy.Rows[intLoop]["has_right_ship_sb"] = 0;
                        }
                        else
                        {
                            tblCopy.Rows[intLoop]["has_right_ship_invoice"] = 0;
                            tblCopy.Rows[intLoop]["has_right_ship_sb"] = 1;
                        }
                    }
                    // Flags are stored as 0 or 1 in the page row only.
                    tblCopy.Rows[intLoop]["has_right_edit"] = blnHasRight_Edit;
                    tblCopy.Rows[intLoop]["has_right_delete"] = blnHasRight_Delete;

                    // date format
                    tblCopy.Rows[intLoop]["voucher_date_new"] = gFun.StrToDate(tblCopy.Rows[intLoop]["voucher_date_new"].ToString()).ToShortDateString();
                    // Along with the voucher date just above and the ship date below, the SQL text
                    // dates are rewritten into the system's display format: dates go through
                    // StrToDate and ToShortDateString, and the creation time goes through
                    // FoarmatDateTimeWithSysFormat.
                    tblCopy.Rows[intLoop]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(tblCopy.Rows[intLoop]["created_datetime_new"].ToString());
                    tblCopy.Rows[intLoop]["ship_date_new"] = gFun.StrToDate(tblCopy.Rows[intLoop]["ship_date_new"].ToString()).ToShortDateString();
                    #endregion
                }

                // The grid is bound to the page table's default view, and selection and
                // double-click read their rows from it.
                grd.ItemsSource = tblCopy.DefaultView;
                tblCopy.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
