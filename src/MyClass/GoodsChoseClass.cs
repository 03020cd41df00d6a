/*
 * A serializable record for one goods line, holding identity, unit, price, tax, batch, warehouse,
 * order-link and freight values, almost all as strings. Two kinds of property live side by side.
 * Plain auto-properties store a value silently. Backed properties write a private field and then
 * raise PropertyChanged under their own name, so anything bound to the object can refresh. The
 * class derives nothing: amounts, taxes, discounted prices and displayed values change only when a
 * caller assigns them, so a caller that changes quantity or price also has to set the dependent
 * values.
 */
using System;
using System.ComponentModel;

namespace seltalor.MyClass
{
    [Serializable]
    public class GoodsChoseClass : INotifyPropertyChanged
    {
        /// <summary>
        /// The attribute targets the compiler-generated delegate field behind the event, so
        /// subscribers are left out of serialization. A deserialized copy therefore starts with no
        /// handlers, and its event stays null until something subscribes again.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Auto-properties from here on raise no change notification. Assigning one after a view
        /// has bound to the object does not refresh that view; only the backed properties further
        /// down do.
        /// </summary>
        public string DetailID { get; set; }
        public string SN { get; set; }
        public string SNAndGoodsID { get; set; }
        public string GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string Remark { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        /// <summary>
        /// Prices are kept as text. Nothing here parses or checks them, so empty, null or
        /// non-numeric strings are stored as given, and callers must parse them before any
        /// arithmetic.
        /// </summary>
        public string RetailPrice { get; set; }
        public string WholesalesPrice { get; set; }
        public string LatestPurchasePrice { get; set; }

        /// <summary>
        /// These big-unit prices sit beside the small-unit RetailPrice and WholesalesPrice above.
        /// Setting one of the pair never updates the other.
        /// </summary>
        public string RetailPriceBigUnit { get; set; }
        public string WholesalesPriceBigUnit { get; set; }
        public bool EnabledDoubleUnits { get; set; }
        public bool IsVisibleForSwitchUnitIcon { get; set; }
        public string BigUnitID { get; set; }
        public string BigUnitName { get; set; }

        /// <summary>
        /// The conversion rate is the only decimal among the unit fields and is 0 until assigned.
        /// UnitConversionRateDetail is a separate string that is not built from it.
        /// </summary>
        public decimal UnitConversionRate { get; set; }
        public string UnitConversionRateDetail { get; set; }
        public bool UsingSmallUnit { get; set; }


        public bool IsEnabled { get; set; }
        /// <summary>
        /// CanDelete is an int rather than a bool. This class assigns no meaning to its values, and
        /// it starts at 0.
        /// </summary>
        public int CanDelete { get; set; }
        public bool IsNewAdded { get; set; }
        public bool NeedToSave { get; set; }

        public string SOVoucherNo { get; set; }
        public string RowIDOfSODetail { get; set; }
        
        /// <summary>
        /// Each notifying property follows one pattern: a private m-prefixed string field, a getter
        /// that returns it, and a setter that stores the value and then raises PropertyChanged.
        /// </summary>
        private string mstrShipDate;

        public string ShipDate
        {
            get { return mstrShipDate; }
            set
            {
                mstrShipDate = value;
                // The null check skips raising the event when nothing has subscribed. Invoking a
                // null delegate would throw NullReferenceException.
                if (this.PropertyChanged != null)
                {
                    // The string passed here must match the property name exactly, because
                    // listeners find the changed property by that text. Renaming a property
                    // without updating its literal breaks refresh for that column without any
                    // error.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ShipDate"));
                }
            }
        }

        private string mstrRowNo;

        public string RowNo
        {
            get { return mstrRowNo; }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                // Reassigning RowNo with the same text still notifies listeners.
                mstrRowNo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("RowNo"));
                }
            }
        }


        private string mstrWarehouseID;

        public string WarehouseID
        {
            get { return mstrWarehouseID; }
            set {
                mstrWarehouseID = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("WarehouseID"));
                }
            }
        }

        private string mstrWarehouseName;

        public string WarehouseName
        {
            get { return mstrWarehouseName; }
            set {
                mstrWarehouseName = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("WarehouseName"));
                }
            }
        }

        private string mstrAmount;
        public string Amount
        {
            get { return mstrAmount; }
            set
            {
                // No comparison is made before raising the event, so writing Amount again with the
                // same text still triggers a refresh in any bound view.
                mstrAmount = value;
                
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Amount"));
                }
            }
        }

        private string mstrQTY;
        public string QTY
        {
            get { return mstrQTY; }
            set
            {
                mstrQTY = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("QTY"));
                }
            }
        }

        private string mstrQTYStockCount;

        public string QTYStockCount
        {
            get { return mstrQTYStockCount; }
            set
            {
                mstrQTYStockCount = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("QTYStockCount"));
                }
            }
        }


        /// <summary>
        /// OrderQTY, ShippedQTY and UnShippedQTY are independent auto-properties. UnShippedQTY is
        /// not computed from the other two here, and none of them notifies listeners.
        /// </summary>
        public string OrderQTY { get; set; }

        public string ShippedQTY { get; set; }
                
        public string UnShippedQTY { get; set; }
        
        private string mstrGoodsLocation;

        public string GoodsLocation
        {
            get { return mstrGoodsLocation; }
            set {
                mstrGoodsLocation = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("GoodsLocation"));
                }
            }
        }


        private string mstrQTYInStock;

        public string QTYInStock
        {
            get { return mstrQTYInStock; }
            set {
                mstrQTYInStock = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("QTYInStock"));
                }
            }
        }

        private string mstrInventoryWarehouseFrom;

        /// <summary>
        /// The warehouse values use the same notifying pattern as WarehouseID. Each of From, To and
        /// the inventory warehouse is stored separately, and setting one never touches another.
        /// </summary>
        public string InventoryWarehouseFrom
        {
            get { return mstrInventoryWarehouseFrom; }
            set {
                mstrInventoryWarehouseFrom = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("InventoryWarehouseFrom"));
                }
            }
        }

        private string mstrInventoryWarehouseTo;

        public string InventoryWarehouseTo
        {
            get { return mstrInventoryWarehouseTo; }
            set {
                mstrInventoryWarehouseTo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("InventoryWarehouseTo"));
                }
            }
        }









        private string mstrUnitPrice;

        public string UnitPrice
        {
            get { return mstrUnitPrice; }
            set
            {
                mstrUnitPrice = value;
                
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UnitPrice"));
                }
            }
        }

        private string mstrUnitID;
        /// <summary>
        /// Changing UnitID does not change UnitName, UnitPrice or any amount. Each is a separate
        /// assignment and raises its own event.
        /// </summary>
        public string UnitID
        {
            get { return mstrUnitID; }
            set
            {
                mstrUnitID = value;
                //赋新值时,触发事件,监听
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UnitID"));
                }
            }
        }

        private string mstrUnitName;
        public string UnitName
        {
            get { return mstrUnitName; }
            set
            {
                mstrUnitName = value;
                //赋新值时,触发事件,监听
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UnitName"));
                }
            }
        }


        private string mstrSmallUnitID;

        /// <summary>
        /// The small-unit ID and name are kept alongside UnitID and UnitName and notify separately.
        /// Which pair a line currently uses is not tracked here beyond the UsingSmallUnit flag, and
        /// that flag is not tied to these values.
        /// </summary>
        public string SmallUnitID
        {
            get { return mstrSmallUnitID; }
            set {
                mstrSmallUnitID = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SmallUnitID"));
                }
            }
        }

        private string mstrSmallUnitName;

        public string SmallUnitName
        {
            get { return mstrSmallUnitName; }
            set {
                mstrSmallUnitName = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SmallUnitName"));
                }
            }
        }
        private string mstrDiscountRate;

        public string DiscountRate
        {
            get { return mstrDiscountRate; }
            set
            {
                // Assigning DiscountRate does not recompute PriceAfterDiscount or Off. Callers set
                // each of those themselves, in whatever order suits the view.
                mstrDiscountRate = value;
                
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DiscountRate"));
                }
            }
        }

        private string mstrPriceAfterDiscount;

        public string PriceAfterDiscount
        {
            get { return mstrPriceAfterDiscount; }
            set
            {
                mstrPriceAfterDiscount = value;
                
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PriceAfterDiscount"));
                }
            }
        }


        private string mstrExclusivePriceSmallUnit;
        /// <summary>
        /// Unlike the neighbouring price properties, this setter only stores the value and raises
        /// no event. A bound view showing ExclusivePriceSmallUnit keeps its old text after a
        /// change.
        /// </summary>
        public string ExclusivePriceSmallUnit
        {
            get { return mstrExclusivePriceSmallUnit; }
            set
            {
                mstrExclusivePriceSmallUnit = value;
                
            }
        }
        
        private string mstrExclusivePriceBigUnit;
        /// <summary>
        /// Like the small-unit version, this setter stores the value without notification, so it
        /// behaves the same as an auto-property.
        /// </summary>
        public string ExclusivePriceBigUnit
        {
            get { return mstrExclusivePriceBigUnit; }
            set
            {
                mstrExclusivePriceBigUnit = value;
                
            }
        }




        // Prices with and without tax, the discount off (100 - discount rate) and the values
        // shown in the grid (taxed or untaxed, per the tax-inclusive setting).
        public string DiscPrice { get; set; }
        /// <summary>
        /// TaxedPrice, TaxedDiscPrice and TaxedAmount are plain stored strings. They are not linked
        /// to TaxRate, DiscPrice or Amount, and they raise no events.
        /// </summary>
        public string TaxedPrice { get; set; }
        public string TaxedDiscPrice { get; set; }
        public string TaxedAmount { get; set; }
        public string Off { get; set; }
        public string BatchID { get; set; }
        /// <summary>
        /// ExpirationDate is a value type and defaults to DateTime.MinValue when never assigned.
        /// DisplayedExpirationDate below is a separate string that is not formatted from it.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public bool EnabledBatchNo { get; set; }
        public string BatchNoInventoryWarehouseTo { get; set; }
        public string InventorySmallUnit { get; set; }
        /// <summary>
        /// TrackInventory is an int and starts at 0. This class reads it nowhere.
        /// </summary>
        public int TrackInventory { get; set; }
        public string WarehouseIDForInventory { get; set; }
        public string Category { get; set; }
        public string SOID { get; set; }
        public string SONo { get; set; }
        public string POID { get; set; }
        public string PONo { get; set; }
        public string RowIDOfPODetail { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// ExRate defaults to 0 when unset. Code that multiplies or divides by it gets 0 or a
        /// DivideByZeroException unless it has been assigned.
        /// </summary>
        public decimal ExRate { get; set; }
        public string LimitPriceSmallUnit { get; set; }
        public string LimitPriceBigUnit { get; set; }
        /// <summary>
        /// Each sales price has a matching IsReady flag. Setting a price does not set its flag, so
        /// the two are only in step if the caller assigns both.
        /// </summary>
        public decimal SalesPriceSUPriCurrency { get; set; }
        public decimal SalesPriceLUPriCurrency { get; set; }
        public bool IsReadySalesPriceSUPriCurrency { get; set; }
        public bool IsReadySalesPriceLUPriCurrency { get; set; }
        /// <summary>
        /// The maximum lengths are stored ints that default to 0. The string setters in this class
        /// never check QTY, UnitPrice or Amount against them.
        /// </summary>
        public int MaxLengthQty { get; set; }
        public int MaxLengthPrice { get; set; }
        public int MaxLengthAmount { get; set; }
        public bool IsEnabledPrice { get; set; }
        public bool IsEnabledTaxRate { get; set; }
        public bool IsVisibleRemove { get; set; }
        public bool IsVisibleUnitPriceHistoryIcon { get; set; }
        public bool IsVisibleTaxInclusivePriceHistoryIcon { get; set; }
        public string ShippingCompanyID { get; set; }
        public string SAIDFreight { get; set; }
        public bool IsVisibleSAIDFreight { get; set; }
        public int CurrencyIDShipping { get; set; }
        public string CurrencyCodeShipping { get; set; }
        public string CurrencySymbolShipping { get; set; }
        /// <summary>
        /// The shipping exchange rate is kept as a string, unlike the decimal ExRate above, so the
        /// two need different handling when used in calculations.
        /// </summary>
        public string ExRateShipping { get; set; }

        // Grid columns that code recalculates while the line is shown: they notify like Amount.

        private string mstrTaxRate;
        /// <summary>
        /// TaxRate is stored as text without parsing. Setting it leaves Tax and the taxed prices
        /// unchanged until a caller assigns them.
        /// </summary>
        public string TaxRate
        {
            get { return mstrTaxRate; }
            set
            {
                mstrTaxRate = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TaxRate"));
                }
            }
        }

        private string mstrTax;
        public string Tax
        {
            get { return mstrTax; }
            set
            {
                mstrTax = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Tax"));
                }
            }
        }

        /// <summary>
        /// The three Displayed properties are filled by callers. This class does not pick between
        /// the taxed and untaxed values to produce them.
        /// </summary>
        private string mstrDisplayedPrice;
        public string DisplayedPrice
        {
            get { return mstrDisplayedPrice; }
            set
            {
                mstrDisplayedPrice = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayedPrice"));
                }
            }
        }

        private string mstrDisplayedDiscPrice;
        public string DisplayedDiscPrice
        {
            get { return mstrDisplayedDiscPrice; }
            set
            {
                mstrDisplayedDiscPrice = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayedDiscPrice"));
                }
            }
        }

        private string mstrDisplayedAmount;
        public string DisplayedAmount
        {
            get { return mstrDisplayedAmount; }
            set
            {
                mstrDisplayedAmount = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayedAmount"));
                }
            }
        }

        private string mstrBatchNo;
        /// <summary>
        /// BatchNo is separate from BatchID and from BatchNoInventory below. Each is set on its
        /// own, and only BatchNo and BatchNoInventory notify listeners.
        /// </summary>
        public string BatchNo
        {
            get { return mstrBatchNo; }
            set
            {
                mstrBatchNo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BatchNo"));
                }
            }
        }

        private string mstrBatchNoInventory;
        public string BatchNoInventory
        {
            get { return mstrBatchNoInventory; }
            set
            {
                mstrBatchNoInventory = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("BatchNoInventory"));
                }
            }
        }

        private string mstrInventory;
        /// <summary>
        /// Inventory is a notifying string distinct from QTYInStock and QTYStockCount. Nothing here
        /// keeps these values consistent with one another.
        /// </summary>
        public string Inventory
        {
            get { return mstrInventory; }
            set
            {
                mstrInventory = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Inventory"));
                }
            }
        }

        private string mstrDisplayedExpirationDate;
        public string DisplayedExpirationDate
        {
            get { return mstrDisplayedExpirationDate; }
            set
            {
                mstrDisplayedExpirationDate = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayedExpirationDate"));
                }
            }
        }

        private string mstrTrackingNo;
        /// <summary>
        /// TrackingNo notifies like the freight fields that follow. It is independent of
        /// ShippingCompanyID, which is a silent auto-property.
        /// </summary>
        public string TrackingNo
        {
            get { return mstrTrackingNo; }
            set
            {
                mstrTrackingNo = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("TrackingNo"));
                }
            }
        }

        private string mstrUnitPriceFreight;
        public string UnitPriceFreight
        {
            get { return mstrUnitPriceFreight; }
            set
            {
                mstrUnitPriceFreight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("UnitPriceFreight"));
                }
            }
        }

        private string mstrAmountFreight;
        /// <summary>
        /// AmountFreight is not computed from UnitPriceFreight and a quantity. A caller sets both,
        /// and each raises its own event.
        /// </summary>
        public string AmountFreight
        {
            get { return mstrAmountFreight; }
            set
            {
                mstrAmountFreight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("AmountFreight"));
                }
            }
        }

        private string mstrPaidFreight;
        /// <summary>
        /// PaidFreight is independent of AmountFreight and SAIDFreight. No balance between them is
        /// checked or kept here.
        /// </summary>
        public string PaidFreight
        {
            get { return mstrPaidFreight; }
            set
            {
                mstrPaidFreight = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PaidFreight"));
                }
            }
        }
    }

}
