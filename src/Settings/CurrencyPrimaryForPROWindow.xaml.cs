/*
 * Sets the owner's primary currency, the currency row marked is_primary=1 with ex_rate 1. On
 * opening it reads the current primary: if one exists its fields are shown and the common list is
 * hidden; otherwise cboCode offers common_currency entries that fill the text boxes when picked.
 * btnSave_Click runs its writes inside one transaction on MysqlClass.Connection. It either
 * rewrites the existing primary row, or promotes or inserts a row and passes its id to
 * CurrencyClass.UpdateOldDataToPrimaryCurrency. The transaction commits only when every step
 * succeeded, after which cached currencies are cleared and the primary is reloaded.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyPrimaryForPROWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CurrencyPrimaryForPROWindow : Window
    {
        public CurrencyPrimaryForPROWindow()
        {
            try
            {
                InitializeComponent();
                // The primary is read in the constructor, so no setup call is needed after
                // creating the window.
                LoadPrimaryCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            {
                this.Close();
            }
        }

        /// <summary>
        /// Shares gVar.dtblCommonCurrency with other windows; the query runs only when that table
        /// is null or empty, and the blank row added at index 0 keeps it non-empty afterwards.
        /// </summary>
        private void cboLoadCommonCurrency()
        {
            try
            {
                if (gVar.dtblCommonCurrency == null || gVar.dtblCommonCurrency.Rows.Count <= 0)
                {
                    gVar.dtblCommonCurrency = MysqlClass.GetDataTable("select distinct row_id,currency_code,concat_ws(' ',currency_code,currency_symbol,'-',currency_name) as text from common_currency  order by currency_code asc ");
                    DataRow dr = gVar.dtblCommonCurrency.NewRow();
                    gVar.dtblCommonCurrency.Rows.InsertAt(dr, 0);
                }
                this.cboCode.ItemsSource = gVar.dtblCommonCurrency.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadPrimaryCurrency()
        {
            MySqlDataReader dr = null;
            bool blnFound = false;
            try
            {
                // Only the first matching row is read, so if several rows carry is_primary=1 for
                // this owner the others are ignored here.
                string str = "select * from currency where is_primary=1  and owner_id=" + gVar.gstrOwnerID;
                dr = new MySqlCommand(str, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                if (dr.Read())
                {
                    blnFound = true;
                    this.txtCode.Text = dr["currency_code"].ToString();
                    this.txtSymbol.Text = dr["currency_symbol"].ToString();
                    this.txtName.Text = dr["currency_name"].ToString();
                }
                // Closed before cboLoadCommonCurrency runs, because that method issues another
                // query on the same connection and a MySQL connection allows only one open reader;
                // the finally block then finds it already closed.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
                // With an existing primary the list is hidden, so the user edits that row's values
                // directly in the text boxes.
                if (blnFound)
                {
                    this.cboCode.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.cboCode.Visibility = Visibility.Visible;
                    cboLoadCommonCurrency();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        private void GetCommonCurrency(string strID)
        {
            MySqlDataReader dr = null;
            try
            {
                // Unlike the edit window's version, format_id is not copied, since this window
                // stores no number format.
                if (strID == null || strID.Length <= 0) return;
                string str = "select * from common_currency where row_id=" + gFun.SngQuote(strID);
                dr = new MySqlCommand(str, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                if (dr.Read())
                {
                    this.txtCode.Text = dr["currency_code"].ToString();
                    this.txtSymbol.Text = dr["currency_symbol"].ToString();
                    this.txtName.Text = dr["currency_name"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        private void cboCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cboCode.SelectedValue == null) return;
            GetCommonCurrency(this.cboCode.SelectedValue.ToString());
        }

        private void txtCode_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            try
            {
                // Only the first character of the typed text is tested; a leading letter lets the
                // input through and anything else is blocked by setting Handled.
                Regex regex = new Regex("^[A-Za-z]"); //regex that matches allowed text 
                if ((e.Handled = regex.IsMatch(e.Text)))
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Errors are shown and reported as false, which sends Save down the branch that promotes
        /// or inserts a primary row.
        /// </summary>
        private bool ExistPrimaryCurrency()
        {
            bool blnexist = false;
            try
            {
                blnexist = MysqlClass.ExistedData("select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and is_primary=1 ");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnexist;
        }

        /// <summary>
        /// Validation failures return before BeginTransaction, with transaction still null, so the
        /// finally block neither commits nor rolls back for them.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            MySqlTransaction transaction = null;
            bool blnCommit = false;
            try
            {
                string strCode = txtCode.Text.Trim().ToUpper();
                if (strCode.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11360"));
                    return;
                }
                string strSymbol = txtSymbol.Text.Trim();
                string strName = txtName.Text.Trim();
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11390"));
                    return;
                }
                string strSQL;
                // From here on, every return leaves blnCommit false, so the finally block rolls
                // back whatever this transaction has written.
                transaction = MysqlClass.Connection.BeginTransaction();
                if (ExistPrimaryCurrency())
                {
                    // With a primary already present, the entered code may belong only to the
                    // primary row itself; any other row holding it blocks the change. ifnull
                    // counts a NULL is_primary as not primary.
                    if (MysqlClass.ExistedData("select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=" + gFun.SngQuote(strCode) + " and ifnull(is_primary,0)<>1 "))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11362"));
                        return;
                    }
                    // Rewrites the existing primary row in place and forces its ex_rate to 1.
                    strSQL = "update currency set currency_code=" + gFun.SngQuote(strCode)
                            + ",currency_symbol=" + gFun.SngQuote(strSymbol)
                            + ",currency_name=" + gFun.SngQuote(strName)
                            + ",ex_rate=1 "
                            + " where is_primary=1 "
                            + " and owner_id=" + gVar.gstrOwnerID;
                    if (MysqlClass.ExecuteSQL(strSQL, transaction) < 0)
                    {
                        return;
                    }
                }
                else
                {
                    // No primary yet: an existing row with the entered code is promoted instead of
                    // creating a second row with the same code.
                    string strNewCurrencyID = MysqlClass.GetOneFieldValue("select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=" + gFun.SngQuote(strCode));
                    if (strNewCurrencyID != null && strNewCurrencyID.Length > 0)
                    {
                        strSQL = "update currency set  currency_symbol=" + gFun.SngQuote(strSymbol)
                                + ",currency_name=" + gFun.SngQuote(strName)
                                + ",is_primary=1"
                                + ",ex_rate=1 "
                                + " where currency_code=" + gFun.SngQuote(strCode)
                                + " and owner_id=" + gVar.gstrOwnerID;
                        if (MysqlClass.ExecuteSQL(strSQL, transaction) < 0)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Otherwise a new row is inserted already flagged primary with ex_rate 1,
                        // and its id is then read back by looking up the owner's is_primary=1 row.
                        strSQL = "insert into currency(owner_id,currency_code,currency_symbol,currency_name,is_primary,ex_rate) values(" 
                            + gVar.gstrOwnerID + "," 
                            + gFun.SngQuote(strCode)  + "," 
                            + gFun.SngQuote(strSymbol) + "," 
                            + gFun.SngQuote(strName) 
                            + ",1" 
                            + ",1)";
                        if (MysqlClass.ExecuteSQL(strSQL, transaction) < 0)
                        {
                            return;
                        }
                        strNewCurrencyID = MysqlClass.GetOneFieldValue("select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and is_primary=1 ");
                        // Without an id UpdateOldDataToPrimaryCurrency cannot run, so the save
                        // stops and the transaction is rolled back.
                        if (strNewCurrencyID == null || strNewCurrencyID.Length <= 0)
                        {
                            return;
                        }
                    }
                    // Runs in the same transaction, so a false result also undoes the promotion or
                    // insert above.
                    if (!CurrencyClass.UpdateOldDataToPrimaryCurrency(transaction, strNewCurrencyID))
                    {
                        return;
                    }
                }
                blnCommit = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (transaction != null)
                {
                    if (blnCommit)
                    {
                        // gVar.dtCurrencies is cleared so later readers load currencies again, and
                        // the primary is reloaded only after Commit so it reads the saved row.
                        gVar.dtCurrencies = null;
                        transaction.Commit();
                        CurrencyClass.LoadPrimaryCurrencyFromDB();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
            }
        }

        private void rdoList_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the window, before
            // cboCode is assigned, hence the null check.
            if (cboCode == null) return;
            cboCode.Visibility = Visibility.Visible;
        }

        private void rdoInput_Checked(object sender, RoutedEventArgs e)
        {
            if (cboCode == null) return;
            cboCode.Visibility = Visibility.Hidden;
        }

    }
}
