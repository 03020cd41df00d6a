/*
 * Fills the Invoice form from stored data, either from an existing sales bill (LoadSB) or from a
 * sales order the bill is being made from (LoadSBBySO). Each loader builds one parameterised MySQL
 * query on the shared MysqlClass.Connection, copies the single row into controls and member
 * fields, closes the reader, and only then sets the customer-dependent combos and lookups. The
 * order path also cuts shipping and other fees down by what bills on that order already charged,
 * using MultipleSshipments. Both loaders write the members mstrSOID, mdecOrderDeposit and
 * mintIsTaxInclusive, which the helpers below (IsValidSOID, ProhibitNonOrderItems) and the rest of
 * the form read back.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Sale
{
    public partial class Invoice
    {
        //***************************************************************
        //--------------- 修改单据 ---------------
        private void LoadSB(string strSBID, bool blnNeedCloseCnn = true)
        {
            // Loads the bill whose sbid is strSBID. The row's raw IDs are held in locals until the
            // reader is closed, and are applied to the combos afterwards. A missing row leaves
            // them null, and any exception is shown in a message box and stops the rest of the
            // load.
            string strSQL;

            string strCustomerID = null;
            string strRouteID = null;
            string strCustomerAddressID = null;
            string strCustomerContactID = null;
            string strPaymentMode = null;
            string strPaymentTerms = null;
            string strSOVoucherNo = null;
            string strPaymentWhenBill;

            MySqlDataReader MyData = null;
            try
            {
                // These members are reset first, so a failed read or a bill with no order does not
                // carry over the values of a previously loaded bill.
                mdecTotalAmountReceived = 0;
                mdecOrderDeposit = 0;
                mstrSOID = null;
                // The aliases keep joined columns apart from the sb.* columns: so_no holds the
                // order's voucher number, distinct from the bill's own voucher_no, and the receipt
                // columns get their own names such as payment_when_bill and payment_mode_id_new.
                strSQL = "select sb.*,so.deposit,sb.ex_rate as ex_rate_new "+
                    " ,receipt.total_amount as payment_when_bill  "+
                    " ,receipt.payment_mode_id as payment_mode_id_new  "+
                    " ,receipt.payee_id  ,receipt.voucher_date as payment_date "+
                    " ,so.voucher_no as so_no";
                // Currency columns and the currency join below are added under the same flag, so
                // the select list and the FROM clause always agree.
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }
                strSQL += " from sb  left join so on so.soid=sb.soid  " +
                        " left join receipt on receipt.from_doc_id=sb.sbid ";
                // The document-type test is part of the LEFT JOIN's ON clause, not the WHERE
                // clause. Receipts of the other type are then not matched, but the bill row is
                // still returned when it has no receipt, with the receipt columns as DBNull.
                if (mblnIsReturn)
                {
                    strSQL += " and receipt.from_doc_type=" + gConst.DOC_TYPE_SR;
                }
                else
                {
                    strSQL += " and receipt.from_doc_type=" + gConst.DOC_TYPE_SB;
                }
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += " left join currency on currency.row_id=sb.currency_id ";
                }
                strSQL += " where sb.sbid=@sbid";
                MySqlCommand cmd = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@sbid", strSBID);
                MyData = cmd.ExecuteReader();
                if (MyData.Read())
                {
                    // int.Parse throws on a DBNull value, because its ToString is empty, and that
                    // jumps to the catch. The value is kept in the member and only pushed to
                    // cboIsTaxInclusive after the reader is closed.
                    mintIsTaxInclusive = int.Parse(MyData["is_tax_inclusive"].ToString());
                    txtVoucherNo.Text = MyData["voucher_no"].ToString();
                    txtInvoiceNo.Text = MyData["invoice_no"].ToString();
                    strCustomerID = MyData["customer_id"].ToString();
                    if (int.Parse(MyData["is_from_multiple_so"].ToString()) == 1)
                    {
                        mblnIsMultipleSO = true;
                    }
                    else
                    {
                        mblnIsMultipleSO = false;
                    }
                    strCustomerAddressID = MyData["customer_address_id"].ToString();
                    strCustomerContactID = MyData["customer_contact_id"].ToString();
                    cboSales.SelectedValue = MyData["sales_id"].ToString();
                    DateTime dt = Convert.ToDateTime(MyData["voucher_date"]);
                    dateVoucher.SelectedDate = dt;
                    gFun.ShowTime(cboHour, cboMinute, cboSecond, dt);

                    // The voucher time is kept as loaded, formatted without the extra parts the
                    // two false flags turn off, so later code can compare against the original
                    // value.
                    mstrOldDateTime = gFun.FormatDateTime(dt, false, false);
                    
                    txtDesc.Text = MyData["description"].ToString();
                    strSOVoucherNo = MyData["so_no"].ToString();
                    // With no linked order, the LEFT JOIN gives DBNull, whose ToString is empty,
                    // so the panel is collapsed. A bill drawn from several orders also hides it,
                    // because no single order number applies.
                    if ((strSOVoucherNo != null) && (strSOVoucherNo.Length > 0) && (!mblnIsMultipleSO))
                    {
                        spOrderVoucherNo.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        spOrderVoucherNo.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // An order link is kept only when it parses to a positive ID. For example,
                    // soid 0 passes the DBNull test, but IsValidSOID rejects it, so mstrSOID goes
                    // back to null and the deposit and order number are left unset.
                    if (!(MyData["soid"] is System.DBNull))
                    {
                        mstrSOID = MyData["soid"].ToString();
                        if (IsValidSOID())
                        {
                            mdecOrderDeposit = Decimal.Parse(MyData["deposit"].ToString());
                            txtOrderVoucherNo.Text = MyData["so_no"].ToString();
                            
                        }
                        else
                        {
                            mstrSOID = null;
                        }
                    }
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        if (!(MyData["customer_po_no"] is System.DBNull))
                        {
                            txtCustomerPONo.Text = MyData["customer_po_no"].ToString();
                        }
                    }
                    // When payment terms are disabled, strPaymentTerms stays null, and
                    // cboPaymentTerms is later given null as its value.
                    if (gVar.SysPara.EnabledPaymentTerms)
                    {
                        strPaymentTerms = MyData["payment_tearms_id"].ToString();
                    }

                    cboDeliveryWay.SelectedValue = MyData["delivery_way_id"].ToString();
                    if (gVar.SysPara.EnabledDeliveryStatus)
                    {
                        cboDeliveryStatus.SelectedValue = MyData["delivery_status_id"].ToString();
                    }
                    // Each stored amount is parsed and handed to gFun.Thousands with the
                    // configured decimal places. A DBNull in any of these columns fails
                    // Decimal.Parse and ends the load in the catch.
                    txtTotalQty.Text = gFun.Thousands(Decimal.Parse(MyData["total_qty"].ToString()), gVar.SysPara.QtyDP);
                    txtSubtotal.Text = gFun.Thousands(Decimal.Parse(MyData["subtotal"].ToString()), gVar.SysPara.AmountDP);
                    txtTaxRate.Text = gFun.MyRound(Decimal.Parse(MyData["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                    txtTotalTax.Text = gFun.Thousands(Decimal.Parse(MyData["tax"].ToString()), gVar.SysPara.AmountDP);
                    txtTaxedSubtotal.Text = gFun.Thousands(Decimal.Parse(MyData["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP);
                    txtShipping.Text = gFun.Thousands(Decimal.Parse(MyData["shipping"].ToString()), gVar.SysPara.AmountDP);
                    txtOtherFees.Text = gFun.Thousands(Decimal.Parse(MyData["other_fees"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalAmount.Text = gFun.Thousands(Decimal.Parse(MyData["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    txtAdjustment.Text = gFun.Thousands(Decimal.Parse(MyData["adjustment"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalAmountAfterDiscount.Text = gFun.Thousands(Decimal.Parse(MyData["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP);
                    txtDepositDeduction.Text = gFun.Thousands(Decimal.Parse(MyData["deposit_deduction"].ToString()), gVar.SysPara.AmountDP);
                    txtPaymentReceived.Text = gFun.Thousands(Decimal.Parse(MyData["actual_paid"].ToString()), gVar.SysPara.AmountDP);
                    txtSmallChange.Text = gFun.Thousands(Decimal.Parse(MyData["small_change"].ToString()), gVar.SysPara.AmountDP);
                    // payment_when_bill is the total of the receipt joined for this bill. When
                    // there is no receipt it counts as zero, so mdecPaymentWhenBill is always set.
                    if (!(MyData["payment_when_bill"] is System.DBNull))
                    {
                        strPaymentWhenBill = MyData["payment_when_bill"].ToString();
                    }
                    else
                    {
                        strPaymentWhenBill = "0";
                    }
                    mdecPaymentWhenBill = decimal.Parse(strPaymentWhenBill);
                    txtThisPayment.Text = gFun.Thousands(mdecPaymentWhenBill, gVar.SysPara.AmountDP);
                    if (!(MyData["payment_mode_id_new"] is System.DBNull))
                    {
                        cboPaymentMode.SelectedValue = MyData["payment_mode_id_new"].ToString();
                    }
                    
                    // amount_received comes from the bill row itself, separate from the single
                    // joined receipt shown as this payment.
                    mdecTotalAmountReceived = Decimal.Parse(MyData["amount_received"].ToString());
                    
                    txtTotalPaid.Text = gFun.Thousands(mdecTotalAmountReceived, gVar.SysPara.AmountDP);

                    // The delivery date and route are read only when picking is enabled.
                    // strRouteID is applied to cboRoute after the reader closes, under the same
                    // flag.
                    if (gVar.SysPara.EnabledPicking)
                    {
                        if (!(MyData["delivery_date"] is System.DBNull))
                        {
                            dateDelivery.SelectedDate = Convert.ToDateTime(MyData["delivery_date"]);
                        }
                        strRouteID = MyData["route_id"].ToString();
                    }
                    // The sales bill message ID is passed here, just as it is in LoadSBBySO.
                    CurrencyClass.SetCurrencyOfDocByDr(gConst.MSG_ID_SB, MyData, moCSCurreny);

                    //自定义字段
                    if (gVar.SysPara.EnabledSbCustomFileds)
                    {
                        txtCustomField1.Text = MyData["custom_field1"].ToString();
                        txtCustomField2.Text = MyData["custom_field2"].ToString();
                        txtCustomField3.Text = MyData["custom_field3"].ToString();
                        txtCustomField4.Text = MyData["custom_field4"].ToString();
                        txtCustomField5.Text = MyData["custom_field5"].ToString();
                    }
                }
                // The reader is closed here, before the combo loaders and lookups below, because
                // MySql.Data allows only one open reader per connection. The finally block repeats
                // the check for the exception path.
                if (MyData != null)
                {
                    if (!MyData.IsClosed)
                    {
                        MyData.Close();
                    }
                    MyData = null;
                }

                // The customer is selected first, so that CheckIfNeedReloadCustomers can detect an
                // ID missing from the list. The address and contact lists, which depend on the
                // customer, are filled only after that.
                cboCustomer.SelectedValue = strCustomerID;
                
                CheckIfNeedReloadCustomers(strCustomerID);
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
                CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strCustomerAddressID);
                cboCustomerAddr.SelectedValue = strCustomerAddressID;
                CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                cboCustomerContact.SelectedValue = strCustomerContactID;
                cboPaymentTerms.SelectedValue = strPaymentTerms;
                
                sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strCustomerContactID);

                if (gVar.SysPara.EnabledPicking)
                {
                    cboRoute.SelectedValue = strRouteID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyData != null)
                {
                    if (!MyData.IsClosed)
                    {
                        MyData.Close();
                    }
                    MyData = null;
                }
            }
        }

        /// <summary>
        /// If assigning the customer left SelectedValue null, the ID is not among the loaded items.
        /// The customer list is then flagged and reloaded, and the ID assigned again. A null
        /// strCustomerID, for example when no row was read, also triggers the reload.
        /// </summary>
        private void CheckIfNeedReloadCustomers(string strCustomerID)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    sysFun.SetFlagOfCustomer(true);
                    LoadCustomers(false,true);
                    cboCustomer.SelectedValue = strCustomerID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prefills a new bill from the sales order strSOID: header fields, outstanding quantity,
        /// totals, the deposit, and custom fields matched by name. Shipping and other fees are held
        /// back in locals until fees already billed have been subtracted.
        /// </summary>
        private void LoadSBBySO(string strSOID, bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strCustomerID = null;
            string strAddressID = null;
            string strContactID = null;
            string strPaymentTerms = null;

            MySqlDataReader MyData = null;
            decimal decShipping=0;
            decimal decOtherFees=0;
            try
            {
                strSQL = "select so.* ,so.ex_rate as ex_rate_new";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }
                strSQL += " from so ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += " left join currency on currency.row_id=so.currency_id ";
                }
                strSQL += " where soid=@soid";
                MySqlCommand cmd = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@soid", strSOID);
                MyData = cmd.ExecuteReader();
                if (MyData.Read())
                {
                    mintIsTaxInclusive = int.Parse(MyData["is_tax_inclusive"].ToString());

                    txtOrderVoucherNo.Text = MyData["voucher_no"].ToString();
                    strCustomerID = MyData["customer_id"].ToString();
                    strAddressID = MyData["customer_address_id"].ToString();
                    strContactID = MyData["customer_contact_id"].ToString();
                    strPaymentTerms = MyData["payment_tearms_id"].ToString();
                    txtCustomerPONo.Text = MyData["customer_po_no"].ToString();
                    cboSales.SelectedValue = MyData["sales_id"].ToString();
                   
                    cboDeliveryWay.SelectedValue = MyData["delivery_way_id"].ToString();

                    txtDesc.Text = MyData["description"].ToString();
                    // The quantity shown is what is still to ship. For example, 10 ordered minus 4
                    // shipped gives 6.
                    txtTotalQty.Text = gFun.Thousands(Decimal.Parse(MyData["total_order_qty"].ToString()) - Decimal.Parse(MyData["total_shiped_qty"].ToString()), gVar.SysPara.AmountDP);
                    txtSubtotal.Text = gFun.Thousands(Decimal.Parse(MyData["subtotal"].ToString()), gVar.SysPara.AmountDP);
                    txtTaxRate.Text = gFun.MyRound(Decimal.Parse(MyData["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                    txtTotalTax.Text = gFun.Thousands(Decimal.Parse(MyData["tax"].ToString()), gVar.SysPara.AmountDP);
                    txtTaxedSubtotal.Text = gFun.Thousands(Decimal.Parse(MyData["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP);

                    // Shipping and other fees are kept as rounded numbers, not written to the text
                    // boxes yet, because MultipleSshipments may reduce them after the reader is
                    // closed.
                    decShipping = gFun.MyRound(Decimal.Parse(MyData["shipping"].ToString()), gVar.SysPara.AmountDP);
                    decOtherFees = gFun.MyRound(Decimal.Parse(MyData["other_fees"].ToString()), gVar.SysPara.AmountDP);

                    txtTotalAmount.Text = gFun.Thousands(Decimal.Parse(MyData["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    txtAdjustment.Text = gFun.Thousands(Decimal.Parse(MyData["adjustment"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalAmountAfterDiscount.Text = gFun.Thousands(Decimal.Parse(MyData["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP);

                    // The whole order deposit is offered as the deduction on this bill, and is
                    // kept in mdecOrderDeposit as well.
                    mdecOrderDeposit = Decimal.Parse(MyData["deposit"].ToString());
                    txtDepositDeduction.Text = gFun.Thousands(Decimal.Parse(MyData["deposit"].ToString()), gVar.SysPara.AmountDP);
                    //自定义字段
                    if (gVar.SysPara.EnabledSoCustomFileds && gVar.SysPara.EnabledSbCustomFileds)
                    {
                        for (int i = 1; i <= 5; i++)
                        {
                            bool blnIfEnabled = false;
                            string strFiledName;
                            string strFiledValue;
                            switch (i)
                            {
                                case 1:
                                    blnIfEnabled = gVar.SysPara.EnabledSoCustomFiled1;
                                    strFiledName = gVar.SysPara.SoCustomFiledName1;
                                    strFiledValue=MyData["custom_field1"].ToString();
                                    break;
                                case 2:
                                    blnIfEnabled = gVar.SysPara.EnabledSoCustomFiled2;
                                    strFiledName = gVar.SysPara.SoCustomFiledName2;
                                    strFiledValue = MyData["custom_field2"].ToString();
                                    break;
                                case 3:
                                    blnIfEnabled = gVar.SysPara.EnabledSoCustomFiled3;
                                    strFiledName = gVar.SysPara.SoCustomFiledName3;
                                    strFiledValue = MyData["custom_field3"].ToString();
                                    break;
                                case 4:
                                    blnIfEnabled = gVar.SysPara.EnabledSoCustomFiled4;
                                    strFiledName = gVar.SysPara.SoCustomFiledName4;
                                    strFiledValue = MyData["custom_field4"].ToString();
                                    break;
                                case 5:
                                    blnIfEnabled = gVar.SysPara.EnabledSoCustomFiled5;
                                    strFiledName = gVar.SysPara.SoCustomFiledName5;
                                    strFiledValue = MyData["custom_field5"].ToString();
                                    break;
                                // i only runs from 1 to 5, so this branch is never taken. It gives
                                // the switch an exit, so the compiler sees strFiledName and
                                // strFiledValue as definitely assigned after it.
                                default:
                                    return;

                            }
                            //“so比sb多一个字段，引用sort--以so中为准”=MSG_ID_SB
                            if (blnIfEnabled)
                            {
                                TextBox txtTemp = sysFun.FoundMatchTextBoxCustomFiled(strFiledName, gConst.MSG_ID_SB, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                                // A null result means no bill text box matches that field name, so
                                // the value is dropped.
                                if (txtTemp != null)
                                {
                                    txtTemp.Text = strFiledValue;
                                }
                            }
                        }
                    }
                    CurrencyClass.SetCurrencyOfDocByDr(gConst.MSG_ID_SB, MyData, moCSCurreny);
                }
                if (MyData != null)
                {
                    if (!MyData.IsClosed)
                    {
                        MyData.Close();
                    }
                    MyData = null;
                }

                cboCustomer.SelectedValue = strCustomerID;
                CheckIfNeedReloadCustomers(strCustomerID);
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
                // The address and contact combos are loaded only when empty, so an already filled
                // list is kept and only its selection is changed.
                if (cboCustomerAddr.Items.Count <= 0)
                {
                    CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strAddressID);
                }
                else
                {
                    cboCustomerAddr.SelectedValue = strAddressID;
                }

                if (cboCustomerContact.Items.Count <= 0)
                {
                    CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                }
                cboCustomerContact.SelectedValue = strContactID;
                sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strContactID);
                cboPaymentTerms.SelectedValue = strPaymentTerms;
                // The extra query runs only if there is something to reduce. With both fees at
                // zero, the subtraction would be clamped back to zero anyway.
                if ((decShipping != 0) || (decOtherFees != 0))
                {
                    MultipleSshipments(strSOID, ref decShipping, ref decOtherFees);
                }
                txtShipping.Text = gFun.Thousands(decShipping, gVar.SysPara.AmountDP);
                txtOtherFees.Text = gFun.Thousands(decOtherFees, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyData != null)
                {
                    if (!MyData.IsClosed)
                    {
                        MyData.Close();
                    }
                    MyData = null;
                }
            }
        }

        /// <summary>
        /// Takes away from the order's shipping and other fees what existing bills for that order
        /// and owner have already charged, and clamps each result at zero. For example, order
        /// shipping 50 with bills totalling 30 leaves 20, while bills totalling 60 give -10, which
        /// becomes 0.
        /// </summary>
        private void MultipleSshipments(string strSOID, ref decimal decShipping, ref decimal decOtherFees)
        {
            MySqlDataReader MyData = null;
            decimal decTotalShipping = 0;
            decimal decTotalOtherFees = 0;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select sum(shipping) as total_shipping,sum(other_fees) as total_other_fees from sb where owner_id=@owner_id and soid=@soid", MyClass.MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@soid", strSOID);
                MyData = cmd.ExecuteReader();
                // SUM over no matching bills returns NULL, which the DBNull checks turn into a
                // total of zero, so the order's fees pass through unchanged.
                if (MyData.Read())
                {
                    if (!(MyData["total_shipping"] is System.DBNull))
                    {
                        decTotalShipping = gFun.MyRound(Decimal.Parse(MyData["total_shipping"].ToString()), gVar.SysPara.AmountDP);
                    }
                    if (!(MyData["total_other_fees"] is System.DBNull))
                    {
                        decTotalOtherFees = gFun.MyRound(Decimal.Parse(MyData["total_other_fees"].ToString()), gVar.SysPara.AmountDP);
                    }
                }
                // If the query throws before this point, the catch leaves both ref values as the
                // caller passed them.
                decShipping = decShipping - decTotalShipping;
                if (decShipping < 0)
                {
                    decShipping = 0;
                }
                decOtherFees = decOtherFees - decTotalOtherFees;
                if (decOtherFees < 0)
                {
                    decOtherFees = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyData != null)
                {
                    if (!MyData.IsClosed)
                    {
                        MyData.Close();
                    }
                    MyData = null;
                }
            }
        }


        //***************************************************************
        public int GetTotalSelectedGoods()
        {
            // The count of selected goods rows is worked out by sysFun.GetTotalRows over
            // mcolGoodsChose.
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Counts only the chosen rows that have a goods ID and a non-empty SONo, that is, rows
        /// that came from an order. If an exception occurs, the message is shown and the count
        /// reached so far is returned.
        /// </summary>
        public int GetTotalSelectedGoodsForSO()
        {
            int intTotal = 0;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if ((mcolGoodsChose[i].GoodsID != null) && (mcolGoodsChose[i].SONo != null)&&(mcolGoodsChose[i].SONo.Length>0))
                    {
                        intTotal++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intTotal;
        }

        /// <summary>
        /// Returns true, after showing the language text 11371, when a valid order is linked and
        /// intCurGoodsID is not among the order's goods in mcolGoodsSO. With no valid order, any
        /// item is allowed. A GoodsID that int.Parse cannot read is caught, shown, and returns
        /// false.
        /// </summary>
        bool ProhibitNonOrderItems(int intCurGoodsID)
        {
            bool blnProhibit = false;
            bool blnFoundItem = false;
            try
            {
                if (!IsValidSOID())
                {
                    return false;
                }
                for (int i = 0; i < mcolGoodsSO.Count; i++)
                {
                    if (int.Parse(mcolGoodsSO[i].GoodsID) == intCurGoodsID)
                    {
                        blnFoundItem = true;
                        break;
                    }
                }
                if (!blnFoundItem)
                {
                    blnProhibit = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("11371"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnProhibit;
        }


        bool IsValidSOID()
        {
            // The null and length tests short-circuit, so int.Parse never sees null or an empty
            // string. For example, "12" gives true and "0" gives false, while a non-numeric value
            // throws to the caller.
            if ((mstrSOID != null) && (mstrSOID.Length > 0) && (int.Parse(mstrSOID) > 0))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Makes an independent copy of an order goods row by writing it through
        /// DataContractSerializer and reading it back, so edits to the copy do not touch the source
        /// object. On failure it shows the message and returns null.
        /// </summary>
        private GoodsChoseClass CopyGoodFromSO(GoodsChoseClass oGoodsSrc)
        {
            GoodsChoseClass oGoodsTgt = null;
            try
            {
                MemoryStream ms = new System.IO.MemoryStream();
                DataContractSerializer serializer = new DataContractSerializer(typeof(GoodsChoseClass));
                serializer.WriteObject(ms, oGoodsSrc);
                // Writing leaves the stream at its end, so the position is reset, or ReadObject
                // would find nothing to read.
                ms.Position = 0;
                oGoodsTgt = (GoodsChoseClass)serializer.ReadObject(ms);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return oGoodsTgt;
        }
    }
}
