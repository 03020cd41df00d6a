/*
 * Runs the sales bill and return screen's tax-rate edit and its save. Save checks the form, opens
 * a MySQL transaction, and writes the bill, its money rows, payments, details, shipped quantities
 * of linked sales orders and cost flags. In its finally block it commits and marks other screens
 * for refresh, or it rolls back. Helpers derive the invoice number from the voucher number and
 * collect the distinct sales-order ids of the bill's lines. The methods share the line collections
 * mcolGoodsChose and mcolGoodsRemove, the return flag mblnIsReturn, the operation type mintOPType
 * and the bill id mstrSBID.
 */
using System.Collections.ObjectModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using MySql.Data.Types;
using System.Web;

using System.Threading.Tasks;	//for Task
using seltalor.MyClass;

namespace seltalor.Sale
{
    public partial class Invoice : System.Windows.Controls.UserControl
    {
        #region UI Event

        /// <summary>
        /// Recomputes every chosen line and the totals when the tax-rate box changes. It returns
        /// early unless mblnFocusTaxRate is true, so text set while that flag is false leaves the
        /// lines untouched.
        /// </summary>
        private void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusTaxRate)
                {
                    return;
                }

                string strTaxRate;
                strTaxRate = txtTaxRate.Text.Trim();
                // An empty or blank box is treated as "0", so clearing the field applies a zero
                // rate instead of passing an empty string on.
                if (strTaxRate.Length <= 0)
                {
                    strTaxRate = "0";
                }

                // The rate must reach the lines, passed by ref, before UpdateTotal(true) runs,
                // because the totals are rebuilt from the updated lines.
                SalesClass.UpdateAllTaxRate(strTaxRate, ref mcolGoodsChose);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                // Errors are only shown, so a bad rate never escapes the event handler.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region private function

