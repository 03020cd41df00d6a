/*
 * Saves the goods being edited on this control inside one database transaction. btnSave_Click
 * reads and checks the form fields, then either saves a single-spec item through SaveSingleSpec,
 * SavePic and SaveInitialDataSingleSpec, or hands off to SaveMultiSpec. SaveMultiSpec writes one
 * goods row per entry of mlstSpecSource, sharing mstrCurGroupID, and calls
 * SaveInitialDataMultiSpec for each row's per-warehouse opening stock. Every step returns false to
 * stop the chain, and btnSave_Click's finally block commits only when the transaction was opened
 * and blnSuccess is still true; otherwise it rolls back. Numeric text goes through SqlNumber
 * before it is built into SQL.
 */
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Image = System.Drawing.Image;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Writes each row of mlstSpecSource as its own goods record under one group ID, using the
        /// form-level values passed in for shared columns and the row's own code, barcode, prices,
        /// remark and spec IDs. The price, code, barcode, spec and big-unit parameters are reused
        /// as per-row working variables and overwritten on each pass. In add mode a new group ID is
        /// always created; in edit mode one is created only when mstrCurGroupID is still null.
        /// Returns true only after every row, its opening stock and any picture were written; any
        /// failure returns false so the caller rolls back.
        /// </summary>
        private bool SaveMultiSpec(MySqlTransaction transaction, string strBrandID, string strGoodsName, string strGoodsCode, string strBarcode, string strModel, string strProductionPalceID, string strGradeID, string strPurchasePrice, string strRetailPrice, string strWholesalePrice, string strSmallUnitID, string strBigUnitID, string strConversionRate, string strMinStock, string strMaxStock, string strSupplierID, string strOther, string strUDF1, string strUDF2, string strUDF3, string strUDF4, string strUDF5, string strIsMultiSpec, string strSpec, string strEanbledDoubleUnits, string strPurchasePriceBigUnit, string strRetailPriceBigUnit, string strWholesalePriceBigUnit)
        {
            // Working variables are declared once and reassigned on each row, so every per-row
            // value must be set or reset inside the loop before use.
            string strSql = null;
            bool blnReturn = false;
            string strSpecID1;
            string strSpecID2;
            string strSpecID3;
            string strUDFPrice1;
            string strUDFPrice2;
            string strUDFPrice3;
            string strUDFPrice4;
            string strUDFPrice5;
            string strUDFPrice1BigUnit;
            string strUDFPrice2BigUnit;
            string strUDFPrice3BigUnit;
            string strUDFPrice4BigUnit;
            string strUDFPrice5BigUnit;
            string strGoodsID = null;
            string strRemark = null;
            try
            {
                //檢查是否錄入多規格數據
                if (mlstSpecSource.Count <= 0)
                {
                    // An empty spec list stops the save before a group ID is made or anything is
                    // deleted or written.
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30064"));
                    return false;
                }

                //生成群組ID
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    //新增
                    mstrCurGroupID = CreateGroupID(strGoodsName, strModel);
                }
                else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {
                    //修改
                    if (mstrCurGroupID == null)
                    {
                        //原來不是多規格商品,昰修改成多規格了                        
                        mstrCurGroupID = CreateGroupID(strGoodsName, strModel);
                    }
                }
                else
                {
                    // Any op type other than add or edit returns false without a message, which
                    // makes the caller roll back.
                    return false;
                }

                // Runs after the group ID is settled and before any row is written; a false result
                // aborts the whole save.
                if (DeleteGoodsForNoNeedForEdit() == false)
                {
                    return false;
                }


                //檢查商品分類
                if (mstrCurCategoryID.Length <= 0)
                {
                    // When no category was chosen, the owner's fallback category ID from
                    // GetOtherCategoryID is used, so the category_id column never gets an empty
                    // value in the SQL.
                    mstrCurCategoryID = MyClass.GoodsClass.GetOtherCategoryID(MyClass.gVar.gstrOwnerID);
                }

                //儲存商品
                string strSpecTypeID1, strSpecTypeID2, strSpecTypeID3;
                // These hold the real spec type and spec values, while strSpecID1..3 are reused as
                // the 0/1 flags for the has_spec_id columns.
                string strSpecID11, strSpecID22, strSpecID33;
                bool blnExistedGoodsDataBefore = false;
                // One pass per spec row; a failed check on any row returns false, and since the
                // caller then rolls back, rows already written in earlier passes are undone too.
                for (int i = 0; i < mlstSpecSource.Count; i++)
                {


                    // Reset on every pass so a row without a second or third spec does not inherit
                    // the previous row's IDs; for example, after a row with SpecID2 "7", a
                    // following row lacking SpecID2 still writes has_spec_id_2=0 and spec_id_2=0.
                    strSpecID1 = "0";
                    strSpecID2 = "0";
                    strSpecID3 = "0";
                    strSpecTypeID1 = "0";
                    strSpecTypeID2 = "0";
                    strSpecTypeID3 = "0";
                    strSpecID11 = "0";
                    strSpecID22 = "0";
                    strSpecID33 = "0";

                    // A null remark becomes an empty string so the quoted remark value is always
                    // present in the insert or update.
                    strRemark = mlstSpecSource[i].Remark;
                    if (strRemark == null)
                    {
                        strRemark = "";
                    }


                    // Cleared each pass; it decides below whether this row is inserted or updated
                    // and where its goods ID comes from.
                    blnExistedGoodsDataBefore = false;
                    //檢查貨號
                    if (mlstSpecSource[i].GoodsCode == null || mlstSpecSource[i].GoodsCode.Length <= 0)
                    {
                        // A row with a null or empty code stops the whole save, not just that row.
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30065"));
                        return false;
                    }

                    // In add mode every row is new, so any existing record with the same code
                    // rejects it; the code is shown in brackets after the message.
                    if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        //新增
                        blnExistedGoodsDataBefore = false;
                        //檢查貨號是否已存在
                        if (MyClass.GoodsClass.ExistGoodsCode(mlstSpecSource[i].GoodsCode, false))
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30048") + "(" + mlstSpecSource[i].GoodsCode + ")");
                            return false;
                        }
                    }
                    else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        //修改
                        blnExistedGoodsDataBefore = ExistGoodsDataBefore(i);
                        // Rows that already had a record in edit mode are checked with their own
                        // GoodsID passed in, while rows added during this edit are checked like in
                        // add mode.
                        if (blnExistedGoodsDataBefore == true)
                        {
                            //檢查現在的貨號是否已是其它的商品編碼
                            //例如:原來貨號是S001,现在貨號改为S002了,那再檢查S002這個貨號是否已是其它商品編碼了

                            if (MyClass.GoodsClass.ExistGoodsCode(mlstSpecSource[i].GoodsCode, true, mlstSpecSource[i].GoodsID))
                            {
                                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30048") + "\n" + mlstSpecSource[i].GoodsCode);
                                return false;
                            }
                        }
                        else
                        {
                            //檢查貨號是否已存在
                            if (MyClass.GoodsClass.ExistGoodsCode(mlstSpecSource[i].GoodsCode, false))
                            {
                                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30048") + "\n" + mlstSpecSource[i].GoodsCode);
                                return false;
                            }
                        }
                    }


                    // The per-row code and barcode replace the passed-in values; strGoodsCode must
                    // hold this row's code because GetGoodsID uses it after the insert.
                    strGoodsCode = mlstSpecSource[i].GoodsCode;
                    strBarcode = mlstSpecSource[i].Barcode;
                    //如果是输入框为空，会报出错误
                    //Input boolean value '' that is not a boolean

                    if (strBarcode == null)
                    {
                        strBarcode = "";
                    }

                    // strModel is shared by all rows; a null becomes empty text so the quoted
                    // model value is valid.
                    if (strModel == null)
                    {
                        strModel = "";
                    }

                    // Each empty or null per-row price falls back to "0" so the bare number slots
                    // in the SQL are never blank.
                    strPurchasePrice = mlstSpecSource[i].PurchasePrice;
                    if (strPurchasePrice == null || strPurchasePrice.Length <= 0)
                    {
                        strPurchasePrice = "0";
                    }

                    strRetailPrice = mlstSpecSource[i].RetailPrice;
                    if (strRetailPrice == null || strRetailPrice.Length <= 0)
                    {
                        strRetailPrice = "0";
                    }
                    strWholesalePrice = mlstSpecSource[i].WholeSalePrice;
                    if (strWholesalePrice == null || strWholesalePrice.Length <= 0)
                    {
                        strWholesalePrice = "0";
                    }
                    // The spec text stored in the spec column is built per row by GetMultiSpecText
                    // from that row's index.
                    strSpec = GetMultiSpecText(i);

                    // With double units on, the big-unit prices come from the row; otherwise the
                    // values passed in from btnSave_Click are kept, which stay "0" for multi-spec.
                    // A non-numeric flag would throw and be caught below.
                    if (int.Parse(strEanbledDoubleUnits) == 1)
                    {
                        strPurchasePriceBigUnit = mlstSpecSource[i].PurchasePriceBigUnit;
                        strRetailPriceBigUnit = mlstSpecSource[i].RetailPriceBigUnit;
                        strWholesalePriceBigUnit = mlstSpecSource[i].WholeSalePriceBigUnit;
                    }

                    // Null or empty big-unit prices, whether read from the row or passed in, fall
                    // back to "0".
                    if (strPurchasePriceBigUnit == null || strPurchasePriceBigUnit.Length <= 0)
                    {
                        strPurchasePriceBigUnit = "0";
                    }
                    if (strRetailPriceBigUnit == null || strRetailPriceBigUnit.Length <= 0)
                    {
                        strRetailPriceBigUnit = "0";
                    }
                    if (strWholesalePriceBigUnit == null || strWholesalePriceBigUnit.Length <= 0)
                    {
                        strWholesalePriceBigUnit = "0";
                    }
                    // A row's spec slot counts as used when its SpecID is non-null; for example
                    // SpecID1 "12" with SpecTypeID1 "3" writes has_spec_id_1=1, spec_type_id_1=3,
                    // spec_id_1=12.
                    if (mlstSpecSource[i].SpecID1 != null)
                    {
                        strSpecID1 = "1";
                        strSpecTypeID1 = mlstSpecSource[i].SpecTypeID1;
                        strSpecID11 = mlstSpecSource[i].SpecID1;
                    }
                    if (mlstSpecSource[i].SpecID2 != null)
                    {
                        strSpecID2 = "1";
                        strSpecTypeID2 = mlstSpecSource[i].SpecTypeID2;
                        strSpecID22 = mlstSpecSource[i].SpecID2;
                    }
                    if (mlstSpecSource[i].SpecID3 != null)
                    {
                        strSpecID3 = "1";
                        strSpecTypeID3 = mlstSpecSource[i].SpecTypeID3;
                        strSpecID33 = mlstSpecSource[i].SpecID3;
                    }

                    // The five custom prices and their big-unit versions follow the same rule:
                    // null or empty becomes "0".
                    strUDFPrice1 = mlstSpecSource[i].UDFPrice1;
                    if (strUDFPrice1 == null || strUDFPrice1.Length <= 0)
                    {
                        strUDFPrice1 = "0";
                    }
                    strUDFPrice2 = mlstSpecSource[i].UDFPrice2;
                    if (strUDFPrice2 == null || strUDFPrice2.Length <= 0)
                    {
                        strUDFPrice2 = "0";
                    }
                    strUDFPrice3 = mlstSpecSource[i].UDFPrice3;
                    if (strUDFPrice3 == null || strUDFPrice3.Length <= 0)
                    {
                        strUDFPrice3 = "0";
                    }
                    strUDFPrice4 = mlstSpecSource[i].UDFPrice4;
                    if (strUDFPrice4 == null || strUDFPrice4.Length <= 0)
                    {
                        strUDFPrice4 = "0";
                    }
                    strUDFPrice5 = mlstSpecSource[i].UDFPrice5;
                    if (strUDFPrice5 == null || strUDFPrice5.Length <= 0)
                    {
                        strUDFPrice5 = "0";
                    }

                    strUDFPrice1BigUnit = mlstSpecSource[i].UDFPrice1BigUnit;
                    if (strUDFPrice1BigUnit == null || strUDFPrice1BigUnit.Length <= 0)
                    {
                        strUDFPrice1BigUnit = "0";
                    }
                    strUDFPrice2BigUnit = mlstSpecSource[i].UDFPrice2BigUnit;
                    if (strUDFPrice2BigUnit == null || strUDFPrice2BigUnit.Length <= 0)
                    {
                        strUDFPrice2BigUnit = "0";
                    }
                    strUDFPrice3BigUnit = mlstSpecSource[i].UDFPrice3BigUnit;
                    if (strUDFPrice3BigUnit == null || strUDFPrice3BigUnit.Length <= 0)
                    {
                        strUDFPrice3BigUnit = "0";
                    }
                    strUDFPrice4BigUnit = mlstSpecSource[i].UDFPrice4BigUnit;
                    if (strUDFPrice4BigUnit == null || strUDFPrice4BigUnit.Length <= 0)
                    {
                        strUDFPrice4BigUnit = "0";
                    }
                    strUDFPrice5BigUnit = mlstSpecSource[i].UDFPrice5BigUnit;
                    if (strUDFPrice5BigUnit == null || strUDFPrice5BigUnit.Length <= 0)
                    {
                        strUDFPrice5BigUnit = "0";
                    }

                    // All numeric values are normalised to invariant-culture text before being
                    // placed unquoted in the SQL; "NULL" passes through unchanged, and text that
                    // is not a number throws and ends in the catch below. Re-running SqlNumber on
                    // the shared conversion rate and stock values on every pass returns the same
                    // text.
                    strPurchasePrice = SqlNumber(strPurchasePrice);
                    strRetailPrice = SqlNumber(strRetailPrice);
                    strWholesalePrice = SqlNumber(strWholesalePrice);
                    strConversionRate = SqlNumber(strConversionRate);
                    strMinStock = SqlNumber(strMinStock);
                    strMaxStock = SqlNumber(strMaxStock);
                    strPurchasePriceBigUnit = SqlNumber(strPurchasePriceBigUnit);
                    strRetailPriceBigUnit = SqlNumber(strRetailPriceBigUnit);
                    strWholesalePriceBigUnit = SqlNumber(strWholesalePriceBigUnit);
                    strUDFPrice1 = SqlNumber(strUDFPrice1);
                    strUDFPrice2 = SqlNumber(strUDFPrice2);
                    strUDFPrice3 = SqlNumber(strUDFPrice3);
                    strUDFPrice4 = SqlNumber(strUDFPrice4);
                    strUDFPrice5 = SqlNumber(strUDFPrice5);
                    strUDFPrice1BigUnit = SqlNumber(strUDFPrice1BigUnit);
                    strUDFPrice2BigUnit = SqlNumber(strUDFPrice2BigUnit);
                    strUDFPrice3BigUnit = SqlNumber(strUDFPrice3BigUnit);
                    strUDFPrice4BigUnit = SqlNumber(strUDFPrice4BigUnit);
                    strUDFPrice5BigUnit = SqlNumber(strUDFPrice5BigUnit);

                    // Rows without an earlier record are inserted with the shared group ID and
                    // owner ID. Text values go through SngQuote, while IDs and numbers are placed
                    // bare, so a "NULL" brand, production place, grade, supplier, big unit, rate
                    // or stock becomes SQL NULL.
                    if (blnExistedGoodsDataBefore == false)
                    {
                        strSql = "insert goods(goods_name,"
                        + "goods_code,"
                        + "barcode,"
                        + "model,"
                        + "category_id,"
                        + "production_place_id,"
                        + "grade_id,"
                        + "purchase_price,"
                        + "retail_price,"
                        + "wholesale_price,"
                        + "small_unit_id,"
                        + "big_unit_id,"
                        + "unit_conversion_rate,"
                        + "min_stock,"
                        + "max_stock,"
                        + "remark,"
                        + "supplier_id,"
                        + "other,"
                        + "udf1,"
                        + "udf2,"
                        + "udf3,"
                        + "udf4,"
                        + "udf5,"
                        + "is_multi_spec,"
                        + "spec,"
                        + "enabled_double_units,"
                        + "purchase_price_big_unit,"
                        + "retail_price_big_unit,"
                        + "wholesale_price_big_unit,"
                        + "group_id,"
                        + "has_spec_id_1,"
                        + "spec_type_id_1,"
                        + "spec_id_1,"
                        + "has_spec_id_2,"
                        + "spec_type_id_2,"
                        + "spec_id_2,"
                        + "has_spec_id_3,"
                        + "spec_type_id_3,"
                        + "spec_id_3,"
                        + "brand_id,"

                        + "udf_price1,"
                        + "udf_price2,"
                        + "udf_price3,"
                        + "udf_price4,"
                        + "udf_price5,"
                        + "udf_price1_big_unit,"
                        + "udf_price2_big_unit,"
                        + "udf_price3_big_unit,"
                        + "udf_price4_big_unit,"
                        + "udf_price5_big_unit,"

                        + "owner_id"
                        + ")value("
                        + MyClass.gFun.SngQuote(strGoodsName) + ","
                        + MyClass.gFun.SngQuote(strGoodsCode) + ","
                        + MyClass.gFun.SngQuote(strBarcode) + ","
                        + MyClass.gFun.SngQuote(strModel) + ","
                        + mstrCurCategoryID + ","
                        + strProductionPalceID + "," + strGradeID + "," + strPurchasePrice + "," + strRetailPrice + "," + strWholesalePrice + "," + strSmallUnitID + "," + strBigUnitID + "," + strConversionRate + "," + strMinStock + "," + strMaxStock + "," + MyClass.gFun.SngQuote(strRemark) + "," + strSupplierID + "," + MyClass.gFun.SngQuote(strOther) + "," + MyClass.gFun.SngQuote(strUDF1) + "," + MyClass.gFun.SngQuote(strUDF2) + "," + MyClass.gFun.SngQuote(strUDF3) + "," + MyClass.gFun.SngQuote(strUDF4) + "," + MyClass.gFun.SngQuote(strUDF5) + "," + strIsMultiSpec + "," + MyClass.gFun.SngQuote(strSpec) + "," + strEanbledDoubleUnits + "," + strPurchasePriceBigUnit + "," + strRetailPriceBigUnit + "," + strWholesalePriceBigUnit + "," + mstrCurGroupID + "," + strSpecID1 + "," + strSpecTypeID1 + "," + strSpecID11 + "," + strSpecID2 + "," + strSpecTypeID2 + "," + strSpecID22 + "," + strSpecID3 + "," + strSpecTypeID3 + "," + strSpecID33 + "," + strBrandID + "," + strUDFPrice1 + "," + strUDFPrice2 + "," + strUDFPrice3 + "," + strUDFPrice4 + "," + strUDFPrice5 + "," + strUDFPrice1BigUnit + "," + strUDFPrice2BigUnit + "," + strUDFPrice3BigUnit + "," + strUDFPrice4BigUnit + "," + strUDFPrice5BigUnit + "," + MyClass.gVar.gstrOwnerID + ")";
                    }
                    else
                    {

                        // An existing row is updated by its own GoodsID and the current owner; the
                        // group_id column is not part of this update, so the row keeps the group
                        // it already has.
                        strGoodsID = mlstSpecSource[i].GoodsID;
                        strSql = "update goods set "
                              + " goods_name=" + MyClass.gFun.SngQuote(strGoodsName)
                              + ", goods_code =" + MyClass.gFun.SngQuote(strGoodsCode)
                              + ", barcode =" + MyClass.gFun.SngQuote(strBarcode)
                              + ", model=" + MyClass.gFun.SngQuote(strModel)
                              + ", category_id=" + mstrCurCategoryID
                              + ", production_place_id=" + strProductionPalceID
                              + ", grade_id=" + strGradeID
                              + ", purchase_price =" + strPurchasePrice
                              + ", retail_price =" + strRetailPrice
                              + ", wholesale_price=" + strWholesalePrice
                              + ", small_unit_id=" + strSmallUnitID
                              + ", big_unit_id=" + strBigUnitID
                              + ", unit_conversion_rate =" + strConversionRate
                              + ", min_stock =" + strMinStock
                              + ", max_stock=" + strMaxStock
                              + ", remark=" + MyClass.gFun.SngQuote(strRemark)
                              + ", supplier_id=" + strSupplierID
                              + ", other=" + MyClass.gFun.SngQuote(strOther)
                              + ", udf1=" + MyClass.gFun.SngQuote(strUDF1)
                              + ", udf2=" + MyClass.gFun.SngQuote(strUDF2)
                              + ", udf3=" + MyClass.gFun.SngQuote(strUDF3)
                              + ", udf4=" + MyClass.gFun.SngQuote(strUDF4)
                              + ", udf5=" + MyClass.gFun.SngQuote(strUDF5)
                              + ", is_multi_spec=" + strIsMultiSpec
                              + ", spec=" + MyClass.gFun.SngQuote(strSpec)

                              + ",has_spec_id_1 =" + strSpecID1
                              + ",spec_type_id_1 = " + strSpecTypeID1
                              + ",spec_id_1 = " + strSpecID11

                              + ",has_spec_id_2 =" + strSpecID2
                              + ",spec_type_id_2 = " + strSpecTypeID2
                              + ",spec_id_2 = " + strSpecID22


                              + ",has_spec_id_3 =" + strSpecID3
                              + ",spec_type_id_3 = " + strSpecTypeID3
                              + ",spec_id_3 = " + strSpecID33

                              + ", enabled_double_units=" + strEanbledDoubleUnits
                              + ", purchase_price_big_unit=" + strPurchasePriceBigUnit
                              + ", retail_price_big_unit=" + strRetailPriceBigUnit
                              + ", wholesale_price_big_unit=" + strWholesalePriceBigUnit
                              + ",brand_id=" + strBrandID

                              + ",udf_price1=" + strUDFPrice1
                              + ",udf_price2=" + strUDFPrice2
                              + ",udf_price3=" + strUDFPrice3
                              + ",udf_price4=" + strUDFPrice4
                              + ",udf_price5=" + strUDFPrice5

                              + ",udf_price1_big_unit=" + strUDFPrice1BigUnit
                              + ",udf_price2_big_unit=" + strUDFPrice2BigUnit
                              + ",udf_price3_big_unit=" + strUDFPrice3BigUnit
                              + ",udf_price4_big_unit=" + strUDFPrice4BigUnit
                              + ",udf_price5_big_unit=" + strUDFPrice5BigUnit



                              + ", remark=" + MyClass.gFun.SngQuote(strRemark)

                              + " where goods_id=" + strGoodsID + " and owner_id=" + MyClass.gVar.gstrOwnerID;


                    }

                    // The command uses the shared connection together with the caller's
                    // transaction, so this write is committed or rolled back with the rest of the
                    // save.
                    MySqlCommand mysqlcommand = new MySqlCommand
                    {
                        Connection = MyClass.MysqlClass.Connection,
                        Transaction = transaction,
                        CommandText = strSql
                    };
                    // ExecuteNonQuery returns the affected row count; only a negative value stops
                    // the save, so an update that matches no row returns 0 and the loop continues.
                    int irow = mysqlcommand.ExecuteNonQuery();
                    if (irow < 0)
                    {
                        return false;
                    }


                    // The goods ID needed for opening stock and pictures comes from the row for
                    // updated records; for inserted ones it is looked up by code and owner, so
                    // this lookup must come after the insert above.
                    if (blnExistedGoodsDataBefore == true)
                    {
                        strGoodsID = mlstSpecSource[i].GoodsID;
                    }
                    else
                    {
                        strGoodsID = MyClass.GoodsClass.GetGoodsID(strGoodsCode, MyClass.gVar.gstrOwnerID);
                    }

                    //儲存商品期初數據

                    //修改時,直接把原來期初數據清空再插入,由于以產生進貨訂單的商品,是不能改期初數據的,所以不用判断是否已產生訂單
                    if (SaveInitialDataMultiSpec(transaction, strGoodsID, i) == false)
                    {
                        return false;
                    }

                    //儲存圖片
                    if (mlstSpecSource[i].NeedToSavePic == true)
                    {
                        // A picture is written only for rows flagged NeedToSavePic, using that
                        // row's small and big image bytes.
                        if (SavePic(transaction, mintOPType, strGoodsID, mlstSpecSource[i].bytesPicSmall, mlstSpecSource[i].bytesPicBig) == false)
                        {
                            return false;
                        }
                    }
                }








                // Reached only when every row passed; any exception skips this, shows its message
                // and returns false.
                blnReturn = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }






        /// <summary>
        /// Writes the opening stock of row intIndex for each warehouse entry in its colInitial,
        /// updating an existing goods_initial row or inserting a new one, then stores the summed
        /// quantity, amount and average unit cost on the goods record. Returns false on a negative
        /// result or exception so the caller rolls back.
        /// </summary>
        private bool SaveInitialDataMultiSpec(MySqlTransaction transaction, string strGoodsID, int intIndex)
        {
            string strSql;
            int i;
            decimal decInitialQty;
            decimal decInitialCostPrice;
            decimal decInitialAmount;
            bool blnReturn = false;
            // Running totals across all warehouse entries; with an empty colInitial they stay 0
            // and the goods record gets zero quantity, cost and amount.
            decInitialQty = 0; decInitialCostPrice = 0; decInitialAmount = 0;
            string strSpecID;
            try
            {
                for (i = 0; i < mlstSpecSource[intIndex].colInitial.Count; i++)
                {
                    // Looks up whether this goods and warehouse pair already has an opening-stock
                    // row, which picks update or insert below.
                    strSql = "select row_id from goods_initial where goods_id=" + strGoodsID + " and warehouse_id=" + mlstSpecSource[intIndex].colInitial[i].WarehouseID;
                    if (MyClass.MysqlClass.ExistedData(strSql) == true)
                    {
                        //已存在該倉庫的期初數據,就更新數量和金額
                        strSql = "update goods_initial set initial_qty=" + SqlNumber(mlstSpecSource[intIndex].colInitial[i].InitialQty) + " ,"
                            + "initial_qty_small_unit=" + SqlNumber(mlstSpecSource[intIndex].colInitial[i].InitialQty) + ","
                            + "initial_unit_cost=" + SqlNumber(mlstSpecSource[intIndex].colInitial[i].UnitCost) + ","
                            + "initial_amount=" + SqlNumber(mlstSpecSource[intIndex].colInitial[i].Amount);
                        // The location column is written only when EnabledGoodsLocation is on;
                        // with it off, an existing location value is left as it is on update.
                        if (MyClass.gVar.SysPara.EnabledGoodsLocation == true)
                        {
                            strSql = strSql + ",location=" + MyClass.gFun.SngQuote(mlstSpecSource[intIndex].colInitial[i].GoodsLocation);
                        }
                        strSql = strSql + " where goods_id = " + strGoodsID + " and warehouse_id=" + mlstSpecSource[intIndex].colInitial[i].WarehouseID + " and owner_id=" + MyClass.gVar.gstrOwnerID;
                    }
                    else
                    {
                        //不存在,就插入
                        strSql = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount";
                        if (MyClass.gVar.SysPara.EnabledGoodsLocation == true)
                        {
                            strSql = strSql + ",location";
                        }
                        // The same quantity is written to both initial_qty and
                        // initial_qty_small_unit, and all numbers pass through SqlNumber first.
                        strSql = strSql + " ) values(" + MyClass.gVar.gstrOwnerID + "," + strGoodsID + "," + mlstSpecSource[intIndex].colInitial[i].WarehouseID + "," + SqlNumber(mlstSpecSource[intIndex].colInitial[i].InitialQty) + "," + SqlNumber(mlstSpecSource[intIndex].colInitial[i].InitialQty) + "," + SqlNumber(mlstSpecSource[intIndex].colInitial[i].UnitCost) + "," + SqlNumber(mlstSpecSource[intIndex].colInitial[i].Amount);
                        if (MyClass.gVar.SysPara.EnabledGoodsLocation == true)
                        {
                            strSql = strSql + "," + MyClass.gFun.SngQuote(mlstSpecSource[intIndex].colInitial[i].GoodsLocation);
                        }
                        strSql = strSql + ")";
                    }

                    // Each warehouse statement runs through MysqlClass.ExecuteSQL; a negative
                    // result stops and returns false.
                    if (MyClass.MysqlClass.ExecuteSQL(strSql) < 0)
                    {
                        return false;
                    }
                    // The totals are summed from the raw entry text with decimal.Parse; a blank or
                    // non-numeric quantity or amount throws and ends in the catch.
                    decInitialQty = decInitialQty + decimal.Parse(mlstSpecSource[intIndex].colInitial[i].InitialQty);
                    decInitialAmount = decInitialAmount + decimal.Parse(mlstSpecSource[intIndex].colInitial[i].Amount);

                }

                // The average cost is the total amount divided by total quantity; for example 10
                // units worth 100 and 5 units worth 80 give 15 units, 180 amount and a unit cost
                // of 12. A zero total quantity sets the cost to 0 instead of dividing by zero.
                if (decInitialQty != 0)
                {
                    decInitialCostPrice = decInitialAmount / decInitialQty;
                }
                else
                {
                    decInitialCostPrice = 0;
                }



                //更新商品期初數量和金額
                strSql = "update goods set " + "	initial_qty=" + decInitialQty.ToString(CultureInfo.InvariantCulture) + ",initial_unit_cost=" + decInitialCostPrice.ToString(CultureInfo.InvariantCulture) + ",initial_amount=" + decInitialAmount.ToString(CultureInfo.InvariantCulture) + " where goods_id=" + strGoodsID;

                // The totals update goes through the caller's transaction and formats the decimals
                // in invariant culture so the decimal separator in the SQL is always a dot.
                MySqlCommand mysqlcommand = new MySqlCommand
                {
                    Connection = MyClass.MysqlClass.Connection,
                    Transaction = transaction,
                    CommandText = strSql
                };
                int irow = mysqlcommand.ExecuteNonQuery();
                if (irow < 0)
                {
                    return false;
                }

                // Set only after all warehouse rows and the goods totals were written.
                blnReturn = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnReturn;
        }

        /// <summary>
        /// Turns numeric text into invariant-culture decimal text for use as a bare SQL value.
        /// Null, empty and the literal "NULL" are returned as they are; for example "1,234.50"
        /// becomes "1234.50", keeping the decimal's trailing zero. Text that does not parse throws
        /// FormatException to the caller.
        /// </summary>
        private static string SqlNumber(string strValue)
        {
            if (string.IsNullOrEmpty(strValue) || strValue == "NULL")
            {
                return strValue;
            }
            return decimal.Parse(strValue, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Save button handler: validates the form, gathers shared values, opens a transaction,
        /// dispatches to the single-spec or multi-spec path, and in finally commits or rolls back
        /// and closes the connection. Early returns before the transaction opens only close the
        /// connection; later failures roll back.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            System.IO.FileStream fsFile = null;
            System.Drawing.Image image = null;
            MySqlTransaction transaction = null;
            string strIsMultiSpec = "0";
            string strSpec = "";
            // These IDs start as the literal "NULL" so that, when left unset, they are written
            // bare into the SQL as a null value.
            string strBrandID = "NULL";
            string strGoodsID = null;
            bool blnSuccess = false;
            bool blnTransOpened = false;
            try
            {
                // The connection is closed before the checks; the finally block closes it again on
                // every exit path.
                MyClass.MysqlClass.CloseCnn();
                // When IsOverRestrictedQtyOfOthers returns true for "goods", the save stops before
                // any field is read.
                if (MyClass.sysFun.IsOverRestrictedQtyOfOthers("goods", true) == true)
                {
                    return;
                }
                if (cboBrand.Text.Trim().Length > 0)
                {
                    strBrandID = GetBrandID(cboBrand);
                }

                // A goods name is required in both modes; an empty trimmed name stops with a
                // message.
                string strGoodsName = txtGoodsName.Text.Trim();
                if (strGoodsName.Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30066"));
                    return;
                }

                //判断是否單一規格
                string strGoodsCode = null;
                // Only single-spec saves check the form's goods code here; multi-spec saves leave
                // strGoodsCode null and SaveMultiSpec checks each row's code instead.
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    strGoodsCode = txtGoodsCode.Text.Trim();
                    if (strGoodsCode.Length <= 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30065"));
                        return;
                    }

                    // In add mode any existing record with this code rejects it; in edit mode
                    // mstrCurGoodsID is passed along with true.
                    if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        //檢查貨號是否已存在
                        if (MyClass.GoodsClass.ExistGoodsCode(strGoodsCode, false))
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30044"));
                            return;
                        }


                    }
                    else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        //檢查貨號是否已存在
                        if (MyClass.GoodsClass.ExistGoodsCode(strGoodsCode, true, mstrCurGoodsID))
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30044"));
                            return;
                        }
                    }
                    // Single spec stores the free spec text; multi-spec keeps spec empty here and
                    // SaveMultiSpec fills it per row.
                    strIsMultiSpec = "0";
                    strSpec = txtSingleSpec.Text.Trim();

                }
                else
                {
                    //多規格商品
                    strIsMultiSpec = "1";
                }


                // Barcode and model come straight from trimmed text boxes and may be empty.
                string strBarcode = txtBarcode.Text.Trim();
                string strModel = txtModel.Text.Trim();

                // Production place and grade stay "NULL" unless their combo boxes have text.
                string strProductionPalceID = "NULL";
                if (cboProductionPlace.Text.Trim().Length > 0)
                {
                    strProductionPalceID = GetProductionPlaceID(cboProductionPlace);
                }

                string strGradeID = "NULL";
                if (cboGrade.Text.Trim().Length > 0)
                {
                    strGradeID = GetGradeID(cboGrade);
                }

                // Empty price boxes become "0"; these are the single-spec values, which
                // SaveMultiSpec replaces with each row's own prices.
                string strPurchasePrice = txtPurchasePriceSingleSpec.Text.Trim();
                if (strPurchasePrice.Length <= 0)
                {
                    strPurchasePrice = "0";
                }


                string strRetailPrice = txtRetailPrice.Text.Trim();
                if (strRetailPrice.Length <= 0)
                {
                    strRetailPrice = "0";
                }

                string strWholesalePrice = txtWholesalePrice.Text.Trim();
                if (strWholesalePrice.Length <= 0)
                {
                    strWholesalePrice = "0";
                }

                // Custom prices 1 to 5 follow the same empty-to-"0" rule.
                string strUDFPrice1 = txtUDFPrice1.Text.Trim();
                if (strUDFPrice1.Length <= 0)
                {
                    strUDFPrice1 = "0";
                }

                string strUDFPrice2 = txtUDFPrice2.Text.Trim();
                if (strUDFPrice2.Length <= 0)
                {
                    strUDFPrice2 = "0";
                }
                string strUDFPrice3 = txtUDFPrice3.Text.Trim();
                if (strUDFPrice3.Length <= 0)
                {
                    strUDFPrice3 = "0";
                }
                string strUDFPrice4 = txtUDFPrice4.Text.Trim();
                if (strUDFPrice4.Length <= 0)
                {
                    strUDFPrice4 = "0";
                }
                string strUDFPrice5 = txtUDFPrice5.Text.Trim();
                if (strUDFPrice5.Length <= 0)
                {
                    strUDFPrice5 = "0";
                }


                //小單位
                string strSmallUnitID = null;
                // A small unit is required for every goods item; an empty combo stops the save.
                if (cboSmallUnit.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30067"));
                    return;
                }

                strSmallUnitID = GetUnitID(cboSmallUnit);

                // Defaults for a single-unit item: big unit and rate are SQL NULL, the double-unit
                // flag is "0" and all big-unit prices are "0".
                string strBigUnitID = "NULL";
                string strConversionRate = "NULL";
                string strEanbledDoubleUnits = "0";
                string strPurchasePriceBigUnit = "0";
                string strRetailPriceBigUnit = "0";
                string strWholesalePriceBigUnit = "0";

                string strUDFPrice1BigUnit = "0";
                string strUDFPrice2BigUnit = "0";

                string strUDFPrice3BigUnit = "0";
                string strUDFPrice4BigUnit = "0";

                string strUDFPrice5BigUnit = "0";




                // With two units enabled, the big unit and a conversion rate must both be given,
                // the rate must not be zero, and the two units must differ.
                if (chkEnabledTwoUnits.IsChecked == true)
                {
                    //大單位
                    if (cboBigUnit.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30068"));
                        return;
                    }

                    if (txtConversionRate.Text.Trim().Length <= 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30069"));
                        return;
                    }

                    strBigUnitID = GetUnitID(cboBigUnit);

                    strConversionRate = txtConversionRate.Text.Trim();

                    // Non-numeric rate text throws here and is shown by the catch below, before
                    // any transaction is opened.
                    if (decimal.Parse(strConversionRate) == 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30070"));
                        return;
                    }
                    strEanbledDoubleUnits = "1";


                    // The unit IDs are compared as returned by GetUnitID; equal IDs stop with a
                    // message.
                    if (strSmallUnitID == strBigUnitID)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30071"));
                        return;
                    }

                    //多規格不保存單價1和單價2
                    if (rdobtnMultiSpec.IsChecked == false)
                    {

                        // Big-unit prices are read from the form only for single spec; multi-spec
                        // keeps "0" here and SaveMultiSpec takes them from each row.
                        strPurchasePriceBigUnit = txtPurchasePriceBigUnit.Text.Trim();
                        if (strPurchasePriceBigUnit.Length <= 0)
                        {
                            strPurchasePriceBigUnit = "0";
                        }

                        strRetailPriceBigUnit = txtRetailPriceBigUnit.Text.Trim();
                        if (strRetailPriceBigUnit.Length <= 0)
                        {
                            strRetailPriceBigUnit = "0";
                        }

                        strWholesalePriceBigUnit = txtWholesalePriceBigUnit.Text.Trim();
                        if (strWholesalePriceBigUnit.Length <= 0)
                        {
                            strWholesalePriceBigUnit = "0";
                        }






                        strUDFPrice1BigUnit = txtUDFPrice1BigUnit.Text.Trim();
                        if (strUDFPrice1BigUnit.Length <= 0)
                        {
                            strUDFPrice1BigUnit = "0";
                        }


                        strUDFPrice2BigUnit = txtUDFPrice2BigUnit.Text.Trim();
                        if (strUDFPrice2BigUnit.Length <= 0)
                        {
                            strUDFPrice2BigUnit = "0";
                        }




                        strUDFPrice3BigUnit = txtUDFPrice3BigUnit.Text.Trim();
                        if (strUDFPrice3BigUnit.Length <= 0)
                        {
                            strUDFPrice3BigUnit = "0";
                        }

                        strUDFPrice4BigUnit = txtUDFPrice4BigUnit.Text.Trim();
                        if (strUDFPrice4BigUnit.Length <= 0)
                        {
                            strUDFPrice4BigUnit = "0";
                        }
                        strUDFPrice5BigUnit = txtUDFPrice5BigUnit.Text.Trim();
                        if (strUDFPrice5BigUnit.Length <= 0)
                        {
                            strUDFPrice5BigUnit = "0";
                        }

                    }





                }


                // Empty min or max stock becomes "NULL" rather than "0", so the column is stored
                // as SQL null.
                string strMinStock = txtMinStock.Text.Trim();
                if (strMinStock.Length <= 0)
                {
                    strMinStock = "NULL";
                }

                string strMaxStock = txtMaxStock.Text.Trim();
                if (strMaxStock.Length <= 0)
                {
                    strMaxStock = "NULL";
                }
                string strRemark = txtRemark.Text.Trim();

                // Supplier is always written as SQL NULL and "other" as empty text from this
                // handler.
                string strSupplierID = "NULL";
                byte[] bPicBig = null;
                byte[] bPicSmall = null;
                // A picture is loaded only for single spec when the image's Tag holds a file path;
                // big and small byte arrays are made from the same loaded image, which the finally
                // block disposes.
                if (rdobtnSingleSpec.IsChecked == true && imgPic.Tag != null && imgPic.Tag.ToString().Length > 0)
                {
                    string strFilePathName = imgPic.Tag.ToString();
                    image = Image.FromFile(strFilePathName);
                    bPicBig = MyClass.gFun.GetPicData(image, strFilePathName, true);
                    bPicSmall = MyClass.gFun.GetPicData(image, strFilePathName, false);
                }



                string strOther = "";
                string strUDF1 = txtUDF1.Text.Trim();
                string strUDF2 = txtUDF2.Text.Trim();
                string strUDF3 = txtUDF3.Text.Trim();
                string strUDF4 = txtUDF4.Text.Trim();
                string strUDF5 = txtUDF5.Text.Trim();


                //打开事物
                transaction = MyClass.MysqlClass.Connection.BeginTransaction();
                // Marks that the finally block must commit or roll back instead of only closing
                // the connection.
                blnTransOpened = true;
                // Single spec order: save the record, find its goods ID, save the picture, then
                // the opening stock; each false result returns early and leads to rollback.
                if (rdobtnSingleSpec.IsChecked == true)
                {
                    blnSuccess = SaveSingleSpec(transaction, strBrandID, strGoodsName, strGoodsCode, strBarcode, strModel, strProductionPalceID, strGradeID, strPurchasePrice, strRetailPrice, strWholesalePrice, strSmallUnitID, strBigUnitID, strConversionRate, strMinStock, strMaxStock, strRemark, strSupplierID, strOther, strUDF1, strUDF2, strUDF3, strUDF4, strUDF5, strIsMultiSpec, strSpec, strEanbledDoubleUnits, strPurchasePriceBigUnit, strRetailPriceBigUnit, strWholesalePriceBigUnit, bPicSmall, bPicBig, strUDFPrice1, strUDFPrice2, strUDFPrice3, strUDFPrice4, strUDFPrice5, strUDFPrice1BigUnit, strUDFPrice2BigUnit, strUDFPrice3BigUnit, strUDFPrice4BigUnit, strUDFPrice5BigUnit);
                    if (blnSuccess == false)
                    {
                        return;
                    }


                    // After an add the new ID is found by code and owner; in edit the ID of the
                    // goods being edited is used.
                    if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        strGoodsID = MyClass.GoodsClass.GetGoodsID(strGoodsCode, MyClass.gVar.gstrOwnerID);
                    }
                    else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        strGoodsID = mstrCurGoodsID;
                    }
                    else
                    {
                        return;
                    }


                    //儲存圖片
                    if (mblnNeedToSavePicSingleSpec == true)
                    {
                        // The picture is written only when mblnNeedToSavePicSingleSpec is set; the
                        // flag is cleared after a successful commit.
                        blnSuccess = SavePic(transaction, mintOPType, strGoodsID, bPicSmall, bPicBig);
                        if (blnSuccess == false)
                        {
                            return;
                        }
                    }


                    //儲存商品期初數據

                    blnSuccess = SaveInitialDataSingleSpec(transaction, strGoodsID);
                    if (blnSuccess == false)
                    {
                        return;
                    }

                }
                else
                {
                    // The multi-spec path does all its writes, opening stock and pictures inside
                    // SaveMultiSpec and reports a single result.
                    blnSuccess = SaveMultiSpec(transaction, strBrandID, strGoodsName, strGoodsCode, strBarcode, strModel, strProductionPalceID, strGradeID, strPurchasePrice, strRetailPrice, strWholesalePrice, strSmallUnitID, strBigUnitID, strConversionRate, strMinStock, strMaxStock, strSupplierID, strOther, strUDF1, strUDF2, strUDF3, strUDF4, strUDF5, strIsMultiSpec, strSpec, strEanbledDoubleUnits, strPurchasePriceBigUnit, strRetailPriceBigUnit, strWholesalePriceBigUnit);
                }








            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user; the finally block still runs and rolls back
                // unless blnSuccess is already true.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The loaded image is released on every exit so the picture file is not left held
                // open.
                if (image != null)
                {
                    image.Dispose();
                    image = null;
                }

                if (fsFile != null)
                {
                    fsFile.Close();
                    fsFile = null;
                }

                //关闭事物
                if (blnTransOpened == true)
                {
                    // On success the commit comes first, then the connection is closed, the
                    // single-spec picture flag is cleared, NeedRefreshGoods_Goods is set and
                    // ResetAfterSave runs.
                    if (blnSuccess == true)
                    {
                        transaction.Commit();
                        MyClass.MysqlClass.CloseCnn();
                        mblnNeedToSavePicSingleSpec = false;
                        MyClass.gVar.NeedRefreshGoods_Goods = true;
                        ResetAfterSave();
                        // Only in add mode are the inputs cleared for the next item; edit mode
                        // keeps the form as saved and just shows the message.
                        if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                        {
                            ClearCtrlsAfterSave();
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                        }
                        else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                        }

                    }
                    else
                    {
                        // Any false result after the transaction opened rolls back everything
                        // written in this save.
                        transaction.Rollback();
                        MyClass.MysqlClass.CloseCnn();
                    }
                }
                else
                {
                    // Reached when validation returned before the transaction was opened.
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Clears the form for the next new item after a successful add. Brand, units, the two-unit
        /// option, conversion rate, min and max stock and the spec mode are not reset, so the next
        /// item starts with the same values.
        /// </summary>
        private void ClearCtrlsAfterSave()
        {
            txtGoodsName.Text = "";
            txtModel.Text = "";
            txtSingleSpec.Text = "";
            // A fresh goods code from GetNewGoodsCode is filled in rather than leaving the box
            // empty.
            txtGoodsCode.Text = MyClass.GoodsClass.GetNewGoodsCode();
            txtBarcode.Text = "";
            cboProductionPlace.SelectedIndex = -1;
            cboGrade.SelectedIndex = -1;
            txtRemark.Text = "";
            txtUDF1.Text = "";
            txtUDF2.Text = "";
            txtUDF3.Text = "";
            txtUDF4.Text = "";
            txtUDF5.Text = "";
            txtPurchasePriceSingleSpec.Text = "";
            txtRetailPrice.Text = "";
            txtWholesalePrice.Text = "";


            txtUDFPrice1.Text = "";
            txtUDFPrice2.Text = "";

            txtUDFPrice3.Text = "";
            txtUDFPrice4.Text = "";

            txtUDFPrice5.Text = "";

            //大單位
            txtPurchasePriceBigUnit.Text = "";
            txtRetailPriceBigUnit.Text = "";
            txtWholesalePriceBigUnit.Text = "";

            txtUDFPrice1BigUnit.Text = "";
            txtUDFPrice2BigUnit.Text = "";
            txtUDFPrice3BigUnit.Text = "";
            txtUDFPrice4BigUnit.Text = "";
            txtUDFPrice5BigUnit.Text = "";


            // Restores the placeholder picture from the AddPic resource and clears the stored file
            // path, so a later single-spec save loads no picture.
            imgPic.Source = (ImageSource)this.Resources["AddPic"];
            imgPic.Tag = null;
            imgRemovePic.Visibility = Visibility.Hidden;

            // Both the spec rows and their old-data copy are emptied, so a following multi-spec
            // save starts with no rows and stops until rows are entered.
            mlstSpecSource.Clear();
            mlstSpecSourceOldData.Clear();

            // The warehouse entries stay in the list; only their quantity, cost and amount are
            // reset to "0".
            for (int i = 0; i < mlstInitial.Count; i++)
            {
                mlstInitial[i].InitialQty = "0";
                mlstInitial[i].UnitCost = "0";
                mlstInitial[i].Amount = "0";
            }
        }

        /// <summary>
        /// Stores the chosen category ID, name and level on this control; SaveMultiSpec writes
        /// mstrCurCategoryID and, when it is empty, uses the owner's fallback category instead.
        /// </summary>
        public void FeedbackGoodsCategory(string strCategoryID, string strCategoryName, int intLevel)
        {
            mstrCurCategoryID = strCategoryID;
            mstrCurCategoryName = strCategoryName;
            mintCurCategoryLevel = intLevel;
        }
    }
}
