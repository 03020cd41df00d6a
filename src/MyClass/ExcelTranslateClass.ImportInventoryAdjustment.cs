/*
 * Fills the fixed header block of an inventory adjustment import sheet, taking labels from
 * language keys and placing the caller's warehouse and cut-off values beside their labels.
 */
using seltalor.MyClass;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {        
        public static void TranslateImportInventoryAdjustment(Worksheet oSheet, string strWarehouse, string strCutOff)
        {
            try
            {
                oSheet.Cells[1, "A"].value = gFun.ReadTextFromLanguage("11838");
                // The "[version_no]" placeholder in the looked-up text is replaced with the
                // literal "V2.5" whatever the language.
                oSheet.Cells[2, "A"].value = gFun.ReadTextFromLanguage("11841").Replace("[version_no]", "V2.5");
                oSheet.Cells[3, "A"].value = gFun.ReadTextFromLanguage("10983");
                // Row 3 pairs label and value: warehouse label in A with its value in C, cut-off
                // label in G with its value in H.
                oSheet.Cells[3, "C"].value = strWarehouse;
                oSheet.Cells[3, "G"].value = gFun.ReadTextFromLanguage("10984");
                oSheet.Cells[3, "H"].value = strCutOff;

                // Row 4 carries the captions for columns A through I.
                int row = 4;
                oSheet.Cells[row,   "A"].value    = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[row,   "B"].value    = gFun.ReadTextFromLanguage("21157");
                oSheet.Cells[row,   "C"].value    = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[row,   "D"].value    = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[row,   "E"].value    = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[row,   "F"].value    = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[row,   "G"].value    = gFun.ReadTextFromLanguage("10011");
                oSheet.Cells[row,   "H"].value    = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[row,   "I"].value    = gFun.ReadTextFromLanguage("10449");
            }
            catch (System.Exception ex)
            {
                // Errors are only shown, not rethrown, so the caller continues with a partly
                // written header.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    
    }
}
