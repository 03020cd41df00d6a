/*
 * Fills the header area of a sales-details worksheet with localized text: company info first, then
 * a title in row 4, a count line in row 5 and column captions across row 6. Every caption is
 * looked up by a numeric key, so the labels follow the current language. No data rows are written
 * here. Any exception is shown in a message box rather than thrown to the caller.
 */
using System;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// intTotalRows is not checked; its only use is being appended as text to row 5.
        /// </summary>
        public static void TranslateSalesDetails(Excel.Worksheet oSheet, int intTotalRows)
        {
            try
            {
                // Company info goes first. If that call throws, none of the rows below are
                // written, and the catch reports the error.
                TranslateCompanyInfo(oSheet);

                // The title is upper-cased after lookup, so it appears in capitals whatever casing
                // the language text has.
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("11174").ToUpper();
                // String concatenation turns the count into text. For example, 42 gives the
                // localized label directly followed by "42", with no separator added here.
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("10130") + intTotalRows;
                // Every caption below uses this row, so changing this value moves the whole
                // caption row at once.
                int intStartCount = 6;
                oSheet.Cells[intStartCount, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intStartCount, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intStartCount, "C"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intStartCount, "D"].value = gFun.ReadTextFromLanguage("10627");
                oSheet.Cells[intStartCount, "E"].value = gFun.ReadTextFromLanguage("10202");
                oSheet.Cells[intStartCount, "F"].value = gFun.ReadTextFromLanguage("10805");

                oSheet.Cells[intStartCount, "G"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intStartCount, "H"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intStartCount, "I"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[intStartCount, "J"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[intStartCount, "K"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[intStartCount, "L"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[intStartCount, "M"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intStartCount, "N"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intStartCount, "O"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intStartCount, "P"].value = gFun.ReadTextFromLanguage("11349");
                oSheet.Cells[intStartCount, "Q"].value = gFun.ReadTextFromLanguage("11844");
                oSheet.Cells[intStartCount, "R"].value = gFun.ReadTextFromLanguage("11177");
                oSheet.Cells[intStartCount, "S"].value = gFun.ReadTextFromLanguage("10105");
                oSheet.Cells[intStartCount, "T"].value = gFun.ReadTextFromLanguage("11848");
                oSheet.Cells[intStartCount, "U"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intStartCount, "V"].value = gFun.ReadTextFromLanguage("11845");
                oSheet.Cells[intStartCount, "W"].value = gFun.ReadTextFromLanguage("11849");
                oSheet.Cells[intStartCount, "X"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intStartCount, "Y"].value = gFun.ReadTextFromLanguage("10027");

                // Columns Z through AD get no caption here, so whatever those cells hold is left
                // unchanged.
                oSheet.Cells[intStartCount, "AE"].value = gFun.ReadTextFromLanguage("10075");
                oSheet.Cells[intStartCount, "AF"].value = gFun.ReadTextFromLanguage("10696");
                oSheet.Cells[intStartCount, "AG"].value = gFun.ReadTextFromLanguage("11686");
                oSheet.Cells[intStartCount, "AH"].value = gFun.ReadTextFromLanguage("10127");
                oSheet.Cells[intStartCount, "AI"].value = gFun.ReadTextFromLanguage("10233");
                oSheet.Cells[intStartCount, "AJ"].value = gFun.ReadTextFromLanguage("10117");
                oSheet.Cells[intStartCount, "AK"].value = gFun.ReadTextFromLanguage("10194");
            }
            catch (Exception ex)
            {
                // The dialog result is discarded and the method returns normally. Cells written
                // before the failure stay as they are.
                _ = System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
