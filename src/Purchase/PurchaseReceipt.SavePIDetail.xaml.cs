/*
 * Saves and supports a purchase receipt or purchase return card in a WPF control. The chosen goods
 * rows become batched stock_io inserts and updates inside a transaction supplied by the caller,
 * and the freight total is recorded as a money_io row. mcolGoodsChose is the shared row state that
 * saving, change fingerprinting and printing all read. mblnIsReturn flips the signs of quantities
 * and payments, and mintOPType decides between the add and update paths. Printing saves first when
 * needed, then hands the rows to ExcelHelper.PrintDoc, while the remaining handlers react to
 * keyword entry and to edits of the payment and quantity boxes.
 */
using seltalor.MyClass;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

using System.Windows.Xps;
using System.Printing;


namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Writes the detail rows for receipt strPIID and returns 1 on success or -1 on any
        /// failure. A validation failure shows a message first, and an exception is caught and
        /// shown. All statements run on trans, so rows already deleted, inserted or updated before
        /// a failure remain in that transaction for the caller to commit or roll back.
        /// </summary>
        private int SavePIDetail(MySql.Data.MySqlClient.MySqlTransaction trans, string strCSID, string strPIID, string strVoucherNo, string strVoucherDate, int intCurrencyID, string strExRate, string strExpressCompanyID, string strPaymentModeIDShipping, int intCurrencyIDShipping, string strExRateShipping)
        {
            // Holds the latest ExecuteSQL result until the end, where it is overwritten with 1
            // once every batch has run.
            int intRefreshID = -1;
            try
            {
                int i;
                int intVoucherTypeID;
                // Returns and receipts go to the same stock_io table, told apart by this voucher
                // type ID, which is written into every inserted row.
                if (mblnIsReturn)
                {
                    intVoucherTypeID = INDEX_TAX;
                }
                else
                {
                    intVoucherTypeID = INDEX_TAX_RATE;
                }

                //Check POID
                bool blnExistedPOID = IsValidPOID();

                // Only modify mode deletes existing rows. Each removed grid row that carries a
                // DetailID adds its row_id to a comma list, and removed rows without a DetailID
                // are skipped. Example: removed rows with IDs 12 and 15 plus one row without an ID
                // give "delete from stock_io where row_id in (12,15)".
                if (mintOPType == OPERATION_TYPE_MODIFY)
                {
                    //Find the removed rows to remove them
                    string strIDRemove = "";
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID != null)
                        {
                            if (strIDRemove.Length > 0)
                            {
                                strIDRemove += ",";
                            }
                            strIDRemove += mcolGoodsRemove[i].DetailID;
                        }
                    }

                    if (strIDRemove.Length > 0)
                    {
                        intRefreshID = MysqlClass.ExecuteSQL("delete from stock_io where row_id in (" + strIDRemove + ")", trans, false);
                        // A -1 from the delete aborts before any insert or update is built.
                        if (intRefreshID == -1)
                        {
                            return intRefreshID;
                        }
                    }
                }

                // The column list is built once and reused as the head of each insert batch. The
                // values tuple built later appends the optional shipping block in the same
                // position, and the two must stay in step or values land in the wrong columns.
                string strRecordSQL = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,unit_price,discount_rate,price_after_discount,amount,remark,batch_id,tax_rate,taxed_price,taxed_disc_price,taxed_amount,tax,currency_id,ex_rate";
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strRecordSQL += ",shipping_company_id,tracking_no,unit_price_freight,amount_freight,paid_freight,sa_id_freight,currency_id_shipping,ex_rate_shipping";
                }
                strRecordSQL += ",poid,row_id_of_po_detail,is_updated_poid,sort_id";
                strRecordSQL += ") VALUES";


                // Separate counters track the rows waiting in the current insert batch and the
                // current update batch, so each batch can be sent when it reaches
                // gConst.MAX_NUMBER_OF_SQL.
                int intDetailToSaveCount = 0;
                int intDetailToUpdateCount = 0;

                // Accumulates the multi-row insert statement. It stays empty until the first new
                // row, which seeds it with strRecordSQL.
                string strVoucherIDToSaveDetail = "";
                // Accumulates update statements joined by semicolons, which are sent together in
                // one ExecuteSQL call.
                string strUpdateDetailSQLList = "";


                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Rows without a GoodsID are skipped entirely: they are not validated,
                    // inserted or updated.
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        bool blnIsAddDetailOperation = false;

                        // New and quick receipts insert every row. In modify mode only rows
                        // flagged IsNewAdded are inserted, and the rest are updated by their
                        // DetailID. Any other operation type leaves the flag false, so its rows
                        // take the update path.
                        if (mintOPType == OPERATION_TYPE_ADD_NEW || mintOPType == OPERATION_TYPE_QUICK)
                        {
                            blnIsAddDetailOperation = true;
                        }
                        else if (mintOPType == OPERATION_TYPE_MODIFY)
                        {
                            if (mcolGoodsChose[i].IsNewAdded)
                            {
                                blnIsAddDetailOperation = true;
                            }
                            else
                            {
                                blnIsAddDetailOperation = false;
                            }
                        }

                        //check field is NOT NULL

                        if (mcolGoodsChose[i].TaxedPrice == null || mcolGoodsChose[i].TaxedPrice.Trim().Length <= 0)
                        {
                            // Validation stops at the first bad row and returns -1. With more rows
                            // than gConst.MAX_NUMBER_OF_SQL, earlier batches may already have run
                            // on trans by this point.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30343"));
                            return -1;
                        }

                        if (mcolGoodsChose[i].TaxedAmount == null || mcolGoodsChose[i].TaxedAmount.Trim().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30344"));
                            return -1;
                        }



                        // QTY must be present and decimal because it is parsed with decimal.Parse
                        // further down; the message appends the row number so the user can find
                        // the offending row.
                        if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }

                        if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }


                        // WarehouseID is placed unquoted into both the insert tuple and the
                        // update, so an empty value is rejected here before any SQL is built for
                        // the row.
                        if (mcolGoodsChose[i].WarehouseID == null || mcolGoodsChose[i].WarehouseID.Trim().Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30346"));
                            return -1;
                        }

                        //create or query batch based on batch No.
                        string strBatchNo;
                        string strBatchID;

                        // Rows with no batch number are stored with batch_id -1. Otherwise
                        // sysFun.InsertAndGetBatchID supplies the ID for this goods and batch
                        // number, and a null result aborts the save with -1 and no message from
                        // this method.
                        if (mcolGoodsChose[i].BatchNo == null || mcolGoodsChose[i].BatchNo.Length <= 0)
                        {
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[i].BatchNo;
                            strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, true, gFun.FormatDate(mcolGoodsChose[i].ExpirationDate), mcolGoodsChose[i].DisplayedExpirationDate);
                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }


                        //Determin Shipping
                        string strUnitPriceFreight;
                        string strAmountFreight;
                        string strTrackingNo;
                        string strPaidFreight;
                        // Empty freight fields default to 0, and non-empty ones are normalised
                        // with gFun.StandardSQLNumber. With shipping disabled the freight columns
                        // are left out of both insert and update, so the fixed values in the else
                        // branch only keep the variables assigned.
                        if (gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            strUnitPriceFreight = mcolGoodsChose[i].UnitPriceFreight;
                            if (strUnitPriceFreight == null || strUnitPriceFreight.Length <= 0)
                            {
                                strUnitPriceFreight = "0";
                            }
                            else
                            {
                                strUnitPriceFreight = gFun.StandardSQLNumber(strUnitPriceFreight);
                            }

                            strAmountFreight = mcolGoodsChose[i].AmountFreight;
                            if (strAmountFreight == null || strAmountFreight.Length <= 0)
                            {
                                strAmountFreight = "0";
                            }
                            else
                            {
                                strAmountFreight = gFun.StandardSQLNumber(strAmountFreight);
                            }


                            strTrackingNo = mcolGoodsChose[i].TrackingNo;
                            if (strTrackingNo == null || strTrackingNo.Length <= 0)
                            {
                                strTrackingNo = "";
                            }

                            strPaidFreight = mcolGoodsChose[i].PaidFreight;
                            if (strPaidFreight == null || strPaidFreight.Length <= 0)
                            {
                                strPaidFreight = "0";
                            }
                            else
                            {
                                strPaidFreight = gFun.StandardSQLNumber(strPaidFreight);
                            }
                        }
                        else
                        {
                            strUnitPriceFreight = "0";
                            strAmountFreight = "0";
                            strTrackingNo = "";
                            strPaidFreight = "0";
                        }



                        decimal decQty = decimal.Parse(mcolGoodsChose[i].QTY);

                        // The stored sign comes from the card type, not from what was typed: a
                        // return forces the quantity negative and a receipt forces it positive.
                        // Example: typing 5 on a return stores -5, and typing -3 on a receipt
                        // stores 3.
                        if (mblnIsReturn)
                        {
                            decQty = ((-1) * Math.Abs(decQty));
                        }
                        else
                        {
                            decQty = Math.Abs(decQty);
                        }

                        string strQty;
                        string strQtySmall;
                        string strIsSmallUnit;
                        // qty_small_unit holds the quantity in the small unit. A row already in
                        // small units is copied, and any other row is multiplied by
                        // UnitConversionRate. Example: 2 in a unit with rate 12 gives qty 2 and
                        // qty_small_unit 24; on a return both become negative, -2 and -24.
                        decimal decQtySmallUnit;


                        //Determin use small unit or not
                        if (mcolGoodsChose[i].UsingSmallUnit)
                        {
                            //Using small unit
                            strIsSmallUnit = "1";
                            decQtySmallUnit = decQty;
                        }
                        else
                        {
                            strIsSmallUnit = "0";
                            decQtySmallUnit = (decQty * mcolGoodsChose[i].UnitConversionRate);
                        }


                        // Both quantities are normalised by gFun.StandardSQLNumber before being
                        // placed unquoted in the SQL text.
                        strQty = gFun.StandardSQLNumber(decQty.ToString());
                        strQtySmall = gFun.StandardSQLNumber(decQtySmallUnit.ToString());


                        //if Disable Tax, copy unit_amount to taxed_amount and tax=0

                        if (gVar.SysPara.EnabledPurchaseTax == false)
                        {
                            // With purchase tax off, the row objects themselves are rewritten so
                            // the taxed fields mirror the untaxed ones: rate 0, taxed price equal
                            // to unit price, taxed amount equal to amount, and tax 0. These
                            // changes stay on the in-memory rows after the save.
                            mcolGoodsChose[i].TaxRate = "0";
                            mcolGoodsChose[i].TaxedPrice = mcolGoodsChose[i].UnitPrice;
                            mcolGoodsChose[i].TaxedAmount = mcolGoodsChose[i].Amount;
                            mcolGoodsChose[i].Tax = "0";
                        }


                        // discount_rate is written as 100, and price_after_discount and
                        // taxed_disc_price reuse the undiscounted prices, so no separate
                        // discounted price is stored from this card.
                        string strUnitPrice = gFun.StandardSQLNumber(mcolGoodsChose[i].UnitPrice);
                        string strAmount = gFun.StandardSQLNumber(mcolGoodsChose[i].Amount);


                        string strPOID;
                        string strRowIDOfPODetail;

                        // A row is linked to the purchase order only when the card has a valid
                        // POID and the row has a positive RowIDOfPODetail; otherwise poid and
                        // row_id_of_po_detail are both -1. Example: mstrPOID "40" with row 7 gives
                        // 40 and 7, while row 0 gives -1 and -1. A null RowIDOfPODetail becomes
                        // -1, but a non-numeric one makes int.Parse throw, which ends in the catch
                        // and returns -1.
                        if (blnExistedPOID)
                        {
                            strRowIDOfPODetail = mcolGoodsChose[i].RowIDOfPODetail;
                            if (strRowIDOfPODetail == null)
                            {
                                strRowIDOfPODetail = "-1";
                            }

                            if (int.Parse(strRowIDOfPODetail) > 0)
                            {
                                strPOID = mstrPOID;
                            }
                            else
                            {
                                strPOID = "-1";
                            }
                        }
                        else
                        {
                            strPOID = "-1";
                            strRowIDOfPODetail = "-1";
                        }





                        if (blnIsAddDetailOperation)
                        {
                            intDetailToSaveCount++;
                            // The first new row of a batch seeds the statement with the insert
                            // head. Later rows add a comma before their tuple, giving INSERT ...
                            // VALUES (...),(...).
                            if (strVoucherIDToSaveDetail.Length <= 0)
                            {
                                strVoucherIDToSaveDetail = strRecordSQL;
                            }
                            else
                            {
                                strVoucherIDToSaveDetail += ",";
                            }

                            // The tuple follows the order of strRecordSQL: owner, voucher type,
                            // receipt ID, date, warehouse, goods, unit, both quantities, unit
                            // flag, price, fixed discount 100, price after discount, amount,
                            // remark and batch, then the tax fields and currency.
                            strVoucherIDToSaveDetail += "(" + gVar.gstrOwnerID + "," + intVoucherTypeID + "," + strPIID + "," + gFun.SngQuote(strVoucherDate) + "," + mcolGoodsChose[i].WarehouseID + "," + mcolGoodsChose[i].GoodsID + "," + mcolGoodsChose[i].UnitID + "," + strQty + "," + strQtySmall + "," + strIsSmallUnit + "," + strUnitPrice + ",100," + strUnitPrice + "," + strAmount + "," + gFun.SngQuote(mcolGoodsChose[i].Remark) + "," + strBatchID +
                                "," + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxRate) + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxedPrice) + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxedPrice) + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxedAmount) + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].Tax) + "," + intCurrencyID.ToString() + "," + strExRate;


                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                strVoucherIDToSaveDetail += "," + strExpressCompanyID + "," + gFun.SngQuote(strTrackingNo) + "," + strUnitPriceFreight + "," + strAmountFreight + "," + strPaidFreight + "," + strPaymentModeIDShipping + "," + intCurrencyIDShipping.ToString() + "," + strExRateShipping;
                            }

                            // The tail fills poid, row_id_of_po_detail, is_updated_poid (always 1
                            // here) and sort_id, which takes the grid row number.
                            strVoucherIDToSaveDetail += "," + strPOID + "," + strRowIDOfPODetail + ",1," + mcolGoodsChose[i].RowNo;

                            strVoucherIDToSaveDetail += ")";

                            // A batch that reaches gConst.MAX_NUMBER_OF_SQL rows is sent at once,
                            // and here its result must equal the number of rows in the batch or -1
                            // is returned. The counter and text are then reset, so the next new
                            // row seeds a fresh insert statement.
                            if (intDetailToSaveCount >= gConst.MAX_NUMBER_OF_SQL)
                            {
                                intRefreshID = MysqlClass.ExecuteSQL(strVoucherIDToSaveDetail, trans, false);
                                if (intRefreshID != intDetailToSaveCount)
                                {
                                    return -1;
                                }
                                intDetailToSaveCount = 0;
                                strVoucherIDToSaveDetail = "";
                            }

                        }
                        else
                        {
                            // Existing rows are updated by row_id = DetailID. The update leaves
                            // owner_id, voucher_type_id, voucher_id and discount_rate as already
                            // stored.
                            intDetailToUpdateCount++;

                            if (strUpdateDetailSQLList.Length > 0)
                            {
                                strUpdateDetailSQLList += ";";
                            }

                            strUpdateDetailSQLList += "update stock_io set voucher_date=" + gFun.SngQuote(strVoucherDate) + ",warehouse_id=" + mcolGoodsChose[i].WarehouseID + ",goods_id=" + mcolGoodsChose[i].GoodsID + ",unit_id=" + mcolGoodsChose[i].UnitID + ",qty=" + strQty + ",qty_small_unit=" + strQtySmall + ",is_small_unit=" + strIsSmallUnit + ",unit_price=" + strUnitPrice + ",price_after_discount=" + strUnitPrice + ",amount=" + strAmount + ",remark=" + gFun.SngQuote(mcolGoodsChose[i].Remark) + ",batch_id=" + strBatchID + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + ",is_updated_poid=1,poid=" + strPOID + ",row_id_of_po_detail=" + strRowIDOfPODetail;

                            // Freight columns are set only when shipping is enabled, matching the
                            // optional block in the insert.
                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                strUpdateDetailSQLList += ",unit_price_freight=" + gFun.StandardSQLNumber(strUnitPriceFreight) + ",amount_freight=" + gFun.StandardSQLNumber(strAmountFreight) + ",paid_freight=" + gFun.StandardSQLNumber(strPaidFreight) + ",sa_id_freight=" + strPaymentModeIDShipping + ",shipping_company_id=" + strExpressCompanyID + ",tracking_no=" + gFun.SngQuote(strTrackingNo) + ",currency_id_shipping=" + intCurrencyIDShipping.ToString() + ",ex_rate_shipping=" + strExRateShipping;
                            }

                            strUpdateDetailSQLList += ",tax_rate=" + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxRate) + ",taxed_price=" + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxedPrice) + ",taxed_disc_price=" + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxedPrice) + ",taxed_amount=" + gFun.StandardSQLNumber(mcolGoodsChose[i].TaxedAmount) + ",tax=" + gFun.StandardSQLNumber(mcolGoodsChose[i].Tax) + ",sort_id=" + mcolGoodsChose[i].RowNo;

                            // Each update is closed with its own WHERE clause before the next one
                            // is joined with a semicolon.
                            strUpdateDetailSQLList += " where row_id =" + mcolGoodsChose[i].DetailID;





                            // Update batches are sent at the same size limit, but only a negative
                            // result is treated as failure here.
                            if (intDetailToUpdateCount >= gConst.MAX_NUMBER_OF_SQL)
                            {
                                intRefreshID = MysqlClass.ExecuteSQL(strUpdateDetailSQLList, trans, false);
                                if (intRefreshID < 0)
                                {
                                    return -1;
                                }
                                intDetailToUpdateCount = 0;
                                strUpdateDetailSQLList = "";
                            }
                        }




                    }
                }


                // Whatever remains after the loop is sent, inserts before updates; for these final
                // batches only a negative result counts as failure.
                if (strVoucherIDToSaveDetail.Length > 0)
                {
                    intRefreshID = MysqlClass.ExecuteSQL(strVoucherIDToSaveDetail, trans, false);
                    if (intRefreshID < 0)
                    {
                        return -1;
                    }
                }

                if (strUpdateDetailSQLList.Length > 0)
                {
                    intRefreshID = MysqlClass.ExecuteSQL(strUpdateDetailSQLList, trans, false);
                    if (intRefreshID < 0)
                    {
                        return -1;
                    }
                }

                // Reaching this point means every batch ran, so success is reported as 1 rather
                // than the last affected row count.
                intRefreshID = 1;

            }
            catch (Exception ex)
            {
                // Exceptions, including a failed decimal.Parse or int.Parse above, are shown and
                // reported as -1.
                intRefreshID = -1;
                MessageBox.Show(ex.Message);
            }

            return intRefreshID;
        }

        /// <summary>
        /// Joins the non-empty tracking numbers of each row that has goods into one comma list, in
        /// grid order. Example: rows with "A1", an empty value and "B2" give "A1,B2". On an
        /// exception it shows the message and returns whatever was collected so far.
        /// </summary>
        private string GetAllTrackingNo()
        {
            int i;
            string strAllTrackingNo = "";
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].TrackingNo != null && mcolGoodsChose[i].TrackingNo.Length > 0)
                    {
                        if (strAllTrackingNo.Length > 0)
                        {
                            strAllTrackingNo += ",";
                        }
                        strAllTrackingNo += mcolGoodsChose[i].TrackingNo;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strAllTrackingNo;
        }

        /// <summary>
        /// Writes the freight total for receipt strPIID as one money_io row keyed by owner,
        /// INDEX_PAID_FREIGHT and the receipt ID. With shipping disabled it returns 1 without
        /// touching the database. Otherwise it returns the ExecuteSQL result, or -1 if an exception
        /// is caught.
        /// </summary>
        private int SaveMoneyIOShipping(string strPIID, string strDate, int intCurrencyID, string strExRate)
        {
            int intRefreshID = -1;

            try
            {
                if (gVar.SysPara.EnabledShippingInPurchasing == false)
                {
                    return 1;
                }

                // The freight record's counterparty (customer_supplier_id) is the selected express
                // company.
                string strCSID = cboExpressCompany.SelectedValue.ToString();

                decimal decAmount = decimal.Parse(txtTotalShipping.Text);
                decimal decPaid = decimal.Parse(txtTotalPaidShipping.Text);
                // The amount due is total freight minus freight paid. Example: 100 and 30 give
                // due_added 70, and a payment above the total gives a negative due.
                decimal decDue = decAmount - decPaid;

                string strAmount = gFun.StandardSQLNumber(decAmount.ToString());
                string strPaid = gFun.StandardSQLNumber(decPaid.ToString());
                string strDue = gFun.StandardSQLNumber(decDue.ToString());

                string strPaymentMode;
                string strRemark;

                // With no payment mode selected, settlement_account_id is written as -1.
                if (cboPaymentModeShipping.SelectedValue != null)
                {
                    strPaymentMode = cboPaymentModeShipping.SelectedValue.ToString();
                }
                else
                {
                    strPaymentMode = "-1";
                }



                // The remark stores the comma list of tracking numbers built by GetAllTrackingNo.
                strRemark = GetAllTrackingNo();

                string strSQL;

                bool blnIsAdd;

                // A brand-new receipt always inserts. Every other operation type, quick included,
                // first checks whether a freight row already exists for this receipt and updates
                // it if so.
                if (mintOPType == OPERATION_TYPE_ADD_NEW)
                {
                    blnIsAdd = true;
                }
                else
                {
                    strSQL = "select row_id from  money_io  where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + INDEX_PAID_FREIGHT.ToString() + " and voucher_id=" + strPIID;
                    blnIsAdd = !MysqlClass.ExistedData(strSQL, false);
                }



                if (blnIsAdd)
                {
                    strSQL = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,remark,currency_id,ex_rate)  values(" + gVar.gstrOwnerID + "," + strCSID + "," + INDEX_PAID_FREIGHT.ToString() + "," + strPIID + "," + gFun.SngQuote(strDate) + "," + strAmount + "," + strPaid + "," + strPaymentMode + "," + strDue + "," + gFun.SngQuote(strRemark) + "," + intCurrencyID.ToString() + "," + strExRate + ")";
                }
                else
                {
                    strSQL = "update money_io  set customer_supplier_id=" + strCSID + ",voucher_date=" + gFun.SngQuote(strDate) + ",amount=" + strAmount + ",paid=" + strPaid + ",settlement_account_id=" + strPaymentMode + ",due_added=" + strDue + ",remark=" + gFun.SngQuote(strRemark) + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + INDEX_PAID_FREIGHT.ToString() + " and voucher_id=" + strPIID;
                }

                // This statement runs with a null transaction rather than one passed in by the
                // caller.
                intRefreshID = MysqlClass.ExecuteSQL(strSQL, null, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intRefreshID;
        }

        /// <summary>
        /// On Enter, looks up the typed code and adds the goods to the cart, or opens goods
        /// selection when no code matches. Nothing happens for empty input or when
        /// IsValidCSAndExRate fails.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    string strInput = txtKeywords.Text.Trim();
                    if (strInput.Length <= 0)
                    {
                        return;
                    }


                    //valid CS
                    if (IsValidCSAndExRate() == false)
                    {
                        return;
                    }

                    //To Decode GS1 Code
                    string strInputToSearch = strInput;
                    GS1Class theGS1 = null;
                    // When GS1 DataBar expanded composite parsing is enabled and the input parses,
                    // the lookup uses the GTIN and the parsed object is passed on to AddToCart.
                    // Otherwise theGS1 stays null and the raw text is looked up.
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        theGS1 = sysFun.ParseGS1(strInputToSearch);
                        if (theGS1 != null)
                        {
                            strInputToSearch = theGS1.GTIN;          //Convert it to GTIN for method below!!!
                        }
                    }


                    string strGoodsID = sysFun.GetGoodsIDFromCode(strInputToSearch);


                    if (strGoodsID != null)
                    {
                        // A match adds a quantity of 1, scrolls to the end and clears the box for
                        // the next entry. When the selection path is taken instead, the box keeps
                        // its text.
                        AddToCart(strGoodsID, true, 1, false, gConst.OP_TYPE_ADD, false, -1, false, theGS1);

                        gFun.ScrollToEnd(scrMain);

                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strInputToSearch);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Shows the payment mode combo only while this payment is a non-zero number, picking a
        /// default account when nothing is selected yet, then refreshes the paid figures with
        /// ShowPaid.
        /// </summary>
        private void txtThisPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // TextChanged can fire while the XAML is still loading, before cboPaymentMode is
                // assigned, and the null check skips that call.
                if (cboPaymentMode != null)
                {
                    string strInput = (sender as TextBox).Text.Trim();


                    // A lone minus sign is an unfinished negative entry and is left alone, which
                    // also skips ShowPaid.
                    if (strInput.Equals("-"))
                    {
                        return;
                    }

                    if (strInput.Length > 0 && gFun.IsDecimal(strInput) && decimal.Parse(strInput) != 0)
                    {
                        cboPaymentMode.Visibility = System.Windows.Visibility.Visible;


                        //bind the settlement account
                        if (cboPaymentMode.SelectedValue == null)
                        {
                            // The default settlement account comes from the per-user ini entry for
                            // the purchase module, defaulting to -1. A negative value falls back
                            // to the item at index 1. A stored value that is not an integer makes
                            // int.Parse throw, and the message is shown.
                            int intDefaultSA = int.Parse(sysFun.ReadIniByMsgIDAndUser(MSGID_PURCHASE, MODULE_ITEM_PAYMENT_MODE, "-1"));
                            if (intDefaultSA < 0)
                            {
                                cboPaymentMode.SelectedIndex = 1;
                            }
                            else
                            {
                                cboPaymentMode.SelectedValue = intDefaultSA;
                            }
                        }
                    }
                    else
                    {
                        // Zero, empty or non-numeric input hides the combo but keeps its
                        // selection.
                        cboPaymentMode.Visibility = System.Windows.Visibility.Hidden;
                    }


                    ShowPaid(mintOPType, false, false);

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True only when mstrPOID is non-empty and parses to a positive integer: "25" is valid,
        /// while "0" or null is not. A non-numeric value throws from int.Parse to the caller.
        /// </summary>
        private bool IsValidPOID()
        {
            if (mstrPOID != null && mstrPOID.Length > 0 && int.Parse(mstrPOID) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fills this payment with the amount still owed under the current operation type. Example:
        /// total 1,000, deposit deduction 200 and earlier payments 300 give 1,000 for new, 800 for
        /// quick, 500 for modify with a purchase order and 700 for modify without one. Other
        /// operation types leave the box unchanged.
        /// </summary>
        private void btnPayInFull_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                decimal decAmount = decimal.Parse(txtTotalAmount.Text);
                decimal decPayInFull;

                if (mintOPType == OPERATION_TYPE_ADD_NEW)
                {
                    decPayInFull = decAmount;
                }
                else if (mintOPType == OPERATION_TYPE_QUICK)
                {
                    // An empty deposit box is set to "0" in the UI so it can be parsed.
                    if (txtDepositDeduction.Text.Trim().Length <= 0)
                    {
                        txtDepositDeduction.Text = "0";
                    }
                    decPayInFull = decAmount - decimal.Parse(txtDepositDeduction.Text);
                }
                else if (mintOPType == OPERATION_TYPE_MODIFY)
                {
                    // In modify mode the deposit deduction is subtracted only when the receipt is
                    // tied to a valid purchase order; both branches subtract
                    // mdecTotalPaidExceptThisPayAndDepositDeduction.
                    if (IsValidPOID())
                    {
                        //Update from PO
                        if (txtDepositDeduction.Text.Trim().Length <= 0)
                        {
                            txtDepositDeduction.Text = "0";
                        }
                        decPayInFull = decAmount - decimal.Parse(txtDepositDeduction.Text) - mdecTotalPaidExceptThisPayAndDepositDeduction;
                    }
                    else
                    {
                        //Update from Normal Purchase Order
                        decPayInFull = decAmount - mdecTotalPaidExceptThisPayAndDepositDeduction;
                    }

                }
                else
                {
                    return;
                }


                //Thousands
                txtThisPayment.Text = gFun.Thousands(decPayInFull, gVar.SysPara.AmountDP);
                // Assigning Text above also raises txtThisPayment_TextChanged before ShowPaid runs
                // here; the value is formatted by gFun.Thousands with gVar.SysPara.AmountDP.
                ShowPaid(mintOPType, false, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Builds a fingerprint of the editable card state by concatenating values and hashing the
        /// result with EncryptClass.GetMd5. It covers supplier, exchange rate, purchaser, date,
        /// totals, payment, description, shipping totals, tax mode and per-row values. NeedSave
        /// compares it with mstrOldFlagSave to detect unsaved changes. On an exception it returns
        /// null.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strData = "";


            try
            {
                if (cboSupplier.SelectedValue != null)
                {
                    strData = cboSupplier.SelectedValue.ToString();
                }

                // With multi-currency purchasing off, a constant "1" is appended instead of the
                // rate, so the fingerprint follows the rate only when multi-currency is on.
                if (gVar.SysPara.EnableMCurrencyPurchase == true)
                {
                    if (moCSCurreny != null)
                    {
                        strData += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    strData += "1";
                }


                if (cboPurchaser.SelectedValue != null)
                {
                    strData += cboPurchaser.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate != null)
                {
                    strData += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }


                strData += txtTotalQty.Text.Trim();
                strData += txtTotalAmount.Text.Trim();
                strData += txtThisPayment.Text.Trim();
                // The payment mode counts only while its combo is visible, so a hidden leftover
                // selection does not mark the card as changed.
                if (cboPaymentMode.Visibility == System.Windows.Visibility.Visible && cboPaymentMode.SelectedValue != null)
                {
                    strData += cboPaymentMode.SelectedValue.ToString();
                }

                strData += txtDesc.Text.Trim();


                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strData += txtTotalShipping.Text;
                    strData += txtTotalPaidShipping.Text;
                }



                strData += mintIsTaxInclusive.ToString();


                // Only rows with goods are included, and null fields are skipped rather than
                // written out. Row tax values and tracking numbers are not part of the
                // fingerprint.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].WarehouseID != null)
                        {
                            strData += mcolGoodsChose[i].WarehouseID;
                        }
                        if (mcolGoodsChose[i].UnitID != null)
                        {
                            strData += mcolGoodsChose[i].UnitID;
                        }
                        if (mcolGoodsChose[i].OrderQTY != null)
                        {
                            strData += mcolGoodsChose[i].OrderQTY;
                        }
                        if (mcolGoodsChose[i].QTY != null)
                        {
                            strData += mcolGoodsChose[i].QTY;
                        }
                        if (mcolGoodsChose[i].UnitPrice != null)
                        {
                            strData += mcolGoodsChose[i].UnitPrice;
                        }
                        if (mcolGoodsChose[i].Amount != null)
                        {
                            strData += mcolGoodsChose[i].Amount;
                        }
                        if (mcolGoodsChose[i].Remark != null)
                        {
                            strData += mcolGoodsChose[i].Remark;
                        }


                        if (mcolGoodsChose[i].BatchNo != null)
                        {
                            strData += mcolGoodsChose[i].BatchNo;
                        }


                    }
                }

                strFlag = EncryptClass.GetMd5(strData, 32);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }


        /// <summary>
        /// Refreshes mstrNewFlagSave and reports true when it differs from mstrOldFlagSave. If
        /// GetFlagForNeedSave returned null, Equals throws, the message is shown and false is
        /// returned.
        /// </summary>
        private bool NeedSave()
        {
            bool blnNeedSave = false;

            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();

                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeedSave = false;
                }
                else
                {
                    blnNeedSave = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnNeedSave;
        }


        /// <summary>
        /// Switches the open add tab into an edit of the receipt just saved. The tab found by the
        /// add or return menu ID is retitled with the card title, and ReceiveData reloads mstrPIID
        /// in modify mode. mstrPIID must already be set, as HandlePrint does before calling this.
        /// </summary>
        private void ChangeFromAddToEdit()
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);


                string strTitle;
                int intMenuID;

                if (mblnIsReturn)
                {
                    intMenuID = MENU_PURCHASE_RETURN_NEW;

                    strTitle = gFun.ReadTextFromLanguage("10487");  //Return Card
                }
                else
                {
                    intMenuID = MENU_PURCHASE_ADD_NEW;
                    strTitle = gFun.ReadTextFromLanguage("10484"); //Purchase Card

                }

                win.TabIsOpened(intMenuID).Header = strTitle;


                //Reload the Card to New page for browse
                ReceiveData(OPERATION_TYPE_MODIFY, mstrPIID, mblnIsReturn);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Prints or previews the card depending on intPrintType, saving first when needed. The
        /// finally block restores the buttons and the wait cursor on every path. It also opens the
        /// printer settings when no usable printer was found, or clears the form after a direct
        /// print of a new receipt.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnOpenPrinterMenu = false;

            bool blnGoodbackToAddMode = false;
            bool blnDoNotNeedSave = false;


            string strQtyForPrint = null;


            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Print stays disabled during the run while preview stays enabled; both are
                // enabled again in finally.
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;

                // Only direct printing needs a printer. The name is read from the local ini key
                // active_printer in the section named by MSGID_PURCHASE, and an empty or unknown
                // name shows a message and sets blnOpenPrinterMenu before returning.
                if (intPrintType == INDEX_PRINT)
                {
                    //Printer
                    string strPrinterName = gVar.giniLocal.ReadString("active_printer", MSGID_PURCHASE.ToString(), "");
                    if (strPrinterName.Length <= 0)
                    {
                        blnOpenPrinterMenu = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strPrinterName))
                    {
                        blnOpenPrinterMenu = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }


                // sysFun.RemoveEmptyRows is applied to mcolGoodsChose before any save or print
                // below.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                int intMenuID;

                switch (mintOPType)
                {
                    case OPERATION_TYPE_ADD_NEW:
                    case OPERATION_TYPE_QUICK:

                        //Assign the Voucher           
                        if (gVar.gUser.PiAdd == BOTTON_ACCESS_AVAILABLE || gVar.gUser.IsAdmin == BOTTON_ACCESS_AVAILABLE)
                        {
                            // A new receipt is saved before it can be printed, and only users with
                            // add rights or admin reach this save; others return silently with
                            // nothing printed. A failed save also returns without printing.
                            if (Save(sender, e, false, false, false, false) == false)
                            {
                                return;
                            }

                            // The new ID comes from GetPIIDAfterAdd, and a null result stops
                            // printing with a message.
                            mstrPIID = GetPIIDAfterAdd();


                            if (mstrPIID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30214"));
                                return;
                            }


                            // A direct print instead sets blnDoNotNeedSave, so finally calls
                            // ClearData after the document has gone to PrintDoc.
                            if (intPrintType != INDEX_PRINT)
                            {
                                //Keep browsing after preview to let user to change printer setting
                                ChangeFromAddToEdit();
                            }
                            else
                            {
                                blnDoNotNeedSave = true;
                            }
                        }
                        else
                        {
                            return;
                        }

                        // strQtyForPrint carries the voucher number text into PrintDoc in every
                        // branch.
                        strQtyForPrint = txtVoucherNo.Text;

                        break;

                    case OPERATION_TYPE_MODIFY:

                        // In modify mode, users without edit or admin rights skip the change check
                        // and print the current rows without saving.
                        if (gVar.gUser.PiEdit == BOTTON_ACCESS_AVAILABLE || gVar.gUser.IsAdmin == BOTTON_ACCESS_AVAILABLE)
                        {
                            if (NeedSave() == true)
                            {
                                // When the fingerprint shows changes, Yes saves before printing,
                                // and No prints mcolGoodsOriginal instead of the edited
                                // mcolGoodsChose.
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (Save(sender, e, false, false, false, false) == false)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    blnGoodbackToAddMode = true;
                                }
                            }
                        }


                        strQtyForPrint = txtVoucherNo.Text;

                        break;

                    default:

                        strQtyForPrint = txtVoucherNo.Text;

                        break;
                }

                // The menu ID passed to PrintDoc depends only on whether this is a return card.
                if (mblnIsReturn)
                {
                    intMenuID = MENU_PURCHASE_RETURN_NEW;
                }
                else
                {
                    intMenuID = MENU_PURCHASE_ADD_NEW;
                }


                //Print
                if (blnGoodbackToAddMode == true)
                {

                    ExcelHelper.PrintDoc(intMenuID, mcolGoodsOriginal, mstrPIID, intPrintType, moCSCurreny, strQtyForPrint, mblnIsReturn, "[qty]", moCurrencyFreight:moCurrencyFreight);
                }
                else
                {
                    ExcelHelper.PrintDoc(intMenuID, mcolGoodsChose, mstrPIID, intPrintType, moCSCurreny, strQtyForPrint, mblnIsReturn, "[qty]", moCurrencyFreight:moCurrencyFreight);
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;

                Mouse.OverrideCursor = null;


                // The printer settings button is clicked by raising its ClickEvent through the
                // dispatcher, after the cursor and buttons have been restored. blnOpenPrinterMenu
                // and blnDoNotNeedSave are set on different paths, so at most one of these
                // branches does anything.
                if (blnOpenPrinterMenu)
                {
                    btnPrint.Dispatcher.Invoke(
                        new Action(delegate
                        {
                            btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }));
                }
                else if (blnDoNotNeedSave)
                {
                    ClearData();
                }


            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // Preview takes the same save-then-print path as printing, but with INDEX_PREVIEW it
            // needs no configured printer, and a new receipt is switched to edit mode afterwards.
            HandlePrint(sender, e, INDEX_PREVIEW);
        }

        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Lets through only typed text made of digits with at most one dot, or a dot followed
            // by digits. A single "." is also blocked when the box already holds a dot. Examples:
            // "7" passes, "a" and "-" are blocked, and "." typed into "1.5" is blocked. Only the
            // typed fragment is checked, not the text that results.
            Regex r = new Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$"); //regex that matches allowed text
            if (r.IsMatch(e.Text))
            {
                if ((e.Text != ".") || !((TextBox)sender).Text.Contains(e.Text))
                {
                    e.Handled = false;
                    return;
                }
            }
            e.Handled = true;

        }

        /// <summary>
        /// Clears mblnFocusQty. On a return card it makes a positive quantity negative and reruns
        /// the row calculation, then formats the box with QtyDP and updates the totals. Empty input
        /// or a lone minus returns early, skipping the formatting and UpdateTotal.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusQty = false;
                if (mblnIsReturn)
                {
                    string strInput = (sender as TextBox).Text.Trim();


                    if (strInput.Length <= 0)
                    {
                        return;
                    }

                    if (strInput.Equals("-"))
                    {
                        return;
                    }

                    // A minus anywhere in the text leaves it unchanged. Otherwise a minus is
                    // prefixed, so "3" becomes "-3", and DispalyedPriceClass.txtQty_TextChanged is
                    // called again with the updated box and mcolGoodsChose.
                    if (strInput.Contains("-") == false)
                    {
                        strInput = "-" + strInput;
                        (sender as TextBox).Text = strInput;
                        DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, false, mintIsTaxInclusive, TAX_TRANSACTION_TYPE_FOR_PURCHASE);
                    }

                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HandlePrint(sender, e, INDEX_PRINT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// On a return card, a non-zero payment without a minus gets one prefixed: "50" becomes
        /// "-50" while "0" stays. On a return, empty text or a lone minus returns before the rest,
        /// and non-numeric text makes decimal.Parse throw. Otherwise an empty box becomes "0" and
        /// the text is formatted with AmountDP group separators.
        /// </summary>
        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsReturn)
                {
                    string strInput = (sender as TextBox).Text.Trim();


                    if (strInput.Length <= 0)
                    {
                        return;
                    }

                    if (strInput.Equals("-"))
                    {
                        return;
                    }

                    if (strInput.Contains("-") == false && decimal.Parse(strInput) != 0)
                    {
                        strInput = "-" + strInput;
                        (sender as TextBox).Text = strInput;
                    }

                }


                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    (sender as TextBox).Text = "0";
                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks the quantity box as focused, strips group separators so the raw number can be
        /// edited, and selects all the text. txtQty_LostFocus clears the flag and reformats the
        /// number.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }
    }
}
