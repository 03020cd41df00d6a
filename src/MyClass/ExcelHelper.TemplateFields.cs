using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using MySql.Data.MySqlClient;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    /// <summary>
    /// The shared steps of printing and exporting through a template: the local copy of a
    /// template, the data rows expanded from the row holding a start field, the [field] tokens
    /// replaced from the rows, objects and database rows handed in, and the print, preview or
    /// export at the end.
    /// </summary>
    partial class ExcelHelper
    {
        // Other names a template token is known by in the rows and objects handed in, e.g. [brand]
        // is the brand_name column and the BrandName property.
        private static readonly Dictionary<string, string[]> mdicFieldAlias = new Dictionary<string, string[]>
        {
            { "brand", new[] { "brand_name" } },
            { "unit", new[] { "unit_name", "small_unit_name" } },
            { "big_unit", new[] { "big_unit_name" } },
            { "category", new[] { "category_name" } },
            { "warehouse", new[] { "warehouse_name" } },
            { "goods_location", new[] { "location" } },
            { "qty", new[] { "qty_abs", "quantity" } },
            { "unit_price", new[] { "price", "price_after_discount" } },
            { "amount_dis", new[] { "amount_after_discount" } },
            { "conversion_rate", new[] { "unit_conversion_rate_detail", "unit_conversion_rate" } },
            { "voucher_no", new[] { "doc_no" } },
            { "voucher_date", new[] { "doc_date" } },
            { "customer_name", new[] { "cs_name" } },
            { "supplier_name", new[] { "cs_name" } },
            { "customer_code", new[] { "cs_code" } },
            { "supplier_code", new[] { "cs_code" } },
            { "total_amount", new[] { "amount" } },
            { "desc", new[] { "description" } },
            { "brief", new[] { "description", "desc" } },
            { "due_initial", new[] { "openning_balance", "beginning_balance" } },
            { "due_end", new[] { "closing_balance" } },
            { "voucher_type", new[] { "voucher_type_name" } },
            { "related_unit", new[] { "cs_name" } },
            { "account", new[] { "account_name" } },
            { "salesman", new[] { "sales_name", "fullname" } },
            { "cs_name", new[] { "customer_name", "supplier_name" } },
            { "created_by", new[] { "prepared_by_name", "prepare_person", "created_by_name" } },
            { "modified_by", new[] { "modified_by_name", "modify_person" } },
            { "status", new[] { "status_name" } },
            { "description", new[] { "desc" } },
        };

        private static readonly Regex mregField = new Regex(@"\[([A-Za-z0-9_]+)\]");

        /// <summary>
        /// The template file in Local\&lt;language folder&gt;, copied there from
        /// Resources\Template\&lt;language folder&gt; when it is missing. Null (with message 30104)
        /// when the program ships no such template.
        /// </summary>
        private static string GetLocalTemplateFile(string strTemplateName)
        {
            CheckAndCreateLocalFolder();
            string strLocal = AppDomain.CurrentDomain.BaseDirectory + "Local\\" + GetPrintTemplateFolderName() + "\\" + strTemplateName;
            if (!File.Exists(strLocal))
            {
                string strSource = AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\" + strTemplateName;
                if (!File.Exists(strSource))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + strTemplateName);
                    return null;
                }
                File.Copy(strSource, strLocal, true);
            }
            return strLocal;
        }

        /// <summary>
        /// A fresh copy of the template for one print (Local\&lt;language folder&gt;\Temp), so the
        /// template itself is never changed. Null when the template is missing.
        /// </summary>
        private static string GetNewTempalteFile(string strTemplateName)
        {
            string strLocal = GetLocalTemplateFile(strTemplateName);
            if (strLocal == null)
                return null;
            string strTempFolder = AppDomain.CurrentDomain.BaseDirectory + "Local\\" + GetPrintTemplateFolderName() + "\\Temp\\";
            if (!Directory.Exists(strTempFolder))
                Directory.CreateDirectory(strTempFolder);
            string strNewFile = strTempFolder + Path.GetFileNameWithoutExtension(strTemplateName) + gFun.GetCurTimeStr(true, true) + ".xlsx";
            File.Copy(strLocal, strNewFile, true);
            return strNewFile;
        }

        /// <summary>
        /// Asks where to save an export (the dialog proposes strFileName + ".xlsx") and copies the
        /// template there. Null when the user cancels or the template is missing.
        /// </summary>
        private static string CopyTemplateForExport(string strTemplateName, string strFileName)
        {
            string strSaveAs = SaveAsExcel(strFileName + ".xlsx", null);
            if (strSaveAs == null)
                return null;
            string strLocal = GetLocalTemplateFile(strTemplateName);
            if (strLocal == null)
                return null;
            File.Copy(strLocal, strSaveAs, true);
            return strSaveAs;
        }

        /// <summary>
        /// The first row, from the top, holding strField in one of its cells up to iRow/iColumn
        /// (the last used row and column). Data rows are expanded from there. When no cell holds
        /// it, the row after the last used one.
        /// </summary>
        public static int GetStartRowNoOfDataGrid(Excel.Worksheet oSheet, int iRow, int iColumn, string strField)
        {
            int i, j;
            try
            {
                for (i = 1; i <= iRow; i++)
                {
                    for (j = 1; j <= iColumn; j++)
                    {
                        object oValue = oSheet.Cells[i, j].Value2;
                        if (oValue != null && oValue.ToString().Contains(strField))
                        {
                            return i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return iRow + 1;
        }

        /// <summary>Fits the height of the row to its contents.</summary>
        public static void SetAutoRowHeight(Excel.Worksheet oSheet, int intRow)
        {
            try
            {
                object oMissing = System.Reflection.Missing.Value;
                oSheet.Rows[intRow, oMissing].AutoFit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>Makes the first cell of row intRow the active cell, so the file opens there.</summary>
        public static void SelectFirstCell(Excel.Worksheet oSheet, int intRow)
        {
            try
            {
                oSheet.Cells[intRow, 1].Select();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the workbook without saving and ends the Excel instance. Any of the three may be
        /// null.
        /// </summary>
        public static void KillExcel(Excel.Application xlApp, Excel.Workbook xlWorkbook, Excel.Worksheet xlWorksheet)
        {
            try
            {
                if (xlWorkbook != null)
                {
                    xlWorkbook.Close(false, Type.Missing, Type.Missing);
                }
                if (xlApp != null)
                {
                    xlApp.Quit();
                    KillProcess(xlApp);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The printer an older version stored for the document, under the "active_printer"
        /// section with the document's short name as key (as PrintReceipt still reads "sb"). A
        /// name found there is stored under the message ID, the key used now. Returns
        /// strPrinterName unchanged when there is none.
        /// </summary>
        public static string FixOldVersionPrinterName(int intMsgID, string strPrinterName)
        {
            string strOldKey = null;
            try
            {
                switch (intMsgID)
                {
                    case gConst.MSG_ID_SB:
                    case gConst.MSG_ID_SR:
                        strOldKey = "sb";
                        break;
                    default:
                        return strPrinterName;
                }
                string strOldName = gVar.giniLocal.ReadString(gConst.INI_FIELD_ACTIVE_PRINTER, strOldKey, "");
                if (strOldName.Length > 0)
                {
                    gVar.giniLocal.WriteString(gConst.INI_FIELD_ACTIVE_PRINTER, intMsgID.ToString(), strOldName);
                    strPrinterName = strOldName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strPrinterName;
        }

        /// <summary>
        /// Fills the data rows: each item gets a copy of the template row holding strStartField,
        /// inserted above it, whose [field] tokens are replaced from the item (a DataRow or an
        /// object), then the template row is deleted. Returns the number of rows written.
        /// oPara, the print parameters of a document (none for an export): rows are fitted to
        /// their contents only when it says so; with a fixed number of rows per page, blank rows
        /// fill the last page when asked, and a page break follows every that many rows.
        /// </summary>
        private static int FillDataRows(Excel.Worksheet oSheet, string strStartField, IEnumerable items, PrintParaClass oPara = null)
        {
            object oMissing = System.Reflection.Missing.Value;
            int iRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
            int iColumn = oSheet.UsedRange.Column + oSheet.UsedRange.Columns.Count - 1;
            int irow_temp = GetStartRowNoOfDataGrid(oSheet, iRow, iColumn, strStartField);
            if (irow_temp > iRow)
                return 0;

            int intStartRow = irow_temp;
            int intSN = 0;
            if (items != null)
            {
                foreach (object oItem in items)
                {
                    Excel.Range range = oSheet.Range["A" + irow_temp.ToString()].EntireRow;
                    range.Insert(Excel.XlInsertShiftDirection.xlShiftDown, range.Copy(Type.Missing));
                    intSN++;
                    ReplaceFieldsInRow(oSheet, irow_temp, iColumn, intSN, oItem);
                    if (oPara == null || oPara.IsAutoFitRowHeight == 1)
                        SetAutoRowHeight(oSheet, irow_temp);
                    irow_temp++;
                }
            }
            int intRowsPerPage = (oPara != null && oPara.AllowFixRows == 1 && oPara.IsFixRows == 1) ? oPara.NumberOfRowsOrginal : 0;
            int intRows = intSN;
            while (intRowsPerPage > 0 && oPara.IsInsertBlankRows == 1 && intRows % intRowsPerPage != 0)
            {
                Excel.Range range = oSheet.Range["A" + irow_temp.ToString()].EntireRow;
                range.Insert(Excel.XlInsertShiftDirection.xlShiftDown, range.Copy(Type.Missing));
                ReplaceFieldsInRow(oSheet, irow_temp, iColumn, 0, null);
                irow_temp++;
                intRows++;
            }
            for (int i = intRowsPerPage; intRowsPerPage > 0 && i < intRows; i += intRowsPerPage)
                oSheet.Rows[intStartRow + i, oMissing].PageBreak = (int)Excel.XlPageBreak.xlPageBreakManual;
            if (intSN > 0)
            {
                oSheet.Rows[irow_temp, oMissing].Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
            }
            else
            {
                // No rows: the template row stays, with its tokens blanked.
                ReplaceFieldsInRow(oSheet, irow_temp, iColumn, 0, null);
            }
            return intSN;
        }

        private static void ReplaceFieldsInRow(Excel.Worksheet oSheet, int intRow, int iColumn, int intSN, object oItem)
        {
            for (int j = 1; j <= iColumn; j++)
            {
                object oValue = oSheet.Cells[intRow, j].Value2;
                if (oValue == null)
                    continue;
                string strText = oValue.ToString();
                if (strText.IndexOf('[') < 0)
                    continue;
                oSheet.Cells[intRow, j].Value2 = ReplaceFields(strText, intSN, new object[] { oItem });
            }
        }

        /// <summary>
        /// Replaces the [field] tokens of every used cell of the sheet from the sources, the first
        /// source holding a field winning. Tokens no source holds are blanked.
        /// </summary>
        private static void ReplaceFieldsInSheet(Excel.Worksheet oSheet, params object[] sources)
        {
            int iRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
            int iColumn = oSheet.UsedRange.Column + oSheet.UsedRange.Columns.Count - 1;
            for (int i = oSheet.UsedRange.Row; i <= iRow; i++)
            {
                for (int j = 1; j <= iColumn; j++)
                {
                    object oValue = oSheet.Cells[i, j].Value2;
                    if (oValue == null)
                        continue;
                    string strText = oValue.ToString();
                    if (strText.IndexOf('[') < 0)
                        continue;
                    oSheet.Cells[i, j].Value2 = ReplaceFields(strText, 0, sources);
                }
            }
        }

        private static string ReplaceFields(string strText, int intSN, object[] sources)
        {
            return mregField.Replace(strText, match =>
            {
                string strField = match.Groups[1].Value.ToLower();
                if (strField == "sn" && intSN > 0)
                    return intSN.ToString();
                foreach (object oSource in sources)
                {
                    string strValue = GetFieldValue(oSource, strField);
                    if (strValue != null)
                        return strValue;
                }
                return "";
            });
        }

        /// <summary>
        /// The value of a field in a DataRow (column name), a dictionary (key) or an object
        /// (property named like the field without underscores, e.g. goods_name - GoodsName), also
        /// under the field's other names. Null when the source does not hold it or holds no value
        /// (null, DBNull), so that the next source can answer.
        /// </summary>
        private static string GetFieldValue(object oSource, string strField)
        {
            if (oSource == null)
                return null;
            if (oSource is object[])
            {
                foreach (object oPart in (object[])oSource)
                {
                    string strValue = GetFieldValue(oPart, strField);
                    if (strValue != null)
                        return strValue;
                }
                return null;
            }
            List<string> lstNames = new List<string> { strField };
            if (mdicFieldAlias.ContainsKey(strField))
                lstNames.AddRange(mdicFieldAlias[strField]);
            foreach (string strName in lstNames)
            {
                if (oSource is DataRowView)
                    oSource = ((DataRowView)oSource).Row;
                if (oSource is DataRow)
                {
                    // A list's query gives its formatted value as <column>_new, which is preferred.
                    DataRow dr = (DataRow)oSource;
                    if (dr.Table.Columns.Contains(strName + "_new") && dr[strName + "_new"] != DBNull.Value)
                        return FormatFieldValue(strName, dr[strName + "_new"]);
                    if (dr.Table.Columns.Contains(strName) && dr[strName] != DBNull.Value)
                        return FormatFieldValue(strName, dr[strName]);
                }
                else if (oSource is IDictionary<string, string>)
                {
                    IDictionary<string, string> dic = (IDictionary<string, string>)oSource;
                    if (dic.ContainsKey(strName) && dic[strName] != null)
                        return dic[strName];
                }
                else
                {
                    string strProperty = strName.Replace("_", "");
                    foreach (PropertyInfo oProperty in oSource.GetType().GetProperties())
                    {
                        if (string.Equals(oProperty.Name, strProperty, StringComparison.OrdinalIgnoreCase) && oProperty.GetIndexParameters().Length == 0
                            && oProperty.GetValue(oSource, null) != null)
                            return FormatFieldValue(strName, oProperty.GetValue(oSource, null));
                    }
                }
            }
            return null;
        }

        private static string FormatFieldValue(string strName, object oValue)
        {
            if (oValue == null || oValue == DBNull.Value)
                return "";
            if (oValue is DateTime)
            {
                DateTime dt = (DateTime)oValue;
                return dt.TimeOfDay == TimeSpan.Zero ? gFun.FormatDate(dt) : gFun.FormatDateTime(dt);
            }
            if (oValue is decimal || oValue is double || oValue is float)
            {
                decimal dValue = Convert.ToDecimal(oValue);
                int intDP = gVar.SysPara.AmountDP;
                if (strName.Contains("qty"))
                    intDP = gVar.SysPara.QtyDP;
                else if (strName.Contains("price"))
                    intDP = gVar.SysPara.PriceDP;
                return Math.Round(dValue, intDP).ToString();
            }
            return oValue.ToString();
        }

        /// <summary>
        /// The print parameters saved for the document (Settings, print parameters), loaded when
        /// not yet loaded. Null when the document has none.
        /// </summary>
        private static PrintParaClass GetPrintPara(int intMsgID)
        {
            if (gVar.gcolPrintParas.Count <= 0)
                sysFun.LoadSysParaPrint();
            foreach (PrintParaClass oPara in gVar.gcolPrintParas)
            {
                if (oPara.MsgID == intMsgID)
                    return oPara;
            }
            return null;
        }

        /// <summary>A table read with the given parameters on the shared connection.</summary>
        private static DataTable QueryTable(string strSQL, params MySqlParameter[] paras)
        {
            MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
            cmd.Parameters.AddRange(paras);
            DataTable dt = new DataTable();
            using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
            {
                da.Fill(dt);
            }
            return dt;
        }

        private static DataRow FirstRow(DataTable dt)
        {
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>The owner's details under the company tokens ([company_name], [company_tel] ...).</summary>
        private static DataRow GetCompanyInfo()
        {
            return FirstRow(QueryTable("select owner_name as company_name, address as company_address, mobile as company_mobile, tel as company_tel, " +
                "fax as company_fax, email as company_email, contact as company_contact, bank_account as company_bank_account " +
                "from owner where owner_id=@owner_id", new MySqlParameter("@owner_id", gVar.gstrOwnerID)));
        }

        /// <summary>
        /// Saves the filled copy, then 1: prints it on the printer set for the document
        /// (Excel's default printer when none is set) and closes Excel; 2: shows Excel's print
        /// preview; 3: leaves the saved file open in Excel.
        /// </summary>
        private static void FinishPrint(Excel.Application objApp, Excel.Workbook objWorkBook, int intMsgID, int intPrintType)
        {
            object missingValue = Type.Missing;
            objWorkBook.Save();
            switch (intPrintType)
            {
                case gConst.PRINT_TYPE_PRINT:
                    string strPrinter = gVar.giniLocal.ReadString(gConst.INI_FIELD_ACTIVE_PRINTER, intMsgID.ToString(), "");
                    if (strPrinter.Length <= 0)
                        strPrinter = FixOldVersionPrinterName(intMsgID, strPrinter);
                    if (strPrinter.Length > 0)
                        objWorkBook.PrintOut(missingValue, missingValue, missingValue, missingValue, strPrinter, missingValue, missingValue, missingValue);
                    else
                        objWorkBook.PrintOut(missingValue, missingValue, missingValue, missingValue, missingValue, missingValue, missingValue, missingValue);
                    KillExcel(objApp, objWorkBook, null);
                    break;
                case gConst.PRINT_TYPE_PREVIEW:
                    objApp.Visible = true;
                    objApp.Dialogs[Excel.XlBuiltInDialog.xlDialogPrintPreview].Show();
                    break;
                default:
                    objApp.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// The working file for a print (a fresh copy of the template) or an export (a copy at the
        /// place the user picks, proposing strFileName). Null when cancelled or missing.
        /// </summary>
        private static string GetPrintFile(string strTemplateName, int intPrintType, string strFileName)
        {
            if (intPrintType == gConst.PRINT_TYPE_EXPORT)
                return CopyTemplateForExport(strTemplateName, strFileName);
            return GetNewTempalteFile(strTemplateName);
        }
    }
}
