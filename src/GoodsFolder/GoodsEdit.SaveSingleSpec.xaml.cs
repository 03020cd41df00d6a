/*
 * Turns the goods edit form's inputs into database rows. Production place, brand and grade combo
 * boxes are resolved to IDs, and new production place and grade rows are added when a typed name
 * is not yet stored for the current owner (gVar.gstrOwnerID). The goods row, its pictures and its
 * per-warehouse initial stock are written with MySqlCommand objects bound to a transaction
 * supplied by the caller. These writers read form state held in shared fields: mintOPType,
 * mstrCurGoodsID, mstrCurCategoryID, mlstInitial and mlstSpecSource. Each method catches its own
 * exceptions and shows the message in a MessageBox. It then returns the result reached so far,
 * which may be null, false or partly built text.
 */
using seltalor.MyClass;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Net.Mail;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Window = System.Windows.Window;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : System.Windows.Controls.UserControl
    {
        //获取生产地ID，没有则增加
        private string GetProductionPlaceID(System.Windows.Controls.ComboBox cbo)
        {
            // Stays null when the name is empty or when an exception occurs before any lookup
            // returns a value.
            string strRet = null;
            try
            {
                string strName = cbo.Text.Trim();
                // An empty or whitespace-only name returns null at once, so no query is run.
                if (strName.Length <= 0)
                {
                    return null;
                }

                // When an item is selected, its value is used as the ID directly; the name lookup
                // and insert run only when nothing is selected.
                if (cbo.SelectedValue != null)
                {
                    strRet = cbo.SelectedValue.ToString();
                }
                else
                {
                    // Looks the name up only among the current owner's production places. The name
                    // is quoted with gFun.SngQuote before it is put into the SQL.
                    strRet = MysqlClass.GetOneFieldValue("select id from production_place where name=" + gFun.SngQuote(strName) + " and owner_id=" + gVar.gstrOwnerID);
                    if (strRet == null)
                    {
                        //没有该生产地名称

                        //添加生产地
                        if (MysqlClass.ExecuteSQL("insert into production_place(owner_id,name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strName) + ")") > 0)
                        {
                            // Reads the new row's ID back as the highest id for the owner. If the
                            // insert reports no affected rows, strRet stays null.
                            strRet = MysqlClass.GetOneFieldValue("SELECT max(id) as maxid from production_place where owner_id=" + gVar.gstrOwnerID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After the message is shown, strRet is returned with whatever it held when the
                // exception was thrown.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strRet;
        }

        //获取品牌ID，没有则增加
        private string GetBrandID(System.Windows.Controls.ComboBox cbo)
        {
            string strRet = null;
            try
            {
                string strName = cbo.Text.Trim();
                if (strName.Length <= 0)
                {
                    return null;
                }

                if (cbo.SelectedValue != null)
                {
                    strRet = cbo.SelectedValue.ToString();
                }
                else
                {
                    // Unlike the production place and grade methods, turning a typed brand name
                    // into an ID is delegated to GoodsClass.GetBrandID.
                    strRet = GoodsClass.GetBrandID(strName);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strRet;
        }

        //获取等级ID
        private string GetGradeID(System.Windows.Controls.ComboBox cbo)
        {
            string strRet = null;
            try
            {
                string strName = cbo.Text.Trim();
                if (strName.Length <= 0)
                {
                    return null; 
                }

                if (cbo.SelectedValue != null)
                {
                    strRet = cbo.SelectedValue.ToString();
                }
                else
                {
                    // Same find-or-add pattern as GetProductionPlaceID, but for goods_grade, which
                    // is keyed by grade_id and grade_name.
                    strRet = MysqlClass.GetOneFieldValue("select grade_id from goods_grade where grade_name=" + gFun.SngQuote(strName) + " and owner_id=" + gVar.gstrOwnerID);
                    if (strRet == null)
                    {
                        //没有该等级名称

                        //添加等级
                        if (MysqlClass.ExecuteSQL("insert into goods_grade(owner_id,grade_name) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strName) + ")") > 0)
                        {
                            // Reads back the highest grade_id for the owner as the ID of the grade
                            // just inserted.
                            strRet = MysqlClass.GetOneFieldValue("SELECT max(grade_id) as maxid from goods_grade  where owner_id=" + gVar.gstrOwnerID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strRet;
        }

        //组合规格值
        private string GetMultiSpecText(int intIndex)
        {
            // Starts empty so that a "/" is added only between parts that are present, never at
            // the start.
            string strRet = "";

            try
            {
                // A spec slot is included only when its ID is non-null. For example, with SpecID1
                // and SpecID3 set to values "Red" and "XL" and SpecID2 null, the result is
                // "Red/XL".
                if (mlstSpecSource[intIndex].SpecID1 != null)
                {
                    strRet = mlstSpecSource[intIndex].SpecValue1;
                }
                if (mlstSpecSource[intIndex].SpecID2 != null)
                {
                    if (strRet.Length > 0)
                    {
                        strRet += "/";
                    }
                    strRet += mlstSpecSource[intIndex].SpecValue2;
                }

                if (mlstSpecSource[intIndex].SpecID3 != null)
                {
                    if (strRet.Length > 0)
                    {
                        strRet += "/";
                    }
                    strRet += mlstSpecSource[intIndex].SpecValue3;
                }

            }
            catch (Exception ex)
            {
                // An index outside mlstSpecSource throws here. The message is shown and the text
                // built so far, possibly "", is returned.
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strRet;
        }

        //保存图片
        private bool SavePic(MySqlTransaction transaction, int intOPType, string strGoodsID,
                                byte[] byteArraySmallPic, byte[] byteArrayBigPic)
        {
            bool blnRes = false;
            try
            {
                string strSQL;
                bool blnInsert;
                // Pictures live in goods_pic as two MediumBlob columns. They are passed as
                // parameters, not concatenated into the SQL, so the binary data goes through
                // unchanged.
                string strInsertSQL = "insert goods_pic(goods_id,owner_id,small_pic,big_pic) values(@goods_id,@owner_id,@small_pic,@big_pic)";
                string strUpdateSQL = "update goods_pic set  small_pic = @small_pic,  big_pic=@big_pic  where goods_id=@goods_id";

                // An add always inserts. An edit updates the picture row if one exists and inserts
                // it if not. Any other operation type returns false without touching the database.
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    strSQL = strInsertSQL;
                    blnInsert = true;
                }
                else if (intOPType == gConst.OP_TYPE_EDIT)
                {
                    strSQL = "select goods_id from goods_pic where goods_id=" + strGoodsID;
                    // This existence check does not use the transaction passed in.
                    if (MysqlClass.ExistedData(strSQL))
                    {
                        strSQL = strUpdateSQL;
                        blnInsert = false;
                    }
                    else
                    {
                        strSQL = strInsertSQL;
                        blnInsert = true;
                    }
                }
                else
                {
                    return false;
                }


                MySqlCommand mySqlCommand = new MySqlCommand();
                mySqlCommand.Connection = MysqlClass.Connection;
                mySqlCommand.Transaction = transaction;
                mySqlCommand.CommandText = strSQL;
                // Values are assigned by index below, so the order of the Parameters.Add calls
                // must match those indexes. That is why the insert and update branches add the
                // parameters in different orders.
                if (blnInsert)
                {
                    mySqlCommand.Parameters.Add("@goods_id", MySqlDbType.Int32);
                    mySqlCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    mySqlCommand.Parameters.Add("@small_pic", MySqlDbType.MediumBlob);
                    mySqlCommand.Parameters.Add("@big_pic", MySqlDbType.MediumBlob);

                    mySqlCommand.Parameters[0].Value = strGoodsID;
                    mySqlCommand.Parameters[1].Value = gVar.gstrOwnerID;
                    mySqlCommand.Parameters[2].Value = byteArraySmallPic;
                    mySqlCommand.Parameters[3].Value = byteArrayBigPic;
                }
                else
                {
                    mySqlCommand.Parameters.Add("@small_pic", MySqlDbType.MediumBlob);
                    mySqlCommand.Parameters.Add("@big_pic", MySqlDbType.MediumBlob);
                    mySqlCommand.Parameters.Add("@goods_id", MySqlDbType.Int32);

                    mySqlCommand.Parameters[0].Value = byteArraySmallPic;
                    mySqlCommand.Parameters[1].Value = byteArrayBigPic;
                    mySqlCommand.Parameters[2].Value = strGoodsID;
                }

                // Only a negative result counts as failure. An update that affects zero rows still
                // returns true.
                if (mySqlCommand.ExecuteNonQuery() < 0)
                {
                    return false;
                }

                blnRes = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

            return blnRes;
        }

        //保存期初数据,，current是主单位
        private bool SaveInitialDataSingleSpec(MySqlTransaction transaction, string strGoodsID)
        {

            string strSQL;
            string strOne;
            string strGoodsLocation;

            int intIndex;
            decimal decInitialQty = 0;
            decimal decUnitCost;
            decimal decInitialAmount = 0;
            bool blnRes = false;

            try
            {
                // Each mlstInitial entry holds one warehouse's opening stock for the goods. With
                // an empty list the loop is skipped, and the goods row is set to zero quantity,
                // cost and amount.
                for (intIndex = 0; intIndex < mlstInitial.Count; intIndex++)
                {
                    //先判断仓库是否存在该商品初始库存
                    //取库位内容

                    if (mlstInitial[intIndex].GoodsLocation == null)
                    {
                        // A null location is stored as an empty string, so the quoted SQL value is
                        // always built from a string.
                        strGoodsLocation = "";
                    }
                    else
                    {
                        strGoodsLocation = mlstInitial[intIndex].GoodsLocation;
                    }

                    //有数据则update快点

                    strSQL = "select row_id from goods_initial where goods_id=" + strGoodsID + " and warehouse_id=" + mlstInitial[intIndex].WarehouseID;
                    // At most one goods_initial row is expected per goods and warehouse. An
                    // existing row is updated by its row_id, otherwise a new row is inserted.
                    strOne = MysqlClass.GetOneFieldValue(strSQL);
                    if (strOne != null && strOne.Length > 0)
                    {

                        // The same InitialQty fills both initial_qty and initial_qty_small_unit,
                        // following the header comment that the current unit is the main unit.
                        // Quantity, cost and amount strings are concatenated unquoted, so they
                        // must already be valid SQL numbers.
                        strSQL = "update goods_initial set initial_qty=" + mlstInitial[intIndex].InitialQty
                                     + ",initial_qty_small_unit=" + mlstInitial[intIndex].InitialQty
                                     + ",initial_unit_cost=" + mlstInitial[intIndex].UnitCost
                                     + ",initial_amount=" + mlstInitial[intIndex].Amount;

                        //启用库位
                        if (gVar.SysPara.EnabledGoodsLocation)
                        {
                            // The location column is written only when goods locations are
                            // enabled. Otherwise an update leaves the stored location unchanged
                            // and an insert omits the column.
                            strSQL += ",location=" + gFun.SngQuote(strGoodsLocation);
                        }


                        strSQL += " where row_id=" + strOne;

                    }
                    else
                    {
                        strSQL = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount";

                        //启用库位
                        if (gVar.SysPara.EnabledGoodsLocation)
                        {
                            // The column list and the values list must gain the location entry
                            // together. Both checks read the same EnabledGoodsLocation flag.
                            strSQL += ",location";
                        }

                        strSQL += ") values(" + gVar.gstrOwnerID + "," + strGoodsID + "," + mlstInitial[intIndex].WarehouseID
                                + "," + mlstInitial[intIndex].InitialQty
                                + "," + mlstInitial[intIndex].InitialQty
                                + "," + mlstInitial[intIndex].UnitCost
                                + "," + mlstInitial[intIndex].Amount;
                        //启用库位
                        if (gVar.SysPara.EnabledGoodsLocation)
                        {
                            strSQL += "," + gFun.SngQuote(strGoodsLocation);
                        }

                        strSQL += ")";
                    }

                    MySqlCommand mySqlCommand = new MySqlCommand();
                    mySqlCommand.Connection = MysqlClass.Connection;
                    mySqlCommand.Transaction = transaction;
                    mySqlCommand.CommandText = strSQL;
                    if (mySqlCommand.ExecuteNonQuery() < 0)
                    {
                        // Returns false at once. Rows written in earlier iterations stay in the
                        // caller's transaction, and the caller decides what happens to them.
                        return false;
                    }

                    // Totals are parsed from the same strings that were written to SQL. A value
                    // that cannot be parsed throws, and the method then returns false.
                    decInitialQty += decimal.Parse(mlstInitial[intIndex].InitialQty);
                    decInitialAmount += decimal.Parse(mlstInitial[intIndex].Amount);
                }

                //更新商品主数据期初数量

                if (decInitialQty != 0)
                {
                    // This is the weighted average cost across warehouses. For example, 10 units
                    // worth 50 plus 30 units worth 90 gives 40 units and 140, so the unit cost is
                    // 3.5.
                    decUnitCost = decInitialAmount / decInitialQty;
                }
                else
                {
                    // A total quantity of zero, including entries that cancel out, gives a unit
                    // cost of 0 instead of dividing by zero.
                    decUnitCost = 0;
                }


                // InvariantCulture formatting keeps "." as the decimal separator whatever the
                // machine's locale, so MySQL can read the numbers.
                strSQL = "update goods set initial_qty=" + decInitialQty.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",initial_unit_cost=" + decUnitCost.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",initial_amount=" + decInitialAmount.ToString(System.Globalization.CultureInfo.InvariantCulture)
                         + " where goods_id=" + strGoodsID;


                MySqlCommand mySqlCommand1 = new MySqlCommand();
                mySqlCommand1.Connection = MysqlClass.Connection;
                mySqlCommand1.Transaction = transaction;
                mySqlCommand1.CommandText = strSQL;
                if (mySqlCommand1.ExecuteNonQuery() < 0)
                {
                    return false;
                }

                blnRes = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

            return blnRes;
        }

        //保存单商品规格
        private bool SaveSingleSpec(MySqlTransaction transaction, string strBrandID
            , string strGoodsName, string strGoodsCode, string strBarcode, string strModel, string strProductionPalceID, string strGradeID
            , string strPurchasePrice, string strRetailPrice, string strWholesalePrice, string strSmallUnitID
            , string strBigUnitID, string strConversionRate, string strMinStock, string strMaxStock, string strRemark
            , string strSupplierID, string strOther
            , string strUDF1, string strUDF2, string strUDF3, string strUDF4, string strUDF5, string strIsMultiSpec
            , string strSpec, string strEanbledDoubleUnits, string strPurchasePriceBigUnit, string strRetailPriceBigUnit
            , string strWholesalePriceBigUnit, byte[] byteArraySmallPic,
            byte[] byteArrayBigPic
            , string strUDFPrice1, string strUDFPrice2, string strUDFPrice3, string strUDFPrice4, string strUDFPrice5
            , string strUDFPrice1BigUnit, string strUDFPrice2BigUnit, string strUDFPrice3BigUnit
            , string strUDFPrice4BigUnit, string strUDFPrice5BigUnit)


        {
            string strSQL;
            bool blnRes = false;

            try
            {
                // An empty category falls back to the owner's category from
                // GoodsClass.GetOtherCategoryID. The field itself is overwritten, so later code
                // sees the fallback ID too.
                if (mstrCurCategoryID.Length <= 0)
                {
                    mstrCurCategoryID = GoodsClass.GetOtherCategoryID(gVar.gstrOwnerID);
                }

                // OP_TYPE_ADD inserts. Every other value updates the row named by mstrCurGoodsID,
                // whereas SavePic rejects unknown operation types.
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // Only the text fields go through gFun.SngQuote. IDs, prices, rates, stock
                    // limits and flags are put in as they are, so each must be a numeric literal
                    // or NULL; an empty string would leave a gap and make the statement invalid.
                    strSQL = "insert goods(goods_name,goods_code,barcode,model,category_id,production_place_id,grade_id,purchase_price,retail_price,wholesale_price"
                    + ",small_unit_id,big_unit_id,unit_conversion_rate,min_stock,max_stock,remark,supplier_id,other,udf1,udf2,udf3,udf4,udf5,is_multi_spec,spec"
                    + ",enabled_double_units,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit,brand_id"
                    + ",udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit,owner_id)value("
                    + gFun.SngQuote(strGoodsName) + "," + gFun.SngQuote(strGoodsCode) + "," + gFun.SngQuote(strBarcode) + ","
                     + gFun.SngQuote(strModel) + "," + mstrCurCategoryID + "," + strProductionPalceID + "," + strGradeID + ","
                       + strPurchasePrice + "," + strRetailPrice + "," + strWholesalePrice + "," + strSmallUnitID + "," + strBigUnitID
                             + "," + strConversionRate + "," + strMinStock + "," + strMaxStock + "," + gFun.SngQuote(strRemark) + ","
                      + strSupplierID + "," + gFun.SngQuote(strOther) + ","
                    + gFun.SngQuote(strUDF1) + "," + gFun.SngQuote(strUDF2) + "," + gFun.SngQuote(strUDF3) + ","
                    + gFun.SngQuote(strUDF4) + "," + gFun.SngQuote(strUDF5) + "," + strIsMultiSpec + "," + gFun.SngQuote(strSpec) + ","
                    + strEanbledDoubleUnits + "," + strPurchasePriceBigUnit + "," + strRetailPriceBigUnit + "," + strWholesalePriceBigUnit + "," + strBrandID +
                    "," + strUDFPrice1 + "," + strUDFPrice2 + "," + strUDFPrice3 + "," + strUDFPrice4 + "," + strUDFPrice5 + ","
                    + strUDFPrice1BigUnit + "," + strUDFPrice2BigUnit + "," + strUDFPrice3BigUnit + ","
                    + strUDFPrice4BigUnit + "," + strUDFPrice5BigUnit + "," + gVar.gstrOwnerID + ")";
                }
                else
                {
                    // The WHERE clause also matches owner_id, so the update affects only a goods
                    // row of the current owner.
                    strSQL = "update goods set  goods_name=" + gFun.SngQuote(strGoodsName) + ", goods_code =" + gFun.SngQuote(strGoodsCode)
                    + ", barcode =" + gFun.SngQuote(strBarcode) + ", model=" + gFun.SngQuote(strModel)
                    + ", category_id=" + mstrCurCategoryID + ", production_place_id=" + strProductionPalceID + ", grade_id=" + strGradeID
                    + ", purchase_price =" + strPurchasePrice + ", retail_price =" + strRetailPrice + ", wholesale_price=" + strWholesalePrice
                    + ", small_unit_id=" + strSmallUnitID + ", big_unit_id=" + strBigUnitID + ", unit_conversion_rate =" + strConversionRate
                    + ", min_stock =" + strMinStock + ", max_stock=" + strMaxStock + ", remark=" + gFun.SngQuote(strRemark)
                    + ", supplier_id=" + strSupplierID + ", other=" + gFun.SngQuote(strOther)
                    + ", udf1=" + gFun.SngQuote(strUDF1) + ", udf2=" + gFun.SngQuote(strUDF2) + ", udf3=" + gFun.SngQuote(strUDF3)
                    + ", udf4=" + gFun.SngQuote(strUDF4) + ", udf5=" + gFun.SngQuote(strUDF5) + ", is_multi_spec=" + strIsMultiSpec
                    + ", spec=" + gFun.SngQuote(strSpec) + ", enabled_double_units=" + strEanbledDoubleUnits
                    + ", purchase_price_big_unit=" + strPurchasePriceBigUnit + ", retail_price_big_unit=" + strRetailPriceBigUnit
                    + ", wholesale_price_big_unit=" + strWholesalePriceBigUnit + ",brand_id=" + strBrandID
                    + ",udf_price1=" + strUDFPrice1 + ",udf_price2=" + strUDFPrice2 + ",udf_price3=" + strUDFPrice3 + ",udf_price4=" + strUDFPrice4 + ",udf_price5=" + strUDFPrice5
                    + ",udf_price1_big_unit=" + strUDFPrice1BigUnit + ",udf_price2_big_unit=" + strUDFPrice2BigUnit + ",udf_price3_big_unit=" + strUDFPrice3BigUnit + ",udf_price4_big_unit=" + strUDFPrice4BigUnit
                    + ",udf_price5_big_unit=" + strUDFPrice5BigUnit
                    + " where goods_id=" + mstrCurGoodsID + " and owner_id=" + gVar.gstrOwnerID;
                }


                MySqlCommand mySqlCommand = new MySqlCommand();
                mySqlCommand.Connection = MysqlClass.Connection;
                mySqlCommand.Transaction = transaction;
                mySqlCommand.CommandText = strSQL;
                // A negative result returns false. Zero affected rows is still treated as success.
                if (mySqlCommand.ExecuteNonQuery() < 0)
                {
                    return false;
                }

                blnRes = true;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

            return blnRes;
        }


        //创建组商品ID
        private string CreateGroupID(string strGoodsName, string strModel)
        {
            string strGroupID = null;

            try
            {
                // The group's remark is the goods name and model joined by a space. If the insert
                // reports no affected rows, null is returned.
                if (MysqlClass.ExecuteSQL("insert goods_group(owner_id,remark) value(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strGoodsName + " " + strModel) + ")") <= 0)
                {
                    return null;
                }

                // The new group's ID is read back as the highest group_id for the owner. This read
                // runs through MysqlClass, not inside a caller's transaction.
                strGroupID = MysqlClass.GetOneFieldValue("select max(group_id) as max_id from goods_group  where owner_id=" + gVar.gstrOwnerID);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }

            return strGroupID;
        }

    }
}
