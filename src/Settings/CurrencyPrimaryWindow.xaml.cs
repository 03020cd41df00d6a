/*
 * Switches which currency is the primary one. The constructor loads the combo and preselects the
 * current primary currency from gVar. Save runs three steps in one transaction on the shared
 * connection: it clears the flag on all the owner's currencies, sets the flag and rate 1 on the
 * chosen one, then converts older data through CurrencyClass. blnSuccess becomes true only when
 * all three steps succeed. The finally block then either commits and reloads the primary currency,
 * or rolls back.
 */
using System;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyPrimaryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyPrimaryWindow : Window
    {
       
  
        public CurrencyPrimaryWindow()
        {
            try
            {
                InitializeComponent();
                sysFun.cboLoadCurrency(cboPrimaryCurrency, true);
                //重新选中原主要币种
                cboPrimaryCurrency.SelectedValue = gVar.PrimaryCurrency.CurrencyID; 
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

            string strSQL;
            string strCurrencyID;
            string strCurrencyName;
            MySqlTransaction oTrans = null;
            bool blnSuccess = false;

            try
            {


                // With no selection, a message is shown and no transaction is started.
                if (cboPrimaryCurrency.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11365"));
                    return;
                }

              
                 strCurrencyID = cboPrimaryCurrency.SelectedValue.ToString();
                 strCurrencyName = cboPrimaryCurrency.Text;

                MessageBoxResult theResult;


                theResult = MessageBox.Show(gFun.ReadTextFromLanguage("11393") + "\n" + strCurrencyName, 
                                            gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo);
                // Answering No returns before BeginTransaction, so the finally block finds oTrans
                // null and does nothing.
                if (theResult == MessageBoxResult.No) return;


                // Clearing every row first and then setting the chosen one leaves at most one
                // primary currency for the owner.
                oTrans = MysqlClass.Connection.BeginTransaction();
                
                //先取消之前的主要币种
                strSQL = "update currency set is_primary=0  where owner_id=" + gVar.gstrOwnerID;
                // A negative result returns with blnSuccess still false, so the finally block
                // rolls back.
                if (MysqlClass.ExecuteSQL(strSQL, oTrans) < 0 )
                    return;

                //生效
                strSQL = "update currency set is_primary=1 ,ex_rate=1  where owner_id=" + gVar.gstrOwnerID + " and row_id=" + strCurrencyID;
                if (MysqlClass.ExecuteSQL(strSQL, oTrans) < 0)
                    return;


                //将旧数据的外币替换成现在主要货币
                if (!CurrencyClass.UpdateOldDataToPrimaryCurrency(oTrans, strCurrencyID)) 
                    return;

                // Set only after every step has passed. An exception skips it, so the catch shows
                // the message and the finally block rolls back.
                blnSuccess = true;

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oTrans != null)
                {
                    if (blnSuccess)
                    {
                        oTrans.Commit();

                        // The reload runs after the commit, so it reads the newly committed
                        // primary currency.
                        CurrencyClass.LoadPrimaryCurrencyFromDB();//重新从DB初始化主要币种


                        gVar.NeedRefreshCurrency_Currency = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));

                        // The window closes only after a commit; after a rollback it stays open
                        // for another attempt.
                        this.Close();
                    }
                    else
                    {
                        oTrans.Rollback();
                    }
                }
            }
        }
    }
}
