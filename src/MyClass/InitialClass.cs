using System;
using System.ComponentModel;

namespace seltalor.MyClass {
    /// <summary>
    /// One opening-stock line of a goods: warehouse, location, quantity, unit cost and amount
    /// (as entered text), and the batch expiration date. Setting the quantity or the unit cost
    /// works out the amount (quantity x unit cost) when both are numbers, as the opening-stock
    /// windows do; the grids are told of every change of unit, location, quantity, cost and amount.
    /// </summary>
    public class InitialClass : INotifyPropertyChanged {
        private string mstrUnitName, mstrGoodsLocation, mstrInitialQty, mstrUnitCost, mstrAmount;

        public event PropertyChangedEventHandler PropertyChanged;
        public int SN { get; set; }
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }
        public string GoodsLocation { get { return mstrGoodsLocation; } set { mstrGoodsLocation = value; OnPropertyChanged("GoodsLocation"); } }
        public string UnitName { get { return mstrUnitName; } set { mstrUnitName = value; OnPropertyChanged("UnitName"); } }
        public string InitialQty { get { return mstrInitialQty; } set { mstrInitialQty = value; OnPropertyChanged("InitialQty"); CalculateAmount(); } }
        public string UnitCost { get { return mstrUnitCost; } set { mstrUnitCost = value; OnPropertyChanged("UnitCost"); CalculateAmount(); } }
        public string Amount { get { return mstrAmount; } set { mstrAmount = value; OnPropertyChanged("Amount"); } }
        public DateTime ExpirationDate { get; set; }
        public string DisplayedExpirationDate { get; set; }

        private void CalculateAmount() {
            decimal decQty, decUnitCost;
            if (decimal.TryParse(mstrInitialQty, out decQty) && decimal.TryParse(mstrUnitCost, out decUnitCost))
                Amount = (decQty * decUnitCost).ToString();
        }

        private void OnPropertyChanged(string strName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strName));
        }
    }
}
