/*
 * Writes the fixed title and header text of an Excel worksheet for a purchase detail export,
 * looking up each label by a numeric language key so the sheet shows the current language. Company
 * info is written first, then the title in row 4, a label plus the row count in row 5, and column
 * headers in row 6. Two headers depend on the system purchase tax settings. Any exception is shown
 * in a message box and not rethrown, so cells written before the failure keep their text.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// intTotalRows is only appended as text after the row 5 label; for 25 the cell becomes the
        /// label followed directly by "25", with no separator added here.
        /// </summary>
        public static void TranslatePurchaseDetails(Microsoft.Office.Interop.Excel.Worksheet oSheet, int intTotalRows)
        {
            // Both variables are assigned in every branch below, so they are always set before
            // columns P and Q are written.
            string tmpPCell, tmpQCell;

            try
            {
                // This runs before any header is written, so an exception here leaves rows 4 to 6
                // unwritten.
                TranslateCompanyInfo(oSheet);

                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("11725").ToUpper();
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                // Every header below uses this row, so changing it moves all of them while rows 4
                // and 5 stay fixed.
                int intCellNoStart = 6;
                oSheet.Cells[intCellNoStart, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intCellNoStart, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intCellNoStart, "C"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intCellNoStart, "D"].value = gFun.ReadTextFromLanguage("10632");
                oSheet.Cells[intCellNoStart, "E"].value = gFun.ReadTextFromLanguage("10172");
                oSheet.Cells[intCellNoStart, "F"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intCellNoStart, "G"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intCellNoStart, "H"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[intCellNoStart, "I"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[intCellNoStart, "J"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[intCellNoStart, "K"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[intCellNoStart, "L"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intCellNoStart, "M"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intCellNoStart, "N"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intCellNoStart, "O"].value = gFun.ReadTextFromLanguage("11349");

                // Three cases: tax off uses keys 10101 and 10102; tax on and inclusive uses 11845
                // and 11849; tax on and exclusive uses 11844 and 11848.
                if (gVar.SysPara.EnabledPurchaseTax == true)//开启进货税
                {
                    if (gVar.SysPara.IsPurchasePriceTaxInclusive == true)//含税
                    {
                        tmpPCell = gFun.ReadTextFromLanguage("11845");
                        tmpQCell = gFun.ReadTextFromLanguage("11849");
                    }
                    else
                    {
                        tmpPCell = gFun.ReadTextFromLanguage("11844");
                        tmpQCell = gFun.ReadTextFromLanguage("11848");
                    }
                }
                else
                {
                        tmpPCell = gFun.ReadTextFromLanguage("10101");
                        tmpQCell = gFun.ReadTextFromLanguage("10102");
                }

                oSheet.Cells[intCellNoStart, "P"].value = tmpPCell;
                oSheet.Cells[intCellNoStart, "Q"].value = tmpQCell;
                oSheet.Cells[intCellNoStart, "R"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intCellNoStart, "S"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intCellNoStart, "T"].value = gFun.ReadTextFromLanguage("10027");
                // Columns U to Y get no header here.
                oSheet.Cells[intCellNoStart, "Z"].value = gFun.ReadTextFromLanguage("10075");
                oSheet.Cells[intCellNoStart, "AA"].value = gFun.ReadTextFromLanguage("10696");
                oSheet.Cells[intCellNoStart, "AB"].value = gFun.ReadTextFromLanguage("11686");

                oSheet.Cells[intCellNoStart, "AC"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[intCellNoStart, "AD"].value = gFun.ReadTextFromLanguage("10120");
                oSheet.Cells[intCellNoStart, "AE"].value = gFun.ReadTextFromLanguage("10116");
                oSheet.Cells[intCellNoStart, "AF"].value = gFun.ReadTextFromLanguage("10117");
            }
            catch (Exception ex)
            {
                // The error is only reported, so the caller cannot tell that the headers are
                // incomplete.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
