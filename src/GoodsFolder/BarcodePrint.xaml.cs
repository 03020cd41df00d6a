/*
 * Prints barcode labels for a table of goods supplied by the caller through
 * ExcelHelper.PrintBarcode. ReceiverData must be called after construction: it stores the rows,
 * sets the title for batch or single printing, and preselects the printer saved in the local ini
 * file. Printing first saves the chosen printer back to that file, then checks the copy count and
 * shows a progress bar. mblnIsPrinting is passed by reference to the print routine. Window_Closing
 * clears it once the user confirms closing during a print.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Barcode.xaml 的互動邏輯
    /// </summary>
    public partial class BarcodePrint : System.Windows.Window
    {
        // 定義委派
        private delegate void UpdateProgressBarDelegate( DependencyProperty dp, Object value);
        /// <summary>
        /// Set only by ReceiverData. btnPrint_Click and ShowProgressBar read its row count, so
        /// ReceiverData must run before printing.
        /// </summary>
        private DataTable mdt;
        /// <summary>
        /// mblnIsPrinting is true from the start of printing until the finally block.
        /// mblnIsFirstTime limits the initial focus to the first Loaded event.
        /// </summary>
        private bool mblnIsPrinting,mblnIsFirstTime=true;
        public BarcodePrint()
        {
            InitializeComponent();
            InitCtrls();
            SetVisibleProgrossBar(false);
        }
        private void SetVisibleProgrossBar(bool blnVisible)
        {
            if (blnVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                spProgressText.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the layout space, so showing the bar later
                // does not shift other controls.
                progressBar.Visibility = Visibility.Hidden;
                spProgressText.Visibility = Visibility.Hidden;
            }

        }
        /// <summary>
        /// Static and assigned in btnPrint_Click to this window's progressBar.SetValue.
        /// ShowProgressBar needs it set before the first call.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        public void ShowProgressBar(double dblProgress, int intI = -1)
        {
            // Dispatcher.Invoke at Background priority runs the SetValue delegate to update the
            // bar's value.
            this.Dispatcher.Invoke(
                mDelegateProgressBar,
                System.Windows.Threading.DispatcherPriority.Background,
                new object[] { ProgressBar.ValueProperty, dblProgress });
            // intI is a zero-based row index shown one-based. For example, index 4 of 10 rows at
            // 50 gives "50% (5 / 10)". A negative index leaves the text unchanged.
            if (intI >= 0)
            {
                intI++;
                txtProgress.Text = dblProgress.ToString() + "% (" + intI.ToString() + " / "+mdt.Rows.Count.ToString()+")";

            }

        }
        public void ReceiverData(DataTable dt,bool blnIsBatch)
        {
            try
            {
                mdt = dt;
                if(blnIsBatch)
                {
                    Title = gFun.ReadTextFromLanguage("11674");
                }
                else
                {
                    Title = gFun.ReadTextFromLanguage("11660");
                }
                txtTotalGoods.Text = dt.Rows.Count.ToString();
                // Reads the key MSG_ID_PRINT_BARCODE from section active_printer, defaulting to
                // empty, which leaves the printer box blank.
                string strResult = MyClass.gVar.giniLocal.ReadString("active_printer", MyClass.gConst.MSG_ID_PRINT_BARCODE.ToString(), "");
                cboPrinter.Text = strResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 初始化控制項,及設置一些參數
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                //載入印表機
                PrinterClass.cboLoadInstalledPrinters(cboPrinter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strPrinterName = cboPrinter.Text;
                if(strPrinterName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30270"));
                    return;
                }
                //儲存本工作站所用印表機
                MyClass.gVar.giniLocal.WriteString("active_printer", MyClass.gConst.MSG_ID_PRINT_BARCODE.ToString(), strPrinterName);
                string strT = txtCopies.Text;
                if (strT.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11661"));
                    return;
                }
                // int.Parse throws on text that is not a number or that overflows. The catch shows
                // the message before printing starts.
                int intInputCopies = int.Parse(strT);
                if(intInputCopies<=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11662"));
                    return;
                }

                (sender as System.Windows.Controls.Button).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                mblnIsPrinting = true;
                //參會進度條顯示的筆數
                int intGoodsCount = mdt.Rows.Count;
                // Binds the delegate to this window's progressBar before the first ShowProgressBar
                // call needs it.
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                // Resets the bar to 0 with text "0% (1 / n)", because index 0 is shown as 1.
                ShowProgressBar(0, 0);
                this.SetVisibleProgrossBar(true);
                if (ExcelHelper.PrintBarcode(gConst.MSG_ID_PRINT_BARCODE, gConst.PRINT_TYPE_PRINT, mdt, ref mblnIsPrinting, intInputCopies))
                {
                    if (mdt.Rows.Count > 1)//進度條筆數為0會當掉
                    {
                        ShowProgressBar(100, -1);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on success, failure and validation errors alike, so the window's close
                // check and the button are always restored.
                mblnIsPrinting = false;
                (sender as System.Windows.Controls.Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void txtCopies_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0, false);
        }

        //關窗事件
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Yes clears the flag and lets the close proceed. No or Cancel sets e.Cancel and keeps
            // the window open.
            if(mblnIsPrinting)
            {
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11675"), "", System.Windows.MessageBoxButton.YesNoCancel)
                    == System.Windows.MessageBoxResult.Yes)
                {
                    mblnIsPrinting = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void txtCopies_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all lets a typed number replace the old copy count.
            txtCopies.SelectAll();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised more than once, so the flag limits the initial focus to the
            // first time.
            if(mblnIsFirstTime)
            {
                txtCopies.Focus();
                mblnIsFirstTime = false;
            }
        }
    }
}
