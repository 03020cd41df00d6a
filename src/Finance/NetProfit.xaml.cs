/*
 * Computes a net profit for a chosen date range. The search first has CostClass recalculate costs,
 * which reports progress through ShowProgressBar. It then takes scalar sums through GetSum for
 * revenue, cost of sales, other income and expenses, and shows them with gross and net profit. A
 * second query lists income and expense amounts per category in the grid. Whatever path the search
 * takes, the button, cursor and bar are restored and the connection is closed.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// Net profit over a date range (MainWindow route 280): sales revenue of the valid sales bills
    /// and returns less their cost (stock_io average cost, recalculated first by CostClass, which
    /// reports its progress here), plus other income, less expenses (money_io voucher types
    /// gConst.DOC_TYPE_INCOME / DOC_TYPE_EXPENSE), all in the primary currency.
    /// </summary>
    public partial class NetProfit : UserControl
    {
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
        /// <summary>
        /// Bound to progressBar.SetValue in the constructor so the bar can be set through the
        /// dispatcher.
        /// </summary>
        private UpdateProgressBarDelegate mDelegateProgressBar;

        public NetProfit()
        {
            try
            {
                InitializeComponent();
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // Defaults to the current month so far: on the 15th, the range runs from the 1st
                // to the 15th.
                dateFrom.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                dateTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void ShowProgressBar(double dblProgress)
        {
            // Dispatcher.Invoke waits for the update. At Background priority, higher-priority
            // queued work such as rendering runs first, so the bar can repaint while costs are
            // calculated.
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, RangeBase.ValueProperty, dblProgress);
        }

        private decimal GetSum(string strSQL, string strDateFrom, string strDateTo)
        {
            MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            cmd.Parameters.AddWithValue("@dateFrom", strDateFrom);
            cmd.Parameters.AddWithValue("@dateTo", strDateTo);
            object obj = cmd.ExecuteScalar();
            // SUM over no matching rows yields NULL, which arrives as DBNull and is reported as 0.
            return (obj == null || obj == DBNull.Value) ? 0 : Convert.ToDecimal(obj);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dateFrom.SelectedDate == null || dateTo.SelectedDate == null)
                {
                    // Returns before anything changes; finally still runs and only restores the
                    // defaults.
                    return;
                }
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
                // Costs are recalculated first so the cost of sales uses current average costs.
                if (!CostClass.CaculateAllCost(gConst.MSG_ID_NET_PROFIT, this, false))
                {
                    // A failed cost run ends the search without touching the totals; finally
                    // restores the button and hides the bar.
                    return;
                }

                string strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                string strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                // Both ends are inclusive, and DATE_FORMAT drops the time of day. Only valid bills
                // of the current owner count.
                string strSBInRange = " sb.owner_id=@owner_id and sb.is_valid=1 and DATE_FORMAT(sb.voucher_date,'%Y-%m-%d')>=@dateFrom and DATE_FORMAT(sb.voucher_date,'%Y-%m-%d')<=@dateTo ";

                // Revenue as the gross profit report counts it: subtotal less the discount, in the
                // primary currency.
                decimal decRevenue = GetSum("select sum(round((sb.subtotal-(sb.total_amount-sb.total_amount_after_discount))*sb.ex_rate," + gVar.SysPara.AmountDP + ")) from sb where" + strSBInRange, strDateFrom, strDateTo);
                // Quantity is negated, so a row with qty_small_unit -3 at unit cost 5 adds 15, and
                // a row with positive quantity subtracts. Rows of both voucher types join sb by
                // voucher_id and take its date and validity.
                decimal decCost = GetSum("select sum(round(stock_io.avg_unit_cost_su*(-stock_io.qty_small_unit)," + gVar.SysPara.AmountDP + ")) from stock_io inner join sb on sb.sbid=stock_io.voucher_id"
                    + " where stock_io.owner_id=@owner_id and stock_io.voucher_type_id in (" + gConst.DOC_TYPE_SB + "," + gConst.DOC_TYPE_SR + ") and" + strSBInRange, strDateFrom, strDateTo);

                // Shared tail of the money_io queries. The voucher type id is appended last, and
                // paid is summed as stored, with no exchange rate applied.
                string strMoneyIOInRange = " from money_io where money_io.owner_id=@owner_id and money_io.is_valid=1 and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=@dateFrom and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=@dateTo and money_io.voucher_type_id=";
                decimal decIncome = GetSum("select sum(money_io.paid)" + strMoneyIOInRange + gConst.DOC_TYPE_INCOME, strDateFrom, strDateTo);
                decimal decExpense = GetSum("select sum(money_io.paid)" + strMoneyIOInRange + gConst.DOC_TYPE_EXPENSE, strDateFrom, strDateTo);
                ShowProgressBar(90);

                // With revenue 1,000, cost 600, income 50 and expenses 120, gross profit is 400
                // and net profit 330.
                decimal decGrossProfit = decRevenue - decCost;
                txtRevenue.Text = gFun.Thousands(decRevenue, gVar.SysPara.AmountDP);
                txtCost.Text = gFun.Thousands(decCost, gVar.SysPara.AmountDP);
                txtGrossProfit.Text = gFun.Thousands(decGrossProfit, gVar.SysPara.AmountDP);
                txtIncome.Text = gFun.Thousands(decIncome, gVar.SysPara.AmountDP);
                txtExpense.Text = gFun.Thousands(decExpense, gVar.SysPara.AmountDP);
                txtNetProfit.Text = gFun.Thousands(decGrossProfit + decIncome - decExpense, gVar.SysPara.AmountDP);

                // Income and expenses by category.
                string strSQL = "select " + gFun.SngQuote("+") + " as type_name,income_category.category_name,FORMAT(sum(money_io.paid)," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as amount_new"
                    + strMoneyIOInRange.Replace(" from money_io ", " from money_io left join income_category on income_category.category_id=money_io.income_expense_category_id ") + gConst.DOC_TYPE_INCOME
                    + " group by money_io.income_expense_category_id"
                    + " union all select " + gFun.SngQuote("-") + ",expense_category.category_name,FORMAT(sum(money_io.paid)," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ")"
                    + strMoneyIOInRange.Replace(" from money_io ", " from money_io left join expense_category on expense_category.category_id=money_io.income_expense_category_id ") + gConst.DOC_TYPE_EXPENSE
                    + " group by money_io.income_expense_category_id";
                // The category tables are joined into the shared fragment by Replace, and the left
                // joins keep amounts whose category row is missing, with a null name. Amounts
                // arrive already formatted by MySQL FORMAT with the locale from
                // gFun.GetMySQLLocale, marked + for income and - for expense.
                MySqlDataAdapter da = new MySqlDataAdapter(strSQL, MysqlClass.Connection);
                da.SelectCommand.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                da.SelectCommand.Parameters.AddWithValue("@dateFrom", strDateFrom);
                da.SelectCommand.Parameters.AddWithValue("@dateTo", strDateTo);
                DataTable dt = new DataTable();
                da.Fill(dt);
                grd.ItemsSource = dt.DefaultView;
                ShowProgressBar(100);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
                progressBar.Visibility = Visibility.Hidden;
                // Closed after every search, including the early returns above.
                MysqlClass.CloseCnn();
            }
        }
    }
}
