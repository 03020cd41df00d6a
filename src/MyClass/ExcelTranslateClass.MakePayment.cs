/*
 * Localizes the labels of a payment worksheet by overwriting fixed cells with text looked up by
 * numeric key.
 */
using Microsoft.Office.Interop.Excel;
using System;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        //應付系統
        public static void TranslateMakePayment(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            try
            {
                string strTitle = gFun.ReadTextFromLanguage("11321").ToUpper();

                oSheet.Cells[4, "A"].value = strTitle;
                // Only the "Date:" prefix in A5 is swapped, so the date text already written after
                // it stays; an empty A5 makes ToString throw, which the catch below reports.
                oSheet.Cells[5, "A"].value = oSheet.Cells[5, "A"].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                oSheet.Cells[6, "A"].value = gFun.ReadTextFromLanguage("50037");
                oSheet.Cells[7, "A"].value = gFun.ReadTextFromLanguage("10133");
                oSheet.Cells[9, "A"].value = gFun.ReadTextFromLanguage("50021");
                oSheet.Cells[10, "A"].value = gFun.ReadTextFromLanguage("50033");
                oSheet.Cells[11, "A"].value = gFun.ReadTextFromLanguage("50039");
                oSheet.Cells[12, "A"].value = gFun.ReadTextFromLanguage("11380");
                oSheet.Cells[13, "A"].value = gFun.ReadTextFromLanguage("50038");

                oSheet.Cells[15, "B"].value = gFun.ReadTextFromLanguage("50036");
            }
            catch (Exception ex)
            {
                // A failure stops translation midway: cells written before it keep the new text,
                // later ones keep the old.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

    }
}
