/*
 * Holds print settings for one row, identified by SN, RowID, MsgID and DocTypeName, in a form that
 * views can bind to. IsFixRows, IsInsertBlankRows, IsAutoFitRowHeight and NumberOfRows raise
 * PropertyChanged when set, so bound controls refresh. The remaining properties are
 * auto-properties that raise nothing.
 */
using System.ComponentModel;

namespace seltalor.MyClass
{
    class PrintParaClass : INotifyPropertyChanged
    {
        /// <summary>
        /// SN, RowID and the other auto-properties raise no PropertyChanged, so bound views do not
        /// refresh when they change.
        /// </summary>
        public int SN { get; set; }
        public int RowID { get; set; }

        public int MsgID{ get; set; }

        public string DocTypeName { get; set; }

        public int AllowFixRows { get; set; }

        /// <summary>
        /// Kept as an int next to the string NumberOfRows; nothing in this class keeps the two in
        /// step.
        /// </summary>
        public int NumberOfRowsOrginal { get; set; }


        private int mintIsFixRows;
        public int IsFixRows
        {
            get { return mintIsFixRows; }
            set
            {
                mintIsFixRows = value;
                // Raised on every set, even when the value is unchanged.
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IsFixRows)));
                }
            }
        }

        private int mintIsInsertBlankRows;
        public int IsInsertBlankRows
        {
            get { return mintIsInsertBlankRows; }
            set
            {
                mintIsInsertBlankRows = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IsInsertBlankRows)));
                }
            }
        }

        private int  mintIsAutoFitRowHeight;
        public int IsAutoFitRowHeight
        {
            get { return mintIsAutoFitRowHeight; }
            set
            {
                mintIsAutoFitRowHeight = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(IsAutoFitRowHeight)));
                }
            }
        }





        private string mstrNumberOfRows;
        public string NumberOfRows
        {
            get { return mstrNumberOfRows; }
            set
            {
                mstrNumberOfRows = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(NumberOfRows)));
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;



    }
}
