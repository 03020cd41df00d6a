/*
 * Holds one variant row of a multi-spec goods as a plain data object with no methods of its own.
 * Only colInitial gets a value at construction, so every other member starts null, 0 or false
 * until a caller sets it. The spec slots pair by number: SpecTypeID1, SpecID1 and SpecValue1
 * describe the first spec, and so on up to 3. Each price has a BigUnit twin. The picture travels
 * as two byte arrays, with ExistedPic and NeedToSavePic beside them.
 */
using System.Collections.ObjectModel;

namespace seltalor.MyClass {
    /// <summary>
    /// One variant row of a multi-spec goods: its code, up to three spec values, its prices (small
    /// and big unit, as text), its picture and its opening stock per warehouse (colInitial).
    /// </summary>
    public class SpecSourceClass {
        public string GoodsID { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string Remark { get; set; }
        public string SpecTypeID1 { get; set; }
        public string SpecTypeID2 { get; set; }
        public string SpecTypeID3 { get; set; }
        public string SpecID1 { get; set; }
        public string SpecID2 { get; set; }
        public string SpecID3 { get; set; }
        public string SpecValue1 { get; set; }
        public string SpecValue2 { get; set; }
        public string SpecValue3 { get; set; }
        public string SmallUnitName { get; set; }
        public string PurchasePrice { get; set; }
        public string PurchasePriceBigUnit { get; set; }
        public string RetailPrice { get; set; }
        public string RetailPriceBigUnit { get; set; }
        public string WholeSalePrice { get; set; }
        public string WholeSalePriceBigUnit { get; set; }
        public string UDFPrice1 { get; set; }
        public string UDFPrice1BigUnit { get; set; }
        public string UDFPrice2 { get; set; }
        public string UDFPrice2BigUnit { get; set; }
        public string UDFPrice3 { get; set; }
        public string UDFPrice3BigUnit { get; set; }
        public string UDFPrice4 { get; set; }
        public string UDFPrice4BigUnit { get; set; }
        public string UDFPrice5 { get; set; }
        public string UDFPrice5BigUnit { get; set; }
        public byte[] bytesPicSmall { get; set; }
        public byte[] bytesPicBig { get; set; }
        public int ExistedPic { get; set; }
        public bool NeedToSavePic { get; set; }
        public string InitialTotalQty { get; set; }
        public string AvgUnitCost { get; set; }
        public string GoodsAllLocation { get; set; }
        /// <summary>
        /// Created empty with every instance, so warehouse rows can be added without a null check.
        /// As an ObservableCollection it raises change notices that a bound list can follow, but
        /// assigning a new collection through the setter raises none, since the class has no
        /// property notification.
        /// </summary>
        public ObservableCollection<InitialClass> colInitial { get; set; } = new ObservableCollection<InitialClass>();
    }
}
