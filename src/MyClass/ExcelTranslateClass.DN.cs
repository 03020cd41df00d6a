/*
 * Localises a fixed-layout worksheet in place. It swaps English labels inside existing cell text
 * for text looked up by key through gFun.ReadTextFromLanguage, and overwrites other cells
 * outright. Any failure is shown in a message box.
 */
using System;
using System.Windows.Interop;
using MessageBox = System.Windows.MessageBox;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// The worksheet must match the fixed layout, with cells read in rows 5, 6, 7 and 9 of
        /// column A holding text.
        /// </summary>
        public static void TranslateDN(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            try
            {
                // The title is upper-cased before it overwrites A4.
                string sTitle = gFun.ReadTextFromLanguage("11572").ToUpper();
                oSheet.Cells[4, "A"].value = sTitle;
                
                string sColumnChar = "A";
                int iRowLine = 5;
                // Replace swaps only the exact, case-sensitive "Date:" text and keeps the rest, so
                // "Date: X" becomes the translated label followed by " X".
                oSheet.Cells[iRowLine, sColumnChar].value = oSheet.Cells[iRowLine, sColumnChar].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));


                sColumnChar = "A";
                iRowLine = 6;
                string strCustomer = oSheet.Cells[iRowLine, sColumnChar].value.ToString();
                oSheet.Cells[iRowLine, sColumnChar].value = strCustomer.Replace("Customer:",gFun.ReadTextFromLanguage("10549"));


                sColumnChar = "A";
                iRowLine = 7;
                string strDeliveryAddress = oSheet.Cells[iRowLine, sColumnChar].value.ToString();
                oSheet.Cells[7, sColumnChar].value = strDeliveryAddress.Replace("Delivery Address:", gFun.ReadTextFromLanguage("11573"));


                sColumnChar = "A";
                iRowLine = 9;
                string strTelFax = oSheet.Cells[iRowLine, sColumnChar].value.ToString();
                // Tel and Fax share one cell, so both labels are replaced one after the other
                // before a single write.
                strTelFax = strTelFax.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                strTelFax = strTelFax.Replace("Fax:", gFun.ReadTextFromLanguage("11551"));
                oSheet.Cells[iRowLine, sColumnChar].value = strTelFax;

                iRowLine = 11;
                // The row 11 headers in columns A to E are overwritten whole rather than edited.
                oSheet.Cells[iRowLine, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[iRowLine, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[iRowLine, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[iRowLine, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[iRowLine, "E"].value = gFun.ReadTextFromLanguage("10104");

                iRowLine = 13;
                sColumnChar = "A";
                oSheet.Cells[iRowLine, sColumnChar].value = gFun.ReadTextFromLanguage("10429");

                
                iRowLine = 16;
                sColumnChar = "A";
                oSheet.Cells[iRowLine, sColumnChar].value = gFun.ReadTextFromLanguage("11574");

                iRowLine = 18;
                sColumnChar = "C";
                oSheet.Cells[iRowLine, sColumnChar].value = gFun.ReadTextFromLanguage("50009");

            }
            catch (Exception ex)
            {
                // Cells written before the failure stay translated and later ones stay in English,
                // because nothing is undone.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
