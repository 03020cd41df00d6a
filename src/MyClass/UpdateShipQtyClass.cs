/*
 * Plain holder of five string auto-properties with no logic; even the quantity is kept as text.
 */
namespace seltalor.MyClass
{
    class UpdateShipQtyClass
    {
        public string GoodsID { get; set; }
        public string ShippedQty { get; set; }
        public string UnitID { get; set; }
        public string SOID { get; set; }
        public string RowIDOfSoDetail { get; set; }
    }

}
