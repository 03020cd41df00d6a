/*
 * Hosts the EmployeePerformance view; its constructor only builds the XAML content and shows any
 * error from that in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using seltalor;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// EmployeePerformance.xaml 的交互逻辑
    /// </summary>
    public partial class EmployeePerformance : UserControl
    {
        public EmployeePerformance()
        {
            try
            {
                InitializeComponent(); 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
