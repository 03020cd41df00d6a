using System;

namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        /// Overwrites fixed template cells in place, so it assumes the sheet has the purchase-order
        /// template's layout. Any exception stops the remaining labels, leaving the sheet partly
        /// translated.
        /// </summary>
        public static void TranslatePO(Microsoft.Office.Interop.Excel.Worksheet oSheet)
        {
            try
            {
                dynamic str = gFun.ReadTextFromLanguage("20504").ToUpper();
                // The title text is upper-cased to match the template's heading style.
                oSheet.Cells[4, "A"].value = str;
                string ca = "A";
                int num = 5;
                string cs = gFun.ReadTextFromLanguage("10584");
                oSheet.Cells[num, ca].value = cs;
                num = 7;
                ca = "A";
                // Rows 7 and 11 keep their template text and only swap the English "Contact:" and
                // "Tel:" captions. If either cell is empty, value is null and ToString throws.
                string ca1 = oSheet.Cells[num, ca].value.ToString();
                // Replace is case-sensitive and exact. A template caption spelled differently
                // stays in English.
                ca1 = ca1.Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                oSheet.Cells[num, ca].value = ca1.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                num = 9;
                ca = "A";
                oSheet.Cells[num, ca].value = gFun.ReadTextFromLanguage("50001");
                num = 11;
                ca = "A";
                // Same caption swap as row 7, for the second contact block.
                ca1 = oSheet.Cells[num, ca].value.ToString();
                ca1 = ca1.Replace("Contact:", gFun.ReadTextFromLanguage("50029"));
                oSheet.Cells[num, ca].value = ca1.Replace("Tel:", gFun.ReadTextFromLanguage("11549"));
                num = 13;
                oSheet.Cells[num, "A"].value = gFun.ReadTextFromLanguage("11345");
                oSheet.Cells[num, "C"].value = gFun.ReadTextFromLanguage("10148");
                oSheet.Cells[num, "D"].value = gFun.ReadTextFromLanguage("11337");
                oSheet.Cells[num, "G"].value = gFun.ReadTextFromLanguage("10149");
                num = 16;
                oSheet.Cells[num, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[num, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[num, "C"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[num, "D"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[num, "E"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[num, "F"].value = gFun.ReadTextFromLanguage("11845");
                oSheet.Cells[num, "G"].value = gFun.ReadTextFromLanguage("11849");
                oSheet.Cells[num, "H"].value = gFun.ReadTextFromLanguage("10281");
                oSheet.Cells[num, "I"].value = gFun.ReadTextFromLanguage("10564");
                // The totals labels go in column D, rows 19 to 22, one row each. Rows 19, 21 and
                // 22 are upper-cased but row 20 is not.
                oSheet.Cells[18, "A"].value = gFun.ReadTextFromLanguage("10429");
                ca = "D";
                num = 19;
                dynamic obj1 = gFun.ReadTextFromLanguage("10560").ToUpper();
                oSheet.Cells[num, ca].value = obj1;
                dynamic obj2 = gFun.ReadTextFromLanguage("10562");
                oSheet.Cells[num + 1, ca].value = obj2;
                dynamic obj3 = gFun.ReadTextFromLanguage("11080").ToUpper();
                oSheet.Cells[num + 2, ca].value = obj3;
                oSheet.Cells[num + 3, ca].value = gFun.ReadTextFromLanguage("10136").ToUpper();
                num = 24;
                oSheet.Cells[num, "A"].value = gFun.ReadTextFromLanguage("50009");
            }
            catch (Exception exception)
            {
                // Only the message is shown, so the caller cannot tell that translation failed.
                System.Windows.MessageBox.Show(exception.Message);
            }
        }
    }
}
