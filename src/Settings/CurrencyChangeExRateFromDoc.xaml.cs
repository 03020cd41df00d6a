/*
 * Changes the exchange rate of a document's counterparty currency, optionally recalculating item
 * prices and saving the rate as the default. The caller calls ReceiveData with a source type, the
 * currency object, the counterparty, the item collection and a tax flag, which are kept in fields
 * for the save handler to pass to SalesClass and CurrencyClass. Save writes the new rate into the
 * currency object it was given, so the caller sees the change through that shared reference after
 * the window closes. Pressing Enter in the rate box runs the same save path.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;


namespace seltalor.Settings
{
    /// <summary>
    /// CurrencyChangeExRateFromDoc.xaml 的交互逻辑
    /// </summary>
    public partial class CurrencyChangeExRateFromDoc : Window
    {

        /// <summary>
        /// Holds -1 until ReceiveData copies the incoming rate into it.
        /// </summary>
        private decimal mdecOldExchangeRate = -1;
        /// <summary>
        /// Source type passed to ReceiveData; -1 until then.
        /// </summary>
        private int mintMsgID = -1;

        private ObservableCollection<GoodsChoseClass> mcolGoodsChose;
        private CurrencyClass moCSCurrency;
        private CSClass moCS;
        /// <summary>
        /// Tax flag forwarded unchanged to the price recalculation; ReceiveData defaults it to 0.
        /// </summary>
        private int mintIsTaxInclusive;
  
       
        
        
        public CurrencyChangeExRateFromDoc()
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
        /// 根据来源类型判断要不要设置是否重算价格可见
        /// </summary>
        /// <param name="intMsgID"></param>
        void SetVisible(int intMsgID)
        {
            try
            {

                // Source types 121, 250 and 252 hide the recalculation option; any other value
                // shows it.
                switch (intMsgID)
                {
                    case 121://期初应收应付
                    case 250:   //从车销入库退回
                    case 252:   //从车销结算退货
                     
                    {
                        // The box is unchecked as well as hidden; save tests Visibility first, so
                        // a hidden box never triggers recalculation.
                        chkRecalPrice.IsChecked = false;

                        chkRecalPrice.Visibility = Visibility.Collapsed;  
                    } break;

                    default:
                    {
                        chkRecalPrice.Visibility = Visibility.Visible; 
                    }break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// 接收要编辑的字段
        /// </summary>
        /// <param name="intMsgID"></param>
        /// <param name="oCSCurrency"></param>
        /// <param name="oCS"></param>
        /// <param name="colGoodsChose"></param>
        /// <param name="intIsTaxInclusive"></param>
        public void ReceiveData(int intMsgID, CurrencyClass oCSCurrency,CSClass oCS,ObservableCollection<GoodsChoseClass> colGoodsChose,int intIsTaxInclusive = 0)
        {
            try
            {
                mintMsgID = intMsgID;
                moCSCurrency = oCSCurrency;
                mintIsTaxInclusive = intIsTaxInclusive;
                moCS = oCS;
                mcolGoodsChose = colGoodsChose;

                SetVisible(intMsgID);


                txtCSCurrencyCode.Text = oCSCurrency.CurrencyCode;
                txtPrimaryCurrency.Text = gVar.PrimaryCurrency.CurrencyCode;

                mdecOldExchangeRate = oCSCurrency.ExRate;

                // A zero rate is shown as an empty box, so the user must type a rate, because save
                // rejects empty input.
                if (oCSCurrency.ExRate== 0)
                {
                    txtExRate.Text = "";
                }
                else
                {
                    txtExRate.Text = oCSCurrency.ExRate.ToString(); 
                }
                 

                // Focusing and selecting all lets the first typed key replace the current rate.
                txtExRate.Focus();
                txtExRate.SelectAll();
    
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

      

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            
                string strValue = txtExRate.Text.Trim();
                // Empty input stops here with a message. Non-numeric text makes decimal.Parse
                // throw; the catch shows the message and the window stays open.
                if (strValue.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                    return;
                }

                decimal decValue = decimal.Parse(strValue);

              
                //是否更新价格
                if (chkRecalPrice.Visibility == Visibility.Visible)
                {

                    if (chkRecalPrice.IsChecked == true)
                    {

                        // Recalculation runs only when the box is both visible and checked. A
                        // false result returns before the default rate is written and before the
                        // currency object changes.
                        if (!SalesClass.UpdateAllPricesByExRate(mcolGoodsChose, moCS, decValue, mintIsTaxInclusive))
                            return;
                    }
                }
             
                //是否设置为默认汇率
                if (chkSetDefaultExRate.IsChecked==true)
                {
                    // Prices are updated before this step, so a false result here returns with any
                    // recalculated prices kept but the object's rate unchanged.
                    if(!CurrencyClass.UpdateDefaultExRateToDB(moCSCurrency.CurrencyID, decValue))
                        return;
                }

                // The shared object is changed last, only after each optional step has succeeded
                // or been skipped.
                moCSCurrency.ExRate = decValue;
        
                this.Close();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void txtExRate_KeyDown(object sender, KeyEventArgs e)
        {
            // Handled takes the value returned by AllowTextBoxDecimal, given the configured
            // exchange rate decimal places; a true value stops the key from reaching the box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ExchangeRateDP);
            // Enter raises the save button's Click event, so it follows exactly the same checks as
            // a mouse click.
            if (e.Key == Key.Return)
                btnSave.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
    }
}
