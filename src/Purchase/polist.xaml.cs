/*
 * Lists purchase orders in a paged grid, with a filter bar, quantity and amount totals, and
 * per-row actions that open other tabs. The constructor and Search call RefreshGrid, which calls
 * LoadDataFromDB. LoadDataFromDB builds one MySQL query from the filter controls, fills the static
 * mDataSet, and then runs ShowSummary followed by SummaryByCurrency. ShowCurPage then copies one
 * page of rows into a fresh table, adds per-user right flags and binds it to the grid. The page
 * fields and mDataSet are static, so every instance of this control shares them. Paging, export
 * and the summaries all read table 0 of the last query.
 */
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
    /// <summary>
    /// POList.xaml 的交互逻辑
    /// </summary>
    public partial class POList : UserControl
    {
        /// <summary>
        /// Full result of the last query, not just the visible page. LoadDataFromDB replaces it
        /// with a new DataSet on each load. Table 0 (filled as "query") feeds paging, both
        /// summaries and export. Being static, it is shared by every POList instance.
        /// </summary>
        private static DataSet mDataSet = null;       
        /// <summary>
        /// 1-based page number. ShowCurPage clamps it into 1..mintTotalPage and writes the clamped
        /// value back. grd_LoadingRow uses it to number rows.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Set by ShowCurPage to the number of pages. It is at least 1, even when the query
        /// returned no rows.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Rows per page. ShowCurPage re-reads it from cboPageSize on every call and falls back to
        /// the default when nothing is selected.
        /// </summary>
        private static int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;

        /// <summary>
        /// Supplier items bound to cboSupplier. LoadSuppliers copies them from the in-memory
        /// customer/supplier list, and the key-up and mouse-down handlers search them.
        /// </summary>
        private ObservableCollection<MyClass.CSClass> mcolSuppliers = new ObservableCollection<MyClass.CSClass>();
        /// <summary>
        /// Lets uc_Loaded put focus on the keyword box only the first time the control is loaded,
        /// since Loaded can fire again later.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// poid of the selected grid row, or null when nothing is selected. grd_SelectionChanged
        /// keeps it current and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrPOID;
        /// <summary>
        /// Last key event seen by the supplier combobox. The mouse-down handler replays it to rerun
        /// the search when no supplier is selected.
        /// </summary>
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Per-currency totals built by SummaryByCurrency. The list is shown in
        /// itemsSummaryByCurrency and passed to the Excel export.
        /// </summary>
        private List<Model.PurchaseSummaryModel> mlstSummaryByCurrency = new List<Model.PurchaseSummaryModel>();
        /// <summary>
        /// Set by ShowSummary. When true, totals are converted by each row's exchange rate and
        /// SummaryByCurrency builds the per-currency list. SummaryByCurrency must run after
        /// ShowSummary so that it reads the current value.
        /// </summary>
        private bool mblnHasMultiCurrencyInDS=false;
        /// <summary>
        /// Currency used for the total labels and the export. ShowSummary fills it from the query
        /// in multi-currency mode and replaces it with the primary currency object otherwise.
        /// </summary>
        private MyClass.CurrencyClass moCurrency = new MyClass.CurrencyClass();
        /// <summary>
        /// Column index passed to SetCustomFiledVisibleOnGrid for the first custom field.
        /// </summary>
        private const int INDEX_CUSTOM_FIELD1 = 18;
        /// <summary>
        /// Positions in grd.Columns of the exchange-rate, subtotal, tax, amount and deposit
        /// columns. Permission shows or hides columns by these numbers, so they must match the
        /// grid's column order.
        /// </summary>
        private static int INDEX_EX_RATE = 13;
        private static int INDEX_SUBTOTAL = 14;
        private static int INDEX_TAX = 15;
        private static int INDEX_AMOUNT = 16;
        private static int INDEX_DEPOSITE = 17;


        /// <summary>
        /// Builds the control in a fixed order: close the shared connection, clear the
        /// pending-refresh flag, fill the filter controls, load and show page 1, then apply column
        /// and button rights.
        /// </summary>
        public POList()
        {
            try
            {
                InitializeComponent();

                // The connection is closed just above, so RefreshGrid is called with false and
                // does not close it a second time.
                MyClass.MysqlClass.CloseCnn();
                MyClass.gVar.NeedRefreshPOQuery = false;

                InitCtrls();               
                // Filters must be initialised first, because the query reads the default
                // voucher-from date and the other filter controls.
                RefreshGrid(false);
                Permission();

            }
            catch (Exception ex)
            {
                // Any failure during construction is shown to the user, and the control is still
                // created.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Context-menu refresh: reloads the supplier list from the database with the wait cursor
        /// shown.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {            
            LoadSuppliers(true, true);            
        }

        /// <summary>
        /// Handles key-up in the supplier box. Enter with a matching selected supplier runs the PO
        /// search. Enter without a selection or a match, or any key that leaves the box empty, runs
        /// the combobox supplier search instead. Any other key does nothing here.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool blnSearchNeeded = false;
            try
            {
                // Stored even when no search runs, so a later mouse-down can replay the typed
                // text.
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    // Whether the typed text matches a supplier in the list; this decides if Enter
                    // starts the PO search.
                    var blnHitEnter = MyClass.sysFun.cboCSTextMatch(sender, mcolSuppliers);
                    // No selection or no text match means the user is still looking for a
                    // supplier, so the combobox list is filtered instead of searching orders.
                    if ((sender as System.Windows.Controls.ComboBox).SelectedValue == null || !MyClass.sysFun.cboCSTextMatch(sender, mcolSuppliers))
                    {
                        blnSearchNeeded = true;
                    }
                    else if (blnHitEnter)
                    {
                        // Raising Click sends Enter through the same path as pressing the Search
                        // button, and the supplier search is skipped.
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as System.Windows.Controls.ComboBox).Text.Trim().Length <= 0 )
                {
                    blnSearchNeeded = true;                    
                }
                else
                {
                    // Ordinary typing does not search here. PreviewTextInput opens the dropdown,
                    // and mouse-down replays the last key.
                    blnSearchNeeded = false;
                }

                if (blnSearchNeeded)
                {
                    // Loads suppliers lazily on the first search, reloading from the database only
                    // when the global reload flag asks for it.
                    if (mcolSuppliers.Count == 0)
                    {
                        LoadSuppliers(true, MyClass.gVar.NeedReloadCustomerComboBox);
                    }
                    
                    // Searches only when the list has items; the load above can leave it empty.
                    if (mcolSuppliers.Count > 0)
                    {
                        MyClass.sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        //refresh from db
        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData=false)
        {
            // Loads customers/suppliers into memory, from the database when blnReloadData is true.
            // Only when that load reports success does it copy them into mcolSuppliers and clear
            // the per-screen refresh flag. The wait cursor is set and cleared only when the caller
            // asks for it.
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                // On a false result, mcolSuppliers and NeedRefreshSupplier_POQuery are left
                // unchanged, so a later mouse-down tries again.
                if (MyClass.sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {

                    MyClass.sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    // Clearing this flag stops the mouse-down handler from reloading again until
                    // another screen sets it.
                    MyClass.gVar.NeedRefreshSupplier_POQuery = false;
                }                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Restores the cursor only when this call changed it, so callers that manage the
                // cursor themselves keep theirs.
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }


        /// <summary>
        /// Before the dropdown opens, reloads suppliers if either list is empty or a refresh/reload
        /// flag is set. It binds the list if the combobox is unbound or shows nothing, and replays
        /// the last non-Enter key search when nothing is selected.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MyClass.gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || MyClass.gVar.NeedRefreshSupplier_POQuery || MyClass.gVar.NeedReloadSupplier)
                {
                    // A database reload happens only when NeedReloadSupplier is set. The other
                    // conditions only recopy the in-memory list.
                    LoadSuppliers(true, MyClass.gVar.NeedReloadSupplier);
                }
                
                // Rebinds when the source is missing, or when the box shows no items and has no
                // text, so a filtered-out empty view is reset.
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                // Enter is excluded because Enter has already been handled by the key-up handler.
                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch!=null && mLastKeyEventSearch.Key!= Key.Return)
                {
                    MyClass.sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                }                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies user rights to the grid and totals. The Add button needs PoAdd or admin. All
        /// cost columns and total panels are hidden first, then shown only to users who can view
        /// cost. Within that, the exchange-rate column also needs multi-currency purchasing and the
        /// tax column and total need purchase tax. Because it runs after the first load, it changes
        /// column visibility without touching data.
        /// </summary>
        private void Permission()
        {
            MyClass.sysFun.SetCustomFiledVisibleOnGrid(MyClass.gConst.MSG_ID_PO, grd, INDEX_CUSTOM_FIELD1);

            if (MyClass.gVar.gUser.PoAdd == 1 || MyClass.gVar.gUser.IsAdmin == 1)
            {
                btnAddNewOrder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnAddNewOrder.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Hide everything first so the rules below only ever turn columns on; this makes the
            // outcome independent of the grid's initial state.
            grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Collapsed;
            spTotalAmount.Visibility = System.Windows.Visibility.Collapsed;
            spTotalTax.Visibility = System.Windows.Visibility.Collapsed;
           

            grd.Columns[INDEX_SUBTOTAL].Visibility = System.Windows.Visibility.Collapsed;
            grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Collapsed;
            grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Collapsed;
            grd.Columns[INDEX_DEPOSITE].Visibility = System.Windows.Visibility.Collapsed;

            // Amount and deposit columns and the amount total are shown to every cost viewer. The
            // tax and exchange-rate parts also depend on system settings.
            if (MyClass.gVar.gUser.CanViewCost())
            {
                if (MyClass.gVar.SysPara.EnableMCurrencyPurchase) { 
                    grd.Columns[INDEX_EX_RATE].Visibility = System.Windows.Visibility.Visible;
                }

                grd.Columns[INDEX_SUBTOTAL].Visibility = System.Windows.Visibility.Visible;
                if (MyClass.gVar.SysPara.EnabledPurchaseTax)
                {
                    spTotalTax.Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Visible;
                }  
                
                grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Visible;
                grd.Columns[INDEX_DEPOSITE].Visibility = System.Windows.Visibility.Visible;

                spTotalAmount.Visibility = System.Windows.Visibility.Visible;
            }
        }



        /// <summary>
        /// Sets the filter defaults and decides whether suppliers need reloading. Purchasers fill
        /// cboPurchaser, the status list fills cboOrderStatus, and the page-size list uses the
        /// per-user saved value with "20" as the fallback.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // Checks only when no reload is pending yet, so a flag set elsewhere is not
                // cleared here.
                if (!MyClass.gVar.NeedReloadSupplier)
                {
                    MyClass.gVar.NeedReloadSupplier = MyClass.sysFun.NeedReloadCS(false);
                }

                MyClass.EmployeeClass.cboLoadEmployee(cboPurchaser, -1, null);

                // Moves back six months, then subtracts today's day-of-month minus one to reach
                // day 1. For example, on day 20 the date shifts six months and AddDays(-19) lands
                // on day 1.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);

                cboOrderStatus.ItemsSource = MyClass.gVar.lstPOStatus;

                // The saved value is read per user under the PO list id, so each user keeps their
                // own page size.
                MyClass.sysFun.cboLoadPaging(cboPageSize, MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PO_LIST, "PAGE_SIZE", "20"));
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }





        /// <summary>
        /// Reloads the query and shows page 1. Pass false only when the caller has already closed
        /// the shared connection.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {                
                // A new query can return fewer pages, so paging starts again from the first page.
                mintCurPage = 1;

                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);  

                // Clears the flag set by other screens, so uc_Loaded does not requery again.
                MyClass.gVar.NeedRefreshPOQuery = false;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);              
            }
        }


        /// <summary>
        /// Builds the SELECT from system settings and the filter controls, fills a new mDataSet,
        /// then computes the totals. SQL fragments are added in a fixed order: columns, joins,
        /// owner filter, keyword group, other filters, ordering. Optional joins and the columns or
        /// conditions that need them are switched by the same settings. Errors are shown in a
        /// message box, leaving whatever mDataSet holds at that point.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn)
        {
            string strSQL;
            string strCustomMatchSQL="", strWhere="";
          
            try
            {
                // Clears the per-currency panel first, so it stays hidden when SummaryByCurrency
                // returns early for single-currency results or users without cost rights.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;
                
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A fresh DataSet means Fill creates "query" as Tables[0] with only this query's
                // rows.
                mDataSet = new DataSet();


                // Keywords are trimmed and lowercased before being used in every LIKE condition
                // below.
                string strCriteria = txtKeywords.Text.Trim().ToLower();

                if (strCriteria.Length > 0)
                {
                    // Supplier ids whose contact details match the keyword. A non-empty result
                    // becomes an IN list inside the keyword group.
                    strCustomMatchSQL = MyClass.sysFun.GetAllSupplierIDByContactInfo(strCriteria);
                }


                // DISTINCT collapses the repeats made by the po_detail and goods joins, because
                // only order-level columns are selected. is_related_so_note is an empty
                // placeholder that ShowCurPage fills per row. Quantities are formatted to QtyDP in
                // the MySQL locale, and ShowSummary parses them back. The unreceived figure is 0
                // when more was received than ordered: ordered 10 and received 12 gives 0, while
                // ordered 10 and received 4 gives 6.
                strSQL = "select distinct po.*, " +
                    "'' as is_related_so_note, " +  //是否由SO生成
                         "DATE_FORMAT(po.voucher_date, '%Y-%m-%d')  as voucher_date_new, " +
                    "DATE_FORMAT(po.ship_date, '%Y-%m-%d')  as ship_date_new, " +
                    "FORMAT(po.total_qty," + MyClass.gVar.SysPara.QtyDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as total_qty_new, " +
                    " FORMAT(po.total_rec_qty," + MyClass.gVar.SysPara.QtyDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as total_rec_qty_new, " +

                    " if ((po.total_qty-po.total_rec_qty)>=0,FORMAT(po.total_qty-po.total_rec_qty," + MyClass.gVar.SysPara.QtyDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + "),0)  as total_un_rec_qty_new" +
                    ",po.currency_id";

                // Descriptions over 100 characters are cut to their first 100 and followed by
                // "...".
                strSQL += ",if (char_length(po.description)>100,Concat(SUBSTRING(po.description, 1, 100),'...'),po.description) as desc_new ";
                strSQL += ",payment_terms.note as payment_terms_note";

                // Multi-currency mode takes code and symbol from the joined currency row.
                // ex_rate_new is empty for primary-currency orders; otherwise it reads "1 <code> =
                // <rate> <primary code>", with the rate formatted to ExchangeRateDP.
                if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += ", currency.currency_symbol as currency_symbol_new" +
                        ",currency.currency_code as currency_code_new  ";
                    
                    strSQL += ",if(po.currency_id=" + MyClass.gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(po.ex_rate, " + MyClass.gVar.SysPara.ExchangeRateDP.ToString() + ", " + seltalor.MyClass.gFun.GetMySQLLocale() + "),' '," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is non-zero when code and symbol differ. In that case both are shown;
                    // otherwise the code is shown alone, followed by a space.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                } else
                {
                    // Single-currency mode puts primary-currency constants into the same column
                    // names, so the grid, summaries and export work unchanged.
                    strSQL += ","+MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += "," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                 
                // Amounts are formatted to AmountDP. StatusColor and status_name map done and
                // partly done, and every other status falls to the else branch.
                // is_visible_of_ship_btn is 0 only for done orders. The three right columns start
                // at 0 and ShowCurPage overwrites them per row.
                strSQL = strSQL +    ",FORMAT(po.subtotal," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as subtotal_new, " +
                    " FORMAT(po.tax," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as tax_new, " +
                    " FORMAT(po.total_amount," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as total_amount_new, " +
                    " FORMAT(po.deposit," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as deposit_new, " +
                    "customer_supplier.cs_name as supplier_name,customer_supplier.cs_code, " +
                    "buyer_table.fullname as buyer_name," +
                    "prepare_person.fullname as prepared_by_name," +
                    "modify_person.fullname as modified_by_name, " +                    
                    " (CASE po.status_id " +
                    " when " + MyClass.gConst.STATUS_DONE + " then 'Green' " +
                    " when " + MyClass.gConst.STATUS_PARTLY_DONE + " then 'Blue' " +
                    " else 'Red' end) as StatusColor, " +

                     " (CASE po.status_id " +
                    " when " + MyClass.gConst.STATUS_DONE + " then 0 " +
                    " else 1 end) as is_visible_of_ship_btn, " +

                    " (CASE po.status_id " +  
                     " when " + MyClass.gConst.STATUS_DONE + " then " + 
                     MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10576")) +
                     " when " + MyClass.gConst.STATUS_PARTLY_DONE + " then " +
                     MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10574")) +
                    " else " + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10573")) +
                    " end) as status_name, " +

                     " 0 as has_right_rec_goods," +
                     " 0 as has_right_edit," +
                     " 0 as has_right_delete ";


                // LEFT JOINs keep orders that have no details, no supplier or no buyer. Such
                // orders still match when no keyword is given.
                strSQL = strSQL + " from po " +
                     " left join po_detail on po_detail.poid=po.poid " +
                     " left join po_status on po_status.status_id=po.status_id " +
                     " left join customer_supplier on customer_supplier.row_id=po.supplier_id " +
                     " left join goods on goods.goods_id=po_detail.goods_id " +
                     " left join employee as buyer_table on buyer_table.row_id=po.buyer_id " +
                     " left join user as prepare_person on prepare_person.user_id=po.created_by " +
                     " left join user as modify_person on modify_person.user_id=po.modified_by ";

               strSQL += " left join payment_terms on payment_terms.row_id=po.payment_terms_id ";

                // Must stay switched by the same setting as the currency columns above; otherwise
                // the SELECT would name a table that is not joined.
                if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL+=" left join currency on po.currency_id=currency.row_id ";
                }

                // The SO tables are joined only when purchasing by SO is enabled. The
                // so.voucher_no keyword condition below depends on this join and uses the same
                // switch.
                if (MyClass.gVar.SysPara.EnabledPurchaseBySO)
                {
                    strSQL+= " left join so_detail on po_detail.row_id_of_so_detail = so_detail.row_id " +
                        " left join so on so.soid = so_detail.soid ";  
                }
                


                // The owner filter is always present, so every condition added to strWhere can
                // start with " and".
                strSQL = strSQL + "  where po.owner_id=" + MyClass.gVar.gstrOwnerID;

                if (strCriteria.Length > 0)
                {
                    // All keyword matches are ORed inside one parenthesis, closed after the
                    // optional parts. The group as a whole is then ANDed with the other filters.
                    strWhere = " and (goods.goods_name like " + MyClass.gFun.SqlLike(strCriteria) + 
                        " or goods.goods_code like " + MyClass.gFun.SqlLike(strCriteria) + 
                        " or goods.barcode like " + MyClass.gFun.SqlLike(strCriteria) + 
                        " or goods.model like " + MyClass.gFun.SqlLike(strCriteria) + 
                        " or goods.spec like " + MyClass.gFun.SqlLike(strCriteria) +
                        " or po.voucher_no like " + MyClass.gFun.SqlLike(strCriteria) +
                        " or customer_supplier.cs_name like " + MyClass.gFun.SqlLike(strCriteria) + 
                        " or customer_supplier.cs_code like " + MyClass.gFun.SqlLike(strCriteria) + 
                        " or po.description like " + MyClass.gFun.SqlLike(strCriteria);

                    if (MyClass.gVar.SysPara.EnabledPurchaseBySO)
                    {
                         strWhere += " or so.voucher_no like " + MyClass.gFun.SqlLike(strCriteria) ;
                    }

                    // Each custom field is searched only when custom fields are enabled as a whole
                    // and that field is enabled too.
                    if (MyClass.gVar.SysPara.EnabledPoCustomFileds)
                    {
                        if (MyClass.gVar.SysPara.EnabledPoCustomFiled1)
                        {
                            strWhere+=" or po.custom_field1 like " + MyClass.gFun.SqlLike(strCriteria);
                        }
                        if (MyClass.gVar.SysPara.EnabledPoCustomFiled2)
                        {
                            strWhere += " or po.custom_field2 like " + MyClass.gFun.SqlLike(strCriteria);
                        }
                        if (MyClass.gVar.SysPara.EnabledPoCustomFiled3)
                        {
                            strWhere += " or po.custom_field3 like " + MyClass.gFun.SqlLike(strCriteria);
                        }
                        if (MyClass.gVar.SysPara.EnabledPoCustomFiled4)
                        {
                            strWhere += " or po.custom_field4 like " + MyClass.gFun.SqlLike(strCriteria);
                        }
                        if (MyClass.gVar.SysPara.EnabledPoCustomFiled5)
                        {
                            strWhere += " or po.custom_field5 like " + MyClass.gFun.SqlLike(strCriteria);
                        }
                    }

                    if (MyClass.gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When the keyword parses as GS1 data, its GTIN is also matched against
                        // goods barcodes. Otherwise no condition is added.
                        MyClass.GS1Class oGS1 = MyClass.sysFun.ParseGS1(strCriteria);
                        if (oGS1 != null)
                        {
                            strWhere+=" or goods.barcode like " + MyClass.gFun.SqlLike(oGS1.GTIN);
                        }
                    }

                    if (strCustomMatchSQL.Length > 0)
                    {
                        strWhere += " or po.supplier_id in (" + strCustomMatchSQL + ")";
                    }

                    // Closes the keyword group opened above; it must follow every optional OR.
                    strWhere += ")";
                }


                // Requires non-empty text as well, so a cleared box ignores a leftover
                // SelectedValue.
                if ((cboSupplier.SelectedValue != null) && cboSupplier.Text.Trim().Length > 0)
                {
                    strWhere += " and po.supplier_id=" + cboSupplier.SelectedValue.ToString();
                }                
                if (cboPurchaser.SelectedValue != null)
                {
                    string strBuyerID= cboPurchaser.SelectedValue.ToString();
                    strWhere += " and po.buyer_id=" + strBuyerID;
                }                

                if (cboOrderStatus.SelectedValue != null)
                {
                    string strStatusID = cboOrderStatus.SelectedValue.ToString();
                    // The unfinished choice is not a stored status. It expands to not-started or
                    // partly-done orders.
                    if (int.Parse(strStatusID) == MyClass.gConst.STATUS_NOT_DONE)    //unfinished
                    {
                        strWhere += " and (po.status_id=" + MyClass.gConst.STATUS_NOT_STARTED_YET.ToString() + " or po.status_id=" + (MyClass.gConst.STATUS_PARTLY_DONE).ToString() + ")";
                    }
                    else
                    {
                        strWhere += " and po.status_id=" + strStatusID;
                    }
                }
                // Date bounds are inclusive. Each bound is added only when its picker has a value.
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strWhere += " and po.voucher_date>=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strWhere += " and po.voucher_date<=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }
                if (dateShipFrom.SelectedDate.HasValue)
                {
                    strWhere += " and po.ship_date>=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateShipFrom.SelectedDate.Value));
                }
                if (dateShipTo.SelectedDate.HasValue)
                {
                    strWhere += " and po.ship_date<=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateShipTo.SelectedDate.Value));
                }

                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }


                // Newest voucher date first, with poid breaking ties. Pages are cut in this order.
                strSQL += " order by po.voucher_date desc,po.poid desc ";

                MySqlCommand mycmd = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection);
                mycmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                MySqlDataAdapter myData = new MySqlDataAdapter(mycmd);

                // Runs with the shared connection and the command timeout set above.
                myData.Fill(mDataSet, "query");


                // ShowSummary must come first because it sets mblnHasMultiCurrencyInDS, which
                // SummaryByCurrency checks.
                ShowSummary();
                SummaryByCurrency();
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the per-currency totals panel when the result mixes currencies and the user can
        /// view cost. Rows are grouped by currency_id, code and symbol come from the first row of
        /// each group, and formatted amount and deposit values are converted back to decimal and
        /// summed. Otherwise it returns and the panel stays hidden as LoadDataFromDB left it.
        /// </summary>
        private void SummaryByCurrency()
        {
            try
            {
                if (!MyClass.gVar.gUser.CanViewCost())
                {
                    return;
                }

                if (!mblnHasMultiCurrencyInDS)
                {
                    return;
                }

                // The list is rebuilt from scratch on every call, so groups from an earlier query
                // do not remain.
                mlstSummaryByCurrency.Clear();

                //按照币种汇总
                var query = from v in mDataSet.Tables[0].Rows.Cast<DataRow>()
                            group v by v["currency_id"] into g
                            select new
                            {
                                g.Key,
                                currency_code = g.First()["currency_code_new"].ToString(),
                                currency_symbol = g.First()["currency_symbol_new"].ToString(),
                                totalamount = g.Sum(r => Convert.ToDecimal(r["total_amount_new"])),
                                totaldeposit = g.Sum(r => Convert.ToDecimal(r["deposit_new"]))
                            };
                foreach (var q in query)
                {
                    mlstSummaryByCurrency.Add(new Model.PurchaseSummaryModel()
                    {
                        CurrencySymbol = q.currency_symbol,
                        CurrencyCode = q.currency_code,
                        TotalAmount = MyClass.gFun.Thousands(q.totalamount, MyClass.gVar.SysPara.AmountDP),
                        TotalDeposit = MyClass.gFun.Thousands(q.totaldeposit, MyClass.gVar.SysPara.AmountDP)
                    });
                }

                // The panel becomes visible only after the list is complete. An exception above
                // leaves it hidden.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Totals quantities, tax, amount and deposit over all rows of mDataSet, not just the
        /// visible page, and writes them to the total labels. It returns at once for users without
        /// cost rights, so none of the labels, including quantities, are updated for them. In
        /// mixed-currency results each money value is multiplied by its row's exchange rate before
        /// summing.
        /// </summary>
        private void ShowSummary()
        {            
            int i;
            decimal decPONum = 0, decTotalAmount = 0, decDeposit = 0, decTotalRecQty=0, decTotalUnrecQty=0, decTotalTax=0;
            decimal decDetailSum, decCurDeposit, decCurTax, decDecimal;
            string strCurrencySymbol, strCurrencyCode;

            try
            {
                 if (!MyClass.gVar.gUser.CanViewCost())
                {
                    return;
                }


                 // GetUnifiedCurrencyFromDataSet fills moCurrency and reports whether the rows use
                 // more than one currency. That result decides whether conversion happens below.
                 if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                 {                     
                     MyClass.CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);                     

                     mblnHasMultiCurrencyInDS = moCurrency.HasMultiCurrenciesInQuery;

                     strCurrencySymbol = moCurrency.CurrencySymbol;
                     strCurrencyCode = moCurrency.CurrencyCode;
                 }
                 else
                 {
                     // Without multi-currency purchasing, moCurrency becomes the primary currency
                     // object and no conversion is applied.
                     moCurrency = MyClass.gVar.PrimaryCurrency;

                     strCurrencySymbol = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                     strCurrencyCode = MyClass.gVar.PrimaryCurrency.CurrencyCode;

                     mblnHasMultiCurrencyInDS = false;
                 }



                // Quantity totals are plain sums with no currency involved.
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    decPONum = decPONum + decimal.Parse(mDataSet.Tables[0].Rows[i]["total_qty_new"].ToString());
                    decTotalRecQty = decTotalRecQty + decimal.Parse(mDataSet.Tables[0].Rows[i]["total_rec_qty_new"].ToString());
                    decTotalUnrecQty = decTotalUnrecQty + decimal.Parse(mDataSet.Tables[0].Rows[i]["total_un_rec_qty_new"].ToString());  

                    if (MyClass.gVar.SysPara.EnableMCurrencyPurchase) { 
                        // Reads the raw ex_rate column from po.*, not the formatted ex_rate_new
                        // text, rounded to ExchangeRateDP. The value is 1 when multi-currency is
                        // off.
                        decDetailSum = MyClass.gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["ex_rate"].ToString()), MyClass.gVar.SysPara.ExchangeRateDP);
                    }
                    else
                    {
                        decDetailSum = 1;
                    }

                    if (MyClass.gVar.gUser.CanViewCost())
                    {
                        if (MyClass.gVar.SysPara.EnabledPurchaseTax)
                        {
                            decCurTax = decimal.Parse(mDataSet.Tables[0].Rows[i]["tax_new"].ToString());
                            // Conversion applies only to mixed results. For example, tax 10.00 at
                            // rate 7.1 adds 71.00. Each row is rounded to AmountDP before it is
                            // added, so the total is a sum of rounded values.
                            if (mblnHasMultiCurrencyInDS)
                            {
                                decCurTax = decCurTax * decDetailSum;
                            }                            
                        }
                        else
                        {
                            decCurTax = 0;
                        }
                        decTotalTax = decTotalTax + MyClass.gFun.MyRound(decCurTax, MyClass.gVar.SysPara.AmountDP);

                        decDecimal = decimal.Parse(mDataSet.Tables[0].Rows[i]["total_amount_new"].ToString());
                        // Same conversion and per-row rounding as tax. A single-currency result is
                        // summed in its own currency and labelled with that currency below.
                        if (mblnHasMultiCurrencyInDS)
                        {
                            decDecimal = decDecimal * decDetailSum;
                        }
                        decTotalAmount = decTotalAmount + MyClass.gFun.MyRound(decDecimal, MyClass.gVar.SysPara.AmountDP);

                        decCurDeposit = decimal.Parse(mDataSet.Tables[0].Rows[i]["deposit_new"].ToString());
                        if (mblnHasMultiCurrencyInDS)
                        {
                            decCurDeposit = decCurDeposit * decDetailSum;
                        }
                        decDeposit = decDeposit + MyClass.gFun.MyRound(decCurDeposit, MyClass.gVar.SysPara.AmountDP);

                    }
                }

                // Quantities are formatted with thousands separators at QtyDP.
                txtTotalQty.Text = MyClass.gFun.Thousands(decPONum, MyClass.gVar.SysPara.QtyDP);
                txtTotalRecQty.Text = MyClass.gFun.Thousands(decTotalRecQty, MyClass.gVar.SysPara.QtyDP);
                txtTotalUnRecQty.Text = MyClass.gFun.Thousands(decTotalUnrecQty, MyClass.gVar.SysPara.QtyDP);

                if (MyClass.gVar.gUser.CanViewCost())
                {
                    if (MyClass.gVar.SysPara.EnabledPurchaseTax)
                    {
                        // The tax label is written only when purchase tax is on. Otherwise it
                        // keeps its earlier text and its panel stays hidden by Permission.
                        txtTotalTax.Text = strCurrencySymbol + MyClass.gFun.Thousands(decTotalTax, MyClass.gVar.SysPara.AmountDP);
                    }

                    // Shows which currency the totals are in: the unified currency, or the primary
                    // one.
                    txtCurrencyCodeTotal.Text = strCurrencyCode;

                    txtTotalAmount.Text = strCurrencySymbol + MyClass.gFun.Thousands(decTotalAmount, MyClass.gVar.SysPara.AmountDP);
                    txtTotalDeposit.Text = strCurrencySymbol + MyClass.gFun.Thousands(decDeposit, MyClass.gVar.SysPara.AmountDP);
                }                   
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Resets the keyword, purchaser, status and date filters. The supplier box and page size
        /// are left unchanged. Nothing is queried until Search is run.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";

                cboPurchaser.SelectedItem = null;  
                cboOrderStatus.SelectedItem = null;

                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages, not per page. For example, page 3 with 20 rows per page
            // gives the first row 0 + 1 + 2 * 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }       


        /// <summary>
        /// Opens the order in view mode. The image's Tag carries the poid, and the grid is disabled
        /// while the tab opens and re-enabled in finally, even on error.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                string strPOID = (sender as System.Windows.Controls.Image).Tag.ToString();

                 // Depends on the control being hosted in a MainWindow; another host makes the
                 // cast throw, and the catch shows that error.
                 var theMainWindow = (MainWindow)Window.GetWindow(this);
               
                 theMainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PO, MyClass.gConst.OP_TYPE_VIEW,
                     strPOID
                     );
            }
            catch (Exception ex)
            {
                 System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
               grd.IsEnabled = true; 
            }
        }


        /// <summary>
        /// Opens the order in edit mode. Unlike double-click, it does not check
        /// HasRightModifyVoucher here.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {           
            try
            {
                grd.IsEnabled = false;
                string strPOID = (sender as System.Windows.Controls.Image).Tag.ToString();

                var theMainWindow = (MainWindow)Window.GetWindow(this);                
                theMainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PO, MyClass.gConst.OP_TYPE_EDIT, strPOID);               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }


        /// <summary>
        /// Reads an order's detail lines, joined with goods, units and brand, into GoodsChoseClass
        /// items in row_id order. The link to the SO detail row, the units used and the absolute
        /// quantity are kept. Delete passes the result to DeletePO for SO-derived orders. On error
        /// a message is shown and whatever was read so far is returned. The reader is closed in
        /// finally.
        /// </summary>
        private ObservableCollection<MyClass.GoodsChoseClass> LoadPODetailForSO(string strPOID, bool blnNeedCloseCnn=true)
        {
            MySqlDataReader myReader = null;                       
            string strUsingQty;
            ObservableCollection<MyClass.GoodsChoseClass> colGoodsChose = new ObservableCollection<MyClass.GoodsChoseClass>();

            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                MySqlCommand cmdDetail = new MySqlCommand("select po_detail.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5,      unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name,      unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,      brand.brand_name,goods.enabled_double_units,goods.unit_conversion_rate,      po_detail.warehouse_id," +
                    "abs(qty) as abs_qty " +    //数量为负 表示 退货
                    " from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  inner join po_detail on po_detail.goods_id=goods.goods_id  where po_detail.poid=@poid and goods.owner_id = " + MyClass.gVar.gstrOwnerID + " order by po_detail.row_id"
                     , MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                // poid is bound as a parameter, while the owner id is concatenated into the text.
                cmdDetail.Parameters.AddWithValue("@poid", strPOID);
                myReader = cmdDetail.ExecuteReader();


                while (myReader.Read())
                {
                    MyClass.GoodsChoseClass oGoodsChose = new MyClass.GoodsChoseClass();
                    oGoodsChose.RowIDOfSODetail = myReader["row_id_of_so_detail"].ToString();
                    oGoodsChose.DetailID = myReader["row_id"].ToString();
                    oGoodsChose.GoodsID = myReader["goods_id"].ToString();                    
                    oGoodsChose.SmallUnitID = myReader["small_unit_id"].ToString();
                    oGoodsChose.SmallUnitName = myReader["small_unit_name"].ToString();  
                    // Single-unit goods get no big unit and a conversion rate of 1. Double-unit
                    // goods take the big unit and a rate rounded to ConversationRateDP.
                    if (int.Parse(myReader["enabled_double_units"].ToString()) == 0)
                    {
                        oGoodsChose.EnabledDoubleUnits = false;
                        oGoodsChose.BigUnitID = null;
                        oGoodsChose.BigUnitName = null;
                        oGoodsChose.UnitConversionRate = 1;
                    }
                    else
                    {
                        oGoodsChose.EnabledDoubleUnits = true;
                        oGoodsChose.BigUnitID = myReader["big_unit_id"].ToString();
                        oGoodsChose.BigUnitName = myReader["big_unit_name"].ToString();  
                        oGoodsChose.UnitConversionRate = MyClass.gFun.MyRound(decimal.Parse(myReader["unit_conversion_rate"].ToString()), MyClass.gVar.SysPara.ConversationRateDP);
                    }

                    oGoodsChose.UnitID = myReader["unit_id"].ToString();
                    // A line whose unit differs from the small unit is treated as using the big
                    // unit, and its name is taken from the big unit fields.
                    if (oGoodsChose.UnitID.Equals(oGoodsChose.SmallUnitID))
                    {
                        oGoodsChose.UnitName = oGoodsChose.SmallUnitName;
                        oGoodsChose.UsingSmallUnit = true;
                    }
                    else
                    {
                        oGoodsChose.UnitName = oGoodsChose.BigUnitName;
                        oGoodsChose.UsingSmallUnit = false;
                    }
                    

                    // Rounded to QtyDP and stored as text. For example, a stored -3.5 becomes 3.5.
                    strUsingQty = MyClass.gFun.MyRound(decimal.Parse(myReader["abs_qty"].ToString()), MyClass.gVar.SysPara.QtyDP).ToString();
                    oGoodsChose.QTY = strUsingQty;
                    
                    colGoodsChose.Add(oGoodsChose);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
            }

            return colGoodsChose;
        }



        /// <summary>
        /// Deletes an order after checks. Only not-started orders can be deleted, and the user must
        /// confirm with the voucher number shown. SO-derived orders send their detail lines along
        /// so DeletePO can use them. On success the list reloads and other screens are flagged to
        /// refresh.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strPOID;
            string strVoucherNo=null;
            int intFromSO=0;
            MySqlDataReader myReader=null;

            try
            {
                // Starts from a closed connection, so the commands below run on a fresh one.
                MyClass.MysqlClass.CloseCnn();


                strPOID = (sender as System.Windows.Controls.Image).Tag.ToString();

                // If the status cannot be read, GetOrderStatus returns null and int.Parse throws.
                // The catch below reports that, and nothing is deleted.
                if (int.Parse(GetOrderStatus(strPOID))!=MyClass.gConst.STATUS_NOT_STARTED_YET)
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30230"));
                    return;
                }

                MySqlCommand cmdPO = new MySqlCommand("select voucher_no,is_from_so from po where poid=@poid", MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                cmdPO.Parameters.AddWithValue("@poid", strPOID);
                myReader = cmdPO.ExecuteReader();
                // If no row matches, the voucher number stays null and the order is treated as not
                // from an SO.
                if (myReader.Read())
                {
                    strVoucherNo = myReader["voucher_no"].ToString();

                    intFromSO = int.Parse(myReader["is_from_so"].ToString());
                }


                // The reader is closed before other commands run, because a MySqlConnection allows
                // only one open data reader at a time. The finally block repeats this for the
                // exception path.
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                  
                if (System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020") + "\n" + 
                    MyClass.gFun.ReadTextFromLanguage("10405") + strVoucherNo, MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The finally block clears the wait cursor on every path, including No and
                    // errors.
                    Mouse.OverrideCursor = Cursors.Wait;
                    ObservableCollection<MyClass.GoodsChoseClass> colGoodsChose = null;
                    // Only SO-derived orders load their detail lines; for other orders null is
                    // passed.
                    if (intFromSO != 0)
                    {
                        colGoodsChose = LoadPODetailForSO(strPOID);
                    }

                    if (MyClass.DeleteClass.DeletePO(strPOID,intFromSO,colGoodsChose))
                    {
                        // The list is queried again so the deleted order disappears and paging
                        // restarts at page 1.
                        RefreshGrid();
                        ShowSummary();

                        if (intFromSO != 0)
                        {
                            // These flags make other screens reload the next time they are shown.
                            // Purchase advice is affected only for SO-derived orders.
                            MyClass.gVar.NeedRefreshPurchaseAdvise = true;
                        }

                        MyClass.gVar.NeedRefreshRunningAccount = true;
                        MyClass.gVar.NeedRefreshMakePaymentQuery = true;

                        MyClass.gVar.NeedRefresh_InventoryReport=true;
                        MyClass.gVar.NeedRefreshData_SupplierDue = true;
                        MyClass.gVar.NeedRefreshStatement_SupplierStatement = true;

                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Jumps to page 1; ShowCurPage still clamps it.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowCurPage call, so this is the last page of the
            // current result.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Moves back one page when not on the first. A value below 1 is reset without redrawing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                ShowCurPage(mintCurPage);
                return;
            }
            if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On or past the last page it only clamps the number and does not redraw.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage += 1;
            ShowCurPage(mintCurPage);            
        }

        /// <summary>
        /// Requeries with the current filters and closes the shared connection first.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {            
            RefreshGrid();         
        }


        /// <summary>
        /// Returns the order's status_id as a string, or null after showing an error. The poid is
        /// concatenated into the SQL, and callers parse the result with int.Parse.
        /// </summary>
        private string GetOrderStatus(string strPOID)
        {
            string strStatusID = null;
            try
            {
                strStatusID = MyClass.MysqlClass.GetOneFieldValue("select status_id from po where poid=" + strPOID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strStatusID;
        }

        /// <summary>
        /// Opens a purchase receipt prefilled from this order. Done orders are refused with a
        /// message. A status that cannot be read throws in int.Parse, and the catch reports it.
        /// </summary>
        private void imgReceiveGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strPOID = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (int.Parse(GetOrderStatus(strPOID)) == MyClass.gConst.STATUS_DONE)
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30229"));
                    return;
                }

                var theMainWindow = (MainWindow)Window.GetWindow(this);

                theMainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PURCHASE_RECEIPT, MyClass.gConst.OP_TYPE_ADD_FROM_ORDER, strPOID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box runs the same search as the Search button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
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
        /// Opens a blank order tab. No id is passed for a new order.
        /// </summary>
        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var theMainWindow = (MainWindow)Window.GetWindow(this);

                theMainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PO, MyClass.gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Decides whether the current user may edit an order. Admins always may. Without PoEdit
        /// the answer is false with no message. With PoEdit, EditOtherVoucher allows any order;
        /// otherwise only orders the user created, which is checked with a query. Any error is
        /// shown and gives false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg=true)
        {
            bool blnHasRight = false;

            try
            {

                if (MyClass.gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else if (MyClass.gVar.gUser.PoEdit == 1)
                {
                    if (MyClass.gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else
                    {
                        // created_by is read from the database, so the check uses the order's
                        // current creator rather than grid data. A missing row makes int.Parse
                        // throw, which is reported and gives false.
                        if (int.Parse(MyClass.MysqlClass.GetOneFieldValue("select created_by from po where poid=" + strID)) != MyClass.gVar.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30032"));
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
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnHasRight;
        }

        /// <summary>
        /// Double-click opens the selected order in edit mode when HasRightModifyVoucher allows it,
        /// and in view mode otherwise. No message is shown because blnShowMsg is false.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click with no selected row, such as on a header, does nothing.
                if (mstrPOID == null)
                {
                    return;
                }

                grd.IsEnabled = false;
                MainWindow theMainWindow = (MainWindow)Window.GetWindow(this);

                if (HasRightModifyVoucher(mstrPOID, false))
                {                
                    theMainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PO, MyClass.gConst.OP_TYPE_EDIT, mstrPOID);
                }
                else
                {
                    theMainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PO, MyClass.gConst.OP_TYPE_VIEW, mstrPOID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Runs on every Loaded event, not just the first. Focus is set once, and the query reruns
        /// whenever another screen has set NeedRefreshPOQuery.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                mblnFirstTimeLoad = false;
                this.txtKeywords.Focus();
            }


            if (MyClass.gVar.NeedRefreshPOQuery)
            {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Keeps mstrPOID in step with the selected row, which is a DataRowView from the page
        /// table, and closes the small tooltip.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                   DataRowView row=(DataRowView) grd.SelectedItem;
                   mstrPOID = row.Row["poid"].ToString();
                }
                else
                {
                    mstrPOID = null;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked cell's content from the grid.
            MyClass.sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Exports the full result in mDataSet, not just the shown page, together with the totals
        /// as they appear in the labels and the per-currency list. Unset voucher dates are passed
        /// as null. Without rows, a message is shown and nothing is exported.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {

            string strVoucherDateFrom = null, strVoucherDateTo = null; 
            try
            {
                if (mDataSet == null || mDataSet.Tables[0].Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strVoucherDateFrom = MyClass.gFun.FormatDate(dateVoucherFrom.SelectedDate.Value);
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strVoucherDateTo = MyClass.gFun.FormatDate(dateVoucherTo.SelectedDate.Value);
                }

                // The button and cursor are restored in finally, so a failed export does not leave
                // them locked.
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                MyClass.ExcelHelper.ExportPOList(this, mDataSet, moCurrency, strVoucherDateFrom, strVoucherDateTo,
                    txtTotalQty.Text, txtTotalRecQty.Text, txtTotalUnRecQty.Text, txtTotalAmount.Text, txtTotalDeposit.Text, txtTotalTax.Text,
                    mblnHasMultiCurrencyInDS, mlstSummaryByCurrency
                    );
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Opens the supplier dropdown as soon as text is typed, so search results are visible.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as System.Windows.Controls.ComboBox).IsDropDownOpen)
            {
                (sender as System.Windows.Controls.ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Applies a new page size. It does nothing while no DataSet or table exists. Otherwise it
        /// saves the choice per user and shows page 1 of the current result without requerying.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mDataSet == null)
            {
                return;
            }

            if (mDataSet.Tables.Count <= 0)
            {
                return;
            }

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
            {
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PO_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            ShowCurPage(mintCurPage);
        }


        /// <summary>
        /// Shows one page of mDataSet. It sets the page size, counts pages (at least 1), clamps the
        /// requested page and shows only the navigation buttons that apply. It then copies that
        /// page's rows into a table with the same columns and fills the per-row display and right
        /// columns. For example, 45 rows at 20 per page gives 2 full pages plus a remainder of 5,
        /// so 3 pages. Page 3 then covers rows 40 to 44.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            int intStart, intEnd;
            int i;
            string strRemark="";
            int intRecCount = 0;

            try
            {
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                intRecCount = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRecCount);
                // Integer division plus one for any remainder gives the ceiling. With 0 rows both
                // are 0, and the check below raises the page count to 1.
                mintTotalPage = intRecCount / mintPageSize;

                if (intRecCount % mintPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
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

                // With a single page all four buttons are hidden. Otherwise First/Prev are hidden
                // on page 1 and Next/Last are hidden on the last page.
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




                System.Data.DataTable dtCurPage = new System.Data.DataTable();
                // Clone copies the columns without rows, so ImportRow can add the page's rows
                // while the full table stays unchanged.
                dtCurPage = mDataSet.Tables[0].Clone();

                intStart = mintPageSize * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                
                intEnd = intStart + mintPageSize - 1;                
                // Clamps the end to the last row. With 0 rows the end is -1 and the loop adds
                // nothing.
                if (intEnd > intRecCount - 1)
                {
                    intEnd = intRecCount - 1;
                }

                for (i = intStart; i <= intEnd; i++)
                {
                    dtCurPage.ImportRow(mDataSet.Tables[0].Rows[i]);

                    // Rows are addressed as i - intStart because the page table starts at 0. The
                    // date columns are rewritten from yyyy-mm-dd text to the local short date
                    // format.
                    dtCurPage.Rows[i - intStart]["voucher_date_new"] = MyClass.gFun.StrToDate(dtCurPage.Rows[i - intStart]["voucher_date_new"].ToString()).ToShortDateString();
                    dtCurPage.Rows[i - intStart]["ship_date_new"] = MyClass.gFun.StrToDate(dtCurPage.Rows[i - intStart]["ship_date_new"].ToString()).ToShortDateString();

                    int intStatusID = int.Parse(dtCurPage.Rows[i - intStart]["status_id"].ToString());
                    int intCreatedBy = int.Parse(dtCurPage.Rows[i - intStart]["created_by"].ToString());
                    // Chooses the remark text by whether the order came from an SO. Any value
                    // other than 1 gets the second text.
                    if (int.Parse(dtCurPage.Rows[i - intStart]["is_from_so"].ToString()) == 1)
                    {
                        strRemark = MyClass.gFun.ReadTextFromLanguage("30322");
                    }
                    else
                    {
                        strRemark = MyClass.gFun.ReadTextFromLanguage("30323");
                    }

                    dtCurPage.Rows[i - intStart]["is_related_so_note"] = strRemark;
                    
                    int intHasRightToEdit = 0;
                    int intHasRightToDelete = 0;
                    int intHasRightToRecGoods = 0;
                    // Admins may edit and delete any order. Other users need PoEdit or PoDelete,
                    // and for orders created by someone else also EditOtherVoucher. Each right is
                    // decided separately, so a user can have one without the other.
                    if (MyClass.gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightToEdit = 1;
                        intHasRightToDelete = 1;
                    }
                    else
                    {
                        if (intCreatedBy == MyClass.gVar.gUser.UserID)
                        {
                            if (MyClass.gVar.gUser.PoEdit == 1)
                            {
                                intHasRightToEdit = 1;
                            }
                            if (MyClass.gVar.gUser.PoDelete == 1)
                            {
                                intHasRightToDelete = 1;
                            }
                        }
                        else
                        {
                            if (MyClass.gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (MyClass.gVar.gUser.PoEdit == 1)
                                {
                                    intHasRightToEdit = 1;
                                }
                                if (MyClass.gVar.gUser.PoDelete == 1)
                                {
                                    intHasRightToDelete = 1;
                                }
                            }
                        }
                    }

                    // Receiving needs admin rights or PiAdd, and for everyone, admins included, it
                    // is refused for orders whose status is done.
                    if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.PiAdd == 1)
                    {
                        if (intStatusID != (MyClass.gConst.STATUS_DONE))
                        {
                            intHasRightToRecGoods = 1;
                        } 
                    }

                    dtCurPage.Rows[i - intStart]["has_right_rec_goods"] = intHasRightToRecGoods;
                    dtCurPage.Rows[i - intStart]["has_right_edit"] = intHasRightToEdit;
                    dtCurPage.Rows[i - intStart]["has_right_delete"] = intHasRightToDelete;                
                }




                // The grid binds to this page table's view. mDataSet keeps the full result for
                // paging, totals and export.
                grd.ItemsSource = dtCurPage.DefaultView;
                dtCurPage.Dispose();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