        /// <summary>
        /// Builds the invoice number from a voucher number using the first row of
        /// gVar.dtblVoucherNoStartLetter. For a return the voucher number is used unchanged.
        /// Otherwise every occurrence of the sale-bill prefix is replaced by the invoice prefix:
        /// with "SB" and "INV", "SB0012" becomes "INV0012". If the sale-bill prefix is empty, the
        /// invoice prefix is put in front instead, so "0012" becomes "INV0012". On an exception the
        /// message is shown and null is returned.
        /// </summary>
        private string GetInvoiceNo(string strSBNo)
        {
            string retStrInvoiceNo = null;
            try
            {
                string strSaleBillHeader;
                string strSaleBillReturnHeader;
                string strInvoiceHeader;
                // Rows[0] throws if the table is empty; the catch then leaves the result null.
                strSaleBillHeader = gVar.dtblVoucherNoStartLetter.Rows[0]["sale_bill"].ToString();
                strSaleBillReturnHeader = gVar.dtblVoucherNoStartLetter.Rows[0]["sale_bill_return"].ToString();
                strInvoiceHeader = gVar.dtblVoucherNoStartLetter.Rows[0]["invoice"].ToString();

                if (mblnIsReturn)
                {
                    retStrInvoiceNo = strSBNo;
                }
                else
                {
                    if (strSaleBillHeader.Length > 0)
                    {
                        retStrInvoiceNo = strSBNo.Replace(strSaleBillHeader, strInvoiceHeader);
                    }
                    else
                    {
                        retStrInvoiceNo = strInvoiceHeader + strSBNo;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return retStrInvoiceNo;
        }

        /// <summary>
        /// Does a linear search of colSOID for intSOID, parsing each stored SOID as it goes. A
        /// non-numeric entry throws; the catch shows the message and returns false, since any
        /// earlier match would already have ended the loop.
        /// </summary>
        private bool FoundSOID(ObservableCollection<TotalShipQtyClass> colSOID, int intSOID)
        {
            bool blnFound = false;
            try
            {
                int i;
                for (i = 0; i < colSOID.Count; i++)
                {
                    if (intSOID == int.Parse(colSOID[i].SOID))
                    {
                        blnFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnFound;
        }

        /// <summary>
        /// Returns the distinct positive sales-order ids of the chosen and removed lines as a
        /// comma-separated string, in first-seen order. Chosen ids 5, 5, 7 and a removed line with
        /// 9 give "5,7,9". Save passes this list to UpdateSalesShippedQtyMultipleSO. Including
        /// removed lines keeps an order whose lines were all taken off the bill in that list. An
        /// exception while collecting returns "" because the string is only built at the end.
        /// </summary>
        private string GetAllSOID()
        {
            int i;
            string retSOID = "";
            ObservableCollection<TotalShipQtyClass> colSOID = new ObservableCollection<TotalShipQtyClass>();
            try
            {
                int intTmpSOID;
                colSOID.Clear();
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // The null checks come first so int.Parse never sees a null SOID; lines with
                    // no goods or an id of zero or less are skipped.
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SOID != null && int.Parse(mcolGoodsChose[i].SOID) > 0)
                    {
                        intTmpSOID = int.Parse(mcolGoodsChose[i].SOID);
                        if (!FoundSOID(colSOID, intTmpSOID))
                        {
                            TotalShipQtyClass oTotalShipQty = new TotalShipQtyClass();
                            oTotalShipQty.SOID = intTmpSOID.ToString();
                            colSOID.Add(oTotalShipQty);
                        }
                    }
                }

                // Removed lines are scanned with the same rules, and FoundSOID keeps ids already
                // taken from the chosen lines from repeating.
                for (i = 0; i < mcolGoodsRemove.Count; i++)
                {
                    if (mcolGoodsRemove[i].GoodsID != null && mcolGoodsRemove[i].SOID != null && int.Parse(mcolGoodsRemove[i].SOID) > 0)
                    {
                        intTmpSOID = int.Parse(mcolGoodsRemove[i].SOID);
                        if (!FoundSOID(colSOID, intTmpSOID))
                        {
                            TotalShipQtyClass oTotalShipQty = new TotalShipQtyClass();
                            oTotalShipQty.SOID = intTmpSOID.ToString();
                            colSOID.Add(oTotalShipQty);
                        }
                    }
                }

                // Joins the ids, putting a comma before every id except the first.
                retSOID = "";
                for (i = 0; i < colSOID.Count; i++)
                {
                    if (retSOID.Length > 0)
                    {
                        retSOID = retSOID + ",";
                    }
                    retSOID = retSOID + colSOID[i].SOID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return retSOID;
        }

        /// <summary>
        /// Moves the receipts of bill strSBID, and their money_io rows, to strCustomerID inside
        /// trans. The document type is SR for a return and SB otherwise. Returns 0 when no receipt
        /// with a different customer exists, a negative value when the receipt update fails, and
        /// otherwise the money_io update result.
        /// </summary>
        public int UpdateCustomerIDForPayment(string strCustomerID, string strSBID, MySqlTransaction trans)
        {
            string strReceiptID;
            int intFromDocType;
            int retInt = 0;

            try
            {
                if (mblnIsReturn)
                {
                    intFromDocType = gConst.DOC_TYPE_SR;
                }
                else
                {
                    intFromDocType = gConst.DOC_TYPE_SB;
                }

                // A one-row probe for a receipt still under another customer; when none is found,
                // both updates are skipped and 0 is returned.
                strReceiptID = MysqlClass.GetOneFieldValue("select receipt_id from receipt " +
                    " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intFromDocType + " and from_doc_id=" + strSBID +
                    " and customer_id!=" + strCustomerID + " limit 0,1", false);
                if (strReceiptID != null && strReceiptID.Length > 0)
                {
                    retInt = MysqlClass.ExecuteSQL("update receipt set customer_id=" + strCustomerID +
                        " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intFromDocType + " and from_doc_id=" + strSBID + 
                        " and customer_id!=" + strCustomerID, trans, false);
                    // A negative result stops before money_io is touched, and Save then returns
                    // false.
                    if (retInt < 0)
                    {
                        return retInt;
                    }

                    // The money_io rows of every receipt of this bill are moved as well.
                    retInt = MysqlClass.ExecuteSQL("update money_io set customer_supplier_id=" + strCustomerID +
                        " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + gConst.DOC_TYPE_RECEIVE_PAYMENT +
                        " and voucher_id in (select receipt_id from receipt where owner_id=" + gVar.gstrOwnerID +
                        " and from_doc_type=" + intFromDocType + " and from_doc_id=" + strSBID + ")" +
                        " and customer_supplier_id!=" + strCustomerID, trans, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return (retInt);
        }

        /// <summary>
        /// Validates the form and writes the bill in one transaction. It returns true only when the
        /// commit branch in finally runs. Each check before BeginTransaction returns false with
        /// nothing written. Later steps that return false or throw leave the outcome to
        /// blnLocalSave, which finally uses to choose between commit and rollback. The flags choose
        /// whether to show the success message, whether to reset the cursor, and what the form does
        /// after a new bill is saved.
        /// </summary>
        private bool Save(object sender, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            int intDeliveryWayID = -1;
            int intInvoiceType;
            int intMsgID;
            string strCustomerID;
            // These defaults ("-1" ids, "0" deduction, -1 status) are what gets stored when the
            // matching control is hidden or has nothing selected.
            string strCustomerAddrID = (-1).ToString();
            string strSBID = null;
            string strSalesID;
            string strSalesIDForMoney_IO = null;
            string strDate;
            string strDeliveryDate = null;
            string strDesc;
            string strPaymentModeID = "-1";
            string strDeliveryWayID = null;
            String strDeliveryWayText = null;
            string strVoucherNo;
            string strInvoiceNo;
            string strRouteID = "-1";
            string strNotInSOID = "";
            string strTmpPara;

            MySqlTransaction trans = null;
            DateTime dtmSelectedDate;
            string strUpdateSign = "0";

            decimal decDeduction;
            decDeduction = 0;
            bool blnLocalSave = false;
            bool blnBeginTrans = false;
            bool blnSaved = false;
            int intCurrencyID;
            string strExRate;
            int intDeliveryStatusID = -1;

            try
            {
                // Validation returns from here to the transaction start leave blnBeginTrans false,
                // so finally only re-enables the buttons and resets the cursor.
                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return false;
                }
                dtmSelectedDate = dateVoucher.SelectedDate.Value;

                // New bills use the formatted voucher date and must pass the per-date voucher
                // quantity check. Edits keep the time taken from the hour, minute and second
                // combos.
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strDate = gFun.FormatDateTime(dtmSelectedDate, false, false);
                    if (sysFun.IsOverRestrictedQtyOfVoucher("sb", dateVoucher.SelectedDate.Value, true))
                    {
                        return false;
                    }
                }
                else
                {
                    strDate = sysFun.AddSpecifyTimeToDate(dtmSelectedDate, cboHour, cboMinute, cboSecond);
                }

                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return false;
                }
                strCustomerID = cboCustomer.SelectedValue.ToString();

                // With multi-currency sales, a reserved customer always gets rate "1". A zero rate
                // blocks the save. Any other rate is turned into SQL number text. Without
                // multi-currency the primary currency is used at rate "1".
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    if (moCS.is_reserved == 1)
                    {
                        strExRate = "1";
                    }
                    else
                    {
                        if (moCSCurreny.ExRate == 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                            return false;
                        }
                        else
                        {
                            strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                        }
                    }
                }
                else
                {
                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }

                // The address is read only when its combo is visible. A selected value wins;
                // otherwise typed text is resolved through GetCustomerAddrID; otherwise it stays
                // "-1".
                if (cboCustomerAddr.Visibility == Visibility.Visible)
                {
                    if (cboCustomerAddr.SelectedValue != null)
                    {
                        strCustomerAddrID = cboCustomerAddr.SelectedValue.ToString().Trim();
                    }
                    else if (cboCustomerAddr.Text.Trim().Length > 0)
                    {
                        strCustomerAddrID = sysFun.GetCustomerAddrID(cboCustomerAddr, strCustomerID);
                    }
                }

                if (cboSales.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30223"));
                    return false;
                }

                strSalesID = cboSales.SelectedValue.ToString();
                // The salesperson id is kept separately for the money_io and payment writes.
                strSalesIDForMoney_IO = strSalesID;
                // With picking enabled, a delivery date is required and a route is optional.
                // Without picking, the delivery date is the bill's own date string.
                if (gVar.SysPara.EnabledPicking)
                {
                    if (dateDelivery.SelectedDate == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10974"));	//請選擇送貨日期
                        return false;
                    }
                    strDeliveryDate = gFun.FormatDate(dateDelivery.SelectedDate.Value);
                    if (cboRoute.SelectedValue != null)
                    {
                        strRouteID = cboRoute.SelectedValue.ToString();
                    }
                }
                else
                {
                    strDeliveryDate = strDate;
                }

                // Empty rows are removed first so the check below counts only real lines; a lone
                // row with no goods also counts as empty.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }


                // A payment mode is required only while the other-payment panel is visible.
                if (spOtherPaymentInfo.Visibility == Visibility.Visible)
                {
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                        return false;
                    }
                    else
                    {
                        strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
                    }
                }

                if (!sysFun.IsAllWarehouseSelected(mcolGoodsChose, true))
                {
                    return false;
                }

                // The delivery way comes from the selected value, or from the typed text resolved
                // to an id; an empty result becomes -1.
                if (cboDeliveryWay.SelectedValue != null)
                {
                    strDeliveryWayID = cboDeliveryWay.SelectedValue.ToString();
                    intDeliveryWayID = int.Parse(strDeliveryWayID);
                }
                else
                {
                    strDeliveryWayText = cboDeliveryWay.Text.Trim();
                    strDeliveryWayID = sysFun.GetDeliveryWayID(cboDeliveryWay, strDeliveryWayText);
                    if (strDeliveryWayID == null || strDeliveryWayID.Length <= 0)
                    {
                        intDeliveryWayID = -1;
                    }
                    else
                    {
                        intDeliveryWayID = int.Parse(strDeliveryWayID);
                    }
                }

                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    if (cboDeliveryStatus.SelectedValue != null)
                    {
                        intDeliveryStatusID = int.Parse(cboDeliveryStatus.SelectedValue.ToString());
                    }
                }

                // UpdateTotal(true) refreshes the total boxes before they are parsed, so the
                // stored amounts match the current lines. Non-numeric text makes decimal.Parse
                // throw into the catch.
                UpdateTotal(true);
                decimal decInvTotalAmount;
                decInvTotalAmount = decimal.Parse(txtTotalAmount.Text);

                decimal decAdjustment;
                decAdjustment = 0;
                // The adjustment is used only when the feature is on and the text is a valid
                // decimal; otherwise it is 0.
                if (gVar.SysPara.EnabledAdjustment)
                {
                    if (txtAdjustment.Text.Trim().Length > 0 && gFun.IsDecimal(txtAdjustment.Text.Trim()))
                    {
                        decAdjustment = decimal.Parse(txtAdjustment.Text.Trim());
                    }
                }

                decimal decTotalAmountAfterTagRateAndAdjust;
                // The after-discount total is the amount handed to the limit-price check, SaveBill
                // and SaveMoneyIO.
                decTotalAmountAfterTagRateAndAdjust = decimal.Parse(txtTotalAmountAfterDiscount.Text.Trim());
                if (sysFun.IsLessThanLimitPrice(mcolGoodsChose, decTotalAmountAfterTagRateAndAdjust, true, mblnIsReturn))
                {
                    return false;
                }


                decimal decReceived;
                // An empty payment box means nothing was received now.
                if (txtThisPayment.Text.Trim().Length <= 0)
                {
                    decReceived = 0;
                }
                else
                {
                    decReceived = decimal.Parse(txtThisPayment.Text.Trim());
                }

                // When the bill is linked to a valid sales order with a deposit, the deduction
                // must be entered. It is kept both as a decimal for SaveSalesPayment and as SQL
                // number text in strUpdateSign for SaveBill and the payment link update. Otherwise
                // strUpdateSign stays "0".
                if (IsValidSOID() && mdecOrderDeposit > 0)
                {
                    if (txtDepositDeduction.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11478"));	//請輸入預收定金扣除金額
                        return false;
                    }
                    decDeduction = decimal.Parse(txtDepositDeduction.Text);

                    strUpdateSign = gFun.StandardSQLNumber(decDeduction.ToString());
                }


                strDesc = txtDesc.Text.Trim();

                //開始儲存
                Mouse.OverrideCursor = Cursors.Wait;
                // The buttons are disabled to block a second save while this one runs; finally
                // turns them back on.
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;

                MysqlClass.CloseCnn(false);
                trans = MysqlClass.Connection.BeginTransaction();
                // From here every write takes trans, and blnBeginTrans tells finally that there is
                // a transaction to end.
                blnBeginTrans = true;

                // Return bills and sale bills differ only in their message id and document type.
                if (mblnIsReturn)
                {
                    intMsgID = gConst.MSG_ID_SR;
                    intInvoiceType = gConst.DOC_TYPE_SR;
                }
                else
                {
                    intMsgID = gConst.MSG_ID_SB;
                    intInvoiceType = gConst.DOC_TYPE_SB;
                }

                // New bills get a fresh voucher number and an invoice number derived from it; an
                // empty voucher number aborts. Edits reuse the numbers shown on the form.
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, intInvoiceType, mblnIsReturn);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                    strInvoiceNo = GetInvoiceNo(strVoucherNo);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }
                else
                {
                    strVoucherNo = txtVoucherNo.Text;
                    strInvoiceNo = txtInvoiceNo.Text;
                }

                // Writes the bill header; a negative result aborts before any dependent rows are
                // written.
                if (SaveBill(trans, strCustomerID, strSalesID, strDate, strDesc, decTotalAmountAfterTagRateAndAdjust,
                        decReceived, strPaymentModeID, strVoucherNo, strInvoiceNo, intDeliveryWayID,
                        strDeliveryDate, strRouteID, strCustomerAddrID, intCurrencyID, strExRate, strUpdateSign,
                        decAdjustment,intDeliveryStatusID) < 0)
                {
                    return false;
                }

                // The customer's route is updated only when picking is enabled.
                if (gVar.SysPara.EnabledPicking)
                {
                    if (UpdateRoute(strCustomerID, strCustomerAddrID, strRouteID) < 0)
                    {
                        return false;
                    }
                }

                // A new bill's id is looked up by voucher number, customer and owner, taking the
                // highest sbid; edits use the id already loaded.
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strSBID = MysqlClass.GetOneFieldValue("select sbid from sb " +
                        "where voucher_no=" + gFun.SngQuote(strVoucherNo) + " and customer_id=" + strCustomerID +
                        " and owner_id=" + gVar.gstrOwnerID + " order by sbid desc limit 0,1", false);
                }
                else
                {
                    strSBID = mstrSBID;
                }
                if (SaveMoneyIO(trans, intInvoiceType, strCustomerID, strSBID, strDate, decTotalAmountAfterTagRateAndAdjust,
                    strPaymentModeID, strSalesIDForMoney_IO, strDate, intCurrencyID, strExRate) < 0)
                {
                    return false;
                }

                // The payment reference is the invoice number for non-return bills when the
                // international build is installed, and the voucher number otherwise.
                if (gVar.gblnIsInstalledInternationalSW && !mblnIsReturn)
                {
                    strTmpPara = strInvoiceNo;
                }
                else
                {
                    strTmpPara = strVoucherNo;
                }

                // New bills and reserved customers write their payment through SaveSalesPayment.
                // Other edits keep their receipts, move them to the current customer and refresh
                // the bill status.
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO || mblnIsReservedCustomer)
                {
                    if (sysFun.SaveSalesPayment(intMsgID, mintOPType, trans, strSBID, strCustomerID,
                        dateVoucher.SelectedDate.Value, strDate, strTmpPara, decReceived, strPaymentModeID,
                        strSalesIDForMoney_IO, intInvoiceType, strSBID, mstrSOID,
                        intCurrencyID, strExRate, mdecOrderDeposit, decDeduction, mblnIsReturn) < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    if (UpdateCustomerIDForPayment(strCustomerID, strSBID, trans) < 0)
                    {
                        return false;
                    }

                    if (sysFun.UpdateSBStatusID(intMsgID, strSBID, trans) < 0)
                    {
                        return false;
                    }
                }

                // Details are written after the header, money and payment rows, because those
                // steps are what produce strSBID.
                if (SaveInvoiceDetail(trans, strCustomerID, strVoucherNo, strDate, intCurrencyID, strExRate) < 0)
                {
                    return false;
                }

                // The inventory check runs after the details are written; returning here leaves
                // blnLocalSave false, so finally rolls the bill back.
                if (!sysFun.CanContinueIfExceedInventory(mcolGoodsChose, true))
                {
                    return false;
                }

                // Shipped quantities are recomputed when several orders feed the bill and that is
                // allowed, or when the bill has a valid single order.
                strNotInSOID = "";
                if (gVar.SysPara.AllowCreateSBFromMultipleSO && mblnIsMultipleSO)
                {
                    strNotInSOID = GetAllSOID();
                }
                else if (IsValidSOID())
                {
                    strNotInSOID = GetAllSOID();
                }

                if (strNotInSOID.Length > 0)
                {
                    // The result is stored in blnLocalSave, the same flag finally reads to choose
                    // between commit and rollback.
                    blnLocalSave = SalesClass.UpdateSalesShippedQtyMultipleSO(trans, strNotInSOID);
                    if (blnLocalSave == false)
                    {
                        return false;
                    }
                }

                // UpdatePP runs only for sale bills, never for returns.
                if (!mblnIsReturn)
                {
                    if (UpdatePP(trans, strCustomerID) < 0)
                    {
                        return false;
                    }
                }

                // When an order-linked bill is edited, the deposit deduction is written to its
                // receive_payement_vs_invoice rows with from_doc_type_id 6, and then the received
                // amount is recomputed.
                if (IsValidSOID())
                {
                    if (mintOPType == OPTYPE_EDIT)
                    {
                        if (MysqlClass.ExecuteSQL("update receive_payement_vs_invoice set payment=" + strUpdateSign +
                            " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type_id=" +
                            (6).ToString() +
                            " and sbid=" + mstrSBID, trans, false) < 0)
                        {
                            return false;
                        }

                        if (sysFun.UpdateSalesAmountReceived(intMsgID, strSBID, trans) < 0)
                        {
                            return false;
                        }
                    }
                }

                if (mblnIsReturn)
                {
                    intInvoiceType = gConst.DOC_TYPE_SR;
                }
                else
                {
                    intInvoiceType = gConst.DOC_TYPE_SB;
                }
                // Cost flags get the old date-time, the operation type, and the chosen, removed
                // and original line sets, so they can compare the bill before and after the edit.
                if (CostClass.UpdateFlagWhenSave(trans, intInvoiceType, strSBID, strDate,
                    mstrOldDateTime, mintOPType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal, -1, -1) == false)
                {
                    return false;
                }

                // Remembers the tax rate per user: the first line's rate in taxed-price mode,
                // otherwise the tax-rate box.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    string strTaxRate;
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        strTaxRate = mcolGoodsChose[0].TaxRate;
                    }
                    else
                    {
                        strTaxRate = txtTaxRate.Text.Trim();
                    }

                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALE, "TAX_RATE_SALES", strTaxRate);
                }

                // The delivery status is remembered only for plain adds.
                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    if (mintOPType == OPTYPE_ADD)
                    {
                        sysFun.WriteIniByMsgIDAndUser(mintMsgID, "DELIVERY_STATUS", intDeliveryStatusID.ToString());
                    }
                }

                blnLocalSave = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // This finally block runs on every exit, including the early validation returns.
                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;

                if (blnBeginTrans)
                {
                    if (blnLocalSave)
                    {
                        // After the commit, the refresh flags mark every screen that shows sales,
                        // stock, payments or profit as stale.
                        trans.Commit();
                        gVar.NeedRefreshInvoiceList = true;
                        gVar.NeedRefreshStatement_CustomerStatement = true;
                        gVar.NeedRefreshData_CustomerDue = true;
                        gVar.NeedRefreshCustomer_CustomerDue = true;
                        gVar.NeedRefreshCustomer_Customer = true;
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefreshReceivePaymentQuery = true;
                        gVar.NeedRefreshRunningAccount = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        gVar.NeedRefreshSOFollowUp = true;
                        gVar.NeedRefreshGrossProfit = true;
                        gVar.NeedRefreshNetProfit = true;

                        // The first line's warehouse becomes the default. A customer's address is
                        // remembered only when its combo holds more than two items.
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SB, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);
                        if (cboCustomerAddr.SelectedValue != null && cboCustomer.SelectedValue != null && cboCustomerAddr.Items.Count > 2)
                        {
                            sysFun.WriteIniByIDAndUser("CUSTOMER_ADDR", cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
                        }
                        blnSaved = true;


                        // After a new bill, Save-and-New clears the form for the next entry. Save
                        // switches the form to edit mode on the newly stored bill.
                        if (mintOPType == OPTYPE_ADD)
                        {
                            if (blnIsClickedSaveAndNewButton == true)
                            {
                                ClearData(false);
                                cboCustomer.Focus();
                            }
                            else if (blnIsClickedSaveButton == true)
                            {
                                mstrSBID = GetLatestBillIDAfterAddNew();
                                ChangeFromAddToEdit();
                            }
                        }
                        else if (mintOPType == OPTYPE_EDIT)
                        {
                            // After an edit the removed list is emptied. Details are reloaded from
                            // the database when SalesClass.ExistNullRowIDOfDocDetail returns true
                            // for the chosen lines.
                            mcolGoodsRemove.Clear();
                            if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                            {
                                sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_SB, mintOPType, ref mintSN, mstrSBID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, mblnIsReturn, false);
                            }

                            if (chkShowInventory.IsChecked == true)
                            {
                                BeginThreadDelegateReadInventory();
                            }

                            // The change-tracking baseline and the stored date-time are reset, so
                            // the next save compares against what was just saved.
                            mstrNewFlagSave = GetFlagForNeedSave();
                            mstrOldFlagSave = mstrNewFlagSave;
                            mstrOldDateTime = sysFun.AddSpecifyTimeToDate(dateVoucher.SelectedDate.Value, cboHour, cboMinute, cboSecond);
                        }

                        if (blnShowMsgOfSuccess)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        }

                        if (IsValidSOID() || mblnIsMultipleSO)
                        {
                            gVar.NeedRefreshSOList = true;
                        }

                        // Adding from another voucher switches to edit mode only if the new bill
                        // id can be found; otherwise a message is shown.
                        if (mintOPType == OPTYPE_ADD_FROM_VO)
                        {
                            if (blnIsClickedSaveButton)
                            {
                                mstrSBID = GetLatestBillIDAfterAddNew();
                                if (mstrSBID == null)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30226"));
                                }
                                else
                                {
                                    ChangeFromAddToEdit();
                                }
                            }
                        }
                        else if (mblnIsMultipleSO)
                        {
                            SetGridOrderQtyVisible(false);
                        }
                    }
                    else
                    {
                        // Rolls back when blnLocalSave is false, whether a step returned early or
                        // threw.
                        trans.Rollback();
                    }
                }

                // Callers that pass false leave the wait cursor for their own follow-up work.
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
            }
            return blnSaved;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the grid cell that the context menu was opened on.
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        #endregion
    }
}
