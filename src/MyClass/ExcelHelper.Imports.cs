using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using MySql.Data.MySqlClient;
using Excel = Microsoft.Office.Interop.Excel;

namespace seltalor.MyClass
{
    /// <summary>
    /// The imports: goods, customers, customer-specific prices and stock counts, read from the
    /// sheets made from the import templates (their header rows are described with each reader).
    /// </summary>
    partial class ExcelHelper
    {
        /// <summary>Text of a cell, trimmed; null when the cell is empty.</summary>
        private static string CellText(Excel.Worksheet oSheet, int intRow, string strColumn)
        {
            object oValue = oSheet.Cells[intRow, strColumn].Value2;
            if (oValue == null)
                return null;
            string strValue = oValue.ToString().Trim();
            return strValue.Length > 0 ? strValue : null;
        }

        private static string CellText(Excel.Worksheet oSheet, int intRow, int intColumn)
        {
            return CellText(oSheet, intRow, NumberToExcelColLetter(intColumn));
        }

        /// <summary>Opens the file and gives its first sheet.</summary>
        private static Excel.Worksheet OpenFirstSheet(string strFilePath, out Excel.Application oXL, out Excel.Workbook oWB)
        {
            oXL = new Excel.Application();
            oXL.Application.DisplayAlerts = false;
            oWB = oXL.Workbooks.Open(strFilePath);
            return (Excel.Worksheet)oWB.Worksheets.get_Item(1);
        }

