/*
 * Fills an Excel worksheet with translated labels for a report: company information first, then a
 * title, a summary line built from the caller's values, and one row of column headers. Each label
 * comes from gFun.ReadTextFromLanguage using a numeric text key. Only labels are written here;
 * data rows and cell formatting are not touched.
 */
using System;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// strDate, strTotalDocs and intTotalRows are shown only in the row 5 summary line. Any
        /// exception is shown to the user instead of being passed on, so the caller cannot tell
        /// whether the headers were written.
        /// </summary>
        public static void TranslateGrossProfit(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strDate, string strTotalDocs, int intTotalRows)
        {
            try
            {


                // The company block comes first and fills the rows above row 4, which this method
                // writes next.
                TranslateCompanyInfo(oSheet);


                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20430").ToUpper();
                // Builds three label-and-value pairs separated by four spaces; intTotalRows is
                // turned into text by the concatenation, so a value of 12 ends the line with "12"
                // right after its label.
                oSheet.Cells[5, "A"].value = gFun.ReadTextFromLanguage("11101") + strDate + "    " + gFun.ReadTextFromLanguage("11001") + strTotalDocs + "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows;

                // All column headers go on row 6.
                int intRow = 6;
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10109");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10627");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("10202");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10111");
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("11349");
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("10563");
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("11114");
                oSheet.Cells[intRow, "L"].value = gFun.ReadTextFromLanguage("10235");
                oSheet.Cells[intRow, "M"].value = gFun.ReadTextFromLanguage("10237");
                // Columns N and AP use the same key, as do O and AQ, so each pair shows the same
                // text.
                oSheet.Cells[intRow, "N"].value = gFun.ReadTextFromLanguage("10238");
                oSheet.Cells[intRow, "O"].value = gFun.ReadTextFromLanguage("10239");
                oSheet.Cells[intRow, "P"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intRow, "Q"].value = gFun.ReadTextFromLanguage("10750");
                oSheet.Cells[intRow, "R"].value = gFun.ReadTextFromLanguage("10565");
                oSheet.Cells[intRow, "S"].value = gFun.ReadTextFromLanguage("10566");
                oSheet.Cells[intRow, "T"].value = gFun.ReadTextFromLanguage("10196");
                oSheet.Cells[intRow, "U"].value = gFun.ReadTextFromLanguage("10233");
                oSheet.Cells[intRow, "V"].value = gFun.ReadTextFromLanguage("10234");
                oSheet.Cells[intRow, "W"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "X"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[intRow, "Y"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[intRow, "Z"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[intRow, "AA"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[intRow, "AB"].value = gFun.ReadTextFromLanguage("10015");

                // Columns AC through AG are skipped, so they keep whatever the worksheet already
                // holds.
                oSheet.Cells[intRow, "AH"].value = gFun.ReadTextFromLanguage("10075");
                oSheet.Cells[intRow, "AI"].value = gFun.ReadTextFromLanguage("10696");
                oSheet.Cells[intRow, "AJ"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "AK"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "AL"].value = gFun.ReadTextFromLanguage("11844");
                oSheet.Cells[intRow, "AM"].value = gFun.ReadTextFromLanguage("11848");
                oSheet.Cells[intRow, "AN"].value = gFun.ReadTextFromLanguage("10236");
                oSheet.Cells[intRow, "AO"].value = gFun.ReadTextFromLanguage("11028");
                oSheet.Cells[intRow, "AP"].value = gFun.ReadTextFromLanguage("10238");
                oSheet.Cells[intRow, "AQ"].value = gFun.ReadTextFromLanguage("10239");
                oSheet.Cells[intRow, "AR"].value = gFun.ReadTextFromLanguage("10027");

            }
            catch (Exception ex)
            {
                // Labels written before the failure stay in the sheet, which can leave a partly
                // translated header row.
                System.Windows.MessageBox.Show(ex.Message);

            }
        }

    }
}
