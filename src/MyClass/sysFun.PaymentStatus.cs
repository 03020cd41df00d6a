/*
 * Computes payment status codes for sales bills (sb) and purchase invoices (pi), and writes
 * payment records and payment totals back to the database. GetAllRPIDForSB and
 * GetAllPaymentIDForPIID gather the payment ids linked to one document as comma-separated strings.
 * The four Update methods each take a comma-separated list of document ids and sum the linked
 * payments per document with a left join. They classify each document with GetPaymentStatus and
 * send the resulting update statements in batches of up to 500. SavePurchasePayment adds, edits or
 * removes the payment_bill, money_io and make_payment_vs_receive_items rows for one purchase
 * source document, then calls UpdatePurchaseAmountPaid so the invoice totals match the link table.
 * Every method catches its exceptions, shows them in a message box and reports them through -1, 1
 * or an empty result.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace seltalor.MyClass
{
    partial class sysFun
    {

        /// <summary>
        /// Returns the distinct receipt ids linked to one sales bill as a comma-separated string.
        /// Link rows whose from_doc_type_id is the sales-order-deposit type are left out. For
        /// linked ids 5 and 9 the result is "5,9". An empty string comes back when no link exists
        /// and also when the query throws.
        /// </summary>
        public static string GetAllRPIDForSB(string strSBID)
        {
            string strAllRPID = "";
            try
            {
                // strSBID and the owner id are concatenated into the SQL text, so strSBID has to
                // be a single bare numeric id.
                DataTable aTBL = MysqlClass.GetDataTable("select distinct rpid from receive_payement_vs_invoice "
                + " where owner_id=" + gVar.gstrOwnerID + " and sbid=" + strSBID + " and from_doc_type_id !=" + gConst.DOC_TYPE_SO_DEPOSITE.ToString());
                if (aTBL.Rows.Count == 0)
                {
                    return "";
                }
                for (int i = 0; i <= aTBL.Rows.Count - 1; i++)
                {
                    // The comma is written before every value except the first, so the string has
                    // no leading or trailing separator.
                    if (i > 0) { strAllRPID += ","; }
                    strAllRPID += aTBL.Rows[i]["rpid"].ToString();
                }
            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return strAllRPID;
        }
        /// <summary>
        /// Purchase counterpart of GetAllRPIDForSB. It lists the distinct payment_id values linked
        /// to one purchase invoice, leaves out PO-deposit link rows, and returns "" when nothing is
        /// found or the query fails.
        /// </summary>
        public static string GetAllPaymentIDForPIID(string strPIID)
        {
            string strAllPaymentID = "";
            try
            {
                DataTable aTBL = MysqlClass.GetDataTable("select distinct payment_id from make_payment_vs_receive_items "
                + " where owner_id=" + gVar.gstrOwnerID + " and piid=" + strPIID + " and from_doc_type_id !=" + gConst.DOC_TYPE_PO_DEPOSITE.ToString());
                if (aTBL.Rows.Count == 0)
                {
                    return "";
                }
                for (int i = 0; i <= aTBL.Rows.Count - 1; i++)
                {
                    if (i > 0) { strAllPaymentID += ","; }
                    strAllPaymentID += aTBL.Rows[i]["payment_id"].ToString();
                }
            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return strAllPaymentID;
        }

        /// <summary>
        /// Classifies a purchase document from its total and paid amounts, both parsed from
        /// strings. Amount 100 with paid 120 gives overpayment, paid 100 gives paid, paid 40 gives
        /// partially paid and paid 0 gives unpaid. Equality is tested before the unpaid case, so
        /// amount 0 with paid 0 counts as paid. Amount 0 with paid 30 falls through to unpaid,
        /// because the overpayment branch needs a nonzero amount and 30 &lt; 0 is false.
        /// </summary>
        public static int GetPurchasePaymentStatus(int intMsgID, string strAmount, string strPaid)
        {
            // -1 is returned only when a string fails to parse. Every pair that parses lands in
            // exactly one of the four branches.
            int intStatus = -1;
            try
            {
                decimal decAmount = decimal.Parse(strAmount);
                decimal decPaid = decimal.Parse(strPaid);
                if (decPaid > decAmount && decAmount != decimal.Zero && decPaid != decimal.Zero)
                {
                    intStatus = gConst.STATUS_OVERPAYMENT;
                }
                else if (decPaid == decAmount)
                {
                    intStatus = gConst.STATUS_PAID;
                }
                else if (decPaid < decAmount && decPaid != decimal.Zero)
                {
                    intStatus = gConst.STATUS_PARTIALLY_PAID;
                }
                else
                {
                    intStatus = gConst.STATUS_UNPAID;
                }

            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return intStatus;
        }

        /// <summary>
        /// 解析来静参考PaymentStatusValues类
        /// </summary>
        public static int GetPaymentStatus(int intMsgID, string strAmount, string strPaid)
        {
            // Sales-side classifier used by all four Update methods. Unlike
            // GetPurchasePaymentStatus, overpayment does not need a nonzero amount, so amount 0
            // with paid 30 gives STATUS_OVERPAYMENT here. Comparisons use signed values: amount
            // -100 with paid -50 also counts as overpayment, because -50 > -100. A parse failure
            // shows the message and returns -1.
            int intStatus = -1;
            try
            {
                decimal decAmount = decimal.Parse(strAmount);
                decimal decPaid = decimal.Parse(strPaid);
                if (decPaid > decAmount && decPaid != decimal.Zero)
                {
                    intStatus = gConst.STATUS_OVERPAYMENT; // 20100204 新规定销售POS消费时会overpaid
                }
                else if (decPaid == decAmount)
                {
                    // Amount 0 with paid 0 lands here as paid, because the overpayment test needs
                    // a nonzero paid value.
                    intStatus = gConst.STATUS_PAID;
                }
                else if (decPaid < decAmount && decPaid != decimal.Zero)
                {
                    intStatus = gConst.STATUS_PARTIALLY_PAID;
                }
                else if (((intMsgID == gConst.MSG_ID_PURCHASE_RECEIPT) || (intMsgID == gConst.MSG_ID_SB) || (intMsgID == gConst.MSG_ID_PURCHASE_RETURN) || (intMsgID == gConst.MSG_ID_SR) || (intMsgID == gConst.MSG_ID_PICKING))
                    && (gVar.gLicense != null && gVar.gLicense.CanUsePickup == 1 && gVar.SysPara != null && gVar.SysPara.EnabledPicking))
                {
                    // This branch is reached only when paid is 0 and amount is nonzero, since any
                    // nonzero paid value is caught above. For the five listed message types, with
                    // pickup licensed and picking enabled, a picking document becomes
                    // STATUS_PICKED and the other four types stay unpaid.
                    if (intMsgID == gConst.MSG_ID_PICKING)
                    {
                        intStatus = gConst.STATUS_PICKED;
                    }
                    else
                    {
                        intStatus = gConst.STATUS_UNPAID;
                    }
                }
                else
                {
                    // Paid is 0 with a nonzero amount, and either the message type is not one of
                    // the five or the pickup settings don't allow picking.
                    intStatus = gConst.STATUS_UNPAID;
                }
            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return intStatus;
        }

        /// <summary>
        /// 重新写SB的Amount Received
        /// </summary>
        public static int UpdateSalesAmountReceived(int intMsgID, string strAllSBID, MySqlTransaction trans)
        {
            // Accumulates the update statements for the current batch, separated by ';', until
            // they are sent through ExecuteSQL on trans.
            string strSQLExec = "";
            string strPaymentSum, strAmount;
            DataTable aTBL;
            int intCount = 0;
            // intResult stays -1 if an exception is thrown before any batch runs. Otherwise it
            // holds the result of the last batch sent.
            int intStatusCode, intResult = -1;
            try
            {
                // A null or empty id list counts as success (1) and writes nothing.
                if (strAllSBID == null || strAllSBID.Length <= 0)
                {
                    //no way to update
                    return 1;
                }
                // strAllSBID goes straight into the IN list, so it must be comma-separated numeric
                // ids such as "12,15". The left join keeps bills that have no payment rows, and
                // their sum is NULL. Link rows of every from_doc_type_id are summed, so the
                // deposit deduction rows inserted by SaveSalesPayment count toward
                // amount_received.
                aTBL = MysqlClass.GetDataTable("select distinct sb.sbid,sb.total_amount_after_discount as total_amount_new " 
                + " ,sum(receive_payement_vs_invoice.payment) as total_payment_new " 
                + " from sb "  
                + " left join receive_payement_vs_invoice "
                + " on sb.sbid=receive_payement_vs_invoice.sbid "
                + " where sb.sbid in (" + strAllSBID + ") and sb.owner_id=" + gVar.gstrOwnerID + " group by sb.sbid");
                // Finding no bill for this owner is also reported as 1.
                if (aTBL.Rows.Count <= 0)
                {
                    return 1;
                }

                for (int i = 0; i <= aTBL.Rows.Count - 1; i++)
                {
                    intCount++;
                    // Only statements after the first in a batch get a leading ';'. intCount is
                    // reset at each flush, so a new batch does not start with a separator.
                    if (intCount > 1) { strSQLExec += ";"; }
                    
                    strPaymentSum = aTBL.Rows[i]["total_payment_new"].ToString();
                    // A NULL sum reads back as an empty string and is replaced by "0". The bill is
                    // then written with amount_received 0 and classified against that value.
                    if (strPaymentSum == null || strPaymentSum.Length <= 0)
                    {
                        strPaymentSum = "0";
                    }
                    strAmount = aTBL.Rows[i]["total_amount_new"].ToString();
                    // The same intMsgID is used for every bill in the list, so picking-related
                    // status only applies when the caller passes the picking message type.
                    intStatusCode = GetPaymentStatus(intMsgID, strAmount, strPaymentSum);
                    strSQLExec += "update sb set amount_received=" + gFun.StandardSQLNumber(strPaymentSum);
                    // When GetPaymentStatus returns -1 (the totals don't parse), status_id is left
                    // as it is, but amount_received is still written.
                    if (intStatusCode >= 0) { strSQLExec += ",status_id=" + intStatusCode.ToString(); }
                    strSQLExec += " where sbid=" + aTBL.Rows[i]["sbid"].ToString();
                    // For example, 1,200 bills flush after rows 500 and 1,000. The remaining 200
                    // statements are sent after the loop.
                    if (intCount >= 500)
                    {
                        intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                        // A negative result returns -1 at once. Batches sent earlier have already
                        // run on trans.
                        if (intResult < 0)
                        {
                            return (-1);
                        }
                        intCount = 0;
                        strSQLExec = "";
                    }
                }
                // Sends the final partial batch. It is skipped when the row count was an exact
                // multiple of 500.
                if (strSQLExec.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                    if (intResult < 0)
                    {
                        return (-1);
                    }
                }

            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Purchase counterpart of UpdateSalesAmountReceived. It sums make_payment_vs_receive_items
        /// per pi, compares the sum with pi.total_amount, and writes amount_paid and status_id.
        /// Batching and return values are the same: 1 for nothing to do, -1 on failure, otherwise
        /// the last batch result.
        /// </summary>
        public static int UpdatePurchaseAmountPaid(int intMsgID, string strAllPIID, MySqlTransaction trans)
        {
            string strSQLExec = "";
            string strPaymentSum, strAmount;
            DataTable aTBL;
            int intCount = 0;
            int intStatusCode, intResult = -1;
            try
            {
                if (strAllPIID == null || strAllPIID.Length <= 0)
                {
                    //no way to update
                    return 1;
                }
                // Link rows of every from_doc_type_id are summed, including the payment_id -1
                // deposit deduction row that SavePurchasePayment inserts, so that deduction raises
                // amount_paid.
                aTBL = MysqlClass.GetDataTable("select distinct pi.piid,pi.total_amount as total_amount_new " 
                + " ,sum(make_payment_vs_receive_items.payment) as total_payment_new " 
                + " from pi " 
                + " left join make_payment_vs_receive_items "
                + " on pi.piid=make_payment_vs_receive_items.piid "
                + " where pi.piid in (" + strAllPIID + ") and pi.owner_id=" + gVar.gstrOwnerID + " group by pi.piid");
                if (aTBL.Rows.Count <= 0)
                {
                    return 1;
                }
                for (int i = 0; i <= aTBL.Rows.Count - 1; i++)
                {
                    intCount++;
                    if (intCount > 1) { strSQLExec += ";"; }
                    strPaymentSum = aTBL.Rows[i]["total_payment_new"].ToString();
                    if (strPaymentSum == null || strPaymentSum.Length <= 0)
                    {
                        strPaymentSum = "0";
                    }
                    strAmount = aTBL.Rows[i]["total_amount_new"].ToString();
                    // Status comes from GetPaymentStatus, not GetPurchasePaymentStatus. A pi with
                    // total 0 and a positive payment therefore becomes STATUS_OVERPAYMENT here.
                    intStatusCode = GetPaymentStatus(intMsgID, strAmount, strPaymentSum);
                    strSQLExec += "update pi set amount_paid=" + gFun.StandardSQLNumber(strPaymentSum);
                    if (intStatusCode >= 0) { strSQLExec += ",status_id=" + intStatusCode.ToString(); }
                    strSQLExec += " where piid=" + aTBL.Rows[i]["piid"].ToString();
                    if (intCount >= 500)
                    {
                        intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                        if (intResult < 0)
                        {
                            return (-1);
                        }
                        intCount = 0;
                        strSQLExec = "";
                    }
                }
                if (strSQLExec.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                    if (intResult < 0)
                    {
                        return (-1);
                    }
                }

            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Recomputes only status_id for each listed pi from its total and summed payments, leaving
        /// amount_paid untouched. Neither the select nor the update filters on owner_id.
        /// </summary>
        public static int UpdatePIPaymentStatusID(int intMsgID, string strAllPIID, MySqlTransaction trans)
        {
            string strSQLExec = "";
            string strPaymentSum, strAmount;
            DataTable aTBL;
            int intCount = 0;
            int intStatusCode, intResult = -1;

            try
            {
                if (strAllPIID == null || strAllPIID.Length <= 0)
                {
                    //no way to update
                    return 1;
                }
                aTBL = MysqlClass.GetDataTable("select distinct pi.piid,pi.total_amount as total_amount_new " 
                + " ,sum(make_payment_vs_receive_items.payment) as total_payment_new " 
                + " from pi "  
                + " left join make_payment_vs_receive_items "
                + " on pi.piid=make_payment_vs_receive_items.piid "
                + " where pi.piid in (" + strAllPIID + ")" + " group by pi.piid");
                if (aTBL.Rows.Count == 0)
                {
                    return 1;
                }
                for (int i = 0; i <= aTBL.Rows.Count - 1; i++)
                {
                    intCount++;
                    if (intCount > 1) { strSQLExec += ";"; }
                    
                    strPaymentSum = aTBL.Rows[i]["total_payment_new"].ToString();
                    if (strPaymentSum == null || strPaymentSum.Length <= 0)
                    {
                        strPaymentSum = "0";
                    }
                    strAmount = aTBL.Rows[i]["total_amount_new"].ToString();
                    intStatusCode = GetPaymentStatus(intMsgID, strAmount, strPaymentSum);
                    // status_id is written with whatever GetPaymentStatus returned, including -1
                    // when the totals fail to parse.
                    strSQLExec += "update pi set status_id=" + intStatusCode.ToString();
                    strSQLExec += " where piid=" + aTBL.Rows[i]["piid"].ToString();
                    // Flushes every 500 statements, as in the other Update methods. A negative
                    // execution result stops the method with -1.
                    if (intCount >= 500)
                    {
                        intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                        if (intResult < 0)
                        {
                            return (-1);
                        }
                        intCount = 0;
                        strSQLExec = "";
                    }
                }
                if (strSQLExec.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                    if (intResult < 0)
                    {
                        return (-1);
                    }
                }
            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Recomputes only status_id for each listed sales bill from total_amount_after_discount
        /// and its summed receipts. amount_received is not changed.
        /// </summary>
        public static int UpdateSBStatusID(int intMsgID, string strAllSBID, MySqlTransaction trans)
        {
            string strSQLExec = "";
            string strPaymentSum, strAmount;
            DataTable aTBL;
            int intCount = 0;
            int intStatusCode, intResult = -1;
            try
            {
                if (strAllSBID == null || strAllSBID.Length <= 0)
                {
                    //no way to update
                    return 1;
                }
                // The select is not limited by owner, but each update adds owner_id. A bill
                // belonging to another owner is read, but its update matches no row.
                aTBL = MysqlClass.GetDataTable("select distinct sb.sbid,sb.total_amount_after_discount as total_amount_new "
                + " ,sum(receive_payement_vs_invoice.payment) as total_payment_new "
                + " from sb " 
                + " left join receive_payement_vs_invoice "
                + " on sb.sbid=receive_payement_vs_invoice.sbid "
                + " where sb.sbid in (" + strAllSBID + ")" + " group by sb.sbid");
                if (aTBL.Rows.Count == 0)
                {
                    return 1;
                }

                for (int i = 0; i <= aTBL.Rows.Count - 1; i++)
                {
                    intCount++;
                    if (intCount > 1) { strSQLExec += ";"; }
                    
                    strPaymentSum = aTBL.Rows[i]["total_payment_new"].ToString();
                    if (strPaymentSum == null || strPaymentSum.Length <= 0)
                    {
                        strPaymentSum = "0";
                    }
                    strAmount = aTBL.Rows[i]["total_amount_new"].ToString();
                    intStatusCode = GetPaymentStatus(intMsgID, strAmount, strPaymentSum);
                    // As in UpdatePIPaymentStatusID, the status code is written without checking
                    // it for -1.
                    strSQLExec += "update sb set status_id=" + intStatusCode.ToString()
                     + " where sbid=" + aTBL.Rows[i]["sbid"].ToString() + " and owner_id=" + gVar.gstrOwnerID;
                    if (intCount >= 500)
                    {
                        intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                        if (intResult < 0)
                        {
                            return (-1);
                        }
                        intCount = 0;
                        strSQLExec = "";
                    }
                }
                if (strSQLExec.Length > 0)
                {
                    intResult = MysqlClass.ExecuteSQL(strSQLExec, trans, false);
                    if (intResult < 0)
                    {
                        return (-1);
                    }
                }

            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return intResult;
        }

        /// <summary>
        /// Builds the money_io remark from a language text chosen by the source document type,
        /// followed by the voucher number. Only the two deposit types put a comma between the text
        /// and the number. Types not listed get an empty string.
        /// </summary>
        public static string GetRemarkOfMoneyIO(int intFromDocTypeID, string strVoucherNo)
        {
            string strReturn = "";
            try
            {
                switch (intFromDocTypeID)
                {
                    case gConst.DOC_TYPE_PO_DEPOSITE:
                    case gConst.DOC_TYPE_SO_DEPOSITE:
                        strReturn = gFun.ReadTextFromLanguage("11226") + "," + strVoucherNo;
                        break;

                    case gConst.DOC_TYPE_SB:
                        // The sales-bill text depends on whether the international variant is
                        // installed.
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            strReturn = gFun.ReadTextFromLanguage("10897") + strVoucherNo; // "Link with DN# "
                        }
                        else
                        {
                            strReturn = gFun.ReadTextFromLanguage("10244") + strVoucherNo;// "Link with receive payment no "
                        }
                        break;

                    case gConst.DOC_TYPE_TRANSFER_MONEY:
                        strReturn = gFun.ReadTextFromLanguage("11110") + strVoucherNo; // "由现金银行转账而来"
                        break;

                    case gConst.DOC_TYPE_MANAGE_CIVIL_AFFAIR:
                        strReturn = gFun.ReadTextFromLanguage("10082") + strVoucherNo; // "来自员工社保/公积金管理的政府扣款"
                        break;

                    case gConst.DOC_TYPE_EXCHANGE_MONEY:
                        strReturn = gFun.ReadTextFromLanguage("11304") + strVoucherNo;// "来自汇率兑换货币，调整累加时间";
                        break;

                    default:
                        strReturn = "";
                        break;
                }
            }
            catch (Exception Exc)
            {
                MessageBox.Show(Exc.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// 储存采购付款和采购退单付款的付款情况
        /// </summary>
        public static int SavePurchasePayment(int intMsgID, int intOPType, MySqlTransaction transaction,
            string strDocID, string strCSID, DateTime oDatePayment, string strPaymentDate, string strVoucherNo,
            decimal decPayment, string strPaymentModeID, string strPayerID, int intFromDocTypeID,
            string strFromDocID, string strPOID, int intCurrencyID = -1, string strExRate = "1",
            decimal decOrderDeposit = 0, decimal decDepositDeduction = 0, bool blnIsPurchaseReturn = false)
        {
            // Holds the latest ExecuteSQL or helper result, which is what the caller receives. -1
            // means failure.
            int intResult = -1;
            string strSQLTemp = null;
            string strPaymentID = null;
            ResultClass aResultClass;
            decimal decPaymentReal;
            string strSourcePaidReal, strPaidReal;
            string strMoneyIOAmount = "0";
            string strAccountPeriod;
            string strDocNo;
            string strRemarkText;
            string strPiID = null;
            bool blnAlreadyExist = false;
            bool blnUpdatePaid = false;
            bool blnNoPaymentPosition = false;

            try
            {
                if (decPayment == 0)
                {
                    // A zero payment keeps 0 for due_added as well.
                    decPaymentReal = decPayment;
                }
                else
                {
                    // decPaymentReal is the signed amount written to money_io.due_added. It is
                    // positive for a purchase return and negative otherwise, whatever sign
                    // decPayment had. For example, 150 or -150 on a purchase gives -150, and on a
                    // return gives 150. total_amount, paid and the link payment keep decPayment as
                    // passed.
                    if (blnIsPurchaseReturn) { decPaymentReal = System.Math.Abs(decPayment); }
                    else { decPaymentReal = -1 * System.Math.Abs(decPayment); }                   
                }
                
                // A zero amount means removing the existing payment, not storing a zero-value
                // record.
                blnNoPaymentPosition = (decPayment == 0);
                strPaidReal = gFun.StandardSQLNumber(decPayment.ToString());
                strSourcePaidReal = gFun.StandardSQLNumber(decPaymentReal.ToString());
                // Edit and add-from-order skip the lookup and so never find an existing payment. A
                // nonzero amount on these paths inserts new rows, and a zero amount leaves
                // payment_bill alone. Other op types reuse the newest payment_bill of the same
                // source document if there is one.
                if (intOPType == gConst.OP_TYPE_EDIT || intOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    blnAlreadyExist = false;
                }
                else
                {               
                    blnAlreadyExist = false;
                    aResultClass = MysqlClass.GetOneValue("select payment_id from payment_bill"
                    + " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intFromDocTypeID.ToString()
                    + " and from_doc_id=" + strFromDocID + " order by payment_id desc limit 0,1");
                    // A lookup error aborts with -1 before anything is written. Not found leaves
                    // blnAlreadyExist false and leads to an insert.
                    if (aResultClass.Code != gConst.RESULT_CODE_ERROR)
                    {
                        if (aResultClass.Code == gConst.RESULT_CODE_FOUND)
                        {
                            blnAlreadyExist = true; strPaymentID = aResultClass.Result;
                        }
                    }
                    else
                    {
                        return -1;
                    }
                }

                if (blnNoPaymentPosition)
                {
                    //'付款的金额是0，所以认为是删除付款资料
                    if (blnAlreadyExist)
                    {
                        // Removes the payment_bill, its money_io row and, for the listed source
                        // types, its link rows.
                        intResult = DeletePurchasePayment(transaction, strPaymentID,intFromDocTypeID, strFromDocID);
                    }
                    else
                    {
                        // Nothing to delete. Execution still continues to the amount_paid refresh
                        // below.
                        intResult = 1;
                    }
                }
                else
                {
                    
                    // A PO deposit is linked to the order with piid -1. Any other source is the pi
                    // itself, and poid falls back to -1 when no order id is passed.
                    if (intFromDocTypeID == gConst.DOC_TYPE_PO_DEPOSITE)
                    {
                        strPOID = strFromDocID;
                        strPiID = "-1";
                    }
                    else
                    {
                        if (strPOID == null || strPOID.Length <= 0)
                        {
                            strPOID = "-1";
                        }
                        strPiID = strFromDocID;
                    }
                    // Yields the first day of the payment month, formatted for SQL.
                    strAccountPeriod = GetAccountPeriod(strPaymentDate, true);
                    if (blnAlreadyExist)
                    {
                        strSQLTemp = "update payment_bill set  supplier_id=" + strCSID
                        + ",payer_id=" + strPayerID
                        + ",voucher_date=" + gFun.SngQuote(strPaymentDate)
                        + ",account_period=" + gFun.SngQuote(strAccountPeriod)
                        + ",total_amount=" + strPaidReal
                        + ",payment_mode_id=" + strPaymentModeID
                        + ",modified_by=" + gVar.gUser.UserID.ToString()
                        + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                        + ",currency_id=" + intCurrencyID.ToString()
                        + ",ex_rate=" + strExRate
                        + " where payment_id= " + strPaymentID
                        + " and owner_id=" + gVar.gstrOwnerID;

                        strSQLTemp += ";";

                        strSQLTemp = strSQLTemp + "update money_io set paid=" + strPaidReal
                        + ",due_added=" + strSourcePaidReal
                        + ",amount=" + strMoneyIOAmount
                        + ",settlement_account_id=" + strPaymentModeID
                        + ",customer_supplier_id=" + strCSID
                        + ",voucher_date=" + gFun.SngQuote(strPaymentDate)
                        + ",modified_by=" + gVar.gUser.UserID.ToString()
                        + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                        + ",currency_id=" + intCurrencyID.ToString()
                        + ",ex_rate=" + strExRate
                        + " where voucher_id= " + strPaymentID
                        + " and voucher_type_id = " + gConst.DOC_TYPE_MAKE_PAYMENT.ToString()
                        + " and owner_id=" + gVar.gstrOwnerID;

                        strSQLTemp += ";";
                        strSQLTemp = strSQLTemp + "update make_payment_vs_receive_items set payment=" + strPaidReal
                        + ",currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate
                        + " where owner_id=" + gVar.gstrOwnerID + " and payment_id=" + strPaymentID;
                        // Only link rows of this source document are changed, matched by poid for
                        // a deposit and by piid otherwise.
                        if (intFromDocTypeID == gConst.DOC_TYPE_PO_DEPOSITE)
                        {
                            strSQLTemp = strSQLTemp + " and poid=" + strFromDocID;
                        }
                        else
                        {
                            strSQLTemp = strSQLTemp + " and piid=" + strFromDocID;
                        }

                        intResult = MysqlClass.ExecuteSQL(strSQLTemp, null, false);
                        // The three statements are sent together, and only a result of 3
                        // continues. Any other value, failure or not, is returned to the caller
                        // unchanged and skips the amount_paid refresh.
                        if (intResult != 3)
                        {
                            return intResult;
                        }        
                    }
                    else
                    {
                        // Allocates the next voucher number for the make-payment document type
                        // from the payment date.
                        strDocNo = GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, oDatePayment, gConst.DOC_TYPE_MAKE_PAYMENT, false);
                        strSQLTemp = "insert into payment_bill(owner_id,supplier_id,payer_id"
                         + ",voucher_no,voucher_date,account_period,total_amount,payment_mode_id"
                         + ",from_doc_type,from_doc_id,created_by,currency_id,ex_rate) "
                         + "values(" + gVar.gstrOwnerID + "," + strCSID + "," + strPayerID
                         + "," + gFun.SngQuote(strDocNo) + "," + gFun.SngQuote(strPaymentDate) + "," + gFun.SngQuote(strAccountPeriod)
                         + "," + strPaidReal
                         + "," + strPaymentModeID + "," + intFromDocTypeID.ToString()
                         + "," + strFromDocID + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString()
                         + "," + strExRate + ")";
                                             
                        intResult = MysqlClass.ExecuteSQL(strSQLTemp, null, false);
                        if (intResult < 0)
                        {
                            return (intResult);
                        }
                        // The new key is read back as the newest payment_bill for this owner and
                        // source document, so it depends on that insert being the latest matching
                        // row.
                        strPaymentID = MysqlClass.GetOneFieldValue("select payment_id from payment_bill"
                        + " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type=" + intFromDocTypeID.ToString()
                        + " and from_doc_id=" + strFromDocID + " order by payment_id desc limit 0,1",false);
                        strRemarkText = GetRemarkOfMoneyIO(intFromDocTypeID, strVoucherNo);

                        // money_io.amount is always "0" in this method. The payment goes to paid,
                        // and its signed form goes to due_added.
                        strSQLTemp = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id"
                        + ",voucher_id,voucher_date,amount,paid,settlement_account_id,due_added"
                        + ",remark,created_by,currency_id,ex_rate) values(" + gVar.gstrOwnerID
                        + "," + strCSID + "," + gConst.DOC_TYPE_MAKE_PAYMENT.ToString() + "," + strPaymentID 
                        + "," + gFun.SngQuote(strPaymentDate) + "," + strMoneyIOAmount
                        + "," + strPaidReal + "," + strPaymentModeID + "," + strSourcePaidReal
                        + "," + gFun.SngQuote(strRemarkText) + "," + gVar.gUser.UserID.ToString()
                        + "," + intCurrencyID.ToString() + "," + strExRate + ")";
                        
                        strSQLTemp = strSQLTemp + ";";

                        strSQLTemp = strSQLTemp + "insert into make_payment_vs_receive_items"
                        + "(owner_id,payment_id,from_doc_type_id,piid,poid,payment,created_by,currency_id,ex_rate) values ("
                        + gVar.gstrOwnerID + "," + strPaymentID + "," +  intFromDocTypeID.ToString() + "," + strPiID + "," + strPOID
                        + "," + strPaidReal + "," + gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString()
                        + "," + strExRate + ")";

                        intResult = MysqlClass.ExecuteSQL(strSQLTemp, null, false);
                        // Both inserts must be reported as done (result 2), otherwise -1 is
                        // returned.
                        if (intResult != 2)
                        {
                            return -1;
                        }
                    }
                }

                // For a pi, as opposed to a PO deposit, the invoice's amount_paid is recalculated.
                // This also happens after a zero-payment delete.
                if (intFromDocTypeID != gConst.DOC_TYPE_PO_DEPOSITE)  // 因为收购才会使用deposit
                {
                    blnUpdatePaid = true;
                    strPiID = strFromDocID;
                    // When a pi created from an order uses part of that order's deposit, a
                    // separate link row with payment_id -1 and the PO document type records the
                    // deduction, which UpdatePurchaseAmountPaid then counts. Because
                    // add-from-order skips the lookup, this also runs when decPayment is 0.
                    if (decOrderDeposit > 0 && intOPType == gConst.OP_TYPE_ADD_FROM_ORDER && decDepositDeduction > decimal.Zero)
                    {
                        strSQLTemp = "insert into make_payment_vs_receive_items(owner_id,payment_id"
                         + ",from_doc_type_id,piid,currency_id,ex_rate,payment,poid,created_by)"
                         + " values(" + gVar.gstrOwnerID + ",-1"
                         + "," + gConst.DOC_TYPE_PO.ToString() + "," + strPiID
                         + "," + intCurrencyID.ToString()
                         + "," + strExRate + "," + gFun.StandardSQLNumber(decDepositDeduction.ToString()) 
                         + "," + strPOID + "," + gVar.gUser.UserID.ToString()
                         + ")";
                        intResult = MysqlClass.ExecuteSQL(strSQLTemp, null, false);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }               
               
                if (blnUpdatePaid && strPiID != null && strPiID.Length > 0)
                {
                    // strPiID is a single id here, which UpdatePurchaseAmountPaid accepts as a
                    // one-element IN list. Its result becomes this method's return value.
                    intResult = UpdatePurchaseAmountPaid(intMsgID, strPiID, transaction);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception Exc)
            {
                // Any exception, including one from the helpers, is reported as -1.
                intResult = -1;
                MessageBox.Show(Exc.Message);
            }
            return intResult;
        }
    }
}
