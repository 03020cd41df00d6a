namespace seltalor.MyClass {
    /// <summary>
    /// One stock movement line of the inventory detail report: the document, the quantity in or
    /// out and the running balance, in small and big units, with the unit costs as text.
    /// </summary>
    public class InventoryIOClass {
        public string SN { get; set; }
        public string VoucherDate { get; set; }
        public string VoucherNo { get; set; }
        public string VoucherTypeID { get; set; }
        public string VoucherTypeName { get; set; }
        public string CustomerOrSupplier { get; set; }
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public string BatchNo { get; set; }
        public string ExpirationDate { get; set; }
        public string SmallUnitID { get; set; }
        public string SmallUnitName { get; set; }
        public string BigUnitID { get; set; }
        public string BigUnitName { get; set; }
        public string AddedQtySmallUnit { get; set; }
        public string AddedQtyBigUnit { get; set; }
        public string InQtySmallUnit { get; set; }
        public string InQtyBigUnit { get; set; }
        public string OutQtySmallUnit { get; set; }
        public string OutQtyBigUnit { get; set; }
        public string BalanceSmallUnit { get; set; }
        public string BalanceBigUnit { get; set; }
        public string UnitCostStockInSU { get; set; }
        public string UnitCostStockInLU { get; set; }
        public string UnitCostStockOutSU { get; set; }
        public string UnitCostStockOutLU { get; set; }
        public string UnitCostBalanceSU { get; set; }
        public string UnitCostBalanceLU { get; set; }
    }
}
