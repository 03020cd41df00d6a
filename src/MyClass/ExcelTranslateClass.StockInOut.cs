/*
 * Writes the heading area of a stock in/out report into an existing Excel worksheet; no data rows
 * are written here. It fills the company block first, then a title in row 4 and a subtitle in row
 * 5 built from the warehouse, the date and the row count. Rows 6 and 7 then get a two-level column
 * header. All text comes from gFun.ReadTextFromLanguage by numeric id, and any failure is reported
 * in a message box rather than passed to the caller.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;
using Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {       
        /// <summary>
        /// Only strings are written. intTotalRows is used just as text in the subtitle, and
        /// strCurrencyCode only tags the amount captions.
        /// </summary>
        public static void TranslateStockInOut(Microsoft.Office.Interop.Excel.Worksheet oSheet, int intTotalRows, 
            string strDate, string strWarehouse, string strCurrencyCode)
        {
            int i = 0; string strTitle = "";
            try
            {    
                //Company Info
                TranslateCompanyInfo(oSheet);

                //title;
                string strCur = "\n" + "(" + strCurrencyCode + ")";

                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("30347").ToUpper();

                // The labels are joined directly to their values with no separator, and four
                // spaces divide each label and value pair from the next.
                strTitle = gFun.ReadTextFromLanguage("10983") + strWarehouse + "    " + gFun.ReadTextFromLanguage("11101") + 
                   strDate ;

                // The count is appended as plain text, so a value of 120 ends the subtitle with
                // the label for id 10130 followed by "120".
                strTitle = strTitle + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                oSheet.Cells[5, "A"].value = strTitle;
                // Row i (7) holds the sub-captions and row i - 1 (6) holds the main and group
                // captions, so changing i moves both header rows together.
                i = 7;

                // Columns A to G, M and N get a single caption in row 6 only, and columns H to L
                // are not written.
                oSheet.Cells[i - 1, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[i - 1, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[i - 1, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[i - 1, "D"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[i - 1, "E"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[i - 1, "F"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[i - 1, "G"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[i - 1, "M"].value = gFun.ReadTextFromLanguage("10441");
                oSheet.Cells[i - 1, "N"].value = gFun.ReadTextFromLanguage("10016");
                // From O onward the columns form blocks of three. Each block has an upper-cased
                // group caption in row 6 over its first column, and three sub-captions in row 7.
                oSheet.Cells[i - 1, "O"].value = gFun.ReadTextFromLanguage("11553").ToUpper();
                oSheet.Cells[i    , "O"].value = gFun.ReadTextFromLanguage("10104");
                // strCur starts with a newline, so a currency code of "USD" puts "(USD)" on a
                // second line inside the cell under the caption.
                oSheet.Cells[i    , "P"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "Q"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "R"].value = gFun.ReadTextFromLanguage("20405").ToUpper();
                oSheet.Cells[i    , "R"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "S"].value = gFun.ReadTextFromLanguage("21135")   + strCur;
                oSheet.Cells[i    , "T"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "U"].value = gFun.ReadTextFromLanguage("11558").ToUpper();
                oSheet.Cells[i    , "U"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "V"].value = gFun.ReadTextFromLanguage("21135")   + strCur;
                oSheet.Cells[i    , "W"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "X"].value = gFun.ReadTextFromLanguage("20404").ToUpper();
                oSheet.Cells[i    , "X"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "Y"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "Z"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "AA"].value = gFun.ReadTextFromLanguage("10847").ToUpper();
                oSheet.Cells[i    , "AA"].value = gFun.ReadTextFromLanguage("10104");
                // In the AA block the AB and AC captions carry no currency suffix, unlike the
                // other blocks.
                oSheet.Cells[i    , "AB"].value = gFun.ReadTextFromLanguage("10236");
                oSheet.Cells[i    , "AC"].value = gFun.ReadTextFromLanguage("11028");
                oSheet.Cells[i - 1, "AD"].value = gFun.ReadTextFromLanguage("11559").ToUpper();
                oSheet.Cells[i    , "AD"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "AE"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "AF"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "AG"].value = gFun.ReadTextFromLanguage("11560").ToUpper();
                oSheet.Cells[i    , "AG"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "AH"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "AI"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "AJ"].value = gFun.ReadTextFromLanguage("11554").ToUpper();
                oSheet.Cells[i    , "AJ"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "AK"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "AL"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "AM"].value = gFun.ReadTextFromLanguage("11555").ToUpper();
                oSheet.Cells[i    , "AM"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "AN"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "AO"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
                oSheet.Cells[i - 1, "AP"].value = gFun.ReadTextFromLanguage("11561").ToUpper();
                // The AP block uses ids 10450 and 10451 for its first and third sub-captions
                // instead of 10104 and 11028.
                oSheet.Cells[i    , "AP"].value = gFun.ReadTextFromLanguage("10450");
                oSheet.Cells[i    , "AQ"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "AR"].value = gFun.ReadTextFromLanguage("10451")   + strCur;
                // AS to AU is the last block, so AU is the rightmost header column.
                oSheet.Cells[i - 1, "AS"].value = gFun.ReadTextFromLanguage("11557").ToUpper();
                oSheet.Cells[i    , "AS"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i    , "AT"].value = gFun.ReadTextFromLanguage("10236")   + strCur;
                oSheet.Cells[i    , "AU"].value = gFun.ReadTextFromLanguage("11028")   + strCur;
            }
            catch (Exception ex)
            {
                // Only the message is shown, and it is not rethrown. Cells written before the
                // failure stay on the sheet, and the caller goes on as if the headers were
                // complete.
                MessageBox.Show(ex.Message);
            }
        }

    }

}
