/*
 * Handles input events for the purchase receipt control. It filters keystrokes in numeric boxes,
 * keeps per-row fields of mcolGoodsChose (batch number, tax rate, freight amount, paid freight) in
 * step with what the user types, and refreshes lookups when the control is loaded again. Most
 * text-change handlers act only while a focus flag is true; the matching GotFocus handler sets the
 * flag and LostFocus clears it, so text set by code while a box is unfocused causes no
 * recalculation. Per-row boxes carry the row SN in their Tag, which is how a box is matched to its
 * mcolGoodsChose entry, and row edits end with UpdateTotal. Payment buttons read payment links for
 * the current receipt and open payment voucher tabs through MainWindow.OpenTab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NPOI.HPSF;  
using NPOI.HSSF.UserModel;  
using NPOI.POIFS.FileSystem;  
using System.Security.Cryptography;  
using MySql.Data.MySqlClient;
using System.Linq;
using seltalor.MyClass;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Windows.Threading;
using System.Net.Http;

namespace seltalor.Purchase
{
    /// <summary>
    /// ucPurchaseReceipt.xaml 的互動邏輯
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// The bool returned by gFun.AllowTextBoxDecimal goes into e.Handled, and a handled KeyDown
        /// keeps the key out of the box. The discount rate allows two decimal places and always
        /// passes false, whereas the price, amount and payment boxes pass mblnIsReturn.
        /// </summary>
        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2, false);
        }

        /// <summary>
        /// Prices are limited to the system PriceDP setting. The amount and payment handlers below
        /// use AmountDP, so changing either setting changes what these boxes accept.
        /// </summary>
        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, mblnIsReturn);
        }

        private void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, mblnIsReturn);
        }


        private void txtThisPayment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, mblnIsReturn);
        }


        /// <summary>
        /// Stores every key event in mLastKeyEventSearch so that a later mouse press on the combo
        /// can replay the search. With Return, the search runs when nothing is selected or when
        /// sysFun.cboCSTextMatch reports that the text doesn't match mcolSuppliers. With any other
        /// key, it runs only when the trimmed text is empty.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnIsBlank = false;
            try
            {
                mLastKeyEventSearch = e;

                if (e.Key == Key.Return)
                {
                    if ((sender as ComboBox).SelectedValue == null || sysFun.cboCSTextMatch(sender, this.mcolSuppliers) == false)
                        blnIsBlank = true;
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                        blnIsBlank = true;
                    else
                        blnIsBlank = false;
                }

                if (blnIsBlank)
                {
                    // The supplier list is loaded on demand the first time it is needed, and the
                    // search runs only if that load produced at least one entry.
                    if (mcolSuppliers.Count == 0)
                        LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    if (mcolSuppliers.Count > 0)
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                }

            }
            catch (Exception myerr)
            {
                MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control re-enters the visual
        /// tree. The first pass sets up layout and focus. Later passes reload only the parts whose
        /// global refresh flags were set elsewhere.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
                    gFun.PlaceAbove(txtDesc, srcBottom, 0);

                    // Clearing this flag makes the first-load branch run once. It also enables
                    // cboExpressCompany_SelectionChanged, txtPaidShipping_TextChanged and
                    // BeginThreadDelegate, which all return early while the flag is true.
                    mblnFirstTimeLoad = false;
                    cboSupplier.TabIndex = 0;
                    cboSupplier.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshPaymentReceiveItems)
                    {

                        // The paid items and payment buttons are rebuilt for the current operation
                        // type. The global flag is then reset so that the next Loaded skips this
                        // work.
                        ShowPaid(mintOPType, true, true);
                        SetVisiblePaymentBtns(mintOPType, true);

                        gVar.NeedRefreshPaymentReceiveItems = false;
                    }

                    if (gVar.NeedRefreshPaymentMode_ri)
                    {
                        PaymentModeClass.cboLoadPaymentMode(this.cboPaymentMode, gConst.MSG_ID_PURCHASE_RECEIPT, "PAYMENT_MODE", true, true);
                        gVar.NeedRefreshPaymentMode_ri = false;
                    }

                    if (gVar.NeedRefreshPaymentTerms_ri)
                    {
                        sysFun.LoadPaymentTerms(this.cboPaymentTerms);
                        gVar.NeedRefreshPaymentTerms_ri = false;
                    }

                    // Reloads the express company list whenever the supplier-side flag is set.
                    if(gVar.NeedRefreshSupplier_PI_ExpressCompany)
                    {
                        sysFun.cboLoadExpressCompany(this.cboExpressCompany, true);
                    }

                }


            }
            catch (Exception er)
            {

                System.Windows.MessageBox.Show(er.Message);
            }

        }

        /// <summary>
        /// When batch numbers are enabled and chkSynBatchNo is checked, the typed batch number is
        /// copied to every row that has a GoodsID and has EnabledBatchNo set. Empty text returns
        /// early, so clearing the box leaves the other rows' batch numbers unchanged.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI = 0;

            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0)
                    return;



                string strVal = (sender as TextBox).Text.Trim();

                if (gVar.SysPara.EnabledBatchNo )
                {
                    if (chkSynBatchNo.IsChecked == true)
                    {

                        for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                        {

                            if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].EnabledBatchNo )
                            {

                                mcolGoodsChose[intI].BatchNo = strVal;
                            }

                        }
                    }



                }


            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }


        /// <summary>
        /// Uses the same batch selection helper, with the same arguments, as
        /// btnSelectBatchNo_Click.
        /// </summary>
        private void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_PURCHASE_RECEIPT, this, sender, mcolGoodsChose,null);
        }

        /// <summary>
        /// Commits the batch number for the single row whose SN equals the box's Tag. Every branch
        /// breaks after the first match, so only that row changes.
        /// </summary>
        private void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int intI = 0;
            string strSN = null, strBatchID= null;
            string strVal = "";

            try
            {

                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null)
                    return;

                strVal = (sender as TextBox).Text.Trim();

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {

                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {


                        // An empty box clears the batch ID, the batch number and the per-batch
                        // inventory together, so no stale batch data stays on the row.
                        if (strVal.Length <= 0)
                        {
                            mcolGoodsChose[intI].BatchID = null;
                            mcolGoodsChose[intI].BatchNo = null;
                            mcolGoodsChose[intI].BatchNoInventory = null;

                            break;
                        }

                     // The batch ID comes from sysFun.InsertAndGetBatchID for this goods and batch
                     // text, and it is stored on the row even when batch numbers are disabled.
                     strBatchID= sysFun.InsertAndGetBatchID(mcolGoodsChose[intI].GoodsID, strVal,false,null,"");
                        mcolGoodsChose[intI].BatchID = strBatchID;
                        mcolGoodsChose[intI].BatchNo = strVal;
  
                        // Per-batch inventory is read only when batch numbers are enabled and a
                        // non-empty batch ID came back; in every other case it is set to null.
                        if (!gVar.SysPara.EnabledBatchNo || strBatchID == null || strBatchID.Length <= 0)
                        {
                            mcolGoodsChose[intI].BatchNoInventory = null;

                            break;
                        }
                        // The inventory lookup is keyed by goods, warehouse, the small-unit flag
                        // and the new batch ID.
                        mcolGoodsChose[intI].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[intI].GoodsID, mcolGoodsChose[intI].WarehouseID, mcolGoodsChose[intI].UsingSmallUnit, null, null, mcolGoodsChose[intI].BatchID);
                        break;
                    }

                }


            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_PURCHASE_RECEIPT, this,sender, mcolGoodsChose,null);
        }

        /// <summary>
        /// Runs only while the box has focus, and ignores empty text. With chkSameTaxRate checked,
        /// every row that has a GoodsID gets the new TaxRate, and the DispalyedPriceClass helper is
        /// called once per row. For example, three goods rows lead to three calls, all with the
        /// same sender. With the box unchecked, only the row whose SN matches the Tag is handled.
        /// TaxRate isn't assigned here, and the loop breaks after that row.
        /// </summary>
        private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI = 0;
            string strSN, strVal;

            bool blnFound = false;
            try
            {

                if (!this.mblnFocusItemTaxRate)
                    return;

                strVal = (sender as TextBox).Text.Trim();
                if (strVal.Length <= 0)
                    return;


                strSN = (sender as TextBox).Tag.ToString();


                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {


                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (chkSameTaxRate.IsChecked == true)
                        {
                            blnFound = true;
                        }
                        else if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            blnFound = true;

                        }


                        if (blnFound)
                        {


                            if (chkSameTaxRate.IsChecked == true)
                            {
                                mcolGoodsChose[intI].TaxRate = strVal;
                            }




                            DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);

                            if (chkSameTaxRate.IsChecked == false)
                            {

                                break;

                            }
                        }
                    }




                }


                // Totals are recalculated with false while typing. txtItemTaxRate_LostFocus calls
                // UpdateTotal with true.
                UpdateTotal(false);



            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }

        }

        private void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            // This flag is the guard that txtItemTaxRate_TextChanged checks, so only edits made
            // while the box is focused reach the rows.
            mblnFocusItemTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = false;
            UpdateTotal(true);
        }

        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP, false);
        }

        
        /// <summary>
        /// Skips empty text and a lone "-", which decimal.Parse would reject while a negative
        /// number is still being typed. The value is rounded with gFun.MyRound to AmountDP (for
        /// example, 12.345 is rounded to two places when AmountDP is 2) and passed to
        /// UpdateAmountFreight together with the row SN.
        /// </summary>
        private void txtAmountShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decAmount;
            try
            {
                if (!mblnGotFocusAmountFreight)
                    return;

                TextBox txt = (sender as TextBox);
                 string strVal = txt.Text.Trim();
                if (strVal.Length <= 0)
                    return;

                if (strVal.Equals("-"))
                    return;

                 string strSN = txt.Tag.ToString();

                decAmount = gFun.MyRound(decimal.Parse(strVal), gVar.SysPara.AmountDP);
                UpdateAmountFreight(strSN, decAmount);

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }
        
        /// <summary>
        /// Runs only after the first load and only while the combo has focus, so items set by code
        /// don't trigger it. The selection is stored in moExpressCompany before
        /// HandleCurrencyShippingCompany runs.
        /// </summary>
        private void cboExpressCompany_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                    return;

                if (!mblnGotFocusShippingCompany)
                    return;

                if ((sender as ComboBox).SelectedItem == null)
                    return;

                moExpressCompany = (CSClass)cboExpressCompany.SelectedItem;
                HandleCurrencyShippingCompany(true);






            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }



        /// <summary>
        /// Sets PaidFreight equal to AmountFreight on every row that has a GoodsID, which marks all
        /// freight as paid. UnpaidFreight below does the reverse by writing "0".
        /// </summary>
        private void FullPaymentFreight()
        {
            int intI = 0;

            try
            {
              
               
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {

                    if (mcolGoodsChose[intI].GoodsID != null)
                    {

                        mcolGoodsChose[intI].PaidFreight = mcolGoodsChose[intI].AmountFreight;
                    }
                }

               

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        private void UnpaidFreight()
        {

            int intI = 0;

            try
            {


                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {

                    if (mcolGoodsChose[intI].GoodsID != null)
                    {

                        mcolGoodsChose[intI].PaidFreight = "0";
                    }
                }




            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// Acts only when the box has focus and the first load is over, and skips a lone "-". Any
        /// other text, including empty text, goes to SetVisibleSAFreight together with the row SN
        /// before the totals are recalculated.
        /// </summary>
        private void txtPaidShipping_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {
                if (!mblnGotFocusPaidFreight)
                    return;

                if (mblnFirstTimeLoad)
                    return;


                TextBox txt = (sender as TextBox);
                string strSN = txt.Tag.ToString();

                string strVal = txt.Text.Trim();

                if (strVal.Equals("-"))
                    return;


                SetVisibleSAFreight(true, strSN, strVal);





                UpdateTotal(false);





            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// Puts the group separators back using PriceDP once editing ends, then recalculates the
        /// totals with true.
        /// </summary>
        private void txtUnitPriceShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusUnitPriceFreight = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        /// <summary>
        /// Removes the group separators so that the text can be edited and parsed by
        /// txtUnitPriceShipping_TextChanged. The flag set here enables that handler.
        /// </summary>
        private void txtUnitPriceShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusUnitPriceFreight = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);

        }

        private void txtAmountShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusAmountFreight = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);

        }
        
        private void cboSAFreight_LostFocus(object sender, RoutedEventArgs e)
        {
           
        }

        private void cboSAFreight_GotFocus(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// mblnGotFocusShippingCompany is the guard that cboExpressCompany_SelectionChanged checks.
        /// </summary>
        private void cboExpressCompany_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusShippingCompany = false;
        }

        private void cboExpressCompany_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusShippingCompany = true;
        }

        private void txtTrackingNo_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTrackingNo = false;
        }

        private void txtTrackingNo_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusTrackingNo = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtAmountShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the flag checked by txtAmountShipping_TextChanged and strips separators so that
            // decimal.Parse accepts the text.
            mblnGotFocusAmountFreight = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Marks all freight as unpaid: the total paid box shows "0", every row's PaidFreight
        /// becomes "0", and SetVisibleSAFreight is called with no row.
        /// </summary>
        private void btnUnpaidFreight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtTotalPaidShipping.Text ="0";                
                UnpaidFreight();
                SetVisibleSAFreight(false, null, null);



            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// Reloads suppliers when either supplier list is empty, when the refresh flag for the
        /// current mode is set (purchase or return, picked by mblnIsReturn), or when a global
        /// reload is requested. The combo is then bound if it has no source, or if it has no items
        /// and no text.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolSuppliers.Count == 0|| mcolSuppliers.Count == 0 || (mblnIsReturn==false && gVar.NeedRefreshSupplier_PI) || (mblnIsReturn==true && gVar.NeedRefreshSupplier_PI_RETURN) || gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }



                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                    cboSupplier.ItemsSource = mcolSuppliers;

                // Replays the last key search only if it wasn't Return, because cboSupplier_KeyUp
                // already handles Return itself.
                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                }

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }


        private void txtThisPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = true;
        }

        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }

        /// <summary>
        /// Starts at most one inventory read at a time and none before the first load.
        /// Delegate.BeginInvoke runs DoBackgroudWork on a thread pool thread.
        /// </summary>
        private void BeginThreadDelegate()
        {
            try
            {

                if (this.mblnIsThreadRunning)
                    return;

                if (this.mblnFirstTimeLoad)
                    return;

                ThreadDelegate delegateObj;



                delegateObj = new ThreadDelegate(DoBackgroudWork);

                delegateObj.BeginInvoke(null, null);
                // The flag can be set after BeginInvoke because it is cleared only by work queued
                // to this control's Dispatcher. That work can't run until this UI-thread handler
                // has returned.
                this.mblnIsThreadRunning = true;

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// The background thread only queues work. ReadAllInventoryForChoseGoods runs on the UI
        /// thread at Normal priority, where it can update the rows bound to the grid.
        /// </summary>
        private void DoBackgroudWork()
        {
            try
            {
                ThreadDelegate updateDelegate = delegate ()
                {
                    InventoryClass.ReadAllInventoryForChoseGoods(this.mcolGoodsChose, false, null, null);
                    // Clearing the flag after the read allows the next check of chkShowInventory
                    // to start a new read.
                    this.mblnIsThreadRunning = false;
                };
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, updateDelegate);

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// Checking the box shows the inventory and batch columns and starts an inventory read.
        /// Unchecking only hides the columns.
        /// </summary>
        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {

            try
            {
                SetVisibleInventory();
                SetVisibleBatchNo();
                BeginThreadDelegate();


            }
            catch (Exception myerr)
            {


                System.Windows.MessageBox.Show(myerr.Message);
            }


        }

        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {

            try
            {
                SetVisibleInventory();
                SetVisibleBatchNo();

            }
            catch (Exception myerr)
            {

                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        //I just set visible only ,but not readInv
        private void SetVisibleInventory()
        {

            try
            {

                if (IsVisibleOfInventory())
                {
                    this.grd.Columns[INDEX_INVENTORY].Visibility = System.Windows.Visibility.Visible;

                }
                else
                {
                    this.grd.Columns[INDEX_INVENTORY].Visibility = System.Windows.Visibility.Hidden;
                }


                // The check box itself is shown only in add and edit modes; in every other
                // operation type it is hidden.
                if (mintOPType == gConst.OP_TYPE_EDIT)
                    chkShowInventory.Visibility = Visibility.Visible;
                else if (mintOPType == gConst.OP_TYPE_ADD)
                    chkShowInventory.Visibility = Visibility.Visible;
                else
                    chkShowInventory.Visibility = Visibility.Hidden;


            }
            catch (Exception myerr)
            {


                System.Windows.MessageBox.Show(myerr.Message);
            }


        }
        /// <summary>
        /// Returns true only when IsChecked is true; unchecked and indeterminate (null) both give
        /// false.
        /// </summary>
        private bool IsVisibleOfInventory()
        {
            bool blnTrue=false;


            try
            {


                if (chkShowInventory.IsChecked==true)
                {

                    blnTrue = true;

                }
                else
                {
                    blnTrue= false;

                }


            }
            catch (Exception myerr)
            {

                System.Windows.MessageBox.Show(myerr.Message);
            }
            return blnTrue;
        }

        private void chkSameTaxRate_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the check state as "1" or "0" per message ID and user.
            // chkSameTaxRate_Unchecked writes the opposite value under the same key.
            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT, "SAME_TAX_RATE_PURCHASE", "1");
        }

        private void cboPurchaser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The purchaser is saved under MSG_ID_PURCHASE, not under the receipt's message ID.
            if ((sender as ComboBox).SelectedValue != null)
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE, "PURCHASER",
             (sender as ComboBox).SelectedValue.ToString());
        }

        private void chkSameTaxRate_Unchecked(object sender, RoutedEventArgs e)
        {
            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT, "SAME_TAX_RATE_PURCHASE", "0");
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e,gConst.PRINT_TYPE_EXPORT);
        }
        /// <summary>
        /// Freight amount equals |QTY| × |unit price|, passed to gFun.Thousands with AmountDP. For
        /// example, QTY "3" with 2.5 typed gives 7.5. A row whose QTY is empty keeps its
        /// AmountFreight, but totals are still recalculated.
        /// </summary>
        private void txtUnitPriceShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI = 0;
            decimal decQty, decAmount;
            try
            {
                if (!mblnGotFocusUnitPriceFreight)
                    return;
                TextBox txt = (sender as TextBox);
                string  strVal = txt.Text.Trim();
                if (strVal.Length <= 0)
                    return;

                decAmount = Math.Abs(decimal.Parse(strVal));

                string strSN = txt.Tag.ToString();

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strSN))
                    {

                        if (!(mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0))
                            break;
                         decQty = Math.Abs(decimal.Parse(mcolGoodsChose[intI].QTY));

                        mcolGoodsChose[intI].AmountFreight = gFun.Thousands(decQty * decAmount, gVar.SysPara.AmountDP);


                        break;
                    }
                }

                UpdateTotal(false);


            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// Needs a saved receipt (mstrPIID). Opens the payment voucher list filtered by supplier,
        /// voucher number and the date of the latest linked payment.
        /// </summary>
        private void btnEditPayment_Click(object sender, RoutedEventArgs e)
        {

            string strSupplierID = null;
            string strVoucherNo,strVoucherDateNew=null;
            MySqlCommand objCmd;
            object objVoucherDate;
            try
            {



                if (mstrPIID == null)
                    return;

                if (this.cboSupplier.SelectedValue != null)
                {
                    strSupplierID = this.cboSupplier.SelectedValue.ToString();
                }

                strVoucherNo = this.txtVoucherNo.Text;
   
                // Sorting by voucher date descending with limit 0,1 returns the most recent
                // payment linked to this receipt.
                objCmd = new MySqlCommand("select  DATE_FORMAT(payment_bill.voucher_date, '%Y-%m-%d')  as voucher_date_new from make_payment_vs_receive_items  inner join payment_bill on payment_bill.payment_id=make_payment_vs_receive_items.payment_id  where make_payment_vs_receive_items.owner_id=@owner_id and make_payment_vs_receive_items.piid=@piid order by payment_bill.voucher_date desc  limit 0,1", MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                objCmd.Parameters.AddWithValue("@piid", this.mstrPIID);

                objVoucherDate = objCmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the date is null;
                // both become null here.
                strVoucherDateNew = (objVoucherDate == null || objVoucherDate is DBNull) ? null : objVoucherDate.ToString();
                 

                // With no linked payment, the date falls back to the first day of the current
                // month. On the 17th, AddDays(1 - 17) moves back 16 days to the 1st.
                if (strVoucherDateNew==null || strVoucherDateNew.Length<=0) {
                    DateTime objFinanceBegDate = DateTime.Now;
                    strVoucherDateNew = gFun.FormatDate(objFinanceBegDate.AddDays(1 - DateTime.Now.Day));
 
                }


                MainWindow window = (MainWindow)Window.GetWindow(this);

                window.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_VOUCHER_LIST, -1, strSupplierID, strVoucherNo, strVoucherDateNew, null, null,null);
            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// For users with PiEdit or admin rights, unsaved changes trigger a yes/no prompt. Yes
        /// saves first, and a failed save stops here. No continues without saving. Then a new
        /// payment voucher tab opens with the supplier and the voucher number; in this call the
        /// supplier is the sixth argument, not the fifth.
        /// </summary>
        private void btnAddPayment_Click(object sender, RoutedEventArgs e)
        {        
            string strSupplierID = null;
           
            try
            {         
                if ((gVar.gUser.PiEdit == 1 || gVar.gUser.IsAdmin == 1))
                {
                    if (NeedSave())
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            if (!Save(sender, e, false, false, false, false))
                                return;
                        }
                    }
                }


                if (this.cboSupplier.SelectedValue != null)
                {
                    strSupplierID = this.cboSupplier.SelectedValue.ToString();
                }

           
            

                MainWindow window = (MainWindow)Window.GetWindow(this);

                window.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_VOUCHER, gConst.OP_TYPE_ADD, null, strSupplierID, this.txtVoucherNo.Text, null, null,null);
            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        /// <summary>
        /// Hidden by default. The payment mode combo for shipping is shown only when the total paid
        /// shipping is non-empty and greater than zero; the length check stops decimal.Parse from
        /// seeing empty text.
        /// </summary>
        private void SetVisiblePaymentMethodShipping()
        {
            cboPaymentModeShipping.Visibility = Visibility.Hidden;


            if (this.txtTotalPaidShipping.Text.Length > 0 && decimal.Parse(this.txtTotalPaidShipping.Text) > 0)
            {
                cboPaymentModeShipping.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Pays all shipping: the total paid takes the total shipping, the payment mode combo
        /// visibility is updated, and each row's PaidFreight is set to its AmountFreight.
        /// </summary>
        private void imgPayShipping_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                txtTotalPaidShipping.Text = txtTotalShipping.Text;
            
                SetVisiblePaymentMethodShipping();                
                FullPaymentFreight();
                SetVisibleSAFreight(false, null, null);




            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        private void imgEditPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
             String strPaymentID = null, strSupplierID = null;
            string strVoucherNo, strVoucherDateNew = null;
            int intI = 0;
            MySqlCommand objCmd;
            MySqlDataReader objRsTracking = null;
            try
            {
                if (mstrPIID == null)
                    return;

                if (this.cboSupplier.SelectedValue != null)
                {
                    strSupplierID = this.cboSupplier.SelectedValue.ToString();
                }

                strVoucherNo = this.txtVoucherNo.Text;
                  


                // Rows of the deposit deduction (from_doc_type_id DOC_TYPE_PO) or the order deposit (22) are left out, and
                // so are rows with payment_id 0 or less. Ordering by voucher date ascending makes
                // the first non-null date the earliest one.
                objCmd = new MySqlCommand("select distinct make_payment_vs_receive_items.payment_id,payment_bill.voucher_date,DATE_FORMAT(payment_bill.voucher_date, '%Y-%m-%d')  as voucher_date_new "
                 + " from make_payment_vs_receive_items "
                 + " inner join payment_bill on payment_bill.payment_id=make_payment_vs_receive_items.payment_id "
                    + " where make_payment_vs_receive_items.owner_id=@owner_id and make_payment_vs_receive_items.piid=@piid and make_payment_vs_receive_items.payment_id>0"
                    +  " and make_payment_vs_receive_items.from_doc_type_id not in (" + (gConst.DOC_TYPE_PO).ToString()  + ",22) "
                    + " order by payment_bill.voucher_date asc ", MysqlClass.Connection);
                objCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                objCmd.Parameters.AddWithValue("@piid", this.mstrPIID);
 

                objCmd.CommandTimeout = gConst.TIMEOUT_CMD;

                // The reader is closed before OpenTab runs, because MysqlClass.Connection is
                // shared and MySQL allows only one open reader per connection.
                objRsTracking = objCmd.ExecuteReader();
       
                while (objRsTracking.Read())
                {
                    // intI counts linked payments. Because of the ascending order, the first
                    // non-null date is the earliest, while strPaymentID ends up holding the last
                    // row's ID.
                    intI++;
                   

                         if(strVoucherDateNew==null && !(objRsTracking["voucher_date_new"] is DBNull))
                            strVoucherDateNew = objRsTracking["voucher_date_new"].ToString();



                    strPaymentID = objRsTracking["payment_id"].ToString();


                }

                 if (objRsTracking != null)
                {
                    if (!objRsTracking.IsClosed)
                        objRsTracking.Close();
                    objRsTracking = null;
                }

                MainWindow window = (MainWindow)Window.GetWindow(this);

                // With more than one payment (for example, two dated the 5th and the 20th), the
                // list opens from the earliest date, the 5th. With one payment, that voucher opens
                // directly. With none, strPaymentID stays null.
                if (intI > 1   )
                {



                    if (strVoucherDateNew == null || strVoucherDateNew.Length <= 0)
                    {
                        DateTime objFinanceBegDate = DateTime.Now;
                        strVoucherDateNew = gFun.FormatDate(objFinanceBegDate.AddDays(1 - DateTime.Now.Day));

                    }

                    window.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_VOUCHER_LIST, -1, strSupplierID, strVoucherNo, strVoucherDateNew, null, null,null);


                }
                else
                {
                    int intOPModes;
                    // Edit mode requires MakePaymentEdit or admin rights; otherwise the voucher
                    // opens read-only in view mode.
                    if (gVar.gUser.MakePaymentEdit == 1 || gVar.gUser.IsAdmin == 1)
                        intOPModes = gConst.OP_TYPE_EDIT;
                    else
                        intOPModes = gConst.OP_TYPE_VIEW;


                    window.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_VOUCHER, intOPModes, strPaymentID, null, null, null, null,null);

                }

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }
        private void txtRemark_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {


            // Leaves the wheel event unhandled so that it keeps routing, which lets an outer
            // scroller respond.
            e.Handled = false;

        }

        /// <summary>
        /// Same prompt, save and open steps as btnAddPayment_Click.
        /// </summary>
        private void imgAddPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strSupplierID = null;
            try
            {






                if ((gVar.gUser.PiEdit == 1 || gVar.gUser.IsAdmin == 1))
                {
                    if (NeedSave())
                    {
                       

                            if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                if (!Save(sender, e, false, false, false, false))
                                    return;
                            }
                    }
                }


                if (this.cboSupplier.SelectedValue != null)
                {
                    strSupplierID = this.cboSupplier.SelectedValue.ToString();
                }



                MainWindow window = (MainWindow)Window.GetWindow(this);

                window.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_VOUCHER, gConst.OP_TYPE_ADD, null, strSupplierID, this.txtVoucherNo.Text, null,null,null);
            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }

        private void imgModifyExRateShipping_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HandleModfiyExRate(true);
        }

        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chosen payment mode is saved per user, presumably so it can be offered again
            // next time.
            if (cboPaymentMode.SelectedValue != null)
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT, "PAYMENT_MODE", cboPaymentMode.SelectedValue.ToString());
        }

        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Clears the form, resets the voucher date to now and re-places txtDesc, then asks
        /// MainWindow to open a purchase receipt tab in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                ClearData();
                dateVoucher.SelectedDate = System.DateTime.Now;

                gFun.PlaceAbove(txtDesc, srcBottom, 0);

                MainWindow window = (MainWindow)Window.GetWindow(this);

                window.OpenTab(sender, e, gConst.MSG_ID_PURCHASE_RECEIPT, gConst.OP_TYPE_ADD, null, null, null, null, null,null);

            }
            catch (Exception myerr)
            {
                System.Windows.MessageBox.Show(myerr.Message);
            }
        }
    }
}
