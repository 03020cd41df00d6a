/*
 * Reads the stock balances and costs that the cost recalculation in CostClass needs. It gives the
 * quantity on hand just before a given stock_io row, and a goods' initial quantity and cost or its
 * last settled purchase average, the latter two found by scanning preloaded DataTables. It also
 * gives a default average cost to flagged non-purchase rows that no purchase recalculation
 * reached. The last-purchase scan relies on the rows of one goods lying together. Each method
 * catches its own exceptions, shows the message in a MessageBox and returns its default value: 0,
 * null or false.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Data;

namespace seltalor.MyClass
{
    partial class CostClass
    {
        #region 查找原始数量
        /// <summary>
        /// Gives the quantity of strGoodsID on hand just before row intRowIDOfStockIO. Rows sharing
        /// its voucher_date are read newest row_id first and collected up to and including the
        /// target row. Rows with a lower row_id that come after it are left out of the list, so
        /// they still count toward the balance.
        /// </summary>
        private static decimal GetOldQty(string strGoodsID, string strVoucherDate, int intRowIDOfStockIO)
        {
            string strSQLAdd = null;
            string strRowIDsWithBracket = "";
            decimal decQty = 0;
            int intCount = 0;
            MySqlDataReader dr = null;
            bool blnIsStart = false;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select row_id from stock_io "
                    + " where owner_id=@owner_id"
                    + " and goods_id=@goods_id"
                    + " and voucher_date=@voucher_date order by row_id desc", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmd.Parameters.AddWithValue("@voucher_date", strVoucherDate);
                dr = cmd.ExecuteReader();
                blnIsStart = false;
                while (dr.Read())
                {
                    intCount++;
                    if (int.Parse(dr["row_id"].ToString()) == intRowIDOfStockIO)
                    {
                        blnIsStart = true;
                        if (strRowIDsWithBracket.Length > 0)
                        {
                            strRowIDsWithBracket += ",";
                        }
                        strRowIDsWithBracket += dr["row_id"].ToString();
                    }
                    else if (!blnIsStart)
                    {
                        if (strRowIDsWithBracket.Length > 0)
                        {
                            strRowIDsWithBracket += ",";
                        }
                        strRowIDsWithBracket += dr["row_id"].ToString();
                    }
                }
                // The reader is closed before anything else is queried, because a MySqlConnection
                // allows only one open reader at a time.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
                // Example: ids 7, 5 and 3 on that date with target 5 give "(7,5)", so the balance
                // covers earlier dates plus row 3. With a single row that day the filter is simply
                // voucher_date before that date. If the target is not among the rows, every row of
                // the date is excluded.
                if (intCount > 1)
                {
                    strRowIDsWithBracket = "(" + strRowIDsWithBracket + ")";
                    strSQLAdd = " and voucher_date<=" + gFun.SngQuote(strVoucherDate)
                                             + " and row_id not in  " + strRowIDsWithBracket;
                }
                else
                {
                    strSQLAdd = " and voucher_date<" + gFun.SngQuote(strVoucherDate);
                }
                // The balance comes back as a string and is parsed here; a parse failure lands in
                // the catch and 0 is returned.
                decQty = decimal.Parse(InventoryClass.ReadInventory(strGoodsID, null, true, null, strSQLAdd, null));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return decQty;
        }
        #endregion
        #region 初始成本
        /// <summary>
        /// Scans dtblInitData for the first row of intCurGoodsID. Its initial quantity, unit cost
        /// and amount are copied, each rounded to the decimal places gVar.SysPara sets for that
        /// kind of value. Returns null when the goods has no row or a value fails to parse.
        /// </summary>
        private static InitialCostClass GetInitialDataFromDataTable(DataTable dtblInitData, int intCurGoodsID)
        {
            int i;
            InitialCostClass clsInitData = null;
            try
            {
                for (i = 0; i < dtblInitData.Rows.Count; i++)
                {
                    if (intCurGoodsID == int.Parse(dtblInitData.Rows[i]["goods_id"].ToString()))
                    {
                        clsInitData = new InitialCostClass();
                        clsInitData.Qty = gFun.MyRound(decimal.Parse(dtblInitData.Rows[i]["initial_qty"].ToString()), gVar.SysPara.QtyDP);
                        clsInitData.UnitCost = gFun.MyRound(decimal.Parse(dtblInitData.Rows[i]["initial_unit_cost"].ToString()), gVar.SysPara.UnitCostDP);
                        clsInitData.Amount = gFun.MyRound(decimal.Parse(dtblInitData.Rows[i]["initial_amount"].ToString()), gVar.SysPara.AmountDP);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return clsInitData;
        }
        #endregion
        #region 商品成本
        /// <summary>
        /// Returns, as text, avg_unit_cost_su of the first row of strGoodsID dated on or before
        /// dateVoucher, or null if there is none. GetDataTableNoNeedUpdateAvgUnitCostOfPurchase
        /// orders rows by goods_id and then newest date first. With that order the first hit is the
        /// latest settled purchase.
        /// </summary>
        private static string GetUnitCostOfLastPurchase(DataTable dtPurchaseNoNeedUpdateCost, string strGoodsID,DateTime dateVoucher)
        {
            string strAvgUnitCostLastPurchase = null;
            int i, intGoodsID;
            bool blnIsExist = false;
            try
            {
                intGoodsID = int.Parse(strGoodsID);
                for (i = 0; i < dtPurchaseNoNeedUpdateCost.Rows.Count; i++)
                {
                    if (intGoodsID == int.Parse(dtPurchaseNoNeedUpdateCost.Rows[i]["goods_id"].ToString()))
                    {
                        // blnIsExist marks that the goods' block has begun: rows of other goods
                        // before it are skipped, and the first one after it ends the search.
                        if (!blnIsExist)
                        {
                            blnIsExist = true;
                        }
                        if (Convert.ToDateTime(dtPurchaseNoNeedUpdateCost.Rows[i]["voucher_date"]) <= dateVoucher)
                        {
                            strAvgUnitCostLastPurchase = dtPurchaseNoNeedUpdateCost.Rows[i]["avg_unit_cost_su"].ToString();
                            break;
                        }
                    }
                    else
                    {
                        if (blnIsExist)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strAvgUnitCostLastPurchase;
        }
        #endregion

        #region OutCost
        /// <summary>
        /// Gives every non-purchase row still flagged need_update_cost_after_now an average cost
        /// from the goods record, then clears both update flags. The cost is initial_unit_cost when
        /// it is nonzero, else purchase_price times ex_rate_purchase, e.g. 10 at rate 7 gives 70.
        /// CaculateAllCost calls this after its purchase loop has cleared the flag on every row it
        /// priced. Returns true when nothing is flagged, and false on a failed update or an
        /// exception.
        /// </summary>
        private static bool UpdateOutCostIfDonotExistAnyPI(MySqlTransaction trans, bool blnSpecifyGoods = false, string strSepcifyGoodsID = null)
        {
            bool blnRet = false;
            try
            {
                if (blnSpecifyGoods)
                {
                    strSepcifyGoodsID = IDListWithBracket(strSepcifyGoodsID);
                }
                // An existence check capped at one row (limit 0,1), so the update runs only when a
                // flagged row exists.
                string strSQL = "select distinct stock_io.goods_id from stock_io "
                    + " inner join goods on goods.goods_id=stock_io.goods_id "
                    + " where stock_io.owner_id=" + gVar.gstrOwnerID
                    + " and stock_io.voucher_type_id !=" + VOUCHER_PURCHASE_INVOICE.ToString()
                    + " and stock_io.voucher_type_id !=" + VOUCHER_PURCHASE_RETURN.ToString()
                    + " and stock_io.need_update_cost_after_now=1";
                if (blnSpecifyGoods)
                {
                    strSQL += " and stock_io.goods_id in " + strSepcifyGoodsID;
                }
                strSQL += " limit 0,1";
                if (MysqlClass.ExistedData(strSQL, false))
                {
                    strSQL = "update stock_io "
                        + " inner join goods on stock_io.goods_id=goods.goods_id "
                        + " set stock_io.avg_unit_cost_su=if(goods.initial_unit_cost!=0,goods.initial_unit_cost,goods.purchase_price*goods.ex_rate_purchase) "
                        + ",stock_io.need_update_cost_after_now=0,stock_io.need_update_purchase_avg_cost=0 "
                        + " where stock_io.owner_id=" + gVar.gstrOwnerID
                        + " and stock_io.need_update_cost_after_now=1 "
                        + " and voucher_type_id !=" + VOUCHER_PURCHASE_INVOICE.ToString()
                        + " and voucher_type_id !=" + VOUCHER_PURCHASE_RETURN.ToString();
                    if (blnSpecifyGoods)
                    {
                        strSQL += " and stock_io.goods_id in " + strSepcifyGoodsID;
                    }
                    // A negative ExecuteSQL result counts as failure and is returned as false.
                    if (MysqlClass.ExecuteSQL(strSQL, trans, false) < 0)
                    {
                        return false;
                    }
                }
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }
        #endregion
    }
}
