/*
 * Writes localized report text into fixed cells of an Excel worksheet: company info first, then a
 * title in row 4, a summary line in row 5 and fifteen column headings in row 6. Every label comes
 * from gFun.ReadTextFromLanguage by text key. Any exception is shown in a message box and not
 * rethrown.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.VisualBasic;
using System;
using System.Data.SqlClient;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// The five string and count arguments are only printed into the row 5 summary; they are
        /// not checked or otherwise used.
        /// </summary>
        public static void TranslateGrossProfitDetail(Worksheet oSheet, string strDocNo, string strDocDate, string strCustomerCode, string strCustomerName, int intTotalRows)
        {
            try
            {
                TranslateCompanyInfo(oSheet);
                // The title cell holds the upper-cased language text.
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("11100").ToUpper();
                // Each label is joined directly to its value, and the pairs are separated by four
                // spaces, all in one cell.
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("10405") + strDocNo + "    " + gFun.ReadTextFromLanguage("11101") + strDocDate + "    " + gFun.ReadTextFromLanguage("10848") + strCustomerCode + "    " + gFun.ReadTextFromLanguage("10849") + strCustomerName + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows;
                int i = 6;
                // Row i stays 6 for all fifteen headings, columns A through O.
                oSheet.Cells[i, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[i, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[i, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[i, "D"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[i, "E"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[i, "F"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[i, "G"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[i, "H"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[i, "I"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[i, "J"].value = gFun.ReadTextFromLanguage("11844");
                oSheet.Cells[i, "K"].value = gFun.ReadTextFromLanguage("11848");
                oSheet.Cells[i, "L"].value = gFun.ReadTextFromLanguage("10236");
                oSheet.Cells[i, "M"].value = gFun.ReadTextFromLanguage("11028");
                oSheet.Cells[i, "N"].value = gFun.ReadTextFromLanguage("10238");
                oSheet.Cells[i, "O"].value = gFun.ReadTextFromLanguage("10239");

            }
            catch (Exception ex)
            {
                // Cells written before a failure stay on the sheet, and the caller is not told
                // that the method failed.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
