/*
 * Translates the fixed labels of a sale-order worksheet into the current language by writing text
 * looked up by id through gFun.ReadTextFromLanguage into set cells. Some cells are overwritten
 * outright. Others keep their current value and only have an English label inside them, such as
 * "Attn:" or "Tel:", swapped out. An error is shown in a message box and skips every write after
 * it, while cells already written stay changed.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// Cells read through .value.ToString() must be non-empty, since a null value throws and
        /// the later cells are left untranslated.
        /// </summary>
        public static void TranslateSO(Worksheet oSheet)
        {
            try
            {
                //Client: CLIENT INFORMATION
                string strTitle = gFun.ReadTextFromLanguage("20412").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;
                // C4 holds the order number and the date in one string, so only the two English
                // labels are replaced and the number and date text around them are kept.
                string strOrderNoDate = oSheet.Cells[4, "C"].value.ToString();
                strOrderNoDate = strOrderNoDate.Replace("Sale Order No.:", gFun.ReadTextFromLanguage("10256"));
                strOrderNoDate = strOrderNoDate.Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                oSheet.Cells[4, "C"].value = strOrderNoDate;
                oSheet.Cells[6, "A"].value = gFun.ReadTextFromLanguage("50000");
                oSheet.Cells[6, "D"].value = gFun.ReadTextFromLanguage("50001");
                // Columns A and D of rows 8 to 10 are handled as a pair, each keeping its own text
                // after the translated prefix.
                oSheet.Cells[8, "A"].value = oSheet.Cells[8, "A"].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
                oSheet.Cells[8, "D"].value = oSheet.Cells[8, "D"].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
                oSheet.Cells[9, "A"].value = oSheet.Cells[9, "A"].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                oSheet.Cells[9, "D"].value = oSheet.Cells[9, "D"].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                oSheet.Cells[10, "A"].value = oSheet.Cells[10, "A"].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                oSheet.Cells[10, "D"].value = oSheet.Cells[10, "D"].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                //product Information
                int intRow = 12;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10233");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10805");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10149");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10810");
                // Row 15 holds one heading per column from A to L, each from its own text id.
                intRow = 15;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10195");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10027");
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("11487");
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("50011");
                oSheet.Cells[intRow, "L"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[17, "A"].value = gFun.ReadTextFromLanguage("10429");
                string strColumn = "D";
                oSheet.Cells[18, strColumn].value = gFun.ReadTextFromLanguage("10560").ToUpper();
                // String.Replace is case-sensitive, so this only changes the cell if it contains
                // "TAX" in upper case.
                oSheet.Cells[19, strColumn].value = oSheet.Cells[19, strColumn].value.ToString().Replace("TAX", gFun.ReadTextFromLanguage("50014"));
                oSheet.Cells[20, strColumn].value = gFun.ReadTextFromLanguage("10752").ToUpper();
                oSheet.Cells[21, strColumn].value = gFun.ReadTextFromLanguage("10561").ToUpper();
                oSheet.Cells[22, strColumn].value = gFun.ReadTextFromLanguage("11115").ToUpper();
                // The replacement is upper-cased to match the other column D labels written above.
                oSheet.Cells[23, strColumn].value = oSheet.Cells[23, strColumn].value.ToString().Replace("TOTAL", gFun.ReadTextFromLanguage("11080").ToUpper());
                oSheet.Cells[24, strColumn].value = gFun.ReadTextFromLanguage("10136").ToUpper();
            }
            catch (Exception ex)
            {
                // The error is not rethrown, so the caller cannot tell that the sheet was only
                // partly translated.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
