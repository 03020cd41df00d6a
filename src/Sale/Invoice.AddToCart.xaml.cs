/*
 * Manages the line items of a sales document (an invoice, or a sales return when mblnIsReturn is
 * set) and keeps its totals in step with them. Lines come from three sources: rows of a
 * multi-order DataSet through AddMultipleSO and AddItemFromMultipleSO, goods IDs through
 * AddToCart, and batch selections through AddBatchNo. Every path writes into the shared
 * mcolGoodsChose collection and advances the shared mintSN serial counter, which ClearData resets
 * to zero. AddMultipleSO checks ExistRowIDOfSODetail before adding each row. AddToCart finishes by
 * calling UpdateTotal, which sums the rows and derives the tax, total, adjustment, deposit
 * deduction and default payment fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Printing;
using System.Windows.Xps.Packaging;
using System.Management;
using NPOI.HSSF.UserModel;
using NPOI.XSSF;
using NPOI.XSSF.UserModel;
using MySql.Data.Types;
using AutoUpdaterDotNET;
using System.Net.Http;
using System.Media;

namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的交互逻辑
    /// </summary>
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Builds one GoodsChoseClass from row intIndex of ds.Tables[0] and puts it at the end of
        /// mcolGoodsChose. Returns true on success. A missing column, or a numeric column that is
        /// DBNull or not numeric, throws inside the try; the message is shown and false is
        /// returned, which AddMultipleSO treats as a reason to stop adding.
        /// </summary>
        private bool AddItemFromMultipleSO(DataSet ds, int intIndex)
        {
            string strQTY;
            bool blnIsSucceed = false;
            try
            {
                // Multiple-order mode, the order-quantity columns and the inventory checkbox are
                // switched before the row is built, so they stay switched even if a later step
                // throws.
                mblnIsMultipleSO = true;
                SetGridOrderQtyVisible(true);
                chkShowInventory.IsChecked = false;

                // The counter is advanced before use so the new line gets the next serial, shared
                // with the other add paths; after ClearData the first line gets 1.
                mintSN++;

                MyClass.GoodsChoseClass oGoodsChose = new MyClass.GoodsChoseClass();
                oGoodsChose.IsNewAdded = true;
                oGoodsChose.IsEnabled = true;
                oGoodsChose.SN = mintSN.ToString();
                oGoodsChose.RowNo = mintSN.ToString();
                // DataRow values go through ToString, so a DBNull column becomes an empty string
                // here rather than null.
                oGoodsChose.SOID = ds.Tables[0].Rows[intIndex]["soid"].ToString();
                oGoodsChose.SONo = ds.Tables[0].Rows[intIndex]["so_no"].ToString();
                oGoodsChose.RowIDOfSODetail = ds.Tables[0].Rows[intIndex]["row_id_of_so_detail"].ToString();
                oGoodsChose.GoodsID = ds.Tables[0].Rows[intIndex]["goods_id"].ToString();
                // Optional columns are read only when the matching system feature is on, so the
                // query needs to return them only in that case.
                if (MyClass.gVar.SysPara.EnabledBrand)
                {
                    oGoodsChose.BrandName = ds.Tables[0].Rows[intIndex]["brand_name"].ToString();
                }
                oGoodsChose.GoodsCode = ds.Tables[0].Rows[intIndex]["goods_code"].ToString();
                if (MyClass.gVar.SysPara.EnabledBarcode)
                {
                    oGoodsChose.Barcode = ds.Tables[0].Rows[intIndex]["barcode"].ToString();
                }
                oGoodsChose.GoodsName = ds.Tables[0].Rows[intIndex]["goods_name"].ToString();
                if (MyClass.gVar.SysPara.EnabledModel)
                {
                    oGoodsChose.Model = ds.Tables[0].Rows[intIndex]["model"].ToString();
                }
                if (MyClass.gVar.SysPara.EnabledSpec)
                {
                    oGoodsChose.Spec = ds.Tables[0].Rows[intIndex]["spec"].ToString();
                }
                oGoodsChose.Remark = ds.Tables[0].Rows[intIndex]["remark"].ToString();
                oGoodsChose.MaxLengthQty = MyClass.sysFun.GetMaxLengthQty();
                oGoodsChose.MaxLengthPrice = MyClass.sysFun.GetMaxLengthPrice();
                oGoodsChose.MaxLengthAmount = MyClass.sysFun.GetMaxLengthAmount();
                oGoodsChose.UnitID = ds.Tables[0].Rows[intIndex]["unit_id"].ToString();
                oGoodsChose.UnitName = ds.Tables[0].Rows[intIndex]["unit_name_new"].ToString();

                //双单位
                if (MyClass.gVar.SysPara.EnabledDoubleUnits && int.Parse(ds.Tables[0].Rows[intIndex]["enabled_double_units"].ToString()) == 1)
                {
                    oGoodsChose.EnabledDoubleUnits = true;
                    oGoodsChose.BigUnitID = ds.Tables[0].Rows[intIndex]["big_unit_id"].ToString();
                    oGoodsChose.BigUnitName= ds.Tables[0].Rows[intIndex]["big_unit_name"].ToString();

                    oGoodsChose.UnitConversionRate = MyClass.gFun.MyRound(decimal.Parse(ds.Tables[0].Rows[intIndex]["unit_conversion_rate"].ToString()), MyClass.gVar.SysPara.ConversationRateDP);

                }
                else
                {
                    // A single-unit item gets a conversion rate of 1 and no big unit, so
                    // quantities need no scaling.
                    oGoodsChose.EnabledDoubleUnits = false;
                    oGoodsChose.BigUnitID = null;
                    oGoodsChose.BigUnitName = null;
                    oGoodsChose.UnitConversionRate = 1;
                }

                oGoodsChose.SmallUnitID = ds.Tables[0].Rows[intIndex]["small_unit_id"].ToString();
                oGoodsChose.SmallUnitName = ds.Tables[0].Rows[intIndex]["small_unit_name"].ToString();

                // When the row's unit equals the small unit the line counts as using the small
                // unit; otherwise the displayed unit name is replaced by the big unit name set
                // above.
                if (int.Parse(oGoodsChose.UnitID) == int.Parse(oGoodsChose.SmallUnitID))
                {
                    oGoodsChose.UsingSmallUnit = true;
                }
                else
                { 
                    oGoodsChose.UnitName = oGoodsChose.BigUnitName;
                    oGoodsChose.UsingSmallUnit = false;
                }

                if (MyClass.gVar.SysPara.EnabledGoodsUDF)
                {
                    // Each custom field is copied only when the global switch, its own slot switch
                    // and a non-null value all hold; otherwise it keeps the object's default.
                    if (MyClass.gVar.SysPara.EnabledGoodsUDF1 && ds.Tables[0].Rows[intIndex]["goods_udf1"] != System.DBNull.Value)
                    {
                        oGoodsChose.UDF1 = ds.Tables[0].Rows[intIndex]["goods_udf1"].ToString();
                    }
                    if (MyClass.gVar.SysPara.EnabledGoodsUDF2 && ds.Tables[0].Rows[intIndex]["goods_udf2"] != System.DBNull.Value)
                    {
                        oGoodsChose.UDF2 = ds.Tables[0].Rows[intIndex]["goods_udf2"].ToString();
                    }
                    if (MyClass.gVar.SysPara.EnabledGoodsUDF3 && ds.Tables[0].Rows[intIndex]["goods_udf3"] != System.DBNull.Value)
                    {
                        oGoodsChose.UDF3 = ds.Tables[0].Rows[intIndex]["goods_udf3"].ToString();
                    }
                    if (MyClass.gVar.SysPara.EnabledGoodsUDF4 && ds.Tables[0].Rows[intIndex]["goods_udf4"] != System.DBNull.Value)
                    {
                        oGoodsChose.UDF4 = ds.Tables[0].Rows[intIndex]["goods_udf4"].ToString();
                    }
                    if (MyClass.gVar.SysPara.EnabledGoodsUDF5 && ds.Tables[0].Rows[intIndex]["goods_udf5"] != System.DBNull.Value)
                    {
                        oGoodsChose.UDF5 = ds.Tables[0].Rows[intIndex]["goods_udf5"].ToString();
                    }
                }
                // IsEnabled was set to true above, so for these lines CanModifySalesTaxRate alone
                // decides whether the tax rate can be edited.
                if (oGoodsChose.IsEnabled == true && MyClass.gVar.SysPara.CanModifySalesTaxRate)
                {
                    oGoodsChose.IsEnabledTaxRate = true;
                }
                else
                {
                    oGoodsChose.IsEnabledTaxRate = false;
                }
                oGoodsChose.IsVisibleForSwitchUnitIcon = false;
                oGoodsChose.EnabledBatchNo = false;
                // Batch numbers apply only when both the system switch and the item's
                // enabled_batch_no column equal 1.
                if (MyClass.gVar.SysPara.EnabledBatchNo && int.Parse(ds.Tables[0].Rows[intIndex]["enabled_batch_no"].ToString()) == 1)
                {
                    oGoodsChose.EnabledBatchNo = true;
                }

                // The unshipped quantity is the order quantity minus the shipped quantity, for
                // example 10 − 4 = 6, and it becomes the line's default QTY.
                oGoodsChose.OrderQTY = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["order_qty_new"].ToString()), MyClass.gVar.SysPara.QtyDP).ToString();
                oGoodsChose.ShippedQTY = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["shipped_qty_new"].ToString()), MyClass.gVar.SysPara.QtyDP).ToString();                    
                oGoodsChose.UnShippedQTY = MyClass.gFun.Thousands((decimal.Parse(ds.Tables[0].Rows[intIndex]["order_qty_new"].ToString()) - decimal.Parse(ds.Tables[0].Rows[intIndex]["shipped_qty_new"].ToString())), MyClass.gVar.SysPara.QtyDP).ToString();
                strQTY = oGoodsChose.UnShippedQTY;

                // The warehouse is chosen by the default-warehouse lookup for this message ID,
                // given the lines already in the list.
                oGoodsChose.WarehouseID = MyClass.sysFun.GetDefaultWarehouseID(MyClass.gConst.MSG_ID_SB, mcolGoodsChose).ToString();

                oGoodsChose.QTY = strQTY;
                oGoodsChose.UnitPrice = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["unit_price_new"].ToString()), MyClass.gVar.SysPara.PriceDP).ToString();

                // With per-row discount the rate is a percentage and Off is its complement, for
                // example 85 gives Off 15. Without it the rate is 100, Off is 0 and DiscPrice
                // equals UnitPrice.
                if (MyClass.gVar.SysPara.EnabledSingleRowDiscount)
                {
                    oGoodsChose.DiscountRate = MyClass.gFun.MyRound(decimal.Parse(ds.Tables[0].Rows[intIndex]["discount_rate"].ToString()), MyClass.gVar.SysPara.DiscRateDP).ToString();
                    oGoodsChose.Off = MyClass.gFun.MyRound(100 - decimal.Parse(ds.Tables[0].Rows[intIndex]["discount_rate"].ToString()), MyClass.gVar.SysPara.DiscRateDP).ToString();
                    oGoodsChose.DiscPrice = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["price_after_discount"].ToString()), MyClass.gVar.SysPara.PriceDP).ToString();

                }
                else
                {
                    oGoodsChose.DiscountRate = "100";
                    oGoodsChose.Off = "0";
                    oGoodsChose.DiscPrice = oGoodsChose.UnitPrice;
                }

                // Tax and tax-inclusive prices are taken from the order row as delivered, not
                // recalculated here.
                oGoodsChose.TaxRate = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["tax_rate"].ToString()), MyClass.gVar.SysPara.TaxRateDP).ToString();
                oGoodsChose.Tax = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["tax_new"].ToString()), MyClass.gVar.SysPara.AmountDP).ToString();
                oGoodsChose.TaxedPrice = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["taxed_price_new"].ToString()), MyClass.gVar.SysPara.PriceDP).ToString();
                oGoodsChose.TaxedDiscPrice = MyClass.gFun.Thousands(decimal.Parse(ds.Tables[0].Rows[intIndex]["taxed_disc_price_new"].ToString()), MyClass.gVar.SysPara.PriceDP).ToString();

                // Limit prices are stored only when the sales limit-price feature is on; the
                // big-unit limit also needs double units.
                if (MyClass.gVar.SysPara.EnabledSalesLimitPrice)
                {
                    oGoodsChose.LimitPriceSmallUnit = MyClass.gFun.MyRound(decimal.Parse(ds.Tables[0].Rows[intIndex]["limit_price"].ToString()), MyClass.gVar.SysPara.PriceDP).ToString();
                    if (oGoodsChose.EnabledDoubleUnits)
                    {
                        oGoodsChose.LimitPriceBigUnit = MyClass.gFun.MyRound(decimal.Parse(ds.Tables[0].Rows[intIndex]["limit_price_big_unit"].ToString()), MyClass.gVar.SysPara.PriceDP).ToString();
                    }
                }
                // Amounts are QTY times the discounted price, for example 6 × 12.50 = 75.00, with
                // the taxed amount using TaxedDiscPrice; both are formatted to AmountDP places.
                oGoodsChose.Amount = MyClass.gFun.Thousands(decimal.Parse(oGoodsChose.QTY) * decimal.Parse(oGoodsChose.DiscPrice), MyClass.gVar.SysPara.AmountDP);
                oGoodsChose.TaxedAmount = MyClass.gFun.Thousands(decimal.Parse(oGoodsChose.QTY) * decimal.Parse(oGoodsChose.TaxedDiscPrice), MyClass.gVar.SysPara.AmountDP);

                // Icon visibility, price editability and currency are applied after the amounts,
                // so these helpers see a complete line.
                MyClass.sysFun.SetVisiblePriceHistoryIcon(oGoodsChose, MyClass.gConst.DOC_CATEGORY_SALES);
                MyClass.sysFun.SetEnabledPrice(oGoodsChose, MyClass.gConst.DOC_CATEGORY_SALES);
                MyClass.CurrencyClass.SetCurrencyToGoodsObject(MyClass.gConst.DOC_CATEGORY_SALES, oGoodsChose, moCSCurreny);

                // A trailing row without GoodsID, such as the blank entry row, is overwritten
                // instead of leaving the new line below it.
                if (mcolGoodsChose.Count > 0 && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID == null)
                {
                    mcolGoodsChose[mcolGoodsChose.Count - 1] = oGoodsChose;
                }
                else
                {
                    mcolGoodsChose.Add(oGoodsChose);
                }
                blnIsSucceed = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsSucceed;
        }
        /// <summary>
        /// Scans mcolGoodsChose for a line whose RowIDOfSODetail equals the given ID and stops at
        /// the first match. Lines lacking GoodsID or RowIDOfSODetail are skipped. A stored ID that
        /// is not an integer throws; the message is shown and the method returns false, so the row
        /// counts as absent.
        /// </summary>
        private bool ExistRowIDOfSODetail(int intRowIDOfSODetail)
        {
            int i;
            bool blnIsExist = false;
            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].RowIDOfSODetail != null)
                    {
                        if (int.Parse(mcolGoodsChose[i].RowIDOfSODetail) == intRowIDOfSODetail)
                        {
                            blnIsExist = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsExist;
        }
        /// <summary>
        /// Adds rows from ds.Tables[0] and returns how many were added. With blnAddAll every row is
        /// tried; otherwise only the row at intIndex with ID intRowIDOfSODetail is tried. The
        /// caller must pass both of those in single mode, because their -1 defaults match no row.
        /// </summary>
        public int AddMultipleSO(DataSet ds, bool blnAddAll, int intRowIDOfSODetail = -1, int intIndex = -1)
        {
            int i;
            int intRowIDToBeAdded;
            int intAddedCount = 0;
            int intExistCount = 0;
            try
            {
                if (blnAddAll)
                {
                    // Rows already in the list are counted rather than added. The first failed add
                    // returns the count so far, so later rows are not tried and the all-present
                    // message is skipped.
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        intRowIDToBeAdded =int.Parse(ds.Tables[0].Rows[i]["row_id_of_so_detail"].ToString());
                        if (!ExistRowIDOfSODetail(intRowIDToBeAdded))
                        {
                            if (AddItemFromMultipleSO(ds, i))
                            {
                                intAddedCount++;
                            }
                            else
                            {
                                return intAddedCount;
                            }
                            // Any successful add marks the quantity total for refresh.
                            if (!mblnNeedToRefreshTotalQTY)
                            {
                                mblnNeedToRefreshTotalQTY = true;
                            }
                        }
                        else
                        {
                            intExistCount++;
                        }
                    }
                    // Message 11521 appears only when every row was already present and the table
                    // was not empty. For example, 3 of 3 present shows it, 2 of 3 does not, and an
                    // empty table shows nothing and returns 0.
                    if (intExistCount == ds.Tables[0].Rows.Count && intExistCount > 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11521"));
                    }
                }
                else
                {
                    // In single mode an already-present row shows message 11519 and nothing is
                    // added.
                    if (ExistRowIDOfSODetail(intRowIDOfSODetail))
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11519"));
                        return intAddedCount;
                    }
                    if (AddItemFromMultipleSO(ds, intIndex))
                    {
                        intAddedCount++;
                        mblnNeedToRefreshTotalQTY = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intAddedCount;
        }
        /// <summary>
        /// Adds the goods with ID strGoodsID, or merges its quantity into an existing line. Returns
        /// false when the item is refused or the user declines, and true otherwise. Steps run in
        /// order: the order-only check, the duplicate handling, the popup replacement lookup, then
        /// the add itself followed by UpdateTotal.
        /// </summary>
        public bool AddToCart(string strGoodsID, decimal decQtyToAdd = 1, bool blnSpecifyUnit = false, int intIsUsingSU=1, bool blnCheckIfAlreadyAdded = true, bool blnShowMsgIfExist = true, string strWarehouseIDFromSelectGoods = null, bool blnIsFromPopup = false, int intSNPopup = -1, MyClass.GS1Class oGS1 = null)
        {
            int iX;
            int iY;
            int intIndexOfmcolGoodsSO = -1;
            int intIndexofmcolGoodsChose = -1;
            bool blnIsSucceed = false;
            bool blnIsExistItemInSO = false;
            try
            {
                // With a valid order and the non-order-item prohibition on, only goods present in
                // mcolGoodsSO may be added, and the matching index is kept for the copy below.
                // strGoodsID must parse as an integer here; if it does not, the exception message
                // is shown and false is returned.
                if (IsValidSOID())
                {
                    if (MyClass.gVar.SysPara.EnabledProhibitNonOrderItem)
                    {
                        iY = int.Parse(strGoodsID);
                        blnIsExistItemInSO = false;
                        for (iX = 0; iX < mcolGoodsSO.Count; iX++)
                        {
                            if (int.Parse(mcolGoodsSO[iX].GoodsID) == iY)
                            {
                                intIndexOfmcolGoodsSO = iX;
                                blnIsExistItemInSO = true;
                                break;
                            }
                        }
                        if (!blnIsExistItemInSO)
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11371"));
                            return false;
                        }
                    }
                }
                // Duplicates are found by exact string match on GoodsID. If the same item is
                // allowed more than once, a Yes (or blnShowMsgIfExist false) breaks out and adds a
                // new line, while a No cancels.
                if (blnCheckIfAlreadyAdded)
                {
                    for (iX = 0; iX < mcolGoodsChose.Count; iX++)
                    {
                        if (mcolGoodsChose[iX].GoodsID !=null && mcolGoodsChose[iX].GoodsID.Equals(strGoodsID))
                        {
                            if (MyClass.gVar.SysPara.AllowSameItemOnList)
                            {
                                if (!blnShowMsgIfExist || MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30212") + "\n" + MyClass.gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[iX].GoodsCode + "\n" + MyClass.gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[iX].GoodsName, MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No)
                                {
                                    break;
                                }
                                else
                                { 
                                    return false;
                                }
                            }
                            else
                            {
                                // With duplicates disallowed, a popup add is refused outright; any
                                // other add merges into the existing line and returns right away.
                                if (blnIsFromPopup)
                                {
                                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11628"));
                                    return false;
                                }
                                // The merged quantity is the absolute existing quantity plus the
                                // added one, negated in return mode. For example, an existing -3
                                // plus 2 gives -5 in return mode, and 3 plus 2 gives 5 otherwise.
                                // An empty QTY is left untouched, but totals are still refreshed
                                // and true is returned.
                                if (mcolGoodsChose[iX].QTY !=null && mcolGoodsChose[iX].QTY.Length>0)
                                {
                                    decimal decout;
                                    decout = Math.Abs(decimal.Parse(mcolGoodsChose[iX].QTY));
                                    if (mblnIsReturn)
                                    {
                                        decout = -decout - decQtyToAdd;
                                    }
                                    else
                                    {
                                        decout = decout + decQtyToAdd;
                                    }
                                    mcolGoodsChose[iX].QTY = decout.ToString();
                                    MyClass.SalesClass.UpdateAmount(ref mcolGoodsChose, iX, true,true,true);
                                }
                                UpdateTotal();
                                return true;
                            }
                        }
                    }
                }
                // A popup add with a serial locates the line it replaces by that serial.
                if (blnIsFromPopup && intSNPopup >= 0)
                {
                    intIndexofmcolGoodsChose = MyClass.sysFun.GetIndexOfmcolGoods(mcolGoodsChose, intSNPopup.ToString());
                    // In edit mode a saved row replaced from the popup is recorded for deletion
                    // on save.
                    if (intIndexofmcolGoodsChose >= 0 && mintOPType == OPTYPE_EDIT && mcolGoodsChose[intIndexofmcolGoodsChose].GoodsID != null)
                    {
                        mcolGoodsRemove.Add(mcolGoodsChose[intIndexofmcolGoodsChose]);
                    }
                }
                // intIndexOfmcolGoodsSO is 0 or more only when the order-only check ran and found
                // the item, so this branch copies the order line. A popup add replaces the located
                // line and does nothing if none was found; any other add appends.
                if (IsValidSOID() && MyClass.gVar.SysPara.EnabledProhibitNonOrderItem && intIndexOfmcolGoodsSO >= 0)
                {
                    
                    MyClass.GoodsChoseClass oGoodsChose = CopyGoodFromSO(mcolGoodsSO[intIndexOfmcolGoodsSO]);

                    if (blnIsFromPopup)
                    {
                        if (intIndexofmcolGoodsChose >= 0)
                        {
                            mcolGoodsChose[intIndexofmcolGoodsChose] = oGoodsChose;
                        }
                    }
                    else
                    {
                        mcolGoodsChose.Add(oGoodsChose);
                    }
                }
                else
                {

                    // Every other case goes to the shared database loader, which advances mintSN
                    // by reference and uses the current customer, currency, tax rate text,
                    // inventory checkbox, return mode and tax-inclusive setting.
                    blnIsSucceed = MyClass.sysFun.AddItemToListFromDB(MyClass.gConst.MSG_ID_SB, mcolGoodsChose, strGoodsID, ref mintSN, moCS, moCSCurreny, grd, txtTaxRate.Text.Trim(), chkShowInventory.IsChecked == true, mblnIsReturn, blnIsFromPopup, intIndexofmcolGoodsChose, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1, mintIsTaxInclusive);
                }
                // Totals, batch-number visibility and the quantity-refresh flag are updated after
                // any addition path reaches here.
                UpdateTotal();
                SetVisibleBatchNo();
                mblnNeedToRefreshTotalQTY = true;
                blnIsSucceed = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsSucceed;
        } 
        /// <summary>
        /// Subscribes a LayoutUpdated handler that scrolls to the end once the layout settles and
        /// then clears mblnNeedScrollToEnd. The handler stays subscribed, so any later layout pass
        /// with the flag set scrolls again.
        /// </summary>
        private void ScrollToBottom()
        {
            scrMain.LayoutUpdated += new EventHandler(
              (s, e) =>
              {
                  if (mblnNeedScrollToEnd)
                  {
                      scrMain.ScrollToEnd();
                      mblnNeedScrollToEnd = false;
                  }
              }
            );
        }
        /// <summary>
        /// Applies the batch selection in oDS to the line at intIndex; the helper may add lines and
        /// advances mintSN by reference. When two or more batches were checked, the row count, row
        /// numbers and scroll position to the last line are refreshed; with one, they are not.
        /// </summary>
        public bool AddBatchNo(int intIndex,int intTotalChecked,DataSet oDS)
        {
            bool blnIsSucceed = false;
            try
            {
                MyClass.sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, oDS, ref mintSN);

                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = MyClass.sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    MyClass.sysFun.UpdateAllRowNo(mcolGoodsChose);
                    MyClass.sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
                }
                blnIsSucceed = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsSucceed;
        }

        /// <summary>
        /// Resets the form for a new document. The customer is cleared when requested, or when the
        /// current customer has the personalised price level (&amp;&amp; binds before ||). Lines
        /// are cleared and the serial is reset. A blank line is added only if a customer is still
        /// selected, and the row-count text is blanked afterwards.
        /// </summary>
        private void ClearData(bool blnNeedClearCustomer = false)
        {
            try
            {
                if (moCS!=null && moCS.price_level_id== MyClass.gConst.PRICE_LEVEL_PERSONALISED || blnNeedClearCustomer)
                {
                    cboCustomer.SelectedIndex = -1;
                }
                txtCustomerPONo.Text = "";
                spOrderVoucherNo.Visibility = Visibility.Hidden;
                mintSN = 0;
                mcolGoodsChose.Clear();
                if (cboCustomer.SelectedValue != null )
                {
                    MyClass.sysFun. AddEmptyGoodsItem(mcolGoodsChose,ref mintSN,MyClass.gConst.DOC_CATEGORY_SALES,txtTotalRows,1, mblnIsReturn); 
                }
                txtTotalRows.Text = "";
                txtTotalQty.Text = "";
                txtSubtotal.Text = "";
                txtTotalTax.Text = "";
                txtTaxedSubtotal.Text = "";
                // Shipping and other fees are reset to "0" rather than blank; UpdateTotal would
                // also substitute "0" for blank before parsing.
                txtShipping.Text = "0";
                txtOtherFees.Text = "0"; ;
                txtTotalAmount.Text = "";
                txtAdjustment.Text = "-";
                txtTotalAmountAfterDiscount.Text = "";
                txtTotalPaid.Text = "";
                txtBalanceDue.Text = "";
                txtThisPayment.Text = "";
                txtPaymentReceived.Text = "";
                txtSmallChange.Text = "";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtPrice_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Loads the customers into cboCustomer and mcolCustomers, then clears the refresh flag for
        /// either return mode or invoice mode. The wait cursor, if requested, is restored in
        /// finally even when loading throws. The result is false only when an exception occurred,
        /// not when the loader returned false.
        /// </summary>
        private bool LoadCustomers(bool blnShowWaitCursors, bool blnReload)
        {
            bool blnIsSucceed = false;
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (MyClass.sysFun.LoadCSToCollectionFromDB(true, blnReload))
                {
                    MyClass.sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, true, false, true);
                    if (mblnIsReturn)
                    {
                        MyClass.gVar.NeedRefreshCustomer_SalesReturn = false;
                    }
                    else
                    {
                        MyClass.gVar.NeedRefreshCustomer_Invoice = false;
                    }
                }
                blnIsSucceed = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
            return blnIsSucceed;
        }

        /// <summary>
        /// The first Loaded sizes the grid and focuses the customer box. Later Loaded events reload
        /// only the lists whose global refresh flags are set, and clear each flag once its list is
        /// reloaded.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    MyClass.sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
                    MyClass.gFun.PlaceAbove(txtDesc, srcBottom);
                    cboCustomer.Focus();
                    mblnFirstTimeLoad = false;
                }
                else
                { 
                    if (MyClass.gVar.NeedRefreshPaymentSB)
                    {
                        ShowAmountReceived(mintOPType, true, true);//专门用于刷新付款方式的按钮
                        SetVisiblePaymentBtns(mintOPType, true);//专门用于刷新付款方式的按钮
                        MyClass.gVar.NeedRefreshPaymentSB = false;
                    }
                    if (MyClass.gVar.NeedRefreshPaymentTerms_sb)
                    {
                        MyClass.sysFun.LoadPaymentTerms(cboPaymentTerms);
                        MyClass.gVar.NeedRefreshPaymentTerms_sb = false;
                    }
                    if (MyClass.gVar.NeedRefreshPaymentMode_sb)
                    {
                        MyClass.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, MyClass.gConst.MSG_ID_SB, "PAYMENT_MODE", true, true);
                        MyClass.gVar.NeedRefreshPaymentMode_sb = false;
                    }
                    if (MyClass.gVar.NeedRefreshDeliveryStatus_Invoice)
                    {
                        MyClass.sysFun.cboLoadDeliveryStatus(mintMsgID, cboDeliveryStatus, true);
                        MyClass.gVar.NeedRefreshDeliveryStatus_Invoice = false;
                    }
                    if (MyClass.gVar.NeedRefreshDeliveryMethods_Invoice)
                    {
                        MyClass.sysFun.LoadDeliveryWay(MyClass.gConst.MSG_ID_SB, cboDeliveryWay, true, true);
                        MyClass.gVar.NeedRefreshDeliveryMethods_Invoice = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Saves the document using the flags passed to Save.
        /// </summary>
        private void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, true,true, true);            
        }
        /// <summary>
        /// Recomputes the footer totals from mcolGoodsChose and the fee, tax-rate and adjustment
        /// boxes. Any parse error shows the message and stops, leaving later fields unchanged. When
        /// blnNeedUpdateAmount is set and the first load is over, each line's amounts are rechecked
        /// before being summed.
        /// </summary>
        private void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            int i;
            decimal decTotalQty = 0;
            decimal decSubTotalAmount = 0;
            decimal decTaxedSubtotal = 0;
            decimal decTaxRateInDecimal;
            decimal decTotalTax=0;
            decimal decTotalOtherCharges;
            decimal decShipping;
            decimal decTotalAmount;
            decimal decAdjustment = 0;


            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Lines without GoodsID, such as the blank entry row, are left out of every
                    // sum.
                    if(mcolGoodsChose[i].GoodsID!=null)
                    {
                        if(mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Trim().Length > 0 && MyClass.gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            decTotalQty = decTotalQty + decimal.Parse(mcolGoodsChose[i].QTY);
                        }
                       
                        if (!mblnFirstTimeLoad & blnNeedUpdateAmount)
                        {
                            MyClass.DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, i, MyClass.gConst.DOC_CATEGORY_SALES, mintIsTaxInclusive);
                            MyClass.DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, i, MyClass.gConst.DOC_CATEGORY_SALES, mintIsTaxInclusive);
                            MyClass.DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, i, MyClass.gConst.DOC_CATEGORY_SALES, mintIsTaxInclusive);                            
                        }

                        if (mcolGoodsChose[i].Amount != null && mcolGoodsChose[i].Amount.Length > 0)
                        {
                            decSubTotalAmount = decSubTotalAmount + decimal.Parse(mcolGoodsChose[i].Amount);
                        }

                        if (mcolGoodsChose[i].TaxedAmount != null && mcolGoodsChose[i].TaxedAmount.Length > 0)
                        {
                            decTaxedSubtotal = decTaxedSubtotal + decimal.Parse(mcolGoodsChose[i].TaxedAmount);
                        }

                        // Per-line tax is summed only when taxed prices are enabled; otherwise the
                        // total tax is computed from the subtotal below.
                        if (MyClass.gVar.SysPara.EnabledSalesTaxedPrice)
                        {                         
                            if (mcolGoodsChose[i].Tax != null && mcolGoodsChose[i].Tax.Length > 0 && MyClass.gFun.IsDecimal(mcolGoodsChose[i].Tax))
                            {
                                decTotalTax = decTotalTax + decimal.Parse(mcolGoodsChose[i].Tax);
                            }
                        }
                    }         
                }
                // With sales tax on and taxed prices off, the tax is the subtotal times the rate
                // in txtTaxRate, with a blank rate treated as 0. For example, a subtotal of 200 at
                // rate 6 gives 12.00. With sales tax off, the tax is 0.
                if (MyClass.gVar.SysPara.EnabledSalesTax)
                {
                    if (!MyClass.gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        string strTaxRate = txtTaxRate.Text.Trim();
                        if (strTaxRate.Length <= 0)
                        {
                            strTaxRate = "0";
                        }
                        decTaxRateInDecimal = decimal.Parse(strTaxRate) / 100;
                        decTotalTax = MyClass.gFun.MyRound(decSubTotalAmount * decTaxRateInDecimal, MyClass.gVar.SysPara.AmountDP);
                    }
                }
                else
                {
                    decTotalTax = 0;
                }
                txtTotalRows.Text = MyClass.sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = MyClass.gFun.Thousands(decTotalQty, MyClass.gVar.SysPara.QtyDP);

                // Shipping counts only when enabled for sales; blank shipping and other-fee boxes
                // are set to "0" before parsing.
                if (MyClass.gVar.SysPara.EnabledShippingInSales)
                {
                    if (txtShipping.Text.Trim().Length <= 0)
                    {
                        txtShipping.Text = "0";
                    }
                    decShipping = MyClass.gFun.MyRound(decimal.Parse(txtShipping.Text.Trim()), MyClass.gVar.SysPara.AmountDP);
                }
                else
                {
                    decShipping = 0;
                }

                if (txtOtherFees.Text.Trim().Length <= 0)
                {
                    txtOtherFees.Text = "0";
                }
                decTotalOtherCharges = MyClass.gFun.MyRound(decimal.Parse(txtOtherFees.Text.Trim()), MyClass.gVar.SysPara.AmountDP);

                // When tax is included in prices, the subtotal is derived as the taxed subtotal
                // minus the tax; otherwise the taxed subtotal is the subtotal plus the tax. For
                // example, 200 + 12 = 212, and with shipping 10 and other fees 5 the total is 227.
                if (mintIsTaxInclusive == 1)
                {
                    decSubTotalAmount = decTaxedSubtotal - decTotalTax;
                }
                else
                {
                    decTaxedSubtotal = decSubTotalAmount + decTotalTax;
                }

                decTotalAmount = decTaxedSubtotal + decShipping + decTotalOtherCharges;
                txtSubtotal.Text = MyClass.gFun.Thousands(decSubTotalAmount, MyClass.gVar.SysPara.AmountDP);
                txtTotalTax.Text = MyClass.gFun.Thousands(decTotalTax, MyClass.gVar.SysPara.AmountDP);
                txtTaxedSubtotal.Text = MyClass.gFun.Thousands(decTaxedSubtotal, MyClass.gVar.SysPara.AmountDP);
                txtTotalAmount.Text = MyClass.gFun.Thousands(decTotalAmount, MyClass.gVar.SysPara.AmountDP);
                decAdjustment = 0;

                // The adjustment counts only when enabled and its text is a decimal; otherwise it
                // is 0.
                if(MyClass.gVar.SysPara.EnabledAdjustment)
                {
                    string strAdjustment = txtAdjustment.Text.Trim();
                    if (strAdjustment.Length > 0 && MyClass.gFun.IsDecimal(strAdjustment))
                    {
                        decAdjustment = MyClass.gFun.MyRound(decimal.Parse(strAdjustment), MyClass.gVar.SysPara.AmountDP);
                    }
                }

                // The total after discount is the total plus the adjustment, for example 227 +
                // (−7) = 220.
                txtTotalAmountAfterDiscount.Text = MyClass.gFun.Thousands(decTotalAmount + decAdjustment, MyClass.gVar.SysPara.AmountDP).ToString();

                //Deposit扣减
                if (mintOPType == OPTYPE_ADD_FROM_VO && mdecOrderDeposit > 0)
                {
                    decimal  decTotalAmountAfterDiscount = decimal.Parse(txtTotalAmountAfterDiscount.Text);
                    if (decTotalAmountAfterDiscount >= mdecDepositBalance)
                    {
                        txtDepositDeduction.Text = MyClass.gFun.Thousands(mdecDepositBalance, MyClass.gVar.SysPara.AmountDP);                      
                    }
                    else
                    {
                        txtDepositDeduction.Text = MyClass.gFun.Thousands(decTotalAmountAfterDiscount, MyClass.gVar.SysPara.AmountDP);
                    }
                }

                ShowAmountReceived(mintOPType, false, false);

                // Without small change, and with full payment as the default or a reserved
                // customer, this payment is the total after discount minus mdecOrderDeposit. For
                // example, 220 − 50 gives 170.
                if (MyClass.gVar.SysPara.EnabledSmallChange == false)
                {
                    if (MyClass.gVar.SysPara.DefaultFullPaymentForSaleBill || mblnIsReservedCustomer)
                    {
                      txtThisPayment.Text = MyClass.gFun.Thousands(decimal.Parse(txtTotalAmountAfterDiscount.Text)-mdecOrderDeposit, MyClass.gVar.SysPara.AmountDP);
                    }
                }

                // Payment buttons are refreshed last so they reflect the amounts just written.
                SetVisiblePaymentBtns(mintOPType, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
