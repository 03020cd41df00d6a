/*
 * Lets the user change the currency assigned to one customer or supplier record. After
 * construction the caller must call ReceiveData, which stores the record type and row id in fields
 * and fills the title, label, name and currency combo. The save handler later reads those stored
 * fields to build its update. On success it sets refresh flags for other views, choosing supplier
 * or customer flags from the stored type. Every handler catches exceptions and shows the message
 * instead of letting them escape.
 */
using System;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyCSEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyCSEditWindow : Window
    {
        /// <summary>
        /// Record type passed to ReceiveData; 2 selects the supplier texts and flags, and any other
        /// value selects the customer ones.
        /// </summary>
        private int mintCSType;
        /// <summary>
        /// Row id of the record to update, placed into the update statement; it stays null until
        /// ReceiveData runs.
        /// </summary>
        private string mstrCSID;

        public CurrencyCSEditWindow()
        {
            try
            {
                InitializeComponent();
                // The combo is filled here, before ReceiveData, so that setting SelectedValue
                // there has items to match against.
                sysFun.cboLoadCurrency(cboCurrency, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// 接收要编辑的字段
        /// </summary>
        /// <param name="intCSType"></param>
        /// <param name="strCSID"></param>
        /// <param name="strCSName"></param>
        /// <param name="intCurrencyID"></param>
        public void ReceiveData(int intCSType, string strCSID, string strCSName, int intCurrencyID)
        {

            try
            {
                mintCSType = intCSType;
                mstrCSID = strCSID;

                string MyTitle, CSName;

                // Only type 2 takes the first pair of language texts; every other value, including
                // 0 or negatives, takes the else branch.
                if (intCSType == 2)
                {
                    MyTitle = gFun.ReadTextFromLanguage("11402");
                    CSName = gFun.ReadTextFromLanguage("10859");

                }
                else
                {
                    MyTitle = gFun.ReadTextFromLanguage("11406");
                    CSName = gFun.ReadTextFromLanguage("10849");

                }

                this.Title = MyTitle;
                txtCSTitle.Text = CSName;
                txtCSName.Text = strCSName;
                cboCurrency.SelectedValue = intCurrencyID;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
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


        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // With no currency chosen, a message is shown and the window stays open without
                // touching the database.
                if (cboCurrency.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11379"));
                    return;
                }


                string strSQL;
                string strCurrencyID = cboCurrency.SelectedValue.ToString();
                string strCurrencyName = cboCurrency.Text;

                MessageBoxResult theResult;

                theResult = MessageBox.Show(gFun.ReadTextFromLanguage("11408") + "\n" + strCurrencyName,
                                            gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo);
                // Answering No returns before any SQL is built, so nothing is saved.
                if (theResult == MessageBoxResult.No) return;


                strSQL = "update customer_supplier set currency_id= " + strCurrencyID
                       + " where owner_id=" + gVar.gstrOwnerID + " and row_id=" + mstrCSID;



                // A result of zero or more counts as success, even if no row matched; a negative
                // result skips the flags and the message, and the window stays open in both cases.
                if (MysqlClass.ExecuteSQL(strSQL) >= 0)
                {

                    // The currency edit flag is set for both types; the lines below add the
                    // customer or supplier flags.
                    gVar.NeedRefreshCurrency_EditCS = true;
                    if (mintCSType == 2)
                    {
                        gVar.NeedRefreshSupplier_Supplier = true;
                        sysFun.SetFlagOfSupplier(true);
                    }
                    else
                    {
                        gVar.NeedRefreshCustomer_Customer = true;
                        sysFun.SetFlagOfCustomer(true);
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
