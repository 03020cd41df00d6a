    /*
     * Writes the header text of a customer spreadsheet, fetching each label by numeric key through
     * gFun.ReadTextFromLanguage. Row 1 gets either an import title or a title with a row count.
     * Rows 2 and 3 hold a version line and a note, and row 8 holds one title per column from A
     * through R, some starting with a star. A failure shows a message box and leaves the sheet
     * partly written.
     */
    using MySql.Data.MySqlClient;

using System;
using System.Windows;

using Microsoft.Office.Interop.Excel;




namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {

        public static void TranslateImportCustomer(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnIsImport, int intRowCount = 0)
        {
            try
            {


                // intRowCount is only used when blnIsImport is false: a count of 25 becomes
                // "(<text>25)", with no space added before the number.
                if (blnIsImport)
                    oSheet.Cells[1, "A"].value = gFun.ReadTextFromLanguage("11532");
                else
                    oSheet.Cells[1, 1].value = gFun.ReadTextFromLanguage("10652") + " (" + gFun.ReadTextFromLanguage("10030") + intRowCount.ToString() + ")";

                // The fixed "V2.2" fills the [version_no] placeholder.
                oSheet.Cells[2, "A"].value = gFun.ReadTextFromLanguage( "11537").Replace("[version_no]", "V2.2");
                oSheet.Cells[3, "A"].value = gFun.ReadTextFromLanguage("11524");


                // K7 repeats the key 10183 label used in K8, upper-cased, with a second line below
                // it because "\n" breaks the line inside the cell.
                oSheet.Cells[7, "K"].value = gFun.ReadTextFromLanguage("10183").ToUpper() + "\n" + gFun.ReadTextFromLanguage("11538");
                oSheet.Cells[8, "A"].value = "*" + gFun.ReadTextFromLanguage("10627") + "\n" + gFun.ReadTextFromLanguage("11528");
                oSheet.Cells[8, "B"].value = "*" + gFun.ReadTextFromLanguage("10202");
                oSheet.Cells[8, "C"].value = "*" + gFun.ReadTextFromLanguage("10204");
                oSheet.Cells[8, "D"].value = "*" + gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[8, "E"].value = gFun.ReadTextFromLanguage("10219");
                // The code of gVar's primary currency replaces [primary_currency] in the note for
                // column F.
                oSheet.Cells[8, "F"].value = "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11540").Replace("[primary_currency]", gVar.PrimaryCurrency.CurrencyCode);
                oSheet.Cells[4, "F"].value = "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11539");
                oSheet.Cells[8, "G"].value = gFun.ReadTextFromLanguage("10011");
                oSheet.Cells[8, "H"].value = gFun.ReadTextFromLanguage("10810");
                oSheet.Cells[8, "I"].value = gFun.ReadTextFromLanguage("10884");
                oSheet.Cells[8, "J"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[8, "K"].value = gFun.ReadTextFromLanguage("10183");
                oSheet.Cells[8, "L"].value = gFun.ReadTextFromLanguage("10188");
                oSheet.Cells[8, "M"].value = gFun.ReadTextFromLanguage("10813");
                oSheet.Cells[8, "N"].value = gFun.ReadTextFromLanguage("10189");
                oSheet.Cells[8, "O"].value = gFun.ReadTextFromLanguage("10212");
                oSheet.Cells[8, "P"].value = gFun.ReadTextFromLanguage("10187") + "\n" + gFun.ReadTextFromLanguage("11541");
                oSheet.Cells[8, "Q"].value = gFun.ReadTextFromLanguage("10283");
                oSheet.Cells[8, "R"].value = gFun.ReadTextFromLanguage("10961") + "\n" + gFun.ReadTextFromLanguage("11542");

            }
            catch(Exception ex)
            {
                // Only the message is shown and nothing is rethrown, so the caller cannot tell
                // that the header is incomplete.
                MessageBox.Show(ex.Message);
            }
        }


    }
}
