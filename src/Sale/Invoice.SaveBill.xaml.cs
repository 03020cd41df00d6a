/*
 * Prepares the invoice (sales bill) form for one operation and writes a bill's header row and its
 * receivable row to MySQL. ReceiveData resets the form state and sets the operation type, return
 * flag and ids, loads lookups, then branches: add sets defaults, edit/show reloads a stored bill
 * with its payment totals, and add-from-VO prefills a new bill from a sales order. It then runs
 * the shared visibility, permission and total steps. SaveBill turns form fields and
 * caller-supplied values into one insert or update on the sb table, and SaveMoneyIO does the same
 * for the bill's money_io row; both run inside the caller's transaction. SaveMoneyIO takes the
 * bill id as a parameter, so for a new bill that id must already be known to its caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using MaterialDesignThemes.Wpf;
using Application = System.Windows.Application;

namespace seltalor.Sale
{
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Entry point that switches the control to a mode: intOPType is one of the OPTYPE_
        /// constants, strID is the bill id for edit/show and the sales order id for add-from-VO,
        /// and blnIsReturn selects return-bill behaviour. Any exception is shown in a message box
        /// and not rethrown, so a failure can leave the form partly loaded.
        /// </summary>
        public void ReceiveData(int intOPType , string strID = null ,bool blnIsReturn = false  )
        {
            try
            {
                // Runs before the fields are assigned, so the values set on the following lines
                // are the ones in place once it returns.
                ClearData(false);
                mintOPType = intOPType;
                mblnIsReturn = blnIsReturn;
                mstrSBID = strID;
                // Within this method only the add-from-VO branch assigns a sales order id again,
                // so the other modes start without one.
                mstrSOID = null;
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();
                if (blnIsReturn)
                {
                    mintMsgID = gConst.MSG_ID_SR;   
                    txtSBNoTitle.Text = gFun.ReadTextFromLanguage("11110");
                }
                else
                {
                    mintMsgID = gConst.MSG_ID_SB;
                }                
                // The reload check is asked for only while the flag is false, so a pending reload
                // request already set to true is never cleared here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }
                LoadSalesperson();
                sysFun.cboLoadDeliveryStatus(mintMsgID , cboDeliveryStatus , false);
                if (mintOPType == OPTYPE_ADD)
                {                    
                    dateVoucher.SelectedDate = System.DateTime.Now;
                    mdecOrderDeposit = 0;
                    // With exactly two entries in the salesperson list the second is selected
                    // automatically; otherwise the choice is left to the employee linked to the
                    // current user.
                    if (cboSales.Items.Count == 2)
                    {
                        cboSales.SelectedIndex = 1;
                    }
                    else
                    {
                        EmployeeClass.SelectEmployeeByUser(cboSales);
                    }
                    // Reads a per-user setting whose key includes the user id, for example
                    // "USER_ID7" for user 7, and defaults to 1, so inventory is shown when the
                    // setting is absent.
                    if (gVar.giniConfig.ReadInt("SHOW_INVENTORY", "USER_ID" + gVar.gUser.UserID.ToString(), 1) == 1)
                    {
                        chkShowInventory.IsChecked = true;
                    }
                    else
                    {
                        chkShowInventory.IsChecked = false;
                    }
                }
                else if (mintOPType == OPTYPE_EDIT || mintOPType == OPTYPE_SHOW)                    
                {
                    mstrSBID = strID;
                    // Existing bills are opened with the inventory display switched off.
                    if (chkShowInventory.IsChecked == true)
                    {
                        chkShowInventory.IsChecked = false;
                    }
                    sysFun.LoadPaymentTerms(cboPaymentTerms);
                    LoadCustomers(false , gVar.NeedReloadCustomerComboBox);
                    // Fills the goods collections and, by reference, mintSN and mcolGoodsOriginal
                    // from the stored bill. The message id stays MSG_ID_SB for returns as well,
                    // with the return flag passed separately.
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_SB, mintOPType, ref mintSN, mstrSBID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, blnIsReturn, false);
                    LoadSB(mstrSBID , false);
                    // Two different paid totals are computed. The second receives strID, which
                    // equals mstrSBID in this branch.
                    GetTotalPaidExceptDepositDeduction(mstrSBID);
                    GetTotalPaidExceptThisPayAndDepositDeduction(strID);
                    mblnIsReservedCustomer = IsReservedCustomer();
                    mblnExistRP = ExistPayment(mstrSBID);
                }
                else if (mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    // A bill created from a sales order is a new bill: mstrSBID is nulled so
                    // SaveBill takes its insert path, and the order id goes to mstrSOID.
                    dateVoucher.SelectedDate = System.DateTime.Now;
                    mstrSOID = strID;
                    mstrSBID = null;
                    chkShowInventory.IsChecked = false;
                    sysFun.LoadPaymentTerms(cboPaymentTerms);
                    // Payment terms were just loaded, so the pending-refresh flag for them is
                    // cleared.
                    gVar.NeedRefreshPaymentTerms_sb = false;
                    LoadCustomers(false , gVar.NeedReloadCustomerComboBox);
                    // Details come from the sales order under the create-from-SO message id, and
                    // the return flag is forced to false whatever the caller passed.
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_CREATE_INVOICE_FROM_SO, intOPType, ref mintSN, strID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                    LoadSBBySO(mstrSOID , false);
                }
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                // Runs for every mode with whichever of the order or bill id is set, before
                // SetVisibleDeposit reads the deposit state.
                GetDepositeBalance(intOPType , mstrSOID , mstrSBID);
                // Reserved-customer handling runs only for non-add modes in which a customer is
                // already selected.
                if (mintOPType != OPTYPE_ADD && cboCustomer.SelectedValue != null)
                {
                    HandleReservedCustomer(cboCustomer.SelectedValue.ToString());
                }                
                // These display and permission steps run for every mode after the data is loaded.
                SetCtrlsVisible(intOPType);
                SetVisibleBatchNo();
                SetVisibleInventory();
                ShowAmountReceived(intOPType, false, false);
                Permission(intOPType);
                SetVisibleDeposit();
                SetVisiblePaymentBtns(intOPType, false);
                // Customer-dependent info, currency and totals are refreshed only when a customer
                // is selected.
                if (cboCustomer.SelectedValue != null)
                {
                    ShowCSOtherInfo(false);
                    HandleCurrency(cboCustomer.SelectedValue.ToString(), false);
                    UpdateTotal(false);
                }
                // In edit mode a snapshot flag is taken after loading so later changes can be
                // compared against it.
                if (mintOPType == OPTYPE_EDIT)
                {
                    mstrOldFlagSave = GetFlagForNeedSave();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
        }

        /// <summary>
        /// Sums the payment column for this bill over rows whose source document type is none of
        /// the four listed (the bill itself, deposit deduction, return and sales order deposit).
        /// The result is stored in a field, not returned.
        /// </summary>
        private void GetTotalPaidExceptThisPayAndDepositDeduction(string strSBID)
        {
            try
            {
                string strTemp = MysqlClass.GetOneFieldValue(@"select sum(payment) from receive_payement_vs_invoice 
                                                           where owner_id=" + gVar.gstrOwnerID + " and sbid=" + strSBID +
                                                           " and from_doc_type_id not in (" + gConst.DOC_TYPE_SB.ToString() + ","
                                                           + gConst.DOC_TYPE_DEPOSIT_DEDUCTION.ToString() + ","
                                                           + gConst.DOC_TYPE_SR.ToString() +","+gConst.DOC_TYPE_SO_DEPOSITE.ToString() +")" , false);
                // SUM over no matching rows gives NULL, which arrives as null or empty text and is
                // treated as 0.
                if (strTemp != null && strTemp.Length > 0)
                {
                    // A value that does not parse throws, and the catch below shows the error and
                    // leaves the field unchanged.
                    mdecTotalPaidExceptThisPayAndDepositDeduction = decimal.Parse(strTemp);
                }
                else
                {
                    mdecTotalPaidExceptThisPayAndDepositDeduction = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The deposit and deposit-deduction panels are shown only for a bill tied to a valid sales
        /// order whose deposit is above zero; for example, a deposit of 0 or no order hides both.
        /// </summary>
        private void SetVisibleDeposit()
        {
            try
            {
                if (IsValidSOID() && mdecOrderDeposit > 0)
                {
                    spDeposit.Visibility = Visibility.Visible;
                    spDepositDeduction.Visibility = Visibility.Visible;
                }
                else
                {
                    spDeposit.Visibility = Visibility.Collapsed;
                    spDepositDeduction.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
        }

        /// <summary>
        /// Builds and runs one SQL statement on sb within the caller's transaction. It returns the
        /// non-negative result of ExecuteSQL on success, and -1 on a validation failure, a negative
        /// SQL result or an exception, in which case the caller decides whether to roll back.
        /// </summary>
        private int SaveBill(MySqlTransaction transaction,  string strCustomerID, string strSalesID, string strVoucherDate, string strDesc, decimal decTotalAmountAfterDisc, decimal decPayment, string strPaymentModeID, string strVoucherNo, string strInvoiceNo, int intDeliveryWayID, string strDeliveryDate, string strRouteID, string strAddressID , int intCurrencyID , string strExRate , string strDepositDeduction , decimal decAdjustment , int intDeliveryStatus)
        {
            int intReturnValue = 0;
            // "-1" is the value written when there is no contact, and the same sentinel is used
            // for payment terms and sales order id.
            string strContactID = "-1";
            string strCustomerTel, strCustomerFax;
            string strSqlSB = null;
            string strVoucherType;
            // The whole-bill discount rate is always written as 100.
            string strDiscountRateForWhole = "100";
            string strSubtotalAfterDisc;
            string strCustomerPONo = "";
            string strPaymentTermsID = "-1";
            string strSOID = "-1";
            string strTotalQty;
            string strSubtotal;
            string strTaxRate;
            string strTax;
            string strTaxedSubtotal;
            string strShipping;
            string strOtherFees;
            string strTotalAmount;
            string strGrandTotal;
            string strAdjustment;
            string strPayment;
            string strActualPaid, strSmallChange;
            decimal decTotalQty, decSubtotal, decTaxedSubtotal, decTax, decShipping, decOtherFees, decTotalAmount;
            decimal decPaymentReceived;
            decimal decSmallChange;
            int intIsMultipleSO = 0;
            try
            {                
                // Stored as is_return: "1" for a return bill, "0" for a sale.
                if (mblnIsReturn)
                {
                    strVoucherType = "1";
                }
                else
                {
                    strVoucherType = "0";
                }
                strCustomerTel = txtCustomerTel.Text.Trim();
                strCustomerFax = txtCustomerFax.Text.Trim();
                // With a contact selected, its phone and fax are updated first, and a failure
                // there stops the save before sb is touched.
                if (cboCustomerContact.SelectedValue != null)
                {
                    strContactID = cboCustomerContact.SelectedValue.ToString();
                    if (sysFun.UpdateCustomerTelFax(strCustomerID, strContactID, strCustomerTel, strCustomerFax) == false )
                    {
                        return -1;
                    }
                }
                else
                {
                    // A phone or fax typed without a contact name is rejected with a message.
                    if (cboCustomerContact.Text.Trim().Length <= 0 && (strCustomerTel.Length > 0 || strCustomerFax.Length > 0))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10886"));
                        return -1;
                    }
                    // Any typed name, phone or fax resolves a contact id. An empty or null result
                    // falls back to "-1". Past the check above, a phone or fax here always comes
                    // with a name.
                    if (cboCustomerContact.Text.Trim().Length > 0 || strCustomerTel.Length > 0 || strCustomerFax.Length > 0)
                    {
                        strContactID = sysFun.GetCustomerContactID(cboCustomerContact, strCustomerTel, strCustomerID, strCustomerFax);
                        if (strContactID == null || strContactID.Length <= 0)
                        {
                            strContactID = "-1";
                        }
                    }
                }

                // The customer PO number is saved only when the feature is enabled; otherwise an
                // empty string is written.
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    strCustomerPONo = txtCustomerPONo.Text.Trim();
                }
                
                // Payment terms use the selected item first and otherwise look up the typed text.
                // If neither applies, or the feature is off, "-1" stays.
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    if (cboPaymentTerms.SelectedValue != null)
                    {
                        strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                    }
                    else if(cboPaymentTerms.Text.Trim().Length>0)
                    {
                        strPaymentTermsID = sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim());
                    }                    
                }
                if (IsValidSOID())
                {
                    strSOID = mstrSOID;
                }

                // Each amount is parsed from its text box and passed through StandardSQLNumber
                // before it goes into the SQL text. Empty or non-numeric quantity or subtotal text
                // throws, which ends in the catch and returns -1.
                decTotalQty = decimal.Parse(txtTotalQty.Text);
                strTotalQty = gFun.StandardSQLNumber(decTotalQty.ToString());

                decSubtotal = decimal.Parse(txtSubtotal.Text);
                strSubtotal = gFun.StandardSQLNumber(decSubtotal.ToString());
                strTaxRate = txtTaxRate.Text.Trim();
                // Tax has three cases. With tax-inclusive prices, the rate comes from the goods
                // and the taxed subtotal from its box. With plain prices, the taxed subtotal is
                // computed from the typed rate. With tax off, the taxed subtotal equals the
                // subtotal.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (mcolGoodsChose.Count > 0)
                        {
                            // Only the first goods row's rate is used; with no rows the typed rate
                            // stays.
                            strTaxRate = mcolGoodsChose[0].TaxRate;
                        }
                        decTaxedSubtotal = decimal.Parse(txtTaxedSubtotal.Text);
                    }
                    else
                    {
                        //如果不使用含税价格的话，则用输入的税率去计算含税合计
                        if(strTaxRate.Length<=0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30250"));
                            return -1;
                        }

                        // Example: subtotal 200 at rate 13 gives 200 × 1.13 = 226, then rounded to
                        // AmountDP decimal places.
                        decTaxedSubtotal = gFun.MyRound(decSubtotal * (1 + decimal.Parse(strTaxRate) / 100) , gVar.SysPara.AmountDP);
                    }                    
                }
                else
                {
                    if(strTaxRate.Length<=0)
                    {
                        strTaxRate = "0";
                    }
                    decTaxedSubtotal = decSubtotal;
                }               
                // The parsed value is discarded. The call only makes a non-numeric rate throw
                // here, before any SQL is built.
                decimal.Parse(strTaxRate);
                strTaxRate = gFun.StandardSQLNumber(strTaxRate);
                strTaxedSubtotal = gFun.StandardSQLNumber(decTaxedSubtotal.ToString());

                // Tax, shipping, other fees and total amount each treat a blank box as 0.
                if (txtTotalTax.Text.Trim().Length <= 0)
                {
                    decTax = 0;
                }
                else
                {
                    decTax = decimal.Parse(txtTotalTax.Text.Trim());
                }
                strTax = gFun.StandardSQLNumber(decTax.ToString());
                

                if (txtShipping.Text.Trim().Length <= 0)
                {
                    decShipping = 0;
                }
                else
                {
                    decShipping = decimal.Parse(txtShipping.Text.Trim());
                }
                strShipping = gFun.StandardSQLNumber(decShipping.ToString());
                

                if (txtOtherFees.Text.Trim().Length <= 0)
                {
                    decOtherFees = 0;
                }
                else
                {
                    decOtherFees = decimal.Parse(txtOtherFees.Text.Trim());
                }
                strOtherFees = gFun.StandardSQLNumber(decOtherFees.ToString());


                if (txtTotalAmount.Text.Trim().Length <= 0)
                {
                    decTotalAmount = 0;
                }
                else
                {
                    decTotalAmount = decimal.Parse(txtTotalAmount.Text.Trim());
                }
                strTotalAmount = gFun.StandardSQLNumber(decTotalAmount.ToString());
                // The adjustment parameter is written only when adjustments are enabled; otherwise
                // 0.
                if (gVar.SysPara.EnabledAdjustment)
                {
                    strAdjustment = gFun.StandardSQLNumber(decAdjustment.ToString());
                }
                else
                {
                    strAdjustment = "0";
                }
                // The grand total comes from the decTotalAmountAfterDisc parameter, not from a
                // text box.
                strGrandTotal = gFun.StandardSQLNumber(decTotalAmountAfterDisc.ToString());
                strPayment = gFun.StandardSQLNumber(decPayment.ToString());

                // With small change enabled, the received amount and the change are taken from
                // their boxes as typed and not recomputed. Otherwise the actual paid amount equals
                // the payment and the change is 0.
                if (gVar.SysPara.EnabledSmallChange)
                {
                    if (txtPaymentReceived.Text.Trim().Length <= 0)
                    {
                        decPaymentReceived = 0;
                    }
                    else
                    {
                        decPaymentReceived = decimal.Parse(txtPaymentReceived.Text);
                    }
                    if (txtSmallChange.Text.Trim().Length <= 0)
                    {
                        decSmallChange = 0;
                    }
                    else
                    {
                        decSmallChange = decimal.Parse(txtSmallChange.Text);
                    }                    
                }
                else
                {
                    decPaymentReceived = decPayment;
                    decSmallChange = 0;
                }
                strActualPaid = gFun.StandardSQLNumber(decPaymentReceived.ToString());
                strSmallChange = gFun.StandardSQLNumber(decSmallChange.ToString());
                if (mblnIsMultipleSO)
                {
                    intIsMultipleSO = 1;
                }
                else
                {
                    intIsMultipleSO = 0;
                }
                // Both add modes insert. The column list and the value list are built separately
                // and must stay in the same order and count, including the five custom fields
                // appended to each under the same flag.
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strSqlSB = "insert into sb(owner_id,is_tax_inclusive,customer_id,sales_id,voucher_no,invoice_no,voucher_date,description,this_collection,settlement_account_id,total_qty,subtotal,tax_rate,tax,taxed_subtotal,shipping,other_fees,total_amount,total_amount_after_discount,discount_rate_for_whole,created_by,customer_address_id,customer_contact_id,soid,is_from_multiple_so,is_return,customer_po_no,payment_tearms_id,delivery_way_id,delivery_date,route_id,actual_paid,small_change,currency_id,ex_rate,deposit_deduction,adjustment,delivery_status_id";
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        strSqlSB += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }

                    // Closes the column list and opens the values. Text values are wrapped by
                    // SngQuote, and numeric and id values are inserted unquoted.
                    strSqlSB = strSqlSB + " ) VALUES(" + gVar.gstrOwnerID + ","
                            + mintIsTaxInclusive.ToString() + "," + strCustomerID + "," + strSalesID
                            + "," + gFun.SngQuote(strVoucherNo) + "," + gFun.SngQuote(strInvoiceNo)
                            + "," + gFun.SngQuote(strVoucherDate) + "," + gFun.SngQuote(strDesc)
                            + "," + strPayment + "," + strPaymentModeID + ","
                            + strTotalQty + "," + strSubtotal + "," + strTaxRate + "," + strTax
                            + "," + strTaxedSubtotal + "," + strShipping + "," + strOtherFees + "," + strTotalAmount + "," + strGrandTotal
                            + "," + strDiscountRateForWhole + "," + gVar.gUser.UserID.ToString() + "," + strAddressID + "," + strContactID + "," + strSOID + "," + intIsMultipleSO.ToString()
                            + "," + strVoucherType + "," + gFun.SngQuote(strCustomerPONo) + "," + strPaymentTermsID + "," + intDeliveryWayID.ToString() + "," + gFun.SngQuote(strDeliveryDate)
                            + "," + strRouteID + "," + strActualPaid + "," + strSmallChange + "," + intCurrencyID.ToString() + "," + strExRate + "," + strDepositDeduction
                            + "," + strAdjustment + "," +intDeliveryStatus.ToString();
                    if(gVar.SysPara.EnabledSbCustomFileds)
                    {
                        strSqlSB = strSqlSB + "," + gFun.SngQuote(txtCustomField1.Text) + "," + gFun.SngQuote(txtCustomField2.Text)
                            + "," + gFun.SngQuote(txtCustomField3.Text) + "," + gFun.SngQuote(txtCustomField4.Text)
                            + "," + gFun.SngQuote(txtCustomField5.Text); 
                    }
                    // Closes the value list.
                    strSqlSB += ")";

                }

                else
                {
                    // The update path needs the stored bill id. Without one it shows a message and
                    // returns -1.
                    if (mstrSBID == null || mstrSBID.Length <= 0)
                    {
                        intReturnValue = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30226"));
                        return intReturnValue;
                    }
                    // The update leaves voucher_no, invoice_no, soid, is_return and created_by
                    // unchanged, and stamps modified_by and modified_datetime.
                    strSqlSB = "update sb set  customer_id=" + strCustomerID + ",is_tax_inclusive=" + mintIsTaxInclusive.ToString() + ",sales_id=" + strSalesID
                        + ",voucher_date=" + gFun.SngQuote(strVoucherDate)
                        + ",description=" + gFun.SngQuote(strDesc) + ",total_qty=" + strTotalQty + ",subtotal=" + strSubtotal + ",tax_rate=" + strTaxRate + ",tax=" + strTax
                        + ",taxed_subtotal=" + strTaxedSubtotal + ",shipping=" + strShipping + ",other_fees=" + strOtherFees + ",total_amount=" + strTotalAmount
                        + ",total_amount_after_discount=" + strGrandTotal + ",discount_rate_for_whole=" + strDiscountRateForWhole
                        + ",this_collection=" + strPayment + ",settlement_account_id=" + strPaymentModeID 
                        + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) 
                        + ",customer_address_id=" + strAddressID + ",customer_contact_id=" + strContactID + ",customer_po_no=" + gFun.SngQuote(strCustomerPONo)
                        + ",payment_tearms_id=" + strPaymentTermsID + ",delivery_way_id=" + intDeliveryWayID.ToString() + ",delivery_date=" + gFun.SngQuote(strDeliveryDate)
                        + ",route_id=" + strRouteID + ",actual_paid=" + strActualPaid + ",small_change=" + strSmallChange
                        + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + ",deposit_deduction=" + strDepositDeduction + ",is_from_multiple_so = " + intIsMultipleSO.ToString()
                        + ",adjustment=" + strAdjustment + ",delivery_status_id=" + intDeliveryStatus.ToString();
                    if(gVar.SysPara.EnabledSbCustomFileds)
                    {
                        strSqlSB = strSqlSB + ",custom_field1=" + gFun.SngQuote(txtCustomField1.Text) + ",custom_field2=" + gFun.SngQuote(txtCustomField2.Text) + ",custom_field3=" + gFun.SngQuote(txtCustomField3.Text)
                            + ",custom_field4=" + gFun.SngQuote(txtCustomField4.Text) + ",custom_field5=" + gFun.SngQuote(txtCustomField5.Text); 
                    }
                    // The update is limited to this bill id and the current owner.
                    strSqlSB = strSqlSB
                         + " where sbid = " + mstrSBID + " and owner_id=" + gVar.gstrOwnerID;
                }
                // Any negative result from ExecuteSQL is normalised to -1. Otherwise the result is
                // returned as it is.
                intReturnValue = MysqlClass.ExecuteSQL(strSqlSB, transaction);
                if (intReturnValue < 0)
                {
                    intReturnValue = -1;
                    return intReturnValue;
                }
               
            }
            catch (Exception ex)
            {
                intReturnValue = -1;
                MessageBox.Show(ex.Message);
            }
            return intReturnValue;
        }

        /// <summary>
        /// Writes the bill's money_io row within the caller's transaction. Add modes insert it;
        /// other modes update the row matched by voucher id, voucher type and owner. It returns the
        /// ExecuteSQL result, or -1 after an exception.
        /// </summary>
        private int SaveMoneyIO(MySqlTransaction transaction , int intVoucherType , string strCustomerID, string strSBID, string strVoucherDate, decimal decTotalAmountAfterDesc, string strPaymentModeID, string strPayeeID, string strPaymentDate , int intCurrencyID , string strExRate)
        {
            int intReturnValue = -1;
            string strSql, strPaymentAmount, strDueAdded;
            // paid is always written as 0 by this method.
            string strPaid = "0";
            try
            {
                decimal decAmount = decTotalAmountAfterDesc;
                // amount and due_added are both the total after discount; for example, 226 writes
                // 226 to each.
                decimal decDueAdded = decAmount;
                strPaymentAmount = gFun.StandardSQLNumber(decAmount.ToString());
                strDueAdded = gFun.StandardSQLNumber(decDueAdded.ToString());
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strSql = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,created_by,currency_id,ex_rate)  values("
                        + gVar.gstrOwnerID + "," + strCustomerID + "," + intVoucherType.ToString() + "," + strSBID + ","
                        + gFun.SngQuote(strVoucherDate) + "," + strPaymentAmount + "," + strPaid + "," + strPaymentModeID + "," + strDueAdded + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString() + "," + strExRate + ")";
                    intReturnValue = MysqlClass.ExecuteSQL(strSql, transaction);
                }
                else
                {
                    // The update changes customer, date, amounts, account and currency, and stamps
                    // modified_by and modified_datetime.
                    strSql = "update money_io set  customer_supplier_id=" + strCustomerID 
                        + ",voucher_date=" + gFun.SngQuote(strVoucherDate) + ",amount=" + strPaymentAmount + ",paid=" + strPaid + ",settlement_account_id=" + strPaymentModeID 
                        + ",due_added=" + strDueAdded + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now , false , false) )
                        + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate
                        + " where voucher_id=" + strSBID + " and voucher_type_id=" + intVoucherType.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                    intReturnValue = MysqlClass.ExecuteSQL(strSql, transaction);
                }
            }
            catch (Exception ex)
            {
                intReturnValue = -1;
                MessageBox.Show(ex.Message);
            }
            return intReturnValue;
        }
    }
}
