/*
 * Fills the header area of an Excel worksheet for an inventory detail report with text looked up
 * by key through gFun.ReadTextFromLanguage. The shared company block is written first, then a
 * title in A4, a one-line summary of the item and filters in A5, and column headings across row 6
 * from A to V. Any exception is shown in a message box and not rethrown.
 */
namespace seltalor.MyClass
{
    internal partial class ExcelTranslateClass
    {
        /// <summary>
        ///  转换EXCEL列头数据
        /// </summary>
        public static void TranslateInventoryReportDetail(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strItemCode, string strItemName, int intTotalRows, string strModel, string strSpec, string strWarehouse, string strDateRange, string strConversationRate)
        {
            int rows;
            string strContent = "";

            try
            {
                // Company details come first; the report's own rows start at row 4.
                TranslateCompanyInfo(oSheet);

                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("10515").ToUpper();
                // Parts of the summary are joined by four spaces; the item code and name always
                // lead.
                strContent = gFun.ReadTextFromLanguage("30213") + strItemCode + "    "+ gFun.ReadTextFromLanguage("10072") +strItemName;

                // Each optional part is added only when it is non-null and non-empty, in this
                // order: model, spec, conversion rate, date range. With model "X1" and an empty
                // spec, only the model label and "X1" are added.
                if (strModel != null && strModel.Length > 0)
                {
                    strContent = strContent + "    " + gFun.ReadTextFromLanguage("10073") + strModel;
                }

                if (strSpec != null && strSpec.Length > 0)
                {
                    strContent = strContent + "    " + gFun.ReadTextFromLanguage("10074") + strSpec;
                }

                if (strConversationRate != null && strConversationRate.Length > 0)
                {
                    strContent = strContent + "    " + gFun.ReadTextFromLanguage("11502") + strConversationRate;
                }

                if (strDateRange != null && strDateRange.Length > 0)
                {
                    strContent = strContent + "    " + gFun.ReadTextFromLanguage("11101") + strDateRange;
                }

                // Warehouse and row count always end the line. A null strWarehouse joins as an
                // empty string, and intTotalRows 25 becomes "25".
                strContent = strContent + "    " + gFun.ReadTextFromLanguage("10983") + strWarehouse+"    "+ gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                oSheet.Cells[5, "A"].value = strContent;

                // Headings go in the row directly below the summary.
                rows = 6;

                oSheet.Cells[rows, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[rows, "B"].value = gFun.ReadTextFromLanguage("10193");
                oSheet.Cells[rows, "C"].value = gFun.ReadTextFromLanguage("10194");
                oSheet.Cells[rows, "D"].value = gFun.ReadTextFromLanguage("10110");
                oSheet.Cells[rows, "E"].value = gFun.ReadTextFromLanguage("10435");
                oSheet.Cells[rows, "F"].value = gFun.ReadTextFromLanguage("10075");
                oSheet.Cells[rows, "G"].value = gFun.ReadTextFromLanguage("10690");
                oSheet.Cells[rows, "H"].value = gFun.ReadTextFromLanguage("11686");
                oSheet.Cells[rows, "I"].value = gFun.ReadTextFromLanguage("10016");
                // J–O and Q–V use the same six label keys, so both column groups get identical
                // headings, with P's label between them.
                oSheet.Cells[rows, "J"].value = gFun.ReadTextFromLanguage("10801");
                oSheet.Cells[rows, "K"].value = gFun.ReadTextFromLanguage("11499");
                oSheet.Cells[rows, "L"].value = gFun.ReadTextFromLanguage("10802");
                oSheet.Cells[rows, "M"].value = gFun.ReadTextFromLanguage("11500");
                oSheet.Cells[rows, "N"].value = gFun.ReadTextFromLanguage("10803");
                oSheet.Cells[rows, "O"].value = gFun.ReadTextFromLanguage("11501");
                oSheet.Cells[rows, "P"].value = gFun.ReadTextFromLanguage("10021");
                oSheet.Cells[rows, "Q"].value = gFun.ReadTextFromLanguage("10801");
                oSheet.Cells[rows, "R"].value = gFun.ReadTextFromLanguage("11499");
                oSheet.Cells[rows, "S"].value = gFun.ReadTextFromLanguage("10802");
                oSheet.Cells[rows, "T"].value = gFun.ReadTextFromLanguage("11500");
                oSheet.Cells[rows, "U"].value = gFun.ReadTextFromLanguage("10803");
                oSheet.Cells[rows, "V"].value = gFun.ReadTextFromLanguage("11501");

            }
            catch (System.Exception err)
            {
                // The sheet may be left partly filled, and the caller continues as if the method
                // succeeded.
                System.Windows.MessageBox.Show(err.Message);
            }
        }
        
    }
}
