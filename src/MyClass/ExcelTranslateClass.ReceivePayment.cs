/*
 * Fills a receive-payment worksheet with translated labels: the title goes into A4 in upper case,
 * and text looked up by language key goes into fixed cells of column A and into B15. The "Date:"
 * placeholder in A5 is replaced in place, so A5 must already hold text. An exception, including
 * one from an empty A5, is shown in a message box instead of being thrown to the caller.
 */
using System;
using Microsoft.Office.Interop.Excel;
using static seltalor.MyClass.gFun;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateReceivePayment(Worksheet oSheet)
        {
            try
            {
                /**************************************************************************************************************************************/
                /*************************************************** generate receive payment excel ***************************************************/
                /**************************************************************************************************************************************/
                //#1 make head 

                string strTitle = ReadTextFromLanguage("11320").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;

                //add bank account
                oSheet.Cells[5, "A"].value = oSheet.Cells[5, "A"].value.ToString().Replace("Date:", ReadTextFromLanguage("11101"));
                oSheet.Cells[6, "A"].value = ReadTextFromLanguage("50032");
                oSheet.Cells[7, "A"].value = ReadTextFromLanguage("10133");
                oSheet.Cells[9, "A"].value = ReadTextFromLanguage("50021");
                oSheet.Cells[10, "A"].value = ReadTextFromLanguage("50033");
                oSheet.Cells[11, "A"].value = ReadTextFromLanguage("50034");
                oSheet.Cells[12, "A"].value = ReadTextFromLanguage("11380");
                oSheet.Cells[13, "A"].value = ReadTextFromLanguage("50035");
                // Only this label goes into column B; rows 8 and 14 of column A are left
                // unchanged.
                oSheet.Cells[15, "B"].value = ReadTextFromLanguage("50036");

            }
            catch (Exception e)
            {
                // Cells written before the failure keep their translated text, and the caller is
                // not told that the translation stopped.
                System.Windows.MessageBox.Show(e.Message);
            }
        }
    }
}
