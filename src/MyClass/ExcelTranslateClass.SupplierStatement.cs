using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;
using _Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// Fills the fixed template positions in order: the title in A4, the company line in A5,
        /// the captions in rows 7 to 13, the headers in row 15 and the footer in rows 17 and 19.
        /// The first failure stops all later writes.
        /// </summary>
        public static void TranslateSupplierStatement(Worksheet oSheet)
        {
            try
            {
                // ToUpper uses the current culture, so the title's casing follows the user's
                // locale.
                string text = gFun.ReadTextFromLanguage("50027").ToUpper();
                oSheet.Cells[4, "A"].value = text;
                string text2 = "A";
                int num = 5;
                oSheet.Cells[num, text2].value = gFun.ReadTextFromLanguage("10584");
                text2 = "E";
                num = 7;
                // Only the English caption inside the template cell is swapped and the rest of the
                // cell text is kept. If the caption is missing, the cell stays as it is. If the
                // cell is empty, its value is null and ToString throws, which skips every label
                // after this one.
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Opening Balance:", gFun.ReadTextFromLanguage("10545"));
                text2 = "E";
                num = 8;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Total Debit:", gFun.ReadTextFromLanguage("10853"));
                text2 = "E";
                num = 9;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Total Credit:", gFun.ReadTextFromLanguage("10854"));
                text2 = "E";
                num = 10;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Closing Balance:", gFun.ReadTextFromLanguage("10855"));
                text2 = "A";
                num = 11;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
                text2 = "A";
                num = 12;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                text2 = "A";
                num = 13;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                text2 = "E";
                num = 11;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Statement Date:", gFun.ReadTextFromLanguage("50024"));
                text2 = "E";
                num = 12;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Payment Terms:", gFun.ReadTextFromLanguage("50025"));
                text2 = "E";
                num = 13;
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Currency:", gFun.ReadTextFromLanguage("11380"));
                num = 15;
                oSheet.Cells[num, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[num, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[num, "C"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[num, "D"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[num, "E"].value = gFun.ReadTextFromLanguage("10856");
                oSheet.Cells[num, "F"].value = gFun.ReadTextFromLanguage("10857");
                oSheet.Cells[num, "G"].value = gFun.ReadTextFromLanguage("10582");
                oSheet.Cells[num, "H"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[num, "I"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[num, "J"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[num, "K"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[num, "L"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[num, "M"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[num, "N"].value = gFun.ReadTextFromLanguage("10094");
                oSheet.Cells[num, "O"].value = gFun.ReadTextFromLanguage("10104");
                // The unit price and amount headers come from the shared price title rule rather
                // than fixed keys, so P and Q follow the same wording used elsewhere.
                PriceAmountTitleClass titleOfPriceAmount = DispalyedPriceClass.GetTitleOfPriceAmount(2);
                oSheet.Cells[num, "P"].value = titleOfPriceAmount.TitleOfUnitPrice;
                oSheet.Cells[num, "Q"].value = titleOfPriceAmount.TitleOfAmount;
                oSheet.Cells[num, "R"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[num, "S"].value = gFun.ReadTextFromLanguage("10564");
                // Columns T to X of the header row are not written and keep their template text.
                oSheet.Cells[num, "Y"].value = gFun.ReadTextFromLanguage("10027");
                num = 17;
                text2 = "F";
                // Row 17 repeats the closing balance caption in column F with the same text key as
                // E10, so the two stay worded alike.
                oSheet.Cells[num, text2].value = oSheet.Cells[num, text2].value.ToString().Replace("Closing Balance:", gFun.ReadTextFromLanguage("10855"));
                num = 19;
                text2 = "A";
                oSheet.Cells[num, text2].value = gFun.ReadTextFromLanguage("50028");
            }
            catch (Exception ex)
            {
                // Errors are only shown, never rethrown, so the caller cannot tell that the sheet
                // was left partly translated.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
