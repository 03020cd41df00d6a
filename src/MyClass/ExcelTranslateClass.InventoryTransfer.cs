/*
 * Translates a fixed layout of an inventory-transfer worksheet in place by writing text that
 * gFun.ReadTextFromLanguage returns for numeric keys. Some cells are overwritten outright. Others
 * keep their content and only have an English label or sentence swapped out. Steps run top to
 * bottom, so a failure stops the rest and leaves earlier cells already changed.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Windows;
using Microsoft.Win32;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateInventoryTransfer(Worksheet oSheet) 
        {           
            try
            {
                string strText;
                int intRow;
                string strColumn;
                // A4 gets the title in upper case, whatever the cell held before.
                strText = gFun.ReadTextFromLanguage("20607").ToUpper();
                oSheet.Cells[4, "A"].value = strText;
                intRow = 5;
                strColumn = "A";
                // ToString on an empty cell's null value throws, which jumps to the catch and
                // skips every later row.
                strText = oSheet.Cells[intRow, strColumn].value2.ToString();
                oSheet.Cells[intRow, strColumn].value = strText.Replace("Date:", gFun.ReadTextFromLanguage("11101"));

                intRow = 6;
                strColumn = "A";
                strText = oSheet.Cells[intRow, strColumn].value.ToString();
                // string.Replace needs the exact English sentence, placeholders and spelling
                // included, so if the text differs the cell is written back unchanged.
                oSheet.Cells[intRow, strColumn].value = strText.Replace("The following items are transfered from [warehouse_from] to [warehouse_to]:", gFun.ReadTextFromLanguage("50042"));
                
                intRow = 7;
                // Row 7 holds the column headers, A through G, each replaced whole.
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10419");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10027");
                //TOTAL:
                intRow = 9;
                strColumn = "A";
                // A9 holds the total label.
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("10429");

                strColumn = "A";
                intRow = 10;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Description:", gFun.ReadTextFromLanguage("50033"));

                //PREPARED BY:        HANDLED BY:
                intRow = 11;
                strColumn = "A";
                strText = oSheet.Cells[intRow, strColumn].value.ToString();
                // A11 carries both labels in one string, so both replacements run on the same text
                // before a single write back.
                strText=strText.Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));
                strText = strText.Replace("Handled by:", gFun.ReadTextFromLanguage("50043"));
                oSheet.Cells[intRow, strColumn].value = strText;


                intRow = 13;             
                // A13 is overwritten whole.
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("50044");
             
            }
            catch (Exception ex) 
            {
                // Only the message is shown and nothing is rethrown, so the caller cannot tell a
                // partial translation from a full one.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
