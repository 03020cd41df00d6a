/*
 * A window for importing customers from Excel. The user can download the template, pick a file,
 * and run the import with a progress bar. A successful import flags the customer grid for reload.
 * The static importing flag ties the import handler to Window_Closing, so closing mid-import asks
 * first and can set the shared cancel flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using seltalor.MyClass;
using System.Windows.Threading;

namespace seltalor.Sales
{
    /// <summary>
    /// CustomerImportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CustomerImportWindow : Window
    {
        /// <summary>
        /// The signature matches progressBar.SetValue(DependencyProperty, object), so that method
        /// can be handed to Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Static, so it is shared by every instance of this window; it is true only while
        /// btnImport_Click is running.
        /// </summary>
        private static bool mblnIsImportingData;

        public CustomerImportWindow()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void InitCtrls()
        {
            txtVersionNo.Text = gConst.VERSION_NO_PRINT_TEMPLATE_IMPORT_CUSTOMER;
            mblnIsImportingData = false;
            // Clears any cancel request left by an earlier window's close, so a new import does
            // not start out cancelled.
            gVar.gblnNeedToCancelImportCustomer = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExcelHelper.DownloadExcelTemplate(gConst.TEMPLATE_IMPORT_CUSTOMER);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void btnSelectFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = ExcelHelper.OpenExcelDialog();
                if (strFilePath != null)
                {
                    txtFilePath.Text = strFilePath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFilePath = txtFilePath.Text;
                // An empty path stops here with a localized message, before the cursor or button
                // state is changed.
                if (strFilePath.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30077"));
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                this.btnImport.IsEnabled = false;
                mblnIsImportingData = true;
                // Must be assigned before the first ShowProgressBar call, which invokes this
                // delegate.
                mDelegateProgressBar = progressBar.SetValue;
                ShowProgressBar(1);

                // True sets the bar to 100 and marks the grid for reload; false resets the bar to
                // 0.
                if (ExcelHelper.ImportCustomer(strFilePath))
                {
                    ShowProgressBar(100);
                    gVar.NeedReloadCustomerGrid = true;
                }
                else
                {
                    ShowProgressBar(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Runs after the catch's return as well, so the button, cursor and importing flag
                // are always restored.
                this.btnImport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                mblnIsImportingData = false;
            }
        }

        public void ShowProgressBar(double dblProgress)
        {
            // Background priority lets queued higher-priority work run first, which gives the bar
            // a chance to repaint during the import.
            Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, new object[] { RangeBase.ValueProperty, dblProgress });
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Outside an import the close goes ahead with no prompt.
            if (mblnIsImportingData)
            {
                MessageBoxResult result = MessageBox.Show(gFun.ReadTextFromLanguage("30082"), "", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    e.Cancel = false;
                    // Yes closes the window and raises the shared cancel flag.
                    gVar.gblnNeedToCancelImportCustomer = true;
                }
                else
                {
                    // No keeps the window open, and the import continues.
                    e.Cancel = true;
                }
            }
        }
    }
}//namespace
