/*
 * Holds a currency's ID, code, symbol and exchange rate alongside sales, return, deposit and tax
 * totals, plus a tax-visibility flag.
 */
namespace seltalor.Model
{
    public class SalesSummaryModel
    {
        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string ExchangeRate { get; set; }
        public string TotalSalesAmount { get; set; }
        public string TotalReturnAmount { get; set; }
        public string TotalAmount { get; set; }
        public string TotalDeposit { get; set; }
        public string TotalTax { get; set; }
        public string TotalTaxedAmount { get; set; }
        /// <summary>
        /// Besides CurrencyID this is the only field that is not text, since every amount above is
        /// a string.
        /// </summary>
        public bool IsVisibleTax { get; set; }
    }
}
