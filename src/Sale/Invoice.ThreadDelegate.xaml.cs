/*
 * Adds a private delegate type to the partial Invoice class.
 */
using System.Windows;
using System.Windows.Controls;
using NPOI.XSSF.UserModel;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace seltalor.Sale
{
    /// <summary>
    ///     Invoice.xaml 的交互逻辑
    /// </summary>
    public partial class Invoice
    {
        /// <summary>
        /// Matches any method that takes no arguments and returns nothing.
        /// </summary>
        private delegate void ThreadDelegate();
    }
}
