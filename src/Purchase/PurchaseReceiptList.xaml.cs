/*
 * Lists purchase receipts and purchase returns in a WPF grid, filtered by keyword, supplier, goods
 * code, date range, document type, purchaser and payment status. A search runs LoadDataFromDB. It
 * builds one MySQL query, fills the static mDataSet with every matching row, and then works out
 * overall totals (ShowSummary) and per-currency totals (SummaryByCurrency). ShowCurPage then
 * copies one page of that cached table into a temporary table, fills in per-row edit and delete
 * rights and reformatted dates, and binds it to the grid; the paging buttons and the page-size box
 * only re-slice the cached rows and run no new query. Row icons and double-click open the voucher
 * in a MainWindow tab for viewing, editing or deleting, and a delete raises global refresh flags
 * so other screens reload. Which columns and summaries are visible depends on the user's cost
 * permission and on system parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;
using seltalor.Model;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    public partial class PurchaseReceiptList : UserControl
    {
        /// <summary>
        /// Holds every row of the last query. It is static, so all instances of this control share
        /// it and it outlives any one of them. Paging, totals, row removal and export all read its
        /// first table.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// 1-based number of the page on screen; ShowCurPage clamps it into the range 1 to
        /// mintTotalPage.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Page count that ShowCurPage derives from the row count and the page size; it is zero
        /// only until the first page has been shown.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size last used by ShowCurPage; grd_LoadingRow reads it to number rows continuously
        /// across pages.
        /// </summary>
        private static int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        /// <summary>
        /// Positions in grd.Columns whose visibility Permission switches, so they must match the
        /// grid's column order. LoadDataFromDB and btnCheck_Click also write INDEX_AMOUNT and
        /// INDEX_PAID into SQL as stock_io.voucher_type_id values.
        /// </summary>
        private const int INDEX_AMOUNT = 12;
        private const int INDEX_PAID = 13;
        private const int INDEX_BALANCE_DUE = 14;
        private const int INDEX_STATUS = 15;
        private const int INDEX_FREIGHT_CURRENCY = 16;
        private const int INDEX_FREIGHT_AMOUNT = 17;
        private const int INDEX_FREIGHT_PAID = 18;
        /// <summary>
        /// Position of the first custom-field column, handed to the helper that shows or hides the
        /// custom fields on the grid.
        /// </summary>
        private const int INDEX_CUSTOM_FIELD1 = 19;
        /// <summary>
        /// piid of the selected row. grd_SelectionChanged keeps it up to date and sets it to null
        /// when nothing is selected; grd_MouseDoubleClick opens this voucher.
        /// </summary>
        private String mstrPIID;
        /// <summary>
        /// Column positions of the exchange-rate and tax columns, which are shown only when
        /// multi-currency purchasing or purchase tax is enabled.
        /// </summary>
        private static int INDEX_EX_RATE = 9;
        private static int INDEX_TAX = 11;
        /// <summary>
        /// This control's own supplier list for cboSupplier, filled on demand by LoadSuppliers.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Last key event from the supplier box. The mouse-down handler replays it so that
        /// reopening the drop-down applies the typed filter again.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// One entry per currency, built by SummaryByCurrency and passed to the export.
        /// </summary>
        private List<PurchaseSummaryModel> mlstSummaryByCurrency = new List<PurchaseSummaryModel>();
        /// <summary>
        /// Set by ShowSummary. SummaryByCurrency builds its list only when this is true, so
        /// ShowSummary must run first.
        /// </summary>
        private Boolean mblnHasMultiCurrencyInDS = false;
        /// <summary>
        /// Currency in which the totals are expressed: the single currency found in the data set,
        /// or the primary currency. It is also passed to the export.
        /// </summary>
        private CurrencyClass moCurrency = new CurrencyClass();

        /// <summary>
        /// The order of steps matters: InitCtrls sets the default date range and page size that
        /// LoadDataFromDB and ShowCurPage read, so it runs before RefreshGrid. Permission then sets
        /// column and summary visibility.
        /// </summary>
        public PurchaseReceiptList()
        {
            try
            {
                InitializeComponent();

                // Cleared so that uc_Loaded does not run a second query right after this first
                // load.
                gVar.NeedRefreshReceiveItemsQuery = false;
                // The connection is closed here, so RefreshGrid is passed false and does not close
                // it again.
                MysqlClass.CloseCnn(false);

                InitCtrls();
                RefreshGrid(false);
                Permission();
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Forces suppliers to be reloaded from the database, showing a wait cursor meanwhile.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadSuppliers(true, true);
        }

        /// <summary>
        /// Decides whether a key press should filter the supplier list or start the search. Enter
        /// clicks Search when the text matches a known supplier and something is selected. Enter
        /// without a match, or any key that leaves the box empty, filters the list instead. Other
        /// keys do nothing here, but the event is still saved for the mouse-down handler.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            Boolean blnNeedSearch = false;

            try
            {
                this.mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    Boolean blnAllowPress;
                    blnAllowPress = sysFun.cboCSTextMatch(sender, mcolSuppliers);
                    if ((sender as ComboBox).SelectedValue == null || sysFun.cboCSTextMatch(sender, mcolSuppliers) == false)
                    {
                        blnNeedSearch = true;
                    }
                    else if (blnAllowPress == true)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnNeedSearch = true;
                }
                else
                {
                    blnNeedSearch = false;
                }

                if (blnNeedSearch)
                {
                    // Loads suppliers on first use so that there is something to filter.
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
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Asks the shared helper to load suppliers, reloading from the database when blnReloadData
        /// is true. On success it copies them into mcolSuppliers for cboSupplier. The wait cursor
        /// set here is cleared in finally, so it is reset even when loading throws.
        /// </summary>
        private void LoadSuppliers(Boolean blnShowWaitCursors, Boolean blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }

                if (sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboSupplier, ref this.mcolSuppliers, false, false, false, true);
                    // Clearing this flag stops the mouse-down handler from reloading again on the
                    // next click.
                    gVar.NeedRefreshSupplier_RIQuery = false;
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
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
        /// Fills and binds the supplier list when the drop-down is clicked. It reloads when either
        /// the global or the local list is empty or a refresh flag is set, and binds mcolSuppliers
        /// if nothing is bound yet. When nothing is selected, it applies the last typed filter
        /// again, unless that key was Enter.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0 || this.mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_RIQuery || gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }
                // Binds only when nothing is bound yet, or when the box is empty and has no text,
                // so a list already filtered by typing is kept.
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = this.mcolSuppliers;
                }
                if (cboSupplier.SelectedValue == null && this.mLastKeyEventSearch != null)
                {
                    if (this.mLastKeyEventSearch.Key != Key.Return)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearch, this.mcolSuppliers);
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Sets visibility by permission. Every cost column and summary panel is first collapsed,
        /// then shown only to users who can view cost. The exchange-rate, tax and freight columns
        /// are also gated by their own system parameters. Collapsing first means each call starts
        /// from a known state, whatever an earlier call left.
        /// </summary>
        private void Permission()
        {
            try
            {
                sysFun.SetCustomFiledVisibleOnGrid(gConst.MSG_ID_PURCHASE_RECEIPT, grd, INDEX_CUSTOM_FIELD1);

                // Add New is shown to administrators and to users whose PiAdd flag is 1.
                if (gVar.gUser.PiAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnAddNew.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = System.Windows.Visibility.Collapsed;
                }
                grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_PAID].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_BALANCE_DUE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_STATUS].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_FREIGHT_CURRENCY].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_FREIGHT_AMOUNT].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_FREIGHT_PAID].Visibility = System.Windows.Visibility.Collapsed;

                spTotalTax.Visibility = System.Windows.Visibility.Collapsed;
                spTotalAmountSummary.Visibility = System.Windows.Visibility.Collapsed;
                scrSummaryByCurrency.Visibility = System.Windows.Visibility.Collapsed;
                spTotalAmountSummary.Visibility = System.Windows.Visibility.Collapsed;

                if (gVar.gUser.CanViewCost() == true)
                {
                    scrSummaryByCurrency.Visibility = System.Windows.Visibility.Visible;
                    spTotalAmountSummary.Visibility = System.Windows.Visibility.Visible;

                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Visible;
                    }
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Visible;
                        spTotalTax.Visibility = System.Windows.Visibility.Visible;
                    }
                    grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_PAID].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_BALANCE_DUE].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_STATUS].Visibility = System.Windows.Visibility.Visible;
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        grd.Columns[INDEX_FREIGHT_CURRENCY].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_FREIGHT_AMOUNT].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_FREIGHT_PAID].Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // The check button appears only when the local settings file has is_debug set to
                // 1; a missing key reads as -1 and hides it.
                if (gVar.giniLocal.ReadInt("settings", "is_debug", -1) == 1)
                    btnCheck.Visibility = System.Windows.Visibility.Visible;
                else
                    btnCheck.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Prepares the filter controls before the first query runs.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // The reload flag is worked out again only when it is not already set, so a
                // pending reload is never cleared here.
                if (gVar.NeedReloadSupplier == false)
                    gVar.NeedReloadSupplier = sysFun.NeedReloadCS(false);

                // The default start date is the first day of the month six months back: on day 15
                // the date moves back six months, then back 14 days to day 1. The end date is left
                // empty, so there is no upper bound.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);
                // The page size comes from the per-user saved setting and defaults to 20.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT_LIST, "PAGE_SIZE", "20"), 500);

                EmployeeClass.cboLoadEmployee(this.cboPurchaser, -1, null, true, true, true, false, true, false, false);

                // The first entry has a null id so that the document type box can mean no filter;
                // LoadDataFromDB adds no is_return condition when the selected value is null.
                List<IDTextClass> lstIDText = new List<IDTextClass>();
                lstIDText.Clear();
                lstIDText.Add(new IDTextClass() { id = null, text = null });
                lstIDText.Add(new IDTextClass() { id = gConst.MSG_ID_PURCHASE_RECEIPT.ToString(), text = gFun.ReadTextFromLanguage("20506") });
                lstIDText.Add(new IDTextClass() { id = gConst.MSG_ID_PURCHASE_RETURN.ToString(), text = gFun.ReadTextFromLanguage("20508") });
                this.cboDocType.ItemsSource = lstIDText;

                sysFun.cboLoadPurchasePaymentStatus(this.cboPaymentStatus);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Every fresh query starts again on page 1. The refresh flag is cleared afterwards, so
        /// uc_Loaded will not reload until another screen sets it.
        /// </summary>
        public void RefreshGrid(Boolean blnNeedCloseCnn = true)
        {
            try
            {
                mintCurPage = 1;

                LoadDataFromDB(blnNeedCloseCnn);

                ShowCurPage(mintCurPage);

                gVar.NeedRefreshReceiveItemsQuery = false;
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Builds the list query from the filter controls, runs it into a new mDataSet table named
        /// data, and then recalculates the totals. The select joins supplier, users, buyer,
        /// purchase order, stock lines, goods and payment terms. Because stock lines and goods give
        /// several rows per receipt, distinct folds them back into one row per receipt. Numbers
        /// come back already formatted by MySQL FORMAT with the configured decimals and locale,
        /// which is why ShowSummary strips group separators before parsing.
        /// </summary>
        private void LoadDataFromDB(Boolean blnNeedCloseCnn = true)
        {
            String strSQL, strSQLSuppCondition, strSQLCondition, strKeywords;

            strSQL = "";
            strSQLCondition = "";

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }

                // The per-currency panel is cleared and hidden first; SummaryByCurrency shows it
                // again only when the new data holds several currencies.
                mlstSummaryByCurrency.Clear();
                this.itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = System.Windows.Visibility.Collapsed;

                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                mDataSet = new DataSet();

                strSQLSuppCondition = "";
                // Keywords are matched as lower-case text. The supplier contact lookup returns a
                // list of ids that is later placed inside an IN clause.
                strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    strSQLSuppCondition = sysFun.GetAllSupplierIDByContactInfo(strKeywords);
                }

                // Supplier, buyer and status values go into this command as parameters; the other
                // filters are written into the SQL text through the quoting helpers.
                MySqlCommand cmd = new MySqlCommand() { CommandTimeout = gConst.TIMEOUT_CMD };

                strSQL = "select distinct pi.*, buyer_table.fullname as buyer_name ";
                strSQL += ",DATE_FORMAT(pi.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new ";
                strSQL += ",DATE_FORMAT(pi.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new ";
                strSQL += ",DATE_FORMAT(pi.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new";
                strSQL += ",customer_supplier.cs_name as supplier_name,customer_supplier.cs_code,po.voucher_no as po_no";
                // Placeholders that ShowCurPage fills per row from the user's rights.
                strSQL += ", 0 as has_right_edit,0 as has_right_delete, prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name ";
                // Document type label: rows with is_return=1 get the return name and all other
                // rows the receipt name.
                strSQL += ",(case when pi.is_return=1 then " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_PR));
                strSQL += " else " + gFun.SngQuote(sysFun.GetVoucherTypeName(gConst.DOC_TYPE_PURCHASE_RECEIPT)) + " end ) as doc_type ";
                strSQL += ",FORMAT(pi.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new, ";
                strSQL += " FORMAT(pi.subtotal," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as subtotal_new, ";
                strSQL += " FORMAT(pi.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new, ";
                strSQL += " FORMAT(pi.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_amount_new, ";
                strSQL += " FORMAT(pi.amount_paid," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_paid_new";
                strSQL += ", FORMAT(pi.total_amount-pi.amount_paid," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as balance_due_new";
                // Status text and colour: statuses 2 and 4 share green and are the two matched by
                // the paid filter below, 3 is blue, and any other value gets the default text in
                // black.
                strSQL += ",(case when pi.status_id=4  then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11311"));
                strSQL += " when pi.status_id=2 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11310"));
                strSQL += " when pi.status_id=3 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("11309"));
                strSQL += " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("11308")) + "  end) as status_new";
                strSQL += ",(case when pi.status_id=4  then 'Green' ";
                strSQL += " when pi.status_id=2 then  'Green' ";
                strSQL += " when pi.status_id=3 then 'Blue' ";
                strSQL += " else 'Black' ";
                strSQL += " end) as status_color";
                strSQL += ", FORMAT(pi.total_freight," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_freight_new, ";
                strSQL += " FORMAT(pi.paid_freight," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as paid_freight_new, ";
                strSQL += " FORMAT(pi.total," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_new";
                strSQL += ", pi.currency_id ";

                // Descriptions longer than 100 characters are cut to 100 and end with '...', so a
                // 130-character text shows its first 100 characters plus the dots.
                strSQL += ",if (char_length(pi.description)>100,Concat(SUBSTRING(pi.description, 1, 100),'...'),pi.description) as desc_new ";

                strSQL += ",payment_terms.note as payment_terms_note";

                // With multi-currency purchasing, the currency columns come from the joined
                // currency rows. ex_rate_new is an empty string for rows already in the primary
                // currency and otherwise reads as 1, the row's code, =, the formatted rate, and
                // the primary code.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += ",currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new";
                    strSQL += ",if(pi.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(pi.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP returns 0 when code and symbol are equal, so equal values are shown
                    // once and different ones as the code followed by the symbol.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        strSQL += ",currency_shipping.currency_symbol as currency_symbol_shipping,currency_shipping.currency_code as currency_code_shipping";
                        strSQL += ",Concat('1 ',currency_shipping.currency_code,' = ', FORMAT(pi.ex_rate_shipping, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ") as ex_rate_shipping";
                        strSQL += ",if(STRCMP(currency_shipping.currency_code,currency_shipping.currency_symbol), Concat(currency_shipping.currency_code, ' ',currency_shipping.currency_symbol),Concat(currency_shipping.currency_code, ' ')) as currency_code_and_symbol_shipping ";
                    }
                }
                else
                {
                    // Without multi-currency, every row gets the primary currency as literal
                    // columns and an exchange rate of 1. The same column names therefore exist in
                    // both branches for the grid, ShowSummary and the export.
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    // Code and symbol are shown once when they are equal; otherwise they are
                    // joined with a space.
                    if (gVar.PrimaryCurrency.CurrencyCode.Equals(gVar.PrimaryCurrency.CurrencySymbol) == true)
                    {
                        strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol);
                    }
                    else
                    {
                        strSQL += ",Concat(" + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ",+ ' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + ")";
                    }
                    strSQL += " as currency_code_and_symbol ";
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_shipping ";
                        strSQL += ",1 as ex_rate_shipping";
                        strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_shipping ";
                        if (gVar.PrimaryCurrency.CurrencyCode.Equals(gVar.PrimaryCurrency.CurrencySymbol) == true)
                        {
                            strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol);
                        }
                        else
                        {
                            strSQL += ",Concat(" + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ",+ ' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + ")";
                        }
                        strSQL += " as currency_code_and_symbol_shipping ";
                    }
                }

                // Stock lines and goods are joined only so that the keyword and goods-code filters
                // can match item fields; stock lines are matched on voucher_id and two voucher
                // type values.
                strSQL += " from pi  left join customer_supplier on customer_supplier.row_id=pi.supplier_id  left join user as prepare_person on prepare_person.user_id=pi.created_by  left join user as modify_person on modify_person.user_id=pi.modified_by  left join employee as buyer_table on buyer_table.row_id=pi.buyer_id  left join po on po.poid=pi.poid  left join stock_io on stock_io.voucher_id=pi.piid and stock_io.voucher_type_id in (" + INDEX_AMOUNT.ToString() + "," + INDEX_PAID.ToString() + ") left join goods on goods.goods_id=stock_io.goods_id ";
                strSQL += " left join payment_terms on payment_terms.row_id=pi.payment_terms_id ";

                // The batch join is added only when batch numbers are enabled, and the keyword
                // clause refers to goods_batch_no only under the same flag, so the two must stay
                // in step.
                if (gVar.SysPara.EnabledBatchNo == true)
                {
                    strSQL += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }

                // These joins must be present whenever the multi-currency columns above refer to
                // currency and currency_shipping.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += " left join currency on pi.currency_id=currency.row_id ";
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        strSQL += " left join currency as currency_shipping on pi.currency_id_shipping=currency_shipping.row_id ";
                    }
                }

                // Only valid rows of the current owner are listed.
                strSQL += "  where pi.owner_id=" + gVar.gstrOwnerID + " and pi.is_valid=1  ";

                // All keyword matches are ORed inside one bracket that is ANDed with the other
                // filters, so a row passes when any single field matches.
                if (strKeywords.Length > 0)
                {
                    strSQLCondition = " and (pi.voucher_no like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or po.voucher_no like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or pi.description like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or stock_io.remark like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or goods.goods_name like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or goods.goods_code like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or goods.model like " + gFun.SqlLike(strKeywords);
                    strSQLCondition += " or goods.spec like " + gFun.SqlLike(strKeywords);

                    if (strSQLSuppCondition.Length > 0)
                    {
                        strSQLCondition += " or pi.supplier_id in (" + strSQLSuppCondition + ")";
                    }
                    if (gVar.SysPara.EnabledBatchNo == true)
                    {
                        strSQLCondition += " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledBarcode == true)
                    {
                        strSQLCondition += " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }
                    // When GS1 parsing is enabled and the keywords parse as a GS1 string, its GTIN
                    // is also matched against the barcode.
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite == true)
                    {
                        GS1Class moGS1 = sysFun.ParseGS1(strKeywords);
                        if (moGS1 != null)
                        {
                            strSQLCondition += " or goods.barcode like " + gFun.SqlLike(moGS1.GTIN);
                        }
                    }
                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        if (gVar.SysPara.EnabledRiCustomFiled1)
                        {
                            strSQLCondition += " or pi.custom_field1 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledRiCustomFiled2)
                        {
                            strSQLCondition += " or pi.custom_field2 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledRiCustomFiled3)
                        {
                            strSQLCondition += " or pi.custom_field3 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledRiCustomFiled4)
                        {
                            strSQLCondition += " or pi.custom_field4 like " + gFun.SqlLike(strKeywords);
                        }
                        if (gVar.SysPara.EnabledRiCustomFiled5)
                        {
                            strSQLCondition += " or pi.custom_field5 like " + gFun.SqlLike(strKeywords);
                        }
                    }

                    // Closes the bracket opened with the first keyword match.
                    strSQLCondition += ")";
                }

                // The supplier filter applies only when an item is selected and the box still has
                // text, so clearing the text drops the filter even if a value stays selected.
                if (cboSupplier.SelectedValue != null && cboSupplier.Text.Trim().Length > 0)
                {
                    strSQLCondition += " and pi.supplier_id=@supplier_id";
                    cmd.Parameters.AddWithValue("@supplier_id", cboSupplier.SelectedValue.ToString());
                }

                strKeywords = txtKeywordsGoodsCode.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    strSQLCondition += " and goods.goods_code like " + gFun.SqlLike(strKeywords);
                }

                // Each date bound is added only when its picker has a value, and both bounds
                // compare voucher_date inclusively.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strSQLCondition += " and pi.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strSQLCondition += " and pi.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }

                // No condition is added for the blank entry or for any other id.
                if (cboDocType.SelectedValue != null)
                {
                    String strID = cboDocType.SelectedValue.ToString();
                    if (int.Parse(strID) == gConst.MSG_ID_PURCHASE_RECEIPT)
                    {
                        strSQLCondition += " and pi.is_return=0";
                    }
                    else if (int.Parse(strID) == gConst.MSG_ID_PURCHASE_RETURN)
                    {
                        strSQLCondition += " and pi.is_return=1";
                    }
                }

                if (cboPurchaser.SelectedValue != null)
                {
                    String strEmpID = cboPurchaser.SelectedValue.ToString();
                    strSQLCondition += " and pi.buyer_id=@buyer_id";
                    cmd.Parameters.AddWithValue("@buyer_id", strEmpID);
                }

                // Choosing the paid status matches both status 2 and status 4; any other status is
                // matched exactly through a parameter.
                if (cboPaymentStatus.SelectedValue != null)
                {
                    if (int.Parse(cboPaymentStatus.SelectedValue.ToString()) == gConst.STATUS_PAID)
                    {
                        strSQLCondition += " and pi.status_id in (2,4)";
                    }
                    else
                    {
                        strSQLCondition += " and pi.status_id=@status_id";
                        cmd.Parameters.AddWithValue("@status_id", cboPaymentStatus.SelectedValue.ToString());
                    }
                }

                if (strSQLCondition.Length > 0)
                {
                    strSQL += strSQLCondition;
                }

                // Newest vouchers come first, and piid breaks ties so that rows with the same date
                // keep a fixed order across pages.
                strSQL += " order by pi.voucher_date desc, pi.piid desc ";

                cmd.CommandText = strSQL;
                cmd.Connection = MysqlClass.Connection;
                MySqlDataAdapter dap = new MySqlDataAdapter(cmd);
                // Fills a table named data, which the rest of the code reads as Tables[0].
                dap.Fill(mDataSet, "data");

                // ShowSummary must run before SummaryByCurrency because it sets
                // mblnHasMultiCurrencyInDS, which SummaryByCurrency checks.
                ShowSummary();
                SummaryByCurrency();
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Builds the per-currency breakdown, but only when the result mixes currencies and the
        /// user can view cost; otherwise the panel stays hidden as LoadDataFromDB left it. Rows are
        /// grouped by currency_id. Within each group, purchases (is_return=0) and returns
        /// (is_return=1) are summed separately in that currency, with no exchange-rate conversion,
        /// and the total is the two sums added. Example: receipts of 100 and 50 and a return stored
        /// as 30 give purchases 150, returns 30 and total 180.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (!gVar.gUser.CanViewCost())
                {
                    return;
                }

                if (mblnHasMultiCurrencyInDS == false)
                {
                    return;
                }

                mlstSummaryByCurrency.Clear();

                // The group key is the raw currency_id value, so each distinct id gets its own
                // entry.
                foreach (var group in mDataSet.Tables[0].Rows.Cast<DataRow>().GroupBy(r => r["currency_id"]))
                {
                    var currencyId = group.Key;

                    // 取币种字段（任选一条数据用第一个即可）
                    String strCurrencyCode = group.First()["currency_code_new"].ToString();
                    String strCurrencySymbol = group.First()["currency_symbol_new"].ToString();
                    // 明细汇总
                    decimal decPurchaseAmount = group.Where(r => Convert.ToInt32(r["is_return"]) == 0).Sum(r => Convert.ToDecimal(r["total_amount_new"]));
                    decimal decReturnAmount = group.Where(r => Convert.ToInt32(r["is_return"]) == 1).Sum(r => Convert.ToDecimal(r["total_amount_new"]));
                    decimal decTotalAmount = decPurchaseAmount + decReturnAmount;
                    mlstSummaryByCurrency.Add(new PurchaseSummaryModel()
                    {
                        CurrencySymbol = strCurrencySymbol,
                        CurrencyCode = strCurrencyCode,
                        TotalPurchaseAmount = gFun.Thousands(decPurchaseAmount, gVar.SysPara.AmountDP),
                        TotalReturnAmount = gFun.Thousands(decReturnAmount, gVar.SysPara.AmountDP),
                        TotalAmount = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP)
                    });
                }

                // The list is bound and the panel shown only after every group has been added.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility = System.Windows.Visibility.Visible;

            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
        }

        /// <summary>
        /// Works out the totals shown under the grid from every row of mDataSet, not just the
        /// current page. Quantities and amounts are split by is_return into purchase and return
        /// totals, and the overall totals add the two. When the rows use more than one currency,
        /// each amount and tax is multiplied by that row's ex_rate so that all totals end up in one
        /// currency; an amount of 100 at a rate of 7 adds 700. With a single currency, amounts are
        /// summed as stored. Users who cannot view cost see none of this, and the multi-currency
        /// flag is then left unchanged.
        /// </summary>
        private void ShowSummary()
        {
            int intIndex;
            decimal decTotalQty;
            decimal decTotalAmount;
            decimal decExRate;
            decimal decTax = 0;

            decimal decTotalInQty = 0;
            decimal decTotalInAmount = 0;
            decimal decTotalReturnQty = 0;
            decimal decTotalReturnAmount = 0;
            decimal decTotalTax = 0;

            decimal decTotalPurchaseQty;
            decimal decTotalAmount_Summary;

            try
            {
                if (!gVar.gUser.CanViewCost())
                {
                    return;
                }

                Boolean blnHasMultiCurrenciesInQuery = false;
                String strCurrencySymbol;
                String strCurrencyCode;

                // The shared currency helper fills moCurrency with the data set's currency and
                // reports whether several currencies occur.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    blnHasMultiCurrenciesInQuery = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    // Without multi-currency every row is in the primary currency, so no
                    // conversion takes place.
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrenciesInQuery = false;
                }
                // Kept for SummaryByCurrency and for the export.
                mblnHasMultiCurrencyInDS = blnHasMultiCurrenciesInQuery;
                txtCurrencySymbolSummary1.Text = strCurrencySymbol;
                txtCurrencySymbolSummary2.Text = strCurrencySymbol;
                txtCurrencySymbolSummary3.Text = strCurrencySymbol;
                txtCurrencySymbolSummary6.Text = strCurrencySymbol;
                txtCurrencyCodeTotal.Text = strCurrencyCode;

                for (intIndex = 0; intIndex < mDataSet.Tables[0].Rows.Count; intIndex++)
                {
                    int intIsReturn;

                    intIsReturn = int.Parse(mDataSet.Tables[0].Rows[intIndex]["is_return"].ToString());

                    // The FORMAT output carries group separators, such as 1,234.50 in a locale
                    // that groups with commas; they are removed before parsing.
                    decTotalQty = decimal.Parse(gFun.RemoveNumberGroupSeparator(mDataSet.Tables[0].Rows[intIndex]["total_qty_new"].ToString()));
                    decTotalAmount = decimal.Parse(gFun.RemoveNumberGroupSeparator(mDataSet.Tables[0].Rows[intIndex]["total_amount_new"].ToString()));
                    // ex_rate is the raw column from pi.*, so it is parsed without removing
                    // separators.
                    decExRate = decimal.Parse(mDataSet.Tables[0].Rows[intIndex]["ex_rate"].ToString());
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        decTax = decimal.Parse(mDataSet.Tables[0].Rows[intIndex]["tax_new"].ToString());
                    }

                    // Conversion happens only for mixed currencies; each row's own rate is applied
                    // before the amount is added to the purchase or return total.
                    if (blnHasMultiCurrenciesInQuery)
                    {
                        decTotalAmount *= decExRate;
                        if (gVar.SysPara.EnabledPurchaseTax)
                        {
                            decTax *= decExRate;
                        }
                    }

                    if (intIsReturn == 1)
                    {
                        decTotalReturnQty += decTotalQty;
                        decTotalReturnAmount += decTotalAmount;
                    }
                    else
                    {
                        decTotalInQty += decTotalQty;
                        decTotalInAmount += decTotalAmount;
                    }
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        decTotalTax += decTax;
                    }
                }

                // Overall quantity is purchase quantity plus return quantity, each rounded to the
                // configured quantity decimals for display.
                txtTotalPurchaseQty.Text = gFun.Thousands(decTotalInQty, gVar.SysPara.QtyDP);
                txtTotalReturnQty.Text = gFun.Thousands(decTotalReturnQty, gVar.SysPara.QtyDP);
                decTotalPurchaseQty = decTotalInQty + decTotalReturnQty;
                txtTotalQty.Text = gFun.Thousands(decTotalPurchaseQty, gVar.SysPara.QtyDP);

                if (gVar.gUser.CanViewCost())
                {
                    txtTotalPurchaseAmount.Text = gFun.Thousands(decTotalInAmount, gVar.SysPara.AmountDP);
                    txtTotalReturnAmount.Text = gFun.Thousands(decTotalReturnAmount, gVar.SysPara.AmountDP);
                    decTotalAmount_Summary = decTotalInAmount + decTotalReturnAmount;
                    txtTotalAmount.Text = gFun.Thousands(decTotalAmount_Summary, gVar.SysPara.AmountDP);
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Resets only the text and date filters. Supplier, purchaser, document type and payment
        /// status keep their values, and no query runs until Search is clicked.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                txtKeywordsGoodsCode.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Row headers count across pages: on page 2 with 20 rows per page, the first row (index 0)
        /// shows 21.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Opens the voucher from the row's view icon; the image Tag holds the piid. A lookup of
        /// is_return decides whether the tab opens as a return or as a receipt.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intFunType = -1;

            try
            {
                String strJVID = (sender as Image).Tag.ToString();

                if (MysqlClass.ExistedData("select * from pi where piid=" + strJVID + " and is_return=1 ", false))
                {
                    intFunType = gConst.MSG_ID_PURCHASE_RETURN;
                }
                else
                {
                    intFunType = gConst.MSG_ID_PURCHASE_RECEIPT;
                }
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, intFunType, gConst.OP_TYPE_VIEW, strJVID);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Opens a voucher in a MainWindow tab for editing or viewing, choosing the return or
        /// receipt screen from is_return in the database. The grid is disabled and a wait cursor
        /// shown while the tab opens, and finally restores both even when opening fails.
        /// </summary>
        private void ShowPI(Object sender, MouseButtonEventArgs e, String strPIID, Boolean blnIsEdit)
        {
            int intFunType = -1;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                grd.IsEnabled = false;

                if (MysqlClass.ExistedData("select * from pi where piid=" + strPIID + " and is_return=1 ", false))
                {
                    intFunType = gConst.MSG_ID_PURCHASE_RETURN;
                }
                else
                {
                    intFunType = gConst.MSG_ID_PURCHASE_RECEIPT;
                }

                MainWindow win = (MainWindow)Window.GetWindow(this);

                if (blnIsEdit)
                {
                    win.OpenTab(sender, e, intFunType, gConst.OP_TYPE_EDIT, strPIID);
                }
                else
                {
                    win.OpenTab(sender, e, intFunType, gConst.OP_TYPE_VIEW, strPIID);
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
                grd.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the row's voucher directly in edit mode; unlike the double-click path, it does not
        /// call HasRightModifyVoucher.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                String strPIID = (sender as Image).Tag.ToString();
                ShowPI(sender, e, strPIID, true);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Removes the first cached row whose piid matches; nothing changes when no row matches.
        /// </summary>
        private void RemoveData(String strPIID)
        {
            int intIndex;
            try
            {
                for (intIndex = 0; intIndex < mDataSet.Tables[0].Rows.Count; intIndex++)
                {
                    if (mDataSet.Tables[0].Rows[intIndex]["piid"].ToString().Equals(strPIID))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(intIndex);
                        break;
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Deletes the voucher behind the row's delete icon after the user confirms. It first reads
        /// the voucher number, purchase order id, return flag and voucher date, which are passed to
        /// DeleteClass.DeletePI. The reader is closed before any further call on the same
        /// connection. On success the row is removed, the list reloaded, and flags raised so that
        /// dependent screens refresh their data.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intVoucherType = gConst.DOC_TYPE_PURCHASE_RECEIPT;
            String strVoucherNo = null;
            String strPOID = null;
            String strCreatedDatetimeNew = null;
            MySqlDataReader mySqlDataReader = null;

            try
            {
                MysqlClass.CloseCnn(false);

                String strPIID = (sender as Image).Tag.ToString();

                MySqlCommand cmd = new MySqlCommand("select voucher_no,poid,is_return,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new  from pi where piid=@piid", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@piid", strPIID);
                mySqlDataReader = cmd.ExecuteReader();
                // If no row is found, the voucher number stays null and the type stays a receipt.
                if (mySqlDataReader.Read())
                {
                    if (int.Parse(mySqlDataReader["is_return"].ToString()) == 1)
                    {
                        intVoucherType = gConst.DOC_TYPE_PR;
                    }
                    else
                    {
                        intVoucherType = gConst.DOC_TYPE_PURCHASE_RECEIPT;
                    }
                    strCreatedDatetimeNew = mySqlDataReader["voucher_date_new"].ToString();
                    strVoucherNo = mySqlDataReader["voucher_no"].ToString();
                    // A null poid means there is no purchase order, and strPOID stays null.
                    if (mySqlDataReader["poid"] == DBNull.Value)
                    {
                        strPOID = null;
                    }
                    else
                    {
                        strPOID = mySqlDataReader["poid"].ToString();
                    }
                }
                if (mySqlDataReader != null)
                {
                    if ((mySqlDataReader.IsClosed == false))
                    {
                        mySqlDataReader.Close();
                    }
                    mySqlDataReader = null;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30219") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {                   
                    if (DeleteClass.DeletePI(strPIID, strCreatedDatetimeNew, intVoucherType, strPOID))
                    {
                        gVar.NeedRefreshGoods_Goods = true;
                        // The purchase order list is refreshed only when the voucher came from an
                        // order, that is, when poid is present and not -1.
                        if (strPOID != null && int.Parse(strPOID) != -1)
                            gVar.NeedRefreshPOQuery = true;
                        // RefreshGrid(false) reuses the open connection instead of closing it
                        // first.
                        RemoveData(strPIID);
                        RefreshGrid(false);

                        gVar.NeedRefreshData_SupplierDue = true;
                        gVar.NeedRefreshStatement_SupplierStatement = true;
                        gVar.NeedRefreshRunningAccount = true;
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps back to page 1 of the cached rows without querying again.
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the last page as computed by the previous ShowCurPage.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Below 1, the page is reset without redrawing; on page 1, nothing happens.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// At or past the last page, the counter is clamped and nothing is redrawn.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            mintCurPage++;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Runs a fresh query from the current filters, closing the connection first.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void imgShip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Enter in the keyword box runs the same search as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// Opens a new, empty purchase receipt tab in the main window.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mWin;
                mWin = (MainWindow)Window.GetWindow(this);
                mWin.OpenTab(sender, e, gConst.MSG_ID_PURCHASE_RECEIPT, gConst.OP_TYPE_ADD);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns whether the current user may edit voucher strID. Administrators always may.
        /// Users with the edit right may edit anyone's voucher when they are allowed to edit
        /// others' vouchers, and otherwise only vouchers they created, checked by reading
        /// created_by. Users without the edit right may not. Errors are shown and yield false.
        /// </summary>
        private Boolean HasRightModifyVoucher(String strID, Boolean blnShowMsg = true)
        {
            Boolean blnOK = false;

            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnOK = true;
                    return (blnOK);
                }

                if (gVar.gUser.PiEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnOK = true;
                    }
                    else if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from pi where piid=" + strID, false)) != gVar.gUser.UserID)
                    {
                        if (blnShowMsg)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                        }
                        blnOK = false;
                    }
                    else
                    {
                        blnOK = true;
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {

            }
            return blnOK;
        }

        /// <summary>
        /// Double-click opens the selected voucher in edit mode when HasRightModifyVoucher allows
        /// it and in view mode otherwise; the refusal message is suppressed because view is the
        /// fallback.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Boolean blnIsEdit = false;

            try
            {
                if (mstrPIID == null)
                {
                    return;
                }
                blnIsEdit = HasRightModifyVoucher(mstrPIID, false);
                ShowPI(sender, e, mstrPIID, blnIsEdit);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
  
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Each time the control loads, it reloads only when another screen has flagged the list as
        /// out of date.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (gVar.NeedRefreshReceiveItemsQuery)
            {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Tracks the selected row's piid for double-click, reading it from the DataRowView bound
        /// in ShowCurPage.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drSelected = (DataRowView)grd.SelectedItem;
                    this.mstrPIID = drSelected.Row["piid"].ToString();
                }
                else
                {
                    this.mstrPIID = null;
                }

            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through the shared helper.
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Exports every cached row, not just the current page, together with the totals as
        /// currently displayed, the currency and the per-currency summary. Nothing is exported when
        /// there are no rows, and the button and cursor are restored in finally.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            String strDateFrom = null, strDateTo = null;
            try
            {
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

                ExcelHelper.ExportRiList(this, mDataSet, moCurrency, strDateFrom, strDateTo, this.txtTotalQty.Text, this.txtTotalPurchaseQty.Text, this.txtTotalReturnQty.Text,this.txtTotalTax.Text, this.txtTotalAmount.Text,this.mblnHasMultiCurrencyInDS,this.mlstSummaryByCurrency);
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the supplier drop-down as soon as text is typed, so the filtered list is visible.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Debug check that compares each voucher's header total with the sum of its stock lines.
        /// The header query reads total_amount_after_discount within the owner and date range, and
        /// the document type filter applies only to it. The detail query sums taxed_amount times
        /// ex_rate per voucher_id under the same owner and date conditions. A voucher is listed
        /// when both sides exist and differ as exact decimals; vouchers without stock lines are
        /// skipped. Example: a header of 1000.00 with lines of 600.00 and 400.00 matches, but lines
        /// totalling 999.99 would list its number.
        /// </summary>
        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            String strSQL;

            String strWhere;
            String strDifferences = "";
            try
            {

                strSQL = "select distinct piid,voucher_no,total_amount_after_discount as total from pi";

                // strWhere is kept separate so the same owner and date conditions can be reused on
                // stock_io, which is queried with the same column names.
                strWhere = " where owner_id=" + gVar.gstrOwnerID;
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strWhere += " and voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value, false, false));
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strWhere += " and voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true, false));
                }
                strSQL += strWhere;
                if (cboDocType.SelectedValue != null)
                {
                    String strID = cboDocType.SelectedValue.ToString();
                    if (int.Parse(strID) == gConst.MSG_ID_PURCHASE_RECEIPT)
                    {
                        strSQL += " and pi.is_return=0";
                    }
                    else if (int.Parse(strID) == gConst.MSG_ID_PURCHASE_RETURN)
                    {
                        strSQL += " and pi.is_return=1";
                    }
                }

                DataTable tableMain = MysqlClass.GetDataTable(strSQL);
                strSQL = "select distinct voucher_id as piid,sum(taxed_amount* ex_rate) as total from stock_io " + strWhere + " and voucher_type_id in (" + INDEX_AMOUNT.ToString() + "," + INDEX_PAID.ToString() + ") group by voucher_id  order by voucher_id";
                DataTable tableDetail = MysqlClass.GetDataTable(strSQL);

                // Nested scan: each header row searches the detail rows for its id and stops at
                // the first match.
                for (int i = 0; i < tableMain.Rows.Count; i++)
                {
                    int intID = int.Parse(tableMain.Rows[i]["piid"].ToString());
                    decimal decTotal = decimal.Parse(tableMain.Rows[i]["total"].ToString());
                    for (int j = 0; j < tableDetail.Rows.Count; j++)
                    {
                        if (intID == int.Parse(tableDetail.Rows[j]["piid"].ToString()))
                        {
                            if (decTotal != decimal.Parse(tableDetail.Rows[j]["total"].ToString()))
                            {
                                if (strDifferences.Length > 0)
                                    strDifferences += ",";
                                strDifferences += tableMain.Rows[i]["voucher_no"].ToString();
                            }
                            break;
                        }
                    }
                }

                if (strDifferences.Length > 0)
                {
                    MessageBox.Show("The following trancation number is not accurate:" + strDifferences + "\nplease go to edit page,click Save button again to fix it");
                }
                else
                {
                    MessageBox.Show("All it's accurate");
                }

            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
        }


        /// <summary>
        /// Changing the page size returns to page 1 and saves the choice per user; it does nothing
        /// while no data set exists yet.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataSet == null)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Shows one page of the cached rows. The page count is the row count divided by the page
        /// size, rounded up and at least 1, and the requested page is clamped into range. For
        /// example, 45 rows at 20 per page give 3 pages, and page 3 covers rows 40 to 44 because
        /// the end index is clamped to the last row. With no rows there is one empty page. The
        /// navigation buttons are hidden when there is only one page, and First and Prev, or Next
        /// and Last, are hidden on the first or last page.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intStart = 0, intEnd = 0;
                int intPageSize;

                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                mintPageSize = intPageSize;
                int intCount;
                intCount = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intCount);
                mintTotalPage = intCount / intPageSize;

                if (intCount % intPageSize > 0)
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

                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    if (intCurPage == 1)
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
                }

                // The page is copied into a clone of the cached table, so the per-row rights and
                // reformatted dates below change only this copy. The cached rows keep their SQL
                // date strings for later pages and for the export.
                DataTable dtTemp = new DataTable();
                dtTemp = mDataSet.Tables[0].Clone();

                int intRow;
                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0) intStart = 0;
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intCount - 1) intEnd = intCount - 1;

                for (intRow = intStart; intRow <= intEnd; intRow++)
                {
                    dtTemp.ImportRow(mDataSet.Tables[0].Rows[intRow]);
                }

                intRow = 0;
                for (intRow = 0; intRow < dtTemp.Rows.Count; intRow++)
                {
                    int intRightEdit = 0;
                    int intRightDelete = 0;

                    // Rights per row: administrators get both. The creator gets each right they
                    // hold. Other users get them only when allowed to edit others' vouchers, and
                    // then only the rights they hold.
                    int intCreatedBy = int.Parse(dtTemp.Rows[intRow]["created_by"].ToString());

                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intRightEdit = 1;
                        intRightDelete = 1;
                    }
                    else if (intCreatedBy == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.PiEdit == 1)
                        {
                            intRightEdit = 1;
                        }
                        if (gVar.gUser.PiDelete == 1)
                        {
                            intRightDelete = 1;
                        }
                    }
                    else
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            if (gVar.gUser.PiEdit == 1)
                            {
                                intRightEdit = 1;
                            }
                            if (gVar.gUser.PiDelete == 1)
                            {
                                intRightDelete = 1;
                            }
                        }
                    }
                    dtTemp.Rows[intRow]["has_right_edit"] = intRightEdit;
                    dtTemp.Rows[intRow]["has_right_delete"] = intRightDelete;
                    // Dates arrive from SQL as fixed year-month-day strings and are reformatted
                    // here to the system display format.
                    dtTemp.Rows[intRow]["voucher_date_new"] = gFun.FoarmatDateWithSysFormat(dtTemp.Rows[intRow]["voucher_date_new"].ToString());
                    dtTemp.Rows[intRow]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dtTemp.Rows[intRow]["created_datetime_new"].ToString());
                    dtTemp.Rows[intRow]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dtTemp.Rows[intRow]["modified_datetime_new"].ToString());
                }

                // The grid is bound to the page copy's view, so editing the cached table does not
                // change what is on screen until ShowCurPage runs again.
                grd.ItemsSource = dtTemp.DefaultView;
                dtTemp.Dispose();
            }
            catch (Exception f)
            {
                MessageBox.Show(f.Message);
            }
        }
    }
}
