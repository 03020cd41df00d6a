/*
 * Fills the header area of an Excel worksheet with text looked up by language id: company details,
 * a title in row 4, a summary line in row 5 and column headings in row 6. Headings S to W come
 * from configured custom field names and are written only when enabled, while X and Y are always
 * written. Any exception stops the filling and is shown in a message box instead of being passed
 * to the caller.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        //转换订货单名称
        public static void TranslatePoList(Worksheet oSheet,String strDateRange,int intTotalRows)
        {
            // If a write fails, the cells already filled stay filled and the caller cannot tell
            // that the rest is missing.
            try
            {
                TranslateCompanyInfo(oSheet);

                // The looked-up title text is upper-cased before it goes into cell A4.
                oSheet.Cells[4, "A"].value = (gFun.ReadTextFromLanguage("11776")).ToUpper();
                // Builds one string in A5 from a label, the date range text, four spaces, a second
                // label and the row count; with intTotalRows 25 the text ends in "25".
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("11101") + strDateRange + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                // Row 6 directly follows the title and summary rows, so the column headings sit
                // under them.
                int intRowIndex = 6;
                oSheet.Cells[intRowIndex, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRowIndex, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intRowIndex, "C"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intRowIndex, "D"].value = gFun.ReadTextFromLanguage("10632");
                oSheet.Cells[intRowIndex, "E"].value = gFun.ReadTextFromLanguage("10172");
                oSheet.Cells[intRowIndex, "F"].value = gFun.ReadTextFromLanguage("10810");
                oSheet.Cells[intRowIndex, "G"].value = gFun.ReadTextFromLanguage("10149");
                oSheet.Cells[intRowIndex, "H"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRowIndex, "I"].value = gFun.ReadTextFromLanguage("10009");
                oSheet.Cells[intRowIndex, "J"].value = gFun.ReadTextFromLanguage("10150");
                oSheet.Cells[intRowIndex, "K"].value = gFun.ReadTextFromLanguage("10098");
                oSheet.Cells[intRowIndex, "L"].value = gFun.ReadTextFromLanguage("10099");
                oSheet.Cells[intRowIndex, "M"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intRowIndex, "N"].value = gFun.ReadTextFromLanguage("11349");
                oSheet.Cells[intRowIndex, "O"].value = gFun.ReadTextFromLanguage("10563");
                oSheet.Cells[intRowIndex, "P"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intRowIndex, "Q"].value = gFun.ReadTextFromLanguage("10566");
                oSheet.Cells[intRowIndex, "R"].value = gFun.ReadTextFromLanguage("10152");

                // The outer flag gates all five custom columns, and each inner flag is checked on
                // its own; with only fields 1 and 3 enabled, S and U get names and T is left as it
                // was.
                if (gVar.SysPara.EnabledRiCustomFileds)
                {
                    if (gVar.SysPara.EnabledRiCustomFiled1)
                    {
                        oSheet.Cells[intRowIndex, "S"].value = gVar.SysPara.PoCustomFiledName1;
                    }
                    if (gVar.SysPara.EnabledRiCustomFiled2)
                    {
                        oSheet.Cells[intRowIndex, "T"].value = gVar.SysPara.PoCustomFiledName2;
                    }
                    if (gVar.SysPara.EnabledRiCustomFiled3)
                    {
                        oSheet.Cells[intRowIndex, "U"].value = gVar.SysPara.PoCustomFiledName3;
                    }
                    if (gVar.SysPara.EnabledRiCustomFiled4)
                    {
                        oSheet.Cells[intRowIndex, "V"].value = gVar.SysPara.PoCustomFiledName4;
                    }
                    if (gVar.SysPara.EnabledRiCustomFiled5)
                    {
                        oSheet.Cells[intRowIndex, "W"].value = gVar.SysPara.PoCustomFiledName5;
                    }
                }

                // X and Y are written whatever the custom field flags are, so their position never
                // shifts.
                oSheet.Cells[intRowIndex, "X"].value = gFun.ReadTextFromLanguage("10116");
                oSheet.Cells[intRowIndex, "Y"].value = gFun.ReadTextFromLanguage("10117");
            }
            catch(Exception e1)
            {
                MessageBox.Show(e1.Message);
            }
        }
    }
}
