/*
 * Carries the list and report exports of ExcelHelper. Each public Export method puts its summary
 * values into a dictionary keyed by token name and picks a template constant and a proposed file
 * name. It can also build a translator lambda that captures its own arguments, then hands all of
 * this to ExportToTemplate. ExportToTemplate runs a fixed order: copy the template, count the
 * rows, start Excel, translate, fill rows, replace tokens, save, show. The Excel process is shown
 * and left running only when every step succeeds; otherwise it is killed. TableRows and
 * SummaryText turn a DataSet and a per-currency summary list into the row and token forms that
 * ExportToTemplate takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    /// <summary>
    /// The exports of the lists and reports: each copies its template where the user picks, puts
    /// the captions in the current language (its ExcelTranslateClass translator), writes the rows
    /// it is handed from the row holding [sn] and replaces the summary tokens, then leaves the
    /// file open in Excel.
    /// </summary>
    partial class ExcelHelper
    {
        /// <summary>
        /// Copies strTemplate to the file the user picks (proposing strFileName), translates it,
        /// fills the rows and the tokens, saves it and shows it. False when cancelled or failed.
        /// </summary>
        private static bool ExportToTemplate(string strTemplate, string strFileName, IEnumerable rows, Action<Excel.Worksheet, int> translate,
            Dictionary<string, string> dicFields, params object[] sources)
        {
            // Every export goes through this overload with FIELD_SN as the start row, except
            // ExportCustomer and ExportSalesPerformance, which name their own start token. Any
            // extra sources are passed on unchanged.
            return ExportToTemplate(FIELD_SN, strTemplate, strFileName, rows, translate, dicFields, sources);
        }

        /// <summary>As above, with the data rows expanded from the row holding strStartField.</summary>
        private static bool ExportToTemplate(string strStartField, string strTemplate, string strFileName, IEnumerable rows, Action<Excel.Worksheet, int> translate,
            Dictionary<string, string> dicFields, params object[] sources)
        {
            // These three Excel references are declared outside the try, so the finally block can
            // reach the application object to kill it when a later step fails.
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            // Stays false until the workbook has been saved and shown. The finally block reads it
            // to decide whether the Excel process must be killed.
            bool isExportExcel = false;
            try
            {
                // The database connection is closed before the save dialog opens.
                // DownloadExcelTemplate does the same in its finally block.
                MysqlClass.CloseCnn();
                // A null path means the user cancelled or the copy did not happen. Returning here,
                // before Excel is started, leaves nothing to kill and gives false to the caller.
                string strSaveAs = CopyTemplateForExport(strTemplate, strFileName);
                if (strSaveAs == null)
                    return false;

                // The rows are walked once just to count them, and walked again by FillDataRows.
                // So rows must be a collection that can be enumerated twice, such as
                // DataRowCollection or List. A table of 3 rows gives 3; null gives 0.
                int intTotalRows = 0;
                if (rows != null)
                {
                    foreach (object oRow in rows)
                        intTotalRows++;
                }

                // A fresh Excel instance is started for each export. It stays hidden while the
                // sheet is being filled and becomes visible only after the save.
                oXL = new Excel.Application();
                oWB = oXL.Workbooks.Open(strSaveAs);
                // Sheets is 1-based, so index 1 is the first worksheet, the one the templates are
                // built on.
                oSheet = oWB.Sheets[1];
                // The translator receives the row count so it can place captions that depend on
                // it. ExportARAP passes null, so its captions stay as the template has them.
                if (translate != null)
                    translate(oSheet, intTotalRows);
                // FillDataRows gets the original enumerable, which may be null, and the start
                // token that marks the first data row.
                FillDataRows(oSheet, strStartField, rows);

                // ExportCustomer passes no dictionary, so one is created here. total_records can
                // then be added in every case.
                if (dicFields == null)
                    dicFields = new Dictionary<string, string>();
                // Indexer assignment replaces any total_records value a caller may have put in, so
                // this token always shows the counted rows. With 3 rows it becomes "3".
                dicFields["total_records"] = intTotalRows.ToString();
                // The sources are passed in this order: the token dictionary first, then the
                // caller's extra objects (for example a CurrencyClass), then the company
                // information last.
                List<object> lstSources = new List<object> { dicFields };
                // When a caller supplies no extra objects, the params array is empty, so AddRange
                // adds nothing.
                lstSources.AddRange(sources);
                lstSources.Add(GetCompanyInfo());
                ReplaceFieldsInSheet(oSheet, lstSources.ToArray());

                // The workbook was opened from the copied file, so Save writes the filled sheet
                // back to the path the user chose, not to the template.
                oWB.Save();
                // The flag is set only after Save and Visible both succeed. An exception in either
                // one leaves it false, and Excel is killed in the finally block.
                oXL.Visible = true;
                isExportExcel = true;
            }
            catch (Exception oException)
            {
                // The exception text is shown and false is returned. The copied file stays on disk
                // in whatever state it reached.
                MessageBox.Show(oException.Message);
            }
            finally
            {
                // On success the process is left running so the user can work in it. Only the
                // local reference is dropped.
                if (!isExportExcel && oXL != null)
                {
                    KillProcess(oXL);
                }
            }
            return isExportExcel;
        }

        /// <summary>Rows of the first table of a data set (none when the set is empty).</summary>
        private static IEnumerable TableRows(DataSet oDS)
        {
            // Both a null set and a set with no tables give an empty array. ExportToTemplate then
            // counts 0 rows, and total_records reads "0".
            if (oDS == null || oDS.Tables.Count == 0)
                return new object[0];
            // Only the first table is exported. Any other tables in the set are ignored.
            return oDS.Tables[0].Rows;
        }

        /// <summary>
        /// The totals per currency of a list, one line per currency: the values of each summary
        /// item's properties, separated by spaces.
        /// </summary>
        private static string SummaryText(IEnumerable lstSummary)
        {
            // Builds one text line per summary item, using reflection over its public properties,
            // because the item types are not known here.
            List<string> lstLines = new List<string>();
            if (lstSummary != null)
            {
                foreach (object oItem in lstSummary)
                {
                    List<string> lstValues = new List<string>();
                    foreach (PropertyInfo oProperty in oItem.GetType().GetProperties())
                    {
                        // Indexer properties need arguments and cannot be read with a plain
                        // GetValue, so they are skipped.
                        if (oProperty.GetIndexParameters().Length > 0)
                            continue;
                        object oValue = oProperty.GetValue(oItem, null);
                        // Null values, empty strings and booleans are dropped. An item with values
                        // "USD", "120.00" and a true flag gives the line "USD 120.00". The order
                        // of the values follows GetProperties, which does not promise a fixed
                        // order.
                        if (oValue != null && !(oValue is bool) && oValue.ToString().Length > 0)
                            lstValues.Add(oValue.ToString());
                    }
                    lstLines.Add(string.Join(" ", lstValues));
                }
            }
            // Lines are joined with a newline so each currency gets its own line in the cell. A
            // null or empty list gives an empty string.
            return string.Join("\n", lstLines);
        }

        /// <summary>
        /// Joins the two bounds with " - ". A null bound is concatenated as empty text, so a
        /// missing start gives " - " followed by the end.
        /// </summary>
        private static string DateRange(string strFrom, string strTo)
        {
            return strFrom + " - " + strTo;
        }

        /// <summary>
        /// Customer or supplier picks both the template and the language text used for the proposed
        /// file name.
        /// </summary>
        public static bool ExportARAP(bool blnIsCustomer, DataSet oDS, string strDateFrom, string strDateTo, string strTotalBeginningBalance,
            string strTotalDebit, string strTotalCredit, string strTotalClosingBalance, string strCurrencyCode)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", DateRange(strDateFrom, strDateTo) },
                { "total_beginning_balance", strTotalBeginningBalance },
                { "total_debit", strTotalDebit },
                { "total_credit", strTotalCredit },
                { "total_closing_balance", strTotalClosingBalance },
                { "currency_code", strCurrencyCode },
            };
            // No translator is passed here. The totals reach the sheet only through the token
            // dictionary.
            return ExportToTemplate(blnIsCustomer ? gConst.PRINT_TEMPLATE_CUSTOMER_DUE_V2 : gConst.PRINT_TEMPLATE_SUPPLIER_DUE_V2,
                gFun.ReadTextFromLanguage(blnIsCustomer ? "10248" : "10249") + gFun.GetCurTimeStr(false), TableRows(oDS), null, dic);
        }

        /// <summary>
        /// The same range string fills the voucher_date_range token and is also passed to the
        /// translator, so both show identical text.
        /// </summary>
        public static bool ExportDue(bool blnIsCustomer, DataSet oDS, string strDateFrom, string strDateTo, string strTotalDue)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_due", strTotalDue },
            };
            return ExportToTemplate(blnIsCustomer ? gConst.PRINT_TEMPLATE_CUSTOMER_DUE_DETAIL_V2 : gConst.PRINT_TEMPLATE_SUPPLIER_DUE_DETAIL_V2,
                gFun.ReadTextFromLanguage(blnIsCustomer ? "10248" : "10249") + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) =>
                {
                    if (blnIsCustomer)
                        ExcelTranslateClass.TranslateCustomerAR(oSheet, strRange);
                    else
                        ExcelTranslateClass.TranslateSupplierAP(oSheet, strRange);
                }, dic);
        }

        /// <summary>
        /// The proposed file name starts with the fixed "batch_no_" and is not translated.
        /// </summary>
        public static bool ExportBatchNoList(DataSet oDS, string strVoucherDate, string strWarehouseName)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date", strVoucherDate },
                { "current_warehouse", strWarehouseName },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_EXPORT_BATCH_NO_LIST, "batch_no_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateBatchNoList(oSheet, strVoucherDate, strWarehouseName, n), dic);
        }

        /// <summary>
        /// Exports the customers in the layout of the customer import sheet (ImportCustomer reads
        /// it back), one customer per row from the row holding [cs_code].
        /// </summary>
        public static bool ExportCustomer(object oOwner, DataSet oDS)
        {
            // Only total_records and the company information tokens are replaced here, since no
            // dictionary is passed. The rows start at the row holding [cs_code] instead of the
            // default start token.
            return ExportToTemplate("[cs_code]", gConst.PRINT_TEMPLATE_IMPORT_CUSTOMER, gFun.ReadTextFromLanguage("10652") + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateImportCustomer(oSheet, false, n), null);
        }

        public static bool ExportGrossProfit(object oOwner, DataSet oDS, string strTotalDocs, string strTotalRecords, string strDateFrom, string strDateTo,
            string strTotalSalesRevenue, string strTotalCost, string strTotalGrossProfit, string strGrossProfitRate, string strTotalTax,
            string strTotalShipping, string strTotalOtherFees, string strTotalAmountAfterDisc, string strTotalPaid, bool blnShowDetail)
        {
            // The range is built once and used both by the token and by the translator, so they
            // cannot disagree.
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_voucher", strTotalDocs },
                { "total_sales_revenue", strTotalSalesRevenue },
                { "total_cost", strTotalCost },
                { "total_gross_profit", strTotalGrossProfit },
                { "total_gross_profit_rate", strGrossProfitRate },
                { "total_tax", strTotalTax },
                { "total_shipping", strTotalShipping },
                { "total_other_fees", strTotalOtherFees },
                { "total_amount_dis", strTotalAmountAfterDisc },
                { "total_paid", strTotalPaid },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_GROSS_PROFIT, gFun.ReadTextFromLanguage("20430") + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateGrossProfit(oSheet, strRange, strTotalDocs, n), dic);
        }

        /// <summary>
        /// The currency object is handed on as an extra source after the dictionary, so its
        /// properties are offered to the token replacement as well.
        /// </summary>
        public static bool ExportGrossProfitDetail(DataSet oDS, CurrencyClass oCurrency, string strDocNo, string strDocDate, string strCustomerCode,
            string strCustomerName, string strAdjustment, string strTotalRevenue, string strTotalCost, string strTotalGrossProfit, string strGrossProfitRate)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_no", strDocNo },
                { "voucher_date", strDocDate },
                { "customer_code", strCustomerCode },
                { "customer_name", strCustomerName },
                { "adjustment", strAdjustment },
                { "total_sales_revenue", strTotalRevenue },
                { "total_cost", strTotalCost },
                { "total_gross_profit", strTotalGrossProfit },
                { "total_gross_profit_rate", strGrossProfitRate },
            };
            // The proposed file name is the document number alone, without a time string.
            // Exporting the same document twice proposes the same name.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_GROSS_PROFIT_DETAILS, strDocNo, TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateGrossProfitDetail(oSheet, strDocNo, strDocDate, strCustomerCode, strCustomerName, n), dic, oCurrency);
        }

        public static bool ExportInventoryCount(int intMsgID, object oOwner, IEnumerable colGoods, string strVoucherNo, string strWarehouse, string strDeadline,
            string strTotalInventory, string strTotalActualQty, string strTotalQtyOfPL, string strTotalAmount, string strDesc)
        {
            // The deadline goes into the voucher_date token, and the warehouse name into
            // current_warehouse.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_no", strVoucherNo },
                { "current_warehouse", strWarehouse },
                { "voucher_date", strDeadline },
                { "total_inventory", strTotalInventory },
                { "total_actual_qty", strTotalActualQty },
                { "total_qty_of_pl", strTotalQtyOfPL },
                { "total_amount", strTotalAmount },
                { "desc", strDesc },
            };
            // colGoods is passed straight through as the rows. It must support being enumerated
            // twice, once for counting and once for filling.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_INVENTORY_COUNT, strVoucherNo, colGoods,
                (oSheet, n) => ExcelTranslateClass.TranslateInventoryCount(oSheet, n, strWarehouse, strDeadline, strVoucherNo, strDesc), dic);
        }

        public static bool ExportInventoryReportDetail(object oOwner, IEnumerable colIO, string strGoodsCode, string strGoodsName, string strModel, string strSpec,
            string strConversionRateNote, string strWarehouseName, string strDateFrom, string strDateTo, string strTotalQty, bool blnEnabledDoubleUnits,
            bool blnShowCost, bool blnEnabledBatchNo)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "goods_code", strGoodsCode },
                { "goods_name", strGoodsName },
                { "model", strModel },
                { "spec", strSpec },
                { "conversion_rate", strConversionRateNote },
                { "current_warehouse", strWarehouseName },
                { "voucher_date_range", strRange },
                { "total_qty", strTotalQty },
            };
            // The proposed name joins the goods code and the current time string with an
            // underscore.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_INVENTORY_DETAILS, strGoodsCode + "_" + gFun.GetCurTimeStr(false), colIO,
                (oSheet, n) => ExcelTranslateClass.TranslateInventoryReportDetail(oSheet, strGoodsCode, strGoodsName, n, strModel, strSpec, strWarehouseName, strRange, strConversionRateNote), dic);
        }

        public static bool ExportInvoiceList(object oOwner, DataSet oDS, CurrencyClass oCurrency, string strDateFrom, string strDateTo, string strTotalActualQty,
            string strTotalSalesQty, string strTotalReturnQty, string strTotalTax, string strTotalShipping, string strTotalOtherFees, string strTotalAdjustment,
            string strTotalAmountAfterDisc, string strTotalPaid, bool blnHasMultiCurrency, IEnumerable lstSummaryByCurrency)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            // summary_by_currency is filled only when more than one currency is present; otherwise
            // the token is replaced with an empty string.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_actual_qty", strTotalActualQty },
                { "total_sales_qty", strTotalSalesQty },
                { "total_return_qty", strTotalReturnQty },
                { "total_tax", strTotalTax },
                { "total_shipping", strTotalShipping },
                { "total_other_fees", strTotalOtherFees },
                { "total_adjustment", strTotalAdjustment },
                { "total_amount_dis", strTotalAmountAfterDisc },
                { "total_paid", strTotalPaid },
                { "summary_by_currency", blnHasMultiCurrency ? SummaryText(lstSummaryByCurrency) : "" },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_INVOICE_LIST, "invoice_list_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateInvoiceList(oSheet, strRange, n), dic, oCurrency);
        }

        /// <summary>
        /// The translator takes the primary currency code from gVar at the moment of export, not
        /// from a parameter.
        /// </summary>
        public static bool ExportJournals(object oOwner, IEnumerable colItems, string strDateFrom, string strDateTo, string strTotalIncome, string strTotalExpense,
            string strTotalBalance)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_income", strTotalIncome },
                { "total_expense", strTotalExpense },
                { "total_balance", strTotalBalance },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_RUNNING_ACCOUNT_V2, "journal_account_" + gFun.GetCurTimeStr(false), colItems,
                (oSheet, n) => ExcelTranslateClass.TranslateJournalAccount(oSheet, strRange, n, gVar.PrimaryCurrency.CurrencyCode), dic);
        }

        public static bool ExportPOList(object oOwner, DataSet oDS, CurrencyClass oCurrency, string strDateFrom, string strDateTo, string strTotalQty,
            string strTotalRecQty, string strTotalUnRecQty, string strTotalAmount, string strTotalDeposit, string strTotalTax, bool blnHasMultiCurrency,
            IEnumerable lstSummaryByCurrency)
        {
            // Same pattern as the invoice list: the per-currency summary appears only when
            // blnHasMultiCurrency is true.
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_qty", strTotalQty },
                { "total_rec_qty", strTotalRecQty },
                { "total_unrec_qty", strTotalUnRecQty },
                { "total_amount", strTotalAmount },
                { "total_deposit", strTotalDeposit },
                { "total_tax", strTotalTax },
                { "summary_by_currency", blnHasMultiCurrency ? SummaryText(lstSummaryByCurrency) : "" },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_PO_LIST, "po_list_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslatePoList(oSheet, strRange, n), dic, oCurrency);
        }

        public static bool ExportPurchaseDetails(DataSet oDS, string strDateFrom, string strDateTo, string strTotalQty, string strCurrencyCode,
            string strCurrencySymbol, string strTotalAmount, string strTotalTax, bool blnShowAmount, IEnumerable lstSummaryByCurrency)
        {
            // With blnShowAmount false, only the total amount and total tax tokens are blanked;
            // the data rows are passed unchanged. The per-currency summary is always written here,
            // whatever the number of currencies.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", DateRange(strDateFrom, strDateTo) },
                { "total_qty", strTotalQty },
                { "currency_code", strCurrencyCode },
                { "currency_symbol", strCurrencySymbol },
                { "total_amount", blnShowAmount ? strTotalAmount : "" },
                { "total_tax", blnShowAmount ? strTotalTax : "" },
                { "summary_by_currency", SummaryText(lstSummaryByCurrency) },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_PURCHASE_DETAILS, "purchase_details_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslatePurchaseDetails(oSheet, n), dic);
        }

        /// <summary>
        /// Unlike the lists above, the quotation list always writes the per-currency summary, with
        /// no multi-currency flag.
        /// </summary>
        public static bool ExportQtnList(object oOwner, DataSet oDS, CurrencyClass oCurrency, string strDateFrom, string strDateTo, string strTotalQty,
            string strTotalAmount, IEnumerable lstSummaryByCurrency)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_qty", strTotalQty },
                { "total_amount", strTotalAmount },
                { "summary_by_currency", SummaryText(lstSummaryByCurrency) },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_QTN_LIST, "qtn_list_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateQtnList(oSheet, strRange, n), dic, oCurrency);
        }

        /// <summary>
        /// The receipt list writes the per-currency summary only when blnHasMultiCurrency is true.
        /// </summary>
        public static bool ExportRiList(object oOwner, DataSet oDS, CurrencyClass oCurrency, string strDateFrom, string strDateTo, string strTotalQty,
            string strTotalPurchaseQty, string strTotalReturnQty, string strTotalTax, string strTotalAmount, bool blnHasMultiCurrency, IEnumerable lstSummaryByCurrency)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_qty", strTotalQty },
                { "total_purchase_qty", strTotalPurchaseQty },
                { "total_return_qty", strTotalReturnQty },
                { "total_tax", strTotalTax },
                { "total_amount", strTotalAmount },
                { "summary_by_currency", blnHasMultiCurrency ? SummaryText(lstSummaryByCurrency) : "" },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_PURCHASE_RECEIPT_LIST, "purchase_receipt_list_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateRiList(oSheet, strRange, n), dic, oCurrency);
        }

        /// <summary>intIsShowPrice 1 shows the price and amount columns, 0 leaves them empty.</summary>
        public static bool ExportSOFollowUp(DataSet oDS, string strTotalOrderQty, string strTotalShippedQty, string strTotalUnshippedQty, int intIsShowPrice)
        {
            // The totals dictionary is built first. When prices are hidden, it gains the two blank
            // price entries below.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "total_order_qty", strTotalOrderQty },
                { "total_shipped_qty", strTotalShippedQty },
                { "total_unshipped_qty", strTotalUnshippedQty },
            };
            // Any value other than 1 hides prices, so 0 and 2 behave alike.
            if (intIsShowPrice != 1)
            {
                // Blanking unit_price and amount in the sheet dictionary also empties those tokens
                // wherever they appear outside the data rows.
                dic["unit_price"] = "";
                dic["amount"] = "";
            }
            IEnumerable rows = TableRows(oDS);
            if (intIsShowPrice != 1)
            {
                // The rows are copied into a list eagerly. Each entry is a two-element array: the
                // same dictionary, holding the blank price values and the totals, followed by the
                // original row.
                List<object> lstRows = new List<object>();
                foreach (object oRow in rows)
                    lstRows.Add(new object[] { dic, oRow });
                rows = lstRows;
            }
            // rows is either the table's own rows or the wrapped list built above. Either one can
            // be counted and then filled.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_SALES_ORDER_FOLLOW_UP, "so_follow_up_" + gFun.GetCurTimeStr(false), rows,
                (oSheet, n) => ExcelTranslateClass.TranslateSalesOrderFollowUp(oSheet, n), dic);
        }

        public static bool ExportSalesDetail(DataSet oDS, string strStartDate, string strEndDate, string strTotalQty, string strCurrencyCode,
            string strCurrencySymbol, string strAmountTitle, string strTotalAmount, string strTotalTax, bool blnShowAmount, IEnumerable lstSummaryByCurrency)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", DateRange(strStartDate, strEndDate) },
                { "total_qty", strTotalQty },
                { "currency_code", strCurrencyCode },
                { "currency_symbol", strCurrencySymbol },
                { "amount_title", strAmountTitle },
                { "total_amount", blnShowAmount ? strTotalAmount : "" },
                { "total_tax", blnShowAmount ? strTotalTax : "" },
                { "summary_by_currency", SummaryText(lstSummaryByCurrency) },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_SALES_DETAILS, "sales_details_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateSalesDetails(oSheet, n), dic);
        }

        public static bool ExportSalesPerformance(IEnumerable colItems, string strDateFrom, string strDateTo, string strTotalAmount)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_amount", strTotalAmount },
            };
            // The data starts at the row holding [employee_name]. This translator is not given the
            // row count.
            return ExportToTemplate("[employee_name]", gConst.PRINT_TEMPLATE_SALES_PERFORMANCE, "sales_performance_" + gFun.GetCurTimeStr(false), colItems,
                (oSheet, n) => ExcelTranslateClass.TranslateSalesBySalesperson(oSheet, strRange, gVar.PrimaryCurrency.CurrencyCode), dic);
        }

        public static bool ExportSalesVolume(object oOwner, DataSet oDS, string strDateFrom, string strDateTo, string strCurrencyCode, string strTotalQty,
            string strTotalAmount, string strCustomer, string strWarehouse)
        {
            // The customer and warehouse strings fill tokens and are also passed to the
            // translator, so both show the same filter text.
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "currency_code", strCurrencyCode },
                { "total_qty", strTotalQty },
                { "total_amount", strTotalAmount },
                { "customer_name", strCustomer },
                { "current_warehouse", strWarehouse },
            };
            // Rows come from the first table of the set. The remaining tables, if any, are not
            // exported.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_SALES_VOLUME, "sales_volume_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateSalesQty(oSheet, n, strRange, strWarehouse, strCustomer), dic);
        }

        /// <summary>
        /// The sales order list always writes the per-currency summary, like the quotation list.
        /// </summary>
        public static bool ExportSoList(object oOwner, DataSet oDS, CurrencyClass oCurrency, string strDateFrom, string strDateTo, string strTotalQty,
            string strTotalShippedQty, string strTotalUnshippedQty, string strTotalAmount, string strTotalDeposit, IEnumerable lstSummaryByCurrency)
        {
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "total_qty", strTotalQty },
                { "total_shipped_qty", strTotalShippedQty },
                { "total_unshipped_qty", strTotalUnshippedQty },
                { "total_amount", strTotalAmount },
                { "total_deposit", strTotalDeposit },
                { "summary_by_currency", SummaryText(lstSummaryByCurrency) },
            };
            return ExportToTemplate(gConst.PRINT_TEMPLATE_SO_LIST, "so_list_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateSoList(oSheet, strRange, n), dic, oCurrency);
        }

        public static bool ExportStockInOutSummaryReport(object oOwner, DataSet oDS, string strDateFrom, string strDateTo, string strWarehouseName,
            string strTotalBeginingQty, string strTotalPIQty, string strTotalPRQty, string strTotalSBQty, string strTotalSRQty, string strTotalISIQty,
            string strTotalISOQty, string strTotalTransInQty, string strTotalTransOutQty, string strTotalCountQty, string strTotalBalanceQty,
            string strTotalBeginingCost, string strTotalPICost, string strTotalPRCost, string strTotalSBCost, string strTotalSRCost, string strTotalISICost,
            string strTotalISOCost, string strTotalTransInCost, string strTotalTransOutCost, string strTotalCountCost, string strTotalBalanceCost)
        {
            // The quantity and cost totals are paired per movement type, so each *_qty token has a
            // matching *_cost token in the template.
            string strRange = DateRange(strDateFrom, strDateTo);
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date_range", strRange },
                { "current_warehouse", strWarehouseName },
                { "total_begining_qty", strTotalBeginingQty }, { "total_begining_cost", strTotalBeginingCost },
                { "total_pi_qty", strTotalPIQty }, { "total_pi_cost", strTotalPICost },
                { "total_pr_qty", strTotalPRQty }, { "total_pr_cost", strTotalPRCost },
                { "total_sb_qty", strTotalSBQty }, { "total_sb_cost", strTotalSBCost },
                { "total_sr_qty", strTotalSRQty }, { "total_sr_cost", strTotalSRCost },
                { "total_isi_qty", strTotalISIQty }, { "total_isi_cost", strTotalISICost },
                { "total_iso_qty", strTotalISOQty }, { "total_iso_cost", strTotalISOCost },
                { "total_trans_in_qty", strTotalTransInQty }, { "total_trans_in_cost", strTotalTransInCost },
                { "total_trans_out_qty", strTotalTransOutQty }, { "total_trans_out_cost", strTotalTransOutCost },
                { "total_count_qty", strTotalCountQty }, { "total_count_cost", strTotalCountCost },
                { "total_balance_qty", strTotalBalanceQty }, { "total_balance_cost", strTotalBalanceCost },
            };
            // The translator takes the primary currency code from gVar at export time, along with
            // the warehouse and the range.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_STOCK_IN_OUT_SUMMARY, "stock_in_out_summary_" + gFun.GetCurTimeStr(false), TableRows(oDS),
                (oSheet, n) => ExcelTranslateClass.TranslateStockInOut(oSheet, n, strRange, strWarehouseName, gVar.PrimaryCurrency.CurrencyCode), dic);
        }
            /// <summary>
        /// Exports the stock list of the inventory report (inventory_report.xlsx) with its totals;
        /// blnShowCost false leaves the cost columns and total empty.
        /// </summary>
        public static bool ExportInventoryReport(object oOwner, DataSet oDS, string strDate, string strWarehouseName, string strTotalQty,
            string strTotalQtyBeingPurchased, bool blnShowCost, string strTotalCost)
        {
            // With blnShowCost false, the sheet-level total_cost token is blanked.
            Dictionary<string, string> dic = new Dictionary<string, string>
            {
                { "voucher_date", strDate },
                { "current_warehouse", strWarehouseName },
                { "total_qty", strTotalQty },
                { "total_qty_being_purchased", strTotalQtyBeingPurchased },
                { "total_cost", blnShowCost ? strTotalCost : "" },
            };
            IEnumerable rows = TableRows(oDS);
            // Hiding costs wraps every row as an array whose first element is a separate
            // dictionary holding only blank unit_cost and cost_amount. The second element is the
            // original row, so the cost columns come out empty per row.
            if (!blnShowCost)
            {
                Dictionary<string, string> dicNoCost = new Dictionary<string, string> { { "unit_cost", "" }, { "cost_amount", "" } };
                List<object> lstRows = new List<object>();
                foreach (object oRow in rows)
                    lstRows.Add(new object[] { dicNoCost, oRow });
                rows = lstRows;
            }
            // The proposed file name is a language text followed by the report date, with no time
            // string. Exporting the same date twice proposes the same name.
            return ExportToTemplate(gConst.PRINT_TEMPLATE_INVENTORY_REPORT, gFun.ReadTextFromLanguage("20617") + strDate, rows,
                (oSheet, n) => ExcelTranslateClass.TranslateInventoryReport(oSheet, n, strWarehouseName, strDate, gVar.PrimaryCurrency.CurrencyCode), dic);
        }
    }
}
