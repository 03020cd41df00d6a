/*
 * Holds a flat set of system parameter values as public auto-properties with no logic, so each
 * value is whatever a caller last assigned, or the type default (false, 0 or null) if none was
 * set. The members fall into on/off switches, integer settings such as the DP counts, and string
 * names or rates. Several groups repeat one shape: a group switch, five numbered switches and five
 * numbered names. Nothing here reads, saves or checks the values, and no property depends on
 * another, so any link between them lives in the code that fills and reads an instance.
 */
using System;
using System.Windows.Media.Media3D;

namespace seltalor.MyClass
{
    /// <summary>
    /// Internal by default access and has only the implicit parameterless constructor, so a fresh
    /// instance has every switch off, every int at 0 and every string null until it is populated.
    /// </summary>
    class sysParaClass
    {
        public Boolean EnabledDoubleUnits { get; set; }
        /// <summary>
        /// The three IsDefaultLU values are ints, not Booleans, so they can hold more than on or
        /// off; this class puts no range on them.
        /// </summary>
        public int IsDefaultLUSales { get; set; }
        public int IsDefaultLUPurchase { get; set; }
        public int IsDefaultLUInventory { get; set; }
        public Boolean IsSalesPriceTaxInclusive { get; set; }
        public Boolean IsPurchasePriceTaxInclusive { get; set; }
        /// <summary>
        /// EnableMCurrency and its Purchase and Sales variants are three separate properties;
        /// setting one leaves the others untouched, so callers must keep them consistent
        /// themselves.
        /// </summary>
        public Boolean EnableMCurrency { get; set; }
        public Boolean EnableMCurrencyPurchase { get; set; }
        public Boolean EnableMCurrencySales { get; set; }
        public Boolean ShowCurrencySymbolForPrint { get; set; }
        public Boolean DefaultFullPaymentForSaleBill { get; set; }
        public Boolean EnabledProhibitNonOrderItem { get; set; }
        public Boolean EnabledSmallChange { get; set; }
        public Boolean AllowCreateSBFromMultipleSO { get; set; }
        public Boolean AllowNegativeInventory { get; set; }
        public Boolean EnabledSingleRowDiscount { get; set; }
        public Boolean EnabledOtherFeesSales { get; set; }
        public Boolean EnabledAdjustment { get; set; }
        public Boolean EnabledPurchaseWholeDiscount { get; set; }
        public Boolean EnabledSalesLimitPrice { get; set; }
        public Boolean EnabledBarcode { get; set; }
        public Boolean EnabledBrand { get; set; }
        public Boolean EnabledModel { get; set; }
        public Boolean EnabledSpec { get; set; }
        public Boolean EnabledMultipleSpec { get; set; }
        public Boolean EnabledGoodsLocation { get; set; }
        public Boolean EnabledBatchNo { get; set; }
        public Boolean EnabledExpirationDate { get; set; }
        public Boolean enabled_gs1_databar_expanded_composite { get; set; }
        /// <summary>
        /// displayed_year_length, expiration_date_separator and show_day_of_expiration_date are
        /// plain stored values; nothing here limits the length or requires a non-null separator, so
        /// readers must handle 0 and null.
        /// </summary>
        public int displayed_year_length { get; set; }
        public string expiration_date_separator { get; set; }
        public Boolean show_day_of_expiration_date { get; set; }
        public Boolean EnabledShippingInPurchasing { get; set; }
        public Boolean EnabledShippingInSales { get; set; }
        public Boolean EnabledSalesTax { get; set; }
        public Boolean EnabledSalesTaxedPrice { get; set; }
        /// <summary>
        /// SalesTaxRate is held as text rather than a number and is stored exactly as set, so any
        /// parsing, and handling of a value that fails to parse, falls to the code that reads it;
        /// PurchaseTaxRate works the same way.
        /// </summary>
        public string SalesTaxRate { get; set; }
        public Boolean CanModifySalesTaxRate { get; set; }
        public Boolean EnabledPurchaseTax { get; set; }
        public string PurchaseTaxRate { get; set; }
        public Boolean EnabledPurchaseBySO { get; set; }
        public Boolean AllowMinusQtyQtn { get; set; }
        public Boolean AllowMinusQtySo { get; set; }
        public Boolean AllowMinusQtyInv { get; set; }
        /// <summary>
        /// AutoUpdatePP and AutoUpdatePurchasePrice are two independent properties; this class does
        /// not keep them equal.
        /// </summary>
        public Boolean AutoUpdatePP { get; set; }
        public Boolean AutoUpdatePurchasePrice { get; set; }
        /// <summary>
        /// The DP ints carry no bounds here and are 0 when unset; if a reader passes one to
        /// Math.Round as the digit count, 0 turns 12.345 into 12.
        /// </summary>
        public int QtyDP { get; set; }
        public int ConversationRateDP { get; set; }
        public int DiscRateDP { get; set; }
        public int UnitCostDP { get; set; }
        public int PriceDP { get; set; }
        public int AmountDP { get; set; }
        public int TaxRateDP { get; set; }
        public int ExchangeRateDP { get; set; }
        /// <summary>
        /// Defaults to 0 when unset; no minimum is enforced here.
        /// </summary>
        public int DefaultShowRecentMonthsForQuery { get; set; }

