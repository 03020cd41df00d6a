/*
 * Writes localized header text into a batch-number list worksheet: company details, an uppercase
 * title in row 4, a summary line in row 5 and column captions in row 6. Each text comes from
 * gFun.ReadTextFromLanguage by key, with the caller's date, warehouse and row count mixed into the
 * summary. Any failure is shown to the user in a message box and not rethrown.
 */
using System;
using Microsoft.Office.Interop.Excel;
using seltalor;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// 翻译模板相关代码
    /// </summary>
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// 翻译批号列表的标题内容
        /// </summary>
        public static void TranslateBatchNoList(Worksheet oSheet, string strDate, string strWarehouse, int intTotalRows)
        {
            try
            {
                TranslateCompanyInfo(oSheet);
                // ToUpper uses the current culture's casing rules.
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("10707").ToUpper();
                // The pieces are joined with four spaces between them, so a total of 12 rows ends
                // the line with the label for key 10130 followed by "12".
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("11101") + strDate + "    " + gFun.ReadTextFromLanguage("10983") + strWarehouse + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                //翻译表格列名
                int intColumn = 6;
                oSheet.Cells[intColumn, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intColumn, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intColumn, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intColumn, "D"].value = gFun.ReadTextFromLanguage("10011");
                oSheet.Cells[intColumn, "E"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[intColumn, "F"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[intColumn, "G"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[intColumn, "H"].value = gFun.ReadTextFromLanguage("10015");
                oSheet.Cells[intColumn, "N"].value = gFun.ReadTextFromLanguage("10027");
                oSheet.Cells[intColumn, "O"].value = gFun.ReadTextFromLanguage("10075");
                oSheet.Cells[intColumn, "P"].value = gFun.ReadTextFromLanguage("10690");
                oSheet.Cells[intColumn, "Q"].value = gFun.ReadTextFromLanguage("11686");
                oSheet.Cells[intColumn, "R"].value = gFun.ReadTextFromLanguage("11691");
                oSheet.Cells[intColumn, "S"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intColumn, "T"].value = gFun.ReadTextFromLanguage("11786");
                oSheet.Cells[intColumn, "U"].value = gFun.ReadTextFromLanguage("10021");
                oSheet.Cells[intColumn, "V"].value = gFun.ReadTextFromLanguage("11783");
                oSheet.Cells[intColumn, "W"].value = gFun.ReadTextFromLanguage("10023");
            }
            catch (Exception ex)
            {
                // An exception stops the remaining writes, and cells already written keep their
                // new values.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
