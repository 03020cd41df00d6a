/*
 * Fills the header area of an Excel worksheet for a sales-order follow-up report with text in the
 * user's language. Company details come first, then an uppercased title in row 4, a total-rows
 * line in row 5, and column captions across row 6. Each text is looked up by a numeric key through
 * gFun.ReadTextFromLanguage. Any exception is shown in a message box and swallowed, so a failure
 * part way leaves the sheet only partly written.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// Expects a worksheet whose data starts below row 6. intTotalRows is only displayed, not
        /// used to size anything.
        /// </summary>
        public static void TranslateSalesOrderFollowUp(Worksheet oSheet, int intTotalRows)
        {
            try
            {
                TranslateCompanyInfo(oSheet);
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("11511").ToUpper();
                // The count is appended straight after the looked-up text, so with 42 rows the
                // cell holds that text followed by "42".
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();
                // i pins all captions to row 6; changing it moves the whole caption row.
                int i = 6;
                oSheet.Cells[i, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[i, "B"].value = gFun.ReadTextFromLanguage("10149");
                oSheet.Cells[i, "C"].value = gFun.ReadTextFromLanguage("11512");
                oSheet.Cells[i, "D"].value = gFun.ReadTextFromLanguage("10168");
                oSheet.Cells[i, "E"].value = gFun.ReadTextFromLanguage("10627");
                oSheet.Cells[i, "F"].value = gFun.ReadTextFromLanguage("10202");
                oSheet.Cells[i, "G"].value = gFun.ReadTextFromLanguage("10805");
                oSheet.Cells[i, "H"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[i, "I"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[i, "J"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[i, "K"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[i, "L"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[i, "M"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[i, "N"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[i, "O"].value = gFun.ReadTextFromLanguage("10097");
                oSheet.Cells[i, "P"].value = gFun.ReadTextFromLanguage("10250");
                oSheet.Cells[i, "Q"].value = gFun.ReadTextFromLanguage("11515");
                oSheet.Cells[i, "R"].value = gFun.ReadTextFromLanguage("10009");
                oSheet.Cells[i, "S"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[i, "T"].value = gFun.ReadTextFromLanguage("11349");
                oSheet.Cells[i, "U"].value = gFun.ReadTextFromLanguage("10195");
                oSheet.Cells[i, "V"].value = gFun.ReadTextFromLanguage("11177");
                oSheet.Cells[i, "W"].value = gFun.ReadTextFromLanguage("10105");
                oSheet.Cells[i, "X"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[i, "Y"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[i, "Z"].value = gFun.ReadTextFromLanguage("11487");
                oSheet.Cells[i, "AA"].value = gFun.ReadTextFromLanguage("11522");
                oSheet.Cells[i, "AB"].value = gFun.ReadTextFromLanguage("10027");
                // Columns AC through AG get no caption here, so whatever they already hold stays.
                oSheet.Cells[i, "AH"].value = gFun.ReadTextFromLanguage("10233");
            }
            catch (Exception ex)
            {
                // The error is not rethrown, so the caller continues as if translation succeeded.
                MessageBox.Show(ex.Message);
            }
        }

    }
}
