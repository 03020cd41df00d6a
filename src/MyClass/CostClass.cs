/*
 * Recalculates moving-average unit costs in stock_io inside one MySQL transaction and copies each
 * purchase's average onto the stock movements dated after it. Saving, deleting or changing initial
 * data only sets row flags. CaculateAllCost first turns is_new marks into update flags, then walks
 * flagged purchase rows in goods, date and row order. It gets each average from
 * CaculateAvgUnitCostForPurchase and writes batched updates that clear the flags. Rows still
 * flagged afterwards get a default cost before the commit, and any failure rolls back. Id lists
 * travel as "(1,2,3)" strings rebuilt from parsed numbers.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class CostClass
    {
        /// <summary>
        /// voucher_type_id values of the purchase rows that get their own average recalculated;
        /// rows of every other type take the average of the purchase before them.
        /// </summary>
        private const int VOUCHER_PURCHASE_INVOICE = 12;
        private const int VOUCHER_PURCHASE_RETURN = 13;
        private const int VOUCHER_PRICE_ADJUST = 31;
        /// <summary>
        /// Value of need_update_purchase_avg_cost and need_update_cost_after_now meaning the row
        /// still has to be recalculated.
        /// </summary>
        private const int NEED_UPDATE_FLAG = 1;
        private const int IS_SMALL_UNIT = 1;
        /// <summary>
        /// Passed as the previous average when a purchase row is the first of its goods in the
        /// flagged table, so the callee gets no average from this pass to build on.
        /// </summary>
        private const decimal INIT_AVG_UNIT_COST = -1m;

        //The usage of below function is to recaculate the average purchase cost of the mcurSelectedGoodsID (In the Purchase), 
        //and then recaculate the stock balance after now qty and unit cost.
        #region Updated cost calculate
        /// <summary>
        /// Culculate all cost about inventory.
        /// The strSepcifyGoodsID usage is to recaculate some goods
        /// </summary>
        /// <param name="blnSpecifySomeGoods">It is false if there does not exsiting specify goods</param>
        /// <param name="strSepcifyGoodsIDsWithBracket">The muliti-goods id with bracket,like this: (1,2,3)</param>
        public static bool CaculateAllCost(int intMsg, UserControl oUC, bool blnSpecifySomeGoods = false, string strSepcifyGoodsIDsWithBracket = null, Window oWindow = null)
        {
            string strSQL;
            string strVoucherDateNew;
            string strAllGoodsIDsWithBracket = "";
            string strSQLAdd = "";
            string strDateStart, strDateEnd;
            decimal decAvgUnitCostLastPurchase, decAvgUnitCostAfterPurchase;
            decimal decQtyPurchase, decAmountPurchase;
            decimal decUnitQtyConversionRate;
            int intRowIDOfStockIO;
            int intGoodsID;
            string strGoodsID;

            DateTime dateVoucher;

            bool blnRet = false;
            // Every write below goes through oTrans, and the finally block commits only when
            // blnRet has become true. Any return false or exception therefore undoes the whole
            // recalculation, flag changes included.
            MySqlTransaction oTrans = null;
            DataTable dtPurchaseNeedUpdateCost;
            DataTable dtPurchaseNeedUpdateCost2 = null;
            DataTable dtblInitData = null;
            DataTable dtblInOutData = null;
            string strAmountColumn;

            ObservableCollection<GoodsClass> colAllGoodsID = new ObservableCollection<GoodsClass>();
            GoodsClass clsGoods;

            int intNumbers = 0;

            try
            {
                // The normalized list is reused below as the SQL filter, as the goods list passed
                // to the cost calculation, and as the filter of the final default-cost step.
                if (blnSpecifySomeGoods)
                {
                    strSepcifyGoodsIDsWithBracket = IDListWithBracket(strSepcifyGoodsIDsWithBracket);
                }
                oTrans = MysqlClass.Connection.BeginTransaction();

                // Progress goes to 2 and 5 here, from 5 to 75 across the purchase rows, then 80 at
                // the end.
                ShowProgress(intMsg, oUC, 2, oWindow);
                // Flags must be raised first, since the query below picks purchase rows by those
                // flags.
                if (!UpdateFlagForNewOrChangedDoc(oTrans, blnSpecifySomeGoods, strSepcifyGoodsIDsWithBracket))
                {
                    return false;
                }
                ShowProgress(intMsg, oUC, 5, oWindow);
                // amount_new is the purchase amount in base currency: taxed_amount or amount,
                // times ex_rate when multi-currency purchasing is on. For example, 100 at rate 7
                // gives 700.
                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    strAmountColumn = "taxed_amount";
                }
                else
                {
                    strAmountColumn = "amount";
                }
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQLAdd = "ex_rate*" + strAmountColumn;
                }
                else
                {
                    strSQLAdd=strAmountColumn;
                }
                strSQLAdd += " as amount_new";
                
                // voucher_date_new holds the date as yyyy-MM-dd HH:mm:ss text for the range
                // comparisons written into SQL below; DISTINCT drops identical joined rows.
                strSQL = "select DISTINCT stock_io.row_id,stock_io.goods_id,voucher_id,voucher_type_id,qty_small_unit";
                strSQL += "," + strSQLAdd;
                strSQL += ",stock_io.is_small_unit,stock_io.voucher_date,DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,"
                   + "avg_unit_cost_su,need_update_purchase_avg_cost,need_update_cost_after_now,goods.unit_conversion_rate,goods.initial_unit_cost"
                   + ",0 as unit_cost_small_unit ";
                // amount_freight_new exists only when shipping in purchasing is enabled, and it is
                // read later under the same setting, so both checks must stay in step.
                if (gVar.SysPara.EnabledShippingInPurchasing)//20160129
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSQLAdd = "ex_rate*amount_freight";
                    }
                    else
                    {
                        strSQLAdd = "amount_freight";
                    }
                    strSQLAdd += " as amount_freight_new";
                    strSQL += "," + strSQLAdd;
                }
                strSQL += " from stock_io "
               + " inner join goods on goods.goods_id=stock_io.goods_id "
               + " where stock_io.owner_id=" + gVar.gstrOwnerID
               + " and stock_io.voucher_type_id in (" + VOUCHER_PURCHASE_INVOICE.ToString() + "," + VOUCHER_PURCHASE_RETURN.ToString() + ") "
               + " and (stock_io.need_update_purchase_avg_cost=1 or stock_io.need_update_cost_after_now=1) ";//20170801 add stock_io.need_update_purchase_avg_cost=1
                if (blnSpecifySomeGoods)
                {
                    strSQL += " and stock_io.goods_id in " + strSepcifyGoodsIDsWithBracket;
                }
                // The loop relies on this order: row i-1 is the previous flagged purchase of the
                // same goods and row i+1 the next one, with same-date rows in row_id order.
                strSQL += " order by stock_io.goods_id,stock_io.voucher_date asc,stock_io.row_id asc ";

                dtPurchaseNeedUpdateCost = MysqlClass.GetDataTable(strSQL);
                colAllGoodsID.Clear();
                // When no goods were specified, the distinct goods list is built from the table,
                // e.g. goods ids 3, 3 and 5 give "(3,5)". With no flagged rows the list stays
                // empty.
                if (dtPurchaseNeedUpdateCost.Rows.Count > 0)
                {
                    if (blnSpecifySomeGoods)
                    {
                        strAllGoodsIDsWithBracket = strSepcifyGoodsIDsWithBracket;
                    }
                    else
                    {
                        strAllGoodsIDsWithBracket = "";
                        for (int i = 0; i < dtPurchaseNeedUpdateCost.Rows.Count; i++)
                        {
                            intGoodsID = int.Parse(dtPurchaseNeedUpdateCost.Rows[i]["goods_id"].ToString());
                            if (!ExsitGoodsID(colAllGoodsID, intGoodsID))
                            {
                                clsGoods = new GoodsClass();
                                clsGoods.GoodsID = intGoodsID;
                                colAllGoodsID.Add(clsGoods);

                                if (strAllGoodsIDsWithBracket.Length > 0)
                                {
                                    strAllGoodsIDsWithBracket += ",";
                                }
                                strAllGoodsIDsWithBracket += intGoodsID.ToString();
                            }
                        }
                        if (strAllGoodsIDsWithBracket.Length > 0)
                        {
                            strAllGoodsIDsWithBracket = "(" + strAllGoodsIDsWithBracket + ")";
                        }
                    }
                }
                //strAllGoodsIDsWithBracket:"(1,2,3,4)"

                strSQLAdd = "";
                if (dtPurchaseNeedUpdateCost.Rows.Count > 0)//dtPurchaseNeedUpdateCost
                {
                    for (int i = 0; i < dtPurchaseNeedUpdateCost.Rows.Count; i++)
                    {
                        intRowIDOfStockIO = int.Parse(dtPurchaseNeedUpdateCost.Rows[i]["row_id"].ToString());
                        strGoodsID = dtPurchaseNeedUpdateCost.Rows[i]["goods_id"].ToString();
                        intGoodsID = int.Parse(strGoodsID);
                        dateVoucher = Convert.ToDateTime(dtPurchaseNeedUpdateCost.Rows[i]["voucher_date"]);
                        strVoucherDateNew = dtPurchaseNeedUpdateCost.Rows[i]["voucher_date_new"].ToString();

                        if (int.Parse(dtPurchaseNeedUpdateCost.Rows[i]["is_small_unit"].ToString()) != IS_SMALL_UNIT)
                        {
                            decUnitQtyConversionRate = decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i]["unit_conversion_rate"].ToString());
                        }

                        int intNeedUpdatePurcationAvgCost = int.Parse(dtPurchaseNeedUpdateCost.Rows[i]["need_update_purchase_avg_cost"].ToString());
                        int intNeedUpdateCostAfterNow = int.Parse(dtPurchaseNeedUpdateCost.Rows[i]["need_update_cost_after_now"].ToString());
                        // Rows whose own average is stale get a new one; rows flagged only
                        // after-now keep their stored average and just pass it on below.
                        if (intNeedUpdatePurcationAvgCost == NEED_UPDATE_FLAG)
                        {
                            decQtyPurchase = decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i]["qty_small_unit"].ToString());
                            decAmountPurchase = decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i]["amount_new"].ToString());
                            if (gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                decAmountPurchase += decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i]["amount_freight_new"].ToString());
                            }

                            // The previous average comes from row i-1 only when that row is the
                            // same goods. If row i-1 was recalculated, its value was overwritten
                            // right after its call, so averages chain through a goods' purchases
                            // in date order.
                            if (i == 0)
                            {
                                decAvgUnitCostLastPurchase = INIT_AVG_UNIT_COST;
                            }
                            else if (intGoodsID == int.Parse(dtPurchaseNeedUpdateCost.Rows[i - 1]["goods_id"].ToString()))
                            {
                                decAvgUnitCostLastPurchase = decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i - 1]["avg_unit_cost_su"].ToString());
                            }
                            else
                            {
                                decAvgUnitCostLastPurchase = INIT_AVG_UNIT_COST;
                            }
                            // dtblInitData and dtblInOutData are passed by ref, so whatever the
                            // callee stores in them stays available for later rows.
                            decAvgUnitCostAfterPurchase = CaculateAvgUnitCostForPurchase(strGoodsID, strVoucherDateNew,
                                dateVoucher, i, intRowIDOfStockIO, decAvgUnitCostLastPurchase, decQtyPurchase, decAmountPurchase, 1m, strAllGoodsIDsWithBracket, dtPurchaseNeedUpdateCost, dtPurchaseNeedUpdateCost2, ref dtblInitData, ref dtblInOutData);
                            dtPurchaseNeedUpdateCost.Rows[i]["avg_unit_cost_su"] = decAvgUnitCostAfterPurchase;

                            intNumbers++;

                            if (strSQLAdd.Length > 0)
                            {
                                strSQLAdd += ";";
                            }
                            // Statements are collected into one semicolon-separated batch, and
                            // intNumbers counts them for the flush below.
                            strSQLAdd += "update stock_io set avg_unit_cost_su=" + gFun.StandardSQLNumber(decAvgUnitCostAfterPurchase.ToString())
                                + ",need_update_purchase_avg_cost=0,need_update_cost_after_now=0 where row_id="
                                + intRowIDOfStockIO.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                        }
                        else
                        {
                            // Rounded to UnitCostDP before it is copied onto later rows.
                            decAvgUnitCostAfterPurchase = gFun.MyRound(decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i]["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);
                            // Only the after-now flag is cleared here; the purchase's own average
                            // stays as stored.
                            if (intNeedUpdateCostAfterNow == NEED_UPDATE_FLAG)
                            {
                                intNumbers++;
                                if (strSQLAdd.Length > 0)
                                {
                                    strSQLAdd += ";";
                                }
                                strSQLAdd += "update stock_io set  need_update_cost_after_now=0 where row_id="
                                + intRowIDOfStockIO.ToString() + " and owner_id=" + gVar.gstrOwnerID;
                            }
                        }
                        // Copies the average onto the goods' non-purchase rows dated from this
                        // purchase's date up to, but not including, the next flagged purchase row
                        // of the same goods. For flagged purchases A then B of one goods, A's
                        // average covers rows from A's date to just before B's, and B's covers
                        // every row from B's date on. Both flags are cleared on these rows too,
                        // which keeps them out of the default-cost step at the end.
                        if (intNeedUpdateCostAfterNow == NEED_UPDATE_FLAG)
                        {
                            decUnitQtyConversionRate = decimal.Parse(dtPurchaseNeedUpdateCost.Rows[i]["unit_conversion_rate"].ToString());
                            strDateStart = strVoucherDateNew;
                            strDateEnd = null;
                            // The next row bounds the range only if it exists and belongs to the
                            // same goods; the ids are compared as strings taken from the same
                            // column.
                            if ((i + 1 <= dtPurchaseNeedUpdateCost.Rows.Count - 1) && strGoodsID.Equals(dtPurchaseNeedUpdateCost.Rows[i + 1]["goods_id"].ToString()))
                            {
                                strDateEnd = dtPurchaseNeedUpdateCost.Rows[i + 1]["voucher_date_new"].ToString();
                            }
                            intNumbers++;
                            if (strSQLAdd.Length > 0)
                            {
                                strSQLAdd += ";";
                            }
                            strSQLAdd += "update stock_io set avg_unit_cost_su=" + gFun.StandardSQLNumber(decAvgUnitCostAfterPurchase.ToString())
                                + ",need_update_cost_after_now=0 ,need_update_purchase_avg_cost=0 " //20170801 add need_update_purchase_avg_cost=0
                                + " where owner_id=" + gVar.gstrOwnerID
                                + " and goods_id=" + strGoodsID
                                + " and voucher_type_id not in (" + VOUCHER_PURCHASE_INVOICE.ToString() + "," + VOUCHER_PURCHASE_RETURN.ToString() + ") and voucher_date>=" + gFun.SngQuote(strDateStart);
                            if (strDateEnd != null)
                            {
                                strSQLAdd += " and voucher_date<" + gFun.SngQuote(strDateEnd);
                            }
                            // At this check, once intNumbers reaches gConst.MAX_NUMBER_OF_SQL, the
                            // batch is sent and reset. A negative ExecuteSQL result aborts and
                            // rolls everything back.
                            if (intNumbers >= gConst.MAX_NUMBER_OF_SQL)
                            {
                                if (MysqlClass.ExecuteSQL(strSQLAdd, oTrans, false) < 0)
                                {
                                    return false;
                                }
                                intNumbers = 0;
                                strSQLAdd = "";
                            }
                        }
                        // (i + 1) * 100 / Count is integer division before the 0.7 factor. With 3
                        // rows the first step is 100 / 3 = 33, giving 5 + 23.1 = 28.1, and the
                        // last row always gives 75.
                        ShowProgress(intMsg, oUC, 5 + (i + 1) * 100 / dtPurchaseNeedUpdateCost.Rows.Count * 0.7, oWindow);
                    }
                }

                // Sends the statements left after the last full batch.
                if (strSQLAdd.Length > 0)
                {
                    if (MysqlClass.ExecuteSQL(strSQLAdd, oTrans, false) < 0)
                    {
                        return false;
                    }
                }
                // Non-purchase rows still flagged were reached by no purchase range above and get
                // a default cost from the goods record.
                if (!UpdateOutCostIfDonotExistAnyPI(oTrans, blnSpecifySomeGoods, strSepcifyGoodsIDsWithBracket))
                {
                    return false;
                }
                ShowProgress(intMsg, oUC, 80, oWindow);
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oTrans != null)
                {
                    if (blnRet)
                    {
                        oTrans.Commit();
                    }
                    else
                    {
                        oTrans.Rollback();
                    }
                }
            }
            return blnRet;
        }
        // <param name="strAllGoodsIDs">strAllGoodsIDs:"(1,2,3,4)"</param>
        private static DataTable GetDataTableNoNeedUpdateAvgUnitCostOfPurchase(string strAllGoodsIDs)
        {
            // Loads purchase invoice rows of the listed goods whose average is already settled
            // (need_update_purchase_avg_cost=0), newest first within each goods. This is the order
            // GetUnitCostOfLastPurchase scans in. Returns null if the query throws.
            DataTable dt = null;
            try
            {
                dt = MysqlClass.GetDataTable("select DISTINCT goods_id,voucher_date,avg_unit_cost_su from stock_io "
                + " where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id =" + VOUCHER_PURCHASE_INVOICE.ToString()
                + " and need_update_purchase_avg_cost=0 "
                + " and goods_id in " + IDListWithBracket(strAllGoodsIDs) + " order by goods_id,voucher_date desc");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }
        // <param name="strAllGoodsIDs">strAllGoodsIDs:"(1,2,3,4)"</param>
        public static DataTable GetDataTableOfInitData(string strAllGoodsIDs)
        {
            // Loads initial quantity, unit cost and amount of the listed goods, the columns
            // GetInitialDataFromDataTable reads; returns null if the query throws.
            DataTable dt = null;
            try
            {
                dt = MysqlClass.GetDataTable("select goods_id,initial_qty,initial_unit_cost,initial_amount from goods " +
                      " where goods_id in " + IDListWithBracket(strAllGoodsIDs) + " and owner_id=" + gVar.gstrOwnerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }
        //strAllGoodsIDs:"(1,2,3,4)"
        public static DataTable GetDataTableOfInOutData(string strAllGoodsIDs, DataTable dtPurchaseToUpdate)
        {
            // Loads every stock_io row of the listed goods except inventory transfers, ordered by
            // goods, date and row. Only rows dated from the earliest to the latest voucher_date in
            // dtPurchaseToUpdate are read, both ends included. Amount columns follow the same tax,
            // currency and freight settings as CaculateAllCost, and balance_qty is a zero column
            // added to each row. An empty dtPurchaseToUpdate makes Rows[0] throw, so null is
            // returned.
            int i;
            string strSQL, strAmountColumn;
            string strAddTaxQuery = "";
            string strAddFreightQuery = "";

            DateTime dateStart, dateEnd, dateTime;
            string strDateStart = null;
            string strDateEnd = null;
            DataTable dtblInOutData = null;
            try
            {
                dateStart = DateTime.Parse(dtPurchaseToUpdate.Rows[0]["voucher_date"].ToString());
                dateEnd = dateStart;
                if (gVar.SysPara.EnabledPurchaseTax)
                {
                    strAmountColumn = "taxed_amount";
                }
                else
                {
                    strAmountColumn = "amount";
                }
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strAddTaxQuery = "ex_rate*" + strAmountColumn;
                }
                else
                {
                    strAddTaxQuery = strAmountColumn;
                }
                strAddTaxQuery += " as amount_new";
                if (gVar.SysPara.EnabledShippingInPurchasing)//20160129
                {
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        // The leading comma belongs to this fragment because it is appended to the
                        // select list as it stands.
                        strAddFreightQuery = ",ex_rate*amount_freight";
                    }
                    else
                    {
                        strAddFreightQuery = ",amount_freight";
                    }
                    strAddFreightQuery += " as amount_freight_new";
                }
                // Finds the earliest and latest voucher_date among the rows; dates d3, d1 and d5
                // give the window d1 to d5.
                for (i = 0; i < dtPurchaseToUpdate.Rows.Count; i++)
                {
                    dateTime = DateTime.Parse(dtPurchaseToUpdate.Rows[i]["voucher_date"].ToString());
                    if (i == 0)
                    {
                        dateStart = dateTime;
                        dateEnd = dateTime;
                    }
                    else
                    {
                        if (dateTime < dateStart)
                        {
                            dateStart = dateTime;
                        }
                        if (dateTime > dateEnd)
                        {
                            dateEnd = dateTime;
                        }
                    }
                }
                strDateStart = gFun.FormatDateTime(dateStart, false, false);
                strDateEnd = gFun.FormatDateTime(dateEnd, false, false);

                strSQL = "select goods_id,row_id,voucher_id,voucher_date,voucher_type_id,is_small_unit,  qty_small_unit";
                strSQL += "," + strAddTaxQuery;//20170918
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    strSQL += strAddFreightQuery;
                }
                strSQL += ",0 as balance_qty";
                strSQL += " from stock_io "
                + " where goods_id in " + IDListWithBracket(strAllGoodsIDs)
                + " and owner_id=" + gVar.gstrOwnerID
                + " and voucher_date>=" + gFun.SngQuote(strDateStart) + " and voucher_date<=" + gFun.SngQuote(strDateEnd)
                + " and voucher_type_id!=" + gConst.DOC_TYPE_INVENTORY_TRANSFER.ToString()
                + " order by goods_id,voucher_date asc,row_id asc";
                dtblInOutData = MysqlClass.GetDataTable(strSQL);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dtblInOutData;
        }
        /// <summary>
        /// Linear search of the goods list by GoodsID; it returns false for an empty list.
        /// </summary>
        private static bool ExsitGoodsID(ObservableCollection<GoodsClass> colAllGoodsID, int intCurGoodsID)
        {
            bool blnRet = false;
            try
            {
                for (int i = 0; i < colAllGoodsID.Count; i++)
                {
                    if (intCurGoodsID == colAllGoodsID[i].GoodsID)
                    {
                        blnRet = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        private static void ShowProgress(int intMsg, UserControl oUC, double dblProgress, Window oWindow = null)
        {
            try
            {
                // With neither a control nor a window there is nothing to update.
                if (oUC == null && oWindow == null)
                {
                    return;
                }
                // The message id picks the control type to cast to. Only MSG_ID_RECALCULATE_COST
                // uses oWindow, and an unlisted id does nothing.
                switch (intMsg)
                {
                    case gConst.MSG_ID_GROSS_PROFIT:
                        (oUC as Finance.GrossProfit).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_NET_PROFIT:
                        (oUC as Finance.NetProfit).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST:
                        (oUC as Inventory.InternalGoodsIssueList).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST:
                        (oUC as Inventory.InventoryAdjustmentList).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_INVENTORY_REPORT:
                        (oUC as Inventory.InventoryReport).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_INVENTORY_DETAIL_REPORT:
                        (oUC as Inventory.InventoryDetails).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY:
                        (oUC as Inventory.StockInOutSummary).ShowProgressBar(dblProgress);
                        break;
                    case gConst.MSG_ID_RECALCULATE_COST:
                        (oWindow as Settings.RecalculateCostWindow).ShowProgressBar(dblProgress);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns row_id and formatted date of the first row of the goods in dtReceiveItems, or
        /// null when it has none. UpdateFlagForNewOrChangedDoc sorts that table by voucher_date
        /// descending, so the hit is the goods' latest qualifying purchase invoice.
        /// </summary>
        private static RowIDAndDateClass GetRowIDAndDateFromDataTableReceiveItems(DataTable dtReceiveItems, int intCurGoodsID)
        {
            string strRowID = null, strDate = null;
            int i;
            RowIDAndDateClass clsInfo = null;
            try
            {
                //20110414增加对商品是否有入库单进行判断，如果没有就表示该商品是期初成本
                for (i = 0; i < dtReceiveItems.Rows.Count; i++)
                {
                    if (int.Parse(dtReceiveItems.Rows[i]["goods_id"].ToString()) == intCurGoodsID)
                    {
                        strRowID = dtReceiveItems.Rows[i]["row_id"].ToString();
                        strDate = dtReceiveItems.Rows[i]["voucher_date_new"].ToString();
                        clsInfo = new RowIDAndDateClass();
                        clsInfo.RowID = strRowID;
                        clsInfo.Date = strDate;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return clsInfo;
        }
        #endregion

        //需要更新的所有单据标志自动更新，适用于新增单据或者删除里面单据（将新增或者删除的单据里面的所有商品在系统的最后一次进货单里面的成本设为需要更新）
        #region New function calculate cost
        public static bool UpdateFlagForNewOrChangedDoc(MySqlTransaction trans, bool blnSpecifyGoods = false, string strSepcifyGoodsID = null)
        {
            // Per goods with new non-purchase rows, finds its earliest such date and the latest
            // purchase invoice on or before it. It flags that invoice and every later-dated row of
            // the goods, clearing is_new on the latter; a goods with no such invoice has all its
            // rows flagged. Example: goods 7 has a new issue at T and its latest invoice by T is
            // row 40 dated D. Row 40 then gets need_update_cost_after_now=1, and rows of goods 7
            // dated D or later, other than 40, get it with is_new=0.
            string strSQL, strForUpdateSQLAll, strForUpdateSQLAdded, strForUpdateSQLAllWhere, strForUpdateSQLAddedWhere, strRowID, strDate, strNewDocGoodsID, strNewDocVoucherDate, strNewDocCondition;
            DataTable dtNewDocInputData, dtReceiveItems = null;
            int i;
            int intNumbers = 0;
            bool blnRet = false;
            try
            {
                //找出由于非进货操作类型因新删除或需要重新计算的所有商品ID和其对应的需要重新计算的起始日期
                strSQL = "select distinct goods_id,DATE_FORMAT(min(voucher_date),'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                     " from stock_io where owner_id=" + gVar.gstrOwnerID
                     + " and voucher_type_id not in (" + VOUCHER_PURCHASE_INVOICE.ToString() + "," + VOUCHER_PURCHASE_RETURN.ToString() + ") "
                     + " and is_new=1 ";
                if (blnSpecifyGoods)
                {
                    strSQL += " and goods_id in " + IDListWithBracket(strSepcifyGoodsID);
                }
                strSQL += " group by goods_id order by goods_id ";

                dtNewDocInputData = MysqlClass.GetDataTable(strSQL);
                // With no new rows there is nothing to flag, and the method reports success.
                if (dtNewDocInputData.Rows.Count == 0)
                {
                    blnRet = true;
                    return blnRet;
                }

                strNewDocCondition = "";
                // Builds one OR-ed clause per goods, so the invoice query reads only invoices
                // dated up to that goods' earliest new row.
                for (i = 0; i < dtNewDocInputData.Rows.Count; i++)
                {
                    strNewDocGoodsID = dtNewDocInputData.Rows[i]["goods_id"].ToString();
                    strNewDocVoucherDate = dtNewDocInputData.Rows[i]["voucher_date_new"].ToString();
                    if (i > 0)
                    {
                        strNewDocCondition += " or ";
                    }
                    strNewDocCondition += " (goods_id=" + strNewDocGoodsID
                        + " and voucher_date<=" + gFun.SngQuote(strNewDocVoucherDate) + ")";
                }
                if (dtNewDocInputData.Rows.Count > 0)
                {
                    strSQL = "select row_id,DATE_FORMAT(voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new,goods_id " +
                    " from stock_io where owner_id=" + gVar.gstrOwnerID
                    + " and voucher_type_id=" + VOUCHER_PURCHASE_INVOICE.ToString();

                    strNewDocCondition = " and (" + strNewDocCondition + ")";
                    strSQL += strNewDocCondition;
                    // Newest first across all goods, so the first match per goods in
                    // GetRowIDAndDateFromDataTableReceiveItems is its latest qualifying invoice.
                    strSQL += " order by voucher_date desc ";
                    dtReceiveItems = MysqlClass.GetDataTable(strSQL);
                }
                intNumbers = 0;
                strForUpdateSQLAll = "update stock_io set need_update_cost_after_now=1 "
                    + " where owner_id="
                    + gVar.gstrOwnerID;
                strForUpdateSQLAdded = "update stock_io set "
                    + " need_update_cost_after_now=1,is_new=0 where owner_id=" + gVar.gstrOwnerID;
                strForUpdateSQLAllWhere = "";
                strForUpdateSQLAddedWhere = "";
                for (i = 0; i < dtNewDocInputData.Rows.Count; i++)
                {
                    strNewDocGoodsID = dtNewDocInputData.Rows[i]["goods_id"].ToString();
                    RowIDAndDateClass clsRes= GetRowIDAndDateFromDataTableReceiveItems(dtReceiveItems, int.Parse(strNewDocGoodsID));
                    if (clsRes == null)//20140415add
                    {
                        strRowID = null;
                        strDate = null;
                    }
                    else
                    {
                        strRowID = clsRes.RowID;
                        strDate = clsRes.Date;
                    }

                    // The first clause opens the bracket and later ones are joined with or; the
                    // bracket is closed just before each statement is sent.
                    if (strForUpdateSQLAllWhere.Length <= 0)
                    {
                        strForUpdateSQLAllWhere = " and (";
                    }
                    else
                    {
                        strForUpdateSQLAllWhere += " or ";
                    }
                    strForUpdateSQLAllWhere += " (goods_id=" + strNewDocGoodsID;
                    if (strRowID != null)
                    {
                        strForUpdateSQLAllWhere += " and row_id=" + strRowID;
                    }
                    strForUpdateSQLAllWhere += ")";

                    if (strForUpdateSQLAddedWhere.Length <= 0)
                    {
                        strForUpdateSQLAddedWhere = " and (";
                    }
                    else
                    {
                        strForUpdateSQLAddedWhere += " or ";
                    }
                    strForUpdateSQLAddedWhere += " (goods_id=" + strNewDocGoodsID;
                    // Without an invoice, the clause is just the goods id, so every row of that
                    // goods is flagged and loses is_new. Each new non-purchase row of the goods is
                    // dated on or after the invoice date, so this statement clears all their
                    // is_new marks.
                    if ((strRowID != null) && (strDate != null))
                    {
                        strForUpdateSQLAddedWhere += " and row_id!=" + strRowID + " and voucher_date>=" + gFun.SngQuote(strDate);
                    }
                    strForUpdateSQLAddedWhere += ")";

                    intNumbers++;
                    // Every 500 goods both statements are sent and their clauses restarted, which
                    // keeps each where clause bounded; the same sending repeats after the loop for
                    // the remainder.
                    if (intNumbers >= 500)
                    {
                        if (strForUpdateSQLAllWhere.Length > 0)
                        {
                            strForUpdateSQLAllWhere += ")";
                            if (MysqlClass.ExecuteSQL(strForUpdateSQLAll + strForUpdateSQLAllWhere, trans, false) < 0)
                            {
                                return false;
                            }
                        }
                        if (strForUpdateSQLAddedWhere.Length > 0)
                        {
                            strForUpdateSQLAddedWhere += ")";
                            if (MysqlClass.ExecuteSQL(strForUpdateSQLAdded + strForUpdateSQLAddedWhere, trans, false) < 0)
                            {
                                return false;
                            }
                        }
                        intNumbers = 0;
                        strForUpdateSQLAllWhere = "";
                        strForUpdateSQLAddedWhere = "";
                    }
                }
                if (strForUpdateSQLAllWhere.Length > 0)
                {
                    strForUpdateSQLAllWhere += ")";
                    if (MysqlClass.ExecuteSQL(strForUpdateSQLAll + strForUpdateSQLAllWhere, trans, false) < 0)
                    {
                        return false;
                    }
                }
                if (strForUpdateSQLAddedWhere.Length > 0)
                {
                    strForUpdateSQLAddedWhere += ")";
                    if (MysqlClass.ExecuteSQL(strForUpdateSQLAdded + strForUpdateSQLAddedWhere, trans, false) < 0)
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

        #region ChangeInitialCost
        /// <summary>
        /// Flags every row of the listed goods, whatever its date, for a full recalculation and
        /// clears is_new. With every row flagged, UpdateFlagForNewOrChangedDoc would have nothing
        /// to add.
        /// </summary>
        public static bool UpdateFlagWhenChangeInitialData(MySqlTransaction trans, string strAllGoodsIDs)
        {
            bool blnRet = false;
            try
            {
                strAllGoodsIDs = IDListWithBracket(strAllGoodsIDs);
                if (MysqlClass.ExecuteSQL("update stock_io set need_update_purchase_avg_cost=1,need_update_cost_after_now=1,is_new = 0 "
                + " where owner_id=" + gVar.gstrOwnerID
                + " and goods_id in " + strAllGoodsIDs
               , trans, false) < 0)
                {
                    return false;
                }
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        //供删除参考
        //strVoucherDate格式为："2007-12-01 09:30:00"
        public static bool UpdateFlagWhenDeleteVoucher(MySqlTransaction trans, string strVoucherDate, int intVoucherTypeID, string strVoucherID)
        {
            // Must run before the voucher's stock_io rows are deleted, because it reads them to
            // find the goods involved. Finding none returns true without flagging anything. Rows
            // of those goods dated from strVoucherDate on are then flagged the same way as for a
            // save.
            bool blnRet = false;
            try
            {
                string strDeleteGoodsID = GetAllGoodsIDWhenDeleteVoucher(intVoucherTypeID, strVoucherID);
                if (strDeleteGoodsID == null)
                {
                    return true;
                }
                blnRet = UpdateFlagAfterDateWhenSave(trans, strDeleteGoodsID, strVoucherDate, intVoucherTypeID, strVoucherID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }
        //在保存时，需要更新的商品标志重新标记为需要更新
        //strVoucherDate格式为："2007-12-01 09:30:00"
        public static bool UpdateFlagAfterDateWhenSave(MySqlTransaction trans, string strAllGoodsIDs, string strVoucherDate, int intVoucherTypeID, string strVoucherID)
        {
            // Flags rows of the listed goods dated from strVoucherDate on, and skips rows already
            // carrying both flags. It then marks the non-purchase ones among them is_new. The next
            // CaculateAllCost, through UpdateFlagForNewOrChangedDoc, then also flags the purchase
            // invoice preceding them.
            bool blnRet = false;
            try
            {
                strAllGoodsIDs = IDListWithBracket(strAllGoodsIDs);
                if (MysqlClass.ExecuteSQL("update stock_io set need_update_purchase_avg_cost=1,need_update_cost_after_now=1 "
                + " where owner_id=" + gVar.gstrOwnerID
                + " and goods_id in " + strAllGoodsIDs
                + " and voucher_date>=" + gFun.SngQuote(strVoucherDate)
                + " and (need_update_purchase_avg_cost=0 || need_update_cost_after_now=0) ", trans, false) < 0)//20170801 add need_update_purchase_avg_cost=1
                {
                    return false;
                }
                // Purchase invoices and returns are left out, since UpdateFlagForNewOrChangedDoc
                // looks for is_new only among other voucher types.
                if (MysqlClass.ExecuteSQL("update stock_io set is_new = 1 "
                + " where owner_id=" + gVar.gstrOwnerID
                + " and goods_id in " + strAllGoodsIDs
                + " and voucher_type_id!=" + VOUCHER_PURCHASE_INVOICE.ToString()
                + " and voucher_type_id!=" + VOUCHER_PURCHASE_RETURN.ToString()
                + " and voucher_date>=" + gFun.SngQuote(strVoucherDate) + " and is_new=0", trans, false) < 0)
                {
                    return false;
                }
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        #region Common function
        /// <summary>
        /// Returns the distinct goods ids of one voucher as "(a,b)", null when it has none, and the
        /// empty string if the query throws.
        /// </summary>
        public static string GetAllGoodsIDWhenDeleteVoucher(int intVoucherTypeID, string strVoucherID)
        {
            string strAllGoodsIDAdd = "";
            try
            {
                DataTable dtGoodsID = MysqlClass.GetDataTable("select distinct goods_id " +
                       " from stock_io where owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + intVoucherTypeID.ToString() +
                       " and voucher_id =" + NumericID(strVoucherID));
                // DBNull ids are dropped before joining, so a voucher whose rows carry no goods id
                // yields null, not "()".
                strAllGoodsIDAdd = String.Join(",", dtGoodsID.Rows.Cast<DataRow>().Where(r => r[0] != DBNull.Value).Select(r => r[0].ToString()));
                if (strAllGoodsIDAdd != null && strAllGoodsIDAdd.Length > 0)
                {
                    strAllGoodsIDAdd = "(" + strAllGoodsIDAdd + ")";
                }
                else
                {
                    strAllGoodsIDAdd = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strAllGoodsIDAdd;
        }

        //"(1,2,3)" -> "(1,2,3)", every id must be a number
        private static string IDListWithBracket(string strIDsWithBracket)
        {
            // Strips one outer pair of brackets, then reparses every comma-separated id as a long.
            // For example, " (1, 02,3) " becomes "(1,2,3)" and "4,5" becomes "(4,5)". An empty or
            // non-numeric item, or a null argument, throws, and every caller's catch block turns
            // that into failure.
            string strIDs = strIDsWithBracket.Trim();
            if (strIDs.StartsWith("(") && strIDs.EndsWith(")"))
            {
                strIDs = strIDs.Substring(1, strIDs.Length - 2);
            }
            string[] arrIDs = strIDs.Split(',');
            for (int i = 0; i < arrIDs.Length; i++)
            {
                arrIDs[i] = NumericID(arrIDs[i]);
            }
            return "(" + string.Join(",", arrIDs) + ")";
        }

        /// <summary>
        /// Trims the id, parses it as a long and returns its plain digits, so only a number reaches
        /// the SQL text; any other input throws.
        /// </summary>
        private static string NumericID(string strID)
        {
            return long.Parse(strID.Trim()).ToString();
        }
        #endregion
        #endregion
    }
}
