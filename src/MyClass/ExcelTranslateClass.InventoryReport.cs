/*
 * Writes the fixed text of an inventory report sheet in the user's language. TranslateCompanyInfo
 * runs first, then the method puts a title in row 4, a one-line summary of warehouse, date and row
 * count in row 5, and column captions across row 6. Each caption is read from
 * gFun.ReadTextFromLanguage by a numeric key, and any exception is shown in a message box, leaving
 * the sheet as far as it got.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateInventoryReport(Microsoft.Office.Interop.Excel.Worksheet oSheet, int intTotalRows, string strWarehouse, string strDate, string strCurrencyCode)
        {
            try
            {
                TranslateCompanyInfo(oSheet);

                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20617").ToUpper();
                string strReportHeaderInfo = gFun.ReadTextFromLanguage("10983") + strWarehouse;

                // A null or empty date falls back to today's date, under a different label key.
                if (strDate != null && strDate.Length > 0)
                {
                    strReportHeaderInfo = strReportHeaderInfo + "    " + gFun.ReadTextFromLanguage("11081") + strDate;
                }
                else
                {
                    // ToShortDateString formats the date in the current culture.
                    strReportHeaderInfo = strReportHeaderInfo + "    " + gFun.ReadTextFromLanguage("11552") + System.DateTime.Now.ToShortDateString();
                }
                // For example, warehouse "W1", no date and 42 rows give the warehouse label with
                // "W1", four spaces, the today label with the date, four spaces, then the count
                // label with "42".
                strReportHeaderInfo = strReportHeaderInfo + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                oSheet.Cells[5, "A"].value = strReportHeaderInfo;

                //translate headers
                Int32 nRow = 0;
                nRow = 6;
                
                
                oSheet.Cells[nRow, "A"].value = gFun.ReadTextFromLanguage("10077"); //ID
                oSheet.Cells[nRow, "B"].value = gFun.ReadTextFromLanguage("10008"); //Code
                oSheet.Cells[nRow, "C"].value = gFun.ReadTextFromLanguage("10010"); //Barcode
                oSheet.Cells[nRow, "D"].value = gFun.ReadTextFromLanguage("10012"); //Brand
                oSheet.Cells[nRow, "E"].value = gFun.ReadTextFromLanguage("10013"); //ItemName
                oSheet.Cells[nRow, "F"].value = gFun.ReadTextFromLanguage("10014"); //Model
                oSheet.Cells[nRow, "G"].value = gFun.ReadTextFromLanguage("10015"); //Spec
                oSheet.Cells[nRow, "H"].value = gFun.ReadTextFromLanguage("10016"); //Unit
                oSheet.Cells[nRow, "I"].value = gFun.ReadTextFromLanguage("11777"); //Reorder
                // The newline puts the currency code on a second line inside the cell, so "USD"
                // shows as "(USD)" under the caption.
                oSheet.Cells[nRow, "J"].value = gFun.ReadTextFromLanguage("10236") + "\n(" + strCurrencyCode + ")"; //unit cost
                oSheet.Cells[nRow, "K"].value = gFun.ReadTextFromLanguage("11724") + "\n(" + strCurrencyCode + ")"; //pricevalue

                oSheet.Cells[nRow, "L"].value = gFun.ReadTextFromLanguage("10824"); //BegInventory
                oSheet.Cells[nRow, "M"].value = gFun.ReadTextFromLanguage("10825"); //EndInventory

                oSheet.Cells[nRow, "N"].value = gFun.ReadTextFromLanguage("10911"); //Purchases
                oSheet.Cells[nRow, "O"].value = gFun.ReadTextFromLanguage("10021"); //Inv+Purchases

                oSheet.Cells[nRow, "P"].value = gFun.ReadTextFromLanguage("11782"); //Sold
                // Columns Q and R reuse the keys of L and M, so those captions repeat.
                oSheet.Cells[nRow, "Q"].value = gFun.ReadTextFromLanguage("10824"); //BegInv
                oSheet.Cells[nRow, "R"].value = gFun.ReadTextFromLanguage("10825"); //Ending

                oSheet.Cells[nRow, "S"].value = gFun.ReadTextFromLanguage("10023"); //Last In
                oSheet.Cells[nRow, "T"].value = gFun.ReadTextFromLanguage("10011"); //Category

                // Status goes in column Z, and columns U to Y get no caption here.
                oSheet.Cells[nRow, "Z"].value = gFun.ReadTextFromLanguage("10783"); //Status



            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller carries on as if translation
                // succeeded.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
