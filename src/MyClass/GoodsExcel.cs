using System.Collections.ObjectModel;

namespace seltalor.MyClass {
    /// <summary>
    /// One goods row read from the goods import sheet. All values are held as the text read from
    /// the sheet (null when the cell is empty); the import window fills in the ids it looks up
    /// (brand, spec, group) before inserting.
    /// </summary>
    public class GoodsExcel {
        public string GoodsCode { get; set; }
        public string GoodsName { get; set; }
        public string Barcode { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string CategoryName { get; set; }
        public string BrandID { get; set; }
        public string ProductionPlace { get; set; }
        public string Grade { get; set; }
        public string Remark { get; set; }
        public string EnabledDoubleUnits { get; set; }
        public string SmallUnitName { get; set; }
        public string BigUnitName { get; set; }
        public string ConversionRate { get; set; }
        public string PurchasingPrice { get; set; }
        public string PurchasingPriceOfBigUnit { get; set; }
        public string RetailPrice { get; set; }
        public string RetailPriceOfBigUnit { get; set; }
        public string WholesalePrice { get; set; }
        public string WholesalePriceOfBigUnit { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string IsMultiSpec { get; set; }
        public string GroupID { get; set; }
        public int SpecTypeID1 { get; set; }
        public int SpecTypeID2 { get; set; }
        public int SpecTypeID3 { get; set; }
        public string SpecName1 { get; set; }
        public string SpecName2 { get; set; }
        public string SpecName3 { get; set; }
        public string SpecID1 { get; set; }
        public string SpecID2 { get; set; }
        public string SpecID3 { get; set; }
        /// <summary>
        /// The opening stock given on the sheet, one entry per warehouse.
        /// </summary>
        public ObservableCollection<GoodsInitialExcel> InitialData { get; set; }
    }

    /// <summary>
    /// One warehouse's opening stock of an imported goods row (text as read from the sheet).
    /// </summary>
    public class GoodsInitialExcel {
        public string WarehouseID { get; set; }
        public string InitialQTY { get; set; }
        public string InitialCost { get; set; }
    }
}