        public Boolean EnabledCustomerPONo { get; set; }
        public Boolean EnabledPaymentTerms { get; set; }
        public Boolean EnabledPrintSB { get; set; }
        public Boolean EnabledPrintDN { get; set; }
        public Boolean AllowSameItemOnList { get; set; }
        public Boolean SeparateShipDateSO { get; set; }
        /// <summary>
        /// EnabledCustomPriceType is the group switch, and switches 1 to 5 pair with
        /// CustomPriceTypeName1 to 5 by number only; a slot switch can be true while the group
        /// switch is false, and a name can be null while its switch is on.
        /// </summary>
        public Boolean EnabledCustomPriceType { get; set; }
        public Boolean EnabledCustomPriceType1 { get; set; }
        public Boolean EnabledCustomPriceType2 { get; set; }
        public Boolean EnabledCustomPriceType3 { get; set; }
        public Boolean EnabledCustomPriceType4 { get; set; }
        public Boolean EnabledCustomPriceType5 { get; set; }
        public string CustomPriceTypeName1 { get; set; }
        public string CustomPriceTypeName2 { get; set; }
        public string CustomPriceTypeName3 { get; set; }
        public string CustomPriceTypeName4 { get; set; }
        public string CustomPriceTypeName5 { get; set; }
        /// <summary>
        /// Same group shape as the custom price types: EnabledGoodsUDF, then switches 1 to 5 paired
        /// by number with GoodsUDFName1 to 5.
        /// </summary>
        public Boolean EnabledGoodsUDF { get; set; }
        public Boolean EnabledGoodsUDF1 { get; set; }
        public Boolean EnabledGoodsUDF2 { get; set; }
        public Boolean EnabledGoodsUDF3 { get; set; }
        public Boolean EnabledGoodsUDF4 { get; set; }
        public Boolean EnabledGoodsUDF5 { get; set; }
        public string GoodsUDFName1 { get; set; }
        public string GoodsUDFName2 { get; set; }
        public string GoodsUDFName3 { get; set; }
        public string GoodsUDFName4 { get; set; }
        public string GoodsUDFName5 { get; set; }

        /// <summary>
        /// The Qtn, So, Sb, Po and Ri groups repeat the same shape, and their member names use the
        /// spelling Filed, so any code that binds to them by name must match that spelling exactly.
        /// </summary>
        public Boolean EnabledQtnCustomFileds { get; set; }
        public Boolean EnabledQtnCustomFiled1 { get; set; }
        public Boolean EnabledQtnCustomFiled2 { get; set; }
        public Boolean EnabledQtnCustomFiled3 { get; set; }
        public Boolean EnabledQtnCustomFiled4 { get; set; }
        public Boolean EnabledQtnCustomFiled5 { get; set; }
        public string QtnCustomFiledName1 { get; set; }
        public string QtnCustomFiledName2 { get; set; }
        public string QtnCustomFiledName3 { get; set; }
        public string QtnCustomFiledName4 { get; set; }
        public string QtnCustomFiledName5 { get; set; }

