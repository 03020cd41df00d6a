/*
 * Fills the fixed header area of two exported Excel report sheets with localized text. Both
 * methods first call TranslateCompanyInfo, then write an uppercased report name to A4, a summary
 * line to A5 and column captions across row 6, each caption read from gFun.ReadTextFromLanguage by
 * numeric key. Any exception is caught and shown in a message box, so cells written before the
 * failure keep their new text.
 */
using System;
using System.Windows;

using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        public static void TranslateJournalAccount(Excel.Worksheet oSheet, string strDateRange, int intTotalRows,string strCurrencyCode)
        {


            int intRow;
            string strTitle = "";

            try
            {

                TranslateCompanyInfo(oSheet);

                string strUnitCurrency = "\n(" + strCurrencyCode + ")";


                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20717").ToUpper();
                // With a null or empty range the date part is skipped, and the title then starts
                // with four spaces before the row-count label.
                if (strDateRange != null && strDateRange.Length > 0)
                {
                    strTitle = strTitle + "    " + gFun.ReadTextFromLanguage("11101") + strDateRange;
                }

                strTitle = strTitle + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                oSheet.Cells[5, "A"].value = strTitle;

                intRow = 6;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10193");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10435");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10602");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10603") + strUnitCurrency;
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("10604") + strUnitCurrency;
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10875") + strUnitCurrency;
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("10115");
                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }




        }

        public static void TranslateNetProfit(Excel.Worksheet oSheet, string strDateRange)
        {

            int intRow;
            string strTitle = "";

            try
            {
                TranslateCompanyInfo(oSheet);

                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20719").ToUpper(); 
                // Here the currency is taken from gVar.PrimaryCurrency instead of a parameter, and
                // the date range is always included.
                strTitle = gFun.ReadTextFromLanguage("11101") + strDateRange + "    " + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode;
                oSheet.Cells[5, "A"].value = strTitle;

                // Only three captions, A to C, are written in row 6 for this report.
                intRow = 6;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10608");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10103");
              
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }




        }

    }
}
