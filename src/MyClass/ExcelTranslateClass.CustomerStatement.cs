/*
 * Translates a customer statement worksheet built with English labels into the current language by
 * writing looked-up text into fixed cells. Some cells are overwritten whole: the title, A5, the
 * header row 15 and A19. Others keep their content and have only an English label swapped through
 * string Replace, so any figures or details after the label stay in place. Cell positions are
 * hard-coded and must match the sheet's layout. Any exception stops the remaining writes and is
 * shown in a message box, and cells already written stay translated.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateCustomerStatement(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            try
            {
                // The looked-up title is uppercased before it is written to A4, whatever the
                // language.
                string strTitle = gFun.ReadTextFromLanguage("50027").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;

                string strColumn = "A";
                int row = 5;
                oSheet.Cells[row, strColumn].value = gFun.ReadTextFromLanguage("10549");

                strColumn = "E";
                row = 7;

                // Replace swaps only the English label, so a cell reading "Opening Balance:
                // 1,200.00" keeps its amount after the translated label. If the label is absent,
                // the text stays unchanged. An empty cell gives a null value, so ToString throws
                // and control jumps to the catch, leaving every later cell untranslated.
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Opening Balance:", gFun.ReadTextFromLanguage("10545"));

                row = 8;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Total Debit:", gFun.ReadTextFromLanguage("10840"));

                row = 9;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Total Credit:", gFun.ReadTextFromLanguage("10846"));


                row = 10;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Closing Balance:", gFun.ReadTextFromLanguage("10841"));

                // Column A rows 11 to 13 and column E rows 11 to 13 both hold labelled values and
                // use the same in-cell replacement.
                strColumn = "A";
                row = 11;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));

                row = 12;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));

                row = 13;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));


                strColumn = "E";
                row = 11;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Statement Date:", gFun.ReadTextFromLanguage("50024"));

                row = 12;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Payment Terms:", gFun.ReadTextFromLanguage("50025"));

                row = 13;
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Currency:", gFun.ReadTextFromLanguage("11380"));

                // Header cells are overwritten outright, so any template text there is discarded.
                // Columns T to X are not written and keep their existing contents.
                row = 15;
                oSheet.Cells[row, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[row, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[row, "C"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[row, "D"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[row, "E"].value = gFun.ReadTextFromLanguage("10843");
                oSheet.Cells[row, "F"].value = gFun.ReadTextFromLanguage("10844");
                oSheet.Cells[row, "G"].value = gFun.ReadTextFromLanguage("10548");
                oSheet.Cells[row, "H"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[row, "I"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[row, "J"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[row, "K"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[row, "L"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[row, "M"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[row, "N"].value = gFun.ReadTextFromLanguage("10094");
                oSheet.Cells[row, "O"].value = gFun.ReadTextFromLanguage("10104");

                // The document category selects which price and amount titles are used for
                // columns P and Q.
                PriceAmountTitleClass pti = DispalyedPriceClass.GetTitleOfPriceAmount(gConst.DOC_CATEGORY_PURCHASE);

                // Unlike the other headers, these two titles come from the category-dependent
                // helper rather than a direct language lookup.
                oSheet.Cells[row, "P"].value = pti.TitleOfUnitPrice;
                oSheet.Cells[row, "Q"].value = pti.TitleOfAmount;

                oSheet.Cells[row, "R"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[row, "S"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[row, "Y"].value = gFun.ReadTextFromLanguage("10027");



                row = 17;
                strColumn = "F";

                // F17 gets the same label replacement as E10 with the same text code, so a missing
                // label or an empty cell here behaves as described for the summary rows.
                oSheet.Cells[row, strColumn].value = oSheet.Cells[row, strColumn].value.ToString().Replace("Closing Balance:", gFun.ReadTextFromLanguage("10841"));

                row = 19;
                strColumn = "A";

                oSheet.Cells[row, strColumn].value = gFun.ReadTextFromLanguage("50026");

            }

            catch (Exception ex)
            {
                // Only the message is shown, and the method then returns normally, so the caller
                // cannot tell that translation stopped partway.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
