/*
 * Records sales payments and provides shared helpers for the document screens. SaveSalesPayment
 * follows the purchase flow: it finds or adds a receipt and writes the receipt, money_io and
 * receive_payement_vs_invoice rows. On a zero amount it removes them through DeleteSalesPayment,
 * and it finishes by calling UpdateSalesAmountReceived to refresh the bill's total and status. The
 * other methods fill combo boxes with document types, sort orders and delivery ways, map type ids
 * to language texts, and compose date-time strings. They also check inventory and goods usage,
 * read and write per-user ini settings, and test or remove the offline authorisation directory.
 * Failures are shown in a message box and turned into a default return value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using MySql.Data.MySqlClient;
namespace seltalor.MyClass
{
    partial class sysFun
    {
        // ==========================
        // 销售付款处理统一功能
        // ==========================
        public static int SaveSalesPayment(int intMsgID, int intOPType, MySqlTransaction transaction,
         string strDocID, string strCustomerID, DateTime oDatePayment, string strPaymentDate, string strVoucherNo, decimal decPayment,
         string strPaymentModeID, string strPayeeID, int intFromDocTypeID, string strFromDocID, string strSOID, int intCurrencyID, string strExRate, decimal decOrderDeposit, decimal decDepositDeduction=0, bool blnIsSalesReturn = false)
        {
            // Holds the latest ExecuteSQL or helper result returned to the caller. -1 means
            // failure.
            int intCode = -1;
            string strSQL = null;
            string strReceiptID = null;
            string strTotalAmount;
            Boolean blnAdd = false;
            string strAccountPeriod = null;
            string strNewVoucherNo = null;
            string strRemark;
            string strAmount = "0";
            string strDueAdded;
            string strSOIDForPayment = null;
            Boolean blnIsDelete = false;
            decimal decPaymentForDue;
            Boolean blnUpdateSales = false;


            try
            {
                // 决定是入账还是出账
                if(decPayment==0)
                    decPaymentForDue = decPayment;
                else
                {
                    // Sign for money_io.due_added: a sales return gives +|payment|, any other sale
                    // gives -|payment|. For example, decPayment 80 on a sale gives due_added -80,
                    // while total_amount and paid stay 80.
                    if (blnIsSalesReturn)
                        decPaymentForDue = Math.Abs(decPayment);
                    else
                        decPaymentForDue = 0 - Math.Abs(decPayment);
                }
                
                // 处理能被修改的数据
                blnIsDelete = (decPayment == 0);

                // 必须多加一个表示单位,不然记录数指变成科学数
                strTotalAmount = gFun.StandardSQLNumber(decPayment.ToString());

                // On the add path strReceiptID stays null. DeleteSalesPayment then returns 1
                // without deleting.
                strReceiptID = null;
                strDueAdded = gFun.StandardSQLNumber(decPaymentForDue.ToString());
           
                // The three add op types skip the lookup and treat the payment as new. Every other
                // op type, edit included, looks up the newest receipt of the same source document
                // and edits it if found or adds one if not. This differs from SavePurchasePayment,
                // where an edit skips the lookup.
                switch (intOPType)
                {
                    case gConst.OP_TYPE_ADD:
                    case gConst.OP_TYPE_ADD_FROM_QTN:
                    case gConst.OP_TYPE_ADD_FROM_ORDER:
                        blnAdd = true;
                        break;
                    default:
                        blnAdd = true;
                        // 通过原单据号来读取
                        ResultClass datResult = MysqlClass.GetOneValue("select receipt_id from receipt where owner_id=" + gVar.gstrOwnerID +
                            " and from_doc_type=" + intFromDocTypeID + " and from_doc_id=" + strFromDocID + " order by receipt_id desc limit 0,1");
                        switch (datResult.Code)
                        {
                            case gConst.RESULT_CODE_FOUND:
                                // 找到后，则表示已经付了一笔
                                blnAdd = false;
                                strReceiptID = datResult.Result;
                                break;
                            case gConst.RESULT_CODE_ERROR:
                                // A lookup error returns -1 before anything is written. Not found
                                // keeps blnAdd true.
                                return -1;
                        }
                        break;
                }

                // 处理记录是否已经存在
                if (blnIsDelete)
                {
                    // 删除记录
                    if (blnAdd)
                        intCode = 1;
                    else
                        intCode = DeleteSalesPayment(transaction, strReceiptID,intFromDocTypeID,strFromDocID);
                }
                else
                {
                    // 判断是销售退款还是销售付款
                    if (intFromDocTypeID == gConst.DOC_TYPE_SO_DEPOSITE)
                    {
                        // 标志为销售收款...
                        strSOID = strFromDocID;  // 操作单是销售单...
                        // For a deposit, the link row gets sbid -1 and soid set to the order.
                        // Otherwise sbid is the source bill and soid falls back to -1.
                        strSOIDForPayment = "-1";
                    }
                    else
                    {
                        if (strSOID == null || strSOID.Length <= 0)
                            strSOID = "-1";
                        strSOIDForPayment = strFromDocID;
                    }
                    // First day of the payment month in SQL format, since the format flag defaults
                    // to true.
                    strAccountPeriod = GetAccountPeriod(strPaymentDate);

                    if (blnAdd)
                    {
                        // 新增记录
                        strNewVoucherNo = GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, oDatePayment, gConst.DOC_TYPE_RECEIVE_PAYMENT);

                        strSQL = strSQL + "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,account_period,total_amount,payment_mode_id,from_doc_type,from_doc_id,created_by,currency_id,ex_rate) values(" +
                            gVar.gstrOwnerID +","+strCustomerID+ "," + strPayeeID +","+ gFun.SngQuote(strNewVoucherNo) + "," + gFun.SngQuote(strPaymentDate) + "," + gFun.SngQuote(strAccountPeriod) + "," + 
                            strTotalAmount + ","+strPaymentModeID+"," + intFromDocTypeID + "," + strFromDocID + "," +gVar.gUser.UserID+","+ intCurrencyID+","+strExRate+")";
                        intCode = MysqlClass.ExecuteSQL(strSQL);
                        // A non-positive result from the receipt insert stops the method before
                        // money_io or link rows are written.
                        if (intCode <= 0)
                            return -1;

                        // 取得主键
                        strReceiptID = MysqlClass.GetOneFieldValue("select receipt_id from receipt where owner_id=" + gVar.gstrOwnerID +
                          " and from_doc_type=" + intFromDocTypeID + " and from_doc_id=" + strFromDocID + " order by receipt_id desc limit 0,1", false);

                        // 货币记录
                        strRemark =GetRemarkOfMoneyIO(intFromDocTypeID, strVoucherNo);
                        // money_io.amount is "0". voucher_type_id is the literal 20, the same
                        // value DeleteSalesPayment matches when it removes this row.
                        strSQL = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,remark,created_by,currency_id,ex_rate) values(" +
                            gVar.gstrOwnerID + "," + strCustomerID + ",20," + strReceiptID + "," + gFun.SngQuote(strPaymentDate) + "," + strAmount + "," +
                            strTotalAmount + "," + strPaymentModeID +"," + strDueAdded + ","+ gFun.SngQuote(strRemark) + "," + gVar.gUser.UserID + "," + intCurrencyID + "," + strExRate +")";
                        strSQL += ";";
                        // 付款明细记录
                        strSQL += "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,soid,payment,created_by,currency_id,ex_rate) values (" +
                            gVar.gstrOwnerID + "," + strReceiptID + "," + intFromDocTypeID + "," + strSOIDForPayment + "," + strSOID + "," + strTotalAmount + "," + gVar.gUser.UserID + "," + intCurrencyID + "," + strExRate + ")";
                        intCode = MysqlClass.ExecuteSQL(strSQL);
                        // Both inserts must be reported as done (result 2), otherwise -1 is
                        // returned.
                        if (intCode != 2)
                            return -1;

                    } else
                    {
                        // 修改记录
                        strSQL = "update receipt set  customer_id=" + strCustomerID + ",payee_id=" + strPayeeID +",voucher_date=" + gFun.SngQuote(strPaymentDate) + ",account_period=" + gFun.SngQuote(strAccountPeriod) + ",total_amount=" + strTotalAmount + ",payment_mode_id=" + strPaymentModeID + ",modified_by=" +gVar.gUser.UserID +",modified_datetime="+gFun.SngQuote(gFun.GetNowDateTime())+ ",currency_id=" + intCurrencyID + ",ex_rate="+strExRate+" where receipt_id= " + strReceiptID+ " and owner_id="+gVar.gstrOwnerID;
                        // The receipt, money_io and link updates are joined into one statement
                        // string.
                        strSQL += ";";
                        // 修改货币记录
                        strSQL += "update money_io set paid="+ strTotalAmount + ",due_added="+strDueAdded+",amount=" + strAmount + ",settlement_account_id=" + strPaymentModeID + ",customer_supplier_id=" + strCustomerID + ",voucher_date=" + gFun.SngQuote(strPaymentDate) + ",modified_by=" +gVar.gUser.UserID + ",modified_datetime="+gFun.SngQuote(gFun.GetNowDateTime())+ ",currency_id=" + intCurrencyID + ",ex_rate=" +strExRate+ " where voucher_id= " + strReceiptID + " and voucher_type_id = 20 and owner_id="+ gVar.gstrOwnerID;
                        strSQL += ";";
                        // 修改付款明细记录
                        strSQL += "update receive_payement_vs_invoice set payment=" + strTotalAmount + ",currency_id=" + intCurrencyID + ",ex_rate=" + strExRate + " where owner_id=" + gVar.gstrOwnerID + " and rpid=" + strReceiptID;
                        // v1.0.3版要考虑销售退款是对销售单的单独退款情况
                        if (intFromDocTypeID == gConst.DOC_TYPE_SO_DEPOSITE)
                            strSQL += " and soid=" + strFromDocID;
                        else
                            strSQL += " and sbid=" + strFromDocID;
                        
                        intCode = MysqlClass.ExecuteSQL(strSQL);
                        // Only a result of 3 continues to the bill refresh. Any other value is
                        // returned unchanged.
                        if (intCode != 3)
                            return intCode;
                    }
                }
                

                // 处理定金字段   
                if (intFromDocTypeID != gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    // For a bill, as opposed to an order deposit, amount_received and status are
                    // recalculated afterwards. This also happens after a zero-payment delete.
                    blnUpdateSales = true;
                    strSOIDForPayment = strFromDocID;

                    // 定金
                    if (decOrderDeposit > decimal.Zero && intOPType == gConst.OP_TYPE_ADD_FROM_ORDER && decDepositDeduction>decimal.Zero)
                    {
                        // The deposit deduction row uses rpid -1 and the literal from_doc_type_id
                        // 6. UpdateSalesAmountReceived sums every link row, so the deduction
                        // counts toward amount_received. Under add-from-order this insert also
                        // runs when decPayment is 0.
                        strSQL = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,currency_id,ex_rate,payment,soid,created_by) values(" +
                           gVar.gstrOwnerID + ",-1,6," + strSOIDForPayment + ","+intCurrencyID + "," + strExRate + "," + gFun.StandardSQLNumber(decDepositDeduction.ToString()) + ","+strSOID+"," + gVar.gUser.UserID + ")";
                            intCode = MysqlClass.ExecuteSQL(strSQL);
                        if (intCode <= 0)
                            return -1;
                    }
                }

                if (blnUpdateSales && strSOIDForPayment != null && strSOIDForPayment.Length > 0)
                {
                    // strSOIDForPayment holds the single bill id, passed as a one-element IN list.
                    intCode = UpdateSalesAmountReceived(intMsgID, strSOIDForPayment, transaction);
                    if (intCode < 0)
                        return -1;
                }
            }
            catch (Exception err)
            {
                // Any exception, including one from the helpers, is reported as -1.
                intCode = -1;
                MessageBox.Show(err.Message);
            }
            return intCode;
        }

        // 从datable中读取某个id的收款ID
        public static string GetPaymentIDFromDatable(DataTable dtbl, int intID)
        {
            // The table must have from_doc_id and payment_id columns.
            int i;
            string strPaymentID = null;

            try
            {
                // Linear scan that returns payment_id of the first row whose from_doc_id equals
                // intID, or null when no row matches. A from_doc_id that is not an integer throws
                // at int.Parse, shows the message and ends the scan with null, even if a later row
                // would match.
                for (i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (int.Parse(dtbl.Rows[i]["from_doc_id"].ToString()) == intID)
                    {
                        strPaymentID = dtbl.Rows[i]["payment_id"].ToString();
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strPaymentID;
        }

        /// <summary>
        /// Same scan as GetPaymentIDFromDatable, but it returns the receipt_id column of the first
        /// row whose from_doc_id equals intID. It returns null when none matches or a from_doc_id
        /// fails to parse.
        /// </summary>
        public static string GetRPIDFromDatable(DataTable dtbl, int intID)
        {
            int i;
            string strPaymentID = null;

            try
            {
                for (i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (int.Parse(dtbl.Rows[i]["from_doc_id"].ToString()) == intID)
                    {
                        strPaymentID = dtbl.Rows[i]["receipt_id"].ToString();
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strPaymentID;
        }
        
        // 删除销售付款记录
        private static int DeleteSalesPayment(MySqlTransaction transaction, string strRPID, int intFromDocTypeID, string strFromDocID)
        {
            string strSQL;
            // intCode starts at 0, so an exception yields 0 rather than -1.
            int intCode = 0;

            try
            {
                // 如果入账ID不等于空，则表示原先有部分付款
                if (strRPID != null)
                {
                    // The receipt and its money_io row (voucher_type_id 20) are removed for any
                    // document type. Link rows are removed only for SO deposit, SB and SR, matched
                    // by rpid, type and soid or sbid. For other types the link rows stay.
                    strSQL = "delete from receipt  where receipt_id= " + strRPID + " and owner_id=" + gVar.gstrOwnerID;
                    strSQL += ";";
                    strSQL += "delete from money_io  where voucher_id= " + strRPID + " and voucher_type_id = 20 and owner_id=" + gVar.gstrOwnerID;
                    // v1.0.3版要考虑销售退款是对销售单的单独退款情况
                    if (intFromDocTypeID == gConst.DOC_TYPE_SO_DEPOSITE
                        || intFromDocTypeID == gConst.DOC_TYPE_SB
                        || intFromDocTypeID == gConst.DOC_TYPE_SR)
                    {
                        strSQL += ";";
                        strSQL += "delete from receive_payement_vs_invoice  where owner_id=" + gVar.gstrOwnerID +
                           " and rpid=" + strRPID + " and from_doc_type_id= " + intFromDocTypeID;
                        if (intFromDocTypeID == gConst.DOC_TYPE_SO_DEPOSITE)
                            strSQL += " and soid= " + strFromDocID;
                        else if (intFromDocTypeID == gConst.DOC_TYPE_SB || intFromDocTypeID == gConst.DOC_TYPE_SR)
                            strSQL += " and sbid= " + strFromDocID;
                    }
                    // Unlike the inserts in SaveSalesPayment, these deletes are sent on the
                    // caller's transaction. Their result is returned as is.
                    intCode = MysqlClass.ExecuteSQL(strSQL, transaction);
                }
                else
                    return 1;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intCode;
        }

        // 删除采购付款记录
        private static int DeletePurchasePayment(MySqlTransaction transaction, string strPaymentID, int intFromDocTypeID, string strFromDocID)
        {
            string strSQL;
            // As in DeleteSalesPayment, an exception returns 0, and a null id returns 1 without
            // deleting.
            int intCode = 0;

            try
            {
                // 如果付款ID不等于空，则表示原先有部分付款
                if (strPaymentID != null)
                {
                    strSQL = "delete from payment_bill  where payment_id= " + strPaymentID + " and owner_id=" + gVar.gstrOwnerID;
                    strSQL += ";";
                    // The literal 21 is the money_io voucher type this method removes for a
                    // purchase payment.
                    strSQL += "delete from money_io  where voucher_id= " + strPaymentID + " and voucher_type_id = 21 and owner_id=" + gVar.gstrOwnerID;
                    // Link rows are deleted only for PO deposit, purchase receipt and PR, matched
                    // by payment_id, type and poid or piid.
                    if (intFromDocTypeID == gConst.DOC_TYPE_PO_DEPOSITE || intFromDocTypeID == gConst.DOC_TYPE_PURCHASE_RECEIPT || intFromDocTypeID == gConst.DOC_TYPE_PR)
                    {
                        strSQL += ";";
                        strSQL += "delete from make_payment_vs_receive_items  where owner_id=" + gVar.gstrOwnerID + " and payment_id=" + strPaymentID + " and from_doc_type_id= " + intFromDocTypeID;
                        if (intFromDocTypeID == gConst.DOC_TYPE_PO_DEPOSITE)
                            strSQL += " and poid= " + strFromDocID;
                        else if (intFromDocTypeID == gConst.DOC_TYPE_PURCHASE_RECEIPT || intFromDocTypeID == gConst.DOC_TYPE_PR)
                            strSQL += " and piid= " + strFromDocID;
                    }
                    intCode = MysqlClass.ExecuteSQL(strSQL, transaction);
                }
                else
                    return 1;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intCode;
        }

        // 根据日期取得账期
        public static string GetAccountPeriod( string strDate,bool blnFormatSQLStandard=true)
        {
           
            string strAccountPeriod = null;
            try
            {
                // gFun.StrToDate parses the text. A failure shows the message and returns null.
                DateTime oDate = gFun.StrToDate(strDate);
                // Any day maps to the first day of its month and year. For example, the 17th
                // becomes the 1st of the same month.
                DateTime oAccountPeriod = new DateTime(oDate.Year, oDate.Month, 1);

                // The SQL form goes through gFun.FormatDate. The other form uses
                // ToShortDateString, which follows the current culture.
                if (blnFormatSQLStandard)
                    strAccountPeriod = gFun.FormatDate(oAccountPeriod);
                else
                    strAccountPeriod = oAccountPeriod.ToShortDateString();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strAccountPeriod;
        }

        // 看看是否允许超库存的情况下继续操作...
        public static Boolean CanContinueIfExceedInventory(ObservableCollection<GoodsChoseClass> mcolGoodsChose, Boolean blnShowMsg=true)
        {
            Boolean blnRetVal = true;

            try
            {
                // When negative inventory is allowed, no stock is read and the answer is true.
                if (gVar.SysPara.AllowNegativeInventory)
                {
                    blnRetVal = true;
                }
                else
                {
                    int i;
                    // Inventory is read into the collection returned by CopymcolGoodsChose, not
                    // into the caller's mcolGoodsChose.
                    ObservableCollection<GoodsChoseClass> mcolGoodsChoseTemp = CopymcolGoodsChose(mcolGoodsChose);

                    InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChoseTemp, true);
                    // 需要库存跟则到这个步骤才有数据
                    for (i = 0; i < mcolGoodsChoseTemp.Count; i++)
                    {
                        // Only goods with TrackInventory 1 are checked. The first one with a
                        // negative InventorySmallUnit stops the scan, shows its row number and
                        // goods code when blnShowMsg is set, and makes the result false.
                        if (mcolGoodsChoseTemp[i].TrackInventory == 1 && decimal.Parse(mcolGoodsChoseTemp[i].InventorySmallUnit) < 0)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30245") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChoseTemp[i].RowNo + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChoseTemp[i].GoodsCode);
                            }
                            blnRetVal = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // An exception raised before any negative item is found leaves the result true.
                MessageBox.Show(err.Message);
            }
            return blnRetVal;
        }

        // 加载单据类型
        public static void LoadSBVoucherType(ComboBox cboDocType)
        {
            try
            {
                // 必须为IDTextClass
                string strSalesDocName = null;
                List<IDTextClass> lstDocTypes = new List<IDTextClass>();
                lstDocTypes.Clear();
                // The first entry has null id and text and serves as the empty choice.
                lstDocTypes.Add(new IDTextClass() { id = null, text = null });
                // The sales-bill label depends on whether the international variant is installed.
                if (gVar.gblnIsInstalledInternationalSW)
                    strSalesDocName = gFun.ReadTextFromLanguage("10937");
                else
                    strSalesDocName = gFun.ReadTextFromLanguage("20414");
                // Item ids are message ids as strings, so the combo's selected value is a string
                // such as MSG_ID_SB.ToString().
                lstDocTypes.Add(new IDTextClass() { id = gConst.MSG_ID_SB.ToString(), text = strSalesDocName });
                lstDocTypes.Add(new IDTextClass() { id = gConst.MSG_ID_SR.ToString(), text = gFun.ReadTextFromLanguage("20416") });
            
                cboDocType.ItemsSource = lstDocTypes;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 加载采购单据类型
        public static void LoadPurchaseVoucherType(ComboBox cboDocType)
        {
            try
            {
                // 必须为IDTextClass
                List<IDTextClass> lstDocTypes = new List<IDTextClass>();
                lstDocTypes.Clear();
                // The first entry has null id and text and serves as the empty choice, followed by
                // purchase receipt and purchase return.
                lstDocTypes.Add(new IDTextClass() { id = null, text = null });
                lstDocTypes.Add(new IDTextClass() { id = gConst.MSG_ID_PURCHASE_RECEIPT.ToString(), text = gFun.ReadTextFromLanguage("20506") });
                lstDocTypes.Add(new IDTextClass() { id = gConst.MSG_ID_PURCHASE_RETURN.ToString(), text = gFun.ReadTextFromLanguage("20508") });

                cboDocType.ItemsSource = lstDocTypes;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        

        // 加载单据排序
        public static void LoadSort(ComboBox cbo,int intDefaultSort = 1)
        {
            try
            {
                List<IDTextClass> lstSortOrders = new List<IDTextClass>();
                lstSortOrders.Clear();
                // Two sort entries with string ids "1" and "0". intDefaultSort, 1 unless given,
                // chooses the initial selection.
                lstSortOrders.Add(new IDTextClass() { id = 1.ToString(), text = gFun.ReadTextFromLanguage("11187") });
                lstSortOrders.Add(new IDTextClass() { id = 0.ToString(), text = gFun.ReadTextFromLanguage("11186") });
                cbo.ItemsSource = lstSortOrders;
                cbo.SelectedValue = intDefaultSort;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 是否允许查看成本价
        public static Boolean CanViewCost()
        {
            // Either flag set to 1 grants access, so an admin sees cost prices even when ViewCost
            // is 0.
            if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
                return true;
            else
                return false;
        }

        // 根据日期和时间，包装在一起
        public static string AddSpecifyTimeToDate(DateTime oDate, ComboBox cboHour, ComboBox cboMinute, ComboBox cboSecond)
        {
            string strDateTime = null;
            try
            {
                // Keeps only the date part of oDate and takes hour, minute and second from the
                // combo values. A missing selection or an out-of-range value throws, shows the
                // message and returns null.
                strDateTime = gFun.FormatDateTime(new DateTime(oDate.Year, oDate.Month, oDate.Day, int.Parse(cboHour.SelectedValue.ToString()), int.Parse(cboMinute.SelectedValue.ToString()), int.Parse(cboSecond.SelectedValue.ToString())), false);
            } catch(Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strDateTime;
        }

        // 根据日期和时间，包装在一起
        public static string AddSpecifyTimeToDate(DateTime oDate, int intHour, int intMinute,int intSecond)
        {
            string strDateTime = null;
            try
            {
                // oDate + TimeSpan adds to whatever time oDate already has, and values beyond one
                // day roll over. For example, midnight plus (25, 0, 0) gives 01:00 on the next
                // day.
                TimeSpan s = new TimeSpan(intHour, intMinute, intSecond);
                strDateTime = gFun.FormatDateTime(oDate + s, false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strDateTime;
        }

        // 根据日期和时间，包装在一起
        public static string AddTimeToDate(DateTime oDate, int intHour, int Minute, int intSecond)
        {
            string strDateTime = null;
            try
            {
                // Same arithmetic as the integer AddSpecifyTimeToDate overload. Any time already
                // in oDate is kept and added to.
                TimeSpan s = new TimeSpan(intHour, Minute, intSecond);
                strDateTime = gFun.FormatDateTime(oDate + s, false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strDateTime;
        }

        // 补充系统时间，定转为指定日期的指定时间
        public static string AddSystemTimeToDate(DateTime oDate)
        {
            string strDateTime = null;
            try
            {
                // Adds the current time of day to oDate. If oDate already has a time part, the two
                // are summed and may move into the next day.
                strDateTime = gFun.FormatDateTime(oDate + DateTime.Now.TimeOfDay, false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strDateTime;
        }

        // 取单据类型名称
        public static string GetVoucherTypeName(int intVoucherTypeID)
        {
            string strType="";

            try
            {
                // Maps a document type id to its language text. Unlisted types get the generic
                // text.
                switch (intVoucherTypeID)
                {
                    case gConst.DOC_TYPE_SO:
                        strType = gFun.ReadTextFromLanguage("20412");
                        break;
                    case gConst.DOC_TYPE_SB:
                        // Sales bills use a different text when the international variant is
                        // installed.
                        if(gVar.gblnIsInstalledInternationalSW)
                            strType = gFun.ReadTextFromLanguage("10820");
                        else
                            strType = gFun.ReadTextFromLanguage("20414");
                        break;
                    case gConst.DOC_TYPE_SR:
                        strType = gFun.ReadTextFromLanguage("20416");
                        break;
                    case gConst.DOC_TYPE_PO:
                        strType = gFun.ReadTextFromLanguage("20504");
                        break;
                    case gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        strType = gFun.ReadTextFromLanguage("20506");
                        break;
                    case gConst.DOC_TYPE_PR:
                        strType = gFun.ReadTextFromLanguage("20508");
                        break;
                    
                    case gConst.DOC_TYPE_INVENTORY_TRANSFER:
                        strType = gFun.ReadTextFromLanguage("20607");
                        break;
                    case gConst.DOC_TYPE_INVENTORY_ADJUSTMENT:
                        strType = gFun.ReadTextFromLanguage("20605");
                        break;
                    case gConst.DOC_TYPE_IGR:
                        strType = gFun.ReadTextFromLanguage("20601");
                        break;
                    case gConst.DOC_TYPE_IGI:
                        strType = gFun.ReadTextFromLanguage("20603");
                        break;

                    default:
                        strType = gFun.ReadTextFromLanguage("11085");  // 其它...
                        break;
                    
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strType;
        }

        // 取单据类型名称
        public static string GetDocTypeNameByMsgID(int intMsgID)
        {
            string strType = "";

            try
            {
                // Maps a message id to its language text. Unlike GetVoucherTypeName, the
                // sales-bill text here does not depend on the international flag.
                switch (intMsgID)
                {
                    case gConst.MSG_ID_QTN:
                        strType = gFun.ReadTextFromLanguage("20411");
                        break;
                    case gConst.MSG_ID_SO:
                        strType = gFun.ReadTextFromLanguage("20412");
                        break;
                    case gConst.MSG_ID_SB:
                        strType = gFun.ReadTextFromLanguage("20414");
                        break;
                    case gConst.MSG_ID_SR:
                        strType = gFun.ReadTextFromLanguage("20416");
                        break;
                    case gConst.MSG_ID_INVOICE:
                        strType = gFun.ReadTextFromLanguage("10820");
                        break;
                        
                    case gConst.MSG_ID_DN:
                        strType = gFun.ReadTextFromLanguage("11572");
                        break;
                    case gConst.MSG_ID_POS:
                        strType = gFun.ReadTextFromLanguage("10622");
                        break;
                                       
                    case gConst.MSG_ID_PO:
                        strType = gFun.ReadTextFromLanguage("20504");
                        break;
                    case gConst.MSG_ID_PURCHASE_RECEIPT:
                        strType = gFun.ReadTextFromLanguage("20506");
                        break;
                    case gConst.MSG_ID_PURCHASE_RETURN:
                        strType = gFun.ReadTextFromLanguage("20508");
                        break;
                    
                    case gConst.MSG_ID_INVENTORY_TRANSFER:
                        strType = gFun.ReadTextFromLanguage("20607");
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT:
                        strType = gFun.ReadTextFromLanguage("20605");
                        break;
                    case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:
                        strType = gFun.ReadTextFromLanguage("20601");
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:
                        strType = gFun.ReadTextFromLanguage("20603");
                        break;

                    case gConst.MSG_ID_CUSTOMER_STATEMENT:
                        strType = gFun.ReadTextFromLanguage("20428");
                        break;
                    case gConst.MSG_ID_SUPPLIER_STATEMENT:
                        strType = gFun.ReadTextFromLanguage("20514");
                        break;
                    case gConst.MSG_ID_PAYMENT_RECEIPT:
                        strType = gFun.ReadTextFromLanguage("20700");
                        break;
                    case gConst.MSG_ID_PAYMENT_VOUCHER:
                        strType = gFun.ReadTextFromLanguage("20702");
                        break;
                    
                    case gConst.MSG_ID_PICKING:
                        strType = gFun.ReadTextFromLanguage("10967");
                        break;
                    default:
                        strType = gFun.ReadTextFromLanguage("11085");  // 其它...
                        break;

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strType;
        }

        // 检查商品是否被使用了
        public static HashSet<string> GetUsedGoodsIds(string strAllGoodsIDs)
        {
            HashSet<string> usedIds = new HashSet<string>();
            MySqlDataReader datReader = null;
            try
            {
                // strAllGoodsIDs is inserted into four IN lists and must be comma-separated ids,
                // so an empty string makes the query fail and yields an empty set. Any id found in
                // sq_detail, so_detail, po_detail or stock_io is returned, and the HashSet drops
                // repeats. The reader runs on the shared MysqlClass.Connection with the
                // TIMEOUT_CMD timeout.
                datReader = new MySqlCommand("select DISTINCT goods_id from " +
                    "( select distinct goods_id FROM sq_detail WHERE goods_id in ("+strAllGoodsIDs+") "+
                    "UNION ALL " +
                    " select distinct goods_id FROM so_detail WHERE goods_id in ("+strAllGoodsIDs+") "+
                    "UNION ALL " +
                    " select distinct goods_id FROM po_detail WHERE goods_id in ("+strAllGoodsIDs+") "+
                    "UNION ALL " +
                    " select distinct goods_id FROM stock_io WHERE goods_id in ("+strAllGoodsIDs+")) AS used ",
                    MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
                while (datReader.Read())
                {
                    usedIds.Add(datReader.GetString(0));
                }

                datReader.Close();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // Closes the reader when an exception left it open after ExecuteReader succeeded.
                if (datReader != null && !datReader.IsClosed)
                    datReader.Close();
            }

            return usedIds;
        }

        public static Boolean GoodsIsUsed(string strAllGoodsIDs, Boolean blnShowMsg)
        {
            Boolean blnResult = false;

            try
            {
                // True when at least one id is in use. A query failure inside GetUsedGoodsIds
                // yields an empty set and therefore false.
                blnResult = GetUsedGoodsIds(strAllGoodsIDs).Count>=1;

                if (blnResult && blnShowMsg)
                    MessageBox.Show(gFun.ReadTextFromLanguage("30057"));// 存在已经交易的商品，保持出售状态！
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnResult;
        }

        // 检查是否存在离线文件
        public static Boolean ExistDirectoryOfflineAuth()
        {
            Boolean r = false;

            try
            {
                // Only the existence of the fixed directory is tested, not what it contains.
                r = System.IO.Directory.Exists(@"C:\ProgramData\jalleTia\jalleTia System\Auth");
            }
            catch (Exception err)
            { 
                MessageBox.Show(err.Message);
            }
            return r;
        }

        // 删除离线授权文件
        public static void DeleteOfflineAuthFile()
        {
            try
            {
                string path = @"C:\ProgramData\jalleTia\jalleTia System\Auth";

                // Deletes the directory recursively, including every file and subdirectory in it.
                if (System.IO.Directory.Exists(path))
                    System.IO.Directory.Delete(path,true);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 加载送货方式
        // @blnRefresh表示是否从数据库中重新读取...
        public static void LoadDeliveryWay(int intMsgID,ComboBox cbo, Boolean blnAddVoidItem=true, Boolean blnRefershData = false)
        {
            string strDefault=null;
            try
            {
                // When delivery ways are disabled, cbo is left untouched.
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    // 判断是否需要从数据库读取并看看数量是否相符
                    if (!blnRefershData)
                    {
                        if (gVar.dtblDeliveryMethods != null)
                        {
                            // The cached table holds one extra blank row at index 0, so Rows.Count
                            // - 1 is compared with the database count. For example, 4 cached rows
                            // match a count of 3, while a count of 4 forces a reload.
                            string strValue = MysqlClass.GetOneFieldValue("select count(*) from delivery_way  where owner_id = " + gVar.gstrOwnerID, false);
                            if (strValue == null || strValue.Length <= 0)
                                strValue = "0";
                            // 保持数据一致
                            if (gVar.dtblDeliveryMethods.Rows.Count - 1 != int.Parse(strValue))
                                blnRefershData = true;
                        }
                    }
                    
                    // Reloads when forced, when there is no cache, or when the cache is empty.
                    if (blnRefershData || gVar.dtblDeliveryMethods == null || gVar.dtblDeliveryMethods.Rows.Count<=0)
                    {
                        if (gVar.dtblDeliveryMethods != null)
                            gVar.dtblDeliveryMethods = null;

                        // The current selection is remembered only on reload, so it can be
                        // restored after ItemsSource is replaced.
                        if (cbo.SelectedValue != null)
                            strDefault = cbo.SelectedValue.ToString();
                        gVar.dtblDeliveryMethods = MysqlClass.GetDataTable("select distinct row_id,note from delivery_way  where owner_id=" + gVar.gstrOwnerID + " order by row_id ");

                        // Inserts the blank first row that the count comparison above accounts
                        // for.
                        DataRow dr = gVar.dtblDeliveryMethods.NewRow();
                        gVar.dtblDeliveryMethods.Rows.InsertAt(dr, 0);
                    }
                    cbo.ItemsSource = gVar.dtblDeliveryMethods.DefaultView;

                    // Without a remembered selection, the user's ini default for this message id
                    // is selected.
                    if(strDefault!=null)
                        cbo.SelectedValue = strDefault;
                    else
                        cbo.SelectedValue = ReadIniByMsgIDAndUser(intMsgID, "DELIVERY_WAY");
                }
            } catch(Exception err)
            {
                 MessageBox.Show(err.Message);
            }
        }

        // 取得默认的销售税税率
        // 优先从用户个人配置文件中找...
        public static string GetDefaultSalesTaxRate()
        {
            string strRetVal="0";
            try
            {
                // 优先从ini文件中读取...
                if (gVar.SysPara.CanModifySalesTaxRate)
                {
                    // When users may change the rate, their ini value for MSG_ID_SALE is used. A
                    // non-numeric entry becomes 0, and 0 falls back to the system rate.
                    strRetVal = ReadIniByMsgIDAndUser(gConst.MSG_ID_SALE, "TAX_RATE_SALES", "0").ToString();
                    if (!gFun.IsDecimal(strRetVal))
                    {
                        strRetVal = "0";
                    }
                    // 如果是0，则要变成系统默认值
                    if (decimal.Parse(strRetVal) == 0)
                    {
                        strRetVal = gVar.SysPara.SalesTaxRate;
                    }
                }
                else
                {
                    strRetVal = gVar.SysPara.SalesTaxRate;
                }

                // The result is reformatted with TaxRateDP decimal places. An exception returns
                // the value reached so far.
                if (strRetVal != null && gFun.IsDecimal(strRetVal))
                {
                    strRetVal = gFun.Thousands(decimal.Parse(strRetVal), gVar.SysPara.TaxRateDP);
                }
                    
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strRetVal;
        }

        // 从配置文件中读出各种动作的课批量输入方式
        public static string ReadIniByMsgIDAndUser(int intMsgID, string strIniFieldName, string strDefault= "-1")
        {
            // On an exception "-1" is returned, not strDefault.
            string strValue = "-1";
            try
            {
                // Section and key depend on the user and the message. User 7, field DELIVERY_WAY
                // and message 12 give section "USER_ID7" and key "DELIVERY_WAY-MSGID12".
                strValue = gVar.giniLocal.ReadString("USER_ID" + gVar.gUser.UserID.ToString(), strIniFieldName + "-MSGID" + intMsgID.ToString(), strDefault);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strValue;
        }

        // 把用户上次输入选择的方式，保存到Ini文件中
        public static Boolean WriteIniByMsgIDAndUser(int intMsgID, string strIniFieldName, string strValue)
        {
            Boolean blnResult = false;

            try
            {
                // A null value is not written and the method returns false. Other values use the
                // same section and key layout as ReadIniByMsgIDAndUser.
                if (strValue != null)
                {
                    gVar.giniLocal.WriteString("USER_ID" + gVar.gUser.UserID.ToString(), strIniFieldName + "-MSGID" + intMsgID.ToString(), strValue);
                    blnResult = true;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnResult;
        }
    }
}
