using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// Writes localized labels into fixed cells of the sales-order sheet, so the sheet must
        /// keep this exact row and column layout.
        /// </summary>
        public static void TranslateSO(Worksheet oSheet)
        {
            // Any failure stops the run at that cell and shows its message. Cells written before
            // it stay translated, and the rest stay in English.
            try
            {
                //Client: CLIENT INFORMATION
                string str = gFun.ReadTextFromLanguage("20412").ToUpper();
                oSheet.Cells[4, "A"].value = (object)str;
                // Reading a cell that has no value throws here, because ToString is called on a
                // null value.
                string str2 = oSheet.Cells[4, "C"].value.ToString();
                // The Replace calls here and below are case-sensitive and only change the exact
                // English prefix. Running this method on a sheet that is already translated leaves
                // these cells unchanged.
                str2 = str2.Replace("Sale Order No.:", gFun.ReadTextFromLanguage("10256"));
                str2 = str2.Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                oSheet.Cells[4, "C"].value = (object)str2;
                oSheet.Cells[6, "A"].value = gFun.ReadTextFromLanguage("50000");
                oSheet.Cells[6, "D"].value = gFun.ReadTextFromLanguage("50001");
                oSheet.Cells[8, "A"].value = (object)((oSheet.Cells[8, "A"].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"))));
                oSheet.Cells[8, "D"].value = (object)((oSheet.Cells[8, "D"].value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"))));
                oSheet.Cells[9, "A"].value = (object)((oSheet.Cells[9, "A"].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"))));
                oSheet.Cells[9, "D"].value = (object)((oSheet.Cells[9, "D"].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"))));
                oSheet.Cells[10, "A"].value = (object)((oSheet.Cells[10, "A"].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"))));
                oSheet.Cells[10, "D"].value = (object)((oSheet.Cells[10, "D"].value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"))));
                //product Information
                int num = 12;
                // Row 12 holds the order header labels.
                oSheet.Cells[num, "A"].value = gFun.ReadTextFromLanguage("10233");
                oSheet.Cells[num, "C"].value = gFun.ReadTextFromLanguage("10805");
                oSheet.Cells[num, "D"].value = gFun.ReadTextFromLanguage("10149");
                oSheet.Cells[num, "F"].value = gFun.ReadTextFromLanguage("10810");
                num = 15;
                // Row 15 holds the line-item column titles, one per column from A to L.
                oSheet.Cells[num, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[num, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[num, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[num, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[num, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[num, "F"].value = gFun.ReadTextFromLanguage("10195");
                oSheet.Cells[num, "G"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[num, "H"].value = gFun.ReadTextFromLanguage("10027");
                oSheet.Cells[num, "I"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[num, "J"].value = gFun.ReadTextFromLanguage("11487");
                oSheet.Cells[num, "K"].value = gFun.ReadTextFromLanguage("50011");
                oSheet.Cells[num, "L"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[17, "A"].value = gFun.ReadTextFromLanguage("10429");
                string c = "D";
                oSheet.Cells[18, c].value = gFun.ReadTextFromLanguage("10560").ToUpper();
                // Only the uppercase word "TAX" is swapped, so the rest of the cell's text, such
                // as a rate, is kept.
                oSheet.Cells[19, c].value = (object)((oSheet.Cells[19, c].value.ToString().Replace("TAX", gFun.ReadTextFromLanguage("50014"))));
                oSheet.Cells[20, c].value = gFun.ReadTextFromLanguage("10752").ToUpper();
                oSheet.Cells[21, c].value = gFun.ReadTextFromLanguage("10561").ToUpper();
                oSheet.Cells[22, c].value = gFun.ReadTextFromLanguage("11115").ToUpper();
                // The localized word is uppercased so that it matches the other totals labels in
                // column D.
                oSheet.Cells[23, c].value = (object)((oSheet.Cells[23, c].value.ToString().Replace("TOTAL", gFun.ReadTextFromLanguage("11080").ToUpper())));
                oSheet.Cells[24, c].value = gFun.ReadTextFromLanguage("10136").ToUpper();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
