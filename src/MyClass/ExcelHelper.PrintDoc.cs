/*
 * Turns business documents, payments, POS receipts and barcode labels into printed, previewed or
 * exported Excel workbooks built from templates. A message ID picks the template and, for stored
 * documents, the header table and its key column. PrintDoc then gathers data sources (looked-up
 * names, the header row, statement party details, currency, company data and computed extras) and
 * hands them, with the line items, to the sheet-filling helpers before FinishPrint. PrintPayment
 * follows the same path with the payment object as its source, and PrintPOSReceipt delegates to
 * PrintReceipt after an optional template copy. PrintBarcode fills a fresh template copy per data
 * row and always ends its Excel instance, while PrintDoc and PrintPayment end theirs only on
 * failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using MySql.Data.MySqlClient;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    /// <summary>
    /// Printing documents through their templates: PrintDoc, PrintPayment, PrintPOSReceipt and
    /// PrintBarcode.
    /// </summary>
    partial class ExcelHelper
    {
        /// <summary>
        /// The template and the header table of a printed document. strTable is null for the
        /// statements, whose header comes from the StatementClass handed in.
        /// </summary>
        private static bool GetDocTemplate(int intMsgID, out string strTemplate, out string strTable, out string strKey)
        {
            // Out parameters must be assigned on every path, so table and key are nulled up front;
            // the statement, payment, POS and barcode cases then set only the template, and the
            // default case also nulls the template.
            strTable = null;
            strKey = null;
            switch (intMsgID)
            {
                // A sales return, picking list, delivery note and invoice all read their header
                // from table "sb" keyed on "sbid", like the sales bill; for example, MSG_ID_SR
                // differs from MSG_ID_SB only in its template.
                case gConst.MSG_ID_QTN: strTemplate = gConst.PRINT_TEMPLATE_QUOTATION; strTable = "sq"; strKey = "sqid"; break;
                case gConst.MSG_ID_SO: strTemplate = gConst.PRINT_TEMPLATE_SALES_ORDER; strTable = "so"; strKey = "soid"; break;
                case gConst.MSG_ID_SB: strTemplate = gConst.PRINT_TEMPLATE_SALES_BILL_V2; strTable = "sb"; strKey = "sbid"; break;
                case gConst.MSG_ID_SR: strTemplate = gConst.PRINT_TEMPLATE_SR; strTable = "sb"; strKey = "sbid"; break;
                case gConst.MSG_ID_PICKING: strTemplate = gConst.PRINT_TEMPLATE_PICKING; strTable = "sb"; strKey = "sbid"; break;
                case gConst.MSG_ID_DN: strTemplate = gConst.PRINT_TEMPLATE_DELIVERY_NOTE; strTable = "sb"; strKey = "sbid"; break;
                case gConst.MSG_ID_INVOICE: strTemplate = gConst.PRINT_TEMPLATE_INVOICE; strTable = "sb"; strKey = "sbid"; break;
                case gConst.MSG_ID_PO: strTemplate = gConst.PRINT_TEMPLATE_PO; strTable = "po"; strKey = "poid"; break;
                case gConst.MSG_ID_PURCHASE_RECEIPT: strTemplate = gConst.PRINT_TEMPLATE_PI_V2; strTable = "pi"; strKey = "piid"; break;
                case gConst.MSG_ID_PURCHASE_RETURN: strTemplate = gConst.PRINT_TEMPLATE_PR; strTable = "pi"; strKey = "piid"; break;
                // The three inventory documents each have their own table, and all three are keyed
                // on row_id.
                case gConst.MSG_ID_INVENTORY_TRANSFER: strTemplate = gConst.PRINT_TEMPLATE_INVENTORY_TRANSFER_V2; strTable = "goods_transfer"; strKey = "row_id"; break;
                case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT: strTemplate = gConst.PRINT_TEMPLATE_RETURN_GOODS; strTable = "internal_stockin"; strKey = "row_id"; break;
                case gConst.MSG_ID_INVENTORY_GOODS_ISSUE: strTemplate = gConst.PRINT_TEMPLATE_GOODS_REQUISITION; strTable = "internal_stockout"; strKey = "row_id"; break;
                // No table or key is set from here on, so PrintDoc skips the header queries for
                // these IDs.
                case gConst.MSG_ID_CUSTOMER_STATEMENT: strTemplate = gConst.PRINT_TEMPLATE_CUSTOMER_STATEMENT; break;
                case gConst.MSG_ID_SUPPLIER_STATEMENT: strTemplate = gConst.PRINT_TEMPLATE_SUPPLIER_STATEMENT; break;
                case gConst.MSG_ID_PAYMENT_RECEIPT: strTemplate = gConst.PRINT_TEMPLATE_RECEIVE_PAYMENT; break;
                case gConst.MSG_ID_PAYMENT_VOUCHER: strTemplate = gConst.PRINT_TEMPLATE_MAKE_PAYMENT; break;
                case gConst.MSG_ID_POS: strTemplate = gConst.PRINT_TEMPLATE_RECEIPT; break;
                case gConst.MSG_ID_PRINT_BARCODE: strTemplate = gConst.PRINT_TEMPLATE_BARCODE; break;
                // An unknown ID returns false with a null template; PrintDoc and PrintPayment then
                // show text 30104 followed by the ID.
                default: strTemplate = null; return false;
            }
            return true;
        }

        /// <summary>Puts the captions of the document's sheet in the current language.</summary>
        private static void TranslateDoc(int intMsgID, Excel.Worksheet oSheet)
        {
            // The sales bill, sales return, purchase receipt and purchase return translators also
            // receive the message ID; an ID with no case, such as the barcode one, leaves the
            // sheet as it is.
            switch (intMsgID)
            {
                case gConst.MSG_ID_QTN: ExcelTranslateClass.TranslateQTN(oSheet); break;
                case gConst.MSG_ID_SO: ExcelTranslateClass.TranslateSO(oSheet); break;
                case gConst.MSG_ID_SB: ExcelTranslateClass.TranslateSB(oSheet, intMsgID); break;
                case gConst.MSG_ID_SR: ExcelTranslateClass.TranslateSR(oSheet, intMsgID); break;
                case gConst.MSG_ID_PICKING: ExcelTranslateClass.TranslatePicking(oSheet); break;
                case gConst.MSG_ID_DN: ExcelTranslateClass.TranslateDN(oSheet); break;
                case gConst.MSG_ID_INVOICE: ExcelTranslateClass.TranslateInvoice(oSheet); break;
                case gConst.MSG_ID_PO: ExcelTranslateClass.TranslatePO(oSheet); break;
                case gConst.MSG_ID_PURCHASE_RECEIPT: ExcelTranslateClass.TranslatePurchaseReceive(oSheet, intMsgID); break;
                case gConst.MSG_ID_PURCHASE_RETURN: ExcelTranslateClass.TranslatePurchaseReturn(oSheet, intMsgID); break;
                case gConst.MSG_ID_INVENTORY_TRANSFER: ExcelTranslateClass.TranslateInventoryTransfer(oSheet); break;
                case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT: ExcelTranslateClass.TranslateInternalStockIn(oSheet); break;
                case gConst.MSG_ID_INVENTORY_GOODS_ISSUE: ExcelTranslateClass.TranslateInternalStockOut(oSheet); break;
                case gConst.MSG_ID_CUSTOMER_STATEMENT: ExcelTranslateClass.TranslateCustomerStatement(oSheet); break;
                case gConst.MSG_ID_SUPPLIER_STATEMENT: ExcelTranslateClass.TranslateSupplierStatement(oSheet); break;
                case gConst.MSG_ID_PAYMENT_RECEIPT: ExcelTranslateClass.TranslateReceivePayment(oSheet); break;
                case gConst.MSG_ID_PAYMENT_VOUCHER: ExcelTranslateClass.TranslateMakePayment(oSheet); break;
                case gConst.MSG_ID_POS: ExcelTranslateClass.TranslatePOS(oSheet); break;
                default: break;
            }
        }

        /// <summary>
        /// The names behind the ids of a document's header: customer or supplier (with the
        /// address and contact of the document or the default ones), creator, modifier,
        /// salesperson or buyer (employees), handler and warehouses of the inventory documents.
        /// </summary>
        private static DataRow GetDocNames(string strTable, string strKey, string strDocID)
        {
            string strSQL;
            // strTable is concatenated into the SQL text, and in this file it only ever comes from
            // GetDocTemplate's fixed list of table names.
            switch (strTable)
            {
                case "sq":
                case "so":
                case "sb":
                    // Customer documents join the address and contact chosen on the document by
                    // their own ids. Every join is a left join, so a missing customer, address,
                    // contact or user gives null names instead of dropping the row.
                    strSQL = "select cs.cs_name as customer_name, cs.cs_code as customer_code, a.address as customer_address, c.contact as customer_contact, " +
                        "c.mobile as customer_mobile, c.tel as customer_tel, c.email as customer_email, u1.fullname as created_by, u2.fullname as modified_by, u3.fullname as salesman " +
                        "from " + strTable + " t left join customer_supplier cs on cs.row_id=t.customer_id " +
                        "left join customer_supplier_addr a on a.address_id=t.customer_address_id left join customer_supplier_contact c on c.row_id=t.customer_contact_id " +
                        "left join user u1 on u1.user_id=t.created_by left join user u2 on u2.user_id=t.modified_by left join employee u3 on u3.row_id=t.sales_id ";
                    break;
                case "po":
                case "pi":
                    // Purchase documents are joined to the supplier's address and contact rows
                    // flagged is_default=1, not to ids stored on the document.
                    strSQL = "select cs.cs_name as supplier_name, cs.cs_code as supplier_code, a.address as supplier_address, c.contact as supplier_contact, " +
                        "c.mobile as supplier_mobile, c.tel as supplier_tel, u1.fullname as created_by, u2.fullname as modified_by, u3.fullname as buyer " +
                        "from " + strTable + " t left join customer_supplier cs on cs.row_id=t.supplier_id " +
                        "left join customer_supplier_addr a on a.customer_supplier_id=t.supplier_id and a.is_default=1 " +
                        "left join customer_supplier_contact c on c.customer_supplier_id=t.supplier_id and c.is_default=1 " +
                        "left join user u1 on u1.user_id=t.created_by left join user u2 on u2.user_id=t.modified_by left join employee u3 on u3.row_id=t.buyer_id ";
                    break;
                case "goods_transfer":
                    // A transfer names both its source and target warehouses, and its handler
                    // comes from handled_by_id_from.
                    strSQL = "select w1.warehouse_name as warehouse_from, w2.warehouse_name as warehouse_to, u1.fullname as created_by, u2.fullname as modified_by, u3.fullname as handled_by " +
                        "from goods_transfer t left join warehouse w1 on w1.warehouse_id=t.warehouse_id_from left join warehouse w2 on w2.warehouse_id=t.warehouse_id_to " +
                        "left join user u1 on u1.user_id=t.created_by left join user u2 on u2.user_id=t.modified_by left join employee u3 on u3.row_id=t.handled_by_id_from ";
                    break;
                default:
                    // The remaining tables, internal_stockin and internal_stockout, get only
                    // creator, modifier and handler names.
                    strSQL = "select u1.fullname as created_by, u2.fullname as modified_by, u3.fullname as handled_by from " + strTable + " t " +
                        "left join user u1 on u1.user_id=t.created_by left join user u2 on u2.user_id=t.modified_by left join employee u3 on u3.row_id=t.handled_by ";
                    break;
            }
            // The key column name is concatenated, while the document id is bound as @doc_id; for
            // a sales order with id "42" the filter reads where t.soid=@doc_id.
            return FirstRow(QueryTable(strSQL + "where t." + strKey + "=@doc_id", new MySqlParameter("@doc_id", strDocID)));
        }

        /// <summary>
        /// Prints a document on its template: the lines (colGoods, or colStatementItems for a
        /// statement) fill the rows from the row holding strStartField; the header and totals come
        /// from the document's row in the database (strDocID) or, for a statement, from
        /// oStatement and its customer/supplier; the company details from the owner.
        /// intPrintType: 1 print on the printer set for intMsgID, 2 preview, 3 export to a file
        /// the user picks (strVoucherNo proposes its name). isZebraPrinter and oExtra are taken
        /// as the callers pass them; the template decides the layout.
        /// </summary>
        public static bool PrintDoc(int intMsgID, IEnumerable colGoods, string strDocID, int intPrintType, CurrencyClass oCurrency, string strVoucherNo,
            bool isZebraPrinter = false, string strStartField = "[qty]", IEnumerable colStatementItems = null, StatementClass oStatement = null,
            object oExtra = null, CurrencyClass moCurrencyFreight = null)
        {
            Excel.Application objApp = null;
            Excel.Workbook objWorkBook = null;
            Excel.Worksheet objWorkSheet = null;
            bool blnSuccess = false;
            string strTemplate, strTable, strKey;
            try
            {
                if (!GetDocTemplate(intMsgID, out strTemplate, out strTable, out strKey))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + intMsgID.ToString());
                    return false;
                }
                // GetPrintFile gets the print type and voucher number; a null result ends the
                // print with false and no message from here.
                string strFile = GetPrintFile(strTemplate, intPrintType, strVoucherNo);
                if (strFile == null)
                    return false;

                MysqlClass.CloseCnn();
                List<object> lstSources = new List<object>();
                Dictionary<string, string> dicOthers = new Dictionary<string, string>();
                // drHeader stays null for statements and whenever no document id is passed, which
                // later decides how voucher_no and the totals are filled.
                DataRow drHeader = null;
                if (strTable != null && strDocID != null)
                {
                    lstSources.Add(GetDocNames(strTable, strKey, strDocID));
                    // select * makes every header column available as a token source, and also to
                    // the total and balance step further down.
                    drHeader = FirstRow(QueryTable("select * from " + strTable + " where " + strKey + "=@doc_id", new MySqlParameter("@doc_id", strDocID)));
                    lstSources.Add(drHeader);
                }
                if (oStatement != null)
                {
                    // A statement can be for either a customer or a supplier, so each value is
                    // selected under both aliases and the tokens of either template resolve.
                    lstSources.Add(FirstRow(QueryTable("select cs_name as customer_name, cs_name as supplier_name, cs_code as customer_code, cs_code as supplier_code " +
                        "from customer_supplier where row_id=@cs_id", new MySqlParameter("@cs_id", oStatement.CSID))));
                    // Sorting by is_default desc with limit 1 prefers the default address but
                    // falls back to any address of the party; a party with no address yields no
                    // row.
                    lstSources.Add(FirstRow(QueryTable("select address as customer_address, address as supplier_address from customer_supplier_addr " +
                        "where customer_supplier_id=@cs_id order by is_default desc limit 1", new MySqlParameter("@cs_id", oStatement.CSID))));
                    lstSources.Add(FirstRow(QueryTable("select contact as customer_contact, contact as supplier_contact, " +
                        "mobile as customer_mobile, mobile as supplier_mobile, tel as customer_tel, tel as supplier_tel from customer_supplier_contact " +
                        "where customer_supplier_id=@cs_id order by is_default desc limit 1", new MySqlParameter("@cs_id", oStatement.CSID))));
                    lstSources.Add(oStatement);
                    dicOthers["statement_date"] = gFun.FormatDate(DateTime.Now);
                    // The range is the two statement dates joined by " - ", so dates A and B
                    // appear as "A - B".
                    dicOthers["voucher_date_range"] = oStatement.DateFrom + " - " + oStatement.DateTo;
                }
                // Sources go in this order: names, header, statement parts, currency, company,
                // extras, then the freight currency, which is added even when null.
                lstSources.Add(oCurrency);
                lstSources.Add(GetCompanyInfo());
                // The dictionary is added now but filled further below; the list holds a reference
                // to the same object, so entries added after FillDataRows still reach
                // ReplaceFieldsInSheet.
                lstSources.Add(dicOthers);
                lstSources.Add(moCurrencyFreight);

                objApp = new Excel.Application();
                objWorkBook = objApp.Workbooks.Open(strFile);
                // Only the first sheet is used; Excel interop sheet indexes start at 1.
                objWorkSheet = objWorkBook.Sheets[1];
                // Captions are translated on the template before the rows and tokens are filled.
                TranslateDoc(intMsgID, objWorkSheet);

                // Statement items take precedence over colGoods when both are given. The row count
                // returned feeds both total_number and total_records, and the print parameters are
                // looked up by message ID.
                int intRows = FillDataRows(objWorkSheet, strStartField, colStatementItems ?? colGoods, GetPrintPara(intMsgID));
                dicOthers["total_number"] = intRows.ToString();
                dicOthers["total_records"] = intRows.ToString();
                dicOthers["transaction_time"] = gFun.FormatDateTime(DateTime.Now);
                // The caller's voucher number goes into the extras only when there is no header
                // row, as for statements.
                if (drHeader == null)
                    dicOthers["voucher_no"] = strVoucherNo;
                // If a header table had both customer_id and supplier_id, the loop below would
                // store the supplier's balance last and overwrite the customer's total_debt.
                if (drHeader != null)
                {
                    // Prefers total_amount_after_discount, then total_amount, then an empty
                    // string; both columns are formatted as the field "total_amount".
                    string strTotal = drHeader.Table.Columns.Contains("total_amount_after_discount") ? FormatFieldValue("total_amount", drHeader["total_amount_after_discount"])
                        : drHeader.Table.Columns.Contains("total_amount") ? FormatFieldValue("total_amount", drHeader["total_amount"]) : "";
                    decimal decTotal;
                    // An empty or non-numeric total fails TryParse, so amount_in_words is left out
                    // rather than causing an error.
                    if (decimal.TryParse(strTotal, out decTotal))
                        dicOthers["amount_in_words"] = gFun.AmountInWords(decTotal);
                    // The balance due of the customer or supplier, as its statement closes it.
                    foreach (string strCSColumn in new[] { "customer_id", "supplier_id" })
                        if (drHeader.Table.Columns.Contains(strCSColumn))
                            dicOthers["total_debt"] = CSClass.GetTotalDue(drHeader[strCSColumn].ToString());
                }
                // Every source is passed as one array, in the order it was added to the list.
                ReplaceFieldsInSheet(objWorkSheet, lstSources.ToArray());

                // blnSuccess is set only after FinishPrint returns, so an exception inside it
                // still counts as a failure in finally.
                FinishPrint(objApp, objWorkBook, intMsgID, intPrintType);
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                // The exception text is shown and false is returned once finally has run.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // A failed print ends the hidden Excel instance; a preview or an export stays open
                // for the user.
                if (!blnSuccess && objApp != null)
                {
                    KillProcess(objApp);
                }
            }
            return blnSuccess;
        }

        /// <summary>
        /// Prints a receipt (250) or a payment (252) from the payment handed in: its fields fill
        /// the tokens of receive_payment.xlsx / make_payment.xlsx ([doc_no], [cs_name], [amount],
        /// [payment_mode] ...). intPrintType as in PrintDoc.
        /// </summary>
        public static bool PrintPayment(int intMsgID, int intPrintType, PaymentClass oPay, CurrencyClass oCurrency)
        {
            Excel.Application objApp = null;
            Excel.Workbook objWorkBook = null;
            Excel.Worksheet objWorkSheet = null;
            bool blnSuccess = false;
            string strTemplate, strTable, strKey;
            try
            {
                // Only the template is used here; the table and key stay unused because the
                // payment object carries the fields.
                if (!GetDocTemplate(intMsgID, out strTemplate, out strTable, out strKey))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + intMsgID.ToString());
                    return false;
                }
                // The proposed export name comes from the payment's document number.
                string strFile = GetPrintFile(strTemplate, intPrintType, oPay.DocNo);
                if (strFile == null)
                    return false;

                MysqlClass.CloseCnn();
                Dictionary<string, string> dicOthers = new Dictionary<string, string>();
                decimal decAmount;
                // Amount is a string; a value that does not parse leaves amount_in_words out of
                // the extras.
                if (decimal.TryParse(oPay.Amount, out decAmount))
                    dicOthers["amount_in_words"] = gFun.AmountInWords(decAmount);
                dicOthers["transaction_time"] = gFun.FormatDateTime(DateTime.Now);

                objApp = new Excel.Application();
                objWorkBook = objApp.Workbooks.Open(strFile);
                objWorkSheet = objWorkBook.Sheets[1];
                TranslateDoc(intMsgID, objWorkSheet);
                // Sources here are the payment, currency, company data and extras; there is no
                // database lookup of a header row.
                ReplaceFieldsInSheet(objWorkSheet, oPay, oCurrency, GetCompanyInfo(), dicOthers);

                FinishPrint(objApp, objWorkBook, intMsgID, intPrintType);
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // As in PrintDoc, the Excel instance is ended only when the print did not finish.
                if (!blnSuccess && objApp != null)
                {
                    KillProcess(objApp);
                }
            }
            return blnSuccess;
        }

        /// <summary>
        /// Prints the POS receipt of a sales bill through PrintReceipt (receipt.xlsx). For an
        /// export (3) the receipt template is first copied where the user picks.
        /// </summary>
        public static bool PrintPOSReceipt(string strSBID, int intPrintType, bool blnIsReturn, string strUserName, CurrencyClass oCurrency)
        {
            string strSaveFilePath = null;
            try
            {
                // Only an export needs a copy of the template; printing and preview pass a null
                // path to PrintReceipt.
                if (intPrintType == gConst.PRINT_TYPE_EXPORT)
                {
                    // The proposed file name is language text 20414 followed by the current time
                    // string; a null result ends with false.
                    strSaveFilePath = CopyTemplateForExport(gConst.PRINT_TEMPLATE_RECEIPT, gFun.ReadTextFromLanguage("20414") + gFun.GetCurTimeStr(true));
                    if (strSaveFilePath == null)
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from the copy step are caught here; PrintReceipt is called
                // outside this try.
                MessageBox.Show(ex.Message);
                return false;
            }
            // blnIsReturn and the export path are passed on, and for print or preview the path is
            // still null.
            return PrintReceipt(strSBID, intPrintType, blnIsReturn, strSaveFilePath);
        }

        /// <summary>
        /// Prints one barcode label per row of dt (its columns fill the tokens of barcode.xlsx:
        /// [goods_name], [barcode], [retail_price] ...), intCopies copies each, on the printer set
        /// for intMsgID. Stops when blnIsPrinting is cleared (the window is being closed); returns
        /// true when every row was printed.
        /// </summary>
        public static bool PrintBarcode(int intMsgID, int intPrintType, DataTable dt, ref bool blnIsPrinting, int intCopies)
        {
            Excel.Application objApp = null;
            Excel.Workbook objWorkBook = null;
            Excel.Worksheet objWorkSheet = null;
            object missingValue = Type.Missing;
            bool blnSuccess = false;
            try
            {
                // The printer name is read from the local ini under the active-printer section
                // keyed by message ID; the empty default later becomes Type.Missing.
                string strPrinter = gVar.giniLocal.ReadString(gConst.INI_FIELD_ACTIVE_PRINTER, intMsgID.ToString(), "");
                MysqlClass.CloseCnn();
                // Company data is fetched once and reused for every label.
                DataRow drCompany = GetCompanyInfo();
                // One Excel application serves all rows; each row opens and closes its own
                // workbook.
                objApp = new Excel.Application();
                foreach (DataRow dr in dt.Rows)
                {
                    // Because the flag is passed by ref, a change made by the caller during the
                    // loop is seen before the next row. Returning here still runs finally, so
                    // Excel is ended.
                    if (!blnIsPrinting)
                        return false;
                    // A fresh template copy per row makes every label start from untouched tokens.
                    string strFile = GetNewTempalteFile(gConst.PRINT_TEMPLATE_BARCODE);
                    if (strFile == null)
                        return false;
                    objWorkBook = objApp.Workbooks.Open(strFile);
                    objWorkSheet = objWorkBook.Sheets[1];
                    ReplaceFieldsInSheet(objWorkSheet, dr, drCompany);
                    // The filled copy is saved before any output.
                    objWorkBook.Save();
                    // With any other print type the label is filled, saved and discarded without
                    // being printed.
                    if (intPrintType == gConst.PRINT_TYPE_PRINT)
                    {
                        // The third PrintOut argument is the copy count and the fifth the printer;
                        // Type.Missing there leaves Excel's current printer.
                        objWorkBook.PrintOut(missingValue, missingValue, intCopies, missingValue, strPrinter.Length > 0 ? (object)strPrinter : missingValue,
                            missingValue, missingValue, missingValue);
                    }
                    // The workbook is closed without saving and the reference cleared, so finally
                    // does not get a closed workbook; the temporary copy is then deleted.
                    objWorkBook.Close(false, missingValue, missingValue);
                    objWorkBook = null;
                    File.Delete(strFile);
                }
                blnSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // KillExcel runs after both success and failure, with whatever workbook is still
                // open.
                KillExcel(objApp, objWorkBook, objWorkSheet);
            }
            return blnSuccess;
        }

        /// <summary>
        /// The language folder of the shipped templates, as GetPrintTemplateFolderName(). The
        /// custom-template flag and the message ID the callers pass (goods export 205, stock
        /// count import 365) name fixed templates, which sit in that folder.
        /// </summary>
        public static string GetPrintTemplateFolderName(bool blnIsCustomTemplate, int intMsgID)
        {
            // Both parameters are ignored; the result is always the parameterless folder name.
            return GetPrintTemplateFolderName();
        }
    }
}
