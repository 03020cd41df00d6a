/*
 * Edits the stored exchange rate of one currency row. The constructor shows the primary currency
 * code. ReceiveData must then be called with a row id; it keeps the id in a field and uses it to
 * load the currency code and current rate through a parameterised query. Save writes the typed
 * rate and the current time back to that row, flags the currency list for refresh and closes the
 * window on success. Pressing Enter in the rate box raises the save click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyEditExRate.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyEditExRate : Window
    {
    
        /// <summary>
        /// Null until ReceiveData runs; save returns silently while it is null.
        /// </summary>
        private string mstrCurrencyID;

        public CurrencyEditExRate()
        {
            try
            {
                InitializeComponent();
                this.InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        void InitCtrls()
        {
            try
            {
                // gVar.PrimaryCurrency must be set before this window is created; if it is null,
                // the access throws and the catch shows the message.
                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
       

        /// <summary>
        /// 接收要编辑的字段
        /// </summary>
        /// <param name="strCurrencyID"></param>
        public void ReceiveData(string strCurrencyID)
        {
            string strSQL;
            string strExRate = "";
            MySqlDataReader oRec = null;

            try
            {
                mstrCurrencyID = strCurrencyID;

                // Filtering on both owner and row id limits the read to the current owner's row.
                strSQL = "select currency_code,ex_rate from currency where owner_id=@owner_id and row_id=@row_id";
                MySqlCommand oMysqlCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                oMysqlCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                oMysqlCommand.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                oMysqlCommand.Parameters.AddWithValue("@row_id", strCurrencyID);

                // The reader runs on the shared connection and is closed in the finally block, so
                // the connection is free for later commands.
                oRec = oMysqlCommand.ExecuteReader();
                // If no row matches, the boxes keep their defaults but the id stays stored, so
                // save still targets that id.
                if (oRec.Read())
                {
                    txtCSCurrencyCode.Text = oRec["currency_code"].ToString();

                    // The rate is rounded to the configured exchange rate decimal places before it
                    // is displayed.
                    decimal decExRate = gFun.MyRound(decimal.Parse(oRec["ex_rate"].ToString()),gVar.SysPara.ExchangeRateDP);

                    // A zero rate is shown as an empty box; save then requires the user to type a
                    // value.
                    if (decExRate==0)
                    {
                        strExRate = "";
                    }
                    else
                    {
                        strExRate = decExRate.ToString();
                    }

                    txtExRate.Text = strExRate;
                };

                txtExRate.Focus();
                txtExRate.SelectAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed whether the read succeeded or threw; checking IsClosed
                // avoids a second close.
                if (oRec != null)
                {
                    if (!oRec.IsClosed)
                    {
                        oRec.Close();
                    }

                }
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


      

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strSQL;
                string strValue = txtExRate.Text.Trim();
                if (strValue.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                    return;
                }

                // Invalid text throws here before any SQL is built; the catch shows the message
                // and the window stays open.
                decimal decValue = decimal.Parse(strValue);

                // Without a row id from ReceiveData, nothing is saved and no message appears.
                if (mstrCurrencyID == null) return;

                // Besides the rate, the statement stamps updated_date_ex_rate with the current
                // time, quoted through SngQuote.
                strSQL = "update currency set ex_rate=" + gFun.StandardSQLNumber(strValue) + ",updated_date_ex_rate=" + gFun.SngQuote(gFun.GetNowDateTime())
                       + " where row_id=" + mstrCurrencyID +" and owner_id="+gVar.gstrOwnerID;

                // A result of zero or more sets the refresh flag and closes the window; a negative
                // result leaves the window open.
                if (MysqlClass.ExecuteSQL(strSQL) >= 0)
                {
                    gVar.NeedRefreshCurrency_Currency = true;

                    this.Close();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtExRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP);
            if (e.Key == Key.Return)
                btnSave.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
    }
}
