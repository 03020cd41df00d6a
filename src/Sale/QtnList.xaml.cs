/*
 * Shows a searchable, paged list of quotation vouchers in a WPF grid. Search and refresh events
 * call RefreshGrid, which runs LoadDataFromDB and then ShowCurPage. LoadDataFromDB turns the
 * filter controls into one MySQL select, loads every matching row into mDataSet, and then builds
 * the totals. ShowCurPage copies one page of mDataSet into a separate table, adds per-row rights
 * flags and binds that table to the grid. The paging fields, the selected id mstrSQID and the
 * currency summary state are shared across handlers, so LoadDataFromDB must run before
 * ShowCurPage, summaries or export read mDataSet.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using seltalor.Model;


  
namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for QtnList.xaml
    /// </summary>
    public partial class QtnList : UserControl
    {
        /// <summary>
        /// Positions in grd.Columns that Permission shows or hides; they are indexes by order, so
        /// they must match the column order declared in the XAML, and moving a column there means
        /// changing these values.
        /// </summary>
        const int INDEX_PAYMENT_TERMS = 5;
        const int INDEX_DELIVERY_WAY = 6;
        const int INDEX_CURRENCY = 10;
        const int INDEX_EX_RATE = 11;
        const int INDEX_SUBTOTAL = 12;
        const int INDEX_TAX_RATE = 13;
        const int INDEX_TAX = 14;
        const int INDEX_TAX_INCLUSIVE_SUBTOTAL = 15;
        const int INDEX_SHIPPING = 16;
        const int INDEX_OTHER_FEES = 17;
        const int INDEX_ADJUSTMENT = 18;
        const int INDEX_CUSTOM_FIELD1 = 20;

        /// <summary>
        /// Holds the whole result of the last query as Tables[0]; pages, summaries and the Excel
        /// export all read from it, and it is only replaced by LoadDataFromDB.
        /// </summary>
        DataSet mDataSet;
        /// <summary>
        /// One-based number of the page on screen; ShowCurPage clamps it between 1 and
        /// mintTotalPage.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// Page count computed by ShowCurPage from the row count and page size; that method never
        /// leaves it below 1.
        /// </summary>
        int mintTotalPage;
        /// <summary>
        /// Page size last applied by ShowCurPage; grd_LoadingRow uses it so row numbers run on
        /// across pages.
        /// </summary>
        int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// sqid of the selected grid row, or null when nothing is selected; written by
        /// grd_SelectionChanged and read by the double-click handler.
        /// </summary>
        string mstrSQID;
        /// <summary>
        /// Customer items bound to cboCustomer, filled from the shared customer cache by
        /// LoadCustomers.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Lets uc_Loaded tell the first Loaded event apart from later ones, which fire each time
        /// the control is shown again.
        /// </summary>
        bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Last key event in the customer combo, kept so a later mouse press can rerun the same
        /// search filter.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer;

        /// <summary>
        /// True when the loaded rows use more than one currency; LoadDataFromDB resets it,
        /// ShowSummary sets it, and SummaryByCurrency runs only when it is true.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS = false;
        /// <summary>
        /// Currency of the single total shown in the summary panel; it is also handed to the Excel
        /// export.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// One entry per currency for the per-currency summary; it is cleared on every load and is
        /// also passed to the export.
        /// </summary>
        List<SalesSummaryModel> mlstSummaryByCurrency = new List<SalesSummaryModel>();

        /// <summary>
        /// Sets up the filters, runs the first query and applies user rights; an error at any step
        /// is shown in a message box and the control is still created.
        /// </summary>
        public QtnList()
        {
            try
            {
                InitializeComponent();
                // MysqlClass.CloseCnn(false) is called once here, which is why RefreshGrid is
                // given false below so LoadDataFromDB skips the same call.
                MysqlClass.CloseCnn(false);

                // Must come before RefreshGrid, because the query reads cboSales, cboStatus, the
                // default start date and the page size that InitCtrls sets.
                InitCtrls();
                RefreshGrid(false);

                Permission();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Passes true as the second argument so the customer list is reloaded from the database,
        /// not only copied from memory.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }
        /// <summary>
        /// On Return, a value that is selected and matches the typed text starts a search at once;
        /// otherwise the customer list is loaded and the combo is filtered. For any other key the
        /// list is filtered only when the text is empty, and nothing happens when text is present.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnLoadCustomer = false;
            try
            {
                // Stored for cboCustomer_PreviewMouseLeftButtonDown, which replays it to filter
                // the list again.
                mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)
                {
                    bool blnMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || !blnMatch)
                    {
                        blnLoadCustomer = true;
                    }
                    else
                    {
                        // Raising Click reuses btnSearch_Click, so a chosen customer searches
                        // exactly as the search button does.
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnLoadCustomer = true;
                    }
                    else
                    {
                        blnLoadCustomer = false;
                    }
                }

                if (blnLoadCustomer)
                {
                    // Customers are loaded lazily on first need; gVar.NeedReloadCustomerComboBox
                    // decides whether to go back to the database.
                    if (mcolCustomers.Count == 0)
                    {
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    // Still empty after loading means the load failed or there are no customers,
                    // so there is nothing to filter.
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
        /// Fills the shared customer cache, then copies it into mcolCustomers for cboCustomer. The
        /// wait cursor is set only when asked for and is always reset in finally, even after an
        /// error.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                // The second argument forces a database reload; the local copy is made only when
                // the cache load reports true.
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData) == true)
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                    // Clearing this flag stops the mouse-down handler from reloading the customers
                    // again on every click.
                    gVar.NeedRefreshCustomer_QtnList = false;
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
        /// <summary>
        /// Runs before the dropdown opens: it reloads customers when the shared or local list is
        /// empty or either reload flag is set, then makes sure the combo is bound.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((gVar.gcolCustomers.Count == 0) || (mcolCustomers.Count == 0) || gVar.NeedRefreshCustomer_QtnList || gVar.NeedReloadCustomerComboBox)
                {
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // Rebinds only when nothing is bound, or the list is empty and no text is typed,
                // so a list filtered by typed text is left alone.
                if ((cboCustomer.ItemsSource == null) || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

                if (cboCustomer.SelectedValue == null)
                {
                    // With no customer chosen, the last non-Return key is replayed so the dropdown
                    // shows the same filtered list the user was typing toward.
                    if ((mLastKeyEventSearchCustomer != null)  && (mLastKeyEventSearchCustomer.Key != Key.Return))
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies user rights and system options to the toolbar, the summary panel and the
        /// optional grid columns; it changes only what is visible, never the data.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.SqAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

            // Both are hidden first and then shown only when allowed, so export needs the summary
            // right as well as the export right.
            spSummary.Visibility = System.Windows.Visibility.Collapsed;
            btnExport.Visibility = Visibility.Collapsed;

            if (gVar.gUser.SqViewSummary == 1 || gVar.gUser.IsAdmin == 1)
            {
                spSummary.Visibility = System.Windows.Visibility.Visible;

                if (gVar.gUser.SqListExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }

            }

            // The exchange rate column matters only when sales can be in more than one currency.
            if (gVar.SysPara.EnableMCurrencySales)
            {
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
            }

            // The custom field columns start at INDEX_CUSTOM_FIELD1; which of them show is left to
            // the shared helper.
            sysFun.SetCustomFiledVisibleOnGrid(gConst.MSG_ID_QTN, this.grd, INDEX_CUSTOM_FIELD1);


            if (gVar.SysPara.EnabledDeliveryWay)
            {
                grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;
            }

            if (gVar.SysPara.EnabledPaymentTerms)
            {
                grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;
            }



            // The three tax columns start hidden and the branches below reveal them. With tax
            // enabled and taxed prices that are inclusive, the tax-inclusive subtotal replaces the
            // plain subtotal. With taxed prices that are not inclusive, only the tax column is
            // added. Without taxed prices, subtotal and tax rate are shown.
            grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;

            if (gVar.SysPara.EnabledSalesTax)
            {
                grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;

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
                    grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_TAX_INCLUSIVE_SUBTOTAL].Visibility = Visibility.Collapsed;
                }
            }

            if (gVar.SysPara.EnabledShippingInSales)
            {
                grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_SHIPPING].Visibility = Visibility.Collapsed;
            }

            if (gVar.SysPara.EnabledOtherFeesSales)
            {
                grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_OTHER_FEES].Visibility = Visibility.Collapsed;
            }


            if (gVar.SysPara.EnabledAdjustment == true)
            {
                grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_ADJUSTMENT].Visibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Fills the filter combos, sets the default start date and page size, and checks whether
        /// the customer combo must be reloaded; errors are shown in a message box.
        /// </summary>
        private void InitCtrls()
        {
            try
            {

                EmployeeClass.cboLoadEmployee(cboSales, -1, null, true, true, true, true, false, false, false);
                // Goes back six months, then back (day of month - 1) days; for example, on 15
                // March it goes to 15 September of the year before and then back 14 days to 1
                // September.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);
          
                // The page size is read per user from the ini entry PAGE_SIZE under
                // MSG_ID_QTN_LIST, with "20" when nothing is stored; cboPageSize_SelectionChanged
                // writes the same entry.
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_QTN_LIST, "PAGE_SIZE", "20"), 500);
                cboStatus.ItemsSource = gVar.lstQtnStatus;

                // Only computed when the flag is not already set, so a reload that is already
                // pending is never cancelled here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Always returns to page 1, because the new row set may have fewer pages than before.
        /// Clearing gVar.NeedRefreshQtnList afterwards keeps uc_Loaded from querying again.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true) 
        {

            try
            {
                mintCurPage = 1;
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);
                gVar.NeedRefreshQtnList = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Totals the quantity and amount over every loaded row, not just the current page. When
        /// multi-currency sales are on and the rows mix currencies, each amount is first converted
        /// by its ex_rate and rounded to AmountDP. For example, 100 at rate 7.1 plus 50 at rate 1
        /// gives 710 + 50 = 760.
        /// </summary>
        void ShowSummary()
        {
            string strCurrencySymbol;
            string strCurrencyCode;
            int intLoop;
            decimal decCurTotalQty;
            decimal decTotalQty = 0;
            decimal decExRate;
            decimal decTotalAmountAfterDiscount;
            decimal decTotalAmount = 0;

            try
            {
                if (CanViewSummary() == false)
                {
                    return;
                }

                // LoadDataFromDB resets this flag before calling here, so on a fresh load this
                // return is skipped and the flag is set again below.
                if (mblnHasMultiCurrencyInDS == true)
                {
                    return;
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // Picks the currency for the total and reports whether the rows hold more than
                    // one currency.
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;

                }
                else
                {
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    mblnHasMultiCurrencyInDS = false;
                }

                for (intLoop = 0; intLoop <= mDataSet.Tables[0].Rows.Count - 1; intLoop++)
                {
                    // Values are parsed from their text form; a value that does not parse throws,
                    // the catch below shows the error, and the summary boxes keep their old text.
                    decCurTotalQty = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["total_qty"].ToString());
                    decTotalQty += decCurTotalQty;

                    decExRate = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["ex_rate"].ToString());
                   
                    decTotalAmountAfterDiscount = decimal.Parse(mDataSet.Tables[0].Rows[intLoop]["total_amount_after_discount"].ToString());
                    if (mblnHasMultiCurrencyInDS)
                    {
                        decTotalAmountAfterDiscount = gFun.MyRound(decTotalAmountAfterDiscount * decExRate, gVar.SysPara.AmountDP);
                    }
                    decTotalAmount += decTotalAmountAfterDiscount;                 
                }

                // Quantity and amount use the quantity and amount decimal place settings.
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP );
                txtCurrencyCodeSummary.Text = strCurrencyCode;
                txtSymbolTotalAmount.Text = strCurrencySymbol;
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
     
        }

        /// <summary>
        /// Uses the same rule that shows spSummary in Permission.
        /// </summary>
        private bool CanViewSummary()
        {
            if (gVar.gUser.SqViewSummary == 1 || gVar.gUser.IsAdmin == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs only when ShowSummary found several currencies. It groups all loaded rows by
        /// currency_id, takes the code and symbol from the first row of each group, and sums
        /// total_amount_after_discount_new with Convert.ToDecimal without any exchange-rate
        /// conversion.
        /// </summary>
        void SummaryByCurrency()
        {
            try
            {
                if (CanViewSummary() == false)
                {
                    return;
                }

                if (mblnHasMultiCurrencyInDS == false)
                {
                    return;
                }

                // GroupBy keeps the order in which each currency first appears; since rows come
                // newest first, a currency whose latest voucher is newer is listed earlier.
                var results =
                        from row in mDataSet.Tables[0].AsEnumerable()
                        group row by row["currency_id"] into g
                        select g;

                foreach (var result in results)
                {
                    string currency_code_new = result.First()["currency_code_new"].ToString();
                    string currency_symbol_new = result.First()["currency_symbol_new"].ToString();
                    decimal total_qty = result.Sum(r => Convert.ToDecimal(r["total_amount_after_discount_new"]));
                    SalesSummaryModel model = new SalesSummaryModel()
                    {
                        CurrencySymbol = currency_symbol_new,
                        CurrencyCode = currency_code_new,
                        TotalAmount = gFun.Thousands(total_qty, gVar.SysPara.AmountDP)
                    };
                    // The list was cleared by LoadDataFromDB, so it only holds the groups of the
                    // current query.
                    mlstSummaryByCurrency.Add(model);
                }

                // LoadDataFromDB hides this panel again at the start of the next load.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility = Visibility.Visible;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            
        }

        /// <summary>
        /// Builds one select in three parts (column list, joins, where clause), adds the ordering,
        /// fills mDataSet and then builds the totals. Every filter control is read here, so it must
        /// run after InitCtrls.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {


            string strCol;

            string strCustomerIDList = "";
            string strKeyWords = "";
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }

                // The summary state is reset before the query, so ShowSummary and
                // SummaryByCurrency start from a clean state and an earlier multi-currency result
                // cannot hide the new total.
                mlstSummaryByCurrency.Clear();
                mblnHasMultiCurrencyInDS = false;
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                // adapter.Fill adds the result as table "query", which becomes Tables[0] for the
                // rest of the class.
                mDataSet = new DataSet();

                strKeyWords = txtKeywords.Text.Trim().ToLower();

                strKeyWords = txtKeywords.Text.Trim().ToLower();
                if (strKeyWords.Length > 0)
                {
                    // The result goes inside an IN (...) below, so it is a comma-separated id list
                    // or empty.
                    strCustomerIDList = sysFun.GetAllCustomerIDByContactInfo(strKeyWords);
                }

                // DISTINCT is needed because the inner join with sq_detail and goods gives one row
                // per detail line, and DISTINCT folds them back to one row per voucher. Quotations
                // without detail lines do not appear. FORMAT builds display strings in the MySQL
                // locale, while the raw numbers in sq.* stay for sums. The has_right_* columns are
                // zero placeholders that ShowCurPage fills for each row.
                strCol = "select distinct " +
                    " sq.*, DATE_FORMAT(voucher_date, '%Y-%m-%d')  as voucher_date_new, " +
                    " sq_status.Color as StatusColor, " +
                    " FORMAT(sq.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new, " +
                    " FORMAT(sq.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new, " +
                    " FORMAT(sq.taxed_subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_subtotal_new, " +
                    " FORMAT(sq.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new, " +
                    " FORMAT(sq.shipping," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as shipping_new, " +
                    " FORMAT(sq.other_fees," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as other_fees_new, " +
                    " FORMAT(sq.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new, " +
                    " FORMAT(sq.adjustment," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as adjustment_new, " +
                    " FORMAT(sq.total_amount_after_discount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_after_discount_new, " +
                    " customer_supplier.cs_name as customer_name,customer_supplier.cs_code, sales.fullname as sales_name, " +
                    " prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, delivery_way.note as delivery_way_note, " +
                    " (CASE sq.status_id " +
                    " when " + gConst.QTN_STATUS_QUOTED.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10568")) +
                    " when " + gConst.QTN_STATUS_PLACE_ORDER.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10569")) +
                    " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10570")) +
                    " end) as status_name " +
                    " , CONCAT(FORMAT(sq.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),'%') as tax_rate_note " +
                    " , ( CASE sq.status_id " +
                    " when " + gConst.QTN_STATUS_CANCEL.ToString() + " then 0 " +
                    " else 1 end) as is_visible_of_ship_btn " +
                    " , 0 as has_right_create_so " +
                    " , 0 as has_right_create_sb " +
                    " , 0 as has_right_edit , 0 as has_right_delete ";


                strCol += ", sq.currency_id,sq.ex_rate ";

                // Adds a constant is_enabled_adjustment column of 1 or 0 on every row.
                if (gVar.SysPara.EnabledAdjustment == true)
                {
                    strCol += ",1 ";
                }
                else
                {
                    strCol += ",0 ";
                }

                strCol += " as is_enabled_adjustment ";
                // payment_terms_note uses the payment_terms join added further down under the same
                // flag; the two must stay in step.
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    strCol += ",payment_terms.note as payment_terms_note";
                }
                
                // Descriptions longer than gConst.MAX_LEN_SHOW_DESC characters are cut
                // to that many characters and given a trailing "...".
                strCol += ",if (char_length(sq.description)>" + gConst.MAX_LEN_SHOW_DESC.ToString() +
                    ",Concat(SUBSTRING(sq.description, 1, " + gConst.MAX_LEN_SHOW_DESC.ToString() +  "),'...'),sq.description) as desc_new ";

                // For rows in the primary currency ex_rate_new is empty; for other rows it reads
                // "1 <code> = <rate> <primary code>", with the rate shown to ExchangeRateDP
                // places. currency_code_and_symbol is "code symbol" when the two differ, otherwise
                // the code and a space.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strCol += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strCol += ",if(sq.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() +
                            ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sq.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    strCol += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // With one currency, the same column names are filled with primary currency
                    // constants, so bindings and summaries need no second code path.
                    strCol += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strCol += ",1 as ex_rate_new ";
                    strCol += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strCol += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }


                // Left joins keep quotations whose status, customer, brand, delivery way, sales
                // person or users are missing. The brand join is used only by the keyword search.
                strCol += " from sq " +
                    " inner join sq_detail on sq_detail.sqid =sq.sqid " +
                    "  inner join goods on goods.goods_id=sq_detail.goods_id " +
                    " left join sq_status on sq_status.status_id=sq.status_id " +
                    " left join customer_supplier on customer_supplier.row_id=sq.customer_id  " +
                    " left join brand on brand.brand_id=goods.brand_id  " +
                    " left join delivery_way on delivery_way.row_id= sq.delivery_way_id " +
                    " left join employee as sales on sales.row_id=sq.sales_id " +
                    " left join user as prepare_person on prepare_person.user_id=sq.created_by " +
                    " left join user as modify_person on modify_person.user_id=sq.modified_by ";

                // Only the multi-currency column list refers to the currency table, so the join is
                // added only then.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strCol += " left join currency on sq.currency_id=currency.row_id ";
                }

                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    strCol += " left join payment_terms on payment_terms.row_id=sq.payment_terms_id ";
                }


                // Every query is limited to the current owner; all other filters are added with
                // AND.
                string strSql1 = "  where sq.owner_id = " + gVar.gstrOwnerID;

                // All keyword matches form one parenthesised OR group that is ANDed with the owner
                // filter and closed by the parenthesis added at the end of this block; any new
                // keyword term must go before that closing parenthesis.
                if (strKeyWords.Length > 0)
                {

                    strSql1 = strSql1 + " and (goods.goods_name like " + gFun.SqlLike(strKeyWords) +
                        " or brand.brand_name like " + gFun.SqlLike(strKeyWords) +
                        " or goods.goods_code like " + gFun.SqlLike(strKeyWords) +
                        " or goods.barcode like " + gFun.SqlLike(strKeyWords) +
                        " or goods.model like " + gFun.SqlLike(strKeyWords) +
                        " or goods.spec like " + gFun.SqlLike(strKeyWords) +
                        " or sq_detail.remark like " + gFun.SqlLike(strKeyWords) +
                        " or sq.voucher_no like " + gFun.SqlLike(strKeyWords) +
                        " or customer_supplier.cs_name like " + gFun.SqlLike(strKeyWords) +
                        " or customer_supplier.cs_code like " + gFun.SqlLike(strKeyWords);


                    // A custom field is searched only when custom fields are on and that
                    // particular field is enabled.
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        if (gVar.SysPara.EnabledQtnCustomFiled1)
                        {
                            strSql1 = strSql1 + " or custom_field1 like " + gFun.SqlLike(strKeyWords);
                        }

                        if (gVar.SysPara.EnabledQtnCustomFiled2)
                        {
                            strSql1 = strSql1 + " or custom_field2 like " + gFun.SqlLike(strKeyWords);
                        }

                        if (gVar.SysPara.EnabledQtnCustomFiled3)
                        {
                            strSql1 = strSql1 + " or custom_field3 like " + gFun.SqlLike(strKeyWords);
                        }

                        if (gVar.SysPara.EnabledQtnCustomFiled4)
                        {
                            strSql1 = strSql1 + " or custom_field4 like " + gFun.SqlLike(strKeyWords);
                        }

                        if (gVar.SysPara.EnabledQtnCustomFiled5)
                        {
                            strSql1 = strSql1 + " or custom_field5 like " + gFun.SqlLike(strKeyWords);
                        }

                    }

                    strSql1 = strSql1 + " or sq.description like " + gFun.SqlLike(strKeyWords);


                    // When the keywords parse as GS1 data, the GTIN taken from them is also
                    // matched against goods.barcode.
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        GS1Class objGs1 = sysFun.ParseGS1(strKeyWords);
                        if (objGs1 != null)
                        {
                            strSql1 = strSql1 + " or goods.barcode like " +
                                        gFun.SqlLike(objGs1.GTIN );
                        }
                    }

                    // Also matches quotations for customers found earlier by contact info.
                    if (strCustomerIDList.Length > 0)
                    {
                        strSql1 = strSql1 + " or sq.customer_id in (" + strCustomerIDList + ")";
                    }

                    strSql1 = strSql1 + ")";
                }

                // Needs both a selected value and non-empty text, so clearing the text turns off
                // the customer filter even if SelectedValue is still set.
                if (cboCustomer.SelectedValue != null && (cboCustomer.Text.Trim().Length > 0))
                {
                    strSql1 = strSql1 + " and sq.customer_id=" + cboCustomer.SelectedValue.ToString();
                }

                if (cboSales.SelectedValue != null)
                {
                    string strTmp = cboSales.SelectedValue.ToString();
                    strSql1 = strSql1 + " and sq.sales_id=" + strTmp;
                }

                if (cboStatus.SelectedValue != null)
                {
                    string strTmp = cboStatus.SelectedValue.ToString();
                    strSql1 = strSql1 + " and sq.status_id=" + strTmp;
                }

                // Both date bounds are inclusive and are sent as quoted strings made by
                // gFun.FormatDate.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strSql1 = strSql1 + " and sq.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strSql1 = strSql1 + " and sq.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

             
                if (strSql1.Length > 0)
                {
                    strCol = strCol + strSql1;
                }

                // Newest voucher date first; sqid desc orders vouchers on the same date, which
                // keeps the page contents stable.
                strCol += " order by sq.voucher_date desc,sq.sqid desc ";

                MySqlDataAdapter adapter = new MySqlDataAdapter(new MySqlCommand(strCol, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD });
                adapter.Fill(mDataSet, "query");

                // ShowSummary must run first, because it sets mblnHasMultiCurrencyInDS, which
                // SummaryByCurrency checks.
                ShowSummary();

                this.SummaryByCurrency();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets keywords, sales person, status and both dates, but not the customer combo, and
        /// does not query again. After this the start date is empty, so the next search has no
        /// lower date limit, unlike the first load.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";

                cboSales.SelectedValue = null;
                cboStatus.SelectedValue = null;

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
            // Numbers rows across pages; for example, the first row of page 3 with 20 per page
            // gets 0 + 1 + 2 * 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens and re-enabled in finally, even if
                // opening fails.
                grd.IsEnabled = false;
                // Each action image carries the voucher's sqid in its Tag.
                String strID = (sender as Image).Tag.ToString();

                // The cast fails when the control is not hosted in MainWindow; the catch shows
                // that error.
                MainWindow objTab = (MainWindow)Window.GetWindow(this);
                objTab.OpenTab(sender, e, gConst.MSG_ID_QTN, gConst.OP_TYPE_VIEW, strID);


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

        /// <summary>
        /// Admins may always edit. Users with SqEdit may edit when EditOtherVoucher is set, or when
        /// they created the voucher, which is checked by querying created_by. Without SqEdit the
        /// result is false and no message is shown. A message appears only on a creator mismatch
        /// with blnShowMsg set. Any exception is shown and gives false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else if (gVar.gUser.SqEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else
                    {
                        if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from sq where sqid=" + strID, false)) != gVar.gUser.UserID)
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        /// <summary>
        /// Follows the same ladder as HasRightModifyVoucher but with SqDelete, and the message is
        /// always shown on a creator mismatch. It has no try block, so errors such as an unparsable
        /// created_by reach the caller's catch.
        /// </summary>
        private bool HasRightDeleteVoucher(string strID)
        {
            if (gVar.gUser.IsAdmin == 1)
                return true;
            if (gVar.gUser.SqDelete != 1)
                return false;
            if (gVar.gUser.EditOtherVoucher == 1)
                return true;
            if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from sq where sqid=" + strID, false)) == gVar.gUser.UserID)
                return true;
            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
            return false;
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String strID = (sender as Image).Tag.ToString();

                // Rights are checked before the grid is disabled, so a refusal leaves the grid
                // untouched.
                if (HasRightModifyVoucher(strID ) == false)
                {
                    return;
                }

                grd.IsEnabled = false;

                MainWindow objTab = (MainWindow)Window.GetWindow(this);

                objTab.OpenTab(sender, e, gConst.MSG_ID_QTN, gConst.OP_TYPE_EDIT, strID);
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
        /// <summary>
        /// Checks delete rights, reads the voucher number and status, refuses when the status is
        /// QTN_STATUS_PLACE_ORDER, asks for confirmation, deletes through DeleteClass.DeleteQtn,
        /// and on success reloads from page 1.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCol;
            string strVoucherNo = null;
            MySqlDataReader Reader = null;

            int intStatus = -1;
            string strID;

            try
            {
                strID = (sender as Image).Tag.ToString();

                if (HasRightDeleteVoucher(strID) == false)
                {
                    return;
                }


                MysqlClass.CloseCnn(false);

                strCol = "select voucher_no,status_id from sq where sqid=@sqid";
                MySqlCommand cmd = new MySqlCommand(strCol, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                // sqid is passed as a parameter here, not joined into the SQL text.
                cmd.Parameters.AddWithValue("@sqid", strID);
                Reader = cmd.ExecuteReader();
                if (Reader.Read())
                {
                    strVoucherNo = Reader["voucher_no"].ToString();
                    intStatus = int.Parse(Reader["status_id"].ToString());
                }


                // An open MySqlDataReader blocks other commands on the same connection, so it is
                // closed before the message boxes and before DeleteQtn and RefreshGrid use the
                // connection.
                if (Reader != null)
                {
                    if (!Reader.IsClosed)
                    {
                        Reader.Close();
                    }

                    Reader = null;
                }

                // When no row was found, intStatus stays -1 and strVoucherNo stays null, so the
                // flow goes on to the confirmation with an empty voucher number.
                if (intStatus == gConst.QTN_STATUS_PLACE_ORDER)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10925"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (DeleteClass.DeleteQtn(strID))
                    {
                        // Reloads the whole result set, because the deleted row changes page
                        // boundaries and totals.
                        RefreshGrid(true);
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
                // Resets the cursor and closes a reader left open by an exception on any path out
                // of the method.
                Mouse.OverrideCursor = null;
                if (Reader != null)
                {
                    if (!Reader.IsClosed)
                    {
                        Reader.Close();
                    }
                    Reader = null;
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
            // mintTotalPage is only valid after ShowCurPage has run for the current data.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // At page 1 nothing happens; a value below 1 is corrected without redrawing.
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

            // At the last page the number is clamped and the page is not redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }
        /// <summary>
        /// Returns status_id as text, or null when the query throws.
        /// </summary>
        private string GetStatus(string strID)
        {
            string strStatus = null;

            try
            {
                strStatus = MysqlClass.GetOneFieldValue("select status_id from  sq where sqid=" + strID, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strStatus;
        }
        private void imgCreateSO_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                string strID = (sender as Image).Tag.ToString();

                MainWindow objTab = (MainWindow)Window.GetWindow(this);
                // Opens a sales order tab in OP_TYPE_ADD_FROM_QTN mode with the quotation's sqid,
                // with no rights check at this point.
                objTab.OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_ADD_FROM_QTN, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box runs the same search as the search button.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

      

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.ClearCtrls();
        }
        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                MainWindow objTab = (MainWindow)Window.GetWindow(this);
                // A null id with OP_TYPE_ADD asks MainWindow for an empty quotation.
                objTab.OpenTab(sender, e, gConst.MSG_ID_QTN, gConst.OP_TYPE_ADD, null);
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

                // mstrSQID is null when no row is selected, so a double-click on an empty area
                // does nothing.
                if (mstrSQID == null)
                {
                    return;
                }

                grd.IsEnabled = false;

                MainWindow objTab = (MainWindow)Window.GetWindow(this);
                // blnShowMsg is false, so a user without edit rights silently gets the view tab
                // instead of an error.
                if (HasRightModifyVoucher(mstrSQID, false))

                {
                    objTab.OpenTab(sender, e, gConst.MSG_ID_QTN, gConst.OP_TYPE_EDIT, mstrSQID);
                }
                else
                {
                    objTab.OpenTab(sender, e, gConst.MSG_ID_QTN, gConst.OP_TYPE_VIEW, mstrSQID);
                }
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
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // gVar.SmallTooltip is shared, so it is closed here to keep it from staying open over
            // other controls.
            gVar.SmallTooltip.IsOpen = false;
        }
        private void cboCustomer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
               
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Loaded fires again each time the control returns to view. The first time only focuses
        /// the keyword box, because the constructor already loaded the data. Later it reloads only
        /// when gVar.NeedRefreshQtnList is set, which RefreshGrid clears.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                txtKeywords.Focus();
                mblnFirstTimeLoad = false;
            }
            else
            {
                if (gVar.NeedRefreshQtnList)
                {
                    RefreshGrid(true);
                }
            }

        }
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            try
            {

                // The shared tooltip is closed so it cannot stay open for a row that is no longer
                // selected.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView curRow = (DataRowView)grd.SelectedItem;
                    // Rows are DataRowViews of the page table, so sqid comes from the loaded query
                    // row.
                    mstrSQID = curRow.Row["sqid"].ToString();

                }
                else
                {
                    mstrSQID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        private void cboDeliveryType_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing opens the dropdown so filtered customers are visible at once.
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Exports the full loaded result, not just the current page, with the summary currency,
        /// the date filters as text (null when unset), the totals shown on screen and the
        /// per-currency summary.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = null;

            try
            {

                // Refuses with a message when nothing has been loaded or the result is empty.
                if (mDataSet == null || mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                if (dateVoucherFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                ExcelHelper.ExportQtnList(this, mDataSet, moCurrency, strDateFrom, strDateTo, this.txtTotalQty.Text, this.txtTotalAmount.Text, mlstSummaryByCurrency);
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
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // mDataSet is still null while InitCtrls fills cboPageSize during construction, so
            // that early event is ignored.
            if (mDataSet == null)
            {
                return;
            }

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
            {
                // Saves the new size per user so InitCtrls restores it next time.
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_QTN_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            ShowCurPage(mintCurPage);
        }
        /// <summary>
        /// Works out the page count, clamps the page number, sets the navigation buttons, copies
        /// the page's rows into a new table, fills the rights flags and date text, and binds the
        /// grid. With 45 rows and 20 per page it makes 45 / 20 = 2 pages plus 1 for the remainder
        /// of 5, giving 3; page 3 holds rows 40 to 44.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            int intPageSize;
            int intFromPos;
            int intToPos;

            int intStatusID = 0;
            int intCreateBy;
            try
            {
                if (cboPageSize.SelectedValue == null)
                {
                    // A missing selection falls back to gConst.DEFAULT_PAGE_SIZE.
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                int intTotalRecords;
                intTotalRecords = mDataSet.Tables[0].Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecords);

                mintTotalPage = intTotalRecords / intPageSize;
                if (intTotalRecords % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                // Zero rows give zero pages, which is raised to 1 so the page label reads "1 / 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else
                {
                    if (intCurPage > mintTotalPage)
                    {
                        intCurPage = mintTotalPage;
                    }
                }

                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Four cases: a single page hides all buttons, the first page hides First and
                // Prev, middle pages show all four, and the last page hides Next and Last.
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
                

                //显示当前页
                int intLoop;

                DataTable dtCurPage = new DataTable();
                // Clone copies only the schema; rows are then copied with ImportRow, so the edits
                // below change the page table and not mDataSet.
                dtCurPage = mDataSet.Tables[0].Clone();

                intFromPos = intPageSize * (intCurPage - 1);

                if (intFromPos < 0)
                {
                    intFromPos = 0;
                }

                // The end is clamped to the last row; with zero rows intToPos is -1, so the loop
                // copies nothing.
                intToPos = intFromPos + intPageSize - 1;
                if (intToPos > intTotalRecords - 1)
                {
                    intToPos = intTotalRecords - 1;
                }

                for (intLoop = intFromPos; intLoop <= intToPos; intLoop++)
                {
                    dtCurPage.ImportRow(mDataSet.Tables[0].Rows[intLoop]);
                }


                // Fills the rights flags from the created_by and status_id of each row, with no
                // database call. Edit follows the same rules as HasRightModifyVoucher. Delete is
                // never granted for QTN_STATUS_PLACE_ORDER, even to admins. Creating a sales order
                // needs admin or SoAdd and the status QTN_STATUS_QUOTED.
                for (intLoop = 0; intLoop <= dtCurPage.Rows.Count - 1; intLoop++)
                {

                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;
                    int intHasRightCreateSO = 0;

                    intStatusID = int.Parse(dtCurPage.Rows[intLoop]["status_id"].ToString());
                    intCreateBy = int.Parse(dtCurPage.Rows[intLoop]["created_by"].ToString());


                    if (gVar.gUser.IsAdmin == 1)
                    {

                        intHasRightEdit = 1;

                        if ((intStatusID != gConst.QTN_STATUS_PLACE_ORDER))
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else
                    {

                        if (intCreateBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.SqEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }

                            if (gVar.gUser.SqDelete == 1 && (intStatusID != gConst.QTN_STATUS_PLACE_ORDER))
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else
                        {
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.SqEdit == 1)
                                {
                                    intHasRightEdit = 1;
                                }

                                if (gVar.gUser.SqDelete == 1 && (intStatusID != gConst.QTN_STATUS_PLACE_ORDER))
                                {
                                    intHasRightDelete = 1;
                                }
                            }

                        }

                    }

                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SoAdd == 1)
                    {
                        if (intStatusID == gConst.QTN_STATUS_QUOTED)
                        {
                            intHasRightCreateSO = 1;
                        }
                    }

                    dtCurPage.Rows[intLoop]["has_right_create_so"] = intHasRightCreateSO;
                    dtCurPage.Rows[intLoop]["has_right_edit"] = intHasRightEdit;
                    dtCurPage.Rows[intLoop]["has_right_delete"] = intHasRightDelete;

                    // The SQL gave the date as yyyy-mm-dd; it is parsed back with gFun.StrToDate
                    // and shown in the current culture's short date format.
                    dtCurPage.Rows[intLoop]["voucher_date_new"] = gFun.StrToDate(dtCurPage.Rows[intLoop]["voucher_date_new"].ToString()).ToShortDateString();
                }

                // The grid shows only this page table, so grid edits and selections never reach
                // mDataSet.
                grd.ItemsSource = dtCurPage.DefaultView;
                dtCurPage.Dispose();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
