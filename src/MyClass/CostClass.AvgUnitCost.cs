/*
 * Returns the average small-unit cost of a goods as of a date. If the latest purchase invoice row
 * on or before that date is not flagged for recalculation, its stored avg_unit_cost_su is used.
 * Otherwise CaculateAllCost recalculates that goods, and the latest stock_io row of any voucher
 * type up to the date is read. Failing that, the opening cost is used, then the list purchase
 * price. The result is rounded to UnitCostDP and scaled up to the large unit when asked. An
 * exception goes to a message box, and the value reached so far is returned.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class CostClass
    {
        #region CostAfterChange
        //供计算单价分摊用
        // <param name="strGoodsID">商品ID</param>
        // <param name="strVoucherDate">日期格式"2007-12-01"</param>
        // <param name="blnIsUsingSmallUnit">是否使用小单位</param>
        public static decimal GetAvgUnitCost(string strGoodsID, string strVoucherDate, int intRowIDOfStockIO = -1, bool blnIsUsingSmallUnit = true, decimal decUnitConversionRate = 1m)
        {
            decimal decUnitCost = 0;
            String strSQL;
            MySqlDataReader dr = null;
            bool blnFalg = false;
            string strUnitCost;
            try
            {
                // Rows on the same date are ranked by row_id, so the most recently inserted
                // invoice on the latest date wins.
                strSQL = "select avg_unit_cost_su,need_update_purchase_avg_cost from stock_io"
                    + " where owner_id=@owner_id and goods_id=@goods_id"
                    + " and voucher_type_id =" + VOUCHER_PURCHASE_INVOICE.ToString()
                    + " and voucher_date<=@voucher_date"
                    + " order by voucher_date desc,row_id desc  limit 0,1";
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                cmd.Parameters.AddWithValue("@voucher_date", strVoucherDate);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // A flag of 0 means the stored average is current. When there is no invoice
                    // row or the flag is set, blnFalg stays false and the cost is recalculated
                    // below.
                    if (int.Parse(dr["need_update_purchase_avg_cost"].ToString()) == 0)
                    {
                        decUnitCost = gFun.MyRound(decimal.Parse(dr["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);
                        blnFalg = true;

                    }
                }
                // The reader is closed before the recalculation because it runs further commands
                // on the same connection, and MySql.Data allows only one open reader per
                // connection.
                if (!dr.IsClosed)
                {
                    dr.Close();
                }
                dr = null;
                //需要计算
                if (!blnFalg)
                {
                    // If the recalculation fails, the method returns 0 at once and skips the unit
                    // conversion.
                    if (CaculateAllCost(gConst.MSG_ID_INVALID, null, true, "(" + strGoodsID + ")"))
                    {
                        // This query has no voucher type filter, so after recalculation the cost
                        // can come from any stock movement row.
                        strSQL = "select avg_unit_cost_su from stock_io"
                    + " where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + NumericID(strGoodsID)
                    + " and voucher_date<=" + gFun.SngQuote(strVoucherDate)
                    + " order by voucher_date desc,row_id desc  limit 0,1";
                        strUnitCost = MysqlClass.GetOneFieldValue(strSQL, false);
                        if (strUnitCost != null && strUnitCost.Length > 0)
                        {
                            decUnitCost = gFun.MyRound(decimal.Parse(strUnitCost), gVar.SysPara.UnitCostDP);
                        }
                        else
                        {
                            // The fallbacks return a result of 0 only when the goods has neither
                            // an opening cost nor a purchase price.
                            decUnitCost = GetInitUnitCost(strGoodsID);//年度初始成本
                            if (decUnitCost == 0)
                            {
                                decUnitCost = GetLatestPurchasePrice(strGoodsID);//最近一次的进货成本，如果也为0的话，就表示没有输入过进货成本
                            }
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                if (!blnIsUsingSmallUnit)
                {
                    // For example, a small-unit cost of 2.5 with a conversion rate of 12 gives a
                    // large-unit cost of 30.
                    decUnitCost = gFun.MyRound(decUnitCost * decUnitConversionRate, gVar.SysPara.UnitCostDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
            return decUnitCost;
        }
        #endregion
    }
}
