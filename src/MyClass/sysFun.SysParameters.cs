/*
 * Loads the current owner's system settings from the database into a new global settings object,
 * then rebuilds the global list of price types. The first query reads one sys_para row and turns
 * each integer column into a boolean, a decimal-place count or text. Several switches are further
 * gated by license fields, the online-trial state or CanUseVIPFeature. A second query reads the
 * enabled custom price levels and appends them to the price-type list. Both queries share one
 * reader variable, so the first reader is closed before the second runs, and a finally block
 * closes whichever one is left open. Any exception is shown in a message box, and the method
 * returns with whatever had been set up to that point.
 */
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using NPOI.HSSF.Record;
using NPOI.SS.Formula;
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    internal partial class sysFun
    {
        /// <summary>
        /// Replaces gVar.SysPara with a new object on every call, so code that kept a reference to
        /// the old object keeps its old values. Both queries run on the shared
        /// MysqlClass.Connection, which must already be open for ExecuteReader to succeed.
        /// </summary>
        public static void LoadSysParameters()
        {
            // Declared outside the try block so the finally block can still close it, whichever
            // query was running when an exception occurred.
            MySqlDataReader reader = null;
            // The variable is reused three times: first as the tax-rate decimal places, then as a
            // count of enabled goods UDFs, and finally as each price_level_id in the custom price
            // loop.
            int i;
            string strPriceLevelName = null;
            try
            {
                // Computed once with these arguments and reused for both the multi-currency gate
                // and the batch-number gate. The other feature checks below call CanUseVIPFeature
                // again with their own argument patterns.
                bool flag = CanUseVIPFeature(1, false, false, false, false);
                // Created before the query runs. If no sys_para row comes back, every setting
                // keeps the default that sysParaClass gives it, while the price-type list is still
                // rebuilt below.
                gVar.SysPara = new sysParaClass();
                // limit 0,1 returns at most one row, so if an owner has several rows, only the
                // first one the server returns is used.
                string sql = "select *  from sys_para where owner_id=@owner_id limit 0,1";
                MySqlCommand command = new MySqlCommand(sql, MysqlClass.Connection);
                command.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                command.CommandTimeout = gConst.TIMEOUT_CMD;
                reader = command.ExecuteReader();
                // When no row exists, the whole mapping block is skipped and execution goes
                // straight to closing the reader.
                if (reader.Read())
                {
                    // Each column is read as text and parsed. A NULL column gives an empty string,
                    // so int.Parse throws, control jumps to the catch, and every later field stays
                    // unset. Flags tested with == 1 treat any other value as off; for example, a
                    // stored 2 gives false here.
                    gVar.SysPara.AutoUpdatePP = (int.Parse(reader["auto_update_pp"].ToString()) == 1);
                    gVar.SysPara.AutoUpdatePurchasePrice = (int.Parse(reader["auto_update_purchase_price"].ToString()) == 1);
                    gVar.SysPara.QtyDP = int.Parse(reader["qty_decimal_places"].ToString());
                    gVar.SysPara.ConversationRateDP = int.Parse(reader["conversation_rate_decimal_places"].ToString());
                    gVar.SysPara.UnitCostDP = int.Parse(reader["unitcost_decimal_places"].ToString());
                    gVar.SysPara.PriceDP = int.Parse(reader["price_decimal_places"].ToString());
                    gVar.SysPara.AmountDP = int.Parse(reader["amount_decimal_places"].ToString());
                    gVar.SysPara.TaxRateDP = int.Parse(reader["tax_rate_decimal_places"].ToString());
                    gVar.SysPara.ExchangeRateDP = int.Parse(reader["ex_rate_decimal_places"].ToString());
                    // This value is fixed at 6 rather than read from a column.
                    gVar.SysPara.DiscRateDP = 6;
                    gVar.SysPara.AllowMinusQtyQtn = (int.Parse(reader["allow_minus_qty_qtn"].ToString()) == 1);
                    gVar.SysPara.AllowMinusQtySo = (int.Parse(reader["allow_minus_qty_so"].ToString()) == 1);
                    gVar.SysPara.AllowMinusQtyInv = (int.Parse(reader["allow_minus_qty_inv"].ToString()) == 1);
                    // All three are cleared first so they stay false whenever flag is false, even
                    // if the multi-currency columns hold 1.
                    gVar.SysPara.EnableMCurrencyPurchase = false;
                    gVar.SysPara.EnableMCurrencySales = false;
                    gVar.SysPara.EnableMCurrency = false;
                    if (flag)
                    {
                        if (int.Parse(reader["enabled_multicurrency_purchase"].ToString()) == 1)
                        {
                            gVar.SysPara.EnableMCurrencyPurchase = true;
                        }
                        if (int.Parse(reader["enabled_multicurrency_sales"].ToString()) == 1)
                        {
                            gVar.SysPara.EnableMCurrencySales = true;
                        }
                    }
                    // EnableMCurrency is derived rather than read: it is true if either side is
                    // on. For example, purchase 1 and sales 0 with flag true gives true.
                    if (gVar.SysPara.EnableMCurrencyPurchase || gVar.SysPara.EnableMCurrencySales)
                    {
                        gVar.SysPara.EnableMCurrency = true;
                    }
                    else
                    {
                        gVar.SysPara.EnableMCurrency = false;
                    }
                    if (int.Parse(reader["show_currency_symbol_for_print"].ToString()) == 1)
                    {
                        gVar.SysPara.ShowCurrencySymbolForPrint = true;
                    }
                    else
                    {
                        gVar.SysPara.ShowCurrencySymbolForPrint = false;
                    }
                    
                    // IsSubWarehouseAlert is only ever set to false here. EnabledInventoryAlert
                    // needs both the column set to 1 and CanUseVIPFeature to pass with its fourth
                    // argument true.
                    gVar.SysPara.EnabledInventoryAlert = false;
                    gVar.SysPara.IsSubWarehouseAlert = false;
                    // Because && short-circuits, CanUseVIPFeature is only called when the column
                    // is 1.
                    if (int.Parse(reader["enabled_inventory_alert"].ToString()) == 1&&CanUseVIPFeature(1,false,false,true,false))
                    {
                        gVar.SysPara.EnabledInventoryAlert = true;
                    }
                    // An online trial grants this setting on its own. No column is read for it.
                    if (gVar.gblnIsUsingOnlineTrial || CanUseVIPFeature(1, false, false, false, false))
                    {
                        gVar.SysPara.AllowCreateSBFromMultipleSO = true;
                    }
                    else
                    {
                        gVar.SysPara.AllowCreateSBFromMultipleSO = false;
                    }
                    gVar.SysPara.EnabledMultiProductPic = false;
                    // Under an online trial the column decides. Otherwise only the license field
                    // CanUseMultiProductPic decides and the column is ignored. With neither a
                    // trial nor a license, the setting stays false.
                    if (gVar.gblnIsUsingOnlineTrial)
                    {
                        if (int.Parse(reader["enabled_multi_product_pic"].ToString()) == 1)
                        {
                            gVar.SysPara.EnabledMultiProductPic = true;
                        }
                    }
                    else if (gVar.gLicense != null && gVar.gLicense.CanUseMultiProductPic == 1)
                    {
                        gVar.SysPara.EnabledMultiProductPic = true;
                    }
                    if (int.Parse(reader["enabled_goods_details"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledGoodsDetails = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsDetails = false;
                    }
                    // Unlike the == 1 tests, this form treats any non-zero value as enabled, so a
                    // stored 2 gives true.
                    if (int.Parse(reader["enabled_multiple_spec"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledMultipleSpec = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledMultipleSpec = true;
                    }
                    // When double units are off, the three default-large-unit values are forced to
                    // 0 and their columns are never read. When on, the raw integers are stored
                    // without any range check.
                    if (int.Parse(reader["enabled_double_units"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledDoubleUnits = false;
                        gVar.SysPara.IsDefaultLUSales= 0;
                        gVar.SysPara.IsDefaultLUPurchase = 0;
                        gVar.SysPara.IsDefaultLUInventory = 0;
                    }
                    else
                    {
                        gVar.SysPara.EnabledDoubleUnits = true;
                        gVar.SysPara.IsDefaultLUSales = int.Parse(reader["default_large_unit_sales"].ToString());
                        gVar.SysPara.IsDefaultLUPurchase = int.Parse(reader["default_large_unit_purchase"].ToString());
                        gVar.SysPara.IsDefaultLUInventory = int.Parse(reader["default_large_unit_inventory"].ToString());
                    }
                    if (int.Parse(reader["default_full_payment_for_sales_bill"].ToString()) == 0)
                    {
                        gVar.SysPara.DefaultFullPaymentForSaleBill = false;
                    }
                    else
                    {
                        gVar.SysPara.DefaultFullPaymentForSaleBill = true;
                    }
                    if (int.Parse(reader["enabled_prohibit_non_order_item"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledProhibitNonOrderItem = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledProhibitNonOrderItem = false;
                    }
                    if (int.Parse(reader["enabled_single_row_discount"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledSingleRowDiscount = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledSingleRowDiscount = true;
                    }
                    if (int.Parse(reader["enabled_whole_discount"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledAdjustment = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledAdjustment = true;
                    }
                    // This setting is only ever false here; no column is read for it.
                    gVar.SysPara.EnabledPurchaseWholeDiscount = false;

                    // Cleared first so it stays false unless purchase tax is on and the inclusive
                    // column is 1.
                    gVar.SysPara.IsPurchasePriceTaxInclusive = false;
                    if (int.Parse(reader["enabled_purchase_tax"].ToString()) == 1)
                    {
                        if (int.Parse(reader["is_purchase_price_tax_inclusive"].ToString()) == 1)
                        {
                            gVar.SysPara.IsPurchasePriceTaxInclusive = true;
                        }
                        gVar.SysPara.EnabledPurchaseTax = true;
                        // The rate is rounded by gFun.MyRound to TaxRateDP places and stored as a
                        // string. This depends on TaxRateDP having been assigned earlier in this
                        // block. For example, with TaxRateDP 2, a stored 13.456 is passed to
                        // MyRound with 2 places.
                        gVar.SysPara.PurchaseTaxRate = gFun.MyRound(decimal.Parse(reader["purchase_tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                    }
                    else
                    {
                        gVar.SysPara.EnabledPurchaseTax = false;
                        // When purchase tax is off, the rate is stored as the string "0" rather
                        // than read.
                        gVar.SysPara.PurchaseTaxRate = "0";
                    }
                    if (int.Parse(reader["enabled_purchased_by_so"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledPurchaseBySO = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledPurchaseBySO = false;
                    }
                    if (int.Parse(reader["enabled_sales_limit_price"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledSalesLimitPrice = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledSalesLimitPrice = false;
                    }
                    if (int.Parse(reader["enabled_other_fees_sales"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledOtherFeesSales = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledOtherFeesSales = false;
                    }
                    if (int.Parse(reader["allow_negative_inventory"].ToString()) == 0)
                    {
                        gVar.SysPara.AllowNegativeInventory = false;
                    }
                    else
                    {
                        gVar.SysPara.AllowNegativeInventory = true;
                    }
                    if (int.Parse(reader["enabled_barcode"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledBarcode = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledBarcode = true;
                    }
                    if (int.Parse(reader["enabled_brand"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledBrand = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledBrand = true;
                    }
                    if (int.Parse(reader["enabled_model"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledModel = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledModel = true;
                    }
                    if (int.Parse(reader["enabled_spec"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledSpec = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledSpec = true;
                    }
                    // Goods location is only ever set to false here.
                    gVar.SysPara.EnabledGoodsLocation = false;
                
                    // Starts false and becomes true only through the license or trial branches
                    // below.
                    gVar.SysPara.EnabledSalesTaxedPrice = false;
                    // When enabled_sales_tax is not 1, EnabledSalesTax is not assigned at all and
                    // keeps the value the new sysParaClass gives it.
                    if (int.Parse(reader["enabled_sales_tax"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledSalesTax = true;
                        // With sales tax on, the cases are: column 1 with a license of EditionType
                        // 5 or CanUseTaxedPrice 1 gives true; column 1 with no such license but an
                        // unexpired online trial gives true; column not 1 but license
                        // CanUseTaxedPrice 1 gives true. Anything else leaves it false.
                        if (int.Parse(reader["enabled_taxed_price"].ToString()) == 1)
                        {
                            if (gVar.gLicense != null && (gVar.gLicense.EditionType == 5 || gVar.gLicense.CanUseTaxedPrice == 1))
                            {
                                gVar.SysPara.EnabledSalesTaxedPrice = true;
                            }else if(gVar.gblnIsUsingOnlineTrial && !gVar.gblnHasExpired && int.Parse(reader["enabled_taxed_price"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledSalesTaxedPrice = true;
                            }
                        }
                        else if (gVar.gLicense != null && gVar.gLicense.CanUseTaxedPrice == 1)
                        {
                            gVar.SysPara.EnabledSalesTaxedPrice = true;
                        }
                    }
                    gVar.SysPara.IsSalesPriceTaxInclusive = false;
                    // Must come after the taxed-price decision, because tax-inclusive sales prices
                    // are only read when taxed prices ended up enabled.
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (int.Parse(reader["is_tax_inclusive_for_items_sales_price"].ToString()) == 1)
                        {
                            gVar.SysPara.IsSalesPriceTaxInclusive = true;
                        }
                    }
                    // Re-reads the same column already stored in TaxRateDP. The sales tax rate is
                    // rounded and stored as a string whether or not sales tax is enabled.
                    i = int.Parse(reader["tax_rate_decimal_places"].ToString());
                    gVar.SysPara.SalesTaxRate = gFun.MyRound(decimal.Parse(reader["tax_rate"].ToString()), i).ToString();
                    if (int.Parse(reader["can_modify_tax_rate_when_billing"].ToString()) == 1)
                    {
                        gVar.SysPara.CanModifySalesTaxRate = true;
                    }
                    else
                    {
                        gVar.SysPara.CanModifySalesTaxRate = false;
                    }
                    if (int.Parse(reader["enabled_sales_shipping"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledShippingInSales = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledShippingInSales = false;
                    }
                    // Batch numbers need both flag and the column. Expiration dates are only read
                    // when batch numbers are on. The four expiration display settings are assigned
                    // only when expiration dates are enabled; otherwise they keep their defaults.
                    // The separator is stored as raw text.
                    if (flag&& int.Parse(reader["enabled_batch_no"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledBatchNo = true;
                        gVar.SysPara.EnabledExpirationDate = int.Parse(reader["enabled_expiration_date"].ToString()) == 1;
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            gVar.SysPara.enabled_gs1_databar_expanded_composite = int.Parse(reader["enabled_gs1_databar_expanded_composite"].ToString()) == 1;
                            gVar.SysPara.displayed_year_length = int.Parse(reader["displayed_year_length"].ToString());
                            gVar.SysPara.show_day_of_expiration_date = int.Parse(reader["show_day_of_expiration_date"].ToString()) == 1;
                            gVar.SysPara.expiration_date_separator = reader["expiration_date_separator"].ToString();
                        }
                    }
                    else
                    {
                        gVar.SysPara.EnabledBatchNo = false;
                        gVar.SysPara.EnabledExpirationDate = false;
                    }
                    // A stored 0 is replaced by -3. Every other value, including a negative one,
                    // is kept as is; for example, a stored -6 stays -6.
                    gVar.SysPara.DefaultShowRecentMonthsForQuery = int.Parse(reader["default_show_recent_months_for_query"].ToString());
                    if(gVar.SysPara.DefaultShowRecentMonthsForQuery == 0) { gVar.SysPara.DefaultShowRecentMonthsForQuery = -3; }
                    if (int.Parse(reader["so_separate_ship_date"].ToString()) == 0)
                    {
                        gVar.SysPara.SeparateShipDateSO = false;
                    }
                    else
                    {
                        gVar.SysPara.SeparateShipDateSO = true;
                    }
                    if (int.Parse(reader["enabled_freight"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledShippingInPurchasing = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledShippingInPurchasing = true;
                    }
                    // The counter starts at zero and goes up once for each enabled goods UDF. Each
                    // name is read only when its UDF is enabled.
                    i = 0;
                     if (int.Parse(reader["enabled_goods_udf1"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF1 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF1 = true;
                        gVar.SysPara.GoodsUDFName1= reader["goods_udf_name1"].ToString();
                        i++;
                    }
                     if (int.Parse(reader["enabled_goods_udf2"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF2 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF2 = true;
                        gVar.SysPara.GoodsUDFName2= reader["goods_udf_name2"].ToString();
                        i++;
                    }
                     if (int.Parse(reader["enabled_goods_udf3"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF3 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF3 = true;
                        gVar.SysPara.GoodsUDFName3= reader["goods_udf_name3"].ToString();
                        i++;
                    }
                     if (int.Parse(reader["enabled_goods_udf4"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF4 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF4 = true;
                        gVar.SysPara.GoodsUDFName4= reader["goods_udf_name4"].ToString();
                        i++;
                    }
                     if (int.Parse(reader["enabled_goods_udf5"].ToString()) == 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF5 = false;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF5 = true;
                        gVar.SysPara.GoodsUDFName5 = reader["goods_udf_name5"].ToString();
                        i++;
                    }
                    // The overall UDF switch is true when at least one of the five is enabled. For
                    // example, with UDF2 and UDF4 enabled the count is 2, so the switch is true.
                    if (i > 0)
                    {
                        gVar.SysPara.EnabledGoodsUDF = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledGoodsUDF = false;
                    }
                    // For each document group, blnTemp holds the group switch. Each field flag is
                    // true only when both the group column and the field's own column are 1.
                    // Because && short-circuits, the field columns are not parsed when the group
                    // is off, so a NULL there does not throw in that case.
                    bool blnTemp; 
                    blnTemp = (int.Parse(reader["enabled_qtn_custom_fields"].ToString()) == 1);
                    gVar.SysPara.EnabledQtnCustomFileds = blnTemp;
                    gVar.SysPara.EnabledQtnCustomFiled1 = (blnTemp  && (int.Parse(reader["enabled_qtn_custom_field1"].ToString()) == 1));
                    gVar.SysPara.EnabledQtnCustomFiled2 = (blnTemp && (int.Parse(reader["enabled_qtn_custom_field2"].ToString()) == 1));
                    gVar.SysPara.EnabledQtnCustomFiled3 = (blnTemp && (int.Parse(reader["enabled_qtn_custom_field3"].ToString()) == 1));
                    gVar.SysPara.EnabledQtnCustomFiled4 = (blnTemp && (int.Parse(reader["enabled_qtn_custom_field4"].ToString()) == 1));
                    gVar.SysPara.EnabledQtnCustomFiled5 = (blnTemp && (int.Parse(reader["enabled_qtn_custom_field5"].ToString()) == 1));
                    // Field names are copied whether or not the group or the field is enabled.
                    gVar.SysPara.QtnCustomFiledName1= reader["qtn_custom_field_name1"].ToString();
                    gVar.SysPara.QtnCustomFiledName2= reader["qtn_custom_field_name2"].ToString();
                    gVar.SysPara.QtnCustomFiledName3= reader["qtn_custom_field_name3"].ToString();
                    gVar.SysPara.QtnCustomFiledName4= reader["qtn_custom_field_name4"].ToString();
                    gVar.SysPara.QtnCustomFiledName5 = reader["qtn_custom_field_name5"].ToString();
                    // The same group-then-field pattern as above, applied to the so columns.
                    blnTemp = (int.Parse(reader["enabled_so_custom_fields"].ToString()) == 1);
                    gVar.SysPara.EnabledSoCustomFileds = blnTemp;
                    gVar.SysPara.EnabledSoCustomFiled1 = (blnTemp && (int.Parse(reader["enabled_so_custom_field1"].ToString()) == 1));
                    gVar.SysPara.EnabledSoCustomFiled2 = (blnTemp && (int.Parse(reader["enabled_so_custom_field2"].ToString()) == 1));
                    gVar.SysPara.EnabledSoCustomFiled3 = (blnTemp && (int.Parse(reader["enabled_so_custom_field3"].ToString()) == 1));
                    gVar.SysPara.EnabledSoCustomFiled4 = (blnTemp && (int.Parse(reader["enabled_so_custom_field4"].ToString()) == 1));
                    gVar.SysPara.EnabledSoCustomFiled5 = (blnTemp && (int.Parse(reader["enabled_so_custom_field5"].ToString()) == 1));
                    gVar.SysPara.SoCustomFiledName1= reader["so_custom_field_name1"].ToString();
                    gVar.SysPara.SoCustomFiledName2= reader["so_custom_field_name2"].ToString();
                    gVar.SysPara.SoCustomFiledName3= reader["so_custom_field_name3"].ToString();
                    gVar.SysPara.SoCustomFiledName4= reader["so_custom_field_name4"].ToString();
                    gVar.SysPara.SoCustomFiledName5 = reader["so_custom_field_name5"].ToString();
                    // The same pattern again, applied to the sb columns.
                    blnTemp = (int.Parse(reader["enabled_sb_custom_fields"].ToString()) == 1);
                    gVar.SysPara.EnabledSbCustomFileds = blnTemp;
                    gVar.SysPara.EnabledSbCustomFiled1 = (blnTemp && (int.Parse(reader["enabled_sb_custom_field1"].ToString()) == 1));
                    gVar.SysPara.EnabledSbCustomFiled2 = (blnTemp && (int.Parse(reader["enabled_sb_custom_field2"].ToString()) == 1));
                    gVar.SysPara.EnabledSbCustomFiled3 = (blnTemp && (int.Parse(reader["enabled_sb_custom_field3"].ToString()) == 1));
                    gVar.SysPara.EnabledSbCustomFiled4 = (blnTemp && (int.Parse(reader["enabled_sb_custom_field4"].ToString()) == 1));
                    gVar.SysPara.EnabledSbCustomFiled5 = (blnTemp && (int.Parse(reader["enabled_sb_custom_field5"].ToString()) == 1));
                    gVar.SysPara.SbCustomFiledName1= reader["sb_custom_field_name1"].ToString();
                    gVar.SysPara.SbCustomFiledName2= reader["sb_custom_field_name2"].ToString();
                    gVar.SysPara.SbCustomFiledName3= reader["sb_custom_field_name3"].ToString();
                    gVar.SysPara.SbCustomFiledName4= reader["sb_custom_field_name4"].ToString();
                    gVar.SysPara.SbCustomFiledName5 = reader["sb_custom_field_name5"].ToString();
                    // The same pattern again, applied to the po columns.
                    blnTemp = (int.Parse(reader["enabled_po_custom_fields"].ToString()) == 1);
                    gVar.SysPara.EnabledPoCustomFileds = blnTemp;
                    gVar.SysPara.EnabledPoCustomFiled1 = (blnTemp && (int.Parse(reader["enabled_po_custom_field1"].ToString()) == 1));
                    gVar.SysPara.EnabledPoCustomFiled2 = (blnTemp && (int.Parse(reader["enabled_po_custom_field2"].ToString()) == 1));
                    gVar.SysPara.EnabledPoCustomFiled3 = (blnTemp && (int.Parse(reader["enabled_po_custom_field3"].ToString()) == 1));
                    gVar.SysPara.EnabledPoCustomFiled4 = (blnTemp && (int.Parse(reader["enabled_po_custom_field4"].ToString()) == 1));
                    gVar.SysPara.EnabledPoCustomFiled5 = (blnTemp && (int.Parse(reader["enabled_po_custom_field5"].ToString()) == 1));
                    gVar.SysPara.PoCustomFiledName1= reader["po_custom_field_name1"].ToString();
                    gVar.SysPara.PoCustomFiledName2= reader["po_custom_field_name2"].ToString();
                    gVar.SysPara.PoCustomFiledName3= reader["po_custom_field_name3"].ToString();
                    gVar.SysPara.PoCustomFiledName4= reader["po_custom_field_name4"].ToString();
                    gVar.SysPara.PoCustomFiledName5 = reader["po_custom_field_name5"].ToString();
                    // The same pattern again, applied to the ri columns.
                    blnTemp = (int.Parse(reader["enabled_ri_custom_fields"].ToString()) == 1);
                    gVar.SysPara.EnabledRiCustomFileds = blnTemp;
                    gVar.SysPara.EnabledRiCustomFiled1 = (blnTemp && (int.Parse(reader["enabled_ri_custom_field1"].ToString()) == 1));
                    gVar.SysPara.EnabledRiCustomFiled2 = (blnTemp && (int.Parse(reader["enabled_ri_custom_field2"].ToString()) == 1));
                    gVar.SysPara.EnabledRiCustomFiled3 = (blnTemp && (int.Parse(reader["enabled_ri_custom_field3"].ToString()) == 1));
                    gVar.SysPara.EnabledRiCustomFiled4 = (blnTemp && (int.Parse(reader["enabled_ri_custom_field4"].ToString()) == 1));
                    gVar.SysPara.EnabledRiCustomFiled5 = (blnTemp && (int.Parse(reader["enabled_ri_custom_field5"].ToString()) == 1));
                    gVar.SysPara.RiCustomFiledName1= reader["ri_custom_field_name1"].ToString();
                    gVar.SysPara.RiCustomFiledName2= reader["ri_custom_field_name2"].ToString();
                    gVar.SysPara.RiCustomFiledName3= reader["ri_custom_field_name3"].ToString();
                    gVar.SysPara.RiCustomFiledName4= reader["ri_custom_field_name4"].ToString();
                    gVar.SysPara.RiCustomFiledName5 = reader["ri_custom_field_name5"].ToString();
                    if (int.Parse(reader["enabled_customer_po_no"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledCustomerPONo = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledCustomerPONo = false;
                    }
                    if (int.Parse(reader["enabled_payment_terms"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledPaymentTerms = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledPaymentTerms = false;
                    }
                    if (int.Parse(reader["print_sb_when_inv_enabled"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledPrintSB = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledPrintSB = false;
                    }
                    if (int.Parse(reader["print_dn"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledPrintDN = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledPrintDN = false;
                    }
                    if (int.Parse(reader["allow_new_row_when_select_same_item"].ToString()) == 1)
                    {
                        gVar.SysPara.AllowSameItemOnList = true;
                    }
                    else
                    {
                        gVar.SysPara.AllowSameItemOnList = false;
                    }
                    // Small change needs either the license field CanUseSmallChange set to 1 or
                    // CanUseVIPFeature passing with its last argument true, and then the column
                    // set to 1.
                    gVar.SysPara.EnabledSmallChange = false;
                    // Because || short-circuits, CanUseVIPFeature is not called when the license
                    // already allows the feature.
                    if ((gVar.gLicense != null && gVar.gLicense.CanUseSmallChange == 1)|| CanUseVIPFeature(1, false, false, false, true))
                    {
                        if (int.Parse(reader["enabled_small_change"].ToString()) == 1)
                        {
                            gVar.SysPara.EnabledSmallChange = true;
                        }
                    }
                    if (int.Parse(reader["enabled_delivery_status"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledDeliveryStatus = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledDeliveryStatus = false;
                    }
                    // Kept as an integer because it is also compared against the INI value below.
                    int intAutoCheckNewVersion = int.Parse(reader["auto_check_new_version_when_startup"].ToString());
                    if (intAutoCheckNewVersion == 1)
                    {
                        gVar.SysPara.AutoCheckNewVersionWhenStartup = true;
                    }
                    else
                    {
                        gVar.SysPara.AutoCheckNewVersionWhenStartup = false;
                    }
                    // The local INI value is rewritten only when it differs from the database
                    // value, so the database value wins and repeated loads write nothing when the
                    // two already agree.
                    if (intAutoCheckNewVersion!= GetAutoCheckNewVersionFromINI())
                    {
                        WriteAutoCheckNewVersionFromINI(intAutoCheckNewVersion);
                    }
                    
                    int intShowUpgradeBtn = int.Parse(reader["show_upgrade_btn_on_about"].ToString());
                    if (intShowUpgradeBtn == 1)
                    {
                        gVar.SysPara.ShowUpgradeBtnOnAbout = true;
                    }
                    else
                    {
                        gVar.SysPara.ShowUpgradeBtnOnAbout = false;
                    }
                    // The same database-to-INI sync as above, for the upgrade-button setting.
                    if (intShowUpgradeBtn != GetShowUpgradeBtnFromINI())
                    {
                        WriteShowUpgradeBtnFromINI(intShowUpgradeBtn);
                    }


                    // Picking has no trial path: it needs a license with CanUsePickup set to 1 and
                    // the column set to 1, so a trial without a license leaves it false.
                    gVar.SysPara.EnabledPicking = false;
                    if (gVar.gLicense != null && gVar.gLicense.CanUsePickup == 1)
                    {
                        if (int.Parse(reader["enabled_picking"].ToString()) == 1)
                        {
                            gVar.SysPara.EnabledPicking = true;
                        }
                    }
                    if (int.Parse(reader["enabled_delivery_way"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledDeliveryWay = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledDeliveryWay = false;
                    }
                    if (int.Parse(reader["enabled_delivery_date_on_invoice"].ToString()) == 1)
                    {
                        gVar.SysPara.EnabledDeliveryDateOnInvoice = true;
                    }
                    else
                    {
                        gVar.SysPara.EnabledDeliveryDateOnInvoice = false;
                    }
                }
                // MySql.Data allows only one open reader per connection, so this reader must be
                // closed before the second command runs on the same connection. Setting it to null
                // stops the later cleanup from handling it twice.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }

                // Cleared here so that only rows returned by the query below can turn these on.
                // This also runs when no sys_para row was found.
                gVar.SysPara.EnabledCustomPriceType = false;
                gVar.SysPara.EnabledCustomPriceType1 = false;
                gVar.SysPara.EnabledCustomPriceType2 = false;
                gVar.SysPara.EnabledCustomPriceType3 = false;
                gVar.SysPara.EnabledCustomPriceType4 = false;
                gVar.SysPara.EnabledCustomPriceType5 = false;

                // The list is rebuilt from scratch: a blank entry with a null id first, then
                // retail, wholesale and personalised with text from the language file, then the
                // custom levels. For example, with custom levels CUSTOM1 and CUSTOM3 enabled, the
                // list ends with 6 entries.
                gVar.lstPriceType.Clear();
                gVar.lstPriceType.Add(new IDTextClass() { id = null, text = "" });
                gVar.lstPriceType.Add(new IDTextClass() { id = gConst.PRICE_LEVEL_RETAIL.ToString(), text = gFun.ReadTextFromLanguage("10017") });
                gVar.lstPriceType.Add(new IDTextClass() { id = gConst.PRICE_LEVEL_WHOLESALE.ToString(), text = gFun.ReadTextFromLanguage("10018") });
                gVar.lstPriceType.Add(new IDTextClass() { id = gConst.PRICE_LEVEL_PERSONALISED.ToString(), text = gFun.ReadTextFromLanguage("20418") });
                // The owner id is passed as a parameter while the constant is concatenated into
                // the SQL. Ascending order makes the custom entries appear in the list in
                // price_level_id order.
                command = new MySqlCommand("select * from customer_price_level  where owner_id=@owner_id and is_enabled=1  and price_level_id>=" + gConst.PRICE_LEVEL_CUSTOM1 + " order by price_level_id asc ", MysqlClass.Connection);
                command.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                command.CommandTimeout = gConst.TIMEOUT_CMD;
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    i = int.Parse(reader["price_level_id"].ToString());
                    strPriceLevelName = reader["price_level_name"].ToString();

                    // An id above the five custom cases matches no case, so it sets no flag or
                    // name, but it is still added to the list below.
                    switch (i)
                    {
                        case gConst.PRICE_LEVEL_CUSTOM1:
                            gVar.SysPara.EnabledCustomPriceType1 = true;
                            // The overall custom-price switch turns on with the first matching
                            // level and then stays on.
                            if (!gVar.SysPara.EnabledCustomPriceType)
                            {
                                gVar.SysPara.EnabledCustomPriceType = true;
                            }
                            gVar.SysPara.CustomPriceTypeName1 = strPriceLevelName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM2:
                            gVar.SysPara.EnabledCustomPriceType2 = true;
                            if (!gVar.SysPara.EnabledCustomPriceType)
                            {
                                gVar.SysPara.EnabledCustomPriceType = true;
                            }
                            gVar.SysPara.CustomPriceTypeName2 = strPriceLevelName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM3:
                            gVar.SysPara.EnabledCustomPriceType3 = true;
                            if (!gVar.SysPara.EnabledCustomPriceType)
                            {
                                gVar.SysPara.EnabledCustomPriceType = true;
                            }
                            gVar.SysPara.CustomPriceTypeName3 = strPriceLevelName;
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM4:
                            gVar.SysPara.EnabledCustomPriceType4 = true;
                            if (!gVar.SysPara.EnabledCustomPriceType)
                            {
                                gVar.SysPara.EnabledCustomPriceType = true;
                            }
                            gVar.SysPara.CustomPriceTypeName4 = strPriceLevelName;
                            break;
                            
                        case gConst.PRICE_LEVEL_CUSTOM5:
                            gVar.SysPara.EnabledCustomPriceType5 = true;
                            if (!gVar.SysPara.EnabledCustomPriceType)
                            {
                                gVar.SysPara.EnabledCustomPriceType = true;
                            }
                            gVar.SysPara.CustomPriceTypeName5 = strPriceLevelName;
                            break;
                    }
                    // Every returned row is appended, whether or not it matched a case.
                    gVar.lstPriceType.Add(new IDTextClass() { id = i.ToString(), text = strPriceLevelName });

                }
                // Closes the reader on the normal path; setting it to null keeps the finally block
                // from closing it again.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }
            catch (Exception ee)
            {
                // The exception is only shown, not rethrown, so callers get no signal of failure.
                // gVar.SysPara may be half filled, and lstPriceType may hold only part of the
                // list.
                MessageBox.Show(ee.Message);
            }
            finally
            {
                // Covers the case where an exception left a reader open, for example a parse
                // failure partway through the sys_para row or during the price-level loop.
                if (reader != null)
                {
                    if (!reader.IsClosed)
                    {
                        reader.Close();
                    }
                    reader = null;
                }
            }
        }
}
}
