/*
 * Works out the moving-average unit cost of a purchase row. If an average is supplied, found
 * stored in stock_io, or taken from the opening data for the first row (intIndex 0), that average
 * is blended with the purchase amount over the stock held before the row. Otherwise the method
 * replays the opening figures and the goods' movements in dtblInOutData up to this row.
 * dtblInitData and dtblInOutData are passed by ref and loaded only when null, so later calls in
 * the same run reuse them. The replay writes balance_qty into each row it visits, and later
 * purchase rows read it as their previous balance.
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
        //strAllGoodsIDs:"(1,2,3,4)"
        private static decimal CaculateAvgUnitCostForPurchase(string strGoodsID, string strVoucherDate, DateTime dateVoucher,
            int intIndex, int intRowIDOfStockIO, decimal decAvgUnitCostLastPurchase, decimal decPurchaseQty,
            decimal decPurchaseAmount, decimal decConversationRate, string strAllGoodsIDs, DataTable dtPurchaseToUpdate,
            DataTable dtPurchaseNoNeedUpdateCost, ref DataTable dtblInitData, ref DataTable dtblInOutData)
        {
            string strAvgUnitCostLastPurchase = null;
            int intGoodsID, intVoucherType, i;
            decimal decInitQty, decInitUnitCost, decInitAmount;
            decimal decBalanceQty, decBalanceAmount, decOldQty, decQty, decAmount;
            decimal decPreBalanceQty = 0;
            decimal decNowUnitCost = 0;
            DateTime dateCurVoucher;

            bool blnGetDataInfoFlag = false;
            bool blnIsFind = false;
            InitialCostClass clsInit;
            try
            {
                //是否期初进货
                if (decAvgUnitCostLastPurchase == INIT_AVG_UNIT_COST)
                {
                    // This finds the stored average of the latest purchase invoice or return on or
                    // before the date whose recalculation flag is clear.
                    strAvgUnitCostLastPurchase = MysqlClass.GetOneFieldValue("select avg_unit_cost_su from stock_io "
                    + " where goods_id=" + strGoodsID
                    + " and owner_id=" + gVar.gstrOwnerID
                    + " and need_update_purchase_avg_cost=0 "
                    + " and (voucher_type_id= " + VOUCHER_PURCHASE_INVOICE.ToString() + " or voucher_type_id=" + VOUCHER_PURCHASE_RETURN.ToString()
                    + ") and voucher_date<=" + gFun.SngQuote(strVoucherDate)
                    + " order by voucher_date desc,row_id desc  limit 0,1", false);
                    if (strAvgUnitCostLastPurchase != null && strAvgUnitCostLastPurchase.Length > 0)
                    {
                        blnGetDataInfoFlag = true;
                        decAvgUnitCostLastPurchase = decimal.Parse(strAvgUnitCostLastPurchase);
                    }
                    else if (intIndex == 0)//说明目前更新的是第一张进货单并且该进货单没有以前的平均成本
                    {
                        blnGetDataInfoFlag = true;
                        if (dtblInitData == null)
                        {
                            dtblInitData = GetDataTableOfInitData(strAllGoodsIDs);
                        }
                        clsInit = GetInitialDataFromDataTable(dtblInitData, int.Parse(strGoodsID));
                        if (clsInit != null)
                        {
                            decAvgUnitCostLastPurchase = clsInit.UnitCost;
                        }
                    }
                }
                else
                {
                    // A real average supplied by the caller is used for the blend as given.
                    blnGetDataInfoFlag = true;
                }

                if (blnGetDataInfoFlag)
                {
                    // The old quantity covers rows before the date, plus rows on the same date
                    // that were inserted earlier than this row.
                    decOldQty = GetOldQty(strGoodsID, strVoucherDate, intRowIDOfStockIO);
                    // With negative stock before the purchase, or nothing left after it, the
                    // average would be meaningless. The purchase's own unit price is used instead,
                    // falling back to the first purchase price and then the opening cost when that
                    // price is 0. A purchase quantity of 0 makes the division throw, which is
                    // caught and gives 0.
                    if ((decOldQty < 0) || (decOldQty + decPurchaseQty) <= 0)
                    {
                        decNowUnitCost = gFun.MyRound(decPurchaseAmount / decPurchaseQty, gVar.SysPara.PriceDP);
                        if (decNowUnitCost == 0)//出现库存数量为0时,按最先的进货价或者期初成本
                        {
                            decNowUnitCost = GetFistPurchasePrice(strGoodsID, decConversationRate);
                            if (decNowUnitCost == 0)
                            {
                                if (dtblInitData == null)
                                {
                                    dtblInitData = GetDataTableOfInitData(strAllGoodsIDs);
                                }
                                clsInit = GetInitialDataFromDataTable(dtblInitData, int.Parse(strGoodsID));
                                if (clsInit != null)
                                {
                                    decNowUnitCost = clsInit.UnitCost;
                                }
                            }
                        }
                    }
                    else
                    {
                        // For example, 10 in stock at 5 plus a purchase of 5 costing 40 gives an
                        // amount of 90 over 15 units, a cost of 6.
                        decBalanceAmount = gFun.MyRound((decOldQty * decAvgUnitCostLastPurchase) + decPurchaseAmount, gVar.SysPara.AmountDP);
                        decBalanceQty = gFun.MyRound(decOldQty + decPurchaseQty, gVar.SysPara.QtyDP);
                        decNowUnitCost = gFun.MyRound(decBalanceAmount / decBalanceQty, gVar.SysPara.UnitCostDP);
                    }
                    // Returning here skips the full replay below.
                    return decNowUnitCost;
                }

                //按期初数据和期间的出入库数据重新推算
                intGoodsID = int.Parse(strGoodsID);
                // A goods missing from the opening table starts with zero quantity and amount.
                decInitQty = 0;
                decInitUnitCost = 0;
                decInitAmount = 0;
                if (dtblInitData == null)
                {
                    dtblInitData = GetDataTableOfInitData(strAllGoodsIDs);
                }
                clsInit = GetInitialDataFromDataTable(dtblInitData, intGoodsID);
                if (clsInit != null)
                {
                    decInitQty = clsInit.Qty;
                    decInitUnitCost = clsInit.UnitCost;
                    decInitAmount = clsInit.Amount;
                }
                // A zero opening cost falls back to the first purchase price and then the list
                // price. This cost prices the movements that come before the first purchase.
                if (decInitUnitCost == 0)
                {
                    decInitUnitCost = GetFistPurchasePrice(strGoodsID, decConversationRate);
                    if (decInitUnitCost == 0)
                    {
                        decInitUnitCost = GetLatestPurchasePrice(strGoodsID);
                    }
                }
                decBalanceQty = decInitQty;
                decBalanceAmount = decInitAmount;
                decNowUnitCost = decInitUnitCost;
                // The voucher date string must parse as a date. A failure is caught and returns
                // the cost reached so far.
                dateCurVoucher = DateTime.Parse(strVoucherDate);
                blnIsFind = false;
                if (dtblInOutData == null)
                {
                    // The table is built once for all goods in strAllGoodsIDs together with
                    // dtPurchaseToUpdate, and kept through the ref parameter.
                    dtblInOutData = GetDataTableOfInOutData(strAllGoodsIDs, dtPurchaseToUpdate);
                }
                // dtblInOutData is ordered by goods, so the scan stops at the first row of another
                // goods once this goods has been seen, or at the first row dated after this
                // voucher.
                for (i = 0; i < dtblInOutData.Rows.Count; i++)
                {
                    if (intGoodsID == int.Parse(dtblInOutData.Rows[i]["goods_id"].ToString()))
                    {
                        blnIsFind = true;
                        if (DateTime.Parse(dtblInOutData.Rows[i]["voucher_date"].ToString()) > dateCurVoucher)
                        {
                            break;
                        }
                        intVoucherType = int.Parse(dtblInOutData.Rows[i]["voucher_type_id"].ToString());
                        decQty = decimal.Parse(dtblInOutData.Rows[i]["qty_small_unit"].ToString());
                        // Every row's signed quantity is added, whatever its voucher type.
                        decBalanceQty += decQty;
                        if (intVoucherType == VOUCHER_PURCHASE_INVOICE || intVoucherType == VOUCHER_PURCHASE_RETURN)
                        {
                            // Purchase amounts are rounded to AmountDP, and the rounded freight
                            // amount is added when shipping is enabled.
                            decAmount = gFun.MyRound(decimal.Parse(dtblInOutData.Rows[i]["amount_new"].ToString()), gVar.SysPara.AmountDP);
                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                decAmount += gFun.MyRound(decimal.Parse(dtblInOutData.Rows[i]["amount_freight_new"].ToString()), gVar.SysPara.AmountDP);
                            }
                            decBalanceAmount += decAmount;
                            // The previous balance comes from the row above only when that row is
                            // the same goods. Its balance_qty was written during this scan,
                            // because the scan starts at the goods' first row.
                            if (i > 0 && intGoodsID == int.Parse(dtblInOutData.Rows[i - 1]["goods_id"].ToString()))
                            {
                                decPreBalanceQty = decimal.Parse(dtblInOutData.Rows[i - 1]["balance_qty"].ToString());
                            }
                            else
                            {
                                decPreBalanceQty = 0;
                            }
                            // When the stock was or becomes negative, the row's own unit price is
                            // used; for example amount -60 for quantity -10 gives 6.
                            if (decPreBalanceQty < 0 || decBalanceQty < 0)
                            {
                                decNowUnitCost = gFun.MyRound(Math.Abs(decAmount / decQty), gVar.SysPara.PriceDP);
                            }
                            else if (decBalanceQty != 0)
                            {
                                // For example, a balance of 300 over 50 units gives 6. A balance
                                // quantity of 0 keeps the previous cost.
                                decNowUnitCost = Math.Abs(gFun.MyRound(decBalanceAmount / decBalanceQty, gVar.SysPara.PriceDP));
                            }
                        }
                        else
                        {
                            // Non-purchase rows move value at the current cost, which keeps the
                            // balance amount consistent with the quantity.
                            decAmount = decNowUnitCost * decQty;
                            decBalanceAmount += decAmount;
                        }
                        // Writing the balance back lets the next purchase row of this goods, in
                        // this call or a later one, read it as its previous balance.
                        dtblInOutData.Rows[i]["balance_qty"] = decBalanceQty;
                        // The scan stops at the target row, so the cost reflects every movement up
                        // to and including it.
                        if (int.Parse(dtblInOutData.Rows[i]["row_id"].ToString()) == intRowIDOfStockIO)
                        {
                            break;
                        }
                    }
                    else if (blnIsFind)
                    {
                        break;
                    }
                }
                // A zero or negative result falls back to the list purchase price.
                if (decNowUnitCost <= 0)
                {
                    decNowUnitCost = GetLatestPurchasePrice(strGoodsID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return decNowUnitCost;
        }
    }
}
