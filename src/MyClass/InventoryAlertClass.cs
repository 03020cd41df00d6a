/*
 * Holds one inventory alert row (warehouse, goods, minimum quantity, unit) for data binding. Only
 * IsVisible, UnitName and MinQty raise PropertyChanged when set; the other properties are plain
 * auto-properties that notify nothing.
 */
using System;
using System.ComponentModel;

namespace seltalor.MyClass
{
    [Serializable]
    public class InventoryAlertClass : INotifyPropertyChanged, ICloneable
    {
        private string mstrMinQty, mstrUnitName;
        private bool mblnIsVisible;

        public event PropertyChangedEventHandler PropertyChanged;

        public int SN { get; set; }

        public int RowID { get; set; }

        public string WarehouseID { get; set; }

        public string WarehouseName { get; set; }

         public string GoodsID { get; set; }

       

        public bool IsVisibleRemoveBtn { get; set; }

        public bool IsVisible
        {
            get { return mblnIsVisible; }

            set
            {
                mblnIsVisible = value;
                // Each notifying setter raises PropertyChanged on every assignment, even when the
                // value is unchanged, and only when a handler is attached.
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
                }
            }
        }

        public string UnitName
        {
            get { return mstrUnitName; }
            set
            {
                mstrUnitName = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UnitName"));
                }
            }
        }

        public string MinQty
        {
            get { return mstrMinQty; }

            set
            {
                mstrMinQty = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("MinQty"));
                }
            }
        }

        /// <summary>
        /// MemberwiseClone copies the event's delegate along with the fields, so the copy's
        /// PropertyChanged is cleared to stop it from notifying the original's subscribers; all
        /// other fields are copied shallowly.
        /// </summary>
        public object Clone()
        {
            InventoryAlertClass copy = (InventoryAlertClass)this.MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
