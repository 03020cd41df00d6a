/*
 * Loads the line items of a stored business document from MySQL into the collections behind a
 * document's detail grid, and provides helpers used around that grid. LoadDocDetailsFromDB picks a
 * detail table and an extra filter from the message ID. It builds a SELECT whose columns and joins
 * depend on system parameters, then turns each row into a GoodsChoseClass through
 * SetGoodsBaseInfoFromDR, per-message quantity rules and per-category pricing rules. It then
 * deep-copies the result through CopymcolGoodsChose and refreshes displayed prices. The other
 * methods clone objects with DataContractSerializer, join IDs into comma lists, load currency
 * lists and a symbol table cached in gVar.dtCurrencies, check warehouse selection and gate
 * features by system flag and license. Every method catches any exception and shows its message in
 * a MessageBox instead of rethrowing; those with a result then return false, null or the string
 * built so far.
 */
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.Util;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Management;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace seltalor.MyClass
{
    partial class sysFun
    {
        //for updating the data in the doc's detail tab
        public static bool LoadDocDetailsFromDB(int intMsgID, int intOPType, ref int intSN, string strDocID, CurrencyClass moCSCurreny, ObservableCollection<GoodsChoseClass> mcolGoodsChose, ObservableCollection<GoodsChoseClass> mcolGoodsRemove, ref ObservableCollection<GoodsChoseClass> mcolGoodsOriginal, bool blnIsReturn = false, bool blnIsFromSO = false)
        {
            // Returns true only after every row has been read and the displayed-price refresh has
            // run. It returns false for an unsupported message ID or when any step throws. intSN
            // ends as the number of rows loaded. mcolGoodsChose and mcolGoodsRemove are cleared in
            // place, while mcolGoodsOriginal is replaced with a new deep copy through the ref
            // parameter, so the caller must read the copy back from that argument.
            string strSQL, strTable, strTableIDName, strReadyFillData;
            // Stays empty unless the table switch sets an " and ..." clause, which is appended as
            // is after the owner filter in the WHERE.
            string strOtherFilter = "";

            // Declared outside the try so the finally block can still close the reader if reading
            // fails partway.
            MySqlDataReader dr = null;


            bool blnResult = false;
            bool blnShowBatchNo = false;
            try
            {

                // Resetting before anything else means a failed or unsupported load leaves a zero
                // count and empty collections, not lines from a previously loaded document.
                intSN = 0;//reset now;
                mcolGoodsChose.Clear();
                mcolGoodsRemove.Clear();
                mcolGoodsOriginal.Clear();

                // The same flag controls both the batch columns and the goods_batch_no join, and
                // whether batch fields are read from each row, so all three stay in step.
                blnShowBatchNo = NeedShowBatchNo(intMsgID);

                // The category (sales, purchase or inventory) picks which price columns are
                // selected and how pricing fields are filled for each row. A category outside
                // these three leaves the pricing fields unset.
                int intDocCategory = GetDocCateogry(intMsgID);

                // Maps each supported message ID to a detail table and the column holding the
                // parent document ID. The "create ... from" IDs read the source document's table
                // (quotation, sales order or purchase order) so that its lines can seed a new
                // document.
                switch (intMsgID)
                {
                    case gConst.MSG_ID_QTN:
                    case gConst.MSG_ID_CREATE_SO_FROM_QTN:
                        strTable = "sq_detail";
                        strTableIDName = "sqid";
                        break;
                    case gConst.MSG_ID_SO:
                        strTable = "so_detail";
                        strTableIDName = "soid";
                        break;
                    case gConst.MSG_ID_CREATE_INVOICE_FROM_SO:
                        strTable = "so_detail";
                        strTableIDName = "soid";
                        // Only lines not yet fully shipped are offered for invoicing. abs() makes
                        // the test hold for negative quantities too: order -5 and shipped -2 give
                        // 2 < 5, so the line is kept.
                        strOtherFilter = " and abs(so_detail.shipped_qty)<abs(so_detail.order_qty)";
                        break;
                    case gConst.MSG_ID_SB:
                        strTable = "stock_io";
                        strTableIDName = "voucher_id";
                        // stock_io holds several voucher kinds, so this keeps only the rows of the
                        // two voucher types for this document.
                        strOtherFilter = " and stock_io.voucher_type_id in (" + gConst.DOC_TYPE_SB.ToString() + "," + gConst.DOC_TYPE_SR.ToString() + ")";
                        break;
                    case gConst.MSG_ID_PO:
                        strTable = "po_detail";
                        strTableIDName = "poid";
                        break;
                    case gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO:
                        strTable = "po_detail";
                        strTableIDName = "poid";
                        // Only purchase order lines still short of their quantity are offered. For
                        // example, qty 10 with rec_qty 10 is dropped, and qty 10 with rec_qty 4 is
                        // kept.
                        strOtherFilter = " and po_detail.rec_qty<po_detail.qty";
                        break;
                    case gConst.MSG_ID_PURCHASE_RECEIPT:
                        strTable = "stock_io";
                        strTableIDName = "voucher_id";
                        strOtherFilter = " and stock_io.voucher_type_id in (" + gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + "," + gConst.DOC_TYPE_PR.ToString() + ")";
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:
                        strTable = "stock_io";
                        strTableIDName = "voucher_id";
                        strOtherFilter = " and stock_io.voucher_type_id=" + gConst.DOC_TYPE_IGI.ToString();

                        break;
                    case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:
                        strTable = "stock_io";
                        strTableIDName = "voucher_id";
                        strOtherFilter = " and stock_io.voucher_type_id=" + gConst.DOC_TYPE_IGR.ToString();

                        break;
                    default:
                        // The collections are already cleared here, and the finally block finds no
                        // reader to close.
                        return false;//Exit function;
                }

                // Every detail column and the core goods fields are always selected. Further
                // columns are added only when their system parameter is on, so per-row reads of
                // those columns must be guarded by the same conditions.
                strSQL = "select distinct " + strTable + ".* ";//adding detail info
                strSQL = strSQL + ",goods_code,goods_name,model,spec,brand.brand_name,goods_category.category_name,small_unit_id,enabled_double_units,retail_price,goods.track_inventory";
                strSQL = strSQL + ",unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name";

                if (gVar.SysPara.EnabledBarcode)
                {
                    strSQL = strSQL + ",barcode";
                }

                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    // The unit_b alias is joined only under the same EnabledDoubleUnits test in
                    // the FROM part. The two tests must match or the query refers to an unknown
                    // alias.
                    strSQL = strSQL + " ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,unit_conversion_rate ";
                }

                // Batch columns need both the global batch setting and blnShowBatchNo, and
                // expiration columns also need EnabledExpirationDate. The row loop reads batch_no
                // and enabled_batch_no whenever blnShowBatchNo is true.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL = strSQL + ",goods.enabled_batch_no";

                    if (blnShowBatchNo)
                    {
                        strSQL = strSQL + ",goods_batch_no.batch_no";

                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            strSQL = strSQL + ",goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                        }
                    }
                }

                // Each enabled goods user-defined field is selected under the alias goods_udfN, so
                // it is read by that name and not as udfN.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSQL = strSQL + ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSQL = strSQL + ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSQL = strSQL + ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSQL = strSQL + ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSQL = strSQL + ",goods.udf5 as goods_udf5";
                    }
                }

                // The source order number is selected only for the message IDs whose join step
                // below adds the matching so or po table. The row loop reads it back as so_no or
                // po_no.
                if (intMsgID == gConst.MSG_ID_SB || intMsgID == gConst.MSG_ID_CREATE_INVOICE_FROM_SO)
                {
                    strSQL = strSQL + " ,so.voucher_no as so_no ";
                }
                else if (intMsgID == gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO || intMsgID == gConst.MSG_ID_PURCHASE_RECEIPT)
                {
                    strSQL = strSQL + ",po.voucher_no as po_no";
                }

                // Extra columns by category: limit prices for sales, freight columns for purchase
                // receipts when shipping in purchasing is on, and source sales-order data for a
                // purchase order built from a sales order.
                switch (intDocCategory)
                {
                    case gConst.DOC_CATEGORY_SALES:
                        if (gVar.SysPara.EnabledSalesLimitPrice)
                        {
                            strSQL = strSQL + ",limit_price";
                            if (gVar.SysPara.EnabledDoubleUnits)
                            {
                                strSQL = strSQL + ",limit_price_big_unit";
                            }
                        }
                        break;
                    case gConst.DOC_CATEGORY_PURCHASE:
                        if (intMsgID == gConst.MSG_ID_PURCHASE_RECEIPT && gVar.SysPara.EnabledShippingInPurchasing)
                        {
                            strSQL = strSQL + ",shipping_company_id,tracking_no,unit_price_freight,amount_freight,paid_freight,sa_id_freight";
                            if (gVar.SysPara.EnableMCurrencyPurchase)
                            {
                                strSQL = strSQL + ",currency_id_shipping,ex_rate_shipping";
                            }
                        }
                        else if (intMsgID == gConst.MSG_ID_PO & blnIsFromSO)
                        {
                            // DATE_FORMAT returns the ship date as 'YYYY-MM-DD' text, which the
                            // row loop turns back into a DateTime with DateTime.Parse.
                            strSQL = strSQL + ",so.voucher_no as so_no,so_detail.order_qty as OrderQty ,DATE_FORMAT(so_detail.ship_date,'%Y-%m-%d') as SoShipDate";
                        }
                        break;


                }

                // Left joins keep detail rows that have no brand, category or unit row. However,
                // the WHERE test on goods.owner_id drops any detail row with no matching goods
                // row, because NULL never equals @OwnerID.
                strSQL = strSQL + " from " + strTable + " left join goods on " + strTable + ".goods_id=goods.goods_id left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join brand on brand.brand_id=goods.brand_id " +
                    " left join goods_category on goods_category.category_id=goods.category_id ";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL = strSQL + " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }

                // Each branch adds the join that the selected so_no or po_no column depends on: so
                // for sales bills and invoices from an order, so_detail and so for a purchase
                // order from a sales order, and po for receipts.
                if (intMsgID == gConst.MSG_ID_SB)
                {
                    strSQL = strSQL + " left join so on so.soid=stock_io.soid ";
                }
                else if (intMsgID == gConst.MSG_ID_CREATE_INVOICE_FROM_SO)
                {
                    strSQL = strSQL + " left join so on so.soid=so_detail.soid ";
                }
                else if (intMsgID == gConst.MSG_ID_PO & blnIsFromSO)
                {
                    strSQL = strSQL + " left join so_detail on po_detail.row_id_of_so_detail=so_detail.row_id  left join so on so.soid=so_detail.soid ";
                }
                else if (intMsgID == gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO)
                {
                    strSQL = strSQL + " left join po on po.poid=po_detail.poid ";
                }
                else if (intMsgID == gConst.MSG_ID_PURCHASE_RECEIPT)
                {
                    strSQL = strSQL + " left join po on po.poid=stock_io.poid ";
                }

                if (blnShowBatchNo)
                {
                    // Batch details are matched on both the goods ID and the batch ID of the
                    // stock_io line, so each line gets the data of its own batch.
                    strSQL = strSQL + " left join goods_batch_no on goods_batch_no.goods_id=stock_io.goods_id and goods_batch_no.batch_id=stock_io.batch_id ";
                }

                // Ordering by sort_id and then row_id returns lines in sort_id order, with row_id
                // breaking ties so that equal sort_id values still come back in a fixed order.
                strSQL = strSQL + " where " + strTable + "." + strTableIDName + "=@DocID and goods.owner_id = @OwnerID" + strOtherFilter + " order by  " + strTable + ".sort_id," + strTable + ".row_id";


                MySqlCommand oCmd;
                // Only the document ID and owner ID are bound as parameters. The rest of the
                // statement is built from table names and filters set in this method.
                oCmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                oCmd.Parameters.AddWithValue("@DocID", strDocID);
                oCmd.Parameters.AddWithValue("@OwnerID", gVar.gstrOwnerID);

                oCmd.CommandTimeout = gConst.TIMEOUT_CMD;//Increasing the timemout time due to big item count

                dr = oCmd.ExecuteReader();
                // The three maximum lengths are fetched once, before the loop, and passed into
                // SetGoodsBaseInfoFromDR for every row.
                var intMaxLenQty = GetMaxLengthQty();//Get Max Length of quantity;
                var intMaxLenPrice = GetMaxLengthPrice();//Get Max Length of Price;
                var intMaxLenAmount = GetMaxLengthAmount();//Get Max Length of Amount;
                while (dr.Read())
                {
                    // Numbers lines from 1 in query order. The number is passed to
                    // SetGoodsBaseInfoFromDR, and its final value is the count of rows loaded.
                    intSN = intSN + 1;
                    GoodsChoseClass oGoodsClass = new GoodsChoseClass();

                    // For the "create from" messages this row_id belongs to the source document's
                    // line, which is why those cases reuse it as the link to the source line.
                    oGoodsClass.DetailID = dr["row_id"].ToString();

                    SetGoodsBaseInfoFromDR(intDocCategory, intMsgID, oGoodsClass, dr, intOPType, intSN, intMaxLenQty, intMaxLenPrice, intMaxLenAmount);

                    // Each case sets strReadyFillData to the formatted quantity that becomes QTY,
                    // and fills the links back to source documents where the message has them.
                    switch (intMsgID)
                    {
                        case gConst.MSG_ID_QTN:
                            strReadyFillData = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            break;
                        case gConst.MSG_ID_CREATE_SO_FROM_QTN:
                            strReadyFillData = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            // With separate ship dates enabled, each new order line starts dated
                            // today, whatever the quotation held.
                            if (gVar.SysPara.SeparateShipDateSO)
                            {
                                oGoodsClass.ShipDate = gFun.FormatDate(DateTime.Now);
                            }
                            break;
                        case gConst.MSG_ID_SO:
                            strReadyFillData = gFun.Thousands(decimal.Parse(dr["order_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.ShippedQTY = gFun.Thousands(decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.ShipDate = gFun.FormatDate(DateTime.Parse(dr["ship_date"].ToString()));
                            // A line that has shipped any quantity, such as shipped 3, has its
                            // remove button hidden, so the line cannot be taken off the order.
                            // This applies only to enabled lines.
                            if (decimal.Parse(oGoodsClass.ShippedQTY) > 0 && oGoodsClass.IsEnabled)
                            {
                                oGoodsClass.IsVisibleRemove = false;
                            }
                            break;
                        case gConst.MSG_ID_CREATE_INVOICE_FROM_SO:
                            oGoodsClass.OrderQTY = gFun.Thousands(decimal.Parse(dr["order_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.ShippedQTY = gFun.Thousands(decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            // The default invoice quantity is the unshipped remainder: order 10
                            // and shipped 4 give 6, which also drives the recomputed amounts
                            // below.
                            oGoodsClass.UnShippedQTY = gFun.Thousands(decimal.Parse(dr["order_qty"].ToString()) - decimal.Parse(dr["shipped_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            strReadyFillData = oGoodsClass.UnShippedQTY;
                            // The warehouse comes from GetDefaultWarehouseID for the sales-bill
                            // type, given the lines collected so far, and not from the order line.
                            oGoodsClass.WarehouseID = GetDefaultWarehouseID(gConst.MSG_ID_SB, mcolGoodsChose).ToString();
                            oGoodsClass.SOID = dr["soid"].ToString();
                            if (!(dr["so_no"] is DBNull))
                            {
                                oGoodsClass.SONo = dr["so_no"].ToString();
                            }
                            // Here row_id is the so_detail line itself, so it becomes the link
                            // stored on the new invoice line.
                            oGoodsClass.RowIDOfSODetail = dr["row_id"].ToString();
                            break;
                        case gConst.MSG_ID_SB:
                            // The stored quantity is rounded to QtyDP and its sign is flipped for
                            // display, so stored -5 shows as 5. For a return, -Math.Abs forces a
                            // negative value whatever the stored sign, so stored 3 or -3 both show
                            // as -3.
                            var decQty = gFun.MyRound(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP);
                            if (blnIsReturn)
                            {
                                decQty = -Math.Abs(decQty);
                            }
                            else
                            {
                                decQty = -decQty;//Negative the value
                            }
                            strReadyFillData = gFun.Thousands(decQty, gVar.SysPara.QtyDP);

                            oGoodsClass.WarehouseID = dr["warehouse_id"].ToString();
                            oGoodsClass.SOID = dr["soid"].ToString();
                            if (!(dr["so_no"] is DBNull))
                            {
                                oGoodsClass.SONo = dr["so_no"].ToString();
                            }
                            oGoodsClass.RowIDOfSODetail = dr["row_id_of_so_detail"].ToString();
                            break;
                        case gConst.MSG_ID_PURCHASE_RECEIPT:
                            // The absolute quantity is shown, with a "-" text prefix for returns.
                            // For example, stored -4 displays as "4", or as "-4" on a return.
                            strReadyFillData = gFun.Thousands(Math.Abs(decimal.Parse(dr["qty"].ToString())), gVar.SysPara.QtyDP).ToString();
                            if (blnIsReturn)
                            {
                                strReadyFillData = "-" + strReadyFillData;
                            }
                            oGoodsClass.WarehouseID = dr["warehouse_id"].ToString();
                            oGoodsClass.POID = dr["poid"].ToString();
                            oGoodsClass.RowIDOfPODetail = dr["row_id_of_po_detail"].ToString();
                            if (!(dr["po_no"] is DBNull))
                            {
                                oGoodsClass.PONo = dr["po_no"].ToString();
                            }
                            break;
                        case gConst.MSG_ID_PO:
                            oGoodsClass.WarehouseID = dr["warehouse_id"].ToString();
                            // For a purchase order, ShippedQTY holds the received quantity and
                            // UnShippedQTY holds the rest. For example, qty 10 and rec_qty 3 give
                            // 7.
                            strReadyFillData = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.ShippedQTY = gFun.Thousands(decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.UnShippedQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()) - decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            if (blnIsFromSO)
                            {
                                oGoodsClass.SONo = dr["so_no"].ToString();
                                // so_detail is left-joined, so the order quantity can be DBNull.
                                // Its ToString() is empty, and the length test then skips parsing.
                                if (dr["OrderQTY"].ToString().Length > 0)
                                {
                                    oGoodsClass.OrderQTY = gFun.Thousands(decimal.Parse(dr["OrderQTY"].ToString()), gVar.SysPara.QtyDP).ToString();
                                }
                                if (!(dr["SoShipDate"] is DBNull))
                                {
                                    oGoodsClass.ShipDate = gFun.FormatDate(DateTime.Parse(dr["SoShipDate"].ToString()));
                                }
                            }
                            oGoodsClass.RowIDOfSODetail = dr["row_id_of_so_detail"].ToString();
                            break;
                        case gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO:
                            oGoodsClass.OrderQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.ShippedQTY = gFun.Thousands(decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.UnShippedQTY = gFun.Thousands(decimal.Parse(dr["qty"].ToString()) - decimal.Parse(dr["rec_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            strReadyFillData = oGoodsClass.UnShippedQTY;
                            oGoodsClass.WarehouseID = dr["warehouse_id"].ToString();
                            // A negative stored warehouse ID is replaced by the default warehouse
                            // for purchase receipts, chosen with the lines loaded so far.
                            if (oGoodsClass.WarehouseID == null || int.Parse(oGoodsClass.WarehouseID) < 0)
                            {
                                oGoodsClass.WarehouseID = GetDefaultWarehouseID(gConst.MSG_ID_PURCHASE_RECEIPT, mcolGoodsChose).ToString();
                            }
                            oGoodsClass.POID = dr["poid"].ToString();
                            // The link to the source purchase order line is this row's own row_id,
                            // because the query reads po_detail directly.
                            oGoodsClass.RowIDOfPODetail = dr["row_id"].ToString();
                            if (!(dr["po_no"] is DBNull))
                            {
                                oGoodsClass.PONo = dr["po_no"].ToString();
                            }
                            break;
                        default:
                            // Only the internal goods issue and receipt IDs reach this branch.
                            // Both show the absolute quantity, so issues and receipts alike
                            // display positive numbers.
                            strReadyFillData = gFun.Thousands(Math.Abs(decimal.Parse(dr["qty"].ToString())), gVar.SysPara.QtyDP).ToString();
                            oGoodsClass.WarehouseID = dr["warehouse_id"].ToString();
                            break;
                    }
                    // Every branch's quantity is assigned here. The amount formulas below parse
                    // QTY back into a decimal, so it must hold a parseable number.
                    oGoodsClass.QTY = strReadyFillData;

                    // Formatted with PriceDP. For goods issues this value is later replaced by the
                    // average unit cost.
                    oGoodsClass.UnitPrice = gFun.Thousands(decimal.Parse(dr["unit_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    if (blnShowBatchNo)
                    {
                        oGoodsClass.BatchID = dr["batch_id"].ToString();
                        oGoodsClass.BatchNo = dr["batch_no"].ToString();
                        // Only a stored value of 1 counts as batch-enabled; any other value leaves
                        // it off.
                        oGoodsClass.EnabledBatchNo = int.Parse(dr["enabled_batch_no"].ToString()) == 1;

                        if (oGoodsClass.EnabledBatchNo && gVar.SysPara.EnabledExpirationDate)
                        {
                            if (!(dr["expiration_date"] is DBNull))
                            {
                                // The expiration date is set only when the column is not NULL. The
                                // displayed date is copied as text, so NULL becomes an empty
                                // string.
                                oGoodsClass.ExpirationDate = Convert.ToDateTime(dr["expiration_date"].ToString());
                            }
                            oGoodsClass.DisplayedExpirationDate = dr["displayed_expiration_date"].ToString();
                        }

                    }
                    switch (intDocCategory)
                    {

                        // For sales, the discount rate is the percentage of the price that is
                        // charged, and Off is the remainder. For example, 85 gives Off 15.
                        case gConst.DOC_CATEGORY_SALES:
                            decimal decDiscountRate;
                            decDiscountRate = decimal.Parse(dr["discount_rate"].ToString());
                            if (decDiscountRate == 100)
                            {
                                decDiscountRate = 100;
                            }
                            oGoodsClass.DiscountRate = decDiscountRate.ToString();
                            oGoodsClass.Off = (100 - decDiscountRate).ToString();
                            oGoodsClass.DiscPrice = gFun.Thousands(decimal.Parse(dr["price_after_discount"].ToString()), gVar.SysPara.PriceDP).ToString();

                            oGoodsClass.TaxRate = gFun.Thousands(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                            oGoodsClass.Tax = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();

                            oGoodsClass.TaxedPrice = gFun.Thousands(decimal.Parse(dr["taxed_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                            oGoodsClass.TaxedDiscPrice = gFun.Thousands(decimal.Parse(dr["taxed_disc_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                            // An invoice built from an order recalculates its amounts from the
                            // unshipped quantity instead of reading the order line's stored
                            // amounts. For example, DiscPrice 2.50 × QTY 6 = 15.00, rounded to
                            // AmountDP.
                            if (intMsgID == gConst.MSG_ID_CREATE_INVOICE_FROM_SO)
                            {
                                oGoodsClass.Amount = gFun.Thousands(decimal.Parse(oGoodsClass.DiscPrice) * decimal.Parse(oGoodsClass.QTY), gVar.SysPara.AmountDP).ToString();
                                oGoodsClass.TaxedAmount = gFun.Thousands(decimal.Parse(oGoodsClass.TaxedPrice) * decimal.Parse(oGoodsClass.QTY), gVar.SysPara.AmountDP).ToString();
                            }
                            else
                            {
                                oGoodsClass.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                oGoodsClass.TaxedAmount = gFun.Thousands(decimal.Parse(dr["taxed_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                            }

                            break;
                        case gConst.DOC_CATEGORY_PURCHASE:

                            // Purchase lines carry no discount: the rate is 100 and Off is 0, and
                            // the discounted prices equal the undiscounted ones.
                            oGoodsClass.DiscountRate = "100";
                            oGoodsClass.Off = "0";

                            oGoodsClass.DiscPrice = oGoodsClass.UnitPrice;

                            oGoodsClass.TaxRate = gFun.Thousands(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                            oGoodsClass.Tax = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP).ToString();

                            oGoodsClass.TaxedPrice = gFun.Thousands(decimal.Parse(dr["taxed_price"].ToString()), gVar.SysPara.PriceDP).ToString();

                            oGoodsClass.TaxedDiscPrice = oGoodsClass.TaxedPrice;


                            // A receipt built from a purchase order recalculates amounts from the
                            // remaining quantity. For example, UnitPrice 4 × QTY 7 = 28.
                            if (intMsgID == gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO)
                            {
                                oGoodsClass.Amount = gFun.Thousands(decimal.Parse(oGoodsClass.UnitPrice) * decimal.Parse(oGoodsClass.QTY), gVar.SysPara.AmountDP).ToString();
                                oGoodsClass.TaxedAmount = gFun.Thousands(decimal.Parse(oGoodsClass.TaxedPrice) * decimal.Parse(oGoodsClass.QTY), gVar.SysPara.AmountDP).ToString();
                            }
                            else
                            {
                                oGoodsClass.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                                oGoodsClass.TaxedAmount = gFun.Thousands(decimal.Parse(dr["taxed_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                            }

                            // Freight fields are read under the same condition that added their
                            // columns to the query. Without multi-currency purchasing, freight is
                            // in the primary currency at rate "1".
                            if (intMsgID == gConst.MSG_ID_PURCHASE_RECEIPT && gVar.SysPara.EnabledShippingInPurchasing)
                            {
                                oGoodsClass.UnitPriceFreight = gFun.Thousands(decimal.Parse(dr["unit_price_freight"].ToString()), gVar.SysPara.PriceDP);
                                oGoodsClass.AmountFreight = gFun.Thousands(decimal.Parse(dr["amount_freight"].ToString()), gVar.SysPara.AmountDP);
                                oGoodsClass.ShippingCompanyID = dr["shipping_company_id"].ToString();
                                oGoodsClass.TrackingNo = dr["tracking_no"].ToString();
                                oGoodsClass.PaidFreight = gFun.Thousands(decimal.Parse(dr["paid_freight"].ToString()), gVar.SysPara.AmountDP);
                                oGoodsClass.SAIDFreight = dr["sa_id_freight"].ToString();

                                if (gVar.SysPara.EnableMCurrencyPurchase)
                                {
                                    oGoodsClass.CurrencyIDShipping = int.Parse(dr["currency_id_shipping"].ToString());
                                    oGoodsClass.ExRateShipping = dr["ex_rate_shipping"].ToString();
                                }
                                else
                                {
                                    oGoodsClass.CurrencyIDShipping = gVar.PrimaryCurrency.CurrencyID;
                                    oGoodsClass.ExRateShipping = "1";
                                }
                            }
                            break;
                        // Inventory lines also carry no discount. Their amount comes from the row
                        // unless the goods-issue branch below overrides it.
                        case gConst.DOC_CATEGORY_INVENTORY:
                            oGoodsClass.DiscountRate = "100";
                            oGoodsClass.Off = "0";

                            oGoodsClass.DiscPrice = oGoodsClass.UnitPrice;

                            oGoodsClass.Amount = gFun.Thousands(decimal.Parse(dr["amount"].ToString()), gVar.SysPara.AmountDP).ToString();

                            if (intMsgID == gConst.MSG_ID_INVENTORY_GOODS_ISSUE)
                            {
                                // For goods issues, price and amount come from the average cost
                                // per small unit. Big-unit lines scale it by UnitConversionRate: a
                                // cost of 2.00 per small unit at rate 12 gives 24.00, and then ×
                                // QTY 3 gives an amount of 72.00.
                                var decAvgUnitCost = decimal.Parse(dr["avg_unit_cost_su"].ToString());//Get AVG unit cost for small unit

                                if (!oGoodsClass.UsingSmallUnit)//Using Big Unit
                                {
                                    decAvgUnitCost = decAvgUnitCost * oGoodsClass.UnitConversionRate;
                                }
                                oGoodsClass.UnitPrice = gFun.Thousands(decAvgUnitCost, gVar.SysPara.UnitCostDP).ToString();
                                oGoodsClass.Amount = gFun.Thousands(decAvgUnitCost * decimal.Parse(oGoodsClass.QTY), gVar.SysPara.AmountDP).ToString();
                            }
                            break;
                    }

                    // Applies currency settings from moCSCurreny to each line, according to its
                    // document category.
                    CurrencyClass.SetCurrencyToGoodsObject(intDocCategory, oGoodsClass, moCSCurreny);


                    // A line is added only after it is fully built. If a later row throws, the
                    // lines already added stay in mcolGoodsChose.
                    mcolGoodsChose.Add(oGoodsClass);
                }

                // Closing here, and not only in finally, frees MysqlClass.Connection before the
                // copy and the database lookup below. A MySqlConnection cannot run another command
                // while a reader is open on it.
                if (dr != null)
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
                // The deep copy is taken before UpdateAllDisplayedDataFromRealData runs, and later
                // grid edits cannot reach it. If the copy fails, CopymcolGoodsChose returns null,
                // so mcolGoodsOriginal becomes null while the method still returns true.
                mcolGoodsOriginal = sysFun.CopymcolGoodsChose(mcolGoodsChose);

                // Only sales and purchase documents refresh displayed prices, using the
                // tax-inclusive setting stored for this document.
                if (intDocCategory == gConst.DOC_CATEGORY_SALES || intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                {
                    int intIsTaxInclusive = DispalyedPriceClass.GetIsTaxInclusiveFromDB(intMsgID, strDocID);
                    DispalyedPriceClass.UpdateAllDisplayedDataFromRealData(mcolGoodsChose, intIsTaxInclusive, intDocCategory);
                }

                blnResult = true;
                return blnResult;

            }
            catch (Exception ex)
            {

                // After any failure the message is shown and false is returned. Any lines already
                // added stay in mcolGoodsChose.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // This also runs after the successful return, but by then dr is already null, so
                // the reader is closed only once.
                if (dr != null)
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
            return blnResult;
        }

        public static ObservableCollection<GoodsChoseClass> CopymcolGoodsChose(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {

            // Makes a deep copy by writing the whole collection to a memory stream with
            // DataContractSerializer and reading it back as new GoodsChoseClass objects. Only the
            // members the serializer handles for that type are carried over. If serialization
            // fails, it shows the message and returns null.
            try
            {
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<GoodsChoseClass>));
                serializer.WriteObject(ms, mcolGoodsChose);
                // Rewinds the stream so ReadObject starts at the written data, not at the end of
                // the stream.
                ms.Position = 0;
                return (ObservableCollection<GoodsChoseClass>)serializer.ReadObject(ms);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return null;
        }

        public static GoodsClass CopyGoods(GoodsClass oGoods)
        {
            // Clones a GoodsClass the same way, through a serialize and deserialize round trip, so
            // the copy shares no object references with the original. Returns null after showing
            // the message on failure.
            try
            {
                //clone goods
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                DataContractSerializer serializer = new DataContractSerializer(typeof(GoodsClass));
                serializer.WriteObject(ms, oGoods);
                ms.Position = 0;
                return (GoodsClass)serializer.ReadObject(ms);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return null;
        }

        public static string GetAllGoodsIDFromCollection(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            // Joins the GoodsID of each line into a comma list, skipping lines with a null
            // GoodsID. For example, IDs "12", null and "15" give "12,15". An empty collection
            // gives "".
            string sGoodsIDS = "";

            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // A comma is added only when something is already in the list, so leading
                        // null lines never cause a leading comma.
                        if (sGoodsIDS.Length > 0)
                        {
                            sGoodsIDS = sGoodsIDS + ",";
                        }
                        sGoodsIDS = sGoodsIDS + mcolGoodsChose[i].GoodsID;
                    }
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return sGoodsIDS;
        }

        public static void cboLoadCurrency(ComboBox cbo, bool blnAddVoidItem, string strDefaultCurrency = null)
        {
            // Fills the combo box with this owner's currencies, ordered by code. concat_ws joins
            // code, symbol, "-" and name with spaces and skips NULL parts, so code USD, symbol $
            // and name Dollar give "USD $ - Dollar".
            try
            {
                string strSQL = "select distinct row_id,concat_ws(' ',currency_code,currency_symbol,'-',currency_name) as text,currency_code,currency_symbol,ex_rate from currency " +
                    " where owner_id=" + gVar.gstrOwnerID + " order by currency_code asc ";

                cboLoadFromDB(cbo, strSQL, blnAddVoidItem, false, 0);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadAllCurrencySymbol(Boolean blnReload = false)
        {
            // Queries the database only while gVar.dtCurrencies is null. Once set, the table keeps
            // the distinct non-empty symbols from that first load, and later calls change nothing.
            try
            {
                if (gVar.dtCurrencies == null)
                {
                    gVar.dtCurrencies = MysqlClass.GetDataTable("select distinct currency_symbol from currency " +
                        " where owner_id=" + gVar.gstrOwnerID + " and length(currency_symbol)>0");
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        public static Boolean IsCurrencySymbol(string str)
        {
            // Returns true only for an exact, case-sensitive match against the cached symbols.
            // Null, empty or longer-than-five strings return false without touching the database.
            // For example, "$" matches a stored "$".
            Boolean blnFound = false;
            try
            {
                if (str == null || str.Length <= 0 || str.Length > 5)
                {
                    return false;
                }

                // Loads the cache on first use. If that load failed, dtCurrencies is still null,
                // and the loop below throws into the catch, which ends in false.
                if (gVar.dtCurrencies == null)
                {
                    LoadAllCurrencySymbol();
                }

                for (int i = 0; i < gVar.dtCurrencies.Rows.Count; i++)
                {
                    if (str.Equals(gVar.dtCurrencies.Rows[i]["currency_symbol"].ToString()))
                    {
                        blnFound = true;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

            return blnFound;
        }

        public static bool IsAllWarehouseSelected(ObservableCollection<GoodsChoseClass> mcolGoodsChose, Boolean blnShowMsg = true)
        {
            // Returns false at the first line that has goods but no warehouse, optionally showing
            // a message that includes that line's SN. Lines with a null GoodsID are ignored, so an
            // empty collection returns true.
            bool blnResult = false;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].WarehouseID == null || mcolGoodsChose[i].WarehouseID.Length <= 0)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30052") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].SN);
                            }
                            return false;
                        }
                    }
                }
                blnResult = true;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        public static bool CanUseInventoryAlert()
        {

            // The system flag must be on. An online trial then always allows the feature;
            // otherwise the license must be the international ultimate edition or have
            // CanUseInventoryAlert set to 1.
            Boolean blnResult = false;
            try
            {
                if (gVar.SysPara.EnabledInventoryAlert)
                {
                    if (gVar.gblnIsUsingOnlineTrial)
                    {
                        blnResult = true;
                    }
                    else
                    {
                        if (gVar.gLicense.EditionType == gConst.EDITION_INTERNATIONAL_ULTIMATE || gVar.gLicense.CanUseInventoryAlert == 1)
                        {
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        public static bool CanUseTaxedPrice()
        {

            // Uses the same gating as the inventory alert check, this time on the sales
            // taxed-price flag and the license's CanUseTaxedPrice.
            Boolean blnResult = false;
            try
            {
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    if (gVar.gblnIsUsingOnlineTrial)
                    {
                        blnResult = true;
                    }
                    else
                    {
                        if (gVar.gLicense.EditionType == gConst.EDITION_INTERNATIONAL_ULTIMATE || gVar.gLicense.CanUseTaxedPrice == 1)
                        {
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

            return blnResult;

        }

        public static bool CanUseBarcode()
        {
            // Stricter than the other gates: a trial allows barcodes only while it has not
            // expired, and a license allows them only on the international ultimate edition, with
            // no per-feature flag.
            Boolean blnResult = false;
            try
            {
                if (gVar.SysPara.EnabledBarcode)
                {
                    if (gVar.gblnIsUsingOnlineTrial)
                    {
                        if (!gVar.gblnHasExpired)
                        {
                            blnResult = true;
                        }
                    }
                    else
                    {
                        if (gVar.gLicense.EditionType == gConst.EDITION_INTERNATIONAL_ULTIMATE)
                        {
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        public static string GetSBName()
        {
            // Returns the label for sales bills, chosen by the international-install flag. It
            // returns "" if reading the text throws.
            string sbName = "";

            try
            {
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    sbName = gFun.ReadTextFromLanguage("10820");//Invoice
                }
                else
                {
                    sbName = gFun.ReadTextFromLanguage("20414");//Sales Bill
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return sbName;
        }

        public static string GetAllSBID(string strRPID)
        {

            // Returns a comma list of the distinct sbid values linked to the given rpid for this
            // owner. For example, 7 and 9 give "7,9", and no rows give "". There is no ORDER BY,
            // so the order follows the database.
            string strResult = "";
            try
            {
                DataTable dt = new DataTable();
                using (MySqlCommand oCmd = new MySqlCommand("select distinct sbid from receive_payement_vs_invoice " +
                    " where owner_id=@OwnerID and rpid=@RPID", MysqlClass.Connection))
                {
                    oCmd.Parameters.AddWithValue("@OwnerID", gVar.gstrOwnerID);
                    oCmd.Parameters.AddWithValue("@RPID", strRPID);
                    using (MySqlDataAdapter da = new MySqlDataAdapter(oCmd))
                    {
                        da.Fill(dt);
                    }
                }

                if (dt.Rows.Count == 0)
                {
                    return "";
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A comma goes before every ID except the first.
                    if (i > 0)
                    {
                        strResult = strResult + ",";
                    }
                    strResult = strResult + dt.Rows[i]["sbid"].ToString();
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        public static string GetAllPIIDByPaymentID(string strPaymentID)
        {

            // Returns a comma list of the distinct piid values linked to the given payment ID for
            // this owner, built the same way as GetAllSBID. No rows give "".
            string strResult = "";
            try
            {
                DataTable dt = new DataTable();
                using (MySqlCommand oCmd = new MySqlCommand("select distinct piid from make_payment_vs_receive_items " +
                    " where owner_id=@OwnerID and payment_id=@PaymentID", MysqlClass.Connection))
                {
                    oCmd.Parameters.AddWithValue("@OwnerID", gVar.gstrOwnerID);
                    oCmd.Parameters.AddWithValue("@PaymentID", strPaymentID);
                    using (MySqlDataAdapter da = new MySqlDataAdapter(oCmd))
                    {
                        da.Fill(dt);
                    }
                }

                if (dt.Rows.Count == 0)
                {
                    return "";
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (i > 0)
                    {
                        strResult = strResult + ",";
                    }
                    strResult = strResult + dt.Rows[i]["piid"].ToString();
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
    }
}
