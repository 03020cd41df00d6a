/*
 * Writes translated header text onto an Excel interop worksheet for a quotation list report.
 * TranslateCompanyInfo fills the company block first. Rows 4 and 5 then get the title and a
 * summary line, and row 6 gets column captions from A to AA, each fetched by numeric key through
 * gFun.ReadTextFromLanguage. Captions for the custom columns U to Y come from system parameters
 * rather than the language pack. Any exception is shown in a message box and not rethrown.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;
using System.Windows;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;

// 翻译excel报表语言包，配合语言包显示不同语言的表格


namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        #region 报价
        /// <summary>
        /// Only cell values are set here, so the sheet's layout and formatting must already be in
        /// place. strDateRange is inserted as given, and intTotalRows is printed as its decimal
        /// string.
        /// </summary>
        public static void TranslateQtnList(Excel.Worksheet oSheet, string strDateRange, int intTotalRows)
        {
            try
            {
                //翻译公司信息、logo，控制logo大小
                TranslateCompanyInfo(oSheet);

                //--------------------------标题部分--------------------Start
                //标题、报价日期、数量信息
                string strTitle = gFun.ReadTextFromLanguage("11760");// 报价单信息列表
                // Assigning a string to Cells[row, column-letter] writes that cell's value.
                oSheet.Cells[4, "A"] = strTitle;

                // No separator is added between a label and the value after it, so any spacing or
                // colon must come from the language text. For example, with intTotalRows = 25 the
                // line ends in the count label followed directly by "25".
                oSheet.Cells[5, "A"] = gFun.ReadTextFromLanguage("11101") + strDateRange + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString(); // 报价日期 报价总数：

                //--------------------------标题部分--------------------End

                //固定列
                int intTitleRow = 6;

                //固定日期列
                oSheet.Cells[intTitleRow, "A"] = gFun.ReadTextFromLanguage("10077"); // 报价日期
                oSheet.Cells[intTitleRow, "B"] = gFun.ReadTextFromLanguage("10109"); // 报价单号
                oSheet.Cells[intTitleRow, "C"] = gFun.ReadTextFromLanguage("10892"); // 附件
                oSheet.Cells[intTitleRow, "D"] = gFun.ReadTextFromLanguage("10627"); // 客户名称
                oSheet.Cells[intTitleRow, "E"] = gFun.ReadTextFromLanguage("10202"); // 客户编码
                oSheet.Cells[intTitleRow, "F"] = gFun.ReadTextFromLanguage("10810"); // 有效日期
                oSheet.Cells[intTitleRow, "G"] = gFun.ReadTextFromLanguage("10283"); // 交货日期
                oSheet.Cells[intTitleRow, "H"] = gFun.ReadTextFromLanguage("10009"); // 币种
                oSheet.Cells[intTitleRow, "I"] = gFun.ReadTextFromLanguage("10115"); // 折扣(%)

                oSheet.Cells[intTitleRow, "J"] = gFun.ReadTextFromLanguage("10104"); // 数量
                oSheet.Cells[intTitleRow, "K"] = gFun.ReadTextFromLanguage("11345"); //小计
                oSheet.Cells[intTitleRow, "L"] = gFun.ReadTextFromLanguage("11349"); //汇率
                oSheet.Cells[intTitleRow, "M"] = gFun.ReadTextFromLanguage("10563"); //成交额

                oSheet.Cells[intTitleRow, "N"] = gFun.ReadTextFromLanguage("10281"); // 运费
                oSheet.Cells[intTitleRow, "O"] = gFun.ReadTextFromLanguage("10564"); // 合计总价

                oSheet.Cells[intTitleRow, "P"] = gFun.ReadTextFromLanguage("11463"); //成本小计
                oSheet.Cells[intTitleRow, "Q"] = gFun.ReadTextFromLanguage("10888"); //预估利润
                oSheet.Cells[intTitleRow, "R"] = gFun.ReadTextFromLanguage("10565"); //预估利润率(%)

                oSheet.Cells[intTitleRow, "S"] = gFun.ReadTextFromLanguage("11114"); //发票抬头
                oSheet.Cells[intTitleRow, "T"] = gFun.ReadTextFromLanguage("10566"); //联系人

                // 自定义列
                if (gVar.SysPara.EnabledQtnCustomFileds)
                {
                    // Custom captions need both the master switch and each field's own flag. A
                    // disabled field leaves its cell as it was, so Z and AA keep their fixed
                    // letters whatever is enabled.
                    if (gVar.SysPara.EnabledQtnCustomFiled1)
                        oSheet.Cells[intTitleRow, "U"] = gVar.SysPara.SbCustomFiledName1;

                    if (gVar.SysPara.EnabledQtnCustomFiled2)
                        oSheet.Cells[intTitleRow, "V"] = gVar.SysPara.SbCustomFiledName2;

                    if (gVar.SysPara.EnabledQtnCustomFiled3)
                        oSheet.Cells[intTitleRow, "W"] = gVar.SysPara.SbCustomFiledName3;

                    if (gVar.SysPara.EnabledQtnCustomFiled4)
                        oSheet.Cells[intTitleRow, "X"] = gVar.SysPara.SbCustomFiledName4;

                    if (gVar.SysPara.EnabledQtnCustomFiled5)
                        oSheet.Cells[intTitleRow, "Y"] = gVar.SysPara.SbCustomFiledName5;
                }

                // 备注
                oSheet.Cells[intTitleRow, "Z"] = gFun.ReadTextFromLanguage("10233");
                // 状态
                oSheet.Cells[intTitleRow, "AA"] = gFun.ReadTextFromLanguage("10117");
            }
            catch (Exception ce)
            {
                // A failure at any step skips every header after it, and the caller is not told.
                MessageBox.Show(ce.Message);
            }
        }
        #endregion

    }
}
