/*
 * Keeps the price, discount, amount and tax fields of a goods-line grid consistent with each other
 * for sales and purchase documents. Each TextChanged handler finds the edited row by matching the
 * TextBox Tag against the row SN. In sync mode it also copies the new value to every enabled row.
 * It then recalculates in a fixed order: displayed price or discount fields, then displayed amount
 * and tax, then the stored pre-tax and taxed fields through UpdateRealDataFromDisplayedData. The
 * displayed fields show taxed or untaxed values depending on the tax switches in gVar.SysPara and
 * the tax-inclusive flag, and UpdateDisplayedDataFromRealData copies values back the other way.
 * The Check methods re-derive a value and overwrite it only when it is off by 1 or more, and every
 * public method catches exceptions and shows the message in a MessageBox instead of throwing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Holds no state of its own: all data lives in the GoodsChoseClass rows passed in and in the
    /// global settings under gVar.SysPara.
    /// </summary>
    public class DispalyedPriceClass
    {
        /// <param name="intIsTaxInclusive">0为不含税</param>
        public static void ChangeGridTitleForIsTaxInclusive(int intDocCategory, DataGrid grd, int intIndexUnitPrice, int intIndexDiscPrice, int intIndexAmount, int intIsTaxInclusive)
        {
            // Chooses one of three header pairs: tax-exclusive texts when intIsTaxInclusive is 0,
            // tax-inclusive texts otherwise, and plain texts when tax is off for this document
            // category.
            string strTitleUnitPrice;
            string strTitleAmount;
            // Any category other than sales or purchase leaves this false, so such documents
            // always get the plain headers.
            bool blnIsEnabledTax=false;

            if (intDocCategory == gConst.DOC_CATEGORY_SALES)
            {
                blnIsEnabledTax = gVar.SysPara.EnabledSalesTax;

            }
            else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
            {
                blnIsEnabledTax = gVar.SysPara.EnabledPurchaseTax;
            }
            if (blnIsEnabledTax)
            {
                // Any nonzero flag counts as tax-inclusive here, whereas the update methods below
                // test for exactly 1.
                if (intIsTaxInclusive == 0)
                {
                    strTitleUnitPrice = gFun.ReadTextFromLanguage("11844");
                    strTitleAmount = gFun.ReadTextFromLanguage("11848");
                }
                else
                {
                    strTitleUnitPrice = gFun.ReadTextFromLanguage("11845");
                    strTitleAmount = gFun.ReadTextFromLanguage("11849");
                }
            }
            else
            {
                strTitleUnitPrice = gFun.ReadTextFromLanguage("10101");
                strTitleAmount = gFun.ReadTextFromLanguage("10102");
            }

            // A negative index means the caller has no such column, and that header is left
            // untouched.
            if (intIndexUnitPrice >= 0)
            {
                grd.Columns[intIndexUnitPrice].Header = strTitleUnitPrice;
            }

            if (intIndexAmount >= 0)
            {
                grd.Columns[intIndexAmount].Header = strTitleAmount;
            }
        }

        /// <summary>
        /// Returns the same three header pairs as ChangeGridTitleForIsTaxInclusive, but reads the
        /// tax-inclusive choice from the stored per-category setting instead of a passed flag. If
        /// an exception is raised, the message is shown and the object is returned without the
        /// titles assigned here.
        /// </summary>
        public static PriceAmountTitleClass GetTitleOfPriceAmount(int intDocCategory)
        {
            PriceAmountTitleClass objRes = new PriceAmountTitleClass();

            string strTitleOfUnitPrice;
            string strTitleOfAmount;
            bool blnIsEnabledTax = false;
            bool blnIsTaxInclusive = false;
            try
            {
                // For a category other than sales or purchase, both flags stay false and the plain
                // texts are chosen.
                if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                {
                    blnIsEnabledTax = gVar.SysPara.EnabledSalesTax;
                    blnIsTaxInclusive = gVar.SysPara.IsSalesPriceTaxInclusive;
                }
                else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                {
                    blnIsEnabledTax = gVar.SysPara.EnabledPurchaseTax;
                    blnIsTaxInclusive = gVar.SysPara.IsPurchasePriceTaxInclusive;
                }
                if (blnIsEnabledTax)
                {
                    if (blnIsTaxInclusive)
                    {
                        strTitleOfUnitPrice = gFun.ReadTextFromLanguage("11845");
                        strTitleOfAmount = gFun.ReadTextFromLanguage("11849");
                    }
                    else
                    {
                        strTitleOfUnitPrice = gFun.ReadTextFromLanguage("11844");
                        strTitleOfAmount = gFun.ReadTextFromLanguage("11848");
                    }
                }
                else
                {
                    strTitleOfUnitPrice = gFun.ReadTextFromLanguage("10101");
                    strTitleOfAmount = gFun.ReadTextFromLanguage("10102");
                }
                objRes.TitleOfUnitPrice = strTitleOfUnitPrice;
                objRes.TitleOfAmount = strTitleOfAmount;
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
            return objRes;
        }

        /// <summary>
        /// Handles a quantity edit. It trims the text, ignores empty or non-decimal input, and
        /// passes the parsed value, together with the row SN taken from the TextBox Tag, to
        /// HandleQtyChange. For returns a minus sign is prefixed when the text has none, so typing
        /// 3 is handled as -3. The prefixed text is only local and is not written back to the
        /// TextBox.
        /// </summary>
        public static void txtQty_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, 
                bool blnIsSync, bool blnIsReturn = false, int intIsTaxInclusive = 0, int intDocCategory=1)
        {
            try
            {
                TextBox txt;
                string strSN;
                string strQTY;
                decimal decNewQTY;

                txt = sender as TextBox;
                strQTY = txt.Text.Trim();
                // Empty input returns without touching any row, so clearing the box leaves the
                // rows as they were.
                if (strQTY.Length <= 0)
                {
                    return;
                }
                // Any '-' anywhere in the text suppresses the prefix; IsDecimal then decides
                // whether the text is usable at all.
                if ((blnIsReturn) && (!strQTY.Contains("-")))
                {
                    strQTY = "-" + strQTY;
                }

                if(!gFun.IsDecimal(strQTY))
                {
                    return;
                }
                decNewQTY = decimal.Parse(strQTY);
                // Tag must hold the row's SN; a TextBox without a Tag throws here and ends in the
                // message box.
                strSN = txt.Tag.ToString();

                HandleQtyChange(decNewQTY, strSN, ref mcolGoodsChose, blnIsSync, intIsTaxInclusive, intDocCategory);
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Applies a new quantity. Without sync only the row whose SN matches is recalculated, and
        /// the loop then stops. With sync every enabled row is given the same quantity and each one
        /// is recalculated. The edited row's own QTY is not assigned here, so its recalculation
        /// reads whatever QTY the row already holds.
        /// </summary>
        public static void HandleQtyChange(decimal decNewQTY, string strSN,
                ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnIsSync, int intIsTaxInclusive, int intDocCategory )
        {
            int intI;
            bool blnNeedToChange = false;
            try
            {
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    // Rows whose GoodsID is null are skipped in every branch and never
                    // recalculated.
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        blnNeedToChange = false;
                        //blnIsSync is TRUE: changing one price will cause all the other items with Sync to change as well
                        if (blnIsSync)
                        {
                            // Disabled rows keep their quantity even in sync mode.
                            if (mcolGoodsChose[intI].IsEnabled)
                            {
                                if (!(mcolGoodsChose[intI].SN.Equals(strSN)))
                                {
                                    mcolGoodsChose[intI].QTY = decNewQTY.ToString();
                                }
                                blnNeedToChange = true;
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].SN.Equals(strSN))
                            {
                                blnNeedToChange = true;
                            }
                        }

                        if (blnNeedToChange)
                        {
                            // Amount and tax are first rebuilt from the current displayed price
                            // and QTY, and only then are the stored fields derived from those
                            // displayed values; in the reverse order the stored fields would take
                            // the old amount.
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, true);
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            if (!blnIsSync)
                            {
                                // The first SN match ends the non-sync loop, so any later row with
                                // the same SN is not updated.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Handles an edit of a row's displayed price before discount. The discounted price is
        /// derived again from that price, then amount and tax, then the stored fields. Only the
        /// first row whose SN matches is touched.
        /// </summary>
        public static void txtDiplayedPrice_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            try
            {
                // Empty text does nothing; the price used afterwards is read from the row, not
                // from the TextBox text.
                if ((sender as System.Windows.Controls.TextBox).Text.Trim().Length <= 0)
                {//没有录入任何数据
                    return;
                }

                int intI;
                string strSN;

                strSN = (sender as System.Windows.Controls.TextBox).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            // With false, true the price is not reversed from the amount; the
                            // discounted price is recomputed from the displayed price, and from
                            // Off for sales with row discount.
                            UpdateDisplayedPrice(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, false, true);
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, true);
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            break;
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Handles an edit of the discount rate, the percentage of the price that is paid. Sync
        /// mode copies the rate text to every enabled row, including an empty rate, but
        /// recalculates only when the rate is non-empty. Non-sync mode updates only the matching
        /// row. Each recalculated row gets Off set to 100 minus the rate, so rate 85 gives Off 15,
        /// and then its price, amount and stored fields are rebuilt in that order.
        /// </summary>
        public static void txtDiscountRate_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, 
                bool blnIsSync, int intIsTaxInclusive = 0, int intDocCategory = 1 )
        {
            int intI ;
            string strSN;
            string strDiscountRate;
            bool blnNeedChange = false;

            try
            {
                TextBox txt = sender as System.Windows.Controls.TextBox;
                strDiscountRate = txt.Text.Trim();
                // Empty text still passes in sync mode so the blank can be copied to the other
                // enabled rows; without sync it ends the handler.
                if ((strDiscountRate.Trim().Length <= 0) && (!blnIsSync))
                {//没有录入任何数据
                    return;
                }

                strSN = txt.Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        blnNeedChange = false;
                        if (blnIsSync)
                        {
                            if (mcolGoodsChose[intI].IsEnabled)
                            {
                                if (!(mcolGoodsChose[intI].SN.Equals(strSN)))
                                {
                                    mcolGoodsChose[intI].DiscountRate = strDiscountRate;
                                }

                                if (strDiscountRate.Trim().Length > 0)
                                {
                                    blnNeedChange = true;
                                }
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].SN.Equals(strSN))
                            {
                                blnNeedChange = true;
                                // In non-sync mode the edited row's DiscountRate is set explicitly
                                // from the TextBox text before Off is derived from it.
                                mcolGoodsChose[intI].DiscountRate = strDiscountRate;
                            }
                        }

                        if (blnNeedChange)
                        {
                            // Off must be set before UpdateDisplayedPrice runs, because that
                            // method reads Off, not DiscountRate, to compute the discounted price.
                            // A non-numeric rate throws here and ends in the message box.
                            mcolGoodsChose[intI].Off = gFun.MyRound(100 - decimal.Parse(mcolGoodsChose[intI].DiscountRate), gConst.PERCENT_DP).ToString();

                            UpdateDisplayedPrice(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, false, true);
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, true);
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            if (!blnIsSync)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Handles an edit of Off, the percentage taken off the price. The value is rounded to
        /// PERCENT_DP and its complement becomes DiscountRate, so Off 12.5 gives DiscountRate 87.5.
        /// In sync mode every other enabled row also receives the rounded Off. Recalculation
        /// follows the same price, amount, stored-data order as the other handlers.
        /// </summary>
        public static void txtOff_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose,
                  bool blnIsSyns, int intIsTaxInclusive = 0, int intDocCategory = 1)
        {
            int intI;
            decimal decOff;
            bool blnNeedChange = false;
            decimal decDisRate;
            
            try
            {
                TextBox txt = sender as System.Windows.Controls.TextBox;
                string strOff = txt.Text.Trim();
                if (strOff.Length <= 0)
                {//没有录入任何数据
                    return;
                }

                // Parsing happens before the row loop, so non-numeric text aborts the whole edit
                // into the message box and no row changes.
                decOff =gFun.MyRound(decimal.Parse(strOff), gConst.PERCENT_DP);
                decDisRate = gFun.MyRound((100 - decOff), gConst.PERCENT_DP);

                string strSN = txt.Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        blnNeedChange = false;
                        if (blnIsSyns)
                        {
                            if (mcolGoodsChose[intI].IsEnabled)
                            {
                                // The edited row's own Off is not reassigned here; only the other
                                // enabled rows receive the rounded decOff.
                                if (!mcolGoodsChose[intI].SN.Equals(strSN))
                                {
                                    mcolGoodsChose[intI].Off = decOff.ToString(); //折扣
                                }
                                blnNeedChange = true;
                            }
                        }
                        else
                        {
                            if (mcolGoodsChose[intI].SN.Equals(strSN))
                            {
                                blnNeedChange = true;
                            }
                        }
                        if (blnNeedChange)
                        {
                            // DiscountRate is written for every recalculated row, including the
                            // edited one, so rate and Off always sum to 100.
                            mcolGoodsChose[intI].DiscountRate = decDisRate.ToString();
                            UpdateDisplayedPrice(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, false, true);
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, true);
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            if (!blnIsSyns)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Handles an edit of the displayed discounted price. DiscountRate and Off are derived back
        /// from it, then amount, tax and stored fields follow. The price before discount is left as
        /// it is.
        /// </summary>
        public static void txtDisplayedDiscPrice_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            try
            {
                if ((sender as System.Windows.Controls.TextBox).Text.Trim().Length <= 0)
                {//没有录入任何数据
                    return;
                }
                string strSN;
                int intI;

                strSN = (sender as System.Windows.Controls.TextBox).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            // UpdateDisplayedPrice is not called here, because recomputing the
                            // discounted price from price and Off would overwrite the value just
                            // typed.
                            UpdateDiscountRateFromDiscPrice(ref mcolGoodsChose, intI);
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, true);
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            break;
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Handles an edit of the displayed line amount and works backwards from it. The price
        /// becomes amount divided by quantity, the discount rate is updated for sales, and then tax
        /// and the stored fields are recalculated. Only the first row whose SN matches is touched.
        /// </summary>
        public static void txtDisplayedAmount_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, bool blnIsReturn = false, int intIsTaxInclusive = 0, int intDocCategory = 1)
        {
            try
            {
                TextBox txt = sender as TextBox;
                string strAmount = txt.Text.Trim();
                if (strAmount.Length <= 0)
                {//没有录入任何数据
                    return;
                }
                if ((blnIsReturn) && (!strAmount.Contains("-")))
                {
                    strAmount = "-" + strAmount;
                }

                string strSN = txt.Tag.ToString();
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            // A zero quantity returns before any change, since deriving the price
                            // would divide by zero; a non-numeric QTY throws into the message box.
                            if (decimal.Parse(mcolGoodsChose[intI].QTY) == 0)
                            {
                                return;
                            }
                            // With true, false the price is recomputed as amount over quantity,
                            // and the discounted price is not rederived from Off, which would undo
                            // the typed amount.
                            UpdateDisplayedPrice(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, false);
                            if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                            {
                                UpdateDiscountRateFromDiscPrice(ref mcolGoodsChose, intI);//根据实际折扣后的单价，更新折扣率，但折扣率是不包含在与表格中
                            }
                            // With the first flag false, DisplayedAmount is not rewritten, so a
                            // rounded derived price cannot alter the typed amount. For example,
                            // 100 over 3 with two price decimals gives 33.33, yet 100 stays rather
                            // than becoming 99.99.
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, false, true);//重新计算折扣后总额，保持与输入的一致
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            break;
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Handles an edit of a row's tax rate. Displayed prices stay as they are, and amount, tax
        /// and the stored pre-tax and taxed fields are recalculated.
        /// </summary>
        public static void txtItemTaxRate_TextChanged(object sender, ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            try
            {
                if ((sender as System.Windows.Controls.TextBox).Text.Trim().Length <= 0)
                {//没有录入任何数据
                    return;
                }

                int intI;
                string strSN;

                strSN = (sender as System.Windows.Controls.TextBox).Tag.ToString();
                for (intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        if (mcolGoodsChose[intI].SN.Equals(strSN))
                        {
                            // The amount is recomputed too, from the unchanged price and quantity,
                            // before tax is derived with the new rate.
                            UpdateDisplayedAmount(ref mcolGoodsChose, intI, intIsTaxInclusive, intDocCategory, true, true);
                            UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                            break;
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        #region 显示数据改变后须更新真实数据类

        /// <summary>
        /// Recomputes DisplayedAmount, Tax, or both for row intI from its quantity and displayed
        /// price. Sales use the discounted price and purchases the plain price, so sales amounts
        /// include the row discount. Tax is price times quantity times rate when prices exclude
        /// tax. When the flag is exactly 1, the price is first divided by 1 + rate: price 113, rate
        /// 13 and quantity 2 give 113 / 1.13 × 2 × 0.13 = 26. Categories other than sales and
        /// purchase compute nothing.
        /// </summary>
        public static void UpdateDisplayedAmount(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, int intIsTaxInclusive, int intDocCategory, bool blnNeedUpdateDisplayedAmount = true, bool blnNeedUpdateTax = true)

        {
            decimal decQty;
            decimal decDisplayedPrice=0;

            decimal decTaxRate;
            decimal decTax;

            bool blnNeedCalc = false;

            try
            {
                // A null or empty quantity leaves both the amount and the tax unchanged.
                if ((mcolGoodsChose[intI].QTY != null) && (mcolGoodsChose[intI].QTY.Trim().Length > 0))
                {
                    decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                    if (blnNeedUpdateDisplayedAmount)
                    {
                        if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                        {
                            if ((mcolGoodsChose[intI].DisplayedDiscPrice != null) && (mcolGoodsChose[intI].DisplayedDiscPrice.Trim().Length > 0))
                            {
                                decDisplayedPrice = decimal.Parse(mcolGoodsChose[intI].DisplayedDiscPrice);
                                blnNeedCalc = true;
                            }
                        }
                        else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                        {
                            if ((mcolGoodsChose[intI].DisplayedPrice != null) && (mcolGoodsChose[intI].DisplayedPrice.Trim().Length > 0))
                            {
                                decDisplayedPrice = decimal.Parse(mcolGoodsChose[intI].DisplayedPrice);
                                blnNeedCalc = true;
                            }
                        }

                        if (blnNeedCalc)
                        {
                            if ((mcolGoodsChose[intI].TaxRate != null) && (mcolGoodsChose[intI].TaxRate.Trim().Length > 0))
                            {
                                decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                            }

                            // The amount is price times quantity with no tax adjustment, so it is
                            // taxed or untaxed exactly as the displayed price is.
                            mcolGoodsChose[intI].DisplayedAmount = gFun.Thousands(decDisplayedPrice * decQty, gVar.SysPara.AmountDP);
                        }
                    }
                    if (blnNeedUpdateTax)
                    {
                        // An empty TaxRate leaves Tax as it was rather than setting it to zero.
                        if ((mcolGoodsChose[intI].TaxRate != null) && (mcolGoodsChose[intI].TaxRate.Trim().Length > 0))
                        {
                            // The flag is reset because the amount step may have set it, and the
                            // price is looked up again so that tax still works when the amount
                            // step was skipped.
                            blnNeedCalc = false;
                            if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                            {
                                if ((mcolGoodsChose[intI].DisplayedDiscPrice != null) && (mcolGoodsChose[intI].DisplayedDiscPrice.Trim().Length > 0))
                                {
                                    decDisplayedPrice = decimal.Parse(mcolGoodsChose[intI].DisplayedDiscPrice);
                                    blnNeedCalc = true;
                                }
                            }
                            else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                            {
                                if ((mcolGoodsChose[intI].DisplayedPrice != null) && (mcolGoodsChose[intI].DisplayedPrice.Trim().Length > 0))
                                {
                                    decDisplayedPrice = decimal.Parse(mcolGoodsChose[intI].DisplayedPrice);
                                    blnNeedCalc = true;
                                }
                            }

                            if (blnNeedCalc)
                            {
                                decTaxRate = decimal.Parse(mcolGoodsChose[intI].TaxRate) / 100;
                                if (intIsTaxInclusive == 1)
                                {
                                    decTax = decDisplayedPrice / (1 + decTaxRate) * decQty * decTaxRate;
                                }
                                else
                                {
                                    decTax = decDisplayedPrice * decQty * decTaxRate;
                                }
                                // Tax is formatted with AmountDP, the same precision as the
                                // amount.
                                mcolGoodsChose[intI].Tax = gFun.Thousands(decTax, gVar.SysPara.AmountDP);
                            }
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }
        
        /// <summary>
        /// Derives displayed prices for row intI in up to two steps. With
        /// blnUpdateDiscPriceFromAmount, amount divided by quantity becomes the sales discounted
        /// price (and also the price when row discount is off), or both purchase prices. With
        /// blnUpdateDiscPriceFromPrice, the discounted price is recomputed from the price. For
        /// sales with row discount that is price × (100 − Off) / 100, so 200 with Off 15 gives 170;
        /// in every other case it is a copy of the price.
        /// </summary>
        public static void UpdateDisplayedPrice(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI, int intIsTaxInclusive, int intDocCategory, bool blnUpdateDiscPriceFromAmount, bool blnUpdateDiscPriceFromPrice)
        {
            decimal decQty;
            decimal decOff;
            decimal decDiscRate;

            try
            {
                //根据总额反算单价
                if (blnUpdateDiscPriceFromAmount)
                {
                    if ((mcolGoodsChose[intI].QTY != null) && (mcolGoodsChose[intI].QTY.Trim().Length > 0) &&
                        (mcolGoodsChose[intI].DisplayedAmount != null) && (mcolGoodsChose[intI].DisplayedAmount.Trim().Length > 0))
                    {
                        decQty = decimal.Parse(mcolGoodsChose[intI].QTY);
                        // A zero quantity returns from the whole method, so the second step is
                        // skipped as well.
                        if (decQty == 0)
                        {
                            return;
                        }

                        if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                        {
                            mcolGoodsChose[intI].DisplayedDiscPrice = gFun.Thousands(decimal.Parse(mcolGoodsChose[intI].DisplayedAmount) / decQty, gVar.SysPara.PriceDP);
                            if (!gVar.SysPara.EnabledSingleRowDiscount)
                            {
                                //在不启用单行折扣时，折扣前单价等于折扣后的单价
                                mcolGoodsChose[intI].DisplayedPrice = mcolGoodsChose[intI].DisplayedDiscPrice;
                            }
                        }
                        else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                        {
                            mcolGoodsChose[intI].DisplayedPrice = gFun.Thousands(decimal.Parse(mcolGoodsChose[intI].DisplayedAmount) / decQty, gVar.SysPara.PriceDP);
                            mcolGoodsChose[intI].DisplayedDiscPrice = mcolGoodsChose[intI].DisplayedPrice;
                        }
                    }
                }

                //根据表格数据或单价计算折扣后单价
                if (blnUpdateDiscPriceFromPrice)
                {
                    if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                    {
                        if (gVar.SysPara.EnabledSingleRowDiscount)
                        {
                            // If the price or Off is empty, the discounted price is left
                            // unchanged.
                            if ((mcolGoodsChose[intI].DisplayedPrice != null) && (mcolGoodsChose[intI].DisplayedPrice.Trim().Length > 0) &&
                                (mcolGoodsChose[intI].Off != null) && (mcolGoodsChose[intI].Off.Trim().Length > 0))
                            {
                                decOff = decimal.Parse(mcolGoodsChose[intI].Off);
                                decDiscRate = (100 - decOff) / 100;
                                mcolGoodsChose[intI].DisplayedDiscPrice = gFun.Thousands(decimal.Parse(mcolGoodsChose[intI].DisplayedPrice) * decDiscRate, gVar.SysPara.PriceDP);
                            }
                        }
                        else
                        {
                            // The value is copied as text, so the discounted price takes on the
                            // exact formatting of the price.
                            mcolGoodsChose[intI].DisplayedDiscPrice = mcolGoodsChose[intI].DisplayedPrice;
                        }
                    }
                    else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                    {
                        mcolGoodsChose[intI].DisplayedDiscPrice = mcolGoodsChose[intI].DisplayedPrice;
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Derives DiscountRate and Off from the displayed discounted price relative to the
        /// displayed price. The rate is a percentage rounded to DiscRateDP, so price 80 with
        /// discounted price 68 gives rate 85 and Off 15. When row discount is off, the rate is
        /// forced to 100 and Off to 0 whatever the prices are.
        /// </summary>
        public static void UpdateDiscountRateFromDiscPrice(ref ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intI)
        {
            decimal decDisplayedPrice;
            decimal decDiscPrice ;
            decimal decDisplayedRate;
            try
            {
                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    if ((mcolGoodsChose[intI].DisplayedDiscPrice != null) && (mcolGoodsChose[intI].DisplayedDiscPrice.Trim().Length > 0) &&
                        (mcolGoodsChose[intI].DisplayedPrice != null) && (mcolGoodsChose[intI].DisplayedPrice.Trim().Length > 0))
                    {
                        decDisplayedPrice = decimal.Parse(mcolGoodsChose[intI].DisplayedPrice);
                        // A zero price returns without any change, so the ratio never divides by
                        // zero.
                        if (decDisplayedPrice == 0)
                        {
                            return;
                        }
                        decDiscPrice = decimal.Parse(mcolGoodsChose[intI].DisplayedDiscPrice);
                        decDisplayedRate = gFun.MyRound(decDiscPrice / decDisplayedPrice * 100, gVar.SysPara.DiscRateDP);

                        mcolGoodsChose[intI].DiscountRate = decDisplayedRate.ToString();
                        // Off is 100 minus the already rounded rate, so rate and Off always add up
                        // to exactly 100.
                        mcolGoodsChose[intI].Off = (100 - decDisplayedRate).ToString();
                    }
                }
                else
                {
                    decDisplayedRate = 100;
                    mcolGoodsChose[intI].DiscountRate = decDisplayedRate.ToString();
                    mcolGoodsChose[intI].Off = "0";
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Runs UpdateRealDataFromDisplayedData on every row that has a GoodsID; rows without one
        /// keep their stored fields.
        /// </summary>
        public static void UpdateAllRealDataFromDisplayedData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory)
        {
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    if (mcolGoodsChose[intI].GoodsID != null)
                    {
                        UpdateRealDataFromDisplayedData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Writes the stored fields of one row from its displayed fields. UnitPrice, DiscPrice and
        /// Amount hold pre-tax values; TaxedPrice, TaxedDiscPrice and TaxedAmount hold
        /// tax-inclusive ones; Tax is the tax on the line. The category's tax switch and the flag
        /// decide which set receives the displayed values, and the other set is then computed with
        /// the row's tax rate. With tax off, both sets equal the displayed values and Tax is zero.
        /// </summary>
        public static void UpdateRealDataFromDisplayedData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory, int intIndex)
        {
            bool blnIsEnabledTax=false;

            try
            {
                if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                {
                    blnIsEnabledTax = gVar.SysPara.EnabledSalesTax;

                }
                else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                {
                    blnIsEnabledTax = gVar.SysPara.EnabledPurchaseTax;
                }

                if (blnIsEnabledTax)
                {
                    decimal decTaxRate;
                    // In tax-inclusive mode the displayed values are taxed, so they go into the
                    // Taxed fields and the pre-tax values are divided out of them.
                    if (intIsTaxInclusive == 1)  //税后
                    {

                        if (mcolGoodsChose[intIndex].DisplayedPrice != mcolGoodsChose[intIndex].TaxedPrice)
                        {
                            mcolGoodsChose[intIndex].TaxedPrice = mcolGoodsChose[intIndex].DisplayedPrice;
                        }

                        if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                        {
                            if (mcolGoodsChose[intIndex].DisplayedDiscPrice != mcolGoodsChose[intIndex].TaxedDiscPrice)
                            {
                                mcolGoodsChose[intIndex].TaxedDiscPrice = mcolGoodsChose[intIndex].DisplayedDiscPrice;
                            }
                        }
                        else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                        {
                            // For purchases the taxed discounted price follows the plain displayed
                            // price, because every purchase path in this file keeps the discounted
                            // price equal to the price.
                            if (gFun.RemoveNumberGroupSeparator(mcolGoodsChose[intIndex].DisplayedPrice) != gFun.RemoveNumberGroupSeparator(mcolGoodsChose[intIndex].TaxedDiscPrice))
                            {
                                mcolGoodsChose[intIndex].TaxedDiscPrice = mcolGoodsChose[intIndex].DisplayedPrice;
                            }
                        }

                        // Both sides are compared without group separators, so values that differ
                        // only in separators are not reassigned.
                        if (gFun.RemoveNumberGroupSeparator(mcolGoodsChose[intIndex].DisplayedAmount) != gFun.RemoveNumberGroupSeparator(mcolGoodsChose[intIndex].TaxedAmount))
                        {
                            mcolGoodsChose[intIndex].TaxedAmount = mcolGoodsChose[intIndex].DisplayedAmount;
                        }

                        // Without a tax rate the pre-tax fields keep their previous values.
                        if ((mcolGoodsChose[intIndex].TaxRate != null) && (mcolGoodsChose[intIndex].TaxRate.Length > 0))
                        {
                            decTaxRate = decimal.Parse(mcolGoodsChose[intIndex].TaxRate) / 100;
                            //税后->税前
                            if ((mcolGoodsChose[intIndex].TaxedPrice != null) && (mcolGoodsChose[intIndex].TaxedPrice.Length > 0))
                            {
                                // Pre-tax price is the taxed price divided by 1 + rate: 113 at 13
                                // percent gives 100.
                                mcolGoodsChose[intIndex].UnitPrice = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].TaxedPrice) / (1 + decTaxRate)), gVar.SysPara.PriceDP);
                            }

                            if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                            {
                                if ((mcolGoodsChose[intIndex].TaxedDiscPrice != null) && (mcolGoodsChose[intIndex].TaxedDiscPrice.Length > 0))
                                {
                                    mcolGoodsChose[intIndex].DiscPrice = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].TaxedDiscPrice) / (1 + decTaxRate)), gVar.SysPara.PriceDP);
                                }
                            }
                            else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                            {
                                // Purchases copy the UnitPrice that was just computed, keeping
                                // both prices equal.
                                mcolGoodsChose[intIndex].DiscPrice = mcolGoodsChose[intIndex].UnitPrice;
                            }

                            if ((mcolGoodsChose[intIndex].TaxedAmount != null) && (mcolGoodsChose[intIndex].TaxedAmount.Length > 0))
                            {
                                // Amount and Tax both come from the taxed amount, so Amount plus
                                // Tax equals TaxedAmount up to rounding: 226 at 13 percent gives
                                // 200 and 26.
                                mcolGoodsChose[intIndex].Amount = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].TaxedAmount) / (1 + decTaxRate)), gVar.SysPara.AmountDP);
                                mcolGoodsChose[intIndex].Tax = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].TaxedAmount) / (1 + decTaxRate)) * decTaxRate, gVar.SysPara.AmountDP);
                            }
                        }
                    }
                    else  //不含税
                    {

                        // In exclusive mode the displayed values are pre-tax and are copied into
                        // UnitPrice, DiscPrice and Amount.
                        if (mcolGoodsChose[intIndex].DisplayedPrice != mcolGoodsChose[intIndex].UnitPrice)
                        {
                            mcolGoodsChose[intIndex].UnitPrice = mcolGoodsChose[intIndex].DisplayedPrice;
                        }

                        if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                        {
                            if (gVar.SysPara.EnabledSingleRowDiscount)
                            {
                                if (mcolGoodsChose[intIndex].DisplayedDiscPrice != mcolGoodsChose[intIndex].DiscPrice)
                                {
                                    mcolGoodsChose[intIndex].DiscPrice = mcolGoodsChose[intIndex].DisplayedDiscPrice;
                                }
                            }
                            else
                            {
                                // Without row discount the sales discounted price is forced equal
                                // to the unit price, whatever the display holds.
                                if (mcolGoodsChose[intIndex].DiscPrice != mcolGoodsChose[intIndex].UnitPrice)
                                {
                                    mcolGoodsChose[intIndex].DiscPrice = mcolGoodsChose[intIndex].UnitPrice;
                                }
                            }
                        }
                        else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                        {
                            if (mcolGoodsChose[intIndex].DiscPrice != mcolGoodsChose[intIndex].UnitPrice)
                            {
                                mcolGoodsChose[intIndex].DiscPrice = mcolGoodsChose[intIndex].UnitPrice;
                            }
                        }

                        if (mcolGoodsChose[intIndex].DisplayedAmount != mcolGoodsChose[intIndex].Amount)
                        {
                            mcolGoodsChose[intIndex].Amount = mcolGoodsChose[intIndex].DisplayedAmount;
                        }

                        //税前->税后：需要重算税后单价和总价，折扣后单价和总价
                        if ((mcolGoodsChose[intIndex].TaxRate != null) && (mcolGoodsChose[intIndex].TaxRate.Length > 0))
                        {
                            // Taxed values are the pre-tax values times 1 + rate: 100 at 13
                            // percent gives 113, and Tax is the pre-tax amount times the rate.
                            decTaxRate = decimal.Parse(mcolGoodsChose[intIndex].TaxRate) / 100;
                            if ((mcolGoodsChose[intIndex].UnitPrice != null) && (mcolGoodsChose[intIndex].UnitPrice.Length > 0))
                            {
                                mcolGoodsChose[intIndex].TaxedPrice = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].UnitPrice) * (1 + decTaxRate)), gVar.SysPara.PriceDP);


                                // DiscPrice is parsed without its own empty check, so this step
                                // relies on DiscPrice being set whenever UnitPrice is.
                                mcolGoodsChose[intIndex].TaxedDiscPrice = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].DiscPrice) * (1 + decTaxRate)), gVar.SysPara.PriceDP);
                            }

                            if ((mcolGoodsChose[intIndex].Amount != null) && (mcolGoodsChose[intIndex].Amount.Length > 0))
                            {
                                mcolGoodsChose[intIndex].TaxedAmount = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].Amount) * (1 + decTaxRate)), gVar.SysPara.AmountDP);
                                mcolGoodsChose[intIndex].Tax = gFun.Thousands((decimal.Parse(mcolGoodsChose[intIndex].Amount) * decTaxRate), gVar.SysPara.AmountDP);
                            }
                        }
                    }
                }
                else //未开启税务
                {
                    // With tax off, the displayed, pre-tax and taxed sets all end up holding the
                    // same values.
                    if (mcolGoodsChose[intIndex].DisplayedPrice != mcolGoodsChose[intIndex].UnitPrice)
                    {
                        mcolGoodsChose[intIndex].UnitPrice = mcolGoodsChose[intIndex].DisplayedPrice;
                    }

                    if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                    {
                        if (mcolGoodsChose[intIndex].DisplayedDiscPrice != mcolGoodsChose[intIndex].DiscPrice)
                        {
                            mcolGoodsChose[intIndex].DiscPrice = mcolGoodsChose[intIndex].DisplayedDiscPrice;
                        }
                    }
                    else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                    {
                        mcolGoodsChose[intIndex].DiscPrice = mcolGoodsChose[intIndex].UnitPrice;
                    }

                    if (mcolGoodsChose[intIndex].DisplayedAmount != mcolGoodsChose[intIndex].Amount)
                    {
                        mcolGoodsChose[intIndex].Amount = mcolGoodsChose[intIndex].DisplayedAmount;
                    }

                    mcolGoodsChose[intIndex].TaxedPrice = mcolGoodsChose[intIndex].UnitPrice;
                    mcolGoodsChose[intIndex].TaxedDiscPrice = mcolGoodsChose[intIndex].DiscPrice;
                    mcolGoodsChose[intIndex].TaxedAmount = mcolGoodsChose[intIndex].Amount;
                    // With tax off, Tax is always reset to zero.
                    mcolGoodsChose[intIndex].Tax = "0";
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }
        #endregion

        #region 真实数据变化后须更新显示数据类

        /// <summary>
        /// Works in the opposite direction to UpdateRealDataFromDisplayedData. The three displayed
        /// fields are filled from the taxed set when tax is on for the category and the flag is
        /// exactly 1, and from the pre-tax set otherwise. Only price, discounted price and amount
        /// are copied; QTY, the discount fields and Tax are not touched.
        /// </summary>
        public static void UpdateDisplayedDataFromRealData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive, int intDocCategory, int intIndex)
        {
            bool blnIsEnabledTax=false;
            try
            {
                if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                {
                    blnIsEnabledTax = gVar.SysPara.EnabledSalesTax;

                }
                else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                {
                    blnIsEnabledTax = gVar.SysPara.EnabledPurchaseTax;
                }

                // A flag of 1 with tax off still shows the pre-tax set, which in that mode matches
                // the taxed one.
                if (blnIsEnabledTax && intIsTaxInclusive == 1)  //开启税务处理并且是含税模式
                {
                    mcolGoodsChose[intIndex].DisplayedPrice = mcolGoodsChose[intIndex].TaxedPrice;
                    mcolGoodsChose[intIndex].DisplayedDiscPrice = mcolGoodsChose[intIndex].TaxedDiscPrice;
                    mcolGoodsChose[intIndex].DisplayedAmount = mcolGoodsChose[intIndex].TaxedAmount;
                }
                else
                {
                    mcolGoodsChose[intIndex].DisplayedPrice = mcolGoodsChose[intIndex].UnitPrice;
                    mcolGoodsChose[intIndex].DisplayedDiscPrice = mcolGoodsChose[intIndex].DiscPrice;
                    mcolGoodsChose[intIndex].DisplayedAmount = mcolGoodsChose[intIndex].Amount;
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// Applies UpdateDisplayedDataFromRealData to every row, including rows without a GoodsID,
        /// which UpdateAllRealDataFromDisplayedData skips.
        /// </summary>
        public static void UpdateAllDisplayedDataFromRealData(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIsTaxInclusive,int intDocCategory)
        {
            try
            {
                for (int intI = 0; intI < mcolGoodsChose.Count; intI++)
                {
                    UpdateDisplayedDataFromRealData(mcolGoodsChose, intIsTaxInclusive, intDocCategory, intI);
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }
        #endregion

        /// <summary>
        /// Reads the is_tax_inclusive value of a stored document header. The table and key column
        /// are chosen from the message id, and the query is limited to the current owner id. It
        /// returns 0 for unknown message ids, when no value comes back, and on any error; otherwise
        /// it returns the stored value parsed as an int.
        /// </summary>
        public static int GetIsTaxInclusiveFromDB(int intMsgID, string strID)
        {
            int intIsTaxInclusive = 0;
            try
            {
                string strTableName;
                string strFieldName;
                switch (intMsgID) 
                {
                    case gConst.MSG_ID_QTN:
                        strTableName = "sq";
                        strFieldName = "sqid";
                        break;
                    case gConst.MSG_ID_SO:
                        strTableName = "so";
                        strFieldName = "soid";
                        break;
                    // Three message ids share one table and key column.
                    case gConst.MSG_ID_SB:
                    case gConst.MSG_ID_SR:
                    case gConst.MSG_ID_INVOICE:
                        strTableName = "sb";
                        strFieldName = "sbid";
                        break;
                    case gConst.MSG_ID_PO:
                        strTableName = "po";
                        strFieldName = "poid";
                        break;

                    case gConst.MSG_ID_PURCHASE_RECEIPT:
                        strTableName = "pi";
                        strFieldName = "piid";
                        break;
                    default:
                        return intIsTaxInclusive;
                }

                string strDisplayedIsTaxInclusive = MysqlClass.GetOneFieldValue("select is_tax_inclusive from " + strTableName + " where " + strFieldName + "='" + MySqlHelper.EscapeString(strID ?? "") + "' and owner_id='" + MySqlHelper.EscapeString(gVar.gstrOwnerID ?? "") + "'", false);
                // A null result keeps 0, meaning tax-exclusive; a non-integer value throws into
                // the message box and 0 is returned.
                if (strDisplayedIsTaxInclusive != null)
                {
                    intIsTaxInclusive = int.Parse(strDisplayedIsTaxInclusive);
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
            return intIsTaxInclusive;
        }

        /// <summary>
        /// 更新显示金额数据表，确保显示的正确性
        /// </summary>
        public static void CheckDisplayedAmountIsCorrect(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIndex, int intDocCategory,int intIsTaxInclusive)
        {
            // Re-derives the displayed discounted price and amount of one row and overwrites each
            // only when the recomputed value differs by 1 or more. Smaller rounding gaps are kept,
            // so a displayed 99.50 against a computed 100.20 stays.
            try
            {
                decimal decNewDisplayedAmount;
                decimal decOldDisplayedDiscPrice;

                decimal decNewDisplayedPrice;
                decimal decOldDisplayedPrice;

                decimal decQty;
                decimal decOff;

                switch (intDocCategory)
                {
                    case gConst.DOC_CATEGORY_SALES:
                        // Quantity, both prices and the amount must be present and numeric; Off is
                        // only checked for being non-empty, and it is parsed only when row
                        // discount is on.
                        if ((mcolGoodsChose[intIndex].QTY != null) && (mcolGoodsChose[intIndex].QTY.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].QTY)) &&
                            (mcolGoodsChose[intIndex].DisplayedPrice != null) && (mcolGoodsChose[intIndex].DisplayedPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DisplayedPrice)) &&
                            (mcolGoodsChose[intIndex].DisplayedDiscPrice != null) && (mcolGoodsChose[intIndex].DisplayedDiscPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DisplayedDiscPrice)) &&
                            (mcolGoodsChose[intIndex].Off != null) && (mcolGoodsChose[intIndex].Off.Length > 0) &&
                            (mcolGoodsChose[intIndex].DisplayedAmount != null) && (mcolGoodsChose[intIndex].DisplayedAmount.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DisplayedAmount)))
                        {
                            decQty = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                            decOldDisplayedPrice = decimal.Parse(mcolGoodsChose[intIndex].DisplayedPrice);
                            decOldDisplayedDiscPrice = decimal.Parse(mcolGoodsChose[intIndex].DisplayedDiscPrice);

                            if (gVar.SysPara.EnabledSingleRowDiscount)
                            {
                                decOff = decimal.Parse(mcolGoodsChose[intIndex].Off);
                                // Discounted price is price × (1 − Off / 100), rounded to PriceDP:
                                // 200 with Off 15 gives 170.
                                decNewDisplayedPrice = gFun.MyRound(decOldDisplayedPrice * (1 - decOff / 100), gVar.SysPara.PriceDP);
                                //可能存在精度问题
                            }
                            else
                            {
                                // Without row discount, a discounted price that differs at all is
                                // reset to the price at once, with no 1-unit tolerance.
                                if (decOldDisplayedDiscPrice != decOldDisplayedPrice)
                                {
                                    mcolGoodsChose[intIndex].DisplayedDiscPrice = mcolGoodsChose[intIndex].DisplayedPrice;
                                    decOldDisplayedDiscPrice = decOldDisplayedPrice;
                                }
                                decNewDisplayedPrice = decOldDisplayedDiscPrice;
                            }

                            // The price is replaced only for a gap of 1 or more, and is then read
                            // back from the stored text so that the amount below uses the value
                            // actually shown.
                            if (Math.Abs(decOldDisplayedDiscPrice - decNewDisplayedPrice) >= 1)
                            {
                                mcolGoodsChose[intIndex].DisplayedDiscPrice = gFun.Thousands(decNewDisplayedPrice, gVar.SysPara.PriceDP);


                                decOldDisplayedDiscPrice = decimal.Parse(mcolGoodsChose[intIndex].DisplayedDiscPrice);

                            }

                            // The amount is quantity times the discounted price, possibly just
                            // updated: 3 × 170 = 510.
                            decNewDisplayedAmount = gFun.MyRound(decQty * decOldDisplayedDiscPrice, gVar.SysPara.AmountDP);
                            decimal decCurrentAmount = decimal.Parse(mcolGoodsChose[intIndex].DisplayedAmount);
                            if (Math.Abs(decNewDisplayedAmount - decCurrentAmount) >= 1)
                            {
                                mcolGoodsChose[intIndex].DisplayedAmount = gFun.Thousands(decNewDisplayedAmount, gVar.SysPara.AmountDP);
                            }
                        }
                        break;
                    case gConst.DOC_CATEGORY_PURCHASE:
                        // Purchases check only quantity, price and amount, and compare quantity ×
                        // price with the amount under the same 1-unit tolerance.
                        if ((mcolGoodsChose[intIndex].QTY != null) && (mcolGoodsChose[intIndex].QTY.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].QTY)) && (mcolGoodsChose[intIndex].DisplayedPrice != null) &&
                            (mcolGoodsChose[intIndex].DisplayedPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DisplayedPrice)) && (mcolGoodsChose[intIndex].DisplayedAmount != null) &&
                            (mcolGoodsChose[intIndex].DisplayedAmount.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DisplayedAmount)))
                        {
                            decQty = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                            decOldDisplayedPrice = decimal.Parse(mcolGoodsChose[intIndex].DisplayedPrice);


                            decNewDisplayedAmount = gFun.MyRound(decQty * decOldDisplayedPrice, gVar.SysPara.AmountDP);
                            decimal decCurrentAmount = decimal.Parse(mcolGoodsChose[intIndex].DisplayedAmount);
                            if (Math.Abs(decNewDisplayedAmount - decCurrentAmount) >= 1)
                            {
                                mcolGoodsChose[intIndex].DisplayedAmount = gFun.Thousands(decNewDisplayedAmount, gVar.SysPara.AmountDP);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// 更新总金额表，确保总金额与单价表一致
        /// </summary>
        public static void CheckAmountIsCorrect(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIndex, int intDocCategory, int intIsTaxInclusive=0) //主要是在分摊了额外收费和折扣后，用于校正
        {
            // Recomputes the stored pre-tax Amount and replaces it only when it differs by 1 or
            // more. For tax-inclusive rows it is TaxedAmount / (1 + rate), so 1100 at 10 percent
            // gives 1000. Otherwise it is quantity × DiscPrice for sales and quantity × UnitPrice
            // for purchases. Other categories return unchanged.
            decimal decQty;
            decimal decDiscPrice;

            decimal decDisplayedAmount = 0;
            decimal decRealAmount=0;
            bool blnNeedCalc = false;
            try
            {
                switch (intDocCategory)
                {
                    case gConst.DOC_CATEGORY_SALES:

                        if ((mcolGoodsChose[intIndex].QTY != null) && (mcolGoodsChose[intIndex].QTY.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].QTY)) &&
                            (mcolGoodsChose[intIndex].DiscPrice != null) && (mcolGoodsChose[intIndex].DiscPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DiscPrice)) &&
                            (mcolGoodsChose[intIndex].Amount != null) && (mcolGoodsChose[intIndex].Amount.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].Amount)))
                        {
                            decQty = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                            decDisplayedAmount = decimal.Parse(mcolGoodsChose[intIndex].Amount);
                            decimal decTaxRate;

                            if (intIsTaxInclusive == 1)
                            {
                                if ((mcolGoodsChose[intIndex].TaxRate != null) && (mcolGoodsChose[intIndex].TaxRate.Length > 0) &&
                                    (mcolGoodsChose[intIndex].TaxedAmount != null) && (mcolGoodsChose[intIndex].TaxedAmount.Length>0) )
                                {
                                    decTaxRate = decimal.Parse(mcolGoodsChose[intIndex].TaxRate) / 100;
                                    decRealAmount = gFun.MyRound((decimal.Parse(mcolGoodsChose[intIndex].TaxedAmount) / (1 + decTaxRate)), gVar.SysPara.AmountDP);
                                }
                                else
                                {
                                    // A sales tax-inclusive row with no tax rate or taxed amount
                                    // returns at once; the purchase branch simply leaves the flag
                                    // false, which also changes nothing.
                                    return;
                                }
                                
                            }
                            else
                            {
                                decDiscPrice = decimal.Parse(mcolGoodsChose[intIndex].DiscPrice);
                                decRealAmount = gFun.MyRound(decQty * decDiscPrice, gVar.SysPara.AmountDP);

                            }
                            blnNeedCalc = true;
                        }

                        break;
                    case gConst.DOC_CATEGORY_PURCHASE:
                        if ((mcolGoodsChose[intIndex].QTY != null) && (mcolGoodsChose[intIndex].QTY.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].QTY)) &&
                            (mcolGoodsChose[intIndex].Amount != null) && (mcolGoodsChose[intIndex].Amount.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].Amount)))
                        {
                            decQty = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                            decDisplayedAmount = decimal.Parse(mcolGoodsChose[intIndex].Amount);
                            decimal decTaxRate;

                            if (intIsTaxInclusive == 1)
                            {
                                if ((mcolGoodsChose[intIndex].TaxRate != null) && (mcolGoodsChose[intIndex].TaxRate.Length > 0) &&
                                    (mcolGoodsChose[intIndex].TaxedAmount != null) && (mcolGoodsChose[intIndex].TaxedAmount.Length > 0))
                                {
                                    decTaxRate = decimal.Parse(mcolGoodsChose[intIndex].TaxRate) / 100;
                                    decRealAmount = gFun.MyRound((decimal.Parse(mcolGoodsChose[intIndex].TaxedAmount) / (1 + decTaxRate)), gVar.SysPara.AmountDP);
                                    blnNeedCalc = true;
                                }
                            }
                            else
                            {
                                if ((mcolGoodsChose[intIndex].UnitPrice != null) && (mcolGoodsChose[intIndex].UnitPrice.Length > 0))
                                {
                                    decRealAmount = gFun.MyRound(decimal.Parse(mcolGoodsChose[intIndex].UnitPrice) * decQty, gVar.SysPara.AmountDP);
                                    blnNeedCalc = true;
                                }
                            }
                        }
                        break;
                    default:
                        return;
                }

                if (blnNeedCalc)
                {
                    // A gap under 1 keeps the current Amount, so 1000.40 against a computed 1000
                    // is left as it is.
                    if (Math.Abs(decRealAmount - decDisplayedAmount) >= 1)
                    {
                        mcolGoodsChose[intIndex].Amount = gFun.Thousands(decRealAmount, gVar.SysPara.AmountDP);
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }

        /// <summary>
        /// 更新显示金额和真实金额之间的含税总价保持相等。这种情况是在某项收费把该列清空后，其他列一并重算带来的问题
        /// </summary>
        public static void CheckTaxedAmountIsCorrect(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intIndex, int intDocCategory, int intIsTaxInclusive = 0)
        {
            // Recomputes TaxedAmount from a price and the quantity and, when it is off by 1 or
            // more, replaces both it and Tax. Tax-inclusive rows multiply the taxed price
            // (TaxedDiscPrice for sales, TaxedPrice for purchases) by quantity. Exclusive rows use
            // DiscPrice or UnitPrice × quantity × (1 + rate). Sales read EnabledSalesTaxedPrice
            // and purchases EnabledPurchaseTax; with that setting off or no tax rate, nothing
            // changes.
            decimal decQty;
            decimal decPrice = 0;

            decimal decDisplayedAmount;
            decimal decRealAmount = 0;

            decimal decTaxRate = 0;
            bool blnNeedCalc = false;

            bool blnIsEnabledTax = false;
            bool blnCanGetLegalPrice = false;

            try
            {
                // TaxedAmount is only checked for being non-empty before it is parsed, so
                // non-numeric text ends in the message box.
                if ((mcolGoodsChose[intIndex].QTY != null) && (mcolGoodsChose[intIndex].QTY.Trim().Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].QTY))&& (mcolGoodsChose[intIndex].TaxedAmount != null) && (mcolGoodsChose[intIndex].TaxedAmount.Length > 0))
                {
                    decQty = decimal.Parse(mcolGoodsChose[intIndex].QTY);
                    decDisplayedAmount = decimal.Parse(mcolGoodsChose[intIndex].TaxedAmount);
                    switch (intDocCategory)
                    {
                        case gConst.DOC_CATEGORY_SALES:
                            blnIsEnabledTax = gVar.SysPara.EnabledSalesTaxedPrice;
                            break;
                        case gConst.DOC_CATEGORY_PURCHASE:
                            blnIsEnabledTax = gVar.SysPara.EnabledPurchaseTax;
                            break;
                        default:
                            // Categories other than sales and purchase return without changes.
                            return;
                    }

                    if ((blnIsEnabledTax) && (mcolGoodsChose[intIndex].TaxRate != null) && (mcolGoodsChose[intIndex].TaxRate.Length > 0))
                    {
                        decTaxRate = decimal.Parse(mcolGoodsChose[intIndex].TaxRate) / 100;
                        blnCanGetLegalPrice = false;

                        if (intIsTaxInclusive == 1)
                        {
                            if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                            {
                                if ((mcolGoodsChose[intIndex].TaxedDiscPrice != null) && (mcolGoodsChose[intIndex].TaxedDiscPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].TaxedDiscPrice)))
                                {
                                    decPrice = decimal.Parse(mcolGoodsChose[intIndex].TaxedDiscPrice);
                                    blnCanGetLegalPrice = true;
                                }
                            }
                            else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                            {
                                if ((mcolGoodsChose[intIndex].TaxedPrice != null) && (mcolGoodsChose[intIndex].TaxedPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].TaxedPrice)))
                                {
                                    decPrice = decimal.Parse(mcolGoodsChose[intIndex].TaxedPrice);
                                    blnCanGetLegalPrice = true;
                                }
                            }

                            if (blnCanGetLegalPrice)
                            {
                                decRealAmount = gFun.MyRound(decPrice * decQty, gVar.SysPara.AmountDP);
                                blnNeedCalc = true;
                            }
                        }
                        else
                        {
                            if (intDocCategory == gConst.DOC_CATEGORY_SALES)
                            {
                                if ((mcolGoodsChose[intIndex].DiscPrice != null) && (mcolGoodsChose[intIndex].DiscPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].DiscPrice)))
                                {
                                    decPrice = decimal.Parse(mcolGoodsChose[intIndex].DiscPrice);
                                    blnCanGetLegalPrice = true;
                                }
                            }
                            else if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                            {
                                if ((mcolGoodsChose[intIndex].UnitPrice != null) && (mcolGoodsChose[intIndex].UnitPrice.Length > 0) && (gFun.IsDecimal(mcolGoodsChose[intIndex].UnitPrice)))
                                {
                                    decPrice = decimal.Parse(mcolGoodsChose[intIndex].UnitPrice);
                                    blnCanGetLegalPrice = true;
                                }
                            }

                            if (blnCanGetLegalPrice)
                            {
                                // For example, DiscPrice 50, quantity 4 and rate 13 percent give
                                // 50 × 4 × 1.13 = 226.
                                decRealAmount = gFun.MyRound(decPrice * decQty * (1+ decTaxRate), gVar.SysPara.AmountDP);
                                blnNeedCalc = true;
                            }
                        }
                    }

                    if (blnNeedCalc)
                    {
                        // Within 1 unit, both TaxedAmount and Tax keep their current values.
                        if (Math.Abs(decRealAmount - decDisplayedAmount) >= 1)
                        {
                            mcolGoodsChose[intIndex].TaxedAmount = gFun.Thousands(decRealAmount, gVar.SysPara.AmountDP);
                            // Tax is recomputed from the same price, and inclusive prices are
                            // first divided by 1 + rate: a taxed price of 56.5 with quantity 4 at
                            // 13 percent gives 56.5 / 1.13 × 4 × 0.13 = 26.
                            mcolGoodsChose[intIndex].Tax = gFun.Thousands((intIsTaxInclusive == 1 ? decPrice / (1 + decTaxRate) : decPrice) *decQty* decTaxRate, gVar.SysPara.AmountDP);
                        }
                    }
                }
            }
            catch (Exception xEX)
            {
                MessageBox.Show(xEX.Message);
            }
        }
    }
}
