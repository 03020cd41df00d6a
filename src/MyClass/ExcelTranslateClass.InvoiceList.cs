/*
 * Writes the translated caption and column headers of a sales invoice list worksheet, taking every
 * label from the language text lookup by numeric key. TranslateCompanyInfo fills the company
 * caption first; rows 4 and 5 then get the title and a summary line, and row 6 gets headers in
 * columns A through AI. Optional columns X to AD are written only when their system parameters are
 * enabled, and disabled ones stay blank, so later columns keep fixed letters. Any exception is
 * shown in a message box rather than passed to the caller.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateInvoiceList(Worksheet oSheet, string strDateRange, int intTotalRows)
        {
            try
            {
                
                //Caption
                TranslateCompanyInfo(oSheet);

                string strSalesInvoiceList;
                // The international flag picks which title text is used; only the
                // non-international title is uppercased.
                if (gVar.gblnIsInstalledInternationalSW)
                    strSalesInvoiceList = gFun.ReadTextFromLanguage("11751");
                else
                    strSalesInvoiceList = gFun.ReadTextFromLanguage("11752").ToUpper();

                oSheet.Cells[4, "A"] = strSalesInvoiceList;
                // Builds the summary line by plain concatenation, for example a range
                // "01/01-31/01" and 42 rows give label, range, four spaces, second label and "42"
                // with no other separators.
                oSheet.Cells[5, "A"] = gFun.ReadTextFromLanguage("11101") + strDateRange + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();
                //Columns
                int intTitleRow = 6;
                // Columns A to W are always headed, whatever the system parameters say.
                oSheet.Cells[intTitleRow, "A"] = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intTitleRow, "B"] = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intTitleRow, "C"] = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intTitleRow, "D"] = gFun.ReadTextFromLanguage("11599");
                oSheet.Cells[intTitleRow, "E"] = gFun.ReadTextFromLanguage("10627");
                oSheet.Cells[intTitleRow, "F"] = gFun.ReadTextFromLanguage("10202");
                oSheet.Cells[intTitleRow, "G"] = gFun.ReadTextFromLanguage("10805");
                oSheet.Cells[intTitleRow, "H"] = gFun.ReadTextFromLanguage("10810");
                oSheet.Cells[intTitleRow, "I"] = gFun.ReadTextFromLanguage("10283");

                oSheet.Cells[intTitleRow, "J"] = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intTitleRow, "K"] = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intTitleRow, "L"] = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intTitleRow, "M"] = gFun.ReadTextFromLanguage("11349");
                oSheet.Cells[intTitleRow, "N"] = gFun.ReadTextFromLanguage("10563");
                oSheet.Cells[intTitleRow, "O"] = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intTitleRow, "P"] = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intTitleRow, "Q"] = gFun.ReadTextFromLanguage("11463");
                oSheet.Cells[intTitleRow, "R"] = gFun.ReadTextFromLanguage("10888");
                oSheet.Cells[intTitleRow, "S"] = gFun.ReadTextFromLanguage("10565");
                oSheet.Cells[intTitleRow, "T"] = gFun.ReadTextFromLanguage("11114");
                oSheet.Cells[intTitleRow, "U"] = gFun.ReadTextFromLanguage("10566");
                oSheet.Cells[intTitleRow, "V"] = gFun.ReadTextFromLanguage("10196");
                oSheet.Cells[intTitleRow, "W"] = gFun.ReadTextFromLanguage("10009");

                //Custom Fileds
                if (gVar.SysPara.EnabledSbCustomFileds)
                {
                    // All five custom headers sit under the outer flag, and each also needs its
                    // own flag; they use the configured names as they stand rather than language
                    // text.
                    if (gVar.SysPara.EnabledSbCustomFiled1)
                        oSheet.Cells[intTitleRow, "X"] = gVar.SysPara.SbCustomFiledName1;
                    if (gVar.SysPara.EnabledSbCustomFiled2)
                        oSheet.Cells[intTitleRow, "Y"] = gVar.SysPara.SbCustomFiledName2;
                    if (gVar.SysPara.EnabledSbCustomFiled3)
                        oSheet.Cells[intTitleRow, "Z"] = gVar.SysPara.SbCustomFiledName3;
                    if (gVar.SysPara.EnabledSbCustomFiled4)
                        oSheet.Cells[intTitleRow, "AA"] = gVar.SysPara.SbCustomFiledName4;
                    if (gVar.SysPara.EnabledSbCustomFiled5)
                        oSheet.Cells[intTitleRow, "AB"] = gVar.SysPara.SbCustomFiledName5;
                }
                //Picking
                if (gVar.SysPara.EnabledPicking)
                    oSheet.Cells[intTitleRow, "AC"] = gFun.ReadTextFromLanguage("10961");
                //Delivery
                if (gVar.SysPara.EnabledDeliveryDateOnInvoice)
                    oSheet.Cells[intTitleRow, "AD"] = gFun.ReadTextFromLanguage("10970");
                //Buttom
                oSheet.Cells[intTitleRow, "AE"] = gFun.ReadTextFromLanguage("10127");
                //Note
                oSheet.Cells[intTitleRow, "AF"] = gFun.ReadTextFromLanguage("10233");
                //Edit By
                oSheet.Cells[intTitleRow, "AG"] = gFun.ReadTextFromLanguage("10117");

                //Printed By
                oSheet.Cells[intTitleRow, "AH"] = gFun.ReadTextFromLanguage("10029");

                // Approved By
                oSheet.Cells[intTitleRow, "AI"] = gFun.ReadTextFromLanguage("10194");

            }
            catch (Exception exp)
            {
                // The error is not rethrown, so the caller carries on, and headers written before
                // the failure stay on the sheet.
                MessageBox.Show(exp.Message);
            }
        }
    }
}
