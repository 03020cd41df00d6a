/*
 * Fills the fixed text of an item import or export worksheet through Excel interop. A title goes
 * in row 1, two info lines in rows 2 and 3, group headers in row 8, column headers in row 9, and
 * one extra note in row 5, column Q. All text comes from gFun.ReadTextFromLanguage. Price and cost
 * wording depends on the gVar.SysPara tax and double-unit settings, and on the primary currency
 * code. Nothing is returned, and a failure only shows a message box.
 */
using seltalor.MyClass;

using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Interop;
using System.Net.Security;
using System.Net.NetworkInformation;
using System.Management;

using MySql.Data;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// blnIsImport picks the row 1 title. intRowCount is used only in the export title and
        /// defaults to 0 when omitted.
        /// </summary>
        public static void TranslateImportItems(Microsoft.Office.Interop.Excel.Worksheet oSheet, bool blnIsImport, int intRowCount = 0)
        {
            // Any exception from interop or text lookup stops the writing at that cell, so earlier
            // cells stay filled and later ones stay empty. The caller is not told.
            try
            {
                // Both descriptions choose between the same two text ids, but each follows its own
                // setting, so cost and sales wording can differ.
                string strPriceDes;
                if (gVar.SysPara.IsSalesPriceTaxInclusive)
                    strPriceDes = gFun.ReadTextFromLanguage("10571");
                else
                    strPriceDes = gFun.ReadTextFromLanguage("10572");

                string strCostDes;
                if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                    strCostDes = gFun.ReadTextFromLanguage("10571");
                else
                    strCostDes = gFun.ReadTextFromLanguage("10572");

                // For export, an intRowCount of 25 gives the 10654 text, then " (", then the 10030
                // text, then "25)".
                if (blnIsImport)
                    oSheet.Cells[1, "A"].value = gFun.ReadTextFromLanguage("21450");
                else
                    oSheet.Cells[1, 1].value = gFun.ReadTextFromLanguage("10654") + " (" + gFun.ReadTextFromLanguage("10030") + intRowCount.ToString() + ")";

                // The [version_no] placeholder in the looked-up text is replaced by the literal
                // V2.3.
                oSheet.Cells[2, "A"].value = gFun.ReadTextFromLanguage("11523").Replace("[version_no]", "V2.3");
                oSheet.Cells[3, "A"].value = gFun.ReadTextFromLanguage("11524");
                oSheet.Cells[8, "A"].value = gFun.ReadTextFromLanguage("11525").ToUpper();
                oSheet.Cells[8, "H"].value = gFun.ReadTextFromLanguage("20804").ToUpper();
                oSheet.Cells[8, "K"].value = gFun.ReadTextFromLanguage("10016").ToUpper();
                // Group headers are upper-cased; the tax wording in brackets follows the purchase
                // or the sales price setting.
                oSheet.Cells[8, "N"].value = gFun.ReadTextFromLanguage("11453").ToUpper() + "(" + strCostDes + ")";
                // Columns R and Z both show the primary currency code and the sales-side wording
                // from strPriceDes, not strCostDes.
                oSheet.Cells[8, "R"].value = gFun.ReadTextFromLanguage("11526").ToUpper() + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strPriceDes + ")";
                oSheet.Cells[8, "Z"].value = gFun.ReadTextFromLanguage("11527").ToUpper() + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strPriceDes + ")";

                oSheet.Cells[8, "AJ"].value = gFun.ReadTextFromLanguage("21137").ToUpper();
                oSheet.Cells[8, "AQ"].value = gFun.ReadTextFromLanguage("10911").ToUpper();

                // Some row 9 headers start with an asterisk (A, E, K, N and Q). The \n puts a
                // second line of text inside the same cell.
                oSheet.Cells[9, "A"].value = "*" + gFun.ReadTextFromLanguage("10008") + "\n" + gFun.ReadTextFromLanguage("11528");
                oSheet.Cells[9, "B"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[9, "C"].value = gFun.ReadTextFromLanguage("10011");
                oSheet.Cells[9, "D"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[9, "E"].value = "*" + gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[9, "F"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[9, "G"].value = gFun.ReadTextFromLanguage("10015");

                oSheet.Cells[9, "K"].value = "*" + gFun.ReadTextFromLanguage("11529");
                oSheet.Cells[9, "L"].value = gFun.ReadTextFromLanguage("11530");
                oSheet.Cells[9, "M"].value = gFun.ReadTextFromLanguage("11531");

                oSheet.Cells[9, "N"].value = "*" + gFun.ReadTextFromLanguage("10009");
                // Column O's header becomes "text\n(cost wording)", or "text\n(cost wording,11482
                // text)" when EnabledDoubleUnits is on. The closing bracket is added last in both
                // cases.
                string strPriceDesc = gFun.ReadTextFromLanguage("11453") + "\n(" + strCostDes;
                if (gVar.SysPara.EnabledDoubleUnits) //2 units
                    strPriceDesc += "," + gFun.ReadTextFromLanguage("11482");
                strPriceDesc += ")";
                oSheet.Cells[9, "O"].value = strPriceDesc;

                // Unlike column O, column P always gets the 11483 suffix, whatever the
                // double-units setting.
                strPriceDesc = gFun.ReadTextFromLanguage("11453") + "\n(" + strCostDes;
                strPriceDesc += "," + gFun.ReadTextFromLanguage("11483");
                strPriceDesc += ")";
                oSheet.Cells[9, "P"].value = strPriceDesc;

                // The [primary_currency] placeholder is filled with the primary currency code.
                oSheet.Cells[9, "Q"].value = "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11534").Replace("[primary_currency]", gVar.PrimaryCurrency.CurrencyCode);
                // Row 5 of column Q gets a second asterisked note that shares its first line with
                // the row 9 header but has a different second line.
                oSheet.Cells[5, "Q"].value = "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11533");
                oSheet.Cells[9, "R"].value = gFun.ReadTextFromLanguage("10017");
                oSheet.Cells[9, "S"].value = gFun.ReadTextFromLanguage("10018");

                // Columns Y and AG, R and Z, and S and AA repeat the same texts under different
                // row 8 groups.
                oSheet.Cells[9, "Y"].value = gFun.ReadTextFromLanguage("11062");
                oSheet.Cells[9, "Z"].value = gFun.ReadTextFromLanguage("10017");
                oSheet.Cells[9, "AA"].value = gFun.ReadTextFromLanguage("10018");

                oSheet.Cells[9, "AG"].value = gFun.ReadTextFromLanguage("11062");
                oSheet.Cells[9, "AH"].value = gFun.ReadTextFromLanguage("50011");
                oSheet.Cells[9, "AI"].value = gFun.ReadTextFromLanguage("11535");

                oSheet.Cells[9, "AO"].value = gFun.ReadTextFromLanguage("11049");
                oSheet.Cells[9, "AP"].value = gFun.ReadTextFromLanguage("11579");
                oSheet.Cells[9, "AQ"].value = gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("11536"); ;
                oSheet.Cells[9, "AR"].value = gFun.ReadTextFromLanguage("10043") + "\n" + gFun.ReadTextFromLanguage("21161");

                // The AS header shows the primary currency code in brackets on its second line.
                oSheet.Cells[9, "AS"].value = gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")";
                oSheet.Cells[9, "AT"].value = gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("21161");
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. The stack trace and the cell being written
                // are not shown.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
