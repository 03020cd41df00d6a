using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class sysFun
    {
        /// <summary>
        /// Loads the page sizes 10/20/50/100 as rows of a DataTable (column rows_of_show) into
        /// the combo's DataContext and selects the given index (the older list screens read the
        /// selected DataRowView).
        /// </summary>
        public static void cboLoadPaging(ComboBox cbo, int intDefaultIndex)
        {
            SysFunction.cboLoadPaging(cbo, intDefaultIndex);
        }
    }
}
