/*
 * Translates the English labels of a filled-in worksheet into the current language, using text IDs
 * looked up through gFun.ReadTextFromLanguage. TranslateSR works on fixed cell positions: the
 * title in A4, labels in columns A and F for rows 5 to 8, the header row 9, and a totals block
 * whose label column is E. Some cells are overwritten outright. Others keep their contents and
 * only have an English prefix replaced, so values already written into them survive. The first
 * exception stops the work there and is shown in a message box, so cells changed before it stay
 * translated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO.Ports;

using System.Management;
using System.ServiceProcess;
using System.Windows.Threading;
using System.Net.Http;

using AutoUpdaterDotNET;


using System.Printing;
using System.Net.NetworkInformation;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {

        /// <summary>
        /// The sheet must still hold the English template wording, because the Replace calls below
        /// match it literally; intMsgID changes only the label written to E18.
        /// </summary>
        public static void TranslateSR(Microsoft.Office.Interop.Excel.Worksheet oSheet, int intMsgID) {
            try
            {
                string strTitle = gFun.ReadTextFromLanguage("20416").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;

                string ColString = "A";
                // Replace keeps whatever follows the label in the cell; if the cell is empty, its
                // value is null, ToString throws, and every later cell stays in English.
                oSheet.Cells[5, ColString].value = oSheet.Cells[5, ColString].value.ToString().Replace("Customer:", gFun.ReadTextFromLanguage("10549"));
                // Tel and Fax share cell A8, so both replacements run on one string before it is
                // written back once.
                string strTelFax = oSheet.Cells[8, ColString].value.ToString();
                strTelFax = strTelFax.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                strTelFax = strTelFax.Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                oSheet.Cells[8, ColString].value = strTelFax;
                
                ColString = "F";
                // If "Date:" is not found, Replace leaves the cell text as it is rather than
                // failing.
                oSheet.Cells[5, ColString].value = oSheet.Cells[5, ColString].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                oSheet.Cells[6, ColString].value = oSheet.Cells[6, ColString].value.ToString().Replace("#:", gFun.ReadTextFromLanguage("11110"));
                oSheet.Cells[7, ColString].value = oSheet.Cells[7, ColString].value.ToString().Replace("Salesperson:", gFun.ReadTextFromLanguage("50012"));
                oSheet.Cells[8, ColString].value = oSheet.Cells[8, ColString].value.ToString().Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));

                //change header



                int StratR = 9;
                // The header row A9 through M9 is overwritten completely, with one text ID per
                // column.
                ColString = "A"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10077");
                ColString = "B"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10008");
                ColString = "C"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10010");
                ColString = "D"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10115");
                ColString = "E"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10016");
                ColString = "F"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10104");
                ColString = "G"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10195");
                ColString = "H"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10103");
                ColString = "I"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10027");
                ColString = "J"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10281");
                ColString = "K"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("11487");
                ColString = "L"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("50011");
                ColString = "M"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10564");

                //顯示 金額相關
                StratR = StratR + 2;
                // StratR is now 11, so this writes A11, and the totals labels below fill E12
                // through E19.
                ColString = "A"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("10429");
                ColString = "E"; oSheet.Cells[StratR + 1, ColString].value = gFun.ReadTextFromLanguage("10560").ToUpper();
                // Only the word "TAX" is swapped, so the rest of the text in E13 is kept.
                ColString = "E"; oSheet.Cells[StratR + 2, ColString].value = oSheet.Cells[StratR + 2, ColString].value.ToString().Replace("TAX", gFun.ReadTextFromLanguage("50014"));
                ColString = "E"; oSheet.Cells[StratR + 3, ColString].value = gFun.ReadTextFromLanguage("10752").ToUpper();
                ColString = "E"; oSheet.Cells[StratR + 4, ColString].value = gFun.ReadTextFromLanguage("10561").ToUpper();
                ColString = "E"; oSheet.Cells[StratR + 5, ColString].value = gFun.ReadTextFromLanguage("11115").ToUpper();
                ColString = "E"; oSheet.Cells[StratR + 6, ColString].value = gFun.ReadTextFromLanguage("11080").ToUpper();
                // A sales return selects a different label for the seventh totals row; every other
                // ID uses the same one.
                if (intMsgID == gConst.MSG_ID_SR)
                {
                    // With StratR at 11 this is E18, the only cell whose text depends on the
                    // message ID.
                    ColString = "E"; oSheet.Cells[StratR + 7, ColString].value = gFun.ReadTextFromLanguage("50049").ToUpper();
                }
                else
                {
                    ColString = "E"; oSheet.Cells[StratR + 7, ColString].value = gFun.ReadTextFromLanguage("50005").ToUpper();
                }
                // E19 keeps its existing text apart from the "BALANCE DUE" wording.
                ColString = "E"; oSheet.Cells[StratR + 8, ColString].value = oSheet.Cells[StratR + 8, ColString].value.ToString().Replace("BALANCE DUE", gFun.ReadTextFromLanguage("11228"));
                // 11 + 10 gives 21, so the closing label goes to A21 and row 20 is skipped.
                StratR = StratR + 10;
                ColString = "A"; oSheet.Cells[StratR, ColString].value = gFun.ReadTextFromLanguage("50009");

            }
            catch (Exception tmpex)
            {
                // The error is only displayed and not rethrown, so the caller carries on with a
                // partly translated sheet.
                MessageBox.Show(tmpex.Message);
            }
        }
    }
}
