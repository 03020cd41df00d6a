namespace seltalor.MyClass {
    /// <summary>
    /// One salesperson line of the sales-by-salesperson report.
    /// </summary>
    public class SalesPerformanceClass {
        public string SN { get; set; }
        public string EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string SalesAmount { get; set; }
        public string CurrencySymbol { get; set; }
    }
}
