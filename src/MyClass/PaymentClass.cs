/*
 * Carries a payment's document, party, amount and currency fields, all as strings, so nothing here
 * parses, formats or validates amounts or dates.
 */
namespace seltalor.MyClass
{
    public class PaymentClass
    {
        public string DocDate { get; set; }

        public string DocNo { get; set; }

        public string CSName { get; set; }

        public string Amount { get; set; }

        public string PaymentMode { get; set; }

        public string Payee { get; set; }

        public string Payer { get; set; }

        public string Description { get; set; }

        public string BalanceDue { get; set; }

        public string CurrencyCode { get; set; }


    }
}
