/*
 * Writes the localized header block of an exported list sheet. TranslateCompanyInfo fills the top
 * rows first. Row 4 then gets an uppercased title, row 5 a date-range and row-count line, and row
 * 6 the column captions from A to AC. Most captions are looked up by numeric id through
 * gFun.ReadTextFromLanguage. Columns T to X take names from gVar.SysPara, and only when the
 * custom-field switches are on. Any exception is shown in a message box rather than passed to the
 * caller.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// 转换EXCEL文件，设置列标题为当前语言
        /// </summary>
        public static void TranslateRiList(Worksheet oSheet, string strDateRange, int intTotalRows)
        {
            // A failure partway through leaves the cells written so far in place and returns
            // normally after the message box.
            try
            {
                //主单身份信息
                TranslateCompanyInfo(oSheet);

                // ToUpper uses the current culture, so casing follows the running locale.
                string strTitle = gFun.ReadTextFromLanguage("11764").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;
                // Pieces are joined with four spaces between the range and the count label; with
                // intTotalRows = 25 the line ends in the label text followed by "25".
                oSheet.Cells[5, "A"].value =gFun.ReadTextFromLanguage("11101") + strDateRange +"    "+ gFun.ReadTextFromLanguage("10130")+ intTotalRows.ToString();

                // Every caption below goes into this single row.
                int intCurRow = 6;
                oSheet.Cells[intCurRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intCurRow, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intCurRow, "C"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intCurRow, "D"].value = gFun.ReadTextFromLanguage("10632");
                oSheet.Cells[intCurRow, "E"].value = gFun.ReadTextFromLanguage("10172");
                oSheet.Cells[intCurRow, "F"].value = gFun.ReadTextFromLanguage("10810");
                oSheet.Cells[intCurRow, "G"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intCurRow, "H"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intCurRow, "I"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intCurRow, "J"].value = gFun.ReadTextFromLanguage("11349");
                oSheet.Cells[intCurRow, "K"].value = gFun.ReadTextFromLanguage("10563");
                oSheet.Cells[intCurRow, "L"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intCurRow, "M"].value = gFun.ReadTextFromLanguage("10566");
                oSheet.Cells[intCurRow, "N"].value = gFun.ReadTextFromLanguage("11301");
                oSheet.Cells[intCurRow, "O"].value = gFun.ReadTextFromLanguage("11302");
                oSheet.Cells[intCurRow, "P"].value = gFun.ReadTextFromLanguage("10009");
                oSheet.Cells[intCurRow, "Q"].value = gFun.ReadTextFromLanguage("11768");
                oSheet.Cells[intCurRow, "R"].value = gFun.ReadTextFromLanguage("10750");
                oSheet.Cells[intCurRow, "S"].value = gFun.ReadTextFromLanguage("10758");

                // The outer switch gates all five custom columns. When it is off, T to X are left
                // exactly as the sheet already had them. When it is on, each of the five flags
                // still decides its own column.
                if ((gVar.SysPara.EnabledRiCustomFileds))
                {
                    if ((gVar.SysPara.EnabledRiCustomFiled1)) oSheet.Cells[intCurRow, "T"].value = gVar.SysPara.SbCustomFiledName1;
                    if ((gVar.SysPara.EnabledRiCustomFiled2) ) oSheet.Cells[intCurRow, "U"].value = gVar.SysPara.SbCustomFiledName2;
                    if ((gVar.SysPara.EnabledRiCustomFiled3) ) oSheet.Cells[intCurRow, "V"].value = gVar.SysPara.SbCustomFiledName3;
                    if ((gVar.SysPara.EnabledRiCustomFiled4) ) oSheet.Cells[intCurRow, "W"].value = gVar.SysPara.SbCustomFiledName4;
                    if ((gVar.SysPara.EnabledRiCustomFiled5) ) oSheet.Cells[intCurRow, "X"].value = gVar.SysPara.SbCustomFiledName5;
                }
         
                // Y to AC are written regardless of the custom-field flags, so their positions
                // never shift when custom fields are disabled.
                oSheet.Cells[intCurRow, "Y"].value = gFun.ReadTextFromLanguage("10120");
                oSheet.Cells[intCurRow, "Z"].value = gFun.ReadTextFromLanguage("10116");
                oSheet.Cells[intCurRow, "AA"].value = gFun.ReadTextFromLanguage("10117");
                oSheet.Cells[intCurRow, "AB"].value = gFun.ReadTextFromLanguage("10029");
                oSheet.Cells[intCurRow, "AC"].value = gFun.ReadTextFromLanguage("10194");

            }
            catch (Exception e)
            {
                // Only the message text is shown, and the caller cannot tell the header failed.
                MessageBox.Show(e.Message);
            }
        }
    }
}
