/*
 * Edits the owner's document-numbering rules: a start-letter prefix for each voucher type, plus
 * the year format, month and day, separator sign and minimum serial-number digits. The constructor
 * fills the combo boxes, reads the owner's row from voucher_no_start_letter into the controls, and
 * then shows or hides the save button by user flags. Saving writes every control back to that same
 * row with one parameterized UPDATE, then calls sysFun.LoadVoucherNoStartLetterToDataTable.
 * InitCtrls has to run before LoadData so the combo boxes already have items when the stored
 * values are selected.
 */
using seltalor.MyClass;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for DocNoRules.xaml
    /// </summary>
    public partial class DocNoRules : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Start letters collected through Add, which rejects exact duplicates; InitCtrls empties
        /// it each time the controls are set up.
        /// </summary>
        ObservableCollection<string> mcolStartLetters = new ObservableCollection<string>();

        public DocNoRules()
        {
            try
            {
                // InitializeComponent has to come first because every later step reads named
                // controls. InitCtrls, LoadData and Permition each catch their own errors, so this
                // outer catch mostly reports failures from InitializeComponent or CloseCnn.
                this.InitializeComponent();
                MysqlClass.CloseCnn();
                // Filling the combo boxes before LoadData lets the stored separator and digit
                // values find a matching item to select.
                InitCtrls();
                LoadData();
                Permition();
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
                mcolStartLetters.Clear();
                // The invoice prefix panel is shown only when gblnIsInstalledInternationalSW is
                // set; Permition applies the same rule again.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    spInvoice.Visibility = Visibility.Visible;
                }
                else
                {
                    spInvoice.Visibility = Visibility.Collapsed;
                }

                // Both id and text hold the sign itself, and index 0 makes "-" the default until
                // LoadData selects the stored sign.
                List<IDTextClass> lstSign = new List<IDTextClass>();
                lstSign.Clear();
                lstSign.Add(new IDTextClass { id = "-", text = "-" });
                lstSign.Add(new IDTextClass { id = ".", text = "." });
                this.cboSeparatorSign.ItemsSource = lstSign;
                cboSeparatorSign.SelectedIndex = 0;

                List<IDTextClass> lstNumOfDigits = new List<IDTextClass>();
                lstNumOfDigits.Clear();
                // Produces eight string entries, "3" through "10", which LoadData later matches
                // against min_num_of_digits_for_sn read as a string.
                for (int intLoop = 3; intLoop <= 10; intLoop++)
                {
                    lstNumOfDigits.Add(new IDTextClass { id = intLoop.ToString(), text = intLoop.ToString() });
                }
                this.cboMinNumOfdigitsForSN.ItemsSource = lstNumOfDigits;
                cboMinNumOfdigitsForSN.SelectedValue = 4;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permition()
        {
            try
            {
                // Either flag equal to 1 is enough; other users still see the loaded values but
                // have no button to save them.
                if (gVar.gUser.VoucherStartLettlersEdit == 1 || gVar.gUser.IsAdmin ==1 )
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    spInvoice.Visibility = Visibility.Visible;
                }
                else
                {
                    spInvoice.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scans the collection with case-sensitive string Equals. A match shows language text
        /// 30283 followed by the value and returns false. A new value is appended and returns true.
        /// An exception is reported and also returns false.
        /// </summary>
        private bool Add(string strStartLetters)
        {
            int intLoop;
            bool blnIsAlreadyExists = false;
            bool blnRet = false;

            try
            {
                for (intLoop = 0; intLoop < mcolStartLetters.Count; intLoop++)
                {
                    if (mcolStartLetters[intLoop].Equals(strStartLetters))
                    {
                        blnIsAlreadyExists = true;
                        break;
                    }
                }
                if (blnIsAlreadyExists)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30283") + "\n" + strStartLetters);
                }
                else
                {
                    mcolStartLetters.Add(strStartLetters);
                    blnRet = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // No control sets this, so is_included_time is written as "0" on every save.
            string strIsIncludedTime = "0";
            string strSeparatorSign, strMinNumOfDigitsForSN;
            int intNumberOfDigitsForTheYear;
            int intIncludeMonthDay = 0, intIncludeSeparatorSign = 0;
            try
            {
                strIsIncludedTime = "0";
                // Any state other than the 4-digit radio being checked, including neither radio
                // checked, saves 2 digits for the year.
                if (rdo4DigitsForYear.IsChecked == true)
                {
                    intNumberOfDigitsForTheYear = 4;
                }
                else
                {
                    intNumberOfDigitsForTheYear = 2;
                }

                if (chkIncludeMonthDay.IsChecked == true)
                {
                    intIncludeMonthDay = 1;
                }
                else
                {
                    intIncludeMonthDay = 0;
                }
                // A separator is required only when the checkbox is ticked. A null selection shows
                // text 11046 and returns before anything is written. An unticked box stores an
                // empty string.
                if (chkIncludeSeparatorSign.IsChecked == true)
                {
                    intIncludeSeparatorSign = 1;
                    if (cboSeparatorSign.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11046"));
                        return;
                    }
                    strSeparatorSign = cboSeparatorSign.SelectedValue.ToString();
                }
                else
                {
                    intIncludeSeparatorSign = 0;
                    strSeparatorSign = "";
                }

                // A null selection here throws, and the catch at the end of the method shows the
                // message without saving.
                strMinNumOfDigitsForSN = cboMinNumOfdigitsForSN.SelectedValue.ToString();
                MysqlClass.CloseCnn();

                int intAffected;
                // Updates only the row keyed by owner_id. If no row exists for the owner, nothing
                // is inserted and the affected count is 0.
                using (MySqlCommand scmd = new MySqlCommand(" update voucher_no_start_letter set " +
                                          " sale_order=@sale_order," +
                                          " sq=@sq," +
                                          " sale_bill=@sale_bill," +
                                          " sale_bill_return=@sale_bill_return," +
                                          " invoice=@invoice," +
                                          " po=@po," +
                                          " pi=@pi," +
                                          " pi_return=@pi_return," +
                                          " receipt=@receipt," +
                                          " payment_bill=@payment_bill," +
                                          " expense=@expense," +
                                          " income=@income," +
                                          " goods_transfer=@goods_transfer," +
                                          " stock_count=@stock_count," +
                                          " internal_stockin=@internal_stockin," +
                                          " internal_stockout=@internal_stockout," +
                                          " is_included_time=@is_included_time," +
                                          " number_of_digits_for_the_year=@number_of_digits_for_the_year," +
                                          " include_month_and_day=@include_month_and_day," +
                                          " include_separator_sign=@include_separator_sign," +
                                          " separator_sign=@separator_sign," +
                                          " min_num_of_digits_for_sn=@min_num_of_digits_for_sn where owner_id=@owner_id", MysqlClass.Connection))
                {
                    // Each prefix is trimmed and upper-cased before storing, so " so " is saved as
                    // "SO". LoadData shows stored values exactly as read.
                    scmd.Parameters.AddWithValue("@sale_order", txtSalesOrder.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@sq", txtQuotation.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@sale_bill", txtSalesBill.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@sale_bill_return", txtSalesReturn.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@invoice", txtInvoice.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@po", txtPO.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@pi", txtPI.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@pi_return", txtPIReturn.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@receipt", txtReceipt.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@payment_bill", txtPayment.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@expense", txtOtherExpense.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@income", txtOtherIncome.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@goods_transfer", txtGoodsTransfer.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@stock_count", txtStockCount.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@internal_stockin", txtInternalStockIn.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@internal_stockout", txtInternalStockOut.Text.Trim().ToUpper());
                    scmd.Parameters.AddWithValue("@is_included_time", strIsIncludedTime);
                    scmd.Parameters.AddWithValue("@number_of_digits_for_the_year", intNumberOfDigitsForTheYear);
                    scmd.Parameters.AddWithValue("@include_month_and_day", intIncludeMonthDay);
                    scmd.Parameters.AddWithValue("@include_separator_sign", intIncludeSeparatorSign);
                    scmd.Parameters.AddWithValue("@separator_sign", strSeparatorSign);
                    scmd.Parameters.AddWithValue("@min_num_of_digits_for_sn", strMinNumOfDigitsForSN);
                    scmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    scmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    intAffected = scmd.ExecuteNonQuery();
                }

                // An UPDATE's affected count is never negative, so the reload and the success text
                // 30014 run after any save that didn't throw, even one matching no row.
                if (intAffected >= 0)
                {
                    sysFun.LoadVoucherNoStartLetterToDataTable();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void LoadData()
        {
            // Declared outside the try so the finally block can still reach and close the reader
            // after an exception.
            MySqlDataReader rst = null;
            try
            {
                // Only the first matching row is read. With no row, the controls keep the defaults
                // set by InitCtrls.
                MySqlCommand scmd = new MySqlCommand("select * from voucher_no_start_letter where owner_id=@owner_id", MysqlClass.Connection);
                scmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                scmd.CommandTimeout = gConst.TIMEOUT_CMD;
                rst = scmd.ExecuteReader();
                if (rst.Read())
                {
                    txtQuotation.Text = rst["sq"].ToString();
                    txtSalesOrder.Text = rst["sale_order"].ToString();
                    txtSalesBill.Text = rst["sale_bill"].ToString();
                    txtSalesReturn.Text = rst["sale_bill_return"].ToString();
                    txtInvoice.Text = rst["invoice"].ToString();
                    txtPO.Text = rst["po"].ToString();
                    txtPI.Text = rst["pi"].ToString();
                    txtPIReturn.Text = rst["pi_return"].ToString();
                    txtReceipt.Text = rst["receipt"].ToString();
                    txtPayment.Text = rst["payment_bill"].ToString();
                    txtOtherExpense.Text = rst["expense"].ToString();
                    txtOtherIncome.Text = rst["income"].ToString();
                    txtGoodsTransfer.Text = rst["goods_transfer"].ToString();
                    txtStockCount.Text = rst["stock_count"].ToString();
                    txtInternalStockIn.Text = rst["internal_stockin"].ToString();
                    txtInternalStockOut.Text = rst["internal_stockout"].ToString();
                    // Any stored value other than 4, for example 2 or 3, selects the 2-digit
                    // radio. A null column gives an empty string, which int.Parse rejects. That
                    // exception is caught below and leaves the remaining controls unfilled.
                    if (int.Parse(rst["number_of_digits_for_the_year"].ToString()) == 4)
                    {
                        rdo4DigitsForYear.IsChecked = true;
                    }
                    else
                    {
                        rdo2DigitsForYear.IsChecked = true;
                    }
                    if (int.Parse(rst["include_month_and_day"].ToString()) == 1)
                    {
                        chkIncludeMonthDay.IsChecked = true;
                    }
                    else
                    {
                        chkIncludeMonthDay.IsChecked = false;
                    }
                    // Visibility is set here as well as in the Checked and Unchecked handlers.
                    // Those handlers run only when IsChecked actually changes, so an unchanged
                    // state would otherwise leave the combo as it was.
                    if (int.Parse(rst["include_separator_sign"].ToString()) == 1)
                    {
                        chkIncludeSeparatorSign.IsChecked = true;
                        cboSeparatorSign.SelectedValue = rst["separator_sign"].ToString();
                        cboSeparatorSign.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkIncludeSeparatorSign.IsChecked = false;
                        // Hidden rather than Collapsed keeps the combo's layout space, so the
                        // surrounding controls don't shift when it reappears.
                        cboSeparatorSign.Visibility = Visibility.Hidden;
                    }
                    // Stored as text, so a value such as "6" selects the matching string id built
                    // in InitCtrls.
                    cboMinNumOfdigitsForSN.SelectedValue = rst["min_num_of_digits_for_sn"].ToString();
                }
                // Returning inside the try still runs the finally block, so the reader is closed
                // on both the normal and the error path.
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // A MySqlConnection allows only one open reader at a time. Closing it here keeps
                // later commands on MysqlClass.Connection, such as the save UPDATE, from failing.
                if (rst != null)
                {
                    if (!rst.IsClosed)
                    {
                        rst.Close();
                    }
                    rst = null;
                }
            }
        }

        /// <summary>
        /// Marking copy, cut and paste as handled during the preview phase stops those commands
        /// before the text box runs them. Text boxes wired to this handler then accept only typed
        /// input.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                 e.Command == ApplicationCommands.Cut ||
                 e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void txt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Shows the separator combo whenever the box becomes ticked, matching the rule in
        /// btnSave_Click that a separator is needed only then.
        /// </summary>
        private void chkIncludeSeparatorSign_Checked(object sender, RoutedEventArgs e)
        {
            cboSeparatorSign.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Uses Hidden, as LoadData does, so the layout stays stable. The value still selected in
        /// the hidden combo is not saved while the box is unticked.
        /// </summary>
        private void chkIncludeSeparatorSign_Unchecked(object sender, RoutedEventArgs e)
        {
            cboSeparatorSign.Visibility = Visibility.Hidden;
        }
    }


}
