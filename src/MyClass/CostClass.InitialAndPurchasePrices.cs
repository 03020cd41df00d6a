/*
 * Provides three fallback unit costs for a goods: the opening cost, the price of its earliest
 * purchase invoice row, and its list purchase price. Each result is rounded to UnitCostDP and is 0
 * when nothing is found or an exception is shown in a message box. The tax, multi-currency and
 * shipping switches in SysPara decide which price and freight columns the earliest-purchase query
 * reads. That price is brought to a small-unit basis before any freight is added.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Windows;

namespace seltalor.MyClass
{
    partial class CostClass
    {
        //在计算第一批进货单中第一个商品时，如果以前没有进货记录，就拿最近的有效进货价来做成本或者初始成本
        #region Common function
        //供计算单价分摊用
        public static decimal GetInitUnitCost(string strGoodsID)
        {
            string strUnitCost = null;
            decimal decUnitCost = 0;
            try
            {
                strUnitCost = MysqlClass.GetOneFieldValue("select initial_unit_cost from goods "
                    + " where owner_id= " + gVar.gstrOwnerID
                    + " and goods_id=" + NumericID(strGoodsID), false);
                // A null result means the goods has no row for this owner, so the cost stays 0.
                if (strUnitCost != null)
                {
                    decUnitCost = gFun.MyRound(decimal.Parse(strUnitCost), gVar.SysPara.UnitCostDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return decUnitCost;
        }
        //供计算单价分摊用
        private static decimal GetFistPurchasePrice(string strGoodsID, decimal decConverationRate)
        {
            string strSQL;
            decimal decPrice = 0;
            MySqlDataReader dr = null;
            try
            {
                //获得最先的进货成本
                strSQL = "select ";
                // The price column depends on the tax setting: taxed_price when tax is on,
                // price_after_discount when it is off. Multi-currency multiplies the price by the
                // row's rate, so a taxed price of 10 at rate 7 gives 70.
                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSQL += " taxed_price*ex_rate";
                    }
                    else
                    {
                        strSQL += " taxed_price";
                    }
                }
                else if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += " price_after_discount*ex_rate";
                }
                else
                {
                    strSQL += " price_after_discount";
                }
                strSQL += " as price_new";

                // The freight column is selected only when shipping is enabled. It is read back
                // below under the same switch, so the two checks must stay in step.
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSQL += ",unit_price_freight*ex_rate_shipping ";
                    }
                    else
                    {
                        strSQL += ",unit_price_freight ";
                    }
                    strSQL += " as price_for_shipping";
                }

                // Ordering by date and then row_id ascending picks the first purchase ever entered
                // for the goods, with no date limit.
                strSQL += ",is_small_unit"
                    + " from stock_io "
                    + " where owner_id=@owner_id"
                    + " and goods_id=@goods_id"
                    + " and voucher_type_id=" + VOUCHER_PURCHASE_INVOICE.ToString()
                    + " order by voucher_date asc,row_id asc limit 0,1";//20170409
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // A price on a small-unit row is used as is. Otherwise it is divided by the
                    // rate, so 120 per large unit at rate 12 gives 10. A rate of 0 leaves the
                    // price at 0.
                    if (int.Parse(dr["is_small_unit"].ToString()) == IS_SMALL_UNIT)
                    {
                        decPrice = decimal.Parse(dr["price_new"].ToString());
                    }
                    else if (decConverationRate != 0)
                    {
                        decPrice = decimal.Parse(dr["price_new"].ToString()) / decConverationRate;
                    }
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        // Freight is added after the unit conversion and is not divided by the
                        // rate.
                        decPrice += decimal.Parse(dr["price_for_shipping"].ToString());
                    }
                    decPrice = gFun.MyRound(decPrice, gVar.SysPara.UnitCostDP);
                }
                // The reader is closed on the normal path. The finally block repeats this only for
                // the exception path.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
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
            return decPrice;
        }
        //供计算单价分摊用
        private static decimal GetLatestPurchasePrice(string strGoodsID)
        {
            string strSQL;
            string strCost;
            decimal decPrice = 0;
            try
            {
                //获得最近一次进货的价格
                strSQL = "select ";
                // With multi-currency purchasing on, the list price is multiplied by the goods'
                // purchase exchange rate.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += " purchase_price*ex_rate_purchase";
                }
                else
                {
                    strSQL += " purchase_price";
                }
                strSQL += " as purchase_price_new from goods where goods_id=" + NumericID(strGoodsID);
                strCost = MysqlClass.GetOneFieldValue(strSQL, false);
                // A null or empty result leaves the price at 0, which callers treat as no purchase
                // price ever entered.
                if (strCost != null && strCost.Length > 0)
                {
                    decPrice = gFun.MyRound(decimal.Parse(strCost), gVar.SysPara.UnitCostDP);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return decPrice;
        }
        #endregion
    }
}
