/*
 * Builds a goods export workbook with NPOI from a fixed template and fills it with the rows of a
 * goods DataSet. ExportGoods asks for a save path and copies the template there. It then loads the
 * copy into memory, rewrites the headings in the current language and hides rows and columns
 * according to the system settings in gVar.SysPara. Next it adds one three-column block per
 * warehouse and writes one sheet row per data row. Last it writes the workbook back over the copy
 * and opens the file. The private helpers each catch their own exceptions and show a message box,
 * so a failed cell write or query is reported but the export carries on. Progress goes to the
 * calling control in steps of 2, 5, 10, then up to 95 across the rows, then 100.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Static helpers only; no instance state is kept, and every method works on the sheet or row
    /// passed in plus the global settings.
    /// </summary>
    public class NPOIClass
    {
        /// <summary>
        /// Returns true only when the workbook was written to disk. Null from the save dialog
        /// returns false before any file is touched. Column letters used here must match the
        /// template layout, the header rows set by TranslateImportItems and the data columns filled
        /// in the row loop.
        /// </summary>
        public static bool ExportGoods(GoodsFolder.Goods oUC, DataSet oDataSet)
        {

            IWorkbook workbook = null;
            ISheet sheet = null;
            bool blnExported = false;
            bool enable = false;
            bool blnDoubleUnits;
            double progress;
            int intInitRowNum;
            int i;
            int intTrackInventory;
            string strCustomPriceTypeName = "";
            string colCustomPrice = "";
            string colCustomPriceLU = "";
            string colInitInfo = "";
            string strTrackInventory;
            string strFilePath = null;

            try
            {
                // 获取保存路径
                strFilePath = sysFun.SaveAsExcel(gFun.ReadTextFromLanguage("10654") + gFun.GetCurTimeStr(true) + ".xlsx");
                // A null path means the user cancelled the save dialog, so nothing is copied or
                // created.
                if (strFilePath == null)
                {
                    return false;
                }

                // 获取模板
                File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"Resources\Template\" + ExcelHelper.GetPrintTemplateFolderName(false, gConst.MSG_ID_GOODS_EXPORT) + @"\import_items.xlsx", strFilePath, true);

                // The whole workbook is read into memory here and the read stream is disposed at
                // once. The same path is reopened later with FileMode.Create for writing, which
                // needs this handle to be gone.
                using (var fs = new FileStream(strFilePath, FileMode.Open, FileAccess.Read))
                {
                    workbook = new XSSFWorkbook(fs);
                    sheet = workbook.GetSheetAt(0);
                }

                // 开始填充Excel
                intInitRowNum = 9;
                // intInitRowNum 9 is a zero-based row index, so goods data starts on sheet row 10,
                // just under the heading row 9 that the header helpers address by 1-based number.
                int intRows = oDataSet.Tables[0].Rows.Count;

                #region 转换标题（国际化）
                // The row count is passed so the export title can show how many goods were
                // exported.
                TranslateImportItems(sheet, false, intRows);
                
                oUC.ShowProgressBar(2);
                #endregion

                #region 隐藏行

                // Row numbers here are 1-based and inclusive, so sheet rows 2 to 7 are hidden.
                SetRowsRangeHidden(sheet, 2, 7);
                oUC.ShowProgressBar(5);

                #endregion

                #region 隐藏列

                // Optional goods attributes get their columns hidden when the matching feature is
                // switched off; the row loop then also skips writing those cells.
                SetColumnHidden(sheet, "B", !gVar.SysPara.EnabledBarcode);
                SetColumnHidden(sheet, "D", !gVar.SysPara.EnabledBrand);
                SetColumnHidden(sheet, "F", !gVar.SysPara.EnabledModel);
                SetColumnHidden(sheet, "G", !gVar.SysPara.EnabledSpec);
                SetColumnsRangeHidden(sheet, "H", "J", true);

                // With double units off, the large-unit name, conversion rate, large-unit purchase
                // price and the whole large-unit price block Z to AG stay hidden.
                blnDoubleUnits = gVar.SysPara.EnabledDoubleUnits;
                SetColumnHidden(sheet, "L", !blnDoubleUnits);
                SetColumnHidden(sheet, "M", !blnDoubleUnits);
                SetColumnHidden(sheet, "P", !blnDoubleUnits);
                SetColumnsRangeHidden(sheet, "Z", "AG", !blnDoubleUnits);

                // Each custom price slot has a single-unit column in T..X and a large-unit column
                // in AB..AF. When a slot is enabled its configured name replaces the heading in
                // row 9. Its large-unit column shows only when double units are also on.
                if (gVar.SysPara.EnabledCustomPriceType)
                {
                    for (int j = 0; j <= 5; j++)
                    {
                        switch (j)
                        {
                            case 1:
                                enable = gVar.SysPara.EnabledCustomPriceType1;
                                colCustomPrice = "T";
                                colCustomPriceLU = "AB";
                                strCustomPriceTypeName = gVar.SysPara.CustomPriceTypeName1;
                                break;
                            case 2:
                                enable = gVar.SysPara.EnabledCustomPriceType2;
                                colCustomPrice = "U";
                                colCustomPriceLU = "AC";
                                strCustomPriceTypeName = gVar.SysPara.CustomPriceTypeName2;
                                break;
                            case 3:
                                enable = gVar.SysPara.EnabledCustomPriceType3;
                                colCustomPrice = "V";
                                colCustomPriceLU = "AD";
                                strCustomPriceTypeName = gVar.SysPara.CustomPriceTypeName3;
                                break;
                            case 4:
                                enable = gVar.SysPara.EnabledCustomPriceType4;
                                colCustomPrice = "W";
                                colCustomPriceLU = "AE";
                                strCustomPriceTypeName = gVar.SysPara.CustomPriceTypeName4;
                                break;
                            case 5:
                                enable = gVar.SysPara.EnabledCustomPriceType5;
                                colCustomPrice = "X";
                                colCustomPriceLU = "AF";
                                strCustomPriceTypeName = gVar.SysPara.CustomPriceTypeName5;
                                break;
                        }

                        // enable and the column names are shared method-level variables, so each
                        // switch case sets all of them before this test reads them.
                        if (enable)
                        {
                            SetCellValueByRowNoColName(sheet, 9, colCustomPrice, strCustomPriceTypeName);

                            if (blnDoubleUnits)
                            {
                                SetCellValueByRowNoColName(sheet, 9, colCustomPriceLU, strCustomPriceTypeName);
                            }
                        }

                        // Visibility is set whether or not the slot is enabled, so a column left
                        // visible by the template is hidden when its slot is off.
                        SetColumnHidden(sheet, colCustomPrice, !enable);
                        SetColumnHidden(sheet, colCustomPriceLU, !enable || !blnDoubleUnits);
                    }
                }
                else
                {
                    // With custom price types switched off entirely, both the single-unit and
                    // large-unit custom price blocks are hidden.
                    SetColumnsRangeHidden(sheet, "T", "X", true);
                    SetColumnsRangeHidden(sheet, "AB", "AF", true);
                }

                // All five user-defined field columns are hidden first and then shown one by one
                // below. A field switched off individually therefore stays hidden even when the
                // feature as a whole is on.
                SetColumnsRangeHidden(sheet, "AJ", "AN", true);

                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        SetColumnHidden(sheet, "AJ", false);
                        SetCellValueByRowNoColName(sheet, 9, "AJ", gVar.SysPara.GoodsUDFName1);
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        SetColumnHidden(sheet, "AK", false);
                        SetCellValueByRowNoColName(sheet, 9, "AK", gVar.SysPara.GoodsUDFName2);
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        SetColumnHidden(sheet, "AL", false);
                        SetCellValueByRowNoColName(sheet, 9, "AL", gVar.SysPara.GoodsUDFName3);
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        SetColumnHidden(sheet, "AM", false);
                        SetCellValueByRowNoColName(sheet, 9, "AM", gVar.SysPara.GoodsUDFName4);
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        SetColumnHidden(sheet, "AN", false);
                        SetCellValueByRowNoColName(sheet, 9, "AN", gVar.SysPara.GoodsUDFName5);
                    }
                }

                // Batch number and inventory alert columns follow their feature flags; the row
                // loop writes AI only under the same batch flag.
                SetColumnHidden(sheet, "AI", !gVar.SysPara.EnabledBatchNo);
                SetColumnHidden(sheet, "AQ", !gVar.SysPara.EnabledInventoryAlert);

                // Column Y holds the single-unit sales limit price. AG is the large-unit one, so
                // its visibility here depends on double units instead.
                if (!gVar.SysPara.EnabledSalesLimitPrice)
                {
                    SetColumnHidden(sheet, "Y", true);
                    SetColumnHidden(sheet, "AG", !blnDoubleUnits);
                }

                // N and Q hold the purchase currency code and exchange rate, which only matter
                // with multi-currency purchasing.
                if (!gVar.SysPara.EnableMCurrencyPurchase)
                {
                    SetColumnHidden(sheet, "N", true);
                    SetColumnHidden(sheet, "Q", true);
                }
                #endregion

                #region 开始创建期初数据列（NPOI实现最优速度）
                // intInitRowNum - 1 is index 8, the zero-based index of heading row 9. The
                // warehouse blocks are laid out from column AR and overwrite the AR..AT headings
                // set by TranslateImportItems, so this call must come after the translation.
                CreateInitialDataCollumn(sheet, intInitRowNum - 1, blnDoubleUnits);
                #endregion

                #region 为商品期初库存初始化仓库集合
                // The collection drives the per-row warehouse columns.
                // SetInitialDataForGoodsExport walks it in order, three columns per entry from AR,
                // so its order must match the order in which CreateInitialDataCollumn wrote the
                // warehouse headings.
                ObservableCollection<WarehouseClass> colWarehouse = new ObservableCollection<WarehouseClass>();
                ExcelHelper.LoadWarehouseToCol(ref colWarehouse);
                oUC.ShowProgressBar(10);
                #endregion

                #region 填充数据
                // With zero rows this loop never runs, so the progress formula below never divides
                // by zero.
                for (i = 0; i < intRows; i++)
                {
                    DataRow dr = oDataSet.Tables[0].Rows[i];
                    // Template rows past the headings may not exist, so a missing row is created
                    // rather than written through null.
                    IRow row = sheet.GetRow(intInitRowNum + i) ?? sheet.CreateRow(intInitRowNum + i);

                    // The track_inventory flag is read before any cell is written. A value that is
                    // not an integer throws and ends the whole export through the outer catch.
                    intTrackInventory = int.Parse(dr["track_inventory"].ToString());

                    SetCellValueByRow(row, "A", dr["goods_code"].ToString());

                    if (gVar.SysPara.EnabledBarcode)
                    {
                        SetCellValueByRow(row, "B", dr["barcode"].ToString());
                    }

                    SetCellValueByRow(row, "C", dr["category_name"].ToString());

                    if (gVar.SysPara.EnabledBrand)
                    {
                        SetCellValueByRow(row, "D", dr["brand_name"].ToString());
                    }

                    SetCellValueByRow(row, "E", dr["goods_name"].ToString());

                    if (gVar.SysPara.EnabledModel)
                    {
                        SetCellValueByRow(row, "F", dr["model"].ToString());
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        SetCellValueByRow(row, "G", dr["spec"].ToString());
                    }

                    SetCellValueByRow(row, "K", dr["small_unit_name"].ToString());

                    // Purchase currency, purchase price and exchange rate are left blank for users
                    // without cost visibility, even though the columns may be visible.
                    if (gVar.gUser.CanViewCost())
                    {
                        SetCellValueByRow(row, "N", dr["currency_code_purchase"].ToString());
                        SetCellValueByRow(row, "O", dr["purchase_price_new"].ToString());
                        SetCellValueByRow(row, "Q", dr["ex_rate_purchase"].ToString());
                    }

                    SetCellValueByRow(row, "R", dr["retail_price_new"].ToString());
                    SetCellValueByRow(row, "S", dr["wholesale_price_new"].ToString());

                    // Large-unit values are written only for goods that have their own
                    // enabled_double_units flag set to 1. Other goods leave L, M, P, Z, AA and AG
                    // empty even when the system uses double units.
                    if (blnDoubleUnits)
                    {
                        // Example: with double units on system-wide, a row with
                        // enabled_double_units 0 still gets its small-unit data but skips this
                        // whole block.
                        if (int.Parse(dr["enabled_double_units"].ToString()) == 1)
                        {
                            SetCellValueByRow(row, "L", dr["big_unit_name"].ToString());
                            SetCellValueByRow(row, "M", dr["conversion_rate"].ToString());

                            if (gVar.gUser.CanViewCost())
                            {
                                SetCellValueByRow(row, "P", dr["purchase_price_lu"].ToString());
                            }

                            SetCellValueByRow(row, "Z", dr["retail_price_lu"].ToString());
                            SetCellValueByRow(row, "AA", dr["wholesale_price_lu"].ToString());

                            if (gVar.SysPara.EnabledSalesLimitPrice)
                            {
                                SetCellValueByRow(row, "AG", dr["limit_price_lu"].ToString());
                            }
                        }
                    }

                    // The slot number j also builds the DataRow column names. For example, j = 3
                    // reads custom_price3 into V and custom_price3_lu into AD when double units
                    // are on.
                    if (gVar.SysPara.EnabledCustomPriceType)
                    {
                        for (int j = 1; j <= 5; j++)
                        {
                            switch (j)
                            {
                                case 1:
                                    enable = gVar.SysPara.EnabledCustomPriceType1;
                                    colCustomPrice = "T";
                                    colCustomPriceLU = "AB";
                                    break;
                                case 2:
                                    enable = gVar.SysPara.EnabledCustomPriceType2;
                                    colCustomPrice = "U";
                                    colCustomPriceLU = "AC";
                                    break;
                                case 3:
                                    enable = gVar.SysPara.EnabledCustomPriceType3;
                                    colCustomPrice = "V";
                                    colCustomPriceLU = "AD";
                                    break;
                                case 4:
                                    enable = gVar.SysPara.EnabledCustomPriceType4;
                                    colCustomPrice = "W";
                                    colCustomPriceLU = "AE";
                                    break;
                                case 5:
                                    enable = gVar.SysPara.EnabledCustomPriceType5;
                                    colCustomPrice = "X";
                                    colCustomPriceLU = "AF";
                                    break;
                            }

                            if (enable)
                            {
                                // The DataSet must contain custom_priceN columns for every enabled
                                // slot; a missing column throws in the indexer and ends the
                                // export.
                                SetCellValueByRow(row, colCustomPrice, dr[string.Format("custom_price{0}", j)].ToString());

                                if (blnDoubleUnits)
                                {
                                    SetCellValueByRow(row, colCustomPriceLU, dr[string.Format("custom_price{0}_lu", j)].ToString());
                                }
                            }
                        }
                    }

                    // Same slot pattern as the custom prices: j = 2 reads goods_udf2 into column
                    // AK.
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        for (int j = 1; j <= 5; j++)
                        {
                            switch (j)
                            {
                                case 1:
                                    enable = gVar.SysPara.EnabledGoodsUDF1;
                                    colInitInfo = "AJ";
                                    break;
                                case 2:
                                    enable = gVar.SysPara.EnabledGoodsUDF2;
                                    colInitInfo = "AK";
                                    break;
                                case 3:
                                    enable = gVar.SysPara.EnabledGoodsUDF3;
                                    colInitInfo = "AL";
                                    break;
                                case 4:
                                    enable = gVar.SysPara.EnabledGoodsUDF4;
                                    colInitInfo = "AM";
                                    break;
                                case 5:
                                    enable = gVar.SysPara.EnabledGoodsUDF5;
                                    colInitInfo = "AN";
                                    break;
                            }

                            if (enable)
                            {
                                SetCellValueByRow(row, colInitInfo, dr[string.Format("goods_udf{0}", j)].ToString());
                            }
                        }
                    }

                    // strTrackInventory is reused here for the batch flag. The inventory block
                    // below overwrites it before AP is written, so AI and AP cannot leak into each
                    // other.
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        if (int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                        {
                            strTrackInventory = "YES";
                        }
                        else
                        {
                            strTrackInventory = "NO";
                        }

                        SetCellValueByRow(row, "AI", strTrackInventory);
                    }

                    // Only goods that track inventory get a minimum stock value in AQ and
                    // per-warehouse opening data. Untracked goods just get NO in AP.
                    if (intTrackInventory == 1)
                    {
                        strTrackInventory = "YES";

                        // The single AQ minimum stock applies only when inventory alerts are
                        // usable and alerts are not kept per warehouse. In the per-warehouse case
                        // the warehouse blocks carry that column instead.
                        if (sysFun.CanUseInventoryAlert() && !gVar.SysPara.IsSubWarehouseAlert)
                        {
                            if (int.Parse(dr["enabled_inventory_alert"].ToString()) == 1)
                            {
                                SetCellValueByRow(row, "AQ", dr["min_stock_new"].ToString());
                            }
                        }

                        string strInitialCombination = null;

                        // initial_combination is a string packing warehouse id, quantity and unit
                        // cost per warehouse. Empty or absent content skips the warehouse columns
                        // for this row.
                        if (oDataSet.Tables[0].Rows[i]["initial_combination"] != null)
                        {
                            strInitialCombination = dr["initial_combination"].ToString();
                        }

                        // A non-empty combination is split per warehouse into the three-column
                        // blocks that start at column AR.
                        if (strInitialCombination != null && strInitialCombination.Length > 0)
                        {
                            #region 填充库存期初数据（NPOI实现最优速度）
                            SetInitialDataForGoodsExport(row, colWarehouse, strInitialCombination, intTrackInventory);
                            #endregion
                        }
                    }
                    else
                    {
                        strTrackInventory = "NO";
                    }

                    // AP gets YES or NO from track_inventory for every row, tracked or not.
                    SetCellValueByRow(row, "AP", strTrackInventory);

                    // Y and AG are written only when limit prices are enabled, matching the column
                    // hiding done above.
                    if (gVar.SysPara.EnabledSalesLimitPrice)
                    {
                        SetCellValueByRow(row, "Y", dr["limit_price_new"].ToString());

                        if (blnDoubleUnits)
                        {
                            SetCellValueByRow(row, "AG", dr["limit_price_lu"].ToString());
                        }
                    }

                    SetCellValueByRow(row, "AH", dr["remark"].ToString());

                    if (gVar.SysPara.EnabledGoodsDetails)
                    {
                        SetCellValueByRow(row, "AO", dr["item_detail"].ToString());
                    }

                    // Rows map onto the band from 10 to 95 percent. Example: with 4 rows, after
                    // the second row (i = 1) progress is 10 + 2/4 × 100 × 0.85 = 52.5; after the
                    // last row it is 95.
                    progress = 10F + (Convert.ToDouble(i + 1) / Convert.ToDouble(intRows) * 100) * 0.85;
                    oUC.ShowProgressBar(progress);
                }
                #endregion

                #region 保存Excel
                // FileMode.Create truncates the template copy and writes the filled in-memory
                // workbook in its place.
                using (var fs = new FileStream(strFilePath, FileMode.Create, FileAccess.Write))
                {
                    workbook.Write(fs);
                }

                blnExported = true;

                oUC.ShowProgressBar(100);
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, including a failed save, only shows a message. blnExported then
                // stays false, so the file is not opened and false is returned.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closing the workbook in finally releases it on success and on failure alike.
                if (workbook != null)
                {
                    workbook.Close();
                }
            }

            // The exported file is opened only after a successful write.
            if (blnExported && strFilePath != null && strFilePath.Length > 0)
            {
                gFun.OpenFile(strFilePath);
            }

            return blnExported;
        }

        /// <summary>
        /// Writes one row's opening stock into the warehouse blocks. Each warehouse in colWarehouse
        /// owns three adjacent columns: quantity, unit cost, minimum stock. strInitialCombanation
        /// holds '|'-separated segments of the form id,qty,cost. Example: "3,10,2.5|5,4,1" with
        /// warehouses [3, 5] puts 10 and 2.5 in the first block and 4 and 1 in the second, each
        /// formatted with the configured decimal places.
        /// </summary>
        private static void SetInitialDataForGoodsExport(IRow row, ObservableCollection<WarehouseClass> colWarehouse, string strInitialCombanation, int intTrackInventory)
        {
            string strWarehouseID;
            string strWarehouseIDTemp;
            string strSingleWarehouse;
            string strQty = null;
            string strUnitCost = null;
            string strMinStock = null;

            try
            {
                // 43 is column AR counted from zero (A = 0, Z = 25, AA = 26), the column where
                // CreateInitialDataCollumn starts the first warehouse block.
                int intColIndex = 43;

                for (int j = 0; j < colWarehouse.Count; j++)
                {
                    strWarehouseID = colWarehouse[j].WarehouseID;
                    strQty = null;
                    strUnitCost = null;
                    strMinStock = null;

                    // The caller only calls this for tracked goods, so the N/A branch is reached
                    // only if another caller passes a different flag.
                    if (intTrackInventory == 1)
                    {
                        // Segments are scanned up to the warehouse count, looking for the segment
                        // whose first field equals this warehouse's id. A warehouse with no
                        // matching segment leaves quantity and cost null, which writes empty
                        // cells.
                        for (int k = 0; k < colWarehouse.Count; k++)
                        {
                            strSingleWarehouse = gFun.SeparateStr(strInitialCombanation, k, '|');
                            strWarehouseIDTemp = gFun.SeparateStr(strSingleWarehouse, 0, ',');

                            if (strWarehouseID.Equals(strWarehouseIDTemp))
                            {
                                strQty = gFun.SeparateStr(strSingleWarehouse, 1, ',');

                                // A quantity that decimal.Parse cannot read throws, and the catch
                                // below reports it and abandons the remaining warehouses for this
                                // row only.
                                if (strQty != null)
                                {
                                    //库存不显示小数位数会导致精度溢出错误
                                    strQty = gFun.Thousands(decimal.Parse(strQty), gVar.SysPara.QtyDP);
                                }

                                strUnitCost = gFun.SeparateStr(strSingleWarehouse, 2, ',');

                                if (strUnitCost != null)
                                {
                                    strUnitCost = gFun.Thousands(decimal.Parse(strUnitCost), gVar.SysPara.UnitCostDP);
                                }
                                // The first matching segment wins; later segments with the same id
                                // are ignored.
                                break;
                            }
                        }
                    }
                    else
                    {
                        strQty = "N/A";
                    }

                    // The quantity is written for every warehouse, so each block stays aligned
                    // with its heading even when no data matched.
                    SetCellValueByRowColIndex(row, intColIndex, strQty);

                    if (gVar.gUser.CanViewCost())
                    {
                        SetCellValueByRowColIndex(row, intColIndex + 1, strUnitCost);
                    }

                    // The minimum stock column is written for every warehouse as well; nothing in
                    // this method assigns strMinStock a value.
                    SetCellValueByRowColIndex(row, intColIndex + 2, strMinStock);

                    // Move three columns to the next warehouse block, matching the three headings
                    // per warehouse.
                    intColIndex += 3;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides or shows every column from start to end inclusive. The letters are converted to
        /// indexes first, so "T" to "X" covers five columns. A start letter past the end letter
        /// leaves the loop empty and changes nothing.
        /// </summary>
        private static void SetColumnsRangeHidden(ISheet sheet, string strStartColumnName, string strEndColumnName, bool hidden)
        {
            try
            {
                var intStartColumnIndex = gFun.ExcelColumnNameToIndex(strStartColumnName);
                var intEndColumnIndex = gFun.ExcelColumnNameToIndex(strEndColumnName);

                // Inclusive bounds: the end column is hidden too.
                for (int i = intStartColumnIndex; i <= intEndColumnIndex; i++)
                {
                    sheet.SetColumnHidden(i, hidden);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 隐藏列
        private static void SetColumnHidden(ISheet sheet, string strColumnName, bool hidden)
        {
            try
            {
                // A bad column name throws in the conversion or in NPOI, and the catch reports it
                // without stopping the caller.
                var intColumnIndex = gFun.ExcelColumnNameToIndex(strColumnName);
                sheet.SetColumnHidden(intColumnIndex, hidden);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 隐藏行
        private static void SetRowsRangeHidden(ISheet sheet, int intStartRowNo, int intEndRowNo)
        {
            try
            {
                // The 1-based inclusive row numbers are turned into zero-based indexes. Rows the
                // template does not contain are skipped, since there is nothing to hide.
                for (int i = intStartRowNo - 1; i <= intEndRowNo - 1; i++)
                {
                    IRow row = sheet.GetRow(i);

                    if (row != null)
                    {
                        // ZeroHeight hides the row by collapsing its height; the row's content is
                        // kept.
                        row.ZeroHeight = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 通过行号和列号向单元格赋值
        private static void SetCellValueByRowNoColName(ISheet sheet, int intRowNo, string strColumnName, string strValue)
        {
            // intRowNo is 1-based, as seen in the sheet. The row must already exist in the
            // template: a missing row makes GetRow return null, and the resulting exception ends
            // in the message box with the cell left unwritten.
            try
            {
                var intColumnIndex = gFun.ExcelColumnNameToIndex(strColumnName);
                (sheet.GetRow(intRowNo - 1).GetCell(intColumnIndex) ?? sheet.GetRow(intRowNo - 1).CreateCell(intColumnIndex)).SetCellValue(strValue);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes a string into the lettered column of an existing row, creating the cell when
        /// needed. Every value, numbers included, is stored as text.
        /// </summary>
        private static void SetCellValueByRow(IRow row, string strColumnName, string strValue)
        {
            try
            {
                var intColumnIndex = gFun.ExcelColumnNameToIndex(strColumnName);
                (row.GetCell(intColumnIndex) ?? row.CreateCell(intColumnIndex)).SetCellValue(strValue);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same as SetCellValueByRow but with a zero-based column index, used where columns are
        /// counted by offset instead of by letter.
        /// </summary>
        private static void SetCellValueByRowColIndex(IRow row, int intColIndex, string strValue)
        {
            try
            {
                (row.GetCell(intColIndex) ?? row.CreateCell(intColIndex)).SetCellValue(strValue);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 设置单元格字体，对齐方式和颜色等属性
        public static void SetCellStyle(ICell cell, bool blnBold, bool blnHorizontalAlignment = false, bool blnVerticalAlignment = false, bool blnColor = false, short color = 0)
        {
            // A null cell, such as one GetCell could not find, is ignored instead of throwing.
            if (cell == null)
            {
                return;
            }

            // Each call creates a new font and a new cell style in the workbook. These are never
            // shared, so styling many cells this way adds one style per call.
            IWorkbook wb = cell.Sheet.Workbook;
            IFont font = wb.CreateFont();
            // The font is always bold. blnBold only decides whether the font is attached to the
            // style at all, and the color applies only when it is.
            font.IsBold = true;

            if (blnColor)
            {
                font.Color = color;
            }

            ICellStyle style = wb.CreateCellStyle();

            if (blnBold)
            {
                style.SetFont(font);
            }

            if (blnHorizontalAlignment)
            {
                style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            }

            if (blnVerticalAlignment)
            {
                style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            }

            // Assigning the new style replaces any style the cell had, including borders set
            // earlier; SetRegionAndCellBorder is therefore called after the headings are styled.
            cell.CellStyle = style;
        }

        // 区域内单元格的边框样式
        public static void SetRegionAndCellBorder(ISheet sheet, int firstRow, int lastRow, int firstCol, int lastCol, BorderStyle borderStyle = BorderStyle.Thin)
        {
            try
            {
                // Outer borders of the region are set through RegionUtil, and then every cell
                // inside gets all four borders. Missing rows and cells are created so the grid is
                // complete. Row and column bounds are zero-based and inclusive.
                IWorkbook workbook = sheet.Workbook;
                CellRangeAddress region = new CellRangeAddress(firstRow, lastRow, firstCol, lastCol);
                RegionUtil.SetBorderTop(borderStyle, region, sheet);
                RegionUtil.SetBorderBottom(borderStyle, region, sheet);
                RegionUtil.SetBorderLeft(borderStyle, region, sheet);
                RegionUtil.SetBorderRight(borderStyle, region, sheet);

                for (int i = firstRow; i <= lastRow; i++)
                {
                    IRow row = sheet.GetRow(i) ?? sheet.CreateRow(i);

                    for (int j = firstCol; j <= lastCol; j++)
                    {
                        ICell cell = row.GetCell(j) ?? row.CreateCell(j);
                        // The border is added to whatever style the cell already carries, which
                        // keeps the bold and centering set by SetCellStyle. A style is created
                        // only when the cell has none.
                        ICellStyle style = cell.CellStyle ?? workbook.CreateCellStyle();
                        style.BorderTop = borderStyle;
                        style.BorderBottom = borderStyle;
                        style.BorderLeft = borderStyle;
                        style.BorderRight = borderStyle;
                        cell.CellStyle = style;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the template's title, group headings (row 8) and column headings (row 9) with text
        /// from the language table. blnIsImport only changes the title: the import title is a fixed
        /// text, while the export title adds the row count. Settings such as tax-inclusive pricing
        /// and the primary currency code are written into the headings.
        /// </summary>
        private static void TranslateImportItems(ISheet sheet, bool blnIsImport, int intRowCount = 0)
        {
            try
            {
                string strIsSalesTaxInclusive;

                // The same two language texts label both sales and purchase prices as
                // tax-inclusive or not, each from its own system setting.
                if (gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    strIsSalesTaxInclusive = gFun.ReadTextFromLanguage("10571");
                }
                else
                {
                    strIsSalesTaxInclusive = gFun.ReadTextFromLanguage("10572");
                }

                string strIsPurchaseTaxInclusive;

                if (gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    strIsPurchaseTaxInclusive = gFun.ReadTextFromLanguage("10571");
                }
                else
                {
                    strIsPurchaseTaxInclusive = gFun.ReadTextFromLanguage("10572");
                }

                string strTitle;

                // Example of an export title: the export text followed by " (" plus the count
                // label, the number of rows and ")".
                if (blnIsImport)
                {
                    strTitle = gFun.ReadTextFromLanguage("21450");
                }
                else
                {
                    strTitle = gFun.ReadTextFromLanguage("10654") + " (" + gFun.ReadTextFromLanguage("10030") + intRowCount + ")";
                }

                // All later writes address rows by 1-based number, so rows 1 to 3 here are the
                // title and the notes rows at the top of the template.
                SetCellValueByRowNoColName(sheet, 1, "A", strTitle);
                SetCellValueByRowNoColName(sheet, 2, "A", gFun.ReadTextFromLanguage("11523").Replace("[version_no]", "V2.3"));
                SetCellValueByRowNoColName(sheet, 3, "A", gFun.ReadTextFromLanguage("11524"));

                // 词汇表上标注的解释 -/+

                SetCellValueByRowNoColName(sheet, 8, "H", gFun.ReadTextFromLanguage("20804").ToUpper()); // 箱规
                SetCellValueByRowNoColName(sheet, 8, "K", gFun.ReadTextFromLanguage("10016").ToUpper()); // 单位
                SetCellValueByRowNoColName(sheet, 8, "N", gFun.ReadTextFromLanguage("11453").ToUpper() + "(" + strIsPurchaseTaxInclusive + ")"); // 原币采购价
                SetCellValueByRowNoColName(sheet, 8, "R", gFun.ReadTextFromLanguage("11526").ToUpper() + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strIsSalesTaxInclusive + ")"); // 销售价格
                SetCellValueByRowNoColName(sheet, 8, "Z", gFun.ReadTextFromLanguage("11527").ToUpper() + "(" + gFun.ReadTextFromLanguage("11380") + gVar.PrimaryCurrency.CurrencyCode + "," + strIsSalesTaxInclusive + ")"); // 大单位销售价格
                SetCellValueByRowNoColName(sheet, 8, "AJ", gFun.ReadTextFromLanguage("21137").ToUpper()); // 自定义资料
                SetCellValueByRowNoColName(sheet, 8, "AQ", gFun.ReadTextFromLanguage("10911").ToUpper()); // 商品库存预警

                // The "\n" splits a heading into two lines within the cell. The leading asterisk
                // is part of the heading text for the columns it prefixes.
                SetCellValueByRowNoColName(sheet, 9, "A", "*" + gFun.ReadTextFromLanguage("10008") + "\n" + gFun.ReadTextFromLanguage("11528"));
                SetCellValueByRowNoColName(sheet, 9, "B", gFun.ReadTextFromLanguage("10010"));
                SetCellValueByRowNoColName(sheet, 9, "C", gFun.ReadTextFromLanguage("10011"));
                SetCellValueByRowNoColName(sheet, 9, "D", gFun.ReadTextFromLanguage("10012"));
                SetCellValueByRowNoColName(sheet, 9, "E", "*" + gFun.ReadTextFromLanguage("10013"));
                SetCellValueByRowNoColName(sheet, 9, "F", gFun.ReadTextFromLanguage("10014"));
                SetCellValueByRowNoColName(sheet, 9, "G", gFun.ReadTextFromLanguage("10015"));
                SetCellValueByRowNoColName(sheet, 9, "K", "*" + gFun.ReadTextFromLanguage("11529"));
                SetCellValueByRowNoColName(sheet, 9, "L", gFun.ReadTextFromLanguage("11530"));
                SetCellValueByRowNoColName(sheet, 9, "M", gFun.ReadTextFromLanguage("11531"));
                SetCellValueByRowNoColName(sheet, 9, "N", "*" + gFun.ReadTextFromLanguage("10009"));

                // The purchase price heading in O states tax inclusion and, with double units,
                // adds a unit label. The large-unit purchase price in P always carries its own
                // unit label.
                strTitle = gFun.ReadTextFromLanguage("11453") + "\n(" + strIsPurchaseTaxInclusive;
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strTitle += "," + gFun.ReadTextFromLanguage("11482");
                }
                strTitle += ")";
                SetCellValueByRowNoColName(sheet, 9, "O", strTitle);

                strTitle = gFun.ReadTextFromLanguage("11453") + "\n(" + strIsPurchaseTaxInclusive;
                strTitle += "," + gFun.ReadTextFromLanguage("11483");
                strTitle += ")";
                SetCellValueByRowNoColName(sheet, 9, "P", strTitle);

                // The exchange-rate heading gets the primary currency code substituted for the
                // [primary_currency] placeholder in the language text.
                SetCellValueByRowNoColName(sheet, 9, "Q", "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11534").Replace("[primary_currency]", gVar.PrimaryCurrency.CurrencyCode)); // 采购汇率到XX

                // 说明区 Q5
                SetCellValueByRowNoColName(sheet, 5, "Q", "*" + gFun.ReadTextFromLanguage("11349") + "\n" + gFun.ReadTextFromLanguage("11533")); // 采购汇率（外）

                SetCellValueByRowNoColName(sheet, 9, "R", gFun.ReadTextFromLanguage("10017"));
                SetCellValueByRowNoColName(sheet, 9, "R", gFun.ReadTextFromLanguage("10017"));
                SetCellValueByRowNoColName(sheet, 9, "S", gFun.ReadTextFromLanguage("10018"));
                SetCellValueByRowNoColName(sheet, 9, "Y", gFun.ReadTextFromLanguage("11062"));
                SetCellValueByRowNoColName(sheet, 9, "Z", gFun.ReadTextFromLanguage("10017"));
                SetCellValueByRowNoColName(sheet, 9, "AA", gFun.ReadTextFromLanguage("10018"));
                SetCellValueByRowNoColName(sheet, 9, "AG", gFun.ReadTextFromLanguage("11062"));
                SetCellValueByRowNoColName(sheet, 9, "AH", gFun.ReadTextFromLanguage("50011"));
                SetCellValueByRowNoColName(sheet, 9, "AI", gFun.ReadTextFromLanguage("11535"));
                SetCellValueByRowNoColName(sheet, 9, "AO", gFun.ReadTextFromLanguage("11049"));
                SetCellValueByRowNoColName(sheet, 9, "AP", gFun.ReadTextFromLanguage("11579"));
                SetCellValueByRowNoColName(sheet, 9, "AQ", gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("11536"));
                // AR to AT receive generic opening-stock headings here. CreateInitialDataCollumn
                // runs later and writes its first warehouse's headings over these same columns.
                SetCellValueByRowNoColName(sheet, 9, "AR", gFun.ReadTextFromLanguage("10043") + "\n" + gFun.ReadTextFromLanguage("21161"));
                SetCellValueByRowNoColName(sheet, 9, "AS", gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")");
                SetCellValueByRowNoColName(sheet, 9, "AT", gFun.ReadTextFromLanguage("10911") + "\n" + gFun.ReadTextFromLanguage("21161"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 做导出的时候填充数据，导入模板的时候说明的期初数替换掉了
        private static void CreateInitialDataCollumn(ISheet sheet, int intRowIndexOfTitle, bool blnDoubleUnits)
        {
            string strWarehouseName;
            string strTitle;
            // Reads the valid warehouses of the current owner in warehouse_id order and lays out
            // one three-column block per warehouse, starting at column AR. Heading row
            // intRowIndexOfTitle gets quantity, weighted cost and minimum stock titles. The row
            // above gets the warehouse name merged across the block. With two warehouses the
            // blocks are AR..AT and AU..AW, and the border covers both rows across all six
            // columns. The shared MysqlClass.Connection must already be open.
            MySqlDataReader dr = null;

            try
            {
                // 获取仓库名称集合
                MySqlCommand cmd = new MySqlCommand("select warehouse_name from warehouse where is_valid=1 and owner_id=@owner_id order by warehouse_id asc", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                dr = cmd.ExecuteReader();

                int intColIndex;
                // intColIndexTemp keeps the first block's column so the border at the end can span
                // every block added by the loop.
                int intColIndexTemp = intColIndex = gFun.ExcelColumnNameToIndex("AR");
                // The warehouse name row sits directly above the heading row; with heading index 8
                // it is index 7, sheet row 8.
                int intInitialRowNo = intRowIndexOfTitle - 1;

                while (dr.Read())
                {
                    // 设置仓库名称
                    strWarehouseName = dr["warehouse_name"].ToString();
                    // The name row must exist in the template, otherwise GetRow yields null and
                    // the write fails into the helper's message box.
                    SetCellValueByRowColIndex(sheet.GetRow(intInitialRowNo), intColIndex, strWarehouseName);

                    // 设置期初数-数量行
                    strTitle = gFun.ReadTextFromLanguage("10544");

                    if (blnDoubleUnits)
                    {
                        strTitle += "\n" + gFun.ReadTextFromLanguage("21161");
                    }

                    // With double units the quantity heading gets a second line with the unit
                    // label, as in the AR heading set by TranslateImportItems.
                    SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfTitle), intColIndex, strTitle);
                    SetCellStyle(sheet.GetRow(intRowIndexOfTitle).GetCell(intColIndex), true, true, true);

                    intColIndex++;

                    // 加权成本
                    SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfTitle), intColIndex, gFun.ReadTextFromLanguage("21135") + "\n(" + gVar.PrimaryCurrency.CurrencyCode + ")");
                    SetCellStyle(sheet.GetRow(intRowIndexOfTitle).GetCell(intColIndex), true, true, true);

                    intColIndex++;

                    strTitle = gFun.ReadTextFromLanguage("10911");

                    if (blnDoubleUnits)
                    {
                        strTitle += "\n" + gFun.ReadTextFromLanguage("21161");
                    }

                    SetCellValueByRowColIndex(sheet.GetRow(intRowIndexOfTitle), intColIndex, strTitle);
                    SetCellStyle(sheet.GetRow(intRowIndexOfTitle).GetCell(intColIndex), true, true, true);

                    // The minimum stock column of each block is hidden unless inventory alerts are
                    // usable and alerts are kept per warehouse. This is the reverse of the single
                    // AQ column, which is filled only when alerts are not per warehouse.
                    if (!sysFun.CanUseInventoryAlert() || (sysFun.CanUseInventoryAlert() && !gVar.SysPara.IsSubWarehouseAlert))
                    {
                        sheet.SetColumnHidden(intColIndex, true);
                    }

                    // 脷巃（仓库名称）仓名设置在初始化数据行的上一行开始，需要将单元格合并以实现显示上的居中=======
                    MergeCells(sheet, intInitialRowNo, intInitialRowNo, intColIndex - 2, intColIndex);

                    // After the merge, the name cell at the block's first column is styled bold,
                    // centered on both axes and red; the merged region shows that cell's content
                    // and style.
                    SetCellStyle(sheet.GetRow(intInitialRowNo).GetCell(intColIndex - 2), true, true, true, true, IndexedColors.Red.Index);
                    intColIndex++;
                }

                // intColIndex has already moved past the last block, so intColIndex - 1 is the
                // last column written.
                SetRegionAndCellBorder(sheet, intInitialRowNo, intRowIndexOfTitle, intColIndexTemp, intColIndex - 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed in finally, success or not, so the shared connection is
                // free for later commands.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        // 合并单元
        public static void MergeCells(ISheet sheet, int firstRow, int lastRow, int firstCol, int lastCol)
        {
            try
            {
                // Adds a merged region for the given zero-based inclusive bounds unless an
                // identical one already exists. Only exact matches are skipped; a region that
                // merely overlaps an existing one is still added.
                CellRangeAddress region = new CellRangeAddress(firstRow, lastRow, firstCol, lastCol);

                // Scanning existing regions first keeps repeated calls for the same block from
                // adding a second identical merge.
                for (int i = 0; i < sheet.NumMergedRegions; i++)
                {
                    CellRangeAddress r = sheet.GetMergedRegion(i);

                    if (r.FirstRow == region.FirstRow && r.LastRow == region.LastRow && r.FirstColumn == region.FirstColumn && r.LastColumn == region.LastColumn)
                    {
                        return;
                    }
                }

                sheet.AddMergedRegion(region);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// Holds a pair of title strings, one for a unit-price column and one for an amount column.
    /// </summary>
    public class PriceAmountTitleClass
    {
        public string TitleOfUnitPrice { get; set; }
        public string TitleOfAmount { get; set; }
    }
}
