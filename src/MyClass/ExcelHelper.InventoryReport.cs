/*
 * Fills a copy of an Excel inventory template with the rows of a DataSet and leaves the saved
 * workbook open in Excel for the user. The template is copied to a path chosen through
 * SaveAsExcel, opened through COM interop, and its placeholder tokens are replaced in stages:
 * owner details from the MySQL owner table, optional columns shown or hidden by system parameters,
 * one inserted row per data row, then the footer values. Any exception is shown in a message box,
 * and the Excel process is killed unless the export completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class ExcelHelper
    {
        /// <summary>
        /// Table 0 of oDS must carry the columns read below (goods_code, barcode,
        /// inventory_small_unit, unit_conversion_rate and so on). strDate is used both in the
        /// default file name and as the voucher date. Returns true only after the workbook has been
        /// saved and made visible.
        /// </summary>
        public static Boolean ExportInventoryReport(System.Data.DataSet oDS, String strDate, String strCurWarehouseID, String strCurWarehouseName)
        {
            //Create COM Objects. Create a COM object for everything that is referenced
            Microsoft.Office.Interop.Excel.Application oXL = null;
            Microsoft.Office.Interop.Excel.Workbook oWB = null;
            Microsoft.Office.Interop.Excel.Worksheet oSheet = null;

            // Passed wherever an optional COM argument is left to Excel's default.
            object oMissing = System.Reflection.Missing.Value;
            MySql.Data.MySqlClient.MySqlDataReader myReader = null;
            int i, j;
            int iRow;
            int iColumn;

            int irow_temp, iQty_big_temp;
            decimal dQty_small, dConversionRate;
            decimal decInventoryQty;
            Boolean blnRowInserted;

            String strSaveAs;
            // Set only as the last step of the try block; the finally block reads it to decide
            // whether to kill the Excel process.
            bool isExportExcel = false;//表示爲是否已生成excel
            try
            {
                MysqlClass.CloseCnn();
                // The default file name is localized text 20617 followed by the date. A null path
                // returns false before Excel is started, so there is nothing to release.
                strSaveAs = ExcelHelper.SaveAsExcel(gFun.ReadTextFromLanguage("20617") + strDate + ".xlsx", null);
                if (strSaveAs == null)
                    return false;
                // The working template lives under Local\<template folder>. When it is absent it
                // is first copied from Resources\Template, so the existence check lets that copy
                // run without overwrite.
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "Local\\" + GetPrintTemplateFolderName() + "\\inventory_report2.xlsx";
                if (!System.IO.File.Exists(filePath))
                {
                    //本地没有该文件
                    System.IO.File.Copy(AppDomain.CurrentDomain.BaseDirectory + "Resources\\Template\\" + GetPrintTemplateFolderName() + "\\inventory_report2.xlsx", filePath);
                }
                //将Template目录下的模板文件复制到指定目录
                System.IO.File.Copy(filePath, strSaveAs, true);
               

                //create excel
                oXL = new Microsoft.Office.Interop.Excel.Application();

                // The copy at strSaveAs is opened rather than the template itself, so the template
                // file is never modified.
                oWB = oXL.Workbooks.Open(strSaveAs,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing);
                // Excel sheet indexes are 1-based, so this is the first sheet.
                oSheet = oWB.Sheets[1];

                //set header data
                MySql.Data.MySqlClient.MySqlCommand ownerCmd = new MySql.Data.MySqlClient.MySqlCommand("select * from owner where owner_id=@owner_id", MysqlClass.Connection);
                // The owner id is bound as a parameter instead of being concatenated into the SQL.
                ownerCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                myReader = ownerCmd.ExecuteReader();
                // When no owner row exists, the company placeholders stay in the sheet unchanged.
                if (myReader.Read())
                {
                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_COMPANY_NAME, myReader["owner_name"].ToString(), false);
                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_COMPANY_ADDRESS, myReader["address"].ToString(), false);
                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_COMPANY_MOBILE, myReader["mobile"].ToString(), false);
                    RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_COMPANY_TEL, myReader["tel"].ToString(), false);
                }

                // The reader is closed as soon as the header is filled and set to null, so the
                // later checks and the finally block skip it.
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                // UsedRange gives the first used cell and the size of the block; for example, a
                // range starting at row 2 with 10 rows gives a last row of 11. The last column is
                // worked out the same way and bounds the column scan below.
                iRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
                iColumn = oSheet.UsedRange.Column + oSheet.UsedRange.Columns.Count - 1;


                //find bill-details fill row
                int iStartRowNoOfDataGrid = ExcelHelper.GetStartRowNoOfDataGrid(oSheet, iRow, iColumn, ExcelHelper.FIELD_SN);

                // Column C is shown only when barcodes are enabled. Hidden columns are skipped
                // during filling, so their tokens are never replaced.
                if (gVar.SysPara.EnabledBarcode)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("C:C", oMissing).EntireColumn.Hidden = false;

                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("C:C", oMissing).EntireColumn.Hidden = true;
                }


                //启用规格1
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(ExcelHelper.COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, oMissing).EntireColumn.Hidden = false;
                    // Each visible spec column gets its configured caption in the header row
                    // directly above the template row; for example, a template row of 8 puts the
                    // caption in H7.
                    oSheet.Cells[iStartRowNoOfDataGrid - 1, "H"].value = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(ExcelHelper.COLUMN_MULTI_SPEC1_RANGE_GOODS_IMPORT, oMissing).EntireColumn.Hidden = true;
                }

                //启用规格2
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(ExcelHelper.COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, oMissing).EntireColumn.Hidden = false;
                    oSheet.Cells[iStartRowNoOfDataGrid - 1, "I"].value = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(ExcelHelper.COLUMN_MULTI_SPEC2_RANGE_GOODS_IMPORT, oMissing).EntireColumn.Hidden = true;
                }

                //启用规格3
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(ExcelHelper.COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, oMissing).EntireColumn.Hidden = false;
                    oSheet.Cells[iStartRowNoOfDataGrid - 1, "J"].value = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(ExcelHelper.COLUMN_MULTI_SPEC3_RANGE_GOODS_IMPORT, oMissing).EntireColumn.Hidden = true;
                }

                //启用规格4
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("K:K", oMissing).EntireColumn.Hidden = false;
                    oSheet.Cells[iStartRowNoOfDataGrid - 1, "K"].value = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("K:K", oMissing).EntireColumn.Hidden = true;
                }

                //启用规格5
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("L:L", oMissing).EntireColumn.Hidden = false;
                    oSheet.Cells[iStartRowNoOfDataGrid - 1, "L"].value = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("L:L", oMissing).EntireColumn.Hidden = true;
                }

                // Columns O to Q belong to double-unit display and are shown only when double
                // units are enabled.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("O:Q", oMissing).EntireColumn.Hidden = false;
                }
                else
                {
                    ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("O:Q", oMissing).EntireColumn.Hidden = true;
                }


                // irow_temp always points at the row being filled; after each iteration it lands
                // on the template row again.
                irow_temp = iStartRowNoOfDataGrid;
                blnRowInserted = false;
                String strCellText = null;
                for (i = 0; i < oDS.Tables[0].Rows.Count; i++)
                {
                    // The template row is copied and inserted with shift-down, so row irow_temp
                    // now holds a copy of the template tokens and the original template moves one
                    // row lower.
                    Microsoft.Office.Interop.Excel.Range range = ((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range("A" + irow_temp.ToString(), oMissing).EntireRow;                    
                    range.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, range.Copy(Type.Missing));
                    // Records that at least one row was inserted. With an empty table the flag
                    // stays false and the template row is not deleted, so its tokens remain in the
                    // output.
                    if (!blnRowInserted)
                    {
                        blnRowInserted = true;
                    }
                    // Columns are scanned from 1 to the last used column, and each cell's trimmed
                    // text is compared with the known tokens.
                    for (j = 1; j <= iColumn; j++)
                    {
                        string strColName = ExcelHelper.NumberToExcelColLetter(j);
                        // Hidden columns are skipped entirely.
                        if (((Microsoft.Office.Interop.Excel._Worksheet)oSheet).get_Range(strColName + ":" + strColName, oMissing).EntireColumn.Hidden == false)
                        {
                            // An empty cell gives a null Value2, which is treated as no token.
                            if (oSheet.Cells[irow_temp, j].Value2 != null)
                            {
                                strCellText = oSheet.Cells[irow_temp, j].Value2.ToString().Trim();
                            }
                            else
                            {
                                strCellText = null;
                            }
                            if (strCellText != null && strCellText.Length > 0)
                            {
                                // A token must match the whole trimmed cell text. The matched cell
                                // is overwritten, so the token does not survive in filled rows.
                                if (strCellText.Equals(ExcelHelper.FIELD_SN))
                                {
                                    // Serial numbers are 1-based, written as text.
                                    oSheet.Cells[irow_temp, j].Value2 = (i + 1).ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_GOODS_CODE))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["goods_code"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_BARCODE))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["barcode"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_BRAND))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["brand_name"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_GOODS_NAME))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["goods_name"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_MODEL))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["model"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_SPEC))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["spec"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_UDF1))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["udf1"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_UDF2))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["udf2"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_UDF3))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["udf3"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_UDF4))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["udf4"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_UDF5))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["udf5"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_UNIT))
                                {
                                    // The unit and inventory columns use the small unit; the
                                    // big-unit figure is derived further down.
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["small_unit_name"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_INVENTORY))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["inventory_small_unit"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_BIG_UNIT))
                                {
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["big_unit_name"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_CONVERSION_RATE))
                                {
                                    // The displayed rate comes from new_unit_conversion_rate,
                                    // while the big-unit split below uses unit_conversion_rate.
                                    oSheet.Cells[irow_temp, j].Value2 = oDS.Tables[0].Rows[i]["new_unit_conversion_rate"].ToString();
                                }
                                else if (strCellText.Equals(ExcelHelper.FIELD_INVENTORY_OF_BIG_UNIT) && gVar.SysPara.EnabledDoubleUnits == true)
                                {
                                    // int.Parse throws on an empty or non-integer value, and that
                                    // exception ends the export through the catch block.
                                    if (int.Parse(oDS.Tables[0].Rows[i]["enabled_double_units"].ToString()) == 1)
                                    {
                                        //启用双单位
                                        String goodsId = oDS.Tables[0].Rows[i]["goods_id"].ToString();
                                        String strInventory = null;

                                        // The rate is rounded to the configured conversion-rate
                                        // decimal places before it is used as a divisor.
                                        dConversionRate = Math.Round(decimal.Parse(oDS.Tables[0].Rows[i]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                        // A zero rate skips the write, so no division by zero
                                        // happens and the cell keeps its current content.
                                        if (dConversionRate != 0)
                                        {
                                            decInventoryQty = Math.Round(decimal.Parse(oDS.Tables[0].Rows[i]["inventory_small_unit"].ToString()), gVar.SysPara.QtyDP);
                                            // The cast truncates toward zero. For example,
                                            // inventory 25 with rate 12 gives 2 big units, and 25
                                            // % 12 leaves 1 small unit. A negative inventory such
                                            // as -25 gives -2 and a remainder of -1, because
                                            // decimal % takes the sign of the dividend.
                                            iQty_big_temp = (int)(decInventoryQty / dConversionRate);
                                            dQty_small = decInventoryQty % dConversionRate;
                                            if (dQty_small != 0)
                                            {
                                                // The result is the count followed by the unit name,
                                                // such as "2" + big unit + "1" + small unit; an
                                                // exact multiple like 24 gives only "2" + big unit.
                                                strInventory = iQty_big_temp.ToString() + oDS.Tables[0].Rows[i]["big_unit_name"].ToString() + Math.Round(dQty_small, gVar.SysPara.QtyDP).ToString() + oDS.Tables[0].Rows[i]["small_unit_name"].ToString();
                                            }
                                            else
                                            {
                                                strInventory = iQty_big_temp.ToString() + oDS.Tables[0].Rows[i]["big_unit_name"].ToString();
                                            }
                                            oSheet.Cells[irow_temp, j].Value2 = strInventory;
                                        }
                                    }
                                    else
                                    {
                                        // Goods without double units get an empty cell instead of
                                        // the token.
                                        oSheet.Cells[irow_temp, j].Value2 = "";
                                    }
                                }
                            }
                        }
                    }
                    // The row height is adjusted after all cells are written, so it fits the final
                    // content.
                    ExcelHelper.SetAutoRowHeight(oSheet, irow_temp);                    
                    irow_temp++;
                }

                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                //删除最后空行
                if (blnRowInserted)
                {
                    // After the loop irow_temp points at the original template row, pushed down by
                    // the inserts; for example, template row 8 with 3 data rows is filled into
                    // rows 8 to 10 and row 11 is deleted.
                    oSheet.Rows[irow_temp, oMissing].Delete(Microsoft.Office.Interop.Excel.XlDeleteShiftDirection.xlShiftUp);
                }

                // Footer placeholders are replaced only after the loop, and the record total is
                // the DataSet row count.
                ExcelHelper.RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_VOUCHER_DATE, strDate, false);
                ExcelHelper.RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_TOTAL_RECORDS, oDS.Tables[0].Rows.Count.ToString(), false);
                ExcelHelper.RepalceAllStrOnExcel(oSheet, ExcelHelper.FIELD_CURRENT_WAREHOUSE, strCurWarehouseName, false);
                // The workbook is saved before Excel is shown, and the application is not quit, so
                // the user gets the finished file open.
                oWB.Save();
                oXL.Visible = true;
                isExportExcel = true;
            }
            catch (Exception oException)
            {
                // The error is only displayed. isExportExcel stays false, so the caller receives
                // false and the finally block kills Excel.
                MessageBox.Show(oException.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }

                if (oSheet != null)
                {
                    // Only the worksheet's runtime callable wrapper is released here.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(oSheet)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oSheet);
                    oSheet = null;
                }
                // On failure the Excel instance started above is killed so it does not remain
                // running in the background. On success it stays open and visible.
                if (!isExportExcel && oXL != null)
                {
                    ExcelHelper.KillProcess(oXL);
                }
            }

            return isExportExcel;
        }
    }
}
