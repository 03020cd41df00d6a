/*
 * Localizes a prepared internal stock-in worksheet by writing text looked up through
 * gFun.ReadTextFromLanguage into fixed cells. Some cells are overwritten outright, while others
 * keep their existing content and only have an English label inside it swapped for the looked-up
 * text.
 */
using System;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateInternalStockIn(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            try
            {
                // The title goes into A4 in upper case.
                var vTitle = gFun.ReadTextFromLanguage("20601").ToUpper();
                oSheet.Cells[4, "A"].value = vTitle;

                int row;
                string col;

                row = 5;
                col = "A";
                // A5 holds both labels in one cell, so both are replaced inside the same string; a
                // label that is absent is left as is.
                var vTemp = oSheet.Cells[row, col].value.ToString();
                vTemp = vTemp.Replace("Received From:", gFun.ReadTextFromLanguage("50018"));
                oSheet.Cells[row, col].value = vTemp.Replace("Date:", gFun.ReadTextFromLanguage("11101"));

                row = 6;
                // Row 6 is the column header row, columns A to G, each cell overwritten.
                oSheet.Cells[row, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[row, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[row, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[row, "D"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[row, "E"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[row, "F"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[row, "G"].value = gFun.ReadTextFromLanguage("10027");


                row = 8;
                col = "A";
                oSheet.Cells[row, col].value = gFun.ReadTextFromLanguage("10429");

                col = "A";
                row = 9;
                // Rows 9 and 10 keep whatever follows their labels.
                oSheet.Cells[row, col].value = oSheet.Cells[row, col].value.ToString().Replace("Description:", gFun.ReadTextFromLanguage("50033"));

                row = 10;
                oSheet.Cells[row, col].value = oSheet.Cells[row, col].value.ToString().Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));

                row = 12;
                oSheet.Cells[row, "A"].value = gFun.ReadTextFromLanguage("50040");

            }
            catch (Exception gEx)
            {
                // Cells written before a failure stay translated; later ones remain untouched.
                MessageBox.Show(gEx.Message);
            }
        }
    }
}