        public Boolean EnabledSoCustomFileds { get; set; }
        public Boolean EnabledSoCustomFiled1 { get; set; }
        public Boolean EnabledSoCustomFiled2 { get; set; }
        public Boolean EnabledSoCustomFiled3 { get; set; }
        public Boolean EnabledSoCustomFiled4 { get; set; }
        public Boolean EnabledSoCustomFiled5 { get; set; }
        public string SoCustomFiledName1 { get; set; }
        public string SoCustomFiledName2 { get; set; }
        public string SoCustomFiledName3 { get; set; }
        public string SoCustomFiledName4 { get; set; }
        public string SoCustomFiledName5 { get; set; }

        public Boolean EnabledSbCustomFileds { get; set; }
        public Boolean EnabledSbCustomFiled1 { get; set; }
        public Boolean EnabledSbCustomFiled2 { get; set; }
        public Boolean EnabledSbCustomFiled3 { get; set; }
        public Boolean EnabledSbCustomFiled4 { get; set; }
        public Boolean EnabledSbCustomFiled5 { get; set; }
        public string SbCustomFiledName1 { get; set; }
        public string SbCustomFiledName2 { get; set; }
        public string SbCustomFiledName3 { get; set; }
        public string SbCustomFiledName4 { get; set; }
        public string SbCustomFiledName5 { get; set; }

        public Boolean EnabledPoCustomFileds { get; set; }
        public Boolean EnabledPoCustomFiled1 { get; set; }
        public Boolean EnabledPoCustomFiled2 { get; set; }
        public Boolean EnabledPoCustomFiled3 { get; set; }
        public Boolean EnabledPoCustomFiled4 { get; set; }
        public Boolean EnabledPoCustomFiled5 { get; set; }
        public string PoCustomFiledName1 { get; set; }
        public string PoCustomFiledName2 { get; set; }
        public string PoCustomFiledName3 { get; set; }
        public string PoCustomFiledName4 { get; set; }
        public string PoCustomFiledName5 { get; set; }

        /// <summary>
        /// Ri is the last of the repeated groups; as in the others, its names and switches are tied
        /// only by their trailing number.
        /// </summary>
        public Boolean EnabledRiCustomFileds { get; set; }
        public Boolean EnabledRiCustomFiled1 { get; set; }
        public Boolean EnabledRiCustomFiled2 { get; set; }
        public Boolean EnabledRiCustomFiled3 { get; set; }
        public Boolean EnabledRiCustomFiled4 { get; set; }
        public Boolean EnabledRiCustomFiled5 { get; set; }
        public string RiCustomFiledName1 { get; set; }
        public string RiCustomFiledName2 { get; set; }
        public string RiCustomFiledName3 { get; set; }
        public string RiCustomFiledName4 { get; set; }
        public string RiCustomFiledName5 { get; set; }

        /// <summary>
        /// The remaining switches are standalone Booleans with no group switch, and each starts
        /// false.
        /// </summary>
        public Boolean VoucherNoIncludeTime { get; set; }
        public Boolean AutoCheckNewVersionWhenStartup { get; set; }
        public Boolean ShowUpgradeBtnOnAbout { get; set; }
        /// <summary>
        /// IsSubWarehouseAlert is separate from EnabledInventoryAlert; nothing here stops it from
        /// being true while the alert switch is false.
        /// </summary>
        public Boolean EnabledInventoryAlert { get; set; }
        public Boolean IsSubWarehouseAlert { get; set; }
        public Boolean EnabledMultiProductPic { get; set; }
        public Boolean EnabledGoodsDetails { get; set; }
        public Boolean EnabledPicking { get; set; }
        public Boolean EnabledDeliveryWay { get; set; }
        public Boolean EnabledDeliveryDateOnInvoice { get; set; }
        public Boolean EnabledDeliveryStatus { get; set; }
    }
}
