/*
 * Writes the localized header text of a delivery-list worksheet. It first fills the shared
 * company-info rows through TranslateCompanyInfo, then puts the report title in A4, a date-range
 * and row-count line in A5, and column captions across row 6 from A to AI. Captions come from
 * gFun.ReadTextFromLanguage by numeric text id, except the optional custom columns, whose names
 * come from gVar.SysPara. Any failure is shown in a message box instead of reaching the caller.
 */
using System;
using System.Windows;

namespace seltalor.MyClass {
    partial class ExcelTranslateClass {
        /// <summary>
        /// Reassigning strDateRange below changes only the local copy, so the caller's string is
        /// left as it was.
        /// </summary>
        public static void TranslateSoList(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strDateRange, int intTotalRows) {

            try {

                //--Header--
                ////公司信息
                TranslateCompanyInfo(oSheet);
                //送货统计表
                string sPrint = gFun.ReadTextFromLanguage("11757");
                oSheet.Cells[4, "A"].value = sPrint;
                //时间段
                strDateRange = gFun.ReadTextFromLanguage("11101") + strDateRange;
                //合计
                string strPrintSum = gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();
                oSheet.Cells[5, "A"].value = strDateRange + "    " + strPrintSum;

                //Table header
                int intRow = 6;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077"); //No.
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10109"); //Order
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10168"); //Issue
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10627"); //Delivery
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10202"); //Customer Code
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10805"); //Active
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10810"); //Item
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10283"); //Name
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10149");  //Count
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("10115");  //Price
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("10009");  //Unit
                oSheet.Cells[intRow, "L"].value = gFun.ReadTextFromLanguage("10104");  //Qty
                oSheet.Cells[intRow, "M"].value = gFun.ReadTextFromLanguage("10250");  //Sales
                oSheet.Cells[intRow, "N"].value = gFun.ReadTextFromLanguage("10251"); //Bonus
                oSheet.Cells[intRow, "O"].value = gFun.ReadTextFromLanguage("11345"); //Handling Fee
                oSheet.Cells[intRow, "P"].value = gFun.ReadTextFromLanguage("11349"); //Exchange Rate
                oSheet.Cells[intRow, "Q"].value = gFun.ReadTextFromLanguage("10563"); //Winding Fee
                oSheet.Cells[intRow, "R"].value = gFun.ReadTextFromLanguage("10281"); //Other Fees
                oSheet.Cells[intRow, "S"].value = gFun.ReadTextFromLanguage("10564"); //Warehouse
                oSheet.Cells[intRow, "T"].value = gFun.ReadTextFromLanguage("11463"); //Payer
                oSheet.Cells[intRow, "U"].value = gFun.ReadTextFromLanguage("10888"); //Barcode
                oSheet.Cells[intRow, "V"].value = gFun.ReadTextFromLanguage("10565"); //Vehicle
                oSheet.Cells[intRow, "W"].value = gFun.ReadTextFromLanguage("11114"); //License Plate
                oSheet.Cells[intRow, "X"].value = gFun.ReadTextFromLanguage("10566"); //Driver
                oSheet.Cells[intRow, "Y"].value = gFun.ReadTextFromLanguage("10152"); //Remarks
                oSheet.Cells[intRow, "Z"].value = gFun.ReadTextFromLanguage("10602"); //Print Times

                // The master switch gates all five custom columns. When it or an individual flag
                // is off, that cell in AA to AE is not written, so it keeps whatever the sheet
                // already held. AF onward stay in fixed columns either way.
                if (gVar.SysPara.EnabledSoCustomFileds) {
                    if (gVar.SysPara.EnabledSoCustomFiled1) {
                        oSheet.Cells[intRow, "AA"].value = gVar.SysPara.SbCustomFiledName1;
                    }

                    if (gVar.SysPara.EnabledSoCustomFiled2) {
                        oSheet.Cells[intRow, "AB"].value = gVar.SysPara.SbCustomFiledName2;
                    }

                    if (gVar.SysPara.EnabledSoCustomFiled3) {
                        oSheet.Cells[intRow, "AC"].value = gVar.SysPara.SbCustomFiledName3;
                    }

                    if (gVar.SysPara.EnabledSoCustomFiled4) {
                        oSheet.Cells[intRow, "AD"].value = gVar.SysPara.SbCustomFiledName4;
                    }

                    if (gVar.SysPara.EnabledSoCustomFiled5) {
                        oSheet.Cells[intRow, "AE"].value = gVar.SysPara.SbCustomFiledName5;
                    }
                }

                oSheet.Cells[intRow, "AF"].value = gFun.ReadTextFromLanguage("10233"); //Creator
                oSheet.Cells[intRow, "AG"].value = gFun.ReadTextFromLanguage("10117");  //Modifier
                oSheet.Cells[intRow, "AH"].value = gFun.ReadTextFromLanguage("10931");  //Create/Modify Time 
                oSheet.Cells[intRow, "AI"].value = gFun.ReadTextFromLanguage("10029");  //Notes

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
