/*
 * Localizes a prefilled invoice worksheet in place by writing text looked up through
 * gFun.ReadTextFromLanguage with numeric keys into fixed cells. Cells that hold only a caption are
 * overwritten. Cells that mix an English label with data keep their data and have only the label
 * replaced. The title and most totals captions are uppercased after lookup.
 */
namespace seltalor.MyClass {
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Windows;
    
    
    internal partial class ExcelTranslateClass {
        
        /// <summary>
        /// Expects a worksheet already laid out as the invoice template, because every cell is
        /// addressed by a fixed row and column letter; moving a template cell means changing its
        /// coordinates here.
        /// </summary>
        public static void TranslateInvoice(Worksheet oSheet) {
            try {
                String strTitle = gFun.ReadTextFromLanguage("10820").ToUpper();
                oSheet.Cells[4, "A"].Value = strTitle;
                oSheet.Cells[6, "A"].Value = gFun.ReadTextFromLanguage("50000");
                oSheet.Cells[6, "D"].Value = gFun.ReadTextFromLanguage("50001");
                // Replace keeps the rest of the cell text and swaps only the exact, case-sensitive
                // label, so "Attn: Sales" becomes the translated label followed by " Sales"; if
                // the label is absent the text is written back unchanged.
                oSheet.Cells[8, "A"].Value = oSheet.Cells[8, "A"].Value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
                oSheet.Cells[8, "D"].Value = oSheet.Cells[8, "A"].Value.ToString().Replace("Attn:", gFun.ReadTextFromLanguage("50002"));
                oSheet.Cells[9, "A"].Value = oSheet.Cells[9, "A"].Value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                oSheet.Cells[9, "D"].Value = oSheet.Cells[9, "A"].Value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                oSheet.Cells[10, "A"].Value = oSheet.Cells[10, "A"].Value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                oSheet.Cells[10, "D"].Value = oSheet.Cells[10, "A"].Value.ToString().Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                int row = 12;
                oSheet.Cells[row, "A"].Value = gFun.ReadTextFromLanguage("10805");
                oSheet.Cells[row, "C"].Value = gFun.ReadTextFromLanguage("10810");
                oSheet.Cells[row, "D"].Value = gFun.ReadTextFromLanguage("10898");
                oSheet.Cells[row, "G"].Value = gFun.ReadTextFromLanguage("11337");
                // Row 15 is the item table header, with one translated caption in each column from
                // A through L.
                row = 15;
                oSheet.Cells[row, "A"].Value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[row, "B"].Value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[row, "C"].Value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[row, "D"].Value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[row, "E"].Value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[row, "F"].Value = gFun.ReadTextFromLanguage("10195");
                oSheet.Cells[row, "G"].Value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[row, "H"].Value = gFun.ReadTextFromLanguage("10027");
                oSheet.Cells[row, "I"].Value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[row, "J"].Value = gFun.ReadTextFromLanguage("11487");
                oSheet.Cells[row, "K"].Value = gFun.ReadTextFromLanguage("50011");
                oSheet.Cells[row, "L"].Value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[17, "A"].Value = gFun.ReadTextFromLanguage("10429");
                string strColumn = "D";
                // Column D rows 18 to 25 hold the totals captions; most are replaced outright and
                // uppercased, while rows 19 and 25 keep their existing text and substitute only
                // "TAX" and "BALANCE DUE".
                oSheet.Cells[18, strColumn].Value = gFun.ReadTextFromLanguage("10560").ToUpper();
                oSheet.Cells[19, strColumn].Value = oSheet.Cells[19, strColumn].Value.ToString().Replace("TAX", gFun.ReadTextFromLanguage("50014"));
                oSheet.Cells[20, strColumn].Value = gFun.ReadTextFromLanguage("10752").ToUpper();
                oSheet.Cells[21, strColumn].Value = gFun.ReadTextFromLanguage("10561").ToUpper();
                oSheet.Cells[22, strColumn].Value = gFun.ReadTextFromLanguage("11115").ToUpper();
                oSheet.Cells[23, strColumn].Value = gFun.ReadTextFromLanguage("11080").ToUpper();
                oSheet.Cells[24, strColumn].Value = gFun.ReadTextFromLanguage("50005").ToUpper();
                oSheet.Cells[25, strColumn].Value = oSheet.Cells[25, strColumn].Value.ToString().Replace("BALANCE DUE", gFun.ReadTextFromLanguage("11228"));
                oSheet.Cells[26, "A"].Value = gFun.ReadTextFromLanguage("50006");
                oSheet.Cells[27, "A"].Value = gFun.ReadTextFromLanguage("50007");
                oSheet.Cells[29, "A"].Value = oSheet.Cells[29, "A"].Value.ToString().Replace("Bank Account Number:", gFun.ReadTextFromLanguage("50008"));
                oSheet.Cells[31, "A"].Value = gFun.ReadTextFromLanguage("50009");
                oSheet.Cells[31, "E"].Value = gFun.ReadTextFromLanguage("50010");
            }
            catch (System.Exception ex) {
                // Any failure stops translation at that cell, including an empty template cell
                // whose null Value makes ToString throw; cells written earlier stay changed and
                // only the exception message is shown.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
