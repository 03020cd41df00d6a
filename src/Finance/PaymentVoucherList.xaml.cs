/*
 * Shows a filterable, paged list of payment vouchers, with a paid total, an optional per-currency
 * breakdown and row actions to view, edit, delete or add a voucher. LoadDataFromDB builds one SQL
 * query from the filter controls and fills the static mDataSet. ShowSummary then computes the paid
 * total and sets mblnHasMultiCurrencyInDS, which SummaryByCurrency reads, so those two must run in
 * that order. ShowCurPage copies one page of rows into a new DataTable, sets per-row edit/delete
 * flags and binds it to grd. The paging fields are static, so every instance of this control
 * shares them, and the page buttons rely on ShowCurPage having set mintTotalPage after a load.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using seltalor.Model;

namespace seltalor.Finance
{
    /// <summary>
    /// PaymentVoucherList.xaml 的互動邏輯
    /// </summary>
    public partial class PaymentVoucherList : UserControl
    {
        /// <summary>
        /// payment_id of the row selected in grd, set by grd_SelectionChanged; null when nothing is
        /// selected, which makes a double-click do nothing.
        /// </summary>
        private string mstrRowID;
        private const int INDEX_CURRENCY = 6;
        /// <summary>
        /// Position of the exchange-rate column in grd.Columns, used by Permission to show or hide
        /// it; it must match the column order of the grid.
        /// </summary>
        private const int INDEX_EX_RATE = 7;
        private const int INDEX_AMOUNT = 8;
        /// <summary>
        /// Suppliers bound to cboSupplier and filled by LoadSuppliers; several handlers treat an
        /// empty collection as a sign to load again.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Currency for the totals, set by ShowSummary: either unified from the query result or the
        /// primary currency.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// Last KeyUp on cboSupplier, kept so the mouse-down handler can replay the same combo
        /// search.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        private List<PaymentSummaryModel> mlstSummaryByCurrency = new List<PaymentSummaryModel>();
        /// <summary>
        /// Written by ShowSummary and read by SummaryByCurrency; true only when multi-currency
        /// sales is on and the result holds more than one currency.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS;
        /// <summary>
        /// Full query result; Tables[0] is the whole list and each page is cut from it. It is null
        /// until the first load, and cboPageSize_SelectionChanged returns while it is null.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// Current page, 1-based; ShowCurPage clamps it to 1..mintTotalPage.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Page count, computed by ShowCurPage and read by the last/next page buttons.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size last used by ShowCurPage; grd_LoadingRow uses it to number rows across pages.
        /// </summary>
        private static int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;

        public PaymentVoucherList()
        {
            try
            {
                InitializeComponent();

                // Cleared so that uc_Loaded does not run the search again right after the
                // constructor has loaded the list; ShowCurPage clears it again when it finishes.
                gVar.NeedRefreshMakePaymentQuery = false;

                MysqlClass.CloseCnn(false);

                // Must run before RefreshGrid, because the query reads the default from-date and
                // the page size set here.
                InitCtrls(); // 一打開檔案時把控制項初始化

                // false because the connection was just closed above.
                RefreshGrid(false); // 重新取得資料及顯示此資料

                Permission();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Menu action that forces the supplier list to be read from the database again, not
            // just copied from memory.
            LoadSuppliers(true, true);
        }

        /// <summary>
        /// Fills mcolSuppliers through sysFun. The copy into the combo and the reset of the
        /// supplier-statement refresh flag happen only when LoadCSToCollectionFromDB reports that
        /// data was loaded. The wait cursor is restored in finally, even when an exception is
        /// shown.
        /// </summary>
        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors) { Mouse.OverrideCursor = Cursors.Wait; }

                bool blnLoadData = sysFun.LoadCSToCollectionFromDB(false, blnReloadData);

                if (blnLoadData)
                {
                    sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false,
                        false, true);

                    gVar.NeedRefreshSupplier_SupplierStatement = false;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors) { Mouse.OverrideCursor = null; }
            }
        }

        /// <summary>
        /// Loads suppliers when the global or local list is empty or a refresh or reload flag is
        /// set. ItemsSource is attached only when none is set, or when the combo is empty and has
        /// no text, so text the user typed is not replaced.
        /// </summary>
        private void SetcboSupplierItemsSource()
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 ||
                    gVar.NeedRefreshSupplier_MakePaymentQuery || gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                if (cboSupplier.ItemsSource == null || 
                    (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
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
        /// On Enter, a typed text that matches the selected supplier starts the voucher search;
        /// with no selection or no match, the text is searched within the combo instead. Any other
        /// key runs the combo search only when the text is empty. Any other key with text does
        /// nothing here.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnHasTextToSearch = false;

            try
            {
                // 因為 PreviewMouseLeftButtonDown 事件中先判斷是否需要刷新列表
                // 所以需要將 KeyEventArgs 記錄下來
                mLastKeyEventSearch = e;

                if (e.Key == Key.Return)
                {
                    var cboSender = (sender as ComboBox);

                    bool blnTextMatch = sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    if (cboSender.SelectedValue == null || blnTextMatch == false)
                    {
                        blnHasTextToSearch = true;
                    }
                    else if (blnTextMatch)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        // Return so that a matched supplier does not also run the combo search
                        // below.
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnHasTextToSearch = true;
                }
                else
                {
                    blnHasTextToSearch = false;
                }

                if (blnHasTextToSearch)
                {
                    // Loads suppliers lazily the first time a combo search needs them.
                    if (mcolSuppliers.Count == 0)
                    {
                        LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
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
        /// Makes sure the combo has its ItemsSource before it opens. If nothing is selected and the
        /// last key was not Enter, it replays that search so the drop-down shows the filtered list.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetcboSupplierItemsSource();

                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch != null 
                    && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // The Add button is shown for admins or for users with MakePaymentAdd equal to 1;
                // all others get it collapsed.
                if (gVar.gUser.MakePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = Visibility.Collapsed;
                }
                // The exchange-rate column follows EnableMCurrencyPurchase, the same flag that
                // makes LoadDataFromDB select real exchange-rate text.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                //控制項初始化
                if (gVar.NeedReloadSupplier == false)
                {
                    gVar.NeedReloadSupplier = sysFun.NeedReloadCS(false);
                }

                EmployeeClass.cboLoadEmployee(cboPayer, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER_LIST, null);

                PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, -1, null, true, false);

                // Default from-date is the first day of the month six months back. On day 15,
                // AddMonths(-6) lands on day 15 and AddDays(1 - 15) subtracts 14 days to reach day
                // 1. If that earlier month is shorter, AddMonths clips the day. Today's day 31
                // then becomes day 30, and subtracting 30 days ends on the last day of the month
                // before.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);

                // Page size comes from the per-user ini entry PAGE_SIZE and falls back to
                // DEFAULT_PAGE_SIZE; cboPageSize_SelectionChanged writes it back.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER_LIST,
                    "PAGE_SIZE", MyClass.gConst.DEFAULT_PAGE_SIZE.ToString()),
                    500);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every reload starts from page 1. By default the shared connection is closed first, and
        /// callers that just closed it pass false.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                mintCurPage = 1;

                LoadDataFromDB(blnNeedCloseCnn);

                ShowCurPage(mintCurPage);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 接收由其它 UserControl 傳入的資訊
        public void ReceiveData(string SupplierID, string strKeywords, string strFromDate)
        {
            try
            {
                if (SupplierID != null)
                {
                    // Fills the combo from memory first so that SelectedValue can find SupplierID
                    // among its items.
                    LoadSuppliers(false, false);
                    cboSupplier.SelectedValue = SupplierID;
                }

                if (strKeywords != null)
                {
                    txtKeywords.Text = strKeywords;
                }

                if (strFromDate != null)
                {
                    DateTime dtDate = gFun.StrToDate(strFromDate);

                    // The from-date only moves earlier. A passed date one month before the current
                    // from-date replaces it, while a later date leaves the wider range in place.
                    if (!dateVoucherFrom.SelectedDate.HasValue || dtDate < dateVoucherFrom.SelectedDate.Value)
                    {
                        dateVoucherFrom.SelectedDate = dtDate;
                    }
                }

                // false keeps the current connection open.
                RefreshGrid(false);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strSuppliers = "";
            string strWhere = "";

            try
            {
                // Clears the previous per-currency breakdown so that a result with one currency
                // does not keep stale rows from an earlier search.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                if (blnNeedCloseCnn) { MysqlClass.CloseCnn(false); }
                if (mDataSet != null) { mDataSet = null; }
                mDataSet = new DataSet();

                // Trimmed, lower-cased keyword, used both for LIKE matching and for finding
                // suppliers by contact details.
                string strTextToSearch = txtKeywords.Text.Trim().ToLower();

                if (strTextToSearch.Length > 0)
                {
                    // The result is placed inside an IN (...) list below, so it is a
                    // comma-separated list of supplier ids or empty.
                    strSuppliers = sysFun.GetAllSupplierIDByContactInfo(strTextToSearch);
                }

                // distinct collapses the duplicate rows that the left joins to
                // make_payment_vs_receive_items and pi produce when one payment links to several
                // items.
                strSQL = "select distinct payment_bill.* "
                    + ",DATE_FORMAT(payment_bill.voucher_date, '%Y-%m-%d')  as voucher_date_new "
                    + ",DATE_FORMAT(payment_bill.account_period, '%Y-%m') as account_period_new ";

                // payment_new is the total formatted by MySQL FORMAT with AmountDP decimals in the
                // session locale; ShowSummary and SummaryByCurrency read it back as a decimal.
                strSQL += ",FORMAT(payment_bill.total_amount," + gVar.SysPara.AmountDP.ToString()
                    + "," + gFun.GetMySQLLocale() + ") as payment_new ";

                // source_from is a label from the language table, chosen by from_doc_type for
                // three document types, and empty for any other type. has_right_edit and
                // has_right_delete are 0 placeholders that ShowCurPage sets per row.
                strSQL += " ,customer_supplier.cs_name,customer_supplier.cs_code "
                + ",payment_bill.description as desc_new ,(case when payment_bill.from_doc_type="
                + MyClass.gConst.DOC_TYPE_PO_DEPOSITE.ToString() + " then "
                + gFun.SngQuote(gFun.ReadTextFromLanguage("20504"))
                + " when payment_bill.from_doc_type=" + MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + " then "
                + gFun.SngQuote(gFun.ReadTextFromLanguage("20506"))
                + " when payment_bill.from_doc_type=" + MyClass.gConst.DOC_TYPE_PR.ToString() + " then "
                + gFun.SngQuote(gFun.ReadTextFromLanguage("20508"))
                + " else " + gFun.SngQuote("")
                + " end ) as source_from"
                + ",settlement_account.account_name as payment_mode "
                + " ,0 as has_right_edit,0 as has_right_delete "
                + " ,payer.fullname as payee_name"
                + ",prepare_person.fullname as prepared_by_name"
                + ",modify_person.fullname as modified_by_name"
                + ",payment_bill.currency_id ";

                // In multi-currency mode, ex_rate_new is empty for primary-currency rows; other
                // rows get "1 <code> = <rate> <primary code>", with the rate at ExchangeRateDP
                // decimals.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += ",currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new ";

                    strSQL += ",if(payment_bill.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',"
                        + "Concat('1 ',currency.currency_code,' = ', "
                        + "FORMAT(payment_bill.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString()
                        + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";

                    // STRCMP is non-zero when code and symbol differ, which gives "code symbol";
                    // when they are equal, the code is shown only once, followed by a space.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), "
                        + "Concat(currency.currency_code, ' ',currency.currency_symbol),"
                        + "Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, every row carries the primary currency's symbol and
                    // code as constants, with an exchange rate of 1.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += ",1 as ex_rate_new ";

                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol())
                        + " as currency_code_and_symbol";
                }

                strSQL += " from payment_bill "
                    + " left join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id "
                    + " left join employee as payer on payer.row_id=payment_bill.payer_id "
                    + " left join make_payment_vs_receive_items on make_payment_vs_receive_items.payment_id=payment_bill.payment_id "
                    + " left join settlement_account on settlement_account.account_id=payment_bill.payment_mode_id "
                    + " left join pi on pi.piid=make_payment_vs_receive_items.piid "
                    + " left join user as prepare_person on prepare_person.user_id=payment_bill.created_by "
                    + " left join user as modify_person on modify_person.user_id=payment_bill.modified_by ";

                // The currency join is added only in the mode whose columns read from currency, so
                // this branch must stay in step with the one above.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += " left join currency on payment_bill.currency_id=currency.row_id ";
                }

                // The owner filter is always present, so every later condition can start with "
                // and".
                strSQL += "  where payment_bill.owner_id="+gVar.gstrOwnerID;

                if (strTextToSearch.Length > 0)
                {
                    // The keyword matches the voucher number, linked pi voucher numbers, the
                    // description, the supplier code and the supplier name. The OR group is
                    // wrapped in parentheses so it cannot bypass the AND conditions that follow.
                    strWhere = " and (payment_bill.voucher_no like " + gFun.SqlLike(strTextToSearch)
                        + " or  pi.voucher_no like " + gFun.SqlLike(strTextToSearch)
                        + " or payment_bill.description like " + gFun.SqlLike(strTextToSearch)
                        + " or customer_supplier.cs_code like " + gFun.SqlLike(strTextToSearch)
                        + " or customer_supplier.cs_name like " + gFun.SqlLike(strTextToSearch);

                    // Adds suppliers matched by contact details only when the lookup found some,
                    // which avoids an empty IN ().
                    if (strSuppliers.Length > 0)
                    {
                        strWhere = strWhere + " or payment_bill.supplier_id in (" + strSuppliers + ")";
                    }

                    strWhere += ")";
                }

                if (cboPaymentMode.SelectedValue != null)
                {
                    strWhere = strWhere + " and payment_bill.payment_mode_id=@payment_mode_id";
                }

                if (cboPayer.SelectedValue != null)
                {
                    strWhere = strWhere + " and payment_bill.payer_id=@payer_id";
                }

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and payment_bill.voucher_date>="
                        + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and payment_bill.voucher_date<="
                        + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                // Filters by supplier only when both a value is selected and the combo has text,
                // so clearing the text drops the filter.
                if (cboSupplier.SelectedValue != null && cboSupplier.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + " and payment_bill.supplier_id=@supplier_id";
                }

                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }

                //order by
                strSQL = strSQL + " order by payment_bill.voucher_date desc,payment_bill.payment_id desc ";

                MySqlCommand oMyComm = new MySqlCommand(strSQL, MysqlClass.Connection);
                oMyComm.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                // All three parameters are added each time; only the ones whose placeholder was
                // appended above take effect.
                oMyComm.Parameters.AddWithValue("@payment_mode_id", Convert.ToString(cboPaymentMode.SelectedValue));
                oMyComm.Parameters.AddWithValue("@payer_id", Convert.ToString(cboPayer.SelectedValue));
                oMyComm.Parameters.AddWithValue("@supplier_id", Convert.ToString(cboSupplier.SelectedValue));
                MySqlDataAdapter oMyDA = new MySqlDataAdapter(oMyComm);
                // mDataSet is new, so the table "Query" becomes Tables[0], which the rest of the
                // class reads.
                oMyDA.Fill(mDataSet, "Query");

                // ShowSummary must come first because it sets mblnHasMultiCurrencyInDS.
                ShowSummary();
                SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs only when the result mixes currencies. It groups rows by currency_id, takes the
        /// code, symbol and rate text from each group's first row, and sums payment_new per group.
        /// Rows of currency A at 100 and 50 plus one row of B at 20 give two entries, 150 and 20,
        /// in the order the groups first appear.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (!mblnHasMultiCurrencyInDS) { return; }

                var grpSummary = from r in mDataSet.Tables[0].Rows.Cast<DataRow>()
                             group r by r["currency_id"];

                foreach (var group in grpSummary)
                {
                    string strKey = group.Key.ToString();
                    string strCurrencyCode = group.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = group.First()["currency_symbol_new"].ToString();
                    string strER = group.First()["ex_rate_new"].ToString();

                    decimal dbSummary = group.Sum(r => Convert.ToDecimal(r["payment_new"]));

                    mlstSummaryByCurrency.Add(new PaymentSummaryModel {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalPayment = gFun.Thousands(dbSummary, gVar.SysPara.AmountDP),
                        ExchangeRate = strER
                    });
                }

                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums payment_new over all rows into the paid total. Only when currencies are mixed is
        /// each amount multiplied by its ex_rate, rounded to ExchangeRateDP. Each term is rounded
        /// to AmountDP. Mixed rows of 100 at rate 7.8 and 50 at rate 1 give 780 + 50 = 830, shown
        /// with moCurrency's symbol.
        /// </summary>
        private void ShowSummary()
        {
            int c;
            decimal dbER, dbAmount, dbTotal;
            dbTotal = 0;

            try
            {
                string strSymbol, strCode;

                // Currency detection depends on EnableMCurrencySales; when it is off, the primary
                // currency is used and amounts are added as they are.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strSymbol = moCurrency.CurrencySymbol;
                    strCode = moCurrency.CurrencyCode;
                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    strSymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCode = gVar.PrimaryCurrency.CurrencyCode;
                    mblnHasMultiCurrencyInDS = false;
                }

                for (c = 0; c < mDataSet.Tables[0].Rows.Count; c++)
                {
                    // ex_rate is read only when multi-currency purchase is on; otherwise the rate
                    // is 1.
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        dbER = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[c]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                    }
                    else
                    {
                        dbER = decimal.One;
                    }

                    dbAmount = decimal.Parse(mDataSet.Tables[0].Rows[c]["payment_new"].ToString());

                    if (mblnHasMultiCurrencyInDS)
                    {
                        dbAmount = dbAmount * dbER;
                    }

                    dbTotal += gFun.MyRound(dbAmount, gVar.SysPara.AmountDP);
                }

                txtCurrencyCodeTotal.Text = strCode;
                txtTotalPaid.Text =
                    strSymbol + gFun.Thousands(dbTotal, gVar.SysPara.AmountDP);

                // The balance-due panel is shown only while a supplier is selected, and
                // GetTotalDue is then asked for that supplier's due amount.
                SetVisibleBalanceDue();

                if (cboSupplier.SelectedValue != null)
                {
                    txtBalanceDue.Text =
                        strSymbol +
                        CSClass.GetTotalDue(cboSupplier.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetVisibleBalanceDue()
        {
            if (cboSupplier.SelectedValue == null)
            {
                spBalanceDue.Visibility = Visibility.Collapsed;
            }
            else
            {
                spBalanceDue.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Resets only the keyword and both dates; the combos keep their values and no query runs
        /// until Search is pressed.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row header is the absolute record number. With 50 rows per page on page 3, the first
            // row shows 0 + 1 + 2 × 50 = 101.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// The voucher id comes from the image's Tag. grd is disabled while the tab opens and
        /// re-enabled in finally.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strID = (sender as Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, MyClass.gConst.OP_TYPE_VIEW, strID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the view handler but opens the voucher in edit mode.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strID = (sender as Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, MyClass.gConst.OP_TYPE_EDIT, strID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reads the source document type and id, plus the voucher number for the confirmation
        /// text, before asking the user. If the row is not found, the type and id stay -1 and the
        /// number stays empty.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intFromDocType = -1;
            int intFromDocID = -1;
            string strID;
            string strCheckNo = "";
            MySqlDataReader oMyDR = null;

            try
            {
                strID = (sender as Image).Tag.ToString();                

                MySqlCommand oMyComm = new MySqlCommand("select from_doc_type,from_doc_id,voucher_no from payment_bill where payment_id=@payment_id", MysqlClass.Connection);
                oMyComm.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                oMyComm.Parameters.AddWithValue("@payment_id", strID);
                oMyDR = oMyComm.ExecuteReader();
                if (oMyDR.Read())
                {
                    intFromDocType = int.Parse(oMyDR["from_doc_type"].ToString());
                    intFromDocID = int.Parse(oMyDR["from_doc_id"].ToString());
                    strCheckNo = oMyDR["voucher_no"].ToString();
                }

                // Closed before the delete runs, because MySQL allows only one open reader per
                // connection.
                oMyDR.Close();

                if (MessageBox.Show(
                    gFun.ReadTextFromLanguage("30042") + "\n"
                    + gFun.ReadTextFromLanguage("10405")
                    + strCheckNo, gFun.ReadTextFromLanguage("30021"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (DeleteClass.DeleteMakePayment(strID, intFromDocType, intFromDocID))
                    {
                        // After a successful delete, the refresh flags ask the related screens to
                        // reload, and this list is queried again.
                        gVar.NeedRefreshReceiveItemsQuery = true;
                        gVar.NeedRefreshPaymentReceiveItems = true;
                        gVar.NeedRefreshPOQuery = true;
                        gVar.NeedRefreshData_SupplierDue = true;
                        gVar.NeedRefreshStatement_SupplierStatement = true;

                        RefreshGrid();

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader when an exception left it open.
                if (oMyDR != null)
                {
                    if (oMyDR.IsClosed == false) { oMyDR.Close(); }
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
            // Uses the page count from the last ShowCurPage; ShowCurPage clamps it to at least 1.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 this does nothing; a value below 1 is reset without redrawing.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page it clamps to mintTotalPage and does not redraw.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, MyClass.gConst.OP_TYPE_ADD, null);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the Search button.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Admins may always modify. Other users need MakePaymentEdit, plus either EditOtherVoucher
        /// or being the voucher's creator; this is the same rule ShowCurPage uses for
        /// has_right_edit. Any exception is shown and the method returns false.
        /// </summary>
        private Boolean HasRightModifyVoucher(string strID, Boolean blnShowMsg = true)
        {
            Boolean blnHasRight = false;

            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else if (gVar.gUser.MakePaymentEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else
                    {
                        // Holds the voucher's created_by, read from the database; only this branch
                        // needs it.
                        int intModifyBy = Int32.Parse(MysqlClass.GetOneFieldValue(
                            "select created_by from payment_bill where payment_id=" + strID));

                        if (intModifyBy != gVar.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                            }
                            blnHasRight = false;
                        }
                        else
                        {
                            blnHasRight = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        /// <summary>
        /// Opens the selected voucher for editing when the user may modify it, checked without a
        /// message, and for viewing otherwise.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.mstrRowID == null) { return; }
                grd.IsEnabled = false;

                MainWindow mtWnd =(MainWindow)Window.GetWindow(this);

                if (this.HasRightModifyVoucher(this.mstrRowID,false))
                {
                    mtWnd.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, MyClass.gConst.OP_TYPE_EDIT, this.mstrRowID);
                }
                else
                {
                    mtWnd.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, MyClass.gConst.OP_TYPE_VIEW, this.mstrRowID);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Another screen set this flag to mark the list as stale, so the search runs again
                // when the control is shown.
                if (gVar.NeedRefreshMakePaymentQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (System.Exception ex)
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
                    DataRowView oDataRowView = (DataRowView)grd.SelectedItem;
                    // Keeps the payment_id of the selected row for the double-click handler.
                    this.mstrRowID = oDataRowView.Row["payment_id"].ToString();
                }
                else
                {
                    this.mstrRowID = null;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through sysFun.
            sysFun.CopyGridCell(e, grd);
        }

        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Opens the drop-down as soon as the user types, so the filtered suppliers are
            // visible.
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the first load has produced mDataSet.
            if (mDataSet == null) { return; }

            // Changing the size restarts at page 1 and saves the size for this user. Only the
            // display is cut again; no new query runs.
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Cuts one page out of mDataSet.Tables[0] and binds it to grd. It also refreshes the
        /// record count, the page label and the navigation buttons.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intFrom, intTo, intPageSize, i;
                DataTable oDataTable = new DataTable();

                // Falls back to DEFAULT_PAGE_SIZE when no size is selected.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                mintPageSize = intPageSize;

                int intTotalRecords = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                // The page count rounds up and is at least 1. For example, 120 records at 50 per
                // page give 2 full pages, and the remainder of 20 adds a third. Zero records still
                // give 1 page.
                mintTotalPage = intTotalRecords / intPageSize;

                if (intTotalRecords % intPageSize > 0) { mintTotalPage++; }
                if (mintTotalPage <= 0) { mintTotalPage = 1; }

                // Out-of-range page numbers are clamped before the slice is taken.
                if (intCurPage < 1) { intCurPage = 1; }
                else if (intCurPage > mintTotalPage) { intCurPage = mintTotalPage; }
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Buttons are hidden on a single page; first and previous are hidden on page 1;
                // next and last are hidden on the final page.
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

                // Clone copies only the schema, so the page table starts empty with the same
                // columns.
                oDataTable = mDataSet.Tables[0].Clone();

                // On page 3 of 120 records at 50 per page, intFrom is 100 and intTo is 149, which
                // is clipped to 119.
                intFrom = intPageSize * (intCurPage - 1);
                if (intFrom < 0) { intFrom = 0; }
                // intTo is the inclusive last index, clipped to intTotalRecords - 1. With no rows,
                // intTo becomes -1 and the loop below does not run.
                intTo = intFrom + intPageSize - 1;
                if (intTo > intTotalRecords - 1) { intTo = intTotalRecords - 1; }

                for (i = intFrom; i <= intTo; i++)
                {
                    oDataTable.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                //for update/delete
                for (int r = 0; r < oDataTable.Rows.Count; r++)
                {
                    int intHasModifyButton = 0;
                    int intHasDeleteButton = 0;
                    var intCreateBy = int.Parse(oDataTable.Rows[r]["created_by"].ToString());

                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasModifyButton = 1;
                        intHasDeleteButton = 1;
                    }
                    else if (intCreateBy == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.MakePaymentEdit == 1)
                        {
                            intHasModifyButton = 1;
                        }

                        if (gVar.gUser.MakePaymentDelete == 1)
                        {
                            intHasDeleteButton = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.MakePaymentEdit == 1)
                        {
                            intHasModifyButton = 1;
                        }

                        if (gVar.gUser.MakePaymentDelete == 1)
                        {
                            intHasDeleteButton = 1;
                        }
                    }

                    oDataTable.Rows[r]["has_right_edit"] = intHasModifyButton;
                    oDataTable.Rows[r]["has_right_delete"] = intHasDeleteButton;

                    //日期格式化
                    oDataTable.Rows[r]["voucher_date_new"] = gFun.StrToDate(oDataTable.Rows[r]["voucher_date_new"].ToString()).ToShortDateString();
                }
                // The grid binds to the table's DefaultView, which holds this page's rows.
                grd.ItemsSource = oDataTable.DefaultView;
                oDataTable.Dispose();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs whether or not the page succeeded, so a stale-list flag never triggers a
                // second search on the next load.
                gVar.NeedRefreshMakePaymentQuery = false;
            }
        }
    }
}
