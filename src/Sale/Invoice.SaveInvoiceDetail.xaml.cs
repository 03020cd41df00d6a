/*
 * Saves the line items of a sales invoice or sales return and supports the invoice screen around
 * that save. SaveInvoiceDetail writes every goods row of mcolGoodsChose into stock_io inside a
 * transaction that the caller supplies. UpdatePP then records the row prices as customer exclusive
 * prices, and UpdateRoute stores the delivery route on the customer address without any
 * transaction. The input handlers for the keyword box, the payment box and the pay-in-full button
 * depend on the mode fields mintOPType and mblnIsReturn and on the customer currency object
 * moCSCurreny. GetFlagForNeedSave builds an MD5 fingerprint of the form, and NeedSave compares it
 * with mstrOldFlagSave to decide whether there are unsaved changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.Common;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Printing;
using System.Drawing.Imaging;
using ZXing;
using System.Security.Cryptography.X509Certificates;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的互動邏輯
    /// </summary>
    public partial class Invoice : UserControl
    {

        /// <summary>
        /// Writes each row that has a GoodsID into stock_io. New rows are gathered into multi-row
        /// inserts and existing rows into semicolon-joined updates, and each buffer is flushed
        /// every 500 rows and once more at the end. In edit mode, rows the user removed are deleted
        /// first. A validation failure, a failed statement or an exception returns -1 and stops the
        /// work partway, so the caller's transaction holds whatever already ran. On success the
        /// result is the value returned by the last executed statement.
        /// </summary>
        private int SaveInvoiceDetail(MySql.Data.MySqlClient.MySqlTransaction transaction, string strCustomerID, string strVoucherNo, string strVoucherDate, int intCurrencyID, string strExRate)
        {
            // Stays -1 unless some statement runs, so an add-mode call with no goods rows returns
            // -1.
            int intResult = -1;
            // si counts the rows waiting in the current insert batch, so it can be checked against
            // the affected-row count when the batch is flushed.
            int i = 0, si = 0, intTypeID;
            string strSBID = null;
            string strNewQty;
            string strNewSmallUnitQty;
            string strSmallUnit;
            // "-1" is written to soid and row_id_of_so_detail for rows with no linked sales order;
            // the pair is reset for each row so that one row's link cannot carry over to the next.
            string strSOID = "-1", strRowIDOfSODetail = "-1";
            string strBatchID;
            string strBatchNo = "";
            bool blnIsAddNew = false;

            string strTaxRate;
            string strTax;
            string strTaxedPrice;
            string strTaxedDiscPrice;
            string strTaxedAmount;
            string strDiscountRate;
            string strSQL = "";
            // Holds the insert statement being built: empty until the first new row, then the
            // column header from strSQL followed by comma-separated value tuples.
            string strPreSQLOfSioAdd = "";
            // Counts the update statements waiting in strPreSQLOfSioUpdate.
            int intLoop = 0;
            // Update statements are joined with ";" and sent to ExecuteSQL as one command text.
            string strPreSQLOfSioUpdate = "";
            int intLoopUpdate = 0;
            try
            {
                // 得到voucher type id
                if (mblnIsReturn) // 销售退货
                {
                    // The voucher type written to every stock_io row: 4 for a sales return, 3 for
                    // a normal sale.
                    intTypeID = 4;
                }
                else
                {
                    intTypeID = 3;
                }

                // In both add modes the sb header row must already exist before this runs. Its
                // sbid is found by owner, customer and voucher number, and this lookup is not
                // given the transaction.
                if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strSBID = MysqlClass.GetOneFieldValue("select sbid from sb where owner_id= " + gVar.gstrOwnerID + " and customer_id=" + strCustomerID + " and voucher_no=" + gFun.SngQuote(strVoucherNo), false);
                    // An empty sbid means no header matched; a message is shown and nothing is
                    // written.
                    if (strSBID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30225"));
                        return intResult;
                    }
                }
                // 修改操作
                else if (mintOPType == OPTYPE_EDIT)
                {
                    // 删除明细表中的记录
                    strSBID = mstrSBID;

                    // 删除的记录
                    string strIDs = "";
                    // Collects the DetailIDs of removed rows into a comma-separated list, for
                    // example IDs 12 and 15 give "12,15". Removed rows without a DetailID were
                    // never stored, so they are skipped.
                    i = 0;
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID != null)
                        {
                            if (strIDs.Length > 0)
                            {
                                strIDs += ",";
                            }
                            strIDs += mcolGoodsRemove[i].DetailID;
                        }
                    }

                    if (strIDs.Length > 0)
                    {
                        // The deletion runs in the same transaction and before any insert or
                        // update, and a negative result aborts the whole save.
                        intResult = MysqlClass.ExecuteSQL("delete from stock_io where row_id in (" + strIDs + ") and owner_id=" + gVar.gstrOwnerID, transaction, false);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }

                // 保存详细的记录到stock_io
                strSQL = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,unit_price,discount_rate,price_after_discount,amount,remark,batch_id,tax_rate,tax,taxed_price,taxed_disc_price,taxed_amount,currency_id,ex_rate,soid,row_id_of_so_detail,is_updated_soid,sort_id) values ";
                // Walks the chosen rows in grid order. Rows without a GoodsID are blank lines and
                // are ignored, so they also do not count toward either batch of 500.
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {

                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // In both add modes every row is inserted. In edit mode only rows flagged
                        // IsNewAdded are inserted, and the others are updated through their
                        // DetailID.
                        if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                        {
                            blnIsAddNew = true;
                        }
                        else if (mintOPType == OPTYPE_EDIT)
                        {
                            if (mcolGoodsChose[i].IsNewAdded == true)
                            {
                                blnIsAddNew = true;
                            }
                            else
                            {
                                blnIsAddNew = false;
                            }
                        }

                        // 得到批次
                        if (mcolGoodsChose[i].BatchNo == null || mcolGoodsChose[i].BatchNo.Length <= 0)
                        {
                            // With no batch number the row is stored with batch_id -1.
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[i].BatchNo;
                            // Gets the id of the batch for this goods and batch number, passing
                            // the expiration dates along; a null id aborts the save with -1.
                            strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, true, gFun.FormatDate(mcolGoodsChose[i].ExpirationDate),mcolGoodsChose[i].DisplayedExpirationDate);
                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }

                        // 判断是否关联了SO
                        if (mcolGoodsChose[i].SOID != null && mcolGoodsChose[i].SOID.Length > 0)
                        {
                            // The sales order id and its detail row id are taken together from the
                            // row, so a row linked to an order keeps both references.
                            strSOID = mcolGoodsChose[i].SOID;
                            strRowIDOfSODetail = mcolGoodsChose[i].RowIDOfSODetail;
                        }
                        else
                        {
                            strSOID = "-1";
                            strRowIDOfSODetail = "-1";
                        }

                        // 保存含税相关的数据
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            // Taxed-price mode: the row's own taxed price, taxed discount price
                            // and taxed amount must all be decimals, and the tax rate and tax are
                            // copied from the row as they are.
                            if (!gFun.IsDecimal(mcolGoodsChose[i].TaxedPrice) || !gFun.IsDecimal(mcolGoodsChose[i].TaxedDiscPrice) || !gFun.IsDecimal(mcolGoodsChose[i].TaxedAmount))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                                return -1;
                            }

                            strTaxRate = mcolGoodsChose[i].TaxRate;
                            strTax = mcolGoodsChose[i].Tax;
                            strTaxedPrice = mcolGoodsChose[i].TaxedPrice;
                            strTaxedDiscPrice = mcolGoodsChose[i].TaxedDiscPrice;
                            strTaxedAmount = mcolGoodsChose[i].TaxedAmount;
                        }
                        else
                        {
                            // Otherwise the untaxed price, discount price and amount must be
                            // decimals, because they are parsed below when tax is derived.
                            if (!gFun.IsDecimal(mcolGoodsChose[i].UnitPrice) || !gFun.IsDecimal(mcolGoodsChose[i].DiscPrice) || !gFun.IsDecimal(mcolGoodsChose[i].Amount))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                                return -1;
                            }

                            if (gVar.SysPara.EnabledSalesTax)
                            {
                                // The tax rate comes from the header text box, not from the row,
                                // and an empty box counts as 0%.
                                strTaxRate = txtTaxRate.Text.Trim();
                                if (strTaxRate.Length <= 0)
                                {
                                    strTaxRate = "0";
                                }
                                // Rate "13" gives decTax 0.13. A unit price of 100 then gives a
                                // taxed price of 113, rounded to PriceDP. An amount of 250 gives a
                                // taxed amount of 282.5 and a tax of 32.5, both rounded to
                                // AmountDP.
                                decimal decTax = decimal.Parse(strTaxRate)/ 100;
                                strTaxedPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].UnitPrice) * (1 + decTax), gVar.SysPara.PriceDP).ToString();
                                strTaxedDiscPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].DiscPrice) * (1 + decTax), gVar.SysPara.PriceDP).ToString();
                                strTaxedAmount = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].Amount) * (1 + decTax), gVar.SysPara.AmountDP).ToString();
                                strTax = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].Amount) * (decTax), gVar.SysPara.AmountDP).ToString();
                            }
                            else
                            {
                                // With sales tax off, the taxed figures equal the untaxed ones and
                                // the tax and rate are 0.
                                strTaxRate = "0";
                                strTax = "0";
                                strTaxedPrice = mcolGoodsChose[i].UnitPrice;
                                strTaxedDiscPrice = mcolGoodsChose[i].DiscPrice;
                                strTaxedAmount = mcolGoodsChose[i].Amount;
                            }
                        }
                        // Every numeric string is passed through StandardSQLNumber before it is
                        // concatenated into SQL. This covers the taxed values from all three tax
                        // paths and also the discount rate.
                        strTaxRate = gFun.StandardSQLNumber(strTaxRate);
                        strTax = gFun.StandardSQLNumber(strTax);
                        strTaxedPrice = gFun.StandardSQLNumber(strTaxedPrice);
                        strTaxedDiscPrice = gFun.StandardSQLNumber(strTaxedDiscPrice);
                        strTaxedAmount = gFun.StandardSQLNumber(strTaxedAmount);
                        strDiscountRate = gFun.StandardSQLNumber(mcolGoodsChose[i].DiscountRate);


                        // 检查数量
                        if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                        {
                            // An empty quantity stops the save with a message that names the row
                            // number.
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }
                        // A quantity that is not a decimal stops the save with a message that
                        // names the row number.
                        if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }

                        // 根据是否为销售退货，其数量的计算相反
                        decimal decNewQty = decimal.Parse(mcolGoodsChose[i].QTY);
                        // Sale quantities are stored as negative numbers and return quantities as
                        // positive ones. Selling 5 stores -5, and a return entered as -3 or 3
                        // stores 3.
                        if (mblnIsReturn)// 销售退货
                        {
                            // 销售退货
                            decNewQty = Math.Abs(decNewQty);
                        }
                        else
                        {
                            //20170802 销售保存时，保存的数量是负数。
                            decNewQty = -decNewQty;
                        }

                        // 单位换算
                        if (mcolGoodsChose[i].UsingSmallUnit == true)
                        {
                            // A row entered in the small unit stores the same figure in qty and
                            // qty_small_unit and sets is_small_unit to 1.
                            strSmallUnit = "1";
                            strNewSmallUnitQty = decNewQty.ToString();
                        }
                        else
                        {
                            strSmallUnit = "0";
                            // A row entered in the big unit is converted with UnitConversionRate,
                            // so -5 with a rate of 12 stores -60 in qty_small_unit.
                            strNewSmallUnitQty = (decNewQty * mcolGoodsChose[i].UnitConversionRate).ToString();
                        }
                        // The signed quantity is normalized only after the small-unit figure has
                        // been derived from the decimal value.
                        strNewQty = gFun.StandardSQLNumber(decNewQty.ToString());
                        strNewSmallUnitQty = gFun.StandardSQLNumber(strNewSmallUnitQty);
                        string strInitPrice = gFun.StandardSQLNumber(mcolGoodsChose[i].UnitPrice);
                        string strDiscPrice = gFun.StandardSQLNumber(mcolGoodsChose[i].DiscPrice);
                        string strAmount = gFun.StandardSQLNumber(mcolGoodsChose[i].Amount);

                        if (blnIsAddNew)
                        {
                            // 添加
                            si++;
                            // The first new row of a batch starts the buffer with the insert
                            // header; later rows are appended after a comma.
                            if (strPreSQLOfSioAdd.Length <= 0)
                            {
                                strPreSQLOfSioAdd = strSQL;
                            }
                            else
                            {
                                strPreSQLOfSioAdd += ",";
                            }

                            // The values must follow the column order in strSQL. The currency
                            // comes from moCSCurreny, is_updated_soid is always 1, and sort_id
                            // takes the row number so the grid order is kept.
                            strPreSQLOfSioAdd += "(" + gVar.gstrOwnerID + "," + intTypeID.ToString() + "," + strSBID + "," + gFun.SngQuote(strVoucherDate) + "," + mcolGoodsChose[i].WarehouseID + "," + mcolGoodsChose[i].GoodsID + "," +
                                mcolGoodsChose[i].UnitID + "," + strNewQty + "," + strNewSmallUnitQty + "," + strSmallUnit + "," + strInitPrice + "," + strDiscountRate + "," + strDiscPrice + "," + strAmount + "," +
                                gFun.SngQuote(mcolGoodsChose[i].Remark) + "," + strBatchID + "," +
                                strTaxRate + "," + strTax + "," + strTaxedPrice + "," + strTaxedDiscPrice + "," + strTaxedAmount + "," +
                                moCSCurreny.CurrencyID.ToString() + "," + strExRate + "," + strSOID + ","+ strRowIDOfSODetail +",1,"+mcolGoodsChose[i].RowNo+")";
                            // After 500 buffered rows the batch is executed right away to keep
                            // each statement bounded in size.
                            if (si >= 500)
                            {
                                intResult = MysqlClass.ExecuteSQL(strPreSQLOfSioAdd, transaction, false);
                                // A flushed insert must report exactly si affected rows; any other
                                // count aborts the save.
                                if (intResult != si)
                                {
                                    return -1;
                                }
                                // Both are cleared so that the next new row starts a fresh
                                // statement with the header.
                                si = 0;
                                strPreSQLOfSioAdd = "";
                            }
                        }
                        else// 修改
                        {
                            // Existing row: an update statement is built that targets the stored
                            // stock_io row through its DetailID.
                            intLoop++;
                            // The first statement of a batch takes no leading separator.
                            if (strPreSQLOfSioUpdate.Length <= 0)
                            {
                            }
                            else
                            {
                                strPreSQLOfSioUpdate += ";";
                            }

                            // modify 20120820 加更新批号
                            strPreSQLOfSioUpdate += "update stock_io set voucher_date=" + gFun.SngQuote(strVoucherDate) + ",warehouse_id =" + mcolGoodsChose[i].WarehouseID + ",goods_id=" + mcolGoodsChose[i].GoodsID +
                                ",unit_id=" + mcolGoodsChose[i].UnitID + ",qty=" + strNewQty + ",qty_small_unit=" + strNewSmallUnitQty +",is_small_unit=" + strSmallUnit + ",unit_price=" + strInitPrice +
                                ",discount_rate=" + strDiscountRate + ",price_after_discount=" + strDiscPrice + ",amount=" + strAmount +
                                ",remark=" + gFun.SngQuote(mcolGoodsChose[i].Remark) + "," +
                                "batch_id=" + strBatchID + "," +
                                "tax_rate="+ strTaxRate + ",tax="+ strTax + ",taxed_price="+ strTaxedPrice + ",taxed_disc_price="+ strTaxedDiscPrice + ",taxed_amount="+ strTaxedAmount +
                                ",currency_id=" + moCSCurreny.CurrencyID.ToString() + ",ex_rate=" + strExRate + ",soid=" + strSOID + ",is_updated_soid=1,sort_id=" + mcolGoodsChose[i].RowNo +
                                " where row_id =" + mcolGoodsChose[i].DetailID;
                            // The update batch is also flushed at 500 statements; here only a
                            // negative result counts as failure.
                            if (intLoop >= 500)
                            {
                                intResult = MysqlClass.ExecuteSQL(strPreSQLOfSioUpdate, transaction, false);
                                if (intResult < 0)
                                {
                                    return -1;
                                }
                                intLoop = 0;
                                strPreSQLOfSioUpdate = "";
                            }
                        }
                    }
                }

                // Flushes the last partial insert batch. Unlike the mid-loop flush, only a
                // negative result is checked here.
                if (strPreSQLOfSioAdd.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL(strPreSQLOfSioAdd, transaction, false);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                // Flushes the remaining updates after the inserts, so this result, when present,
                // is the one returned.
                if (strPreSQLOfSioUpdate.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL(strPreSQLOfSioUpdate, transaction, false);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a decimal.Parse failure, is shown to the user and gives
                // -1. Rolling back is left to the caller, which owns the transaction.
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        /// <summary>
        /// 更新路由
        /// </summary>
        /// <param name="strCustomerID"></param>
        /// <param name="strAddrID"></param>
        /// <param name="strRouteID"></param>
        /// <returns></returns>
        private int UpdateRoute(string strCustomerID, string strAddrID, string strRouteID)
        {
            // Stores the chosen route on the customer address, but only when picking is enabled,
            // all three ids are non-empty and the route id is 0 or more. It starts at 1, so every
            // skipped case reports success. The write is passed a null transaction, so it does not
            // belong to any save transaction. A non-numeric route id throws and is reported as -1.
            int intReturn = 1;
            try
            {
                if (gVar.SysPara.EnabledPicking)
                {
                    if (strCustomerID.Length > 0 && strAddrID.Length > 0 && strRouteID.Length > 0)
                    {
                        if (int.Parse(strRouteID) >= 0)
                        {
                            // Writes only when the address does not already carry this route, so
                            // an unchanged route costs a single lookup.
                            if (!MysqlClass.ExistedData("select route_id from customer_supplier_addr where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=" + strCustomerID + " and address_id=" + strAddrID + " and route_id=" + strRouteID, false))
                            {
                                intReturn = MysqlClass.ExecuteSQL("update customer_supplier_addr set route_id=" + strRouteID + " where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=" + strCustomerID + " and address_id=" + strAddrID, null, false);
                                if (intReturn < 0)
                                {
                                    return intReturn;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                intReturn = -1;
                MessageBox.Show(ex.Message);
            }
            return intReturn;
        }
        /// <summary>
        /// 更新协议价格
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="strCustomerID"></param>
        /// <returns></returns>
        private int UpdatePP(MySql.Data.MySqlClient.MySqlTransaction transaction, string strCustomerID)
        {
            // Copies each row's discount price into customer_exclusive_price when AutoUpdatePP is
            // on and the customer uses exclusive pricing; otherwise it returns 1 and does nothing.
            // Each goods row is either updated or inserted for that customer. A result of 0 or
            // less from any write is returned at once, an exception gives -1, and finishing all
            // rows gives 1.
            int i;
            int intResult = -1;
            string strSQL;
            // These keep their values across iterations, and each row refreshes only the one that
            // matches its unit.
            string strSmallPrice = null, strBigPrice = null;
            MySql.Data.MySqlClient.MySqlDataReader objDataReader = null;
            try
            {
                if (!gVar.SysPara.AutoUpdatePP)
                {
                    return 1;
                }

                if (!CSClass.IsExclusivePrice(strCustomerID))
                {
                    return 1;
                }

                // 若存在则过滤
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Rows without a GoodsID are skipped.
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        strSQL = "select * from customer_exclusive_price  where owner_id = " + gVar.gstrOwnerID + " and customer_id=" + strCustomerID + " and goods_id=" + mcolGoodsChose[i].GoodsID;
                        // The lookup runs on MysqlClass.Connection without the transaction, and
                        // only the writes below receive it. The reader must be closed before the
                        // next command uses that connection.
                        objDataReader = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                        bool needUpdate = false;
                        if (objDataReader.Read())
                        {
                            needUpdate = true;
                            // A record that exists means the update path. Only the price column
                            // for the row's unit is read.
                            if (mcolGoodsChose[i].UsingSmallUnit == true)
                            {
                                strSmallPrice = objDataReader["exclusive_price_small_unit"].ToString();
                                if (strSmallPrice == null || strSmallPrice.Length <= 0)
                                {
                                    // A stored price that is empty, such as a NULL column read
                                    // through ToString, is treated as 0.
                                    strSmallPrice = "0";
                                }
                            }
                            else
                            {
                                strBigPrice = objDataReader["exclusive_price_big_unit"].ToString();
                                if (strBigPrice == null || strBigPrice.Length <= 0)
                                {
                                    strBigPrice = "0";
                                }
                            }
                        }

                        // Closes the reader before any write, since the update or insert may use
                        // the same connection.
                        if (objDataReader != null)
                        {
                            if (!objDataReader.IsClosed)
                            {
                                objDataReader.Close();
                            }
                            objDataReader = null;
                        }
                        if (needUpdate)
                        {
                            // Stays false when DiscPrice is 0, so a zero price never overwrites an
                            // existing exclusive price.
                            bool blnNeedUpdateAction = false;
                            // 使用基本单位报价
                            if (decimal.Parse(mcolGoodsChose[i].DiscPrice) != 0)
                            {
                                if (mcolGoodsChose[i].UsingSmallUnit == true)
                                {
                                    // A stored small-unit price of 8.50 against a row price of 9
                                    // triggers an update; a row price of 8.50 does not.
                                    if (decimal.Parse(strSmallPrice) != decimal.Parse(mcolGoodsChose[i].DiscPrice))
                                    {
                                        blnNeedUpdateAction = true;
                                    }
                                }
                                else
                                {
                                    if (strBigPrice == null || strBigPrice.Length <= 0)
                                    {
                                        blnNeedUpdateAction = true;
                                    }
                                    else
                                    {
                                        if (decimal.Parse(strBigPrice) != decimal.Parse(mcolGoodsChose[i].DiscPrice))
                                        {
                                            blnNeedUpdateAction = true;
                                        }
                                    }
                                }
                            }

                            // Moves on to the next row without writing when the stored price
                            // already matches or the row price is 0.
                            if (!blnNeedUpdateAction)
                            {
                                continue;
                            }

                            // 把实际的报价保存到数据库中
                            if (mcolGoodsChose[i].UsingSmallUnit == true)
                            {
                                // Only the column for the row's unit is changed, and the other
                                // unit's price is left as it is.
                                strSQL = " update customer_exclusive_price set exclusive_price_small_unit=" + gFun.StandardSQLNumber(mcolGoodsChose[i].DiscPrice);
                            }
                            else
                            {
                                strSQL = " update customer_exclusive_price set exclusive_price_big_unit=" + gFun.StandardSQLNumber(mcolGoodsChose[i].DiscPrice);
                            }
                            // Stamps the current user and time and targets the single record for
                            // this owner, customer and goods.
                            strSQL += ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) + " where owner_id = " + gVar.gstrOwnerID + " and customer_id=" + strCustomerID + " and goods_id=" + mcolGoodsChose[i].GoodsID;

                            intResult = MysqlClass.ExecuteSQL(strSQL, transaction, false);
                            // Zero affected rows is also treated as failure and returned as it is.
                            if (intResult <= 0)
                            {
                                return intResult;
                            }
                        }
                        else
                        {
                            // 把实际的报价保存到数据库中
                            if (mcolGoodsChose[i].UsingSmallUnit == true)
                            {
                                // No record exists yet, so one is inserted for the row's unit. A
                                // zero price is stored here too, because the nonzero check applies
                                // only on the update path.
                                strSQL = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,exclusive_price_small_unit,created_by) values(" + gVar.gstrOwnerID + "," + strCustomerID +
                                    "," + mcolGoodsChose[i].GoodsID + "," + mcolGoodsChose[i].SmallUnitID + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].DiscPrice) +
                                    "," + gVar.gUser.UserID.ToString() + ")";
                            }
                            else
                            {
                                strSQL = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,big_unit_id,exclusive_price_big_unit,created_by) values(" + gVar.gstrOwnerID + "," + strCustomerID +
                                    "," + mcolGoodsChose[i].GoodsID + "," + mcolGoodsChose[i].BigUnitID + "," + gFun.StandardSQLNumber(mcolGoodsChose[i].DiscPrice) +
                                    "," + gVar.gUser.UserID.ToString() + ")";
                            }
                            intResult = MysqlClass.ExecuteSQL(strSQL, transaction, false);
                            if (intResult <= 0)
                            {
                                return intResult;
                            }
                        }
                    }
                }

                // Reached only after every row was handled without a failed write.
                intResult = 1;
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }
        /// <summary>
        /// 商品输入对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, the input is resolved to a goods id and one unit is added to the cart; an
            // unknown code opens the goods selector. If GS1 parsing is enabled and succeeds, the
            // GTIN is used for the lookup and the parsed data is passed to AddToCart. Empty input,
            // or a customer and exchange rate that fail validation, ends the handler with no
            // change.
            string strLastScanGoodsID;
            string strInput;
            string strGS1CodeRetG;
            GS1Class GS1Parsed = null;
            try
            {
                if (e.Key == Key.Return)
                {
                    strInput = txtKeywords.Text.Trim();
                    if (strInput.Length <= 0)
                    {
                        return;
                    }

                    if (!IsValidCSAndExRate())
                    {
                        return;
                    }

                    strGS1CodeRetG = strInput;
                    // Parse GS1 code and use its GTIN when enabled
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When parsing returns null, the raw input is used as the goods code.
                        GS1Parsed = sysFun.ParseGS1(strGS1CodeRetG);

                        if(GS1Parsed != null)
                            strGS1CodeRetG = GS1Parsed.GTIN;
                    }
                    
                    strLastScanGoodsID = sysFun.GetGoodsIDFromCode(strGS1CodeRetG);
                    if (strLastScanGoodsID != null)
                    {
                        // Adds a quantity of 1, then scrolls to the end, clears the box and
                        // refocuses it so the next scan can follow at once.
                        AddToCart(strLastScanGoodsID, 1, false, 0, true, false, null, false, -1, GS1Parsed);

                        gFun.ScrollToEnd(scrMain);
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        // The selector gets the raw text, not the GTIN.
                        SelectGoods(strInput);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 输入实际支付款项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtThisPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the payment-mode row when the entered amount is a nonzero decimal and hides it
            // for empty, zero or non-numeric input. When the row appears with no mode chosen, the
            // saved default is applied. After every change the received and unpaid totals are
            // recalculated.
            string strInput;
            // 因为loaded的时候也弹出应收账户行
            if (cboPaymentMode != null)
            {
                // A lone "-" is ignored so the row does not flicker while a negative number is
                // being typed.
                strInput = (sender as TextBox).Text.Trim();
                //如果是"-"号，因为是没操作输入就出发的，所以不用处理
                if (strInput.Equals("-")) { return; }
                if (strInput.Length > 0 && gFun.IsDecimal(strInput) && decimal.Parse(strInput) != 0)
                {
                    // 输入了非0值就弹出应收账户行
                    spOtherPaymentInfo.Visibility = Visibility.Visible;
                    if (cboPaymentMode.SelectedValue == null)
                    {
                        // The saved per-user default is read with "-1" as the fallback, meaning
                        // nothing is saved.
                        int intDefaultPaymentModeID = int.Parse(sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_SB, "PAYMENT_MODE", "-1"));
                        // With no saved default, the second entry of the combo box is selected.
                        if (intDefaultPaymentModeID < 0)
                        {
                            // 默认为现金
                            cboPaymentMode.SelectedIndex = 1;
                        }
                        else
                        {
                            // A saved default is applied by value, so it must match one of the
                            // combo box's values.
                            cboPaymentMode.SelectedValue = intDefaultPaymentModeID;
                        }
                    }
                }
                else
                {
                    // 其他情况不弹行
                    spOtherPaymentInfo.Visibility = Visibility.Collapsed;
                }

                //计算：已付款、未付款余额等。
                ShowAmountReceived(mintOPType, false, false);

            }
        }

        /// <summary>
        /// Fills the payment box with the amount still owed for the current mode, formatted with
        /// thousands separators to AmountDP, and then refreshes the totals. Modes other than the
        /// two add modes and edit return without change, as do an invalid customer or rate and an
        /// empty total.
        /// </summary>
        private void btnPayInFull_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValidCSAndExRate())
                {
                    return;
                }
                if (txtTotalAmountAfterDiscount.Text.Length <= 0)
                {
                    return;
                }
                decimal decSOTotalNotPaied;
                decimal decTotal = decimal.Parse(txtTotalAmountAfterDiscount.Text);
                if (mintOPType == OPTYPE_ADD)
                {
                    // 新增
                    decSOTotalNotPaied = decTotal;
                }
                else if (mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    // 新增
                    if (txtDepositDeduction.Text.Trim().Length <= 0)
                    {
                        // An empty deposit box is written back as "0", which is a visible change
                        // to the form.
                        txtDepositDeduction.Text = "0";
                    }
                    // New voucher from an order: total 1000 with a deposit deduction of 200 gives
                    // 800.
                    decSOTotalNotPaied = decTotal - decimal.Parse(txtDepositDeduction.Text);
                }
                else if (mintOPType == OPTYPE_EDIT)
                {
                    // 编辑
                    if (IsValidSOID())
                    {
                        if (txtDepositDeduction.Text.Trim().Length <= 0)
                        {
                            txtDepositDeduction.Text = "0";
                        }
                        // Edit of a voucher linked to an order: total 1000, deposit 200 and 300
                        // already paid elsewhere give 500.
                        decSOTotalNotPaied = decTotal - decimal.Parse(txtDepositDeduction.Text) - mdecTotalPaidExceptThisPayAndDepositDeduction;
                    }
                    else
                    {
                        // Edit without a linked order: the deposit box is ignored and only earlier
                        // payments are subtracted.
                        decSOTotalNotPaied = decTotal - mdecTotalPaidExceptThisPayAndDepositDeduction;
                    }
                }
                else
                {
                    return;
                }

                txtThisPayment.Text = gFun.Thousands(decSOTotalNotPaied, gVar.SysPara.AmountDP);

                //计算：已付款、未付款余额等
                ShowAmountReceived(mintOPType, false, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存前检查是否需要存储
        /// </summary>
        /// <returns>相应标志:false不需要,true需要</returns>
        private bool NeedSave()
        {
            // Rebuilds the fingerprint, stores it in mstrNewFlagSave and compares it with
            // mstrOldFlagSave. Any difference means there are unsaved changes. If fingerprinting
            // fails, the null flag makes the comparison throw, which is caught and reported as
            // false.
            bool blnResult = false;
            try
            {
                // 比较保存
                // 取得新的标志
                mstrNewFlagSave = GetFlagForNeedSave();

                // 比较
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    // 相等不需要保存
                    blnResult = false;
                }
                else
                {
                    // 不相等需要保存
                    blnResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// 得到标志
        /// </summary>
        /// <returns></returns>
        private string GetFlagForNeedSave()
        {
            // Concatenates the header fields and the fields of each goods row into one string and
            // hashes it with a 32-character MD5. Fields for disabled features are left out, so
            // turning a setting on or off also changes the result. The result is null if an
            // exception occurs.
            string strResult = null, strReadyForMD5 = "";
            int i;
            try
            {
                // 取得当前检查的内容
                // 客户信息
                if (cboCustomer.SelectedValue != null)
                {
                    strReadyForMD5 = cboCustomer.SelectedValue.ToString();
                }
                // 非单一模式，增加结算货币和汇率信息
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // With multi-currency sales, the current exchange rate is included so that a
                    // rate change counts as an edit.
                    if (moCSCurreny != null)
                    {
                        strReadyForMD5 += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    // A constant stands in for the rate when multi-currency sales are off.
                    strReadyForMD5 += "1";
                }

                // 业务员
                if (cboSales.SelectedValue != null)
                {
                    strReadyForMD5 += cboSales.SelectedValue.ToString();
                }
                // 单据日期
                if (dateVoucher.SelectedDate.HasValue)
                {
                    strReadyForMD5 += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }
                // 收货信息
                strReadyForMD5 += cboCustomerAddr.Text.ToString();
                strReadyForMD5 += cboCustomerContact.Text.ToString();
                strReadyForMD5 += txtCustomerTel.Text.Trim();
                strReadyForMD5 += txtCustomerFax.Text.Trim();
                // 客户PO单号
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    strReadyForMD5 += txtCustomerPONo.Text.Trim();
                }
                // 付款条件
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    strReadyForMD5 += cboPaymentTerms.Text.Trim();
                }
                // 送货方式
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strReadyForMD5 += cboDeliveryWay.Text.Trim();
                }
                // 路由和送货日期
                if (gVar.SysPara.EnabledPicking)
                {
                    strReadyForMD5 += cboRoute.Text.Trim();
                    if (dateDelivery.SelectedDate.HasValue)
                    {
                        strReadyForMD5 += gFun.FormatDate(dateDelivery.SelectedDate.Value);
                    }
                }
                // 合计数量
                strReadyForMD5 += txtTotalQty.Text.Trim();
                // 商品金额
                strReadyForMD5 += txtSubtotal.Text.Trim();
                // The header tax rate is included only when taxed prices are not in use, because
                // only then does it drive the row taxes.
                if (!sysFun.CanUseTaxedPrice())
                {
                    strReadyForMD5 += txtTaxRate.Text.Trim();
                }
                // 税额
                strReadyForMD5 += txtTotalTax.Text.Trim();
                // 含税金额
                strReadyForMD5 += txtTaxedSubtotal.Text.Trim();
                // 运费
                strReadyForMD5 += txtShipping.Text.Trim();
                // 其他费用
                strReadyForMD5 += txtOtherFees.Text.Trim();
                // 含运合计
                strReadyForMD5 += txtTotalAmount.Text.Trim();
                // 舍数
                if (gVar.SysPara.EnabledAdjustment)
                {
                    strReadyForMD5 += txtAdjustment.Text.Trim();
                }
                // 实付合计
                strReadyForMD5 += txtTotalAmountAfterDiscount.Text.Trim();

                // 仓库 折扣率  在商品信息中都进行过了处理
                // 实际支付
                strReadyForMD5 += txtThisPayment.Text.Trim();
                // 付款方式
                if (cboPaymentMode.Visibility == Visibility.Visible && cboPaymentMode.SelectedValue != null)
                {
                    // The payment mode counts only when its combo box is visible and has a
                    // selection.
                    strReadyForMD5 += cboPaymentMode.SelectedValue.ToString();
                }

                // 备注
                strReadyForMD5 += txtDesc.Text.Trim();

                // 商品信息
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Only rows with goods contribute. Taxed row fields are added only in
                    // taxed-price mode, since otherwise they are derived from other fields.
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // 仓库
                        if (mcolGoodsChose[i].WarehouseID != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].WarehouseID;
                        }

                        // 批号
                        if (mcolGoodsChose[i].BatchNo != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].BatchNo;
                        }

                        
                        if (mcolGoodsChose[i].OrderQTY != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].OrderQTY;
                        }

                        // 数量
                        if (mcolGoodsChose[i].QTY != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].QTY;
                        }

                        // 单价
                        if (mcolGoodsChose[i].UnitPrice != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].UnitPrice;
                        }

                        // 折价
                        if (mcolGoodsChose[i].DiscPrice != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].DiscPrice;
                        }

                        // 金额
                        if (mcolGoodsChose[i].Amount != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].Amount;
                        }

                        // 备注
                        if (mcolGoodsChose[i].Remark != null)
                        {
                            strReadyForMD5 += mcolGoodsChose[i].Remark;
                        }
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            // 税额
                            if (mcolGoodsChose[i].Tax != null)
                            {
                                strReadyForMD5 += mcolGoodsChose[i].Tax;
                            }
                            // 税率
                            if (mcolGoodsChose[i].TaxRate != null)
                            {
                                strReadyForMD5 += mcolGoodsChose[i].TaxRate;
                            }
                            // 含税原单价
                            if (mcolGoodsChose[i].TaxedPrice != null)
                            {
                                strReadyForMD5 += mcolGoodsChose[i].TaxedPrice;
                            }
                            // 含税折价
                            if (mcolGoodsChose[i].TaxedDiscPrice != null)
                            {
                                strReadyForMD5 += mcolGoodsChose[i].TaxedDiscPrice;
                            }
                            // 含税金额
                            if (mcolGoodsChose[i].TaxedAmount != null)
                            {
                                strReadyForMD5 += mcolGoodsChose[i].TaxedAmount;
                            }
                        }
                    }
                }

                // 计算MD5
                strResult = EncryptClass.GetMd5(strReadyForMD5, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// 得到编号
        /// </summary>
        /// <param name="strSBID"></param>
        /// <param name="blnIsInvoice"></param>
        /// <returns></returns>
        private string GetVoucherNo(string strSBID, bool blnIsInvoice)
        {
            // Reads the invoice number or the voucher number of one sb record, chosen by
            // blnIsInvoice. It returns whatever the single-field query yields, or null after an
            // exception.
            string strResult = null;
            try
            {
                string strSQL;
                strSQL = "select ";
                if (blnIsInvoice)
                {
                    strSQL += " invoice_no ";
                }
                else
                {
                    strSQL += " voucher_no ";
                }
                strSQL += " from sb where sbid=" + strSBID;
                strResult = MysqlClass.GetOneFieldValue(strSQL, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        /// <summary>
        /// 从新增转为修改
        /// </summary>
        private void ChangeFromAddToEdit()
        {
            // Switches the screen from add to edit after a save. It clears the inventory checkbox,
            // retitles the open tab, and then reloads the voucher in edit mode through ReceiveData
            // using mstrSBID, which must already hold the saved id. Return tabs use the return
            // message id and title. Sale tabs take their title from whether international software
            // is installed and whether SB printing is enabled. An exception during retitling skips
            // the reload.
            try
            {
                chkShowInventory.IsChecked = false;
                // 修改头部的打印按钮
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                int intTabIndex;
                string strTitle;
                if (mblnIsReturn)
                {
                    intTabIndex = gConst.MSG_ID_SR;
                    strTitle = gFun.ReadTextFromLanguage("10478");
                }
                else
                {
                    intTabIndex = gConst.MSG_ID_SB;
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        if (gVar.SysPara.EnabledPrintSB)
                        {
                            strTitle = gFun.ReadTextFromLanguage("10941");
                        }
                        else
                        {
                            strTitle = gFun.ReadTextFromLanguage("11077");
                        }
                    }
                    else
                    {
                        strTitle = gFun.ReadTextFromLanguage("10475");
                    }

                }
                mw.TabIsOpened(intTabIndex).Header = strTitle;

                // 接收新的数据
                ReceiveData(OPTYPE_EDIT, mstrSBID, mblnIsReturn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 设置打印按钮的可用性
        /// </summary>
        /// <param name="blnIsEanble"></param>
        private void SetEnablePrintButtons(bool blnIsEanble)
        {
            // Sets the same enabled state on all twelve print controls: print, preview, export and
            // printer for the default, SB and DN groups.
            try
            {
                btnPrint.IsEnabled = blnIsEanble;
                btnPreview.IsEnabled = blnIsEanble;
                btnExport.IsEnabled = blnIsEanble;
                btnPrinter.IsEnabled = blnIsEanble;
                btnPrintSB.IsEnabled = blnIsEanble;
                btnPreviewSB.IsEnabled = blnIsEanble;
                btnExportSB.IsEnabled = blnIsEanble;
                btnPrinterSB.IsEnabled = blnIsEanble;
                btnPrintDN.IsEnabled = blnIsEanble;
                btnPreviewDN.IsEnabled = blnIsEanble;
                btnExportDN.IsEnabled = blnIsEanble;
                btnPrinterDN.IsEnabled = blnIsEanble;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}
