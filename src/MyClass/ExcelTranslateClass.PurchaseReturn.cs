using System;
using Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    { 


        /// <summary>
        /// Rewrites fixed cells of a purchase-return sheet in place; the row and column positions
        /// assume the template layout, so moving a label in the template means changing the
        /// matching cell here.
        /// </summary>
        public static void TranslatePurchaseReturn(Worksheet oSheet,int intMsgID)
        {
            try
            {
                string strText;
                strText = gFun.ReadTextFromLanguage("20508").ToUpper();
                oSheet.Cells[4, "A"].value = strText;

                string strType;
                strType = "A";
                int intID=5;
                // Only the English marker text is swapped, so any value already around it in the
                // cell is kept; a cell that does not contain the marker is left unchanged.
                oSheet.Cells[intID, strType].value = oSheet.Cells[intID, strType].value.ToString().Replace("Supplier:", gFun.ReadTextFromLanguage("10584"));
                oSheet.Cells[intID, "D"].value = oSheet.Cells[intID, "D"].value.ToString().Replace("#:", gFun.ReadTextFromLanguage("11304"));
                intID = 6;
                strType = "A";
                // Row 6 holds both the contact and telephone markers in one cell, so the first
                // replacement is kept in strText and the second is applied to it before writing
                // back.
                strText = oSheet.Cells[intID, strType].value.ToString().Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                oSheet.Cells[intID, strType].value = strText.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));

                strType = "D";
                intID = 5;
                oSheet.Cells[intID, strType].value = oSheet.Cells[intID, strType].value.ToString().Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                intID = 7;
                oSheet.Cells[intID, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[intID, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[intID, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[intID, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[intID, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[intID, "F"].value = gFun.ReadTextFromLanguage("11831");
                oSheet.Cells[intID, "G"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[intID, "H"].value = gFun.ReadTextFromLanguage("11773");
                oSheet.Cells[intID, "I"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[intID, "J"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[intID, "K"].value = gFun.ReadTextFromLanguage("10027");

                intID = 9;
                strType = "A";
                oSheet.Cells[intID, strType].value = gFun.ReadTextFromLanguage("10429");
                strType = "E";
                intID = 10;
                // Captions from row 10 down are all placed relative to intID in column E, so rows
                // 11 to 14 shift together if intID changes.
                oSheet.Cells[intID, strType].value = gFun.ReadTextFromLanguage("10560").ToUpper();
                oSheet.Cells[intID +1, strType].value = gFun.ReadTextFromLanguage("10562");
                oSheet.Cells[intID + 2, strType].value = gFun.ReadTextFromLanguage("11080").ToUpper();

                // intMsgID 106 picks caption 50049 for the row 13 line; every other value gets
                // 50030.
                if (intMsgID == 106) //返品
                {
                    oSheet.Cells[intID + 3, strType].value = gFun.ReadTextFromLanguage("50049").ToUpper();
                }
                else
                {
                    oSheet.Cells[intID + 3, strType].value = gFun.ReadTextFromLanguage("50030").ToUpper();
                }
              

                // Row 14 keeps its existing text and only the English balance caption is replaced.
                strText = oSheet.Cells[intID + 4, strType].value.ToString().Replace("BALANCE DUE", gFun.ReadTextFromLanguage("11302").ToUpper());
                oSheet.Cells[intID + 4, strType].value = strText;


                intID = 16;

                oSheet.Cells[intID, "A"].value = gFun.ReadTextFromLanguage("50031");
             
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
