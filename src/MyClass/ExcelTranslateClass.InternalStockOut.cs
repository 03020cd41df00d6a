/*
 * Translates a fixed-layout internal stock-out worksheet in place. It writes an upper-cased title
 * and overwrites the header and caption cells with text looked up by key through
 * gFun.ReadTextFromLanguage. In rows 5, 9 and 10 it swaps only the English labels inside the
 * existing cell text. All positions are hard-coded, so the sheet must already have this layout.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateInternalStockOut(Worksheet oSheet)
        {
            try
            {
                string strTitle = gFun.ReadTextFromLanguage("20603").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;

                int intRow = 5;
                string strColumn = "A";
                // Rows 5, 9 and 10 keep their template text except for the replaced labels, so any
                // data after a label survives; an empty cell here throws and control jumps to the
                // catch.
                string strRecipientDate = oSheet.Cells[intRow, strColumn].value.ToString();
                strRecipientDate = strRecipientDate.Replace("Recipient:", gFun.ReadTextFromLanguage("50041"));
                oSheet.Cells[intRow, strColumn].value = strRecipientDate.Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                intRow = 6;
                // Row 6 holds the column headings A through G, each fully overwritten.
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10027");


                intRow = 8;
                strColumn = "A";
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("10429");
                
                strColumn = "A";
                intRow = 9;
                string strCellText = oSheet.Cells[intRow, strColumn].value.ToString();
                strCellText = strCellText.Replace("Description:", gFun.ReadTextFromLanguage("50033"));
                oSheet.Cells[intRow, strColumn].value = strCellText;
                intRow = 10;
                strCellText = oSheet.Cells[intRow, strColumn].value.ToString();
                strCellText = strCellText.Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));
                oSheet.Cells[intRow, strColumn].value = strCellText;
                intRow = 12;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("50040");
         
            }
            catch (Exception ex)
            {
                // Cells written before the failure keep their new text; later cells stay
                // untranslated.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
