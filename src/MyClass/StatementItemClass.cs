namespace seltalor.MyClass {
    /// <summary>
    /// One line of a customer or supplier statement: a document row (voucher, debit, credit,
    /// balance) or, when the document detail is shown, one goods row of that document.
    /// Amounts are held as formatted text; IsVisibleCurrencyFor* is 1 to show the currency symbol.
    /// </summary>
    public class StatementItemClass {
        public string SN { get; set; }
        public string VoucherDate { get; set; }
        public string VoucherNo { get; set; }
        public string VoucherTypeID { get; set; }
        public string VoucherTypeName { get; set; }
        public string CustomerPONO { get; set; }
        public string Desc { get; set; }
        public string Debit { get; set; }
        public string Credit { get; set; }
        public string Balance { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCodeAndSymbol { get; set; }
        public int IsVisibleCurrencyForDebit { get; set; }
        public int IsVisibleCurrencyForCredit { get; set; }
        public int IsVisibleCurrencyForBalance { get; set; }
        public int IsVisibleCurrencyForPrice { get; set; }
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandName { get; set; }
        public string GoodsName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string Remark { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string UnitName { get; set; }
        public string Qty { get; set; }
        public string UnitPrice { get; set; }
        public string Amount { get; set; }
        public string TaxRate { get; set; }
        public string Tax { get; set; }
        public string AfterTaxPrice { get; set; }
        public string AfterTaxAmount { get; set; }
        public string DiplayedPrice { get; set; }
        public string DiplayedAmount { get; set; }
    }
}
