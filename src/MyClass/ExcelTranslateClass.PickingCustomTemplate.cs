/*
 * Translates the fixed English labels of Excel document templates into the user's chosen language
 * by overwriting cells with text looked up by numeric key through gFun.ReadTextFromLanguage.
 * TranslateCustomTempalte opens the workbook at a given path in a new Excel instance, takes its
 * first sheet and passes it to a per-document translator chosen by message ID, saving only when
 * the ID is matched and no exception escapes. TranslatePicking is the pick-list translator,
 * writing headers into rows 4, 6, 8 and 10 and swapping English labels embedded in the text of A5
 * and A8. Excel is released in a finally block on every path.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Windows;

using MySql.Data.MySqlClient;

using Microsoft.Office.Interop.Excel;
using NPOI.SS.UserModel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// Expects the pick-list template layout: A5 and A8 must already hold text, because a null
        /// Value makes ToString throw, which ends up in the catch below.
        /// </summary>
        public static void TranslatePicking(Worksheet oSheet)
        {


            #region "pl pick A4"
            try
            {

                // The header key is looked up and upper-cased before being written to A4.
                string strRowHead = gFun.ReadTextFromLanguage("10967").ToUpper();

                oSheet.Cells[4, "A"].Value = strRowHead;


                int intRow = 5;
                string strColumn = "A";

                // A5 holds several labelled values in one string; Replace swaps only the English
                // label and keeps the value after it, so "Route: R1" becomes the translated label
                // followed by " R1". Matching is exact and case-sensitive, so any differently
                // worded label stays in English.
                string strDeliveryInfo = oSheet.Cells[intRow, strColumn].Value.ToString();

                //swap back to language choice

                strDeliveryInfo = strDeliveryInfo.Replace("Delivery Date:", gFun.ReadTextFromLanguage("50045"));
                strDeliveryInfo = strDeliveryInfo.Replace("License Plate No.:", gFun.ReadTextFromLanguage("50046"));
                strDeliveryInfo = strDeliveryInfo.Replace("Route:", gFun.ReadTextFromLanguage("10965"));
                strDeliveryInfo = strDeliveryInfo.Replace("Deliveryman:", gFun.ReadTextFromLanguage("50047"));

                oSheet.Cells[intRow, strColumn].Value = strDeliveryInfo;

                intRow = 6;

                //swap back to language choice
                oSheet.Cells[intRow, "A"].Value = gFun.ReadTextFromLanguage("10898");
                oSheet.Cells[intRow, "C"].Value = gFun.ReadTextFromLanguage("20410");
                oSheet.Cells[intRow, "F"].Value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "G"].Value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[intRow, "I"].Value = gFun.ReadTextFromLanguage("10898");

                oSheet.Cells[intRow, "K"].Value = gFun.ReadTextFromLanguage("20410");
                oSheet.Cells[intRow, "M"].Value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "N"].Value = gFun.ReadTextFromLanguage("10103");


                intRow = 8;
                strColumn = "A";

                // Row 8 column A is handled like row 5: the numbers after each label survive the
                // Replace calls.
                string strTotals = oSheet.Cells[intRow, strColumn].Value.ToString();

                //swap back to language choice
                strTotals = strTotals.Replace("Number of invoices:", gFun.ReadTextFromLanguage("50048"));
                strTotals = strTotals.Replace("Total Qty:", gFun.ReadTextFromLanguage("10429"));

                oSheet.Cells[intRow, strColumn].Value = strTotals;

                intRow = 8;
                strColumn = "I";




                // Unlike A8, cell I8 is overwritten entirely rather than having a label replaced
                // inside it.
                oSheet.Cells[intRow, strColumn].Value = gFun.ReadTextFromLanguage("10559");

                intRow = 10;

                //swap back to language choice
                oSheet.Cells[intRow, "A"].Value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].Value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "D"].Value = gFun.ReadTextFromLanguage("10115");

                oSheet.Cells[intRow, "K"].Value = gFun.ReadTextFromLanguage("10015");

                oSheet.Cells[intRow, "M"].Value = gFun.ReadTextFromLanguage("10104");

            }
            catch (Exception ex)
            {
                // A failure stops the remaining cells but keeps writes already made; because
                // nothing is rethrown, TranslateCustomTempalte still saves the partly translated
                // workbook.
                System.Windows.MessageBox.Show(ex.Message);
            }
            #endregion

        }

        public static void TranslateCustomTempalte(int intMsgID, string strLocalExcelPath)
        {
            Microsoft.Office.Interop.Excel.Application xlApp = null;

            Microsoft.Office.Interop.Excel.Workbook xlWorkbook = null;

            Microsoft.Office.Interop.Excel.Worksheet xlWorksheet = null;

            try
            {


                // An empty or missing path returns before Excel is started; a null path throws at
                // Length instead, which the catch reports.
                if (strLocalExcelPath.Length > 0 && File.Exists(strLocalExcelPath) == true)
                {

                    xlApp = new Microsoft.Office.Interop.Excel.Application();
                    xlWorkbook = xlApp.Workbooks.Open(strLocalExcelPath);

                    // Excel sheet indexes start at 1, so this is the first sheet; other sheets are
                    // never translated.
                    xlWorksheet = xlWorkbook.Sheets[1];  // New Excel syntax

                }
                else
                {
                    return;
                }



                // Only the sudden buy, sudden return, purchase receipt and purchase return
                // translators receive the message ID as well as the sheet.
                switch (intMsgID)
                {
                    case gConst.MSG_ID_QTN:  //quatation
                        TranslateQTN(xlWorksheet);
                        break;
                    case gConst.MSG_ID_SO:  //sales order
                        TranslateSO(xlWorksheet);
                        break;
                    case gConst.MSG_ID_SB:  //sudden buy
                        TranslateSB(xlWorksheet, intMsgID);
                        break;
                    case gConst.MSG_ID_SR:  //sudden return
                        TranslateSR(xlWorksheet, intMsgID);
                        break;
                    case gConst.MSG_ID_INVOICE:  //sales invoice
                        TranslateInvoice(xlWorksheet);
                        break;
                    case gConst.MSG_ID_POS:  //pos sales
                        TranslatePOS(xlWorksheet);
                        break;
                    case gConst.MSG_ID_DN:  //sales delivery
                        TranslateDN(xlWorksheet);
                        break;
                    case gConst.MSG_ID_CUSTOMER_STATEMENT:  //sales statement
                        TranslateCustomerStatement(xlWorksheet);
                        break;
                    case gConst.MSG_ID_SUPPLIER_STATEMENT:  // purchase statement
                        TranslateSupplierStatement(xlWorksheet);
                        break;
                    case gConst.MSG_ID_PO:  //purchase order
                        TranslatePO(xlWorksheet);

                        break;
                    case gConst.MSG_ID_PURCHASE_RECEIPT:  //purchase receive
                        TranslatePurchaseReceive(xlWorksheet, intMsgID);

                        break;
                    case gConst.MSG_ID_PURCHASE_RETURN:  //purchase return
                        TranslatePurchaseReturn(xlWorksheet, intMsgID);

                        break;
                    case gConst.MSG_ID_PAYMENT_RECEIPT:  //receviePayment
                        TranslateReceivePayment(xlWorksheet);
                        break;
                    case gConst.MSG_ID_PAYMENT_VOUCHER:  //make Payment
                        TranslateMakePayment(xlWorksheet);
                        break;
                    case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:  //local buy
                        TranslateInternalStockIn(xlWorksheet);
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:  //internal transfer
                        TranslateInternalStockOut(xlWorksheet);
                        break;
                    case gConst.MSG_ID_INVENTORY_TRANSFER:  //inventory transfer
                        TranslateInventoryTransfer(xlWorksheet);
                        break;
                    case gConst.MSG_ID_PICKING:  //pick list
                        TranslatePicking(xlWorksheet);
                        break;



                    // An unmatched ID returns without saving, but the finally block still closes
                    // Excel.
                    default:
                        return;
                }






                // Save writes the translated workbook back over the file at strLocalExcelPath.
                xlWorkbook.Save();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after every return and exception above, so any of the three objects may
                // still be null here when the path check failed.
                ExcelHelper.KillExcel(xlApp, xlWorkbook, xlWorksheet);


            }

        }





    }
}
