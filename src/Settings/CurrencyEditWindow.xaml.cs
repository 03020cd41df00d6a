/*
 * Lets the user add a currency for the current owner or edit an existing one, writing to the
 * currency table through MysqlClass on its shared connection. A caller creates the window and must
 * then call ReceiveData, which sets the mode. In add mode cboCode is shown and filled from the
 * cached common_currency list, and picking an entry copies its code, symbol, name and format into
 * the text boxes. In edit mode the list is hidden and the stored row is loaded instead.
 * btnSave_Click validates the fields, rejects a code the owner already uses, then inserts or
 * updates and sets gVar.NeedRefreshCurrency_Currency.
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
    public partial class CurrencyEditWindow : Window
    {
        /// <summary>
        /// mintOPType: 1.New       2.Edit
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// Row id of the currency being edited; set only in edit mode and used by Save both to
        /// exclude this row from the duplicate-code check and as the update target.
        /// </summary>
        private string mstrID;
        /// <summary>
        /// is_primary value of the edited row, read in LoadCurCurrency; in add mode it keeps its
        /// default 0, so Save never reloads the primary currency after an insert.
        /// </summary>
        private int mintIsPrimaryCurrecy;
        public CurrencyEditWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Must run after construction, because Save treats every mode other than
        /// gConst.OP_TYPE_ADD as edit; this call therefore decides whether Save inserts or updates.
        /// The title text is looked up by key through gFun.ReadTextFromLanguage.
        /// </summary>
        public void ReceiveData(int intOPType, string strID = null)
        {
            try
            {
                mintOPType = intOPType;
                SetVisible(intOPType);
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    this.Title = gFun.ReadTextFromLanguage("11354");
                    cboLoadCommonCurrency();
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    this.Title = gFun.ReadTextFromLanguage("11355");
                    mstrID = strID;
                    LoadCurCurrency(strID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the combo box keeps its layout space when edit mode
        /// hides it.
        /// </summary>
        private void SetVisible(int intOPType)
        {
            try
            {
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    this.cboCode.Visibility = Visibility.Visible;
                }
                else
                {
                    this.cboCode.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void cboLoadCommonCurrency()
        {
            try
            {
                // The common list is fetched once and kept in gVar.dtblCommonCurrency for later
                // windows. The added empty row keeps the table non-empty even when the query
                // returns nothing: a result of 0 rows still leaves Count at 1, so the query is not
                // repeated.
                if (gVar.dtblCommonCurrency == null || gVar.dtblCommonCurrency.Rows.Count <= 0)
                {
                    gVar.dtblCommonCurrency = MysqlClass.GetDataTable("select distinct row_id,currency_code,concat_ws(' ',currency_code,currency_symbol,'-',currency_name) as text from common_currency  order by currency_code asc ");
                    // The empty row sits at index 0, so the list opens with a blank choice above
                    // the codes sorted by currency_code.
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

        private void LoadCurCurrency(string strID)
        {
            MySqlDataReader dr = null;
            try
            {
                // Nothing is loaded for a null or empty id; the query also filters by
                // gVar.gstrOwnerID, so an id belonging to another owner leaves the fields as they
                // were.
                if (strID == null || strID.Length <= 0) return;
                string str = "select * from currency where row_id=" + gFun.SngQuote(strID)+" and owner_id=" + gVar.gstrOwnerID;
                dr = new MySqlCommand(str, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                if (dr.Read())
                {
                    this.txtCode.Text = dr["currency_code"].ToString();
                    this.txtSymbol.Text = dr["currency_symbol"].ToString();
                    this.txtName.Text = dr["currency_name"].ToString();
                    cboNumberFormat.SelectedValue = dr["format_id"].ToString();
                    // If is_primary is NULL its text is empty and int.Parse throws; the catch
                    // below shows the message, with the text boxes already filled.
                    mintIsPrimaryCurrecy = int.Parse(dr["is_primary"].ToString());
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader holds MysqlClass.Connection, and a MySQL connection allows only one
                // open reader, so it is closed in finally to keep later commands on that
                // connection working after an error.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// Copies a common_currency template into the text boxes when the user picks an entry in
        /// add mode; unlike LoadCurCurrency it leaves mintIsPrimaryCurrecy unchanged.
        /// </summary>
        private void GetCommonCurrency(string strID)
        {
            MySqlDataReader dr = null;
            try
            {
                if (strID == null || strID.Length <= 0) return;
                string str = "select * from common_currency where row_id=" + gFun.SngQuote(strID);
                dr = new MySqlCommand(str, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                if (dr.Read())
                {
                    this.txtCode.Text = dr["currency_code"].ToString();
                    this.txtSymbol.Text = dr["currency_symbol"].ToString();
                    this.txtName.Text = dr["currency_name"].ToString();
                    cboNumberFormat.SelectedValue = dr["format_id"].ToString();
                   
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
            // A null selection, such as the one Save sets after an insert, is ignored so the
            // cleared fields stay empty; a value whose text is empty returns early inside
            // GetCommonCurrency.
            if (this.cboCode.SelectedValue == null) return;
            GetCommonCurrency(this.cboCode.SelectedValue.ToString());
        }

        private void txtCode_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            try
            {
                // Only the first character of the typed text is tested, and the assignment inside
                // the if is overwritten in both branches, so the net effect is Handled = !match:
                // typing "a" passes through and "5" is blocked.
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The code is trimmed and upper-cased before the duplicate check and storage, so "
                // usd " is checked and saved as "USD".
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
                string strFormatID;
                // With no format chosen, gConst.NUMBER_FORMAT_ENGLISH is stored instead.
                if (this.cboNumberFormat.SelectedValue == null)
                {
                    strFormatID = gConst.NUMBER_FORMAT_ENGLISH.ToString();
                }
                else
                {
                    strFormatID = cboNumberFormat.SelectedValue.ToString();
                }

                string strSQL;
                if (this.mintOPType == gConst.OP_TYPE_ADD)
                {
                    // Codes must be unique per owner; a match stops the save with a message before
                    // any insert is attempted.
                    strSQL = "select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=" + gFun.SngQuote(strCode);
                    if (MysqlClass.ExistedData(strSQL))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11362"));
                        return;
                    }

                    strSQL = "insert into currency(owner_id,currency_code,currency_symbol,currency_name,format_id) values("
                          + gVar.gstrOwnerID + ","
                          + gFun.SngQuote(strCode) + ","
                          + gFun.SngQuote(strSymbol) + ","
                          + gFun.SngQuote(strName) + ","
                          + gFun.SngQuote(strFormatID) + ")";
                }
                else //edit
                {
                    // The row_id!= filter excludes the edited row itself, so saving without
                    // changing the code does not count as a duplicate.
                    strSQL = "select row_id from currency where owner_id=" + gVar.gstrOwnerID + " and currency_code=" + gFun.SngQuote(strCode) + " and row_id!=" + gFun.SngQuote(mstrID);
                    if (MysqlClass.ExistedData(strSQL))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11362"));
                        return;
                    }

                    strSQL = "update currency set currency_code=" + gFun.SngQuote(strCode)
                        + ",currency_symbol=" + gFun.SngQuote(strSymbol)
                        + ",currency_name=" + gFun.SngQuote(strName)
                        + ",format_id=" + gFun.SngQuote(strFormatID)
                        + " where row_id=" + gFun.SngQuote(mstrID) 
                        + " and owner_id=" + gVar.gstrOwnerID;
                }
                // A result of 0 or more from MysqlClass.ExecuteSQL is taken as success.
                if (MysqlClass.ExecuteSQL(strSQL) >= 0)
                {
                    if (mintOPType == gConst.OP_TYPE_ADD)
                    {
                        // After an insert the window stays open with cleared inputs for the next
                        // currency; in edit mode the form keeps its values.
                        cboCode.SelectedValue = null;
                        txtCode.Text = "";
                        txtName.Text = "";
                        txtSymbol.Text = "";
                    }
                    gVar.NeedRefreshCurrency_Currency = true;
                    // The cached primary is reloaded through
                    // CurrencyClass.LoadPrimaryCurrencyFromDB only when the edited row is the
                    // primary currency.
                    if (mintIsPrimaryCurrecy == 1)
                    {
                        CurrencyClass.LoadPrimaryCurrencyFromDB();
                    }
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

    }
}
