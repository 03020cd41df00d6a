/*
 * Saves and edits a purchase receipt, or a purchase return when mblnIsReturn is set, and handles
 * the events of its grid cells and footer fields. Most price, amount and shipping boxes follow one
 * pattern. GotFocus sets a member flag and strips group separators, and TextChanged recalculates
 * only while that flag is set. LostFocus clears the flag, adds the separators back and calls
 * UpdateTotal. Save checks the header controls and then writes the document in one MySQL
 * transaction, in a fixed order, committing only if every step succeeds. After a commit it raises
 * gVar refresh flags for other views and either clears the form or switches it to edit mode.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using seltalor.MyClass;
using seltalor.Settings;


namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        #region common
        /// <summary>
        /// Sets IsVisibleSAIDFreight on goods rows from a paid-freight amount; the flag is true
        /// only when that amount parses to a non-zero decimal. With blnSpecifySN the amount comes
        /// from strPaidShipping and only the row whose SN equals strSN changes. Otherwise every row
        /// with a GoodsID uses its own PaidFreight. Text that is not a number makes decimal.Parse
        /// throw, and the catch shows the message.
        /// </summary>
        private void SetVisibleSAFreight(bool blnSpecifySN, string strSN = null, string strPaidShipping = null)
        {
            try
            {                
                // Rows with a null GoodsID are placeholder rows and are skipped in both modes.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (blnSpecifySN)
                        {
                            // strSN must be non-null in this mode, because it is the receiver of
                            // Equals; a null would throw and end in the catch.
                            if (!strSN.Equals(mcolGoodsChose[i].SN))
                            {
                                continue;
                            }
                            // A null, empty or zero amount hides the freight field. For example,
                            // "0.00" parses to decimal.Zero and hides it, while "12.5" shows it.
                            if (strPaidShipping == null || strPaidShipping.Length <= 0 || decimal.Parse(strPaidShipping) == decimal.Zero)
                            {
                                mcolGoodsChose[i].IsVisibleSAIDFreight = false;
                            }
                            else
                            {
                                mcolGoodsChose[i].IsVisibleSAIDFreight = true;
                            }
                            // SN identifies a single row, so the loop stops after the first match.
                            break;
                        }
                        else //SN can be null
                        {
                            // Each row is judged on its own stored paid freight, so rows without a
                            // shipping charge stay hidden.
                            string strPaidFreight = mcolGoodsChose[i].PaidFreight;
                            if(strPaidFreight == null || strPaidFreight.Length <= 0 || decimal.Parse(strPaidFreight) == decimal.Zero)
                            {
                                mcolGoodsChose[i].IsVisibleSAIDFreight = false;
                            }
                            else
                            {
                                mcolGoodsChose[i].IsVisibleSAIDFreight = true;
                            }
                        }
                    }
                    
                }
                
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Clears the focus flag first, so later programmatic text changes are no longer treated as
        /// typing. It then re-applies group separators at AmountDP places and recalculates the
        /// totals.
        /// </summary>
        private void txtPaidShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusPaidFreight = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);                
                UpdateTotal(true);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void txtPaidShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sets the flag that marks the paid-shipping box as being edited by the user, then
            // strips separators so the raw number can be typed over.
            mblnGotFocusPaidFreight = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);            
            GridClass.SelectAllText(sender, e);
        }

        private void txtTotalPaidFreight_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion
        
        /// <summary>
        /// When "sync tracking number" is checked, copies the tracking number typed into one row to
        /// the other rows. The handler runs only after the first load, only while the box has focus
        /// and only for non-empty text. The box's Tag must hold the row SN.
        /// </summary>
        private void txtTrackingNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                // Without this check, filling the rows below would raise TextChanged on their own
                // boxes and start the copy again from each of them.
                if (!mblnGotFocusTrackingNo)
                {
                    return;
                }
                if (!(sender is TextBox))
                {
                    return;
                }
                string strTrackingNo = (sender as TextBox).Text.Trim();
                if (strTrackingNo.Length <= 0)
                {
                    return;
                }
                string strSN;
                if ((sender as TextBox).Tag != null)
                {
                    strSN = (sender as TextBox).Tag.ToString();
                }
                else
                {
                    return;
                }
                if (chkSynTackingNo.IsChecked == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        // Only rows that have goods and are enabled receive the value. The source
                        // row is skipped by comparing its SN with the Tag.
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            mcolGoodsChose[i].TrackingNo = strTrackingNo;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the purchase receipt list in a new tab of the hosting MainWindow. This depends on
        /// the control being placed inside a MainWindow.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow w = System.Windows.Window.GetWindow(this) as MainWindow;
            w.OpenTab(sender, e, gConst.MSG_ID_PURCHASE_RECEIPT_LIST, -1, null, null, null, null, null, null);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens printer setup for the purchase receipt message ID as a modal dialog owned by
            // the main window.
            PrinterSetupWindow orpt = new PrinterSetupWindow();
            orpt.Owner = System.Windows.Window.GetWindow(this) as MainWindow;
            orpt.ReceiverData(gConst.MSG_ID_PURCHASE_RECEIPT);
            orpt.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {           
            // Lets the helper accept or reject the key for a decimal quantity with QtyDP places.
            // mblnIsReturn is passed on, so return documents may use different input rules.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, mblnIsReturn);            
        }
        
        /// <summary>
        /// Used when an existing document is saved: it moves payment records made from this
        /// document to the supplier now chosen. It first checks whether any payment_bill row for
        /// the document still points to another supplier. If so, it updates those rows, then
        /// updates the money_io vouchers linked to them through payment_id. Returns the last
        /// ExecuteSQL result, 0 when nothing needed changing, and stops early on a negative result.
        /// An exception shows a message and returns the current intResult.
        /// </summary>
        public int UpdateSupplierIDForPayment(string strCSID, string strRIID, MySqlTransaction trans)
        {
            int intTypeID;
            string strPaymentID;
            int intResult = 0;
            try
            {
                // The document type ID stored in payment_bill.from_doc_type depends on whether
                // this is a return; the same choice is made for intTaxInclusive in Save.
                if (mblnIsReturn)
                {
                    intTypeID = INDEX_TAX;
                }
                else
                {
                    intTypeID = INDEX_TAX_RATE;
                }
                // Reads at most one row ("limit 0,1"), only to find out whether any mismatched row
                // exists before any update is run.
                strPaymentID = MysqlClass.GetOneFieldValue("select payment_id from payment_bill " +
                    " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intTypeID + " and from_doc_id=" + strRIID + " and supplier_id!=" + strCSID + " limit 0,1"
                    , false);
                if (strPaymentID != null && strPaymentID.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL("update payment_bill set supplier_id=" + strCSID
                             + " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intTypeID + " and from_doc_id=" + strRIID + " and supplier_id!=" + strCSID
                             , trans, false);
                    // A negative result stops the method before money_io is updated, so Save can
                    // roll back both tables together.
                    if (intResult < 0)
                    {
                        return intResult;
                    }
                    // money_io rows are matched through a subquery on payment_bill for this
                    // document, with voucher_type_id fixed to INDEX_BATCH_NO. Only rows still
                    // pointing to another supplier are changed.
                    intResult = MysqlClass.ExecuteSQL("update money_io set customer_supplier_id=" + strCSID
                             + " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + INDEX_BATCH_NO +
                             " and voucher_id in (select payment_id from payment_bill where owner_id=" + gVar.gstrOwnerID +
                             " and from_doc_type=" + intTypeID + " and from_doc_id=" + strRIID + ")" +
                             " and customer_supplier_id!=" + strCSID
                             , trans, false);
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        /// <summary>
        /// Saves the whole document. Returns true only when the transaction was committed. The
        /// flags control the success message, whether the wait cursor is reset, and what happens to
        /// the form after an add: Save-and-new clears it, while Save reloads it in edit mode.
        /// Checks that fail before the transaction starts show a message and return false without
        /// touching the database. After BeginTransaction, any false step or exception leaves
        /// blnResult false, and the finally block rolls back.
        /// </summary>
        private bool Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            int intTaxInclusive;
            // Both currency IDs stay -1 and both rates stay "1" unless multi-currency purchasing
            // or shipping overrides them below.
            int intCurrencyID = -1;
            int intShippingCurrencyID = -1;
            string strExRate = "1";
            string strCSID;
            string strPurchaserID;
            string strDate = null;            
            string strRemark = null;
            string strVoucherNo = null;
            string strTaxID = "0";
            string strTotalQty = "0";
            string strTotalAmount;
            string strTotalRealAmount;
            string strTotalShipping = "0";
            string strTotalPaidShipping = "0";
            string strPIID = null;
            string strExpressCompanyID = "-1";
            string strShippingModeID="-1";
            string strShippingExRate = "1";
            string strDepositDeduction = "0";
            decimal decDepositDeduction = decimal.Zero;
            MySqlTransaction trans = null;
            bool blnNeedRollBack = false, blnResult = false;
            bool blnCommited = false;
            try
            {
                // A supplier must be chosen; its ID is written to the header and to all related
                // payment records.
                if (cboSupplier.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return false;
                }
                strCSID = cboSupplier.SelectedValue.ToString();
                // With no purchaser chosen, "-1" is passed on as the purchaser ID.
                if (cboPurchaser.SelectedValue != null)
                {
                    strPurchaserID = cboPurchaser.SelectedValue.ToString();
                }
                else
                {
                    strPurchaserID = "-1";
                }
                // Empty rows are removed before the check, so a grid holding only blank rows
                // counts as empty.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                // After removal a single row with a null GoodsID is still treated as empty,
                // because the grid may keep one placeholder row.
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }                
                DateTime? ndate = dateVoucher.SelectedDate;
                if (!ndate.HasValue)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return blnResult;
                }
                DateTime dateNotNull = ndate.Value;
                // New documents use only the date part of the picker and are checked against the
                // voucher count limit for the "pi" type. Edited documents keep the time picked in
                // the hour, minute and second combos.
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    strDate = gFun.FormatDateTime(dateNotNull, false, false);
                    if (sysFun.IsOverRestrictedQtyOfVoucher("pi", dateVoucher.SelectedDate.Value, true))
                    {
                        return false;
                    }
                }
                else
                {
                    strDate = sysFun.AddSpecifyTimeToDate(dateNotNull, cboHour, cboMinute, cboSecond);
                }
                decimal decPayment;
                // A blank payment box is written back as "0" so the field shows what is saved.
                // Otherwise the value is rounded to AmountDP places; text that is not a number
                // throws and ends in the catch.
                if (txtThisPayment.Text.Trim().Length <= 0)
                {
                    txtThisPayment.Text = "0";
                    decPayment = decimal.Zero;
                }
                else
                {
                    decPayment = gFun.MyRound(decimal.Parse(txtThisPayment.Text.Trim()), gVar.SysPara.AmountDP);
                }
                string strPaymentModeID = "0";
                // The payment mode is required only while its combo is visible; otherwise "0" is
                // saved.
                if (cboPaymentMode.Visibility == Visibility.Visible)
                {
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                        return false;
                    }
                    strPaymentModeID = (cboPaymentMode.SelectedValue).ToString();
                }
                strTotalQty = txtTotalQty.Text;
                strTotalAmount = txtTotalAmount.Text;
                // The real amount is always the displayed total amount; both go to SavePI.
                strTotalRealAmount = strTotalAmount;
                // Shipping fields are read only when shipping in purchasing is enabled. Otherwise
                // both totals stay "0" and the company and mode IDs stay "-1".
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strTotalShipping = txtTotalShipping.Text;
                    strTotalPaidShipping = txtTotalPaidShipping.Text;
                    // A positive shipping total requires an express company. With multi-currency
                    // purchasing it also needs a non-zero freight exchange rate, because a zero
                    // rate is rejected before the transaction starts.
                    if (decimal.Parse(strTotalShipping) > decimal.Zero)
                    {
                        if (cboExpressCompany.SelectedValue == null)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("10771"));
                            return false;
                        }
                        strExpressCompanyID = cboExpressCompany.SelectedValue.ToString();
                        if (gVar.SysPara.EnableMCurrencyPurchase)
                        {
                            intShippingCurrencyID = moCurrencyFreight.CurrencyID;
                            if (moCurrencyFreight.ExRate == decimal.Zero)
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11472"));
                                return false;
                            }
                            strShippingExRate = gFun.StandardSQLNumber(moCurrencyFreight.ExRate.ToString());
                        }
                        else
                        {
                            intShippingCurrencyID = -1;
                            strShippingExRate = "1";
                        }
                    }
                    // A positive paid-shipping total requires a shipping payment mode.
                    if (decimal.Parse(strTotalPaidShipping) > decimal.Zero)
                    {
                        if (cboPaymentModeShipping.SelectedValue == null)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("10770"));
                            return false;
                        }
                        strShippingModeID = cboPaymentModeShipping.SelectedValue.ToString();
                    }
                }
                // When the receipt comes from an order that carries a deposit, the deposit
                // deduction box must not be blank. Its value is passed to SavePurchasePayment as a
                // decimal and written to the payment-vs-receive rows as SQL text.
                if (IsValidPOID())
                {
                    if (mdecOrderDeposit > decimal.Zero)
                    {
                        if(txtDepositDeduction.Text.Trim().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11478"));
                            return false;
                        }
                        decDepositDeduction = decimal.Parse(txtDepositDeduction.Text);
                        strDepositDeduction = gFun.StandardSQLNumber(decDepositDeduction.ToString());
                    }
                }

                strRemark = txtDesc.Text.Trim();
                // With multi-currency purchasing the supplier currency's rate must be non-zero.
                // Otherwise the primary currency is used with a rate of 1.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    if(moCSCurreny.ExRate == decimal.Zero)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }
                    else
                    {
                        strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                    }
                }
                else
                {
                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }
                
                // Totals are recalculated once more so the text boxes read above agree with the
                // grid. The wait cursor and the disabled Save-and-new button are undone in the
                // finally block.
                UpdateTotal(true);
                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                // The shared connection is handled by MysqlClass.CloseCnn before the transaction
                // is opened on MysqlClass.Connection. From here on blnNeedRollBack means the
                // finally block must either commit or roll back.
                MysqlClass.CloseCnn(false);
                trans = MysqlClass.Connection.BeginTransaction();
                blnNeedRollBack = true;
                if (mblnIsReturn)
                {
                    intTaxInclusive = INDEX_TAX;
                }
                else
                {
                    intTaxInclusive = INDEX_TAX_RATE;
                }
                // A new document gets a number from sysFun.GetNewDocNo for its date and type. If
                // none is returned, the save stops and is rolled back. Edited documents keep the
                // number in the text box.
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, intTaxInclusive, mblnIsReturn);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }
                else
                {
                    strVoucherNo = txtVoucherNo.Text;
                }
                // The write order matters. The header comes first, then the lookup of its piid,
                // then detail rows keyed by that piid, then money records, order received
                // quantities, prices, shipping, payments and cost flags. Each step treats a result
                // at or below its threshold as failure and returns false, which leads to a
                // rollback.
                if (SavePI(trans, strCSID, strPurchaserID, strDate, strRemark, strVoucherNo, strTotalQty, strTotalAmount, strTotalRealAmount, strTaxID, strPaymentModeID, strTotalShipping, strTotalPaidShipping, intCurrencyID, strExRate, intShippingCurrencyID, strShippingExRate,strDepositDeduction) <= 0)
                {
                    return false;
                }
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    // For a new document the piid is read back by voucher number and supplier,
                    // ordered by piid descending so the newest matching row comes first.
                    strPIID = MysqlClass.GetOneFieldValue("select piid from pi where voucher_no=" + gFun.SngQuote(strVoucherNo) + " and supplier_id=" + strCSID + " order by piid desc", false);
                }
                else
                {
                    strPIID = mstrPIID;
                }
                if (SavePIDetail(trans, strCSID, strPIID, strVoucherNo, strDate, intCurrencyID, strExRate, strExpressCompanyID, strShippingModeID, intShippingCurrencyID, strShippingExRate) <= 0)
                {
                    return false;
                }
                // For returns, the inventory check runs after the details are written. Declining
                // to continue returns false and the whole transaction is rolled back.
                if (mblnIsReturn && !sysFun.CanContinueIfExceedInventory(mcolGoodsChose, true))
                {
                    return false;
                }
                if (SaveMoneyInAndOutData(trans, strCSID, strPIID, strDate, strTotalRealAmount, strPaymentModeID, intCurrencyID, strExRate) <= 0)
                {
                    return false;
                }
                // Received quantities are updated only when the receipt is linked to an order ID
                // of 0 or more.
                if (mstrPOID != null && mstrPOID.Length > 0 && int.Parse(mstrPOID) >= 0)
                {
                    blnResult = PurchaseClass.UpdateRecQty(trans, mstrPOID);
                    if (!blnResult)
                    {
                        return false;
                    }
                }
                // Latest purchase prices are updated only for receipts, not returns, and only when
                // the system setting is on.
                if (!mblnIsReturn)
                {
                    if (gVar.SysPara.AutoUpdatePurchasePrice)
                    {
                        if (PurchaseClass.UpdateLatestPurchasePrice(trans, mcolGoodsChose, strDate, mintOPType, moCSCurreny, mblnIsReturn) <= 0)
                        {
                            return false;
                        }
                    }
                }
                // SaveMoneyIOShipping fails only on a negative result, unlike the steps above,
                // which also fail on 0.
                if (gVar.SysPara.EnabledShippingInPurchasing && cboExpressCompany.SelectedValue != null)
                {
                    if (SaveMoneyIOShipping(strPIID, strDate, intShippingCurrencyID, strShippingExRate) < 0)
                    {
                        return false;
                    }
                }
                // New documents create their payment records here. Edited documents instead move
                // existing payments to the current supplier and refresh the payment status.
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    if (sysFun.SavePurchasePayment(gConst.MSG_ID_PURCHASE_RECEIPT, mintOPType, trans, strPIID, strCSID, dateVoucher.SelectedDate.Value, strDate, strVoucherNo, decPayment, strPaymentModeID, strPurchaserID
                        , intTaxInclusive, strPIID, mstrPOID,intCurrencyID,strExRate,mdecOrderDeposit,decDepositDeduction, mblnIsReturn) < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    if (UpdateSupplierIDForPayment(strCSID, strPIID, trans) < 0)
                    {
                        return false;
                    }
                    if (sysFun.UpdatePIPaymentStatusID(gConst.MSG_ID_PURCHASE_RECEIPT, strPIID, trans) < 0)
                    {
                        return false;
                    }
                }
                // When an edited receipt came from an order, the deposit payment stored in
                // make_payment_vs_receive_items is set to the current deduction, and the amount
                // paid is recalculated.
                if (IsValidPOID() && mintOPType == gConst.OP_TYPE_EDIT)//Save payment vs receive
                {                    
                    if (MysqlClass.ExecuteSQL("update " + "make_payment_vs_receive_items" +
                        " set " + "payment" + "=" + strDepositDeduction + " where "
                        + "owner_id" + "=" + gVar.gstrOwnerID + " and " + "from_doc_type_id" + "=" + gConst.DOC_TYPE_PO + " and "
                        + "piid" + "=" + mstrPIID
                        , trans, false) < 0)
                    {
                        return false;
                    }
                   
                    if (sysFun.UpdatePurchaseAmountPaid(gConst.MSG_ID_PURCHASE_RECEIPT, strPIID, trans) < 0)
                    {
                        return false;
                    }
                }
                // The cost flags step gets the old and new date and currency along with the
                // chosen, removed and original rows, so it can compare the document before and
                // after the edit.
                if (!CostClass.UpdateFlagWhenSave(trans, intTaxInclusive, strPIID, strDate, mstrOldDateTime, mintOPType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal,mintOldCurrencyID,moCSCurreny.CurrencyID))
                {
                    return false;
                }
                // Reaching this line is the only way blnResult becomes true; every earlier return
                // leaves it false.
                blnResult = true;//success at this point
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The caller can keep the wait cursor, which is useful when Save is one step of a
                // longer action.
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSaveAndNew.IsEnabled = true;
                // blnNeedRollBack is false only when the save stopped before BeginTransaction, and
                // then there is no transaction to finish.
                if (blnNeedRollBack)
                {
                    if (blnResult)
                    {
                        // After the commit, the refresh flags tell other open views to reload
                        // their data.
                        trans.Commit();
                        gVar.NeedRefreshReceiveItemsQuery = true;                        
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefreshMakePaymentQuery = true;
                        gVar.NeedRefreshRunningAccount = true;                        
                        gVar.NeedRefreshData_SupplierDue = true;
                        gVar.NeedRefreshStatement_SupplierStatement = true;                        
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        gVar.NeedRefreshSupplier_Supplier = true;
                        // The first row is still present here, because Save returned earlier for
                        // an empty grid. Its warehouse is remembered as the default for this user.
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);
                        if (gVar.SysPara.EnabledPurchaseTax && mstrSupplierID!=null && mstrSupplierID.Length>0)
                        {
                            // Remembers the first row's tax rate, without group separators, as
                            // this supplier's default purchase tax rate.
                            sysFun.WriteIniByIDAndUser(gConst.INI_TAX_RATE_PURCHASE,mstrSupplierID , gFun.RemoveNumberGroupSeparator(mcolGoodsChose[0].TaxRate));
                        }
                        blnCommited = true;
                        // Save-and-new clears the form for the next document. Save reads the new
                        // piid and switches the form to edit mode.
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            if (blnIsClickedSaveAndNewButton)
                            {
                                ClearData();
                            }
                            else if (blnIsClickedSaveButton)
                            {
                                mstrPIID = GetPIIDAfterAdd();
                                ChangeFromAddToEdit();
                            }                            
                        }
                        else if (mintOPType == gConst.OP_TYPE_EDIT)
                        {                                                        
                            // In edit mode removed rows are forgotten. If any row still lacks a
                            // database row ID, the details are reloaded from the database. The
                            // dirty flags, old date and old currency are then reset, so the next
                            // save compares against what was just saved.
                            mcolGoodsRemove.Clear();
                            if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                            {
                                sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_PURCHASE_RECEIPT, mintOPType, ref mintSN, mstrPIID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, mblnIsReturn, false);
                            }
                            mstrNewFlagSave = GetFlagForNeedSave();
                            mstrOldFlagSave = mstrNewFlagSave;
                            mstrOldDateTime = strDate;
                            mintOldCurrencyID = moCSCurreny.CurrencyID;
                        }
                        if (blnShowMsgOfSuccess)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        }
                        // The order list is marked for refresh when an order ID other than -1 is
                        // linked.
                        if (mstrPOID != null && mstrPOID.Length > 0 && int.Parse(mstrPOID) != -1)
                        {
                            gVar.NeedRefreshPOQuery = true;
                        }
                        // A document added from an order switches to edit mode after Save. If its
                        // piid cannot be read, a message is shown and the form stays as it is.
                        if (blnIsClickedSaveButton && mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                        {
                            mstrPIID = GetPIIDAfterAdd();
                            if (mstrPIID == null)
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30214"));
                            }
                            else
                            {
                                ChangeFromAddToEdit();
                            }
                        }                          
                    }
                    else
                    {
                        trans.Rollback();
                    }
                }
            }
            // Callers see true only after a commit; a rollback or an exception gives false.
            return blnCommited;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {                        
            // Inserts a grid row at the row whose SN is in the image Tag, passes "txtQty" as the
            // cell name and "1" as the last argument, and updates mintSN and the row count box.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, gConst.DOC_CATEGORY_PURCHASE, "txtQty", txtTotalRows, "1");
        }
        /// <summary>
        /// Runs the goods search popup for the row being typed in, but only after the first load,
        /// while the box has focus, and only when the supplier and exchange rate pass
        /// IsValidCSAndExRate.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                if (!mblnFoucusGoodsName)
                {
                    return;
                }
                if (!IsValidCSAndExRate())
                {
                    return;
                }
                mtxtCurGoodsName = sender as TextBox;
                // The row index is found by the SN in the Tag, because the grid order may differ
                // from the SN values.
                int intRow = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intRow, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, false);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The Save button shows the success message, resets the cursor and, for new documents,
        /// switches the form to edit mode.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e, true, true, false, true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// While the goods popup or any combo list is open, the wheel is left to that list.
        /// Otherwise the shared helper scrolls the main viewer.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (popSearchGoods.IsOpen || IsDropDownOpen())
            {
                return;
            }
            else
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing into the supplier combo opens its list so matching entries can be seen.
            if (!((sender as ComboBox).IsDropDownOpen))
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void txtDisplayedExpirationDate_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void txtDisplayedExpirationDate_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the chosen expiration date into the matching row of mcolGoodsChose.
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, and only when GS1 DataBar Expanded Composite is enabled, the scanned batch
            // text is parsed. If parsing gives a result, the batch number and expiration are
            // written to the row whose SN is in the Tag.
            if (e.Key == Key.Return && gVar.SysPara.enabled_gs1_databar_expanded_composite)
            {
                string strBatchNo = (sender as TextBox).Text.Trim();
                if (strBatchNo.Length <= 0)
                {
                    return;
                }
                GS1Class o = sysFun.ParseGS1(strBatchNo);
                if (o != null)
                {
                    sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, o, (sender as TextBox).Tag.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the supplier dialog in add mode. gVar.gstrSupplierIDLastAdded is cleared first, so
        /// a non-null value afterwards can only come from this dialog. If the dialog asks for a
        /// reload, the list is refreshed and the new supplier is selected and handled as a
        /// selection change.
        /// </summary>
        private void imgAddSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gVar.gstrSupplierIDLastAdded = null;
                SupplierSetupWindow osp = new SupplierSetupWindow();
                osp.Owner = System.Windows.Window.GetWindow(this);
                osp.ReceiveData(gConst.OP_TYPE_ADD, null);
                osp.ShowDialog();
                if (gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                    if(gVar.gstrSupplierIDLastAdded != null)
                    {
                        cboSupplier.SelectedValue = gVar.gstrSupplierIDLastAdded;
                        HandlecboSupplierSelectionChange(false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);            
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Unlike the amount box, this handler has no try/catch, so an exception from the format
        /// helper or UpdateTotal is not caught here.
        /// </summary>
        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);            
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Changing between tax-inclusive and tax-exclusive prices updates the price and amount
        /// column titles and recalculates each row's real values from its displayed values. The
        /// handler is skipped during the first load, when the combo is being filled.
        /// </summary>
        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            if (cboIsTaxInclusive.SelectedValue != null)
            {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(gConst.DOC_CATEGORY_PURCHASE, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, mintIsTaxInclusive);
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
                UpdateTotal(false);
            }
        }

        private void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusAmount = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
                UpdateTotal(true);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only typing in the focused box recalculates the row from its displayed amount;
        /// programmatic changes are ignored because mblnFocusAmount is false then.
        /// </summary>
        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAmount)
                {
                    return;
                }
                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
                UpdateTotal(false);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The same focus guard applies to unit price, so a price change starts recalculation of
        /// the row and the totals only when the user edits it.
        /// </summary>
        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusUnitPrice)
                {
                    return;
                }
                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
                UpdateTotal(false);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }            
        }

        /// <summary>
        /// Returns true when any of the header combos has its list open. scrMain_PreviewMouseWheel
        /// uses this to avoid scrolling the page under an open list.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnResult = false;
            try
            {
                if (cboSupplier.IsDropDownOpen)
                {
                    return true;
                }
                if (cboPurchaser.IsDropDownOpen)
                {
                    return true;
                }

                if (cboHour.IsDropDownOpen)
                {
                    return true;
                }
                if (cboMinute.IsDropDownOpen)
                {
                    return true;
                }
                if (cboSecond.IsDropDownOpen)
                {
                    return true;
                }
                if (cboExpressCompany.IsDropDownOpen)
                {
                    return true;
                }
                if (cboPaymentMode.IsDropDownOpen)
                {
                    return true;
                }
                if (cboPaymentModeShipping.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        /// <summary>
        /// Passes keys in the goods name box to the grid search handler for that row, such as
        /// moving through the popup results. It does nothing until the supplier and exchange rate
        /// pass IsValidCSAndExRate.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsValidCSAndExRate())
            {
                return;
            }
            int intRow = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intRow, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, false);
        }

        /// <summary>
        /// Records which row's popup is active. The Tag is parsed as the row SN, and -1 means the
        /// box has no row.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;
            if ((sender as TextBox).Tag != null)
            {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                mintSNPopup = -1;
            }
            GridClass.SelectAllText(sender, e);            
        }

        /// <summary>
        /// Clearing the flag stops txtGoodsName_TextChanged from searching when the text is set by
        /// code after focus leaves.
        /// </summary>
        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }
    }
}
