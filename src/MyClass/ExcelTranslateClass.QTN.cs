/*
 * Translates a quotation worksheet's fixed labels into the current language by looking up text by
 * numeric key through gFun.ReadTextFromLanguage. Some cells are overwritten outright with the
 * looked-up text, while others keep their content and only have an English label fragment swapped
 * out with string Replace. Cell positions are fixed, so the sheet must already follow the expected
 * quotation layout. Any exception stops the remaining writes and is shown in a message box.
 */
using System;
using MySql.Data.MySqlClient;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {

        /// <summary>
        /// Writes directly to the sheet passed in; the caller keeps ownership of the workbook and
        /// of saving it.
        /// </summary>
        public static void TranslateQTN(Excel.Worksheet oSheet)
        {
            try
            {
                string strTitle;
                // The looked-up title is upper-cased before being written to A4.
                strTitle = gFun.ReadTextFromLanguage("20411").ToUpper();

               oSheet.Cells[4, "A"].value = strTitle;

               // Replace keeps the rest of the cell, so "Attn: John" keeps "John" and only swaps
               // the label; an empty cell gives a null value whose ToString throws, which skips
               // every later cell.
               oSheet.Cells[8, "A"].value = oSheet.Cells[8, "A"].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
               oSheet.Cells[8, "D"].value = oSheet.Cells[8, "D"].value.ToString().Replace("Quotation No.:", gFun.ReadTextFromLanguage("10277"));

               int intRow;
               intRow = 9;
               oSheet.Cells[intRow, "A"].value = oSheet.Cells[intRow, "A"].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
               oSheet.Cells[intRow, "D"].value = oSheet.Cells[intRow, "D"].value.ToString().Replace("Salesperson:", gFun.ReadTextFromLanguage("50012"));
               intRow = 10;
               oSheet.Cells[intRow, "A"].value = oSheet.Cells[intRow, "A"].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
               // D10 gets two replacements in turn, each on the previous result, so a cell like
               // "Date: 1/1 Valid Days: 30" has both labels translated.
               oSheet.Cells[intRow, "D"].value = oSheet.Cells[intRow, "D"].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));
               oSheet.Cells[intRow, "D"].value = oSheet.Cells[intRow, "D"].value.ToString().Replace("Valid Days:", gFun.ReadTextFromLanguage("50016"));
               intRow = 11;
               oSheet.Cells[intRow, "A"].value = oSheet.Cells[intRow, "A"].value.ToString().Replace("Email:", gFun.ReadTextFromLanguage("11550"));
               oSheet.Cells[intRow, "D"].value = oSheet.Cells[intRow, "D"].value.ToString().Replace("Payment Terms:", gFun.ReadTextFromLanguage("11761")); 
               intRow = 12;
               oSheet.Cells[intRow, "A"].value = oSheet.Cells[intRow, "A"].value.ToString().Replace("Tax #:", gFun.ReadTextFromLanguage("50015"));
               oSheet.Cells[intRow, "D"].value = oSheet.Cells[intRow, "D"].value.ToString().Replace("Delivery Method:", gFun.ReadTextFromLanguage("50017"));


               // Row 14 is the item table header; each column is overwritten entirely rather than
               // patched.
               intRow = 14;

               oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");  // #
               oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");  // ItemCode
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10115");  // Description
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10016");  // Unit
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10104");  // Qty
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10195");  // Our Price
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10103");  // Discount
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10027");  // Line Total
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10281");  // Chg GP Line Total
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("11487");  // Serial No
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("50011");  // Remarks
                oSheet.Cells[intRow, "L"].value = gFun.ReadTextFromLanguage("10564");  // cate-type


                 oSheet.Cells[16, "A"].value = gFun.ReadTextFromLanguage("10429");

                 string strColumn;
                 strColumn = "D";
                 oSheet.Cells[17, strColumn].value = gFun.ReadTextFromLanguage("10560").ToUpper(); // SubTotal
                 // Replace is case-sensitive, so only an exact upper-case "TAX" is swapped and any
                 // rate or amount beside it is kept.
                 oSheet.Cells[18, strColumn].value = oSheet.Cells[18, strColumn].value.ToString().Replace("TAX", gFun.ReadTextFromLanguage("50014"));

                 // Rows 17, 19, 20 and 21 are overwritten and upper-cased, unlike rows 18 and 22,
                 // which are patched.
                 oSheet.Cells[19, strColumn].value = gFun.ReadTextFromLanguage("10752").ToUpper();
                 oSheet.Cells[20, strColumn].value = gFun.ReadTextFromLanguage("10561").ToUpper(); // discount
                 oSheet.Cells[21, strColumn].value = gFun.ReadTextFromLanguage("11115").ToUpper(); // grand
                 oSheet.Cells[22, strColumn].value = oSheet.Cells[22, strColumn].value.ToString().Replace("TOTAL", gFun.ReadTextFromLanguage("11080").ToUpper());

                 return;
            }
            catch (Exception em)
            {
                // Cells written before the failure stay changed, and the error is not passed on to
                // the caller.
                MessageBox.Show(em.Message);
            }
        }




    }
}
