/*
 * Writes localized text into fixed cells of an Excel worksheet: shared company info, a title, a
 * date-range line, and an eight-column header in row 6. Each text comes from
 * gFun.ReadTextFromLanguage by numeric key, and errors are shown in a message box rather than
 * thrown.
 */
using System;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateSupplierAP(Excel.Worksheet oSheet,string strDateRange)
        {
            try
            {
                // The shared company block is written first; this method itself writes only rows 4
                // to 6.
                TranslateCompanyInfo(oSheet);
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20516");
                // strDateRange is appended with no separator, so any spacing must come from the
                // looked-up text or the argument.
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("11101") + strDateRange;

                //Table header
                oSheet.Cells[6, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[6, "B"].value = gFun.ReadTextFromLanguage("10632");
                oSheet.Cells[6, "C"].value = gFun.ReadTextFromLanguage("10850");
                oSheet.Cells[6, "D"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[6, "E"].value = gFun.ReadTextFromLanguage("10581");
                oSheet.Cells[6, "F"].value = gFun.ReadTextFromLanguage("10197");
                oSheet.Cells[6, "G"].value = gFun.ReadTextFromLanguage("10851");
                oSheet.Cells[6, "H"].value = gFun.ReadTextFromLanguage("10582");
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the caller continues, and cells written before
                // the failure keep their new values.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
