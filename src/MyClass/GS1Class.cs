/*
 * Holds a GTIN, a batch number, and an expiration date as display text and DateTime.
 */
using System;

namespace seltalor.MyClass
{
    public class GS1Class
    {
        public string BatchNo { get; set; }
        public string DisplayedExpirationDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string GTIN { get; set; }
    }
}
