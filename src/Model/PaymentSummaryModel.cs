/*
 * Holds a currency's ID, code, symbol and exchange rate with a payment total, amounts kept as
 * text.
 */
namespace seltalor.Model
{
    public class PaymentSummaryModel
    {
        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string ExchangeRate { get; set; }
        public string TotalPayment { get; set; }
    }
}
