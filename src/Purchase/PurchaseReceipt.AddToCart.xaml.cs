/*
 * Keeps the goods rows of a purchase receipt screen in the shared collection mcolGoodsChose and
 * turns them into totals and payment figures. Goods enter through AddToCart, either merged into an
 * existing row or loaded from the database as a new row, and through AddBatchNo. Other handlers
 * change warehouse, unit, quantity or freight on a row, or remove it. Most changes end in
 * UpdateTotal, which writes the total text boxes and then calls ShowPaid, which reads those boxes
 * back to work out the paid amount and the balance due. Deposit figures come from
 * LoadDepositFromDB and GetDepositeBalance, and UpdateTotal uses the deposit balance to cap the
 * deduction.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using static seltalor.MyClass.InventoryClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for PurchaseReceipt.xaml
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Returns true when the goods were merged into an existing row or added as a new row. A
        /// row that already holds strGoodsID is handled first. If the same item may appear more
        /// than once, a confirmation decides between adding a second row and stopping. A popup
        /// selection of an item already listed is refused. Otherwise decQtyToAdd is added to the
        /// existing row. Only when no match stops the method is the item loaded from the database.
        /// </summary>
        public bool AddToCart(string strGoodsID, bool blnCheckIfAlreadyAdded = true, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            // Stays false if an exception is caught, so the caller sees failure after the error
            // message.
            bool blnRes = false;
            // Remains -1 unless a popup row is being replaced, and is passed to
            // AddItemToListFromDB as the replacement position.
            int intIndexOfmcolGoodsWhenPopup = -1;

            try
            {
                if (blnCheckIfAlreadyAdded)
                {
                    // Rows with a null GoodsID are empty placeholder rows and never count as a
                    // match. Only the first matching row is examined before the method breaks or
                    // returns.
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            if (gVar.SysPara.AllowSameItemOnList)
                            {
                                // A suppressed message, or any answer other than No, breaks out of
                                // the loop so that the item is added below as a separate row. Only
                                // a No answer returns false.
                                if (!blnShowMsgIfExist || MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No)
                                {
                                    break;
                                }
                                return false;
                            }
                            if (blnIsFromPopup)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11628"));//Goods already selected!
                                return false;
                            }

                            // When QTY is empty the quantity is left alone, but totals are still
                            // refreshed and true is returned.
                            if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                            {
                                // The stored sign is dropped first so the result does not depend
                                // on it. For a return, a current "-3" plus decQtyToAdd 2 gives -3
                                // - 2 = -5. For a normal receipt, "4" plus 1 gives 5.
                                decimal decCurQty = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                                if (mblnIsReturn)
                                {
                                    decCurQty = (-decCurQty) - Math.Abs(decQtyToAdd);
                                }
                                else
                                {
                                    decCurQty = decCurQty + decQtyToAdd;
                                }
                                mcolGoodsChose[i].QTY = decCurQty.ToString();
                                // Recomputes the row's price-dependent amounts for the new
                                // quantity, using the tax-inclusive mode and the purchase document
                                // category.
                                DispalyedPriceClass.HandleQtyChange(decCurQty, mcolGoodsChose[i].SN, ref mcolGoodsChose, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
                            }
                            UpdateTotal();
                            return true;
                        }
                    }
                }

                // Uses the field mintSNPopup. A value of 0 or more names the serial number of the
                // row that the popup choice replaces.
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    // A negative result means no row carries that serial number, and the check
                    // below then skips the removal record.
                    intIndexOfmcolGoodsWhenPopup = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                    // In edit mode a saved row replaced from the popup is recorded for deletion
                    // on save, like a removed row.
                    if (intIndexOfmcolGoodsWhenPopup >= 0 && mintOPType == gConst.OP_TYPE_EDIT && mcolGoodsChose[intIndexOfmcolGoodsWhenPopup].GoodsID != null)
                    {
                        mcolGoodsRemove.Add(mcolGoodsChose[intIndexOfmcolGoodsWhenPopup]);
                    }
                }

                // Adds a database-loaded row, or fills the row at intIndexOfmcolGoodsWhenPopup
                // when a popup row is replaced. It passes the supplier, the supplier currency, the
                // grid, the inventory flag, the return flag, the quantity and the unit choices,
                // and it advances mintSN by reference.
                blnRes = sysFun.AddItemToListFromDB(gConst.MSG_ID_PURCHASE_RECEIPT, mcolGoodsChose, strGoodsID, ref mintSN, moCS, moCSCurreny, grd, null, chkShowInventory.IsChecked == true, mblnIsReturn, blnIsFromPopup, intIndexOfmcolGoodsWhenPopup, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1
                    , mintIsTaxInclusive);
                if (!blnRes)
                {
                    return false;
                }
                // Freight currency is written onto the last row in the list.
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    mcolGoodsChose[mcolGoodsChose.Count - 1].CurrencySymbolShipping = moCurrencyFreight.CurrencySymbol;
                    mcolGoodsChose[mcolGoodsChose.Count - 1].CurrencyCodeShipping = moCurrencyFreight.CurrencyCode;
                }
                UpdateTotal();
                // Rows are renumbered after every successful add so that the row numbers stay
                // consecutive.
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                SetVisibleBatchNo();

                // SelectGoods reads this flag after its dialog closes and then runs one final
                // UpdateTotal.
                mblnNeedToRefreshTotalQTY = true;
                blnRes = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRes;
        }
        /// <summary>
        /// Hands the checked batches in oDS to HandleSelectBatchNo for the row at intIndex, which
        /// may add rows and advances mintSN. Only when two or more batches were checked does it
        /// refresh the row count, renumber the rows and scroll to the last row.
        /// </summary>
        public bool AddBatchNo(int intIndex, int intTotalChecked, DataSet oDS)
        {
            bool blnRes = false;
            try
            {
                sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, oDS, ref mintSN);

                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1, false);
                }

                blnRes = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRes;
        }

        private void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e, true, true, true, false);
        }

        /// <summary>
        /// Resets the screen for a new receipt. It empties mcolGoodsChose without adding a
        /// placeholder row and sets every total box to "0". It does not touch mcolGoodsRemove or
        /// mintSN.
        /// </summary>
        private void ClearData()
        {
            try
            {
                // If a supplier was selected and mblnFocusCS is set, this raises
                // cboSupplier_SelectionChanged, whose null branch clears the supplier fields and
                // the currency.
                cboSupplier.SelectedIndex = -1;
                mcolGoodsChose.Clear();
                txtTotalRows.Text = "0";
                txtTotalQty.Text = "0";
                txtSubtotal.Text = "0";
                txtTax.Text = "0";
                txtTotalAmount.Text = "0";
                txtThisPayment.Text = "0";
                txtBalanceDue.Text = "0";
                cboPaymentMode.SelectedIndex = -1;

                txtTotalShipping.Text = "0";
                txtTotalPaidShipping.Text = "0";

                txtDesc.Text = "";
                spPONo.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Sums quantity, amounts, tax and freight over the rows that have goods, then derives the
        /// missing figure. In tax-inclusive mode the total comes from TaxedAmount and the subtotal
        /// is total minus tax. In the other mode the subtotal comes from Amount and the total is
        /// subtotal plus tax. With blnNeedUpdateAmount set, each row's amounts are checked first.
        /// </summary>
        private void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            int i;
            decimal decTotalQty = 0;
            decimal decTotalAmount = 0;
            decimal decTotalShiping = 0;
            decimal decTotalPaidShiping = 0;
            decimal decSubTotal = 0;
            decimal decTax = 0;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // A quantity that is not a decimal is skipped instead of being parsed, so
                        // a half-typed value does not stop the summing.
                        if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Trim().Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            decTotalQty = decTotalQty + decimal.Parse(mcolGoodsChose[i].QTY);
                        }

                        // During the first load, row amounts are summed as loaded and are not
                        // rechecked.
                        if (!mblnFirstTimeLoad)
                        {
                            if (blnNeedUpdateAmount)
                            {
                                DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, i, gConst.DOC_CATEGORY_PURCHASE, mintIsTaxInclusive);
                                DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, i, gConst.DOC_CATEGORY_PURCHASE, mintIsTaxInclusive);
                                DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, i, gConst.DOC_CATEGORY_PURCHASE, mintIsTaxInclusive);
                            }
                        }

                        if (mintIsTaxInclusive == 1)
                        {
                            if (mcolGoodsChose[i].TaxedAmount != null && mcolGoodsChose[i].TaxedAmount.Length > 0)
                            {
                                decTotalAmount = decTotalAmount + decimal.Parse(mcolGoodsChose[i].TaxedAmount);
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[i].Amount != null && mcolGoodsChose[i].Amount.Length > 0)
                            {
                                decSubTotal = decSubTotal + decimal.Parse(mcolGoodsChose[i].Amount);
                            }
                        }

                        // When purchase tax is disabled, decTax stays 0, so the subtotal and the
                        // total come out equal.
                        if (gVar.SysPara.EnabledPurchaseTax)
                        {
                            if (mcolGoodsChose[i].Tax != null && mcolGoodsChose[i].Tax.Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].Tax))
                            {
                                decTax = decTax + decimal.Parse(mcolGoodsChose[i].Tax);
                            }
                        }

                        if (gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            if (mcolGoodsChose[i].AmountFreight != null && mcolGoodsChose[i].AmountFreight.Trim().Length > 0)
                            {
                                decTotalShiping = decTotalShiping + decimal.Parse(mcolGoodsChose[i].AmountFreight);
                            }
                            if (mcolGoodsChose[i].PaidFreight != null && mcolGoodsChose[i].PaidFreight.Trim().Length > 0)
                            {
                                decTotalPaidShiping = decTotalPaidShiping + decimal.Parse(mcolGoodsChose[i].PaidFreight);
                            }
                        }
                    }
                }

                // Tax-inclusive example: taxed amounts 110 and 55 with tax 10 and 5 give a total
                // of 165 and a subtotal of 150. Exclusive example: amounts 100 and 50 with the
                // same tax give a subtotal of 150 and a total of 165.
                if (mintIsTaxInclusive == 1)
                {
                    decSubTotal = decTotalAmount - decTax;
                }
                else
                {
                    decTotalAmount = decSubTotal + decTax;
                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                txtTax.Text = gFun.Thousands(decTax, gVar.SysPara.AmountDP);
                txtSubtotal.Text = gFun.Thousands(decSubTotal, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);

                // The deposit deduction is the smaller of the total and the remaining deposit.
                // With a balance of 800, a total of 500 deducts 500 and a total of 1000 deducts
                // 800.
                if (mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER && mdecOrderDeposit > 0)
                {
                    if (decTotalAmount >= mdecDepositBalance)
                    {
                        txtDepositDeduction.Text = gFun.Thousands(mdecDepositBalance, gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        txtDepositDeduction.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                    }
                }

                // This must run after the total and deduction boxes are written, because ShowPaid
                // parses those boxes.
                ShowPaid(mintOPType);
                SetVisiblePaymentBtns(mintOPType);
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    txtTotalShipping.Text = gFun.Thousands(decTotalShiping, gVar.SysPara.AmountDP);
                    txtTotalPaidShipping.Text = gFun.Thousands(decTotalPaidShiping, gVar.SysPara.AmountDP).ToString();

                }
                // With shipping disabled the paid-freight sum stays 0, so the shipping
                // payment-mode box is hidden.
                if (decTotalPaidShiping != 0)
                {
                    cboPaymentModeShipping.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboPaymentModeShipping.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        #region datagrid events
        /// <summary>
        /// Runs when a row's warehouse combo changes. The combo's Tag holds the row's serial
        /// number. With warehouse sync checked, the chosen warehouse is copied to the other rows
        /// and BeginThreadDelegate is started. Otherwise, if inventory display is on and no thread
        /// is running, stock is reread for that one row.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (!mblnFocuscboWarehouse)
                {
                    return;
                }

                if (mblnFirstTimeLoad)
                {
                    return;
                }

                if ((sender as ComboBox).SelectedItem == null)
                {
                    return;
                }

                // Unit switching sets this flag, so selection changes raised while the unit is
                // being switched are ignored.
                if (mblnIsSwitchingUnit)
                {
                    return;
                }

                string strWarehouseID;

                string strSN;

                bool blnIsNeedStartThread = false;

                strWarehouseID = ((WarehouseClass)((sender as ComboBox).SelectedItem)).WarehouseID;
                if ((sender as ComboBox).Tag != null)
                {
                    strSN = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    // Without a Tag the row cannot be identified, so nothing changes.
                    return;
                }

                if (chkSynWarehouse.IsChecked == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        // The row that raised the event is skipped, as are disabled rows and rows
                        // already on this warehouse. Only rows that actually change cause the
                        // thread to start.
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN) && strWarehouseID != mcolGoodsChose[i].WarehouseID)
                        {
                            if (!blnIsNeedStartThread)
                            {
                                blnIsNeedStartThread = true;
                            }
                            mcolGoodsChose[i].WarehouseID = strWarehouseID;
                        }
                    }
                    // A thread that is already running is not started again.
                    if (!mblnIsThreadRunning && blnIsNeedStartThread)
                    {
                        BeginThreadDelegate();
                    }
                }
                else if (chkShowInventory.IsChecked == true && !mblnIsThreadRunning)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[i], true);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Checks the exchange rate only when multi-currency purchasing is enabled. Text that is
        /// not a number makes decimal.Parse throw, and the catch leaves blnRes false.
        /// </summary>
        private bool IsValidExRate()
        {
            bool blnRes = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (txtExRate.Text.Trim().Length <= 0)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11382"));//Please enter exchange rate!";
                        // The false argument is passed so the exchange rate can still be edited
                        // after the empty-rate message.
                        HandleModfiyExRate(false);//make sure has ability to modefy the exchange rate

                        return false;
                    }

                    if (decimal.Parse(txtExRate.Text.Trim()) == 0)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11383"));//Exchange rate can not be zero!";
                        return false;
                    }
                }

                blnRes = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRes;
        }

        /// <summary>
        /// Requires a supplier before the exchange rate is checked, and focuses the supplier box
        /// when none is selected.
        /// </summary>
        private bool IsValidCSAndExRate()
        {
            try
            {
                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));//Please select Supplier for the first
                    cboSupplier.Focus();
                    return false;
                }
                if (!IsValidExRate())
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Opens the modal goods picker after the supplier and exchange rate pass validation. The
        /// last row's warehouse is passed as the default, and the current row count is passed as
        /// the popup serial number. Totals are refreshed once after the dialog closes, and only if
        /// an add set mblnNeedToRefreshTotalQTY.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID = null;
            try
            {
                if (!IsValidCSAndExRate())
                {
                    return;
                }
                if (mcolGoodsChose.Count > 0)
                {
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }

                int intSNPopup = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    // txtTotalRows is written by UpdateTotal, AddBatchNo and ClearData as a plain
                    // integer, so int.Parse reads it.
                    intSNPopup = int.Parse(txtTotalRows.Text);
                }

                var oGoodsSelectWindow = new GoodsFolder.SelectGoodsWindow
                {
                    Owner = (MainWindow)Window.GetWindow(this)
                };
                oGoodsSelectWindow.ReceiveData(this, gConst.MSG_ID_PURCHASE_RECEIPT, intSNPopup, strKeywords, strWarehouseID);

                oGoodsSelectWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal();
                    mblnNeedToRefreshTotalQTY = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        #region cbo selectchangion
        /// <summary>
        /// Stores the selected supplier and sets mstrOldSupplierID to the same value, so the next
        /// change has a value to compare against. It copies the supplier's payment terms and sets
        /// up the currency. It adds a placeholder row when the list is empty. Prices for all rows
        /// are reread only when the caller asks, editing is allowed and the exchange rate is
        /// nonzero.
        /// </summary>
        private void HandlecboSupplierSelectionChange(bool blnNeedUpdatePriceWhenChangeCS)
        {
            try
            {
                mstrSupplierID = cboSupplier.SelectedValue.ToString();
                mstrOldSupplierID = mstrSupplierID;
                moCS = (CSClass)(cboSupplier.SelectedItem);
                cboPaymentTerms.SelectedValue = moCS.payment_terms_id;

                HandleCurrency(mstrSupplierID, true);

                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_PURCHASE, txtTotalRows
                            , 1, mblnIsReturn);
                }

                // A zero exchange rate would make currency-converted prices meaningless, so
                // repricing waits until a rate is set.
                if (blnNeedUpdatePriceWhenChangeCS && mcolGoodsChose.Count > 0 && CanAddEdit(mintOPType) && moCSCurreny.ExRate != 0)
                {
                    PurchaseClass.ReadAllPurchasePriceFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                }
                SetVisiblePaymentBtns(mintOPType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region TextChanged
        /// <summary>
        /// Asks whether to reprice when the supplier really changes while real goods are listed and
        /// the document can be edited. A list holding only one empty placeholder row skips the
        /// question.
        /// </summary>
        private void cboSupplier_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            bool blnNeedUpdatePriceWhenChangeCS = false;
            try
            {
                if (!mblnFocusCS)
                {
                    return;
                }

                if (mblnFocusCS && mstrOldSupplierID != null && !mstrOldSupplierID.Equals(cboSupplier.SelectedValue) && mcolGoodsChose.Count > 0 && CanAddEdit(mintOPType))
                {
                    // The question is asked when there is more than one row, or when the single
                    // row already holds goods.
                    if (mcolGoodsChose.Count != 1 || mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                    {
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("11387"), gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            blnNeedUpdatePriceWhenChangeCS = true;
                        }
                    }
                }

                // When the selection is cleared, the supplier and currency are reset to
                // unspecified and the currency panel is hidden. A lone placeholder row is dropped,
                // but goods rows stay.
                if (cboSupplier.SelectedValue == null)
                {
                    mstrSupplierID = null;
                    mstrOldSupplierID = mstrSupplierID;
                    moCS = null;

                    moCSCurreny.CurrencyID = gConst.CURRENCY_ID_UNSPECIFIED;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    spCurrency.Visibility = System.Windows.Visibility.Collapsed;

                    if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                    {
                        mcolGoodsChose.Clear();
                    }

                    return;
                }

                HandlecboSupplierSelectionChange(blnNeedUpdatePriceWhenChangeCS);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region
        /// <summary>
        /// Ignores text that cannot yet be a quantity: input made without focus, an empty box, a
        /// lone minus sign typed at the start of a negative value, or any non-decimal text. A valid
        /// value is passed to the shared handler together with the quantity-sync checkbox state.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty)
                {
                    return;
                }

                TextBox txt = sender as TextBox;
                string strDecTemp = txt.Text.Trim();

                if (strDecTemp.Length <= 0)
                {
                    return;
                }

                //value == "-"
                if (strDecTemp.Equals("-"))
                {
                    return;
                }


                if (!gFun.IsDecimal(strDecTemp))
                {
                    return;
                }
                string strSN = txt.Tag.ToString();

                decimal decQty = gFun.MyRound(decimal.Parse(strDecTemp), gVar.SysPara.QtyDP);
                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #endregion

        /// <summary>
        /// Spreads a row's freight amount over its quantity as a unit freight price. For example,
        /// 30 over a quantity of 4 gives 7.5. The quantity's sign is ignored. If no row matches,
        /// totals are still refreshed.
        /// </summary>
        private void UpdateAmountFreight(string strSN, decimal decAmountShiping)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN) && mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Trim().Length > 0)
                    {
                        decimal decCurQty = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                        // A zero quantity returns before the division, and UpdateTotal is skipped
                        // as well.
                        if (decCurQty == 0)
                        {
                            return;
                        }
                        mcolGoodsChose[i].UnitPriceFreight = gFun.Thousands(decAmountShiping / decCurQty, gVar.SysPara.PriceDP);
                        break;
                    }
                }
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region
        /// <summary>
        /// Toggles the clicked row between its small and big unit, rereads the purchase price for
        /// the new unit, optionally rereads inventory, and refreshes totals. Any unit other than
        /// the small one switches to small.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Suppresses cboWarehouseGrd_SelectionChanged while the row is rebuilt. The
                // finally block clears the flag and the wait cursor even after an error.
                mblnIsSwitchingUnit = true;

                string strSN;
                string strCurUnitID, strCurUnitName, strSmallUnitID, strSmallUnitName, strBigUnitID, strBigUnitName;

                strSN = (sender as Image).Tag.ToString();
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strCurUnitID = mcolGoodsChose[i].UnitID;
                        strCurUnitName = mcolGoodsChose[i].UnitName;
                        strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = mcolGoodsChose[i].BigUnitName;
                        if (strCurUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[i].UnitID = strBigUnitID;
                            mcolGoodsChose[i].UnitName = strBigUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[i].UnitID = strSmallUnitID;
                            mcolGoodsChose[i].UnitName = strSmallUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = true;
                        }
                        PurchaseClass.ReadPurchasePriceFromDB(mcolGoodsChose[i], moCS, moCSCurreny, mintIsTaxInclusive);

                        if (chkShowInventory.IsChecked == true)
                        {
                            InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[i], true);
                        }

                        UpdateTotal();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnIsSwitchingUnit = false;
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Refuses to remove the last row when it is only a placeholder. In edit mode a saved goods
        /// row is kept in mcolGoodsRemove before it is taken out of the list.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));//One item in the cart at least!
                    return;
                }

                string strSN;
                int i;
                strSN = (sender as Image).Tag.ToString();

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if (mintOPType == gConst.OP_TYPE_EDIT && mcolGoodsChose[i].GoodsID != null)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);
                        }

                        mcolGoodsChose.RemoveAt(i);
                        // An emptied list gets a new placeholder row, so the grid always shows a
                        // row to type into.
                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_PURCHASE, txtTotalRows
                                , 1, mblnIsReturn);
                        }
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotal();
                        SetVisibleBatchNo();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Returns the largest piid in pi for the current owner and user, or null when the query
        /// throws.
        /// </summary>
        private string GetPIIDAfterAdd()
        {
            string strRes = null;
            try
            {
                strRes = MysqlClass.GetOneFieldValue("select max(piid) as max_id from pi  where owner_id=" + gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRes;
        }

        #region deposit and payments
        /// <summary>
        /// Works out the amount paid by operation type. Plain add uses the This Payment box.
        /// Add-from-order adds the deposit deduction to it. Other types use stored totals,
        /// optionally reloaded from the database. Balance due is total minus paid, so a total of
        /// 1000, a payment of 200 and a deduction of 300 give 500 paid and 500 due.
        /// </summary>
        private void ShowPaid(int intOPType, bool blnRefreshDeposit = false, bool blnRefreshPaid = false)
        {
            string strTotalAmount, strThisPayment;
            decimal decTotalAmount, decThisPayment, decTotalPaidTemp;
            decimal decDepositDeduction = 0;
            try
            {
                strTotalAmount = txtTotalAmount.Text;
                if (strTotalAmount.Length <= 0)
                {
                    strTotalAmount = "0";
                }
                // decimal.Parse with its default number style accepts thousands separators, so the
                // formatted total box can be read back.
                decTotalAmount = decimal.Parse(strTotalAmount);

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    strThisPayment = txtThisPayment.Text;
                    if (strThisPayment.Length <= 0)
                    {
                        strThisPayment = "0";
                    }
                    decThisPayment = decimal.Parse(strThisPayment);
                }
                else if (mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    strThisPayment = txtThisPayment.Text;
                    if (strThisPayment.Length <= 0)
                    {
                        strThisPayment = "0";
                    }
                    decimal decTemp = decimal.Parse(strThisPayment);
                    if (blnRefreshDeposit)
                    {
                        LoadDepositFromDB(mstrPOID);
                    }
                    if (txtDepositDeduction.Text.Trim().Length > 0)
                    {
                        decDepositDeduction = decimal.Parse(txtDepositDeduction.Text.Trim());
                    }
                    else
                    {
                        decDepositDeduction = 0;
                    }
                    decThisPayment = decTemp + decDepositDeduction;
                }
                else
                {
                    if (blnRefreshDeposit)
                    {
                        LoadDepositFromDB(mstrPOID);
                    }
                    if (blnRefreshPaid)
                    {
                        LoadTotalPaidFromDB(mstrPIID);
                        GetTotalPaidExceptDepositDeduction(mstrPIID);
                    }
                    // When the receipt is linked to a valid order, paid is rebuilt from the
                    // payments other than the deposit deduction plus the current deduction.
                    // Otherwise the stored amount paid is used.
                    if (IsValidPOID())
                    {
                        if (txtDepositDeduction.Text.Trim().Length > 0)
                        {
                            decDepositDeduction = decimal.Parse(txtDepositDeduction.Text.Trim());
                        }
                        else
                        {
                            decDepositDeduction = 0;
                        }
                        decThisPayment = mdecTotalPaidExceptDepositDeduction + decDepositDeduction;
                    }
                    else
                    {
                        decThisPayment = mdecTotalPaid;
                    }
                }

                txtTotalPaid.Text = gFun.Thousands(decThisPayment, gVar.SysPara.AmountDP);
                txtBalanceDue.Text = gFun.Thousands(decTotalAmount - decThisPayment, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Resets mdecTotalPaid to 0 before the query, so a missing receipt row or a failed query
        /// leaves it at 0. The reader is closed in finally because the connection is shared.
        /// </summary>
        private void LoadTotalPaidFromDB(string strPIID)
        {
            MySqlDataReader oReader = null;
            try
            {
                mdecTotalPaid = 0;

                MySqlCommand oCmd = new MySqlCommand("select amount_paid from pi where piid=@piid and owner_id=@owner_id", seltalor.MyClass.MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                oCmd.Parameters.AddWithValue("@piid", strPIID);
                oCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                oReader = oCmd.ExecuteReader();
                if (oReader.Read())
                {
                    mdecTotalPaid = decimal.Parse(oReader["amount_paid"].ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null && !oReader.IsClosed)
                {
                    oReader.Close();
                }
            }
        }
        /// <summary>
        /// Remaining deposit is the order deposit minus the deductions already taken by receipts on
        /// that order. For example, a deposit of 1000 with 300 deducted gives 700. Without a
        /// deposit, the balance is 0.
        /// </summary>
        private void GetDepositeBalance(int intOPType, string strPOID, string strPIID = null)
        {
            string strSQL;
            string strSum;
            decimal decSum = 0;
            decimal decTemp = 0;
            try
            {
                if (mdecOrderDeposit > 0)
                {
                    strSQL = "select sum(deposit_deduction) from pi where owner_id=" + gVar.gstrOwnerID + " and poid=" + strPOID;
                    // In edit and view modes this receipt's own deduction is excluded, so it is
                    // not counted against itself.
                    if (strPIID != null)
                    {
                        if (intOPType == gConst.OP_TYPE_EDIT || intOPType == gConst.OP_TYPE_VIEW)
                        {
                            strSQL = strSQL + " and piid!=" + strPIID;
                        }
                    }

                    strSum = MysqlClass.GetOneFieldValue(strSQL);
                    // SUM over no matching rows returns NULL, which is treated as 0.
                    if (strSum == null || strSum.Length <= 0)
                    {
                        decSum = 0;
                    }
                    else
                    {
                        decSum = gFun.MyRound(decimal.Parse(strSum), gVar.SysPara.AmountDP);
                    }

                    decTemp = mdecOrderDeposit - decSum;
                }

                txtDepositBalance.Text = gFun.Thousands(decTemp, gVar.SysPara.AmountDP);
                // UpdateTotal reads this field to cap the deposit deduction.
                mdecDepositBalance = decTemp;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the order deposit into mdecOrderDeposit. If the order row is missing, the previous
        /// value stays. It then recomputes the remaining balance.
        /// </summary>
        private void LoadDepositFromDB(string strPOID)
        {
            MySqlDataReader oReader = null;
            try
            {
                MySqlCommand oCmd = new MySqlCommand("select deposit from po where poid=@poid and owner_id=@owner_id", seltalor.MyClass.MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                oCmd.Parameters.AddWithValue("@poid", strPOID);
                oCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                oReader = oCmd.ExecuteReader();
                if (oReader.Read())
                {
                    mdecOrderDeposit = decimal.Parse(oReader["deposit"].ToString());
                }
                // The reader is closed before GetDepositeBalance runs its own query. MySql.Data
                // allows only one open reader per connection, which matters if that query shares
                // this connection.
                if (oReader != null && !oReader.IsClosed)
                {
                    oReader.Close();
                }

                GetDepositeBalance(mintOPType, strPOID, mstrPIID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null && !oReader.IsClosed)
                {
                    oReader.Close();
                }
            }
        }
        #endregion
    }

}
