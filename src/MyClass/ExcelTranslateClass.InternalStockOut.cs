using Microsoft.Office.Interop.Excel;
using System;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// Any failure stops translating at that point, leaving later cells in English, and shows
        /// only the exception message.
        /// </summary>
        public static void TranslateInternalStockOut(Worksheet oSheet)
        {
            try
            {
                // The title in row 4 is upper-cased in the current culture.
                string _text = gFun.ReadTextFromLanguage("20603").ToUpper();
                oSheet.Cells[4, "A"].value = _text;

                int _line = 5;
                string _col = "A";
                // Row 5 holds recipient and date in one cell, so the English labels are replaced
                // in place and any text around them is kept; a null cell throws here and lands in
                // the catch.
                string _h08_sender = oSheet.Cells[_line, _col].value.ToString();
                _h08_sender = _h08_sender.Replace("Recipient:", gFun.ReadTextFromLanguage("50041"));
                oSheet.Cells[_line, _col].value = _h08_sender.Replace("Date:", gFun.ReadTextFromLanguage("11101"));
                _line = 6;
                oSheet.Cells[_line, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[_line, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[_line, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[_line, "D"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[_line, "E"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[_line, "F"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[_line, "G"].value = gFun.ReadTextFromLanguage("10027");


                _line = 8;
                _col = "A";
                oSheet.Cells[_line, _col].value = gFun.ReadTextFromLanguage("10429");
                
                _col = "A";
                _line = 9;
                // Replace matches "Description:" case-sensitively; if the template wording
                // differs, the cell is written back unchanged.
                string _xload_format = oSheet.Cells[_line, _col].value.ToString();
                _xload_format = _xload_format.Replace("Description:", gFun.ReadTextFromLanguage("50033"));
                oSheet.Cells[_line, _col].value = _xload_format;
                _line = 10;
                _xload_format = oSheet.Cells[_line, _col].value.ToString();
                _xload_format = _xload_format.Replace("Prepared by:", gFun.ReadTextFromLanguage("50013"));
                oSheet.Cells[_line, _col].value = _xload_format;
                _line = 12;
                oSheet.Cells[_line, "A"].value = gFun.ReadTextFromLanguage("50040");
         
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
