/*
 * Translates a supplier statement worksheet whose labels are in English. Some cells are
 * overwritten with translated text: the title, the heading row and the closing note. Other cells
 * have an English label prefix swapped for its translation, so the values after the label stay.
 * Text comes from gFun.ReadTextFromLanguage by numeric key, and the unit price and amount headings
 * come from DispalyedPriceClass for the purchase category. An exception stops translation at that
 * cell and is shown in a message box, so cells already done stay translated.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;
using _Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// Expects the sheet to have the fixed statement layout. Each cell whose label is replaced
        /// must hold a value, because ToString is called on it directly.
        /// </summary>
        public static void TranslateSupplierStatement(Worksheet oSheet)
        {
            try
            {
                // The title is upper-cased after lookup, so a translation "Statement" is written
                // as "STATEMENT".
                string strTitle = gFun.ReadTextFromLanguage("50027").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;
                string strColumn = "A";
                int intRow = 5;
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("10584");
                strColumn = "E";
                intRow = 7;
                // Replace is exact and case-sensitive. For example, "Opening Balance: 1,200.00"
                // keeps " 1,200.00" after the translated label, but a cell whose label differs or
                // is already translated is left unchanged.
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Opening Balance:", gFun.ReadTextFromLanguage("10545"));
                strColumn = "E";
                intRow = 8;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Total Debit:", gFun.ReadTextFromLanguage("10853"));
                strColumn = "E";
                intRow = 9;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Total Credit:", gFun.ReadTextFromLanguage("10854"));
                strColumn = "E";
                intRow = 10;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Closing Balance:", gFun.ReadTextFromLanguage("10855"));
                strColumn = "A";
                intRow = 11;
                // Column A, rows 11 to 13, holds the contact labels. Column E, rows 11 to 13,
                // holds the statement details.
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
                strColumn = "A";
                intRow = 12;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                strColumn = "A";
                intRow = 13;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                strColumn = "E";
                intRow = 11;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Statement Date:", gFun.ReadTextFromLanguage("50024"));
                strColumn = "E";
                intRow = 12;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Payment Terms:", gFun.ReadTextFromLanguage("50025"));
                strColumn = "E";
                intRow = 13;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Currency:", gFun.ReadTextFromLanguage("11380"));
                // Row 15 is the table heading row. Columns T to X are not written here.
                intRow = 15;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10856");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10857");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10582");
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[intRow, "L"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[intRow, "M"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[intRow, "N"].value = gFun.ReadTextFromLanguage("10094");
                oSheet.Cells[intRow, "O"].value = gFun.ReadTextFromLanguage("10104");
                // The P and Q headings depend on the purchase document category instead of fixed
                // language keys.
                PriceAmountTitleClass titleOfPriceAmount = DispalyedPriceClass.GetTitleOfPriceAmount(gConst.DOC_CATEGORY_PURCHASE);
                oSheet.Cells[intRow, "P"].value = titleOfPriceAmount.TitleOfUnitPrice;
                oSheet.Cells[intRow, "Q"].value = titleOfPriceAmount.TitleOfAmount;
                oSheet.Cells[intRow, "R"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intRow, "S"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intRow, "Y"].value = gFun.ReadTextFromLanguage("10027");
                intRow = 17;
                strColumn = "F";
                // This is the closing balance line in column F of row 17, below the heading row.
                // It reuses the same key as the summary at E10.
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Closing Balance:", gFun.ReadTextFromLanguage("10855"));
                intRow = 19;
                strColumn = "A";
                // Row 19 in column A is overwritten outright, not prefix-replaced.
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("50028");
            }
            catch (Exception ex)
            {
                // Only the message is shown. The method returns normally, so the caller cannot
                // tell that translation stopped partway.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
