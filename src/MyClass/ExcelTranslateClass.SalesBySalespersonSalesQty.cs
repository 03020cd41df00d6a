/*
 * Fills the title and header rows of an Excel worksheet for two reports, using text fetched by
 * numeric key from gFun.ReadTextFromLanguage. Each method calls TranslateCompanyInfo first, then
 * writes an uppercased title to A4, a filter summary to A5 and column captions across row 6. Any
 * exception is shown in a message box and not passed on to the caller.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Microsoft.Office.Interop.Excel;
using MaterialDesignThemes.Wpf;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using AutoUpdaterDotNET;
using System.Management;
using System.ServiceProcess;
using System.Runtime.Serialization.Json;
using System.Printing;
using System.Net.Http;
using System.Net.Http.Headers;

namespace seltalor.MyClass
{
    partial class ExcelTranslateClass
    {

        /// <summary>
        /// Fills three captions in row 6 (A to C). strDateRange is appended directly after its
        /// label text with no separator, so the caller supplies any spacing it needs.
        /// </summary>
        public static void TranslateSalesBySalesperson(Microsoft.Office.Interop.Excel.Worksheet oSheet, string strDateRange, string strCurrencyCode)
        {
            int j;
            string strReport = "";

            try
            {
                // The leading newline puts the currency on a second line inside the header cell,
                // so "EUR" appears as "(EUR)" under the caption text.
                string strReceiptCurrency = "\n(" + strCurrencyCode + ")";

                TranslateCompanyInfo(oSheet);

                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20427").ToUpper();

                strReport += gFun.ReadTextFromLanguage("11101") + strDateRange;
                oSheet.Cells[5, "A"].value = strReport;

                j = 6;
                oSheet.Cells[j, "A"].value = gFun.ReadTextFromLanguage("10265");
                oSheet.Cells[j, "B"].value = gFun.ReadTextFromLanguage("10233");
                oSheet.Cells[j, "C"].value = gFun.ReadTextFromLanguage("10266") + strReceiptCurrency;


            }

            catch (Exception ex)
            {
                // Cells written before the failure keep their values, and the method returns
                // normally.
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The summary in A5 joins its parts with four spaces each, and captions go to columns A–G
        /// and M–R of row 6.
        /// </summary>
        public static void TranslateSalesQty(Microsoft.Office.Interop.Excel.Worksheet oSheet,int intTotalRows, string strDate, string strWarehouse, string strCustomerName)
        {
            try
            {
                int j;
                string strReport = "";

                TranslateCompanyInfo(oSheet);
                
                oSheet.Cells[4, "A"].value = gFun.ReadTextFromLanguage("20426").ToUpper();

                strReport = gFun.ReadTextFromLanguage("11101") + strDate + "    " + gFun.ReadTextFromLanguage("10983") + strWarehouse;
                // Both null and empty names skip the customer part, leaving the summary with only
                // date, warehouse and row count.
                if (strCustomerName != null && strCustomerName.Length > 0)
                {
                    strReport += "    " + gFun.ReadTextFromLanguage("10849") + strCustomerName;
                    
                }

                // With intTotalRows = 25, the summary ends with four spaces, the label text and
                // "25".
                strReport += "    " + gFun.ReadTextFromLanguage("10130") + intTotalRows.ToString();

                oSheet.Cells[5, "A"].value = strReport;

                j = 6;
                oSheet.Cells[j, "A"].value = gFun.ReadTextFromLanguage("10077");
                oSheet.Cells[j, "B"].value = gFun.ReadTextFromLanguage("10008");
                oSheet.Cells[j, "C"].value = gFun.ReadTextFromLanguage("10010");
                oSheet.Cells[j, "D"].value = gFun.ReadTextFromLanguage("10012");
                oSheet.Cells[j, "E"].value = gFun.ReadTextFromLanguage("10013");
                oSheet.Cells[j, "F"].value = gFun.ReadTextFromLanguage("10014");
                oSheet.Cells[j, "G"].value = gFun.ReadTextFromLanguage("10015");
                // Columns H through L of row 6 are not written, so any content already there stays
                // as it is.
                oSheet.Cells[j, "M"].value = gFun.ReadTextFromLanguage("10441");
                oSheet.Cells[j, "N"].value = gFun.ReadTextFromLanguage("10016");
                oSheet.Cells[j, "O"].value = gFun.ReadTextFromLanguage("10272");
                oSheet.Cells[j, "P"].value = gFun.ReadTextFromLanguage("10103");
                oSheet.Cells[j, "Q"].value = gFun.ReadTextFromLanguage("11474");
                oSheet.Cells[j, "R"].value = gFun.ReadTextFromLanguage("10023");


            }

            catch (Exception ex)
            {
                // As in the other method, earlier cell writes are kept and the error reaches the
                // user only through the message box.
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

    }
}
