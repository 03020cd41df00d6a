/*
 * Localizes a prepared purchase-return worksheet in place by putting captions from
 * gFun.ReadTextFromLanguage into fixed cells. Some cells are overwritten outright. In others,
 * English labels such as "Supplier:" are replaced inside the existing text, so values written
 * after them stay. Every row and column position is hard-coded, so the sheet layout must match
 * these positions. An exception in any step is shown in a message box and skips the remaining
 * steps, while cells already written keep their new text.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    { 


        /// <summary>
        /// intMsgID only decides the caption written at row 13. The sheet must already hold the
        /// English labels that the Replace calls look for.
        /// </summary>
        public static void TranslatePurchaseReturn(Worksheet oSheet,int intMsgID)
        {
            try
            {
                string strText;
                // The title in A4 is uppercased, unlike most captions below.
                strText = gFun.ReadTextFromLanguage("20508").ToUpper();
                oSheet.Cells[4, "A"].value = strText;

                string strColumn;
                strColumn = "A";
                int intRow=5;
                // Only the label is swapped, so "Supplier: X" becomes the translated label
                // followed by " X". If the label is absent, the text is written back unchanged.
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Supplier:", gFun.ReadTextFromLanguage("10584"));
                oSheet.Cells[intRow, "D"].value = oSheet.Cells[intRow, "D"].value.ToString().Replace("#:", gFun.ReadTextFromLanguage("11304"));
                intRow = 6;
                strColumn = "A";
                // Cell A6 holds two labels. The first replacement's result feeds the second, so
                // both are translated and written back in one assignment.
                strText = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                oSheet.Cells[intRow, strColumn].value = strText.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));

                strColumn = "D";
                intRow = 5;
                oSheet.Cells[intRow, strColumn].value = oSheet.Cells[intRow, strColumn].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                intRow = 7;
                // Row 7 gets eleven column headers, A through K, each overwriting whatever the
                // cell held.
                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intRow, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intRow, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intRow, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intRow, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intRow, "F"].value = gFun.ReadTextFromLanguage("11831");
                oSheet.Cells[intRow, "G"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intRow, "H"].value = gFun.ReadTextFromLanguage("11773");
                oSheet.Cells[intRow, "I"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[intRow, "J"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intRow, "K"].value = gFun.ReadTextFromLanguage("10027");

                intRow = 9;
                strColumn = "A";
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("10429");
                strColumn = "E";
                intRow = 10;
                // Captions from row 10 down are all placed relative to intRow in column E, so rows
                // 11 to 14 shift together if intRow changes.
                oSheet.Cells[intRow, strColumn].value = gFun.ReadTextFromLanguage("10560").ToUpper();
                oSheet.Cells[intRow +1, strColumn].value = gFun.ReadTextFromLanguage("10562");
                oSheet.Cells[intRow + 2, strColumn].value = gFun.ReadTextFromLanguage("11080").ToUpper();

                // A purchase return picks caption 50049 for the row 13 line; every other value
                // gets 50030.
                if (intMsgID == gConst.MSG_ID_PURCHASE_RETURN) //返品
                {
                    oSheet.Cells[intRow + 3, strColumn].value = gFun.ReadTextFromLanguage("50049").ToUpper();
                }
                else
                {
                    oSheet.Cells[intRow + 3, strColumn].value = gFun.ReadTextFromLanguage("50030").ToUpper();
                }
              

                // Row 14 (intRow + 4) keeps its text except "BALANCE DUE". That match is
                // case-sensitive, and it is replaced by the uppercased caption.
                strText = oSheet.Cells[intRow + 4, strColumn].value.ToString().Replace("BALANCE DUE", gFun.ReadTextFromLanguage("11302").ToUpper());
                oSheet.Cells[intRow + 4, strColumn].value = strText;


                intRow = 16;

                oSheet.Cells[intRow, "A"].value = gFun.ReadTextFromLanguage("50031");
             
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the method then returns normally to its
                // caller.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
