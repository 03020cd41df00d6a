/*
 * Lists sales invoices and sales returns for the current owner. The list can be filtered by date
 * range, document type, salesperson, payment and delivery status, customer and keywords, and it
 * pages on the client with optional totals. A search runs RefreshGrid then LoadDataFromDB, which
 * builds one MySQL query from the enabled system settings and the filter controls, fills mDataSet,
 * and runs ShowSummary and then SummaryByCurrency. ShowCurPage then copies one page of rows to the
 * grid. mDataSet is the single store shared by paging, the summaries, row removal after a delete
 * and the Excel export, and only a new search reloads it.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Threading;
using seltalor.Model;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for InvoiceList.xaml
    /// </summary>
    public partial class InvoiceList : UserControl
    {
        /// <summary>
        /// Positions of grid columns as declared in the XAML. Permission shows or hides columns by
        /// these indexes, so inserting, removing or reordering a column in the XAML needs these
        /// numbers updated or the wrong column is toggled. INDEX_CUSTOM_FIELD1 is the starting
        /// index handed to sysFun.SetCustomFiledVisibleOnGrid.
        /// </summary>
        const int INDEX_DELIVERY_STATUS = 3;
        const int INDEX_CUSTOMER_PO_NO = 6;
        const int INDEX_PAYMENT_TERMS = 7;
        const int INDEX_DELIVERY_WAY = 8;
        const int INDEX_CURRENCY = 11;
        const int INDEX_EX_RATE = 12;
        const int INDEX_SUBTOTAL = 13;
        const int INDEX_TAX_RATE = 14;
        const int INDEX_TAX = 15;
        const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 16;
        const int INDEX_SHIPPING = 17;
        const int INDEX_OTHER_FEES = 18;
        const int INDEX_ADJUSTMENT = 19;
        const int INDEX_CUSTOM_FIELD1 = 23;
        const int INDEX_ROUTE = 28;
        const int INDEX_DELIVERY_DATE = 29;

        /// <summary>
        /// Compared against the selected value of cboDocType when filtering, and passed to
        /// MainWindow.OpenTab as the tab type. 10 stands for sales and 11 for sales returns; any
        /// other doc-type selection adds no is_return filter.
        /// </summary>
        const int DOC_TYPE_SALES = 10;
        const int DOC_TYPE_SALES_RETURN = 11;


        /// <summary>
        /// Holds the complete result of the last search in its first table. Paging, ShowSummary,
        /// SummaryByCurrency, RemoveData and export all read it, and ShowCurPage writes per-row
        /// permission flags and formatted dates back into it.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// mintCurPage is 1-based and ShowCurPage clamps it. mintTotalPage is recomputed there from
        /// the row count and page size, so it is only valid after ShowCurPage has run.
        /// </summary>
        private int mintCurPage = 1;
        private int mintTotalPage;
        /// <summary>
        /// Rows per page. InitCtrls replaces this default with the size saved for this screen and
        /// user, and cboPageSize_SelectionChanged keeps it in step with the combo box.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Stays true until uc_Loaded runs once. While it is true, cboPageSize_SelectionChanged
        /// ignores changes, so the selection made in InitCtrls neither triggers paging nor rewrites
        /// the saved size.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Id of the invoice in the selected grid row, or null when nothing is selected.
        /// grd_SelectionChanged sets it and grd_MouseDoubleClick opens that invoice.
        /// </summary>
        private string mstrSBID;
        /// <summary>
        /// Last key event from the customer combo box. cboCustomer_PreviewMouseLeftButtonDown
        /// replays it so the filtered list is rebuilt when the drop-down opens.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer;
        /// <summary>
        /// Delegate with the shape of DependencyObject.SetValue, so ShowProgressBar can send a
        /// change of the progress bar value through the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(
        System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so every instance shares it. InitCtrls binds it to this instance's
        /// progressBar.SetValue, and ShowProgressBar must not run before that.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;


        /// <summary>
        /// Customer list behind cboCustomer, filled by LoadCustomers from the shared customer cache
        /// and searched as the user types.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Currency the summary totals are expressed in. ShowSummary sets it, and export receives
        /// it so the exported totals carry the same currency.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// True when the last result mixes currencies, as CurrencyClass reports during ShowSummary.
        /// It makes ShowSummary convert each row by its exchange rate, and it gates
        /// SummaryByCurrency and the per-currency part of export.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS;


        /// <summary>
        /// One entry per currency in the last result, built by SummaryByCurrency. It is cleared in
        /// InitCtrls and at the start of every LoadDataFromDB because SummaryByCurrency only
        /// appends to it.
        /// </summary>
        private List<seltalor.Model.SalesSummaryModel> mlstSummaryByCurrency = new List<seltalor.Model.SalesSummaryModel>();


        public InvoiceList()
        {
            try
            {

                // InitializeComponent has to run first because InitCtrls and Permission read and
                // change the named controls.
                InitializeComponent();
                MysqlClass.CloseCnn(false);
                // Clearing the flag means uc_Loaded does not search on first display. The grid
                // stays empty until the user searches, another screen raises the flag, or
                // ReceiveData is called.
                gVar.NeedRefreshInvoiceList = false;
                InitCtrls();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Context-menu command that rebuilds the customer combo list, passing true for both the
        /// wait cursor and the reload flag.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        /// <summary>
        /// Applies user rights and system settings to the screen. Each enabled feature shows its
        /// grid column, and its total panel where one exists; each disabled feature collapses them.
        /// Only the constructor calls it, so changed rights or settings take effect only when a new
        /// instance is built.
        /// </summary>
        private void Permission()
        {
            try
            {
                // Adding is allowed for admins or for users with the SbAdd right.
                if (gVar.gUser.SbAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = Visibility.Collapsed;
                }

                // Same test as CanViewSummary. Without this right the totals panel is hidden and
                // ShowSummary also returns early.
                if (gVar.gUser.SbViewSummary == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSummary.Visibility = Visibility.Visible;
                }
                else
                {
                    spSummary.Visibility = Visibility.Collapsed;
                }

                // The exchange-rate column is shown only when sales may be in other currencies.
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                }

                // The delivery-status filter and its column go together. LoadDataFromDB likewise
                // filters on cboDeliveryStatus only when this setting is on.
                if (gVar.SysPara.EnabledDeliveryStatus == true)
                {
                    cboDeliveryStatus.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_DELIVERY_STATUS].Visibility = Visibility.Visible;
                }
                else
                {
                    cboDeliveryStatus.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_DELIVERY_STATUS].Visibility = Visibility.Collapsed;
                }

                //先隐藏 sales tax的栏位，之后如果确认有一个栏位可参与计算sales tax 时，才根据sysPara.EnabledSalesTax进行显示
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                spTotalTax.Visibility = Visibility.Collapsed;
                // With sales tax on, the tax column and total are shown. If tax-included prices
                // are enabled and prices include tax, the plain subtotal is hidden and the
                // tax-inclusive subtotal is shown. If tax-included prices are enabled but
                // exclusive, the tax rate stays hidden and the subtotal keeps its XAML visibility.
                // If tax-included prices are off, subtotal and tax rate are shown. With sales tax
                // off, only the reset above applies.
                if (gVar.SysPara.EnabledSalesTax == true)
                {
                    grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    spTotalTax.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledSalesTaxedPrice == true)
                    {
                        if (gVar.SysPara.IsSalesPriceTaxInclusive == true)
                        {
                            grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Collapsed;
                            grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[INDEX_SUBTOTAL].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                    }
                }

                // Customer PO number, payment terms, delivery way, shipping, other fees and
                // adjustment each follow their own setting. LoadDataFromDB selects the first four
                // of these columns only under the same settings.
                if (gVar.SysPara.EnabledCustomerPONo == true)
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledPaymentTerms == true)
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledDeliveryWay == true)
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledShippingInSales == true)
                {
                    spTotalShipping.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
                }
                else
                {
                    spTotalShipping.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledOtherFeesSales == true)
                {
                    grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Visible;
                    spOtherFees.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Collapsed;
                    spOtherFees.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledAdjustment == true)
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
                    spTotalAdjustment.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
                    spTotalAdjustment.Visibility = Visibility.Collapsed;
                }

                // Picking adds the route and delivery-date columns. LoadDataFromDB selects
                // route_note and delivery_date_new only under this setting, and ShowCurPage
                // reformats delivery_date_new only then.
                if (gVar.SysPara.EnabledPicking == true)
                {
                    grd.Columns[INDEX_ROUTE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_DELIVERY_DATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_ROUTE].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_DELIVERY_DATE].Visibility = Visibility.Collapsed;
                }

                // Custom-field column visibility is handed to sysFun, starting from the first
                // custom-field column index.
                sysFun.SetCustomFiledVisibleOnGrid(gConst.MSG_ID_SB, grd, INDEX_CUSTOM_FIELD1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the filter controls and resets the summary state. It is called once from the
        /// constructor, before Permission.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // Only asks sysFun whether the customer combo needs reloading when no reload is
                // already pending, so a pending request is never cleared here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }
                // Salesperson filter with a blank row, so the filter can be left empty.
                // LoadDataFromDB adds sales_id only when a value is selected.
                EmployeeClass.cboLoadEmployee(cboSales, -1, null,
                    true, //blnLoadDefaultEmployeeName
                    true, //blnLoadInactive
                    true, //blnAddBlankRow
                    true,//blnLoadForSales
                    false, //blnLoadForPurchase
                    false, //blnLoadForCommission
                    false //blnLoadForSalesRegion
                    );
                // The start date defaults to the first day of the month six months back. On the
                // 15th of a month, AddMonths(-6) lands on the 15th six months earlier, and
                // AddDays(1 - 15) moves back 14 days to the 1st.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);
                // Page sizes come from sysFun, preselecting the size saved for this screen and
                // user, or "20" if none is saved. mintPageSize is then taken from that selection.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVOICE_LIST, "PAGE_SIZE", "20"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                // Must be assigned before the ShowProgressBar call just below, which invokes this
                // delegate.
                mDelegateProgressBar =
       new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Collapsed;
                ShowProgressBar(0);
                sysFun.LoadSBVoucherType(cboDocType);
                sysFun.cboLoadSalesPaymentStatus(cboPaymentStatus);
                // No per-currency summary is shown until a search builds one.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 有权限看到统计时
        /// </summary>
        /// <returns></returns>
        private bool CanViewSummary()
        {
            // Admins always pass; other users need the SbViewSummary right. Permission uses the
            // same rule to show the totals panel.
            if (gVar.gUser.SbViewSummary == 1 || gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 按币种统计，前提是已经执行过ShowSummary，因为在ShowSummary时已经根据已转的统一币种做好了统计
        /// </summary>   
        private void SummaryByCurrency()
        {

            try
            {
                // Nothing needs splitting when the result has a single currency.
                // mblnHasMultiCurrencyInDS comes from ShowSummary, so ShowSummary must have run on
                // the same data first.
                if (CanViewSummary() == false || mblnHasMultiCurrencyInDS == false)
                {
                    return;
                }

                // Groups result rows by currency_id. Code and symbol come from the joined currency
                // row, so they agree within a group; the exchange-rate text is taken from the
                // first row only, even if invoices in the group were saved with different rates.
                // Sales and return totals sum total_amount_after_discount_new, split on is_return
                // 0 or 1, in the group's own currency with no conversion.
                var moSummaryQuery = from DataRow dr in mDataSet.Tables[0].Rows
                                     group dr by new { mCurrencyId = dr["currency_id"] } into currencyGroup
                                     select new
                                     {
                                         CurrencyId = currencyGroup.Key.mCurrencyId,
                                         CurrencyCodeNew = currencyGroup.First()["currency_code_new"].ToString(),
                                         CurrencySymbol = currencyGroup.First()["currency_symbol_new"].ToString(),
                                         ExRateNew = currencyGroup.First()["ex_rate_new"].ToString(),
                                         TotalSalesAmount = currencyGroup.Where(r => Convert.ToInt32(r["is_return"]) == 0).Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"])),
                                         TotalReturnAmount = currencyGroup.Where(r => Convert.ToInt32(r["is_return"]) == 1).Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"])),
                                     };

                foreach (var moSummary in moSummaryQuery)
                {
                    decimal decTotalSalesAmount = moSummary.TotalSalesAmount;
                    decimal decTotalReturnAmount = moSummary.TotalReturnAmount;
                    // The total adds the return sum to the sales sum as stored, so the sign of
                    // return amounts carries through. For example, sales of 1,000.00 with returns
                    // stored as -200.00 give 800.00.
                    decimal decTotalAmount = decTotalSalesAmount + decTotalReturnAmount;

                    // Values are turned into text here with the amount decimal places, so the list
                    // is ready for display and export but not for further arithmetic.
                    mlstSummaryByCurrency.Add(new SalesSummaryModel()
                    {
                        CurrencySymbol = moSummary.CurrencySymbol,
                        CurrencyCode = moSummary.CurrencyCodeNew,
                        TotalSalesAmount = gFun.Thousands(decTotalSalesAmount, gVar.SysPara.AmountDP),
                        TotalReturnAmount = gFun.Thousands(decTotalReturnAmount, gVar.SysPara.AmountDP),
                        TotalAmount = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP),
                        ExchangeRate = moSummary.ExRateNew
                    });
                }


                // The list is bound and the panel shown only after the list is complete.
                // LoadDataFromDB unbinds and hides it again at the start of the next search.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the progress bar value through the Dispatcher at Background priority. Invoke is
        /// synchronous, and the low priority lets queued higher-priority work such as layout and
        /// rendering run first, so the bar can repaint while long work runs on the UI thread.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar,
                System.Windows.Threading.DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, dblProgress });
        }

        /// <summary>
        /// Showing the bar also resets it to zero so a new run does not start from the last value.
        /// Hiding it leaves the value unchanged.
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

        /// <summary>
        /// Full reload used by Search, uc_Loaded and ReceiveData. It always returns to page 1,
        /// queries, shows the page and clears NeedRefreshInvoiceList. LoadDataFromDB catches its
        /// own errors, so the flag is cleared even after a failed query; the finally block restores
        /// the cursor and the Search button.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnSearch.IsEnabled = false;
                mintCurPage = 1;
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);
                gVar.NeedRefreshInvoiceList = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSearch.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds and runs the search query. The SELECT list, the joins and the WHERE clause grow
        /// from system settings and filter controls. A column chosen under a setting needs its join
        /// under the same setting; for example, payment_terms_note needs the payment_terms join.
        /// Amounts come back as text formatted by MySQL FORMAT, which ShowSummary parses back into
        /// decimals. Errors are shown in a message box and not rethrown.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            try
            {
                // The old per-currency results are dropped first so that a failed or
                // single-currency search does not leave the previous breakdown on screen.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                // DataSet.Clear empties the rows of every table but keeps the tables and columns.
                // Fill below therefore adds into the existing "data" table, which stays Tables[0].
                // Columns that appear only under a newly enabled setting are added by the adapter.
                mDataSet.Clear();
                string strSql;

                string strCSIDList = ""; //客户ID字段列表
                string strQueryCondition;
                string strSqlContinue;
                string strLimit;

                // Keywords are trimmed and lower-cased. When there are keywords, sysFun returns a
                // comma-separated list of ids of customers whose contact details match, used later
                // in an IN clause.
                string strKeyWords = txtKeywords.Text.Trim().ToLower();
                if (strKeyWords.Length > 0)
                {
                    strCSIDList = sysFun.GetAllCustomerIDByContactInfo(strKeyWords);
                }

                // DISTINCT is needed because the stock_io and goods joins below produce one row
                // per stock line of an invoice. Only invoice-level columns are selected, so the
                // identical duplicates collapse back to one row per invoice. doc_type gives the
                // sales-return or sales label from is_return.
                strSql = "select distinct sb.sbid,sb.created_by,sb.voucher_no,sb.invoice_no,sb.voucher_date,sb.is_return "
                + " ,DATE_FORMAT(sb.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new "
                + " ,DATE_FORMAT(sb.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new "
                + " ,DATE_FORMAT(sb.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new "
                + " ,(case when sb.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_SR)) + " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_SB)) + " end ) as doc_type";

                if (gVar.SysPara.EnabledSbCustomFileds == true)
                {
                    strSql += ",sb.custom_field1,sb.custom_field2,sb.custom_field3,sb.custom_field4,sb.custom_field5";
                }

                // With this setting, the number shown is the voucher number for returns and the
                // invoice number for sales; otherwise it is always the voucher number.
                if (gVar.gblnIsInstalledInternationalSW == true)
                {
                    strSql += " ,(case when sb.is_return=1 then sb.voucher_no  else sb.invoice_no  end ) as doc_no "; //单据编号
                }
                else
                {
                    strSql += ",sb.voucher_no as doc_no ";
                }


                // Reserved retail and wholesale customers show a language text instead of their
                // stored name; every other customer shows cs_name.
                strSql = strSql + " ,(case when customer_supplier.is_reserved=" + gConst.RESERVED_CUSTOMER_RETAIL.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) + " when customer_supplier.is_reserved=" + gConst.RESERVED_CUSTOMER_WHOLESALE.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) + " else customer_supplier.cs_name end) as customer_name "
                + " ,customer_supplier.cs_code";

                // so_no comes from the so_sum derived table joined further down.
                strSql += " ,so_sum.so_no"; //关联的SO 编号，可能多个SO单一起出库


                // Quantity and subtotal are formatted by MySQL FORMAT with the configured decimal
                // places and locale. With two decimals and a comma-grouping locale, 1234.5 arrives
                // as 1,234.50, and ShowSummary has to parse total_qty_new back into a number.
                strSql = strSql + " ,sales.fullname as sales_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name "
        + " ,FORMAT(sb.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new " //出货数量
        + " ,FORMAT(sb.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new";



                if (gVar.SysPara.EnabledCustomerPONo == true)
                {
                    strSql += ",sb.customer_po_no";
                }
                if (gVar.SysPara.EnabledPaymentTerms == true)
                {
                    strSql += ",payment_terms.note as payment_terms_note";
                }

                if (gVar.SysPara.EnabledShippingInSales == true)
                {
                    strSql = strSql + " ,FORMAT(sb.shipping," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as shipping_new";
                }

                if (gVar.SysPara.EnabledDeliveryWay == true)
                {
                    strSql += " ,delivery_way.note as delivery_way_note";
                }

                if (gVar.SysPara.EnabledDeliveryStatus == true)
                {
                    strSql += " ,delivery_status.note as delivery_status_note";
                }
                // With picking enabled, the not-picked and picked statuses get their own labels
                // and the fallback label is the picked text. Without picking, the fallback is a
                // different text. Overpaid, paid and partially paid use the same labels in both
                // cases.
                if (gVar.SysPara.EnabledPicking == true)
                {
                    strSql += ",route.note as route_note,DATE_FORMAT(sb.delivery_date,'%Y-%m-%d') as delivery_date_new";

                    strSql = strSql + ",(case when sb.status_id = " + gConst.STATUS_NOT_PICK.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10968"))
                    + " when sb.status_id=" + gConst.STATUS_PICKED.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10969")) + " when sb.status_id = " + gConst.STATUS_OVERPAYMENT.ToString() + "  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11274")) + " when sb.status_id=" + gConst.STATUS_PAID.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11273")) + " when sb.status_id=" + gConst.STATUS_PARTIALLY_PAID.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11272")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10969")) + "  end) as status_new";
                }
                else
                {
                    strSql = strSql + ",(case when sb.status_id=" + gConst.STATUS_OVERPAYMENT.ToString() + "  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11274"))
      + " when sb.status_id=" + gConst.STATUS_PAID.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11273")) + " when sb.status_id=" + gConst.STATUS_PARTIALLY_PAID.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11272")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("11271")) + "  end) as status_new";
                }

                // status_color names a color for each status: Green for paid and overpaid, Blue
                // for partially paid, Black for anything else.
                strSql = strSql + ",(case when sb.status_id=" + gConst.STATUS_OVERPAYMENT.ToString() + "  then 'Green'"
       + " when sb.status_id=" + gConst.STATUS_PAID.ToString() + " then  'Green' " + " when sb.status_id=" + gConst.STATUS_PARTIALLY_PAID.ToString() + " then 'Blue' " + " else 'Black' " + " end) as status_color";

                if (gVar.SysPara.EnabledSalesTax == true)
                {
                    strSql = strSql + ",CONCAT(FORMAT(sb.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_note,FORMAT(sb.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";
                }

                if (gVar.SysPara.EnabledSalesTaxedPrice == true)
                {
                    strSql = strSql + " ,FORMAT(sb.taxed_subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new";
                }



                // total_amount_after_discount_new, adjustment_new and other_fees_new are always
                // selected, whatever the settings. ShowSummary reads adjustment and other fees
                // only under their settings, but it always reads the after-discount total, and so
                // does SummaryByCurrency.
                strSql = strSql + ",FORMAT(sb.total_amount_after_discount, " + gVar.SysPara.AmountDP.ToString() + ", " + gFun.GetMySQLLocale() + ") as total_amount_after_discount_new";

                strSql = strSql + ",FORMAT(sb.adjustment, " + gVar.SysPara.AmountDP.ToString() + ", " + gFun.GetMySQLLocale() + ") as adjustment_new";


                // has_right_edit and has_right_delete start as 0 placeholders. ShowCurPage
                // overwrites them for each row of the page being shown.
                strSql = strSql + " ,FORMAT(sb.other_fees," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as other_fees_new "

                + " ,FORMAT(sb.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new "

                + " ,FORMAT(sb.amount_received," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_paid_new "


                  + " ,0 as has_right_edit " //先默认编辑权限
                 + " ,0 as has_right_delete "; //先默认删除权限

                // Descriptions longer than MAX_LEN_SHOW_DESC characters are cut to that many
                // characters followed by '...'. With a limit of 50, a 60-character text becomes
                // its first 50 characters plus '...'.
                strSql = strSql + ",if (char_length(sb.description)>" + gConst.MAX_LEN_SHOW_DESC.ToString() + ",Concat(SUBSTRING(sb.description, 1, " + gConst.MAX_LEN_SHOW_DESC.ToString() + "),'...'),sb.description) as desc_new ";

                // The raw currency_id and ex_rate are always selected, because ShowSummary
                // multiplies by ex_rate and SummaryByCurrency groups by currency_id.
                strSql += ",sb.currency_id,sb.ex_rate ";
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    strSql += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // ex_rate_new is empty for invoices in the primary currency. For other
                    // invoices it reads like '1 EUR = 1.10 USD', with ExchangeRateDP decimals and
                    // the primary currency code last.
                    strSql = strSql + ",if(sb.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sb.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";

                    // STRCMP is non-zero when code and symbol differ, which gives 'code symbol'
                    // such as 'EUR €'. When they are equal, only the code and a trailing space are
                    // shown.
                    strSql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Single-currency mode fills the same column names with constants of the
                    // primary currency, so later code reading these columns works in both modes.
                    // ex_rate_new is 1 here.
                    strSql = strSql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSql += ",1 as ex_rate_new ";
                    strSql = strSql + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSql = strSql + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                // Left joins keep invoices whose customer, salesperson or users are missing.
                // stock_io is matched to the sale and return stock lines of the invoice and,
                // together with goods, feeds keyword and goods-code search.
                strSql += " from sb "
        + " left join customer_supplier on customer_supplier.row_id=sb.customer_id " //公共关联表
        + " left join employee as sales on sales.row_id=sb.sales_id "
        + " left join user as prepare_person on prepare_person.user_id=sb.created_by "
        + " left join user as modify_person on modify_person.user_id=sb.modified_by "
        //批次信息与货号信息，只用于搜索，没有输出
        + " left join stock_io on stock_io.voucher_id=sb.sbid and stock_io.voucher_type_id in (" + gConst.DOC_TYPE_SB.ToString() + "," + gConst.DOC_TYPE_SR.ToString() + ") "
        + " left join goods on goods.goods_id=stock_io.goods_id ";

                //这里通过SO关联进来 
                strSql += " LEFT JOIN ("
             + "  SELECT stock_io.voucher_id AS sbid, GROUP_CONCAT(DISTINCT so.voucher_no ORDER BY so.voucher_no SEPARATOR ',') AS so_no "
             + "  FROM stock_io "
             + "  INNER JOIN so "
             + "  ON stock_io.soid = so.soid AND stock_io.voucher_type_id in (" + gConst.DOC_TYPE_SB.ToString() + "," + gConst.DOC_TYPE_SR.ToString() + ") where stock_io.soid>0";

                // The derived table so_sum gathers, for each invoice, the distinct numbers of
                // linked sales orders from stock lines with soid > 0, sorted and comma-joined, so
                // an invoice shipped from two orders shows both in one cell. The voucher-date
                // bounds are repeated inside it to limit the grouped stock lines to the range the
                // outer filter uses.
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strSql += " and stock_io.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strSql += " and stock_io.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }

                // The derived table has to be closed and aliased so_sum before the optional joins
                // that follow.
                strSql += " GROUP BY stock_io.voucher_id "
                 + "  ) AS so_sum ON so_sum.sbid = sb.sbid ";
                // Each optional join uses the same setting as the column it serves in the SELECT
                // list. The batch-number join serves only keyword search and depends on the
                // stock_io join above.
                if (gVar.SysPara.EnabledPaymentTerms == true)
                {
                    strSql += " left join payment_terms on payment_terms.row_id=sb.payment_tearms_id ";
                }
                if (gVar.SysPara.EnabledDeliveryWay == true)
                {
                    strSql += " left join delivery_way on delivery_way.row_id = sb.delivery_way_id ";
                }
                if (gVar.SysPara.EnabledDeliveryStatus == true)
                {
                    strSql += " left join delivery_status on delivery_status.row_id = sb.delivery_status_id ";
                }
                if (gVar.SysPara.EnabledPicking == true)
                {
                    strSql += " left join route on route.row_id=sb.route_id ";
                }
                if (gVar.SysPara.EnabledBatchNo == true)
                {
                    strSql += " left join goods_batch_no on goods_batch_no.batch_id = stock_io.batch_id ";
                }
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    strSql += " left join currency on sb.currency_id=currency.row_id ";
                }



                // Base conditions: only this owner's invoices, and only rows with is_valid = 1.
                // Every filter after this is appended with AND.
                strQueryCondition = "  where sb.owner_id=" + gVar.gstrOwnerID
         + " and sb.is_valid=1 ";

                // Doc type 10 keeps sales (is_return = 0) and 11 keeps returns (is_return = 1);
                // any other selected value keeps both. Int32.Parse requires the selected value to
                // be numeric.
                if (cboDocType.SelectedValue != null)
                {
                    string strDocType = cboDocType.SelectedValue.ToString();
                    if (Int32.Parse(strDocType) == DOC_TYPE_SALES)
                    {
                        strQueryCondition += " and sb.is_return=0";
                    }
                    else if (Int32.Parse(strDocType) == DOC_TYPE_SALES_RETURN)
                    {
                        strQueryCondition += " and sb.is_return=1";
                    }

                }
                if (cboSales.SelectedValue != null)
                {
                    string strSalesID = cboSales.SelectedValue.ToString();
                    strQueryCondition = strQueryCondition + " and sb.sales_id=" + strSalesID;
                }

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strQueryCondition = strQueryCondition + " and sb.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strQueryCondition = strQueryCondition + " and sb.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }
                // Choosing Paid also includes overpaid invoices. Any other status matches
                // status_id exactly.
                if (cboPaymentStatus.SelectedValue != null)
                {
                    string strPaymentStatus = cboPaymentStatus.SelectedValue.ToString();
                    if (Int32.Parse(strPaymentStatus) == gConst.STATUS_PAID)
                    {
                        strQueryCondition = strQueryCondition + " and sb.status_id in (" + gConst.STATUS_PAID.ToString() + "," + gConst.STATUS_OVERPAYMENT.ToString() + ")";

                    }
                    else
                    {
                        strQueryCondition = strQueryCondition + " and sb.status_id=" + cboPaymentStatus.SelectedValue.ToString();
                    }
                }

                // The delivery-status filter is ignored when the feature is off, even if the combo
                // box still holds a selection.
                if (gVar.SysPara.EnabledDeliveryStatus == true && cboDeliveryStatus.SelectedValue != null)
                {
                    strQueryCondition = strQueryCondition + " and sb.delivery_status_id=" + cboDeliveryStatus.SelectedValue.ToString();
                }
                // The customer filter needs both a selected value and non-empty text, so clearing
                // the text removes the filter even if SelectedValue has not been reset.
                if (cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0)
                {
                    strQueryCondition = strQueryCondition + " and sb.customer_id=" + cboCustomer.SelectedValue.ToString();
                }
                // All keyword matches are OR-ed inside one pair of parentheses, opened here and
                // closed after the last optional field. The group as a whole is then AND-ed with
                // the other filters, so each optional match below must stay inside it. A keyword
                // matching any one field, such as the goods name on one stock line, keeps the
                // whole invoice.
                if (strKeyWords.Length > 0)
                {
                    strQueryCondition = strQueryCondition + " and (sb.voucher_no like " + gFun.SqlLike(strKeyWords)
          + " or sb.invoice_no like " + gFun.SqlLike(strKeyWords)
          + " or sb.description like " + gFun.SqlLike(strKeyWords)
          + " or so_sum.so_no like " + gFun.SqlLike(strKeyWords)
          + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeyWords)
          + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeyWords)
          + " or goods.goods_name like " + gFun.SqlLike(strKeyWords)
          + " or goods.goods_code like " + gFun.SqlLike(strKeyWords)
          + " or stock_io.remark like " + gFun.SqlLike(strKeyWords);

                    // Customers found through their contact details are matched by id.
                    if (strCSIDList.Length > 0)
                    {
                        strQueryCondition += " or sb.customer_id in (" + strCSIDList + ")";
                    }



                    if (gVar.SysPara.EnabledBarcode == true)
                    {
                        strQueryCondition = strQueryCondition + " or goods.barcode like " + gFun.SqlLike(strKeyWords);
                    }

                    if (gVar.SysPara.EnabledSbCustomFileds == true)
                    {
                        if (gVar.SysPara.EnabledSbCustomFiled1 == true) strQueryCondition += " or sb.custom_field1 like " + gFun.SqlLike(strKeyWords);
                        if (gVar.SysPara.EnabledSbCustomFiled2 == true) strQueryCondition += " or sb.custom_field2 like " + gFun.SqlLike(strKeyWords);
                        if (gVar.SysPara.EnabledSbCustomFiled3 == true) strQueryCondition += " or sb.custom_field3 like " + gFun.SqlLike(strKeyWords);
                        if (gVar.SysPara.EnabledSbCustomFiled4 == true) strQueryCondition += " or sb.custom_field4 like " + gFun.SqlLike(strKeyWords);
                        if (gVar.SysPara.EnabledSbCustomFiled5 == true) strQueryCondition += " or sb.custom_field5 like " + gFun.SqlLike(strKeyWords);

                    }

                    // When the keyword parses as a GS1 DataBar string, its GTIN is also matched
                    // against goods barcodes.
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite == true)
                    {
                        GS1Class moGS1 = sysFun.ParseGS1(strKeyWords);
                        if (moGS1 != null)
                        {
                            strQueryCondition = strQueryCondition + " or goods.barcode like " + gFun.SqlLike(moGS1.GTIN);
                        }
                    }

                    if (gVar.SysPara.EnabledModel == true)
                    {
                        strQueryCondition = strQueryCondition + " or goods.model like " + gFun.SqlLike(strKeyWords);
                    }

                    if (gVar.SysPara.EnabledSpec == true)
                    {
                        strQueryCondition = strQueryCondition + " or goods.spec like " + gFun.SqlLike(strKeyWords);
                    }

                    if (gVar.SysPara.EnabledCustomerPONo == true)
                    {
                        strQueryCondition = strQueryCondition + " or sb.customer_po_no like " + gFun.SqlLike(strKeyWords);
                    }

                    if (gVar.SysPara.EnabledBatchNo == true)
                    {
                        strQueryCondition = strQueryCondition + " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeyWords);
                    }
                    strQueryCondition += ")";

                }

                // Goods-code search is outside the keyword group and AND-ed, so both must match
                // when both boxes are filled.
                string strGoodsCodeKeyWords = txtKeywordsGoodsCode.Text.Trim().ToLower();
                if (strGoodsCodeKeyWords.Length > 0)
                {
                    strQueryCondition = strQueryCondition + " and goods.goods_code like " + gFun.SqlLike(strGoodsCodeKeyWords);
                }


                // Newest voucher date first. sbid breaks ties, so rows with the same date keep a
                // fixed order across searches and pages.
                strLimit = " order by sb.voucher_date desc,sb.sbid desc ";

                strSqlContinue = strSql + strQueryCondition + strLimit;

                // Runs on the shared MysqlClass connection with the configured command timeout.
                // The adapter fills the table named "data".
                MySqlCommand oCommand = new MySqlCommand(strSqlContinue, MysqlClass.Connection);
                oCommand.CommandTimeout = gConst.TIMEOUT_CMD;

                MySqlDataAdapter myAdapter = new MySqlDataAdapter(oCommand);
                myAdapter.Fill(mDataSet, "data");

                // The count is of distinct invoice rows, not of stock lines.
                txtTotalRecords.Text = mDataSet.Tables[0].Rows.Count.ToString();

                // ShowSummary must run before SummaryByCurrency because it sets
                // mblnHasMultiCurrencyInDS and moCurrency.
                ShowSummary();
                SummaryByCurrency();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Computes the totals panel from every row of mDataSet, not only the shown page. Each
        /// row's amounts are parsed back from the formatted text columns. They are converted by the
        /// row's ex_rate when the result mixes currencies, rounded to AmountDP and added to running
        /// totals, which are finally formatted with Thousands.
        /// </summary>
        private void ShowSummary()
        {
            string strCurrencySymbol;
            string strCurrencyCodeAndSymbol;
            string strCurrencyCode;

            decimal decTotalSalesQty = 0;
            decimal decTotalReturnQty = 0;

            decimal decTotalSalesAmount = 0;
            decimal decTotalReturnAmount = 0;

            decimal decTotalTax = 0;
            decimal decTotalShipping = 0;
            decimal decTotalOtherFees = 0;
            decimal decTotalAdjustment = 0;
            decimal decTotalAmountAfterDisc = 0;
            decimal decTotalAmountReceived = 0;

            int intReturn;
            decimal decActualQty;
            decimal decExRate;
            decimal decTempTotalTax;
            decimal decTempTotalShipping;
            decimal decTempTotalotherFees;
            decimal decTempTotalAdjustment;
            decimal decTempTotalAmountAfterDisc;
            decimal decTempTotalReceived;
            // Column holding the invoice amount after discount, read for the sales, return and
            // overall totals.
            string strTotalAmountName = "total_amount_after_discount_new";


            try
            {
                // Without the summary right nothing is computed, and the panel, which Permission
                // hides, keeps its old values.
                if (CanViewSummary() == false)
                {
                    return;
                }

                // In multi-currency mode, CurrencyClass looks at the currencies present in
                // mDataSet and decides which currency the totals are shown in and whether
                // conversion is needed. Otherwise everything is in the primary currency and
                // nothing is converted.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCodeAndSymbol = moCurrency.CurrencyCodeAndSymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;

                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    mblnHasMultiCurrencyInDS = false;
                    //默认是主币种
                }

                // Every total shares one currency code and symbol.
                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtSymbolTotalSalesAmount.Text = strCurrencySymbol;
                txtSymbolTotalReturnAmount.Text = strCurrencySymbol;

                txtSymbolSubtotal.Text = strCurrencySymbol;

                txtSymbolTotalTax.Text = strCurrencySymbol;
                txtSymbolTotalShipping.Text = strCurrencySymbol;
                txtSymbolTotalOtherFees.Text = strCurrencySymbol;
                txtSymbolTotalAdjustment.Text = strCurrencySymbol;
                txtSymbolTotalAmountAfterDisc.Text = strCurrencySymbol;
                txtSymbolTotalPaid.Text = strCurrencySymbol;

                // tax_new and shipping_new exist only when their settings are on, so each optional
                // amount is read only under its setting and counts as 0 otherwise.
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    intReturn = int.Parse(mDataSet.Tables[0].Rows[i]["is_return"].ToString());
                    decActualQty = decimal.Parse(mDataSet.Tables[0].Rows[i]["total_qty_new"].ToString());
                    decExRate = decimal.Parse(mDataSet.Tables[0].Rows[i]["ex_rate"].ToString());
                    decTempTotalTax = 0;
                    decTempTotalShipping = 0;
                    decTempTotalotherFees = 0;
                    decTempTotalAdjustment = 0;
                    if (gVar.SysPara.EnabledSalesTax == true)
                    {
                        decTempTotalTax = decimal.Parse(mDataSet.Tables[0].Rows[i]["tax_new"].ToString());
                    }
                    if (gVar.SysPara.EnabledShippingInSales == true)
                    {
                        decTempTotalShipping = decimal.Parse(mDataSet.Tables[0].Rows[i]["shipping_new"].ToString());
                    }
                    if (gVar.SysPara.EnabledOtherFeesSales == true)
                    {
                        decTempTotalotherFees = decimal.Parse(mDataSet.Tables[0].Rows[i]["other_fees_new"].ToString());
                    }
                    if (gVar.SysPara.EnabledAdjustment == true)
                    {
                        decTempTotalAdjustment = decimal.Parse(mDataSet.Tables[0].Rows[i]["adjustment_new"].ToString());
                    }

                    decTempTotalAmountAfterDisc = decimal.Parse(mDataSet.Tables[0].Rows[i][strTotalAmountName].ToString());
                    decTempTotalReceived = decimal.Parse(mDataSet.Tables[0].Rows[i]["total_paid_new"].ToString());

                    // With mixed currencies, every amount is multiplied by the row's ex_rate; for
                    // example, 100.00 at a rate of 7.2 adds 720.00. Quantities are never
                    // converted.
                    if (mblnHasMultiCurrencyInDS)
                    {
                        if (gVar.SysPara.EnabledSalesTax == true)
                        {
                            decTempTotalTax = decTempTotalTax * decExRate;
                        }

                        if (gVar.SysPara.EnabledShippingInSales == true)
                        {
                            decTempTotalShipping = decTempTotalShipping * decExRate;
                        }

                        if (gVar.SysPara.EnabledOtherFeesSales == true)
                        {
                            decTempTotalotherFees = decTempTotalotherFees * decExRate;
                        }

                        if (gVar.SysPara.EnabledAdjustment == true)
                        {
                            decTempTotalAdjustment = decTempTotalAdjustment * decExRate;
                        }

                        decTempTotalAmountAfterDisc = decTempTotalAmountAfterDisc * decExRate;
                        decTempTotalReceived = decTempTotalReceived * decExRate;
                    }

                    // Rows with is_return = 1 go to the return quantity and amount; all other rows
                    // go to sales.
                    if (intReturn == 1) //退货
                    {
                        decTotalReturnQty += decActualQty;
                        decTotalReturnAmount += decTempTotalAmountAfterDisc;
                    }
                    else
                    {
                        decTotalSalesQty += decActualQty;
                        decTotalSalesAmount += decTempTotalAmountAfterDisc;
                    }



                    //单据金额相加时，应使用单据原币种计算出来的值，因此算出单据原币种对应的值后，需四舍五入
                    decTotalTax += gFun.MyRound(decTempTotalTax, gVar.SysPara.AmountDP);
                    // With AmountDP 2, two converted values of 33.333 are added as 33.33 each,
                    // giving 66.66 instead of the 66.67 that rounding the sum would give. The
                    // sales and return amounts above are summed without this rounding.
                    decTotalShipping += gFun.MyRound(decTempTotalShipping, gVar.SysPara.AmountDP);
                    decTotalOtherFees += gFun.MyRound(decTempTotalotherFees, gVar.SysPara.AmountDP);
                    decTotalAdjustment += gFun.MyRound(decTempTotalAdjustment, gVar.SysPara.AmountDP);
                    decTotalAmountAfterDisc += gFun.MyRound(decTempTotalAmountAfterDisc, gVar.SysPara.AmountDP);
                    decTotalAmountReceived += gFun.MyRound(decTempTotalReceived, gVar.SysPara.AmountDP);


                }
                txtTotalSalesQty.Text = gFun.Thousands(decTotalSalesQty, gVar.SysPara.QtyDP);
                txtTotalReturnQty.Text = gFun.Thousands(decTotalReturnQty, gVar.SysPara.QtyDP);

                // The actual quantity adds sales and return quantities as stored, so any sign on
                // return quantities carries through.
                decimal decTotalActualQty = decTotalSalesQty + decTotalReturnQty;
                txtTotalActualQty.Text = gFun.Thousands(decTotalActualQty, gVar.SysPara.QtyDP);
                txtTotalSalesAmount.Text = gFun.Thousands(decTotalSalesAmount, gVar.SysPara.AmountDP);
                txtTotalReturnAmount.Text = gFun.Thousands(decTotalReturnAmount, gVar.SysPara.AmountDP);
                txtTotalAmountAfterDisc.Text = gFun.Thousands(decTotalAmountAfterDisc, gVar.SysPara.AmountDP);
                txtTotalPaid.Text = gFun.Thousands(decTotalAmountReceived, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                txtTotalShipping.Text = gFun.Thousands(decTotalShipping, gVar.SysPara.AmountDP);
                txtTotalOtherFees.Text = gFun.Thousands(decTotalOtherFees, gVar.SysPara.AmountDP);
                txtTotalAdjustment.Text = gFun.Thousands(decTotalAdjustment, gVar.SysPara.AmountDP);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Resets only the keyword, goods code, salesperson and both dates. Document type, payment
        /// status, delivery status and customer keep their selections, and the grid is not reloaded
        /// until the next search. A cleared start date removes the lower date bound from the query.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                txtKeywordsGoodsCode.Text = "";
                cboSales.SelectedItem = null;
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers number rows across pages. On page 3 with 20 rows per page, the first row
            // shows 0 + 1 + 2 × 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //点击放大镜打开查看

                string strSBID = ((Image)sender).Tag.ToString();
                // The clicked image's Tag carries the invoice id. View mode skips the edit-right
                // check in ViewEdit.
                ViewEdit(sender, e, strSBID, gConst.OP_TYPE_VIEW);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the invoice in a main-window tab. Edit mode first requires HasRightModifyVoucher,
        /// which explains a refusal itself. The document is looked up again in the database to
        /// choose between a sales and a sales-return tab, with RETURN_FLAG as the key for returns.
        /// The grid is disabled while the tab opens and re-enabled in finally.
        /// </summary>
        private void ViewEdit(Object sender, MouseButtonEventArgs e, string strSBID, int intOPType)
        {
            try
            {
                if (intOPType == gConst.OP_TYPE_EDIT)
                {
                    if (HasRightModifyVoucher(strSBID) == false)
                    {
                        return;
                    }
                }

                grd.IsEnabled = false;

                string strKey;
                int intSBType;

                if (MysqlClass.ExistedData("select * from sb where sbid=" + strSBID + " and is_return=1 ", false))
                {
                    intSBType = DOC_TYPE_SALES_RETURN;
                    strKey = gConst.RETURN_FLAG.ToString(); //硬编码，用于标记传SalesReturn 的值 
                }
                else
                {
                    intSBType = DOC_TYPE_SALES;
                    strKey = null;
                }

                // Window.GetWindow returns the window hosting this control, and the cast requires
                // that window to be MainWindow.
                MainWindow oMainWin = (MainWindow)(Window.GetWindow(this));
                oMainWin.OpenTab(sender, e, intSBType, intOPType,
                        strSBID,
                        strKey,
                        null,//第5个参数：strExtensionID
                        null,
                        null,
                        null
                        );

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


        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSBID = ((Image)sender).Tag.ToString();
                // Edit icon; ViewEdit checks the edit right.
                ViewEdit(sender, e, strSBID, gConst.OP_TYPE_EDIT);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the first row with the given sbid from mDataSet after a delete, so the list
        /// updates without a new query. When a row was found, the record count and ShowSummary are
        /// refreshed. The per-currency list stays as the last search built it, and the caller
        /// redisplays the page.
        /// </summary>
        private void RemoveData(string strSBID)
        {
            int i = 0;
            bool blnHasFoundData = false;

            try
            {
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (mDataSet.Tables[0].Rows[i]["sbid"].ToString().Equals(strSBID))
                    {
                        blnHasFoundData = true;
                        mDataSet.Tables[0].Rows.RemoveAt(i);
                        break;
                    }
                }
                if (blnHasFoundData == true)
                {
                    txtTotalRecords.Text = mDataSet.Tables[0].Rows.Count.ToString();
                    ShowSummary();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        /// <summary>
        /// Edit rule: admins always pass. Other users need the SbEdit right plus either
        /// EditOtherVoucher or being the invoice's creator, with created_by read from the database.
        /// Only the not-the-creator refusal shows a message, and only when blnShowMsg is true;
        /// lacking SbEdit returns false silently. Any exception shows its message and returns
        /// false.
        /// </summary>
        private bool HasRightModifyVoucher(string strSBID, bool blnShowMsg = true)
        {
            bool blnIsValid = false;
            try
            {
                //管理员有所有权限
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnIsValid = true;
                }
                //或有编辑权限
                else if (gVar.gUser.SbEdit == 1)
                {
                    //或可修改其它人的单据
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnIsValid = true;
                    }
                    //或单据为自己创建
                    else if (Int32.Parse(MysqlClass.GetOneFieldValue("select created_by from sb where sbid=" + strSBID, false)) != gVar.gUser.UserID)
                    {
                        if (blnShowMsg)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                        }
                        blnIsValid = false;
                    }
                    else
                    {
                        blnIsValid = true;
                    }

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsValid;
        }

        private bool HasRightDeleteVoucher(string strSBID)
        {
            // Delete rule, checked in order: admin, then the SbDelete right, then
            // EditOtherVoucher, then ownership read from created_by. Only the ownership refusal
            // shows a message, and it always does.
            if (gVar.gUser.IsAdmin == 1) return true;
            if (gVar.gUser.SbDelete != 1) return false;
            if (gVar.gUser.EditOtherVoucher == 1) return true;
            if (Int32.Parse(MysqlClass.GetOneFieldValue("select created_by from sb where sbid=" + strSBID, false)) == gVar.gUser.UserID) return true;
            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
            return false;
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            string strRefDocNoList;
            string strSBID;
            // Defaults used when the invoice row is not found: sale type, and no number, date or
            // order.
            string strVoucherNo = null;
            string strVoucherDate = null;
            string strSOID = null;
            int intVoucherTypeID = gConst.DOC_TYPE_SB;
            int intIsFromMultipleSO = 0;
            string strSql;
            MySqlDataReader oDataReader = null;
            try
            {
                strSBID = ((Image)sender).Tag.ToString();
                if (HasRightDeleteVoucher(strSBID) == false)
                {
                    return;
                }

                MysqlClass.CloseCnn(false);

                //检查是否已被来款关联过，如关联过，不允许删除
                strSql = "select GROUP_CONCAT(receipt.voucher_no SEPARATOR ',') as all_rp_doc_no "
                + "  from receive_payement_vs_invoice "
                + " inner join receipt on receipt.receipt_id=receive_payement_vs_invoice.rpid "
                + " where receive_payement_vs_invoice.owner_id=" + gVar.gstrOwnerID + " and receive_payement_vs_invoice.sbid=" + strSBID + " and receive_payement_vs_invoice.from_doc_type_id=" + gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString()
                + "  GROUP BY receive_payement_vs_invoice.sbid ";
                // The query returns a comma-joined list of receipt numbers linked to this invoice,
                // which is passed through RemoveExtraChar with ','. Any non-empty list blocks the
                // deletion and is shown to the user.
                strRefDocNoList = gFun.RemoveExtraChar(MysqlClass.GetOneFieldValue(strSql, false), ",");
                if (strRefDocNoList != null && strRefDocNoList.Length > 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11034") + "\n" + gFun.ReadTextFromLanguage("11251") + strRefDocNoList);
                    return;
                }


                // Reads the fields DeleteClass.DeleteSB needs: the document type from is_return,
                // the formatted voucher date, and the number shown in the confirmation. It also
                // reads either the single linked sales order or the multiple-order flag.
                strSql = "select ";
                if (gVar.gblnIsInstalledInternationalSW == true)
                {
                    strSql += "invoice_no";
                }
                else
                {
                    strSql += "voucher_no";
                }
                strSql = strSql + " as doc_no,soid,is_return,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new,is_from_multiple_so from sb where sbid=" + strSBID;
                oDataReader = new MySqlCommand(strSql, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                if (oDataReader.Read())
                {
                    if (int.Parse(oDataReader["is_return"].ToString()) == 1)
                    {
                        intVoucherTypeID = gConst.DOC_TYPE_SR;
                    }
                    else
                    {
                        intVoucherTypeID = gConst.DOC_TYPE_SB;
                    }

                    strVoucherDate = oDataReader["voucher_date_new"].ToString();
                    strVoucherNo = oDataReader["doc_no"].ToString();


                    intIsFromMultipleSO = int.Parse(oDataReader["is_from_multiple_so"].ToString());
                    // soid is taken only for single-order invoices, and only when it is not NULL.
                    // For invoices from several orders, the ids come from sysFun.GetAllSOID after
                    // the reader is closed.
                    if (intIsFromMultipleSO == 0)
                    {
                        if (oDataReader["soid"] != DBNull.Value)
                        {
                            strSOID = oDataReader["soid"].ToString();
                        }
                    }

                }

                // The reader is closed before any further query because a MySqlConnection allows
                // only one open data reader at a time.
                if (oDataReader != null)
                {
                    if (!oDataReader.IsClosed) oDataReader.Close();
                    oDataReader = null;
                }

                if (intIsFromMultipleSO == 1)
                {
                    strSOID = sysFun.GetAllSOID(strSBID);
                }

                // Deletion runs only on Yes. The wait cursor set here is restored in finally.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30247") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (DeleteClass.DeleteSB(strSBID, strVoucherDate, intVoucherTypeID, intIsFromMultipleSO, strSOID))
                    {

                        // The sales-order list needs refreshing when the invoice came from several
                        // orders, or from one order whose id is neither empty nor -1.
                        if (intIsFromMultipleSO == 1)
                        {
                            gVar.NeedRefreshSOList = true;
                        }
                        else
                        {
                            if (strSOID != null && strSOID.Length > 0 && int.Parse(strSOID) != -1)
                            {
                                gVar.NeedRefreshSOList = true;
                            }
                        }

                        // Removing the row locally and reshowing the current page keeps the user's
                        // position. ShowCurPage clamps the page if the last row of the final page
                        // was removed.
                        RemoveData(strSBID);
                        ShowCurPage(mintCurPage);

                        // Other screens whose data depends on this invoice are marked stale and
                        // reload when they next check their flag.
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefreshRunningAccount = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        gVar.NeedRefreshStatement_CustomerStatement = true;
                        gVar.NeedRefreshData_CustomerDue = true;
                        gVar.NeedRefreshGrossProfit = true;
                        gVar.NeedRefreshNetProfit = true;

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
                Mouse.OverrideCursor = null;
            }
        }



        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);

        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowCurPage, so this jumps to the last page of the
            // current result.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {

            // Moves back only when not on the first page. A value below 1 is reset without
            // redrawing.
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
            // Stops at the last page. At or past it, the page number is clamped and nothing is
            // redrawn.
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
            // Search always reloads from the database and returns to page 1.
            RefreshGrid();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Going through the button's Click event makes Enter take the same path as
                // clicking Search.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); //回车即查询
            }
        }


        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }



        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow oMainWin = (MainWindow)(Window.GetWindow(this));
                // Opens an empty sales tab in add mode. Permission hides this button for users
                // without the add right.
                oMainWin.OpenTab(sender, e, DOC_TYPE_SALES, gConst.OP_TYPE_ADD,
                   null,
                   null,
                   null,//第5个参数：strExtensionID
                   null,
                   null,
                   null
                   );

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
                // With no selection nothing happens. Otherwise the invoice opens in edit mode when
                // HasRightModifyVoucher passes, checked without a message, and in view mode when
                // it does not.
                if (mstrSBID == null) return;

                int intEditMode;
                if (HasRightModifyVoucher(mstrSBID, false) == false)
                {
                    intEditMode = gConst.OP_TYPE_VIEW; //没有权限编辑时，使用视图编辑
                }
                else
                {
                    intEditMode = gConst.OP_TYPE_EDIT; //有权限编辑时，使用编辑模式
                }
                ViewEdit(sender, e, mstrSBID, intEditMode);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            //鼠标离开，禁掉提示
            gVar.SmallTooltip.IsOpen = false;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire each time the control is shown again. It therefore reloads only when
            // another screen has set NeedRefreshInvoiceList, and reloads delivery statuses only
            // when that flag is set.
            if (gVar.NeedRefreshInvoiceList == true)
            {
                RefreshGrid();
            }

            if (gVar.NeedRefreshDeliveryStatus_InvoiceList == true)
            {
                sysFun.cboLoadDeliveryStatus(gConst.MSG_ID_INVOICE_LIST, cboDeliveryStatus, true);
                gVar.NeedRefreshDeliveryStatus_InvoiceList = false;
            }
            // The first Loaded focuses the keyword box and ends the startup phase that
            // cboPageSize_SelectionChanged waits for.
            if (mblnFirstTimeLoad == true)
            {
                txtKeywords.Focus();
                mblnFirstTimeLoad = false;
            }

        }

        /// <summary>
        /// Lets other screens open this list with filters preset. A non-null salesperson id or date
        /// string replaces the current filter value, a null one leaves it unchanged, and a search
        /// runs at once. Convert.ToDateTime parses the date strings under the current culture.
        /// </summary>
        public void ReceiveData(string strSalesID, string strDateFrom = null, string strDateTo = null)
        {
            try
            {
                if (strSalesID != null)
                {
                    cboSales.SelectedValue = strSalesID;
                }
                if (strDateFrom != null)
                {
                    dateVoucherFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                }
                if (strDateTo != null)
                {
                    dateVoucherTo.SelectedDate = Convert.ToDateTime(strDateTo);
                }

                RefreshGrid(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
                // Export covers the whole result, not just one page, so it needs at least one row.
                if (mDataSet == null || mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strDateFrom = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strDateTo = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // The totals are passed as the text currently shown in the panel, together with
                // the per-currency breakdown and the multi-currency flag from the last
                // ShowSummary.
                if (ExcelHelper.ExportInvoiceList(this, mDataSet, moCurrency, strDateFrom, strDateTo
                , txtTotalActualQty.Text
                , txtTotalSalesQty.Text
                , txtTotalReturnQty.Text
                , txtTotalTax.Text
                , txtTotalShipping.Text
                , txtTotalOtherFees.Text
                , txtTotalAdjustment.Text
                , txtTotalAmountAfterDisc.Text
                , txtTotalPaid.Text
                , mblnHasMultiCurrencyInDS
                , mlstSummaryByCurrency//按币种统计数据
                ) == true)
                {
                    // The progress bar is hidden after a successful export; otherwise its
                    // visibility is left as it was.
                    progressBar.Visibility = Visibility.Collapsed;
                }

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


        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //选中项发生变化时，禁掉提示
                gVar.SmallTooltip.IsOpen = false;

                // The item is a DataRowView because ShowCurPage binds the grid to a DataTable
                // view.
                if (grd.SelectedItem != null)
                {
                    DataRowView dr = (DataRowView)(grd.SelectedItem);
                    mstrSBID = dr.Row["sbid"].ToString();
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

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void chkSpecifyEndDate_Checked(object sender, RoutedEventArgs e)
        {
            // Hiding the end-date picker does not clear its date. LoadDataFromDB applies a set end
            // date whether the picker is visible or not.
            dateVoucherTo.Visibility = Visibility.Visible;
        }

        private void chkSpecifyEndDate_Unchecked(object sender, RoutedEventArgs e)
        {
            dateVoucherTo.Visibility = Visibility.Collapsed;
        }

        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnLoadCustomerAndSupplierForComboBox = false; //需要重新加载CS至Combox的标记

            try
            {
                // On Enter, an exact customer match starts a search at once. A partial or missing
                // match, or an empty text box, refreshes and searches the customer list instead.
                // Any other key with text typed does nothing here.
                mLastKeyEventSearchCustomer = e; //记录所按的最后的按键，以便重新加载combobox后继续查找

                //按“回车”键选定客户后，直接触发查询按钮以便快速查询

                if (e.Key == Key.Return)
                {
                    bool blnExactMatchFound = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    //是否找到完全匹配客户
                    if ((sender as ComboBox).SelectedValue == null || blnExactMatchFound == false)
                    {
                        blnLoadCustomerAndSupplierForComboBox = true; //找不到完全匹配的记录 
                    }
                    else if (blnExactMatchFound == true)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnLoadCustomerAndSupplierForComboBox = true;
                }
                else
                {
                    blnLoadCustomerAndSupplierForComboBox = false;
                }

                if (blnLoadCustomerAndSupplierForComboBox == true)
                {
                    // The list is loaded from the cache only while it is still empty.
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
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads customers into the shared cache, passing blnReloadData on, and copies them into
        /// mcolCustomers for cboCustomer. NeedRefreshCustomer_InvoiceList is cleared only when
        /// loading succeeds, so a failed load is tried again on the next drop-down.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData) == true)
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, true, false, true);
                    gVar.NeedRefreshCustomer_InvoiceList = false;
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
                    Mouse.OverrideCursor = null;
                }
            }

        }

        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //接受客户重新加载通知后，再打开combox时，重新从缓存中加载数据

                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_InvoiceList == true || gVar.NeedReloadCustomerComboBox == true)
                {
                    // Reloads when either customer list is empty or a refresh or reload has been
                    // requested.
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // ItemsSource is attached lazily, and attached again when the box has no items and
                // no typed text.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                // Replays the last key other than Enter so the list opens filtered by what was
                // typed.
                if (cboCustomer.SelectedValue == null && mLastKeyEventSearchCustomer != null && (mLastKeyEventSearchCustomer.Key != Key.Return))
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        private void cboDeliveryStatus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //只有当没有选项时，初始化
            if (cboDeliveryStatus.Items.Count <= 0)
            {
                sysFun.cboLoadDeliveryStatus(gConst.MSG_ID_INVOICE_LIST, cboDeliveryStatus, false);
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the page size returns to page 1 and saves the new size for this screen and
            // user. A null selection falls back to the default size without saving it.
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
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVOICE_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Shows one page of mDataSet. It computes the page count, clamps the requested page, sets
        /// the navigation buttons, prepares the page's rows and binds a table of them to the grid.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                // The page count is the ceiling of rows divided by page size, with a minimum of 1.
                // 45 rows at 20 per page give 2 with remainder 5, so 3 pages; 0 rows give 1 page.
                mintTotalPage = mDataSet.Tables[0].Rows.Count / mintPageSize;
                if (mDataSet.Tables[0].Rows.Count % mintPageSize > 0)
                {
                    mintTotalPage++;
                }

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

                // All navigation buttons are hidden for a single page. First and Prev are hidden
                // on page 1, Next and Last on the last page, and all are shown in between. Hidden
                // still reserves the buttons' layout space.
                if (mintTotalPage == 1)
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

                int intRowsToInsert;
                // Row range of the page: page 3 of 45 rows at 20 per page starts at index 40 and
                // ends at 59, clamped to 44. With no rows the end index is -1 and the loop does
                // not run.
                int intBeginIndex = mintPageSize * (intCurPage - 1);
                if (intBeginIndex < 0)
                {
                    intBeginIndex = 0;
                }
                int intEndIndex = intBeginIndex + mintPageSize - 1;
                if (intEndIndex > mDataSet.Tables[0].Rows.Count - 1)
                {
                    intEndIndex = mDataSet.Tables[0].Rows.Count - 1;
                }


                for (intRowsToInsert = intBeginIndex; intRowsToInsert <= intEndIndex; intRowsToInsert++)
                {
                    // Per-row rights follow the edit and delete checks. Admins get both rights,
                    // and the creator gets what SbEdit and SbDelete grant. Other users get those
                    // rights only when EditOtherVoucher is also set.
                    int intEditAllowed = 0; //检查是否有权限编辑
                    int intDeleteAllowed = 0;//检查是否有权限删除
                    int intPreparedPersonID = int.Parse(mDataSet.Tables[0].Rows[intRowsToInsert]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intEditAllowed = 1;
                        intDeleteAllowed = 1;
                    }
                    else if (intPreparedPersonID == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.SbEdit == 1)
                        {
                            intEditAllowed = 1;
                        }
                        if (gVar.gUser.SbDelete == 1)
                        {
                            intDeleteAllowed = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.SbEdit == 1)
                        {
                            intEditAllowed = 1;
                        }
                        if (gVar.gUser.SbDelete == 1)
                        {
                            intDeleteAllowed = 1;
                        }
                    }

                    // Rights and formatted dates are written into mDataSet itself, and only for
                    // rows of pages that have been shown. Rows on pages never displayed keep the 0
                    // placeholders and the SQL date text, including in an export.
                    mDataSet.Tables[0].Rows[intRowsToInsert]["has_right_edit"] = intEditAllowed;
                    mDataSet.Tables[0].Rows[intRowsToInsert]["has_right_delete"] = intDeleteAllowed;


                    mDataSet.Tables[0].Rows[intRowsToInsert]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataSet.Tables[0].Rows[intRowsToInsert]["voucher_date_new"].ToString());
                    mDataSet.Tables[0].Rows[intRowsToInsert]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataSet.Tables[0].Rows[intRowsToInsert]["created_datetime_new"].ToString());
                    mDataSet.Tables[0].Rows[intRowsToInsert]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(mDataSet.Tables[0].Rows[intRowsToInsert]["modified_datetime_new"].ToString());

                    if (gVar.SysPara.EnabledPicking == true)
                    {
                        mDataSet.Tables[0].Rows[intRowsToInsert]["delivery_date_new"] = gFun.StrToDate(mDataSet.Tables[0].Rows[intRowsToInsert]["delivery_date_new"].ToString()).ToShortDateString();
                    }

                }


                System.Data.DataTable dt1;
                // DataTablePaging returns a table of up to mintPageSize rows starting at
                // intBeginIndex. The grid binds to its default view.
                dt1 = gFun.DataTablePaging(mDataSet.Tables[0], intBeginIndex, mintPageSize);

                if (dt1 != null)
                {
                    grd.ItemsSource = dt1.DefaultView;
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

        }

    }

}
