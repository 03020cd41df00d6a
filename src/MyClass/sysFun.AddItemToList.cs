/*
 * Builds one goods line for a document from its row in the MySQL goods table, then inserts it into
 * the document's line collection. AddItemToListFromDB assembles a SELECT whose columns depend on
 * system switches and on the document category, runs it, and passes the open reader first to
 * SetGoodsBaseInfoFromDR for the common fields and unit choice. It then passes the reader to
 * HandleSalesModule, or to inline purchase and inventory code, for quantity, tax rate and price.
 * Every price column must be read before the reader is closed. Most methods catch exceptions and
 * show the message in a message box instead of rethrowing.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using System.Drawing;
using System.Drawing.Printing;
using System.Printing;

namespace seltalor.MyClass
{
    partial class sysFun
    {
        #region Goods

        /// <summary>
        /// Returns true when no exception occurs, including when no goods row matches, in which
        /// case the list and mintSN are left untouched; returns false after an exception has been
        /// shown. mintSN is the caller's running serial number and advances by one only when a row
        /// is added.
        /// </summary>
        public static bool AddItemToListFromDB(int intMsgID,ObservableCollection<GoodsChoseClass> mcolGoodsChose,string strGoodsID, ref int mintSN
            ,CSClass moCS,CurrencyClass moCSCurreny, DataGrid grd,string strTaxRateForDocument,bool blnShowInventory
            ,bool blnIsReturn = false,bool blnIsFromPopup=false,int intIndexGoodsSearch=-1,decimal decQtyToAdd=1
            ,bool blnSpecifyUnit=false,int intIsUsingSU=1,GS1Class oGS1=null,int intIsTaxInclusive=0 )
        {
            Boolean blnRet = false;
            MySqlDataReader dr = null;
            string strSQL;
            string strPriceSU;
            bool blnHandleSalesModule = false;
            try
            {

                // From the popup, a valid quantity typed into the search row replaces decQtyToAdd;
                // for example a QTY of "3" adds 3 instead of the default 1. An empty or
                // non-numeric entry keeps decQtyToAdd.
                if(blnIsFromPopup && mcolGoodsChose.Count > 0 && intIndexGoodsSearch>=0
                    && mcolGoodsChose[intIndexGoodsSearch].QTY!=null
                    && mcolGoodsChose[intIndexGoodsSearch].QTY.Length>0
                    && gFun.IsDecimal(mcolGoodsChose[intIndexGoodsSearch].QTY))
                {
                    decQtyToAdd = decimal.Parse(mcolGoodsChose[intIndexGoodsSearch].QTY);
                }

                strSQL = "select goods.goods_id,goods_code,barcode,goods_name,model,spec,brand.brand_name,goods_category.category_name,goods.remark,small_unit_id,enabled_double_units,retail_price,goods.track_inventory";
                strSQL += ",unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name";
                // Big unit columns are selected only under this switch. SetGoodsBaseInfoFromDR
                // reads big_unit_id only under the same switch, so the two sides must change
                // together.
                if(gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL += " ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,unit_conversion_rate ";
                }
                // enabled_batch_no is read later only when EnabledBatchNo is on, matching this
                // condition.
                if(gVar.SysPara.EnabledBatchNo)
                {
                    strSQL += ",enabled_batch_no";
                }
                // Each user-defined field is aliased goods_udfN. SetGoodsBaseInfoFromDR reads
                // these aliases under the same per-field switches.
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1) { strSQL += ",udf1 as goods_udf1"; }
                    if (gVar.SysPara.EnabledGoodsUDF2) { strSQL += ",udf2 as goods_udf2"; }
                    if (gVar.SysPara.EnabledGoodsUDF3) { strSQL += ",udf3 as goods_udf3"; }
                    if (gVar.SysPara.EnabledGoodsUDF4) { strSQL += ",udf4 as goods_udf4"; }
                    if (gVar.SysPara.EnabledGoodsUDF5) { strSQL += ",udf5 as goods_udf5"; }
                }

                // The category decides which extra columns are selected and which pricing branch
                // runs later. Sales and purchase also get the displayed-price recalculation at the
                // end.
                int intDocCategory = GetDocCateogry(intMsgID);
                blnHandleSalesModule = intDocCategory == gConst.DOC_CATEGORY_SALES || intDocCategory == gConst.DOC_CATEGORY_PURCHASE;

                switch (intDocCategory)
                {
                    #region Sales Module
                    case gConst.DOC_CATEGORY_SALES:
                        // The personalised price level selects no price column, because
                        // HandleSalesModule fetches that price with a separate query. Otherwise
                        // the returned field list must supply columns named price_su and price_lu,
                        // which HandleSalesModule reads by those names.
                        if(moCS.price_level_id!=gConst.PRICE_LEVEL_PERSONALISED)
                        {
                            strSQL = strSQL + "," + SalesClass.GetFieldNamesOfPriceSULU(moCS.price_level_id);
                        }
                        if (gVar.SysPara.EnabledSalesLimitPrice)
                        {
                            strSQL += ",limit_price";
                            if (gVar.SysPara.EnabledDoubleUnits)
                            {
                                strSQL += ",limit_price_big_unit";
                            }
                        }
                        break;
                    #endregion Sales Module
                    #region Purchase Module
                    case gConst.DOC_CATEGORY_PURCHASE:
                        // purchase_price_big_unit is added only with double units. It is read only
                        // when the row uses the big unit, which is possible only under the same
                        // switch.
                        strSQL += ",purchase_price";
                        if (gVar.SysPara.EnabledDoubleUnits)
                        {
                            strSQL += ",purchase_price_big_unit";
                        }
                        if (gVar.SysPara.EnableMCurrencyPurchase)
                        {
                            strSQL += ",currency_id_purchase,ex_rate_purchase";
                        }
                        break;
                    #endregion Purchase Module
                    default:
                        break;
                }

                 // Left joins keep goods that lack a unit, brand or category; the missing names
                 // come back as nulls.
                 strSQL += " from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id ";
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL += " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id ";
                }
                strSQL = strSQL + " left join brand on brand.brand_id=goods.brand_id " 
                    + " left join goods_category on goods_category.category_id=goods.category_id " 
                    + " where goods_id=@goods_id";
                // For inventory documents, the track-inventory filter can exclude the goods, so no
                // row is read and nothing is added.
                if(intDocCategory==gConst.DOC_CATEGORY_INVENTORY) //Inventory Document
                {
                    strSQL += GetWhereForTrackInventory(true);
                }
                
                var cmd = new MySqlCommand(strSQL,MysqlClass.Connection) {CommandTimeout =gConst.TIMEOUT_CMD};
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                dr= cmd.ExecuteReader();

                // These limits are computed once per call and copied onto the new line.
                int intMaxLengthQty = GetMaxLengthQty();
                int intMaxLengthPrice = GetMaxLengthPrice();
                int intMaxLengthAmount = GetMaxLengthAmount();


                // Only the first matching row is used.
                if (dr.Read())
                {

                    // The incremented value becomes both SN and RowNo of the new line.
                    mintSN = mintSN + 1;

                    GoodsChoseClass oGoods = new GoodsChoseClass();
                    CurrencyClass.SetCurrencyToGoodsObject(intDocCategory, oGoods, moCSCurreny);

                    // OP_TYPE_ADD makes the unit come from defaults or blnSpecifyUnit rather than
                    // from stored row_id and unit_id columns.
                    SetGoodsBaseInfoFromDR(intDocCategory,  intMsgID,oGoods, dr, gConst.OP_TYPE_ADD, mintSN, intMaxLengthQty, intMaxLengthPrice, intMaxLengthAmount, blnSpecifyUnit, intIsUsingSU);

                    #region Sales Module
                    switch (intDocCategory)
                    {
                        case gConst.DOC_CATEGORY_SALES:
                            // HandleSalesModule reads the price columns and then closes the reader
                            // itself.
                            HandleSalesModule(intMsgID, oGoods, mcolGoodsChose, moCS, moCSCurreny, dr, strTaxRateForDocument,blnIsReturn, decQtyToAdd,blnIsFromPopup,intIndexGoodsSearch,intIsTaxInclusive);
                            break;
                        #endregion Sales Module
                        #region Purchase Module
                        case gConst.DOC_CATEGORY_PURCHASE:
                            // A purchase return always stores a negative quantity: 2 and -2 both
                            // become -2. Other purchase documents keep the sign as given.
                            if(blnIsReturn)
                            {
                                oGoods.QTY = gFun.Thousands(-Math.Abs(decQtyToAdd),gVar.SysPara.QtyDP);
                            }
                            else
                            {
                                oGoods.QTY = gFun.Thousands(decQtyToAdd, gVar.SysPara.QtyDP);
                            }
                            // The first line takes the per-user stored purchase rate for this
                            // partner, with default "0". Later lines copy the previous line's
                            // rate. An empty result from either source falls back to the system
                            // purchase rate.
                            if (mcolGoodsChose.Count == 0)
                            {
                                oGoods.TaxRate = ReadIniByIDAndUser("TAX_RATE_PURCHASE", moCS.id, "0");
                            }
                            else
                            {
                                oGoods.TaxRate = mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate;
                            }
                            if (oGoods.TaxRate == null || oGoods.TaxRate.Length <= 0)
                            {
                                oGoods.TaxRate = gVar.SysPara.PurchaseTaxRate;
                            }

                            // UsingSmallUnit was set by SetGoodsBaseInfoFromDR. It is false only
                            // for goods with double units enabled, so the big unit column has been
                            // selected whenever it is read.
                            if(oGoods.UsingSmallUnit)
                            {
                                strPriceSU = dr["purchase_price"].ToString();
                            }
                            else
                            {
                                strPriceSU = dr["purchase_price_big_unit"].ToString();
                            }
                            if(gVar.SysPara.EnableMCurrencyPurchase)
                            {
                                // A stored currency of -1 means none was set for purchasing, so
                                // the primary currency is used.
                                int intPurchaseCurrencyID = int.Parse(dr["currency_id_purchase"].ToString());
                                if(intPurchaseCurrencyID==-1) { intPurchaseCurrencyID = gVar.PrimaryCurrency.CurrencyID;}
                                PurchaseClass.SetPurchasePrice(oGoods, moCS, moCSCurreny, intPurchaseCurrencyID, strPriceSU,intIsTaxInclusive);
                            }
                            else
                            {
                                PurchaseClass.SetPurchasePrice(oGoods, moCS, moCSCurreny, gVar.PrimaryCurrency.CurrencyID, strPriceSU,intIsTaxInclusive);
                            }
                            break;
                        #endregion Purchase Module
                        #region Inventory Module
                        case gConst.DOC_CATEGORY_INVENTORY:
                            // An adjustment line gets no quantity here. Only a stock count typed
                            // into the popup search row is carried over, which assumes
                            // intIndexGoodsSearch is a valid index whenever blnIsFromPopup is set.
                            if(intMsgID==gConst.MSG_ID_INVENTORY_ADJUSTMENT)
                            {
                                if(blnIsFromPopup
                                    &&  mcolGoodsChose[intIndexGoodsSearch].QTYStockCount!=null)
                                {
                                    oGoods.QTYStockCount = mcolGoodsChose[intIndexGoodsSearch].QTYStockCount;
                                }
                            }
                            else
                            {
                                oGoods.QTY = gFun.Thousands(decQtyToAdd, gVar.SysPara.QtyDP);
                            }
                            break;
                            #endregion Inventory Module
                    }

                    // The reader must be closed before the warehouse and inventory lookups below.
                    // A MySQL connection allows only one open reader, and this one is on the
                    // shared connection.
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                    }

                    // A scanned GS1 code overrides batch number and expiry dates, but only when
                    // both GS1 and batch numbers are enabled.
                    if(oGS1!=null && gVar.SysPara.enabled_gs1_databar_expanded_composite && gVar.SysPara.EnabledBatchNo)
                    {
                        oGoods.BatchNo = oGS1.BatchNo;
                        oGoods.DisplayedExpirationDate = oGS1.DisplayedExpirationDate;
                        oGoods.ExpirationDate = oGS1.ExpirationDate;
                    }

                    // Quotations and inventory adjustments get no warehouse. Every other document
                    // gets the default warehouse, plus a stock read when inventory is shown.
                    switch (intMsgID)
                    {
                        case gConst.MSG_ID_QTN:
                        case gConst.MSG_ID_INVENTORY_ADJUSTMENT:
                            break;
                        default:
                            oGoods.WarehouseID = GetDefaultWarehouseID(intMsgID, mcolGoodsChose).ToString();
                            if(blnShowInventory && oGoods.WarehouseID!=null)
                            {
                                InventoryClass.ReadInventoryForChoseGoods(oGoods, true);
                            }
                            break;
                    }

                    int intIndex4Calculate;
                    // From the popup, the new line replaces the search row in place. An index of
                    // -1 stores nothing and also skips the recalculation below.
                    if (blnIsFromPopup)
                    {
                        intIndex4Calculate = intIndexGoodsSearch;
                        if (intIndexGoodsSearch >= 0)
                        {
                            mcolGoodsChose[intIndexGoodsSearch] = oGoods;
                        }
                    }
                    else
                    {
                        // A trailing blank line (no GoodsID) is reused instead of adding a second
                        // one. Either way the line ends last, and all row numbers are renumbered.
                        if (mcolGoodsChose.Count>0 && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                        {
                            mcolGoodsChose[mcolGoodsChose.Count - 1] = oGoods;
                        }
                        else
                        {
                            mcolGoodsChose.Add(oGoods);
                        }
                        intIndex4Calculate = mcolGoodsChose.Count - 1;
                        UpdateAllRowNo(mcolGoodsChose);
                    }

                    #region Calculation of tax
                    // Recomputes the displayed prices for just the inserted line.
                    if(blnHandleSalesModule && intIndex4Calculate >= 0)
                    {
                        DispalyedPriceClass.UpdateDisplayedDataFromRealData(mcolGoodsChose, intIsTaxInclusive, intDocCategory,intIndex4Calculate);
                    }
                    #endregion Calculation of tax
                }

                blnRet = true;
            }
            catch(Exception ex)
            {
                // On failure blnRet stays false. The finally block still closes the reader and
                // scrolls.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Covers exceptions thrown before the reader was closed in the normal path.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }

                // Non-popup calls scroll the grid to the last line, even after a failure, as long
                // as the list has lines.
                if (!blnIsFromPopup
                    && mcolGoodsChose.Count>0)
                {
                    DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1,false);
                }


            }
            return blnRet;
        }

        /// <summary>
        /// Expects the reader to be open on the current goods row with price_su and price_lu
        /// selected, unless the price level is personalised. It closes the reader before computing
        /// the price. The resulting price goes into the small unit or large unit slot in primary
        /// currency and is then converted by the document's exchange rate.
        /// </summary>
        private static void HandleSalesModule(int intMsgID, GoodsChoseClass oGoods,ObservableCollection<GoodsChoseClass> mcolGoodsChose, CSClass moCS, CurrencyClass moCSCurreny, MySqlDataReader dr, string strTaxRateForDocument, bool blnIsReturn, decimal decQtyToAdd, bool blnIsFromPopup = false, int intIndexGoodsSearch = -1,int intIsTaxInclusive=0)
        {
            string strPriceSU = "0";
            string strTaxRate;
            try
            {
                #region Purchase Return
                // Sales orders get today's date as the ship date. For MSG_ID_SB the sign is forced
                // by blnIsReturn: 5 becomes -5 for a return, and -5 becomes 5 otherwise. Other
                // documents keep the quantity's sign.
                switch (intMsgID)
                {
                    case gConst.MSG_ID_SO:
                        oGoods.ShipDate = gFun.FormatDate(DateTime.Now);
                        break;
                    case gConst.MSG_ID_SB:
                        if (blnIsReturn)
                        {
                            decQtyToAdd = -Math.Abs(decQtyToAdd);
                        }
                        else
                        {
                            decQtyToAdd = Math.Abs(decQtyToAdd);
                        }
                        break;
                }
                #endregion Purchase Return

                oGoods.QTY = gFun.Thousands(decQtyToAdd,gVar.SysPara.QtyDP);

                #region Get Price SU
                // The price column follows the unit chosen in SetGoodsBaseInfoFromDR. For
                // personalised levels strPriceSU stays "0" and is not used.
                if(moCS.price_level_id!=gConst.PRICE_LEVEL_PERSONALISED) //Not Personalized Price
                {
                    if (oGoods.UsingSmallUnit)
                    {
                        strPriceSU = dr["price_su"].ToString();
                    }
                    else
                    {
                        strPriceSU = dr["price_lu"].ToString();
                    }
                }
                #endregion Get Price SU

                #region Tax
                // The tax rate is editable only on an editable line and only when the system
                // allows changing sales tax rates.
                if (oGoods.IsEnabled && gVar.SysPara.CanModifySalesTaxRate)
                {
                    oGoods.IsEnabledTaxRate = true;
                }
                else
                {
                    oGoods.IsEnabledTaxRate = false;
                }
                #region Tax Rate
                strTaxRate = "0";

                // In tax-inclusive pricing mode the new line copies the last line's rate, or the
                // default sales rate when there is no line or the rate is null. Otherwise it takes
                // the document rate, and "0" when that is empty.
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    if (mcolGoodsChose.Count > 0 && mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate != null)
                    {
                        strTaxRate = mcolGoodsChose[mcolGoodsChose.Count - 1].TaxRate;
                    }
                    else
                    {
                        strTaxRate = GetDefaultSalesTaxRate();
                    }
                }
                else
                {
                    if (strTaxRateForDocument != null && strTaxRateForDocument.Length > 0)
                    {
                        strTaxRate = strTaxRateForDocument;
                    }
                }
                oGoods.TaxRate = strTaxRate;

                #endregion Tax Rate    

                #endregion Tax

                #region Price of Sales
                // Closed before ReadPeronalizedPriceFromDB, which issues its own query.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
                decimal decPriceForSalesSU;
                if (moCS.price_level_id==gConst.PRICE_LEVEL_PERSONALISED)
                {
                    decPriceForSalesSU = SalesClass.ReadPeronalizedPriceFromDB(oGoods.GoodsID, moCS.id, oGoods.UsingSmallUnit,moCS.price_level_for_not_set,moCS.discount_rate);
                }
                else
                {
                    // The list price is scaled by the customer's discount_rate and rounded to
                    // PriceDP. For example, "10.00" at 0.9 gives 9.00 with two decimals.
                    decPriceForSalesSU = gFun.MyRound(decimal.Parse(strPriceSU)* moCS.discount_rate, gVar.SysPara.PriceDP);
                }
                #endregion Price of Sales

                if (oGoods.UsingSmallUnit)
                {
                    oGoods.SalesPriceSUPriCurrency = decPriceForSalesSU;
                }
                else
                {
                    oGoods.SalesPriceLUPriCurrency = decPriceForSalesSU;
                }
                SalesClass.UpdateCurGoodsPricesByExRate(oGoods, moCS, moCSCurreny.ExRate, intIsTaxInclusive);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sales lines need both the user's EditSalesPrices permission equal to 1 and an editable
        /// line. Other categories follow IsEnabled. IsEnabled must therefore be set before this is
        /// called.
        /// </summary>
        public static void SetEnabledPrice(GoodsChoseClass oGoods,int intDocCategory)
        {
            try
            {
                if(intDocCategory==gConst.DOC_CATEGORY_SALES)
                {
                    if (gVar.gUser.EditSalesPrices == 1 && oGoods.IsEnabled)
                    {
                        oGoods.IsEnabledPrice = true;
                    }
                    else
                    {
                        oGoods.IsEnabledPrice = false;
                    }
                }
                else
                {
                    oGoods.IsEnabledPrice = oGoods.IsEnabled;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Both icons are reset first, so at most one ends up visible. A line in category 1 shows
        /// an icon only for edition type 5 or an unexpired online trial, and only to users with
        /// SalesDetailsView or admin rights. Which icon appears depends on whether tax-inclusive
        /// sales pricing is on.
        /// </summary>
        public static void SetVisiblePriceHistoryIcon(GoodsChoseClass oGoods, int intDocCategory)
        {
            try
            {
                oGoods.IsVisibleUnitPriceHistoryIcon = false;
                oGoods.IsVisibleTaxInclusivePriceHistoryIcon = false;

                if (intDocCategory == 1)
                {
                    if (gVar.gLicense.EditionType==5
                        || (gVar.gblnIsUsingOnlineTrial && !gVar.gblnHasExpired))
                    {
                        if (gVar.gUser.SalesDetailsView == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (gVar.SysPara.EnabledSalesTaxedPrice)
                            {
                                oGoods.IsVisibleTaxInclusivePriceHistoryIcon = true;
                            }
                            else
                            {
                                oGoods.IsVisibleUnitPriceHistoryIcon = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the fields shared by all categories from the current reader row. For edit and view
        /// operations the reader must also carry row_id and unit_id. Field columns for brand,
        /// barcode, double units, limit prices, UDFs and batch numbers are read only under the same
        /// switches that add them to the query.
        /// </summary>
        private static void SetGoodsBaseInfoFromDR(int intDocCategory,int intMsgID, GoodsChoseClass oGoods, MySqlDataReader dr,int intOPType,int intSN,int intMaxLengthQty,int intMaxLengthPrice,int intMaxLengthAmount
            ,bool blnSpecifyUnit=false,int intIsUsingSU=1,int intCurUnitID=-1)
        {
            int intDefaultUnit=0;
            try
            {
                
                #region Common properties
                // Only added lines are marked new; edit and view lines come from stored detail
                // rows.
                if (intOPType == gConst.OP_TYPE_EDIT || intOPType == gConst.OP_TYPE_VIEW)
                {
                    oGoods.IsNewAdded = false;
                }
                else
                {
                    oGoods.IsNewAdded = true;
                }

                if (intOPType == gConst.OP_TYPE_VIEW)
                {
                    oGoods.IsEnabled = false;
                }
                else
                {
                    oGoods.IsEnabled = true;
                }
                // The remove button follows editability, so viewed lines cannot be removed.
                oGoods.IsVisibleRemove = oGoods.IsEnabled;

                // Depends on IsEnabled having been set just above.
                SetEnabledPrice(oGoods, intDocCategory);

                // New lines start at 100 percent discount rate and 0 off.
                oGoods.DiscountRate = "100";
                oGoods.Off = "0";
                // RowNo starts equal to SN. For non-popup adds it is later renumbered by
                // UpdateAllRowNo.
                oGoods.SN = intSN.ToString();
                oGoods.RowNo = intSN.ToString();

                oGoods.GoodsID = dr["goods_id"].ToString();

                // With brand or barcode disabled the property is left at its existing value.
                if (gVar.SysPara.EnabledBrand)
                {
                    oGoods.BrandName = dr["brand_name"].ToString();
                }
                oGoods.GoodsCode = dr["goods_code"].ToString();

                if (gVar.SysPara.EnabledBarcode)
                {
                    oGoods.Barcode = dr["barcode"].ToString();
                }
                oGoods.GoodsName = dr["goods_name"].ToString();
                oGoods.Model = dr["model"].ToString();
                oGoods.Spec = dr["spec"].ToString();
                oGoods.Category = dr["category_name"].ToString();
                oGoods.TrackInventory =int.Parse(dr["track_inventory"].ToString());
                oGoods.Remark = dr["remark"].ToString();
                oGoods.MaxLengthQty = intMaxLengthQty;
                oGoods.MaxLengthPrice = intMaxLengthPrice;
                oGoods.MaxLengthAmount = intMaxLengthAmount;

                oGoods.SmallUnitID = dr["small_unit_id"].ToString();
                oGoods.SmallUnitName = dr["small_unit_name"].ToString();
                // Double units require both the system switch and the goods flag. Otherwise the
                // big unit is cleared and the conversion rate is 1, so quantities in small units
                // need no scaling.
                if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dr["enabled_double_units"].ToString()) == 1)
                {
                    oGoods.EnabledDoubleUnits = true;
                    oGoods.BigUnitID = dr["big_unit_id"].ToString();
                    oGoods.BigUnitName = dr["big_unit_name"].ToString();
                    oGoods.UnitConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);

                }
                else
                {
                    oGoods.EnabledDoubleUnits = false;
                    oGoods.BigUnitID = null;
                    oGoods.BigUnitName = null;
                    oGoods.UnitConversionRate = 1;
                }
                #region Visible PriceHistory Icon
                SetVisiblePriceHistoryIcon(oGoods, intDocCategory);
                #endregion Visible PriceHistory Icon

                // For a new line the unit defaults per category, and inventory adjustments always
                // use the small unit. blnSpecifyUnit overrides that default: intIsUsingSU 0 picks
                // the big unit. For example, a sales line with no specified unit and
                // IsDefaultLUSales 1 uses the big unit. Goods without double units always use the
                // small unit.
                if (intOPType==gConst.OP_TYPE_ADD)
                {
                    oGoods.DetailID = null;
                    switch(intDocCategory)
                    {
                        case gConst.DOC_CATEGORY_SALES:
                            intDefaultUnit = gVar.SysPara.IsDefaultLUSales;
                            break;
                        case gConst.DOC_CATEGORY_PURCHASE:
                            intDefaultUnit = gVar.SysPara.IsDefaultLUPurchase;
                            break;
                        case gConst.DOC_CATEGORY_INVENTORY:
                            if (intMsgID == gConst.MSG_ID_INVENTORY_ADJUSTMENT)
                            {
                                intDefaultUnit = 0;
                            }
                            else
                            {
                                intDefaultUnit = gVar.SysPara.IsDefaultLUInventory;
                            }
                            break;
                        default:
                            intDefaultUnit = 0;
                            break;

                    }
                    if(oGoods.EnabledDoubleUnits)
                    {
                        if((blnSpecifyUnit && intIsUsingSU==0)
                            || (!blnSpecifyUnit && intDefaultUnit==1)) //Big Unit
                        {
                            oGoods.UnitID = oGoods.BigUnitID;
                            oGoods.UnitName = oGoods.BigUnitName;
                            oGoods.UsingSmallUnit = false;
                        }
                        else
                        {
                            oGoods.UnitID = oGoods.SmallUnitID;
                            oGoods.UnitName = oGoods.SmallUnitName;
                            oGoods.UsingSmallUnit = true;
                        }
                    }
                    else
                    {
                        oGoods.UnitID = oGoods.SmallUnitID;
                        oGoods.UnitName = oGoods.SmallUnitName;
                        oGoods.UsingSmallUnit = true;
                    }
                }
                else
                {
                    // For stored lines, a unit_id equal to the small unit id means small. Any
                    // other value is treated as the big unit.
                    oGoods.DetailID = dr["row_id"].ToString();
                    oGoods.UnitID = dr["unit_id"].ToString();
                    if(int.Parse(oGoods.UnitID) ==int.Parse( oGoods.SmallUnitID))
                    {
                        oGoods.UnitName =oGoods.SmallUnitName;
                        oGoods.UsingSmallUnit = true;
                    }
                    else
                    {
                        oGoods.UnitName = oGoods.BigUnitName;
                        oGoods.UsingSmallUnit = false;
                    }
                }

                //Sales Limit Price
                if(intDocCategory==gConst.DOC_CATEGORY_SALES && gVar.SysPara.EnabledSalesLimitPrice)
                {
                    // Limit prices are kept as rounded strings. The big unit limit is read only
                    // for goods using double units.
                    oGoods.LimitPriceSmallUnit = gFun.MyRound(decimal.Parse(dr["limit_price"].ToString()),gVar.SysPara.PriceDP).ToString();
                    if (oGoods.EnabledDoubleUnits)
                    {
                        oGoods.LimitPriceBigUnit = gFun.MyRound(decimal.Parse(dr["limit_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                }
                //Goods UDUFs
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    // A null UDF value leaves the existing property unchanged.
                    if (gVar.SysPara.EnabledGoodsUDF1 && !(dr["goods_udf1"] is DBNull)){ oGoods.UDF1 = dr["goods_udf1"].ToString();}
                    if (gVar.SysPara.EnabledGoodsUDF2 && !(dr["goods_udf2"] is DBNull)) { oGoods.UDF2 = dr["goods_udf2"].ToString(); }
                    if (gVar.SysPara.EnabledGoodsUDF3 && !(dr["goods_udf3"] is DBNull)) { oGoods.UDF3 = dr["goods_udf3"].ToString(); }
                    if (gVar.SysPara.EnabledGoodsUDF4 && !(dr["goods_udf4"] is DBNull)) { oGoods.UDF4 = dr["goods_udf4"].ToString(); }
                    if (gVar.SysPara.EnabledGoodsUDF5 && !(dr["goods_udf5"] is DBNull)) { oGoods.UDF5 = dr["goods_udf5"].ToString(); }
                    
                }
                #endregion Common properties

                #region Sales,purchase,inventory Module properties

                if (intOPType == gConst.OP_TYPE_VIEW)
                {
                    oGoods.IsEnabled = false;
                }
                else
                {
                    oGoods.IsEnabled = true;
                }

                // Tax rate editability: sales also needs the system permission, purchase follows
                // IsEnabled, and every other category is read-only.
                if (intDocCategory == gConst.DOC_CATEGORY_SALES) // Sales Module
                {
                    if (oGoods.IsEnabled && gVar.SysPara.CanModifySalesTaxRate)
                    {
                        oGoods.IsEnabledTaxRate = true;
                    }
                    else
                    {
                        oGoods.IsEnabledTaxRate = false;
                    }
                }
                else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE) //归类到一起，受IsEnabled控制的界面元素，作第二类考虑
                {
                    oGoods.IsEnabledTaxRate = oGoods.IsEnabled;
                }
                else
                {
                    oGoods.IsEnabledTaxRate = false;
                }
                #endregion Sales,purchase,inventory Module properties

                // The unit switch icon appears only on editable lines whose goods have two units.
                if (oGoods.EnabledDoubleUnits && oGoods.IsEnabled)
                {
                    oGoods.IsVisibleForSwitchUnitIcon = true;
                }
                else
                {
                    oGoods.IsVisibleForSwitchUnitIcon = false;
                }

                #region Batch No
                // Reset first so a line never keeps batch numbering when the system or the goods
                // disables it.
                oGoods.EnabledBatchNo = false;
                if (gVar.SysPara.EnabledBatchNo && int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                {
                    oGoods.EnabledBatchNo = true;
                }
                #endregion Batch No

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns false whenever batch numbers are disabled system-wide. Otherwise returns true
        /// only for the six listed document types.
        /// </summary>
        public static bool NeedShowBatchNo(int intMsgID)
        {
            bool blnRet = false;
            if(gVar.SysPara.EnabledBatchNo == false)
            {
                return false;
            }
            switch (intMsgID)
            {
                case gConst.MSG_ID_SB:
                case gConst.MSG_ID_SR:
                case gConst.MSG_ID_INVOICE:
                case gConst.MSG_ID_PURCHASE_RECEIPT:
                case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:
                case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:
                    blnRet = true;
                    break;
            }
            return blnRet;
        }
        #endregion Goods

    }
}
