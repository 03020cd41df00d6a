/*
 * Computes and totals balances held in the first table of a DataSet. CalculateBalanceARAP writes
 * each row's balance as beginning plus debit minus credit. ShowTotalBarOnARAP then sums the
 * columns into four TextBlocks, so it must run after the balance columns are filled. Both choose
 * the sales or purchase multi-currency flag from gVar.SysPara, and both show any exception in a
 * message box instead of throwing it.
 */
using System;

namespace seltalor.MyClass
{
    class FinanceClass
    {
        /// <summary>
        /// Every row must hold beginning, debit and credit text that decimal.Parse accepts. An
        /// empty or DBNull cell throws, and the message is shown. Rows before the failing one keep
        /// their new balance, while later rows stay unchanged.
        /// </summary>
        public static void CalculateBalanceARAP(bool blnIsSales, System.Data.DataSet mDataSet)
        {
            try
            {
                bool blnMCEnabled;
                if (blnIsSales)
                    blnMCEnabled = gVar.SysPara.EnableMCurrencySales;
                else
                    blnMCEnabled = gVar.SysPara.EnableMCurrencyPurchase;

                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    // Example: beginning 100, debit 50 and credit 30 give 120, which is passed
                    // through gFun.Thousands with AmountDP before being stored.
                    mDataSet.Tables[0].Rows[i]["balance"] =
                        gFun.Thousands(decimal.Parse(mDataSet.Tables[0].Rows[i]["beginning"].ToString())
                                    + decimal.Parse(mDataSet.Tables[0].Rows[i]["debit"].ToString()) -
                                    decimal.Parse(mDataSet.Tables[0].Rows[i]["credit"].ToString()), 
                                    gVar.SysPara.AmountDP);

                    // The _pri balance is filled only under the multi-currency flag, so with the
                    // flag off balance_pri keeps whatever it already held.
                    if (blnMCEnabled)
                    {
                        mDataSet.Tables[0].Rows[i]["balance_pri"] =
                        gFun.Thousands(decimal.Parse(mDataSet.Tables[0].Rows[i]["beginning_pri"].ToString())
                                    + decimal.Parse(mDataSet.Tables[0].Rows[i]["debit_pri"].ToString()) -
                                    decimal.Parse(mDataSet.Tables[0].Rows[i]["credit_pri"].ToString()), 
                                    gVar.SysPara.AmountDP);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the balance and balance_pri cells, so CalculateBalanceARAP must run first and
        /// those cells must hold text that decimal.Parse accepts. txtCurrencyCode is optional and
        /// is skipped when null.
        /// </summary>
        public static void ShowTotalBarOnARAP(bool blnIsSales, System.Data.DataSet mDataSet, System.Windows.Controls.TextBlock txtTotalBeginning, System.Windows.Controls.TextBlock txtTotalDebit, System.Windows.Controls.TextBlock txtTotalCredit, System.Windows.Controls.TextBlock txtTotalBalance, System.Windows.Controls.TextBlock txtCurrencyCode = null)
        {
            int i;
            decimal TotalBeginning = 0;
            decimal TotalDebit = 0;
            decimal TotalCredit = 0;
            decimal TotalBalance = 0;
            try
            {
                bool blnMCEnabled;
                string strCurrencySymbol;

                if (blnIsSales)
                    blnMCEnabled = gVar.SysPara.EnableMCurrencySales;
                else
                    blnMCEnabled = gVar.SysPara.EnableMCurrencyPurchase;

                CurrencyClass clsCurrency = new CurrencyClass();

                // clsCurrency is passed by ref, so the helper may fill it or replace it. Its
                // symbol and HasMultiCurrenciesInQuery drive the rest of the method.
                CurrencyClass.GetUnifiedCurrencyFromDataSet(ref clsCurrency, mDataSet);
                strCurrencySymbol = clsCurrency.CurrencySymbol;
                
                if (txtCurrencyCode != null)
                {
                    txtCurrencyCode.Text = clsCurrency.CurrencyCode;
                }

                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    // The _pri columns are summed only when the flag is on and clsCurrency reports
                    // HasMultiCurrenciesInQuery. Otherwise the base columns are summed, even with
                    // the flag on.
                    if (blnMCEnabled && clsCurrency.HasMultiCurrenciesInQuery)
                    {
                        // Each cell goes through gFun.MyRound with AmountDP before it is added, so
                        // the totals collect per-row MyRound results instead of applying MyRound
                        // once to the sum.
                        TotalBeginning = TotalBeginning + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["beginning_pri"].ToString()),
                                        gVar.SysPara.AmountDP);
                        TotalDebit = TotalDebit + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["debit_pri"].ToString()),
                                        gVar.SysPara.AmountDP);
                        TotalCredit = TotalCredit + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["credit_pri"].ToString()),
                                        gVar.SysPara.AmountDP);
                        TotalBalance = TotalBalance + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["balance_pri"].ToString()),
                                        gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        TotalBeginning = TotalBeginning + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["beginning"].ToString()),
                                        gVar.SysPara.AmountDP);
                        TotalDebit = TotalDebit + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["debit"].ToString()),
                                        gVar.SysPara.AmountDP);
                        TotalCredit = TotalCredit + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["credit"].ToString()),
                                        gVar.SysPara.AmountDP);
                        TotalBalance = TotalBalance + gFun.MyRound(
                                        decimal.Parse(mDataSet.Tables[0].Rows[i]["balance"].ToString()),
                                        gVar.SysPara.AmountDP);
                    }
                }

                // The text boxes are written only after the loop, so a parse failure in any row
                // leaves all four unchanged. With no rows, each box shows the symbol followed by
                // Thousands of zero.
                txtTotalBeginning.Text = strCurrencySymbol + gFun.Thousands(TotalBeginning, gVar.SysPara.AmountDP);
                txtTotalDebit.Text = strCurrencySymbol + gFun.Thousands(TotalDebit, gVar.SysPara.AmountDP);
                txtTotalCredit.Text = strCurrencySymbol + gFun.Thousands(TotalCredit, gVar.SysPara.AmountDP);
                txtTotalBalance.Text = strCurrencySymbol + gFun.Thousands(TotalBalance, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
