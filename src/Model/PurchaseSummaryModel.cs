/*
 * Holds a currency's ID, code, symbol and exchange rate alongside purchase, return, tax, deposit,
 * paid and balance-due totals.
 */
namespace seltalor.Model
{
    public class PurchaseSummaryModel
    {
        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// Like every amount in this class, the rate is a string, so any arithmetic on it needs
        /// parsing first.
        /// </summary>
        public string ExchangeRate { get; set; }
        public string TotalPurchaseAmount { get; set; }
        public string TotalReturnAmount { get; set; }
        public string TotalAmount { get; set; }
        public string TotalTax { get; set; }
        public string TotalDeposit { get; set; }
        public string TotalPaid { get; set; }
        public string TotalBalanceDue { get; set; }
    }
}
