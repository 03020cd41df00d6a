/*
 * Removes documents and master records for the current owner through two helpers, Exec and
 * GetIDList. Both bind @owner_id on every statement and use the caller's transaction when one is
 * given, otherwise the shared connection. Each document delete opens a transaction on
 * MysqlClass.Connection and removes child rows before their parent. Where the summaries say so, it
 * calls cost flagging and the recount routines inside that same transaction, then commits. Any
 * exception rolls back through Rollback and is shown to the user, and the method returns false.
 * Most master records go through DeleteRecord with no transaction, while goods, customers and
 * suppliers take a transaction of their own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Deletes a document with its lines, stock rows, money rows and the payments made from it, or
    /// a master record, in one transaction. Callers have already asked the user and checked that a
    /// master record is not in use. After deleting stock rows the later cost of the goods is
    /// flagged for recalculation (CostClass); order quantities, received and shipped quantities and
    /// paid amounts that depended on the document are recounted. Returns true on success.
    /// </summary>
    public class DeleteClass
    {
        #region helpers
        /// <summary>
        /// Runs one statement with @owner_id and the given name/value pairs as parameters.
        /// </summary>
        private static int Exec(MySqlTransaction trans, string strSQL, params object[] arrNameValue)
        {
            // With a transaction, the command must use that transaction's connection; with none,
            // it falls back to the shared connection. The timeout comes from gConst.TIMEOUT_CMD.
            MySqlCommand cmd = new MySqlCommand(strSQL, trans != null ? trans.Connection : MysqlClass.Connection, trans) { CommandTimeout = gConst.TIMEOUT_CMD };
            // @owner_id is always bound, so every statement passed here must mention it or the
            // parameter is simply unused.
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            // Pairs are read two at a time, and a trailing name without a value is ignored.
            // Example: ("@type", 3, "@id", "9") binds @type=3 and @id="9".
            for (int i = 0; i + 1 < arrNameValue.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)arrNameValue[i], arrNameValue[i + 1]);
            }
            // Returns the affected row count. Most callers ignore it, so deleting zero rows is not
            // a failure unless a caller checks the count.
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The values of the first column, comma separated ("" when there is none).
        /// </summary>
        private static string GetIDList(MySqlTransaction trans, string strSQL, params object[] arrNameValue)
        {
            // Built the same way as in Exec, so the query sees uncommitted rows of the same
            // transaction.
            MySqlCommand cmd = new MySqlCommand(strSQL, trans != null ? trans.Connection : MysqlClass.Connection, trans) { CommandTimeout = gConst.TIMEOUT_CMD };
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            for (int i = 0; i + 1 < arrNameValue.Length; i += 2)
            {
                cmd.Parameters.AddWithValue((string)arrNameValue[i], arrNameValue[i + 1]);
            }
            DataTable dt = new DataTable();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
            {
                adapter.Fill(dt);
            }
            List<string> lst = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // DBNull values are skipped. Rows 4, NULL and 9 give "4,9".
                if (dr[0] != DBNull.Value) lst.Add(dr[0].ToString());
            }
            // With no rows the result is "", which callers split with RemoveEmptyEntries into
            // nothing.
            return string.Join(",", lst);
        }

        private static void Rollback(MySqlTransaction trans)
        {
            // Exceptions are swallowed so this can be called from catch blocks even after the
            // transaction was committed or broke. A null trans is allowed because BeginTransaction
            // itself may have thrown.
            try
            {
                if (trans != null) trans.Rollback();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes one master record of the owner.
        /// </summary>
        private static bool DeleteRecord(string strTable, string strKeyField, string strID)
        {
            try
            {
                // Runs without a transaction. The result is true only when a row was removed, so
                // an unknown ID or another owner's record gives false.
                return Exec(null, "delete from " + strTable + " where " + strKeyField + "=@id and owner_id=@owner_id", "@id", strID) > 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Deletes the receipts made from a document (receipt, its money row and its links to
        /// sales bills / orders).
        /// </summary>
        private static void DeleteReceiptsFromDoc(MySqlTransaction trans, int intFromDocType, string strFromDocID)
        {
            // The receipt IDs are read first and deleted one by one, all inside the caller's
            // transaction.
            string strRPIDs = GetIDList(trans, "select receipt_id from receipt where owner_id=@owner_id and from_doc_type=@type and from_doc_id=@id",
                "@type", intFromDocType, "@id", strFromDocID);
            foreach (string strRPID in strRPIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DeleteReceipt(trans, strRPID);
            }
        }

        private static void DeleteReceipt(MySqlTransaction trans, string strRPID)
        {
            // Links go first, then the receipt's own money row, then the receipt header.
            Exec(trans, "delete from receive_payement_vs_invoice where rpid=@id and owner_id=@owner_id", "@id", strRPID);
            // A receipt's money row is keyed by DOC_TYPE_RECEIVE_PAYMENT and the receipt ID, not
            // by the source document.
            Exec(trans, "delete from money_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", gConst.DOC_TYPE_RECEIVE_PAYMENT, "@id", strRPID);
            Exec(trans, "delete from receipt where receipt_id=@id and owner_id=@owner_id", "@id", strRPID);
        }

        /// <summary>
        /// Deletes the payments made from a document (payment bill, its money row and its links to
        /// purchase receipts / orders).
        /// </summary>
        private static void DeletePaymentsFromDoc(MySqlTransaction trans, int intFromDocType, string strFromDocID)
        {
            // Mirrors DeleteReceiptsFromDoc for payment bills made from the given document.
            string strIDs = GetIDList(trans, "select payment_id from payment_bill where owner_id=@owner_id and from_doc_type=@type and from_doc_id=@id",
                "@type", intFromDocType, "@id", strFromDocID);
            foreach (string strID in strIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DeletePaymentBill(trans, strID);
            }
        }

        private static void DeletePaymentBill(MySqlTransaction trans, string strPaymentID)
        {
            // Same order as for receipts: links, the money row typed DOC_TYPE_MAKE_PAYMENT, then
            // the bill.
            Exec(trans, "delete from make_payment_vs_receive_items where payment_id=@id and owner_id=@owner_id", "@id", strPaymentID);
            Exec(trans, "delete from money_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", gConst.DOC_TYPE_MAKE_PAYMENT, "@id", strPaymentID);
            Exec(trans, "delete from payment_bill where payment_id=@id and owner_id=@owner_id", "@id", strPaymentID);
        }

        /// <summary>
        /// A stock document: flags the later cost of its goods, then deletes its stock rows, its
        /// money rows and the document.
        /// </summary>
        private static bool DeleteStockVoucher(string strTable, string strKeyField, string strID, string strVoucherDate, int intVoucherTypeID)
        {
            MySqlTransaction trans = null;
            try
            {
                // Used by the four inventory document wrappers below, which differ only in table
                // and document type.
                trans = MysqlClass.Connection.BeginTransaction();
                // Flagging runs while the document's stock rows still exist. A false result rolls
                // back before anything is deleted.
                if (!CostClass.UpdateFlagWhenDeleteVoucher(trans, strVoucherDate, intVoucherTypeID, strID))
                {
                    Rollback(trans);
                    return false;
                }
                // The stock rows are removed by voucher type and ID, then the header row. The row
                // counts are not checked.
                Exec(trans, "delete from stock_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", intVoucherTypeID, "@id", strID);
                Exec(trans, "delete from " + strTable + " where " + strKeyField + "=@id and owner_id=@owner_id", "@id", strID);
                // Commit happens only after every step succeeded; otherwise the catch rolls
                // everything back.
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A money document: its money rows and the document.
        /// </summary>
        private static bool DeleteMoneyVoucher(string strTable, string strKeyField, string strID, int intVoucherTypeID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // Money documents have no stock rows, so no cost flagging is needed here.
                Exec(trans, "delete from money_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", intVoucherTypeID, "@id", strID);
                Exec(trans, "delete from " + strTable + " where " + strKeyField + "=@id and owner_id=@owner_id", "@id", strID);
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }
        #endregion

        #region documents
        /// <summary>
        /// A sales bill or sales return (intVoucherTypeID gConst.DOC_TYPE_SB / DOC_TYPE_SR): its stock
        /// and money rows, the receipts made from it and its payment links; then the shipped
        /// quantities of the sales orders it shipped (strSOID, comma separated) are recounted.
        /// </summary>
        public static bool DeleteSB(string strSBID, string strVoucherDate, int intVoucherTypeID, int intIsFromMultipleSO, string strSOID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // As in DeleteStockVoucher, the cost flags are set before the sales stock rows are
                // removed.
                if (!CostClass.UpdateFlagWhenDeleteVoucher(trans, strVoucherDate, intVoucherTypeID, strSBID))
                {
                    Rollback(trans);
                    return false;
                }
                Exec(trans, "delete from stock_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", intVoucherTypeID, "@id", strSBID);
                Exec(trans, "delete from money_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", intVoucherTypeID, "@id", strSBID);
                // Receipts recorded from this bill are deleted entirely, with their money rows and
                // links.
                DeleteReceiptsFromDoc(trans, intVoucherTypeID, strSBID);
                // This also removes links from receipts made elsewhere to this bill. Those
                // receipts themselves stay.
                Exec(trans, "delete from receive_payement_vs_invoice where sbid=@id and owner_id=@owner_id", "@id", strSBID);
                Exec(trans, "delete from sb where sbid=@id and owner_id=@owner_id", "@id", strSBID);
                // A null or empty strSOID skips the recount. The recount runs inside the
                // transaction, so its failure undoes the whole deletion.
                if (strSOID != null && strSOID.Length > 0)
                {
                    if (!SalesClass.UpdateSalesShippedQtyMultipleSO(trans, strSOID))
                    {
                        Rollback(trans);
                        return false;
                    }
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A quotation and its lines.
        /// </summary>
        public static bool DeleteQtn(string strID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // Lines are removed before the quotation header.
                Exec(trans, "delete from sq_detail where sqid=@id and owner_id=@owner_id", "@id", strID);
                Exec(trans, "delete from sq where sqid=@id and owner_id=@owner_id", "@id", strID);
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A sales order, its lines and its deposit (money row and receipts); the quotation it was
        /// made from (intQtnID > 0) is set back to quoted.
        /// </summary>
        public static bool DeleteSO(string strSOID, int intQtnID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // The deposit's money row is keyed by DOC_TYPE_SO_DEPOSITE and the order ID.
                Exec(trans, "delete from money_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", gConst.DOC_TYPE_SO_DEPOSITE, "@id", strSOID);
                DeleteReceiptsFromDoc(trans, gConst.DOC_TYPE_SO_DEPOSITE, strSOID);
                Exec(trans, "delete from so_detail where soid=@id and owner_id=@owner_id", "@id", strSOID);
                Exec(trans, "delete from so where soid=@id and owner_id=@owner_id", "@id", strSOID);
                // Zero or a negative intQtnID means the order was not made from a quotation.
                if (intQtnID > 0)
                {
                    Exec(trans, "update sq set status_id=@status_id where sqid=@sqid and owner_id=@owner_id", "@status_id", gConst.QTN_STATUS_QUOTED, "@sqid", intQtnID);
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A purchase receipt or return (intVoucherType gConst.DOC_TYPE_PURCHASE_RECEIPT / DOC_TYPE_PR):
        /// its stock rows, money rows (goods and shipping), the payments made from it and its
        /// payment links; then the received quantities of its purchase order are recounted.
        /// </summary>
        public static bool DeletePI(string strPIID, string strVoucherDate, int intVoucherType, string strPOID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                if (!CostClass.UpdateFlagWhenDeleteVoucher(trans, strVoucherDate, intVoucherType, strPIID))
                {
                    Rollback(trans);
                    return false;
                }
                Exec(trans, "delete from stock_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", intVoucherType, "@id", strPIID);
                // One statement removes both the goods row and the shipping cost row of the
                // receipt, which share the voucher ID.
                Exec(trans, "delete from money_io where voucher_type_id in (@type,@type_shipping) and voucher_id=@id and owner_id=@owner_id",
                    "@type", intVoucherType, "@type_shipping", gConst.DOC_TYPE_RI_SHIPPING, "@id", strPIID);
                DeletePaymentsFromDoc(trans, intVoucherType, strPIID);
                Exec(trans, "delete from make_payment_vs_receive_items where piid=@id and owner_id=@owner_id", "@id", strPIID);
                Exec(trans, "delete from pi where piid=@id and owner_id=@owner_id", "@id", strPIID);
                // strPOID is parsed with int.Parse. A non-numeric value throws, and the catch
                // rolls back, while a negative value skips the recount.
                if (strPOID != null && strPOID.Length > 0 && int.Parse(strPOID) >= 0)
                {
                    // Recounts the order's received quantities inside the same transaction, after
                    // the receipt rows are gone.
                    if (!PurchaseClass.UpdateRecQty(trans, strPOID))
                    {
                        Rollback(trans);
                        return false;
                    }
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A purchase order, its lines and its deposit (money row and payments); for an order made
        /// from sales orders (intFromSO != 0) the purchased quantities of those sales order lines
        /// (colGoodsChose, the order's lines) are recounted afterwards.
        /// </summary>
        public static bool DeletePO(string strPOID, int intFromSO, ObservableCollection<GoodsChoseClass> colGoodsChose)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                Exec(trans, "delete from money_io where voucher_type_id=@type and voucher_id=@id and owner_id=@owner_id", "@type", gConst.DOC_TYPE_PO_DEPOSITE, "@id", strPOID);
                DeletePaymentsFromDoc(trans, gConst.DOC_TYPE_PO_DEPOSITE, strPOID);
                Exec(trans, "delete from make_payment_vs_receive_items where poid=@id and owner_id=@owner_id", "@id", strPOID);
                // The merged line table is cleared along with the plain lines, before the order
                // header.
                Exec(trans, "delete from po_detail_merge where poid=@id and owner_id=@owner_id", "@id", strPOID);
                Exec(trans, "delete from po_detail where poid=@id and owner_id=@owner_id", "@id", strPOID);
                Exec(trans, "delete from po where poid=@id and owner_id=@owner_id", "@id", strPOID);
                // The deletion is committed before the sales order recount, which runs outside the
                // transaction.
                trans.Commit();
                // Clearing trans keeps the catch from rolling back an already committed
                // transaction, because Rollback ignores null.
                trans = null;
                if (intFromSO != 0 && colGoodsChose != null)
                {
                    // A negative result returns false even though the order is already deleted.
                    if (PurchaseToSOClass.UpdatePurchaedQtyForSO(colGoodsChose) < 0) return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Thin wrappers pass each inventory table, its row_id key and its document type to
        /// DeleteStockVoucher.
        /// </summary>
        public static bool DeleteGoodsTransfer(string strID, string strVoucherDate)
        {
            return DeleteStockVoucher("goods_transfer", "row_id", strID, strVoucherDate, gConst.DOC_TYPE_INVENTORY_TRANSFER);
        }

        public static bool DeleteStockCount(string strID, string strVoucherDate)
        {
            return DeleteStockVoucher("stock_count", "row_id", strID, strVoucherDate, gConst.DOC_TYPE_INVENTORY_ADJUSTMENT);
        }

        public static bool DeleteInternalStockIn(string strID, string strVoucherDate)
        {
            return DeleteStockVoucher("internal_stockin", "row_id", strID, strVoucherDate, gConst.DOC_TYPE_IGR);
        }

        public static bool DeleteInternalStockOut(string strID, string strVoucherDate)
        {
            return DeleteStockVoucher("internal_stockout", "row_id", strID, strVoucherDate, gConst.DOC_TYPE_IGI);
        }

        /// <summary>
        /// A receipt, its money row and its links; the received amounts and status of the sales
        /// bills it paid are recounted, and a sales order deposit it recorded is cleared.
        /// </summary>
        public static bool DeleteReceivePayment(string strRPID, int intFromDocType, int intFromDocID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // The linked sales bills must be read before DeleteReceipt removes the links, or
                // the recount below would get an empty list. Only sbid values above zero are
                // taken.
                string strSBIDs = GetIDList(trans, "select distinct sbid from receive_payement_vs_invoice where rpid=@id and owner_id=@owner_id and sbid>0", "@id", strRPID);
                DeleteReceipt(trans, strRPID);
                // a sales order deposit is gone with its receipt
                if (intFromDocType == gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    // intFromDocID is used as the sales order ID when the receipt was that order's
                    // deposit.
                    Exec(trans, "update so set deposit=0 where soid=@soid and owner_id=@owner_id", "@soid", intFromDocID);
                }
                // A negative result from the recount rolls back the receipt deletion as well.
                if (sysFun.UpdateSalesAmountReceived(gConst.MSG_ID_SB, strSBIDs, trans) < 0)
                {
                    Rollback(trans);
                    return false;
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A payment, its money row and its links; the paid amounts and status of the purchase
        /// receipts it paid are recounted, and a purchase order deposit it recorded is cleared.
        /// </summary>
        public static bool DeleteMakePayment(string strPaymentID, int intFromDocType, int intFromDocID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // As in DeleteReceivePayment, the paid purchase receipts are collected before
                // their links are deleted.
                string strPIIDs = GetIDList(trans, "select distinct piid from make_payment_vs_receive_items where payment_id=@id and owner_id=@owner_id and piid>0", "@id", strPaymentID);
                DeletePaymentBill(trans, strPaymentID);
                // a purchase order deposit is gone with its payment
                if (intFromDocType == gConst.DOC_TYPE_PO_DEPOSITE)
                {
                    // intFromDocID is the purchase order ID when the payment was that order's
                    // deposit.
                    Exec(trans, "update po set deposit=0 where poid=@poid and owner_id=@owner_id", "@poid", intFromDocID);
                }
                if (sysFun.UpdatePurchaseAmountPaid(gConst.MSG_ID_PURCHASE_RECEIPT, strPIIDs, trans) < 0)
                {
                    Rollback(trans);
                    return false;
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Income and expense go through DeleteMoneyVoucher with their table, key column and
        /// document type.
        /// </summary>
        public static bool DeleteIncome(string strID)
        {
            return DeleteMoneyVoucher("income", "income_id", strID, gConst.DOC_TYPE_INCOME);
        }

        public static bool DeleteExpense(string strID)
        {
            return DeleteMoneyVoucher("expense", "expense_id", strID, gConst.DOC_TYPE_EXPENSE);
        }
        #endregion

        #region master data
        public static bool GoodsIsUsed(string strGoodsID)
        {
            return sysFun.GoodsIsUsed(strGoodsID, false);
        }

        /// <summary>
        /// A goods with its opening stock, pictures, details, batches, alerts and customer prices.
        /// </summary>
        public static bool DeleteGoods(bool blnNeedCloseCnn, string strGoodsID)
        {
            MySqlTransaction trans = null;
            try
            {
                if (blnNeedCloseCnn) MysqlClass.CloseCnn();
                trans = MysqlClass.Connection.BeginTransaction();
                // Child tables keyed by goods_id are cleared before the goods row. A further table
                // of that kind belongs in this array.
                string[] arrTable = { "goods_initial", "goods_pic", "goods_detail", "goods_batch_no", "goods_inventory_alert", "customer_exclusive_price" };
                foreach (string strTable in arrTable)
                {
                    Exec(trans, "delete from " + strTable + " where goods_id=@id and owner_id=@owner_id", "@id", strGoodsID);
                }
                int intRet = Exec(trans, "delete from goods where goods_id=@id and owner_id=@owner_id", "@id", strGoodsID);
                trans.Commit();
                // The commit happens either way; true only when the goods row itself existed.
                return intRet > 0;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Customers (comma-separated ids) with their addresses, contacts and exclusive prices,
        /// inside the caller's transaction; returns the number of customers deleted, -1 on error.
        /// </summary>
        public static int ExecDeleteCustomerProess(MySqlTransaction trans, string strCustomerIDs)
        {
            try
            {
                int intRet = 0;
                // Entries are split on commas, with empty ones dropped and each one trimmed. "3,
                // 8,,12" gives the three IDs 3, 8 and 12.
                foreach (string strID in strCustomerIDs.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Exec(trans, "delete from customer_supplier_addr where customer_supplier_id=@id and owner_id=@owner_id", "@id", strID.Trim());
                    Exec(trans, "delete from customer_supplier_contact where customer_supplier_id=@id and owner_id=@owner_id", "@id", strID.Trim());
                    Exec(trans, "delete from customer_exclusive_price where customer_id=@id and owner_id=@owner_id", "@id", strID.Trim());
                    // Only the customer_supplier deletions are counted. If one of three IDs is
                    // missing, the result is 2.
                    intRet += Exec(trans, "delete from customer_supplier where row_id=@id and owner_id=@owner_id", "@id", strID.Trim());
                }
                return intRet;
            }
            catch (Exception ex)
            {
                // Errors are shown and reported as -1 without a rollback. The transaction belongs
                // to the caller.
                MessageBox.Show(ex.Message);
            }
            return -1;
        }

        public static bool DeleteCustomer(string strCustomerID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // Both -1 and 0, no customer removed, roll back. strCustomerID may hold several
                // comma-separated IDs.
                if (ExecDeleteCustomerProess(trans, strCustomerID) <= 0)
                {
                    Rollback(trans);
                    return false;
                }
                trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        public static bool DeleteSupplier(string strSupplierID)
        {
            MySqlTransaction trans = null;
            try
            {
                trans = MysqlClass.Connection.BeginTransaction();
                // Addresses and contacts go first. Unlike the customer path, no exclusive prices
                // are deleted.
                Exec(trans, "delete from customer_supplier_addr where customer_supplier_id=@id and owner_id=@owner_id", "@id", strSupplierID);
                Exec(trans, "delete from customer_supplier_contact where customer_supplier_id=@id and owner_id=@owner_id", "@id", strSupplierID);
                int intRet = Exec(trans, "delete from customer_supplier where row_id=@id and owner_id=@owner_id", "@id", strSupplierID);
                trans.Commit();
                // Commits in every case and reports true only when the supplier row existed.
                return intRet > 0;
            }
            catch (Exception ex)
            {
                Rollback(trans);
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A warehouse with its inventory alerts.
        /// </summary>
        public static bool DeleteWarehouse(string strID)
        {
            try
            {
                // Runs outside a transaction, so the alerts stay deleted even when the warehouse
                // row is not removed.
                Exec(null, "delete from goods_inventory_alert where warehouse_id=@id and owner_id=@owner_id", "@id", strID);
                if (DeleteRecord("warehouse", "warehouse_id", strID))
                {
                    // The global reload flag is set only after a successful delete.
                    gVar.NeedReloadWarehouse = true;
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Each one-liner deletes a single owner-scoped record by its table and key column through
        /// DeleteRecord.
        /// </summary>
        public static bool DeleteCurrency(string strID) { return DeleteRecord("currency", "row_id", strID); }
        public static bool DeleteDeliveryMethod(string strID) { return DeleteRecord("delivery_way", "row_id", strID); }
        public static bool DeleteDeliveryStatus(string strID) { return DeleteRecord("delivery_status", "row_id", strID); }
        public static bool DeleteEmployee(string strID) { return DeleteRecord("employee", "row_id", strID); }
        public static bool DeleteExpenseCategory(string strID) { return DeleteRecord("expense_category", "category_id", strID); }
        public static bool DeleteIncomeCategory(string strID) { return DeleteRecord("income_category", "category_id", strID); }
        public static bool DeletePaymentTerms(string strID) { return DeleteRecord("payment_terms", "row_id", strID); }
        public static bool DeleteRole(string strID) { return DeleteRecord("role", "role_id", strID); }
        public static bool DeleteRoute(string strID) { return DeleteRecord("route", "row_id", strID); }
        public static bool DeleteSA(string strID) { return DeleteRecord("settlement_account", "account_id", strID); }
        public static bool DeleteUnit(string strID) { return DeleteRecord("unit", "unit_id", strID); }
        #endregion
    }
}
