/*
 * Translates a worksheet template that is already filled in. It replaces fixed English labels with
 * texts fetched by ID through gFun.ReadTextFromLanguage. Some cells are overwritten whole. Others
 * are passed through string Replace so the values written next to their labels survive. Every
 * position is a hard-coded row and column, so the sheet layout must match.
 */
using Microsoft.Office.Interop.Excel; namespace seltalor.MyClass {
    partial class ExcelTranslateClass {
        /// <summary>
        /// Cells 5, 6, 7, 8, 13 and 19 are read before they are written, so the template must hold
        /// text there. An empty cell's null value makes ToString throw, and the catch below stops
        /// the method.
        /// </summary>
        public static void TranslateSB(Worksheet oSheet, int intMsgID) {
            try {
                string strTitle = gFun.ReadTextFromLanguage("20414").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;
                string strColumns = "A";

                // Only the exact, case-sensitive "Customer:" is swapped, and the customer name
                // that follows it stays.
                oSheet.Cells[5, strColumns].value = oSheet.Cells[5, strColumns].value.ToString().Replace("Customer:", gFun.ReadTextFromLanguage("10549"));
                // Tel and Fax share cell A8, so both labels are replaced in one string before the
                // single write back.
                string strTelFax = oSheet.Cells[8, strColumns].value.ToString();

                strTelFax = strTelFax.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                strTelFax = strTelFax.Replace("Fax:", gFun.ReadTextFromLanguage("11551"));

                oSheet.Cells[8, strColumns].value = strTelFax;
                // Column F holds the right-hand header block, rows 5 to 8, handled the same way by
                // in-cell replacement.
                strColumns = "F";

                oSheet.Cells[5, strColumns].value = oSheet.Cells[5, strColumns].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                oSheet.Cells[6, strColumns].value = oSheet.Cells[6, strColumns].value.ToString().Replace("#:", gFun.ReadTextFromLanguage("10897"));
                oSheet.Cells[7, strColumns].value = oSheet.Cells[7, strColumns].value.ToString().Replace("Salesperson:", gFun.ReadTextFromLanguage("50012"));
                oSheet.Cells[8, strColumns].value = oSheet.Cells[8, strColumns].value.ToString().Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));

                
                // Row 9 holds the column headings A through M, each fully overwritten.
                int intRow = 9;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10195");
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10027");
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("11487");
                oSheet.Cells[intRow, "L"].value = gFun.ReadTextFromLanguage("50011");
                oSheet.Cells[intRow, "M"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[11, "A"].value = gFun.ReadTextFromLanguage("10429");
                // Column E rows 12 to 19 hold the totals captions, most of them upper-cased.
                strColumns = "E";
                oSheet.Cells[12, strColumns].value = gFun.ReadTextFromLanguage("10560").ToUpper();

                // Replace keeps whatever else row 13 holds beside the "TAX" label.
                oSheet.Cells[13, strColumns].value = oSheet.Cells[13, strColumns].value.ToString().Replace("TAX", gFun.ReadTextFromLanguage("50014"));
                
                
                oSheet.Cells[14, strColumns].value = gFun.ReadTextFromLanguage("10752").ToUpper();
                oSheet.Cells[15, strColumns].value = gFun.ReadTextFromLanguage("10561").ToUpper();
                oSheet.Cells[16, strColumns].value = gFun.ReadTextFromLanguage("11115").ToUpper();
                oSheet.Cells[17, strColumns].value = gFun.ReadTextFromLanguage("11080").ToUpper();
                // Row 18's caption depends on the message ID: a sales return selects one text and
                // every other value selects another.
                if (intMsgID == gConst.MSG_ID_SR) {
                    oSheet.Cells[18, strColumns].value = gFun.ReadTextFromLanguage("50049").ToUpper();
                } else {
                    oSheet.Cells[18, strColumns].value = gFun.ReadTextFromLanguage("50005").ToUpper();
                }

                // Only the "BALANCE DUE" label is replaced, and the rest of the cell's text stays
                // as it is.
                oSheet.Cells[19, strColumns].value = oSheet.Cells[19, strColumns].value.ToString().Replace("BALANCE DUE", gFun.ReadTextFromLanguage("11228"));
                
                
                oSheet.Cells[21, "A"].value = gFun.ReadTextFromLanguage("50009");
            } catch (System.Exception exception) {
                // The exception is shown and not rethrown, so the caller cannot tell it failed,
                // and cells written before the failure remain translated.
                System.Windows.MessageBox.Show(exception.Message);
            }
        }
    }
}
