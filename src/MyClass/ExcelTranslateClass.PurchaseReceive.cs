/*
 * Localizes a worksheet already laid out in English by rewriting fixed cells with text looked up
 * by numeric key through gFun.ReadTextFromLanguage. Cells holding a label plus data have only the
 * English label swapped, so the data stays. Header and caption cells are overwritten outright. The
 * message ID passed in only chooses the caption for row 13.
 */
using System;

namespace seltalor.MyClass
{
   partial class ExcelTranslateClass
    {
        /// <summary>
        /// 接收商品报表翻译
        /// </summary>
        /// <param name="oSheet"></param>
        public static void TranslatePurchaseReceive(Microsoft.Office.Interop.Excel.Worksheet oSheet,int intMsgID)
        {
            // Any exception, such as a null cell value reaching ToString, stops all later writes,
            // but cells already written stay translated.
            try
            {
                //PURCHASE RECEIVE
                string strTitle = gFun.ReadTextFromLanguage("20506").ToUpper();
                oSheet.Cells[4, "A"].value = strTitle;

                //供应商：****
                string strOldSupplier = (oSheet.Cells[5, "A"].value).ToString();
                // Replace is case-sensitive, so if the cell lacks the exact text "Supplier:" the
                // value is written back unchanged.
                string strNewSupplier = strOldSupplier.Replace("Supplier:", gFun.ReadTextFromLanguage("10584"));
                oSheet.Cells[5, "A"].value = strNewSupplier;

                    //单号：****
                string strOldPO = (oSheet.Cells[5, "D"].value).ToString();
                string strNewPO = strOldPO.Replace("#:", gFun.ReadTextFromLanguage("10082"));
                oSheet.Cells[5, "D"].value = strNewPO;


                    //联系人：****
                string strOldContact = (oSheet.Cells[6, "A"].value).ToString();
                string strNewContact = strOldContact.Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                //电话：****
                string strNewContactTel = strNewContact.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                oSheet.Cells[6, "A"].value = strNewContactTel;

                //日期：****
                string strOldDate = (oSheet.Cells[5, "D"].value).ToString();
                string strNewDate = strOldDate.Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                oSheet.Cells[5, "D"].value = strNewDate;

                // Every header cell in row 7, from A to J, is overwritten whole, with no English
                // text kept.
                oSheet.Cells[7, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[7, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[7, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[7, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[7, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[7, "F"].value = gFun.ReadTextFromLanguage("11845");
                oSheet.Cells[7, "G"].value = gFun.ReadTextFromLanguage("11849");
                oSheet.Cells[7, "H"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[7, "I"].value = gFun.ReadTextFromLanguage("10564");
                oSheet.Cells[7, "J"].value = gFun.ReadTextFromLanguage("10027");

                oSheet.Cells[9,"A"].value = gFun.ReadTextFromLanguage("10429");
                oSheet.Cells[10, "E"].value = gFun.ReadTextFromLanguage("10560").ToUpper();

                oSheet.Cells[11, "E"].value = gFun.ReadTextFromLanguage("10562");
                oSheet.Cells[12, "E"].value = gFun.ReadTextFromLanguage("11080").ToUpper();


                // A purchase return uses a different caption for row 13; every other ID falls to
                // the else branch.
                if (intMsgID == gConst.MSG_ID_PURCHASE_RETURN)
                {
                    oSheet.Cells[13, "E"].value = gFun.ReadTextFromLanguage("50049").ToUpper();
                }
                else
                {
                    oSheet.Cells[13, "E"].value = gFun.ReadTextFromLanguage("50030").ToUpper();
                }

                string strOldBalanceDue = (oSheet.Cells[14, "E"].value).ToString();
                // Only the upper-case label is matched, so the amount after it in E14 is kept as
                // it was.
                string strNewBalanceDue = strOldBalanceDue.Replace("BALANCE DUE", gFun.ReadTextFromLanguage("11302").ToUpper());
                oSheet.Cells[14, "E"].value = strNewBalanceDue;
                
                oSheet.Cells[16, "A"].value = gFun.ReadTextFromLanguage("50031");

            }
            catch (Exception el)
            {
                // The error is only shown to the user, so the method returns normally and the
                // caller is not told it failed.
                System.Windows.MessageBox.Show(el.Message);
            }
        }

    }
}
