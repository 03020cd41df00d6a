/*
 * Imports customer-specific prices from a user-chosen Excel file, and also offers the matching
 * template for download. btnImport_Click checks the path, runs the import synchronously and moves
 * the progress bar through ShowProgressBar, which uses the delegate created by that click handler.
 * The state is held in static fields, so every instance of this window shares it. A global cancel
 * flag is cleared on construction and raised when the user confirms closing during an import.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for CustomerSpecificPriceImportWindow.xaml
    /// </summary>
    public partial class CustomerSpecificPriceImportWindow : Window
    {
        /// <summary>
        /// Created in btnImport_Click; ShowProgressBar must not run before that.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar = null;
        /// <summary>
        /// True only from the start of an import until its finally block, and read by
        /// Window_Closing.
        /// </summary>
        private static bool mblnIsImportingData = false;
        public CustomerSpecificPriceImportWindow()
        {
            try
            {
                InitializeComponent();
                mblnIsImportingData = false;
                // Clears any cancel request left from an earlier window.
                MyClass.gVar.gblnNeedToCancelImportEP = false;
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
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyClass.ExcelHelper.DownloadExcelTemplate(MyClass.gConst.TEMPLATE_IMPORT_PERSONALISED_PRICE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFileName = MyClass.ExcelHelper.OpenExcelDialog();
                // Only a non-null result replaces the shown path; otherwise the text box keeps its
                // previous value.
                if (strFileName != null)
                {
                    txtFilePath.Text = strFileName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = txtFilePath.Text;
                // An empty path shows message 30077 and returns before the cursor, button or flag
                // change.
                if (strFilePath.Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                this.btnImport.IsEnabled = false;
                mblnIsImportingData = true;
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                ShowProgressBar(1);
                // True sets the bar to 100 and flags exclusive-price data for refresh; false
                // resets the bar to 0.
                if (MyClass.ExcelHelper.ImportPP(strFilePath))
                {
                    ShowProgressBar(100);
                    MyClass.gVar.NeedRefreshData_ExclusivePrice = true;
                }
                else
                {
                    ShowProgressBar(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, failure and exception alike, so the button, cursor and
                // import flag are always restored.
                this.btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        public void ShowProgressBar(double dblProgress)
        {
            // Dispatcher.Invoke waits until the value is set, and Background priority lets
            // higher-priority dispatcher work such as rendering run first.
            progressBar.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (mblnIsImportingData)
            {
                // While importing, Yes lets the close go ahead and raises the global cancel flag,
                // and No keeps the window open; outside an import the close is never blocked.
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    MyClass.gVar.gblnNeedToCancelImportEP = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
