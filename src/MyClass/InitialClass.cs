using System;

namespace seltalor.MyClass {
    /// <summary>
    /// One opening-stock line of a goods: warehouse, location, quantity, unit cost and amount
    /// (as entered text), and the batch expiration date.
    /// </summary>
    public class InitialClass {
        public int SN { get; set; }
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public string GoodsLocation { get; set; }
        public string UnitName { get; set; }
        public string InitialQty { get; set; }
        public string UnitCost { get; set; }
        public string Amount { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string DisplayedExpirationDate { get; set; }
    }
}
