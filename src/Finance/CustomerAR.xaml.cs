/*
 * Shows a customer accounts-receivable list for a chosen date range, one page at a time.
 * btnSearch_Click calls RefreshGrid, which resets to page 1 and runs LoadDataFromDB.
 * LoadDataFromDB fills the single "data" table in mDataSet from MySQL and sets mintTotal.
 * ShowCurPage then puts one page of that table in the grid, and FinanceClass fills the total bar.
 * The paging buttons and the page-size combo only re-slice the table already loaded and never
 * re-query. The page size and the hide-zero choice are read from and written to per-user ini
 * values, and mblnFirstTimeLoad keeps the handlers from writing them back during setup.
 */
using System;
using System.Data;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace seltalor.Finance
{
    /// <summary>
    /// CustomerAR.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerAR
    {
        #region "Data Member"

        /// <summary>
        /// Holds the one "data" table that LoadDataFromDB fills. ShowCurPage, the paging buttons
        /// and the export button all read Tables[0], so that table has to exist before any of them
        /// runs.
        /// </summary>
        private DataSet mDataSet = new DataSet();

        /// <summary>
        /// Position of the grid's view-image column. Permission shows or collapses it by this
        /// index, so it must stay in step with the column order in the XAML.
        /// </summary>
        private const int COL_INDEX_VIEW = 0;

        // Current Page
        private int mintCurPage = 1;

        // Paging size
        private int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;

        // Total Pages
        private int mintTotalPage = 0;

        /// <summary>
        /// Number of rows in the last load. ShowCurPage derives the page count and the record label
        /// from it.
        /// </summary>
        private int mintTotal = 0;

        // Customer Dropdown Box
        private System.Collections.ObjectModel.ObservableCollection<MyClass.CSClass> mcolCustomers =
            new System.Collections.ObjectModel.ObservableCollection<MyClass.CSClass>();

        /// <summary>
        /// Stays true until the first Loaded event ends. While it is true, the checkbox and
        /// page-size handlers return early, so the values InitCtrls applies from the ini are not
        /// written back or re-paged.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// row_id of the selected grid row, set by grd_SelectionChanged. It is null when nothing is
        /// selected, and then a double-click does nothing.
        /// </summary>
        private string mstrCustomerID = null;
        /// <summary>
        /// Last key event from the customer combo. The mouse-down handler replays it so the opened
        /// list is filtered by what was typed.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer = null;

        // For Message Board
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);
        /// <summary>
        /// Static, so it is shared across instances. InitCtrls binds it to this instance's
        /// progressBar.SetValue, and ShowProgressBar invokes it through the dispatcher.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar = null;

        #endregion

        #region "Constructors and Destructor"

        /// <summary>
        /// Setup order matters here. InitCtrls binds the progress delegate before anything calls
        /// ShowProgressBar. It also loads the page size that the first search uses.
        /// </summary>
        public CustomerAR()
        {
            try
            {
                this.InitializeComponent();

                MysqlClass.CloseCnn(false);

                // Load controls.
                this.InitCtrls();
                
                this.SetProgressBarVisible(false);

                // Applies the export and view-column permissions before any rows are shown.
                this.Permission();
                // Keeps the grid and bottom bar hidden until LoadDataFromDB passes its date checks
                // and shows them. The simulated search click that follows runs while
                // mblnFirstTimeLoad is still true.
                this.SetCtrlsVisible(false);

                // Refresh trans to make sure that page size status is displayed correctly
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region "Private Function"

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Context-menu refresh of the customer list. Unlike the combo handlers, it always
            // requests a reload, whatever gVar.NeedReloadCustomerComboBox says.
            this.LoadCustomers(true, true);
        }

        /// <summary>
        /// Show the progress of the downloader in the progress bar.
        /// </summary>
        /// <param name="dblProgress"></param>
        public void ShowProgressBar(double dblProgress)
        {
            // Update progressbar.
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background,
                ProgressBar.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Showing the bar also resets its value to 0 through the dispatcher. Hiding only collapses
        /// it and leaves the value as it was.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                this.progressBar.Visibility = Visibility.Visible;
                this.ShowProgressBar(0);
            }
            else
            {
                this.progressBar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and bottom bar keep their layout space
        /// while invisible.
        /// </summary>
        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible)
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
        /// Row numbers continue across pages. With a page size of 50 on page 3, the first row gets
        /// 0 + 1 + 2 * 50 = 101.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (this.mintCurPage - 1) * this.mintPageSize;
        }

        /// <summary>
        /// Export is shown for admins or users with CustomerDueExport. The view column is shown for
        /// admins or users with CustomerStatementView, and ViewDetail repeats that check for the
        /// double-click path.
        /// </summary>
        private void Permission()
        {
            try
            {
                // Update export button visibility base on user permission.
                if (gVar.gUser.CustomerDueExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerStatementView == 1)
                {
                    this.grd.Columns[COL_INDEX_VIEW].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[COL_INDEX_VIEW].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                // Only a false flag is recomputed, so a reload that is already pending is never
                // cancelled here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

                // Page size
                sysFun.cboLoadPaging(this.cboPageSize,
                        sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_AR,
                        "PAGE_SIZE", MyClass.gConst.DEFAULT_PAGE_SIZE.ToString()), 500);

                // Depends on cboLoadPaging having left a selected value. The combo is filled from
                // the saved PAGE_SIZE, or DEFAULT_PAGE_SIZE when none is saved.
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());

                // Date from
                this.dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);

                // Together with the line above, this defaults the range to the first day of the
                // current month through now. On the 17th, AddDays(1 - 17) moves back 16 days to
                // the 1st.
                this.dateTo.SelectedDate = DateTime.Now;

                // Show/Hide zero balance
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_AR, "HIDE_NO_ARREARS", "1")) == 1)
                {
                    // A missing HIDE_NO_ARREARS value reads as "1", so zero-activity customers are
                    // hidden by default. Setting IsChecked fires the Checked/Unchecked handlers,
                    // which return because mblnFirstTimeLoad is still set.
                    this.chkHideNoArrears.IsChecked = true;
                }
                else
                {
                    this.chkHideNoArrears.IsChecked = false;
                }

                // Download progress bar.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                // The delegate assigned just above must exist before ShowProgressBar runs, because
                // it is what the dispatcher invokes.
                this.progressBar.Visibility = Visibility.Hidden;
                this.ShowProgressBar(0);
                
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The load runs on the UI thread, so the button is disabled and a wait cursor is
                // shown until it finishes.
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Passes true for blnNeedCloseCnn; blnNeedGetTotalRec is left at its default.
                this.RefreshGrid(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally, even when the load fails, so uc_Loaded does not repeat the
                // search until something sets the flag again.
                gVar.NeedRefreshData_CustomerDue = false;

                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty result shows a message and stops before the button is disabled.
                if (this.mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                // Exports the whole loaded table, not only the current page.
                this.btnExport.IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;

                string strDate1 = gFun.FormatDate(this.dateFrom.SelectedDate.Value);
                string strDate2 = gFun.FormatDate(this.dateTo.SelectedDate.Value);

                // The first argument is true, as in the other FinanceClass calls in this class.
                // The range dates and the total-bar texts go with the data.
                ExcelHelper.ExportARAP(true, this.mDataSet,
                    strDate1, strDate2, txtTotalBeginningBalance.Text,
                    txtTotalDebit.Text, txtTotalCredit.Text, txtTotalClosingBalance.Text, txtCurrencyCodeTotal.Text);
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

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, intMsgID);
        }

        /// <summary>
        /// Closes the shared small tooltip whenever the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Uses the row remembered by grd_SelectionChanged rather than hit-testing the point that
        /// was clicked.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.mstrCustomerID == null)
                {
                    return;
                }

                this.ViewDetail(sender, e, this.mstrCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "Load data from database"
        /// <summary>
        /// Builds one query that returns a row per matching customer with opening, debit and credit
        /// figures. It fills mDataSet, lets FinanceClass compute the balance columns, and sets
        /// mintTotal. A failed date check returns before anything is cleared, so the previous rows
        /// and mintTotal stay as they were.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSQL, strCondition, strTable = null;
            string strFromDate = null, strToDate = null;
            string strCustomerID = null;

            try
            {

                // Check date from
                if (this.dateFrom.SelectedDate != null)
                {
                    strFromDate = gFun.FormatDate(this.dateFrom.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }

                // Check date to
                if (this.dateTo.SelectedDate != null)
                {
                    strToDate = gFun.FormatDate(this.dateTo.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }

                // Check date from and to
                if (this.dateFrom.SelectedDate != null && this.dateTo.SelectedDate != null)
                {
                    if (this.dateFrom.SelectedDate > this.dateTo.SelectedDate)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                // Runs only once the dates are valid, so the grid first appears with the first
                // successful search.
                this.SetCtrlsVisible(true);
                // Clear empties the rows but keeps the table, so Fill below writes into the same
                // "data" table without leftovers from the last search.
                this.mDataSet.Clear();

                // Get total records
                {

                    // The list is built in one query: the opening balance is initial_due plus
                    // valid money_io rows dated before the start day, debit is invoices and debit
                    // notes inside the range, and credit is returns, receipts and order deposits
                    // inside the range with the sign flipped. The closing balance is left empty
                    // here and is filled in afterwards.
                    strSQL = "select distinct customer_supplier.row_id,customer_supplier.cs_code,customer_supplier.cs_name,customer_supplier.is_reserved,customer_supplier.currency_id";

                    // DATE_FORMAT reduces each voucher date to a 'YYYY-MM-DD' string, which drops
                    // the time of day. The opening figure counts every voucher type before the
                    // start date. For example, initial_due 1000 with earlier vouchers +500 and
                    // -300 gives 1200. FORMAT makes every amount text with AmountDP decimals in
                    // the chosen locale. Credit negates due_added, so a receipt stored as -200
                    // shows as 200. In-range vouchers of other types appear in neither debit nor
                    // credit.
                    strSQL += ",FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and " +
                              " DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<@dateFrom)," +
                              gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as " +
                              " beginning " +
                              " , FORMAT((select ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and " +
                              " money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_SB.ToString() + "," +
                              MyClass.gConst.DOC_TYPE_INITIAL_DATA.ToString() + ")" +
                              " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=@dateFrom and " +
                              " DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=@dateTo)," +
                              gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as " +
                              " debit " +
                              " , FORMAT((select ifnull(sum(-money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and " +
                              " money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_SR.ToString() + "," + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," + MyClass.gConst.DOC_TYPE_SO_DEPOSITE.ToString() + ")" +
                              " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=@dateFrom and " +
                              " DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=@dateTo)," +
                              gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as " +
                              " credit " +
                              " , '' balance ";

                    // With multi-currency sales, the customer's own currency code and symbol come
                    // from the joined currency row. The figures are repeated as *_pri columns,
                    // with each due_added multiplied by its ex_rate and initial_due by
                    // initial_ex_rate.
                    if (gVar.SysPara.EnableMCurrencySales == true)
                    {
                        strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";

                        // STRCMP is non-zero when the code and symbol differ, which gives "code
                        // symbol". When they are equal, it gives the code followed by a single
                        // space.
                        strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), "

                             + "Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";

                        strSQL += ",FORMAT((select customer_supplier.initial_due*customer_supplier.initial_ex_rate + ifnull(sum(money_io.due_added*money_io.ex_rate), 0) from money_io " +
                                    "                   where money_io.is_valid = 1 and money_io.customer_supplier_id = customer_supplier.row_id and  " +
                                    "                   DATE_FORMAT(money_io.voucher_date, '%Y-%m-%d') < @dateFrom)," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as beginning_pri," +
                                    "FORMAT((select ifnull(sum(money_io.due_added*money_io.ex_rate),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and " +
                                    "               money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_SB.ToString() + "," +
                                    MyClass.gConst.DOC_TYPE_INITIAL_DATA.ToString() + ")" +
                                    "               and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=@dateFrom and " +
                                    "               DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=@dateTo)," +
                                    gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as " +
                                    "               debit_pri " +
                                    "               , FORMAT((select ifnull(sum(-money_io.due_added*money_io.ex_rate),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and " +
                                    "               money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_SR.ToString() + "," + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," + MyClass.gConst.DOC_TYPE_SO_DEPOSITE.ToString() + ")" +
                                    "               and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=@dateFrom and " +
                                    "               DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=@dateTo)," +
                                    gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ")  as credit_pri" +
                                    " ,'' balance_pri ";
                    }
                    else
                    {
                        // Without multi-currency sales, the three currency columns are constants
                        // for every row, bound further down from the primary currency.
                        strSQL += ",@currencySymbol as currency_symbol_new ";
                        strSQL += ",@currencyCode as currency_code_new ";
                        strSQL += ",@currencyCodeAndSymbol";

                        strSQL += " as currency_code_and_symbol ";
                    }

                    strTable = " from customer_supplier ";

                    // The join is added only when the currency columns above reference it.
                    if (gVar.SysPara.EnableMCurrencySales == true)
                    {
                        strTable += " left join currency on customer_supplier.currency_id=currency.row_id ";
                    }

                    strSQL += strTable;

                    // Only non-reserved customers of the current owner are listed.
                    strCondition = "  where customer_supplier.owner_id=@ownerId  and customer_supplier.is_reserved=0  ";

                    // Keeps rows whose type is TYPE_CUSTOMER or TYPE_CUSTOMER_AND_SUPPLIER. The
                    // constants are written straight into the SQL as numbers.
                    strCondition += " and (type=" + MyClass.gConst.TYPE_CUSTOMER.ToString() + " or type=" + MyClass.gConst.TYPE_CUSTOMER_AND_SUPPLIER.ToString() + ")";

                    // 客户选择
                    if (this.cboCustomer.SelectedValue != null && this.cboCustomer.Text.Trim().Length > 0)
                    {
                        // The customer filter applies only when the combo has both a selected
                        // value and non-blank text. A selection left behind after the text was
                        // cleared therefore does not restrict the list.
                        strCustomerID = this.cboCustomer.SelectedValue.ToString();
                        strCondition += " and customer_supplier.row_id=@customerId";
                    }

                    //  关键词
                    string strKeywords = this.txtKeywords.Text.Trim();

                    // One keyword parameter is matched against name, code, tax number and
                    // description.
                    if (strKeywords.Length > 0)
                    {
                        strCondition += " and (customer_supplier.cs_name like @keywords" +
                                            " or customer_supplier.cs_code like @keywords" +
                                            " or customer_supplier.invoice_tax_no like @keywords" +
                                            " or customer_supplier.description like @keywords" +
                                            ")";
                    }

                    strSQL += strCondition;

                    // Grouping by row_id lets HAVING filter on the computed aliases. It drops
                    // customers whose opening, debit and credit are all zero.
                    if (this.chkHideNoArrears.IsChecked == true)
                    {
                        strSQL += " group by customer_supplier.row_id";

                        strSQL += " having beginning!=0 || debit!=0 || credit!=0";
                    }

                    // The rows are paged in this code order by ShowCurPage.
                    strSQL += " order by customer_supplier.cs_code asc ";

                    // 搜索记录
                    MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                    // The timeout comes from TIMEOUT_CMD in gConst.
                    cmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;

                    cmd.Parameters.AddWithValue("@dateFrom", strFromDate);
                    cmd.Parameters.AddWithValue("@dateTo", strToDate);
                    cmd.Parameters.AddWithValue("@ownerId", gVar.gstrOwnerID);

                    // Bound only when the SQL above references @customerId, so parameters and
                    // placeholders stay in step.
                    if (strCustomerID != null)
                    {
                        cmd.Parameters.AddWithValue("@customerId", strCustomerID);
                    }

                    if (strKeywords.Length > 0)
                    {
                        // Escapes the backslash first, then % and _, so typed wildcards match
                        // literally. For example, 50%_off becomes %50\%\_off%. Escaping the
                        // backslash last would double the backslashes just added.
                        cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
                    }

                    // Binds the constant currency columns, under the same condition that put them
                    // into the SQL.
                    if (gVar.SysPara.EnableMCurrencySales != true)
                    {
                        cmd.Parameters.AddWithValue("@currencySymbol", gVar.PrimaryCurrency.CurrencySymbol);
                        cmd.Parameters.AddWithValue("@currencyCode", gVar.PrimaryCurrency.CurrencyCode);
                        cmd.Parameters.AddWithValue("@currencyCodeAndSymbol", CurrencyClass.GetPrimaryCurrencyCodeAndSymbol());
                    }

                    MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                    // Fills or refills the "data" table that every other method reads as
                    // Tables[0].
                    adapter.Fill(this.mDataSet, "data");

                    // Must run after Fill and before mintTotal and ShowCurPage, so that pages and
                    // exports carry the computed balances.
                    FinanceClass.CalculateBalanceARAP(true, this.mDataSet);

                    // Counts every returned row; paging is done in memory afterwards.
                    this.mintTotal = this.mDataSet.Tables[0].Rows.Count;

                    this.SetProgressBarVisible(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Repeats the statement-view permission check. Both dates are required, and the statement
        /// tab opens for the given customer with the same range as the list.
        /// </summary>
        private void ViewDetail(object sender, MouseButtonEventArgs e, string strCustomerSupplierID)
        {
            try
            {
                // Without the permission the method returns silently, with no message.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerStatementView == 1)
                {
                    // Check date from
                    if (this.dateFrom.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                        return;
                    }
                    string strFromDate = gFun.FormatDate(this.dateFrom.SelectedDate.Value);

                    // Check date to
                    if (this.dateTo.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                        return;
                    }
                    string strToDate = gFun.FormatDate(this.dateTo.SelectedDate.Value);

                    ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e,
                      MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, -1, strCustomerSupplierID,
                       strFromDate, strToDate);
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The image's Tag carries the customer row id. A null Tag is ignored.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as Image).Tag != null)
            {
                string strCustomerSupplierID = (sender as Image).Tag.ToString();

                this.ViewDetail(sender, e, strCustomerSupplierID);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // ShowCurPage clamps the page and recomputes the button visibility.
            this.mintCurPage = 1;

            this.ShowCurPage(this.mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses mintTotalPage as computed by the last ShowCurPage call.
            this.mintCurPage = this.mintTotalPage;

            this.ShowCurPage(this.mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn. A value below 1 is only corrected back to 1.
            if (this.mintCurPage > 1)
            {
                // Move forward
                this.mintCurPage = this.mintCurPage - 1;

                // Show current page
                this.ShowCurPage(this.mintCurPage);
            }
            else
            {
                if (this.mintCurPage < 1)
                {
                    this.mintCurPage = 1;
                }
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the page number is only clamped, and the grid is not redrawn.
            if (this.mintCurPage >= this.mintTotalPage)
            {
                this.mintCurPage = this.mintTotalPage;
            }
            else
            {
                // Move forward
                this.mintCurPage = this.mintCurPage + 1;

                // Show current page
                this.ShowCurPage(this.mintCurPage);
            }
        }

        /// <summary>
        /// The combo and mcolCustomers are refreshed only when LoadCSToCollectionFromDB returns
        /// true, and only then is NeedRefreshCustomer_CustomerDue cleared.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors == true)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(this.cboCustomer, ref this.mcolCustomers, true, false, false, true);

                    // Clearing this flag stops the combo's mouse-down handler from reloading again
                    // on the next click.
                    gVar.NeedRefreshCustomer_CustomerDue = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor is reset only when this call set it, so a caller's wait cursor is
                // left alone.
                if (blnShowWaitCursors == true)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        #endregion

        #region "Control Event"

        /// <summary>
        /// Runs each time the control is loaded. The first time it focuses the start date. Later,
        /// it re-runs the search when something has set NeedRefreshData_CustomerDue.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mblnFirstTimeLoad == true)
                {
                    this.mblnFirstTimeLoad = false;
                    this.dateFrom.Focus();
                }

                if (gVar.NeedRefreshData_CustomerDue == true)
                {
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally, so a failure on the first load does not leave the ini
                // handlers blocked.
                this.mblnFirstTimeLoad = false;
            }
        }

        /// <summary>
        /// On Return, a text that matches a customer searches at once, and a text that does not
        /// match is sent to the list search. On any other key, the list search runs only when the
        /// text is blank. Non-blank typing is replayed later by the mouse-down handler.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedRefresh = false;

            try
            {
                // Stored before any branch, so the mouse-down handler can replay the latest key.
                this.mLastKeyEventSearchCustomer = e;
                
                if (e.Key == Key.Return)
                {
                    bool blnSelValue = sysFun.cboCSTextMatch(sender, this.mcolCustomers);

                    if ((sender as ComboBox).SelectedValue == null || (!blnSelValue))
                    {
                        blnNeedRefresh = true;
                    }
                    else if (blnSelValue)
                    {
                        this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        return;
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnNeedRefresh = true;
                    }
                    else
                    {
                        blnNeedRefresh = false;
                    }
                }

                if (blnNeedRefresh == true)
                {
                    // 重新载入客户
                    if (this.mcolCustomers.Count == 0)
                    {
                        // Loads the customers lazily, the first time a search finds the collection
                        // empty.
                        this.LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    // Skips the search when the load returned no customers.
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

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        /// <summary>
        /// Before the dropdown opens, reloads the customers if the global or local list is empty or
        /// a refresh flag is set. It binds the items if they are missing and replays the last
        /// non-Return key so the list matches the typed text.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Passes the reload flag through, so a pending reload is done instead of a memory
                // copy.
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0 || gVar.NeedRefreshCustomer_CustomerDue || gVar.NeedReloadCustomerComboBox)
                {
                    this.LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // For ALT+Down
                if (this.cboCustomer.ItemsSource == null ||
                   (this.cboCustomer.Items.Count == 0 && this.cboCustomer.Text.Trim().Length <= 0))
                {
                    this.cboCustomer.ItemsSource = this.mcolCustomers;
                }

                // Sync to the combo
                if (this.cboCustomer.SelectedValue == null && this.mLastKeyEventSearchCustomer != null)
                {
                    // A Return key was already handled in KeyUp, so it is not replayed here.
                    if (this.mLastKeyEventSearchCustomer.Key != Key.Return)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearchCustomer, this.mcolCustomers);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Selected items are DataRowViews because ShowCurPage binds a DataView, which is why the
        /// cast below holds.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (this.grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)this.grd.SelectedItem;

                    this.mstrCustomerID = drv.Row["row_id"].ToString();
                }
                else
                {
                    this.mstrCustomerID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves the choice for the next session, except for the initial state applied by
        /// InitCtrls.
        /// </summary>
        private void chkHideNoArrears_Checked(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad)
            {
                return;
            }

            sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_AR, "HIDE_NO_ARREARS", "1");
        }

        /// <summary>
        /// Same rule as the Checked handler, saving "0" instead.
        /// </summary>
        private void chkHideNoArrears_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad)
            {
                return;
            }

            sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_AR, "HIDE_NO_ARREARS", "0");
        }

        /// <summary>
        /// Enter in the keyword box runs the same search as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Typing opens the dropdown so the filtered list is visible.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Changing the size re-slices the loaded rows from page 1 without re-querying. Nothing
        /// runs during the first load.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mblnFirstTimeLoad == true || this.mDataSet == null)
            {
                return;
            }

            this.mintCurPage = 1;

            // Page size
            if (this.cboPageSize.SelectedValue == null)
            {
                // A null selection falls back to the default size and is not saved.
                this.mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
            }
            else
            {
                // Only a real selection is saved as the new PAGE_SIZE for this user.
                this.mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_AR, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());
            }

            this.ShowCurPage(this.mintCurPage);
        }
        

        #endregion

        #region "RefreshGrid"
        /// <summary>
        /// 
        /// </summary>
        /// <param name="blnNeedCloseCnn"></param>
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            // Always starts at page 1. The total bar is filled from the whole loaded table after
            // the first page is shown.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // A new result set can have fewer pages, so the page number is reset before the
                // load.
                this.mintCurPage = 1;

                // Load data from database.
                this.LoadDataFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);

                // Show data current page.
                this.ShowCurPage(this.mintCurPage);

                //Show total amounts on TotalBar
                FinanceClass.ShowTotalBarOnARAP(true, mDataSet, this.txtTotalBeginningBalance, this.txtTotalDebit, this.txtTotalCredit,
                    this.txtTotalClosingBalance, this.txtCurrencyCodeTotal);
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
        #endregion

        #region "ShowCurPage"
        /// <summary>
        /// 
        /// </summary>
        /// <param name="intCurPage"></param>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                // Computes the page count, clamps the requested page, sets the navigation buttons
                // and binds one slice of Tables[0] to the grid.
                Mouse.OverrideCursor = Cursors.Wait;

                // Total records
                this.txtTotalRecords.Text = Convert.ToString(this.mintTotal);

                // Total page
                this.mintTotalPage = mintTotal / this.mintPageSize;
                // Rounds the page count up. For example, 120 rows with a page size of 50 gives 2,
                // plus 1 for the remainder, so 3 pages.
                if (this.mintTotal % this.mintPageSize > 0)
                {
                    this.mintTotalPage = this.mintTotalPage + 1;
                }

                // No rows still counts as one page, so the label reads "1 / 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // Check valid page
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();


                // Page buttons visibility
                if (mintTotalPage <= 1)
                {
                    // A single page hides all four navigation buttons. Page 1 hides first and
                    // previous, a middle page shows all four, and the last page hides next and
                    // last.
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }


                // Reads Tables[0], which must already exist from a fill.
                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // 跳过前N行
                    int intSkip = this.mintPageSize * (intCurPage - 1);
                    // The skip is page size times pages before. Page 3 at size 50 skips 100 rows
                    // and shows rows 101 to 120 of 120.
                    if (intSkip < 0)
                    {
                        intSkip = 0;
                    }

                    // DataTablePaging receives the skip count and page size, and its view becomes
                    // the grid's source.
                    DataTable dtPaging = gFun.DataTablePaging(mDataSet.Tables[0], intSkip, this.mintPageSize);

                    this.grd.ItemsSource = dtPaging.DefaultView;
                }
                else
                {
                    // An empty result clears the grid instead of binding an empty slice.
                    this.grd.ItemsSource = null;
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

        #endregion
    }
}
