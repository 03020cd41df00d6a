/*
 * Translates the English labels of a fixed-layout point-of-sale worksheet in place, taking each
 * translation from gFun.ReadTextFromLanguage by text code. Rows 3 and 20 are overwritten whole.
 * The other rows keep their contents and only swap the English label text, so any figures after
 * the label stay. The totals block from row 7 to row 13 uses upper-cased translations.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        /// <summary>
        /// Expects the English labels already at these rows, mostly in column A. Row numbers are
        /// hard-coded, so moving a label in the template breaks its translation.
        /// </summary>
        public static void TranslatePOS(Worksheet oSheet)
        {
            try
            {
                string chr;
                int rw;

                rw = 2;
                // Replace is case-sensitive and changes only an exact match, so a cell without
                // "Salesperson:" keeps its text. An empty cell has a null value, so ToString
                // throws and the remaining rows are skipped.
                oSheet.Cells[rw, "A"].value = oSheet.Cells[rw, "A"].value.ToString().Replace("Salesperson:", gFun.ReadTextFromLanguage("50012"));

                rw = 3;
                // Row 3 holds column headers, written directly into A to D with no English text to
                // match.
                oSheet.Cells[rw, "A"].value = gFun.ReadTextFromLanguage("10115");
                oSheet.Cells[rw, "B"].value = gFun.ReadTextFromLanguage("10104");
                oSheet.Cells[rw, "C"].value = gFun.ReadTextFromLanguage("10195");
                oSheet.Cells[rw, "D"].value = gFun.ReadTextFromLanguage("10103");

                rw = 6;
                oSheet.Cells[rw, "A"].value = oSheet.Cells[rw, "A"].value.ToString().Replace("Total Qty:", gFun.ReadTextFromLanguage("10429"));

                rw = 7; chr = "A";
                // ToUpper keeps the translated label in the same all-caps style as the English one
                // it replaces.
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("SUBTOTAL:", gFun.ReadTextFromLanguage("10560").ToUpper());

                rw = 8; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("TAX Rate:", gFun.ReadTextFromLanguage("10274").ToUpper());

                rw = 9; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("TAX:", gFun.ReadTextFromLanguage("10562").ToUpper());

                rw = 10; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("ADJUSTMENT:", gFun.ReadTextFromLanguage("11115").ToUpper());

                rw = 11; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("TOTAL:", gFun.ReadTextFromLanguage("11080").ToUpper());

                rw = 12; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("PAYMENT RECEIVED:", gFun.ReadTextFromLanguage("50019").ToUpper());

                rw = 13; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("CHANGE:", gFun.ReadTextFromLanguage("50020").ToUpper());

                rw = 14; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("Payment Method:", gFun.ReadTextFromLanguage("50021"));

                rw = 16; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("Customer:", gFun.ReadTextFromLanguage("10549"));

                rw = 17; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("Time:", gFun.ReadTextFromLanguage("50022"));

                rw = 19; chr = "A";
                oSheet.Cells[rw, chr].value = oSheet.Cells[rw, chr].value.ToString().Replace("Tel:", gFun.ReadTextFromLanguage("11549"));

                rw = 20; chr = "A";
                oSheet.Cells[rw, chr].value = gFun.ReadTextFromLanguage("50023");
            }

            catch (Exception ex)
            {
                // Rows translated before the failure stay changed; the rest keep their English
                // text.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
