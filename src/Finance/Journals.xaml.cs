/*
 * Shows a cash journal for one owner: money movements from the money_io table within a chosen date
 * range, optionally limited to one settlement account, each with a running balance that starts
 * from an opening row. The constructor prepares the filters and triggers a search. btnSearch_Click
 * calls LoadDataFromDB, which clears the shared collection mcol and adds the opening balance from
 * LoadBeginningBalance as row 0. It then appends one row per movement, carrying the balance
 * forward, and fills voucher numbers and counterparties through UpdateVoucherInfo before binding
 * the grid and the totals. Export hands mcol and the total texts to an Excel helper, and global
 * refresh flags checked in uc_Loaded make a revisited control reload its data or its account list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MySql.Data.MySqlClient;
namespace seltalor.Finance
{
    public partial class Journals : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Lets uc_Loaded skip the first Loaded event, because the constructor has already run a
        /// search by then.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Rows bound to the grid. After a load, index 0 is the opening-balance row and each later
        /// row's Balance is derived from the row before it, so the order of this list matters.
        /// </summary>
        ObservableCollection<MyClass.RunningAccountClass> mcol = new ObservableCollection<MyClass.RunningAccountClass>();
        /// <summary>
        /// Signature matching DependencyObject.SetValue, so the progress bar's SetValue can be
        /// queued on the dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Assigned in InitCtrls. Because it is static, it targets the progress bar of whichever
        /// Journals instance ran InitCtrls most recently, and ShowProgressBar cannot run before
        /// that.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Builds the control and runs the first search. Filters must be set up (InitCtrls) before
        /// the simulated click, because LoadDataFromDB reads the date pickers and the account
        /// combo.
        /// </summary>
        public  Journals()
        {
            try
            {
                
                InitializeComponent();
                // Called with false before any control setup; what the flag selects is decided
                // inside MysqlClass.
                MyClass.MysqlClass.CloseCnn(false);
                InitCtrls();   
                Permission();
                // The grid and the bottom totals stay hidden until a search succeeds;
                // LoadDataFromDB shows them again at its end.
                SetVisible(false);
                // Raising the Click event goes through btnSearch_Click, so the initial load gets
                // the same wait cursor, button lock and error handling as a user click.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Shows or hides the grid and the bottom totals panel together, so totals never appear
        /// without their rows.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible == true)
                {
                    spBottom.Visibility = System.Windows.Visibility.Visible;
                    grd.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spBottom.Visibility = System.Windows.Visibility.Collapsed;
                    grd.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Export is shown when the user has the export flag or the admin flag equal to 1; any
        /// other value hides the button.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (MyClass.gVar.gUser.RunningAccountExport == 1 || MyClass.gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Fills the date-range combo, restores the saved range type, derives the From/To dates
        /// from it, loads the payment-mode combo and prepares the progress bar.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                MyClass.sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                // The saved range type is read per message id and user, defaulting to this month;
                // int.Parse throws if the stored text is not a number, and the catch below reports
                // it.
                int intDateRangeType = (int.Parse(MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_JOURNALS, "DATE_RANGE_TYPE", MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH.ToString())));
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                // If the saved value matches no combo item, SelectedValue stays null, so the code
                // falls back to the this-month range.
                if(cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                    intDateRangeType = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                }
                // Writes the computed start and end dates into dateFrom and dateTo, which the SQL
                // filters use later.
                MyClass.sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_JOURNALS, intDateRangeType,this.dateFrom,this.dateTo);
       
               
                MyClass.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, -1,null, true,false);
                // Must run before any ShowProgressBar call; ShowProgressBar on the next lines
                // already depends on it.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = System.Windows.Visibility.Hidden;
                ShowProgressBar(0);
                // Totals are shown in the primary currency, matching the paid*ex_rate amounts used
                // in the queries.
                txtCurrencyCodeTotal.Text = MyClass.gVar.PrimaryCurrency.CurrencyCode;

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Queues progressBar.SetValue(ValueProperty, dblProgress) at Background priority and waits
        /// for it to run. Because Invoke is synchronous, the caller continues only after the value
        /// is applied.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar,
                                   System.Windows.Threading.DispatcherPriority.Background,
                                   ProgressBar.ValueProperty, dblProgress);
        }
        /// <summary>
        /// Showing the bar also resets it to 0, so a new run never starts from a previous run's
        /// value.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible == true)
            {
                progressBar.Visibility = System.Windows.Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Runs a search with the button disabled and a wait cursor. The finally block restores
        /// both even when LoadDataFromDB throws.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                LoadDataFromDB();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports the rows currently in mcol. The dates are passed as culture-formatted short
        /// dates, and the totals are passed as the already-formatted texts from the bottom panel,
        /// currency symbol included.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom=null;
            string strDateTo=null;
            bool blnSuccessExcel=true;

            try
            {
                // An empty collection means no search has produced rows yet, so the user gets a
                // message and nothing is exported.
                if(mcol.Count<=0)
                {
                       System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30022"));      
                       return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
                if (dateFrom.SelectedDate.HasValue)
                {
                    strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = dateTo.SelectedDate.Value.ToShortDateString();
                }
                blnSuccessExcel = MyClass.ExcelHelper.ExportJournals(this,mcol, strDateFrom,strDateTo,txtTotalIncome.Text,txtTotalExpense.Text,txtTotalClosingBalance.Text);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                // When ExportJournals returns false, the progress bar is left visible. An
                // exception leaves blnSuccessExcel at its initial true, so the bar is hidden in
                // that case.
                if(blnSuccessExcel==true)
                {
                    progressBar.Visibility = Visibility.Collapsed;
                }
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null; 
            }
        }
        /// <summary>
        /// Forwards to the hosting MainWindow. The cast assumes this control sits inside
        /// MainWindow, and it throws if Window.GetWindow returns another window type.
        /// </summary>
        private void OpenTab(object sender,RoutedEventArgs e,int intMsgID)
        {   
            MainWindow mw = (MainWindow)System.Windows.Window.GetWindow(this);
            mw.OpenTab(sender,e, intMsgID);
        }
        /// <summary>
        /// The tooltip is a single shared instance in gVar, so leaving the grid closes it for every
        /// screen that uses it.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Adds the opening row: the sum of valid movements dated before the From date, for the
        /// selected account. Without a From date nothing lies before the list, so it is zero.
        /// </summary>
        private bool LoadBeginningBalance()
        {
            string strSql;
            bool blnFound=false;
            try
            {               
                 // Both sums share this base query; the income and payment splits below add only a
                 // voucher_type_id filter to it.
                 strSql = "select sum(paid*ex_rate) as beginning_balance from money_io "; 
                 strSql += " where owner_id=" + MyClass.gVar.gstrOwnerID + " and is_valid=1";  
                 if(dateFrom.SelectedDate.HasValue)
                 {
                     // Strictly earlier than the From date, so movements on the From date itself
                     // land in the listed rows, not in the opening balance.
                     strSql+= " and voucher_date<" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateFrom.SelectedDate.Value));
                 }
                 else
                 {
                     // Makes the WHERE false, so both sums come back empty; the null/empty checks
                     // below turn that result into 0.
                     strSql += " and 1=0";
                 }
                 if(cboPaymentMode.SelectedValue!=null)
                 {
                     // With an account selected, the opening balance covers only that account,
                     // matching the account filter in LoadDataFromDB.
                     strSql += " and settlement_account_id=" + cboPaymentMode.SelectedValue.ToString();
                 }              
                 // Income side: SB, SO deposit, receive payment, income and PR voucher types.
                 // Every other type, including any type added later, falls to the payment query
                 // below.
                 string strIncome = MyClass.MysqlClass.GetOneFieldValue(strSql + " and voucher_type_id in (" + MyClass.gConst.DOC_TYPE_SB.ToString() + "," + MyClass.gConst.DOC_TYPE_SO_DEPOSITE.ToString() + "," + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," + MyClass.gConst.DOC_TYPE_INCOME.ToString() + "," + MyClass.gConst.DOC_TYPE_PR.ToString() + ")", false);
                 if (strIncome == null || strIncome.Length <= 0)
                 {
                     strIncome = "0";
                 }
                 string strPayment = MyClass.MysqlClass.GetOneFieldValue(strSql + " and voucher_type_id not in (" + MyClass.gConst.DOC_TYPE_SB.ToString() + "," + MyClass.gConst.DOC_TYPE_SO_DEPOSITE.ToString() + "," + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," + MyClass.gConst.DOC_TYPE_INCOME.ToString() + "," + MyClass.gConst.DOC_TYPE_PR.ToString() + ")", false);
                 if (strPayment == null || strPayment.Length <= 0)
                 {
                     strPayment = "0";
                 }
                 // Each side is rounded to AmountDP before subtracting. For example, income
                 // 250.504 and payments 100.001 with AmountDP 2 give 250.50 - 100.00 = 150.50.
                 decimal decBeginningBalance = MyClass.gFun.MyRound(decimal.Parse(strIncome), MyClass.gVar.SysPara.AmountDP) - MyClass.gFun.MyRound(decimal.Parse(strPayment), MyClass.gVar.SysPara.AmountDP);
      
                 MyClass.RunningAccountClass acc = new MyClass.RunningAccountClass();
                 // The opening row carries a language text in the date column instead of a date,
                 // and it has no voucher type, number or amounts.
                 acc.VoucherDate = MyClass.gFun.ReadTextFromLanguage("10545");
                 if (cboPaymentMode.SelectedValue != null)
                 {
                     // The account name appears only when one account is filtered; for all
                     // accounts the column stays empty.
                     acc.PaymentType = cboPaymentMode.Text;
                 }
                 acc.CurrencySymbol = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                 acc.CurrencySymbolBalance = MyClass.gVar.PrimaryCurrency.CurrencySymbol;                

                 // Balance is stored as formatted text. LoadDataFromDB parses it back with
                 // decimal.Parse to continue the running balance, so the format must stay
                 // parseable in the current culture.
                 acc.Balance =  MyClass.gFun.Thousands(decBeginningBalance, MyClass.gVar.SysPara.AmountDP);

                 mcol.Add(acc);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            return blnFound;
        }

        /// <summary>
        /// Reloads mcol: saves the date range, adds the opening row, reads movements in date order
        /// with a running balance, adds voucher details, then binds the grid and fills the totals.
        /// Any exception is shown in a message box and leaves the screen as far as it got.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSql;
            string strWhere = "";
            string brief = null;
            string strDateFrom = null;
            string strDateTo = null;
            MySqlDataReader data = null;
            int intTotalRecords;
            int intVoucherType;
            decimal decPaidPri;
            decimal decIncome;
            decimal decTotalIncome = 0;
            decimal decExpense;
            decimal decTotalExpense = 0;
            decimal decTotalClosingBalance=0;
            try
            {
                // Clearing first keeps the opening row at index 0; the running-balance lookups
                // below depend on that position.
                mcol.Clear();
                if (dateFrom.SelectedDate.HasValue)
                {
                    strDateFrom = MyClass.gFun.FormatDateTime(dateFrom.SelectedDate.Value, false);
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = MyClass.gFun.FormatDateTime(dateTo.SelectedDate.Value, true);
                }
                // The range is persisted before querying, so the chosen dates are remembered even
                // if the query then fails.
                MyClass.sysFun.WriteIniDateRange(MyClass.gConst.MSG_ID_JOURNALS, cboDateRangeType.SelectedValue.ToString(), strDateFrom, strDateTo);
                // Must run before the loop: the first movement reads its previous balance from
                // mcol[0].
                LoadBeginningBalance();
                // Only rows with a non-zero paid amount are listed, and purchase receipt, PR, SB
                // and SR vouchers are excluded. Amounts are multiplied by ex_rate, and the date is
                // also returned as yyyy-mm-dd text for parsing.
                strSql = "SELECT distinct money_io.row_id,money_io.voucher_type_id,money_io.voucher_id,money_io.remark, money_io.due_added*ex_rate as due_added_pri,money_io.paid*ex_rate as paid_pri, money_io.voucher_date,DATE_FORMAT(money_io.voucher_date, '%Y-%m-%d')  as voucher_date_new, settlement_account.account_name," + 
                             "expense_category.category_name as expense_category_name," + 
                             " income_category.category_name as income_category_name " + 
                             "from money_io " +
                             " left join settlement_account on settlement_account.account_id=money_io.settlement_account_id " +
                             " left join expense_category on expense_category.category_id=money_io.income_expense_category_id" + 
                             " left join income_category on income_category.category_id=money_io.income_expense_category_id" + 
                             " where money_io.owner_id=@owner_id and money_io.paid!=0 " +
                             " and money_io.voucher_type_id not in (" + MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + "," + MyClass.gConst.DOC_TYPE_PR.ToString() + "," + MyClass.gConst.DOC_TYPE_SB.ToString() + "," + MyClass.gConst.DOC_TYPE_SR.ToString() + ")";
                if (dateFrom.SelectedDate.HasValue)
                {
                    strWhere += " and money_io.voucher_date>=@date_from";
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strWhere += " and money_io.voucher_date<=@date_to";
                }

                if (cboPaymentMode.SelectedValue != null)
                {
                    strWhere += " and money_io.settlement_account_id=@settlement_account_id";
                }
                // Filters are appended only when set. Each placeholder here has a matching
                // AddWithValue below under the same condition, so the SQL and the parameter list
                // stay in step.
                if (strWhere.Length > 0)
                {
                    strSql += strWhere;
                }
                // A fixed order of date, then voucher type, then row_id makes the running balance
                // reproducible between runs when several movements share a date.
                strSql += " order by voucher_date asc,money_io.voucher_type_id asc,money_io.row_id asc";
                MySqlCommand command = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                command.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                command.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                if (dateFrom.SelectedDate.HasValue)
                {
                    command.Parameters.AddWithValue("@date_from", strDateFrom);
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    command.Parameters.AddWithValue("@date_to", strDateTo);
                }
                if (cboPaymentMode.SelectedValue != null)
                {
                    command.Parameters.AddWithValue("@settlement_account_id", cboPaymentMode.SelectedValue.ToString());
                }
                data = command.ExecuteReader();
                // Starts at 1 because index 0 holds the opening row, so mcol[intTotalRecords - 1]
                // is always the row added just before the current one.
                intTotalRecords = 1;
                while (data.Read())
                {
                    MyClass.RunningAccountClass acc = new MyClass.RunningAccountClass();
                    acc.SN = data["row_id"].ToString();
                    // The yyyy-mm-dd text is parsed back to a date and shown in the user's
                    // short-date format.
                    acc.VoucherDate = MyClass.gFun.StrToDate(data["voucher_date_new"].ToString()).ToShortDateString();
                    acc.PaymentType = data["account_name"].ToString();
                    intVoucherType = int.Parse(data["voucher_type_id"].ToString());
                    acc.VoucherType = intVoucherType;
                    acc.VoucherID = int.Parse(data["voucher_id"].ToString());
                    acc.DueAdded = MyClass.gFun.MyRound(decimal.Parse(data["due_added_pri"].ToString()), MyClass.gVar.SysPara.AmountDP);
                    decPaidPri = decimal.Parse(data["paid_pri"].ToString());

                    acc.Remark = data["remark"].ToString();
                    acc.CurrencySymbol = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                    acc.CurrencySymbolBalance = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                    // Only types 20, 23 and 25 add to the balance here; every other listed type is
                    // subtracted as an expense.
                    if (intVoucherType == MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT || intVoucherType == MyClass.gConst.DOC_TYPE_SO_DEPOSITE || intVoucherType == MyClass.gConst.DOC_TYPE_INCOME)
                    {
                        decIncome = MyClass.gFun.MyRound(decPaidPri, MyClass.gVar.SysPara.AmountDP);
                        decTotalIncome = decTotalIncome + decIncome;
                        acc.CurrencySymbolIncome = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                        acc.Income = MyClass.gFun.Thousands(decIncome, MyClass.gVar.SysPara.AmountDP);
                        // Running balance: previous row's balance plus this income. For example,
                        // an opening 100.00 followed by income 50.00 gives 150.00.
                        acc.Balance = MyClass.gFun.Thousands(decimal.Parse(mcol[intTotalRecords - 1].Balance) + decIncome, MyClass.gVar.SysPara.AmountDP);                       
                    }
                    else
                    {
                        decExpense = MyClass.gFun.MyRound(decPaidPri, MyClass.gVar.SysPara.AmountDP);
                        decTotalExpense = decTotalExpense + decExpense;
                        acc.CurrencySymbolExpense = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                        acc.Expense = MyClass.gFun.Thousands(decExpense, MyClass.gVar.SysPara.AmountDP);
                        // Same step, subtracting. Continuing the example, an expense of 30.00
                        // after 150.00 gives 120.00.
                        acc.Balance = MyClass.gFun.Thousands(decimal.Parse(mcol[intTotalRecords - 1].Balance) - decExpense, MyClass.gVar.SysPara.AmountDP);
                    }

                    // Picks the Brief text per voucher type. Income and expense add their category
                    // name in parentheses, and both deposit types replace the stored remark with a
                    // fixed language text.
                    switch (intVoucherType)
                    {
                        case MyClass.gConst.DOC_TYPE_INCOME:
                            brief = MyClass.gFun.ReadTextFromLanguage("20704") + "(" + data["income_category_name"].ToString() + ")";
                            break;
                        case MyClass.gConst.DOC_TYPE_EXPENSE:
                            brief = MyClass.gFun.ReadTextFromLanguage("20706") + "(" + data["expense_category_name"].ToString() + ")";
                            break;
                        case MyClass.gConst.DOC_TYPE_SO_DEPOSITE:
                            brief = MyClass.gFun.ReadTextFromLanguage("20412");
                            acc.Remark = MyClass.gFun.ReadTextFromLanguage("10152");
                            break;
                        case MyClass.gConst.DOC_TYPE_SB:
                            brief = MyClass.gFun.ReadTextFromLanguage("20414");
                            break;
                        case MyClass.gConst.DOC_TYPE_SR:
                            brief = MyClass.gFun.ReadTextFromLanguage("20416");
                            break;
                        case MyClass.gConst.DOC_TYPE_PO_DEPOSITE:
                            brief = MyClass.gFun.ReadTextFromLanguage("20504");
                            acc.Remark = MyClass.gFun.ReadTextFromLanguage("10152");
                            break;
                        case MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT:
                            brief = MyClass.gFun.ReadTextFromLanguage("20506");
                            break;
                        case MyClass.gConst.DOC_TYPE_PR:
                            brief = MyClass.gFun.ReadTextFromLanguage("20508");
                            break;
                        case MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT:
                            brief = MyClass.gFun.ReadTextFromLanguage("20700");
                            break;
                        case MyClass.gConst.DOC_TYPE_MAKE_PAYMENT:
                            brief = MyClass.gFun.ReadTextFromLanguage("20702");
                            break;
                        case MyClass.gConst.DOC_TYPE_RI_SHIPPING:
                            brief = MyClass.gFun.ReadTextFromLanguage("10776");
                            break;
                        default:
                            brief = null;
                            break;
                    }
                    acc.Brief = brief;
                    mcol.Add(acc);
                    intTotalRecords++;
                }
                // The reader must be closed before UpdateVoucherInfo. MySqlConnection allows only
                // one open reader at a time, and the detail queries reuse the same connection.
                if (data != null)
                {
                    if (!data.IsClosed)
                    {
                        data.Close();
                    }
                    data = null;
                }
                UpdateVoucherInfo();
                SetVisible(true);
                // Binding happens after UpdateVoucherInfo has filled VoucherNo and RelatedUnit on
                // the rows.
                grd.ItemsSource = mcol;
                // The count includes the opening row, so a range with three movements shows 4.
                txtTotalRows.Text = mcol.Count.ToString();
                txtBeginningBalance.Text = MyClass.gVar.PrimaryCurrency.CurrencySymbol + MyClass.gFun.Thousands(decimal.Parse(mcol[0].Balance),MyClass.gVar.SysPara.AmountDP);
                txtTotalIncome.Text = MyClass.gVar.PrimaryCurrency.CurrencySymbol + MyClass.gFun.Thousands(decTotalIncome, MyClass.gVar.SysPara.AmountDP);
                txtTotalExpense.Text = MyClass.gVar.PrimaryCurrency.CurrencySymbol + MyClass.gFun.Thousands(decTotalExpense, MyClass.gVar.SysPara.AmountDP);

                // Closing balance = opening + total income - total expense. With the example
                // above, 100.00 + 50.00 - 30.00 = 120.00, which equals the last row's Balance.
                decTotalClosingBalance = MyClass.gFun.MyRound(decimal.Parse(mcol[0].Balance), MyClass.gVar.SysPara.AmountDP) + decTotalIncome - decTotalExpense;
                txtTotalClosingBalance.Text = MyClass.gVar.PrimaryCurrency.CurrencySymbol + MyClass.gFun.Thousands(decTotalClosingBalance, MyClass.gVar.SysPara.AmountDP);
               

                // Cleared only after a successful load, so uc_Loaded keeps asking for a refresh
                // until one completes.
                MyClass.gVar.NeedRefreshRunningAccount = false;
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Fills VoucherNo and RelatedUnit for each row with one lookup per row, chosen by voucher
        /// type, so the time taken grows with the number of rows. Rows whose type matches no case
        /// are left unchanged.
        /// </summary>
        private void UpdateVoucherInfo()
        {
            int a;
            int intVoucherType;
            int intVoucherID;
            string strSql;
            MySqlDataReader data = null;
            try
            {
                for (a = 0; a < mcol.Count;a++)
                {
                    intVoucherType = mcol[a].VoucherType;
                    intVoucherID = mcol[a].VoucherID;
                    switch (intVoucherType)
                    {
                        case MyClass.gConst.DOC_TYPE_SB:
                        case MyClass.gConst.DOC_TYPE_SR:
                            // SB and SR share the sb table; the counterparty comes from
                            // customer_supplier through customer_id.
                            strSql = "select sb.*,customer_supplier.cs_name from sb ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=sb.customer_id ";
                            strSql += " where sb.sbid=" + intVoucherID.ToString() + " and sb.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_SO_DEPOSITE:
                            strSql = "select so.*,customer_supplier.cs_name from so ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=so.customer_id ";
                            strSql += " where so.soid=" + intVoucherID.ToString() + " and so.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT:
                            strSql = "select receipt.*,customer_supplier.cs_name from receipt ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=receipt.customer_id ";
                            strSql += " where receipt.receipt_id=" + intVoucherID.ToString() + " and receipt.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_INCOME:
                            // Income and expense vouchers have no counterparty, so RelatedUnit is
                            // set to null and only the number is filled.
                            strSql = "select income.* from income ";
                            strSql += " where income.income_id=" + intVoucherID.ToString() + " and income.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = null;
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_PO_DEPOSITE:
                            // Purchase-side vouchers join customer_supplier through supplier_id
                            // instead of customer_id.
                            strSql = "select po.*,customer_supplier.cs_name from po ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=po.supplier_id ";
                            strSql += " where po.poid=" + intVoucherID.ToString() + " and po.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        case MyClass.gConst.DOC_TYPE_PR:
                            strSql = "select pi.*,customer_supplier.cs_name from pi ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=pi.supplier_id ";
                            strSql += " where pi.piid=" + intVoucherID.ToString() + " and pi.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_RI_SHIPPING:
                            // This type takes its number from the pi table and its counterparty
                            // from the money_io row itself, matched by row_id (SN). Its Remark is
                            // also replaced with a fixed language text.
                            strSql = "select voucher_no from pi ";            
                            strSql += " where piid=" + intVoucherID.ToString() + " and owner_id=" + MyClass.gVar.gstrOwnerID;
                            mcol[a].VoucherNo = MyClass.MysqlClass.GetOneFieldValue(strSql, false);
                            mcol[a].Remark = MyClass.gFun.ReadTextFromLanguage("10750");
                         
                            strSql = "select customer_supplier.cs_name from money_io ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=money_io.customer_supplier_id ";
                            strSql += " where money_io.owner_id=" + MyClass.gVar.gstrOwnerID + " and money_io.voucher_id=" + intVoucherID.ToString() + " and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_RI_SHIPPING.ToString() + " and money_io.row_id=" + mcol[a].SN;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_EXPENSE:
                            strSql = "select * from expense ";
                            strSql += " where expense_id=" + intVoucherID.ToString() + " and owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = null;
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_MAKE_PAYMENT:
                            strSql = "select payment_bill.*,customer_supplier.cs_name from payment_bill ";
                            strSql += " inner join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id ";
                            strSql += " where payment_bill.payment_id=" + intVoucherID.ToString() + " and payment_bill.owner_id=" + MyClass.gVar.gstrOwnerID;
                            data = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                            if (data.Read())
                            {
                                mcol[a].RelatedUnit = data["cs_name"].ToString();
                                mcol[a].VoucherNo = data["voucher_no"].ToString();
                            }
                            break;
                    }
                    // Closes each row's reader before the next iteration, because the next command
                    // needs the connection free.
                    if (data != null)
                    {
                        if (!data.IsClosed)
                        {
                            data.Close();
                        }
                        data = null;
                    }
                }
               
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                // Covers an exception thrown while a reader was still open, so the connection is
                // not left holding it.
                if (data != null)
                {
                    if (!data.IsClosed)
                    {
                        data.Close();
                    }
                    data = null;
                }
            }
        }
        /// <summary>
        /// Opens tab 12 for the clicked image. The image's Tag carries the detail id, and the
        /// current From/To dates are passed along.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strDateFrom=null;
            string strDateTo=null;

            try
            {
                // Throws if the sender is not an Image or its Tag is null; the catch below reports
                // that as a message.
                string strVoucherDetailID = (sender as Image).Tag.ToString();
                if (dateFrom.SelectedDate.HasValue)
                {
                    strDateFrom =MyClass.gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strDateTo = MyClass.gFun.FormatDate(dateTo.SelectedDate.Value);                   
                }
                MainWindow mw = (MainWindow)System.Windows.Window.GetWindow(this);
                mw.OpenTab(sender, e, 12, -1, strVoucherDetailID, strDateFrom, strDateTo, null, null, null);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Any change in this combo re-runs the search at once, with the same button lock as a
        /// click.
        /// </summary>
        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }


        /// <summary>
        /// Enter in the keyword box acts as pressing Search.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // The row header shows 1-based numbering, so the opening row appears as 1.
            e.Row.Header = (e.Row.GetIndex() + 1);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            MyClass.sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Runs on every Loaded, for example when the control is shown again. The first call is
        /// skipped because the constructor already searched; later calls act on global flags that
        /// other screens set.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                if (mblnFirstTimeLoad == true)
                {
                    mblnFirstTimeLoad = false;
                    return;
                }
               
                
                if (MyClass.gVar.NeedRefreshRunningAccount)
                {   
                    btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                // Reloads the account list with different arguments than InitCtrls, then clears
                // the flag so the reload happens once per request.
                if (MyClass.gVar.NeedRefreshPaymentMode_RunningAccount)
                {
                    MyClass.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, MyClass.gConst.MSG_ID_JOURNALS, "PAYMENT_MODE", true, true);
                    MyClass.gVar.NeedRefreshPaymentMode_RunningAccount = false;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Recomputes the date pickers for every preset range type. For the custom type the current
        /// dates stay as they are for the user to edit, and no search is started here.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedValue can be null while the combo is being filled or cleared, so there
                // is nothing to compute yet.
                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }
                int intDateRangeType = int.Parse(cboDateRangeType.SelectedValue.ToString());

                if (intDateRangeType != MyClass.gConst.DATE_RANGE_TYPE_CUSTOM)
                {
                    MyClass.sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_JOURNALS, intDateRangeType, this.dateFrom, this.dateTo);
                }            
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }
  
     
    }
}
