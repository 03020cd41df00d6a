/*
 * Overwrites fixed cells of an already filled worksheet with text looked up by numeric key through
 * gFun.ReadTextFromLanguage, so each address is tied to one sheet layout. Most cells are replaced
 * outright, but A7 and A11 keep their text and only have the "Contact:" and "Tel:" markers
 * swapped. Any exception stops the remaining writes and shows a message box, and cells written
 * before it stay changed.
 */
using System;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        public static void TranslatePO(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            try
            {
                string strTitle = gFun.ReadTextFromLanguage("20504").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;
                string strColumn = "A";
                int intRow = 5;
                string strSupplier = gFun.ReadTextFromLanguage("10584");
                oSheet.Cells[intRow, strColumn].value = strSupplier;
                intRow = 7;
                strColumn = "A";
                // If A7 is empty, its value is null and ToString throws, which jumps to the catch
                // and leaves row 9 onward untranslated.
                string strContactTel = oSheet.Cells[intRow, strColumn].value.ToString();
                // Replace is case-sensitive and swaps every occurrence, so "Contact: X Tel: 1"
                // becomes the 50029 text, " X ", the 11549 text and " 1".
                strContactTel = strContactTel.Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                oSheet.Cells[intRow, strColumn].value = strContactTel.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                intRow = 9;
                strColumn = "A";
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("50001");
                intRow = 11;
                strColumn = "A";
                // Same two-marker swap as row 7, applied to the second contact block in A11.
                strContactTel = oSheet.Cells[intRow, strColumn].value.ToString();
                strContactTel = strContactTel.Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                oSheet.Cells[intRow, strColumn].value = strContactTel.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                intRow = 13;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10148");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("11337");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10149");
                intRow = 16;
                // Row 16 gets one header in each column from A through I.
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("11845");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("11849");
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[18, "A"].value = gFun.ReadTextFromLanguage("10429");
                strColumn = "D";
                intRow = 19;
                // The totals labels are placed relative to row 19 in column D, filling D19 to D22,
                // so changing intRow moves all four together.
                string strSubtotal = gFun.ReadTextFromLanguage("10560").ToUpper();
                oSheet.Cells[intRow, strColumn].value = strSubtotal;
                string strTax = gFun.ReadTextFromLanguage("10562");
                oSheet.Cells[intRow + 1, strColumn].value = strTax;
                string strTotal = gFun.ReadTextFromLanguage("11080").ToUpper();
                oSheet.Cells[intRow + 2, strColumn].value = strTotal;
                oSheet.Cells[intRow + 3, strColumn].value = gFun.ReadTextFromLanguage("10136").ToUpper();
                intRow = 24;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("50009");
            }
            catch (Exception exception)
            {
                // The exception is not rethrown, so callers cannot tell that the translation
                // stopped early.
                System.Windows.MessageBox.Show(exception.Message);
            }
        }
    }
}
