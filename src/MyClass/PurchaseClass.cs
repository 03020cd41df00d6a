/*
 * Works out and stores the purchase prices of document goods lines and keeps purchase orders in
 * step with their receipts. On the pricing path, ReadAllPurchasePriceFromDB calls
 * ReadPurchasePriceFromDB for each line; that reads the stored price and its currency, and
 * SetPurchasePrice converts the price and fills the line's net, taxed and displayed values. When a
 * document is saved, UpdateLatestPurchasePrice writes the line prices back to the goods, and
 * UpdateRecQty recounts a purchase order. Both run inside the caller's transaction, so the caller
 * commits or rolls back. Every query is limited to gVar.gstrOwnerID. Errors are shown in a message
 * box and reported through the return value.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Purchase-side helpers (the sales side is SalesClass): purchase prices of goods lines in the
    /// document currency, the latest purchase price kept on the goods, received quantities of a
    /// purchase order, and the supplier checks.
    /// </summary>
    public class PurchaseClass
    {
        /// <summary>
        /// The money_io voucher types that belong on a supplier statement: purchase receipt,
        /// purchase return, receipt shipping, payment and purchase-order deposit. Must stay in step
        /// with the voucher-type switch of SupplierStatement.
        /// </summary>
        public static string GetAllVoucherTypeForSupplierStatement()
        {
            // Builds a parenthesised, comma-separated list of the five type ids, so it can follow
            // an SQL "in" directly.
            return "(" + gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + "," + gConst.DOC_TYPE_PR.ToString() + ","
                + gConst.DOC_TYPE_RI_SHIPPING.ToString() + "," + gConst.DOC_TYPE_MAKE_PAYMENT.ToString() + ","
                + gConst.DOC_TYPE_PO_DEPOSITE.ToString() + ")";
        }

        /// <summary>
        /// The purchase order a purchase receipt was made from; null when it has none.
        /// </summary>
        public static string GetPOIDByPIID(string strPIID)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand("select poid from pi where piid=@piid and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@piid", strPIID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                object obj = cmd.ExecuteScalar();
                // A NULL or zero poid both mean the receipt was not made from an order.
                if (obj != null && obj != DBNull.Value && Convert.ToInt32(obj) > 0) return obj.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// True when a purchase order, purchase receipt or payment refers to the supplier.
        /// </summary>
        public static bool IsUsingSupplier(string strSupplierID)
        {
            try
            {
                string[] arrSql = {
                    "select poid from po where supplier_id=@id and owner_id=@owner_id limit 0,1",
                    "select piid from pi where supplier_id=@id and owner_id=@owner_id limit 0,1",
                    "select payment_id from payment_bill where supplier_id=@id and owner_id=@owner_id limit 0,1"
                };
                // The tables are checked in turn, and the first one that has a reference ends the
                // search with true.
                foreach (string strSql in arrSql)
                {
                    MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@id", strSupplierID);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows) return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // An error gives true, the same answer as a reference found, so a failed check
                // never reports the supplier as unused.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the line's prices from a purchase price given in currency intPurchaseCurrencyID:
        /// converted to the document currency through the primary currency, then split into net
        /// and taxed values by the line's tax rate (the stored price includes tax when purchase
        /// prices are tax-inclusive). intIsTaxInclusive 1 shows the taxed values in the grid.
        /// </summary>
        public static void SetPurchasePrice(GoodsChoseClass oGoods, CSClass moCS, CurrencyClass moCSCurreny, int intPurchaseCurrencyID, string strPrice, int intIsTaxInclusive)
        {
            decimal decTax = 0;
            try
            {
                decimal decPrice = gFun.IsDecimal(strPrice) ? decimal.Parse(strPrice) : 0;
                decimal decQty = gFun.IsDecimal(oGoods.QTY) ? decimal.Parse(oGoods.QTY) : 0;

                // purchase currency -> primary -> document currency
                if (gVar.SysPara.EnableMCurrencyPurchase && moCSCurreny != null && moCSCurreny.CurrencyID != intPurchaseCurrencyID)
                {
                    // A price already in the primary currency needs no step up. A currency id that
                    // is not in gVar.colCurrencies leaves the price unchanged. Example: price 10
                    // in a currency with ExRate 7 becomes 70 in the primary currency; with a
                    // document currency of ExRate 1.4 it then becomes 70 / 1.4 = 50.
                    if (intPurchaseCurrencyID != gVar.PrimaryCurrency.CurrencyID)
                    {
                        for (int i = 0; i < gVar.colCurrencies.Count; i++)
                        {
                            if (gVar.colCurrencies[i].CurrencyID == intPurchaseCurrencyID)
                            {
                                decPrice = decPrice * gVar.colCurrencies[i].ExRate;
                                break;
                            }
                        }
                    }
                    // A zero rate would divide by zero, so in that case the primary-currency value
                    // is kept.
                    if (moCSCurreny.CurrencyID != gVar.PrimaryCurrency.CurrencyID && moCSCurreny.ExRate != 0)
                    {
                        decPrice = decPrice / moCSCurreny.ExRate;
                    }
                }
                // The price is rounded once here, and the tax split below works from this rounded
                // value.
                decPrice = gFun.MyRound(decPrice, gVar.SysPara.PriceDP);

                // The tax rate is held as a percentage, so "13" becomes 0.13. A missing or
                // non-numeric rate counts as no tax, and then the net and taxed values are equal.
                decimal decTaxRate = gFun.IsDecimal(oGoods.TaxRate) ? decimal.Parse(oGoods.TaxRate) / 100 : 0;
                // Tax-inclusive case: the stored price is the taxed one, and the net price is
                // taken out of it. Example: price 113, rate 0.13, qty 2 gives net price 100, net
                // amount 200, taxed amount 226 and tax 113 × 2 / 1.13 × 0.13 = 26.
                if (gVar.SysPara.IsPurchasePriceTaxInclusive && gVar.SysPara.EnabledPurchaseTax)
                {
                    oGoods.TaxedPrice = gFun.Thousands(decPrice, gVar.SysPara.PriceDP);
                    oGoods.TaxedDiscPrice = oGoods.TaxedPrice;
                    oGoods.TaxedAmount = gFun.Thousands(decPrice * decQty, gVar.SysPara.AmountDP);
                    oGoods.UnitPrice = gFun.Thousands(decPrice / (1m + decTaxRate), gVar.SysPara.PriceDP);
                    oGoods.DiscPrice = oGoods.UnitPrice;
                    oGoods.Amount = gFun.Thousands(decPrice / (1m + decTaxRate) * decQty, gVar.SysPara.AmountDP);
                    decTax = decPrice * decQty / (1m + decTaxRate) * decTaxRate;
                }
                else
                {
                    // Net case: the stored price is the net one, and tax is added on top. Example:
                    // price 100, rate 0.13, qty 2 gives amount 200, taxed price 113, taxed amount
                    // 226 and tax 26.
                    oGoods.UnitPrice = gFun.Thousands(decPrice, gVar.SysPara.PriceDP);
                    oGoods.DiscPrice = oGoods.UnitPrice;
                    oGoods.Amount = gFun.Thousands(decPrice * decQty, gVar.SysPara.AmountDP);
                    oGoods.TaxedPrice = gFun.Thousands(decPrice * (1m + decTaxRate), gVar.SysPara.PriceDP);
                    oGoods.TaxedDiscPrice = oGoods.TaxedPrice;
                    oGoods.TaxedAmount = gFun.Thousands(decPrice * decQty * (1m + decTaxRate), gVar.SysPara.AmountDP);
                    decTax = decPrice * decQty * decTaxRate;
                }
                // Any earlier discount on the line is cleared, so each discounted price equals its
                // plain price.
                oGoods.DiscountRate = "100";
                oGoods.Off = "0";
                oGoods.Tax = gFun.Thousands(decTax, gVar.SysPara.AmountDP);

                // Only the Displayed fields change with intIsTaxInclusive; the net and taxed
                // values are always both kept on the line.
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
                if (moCSCurreny != null)
                {
                    // Without a document currency, the line's currency fields are left untouched.
                    CurrencyClass.SetCurrencyToGoodsObject(gConst.DOC_CATEGORY_PURCHASE, oGoods, moCSCurreny);
                }
            }
            catch (Exception ex)
            {
                // Fields already set before the error keep their new values, so the line can be
                // left partly priced.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the goods' purchase price for the line's unit and sets the line's prices from it
        /// (SetPurchasePrice). False for a line without goods or on error.
        /// </summary>
        public static bool ReadPurchasePriceFromDB(GoodsChoseClass oGoods, CSClass moCS, CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            try
            {
                if (oGoods.GoodsID == null) return false;
                MySqlCommand cmd = new MySqlCommand("select purchase_price,purchase_price_big_unit,currency_id_purchase from goods where goods_id=@goods_id and owner_id=@owner_id",
                    MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@goods_id", oGoods.GoodsID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                string strPrice = null;
                // The primary currency is assumed unless multi-currency purchasing is on and the
                // goods record a purchase currency.
                int intPurchaseCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    // A goods id with no row for this owner gives false and leaves the line
                    // unchanged.
                    if (!reader.Read()) return false;
                    // The line's unit decides which stored price is used: the small-unit price or
                    // the big-unit price.
                    strPrice = oGoods.UsingSmallUnit ? reader["purchase_price"].ToString() : reader["purchase_price_big_unit"].ToString();
                    if (gVar.SysPara.EnableMCurrencyPurchase && !(reader["currency_id_purchase"] is DBNull))
                    {
                        intPurchaseCurrencyID = int.Parse(reader["currency_id_purchase"].ToString());
                        // -1 stands for the primary currency
                        if (intPurchaseCurrencyID == gConst.CURRENCY_ID_UNSPECIFIED) intPurchaseCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    }
                }
                SetPurchasePrice(oGoods, moCS, moCSCurreny, intPurchaseCurrencyID, strPrice, intIsTaxInclusive);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// ReadPurchasePriceFromDB for every goods line; stops at the first line that fails.
        /// </summary>
        public static bool ReadAllPurchasePriceFromDB(ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass moCS, CurrencyClass moCSCurreny, int intIsTaxInclusive)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Lines without goods are blank rows and are skipped. They are not failures.
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // Lines before the failing one have already been repriced and stay that
                        // way.
                        if (!ReadPurchasePriceFromDB(mcolGoodsChose[i], moCS, moCSCurreny, intIsTaxInclusive)) return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Stores each line's price (after discount, taxed when purchase prices are tax-inclusive)
        /// as the goods' purchase price of the line's unit, in the document currency, unless a
        /// later purchase receipt of the goods exists. Returns 1, or -1 on error.
        /// </summary>
        public static int UpdateLatestPurchasePrice(MySqlTransaction trans, ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strDate, int intOPType, CurrencyClass moCSCurreny, bool blnIsReturn)
        {
            try
            {
                // Returns never change the latest purchase price; they count as success straight
                // away.
                if (blnIsReturn) return 1;
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    GoodsChoseClass oGoods = mcolGoodsChose[i];
                    if (oGoods.GoodsID == null) continue;
                    // The discounted price is stored in the same form the purchase prices are kept
                    // in: taxed or net.
                    string strPrice = (gVar.SysPara.IsPurchasePriceTaxInclusive && gVar.SysPara.EnabledPurchaseTax) ? oGoods.TaxedDiscPrice : oGoods.DiscPrice;
                    // The line's price texts are formatted and may carry group separators, so the
                    // commas are removed before the number check and again before parsing. A line
                    // with no usable price is skipped.
                    if (strPrice == null || !gFun.IsDecimal(strPrice.Replace(",", ""))) continue;

                    // Only a valid purchase receipt dated strictly after this document counts as
                    // later. A receipt on the same date does not stop the update, so the price
                    // saved last wins.
                    MySqlCommand cmd = new MySqlCommand("select row_id from stock_io where goods_id=@goods_id and owner_id=@owner_id and voucher_type_id=@voucher_type_id"
                        + " and is_valid=1 and voucher_date>@voucher_date limit 0,1", trans.Connection, trans)
                    { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@goods_id", oGoods.GoodsID);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@voucher_type_id", gConst.DOC_TYPE_PURCHASE_RECEIPT);
                    cmd.Parameters.AddWithValue("@voucher_date", strDate);
                    object obj = cmd.ExecuteScalar();
                    if (obj != null && obj != DBNull.Value) continue;

                    // Only the price column of the line's unit is written; the other unit's price
                    // is left as it is.
                    string strSql = "update goods set " + (oGoods.UsingSmallUnit ? "purchase_price" : "purchase_price_big_unit") + "=@price";
                    if (gVar.SysPara.EnableMCurrencyPurchase && moCSCurreny != null)
                    {
                        strSql += ",currency_id_purchase=@currency_id,ex_rate_purchase=@ex_rate";
                    }
                    strSql += " where goods_id=@goods_id and owner_id=@owner_id";
                    cmd = new MySqlCommand(strSql, trans.Connection, trans) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@price", decimal.Parse(strPrice.Replace(",", "")));
                    if (moCSCurreny != null)
                    {
                        cmd.Parameters.AddWithValue("@currency_id", moCSCurreny.CurrencyID);
                        cmd.Parameters.AddWithValue("@ex_rate", moCSCurreny.ExRate);
                    }
                    cmd.Parameters.AddWithValue("@goods_id", oGoods.GoodsID);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    if (cmd.ExecuteNonQuery() < 0) return -1;
                }
                return 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Recounts the received quantities of a purchase order from the valid purchase receipt
        /// and return lines that refer to it, then its total received quantity and its status
        /// (not started, partly done, done).
        /// </summary>
        public static bool UpdateRecQty(MySqlTransaction trans, string strPOID)
        {
            try
            {
                // MySQL evaluates the assignments of a single-table update from left to right, so
                // rec_qty is scaled from the rec_qty_small_unit just recounted. Example: ordered 5
                // boxes = 60 small units, received 30 small units, so rec_qty = 30 × 5 / 60 = 2.5.
                // The po update runs second because it totals the po_detail values written first.
                // Status example: 0 received gives not started, 30 of 60 gives partly done, and 60
                // or more gives done.
                string strSql = "update po_detail set rec_qty_small_unit=(select ifnull(sum(stock_io.qty_small_unit),0) from stock_io"
                    + " where stock_io.poid=po_detail.poid and stock_io.row_id_of_po_detail=po_detail.row_id and stock_io.owner_id=po_detail.owner_id"
                    + " and stock_io.is_valid=1 and stock_io.voucher_type_id in (@type_pi,@type_pr))"
                    + ",rec_qty=if(qty_small_unit<>0,rec_qty_small_unit*qty/qty_small_unit,rec_qty_small_unit)"
                    + " where poid=@poid and owner_id=@owner_id;"
                    + "update po set total_rec_qty=(select ifnull(sum(rec_qty),0) from po_detail where po_detail.poid=po.poid)"
                    + ",status_id=(select case when ifnull(sum(rec_qty_small_unit),0)<=0 then @status_not_started"
                    + " when sum(rec_qty_small_unit)>=sum(qty_small_unit) then @status_done else @status_partly end from po_detail where po_detail.poid=po.poid)"
                    + " where poid=@poid and owner_id=@owner_id";
                MySqlCommand cmd = new MySqlCommand(strSql, trans.Connection, trans) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@type_pi", gConst.DOC_TYPE_PURCHASE_RECEIPT);
                cmd.Parameters.AddWithValue("@type_pr", gConst.DOC_TYPE_PR);
                cmd.Parameters.AddWithValue("@status_not_started", gConst.STATUS_NOT_STARTED_YET);
                cmd.Parameters.AddWithValue("@status_partly", gConst.STATUS_PARTLY_DONE);
                cmd.Parameters.AddWithValue("@status_done", gConst.STATUS_DONE);
                cmd.Parameters.AddWithValue("@poid", strPOID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // Both statements run in one command inside the caller's transaction; any count
                // that is not negative counts as success.
                return cmd.ExecuteNonQuery() >= 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // On error the caller's transaction is left open, and the caller decides whether to
            // roll it back.
            return false;
        }
    }
}
