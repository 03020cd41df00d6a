using System;
using System.Data;
using System.Windows;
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
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn("rows_of_show", typeof(Int16)));

                cbo.Items.Clear();

                dt.Rows.Add(gConst.PAGING_10);
                dt.Rows.Add(gConst.PAGING_20);
                dt.Rows.Add(gConst.PAGING_50);
                dt.Rows.Add(gConst.PAGING_100);
                cbo.DataContext = dt;
                if (intDefaultIndex < dt.Rows.Count)
                {
                    cbo.SelectedIndex = intDefaultIndex;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
