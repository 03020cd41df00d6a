/*
 * Serializable row model for a payment line whose amounts and dates are kept as strings. Only SN,
 * Payment and CurrencySymbol raise PropertyChanged when set, so a bound view refreshes for those
 * three alone. Changes to the other properties reach a view only when it reads them again.
 */
using System;
using System.ComponentModel;

namespace seltalor.MyClass
{
    [Serializable]
    public class DocPaymentClass : INotifyPropertyChanged
    {
        public string RowIDOfVSDoc { get; set; }
        public string SBID { get; set; }
        public string PIID { get; set; }
        public string Date { get; set; }
        public string DocNo { get; set; }
        public string Amount { get; set; }
        public string AmountReceived { get; set; }
        public string Paid { get; set; }
        public string BalanceDue { get; set; }

        public int IsReturn { get; set; }
        public bool IsNewAdded { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsVisibleRemoveBtn { get; set; }
        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribed handlers and
        /// their target objects are not serialized with the row.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;  
        private int mintSN;
        public int SN
        {
            get { return mintSN; }
            set
            {
                mintSN = value;
                // The event is raised on every set, even when the value is unchanged, and the null
                // check skips it when nothing is subscribed.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SN"));
                }
            }
        }

        private string mstrPayment;
        public string Payment
        {
            get { return mstrPayment; }
            set
            {
                mstrPayment = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Payment"));
                }
            }
        }

        private string mstrCurrencySymbol;
        public string CurrencySymbol
        {
            get { return mstrCurrencySymbol; }
            set
            {
                mstrCurrencySymbol = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CurrencySymbol"));
                }
            }
        }
    }
}
