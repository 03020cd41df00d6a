/*
 * Fills the header cells of Excel worksheets with text looked up by language code. One header is
 * for a customer personalised-price import sheet. The other is for an AR list, which puts company
 * details in rows 1–3 before its own title and column rows. Each method catches any exception and
 * shows its message in a message box instead of rethrowing it, so a failure can leave a sheet only
 * partly filled.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Windows;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {
        
        /// <summary>
        /// Writes the title in A1, the version line in A2 and four asterisk-prefixed column headers
        /// across row 3.
        /// </summary>
        public static void TranslateImportCustomerPersonalisedPrice(Worksheet oSheet)
        {
            try
            {
                string strTaxInclusive;
                if (gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    strTaxInclusive = gFun.ReadTextFromLanguage("10571");//Yes
                }
                else
                {
                    strTaxInclusive = gFun.ReadTextFromLanguage("10572");//No
                }
                //標題
                oSheet.Cells[1, "A"] = gFun.ReadTextFromLanguage("11547");
                // The looked-up text must contain the placeholder [version_no], which is replaced
                // with V2.2; without the placeholder the text is written unchanged.
                oSheet.Cells[2, "A"] = gFun.ReadTextFromLanguage("11548").Replace("[version_no]", "V2.2");
                
                oSheet.Cells[3, "A"] = "*" + gFun.ReadTextFromLanguage("10202");//Customer Code
                oSheet.Cells[3, "B"] = "*" + gFun.ReadTextFromLanguage("10977");//Product Code
                oSheet.Cells[3, "C"] = "*" + gFun.ReadTextFromLanguage("10016");//Unit
                // Builds a two-line header from the tax-inclusive Yes/No text and the primary
                // currency code, e.g. "*" + label + "\n(Yes,USD)".
                oSheet.Cells[3, "D"] = "*" + gFun.ReadTextFromLanguage("20418") + "\n(" + strTaxInclusive + "," + gVar.PrimaryCurrency.CurrencyCode + ")";//Personal Price

                
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills rows 1–3 of column A, which is why TranslateCustomerAR starts writing at row 4.
        /// </summary>
        private static void TranslateCompanyInfo(Worksheet oSheet)
        {
            string strCompanyTel = "";
            try
            {
                // Loads the company record only on first use and reuses it on later calls.
                if (gVar.gMyCompany == null)
                {
                    sysFun.LoadCompanyInfo();
                }
                oSheet.Cells[1, "A"] = gVar.gMyCompany.CompanyName;
                oSheet.Cells[2, "A"] = gVar.gMyCompany.Address;
                // Only non-empty contacts are added. Fax and email each start with four spaces, so
                // with tel and email only, A3 reads tel label + tel + "    " + email label +
                // email.
                if (gVar.gMyCompany.Tel.Length > 0)
                {
                    strCompanyTel += gFun.ReadTextFromLanguage("11549") + gVar.gMyCompany.Tel;
                }
                if (gVar.gMyCompany.Fax.Length > 0)
                {
                    strCompanyTel += "    " + gFun.ReadTextFromLanguage("11551") + gVar.gMyCompany.Fax;
                }
                if (gVar.gMyCompany.Email.Length > 0)
                {
                    strCompanyTel += "    " + gFun.ReadTextFromLanguage("11550") + gVar.gMyCompany.Email;
                }
                oSheet.Cells[3, "A"] = strCompanyTel;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// strDateRange is appended right after the looked-up label, so the caller passes it
        /// already formatted.
        /// </summary>
        public static void TranslateCustomerAR(Worksheet oSheet, string strDateRange)
        {
            try
            {
                TranslateCompanyInfo(oSheet);
                //標題
                oSheet.Cells[4, "A"] = gFun.ReadTextFromLanguage("10248");//AR List                
                oSheet.Cells[5, "A"] = gFun.ReadTextFromLanguage("11101") + strDateRange;//Date Range:   
                //細項表頭
                oSheet.Cells[6, "A"] = gFun.ReadTextFromLanguage("10077");//Order No           
                oSheet.Cells[6, "B"] = gFun.ReadTextFromLanguage("10627");//Order Date      
                oSheet.Cells[6, "C"] = gFun.ReadTextFromLanguage("10202");//Customer Code
                oSheet.Cells[6, "D"] = gFun.ReadTextFromLanguage("11345");//Cust. PO
                oSheet.Cells[6, "E"] = gFun.ReadTextFromLanguage("10547");//Order Amount
                oSheet.Cells[6, "F"] = gFun.ReadTextFromLanguage("10222");//Payment
                oSheet.Cells[6, "G"] = gFun.ReadTextFromLanguage("10842");//Remain A/R
                oSheet.Cells[6, "H"] = gFun.ReadTextFromLanguage("10548");//Overdue Amount
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }




        }
    }
}
