/*
 * Pairs an SOID value with its total shipped quantity.
 */
namespace seltalor.MyClass {
    class TotalShipQtyClass {
        public string SOID { get; set; }
        public decimal TotalShippedQty { get; set; }
    }
}