        /// <summary>The valid warehouses of the owner, in the order of their columns in the goods sheets.</summary>
        public static void LoadWarehouseToCol(ref ObservableCollection<WarehouseClass> colWarehouse)
        {
            try
            {
                DataTable dt = QueryTable("select warehouse_id, warehouse_name from warehouse where is_valid=1 and owner_id=@owner_id order by warehouse_id",
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                foreach (DataRow dr in dt.Rows)
                {
                    WarehouseClass oWarehouse = new WarehouseClass();
                    oWarehouse.WarehouseID = dr["warehouse_id"].ToString();
                    oWarehouse.WarehouseName = dr["warehouse_name"].ToString();
                    colWarehouse.Add(oWarehouse);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The file name proposed for a downloaded import template: the template's name without
        /// its extension (the caller adds the time and ".xlsx").
        /// </summary>
        public static string GetSaveNameForImportTemplate(int intTemplateImportTypeID)
        {
            string strName = GetImportTemplateName(intTemplateImportTypeID);
            if (strName == null)
                return null;
            return Path.GetFileNameWithoutExtension(strName);
        }

        /// <summary>
        /// Reads the goods sheet made from the goods import template: captions on row
        /// ROW_NO_TITLE_GOODS_IMPORT (4), one goods per row below it in the COLUMN_*_GOODS_IMPORT
        /// columns (rows without code and name are skipped); from column
        /// COLUMN_START_NO_INITIAL_DATA_GOODS_IMPORT on, a quantity and a cost column per
        /// warehouse (LoadWarehouseToCol order). Null when the file cannot be read.
        /// </summary>
        public static ObservableCollection<GoodsExcel> ImportGoodsFromExcel(string strFilePath)
        {
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            ObservableCollection<GoodsExcel> colGoods = null;
            try
            {
                ObservableCollection<WarehouseClass> colWarehouse = new ObservableCollection<WarehouseClass>();
                LoadWarehouseToCol(ref colWarehouse);
                oSheet = OpenFirstSheet(strFilePath, out oXL, out oWB);
                colGoods = new ObservableCollection<GoodsExcel>();
                int intSpecTypeID1 = GetSpecTypeIDOfColumn(oSheet, COLUMN_MULTI_SPEC1_GOODS_IMPORT);
                int intSpecTypeID2 = GetSpecTypeIDOfColumn(oSheet, COLUMN_MULTI_SPEC2_GOODS_IMPORT);
                int intSpecTypeID3 = GetSpecTypeIDOfColumn(oSheet, COLUMN_MULTI_SPEC3_GOODS_IMPORT);
                int intLastRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
                for (int intRow = ROW_NO_TITLE_GOODS_IMPORT + 1; intRow <= intLastRow; intRow++)
                {
                    if (gVar.gblnNeedToCancelImportGoods)
                        break;
                    GoodsExcel oGoods = new GoodsExcel();
                    oGoods.GoodsCode = CellText(oSheet, intRow, COLUMN_GOODS_CODE_GOODS_IMPORT);
                    oGoods.GoodsName = CellText(oSheet, intRow, COLUMN_GOODS_NAME_GOODS_IMPORT);
                    if (oGoods.GoodsCode == null && oGoods.GoodsName == null)
                        continue;
                    oGoods.Barcode = CellText(oSheet, intRow, COLUMN_BARCODE_GOODS_IMPORT);
                    oGoods.CategoryName = CellText(oSheet, intRow, COLUMN_CATEGORY_GOODS_IMPORT);
                    string strBrand = CellText(oSheet, intRow, COLUMN_BRAND_NAME_GOODS_IMPORT);
                    oGoods.BrandID = strBrand == null ? null : GoodsClass.GetBrandID(strBrand);
                    oGoods.Model = CellText(oSheet, intRow, COLUMN_MODEL_GOODS_IMPORT);
                    oGoods.Spec = CellText(oSheet, intRow, COLUMN_SPEC_GOODS_IMPORT);
                    oGoods.SpecName1 = CellText(oSheet, intRow, COLUMN_MULTI_SPEC1_GOODS_IMPORT);
                    oGoods.SpecName2 = CellText(oSheet, intRow, COLUMN_MULTI_SPEC2_GOODS_IMPORT);
                    oGoods.SpecName3 = CellText(oSheet, intRow, COLUMN_MULTI_SPEC3_GOODS_IMPORT);
                    oGoods.SpecTypeID1 = intSpecTypeID1;
                    oGoods.SpecTypeID2 = intSpecTypeID2;
                    oGoods.SpecTypeID3 = intSpecTypeID3;
                    oGoods.IsMultiSpec = (oGoods.SpecName1 != null || oGoods.SpecName2 != null || oGoods.SpecName3 != null) ? "1" : "0";
                    oGoods.SmallUnitName = CellText(oSheet, intRow, COLUMN_SMALL_UNIT_GOODS_IMPORT);
                    oGoods.BigUnitName = CellText(oSheet, intRow, COLUMN_BIG_UNIT_GOODS_IMPORT);
                    oGoods.ConversionRate = CellText(oSheet, intRow, COLUMN_CONVERSION_RATE_GOODS_IMPORT);
                    oGoods.EnabledDoubleUnits = (oGoods.BigUnitName != null && oGoods.ConversionRate != null) ? "1" : "0";
                    oGoods.PurchasingPrice = CellText(oSheet, intRow, COLUMN_PURCHASING_PRICE_GOODS_IMPORT);
                    oGoods.RetailPrice = CellText(oSheet, intRow, COLUMN_RETAIL_PRICE_GOODS_IMPORT);
                    oGoods.WholesalePrice = CellText(oSheet, intRow, COLUMN_WHOLESALE_PRICE_GOODS_IMPORT);
                    oGoods.PurchasingPriceOfBigUnit = CellText(oSheet, intRow, COLUMN_PURCHASING_PRICE_BIG_UNIT_GOODS_IMPORT);
                    oGoods.RetailPriceOfBigUnit = CellText(oSheet, intRow, COLUMN_RETAIL_PRICE_BIG_UNIT_GOODS_IMPORT);
                    oGoods.WholesalePriceOfBigUnit = CellText(oSheet, intRow, COLUMN_WHOLESALE_PRICE_BIG_UNIT_GOODS_IMPORT);
                    oGoods.ProductionPlace = CellText(oSheet, intRow, COLUMN_PRODUCTION_PLACE_GOODS_IMPORT);
                    oGoods.Grade = CellText(oSheet, intRow, COLUMN_GRADE_GOODS_IMPORT);
                    oGoods.Remark = CellText(oSheet, intRow, COLUMN_REMARK_GOODS_IMPORT);
                    oGoods.UDF1 = CellText(oSheet, intRow, COLUMN_UDF1_GOODS_IMPORT);
                    oGoods.UDF2 = CellText(oSheet, intRow, COLUMN_UDF2_GOODS_IMPORT);
                    oGoods.UDF3 = CellText(oSheet, intRow, COLUMN_UDF3_GOODS_IMPORT);
                    oGoods.UDF4 = CellText(oSheet, intRow, COLUMN_UDF4_GOODS_IMPORT);
                    oGoods.UDF5 = CellText(oSheet, intRow, COLUMN_UDF5_GOODS_IMPORT);

                    oGoods.InitialData = new ObservableCollection<GoodsInitialExcel>();
                    int intColumn = COLUMN_START_NO_INITIAL_DATA_GOODS_IMPORT;
                    foreach (WarehouseClass oWarehouse in colWarehouse)
                    {
                        string strQty = CellText(oSheet, intRow, intColumn);
                        if (strQty != null)
                        {
                            GoodsInitialExcel oInitial = new GoodsInitialExcel();
                            oInitial.WarehouseID = oWarehouse.WarehouseID;
                            oInitial.InitialQTY = strQty;
                            oInitial.InitialCost = CellText(oSheet, intRow, intColumn + 1) ?? "0";
                            oGoods.InitialData.Add(oInitial);
                        }
                        intColumn += 2;
                    }
                    colGoods.Add(oGoods);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                colGoods = null;
            }
            finally
            {
                KillExcel(oXL, oWB, oSheet);
            }
            return colGoods;
        }

        /// <summary>
        /// The spec type named by the caption the template download writes over a multi-spec
        /// column ("*" + spec type name); 0 when the caption names none.
        /// </summary>
        private static int GetSpecTypeIDOfColumn(Excel.Worksheet oSheet, string strColumn)
        {
            string strName = CellText(oSheet, ROW_NO_TITLE_GOODS_IMPORT, strColumn);
            DataRow dr = strName == null ? null : FirstRow(QueryTable("select spec_type_id from goods_spec_type where spec_type_name=@name and owner_id=@owner_id",
                new MySqlParameter("@name", strName.TrimStart('*')), new MySqlParameter("@owner_id", gVar.gstrOwnerID)));
            return dr == null ? 0 : Convert.ToInt32(dr["spec_type_id"]);
        }

        /// <summary>
        /// Reads the stock count sheet made from import_inventory_adjustment.xlsx: captions on
        /// row 4, from row 5 the goods code in column B and the counted quantity in column I.
        /// Rows without a goods code are skipped. Null when the file cannot be read.
        /// </summary>
        public static ObservableCollection<InventoryAdjustmentExcel> ImportInventoryAdjustmentFromExcel(string strFileName)
        {
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            ObservableCollection<InventoryAdjustmentExcel> colGoods = null;
            try
            {
                oSheet = OpenFirstSheet(strFileName, out oXL, out oWB);
                colGoods = new ObservableCollection<InventoryAdjustmentExcel>();
                int intLastRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
                for (int intRow = 5; intRow <= intLastRow; intRow++)
                {
                    if (gVar.gblnNeedToCancelImportInventoryAdjustment)
                        break;
                    string strGoodsCode = CellText(oSheet, intRow, "B");
                    if (strGoodsCode == null)
                        continue;
                    InventoryAdjustmentExcel oGoods = new InventoryAdjustmentExcel();
                    oGoods.GoodsCode = strGoodsCode;
                    oGoods.ActualQty = CellText(oSheet, intRow, "I") ?? "0";
                    colGoods.Add(oGoods);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                colGoods = null;
            }
            finally
            {
                KillExcel(oXL, oWB, oSheet);
            }
            return colGoods;
        }

        /// <summary>
        /// Adds the customers of the customer import sheet (captions on row 8 as
        /// TranslateImportCustomer writes them, one customer per row below): A name, B code,
        /// E category, F exchange rate to the primary currency, H address, I price level,
        /// J description, and the contact L, email M, mobile N, tel O
        /// (also stored as the default contact). Rows without code or name are skipped, as is a
        /// code or name already used. Stops when the import is cancelled. False when the file
        /// cannot be read.
        /// </summary>
        public static bool ImportCustomer(string strFilePath)
        {
            return ImportCustomerSupplier(strFilePath, true);
        }

        /// <summary>
        /// Adds the suppliers of the supplier import sheet (captions on row 8 as
        /// TranslateImportSupplier writes them): A code, B name, D category, E exchange rate,
        /// G address, H description, contact J, email K, mobile L, tel M.
        /// </summary>
        public static bool ImportSupplier(string strFilePath)
        {
            return ImportCustomerSupplier(strFilePath, false);
        }

        private static bool ImportCustomerSupplier(string strFilePath, bool blnIsCustomer)
        {
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            int intAdded = 0;
            int intType = blnIsCustomer ? gConst.TYPE_CUSTOMER : gConst.TYPE_SUPPLIER;
            // Columns of category, exchange rate, address, description, contact, email, mobile, tel.
            string[] arrColumns = blnIsCustomer ? new[] { "E", "F", "H", "J", "L", "M", "N", "O" } : new[] { "D", "E", "G", "H", "J", "K", "L", "M" };
            try
            {
                oSheet = OpenFirstSheet(strFilePath, out oXL, out oWB);
                int intLastRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
                for (int intRow = 9; intRow <= intLastRow; intRow++)
                {
                    if (blnIsCustomer ? gVar.gblnNeedToCancelImportCustomer : gVar.gblnNeedToCancelImportSupplier)
                        break;
                    string strCode = CellText(oSheet, intRow, blnIsCustomer ? "B" : "A");
                    string strName = CellText(oSheet, intRow, blnIsCustomer ? "A" : "B");
                    if (strCode == null || strName == null)
                        continue;
                    if (FirstRow(QueryTable("select row_id from customer_supplier where owner_id=@owner_id and type=@type and (cs_code=@code or cs_name=@name)",
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID), new MySqlParameter("@type", intType),
                        new MySqlParameter("@code", strCode), new MySqlParameter("@name", strName))) != null)
                        continue;

                    decimal decExRate;
                    if (!decimal.TryParse(CellText(oSheet, intRow, arrColumns[1]), out decExRate)) decExRate = 1;
                    string strCategory = CellText(oSheet, intRow, arrColumns[0]);
                    DataRow drCategory = strCategory == null ? null : FirstRow(QueryTable("select category_id from " + (blnIsCustomer ? "customer_category" : "supplier_category") +
                        " where category_name=@name and owner_id=@owner_id", new MySqlParameter("@name", strCategory), new MySqlParameter("@owner_id", gVar.gstrOwnerID)));

                    MySqlCommand cmd = new MySqlCommand("insert into customer_supplier(owner_id,cs_code,cs_name,status_id,type," + (blnIsCustomer ? "category_id" : "supplier_category_id") +
                        ",description,initial_ex_rate,currency_id,created_by,initial_due,price_level_id,price_level_for_not_set) " +
                        "values(@owner_id,@code,@name,1,@type,@category_id,@desc,@ex_rate,@currency_id,@created_by,0,@price_level_id,@price_level_for_not_set)", MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@code", strCode);
                    cmd.Parameters.AddWithValue("@name", strName);
                    cmd.Parameters.AddWithValue("@type", intType);
                    cmd.Parameters.AddWithValue("@category_id", drCategory == null ? (object)(-1) : drCategory["category_id"]);
                    cmd.Parameters.AddWithValue("@desc", CellText(oSheet, intRow, arrColumns[3]) ?? "");
                    cmd.Parameters.AddWithValue("@ex_rate", decExRate);
                    cmd.Parameters.AddWithValue("@currency_id", gVar.PrimaryCurrency.CurrencyID);
                    cmd.Parameters.AddWithValue("@created_by", gVar.gUser.UserID);
                    // The customer's price level named in column I; retail (1), the setup window's
                    // default, when the cell is empty or names no level.
                    cmd.Parameters.AddWithValue("@price_level_id", blnIsCustomer ? (CSClass.GetPriceLevelID(CellText(oSheet, intRow, "I")) ?? gConst.PRICE_LEVEL_RETAIL.ToString()) : "0");
                    // Goods without a customer price fall back to wholesale (2), the setup window's default.
                    cmd.Parameters.AddWithValue("@price_level_for_not_set", blnIsCustomer ? gConst.PRICE_LEVEL_WHOLESALE : 0);
                    cmd.ExecuteNonQuery();
                    long lngCSID = cmd.LastInsertedId;

                    MySqlCommand cmdAddr = new MySqlCommand("insert into customer_supplier_addr(owner_id,customer_supplier_id,contact,mobile,tel,address,email,is_default) " +
                        "values(@owner_id,@cs_id,@contact,@mobile,@tel,@address,@email,1)", MysqlClass.Connection);
                    cmdAddr.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmdAddr.Parameters.AddWithValue("@cs_id", lngCSID);
                    cmdAddr.Parameters.AddWithValue("@address", CellText(oSheet, intRow, arrColumns[2]) ?? "");
                    cmdAddr.Parameters.AddWithValue("@contact", CellText(oSheet, intRow, arrColumns[4]) ?? "");
                    cmdAddr.Parameters.AddWithValue("@email", CellText(oSheet, intRow, arrColumns[5]) ?? "");
                    cmdAddr.Parameters.AddWithValue("@mobile", CellText(oSheet, intRow, arrColumns[6]) ?? "");
                    cmdAddr.Parameters.AddWithValue("@tel", CellText(oSheet, intRow, arrColumns[7]) ?? "");
                    cmdAddr.ExecuteNonQuery();
                    if (blnIsCustomer)
                    {
                        // A customer's contacts are read from customer_supplier_contact (setup window,
                        // contact search, document contact combos); an empty one is not stored.
                        cmdAddr.CommandText = "insert into customer_supplier_contact(owner_id,customer_supplier_id,contact,mobile,tel,email,is_default) " +
                            "select @owner_id,@cs_id,@contact,@mobile,@tel,@email,1 from dual where concat(@contact,@mobile,@tel,@email)<>''";
                        cmdAddr.ExecuteNonQuery();
                    }
                    intAdded++;
                }
                MessageBox.Show(gFun.ReadTextFromLanguage("11843") + intAdded.ToString());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                KillExcel(oXL, oWB, oSheet);
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Stores the customer-specific prices of the import sheet (captions on row 3, one price
        /// per row from row 4): A customer code, B goods code, C unit name, D price. The price is
        /// the big-unit price when C names the goods' big unit, else the small-unit price; an
        /// existing price of the customer for the goods is updated. Rows whose customer or goods
        /// is not found are skipped. False when nothing could be read.
        /// </summary>
        public static bool ImportPP(string strFilePath)
        {
            Excel.Application oXL = null;
            Excel.Workbook oWB = null;
            Excel.Worksheet oSheet = null;
            int intSaved = 0;
            try
            {
                oSheet = OpenFirstSheet(strFilePath, out oXL, out oWB);
                int intLastRow = oSheet.UsedRange.Row + oSheet.UsedRange.Rows.Count - 1;
                for (int intRow = 4; intRow <= intLastRow; intRow++)
                {
                    string strCustomerCode = CellText(oSheet, intRow, "A");
                    string strGoodsCode = CellText(oSheet, intRow, "B");
                    string strUnit = CellText(oSheet, intRow, "C");
                    decimal decPrice;
                    if (strCustomerCode == null || strGoodsCode == null || !decimal.TryParse(CellText(oSheet, intRow, "D"), out decPrice))
                        continue;
                    DataRow drCustomer = FirstRow(QueryTable("select row_id from customer_supplier where cs_code=@code and type=@type and owner_id=@owner_id",
                        new MySqlParameter("@code", strCustomerCode), new MySqlParameter("@type", gConst.TYPE_CUSTOMER),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID)));
                    DataRow drGoods = FirstRow(QueryTable("select goods.goods_id, goods.small_unit_id, goods.big_unit_id, unit_b.unit_name as big_unit_name " +
                        "from goods left join unit as unit_b on unit_b.unit_id=goods.big_unit_id where goods.goods_code=@code and goods.owner_id=@owner_id",
                        new MySqlParameter("@code", strGoodsCode), new MySqlParameter("@owner_id", gVar.gstrOwnerID)));
                    if (drCustomer == null || drGoods == null)
                        continue;
                    bool blnBigUnit = strUnit != null && strUnit == drGoods["big_unit_name"].ToString();

                    DataRow drExisting = FirstRow(QueryTable("select row_id from customer_exclusive_price where customer_id=@customer_id and goods_id=@goods_id and owner_id=@owner_id",
                        new MySqlParameter("@customer_id", drCustomer["row_id"]), new MySqlParameter("@goods_id", drGoods["goods_id"]),
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID)));
                    MySqlCommand cmd;
                    if (drExisting == null)
                    {
                        cmd = new MySqlCommand("insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,big_unit_id," +
                            (blnBigUnit ? "exclusive_price_big_unit" : "exclusive_price_small_unit") + ",created_by) " +
                            "values(@owner_id,@customer_id,@goods_id,@small_unit_id,@big_unit_id,@price,@user_id)", MysqlClass.Connection);
                    }
                    else
                    {
                        cmd = new MySqlCommand("update customer_exclusive_price set " + (blnBigUnit ? "exclusive_price_big_unit" : "exclusive_price_small_unit") +
                            "=@price, small_unit_id=@small_unit_id, big_unit_id=@big_unit_id, modified_by=@user_id, modified_datetime=now() where row_id=@row_id", MysqlClass.Connection);
                        cmd.Parameters.AddWithValue("@row_id", drExisting["row_id"]);
                    }
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@customer_id", drCustomer["row_id"]);
                    cmd.Parameters.AddWithValue("@goods_id", drGoods["goods_id"]);
                    cmd.Parameters.AddWithValue("@small_unit_id", drGoods["small_unit_id"]);
                    cmd.Parameters.AddWithValue("@big_unit_id", drGoods["big_unit_id"]);
                    cmd.Parameters.AddWithValue("@price", decPrice);
                    cmd.Parameters.AddWithValue("@user_id", gVar.gUser.UserID);
                    cmd.ExecuteNonQuery();
                    intSaved++;
                }
                MessageBox.Show(gFun.ReadTextFromLanguage("11843") + intSaved.ToString());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            finally
            {
                KillExcel(oXL, oWB, oSheet);
                MysqlClass.CloseCnn();
            }
        }
    }
}
