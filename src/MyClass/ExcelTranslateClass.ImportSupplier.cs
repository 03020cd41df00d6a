/*
 * Writes the fixed, localized text of a supplier sheet into an Excel worksheet: a title in row 1,
 * notes in rows 2 and 3, and column headers in row 8 from A to N, each looked up by text key
 * through gFun.ReadTextFromLanguage. The import template and the custom export share this method
 * and differ only in the row 1 title.
 */
using System;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// excel文件里的具体内容翻译
        /// </summary>
        /// <param name="oSheet"></param>
        /// <param name="blnIsImport">是导入模版，否则是自定义導出</param>
        public static void TranslateImportSupplier(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnIsImport, int intRowCount = 0)
        {
            try
            {
                // For export, the title gets a row count appended: with intRowCount 25 it reads
                // the first text, a space, "(", the second text, "25" and ")". The default of 0
                // matters only here.
                if (blnIsImport == true)
                {
                    oSheet.Cells[1, "A"].value = (gFun.ReadTextFromLanguage("11543"));
                }
                else
                {
                    oSheet.Cells[1, 1].value = gFun.ReadTextFromLanguage("10653") + " (" + gFun.ReadTextFromLanguage("10030") + intRowCount.ToString() + ")";
                }
                // The note's [version_no] placeholder is filled with the fixed label V2.2.
                oSheet.Cells[2, "A"].value = (gFun.ReadTextFromLanguage("11537").Replace("[version_no]", "V2.2"));
                oSheet.Cells[3, "A"].value = (gFun.ReadTextFromLanguage("11524"));
                oSheet.Cells[7, "I"].value = (gFun.ReadTextFromLanguage("10183").ToUpper());
                // 必輸
                oSheet.Cells[8, "A"].value = ("*" + gFun.ReadTextFromLanguage("10632") + "\n" + gFun.ReadTextFromLanguage("11528"));
                oSheet.Cells[8, "B"].value = ("*" + gFun.ReadTextFromLanguage("10850"));
                oSheet.Cells[8, "C"].value = ("*" + gFun.ReadTextFromLanguage("11345"));
                oSheet.Cells[8, "D"].value = (gFun.ReadTextFromLanguage("11544"));
                // The note's [primary_currency] placeholder takes the code from
                // gVar.PrimaryCurrency, so that value must be set before this runs.
                oSheet.Cells[8, "E"].value = ("*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11545").Replace("[primary_currency]", gVar.PrimaryCurrency.CurrencyCode));
                oSheet.Cells[4, "E"].value = ("*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11546"));
                oSheet.Cells[8, "F"].value = (gFun.ReadTextFromLanguage("10011"));
                oSheet.Cells[8, "G"].value = (gFun.ReadTextFromLanguage("10810"));
                oSheet.Cells[8, "H"].value = (gFun.ReadTextFromLanguage("10115"));
                oSheet.Cells[8, "I"].value = (gFun.ReadTextFromLanguage("10183"));
                oSheet.Cells[8, "J"].value = (gFun.ReadTextFromLanguage("10188"));
                oSheet.Cells[8, "K"].value = (gFun.ReadTextFromLanguage("10813"));
                oSheet.Cells[8, "L"].value = (gFun.ReadTextFromLanguage("10189"));
                oSheet.Cells[8, "M"].value = (gFun.ReadTextFromLanguage("10212"));
                oSheet.Cells[8, "N"].value = (gFun.ReadTextFromLanguage("10187"));
            }
            catch (Exception ep)
            {
                // Any exception is shown as a message and swallowed, and cells written before the
                // failure keep their text.
                System.Windows.MessageBox.Show(ep.Message);
            }
        }
    }
}
