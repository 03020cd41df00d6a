/*
 * Recomputes shipped quantities and statuses of sales orders from stock movements, and fills and
 * recalculates the price, amount and tax fields of GoodsChoseClass rows. The shipment path runs in
 * three steps through a caller's transaction: it zeroes the figures of the listed orders, writes
 * per-line sums taken from stock_io back into so_detail, then sets each order's total and a status
 * derived from how many of its detail rows are fully shipped. The pricing path looks up a
 * primary-currency base price, either a customer exclusive price or a goods price-level column
 * times a discount rate. It caches that price on the row for the current unit size, divides it by
 * the exchange rate, and splits the result into net, taxed and tax figures. UpdatePrice and
 * UpdateAmount recompute dependent fields after a single edit, with the caller choosing which
 * fields drive which. The methods catch their own exceptions, show the message in a message box,
 * and report false, zero or an empty string.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static seltalor.MyClass.CurrencyClass;

namespace seltalor.MyClass
{
    /// <summary>
    /// Static helpers with no state of their own; they share the global settings in gVar.SysPara
    /// and the connection in MysqlClass.Connection.
    /// </summary>
    class SalesClass
    {
        /// <summary>
        /// strAllSOID is a comma-separated list of order IDs; null or empty returns true without
        /// touching the database. Writes go through trans, which the method never commits or rolls
        /// back. Any negative ExecuteSQL result or any exception returns false.
        /// </summary>
        public static bool UpdateSalesShippedQtyMultipleSO(MySqlTransaction trans, string strAllSOID)
        {
            string strSQL = "";
            string strOrderQty;
            string strShippedQty;
            string strGoodsID;
            string strUnitID;
            // Sentinel value only; the grouping loop overwrites it at index 0 before comparing.
            string strTempSOIDNew = "-1";
            string strRowIDOfSoDetail;
            MySqlDataReader mySQLDr = null;
            // Set only when the loop reaches its last row, so the group still open at that point
            // is flushed into mColUpdateTotalShipQty.
            bool blnAddOrUpdateSOShippedQty = false;
            int intStatus = 0;
            int intTotalRow=0;
            int intTotalComplete=0;
            int intI;
            decimal decTotalShippedQty = 0;

            try
            {
                if (strAllSOID == null || strAllSOID.Length <= 0)
                {
                    return true;
                }

                // Each item is parsed as a long, so a list like " 12,'7'" becomes "12,7" before it
                // is spliced into the IN clauses below. A non-numeric item throws, lands in the
                // catch and returns false.
                strAllSOID = NormalizeIDList(strAllSOID);

                TotalShipQtyClass myShipQty;
                ObservableCollection<UpdateShipQtyClass> mColUpdateSOTotalShipQty = new ObservableCollection<UpdateShipQtyClass>();
                mColUpdateSOTotalShipQty.Clear();
                ObservableCollection<TotalShipQtyClass> mColUpdateTotalShipQty = new ObservableCollection<TotalShipQtyClass>();
                mColUpdateTotalShipQty.Clear();


                // Zeroing first means order lines with no stock movement end at 0 and orders with
                // no movement keep the not-started status. The two statements are sent as one
                // semicolon-joined batch.
                strSQL = "update so_detail set shipped_qty=0 where soid in (" + strAllSOID + ") and owner_id=" + gVar.gstrOwnerID;
                strSQL += ";";
                strSQL += "update so set total_shiped_qty=0,status_id=" + gConst.STATUS_NOT_STARTED_YET.ToString() + " where soid in (" + strAllSOID + ") and owner_id=" + gVar.gstrOwnerID;

                // ExecuteSQL signals failure with a negative result; the method stops before any
                // shipped figure is written.
                if ( MysqlClass.ExecuteSQL(  strSQL, trans, false) < 0)
                {
                    return false;
                }

                // Stock movements are outflows, so sum(-qty) turns them into a positive shipped
                // quantity. Both sales and sales-return vouchers count. The rows are sorted by soid
                // so that the grouping loop below sees each order's lines together.
                mySQLDr = new MySqlCommand("SELECT soid,goods_id,unit_id,row_id_of_so_detail,sum(-qty) as total_shipped  FROM stock_io  where soid in (" + strAllSOID + ") and " +
                       "voucher_type_id in  (" + gConst.DOC_TYPE_SB.ToString() + "," + gConst.DOC_TYPE_SR.ToString() + ") group by soid,goods_id,unit_id,row_id_of_so_detail  " +
                       " order by soid,goods_id,row_id_of_so_detail ", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();


                // Each grouped movement row becomes one UpdateShipQtyClass, kept as strings, in
                // the soid order the query returns.
                while (mySQLDr.Read())
                {
                    strTempSOIDNew = mySQLDr["soid"].ToString();
                    strGoodsID = mySQLDr["goods_id"].ToString();
                    strShippedQty = mySQLDr["total_shipped"].ToString();

                    // A NULL sum reads as DBNull, whose ToString is empty, so it is stored as "0"
                    // and later parses cleanly.
                    if (strShippedQty == null || strShippedQty.Length <= 0)
                    {
                        strShippedQty = "0";
                    }

                    strUnitID = mySQLDr["unit_id"].ToString();
                    strRowIDOfSoDetail = mySQLDr["row_id_of_so_detail"].ToString();

                    UpdateShipQtyClass myUpdateQty = new UpdateShipQtyClass();
                    myUpdateQty.SOID = strTempSOIDNew;
                    myUpdateQty.RowIDOfSoDetail = strRowIDOfSoDetail;
                    myUpdateQty.GoodsID = strGoodsID;
                    myUpdateQty.UnitID = strUnitID;
                    myUpdateQty.ShippedQty = strShippedQty;

                    mColUpdateSOTotalShipQty.Add(myUpdateQty);
                }

               // The reader is closed before any further command runs, since MySql.Data allows
               // only one open reader per connection.
               if (mySQLDr != null)
                {
                    if (!mySQLDr.IsClosed)
                    {
                        mySQLDr.Close();
                    }

                    mySQLDr = null;
                }


                // With no movements for any listed order, the zeroing above is the whole result
                // and the method returns true.
                if (mColUpdateSOTotalShipQty.Count > 0)
                {
                    strSQL = "";
                    decTotalShippedQty = 0;
                    strTempSOIDNew = "-1";
                    // One pass does two jobs: it appends a so_detail update for each movement row
                    // and accumulates per-order totals for the second pass.
                    for (intI = 0; intI < mColUpdateSOTotalShipQty.Count; intI++)
                    {
                        if (strSQL.Length > 0)
                        {
                            strSQL += ";";
                        }

                        // The update targets the goods line of that order under the current owner;
                        // unit and row conditions are narrowed below when present.
                        strSQL = strSQL + "update so_detail set shipped_qty=" +
                         gFun.StandardSQLNumber(mColUpdateSOTotalShipQty[intI].ShippedQty) +
                             " where goods_id=" + mColUpdateSOTotalShipQty[intI].GoodsID + " and soid=" + mColUpdateSOTotalShipQty[intI].SOID +
                             " and owner_id=" + gVar.gstrOwnerID;

                        // An empty UnitID comes from a NULL unit_id in stock_io; the unit
                        // condition is then left off and the update covers every unit of that
                        // goods.
                        if (mColUpdateSOTotalShipQty[intI].UnitID.Length > 0)
                        {
                            strSQL = strSQL + " and unit_id=" + mColUpdateSOTotalShipQty[intI].UnitID;
                        }
                        //不要随便更改这个更新条件 2011-1-15
                        if (mColUpdateSOTotalShipQty[intI].RowIDOfSoDetail != null && int.Parse(mColUpdateSOTotalShipQty[intI].RowIDOfSoDetail) >= 0)
                        {
                            // A row id of 0 or more pins the update to a single detail row; a
                            // negative one leaves it covering every matching goods line of the
                            // order.
                            strSQL = strSQL + " and row_id=" + mColUpdateSOTotalShipQty[intI].RowIDOfSoDetail;
                        }

                        // Because rows arrive sorted by soid, a change of SOID closes the previous
                        // order's group. Example: rows (soid 5, qty 2), (5, 3), (8, 4): index 0
                        // opens 5 with 2, index 1 adds to 5, index 2 pushes (5, 5) and opens 8
                        // with 4, and the last-row flush pushes (8, 4).
                        if (intI == 0)
                        {
                            strTempSOIDNew = mColUpdateSOTotalShipQty[intI].SOID;
                            decTotalShippedQty = gFun.MyRound(decimal.Parse(mColUpdateSOTotalShipQty[intI].ShippedQty)
                                        , gVar.SysPara.QtyDP);
                        }
                        else if (int.Parse(strTempSOIDNew) != int.Parse(mColUpdateSOTotalShipQty[intI].SOID))
                        {
                            // SOIDs are compared as integers, so "5" and "05" count as the same
                            // order.
                            myShipQty = new TotalShipQtyClass();
                            myShipQty.SOID = strTempSOIDNew;
                            myShipQty.TotalShippedQty = decTotalShippedQty;
                            mColUpdateTotalShipQty.Add(myShipQty);

                            strTempSOIDNew = mColUpdateSOTotalShipQty[intI].SOID;
                            decTotalShippedQty = gFun.MyRound(decimal.Parse(mColUpdateSOTotalShipQty[intI].ShippedQty) , gVar.SysPara.QtyDP);
                        }
                        else
                        {
                            decTotalShippedQty += gFun.MyRound(decimal.Parse(mColUpdateSOTotalShipQty[intI].ShippedQty)
                                , gVar.SysPara.QtyDP);
                        }

                        // A single row is both the first and the last, so either branch flushes
                        // the only group once.
                        if (mColUpdateSOTotalShipQty.Count == 1)
                        {
                            blnAddOrUpdateSOShippedQty = true;

                        }
                        else if (intI == mColUpdateSOTotalShipQty.Count - 1)
                        {
                            blnAddOrUpdateSOShippedQty = true;
                        }

                        if (blnAddOrUpdateSOShippedQty)
                        {
                            myShipQty = new TotalShipQtyClass();
                            myShipQty.SOID = mColUpdateSOTotalShipQty[intI].SOID;
                            myShipQty.TotalShippedQty = decTotalShippedQty;
                            mColUpdateTotalShipQty.Add(myShipQty);
                        }
                    }

                    // All so_detail updates go to the server as one batch; an empty batch is
                    // skipped.
                    if (strSQL.Length > 0)
                    {
                        if (MysqlClass.ExecuteSQL( strSQL, trans, false) < 0)
                        {
                            return false;
                        }
                    }

                    strSQL = "";
                    // Second pass: one total update and one status update per order, collected
                    // into a single batch.
                    for (intI = 0; intI < mColUpdateTotalShipQty.Count; intI++)
                    {
                        if (strSQL.Length > 0)
                        {
                            strSQL += ";";
                        }

                        strSQL = strSQL + "Update so set  total_shiped_qty=" +
                          gFun.StandardSQLNumber(mColUpdateTotalShipQty[intI].TotalShippedQty.ToString())
                           + " where soid=" + mColUpdateTotalShipQty[intI].SOID;
                        // An order with a total of zero keeps status 0 without reading its
                        // detail rows.
                        if (mColUpdateTotalShipQty[intI].TotalShippedQty == 0)
                        {
                            // The zero-total case skips the detail read below.
                            intStatus = gConst.STATUS_NOT_STARTED_YET;
                        }
                        else
                        {
                            // An order counts as done when every detail row's absolute shipped qty
                            // reaches its absolute order qty, so negative quantities compare by
                            // size. Example: order 10 with shipped 10 counts as complete; order -5
                            // with shipped -3 does not, because 3 < 5.
                            mySQLDr = new MySqlCommand("SELECT row_id,order_qty,shipped_qty FROM so_detail  where soid = " + mColUpdateTotalShipQty[intI].SOID  + " and owner_id=" + gVar.gstrOwnerID + " order by row_id ", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();
  
                            intTotalRow=0;
                           intTotalComplete=0;
                            while (mySQLDr.Read())
                            {
                                intTotalRow++;
                                strOrderQty=mySQLDr["order_qty"].ToString();
                                strShippedQty=mySQLDr["shipped_qty"].ToString();
                                if(Math.Abs(decimal.Parse(strShippedQty))>=Math.Abs(decimal.Parse(strOrderQty)))
                                {
                                    intTotalComplete++;
                                }
                            }
                            if (mySQLDr != null)
                            {
                                if (!mySQLDr.IsClosed)
                                {
                                    mySQLDr.Close();
                                }

                                mySQLDr = null;
                            }

                            // An order with no detail rows gives 0 >= 0 and is marked done.
                            if(intTotalComplete>=intTotalRow)
                            {
                                intStatus=gConst.STATUS_DONE;
                            }
                            else
                            {
                                intStatus=gConst.STATUS_PARTLY_DONE;
                            }

                        }

                        // The status update is appended after the total update with a semicolon,
                        // so each order adds two statements to the batch.
                        if (strSQL.Length > 0)
                        {
                            strSQL += ";";
                        }

                        strSQL = strSQL + "update so set  status_id=" + intStatus.ToString() +
                            " where soid=" + mColUpdateTotalShipQty[intI].SOID + " and owner_id=" + gVar.gstrOwnerID;

                    }

                    if (strSQL.Length > 0)
                    {

                        // Totals and statuses for all orders are written in one call; a failure
                        // returns false and leaves trans to the caller.
                        if (MysqlClass.ExecuteSQL( strSQL, trans, false) < 0)
                        {
                            return false;
                        }
                    }

                }

                return true;
            }
            catch (System.Exception err)
            {
                // The message box shows the exception text and the method reports failure; earlier
                // batches stay inside trans, uncommitted by this method.
                MessageBox.Show(err.Message);
                return false;
            }
            finally
            {
                // Closes a reader left open when an exception interrupts either read loop.
                if (mySQLDr != null)
                {
                    if (!mySQLDr.IsClosed)
                    {
                        mySQLDr.Close();
                    }

                    mySQLDr = null;
                }
            }
        }

        /// <summary>
        /// Splits on commas, trims spaces and single or double quotes, parses each item as a long
        /// and rejoins the numbers. Example: " 3,'15' " gives "3,15". An empty item, such as the
        /// one a trailing comma leaves, throws FormatException.
        /// </summary>
        private static string NormalizeIDList(string strIDs)
        {
            return string.Join(",", strIDs.Split(',')
                .Select(s => long.Parse(s.Trim().Trim('\'', '"').Trim()).ToString()));
        }

        /// <summary>
        /// Reprices every row that has a GoodsID, skipping blank grid rows. The result is true
        /// unless the loop itself throws, because UpdateCurGoodsPricesByExRate handles its own
        /// errors and returns nothing.
        /// </summary>
        public static bool UpdateAllPricesByExRate(ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass oCS, decimal decNewExRate, int intIsTaxInclusive)
        {
            int intI;
            bool blnResult = false;

            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        UpdateCurGoodsPricesByExRate(mcolGoodsChose[intI], oCS, decNewExRate, intIsTaxInclusive);
                    }
                }

                blnResult = true;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Takes the primary-currency price from the row's cache when the ready flag for the
        /// current unit size is set, otherwise from the database without caching it. It then
        /// converts that price by decExRate and fills the net, taxed, tax and displayed fields.
        /// </summary>
        public static void UpdateCurGoodsPricesByExRate(GoodsChoseClass oGoods, CSClass oCS, decimal decExRate, int intIsTaxInclusive)
        {
            decimal decTaxRate;
            decimal decTax = 0;

            try
            {
                if (oGoods.GoodsID == null)
                {
                    return;
                }

                decimal decTempSalesPricePriCurrency;
                decimal decTempSalesPriceForeignCurrency;

                if (oGoods.UsingSmallUnit)
                {
                    if (oGoods.IsReadySalesPriceSUPriCurrency)
                    {
                        decTempSalesPricePriCurrency = oGoods.SalesPriceSUPriCurrency;
                    }
                    else
                    {
                        decTempSalesPricePriCurrency = ReadPricesInPriCurrencyFromDB(oCS.id, oGoods.GoodsID, oGoods.UnitID, oGoods.UsingSmallUnit, oCS.price_level_id, oCS.price_level_for_not_set,oCS.discount_rate);
                    }
                }
                else
                {
                    if (oGoods.IsReadySalesPriceLUPriCurrency)
                    {
                        decTempSalesPricePriCurrency = oGoods.SalesPriceLUPriCurrency;
                    }
                    else
                    {
                        decTempSalesPricePriCurrency = ReadPricesInPriCurrencyFromDB(oCS.id, oGoods.GoodsID, oGoods.UnitID, oGoods.UsingSmallUnit, oCS.price_level_id, oCS.price_level_for_not_set,oCS.discount_rate);
                    }
                }

                // Multi-currency sales divide the primary price by the rate. Example: 700 at rate
                // 7 gives 100. With multi-currency off, or a rate of 0, the primary price is used
                // as is, which also avoids dividing by zero.
                if (gVar.SysPara.EnableMCurrencySales && decExRate != 0)
                {
                    decTempSalesPriceForeignCurrency = gFun.MyRound(decTempSalesPricePriCurrency / decExRate, gVar.SysPara.PriceDP);
                }
                else
                {
                    decTempSalesPriceForeignCurrency = decTempSalesPricePriCurrency;
                }

                // TaxRate is a percent string: "13" becomes 0.13.
                decTaxRate = decimal.Parse(oGoods.TaxRate) / 100;

                // The stored price already includes tax, so the net price is derived from it.
                // Example: 113 at 13% gives 100 net and 13 tax per unit. The tax here is the line
                // tax, multiplied by the quantity.
                if (gVar.SysPara.IsSalesPriceTaxInclusive && gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    oGoods.TaxedPrice = gFun.Thousands(decTempSalesPriceForeignCurrency, gVar.SysPara.PriceDP);
                    oGoods.TaxedDiscPrice = oGoods.TaxedPrice;
                    oGoods.TaxedAmount = gFun.Thousands(decimal.Parse(oGoods.TaxedDiscPrice) * decimal.Parse(oGoods.QTY), gVar.SysPara.AmountDP);
                    oGoods.UnitPrice = gFun.Thousands(decTempSalesPriceForeignCurrency / (1m + decTaxRate), gVar.SysPara.PriceDP);
                    oGoods.DiscPrice = oGoods.UnitPrice;
                    oGoods.Amount = gFun.Thousands(decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY), gVar.SysPara.AmountDP);
                    // Tax is taken from the re-parsed TaxedPrice, the price already rounded to
                    // PriceDP, times the quantity, then the net share is removed. Example: 113 × 2
                    // / 1.13 × 0.13 = 26.
                    decTax = decimal.Parse(oGoods.TaxedPrice) * decimal.Parse(oGoods.QTY) / (1m + decTaxRate) * decTaxRate;
                }
                else
                {
                    // The converted price is treated as net. Example: 100 at 13% gives a taxed
                    // price of 113 and a tax of 13 per unit.
                    oGoods.UnitPrice = gFun.Thousands(decTempSalesPriceForeignCurrency, gVar.SysPara.PriceDP);
                    oGoods.DiscPrice = oGoods.UnitPrice;
                    oGoods.Amount = gFun.Thousands(decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY), gVar.SysPara.AmountDP);
                    // With taxed prices disabled, the taxed fields keep whatever they held before
                    // and the tax stays 0.
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        oGoods.TaxedPrice = gFun.Thousands(decimal.Parse(oGoods.UnitPrice) * (1m + decTaxRate), gVar.SysPara.PriceDP);
                        oGoods.TaxedDiscPrice = oGoods.TaxedPrice;
                        oGoods.TaxedAmount = gFun.Thousands(decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY) * (1m + decTaxRate), gVar.SysPara.AmountDP);
                        decTax = decimal.Parse(oGoods.DiscPrice) * decimal.Parse(oGoods.QTY) * decTaxRate;
                    }
                }

                // Written on every path, so the tax is 0 when neither branch computed one.
                oGoods.Tax = gFun.Thousands(decTax, gVar.SysPara.AmountDP);

                // Only the value 1 selects the taxed figures for display; any other value shows
                // the net ones.
                if (intIsTaxInclusive == 1)
                {
                    oGoods.DisplayedAmount = oGoods.TaxedAmount;
                    oGoods.DisplayedPrice = oGoods.TaxedPrice;
                    oGoods.DisplayedDiscPrice = oGoods.TaxedDiscPrice;
                }
                else
                {
                    oGoods.DisplayedAmount = oGoods.Amount;
                    oGoods.DisplayedPrice = oGoods.UnitPrice;
                    oGoods.DisplayedDiscPrice = oGoods.DiscPrice;
                }
            }
            catch (System.Exception err)
            {
                // An exception leaves the fields assigned before it and leaves the rest unchanged.
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Stops at the first row whose price read fails and returns false; rows processed earlier
        /// keep their new prices.
        /// </summary>
        public static bool ReadAllPricesFromDB(ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass moCS
        , CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            bool blnResult = false;

            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if(!ReadCurrentGoodsPricesFromDB(mcolGoodsChose[intI], moCS, moCSCurreny, intIsTaxInclusive))
                        {
                            return false;
                        }
                    }
                }


                blnResult = true;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// Reads the database price, caches it per unit size and sets the ready flag, so later
        /// exchange-rate changes in UpdateCurGoodsPricesByExRate reuse it. It then converts it and
        /// attaches the currency. A row without GoodsID returns false.
        /// </summary>
        public static bool ReadCurrentGoodsPricesFromDB(GoodsChoseClass oGoods , CSClass moCS
            , CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            bool blnResult = false;

            try
            {
                if (oGoods.GoodsID == null)
                {
                    return false;
                }

                // A failed lookup comes back as 0 rather than an error, so 0 is cached as the
                // price with the ready flag set.
                decimal decPrice = ReadPricesInPriCurrencyFromDB(moCS.id, oGoods.GoodsID, oGoods.UnitID, oGoods.UsingSmallUnit, moCS.price_level_id, moCS.price_level_for_not_set
                , moCS.discount_rate);

                if (oGoods.UsingSmallUnit)
                {
                    oGoods.SalesPriceSUPriCurrency = decPrice;
                    oGoods.IsReadySalesPriceSUPriCurrency = true;
                }
                else
                {
                    oGoods.SalesPriceLUPriCurrency = decPrice;
                    oGoods.IsReadySalesPriceLUPriCurrency = true;
                }

                // The rate comes from the currency object, and the same object is then passed to
                // SetCurrencyToGoodsObject, imported from CurrencyClass.
                UpdateCurGoodsPricesByExRate(oGoods, moCS, moCSCurreny.ExRate, intIsTaxInclusive);
                SetCurrencyToGoodsObject(gConst.DOC_CATEGORY_SALES, oGoods, moCSCurreny);
                blnResult = true;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnResult;
        }


        //从价格表中读取价格
        public static decimal ReadPricesInPriCurrencyFromDB(string strCustomerID, string strGoodsID, string strUnitID
            , bool blnIsSmallUnit,int intPriceLevelID,int intPriceLevelIDForNotSet, decimal decDiscountRate)
        {
            decimal myPrice = 0;
            
            try
            {
                // The personalised level first looks for a customer exclusive price and falls back
                // to intPriceLevelIDForNotSet. Any other level reads its column from goods and
                // applies decDiscountRate.
                if (intPriceLevelID == gConst.PRICE_LEVEL_PERSONALISED)
                {
                    //1-基础价
                    //3-个性化价

                    myPrice = ReadPeronalizedPriceFromDB(strGoodsID, strCustomerID, blnIsSmallUnit, intPriceLevelIDForNotSet,decDiscountRate);
                }
                else
                {
                    myPrice = ReadStandardPriceInPriCurrencyFromDB(intPriceLevelID, decDiscountRate, strGoodsID, blnIsSmallUnit);
                }
           }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return myPrice;
        }

        /// <summary>
        /// Takes the first customer_exclusive_price row for the customer and goods. With no row, it
        /// returns the standard price at the fallback level with the discount rate. With a row, the
        /// exclusive price is only rounded to PriceDP and no discount rate is applied.
        /// </summary>
        public static decimal ReadPeronalizedPriceFromDB(string strGoodsID, string strCustomerID,bool blnIsSmallUnit
            ,int intPriceLevelIDForNotSet, decimal decDiscountRate)
        {
            string strPrice = null;
            decimal myPrice = 0;

            MySqlDataReader mySQLDr = null;
            bool blnProcessed = false;
            try
            {
                MySqlCommand mySQLCmd = new MySqlCommand("select exclusive_price_small_unit,exclusive_price_big_unit from customer_exclusive_price " +
              " where customer_id=@customer_id and goods_id=@goods_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                mySQLCmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                mySQLCmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                mySQLDr = mySQLCmd.ExecuteReader();

                // Only the first matching row is read; later rows for the same pair are ignored.
                if (mySQLDr.Read())
                {
                    if (blnIsSmallUnit)
                    {
                        strPrice = mySQLDr["exclusive_price_small_unit"].ToString();
                    }
                    else
                    {
                        strPrice = mySQLDr["exclusive_price_big_unit"].ToString();
                    }
                    
                    blnProcessed = true;
                }

                // Closed before the fallback query, which runs on the same connection.
                if (mySQLDr != null)
                {
                    if (!mySQLDr.IsClosed)
                    {
                        mySQLDr.Close();
                    }

                    mySQLDr = null;
                }

                if (!blnProcessed)
                {
                    myPrice = ReadStandardPriceInPriCurrencyFromDB(intPriceLevelIDForNotSet,decDiscountRate,strGoodsID,blnIsSmallUnit);
                }
                else
                {
                    // A row whose price column is NULL or empty yields 0, not the fallback price,
                    // because the row's existence alone sets blnProcessed.
                    if (strPrice == null || strPrice.Length <= 0)
                    {
                        strPrice = "0";
                    }

                    myPrice = gFun.MyRound(decimal.Parse(strPrice), gVar.SysPara.PriceDP);
                }
            }
            catch(System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
            finally
            {
                if (mySQLDr != null)
                {
                    if (!mySQLDr.IsClosed)
                    {
                        mySQLDr.Close();
                    }

                    mySQLDr = null;
                }
            }
            return myPrice;
        }

        //获取价格但不考虑折扣率
        private static string GetFieldNameOfPrice(int intPriceLevelID, bool blnIsSmallUnit)
        {
            string strFieldName = "";
            try
            {
                // Maps a price level and unit size to a goods column: small unit uses the plain
                // column, big unit the _big_unit one. Any level not listed, the personalised level
                // included, returns "", which the caller treats as no price.
                switch (intPriceLevelID)
                {
                    case gConst.PRICE_LEVEL_RETAIL:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "retail_price";
                        }
                        else
                        {
                            strFieldName = "retail_price_big_unit";
                        }

                        break;
                    case gConst.PRICE_LEVEL_WHOLESALE:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "wholesale_price";
                        }
                        else
                        {
                            strFieldName = "wholesale_price_big_unit";
                        }
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM1:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "udf_price1";
                        }
                        else
                        {
                            strFieldName = "udf_price1_big_unit";
                        }
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM2:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "udf_price2";
                        }
                        else
                        {
                            strFieldName = "udf_price2_big_unit";
                        }
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM3:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "udf_price3";
                        }
                        else
                        {
                            strFieldName = "udf_price3_big_unit";
                        }
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM4:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "udf_price4";
                        }
                        else
                        {
                            strFieldName = "udf_price4_big_unit";
                        }
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM5:
                        if (blnIsSmallUnit)
                        {
                            strFieldName = "udf_price5";
                        }
                        else
                        {
                            strFieldName = "udf_price5_big_unit";
                        }
                        break;
                    default:
                        return "";
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return strFieldName;

        }

        /// <summary>
        /// Returns a select-list fragment that aliases both unit columns of a level to price_su and
        /// price_lu, or "" for an unlisted level. Its mapping matches GetFieldNameOfPrice, so a new
        /// level needs adding to both switches.
        /// </summary>
        public static string GetFieldNamesOfPriceSULU(int intPriceLevelID)
        {
            string strFieldNamesOfPriceSULU = "";
            try
            {
                switch (intPriceLevelID)
                {
                    case gConst.PRICE_LEVEL_RETAIL:
                        strFieldNamesOfPriceSULU = "retail_price as price_su,retail_price_big_unit as price_lu";
                        break;
                    case gConst.PRICE_LEVEL_WHOLESALE:
                        strFieldNamesOfPriceSULU = "wholesale_price as price_su,wholesale_price_big_unit as price_lu";
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM1:
                        strFieldNamesOfPriceSULU = "udf_price1 as price_su,udf_price1_big_unit as price_lu";
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM2:
                        strFieldNamesOfPriceSULU = "udf_price2 as price_su,udf_price2_big_unit as price_lu";
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM3:
                        strFieldNamesOfPriceSULU = "udf_price3 as price_su,udf_price3_big_unit as price_lu";
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM4:
                        strFieldNamesOfPriceSULU = "udf_price4 as price_su,udf_price4_big_unit as price_lu";
                        break;
                    case gConst.PRICE_LEVEL_CUSTOM5:
                        strFieldNamesOfPriceSULU = "udf_price5 as price_su,udf_price5_big_unit as price_lu";
                        break;
                    default:
                        return "";
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return strFieldNamesOfPriceSULU;

        }

        /// <summary>
        /// Looks up one goods price column and multiplies it by decDiscountRate, then rounds to
        /// PriceDP. Example: 50 × 0.9 = 45, and a rate of 1 leaves the price unchanged.
        /// </summary>
        private static decimal ReadStandardPriceInPriCurrencyFromDB(int intPriceLevelID, decimal decDiscountRate, string strGoodsID, bool blnIsSmallUnit)
        {
            string strSQL ;
           string strPrice = null;
           string strFieldNameOfPrice;

            decimal myPrice = 0;
            try
            {
                strSQL = "select ";

                // The assignment inside the expression keeps the column name for the emptiness
                // check that follows.
                strSQL = strSQL + (strFieldNameOfPrice=GetFieldNameOfPrice(intPriceLevelID, blnIsSmallUnit)) ;

                // An unmapped level never reaches the database and yields 0.
                if (strFieldNameOfPrice.Length <= 0)
                {
                    return 0;
                }
                
                strSQL = strSQL + " from goods where goods_id=@goods_id";

                MySqlCommand mySQLCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                mySQLCmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                object objPrice = mySQLCmd.ExecuteScalar();
                // ExecuteScalar returns null when no goods row matches and DBNull when the column
                // is NULL; both become a price of 0 below.
                strPrice = (objPrice == null || objPrice == DBNull.Value) ? null : objPrice.ToString();

                if (strPrice != null && strPrice.Length > 0)
                {
                    //折扣率不需要四舍五入
                    myPrice = gFun.MyRound(decimal.Parse(strPrice) * decDiscountRate,gVar.SysPara.PriceDP);
                }
                else
                {
                    myPrice = 0;
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return myPrice;
        }



        /// <summary>
        /// The sender is expected to be an Image whose Tag holds the row's SN. Another sender type
        /// gives a null from the cast, lands in the catch and returns false.
        /// </summary>
        public static bool HandleSwitchUnit(object sender,ObservableCollection<GoodsChoseClass> mcolGoodsChose,CSClass moCS,CurrencyClass moCurrency, int intIsTaxInclusive)
        {
            int intI = 0;
            string strTempUnitID;
            string strTempSN;
            bool blnResult = false;
        
            try
            {
                if ((sender as System.Windows.Controls.Image).Tag == null)
                {
                    return false;
                }

                strTempSN = (sender as System.Windows.Controls.Image).Tag.ToString();

                sysFun.GetGoodsIDFromSN(mcolGoodsChose, strTempSN);

                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Only the first row with a GoodsID and a matching SN is switched; the break
                    // below ends the search.
                    if (mcolGoodsChose[intI].GoodsID != null && mcolGoodsChose[intI].SN.Equals(strTempSN))
                    {

                        strTempUnitID = mcolGoodsChose[intI].UnitID;
                        string strSmallUnitID = mcolGoodsChose[intI].SmallUnitID;
                        string strSmallUnitName = mcolGoodsChose[intI].SmallUnitName;

                        // A row on its small unit moves to the big unit; any other unit, big or
                        // unrecognised, moves to the small unit.
                        if (strTempUnitID.Equals(strSmallUnitID))
                        {
                            mcolGoodsChose[intI].UnitID = mcolGoodsChose[intI].BigUnitID;
                            mcolGoodsChose[intI].UnitName = mcolGoodsChose[intI].BigUnitName;
                            mcolGoodsChose[intI].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[intI].UnitID = strSmallUnitID;
                            mcolGoodsChose[intI].UnitName = strSmallUnitName;
                            mcolGoodsChose[intI].UsingSmallUnit = true;
                        }

                        // The cached primary price is kept per unit size, so the price is read
                        // again for the new unit before the inventory refresh.
                        if(!ReadCurrentGoodsPricesFromDB(mcolGoodsChose[intI], moCS, moCurrency, intIsTaxInclusive))
                        {
                            return false;
                        }

                        //改单位必须重新计算数量，因为每单位数量有影响
                        InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[intI], true);
                        break;
                    }
                }



                // Also true when no row matched the SN.
                blnResult = true;
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// True when any row with a GoodsID has a null DetailID; rows without GoodsID are ignored
        /// and an empty collection gives false.
        /// </summary>
        public static bool ExistNullRowIDOfDocDetail(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            int intI;
            bool blnResult = false;

            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].DetailID == null)
                        {
                            blnResult = true;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return blnResult;
        }
      

        public static string GetPriceTypeName(int intPriceType)
        {
            int intI;
            string strResult = "";

            try
            {
                // Linear search of gVar.lstPriceType by numeric id; the first match wins and no
                // match leaves "". A non-numeric id throws, and the catch returns the empty
                // result.
                for (intI = 0; intI < gVar.lstPriceType.Count; intI++)
                {

                    if (gVar.lstPriceType[intI].id != null
                        && int.Parse(gVar.lstPriceType[intI].id) == intPriceType)
                    {
                        strResult = gVar.lstPriceType[intI].text;
                        break;
                    }
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }

            return strResult;
        }

        // txtCurrencyCode不需要时，调用时最后一个参数可以去掉
        public static void ShowSummary(DataSet mDataSet, TextBlock txtTotalAmount, TextBlock txtCurrencyCode = null)
        {
            int intI;
            decimal decTotalAmount = 0;

            try
            {
                decimal decEx;
                string strCurrencySymbol;
                string myFieldName;
                string strCurrencyCode;

                // The currency helper fills code and symbol and reports whether the rows mix
                // currencies, which decides below whether amounts are converted.
                CurrencyClass myCurrency = new CurrencyClass();
                CurrencyClass.GetUnifiedCurrencyFromDataSet(ref myCurrency, mDataSet);
                strCurrencyCode = myCurrency.CurrencyCode;
                strCurrencySymbol = myCurrency.CurrencySymbol;
                myFieldName = "total_amount_after_discount_new";

                // Sums total_amount_after_discount_new over the first table. Mixed currencies
                // convert each row by its ex_rate and round it to AmountDP: 100 at 7.1 adds 710. A
                // single currency adds raw amounts.
                for (intI = 0; intI < mDataSet.Tables[0].Rows.Count; intI++)
                {
                    // ex_rate is parsed for every row, even when it is not used, so a non-numeric
                    // value aborts the sum.
                    decEx = decimal.Parse(mDataSet.Tables[0].Rows[intI]["ex_rate"].ToString());

                    // Only users with ViewCost equal to 1 or IsAdmin equal to 1 accumulate
                    // anything; everyone else sees the symbol followed by a total of 0.
                    if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        if (myCurrency.HasMultiCurrenciesInQuery)
                        {
                            decTotalAmount += gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[intI][myFieldName].ToString()) * decEx, gVar.SysPara.AmountDP);
                        }
                        else
                        {
                            decTotalAmount += decimal.Parse(mDataSet.Tables[0].Rows[intI][myFieldName].ToString());
                        }
                    }
                }

                if (txtCurrencyCode != null)
                {
                    txtCurrencyCode.Text = strCurrencyCode;
                }

                // On an exception the text blocks keep their previous content.
                txtTotalAmount.Text = strCurrencySymbol + gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
            }

            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        // qty,unit_price,tax_rate,off,disc price,amount,taxed price, taxed disc price,taxed amount and so on 会影响其它字段
        public static void UpdatePrice(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose
                , int intI, bool blnUpdateTaxedPriceFromTaxedAmount
                , bool blnUpdateDiscPriceFromAmount
                , bool blnUpdateDiscPriceFromTaxedPrice
                , bool blnUpdateDiscPriceFromUnitPrice
                , bool blnUpdateTaxedPriceFromDiscPrice)
        {
     
            try
            {
                decimal decPrice;            //单价
                decimal decTaxRate;          //税率
                decimal decCalculationPrice;
                decimal decOff = 0;
                decimal decQty = 0;
                // The five flags pick which edited field drives which; the steps run in this fixed
                // order, so later ones see earlier results, for example TaxedDiscPrice from
                // TaxedAmount and then DiscPrice from TaxedDiscPrice. Each step is skipped when an
                // input it needs is null or blank.
                if (blnUpdateTaxedPriceFromTaxedAmount)
                {
                    if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0
                        && mcolGoodsChose[intI].TaxedAmount != null && mcolGoodsChose[intI].TaxedAmount.Trim().Length > 0)
                    {
                        decQty = decimal.Parse(mcolGoodsChose[intI].QTY);

                        //数量为0不用处理
                        if (decQty == 0)
                        {
                            return;
                        }

                        decimal decTaxedAmount = decimal.Parse(mcolGoodsChose[intI].TaxedAmount);
                        // Example: a taxed amount of 226 over a quantity of 2 gives a taxed
                        // discount price of 113.
                        mcolGoodsChose[intI].TaxedDiscPrice = gFun.Thousands(decTaxedAmount / decQty, gVar.SysPara.PriceDP);
                    }
                }

                if (blnUpdateDiscPriceFromAmount)
                {
                    if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0
                        && mcolGoodsChose[intI].Amount != null && mcolGoodsChose[intI].Amount.Trim().Length > 0)
                    {
                        decQty = decimal.Parse(mcolGoodsChose[intI].QTY);

                        //数量为0不用处理
                        if (decQty == 0)
                        {
                            // Returning here also skips every later flag, not only this step.
                            return;
                        }

                        decimal decAmountWithoutTax = decimal.Parse(mcolGoodsChose[intI].Amount);
                        mcolGoodsChose[intI].DiscPrice = gFun.Thousands(decAmountWithoutTax / decQty, gVar.SysPara.PriceDP);

                        // Without per-row discounts, UnitPrice mirrors DiscPrice so the two never
                        // drift apart.
                        if(!gVar.SysPara.EnabledSingleRowDiscount)
                        {
                            mcolGoodsChose[intI].UnitPrice = mcolGoodsChose[intI].DiscPrice;
                        }
                    }
                }

                if (blnUpdateDiscPriceFromTaxedPrice)
                {
              
                    if (mcolGoodsChose[intI].TaxRate != null && mcolGoodsChose[intI].TaxRate.Trim().Length > 0
                        && mcolGoodsChose[intI].TaxedDiscPrice != null && mcolGoodsChose[intI].TaxedDiscPrice.Trim().Length > 0)
                    {
                        decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                        // The sign is dropped, so a negative taxed price yields a positive
                        // DiscPrice. Example: 113 at 13% gives 100.
                        decCalculationPrice = System.Math.Abs(decimal.Parse(mcolGoodsChose[intI].TaxedDiscPrice));
                        mcolGoodsChose[intI].DiscPrice = gFun.Thousands(decCalculationPrice / (1m + decTaxRate), gVar.SysPara.PriceDP);

                        if (!gVar.SysPara.EnabledSingleRowDiscount)
                        {
                            mcolGoodsChose[intI].UnitPrice = mcolGoodsChose[intI].DiscPrice;
                        }
                    }
                }

                //单行不打折时unit price与 disc price值相同，修改就的可能有脏数据，这里需要纠正
                if (blnUpdateDiscPriceFromUnitPrice)
                {
                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        if (mcolGoodsChose[intI].UnitPrice != null && mcolGoodsChose[intI].UnitPrice.Trim().Length > 0
                            && mcolGoodsChose[intI].Off != null && mcolGoodsChose[intI].Off.Trim().Length > 0)
                        {
                            decPrice = System.Math.Abs(decimal.Parse(mcolGoodsChose[intI].UnitPrice));
                            // Off is a percentage taken away: a unit price of 200 with Off 15
                            // gives 200 × 0.85 = 170.
                            decOff = decimal.Parse(mcolGoodsChose[intI].Off);
                            decimal decOffRate = (100 - decOff) / 100;
                            mcolGoodsChose[intI].DiscPrice = gFun.Thousands(decPrice * decOffRate, gVar.SysPara.PriceDP);
                        }
                    }
                    else
                    {
                        // Copying UnitPrice here realigns the two fields when per-row discounts
                        // are off.
                        mcolGoodsChose[intI].DiscPrice = mcolGoodsChose[intI].UnitPrice;
                    }
                }

                if (blnUpdateTaxedPriceFromDiscPrice)
                {
                    if (mcolGoodsChose[intI].DiscPrice != null && mcolGoodsChose[intI].DiscPrice.Trim().Length > 0
                        && mcolGoodsChose[intI].TaxRate != null && mcolGoodsChose[intI].TaxRate.Trim().Length > 0)
                    {
                        // The sign is dropped here too: a DiscPrice of 100 at 13% gives 113, and
                        // so does -100.
                        decCalculationPrice = System.Math.Abs(decimal.Parse(mcolGoodsChose[intI].DiscPrice));
                        decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                        mcolGoodsChose[intI].TaxedDiscPrice = gFun.Thousands(decCalculationPrice * (1m + decTaxRate), gVar.SysPara.PriceDP);
                    }
                }
            }

            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }


        // qty,unit_price,tax_rate,off,disc price,amount,taxed price, taxed disc price,taxed amount and so on 会影响其它字段
        public static void UpdateAmount(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI
            , bool blnNeedUpdateAmount = true , bool blnNeedUpdateAmountIncludeTax = true , bool blnNeedUpdateTax = true)
        {
          
            try
            {

                // Nothing is recomputed without a quantity; each output also needs DiscPrice, and
                // the taxed amount and tax also need TaxRate. No absolute value is taken, so a
                // negative quantity gives negative amounts.
                if (mcolGoodsChose[intI].QTY != null && mcolGoodsChose[intI].QTY.Trim().Length > 0)
                {
                    decimal decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                    decimal decPrice; 
                    if (blnNeedUpdateAmount && mcolGoodsChose[intI].DiscPrice != null && mcolGoodsChose[intI].DiscPrice.Trim().Length > 0)
                    {
                        decPrice = decimal.Parse(mcolGoodsChose[intI].DiscPrice);
                        // Example: quantity 3 at a discount price of 100 gives an amount of 300.
                        mcolGoodsChose[intI].Amount = gFun.Thousands(decQty * decPrice, gVar.SysPara.AmountDP);

                    }
                    
                    
                    if (mcolGoodsChose[intI].DiscPrice != null && mcolGoodsChose[intI].DiscPrice.Trim().Length > 0)
                    {
  
                        decimal decTaxRate;
                        if (blnNeedUpdateAmountIncludeTax && mcolGoodsChose[intI].TaxRate != null && mcolGoodsChose[intI].TaxRate.Trim().Length > 0)
                        {
                            decPrice = decimal.Parse(mcolGoodsChose[intI].DiscPrice);
                            decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            // Continuing the example at 13%: 100 × 3 × 1.13 = 339.
                            mcolGoodsChose[intI].TaxedAmount = gFun.Thousands(decPrice * decQty * (1m + decTaxRate), gVar.SysPara.AmountDP);
                        }

                        if (blnNeedUpdateTax && mcolGoodsChose[intI].TaxRate != null && mcolGoodsChose[intI].TaxRate.Trim().Length > 0)
                        {
                            decPrice = decimal.Parse(mcolGoodsChose[intI].DiscPrice);
                            decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            // Same inputs: 100 × 3 × 0.13 = 39, computed from DiscPrice rather
                            // than from TaxedAmount minus Amount.
                            mcolGoodsChose[intI].Tax = gFun.Thousands(decPrice * decQty * decTaxRate, gVar.SysPara.AmountDP);
                        }
                    }
                }
            }

            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }

        public static void UpdateAllTaxRate(string strTaxRate, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                // Sets the rate on each row that has a GoodsID, then recomputes TaxedDiscPrice
                // from DiscPrice, followed by TaxedAmount and Tax. Amount is left alone because
                // the flags skip it and it does not depend on the rate.
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        mcolGoodsChose[intI].TaxRate = strTaxRate;
                        UpdatePrice(ref mcolGoodsChose, intI, false, false, false, false, true);
                        UpdateAmount(ref mcolGoodsChose, intI, false, true, true);
                    }
                }
            }
            catch (System.Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }



    
    }
}
