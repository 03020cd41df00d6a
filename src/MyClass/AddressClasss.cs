/*
 * Holds one contact-address row for data binding. Eight properties (IsDefault and the seven
 * contact strings) raise PropertyChanged from their setters. The ID, flag, SN, Fax and RouteID
 * auto-properties hold plain values, so a bound view does not update when they change after
 * binding.
 */
using System.ComponentModel;

namespace seltalor.MyClass
{
    public class AddressClasss:INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying string properties; writing them directly bypasses
        /// PropertyChanged.
        /// </summary>
        private string mstrContact;
        private string mstrMobile;
        private string mstrTel;
        private string mstrAddress;
        private string mstrEmail;
        private string mstrWechat;
        private string mstrRemark;

        /// <summary>
        /// Raised synchronously from each notifying setter with the property name as a string; it
        /// stays null until a listener subscribes, which is why every setter checks it first.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

       
        /// <summary>
        /// AddrID through RouteID are auto-properties that never raise PropertyChanged.
        /// </summary>
        public int AddrID { get; set; }

        public bool IsNewAdded { get; set; }

        public bool IsVisibleDeleteBtn { get; set; }

        public int SN { get; set; }

        public string Fax { get; set; }

        public string RouteID { get; set; }

        private bool mblnIsDefault;
        /// <summary>
        /// Notifies, so the default radio button of the other rows follows when code changes it.
        /// </summary>
        public bool IsDefault
        {
            get { return mblnIsDefault; }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one,
                // so listeners reacting to IsDefault must tolerate repeated true or false
                // notifications.
                mblnIsDefault = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsDefault"));
                }
            }
        }


        public string Contact
        {
            get { return mstrContact; }
            set
            {
                mstrContact = value;
                if(this.PropertyChanged != null)
                {
                    // The name string must match the property name exactly, or bindings ignore the
                    // notification.
                    this.PropertyChanged(this,new PropertyChangedEventArgs("Contact"));
                }
            }

        }

        public string Mobile
        {
            get { return mstrMobile; }
            set
            {
                mstrMobile = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Mobile"));
                }
            }
        }

        public string Tel
        {
            get { return mstrTel; }
            set
            {
                mstrTel = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Tel"));
                }
            }
        }

        public string Wechat
        {
            get { return mstrWechat; }
            set
            {
                mstrWechat = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Wechat"));
                }
            }
        }

        public string Address
        {
            get { return mstrAddress; }
            set {
                mstrAddress = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Address"));
                }
            }
        }

        public string Email
        {
            get { return mstrEmail; }
            set {
                mstrEmail = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Email"));
                }
            }
        }

        public string Remark
        {
            get { return mstrRemark; }
            set {
                mstrRemark = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Remark"));
                }
            }
        }


    }
}
