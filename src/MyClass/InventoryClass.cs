/*
 * Reads stock figures for goods from MySQL and writes them into tables or goods-selection lines.
 * Three static queries return one row per matching goods: on-hand quantity (initial stock plus
 * stock movements), quantity still open on purchase orders, and latest unit cost. All three are
 * scoped to gVar.gstrOwnerID and rounded to system decimal places. ReadInventory fetches one
 * goods' quantity as display text, and ConvertToLargeUnit splits a small-unit quantity into large
 * units plus a remainder. ReadAllInventoryForChoseGoods and ReadInventoryForChoseGoods fill
 * Inventory, BatchNoInventory and WarehouseIDForInventory on GoodsChoseClass lines, re-reading
 * only stale lines unless a refresh is forced; most methods catch errors and show them in a
 * message box rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Windows;
using System.Windows.Input;
using System.Data;

namespace seltalor.MyClass
{
    class InventoryClass
    {
        /// <summary>
        /// Returns columns goods_id and inventory_qty_su, one row per goods of the owner that
        /// passes the goods filters. The quantity is the sum of initial_qty from goods_initial plus
        /// qty_small_unit from stock_io, rounded to QtyDP; for example, initial 10 with movements
        /// +5 and -3.5 gives 11.5. The goods and category lists are pasted in unquoted, so they
        /// must already be bracketed, such as (3,7). strAllBatchID must be a bare comma list such
        /// as 4,9, because the brackets are added here.
        /// </summary>
        public static DataTable GetInventoryQtySuDataTable(string strWarehouseID = null, string strGoodsIDsWithBrackets = null, string strAllBatchID = null, string strWhereInitial = null,
                string strWhereStockIO = null, string strVoucherDate = null, string strAllCategoryIDWithBrackets = null, string strIsValid = null, string strNeedTrackInventory = "1")
        {
            DataTable dt = new DataTable();
            try
            {
                // The owner ID is placed unquoted in every WHERE clause, so it must be a numeric
                // value.
                string strOwnerID = gVar.gstrOwnerID;
                string strForGoodsInitial_GoodsID = "";
                string strForGoods_GoodsID = "";
                // A null or empty goods list adds no filter, so every goods of the owner is
                // returned.
                if (strGoodsIDsWithBrackets != null)
                {
                    if (strGoodsIDsWithBrackets.Length > 0)
                    {
                        strForGoods_GoodsID = " AND goods.goods_id IN " + strGoodsIDsWithBrackets;
                        // The unqualified form is reused in both the goods_initial and stock_io
                        // subqueries, since each of those tables has its own goods_id column.
                        strForGoodsInitial_GoodsID = " AND goods_id IN " + strGoodsIDsWithBrackets;
                    }
                }

                string strForCategory = "";
                if (strAllCategoryIDWithBrackets != null)
                {
                    if (strAllCategoryIDWithBrackets.Length > 0)
                    {
                        strForCategory = " AND goods.category_id IN " + strAllCategoryIDWithBrackets;
                    }
                }

                // The warehouse clause is written for goods_initial and later turned into a
                // stock_io clause by a Replace when the SQL is assembled.
                string strForGoodsInitialWarehouseID = strWarehouseID != null ? " AND goods_initial.warehouse_id = " + SqlLiteral(strWarehouseID) : "";
                // The voucher-date cutoff is applied to stock_io only; initial quantities are
                // counted whatever the date.
                string strForStockIODate = strVoucherDate != null ? " AND stock_io.voucher_date <= " + SqlLiteral(strVoucherDate) : "";
                string strForIsValid = strIsValid != null && strIsValid.Length > 0 ? " AND goods.is_valid = " + SqlLiteral(strIsValid) : "";
                // track_inventory defaults to '1'; passing null or an empty string drops that
                // filter, so untracked goods are returned as well.
                string strForNeedTrackInventory = strNeedTrackInventory != null && strNeedTrackInventory.Length > 0 ? " AND goods.track_inventory = " + SqlLiteral(strNeedTrackInventory) : "";
                
                string strBatchWhere = "";
                if (strAllBatchID != null&&strAllBatchID.Length>0)
                {
                    // batch_id is unqualified and goes into both subqueries, so a batch filter
                    // narrows initial stock and movements alike.
                    strBatchWhere =" and batch_id in ("+ strAllBatchID + ")";
                }
                string strWhereInitialForGoodsInitial = "";
                // strWhereInitial and strWhereStockIO are appended verbatim to the WHERE of their
                // own subquery, so each must start with a connector such as ' AND ...'.
                if (strWhereInitial != null && strWhereInitial.Length > 0)
                {
                    strWhereInitialForGoodsInitial = strWhereInitial;
                }

                string strWhereStockForIO = "";
                if (strWhereStockIO != null && strWhereStockIO.Length > 0)
                {
                    strWhereStockForIO = strWhereStockIO;
                }

                // goods drives the query and both sums are LEFT JOINed by goods_id. Goods with no
                // initial or movement rows therefore still appear, with 0 from COALESCE, instead
                // of dropping out.
                string strSQL = "SELECT goods.goods_id, ROUND(COALESCE(init_tbl.total_init, 0)" + "+ COALESCE(tbl_io.total_io, 0)," + gVar.SysPara.QtyDP.ToString() + ") AS inventory_qty_su " +
                    "FROM goods  LEFT JOIN " +
                    "  (SELECT goods_id, SUM(initial_qty) AS total_init " +
                    " FROM goods_initial WHERE owner_id =" + strOwnerID + strForGoodsInitial_GoodsID + strForGoodsInitialWarehouseID + strBatchWhere+ strWhereInitialForGoodsInitial+
                    " GROUP BY goods_id) AS init_tbl " +
                    " ON init_tbl.goods_id = goods.goods_id " +
                    " LEFT JOIN " +
                    " (SELECT goods_id, SUM(qty_small_unit) AS total_io " +
                    "FROM stock_io WHERE owner_id =" + strOwnerID + strForGoodsInitial_GoodsID + strForGoodsInitialWarehouseID.Replace("goods_initial", "stock_io") + strForStockIODate +strBatchWhere+ strWhereStockForIO +
                    " GROUP BY goods_id) AS tbl_io " +
                    " ON tbl_io.goods_id = goods.goods_id " +
                    " WHERE goods.owner_id =" + strOwnerID + strForNeedTrackInventory + strForIsValid + strForGoods_GoodsID + strForCategory;

                dt = MysqlClass.GetDataTable(strSQL);
            }
            catch (Exception ex)
            {
                // On any error the message is shown and the new empty DataTable, which has no
                // columns, is returned; callers testing Rows.Count see zero rows.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns goods_id and in_transit_qty_su: for each tracked goods of the owner, the
        /// quantity ordered on purchase order lines but not yet received, summed in small units and
        /// rounded to QtyDP. A goods with no order lines gets 0.
        /// </summary>
        public static DataTable GetPurchaseInTransitQtySuDataTable(string strWarehouseID = null,string strGoodsIDsWithBrackets = null,
            string strVoucherDate = null,string strAllCategoryIDWithBrackets = null, string strIsValid = null)
        {
            string strSQL;
            DataTable dt = new DataTable();
            try
            {
                string strOwnerID = gVar.gstrOwnerID;
                string strForGoods_GoodsID = "";
                if (strGoodsIDsWithBrackets != null)
                {
                    if (strGoodsIDsWithBrackets.Length > 0)
                    {
                        strForGoods_GoodsID = " AND goods.goods_id IN " + strGoodsIDsWithBrackets;
                    }
                }

                string strForCategory = "";
                if (strAllCategoryIDWithBrackets != null)
                {
                    if (strAllCategoryIDWithBrackets.Length > 0)
                    {
                        strForCategory = " AND goods.category_id IN " + strAllCategoryIDWithBrackets;
                    }
                }

                string strForWarehouseID = strWarehouseID != null ? " AND po_detail.warehouse_id = " + SqlLiteral(strWarehouseID) : "";
                string strForDate = strVoucherDate != null ? " AND po.voucher_date <= " + SqlLiteral(strVoucherDate) : "";
                // Any non-null strIsValid, including an empty string, adds an is_valid comparison.
                string strForIsValid = strIsValid != null? " AND goods.is_valid = "+ SqlLiteral(strIsValid) : "";
                // Each line's outstanding quantity is clamped at zero by GREATEST before summing,
                // so an over-received line does not cancel another. For example, ordered 100 and
                // received 120 counts 0, not -20, and a second line ordered 50 and received 10
                // adds 40.
                strSQL = "SELECT goods.goods_id,ROUND(COALESCE(pd.total_qty_left, 0)," + gVar.SysPara.QtyDP.ToString() + ") AS in_transit_qty_su " +
                     " FROM goods " +
                    " LEFT JOIN " +
                    "  (SELECT po_detail.goods_id, " +
                    " SUM(GREATEST(po_detail.qty_small_unit -po_detail.rec_qty_small_unit,0)) AS total_qty_left " +
                    " FROM po_detail ";
                // The po header is joined only when a date filter exists, because voucher_date
                // lives on po while warehouse and owner are read from po_detail.
                if (strForDate.Length>0)
                {
                    strSQL = strSQL + " LEFT JOIN po ON po.poid = po_detail.poid ";
                }
                // track_inventory = 1 is fixed here, so untracked goods never appear in this
                // result.
                strSQL = strSQL + " WHERE po_detail.owner_id =" + strOwnerID + strForWarehouseID + strForDate + " GROUP BY po_detail.goods_id " +
                    " ) AS pd " +
                    " ON goods.goods_id = pd.goods_id" +
                    " WHERE goods.owner_id =" + strOwnerID + " AND goods.track_inventory = 1 " + strForIsValid + strForGoods_GoodsID + strForCategory;

                dt = MysqlClass.GetDataTable(strSQL);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns goods_id and unit_cost for each tracked goods. The value is avg_unit_cost_su
        /// from that goods' stock_io row with the latest voucher_date, within the optional
        /// warehouse and date limits. When no such row exists, goods.initial_unit_cost is used
        /// instead, and the result is rounded to UnitCostDP.
        /// </summary>
        public static DataTable GetLatestUnitCostSuDataTable(string strWarehouseID = null, string strGoodsIDsWithBrackets = null,
            string strVoucherDate = null, string strAllCategoryIDWithBrackets = null, string strIsValid = null)
        {
            DataTable dt = new DataTable();
            
            try
            {
                string strOwnerID = gVar.gstrOwnerID;
                string strForGoods_GoodsID = "";
                if (strGoodsIDsWithBrackets != null)
                {
                    if (strGoodsIDsWithBrackets.Length > 0)
                    {
                        strForGoods_GoodsID = " AND goods.goods_id IN " + strGoodsIDsWithBrackets;
                    }
                }

                string strForCategory = "";
                if (strAllCategoryIDWithBrackets != null)
                {
                    if (strAllCategoryIDWithBrackets.Length > 0)
                    {
                        strForCategory = " AND goods.category_id IN " + strAllCategoryIDWithBrackets;
                    }
                }

                string strForWarehouseID = strWarehouseID != null ? " AND stock_io.warehouse_id = " + SqlLiteral(strWarehouseID) : "";
                string strForDate = strVoucherDate != null ? " AND stock_io.voucher_date <= " + SqlLiteral(strVoucherDate) : "";
                string strForIsValid = strIsValid != null ? " AND goods.is_valid = " + SqlLiteral(strIsValid) : "";

                // The subquery is correlated on goods.goods_id and limited to one row, so it is
                // evaluated per goods row. IFNULL covers both a missing row and a NULL cost on the
                // latest row.
                dt = MysqlClass.GetDataTable(@"SELECT goods.goods_id ,round(IFNULL((
SELECT
stock_io.avg_unit_cost_su 
FROM
stock_io 
WHERE
stock_io.owner_id ="+ strOwnerID + @"
AND stock_io.goods_id = goods.goods_id "+ strForWarehouseID + strForDate + @"
ORDER BY
stock_io.voucher_date DESC 
LIMIT 1),goods.initial_unit_cost)," + gVar.SysPara.UnitCostDP.ToString() + ") as unit_cost from goods "

+ " WHERE  goods.owner_id = " + strOwnerID + " AND goods.track_inventory = 1 " + strForIsValid + strForGoods_GoodsID + strForCategory);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return dt;
        }
        
        /// <summary>
        /// Wraps a value in single quotes after MySqlHelper.EscapeString escapes its special
        /// characters, so a value containing a quote stays inside a single string literal.
        /// </summary>
        private static string SqlLiteral(string strValue)
        {
            return "'" + MySqlHelper.EscapeString(strValue) + "'";
        }

        /// <summary>
        /// Copies values from dtFrom into dtToBeUpdated by matching the int column strFiledNameID
        /// in both tables. One or two source columns can be copied, each optionally formatted by
        /// gFun.Thousands to its own decimal places. Target rows with no match in dtFrom are left
        /// unchanged.
        /// </summary>
        public static void UpdateFiledValueBetweenTwoDataTables(DataTable dtToBeUpdated, DataTable dtFrom,
    string strFiledNameID, string strFiledNameOfFrom_1, string strFiledNameToBeUpdated_1, bool blnNeedFormatNumber_1 = false, int intDP_1 = 2, bool blnNeedToSetNAIfDonotNeedTrackInventory_1 = false,
    string strFiledNameOfFrom_2 = null, string strFiledNameToBeUpdated_2 = null, bool blnNeedFormatNumber_2 = false, int intDP_2 = 2)
        {
            // Source rows with a null ID are skipped. Field<int> needs the ID column to hold Int32
            // values, and ToDictionary throws on a duplicate ID; nothing in this method catches
            // that.
            Dictionary<int, object> lookup = dtFrom.AsEnumerable().Where(row => !row.IsNull(strFiledNameID))
            .ToDictionary(row => row.Field<int>(strFiledNameID), row =>
            {
                // With a second source column, the value stored is a pair of both cells, which is
                // unpacked below; otherwise it is the single cell.
                if (!string.IsNullOrEmpty(strFiledNameOfFrom_2))
                {
                    return (object)Tuple.Create(row[strFiledNameOfFrom_1], row[strFiledNameOfFrom_2]);
                }
                return row[strFiledNameOfFrom_1];
            });
            foreach (DataRow row in dtToBeUpdated.Rows)
            {
                int key = row.Field<int>(strFiledNameID);
                // When asked, target rows whose track_inventory parses to 0 get 'N/A' in one or
                // both target columns and skip the lookup, so those columns must accept strings. A
                // missing column, DBNull or non-numeric value falls through to the normal copy.
                if (blnNeedToSetNAIfDonotNeedTrackInventory_1 & row.Table.Columns.Contains("track_inventory"))
                {
                    string strValue = row["track_inventory"]?.ToString();//保存这个值，判断是否为0的字符串
                    if (int.TryParse(strValue, out int intValue))
                    {
                        if (intValue == 0)
                        {
                            row[strFiledNameToBeUpdated_1] = "N/A";
                            if (!string.IsNullOrEmpty(strFiledNameToBeUpdated_2))
                            {
                                row[strFiledNameToBeUpdated_2] = "N/A";
                            }
                            continue;
                        }

                    }
                }
                if (lookup.TryGetValue(key, out object inventoryQty))
                {
                    object val1 = inventoryQty;
                    object val2 = null;

                    // Tuple.Create with two object arguments yields Tuple<object, object>, so this
                    // test matches exactly the two-column case.
                    if (inventoryQty is Tuple<object, object> tuple)
                    {
                        val1 = tuple.Item1;
                        val2 = tuple.Item2;
                    }
                    if (val1 != null)
                    {
                        // Formatting goes through Convert.ToDecimal, so the source cell must hold
                        // a number whenever blnNeedFormatNumber_1 is set.
                        row[strFiledNameToBeUpdated_1] = blnNeedFormatNumber_1 ? gFun.Thousands(Convert.ToDecimal(val1), intDP_1) : val1;
                    }
                    // val2 stays null in the single-column case, so the second target is written
                    // only when a second source column was given.
                    if (!string.IsNullOrEmpty(strFiledNameToBeUpdated_2) && val2 != null)
                    {
                        row[strFiledNameToBeUpdated_2] = blnNeedFormatNumber_2 ? gFun.Thousands(Convert.ToDecimal(val2), intDP_2) : val2;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one goods' on-hand quantity as display text: initial quantity plus valid
        /// stock_io movements, optionally limited by warehouse, batch, end date and extra stock_io
        /// conditions. With blnIsUsingSmallUnit false it also reads the conversion rate and unit
        /// names, then returns the ConvertToLargeUnit text. A null goods ID returns null.
        /// </summary>
        public static string ReadInventory(string strGoodsID, string strWarehouseID = null, bool blnIsUsingSmallUnit = true, string strEndDate = null, string strWhereForStockIO = null, string strBatchID = null)
        {
            string strSQL;
            string strSmallUnitName = "";
            string strLargeUnitName = "";
            decimal decInventoryQty; // 改成了decimal，不然下面的计算都是int类型
            decInventoryQty = 0;

            decimal decConvertionRate = 1;
            string strInventory = null;
            MySqlDataReader myreader = null;
            try
            {
                if ( strGoodsID == null) return strInventory;
                // Goods, warehouse, batch and date go in as command parameters. The owner ID and
                // strWhereForStockIO are concatenated directly, so the latter must begin with '
                // AND'.
                strSQL = "select distinct goods.owner_id,goods.goods_id " +
                ",FORMAT(ifnull((select sum(goods_initial.initial_qty) from goods_initial where goods_initial.goods_id=goods.goods_id " +
                " and  goods_initial.owner_id=" + gVar.gstrOwnerID;
                if (strWarehouseID != null)
                {
                    strSQL = strSQL + " and warehouse_id=@warehouse_id";
                }
                if (strBatchID != null)
                {
                    strSQL = strSQL + " and batch_id=@batch_id";
                }
                strSQL = strSQL + " ),0) " +
                " +ifnull((select sum(stock_io.qty_small_unit) from stock_io " +
                " where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and stock_io.owner_id=" + gVar.gstrOwnerID;
                // Each named parameter appears in both subqueries but is added to the command only
                // once below.
                if (strWarehouseID != null)
                {
                    strSQL = strSQL + " and warehouse_id=@warehouse_id";
                }
                if (strBatchID != null)
                {
                    strSQL = strSQL + " and batch_id=@batch_id";
                }
                // The end date limits stock_io only; initial quantities are always included.
                if (strEndDate != null)
                {
                    strSQL = strSQL + " and voucher_date<=@end_date";
                }
                if (strWhereForStockIO != null)
                {
                    strSQL = strSQL + strWhereForStockIO;
                }
                
                // 后面的GetMySQLLocale()很重要，不然可能读出18,899是变成18来处理，，有日本还有欧洲国家在用，
                strSQL = strSQL + "),0) ," + gVar.SysPara.QtyDP.ToString() + ","+gFun.GetMySQLLocale()+")  as  " +
                "inventory_qty_su  ";
                // Unit columns and joins are added only for large-unit display, because the
                // small-unit text needs nothing beyond the quantity.
                if (!blnIsUsingSmallUnit)
                {
                    strSQL = strSQL + ",goods.unit_conversion_rate,unit_s.unit_name as small_unit_name,unit_b.unit_name as large_unit_name ";
                }
                strSQL = strSQL + " from goods ";
                if (!blnIsUsingSmallUnit)
                {
                    strSQL = strSQL + " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                // Only valid goods match. If none does, Read returns false, the quantity stays 0,
                // and the method returns a formatted zero rather than null.
                strSQL = strSQL + " where goods.owner_id=" + gVar.gstrOwnerID + " and goods.is_valid =1  and goods_id =@goods_id" +
                " group by goods.goods_id ";
                // Uses the shared MysqlClass.Connection, which must already be open for
                // ExecuteReader to work.
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                if (strWarehouseID != null)
                {
                    cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                if (strBatchID != null)
                {
                    cmd.Parameters.AddWithValue("@batch_id", strBatchID);
                }
                if (strEndDate != null)
                {
                    cmd.Parameters.AddWithValue("@end_date", strEndDate);
                }

                // 需要转换下，不然像1,800的会0,000这样，超过2位小数，那样不行，变成1800会报错，入库1位小数，但是销量取整了1800怎么转也是0，000这种几位小数
                myreader = cmd.ExecuteReader();
                if (myreader.Read())
                {
                    // decimal.Parse uses the current culture, so it depends on FORMAT having
                    // emitted matching separators; the value is then rounded to QtyDP again.
                    decInventoryQty = gFun.MyRound(decimal.Parse(myreader["inventory_qty_su"].ToString()), gVar.SysPara.QtyDP);
                    if (!blnIsUsingSmallUnit)
                    {
                        decConvertionRate = gFun.MyRound(decimal.Parse(myreader["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                        strSmallUnitName = myreader["small_unit_name"].ToString();
                        strLargeUnitName = myreader["large_unit_name"].ToString();
                    }
                }
                // The reader is closed before formatting so the shared connection can serve other
                // commands; the finally block repeats the close for the error path.
                if (myreader != null)
                {
                    if (!myreader.IsClosed)
                    {
                        myreader.Close();
                    }
                    myreader = null;
                }
                if (blnIsUsingSmallUnit)
                {
                    strInventory = gFun.Thousands(decInventoryQty, gVar.SysPara.QtyDP);
                }
                else
                {
                    strInventory = ConvertToLargeUnit(decInventoryQty, decConvertionRate, strSmallUnitName, strLargeUnitName);
                }

                return strInventory;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                // Errors show a message box and return null, the same result as a null goods ID.
                return null;
            }
            finally
            {
                if (myreader != null)
                {
                    if (!myreader.IsClosed)
                    {
                        myreader.Close();
                    }
                    myreader = null;
                }
            }
        }
        /// <summary>
        /// Splits a small-unit quantity into whole large units and a small-unit remainder. The cast
        /// truncates toward zero, and % keeps the sign of the quantity. With rate 12: 25 gives 2
        /// large + 1 small, 24 gives just 2 large, and -25 gives -2 large and -1 small, joined
        /// without ' + '. -5 gives only -5 small, because the large part is 0. A rate of 0 returns
        /// an empty string.
        /// </summary>
        public static string ConvertToLargeUnit(decimal decQtySU, decimal decConvertionRate, string strSmallUnitName, string strLargeUnitName)
        {
            string strReturn = "";
            try
            {
                if (decConvertionRate != 0)
                {
                    decimal mod;
                    // A quotient beyond the int range makes the cast throw OverflowException,
                    // which is caught below and leaves an empty string.
                    int intData =  (int)(decQtySU / decConvertionRate);
                    mod = decQtySU % decConvertionRate;
                    // A zero quantity also lands here and shows 0 large units.
                    if (mod == 0)
                    {
                        // 可能会负数，所以解决办法是直接显示intData吧
                        strReturn = gFun.Thousands(intData, gVar.SysPara.QtyDP) + " " + strLargeUnitName;
                        
                    }
                    else if (mod > 0)
                    {
                        strReturn = gFun.Thousands(intData, gVar.SysPara.QtyDP) + " " + strLargeUnitName + " + " + gFun.Thousands(mod, gVar.SysPara.QtyDP) + " " + strSmallUnitName;
                    }
                    else
                    {
                        if (intData != 0)
                        {
                            strReturn =gFun.Thousands(intData, gVar.SysPara.QtyDP) + " " + strLargeUnitName + " ";
                        }
                        strReturn = strReturn + gFun.Thousands(mod, gVar.SysPara.QtyDP) + " " + strSmallUnitName;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <summary>
        /// Compares warehouse IDs as integers, so '07' and '7' count as the same warehouse. A
        /// non-numeric ID throws FormatException, which is caught, shown, and reported as not
        /// found.
        /// </summary>
        private static bool ExistWarehouseID(ObservableCollection<WarehouseClass> colWarehouse, string strWarehouseID)
        {
            bool blnExist = false;
            try
            {
                int intTmp = int.Parse(strWarehouseID);
                for (int i = 0; i < colWarehouse.Count; i++)
                {
                    if (int.Parse(colWarehouse[i].WarehouseID) == intTmp)
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        /// <summary>
        /// Refreshes inventory text on a list of selection lines one warehouse at a time, using one
        /// set-based query per warehouse rather than one query per line. Only lines with a goods
        /// ID, a warehouse ID and TrackInventory 1 take part. A line is re-read when
        /// blnNeedRefreshInventory is set, its Inventory is null, or its warehouse differs from
        /// WarehouseIDForInventory; batch figures follow the same rule. The wait cursor shows
        /// throughout and is cleared in finally, even on the early return.
        /// </summary>
        public static void ReadAllInventoryForChoseGoods(ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnNeedRefreshInventory
            ,string strWhereInitial = null, string strWhereStockIO = null )
        {
            int i, j, k, intGoodsID;
            string strGoodsIDs = "", strGoodsID_BatchNo = "",strBatchIDs="";
            string strInventory;
            string strWarehouseID;
            bool blnInventory, blnBatchNoInventory;
            ObservableCollection<WarehouseClass> colWarehouse = new ObservableCollection<WarehouseClass>();
            DataTable dt=null;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                decimal decInventorySU;

                // First pass: collect each distinct warehouse, compared as integers, among the
                // eligible lines.
                for (j = 0; j < mcolGoodsChose.Count; j++)
                {
                    if (mcolGoodsChose[j].GoodsID != null && mcolGoodsChose[j].WarehouseID != null && !ExistWarehouseID(colWarehouse, mcolGoodsChose[j].WarehouseID)
                        && mcolGoodsChose[j].TrackInventory == 1)
                    {
                        WarehouseClass oWarehouse = new WarehouseClass();
                        {
                           oWarehouse.WarehouseID = mcolGoodsChose[j].WarehouseID;
                           oWarehouse.WarehouseName = mcolGoodsChose[j].WarehouseName;
                        }
                        colWarehouse.Add(oWarehouse);
                    }
                }

                // Second pass, per warehouse: reset the ID lists and gather the lines in that
                // warehouse that need an overall or batch read.
                for (i = 0; i < colWarehouse.Count; i++)
                {
                    strWarehouseID = colWarehouse[i].WarehouseID;
                    strGoodsIDs = "";
                    strGoodsID_BatchNo = "";
                    strBatchIDs = "";
                    for (j = 0; j < mcolGoodsChose.Count; j++)
                    {
                        if (mcolGoodsChose[j].GoodsID != null && mcolGoodsChose[j].WarehouseID != null && mcolGoodsChose[j].TrackInventory == 1
                            && int.Parse(mcolGoodsChose[j].WarehouseID) == int.Parse(strWarehouseID))
                        {
                            if (blnNeedRefreshInventory)
                            {
                                blnInventory = true;
                            }
                            else
                            {
                                blnInventory = false;
                                if (mcolGoodsChose[j].Inventory == null)
                                {
                                    blnInventory = true;
                                }
                                else
                                {
                                    if (mcolGoodsChose[j].WarehouseID != mcolGoodsChose[j].WarehouseIDForInventory)
                                    {
                                        blnInventory = true;
                                    }
                                }
                            }

                            if (blnInventory)
                            {
                                if (strGoodsIDs.Length > 0)
                                {
                                    strGoodsIDs = strGoodsIDs + ",";
                                }
                                // Goods IDs build up as a bare comma list such as 3,7 and are
                                // bracketed after the loop for the IN clause.
                                strGoodsIDs = strGoodsIDs + mcolGoodsChose[j].GoodsID;
                            }

                            blnBatchNoInventory = false;
                            if (gVar.SysPara.EnabledBatchNo && mcolGoodsChose[j].EnabledBatchNo && mcolGoodsChose[j].BatchNo!=null)
                            {
                                if (blnNeedRefreshInventory)
                                {
                                    blnBatchNoInventory = true;
                                }
                                else
                                {
                                    if (mcolGoodsChose[j].BatchNoInventory == null)
                                    {
                                        blnBatchNoInventory = true;
                                    }
                                    else
                                    {
                                        if (mcolGoodsChose[j].WarehouseID != mcolGoodsChose[j].WarehouseIDForInventory)
                                        {
                                            blnBatchNoInventory = true;
                                        }
                                    }
                                }
                                if (blnBatchNoInventory)
                                {
                                    if (strGoodsID_BatchNo.Length > 0)
                                    {
                                        strGoodsID_BatchNo = strGoodsID_BatchNo + ",";
                                    }
                                    strGoodsID_BatchNo = strGoodsID_BatchNo + mcolGoodsChose[j].GoodsID;

                                    // strGoodsID_BatchNo is never empty right after the append
                                    // above, so in effect a comma precedes every batch ID except
                                    // the first.
                                    if (strGoodsID_BatchNo.Length > 0 && strBatchIDs.Length > 0)
                                    {
                                        strBatchIDs = strBatchIDs + ",";
                                    }
                                    // A line with a batch number but no batch ID gets one from
                                    // sysFun.InsertAndGetBatchID, with a formatted expiration date
                                    // only when expiration dates are enabled. If that returns
                                    // null, the whole method returns at once, leaving later lines
                                    // and warehouses unread.
                                    if (mcolGoodsChose[j].BatchID == null)
                                    {

                                        string strDisplayedExpirationDate;
                                        if (gVar.SysPara.EnabledExpirationDate)
                                        {
                                            strDisplayedExpirationDate = gFun.FormatDate(mcolGoodsChose[j].ExpirationDate);
                                        }
                                        else
                                        {
                                            strDisplayedExpirationDate = "";
                                        }
                                        mcolGoodsChose[j].BatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[j].GoodsID, mcolGoodsChose[j].BatchNo, true, strDisplayedExpirationDate, mcolGoodsChose[j].DisplayedExpirationDate);
                                        if (mcolGoodsChose[j].BatchID == null)
                                        {
                                            return;
                                        }
                                    }
                                    strBatchIDs += mcolGoodsChose[j].BatchID;
                                }
                            }
                        }
                    }
                    // Batch figures for this warehouse are read only inside this block, so they
                    // are refreshed only when at least one line also needed its overall quantity.
                    if (strGoodsIDs.Length > 0)
                    {
                        strGoodsIDs = "(" + strGoodsIDs + ")";
                        if (strGoodsID_BatchNo.Length > 0)
                        {
                            strGoodsID_BatchNo = "(" + strGoodsID_BatchNo + ")";
                        }
                        if (strGoodsIDs.Length > 0)//如果有goods需要查inventory就执行
                        {
                            // strWhereInitial and strWhereStockIO apply only to this overall
                            // query, not to the batch queries below.
                            dt = InventoryClass.GetInventoryQtySuDataTable(strWarehouseID, strGoodsIDs,null, strWhereInitial, strWhereStockIO);

                            if (dt.Rows.Count > 0)
                            {
                                for (k = 0; k < dt.Rows.Count; k++)
                                {
                                    intGoodsID = int.Parse(dt.Rows[k]["goods_id"].ToString());//获取goodsid
                                    
                                    // Every line carrying the returned goods ID receives the
                                    // figure. InventorySmallUnit keeps the raw number, Inventory
                                    // gets display text in the line's chosen unit, and
                                    // WarehouseIDForInventory records the source warehouse so
                                    // later calls can detect staleness.
                                    for (j = 0; j < mcolGoodsChose.Count; j++)
                                    {
                                        if (mcolGoodsChose[j].GoodsID != null && int.Parse(mcolGoodsChose[j].GoodsID) == intGoodsID)
                                        {
                                            decInventorySU = decimal.Parse(dt.Rows[k]["inventory_qty_su"].ToString());
                                            mcolGoodsChose[j].InventorySmallUnit = decInventorySU.ToString();
                                            if (mcolGoodsChose[j].UsingSmallUnit)
                                            {
                                                mcolGoodsChose[j].Inventory = gFun.Thousands(decInventorySU,gVar.SysPara.QtyDP);
                                            }
                                            else
                                            {
                                                strInventory = ConvertToLargeUnit(decInventorySU, mcolGoodsChose[j].UnitConversionRate, mcolGoodsChose[j].SmallUnitName, mcolGoodsChose[j].BigUnitName);
                                                mcolGoodsChose[j].Inventory = strInventory;
                                            }
                                            mcolGoodsChose[j].WarehouseIDForInventory = strWarehouseID;
                                        }
                                    }
                                }
                            }

                            if (gVar.SysPara.EnabledBatchNo & strGoodsID_BatchNo.Length > 0 && strBatchIDs.Length>0)
                            {
                                // This query over all gathered batch IDs only decides which goods
                                // to visit. The quantity written to each line comes from a
                                // separate query limited to that line's own BatchID, so two lines
                                // of one goods with different batches get their own figures.
                                dt = InventoryClass.GetInventoryQtySuDataTable(strWarehouseID, strGoodsID_BatchNo, strBatchIDs);

                                if (dt.Rows.Count > 0)
                                {
                                    for (k = 0; k < dt.Rows.Count; k++)
                                    {
                                        intGoodsID = int.Parse(dt.Rows[k]["goods_id"].ToString());
                                        
                                        for (j = 0; j < mcolGoodsChose.Count; j++)
                                        {
                                            if (mcolGoodsChose[j].GoodsID != null && int.Parse(mcolGoodsChose[j].GoodsID) == intGoodsID)
                                            {
                                                // Lines of the goods with no batch ID, or whose
                                                // batch query returns no row, keep their previous
                                                // BatchNoInventory.
                                                if (mcolGoodsChose[j].BatchID == null)
                                                {
                                                    continue;
                                                }
                                                DataTable dtBatch = InventoryClass.GetInventoryQtySuDataTable(strWarehouseID, "(" + mcolGoodsChose[j].GoodsID + ")", mcolGoodsChose[j].BatchID);
                                                if (dtBatch.Rows.Count == 0)
                                                {
                                                    continue;
                                                }
                                                decInventorySU = decimal.Parse(dtBatch.Rows[0]["inventory_qty_su"].ToString());
                                                if (mcolGoodsChose[j].UsingSmallUnit)
                                                {
                                                    mcolGoodsChose[j].BatchNoInventory = gFun.Thousands(decInventorySU, gVar.SysPara.QtyDP);
                                                }
                                                else
                                                {
                                                    strInventory = ConvertToLargeUnit(decInventorySU, mcolGoodsChose[j].UnitConversionRate, mcolGoodsChose[j].SmallUnitName, mcolGoodsChose[j].BigUnitName);
                                                    mcolGoodsChose[j].BatchNoInventory = strInventory;
                                                }
                                                mcolGoodsChose[j].WarehouseIDForInventory = strWarehouseID;
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                }

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Refreshes Inventory and BatchNoInventory on one selection line through ReadInventory. A
        /// read happens when the cached text is null, when the warehouse changed since the last
        /// read, or always when blnNeefRefreshData is true, which is its default. Lines with
        /// TrackInventory other than 1 get 'N/A' and no batch figure.
        /// </summary>
        public static void ReadInventoryForChoseGoods(GoodsChoseClass oGoods
            ,bool blnNeefRefreshData = true)
        {
            bool blnInventory = false, blnBatchNoInventory = false;

            try
            {

                if (oGoods.TrackInventory == 1)
                {
                    if (oGoods.Inventory == null)
                    {
                        blnInventory = true;
                    }
                    else
                    {
                        if (oGoods.WarehouseIDForInventory != oGoods.WarehouseID)
                        {
                            blnInventory = true;
                        }
                    }

                    if (blnInventory | blnNeefRefreshData)
                    {
                        oGoods.Inventory = ReadInventory(oGoods.GoodsID, oGoods.WarehouseID, oGoods.UsingSmallUnit);
                    }
                }
                else
                {
                    oGoods.Inventory = "N/A";
                }

                if (oGoods.TrackInventory == 1)
                {
                    // Batch stock is read when batches are enabled and the line has a batch ID or
                    // number. A missing ID is looked up from the number by sysFun.GetBatchID; if
                    // that yields null, ReadInventory gets no batch filter and returns the goods'
                    // whole stock in the warehouse.
                    if (gVar.SysPara.EnabledBatchNo & (oGoods.BatchID != null || oGoods.BatchNo != null))
                    {
                        if (oGoods.BatchNoInventory == null)
                        {
                            blnBatchNoInventory = true;
                        }
                        else
                        {
                            if (oGoods.WarehouseIDForInventory != oGoods.WarehouseID)
                            {
                                blnBatchNoInventory = true;
                            }
                        }
                        if (blnBatchNoInventory | blnNeefRefreshData)
                        {
                            if (oGoods.BatchID == null && oGoods.BatchNo != null)
                            {
                                oGoods.BatchID = sysFun.GetBatchID(oGoods.GoodsID, oGoods.BatchNo);
                            }

                            oGoods.BatchNoInventory = ReadInventory(oGoods.GoodsID
                                , oGoods.WarehouseID, oGoods.UsingSmallUnit, null, null, oGoods.BatchID);
                        }
                    }
                }

                // WarehouseIDForInventory is updated only after both reads, because both staleness
                // checks compare it with WarehouseID. Updating it earlier would make the batch
                // check miss a warehouse change.
                if (oGoods.WarehouseIDForInventory != oGoods.WarehouseID)
                {
                    oGoods.WarehouseIDForInventory = oGoods.WarehouseID;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
