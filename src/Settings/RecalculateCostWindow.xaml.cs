/*
 * Marks stock movement rows for cost recalculation and then runs the full cost calculation. The
 * rows can be limited to those from a start date and to a goods category with its children. The
 * date picker and category panel stay hidden until their check boxes are ticked, and
 * mblnFirstTimeLoad keeps the check box handlers inert until Window_Loaded. The category comes
 * from a modal CategoryWindow, and its result is read back from global variables into the
 * mstrCur/mintCur fields that btnRecalculateCost_Click filters on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for RecalculateCostWindow.xaml
    /// </summary>
    public partial class RecalculateCostWindow : Window
    {
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        /// <summary>
        /// -1 means no category has been chosen; the category filter needs a level above 0.
        /// </summary>
        private int mintCurCategoryLevel = -1;
        private UpdateProgressBarDelegate mDelegateProgressBar = null;
        /// <summary>
        /// Stops check box events raised before the window has loaded, such as the IsChecked
        /// assignment in InitCtrls, from changing visibility.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        public RecalculateCostWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                SetProgressBarVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void InitCtrls()
        {
            try
            {
                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                chkSpecifyDate.IsChecked = false;
                // Defaults to one year before today, so ticking the date box without picking a
                // date still gives a valid filter.
                dateStart.SelectedDate = DateTime.Now.AddYears(-1);
                dateStart.Visibility = Visibility.Hidden;
                spCateogry.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnRecalculateCost_Click(object sender, RoutedEventArgs e)
        {
            string strWhere = "";
            try
            {
                // Any answer other than Yes returns before the cursor and button change, though
                // the finally block still runs.
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11496"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;

                ShowProgressBar(0);
                SetProgressBarVisible(true);

                //1.up date
                if (chkSpecifyDate.IsChecked == true)
                {
                    // Each filter begins with " and " so it can follow the owner condition; a
                    // start date appends " and stock_io.voucher_date>=" followed by the quoted,
                    // formatted date.
                    strWhere = strWhere + " and stock_io.voucher_date>=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDateTime(dateStart.SelectedDate.Value, false, false));
                }
                if (chkSpecifyCateogry.IsChecked == true && mstrCurCategoryID != null && mintCurCategoryLevel > 0)
                {
                    // The result goes straight after "in", so it has to be a parenthesized ID
                    // list; an empty string adds no category filter.
                    var strCategoryAndChildIDs = MyClass.GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurCategoryLevel);

                    if (strCategoryAndChildIDs.Length > 0)
                    {
                        strWhere = strWhere + " and goods.category_id in " + strCategoryAndChildIDs;
                    }
                }
                // Only sets three flags on the owner's matching movements; the cost values are
                // recomputed by the later step.
                var sql = @"update stock_io
                                inner join goods on goods.goods_id = stock_io.goods_id
                                set
                                    stock_io.need_update_purchase_avg_cost = 1,
                                    stock_io.need_update_cost_after_now = 1,
                                    stock_io.is_new = 1
                                where stock_io.owner_id = " + MyClass.gVar.gstrOwnerID + " " + strWhere;
                int intCount = MyClass.MysqlClass.ExecuteSQL(sql, null, false);
                // When no rows match, the method returns with the bar still visible at 0 and no
                // completion message.
                if (intCount <= 0) return;

                //3.recalculate
                if (!MyClass.CostClass.CaculateAllCost(MyClass.gConst.MSG_ID_RECALCULATE_COST, null, false, null, this)) return;

                // Reached only when rows were flagged and CaculateAllCost, which receives this
                // window, returned true.
                ShowProgressBar(100);
                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11497"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Restores the cursor and button on every path, including the early returns above.
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }
        public void ShowProgressBar(double dblProgress)
        {
            // Depends on mDelegateProgressBar being created in InitCtrls; Invoke waits until the
            // value is set.
            progressBar.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
            }
            else
            {
                progressBar.Visibility = Visibility.Hidden;
            }
        }
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);


        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raising Click on the select button makes a double-click on the text box open the
            // same category dialog.
            txtCategory.Dispatcher.Invoke(() =>
            {
                btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            });
        }
        private void chkSpecifyCateogry_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad) return;
            spCateogry.Visibility = Visibility.Visible;
        }
        private void chkSpecifyCateogry_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad) return;
            spCateogry.Visibility = Visibility.Hidden;
        }

        private void chkSpecifyDate_Checked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad) return;
            dateStart.Visibility = Visibility.Visible;
        }
        private void chkSpecifyDate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad) return;
            dateStart.Visibility = Visibility.Hidden;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // From now on the check box handlers toggle the date picker and category panel.
            mblnFirstTimeLoad = false;
        }
        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoodsFolder.CategoryWindow mCategoryWindow = new GoodsFolder.CategoryWindow();
                mCategoryWindow.Owner = (RecalculateCostWindow)Window.GetWindow(this);
                mCategoryWindow.ReceiveData(MyClass.gConst.MSG_ID_RECALCULATE_COST);
                mCategoryWindow.ShowDialog();

                // ShowDialog blocks until the dialog closes, and the choice is then read from
                // global variables rather than from the dialog itself.
                mstrCurCategoryID = MyClass.gVar.CategoryID;
                mstrCurCategoryName = MyClass.gVar.CategoryName;
                mintCurCategoryLevel = MyClass.gVar.CategoryLevel;
                // Both branches show the text box; only a non-null name refreshes its text with
                // the full category path.
                if (mstrCurCategoryName != null)
                {
                    txtCategory.Text = MyClass.GoodsClass.GetCategoryFullPath(mstrCurCategoryID, mstrCurCategoryName, mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
