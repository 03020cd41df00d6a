namespace seltalor.MyClass {
    /// <summary>
    /// Header of a printed customer or supplier statement: whose statement, the period and the
    /// totals as shown on the screen.
    /// </summary>
    public class StatementClass {
        public string CSID { get; set; }
        public string CSName { get; set; }
        public string DateFrom { get; set; }
        public string DateTo { get; set; }
        public string OpenningBalance { get; set; }
        public string TotalDebit { get; set; }
        public string TotalCredit { get; set; }
        public string ClosingBalance { get; set; }
        public bool ShowDocDetail { get; set; }
    }
}
