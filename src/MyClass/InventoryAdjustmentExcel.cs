/*
 * Carries a goods code and an actual quantity, both kept as strings.
 */
namespace seltalor.MyClass
{
    internal class InventoryAdjustmentExcel
    {
        public string GoodsCode { get; set; }
        public string ActualQty { get; set; }
    }
}
