namespace seltalor.MyClass {
    /// <summary>
    /// One line of the journal (running account): the money document, income or expense and the
    /// running balance as text.
    /// </summary>
    public class RunningAccountClass {
        public string SN { get; set; }
        public string VoucherDate { get; set; }
        public string VoucherNo { get; set; }
        public int VoucherType { get; set; }
        public int VoucherID { get; set; }
        public string RelatedUnit { get; set; }
        public string PaymentType { get; set; }
        public string Brief { get; set; }
        public string Remark { get; set; }
        public decimal DueAdded { get; set; }
        public string Income { get; set; }
        public string Expense { get; set; }
        public string Balance { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencySymbolIncome { get; set; }
        public string CurrencySymbolExpense { get; set; }
        public string CurrencySymbolBalance { get; set; }
    }
}
