using System;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// Writes the header rows of a stock-count sheet: title on row 4, summary on row 5,
        /// description on row 6 and column captions on row 7. The caller's item rows must start
        /// below row 7.
        /// </summary>
        public static void TranslateInventoryCount(Excel.Worksheet oSheet, int intTotalRows, string strWarehouse, string strDeadline, string strDocNo, string strDesc)
        {
            // Any failure shows its message and returns, so rows written before the failure stay
            // on the sheet.
            try
            {
                TranslateCompanyInfo(oSheet);
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20605").ToUpper(); //盘点清单
                // Each label is joined directly to its value, and the pairs are separated by four
                // spaces. A null value adds nothing, so only its label shows.
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString() + "    " + gFun.ReadTextFromLanguage("10983") + strWarehouse + "    " + gFun.ReadTextFromLanguage("10984") + strDeadline + "    " + gFun.ReadTextFromLanguage("10405") + strDocNo; // 共行    仓库    截至时间    单号
                oSheet.Cells[6, "A"].value = gFun.ReadTextFromLanguage("11824") + strDesc; // 摘要

                int intRow = 7;

                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077"); // 序号
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008"); // 商品编码
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10010"); // 条码
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10012"); // 品牌
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10013"); // 商品名称
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10014"); // 型号
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10015"); // 规格
                // Columns H to L are skipped: the template's own captions there (category,
                // warehouse, stock, counted qty, expiration date) stay as they are.
                oSheet.Cells[intRow, "M"].value = gFun.ReadTextFromLanguage("10016"); //单位
                oSheet.Cells[intRow, "N"].value = gFun.ReadTextFromLanguage("10448"); //批号
                oSheet.Cells[intRow, "O"].value = gFun.ReadTextFromLanguage("10587"); //国际编码 (no data under it)
                oSheet.Cells[intRow, "P"].value = gFun.ReadTextFromLanguage("10450"); //盈亏数量
                oSheet.Cells[intRow, "Q"].value = gFun.ReadTextFromLanguage("10236"); //单位成本
                oSheet.Cells[intRow, "R"].value = gFun.ReadTextFromLanguage("10451"); //盈亏金额
                oSheet.Cells[intRow, "S"].value = gFun.ReadTextFromLanguage("10027"); //金额 (no data under it)
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
