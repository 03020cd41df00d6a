using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using System.Windows;
using Microsoft.Win32;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// Rewrites the fixed English labels of the transfer template in place. It assumes the
        /// template layout: title in A4, date line in A5, transfer line in A6, headers in A7:G7,
        /// totals in A9, and further lines in A10, A11 and A13.
        /// </summary>
        public static void TranslateInventoryTransfer(Worksheet oSheet) 
        {           
            try
            {
                string myLanguage;
                int myX;
                string myChar;
                myLanguage = gFun.ReadTextFromLanguage("20607").ToUpper();
                oSheet.Cells[4, "A"].value = myLanguage;
                myX = 5;
                myChar = "A";
                // An empty cell gives a null value, so ToString throws. The catch then skips every
                // later row, while rows already written stay translated.
                myLanguage = oSheet.Cells[myX, myChar].value2.ToString();
                oSheet.Cells[myX, myChar].value = myLanguage.Replace("Date:", gFun.ReadTextFromLanguage("11101"));

                myX = 6;
                myChar = "A";
                myLanguage = oSheet.Cells[myX, myChar].value.ToString();
                // This only matches while the bracketed placeholders are still untouched. If they
                // are already filled in, the English sentence stays.
                oSheet.Cells[myX, myChar].value = myLanguage.Replace("The following items are transfered from [warehouse_from] to [warehouse_to]:", gFun.ReadTextFromLanguage("50042"));
                
                myX = 7;
                // There is one language key per header column, A to G.
                oSheet.Cells[myX, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[myX, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[myX, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[myX, "D"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[myX, "E"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[myX, "F"].value = gFun.ReadTextFromLanguage("10419");
                oSheet.Cells[myX, "G"].value = gFun.ReadTextFromLanguage("10027");
                //TOTAL:
                myX = 9;
                myChar = "A";
                oSheet.Cells[myX, myChar].value = gFun.ReadTextFromLanguage("10429");

                myChar = "A";
                myX = 10;
                oSheet.Cells[myX, myChar].value = oSheet.Cells[myX, myChar].value.ToString().Replace("Description:", gFun.ReadTextFromLanguage("50033"));

                //PREPARED:        RECEIVED BY:        HANDLED BY:
                myX = 11;
                myChar = "A";
                myLanguage = oSheet.Cells[myX, myChar].value.ToString();
                myLanguage=myLanguage.Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));
                myLanguage = myLanguage.Replace("Handled by:", gFun.ReadTextFromLanguage("50013"));
                oSheet.Cells[myX, myChar].value = myLanguage;


                myX = 13;             
                oSheet.Cells[myX, "A"].value = gFun.ReadTextFromLanguage("50044");
             
            }
            catch (Exception ex) 
            {
                // Any failure ends the translation at that row and only shows the message.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
