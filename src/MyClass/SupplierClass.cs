namespace seltalor.MyClass {
    /// <summary>
    /// A supplier as id and name.
    /// </summary>
    public class SupplierClass {
        public string supplier_id { get; set; }
        public string supplier_name { get; set; }
    }
}
