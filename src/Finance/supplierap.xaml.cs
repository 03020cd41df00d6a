/*
 * Shows a supplier payables summary: for each supplier of the current owner it queries an opening
 * balance before the From date, plus debits and credits inside the date range, and, when
 * multi-currency purchasing is on, the same figures converted by exchange rate. The constructor
 * sets up the controls and permissions and then raises a search click, which runs RefreshGrid:
 * LoadDataFromDB fills the whole result into mDataSet, ShowCurPage copies one page of it into the
 * grid, and the totals bar is filled from the same data set. Paging works in memory over
 * mDataSet.Tables[0], so changing page or page size does not query the database again. The
 * supplier combo box loads its list lazily into mcolSuppliers and filters it as the user types,
 * and mblnFirstTimeLoad stays true until the first Loaded event, so the check box and page size
 * handlers write no settings during set-up.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace seltalor.Finance
{
    /// <summary>
    /// SupplierAP.xaml 的互動邏輯
    /// </summary>
    public partial class SupplierAP : UserControl
    {
        /// <summary>
        /// Index of the grid column that holds the view-statement image; Permission shows or
        /// collapses this column, so it must match the column order defined in the XAML.
        /// </summary>
        private const int COL_INDEX_VIEW = 0;

        /// <summary>
        /// Supplier list bound to cboSupplier; LoadSuppliers refills it from the shared in-memory
        /// supplier cache, and the key and mouse handlers filter it while the user types.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Holds the full, unpaged query result; Tables[0] (filled as "data") is the single source
        /// for paging, the totals bar and the Excel export.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// Paging state: the current page is 1-based, and mintTotalPage and mintTotal are
        /// recomputed by ShowCurPage and LoadDataFromDB, so the page buttons only change the
        /// current page and let ShowCurPage clamp it.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        private int mintTotalPage;
        private int mintTotal;
        /// <summary>
        /// Row id of the supplier selected in the grid, kept up to date by grd_SelectionChanged and
        /// used by a double-click; null when nothing is selected.
        /// </summary>
        private string mstrSupplierID;

        /// <summary>
        /// Matches the signature of DependencyObject.SetValue, so the progress bar's SetValue can
        /// be invoked through the dispatcher with the property and the new value.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        /// <summary>
        /// Last key event seen by cboSupplier_KeyUp, replayed by the combo box's mouse handler to
        /// filter the list again when it is opened by clicking.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearch;
        /// <summary>
        /// Static, so all instances share it; each InitCtrls call rebinds it to the progress bar of
        /// the instance being set up.
        /// </summary>
        private static SupplierAP.UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// True from construction until the first Loaded event; settings handlers check it so that
        /// values applied during set-up are not written back to the settings store.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        public SupplierAP()
        {
            try
            {
                InitializeComponent();
                // Passing false does not touch the progress bar delegate, which InitCtrls creates
                // only afterwards.
                SetProgressBarVisible(false);
                InitCtrls();
                Permission();
                // The grid and bottom bar start hidden; LoadDataFromDB shows them once the date
                // checks pass.
                SetCtrlsVisible(false);
                // Raising the click runs the same path as the Search button, so the first page of
                // data is loaded as soon as the control is built.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Forces a reload of the supplier list from the database and rebinds the combo box.
            LoadSuppliers(true, true);
        }

        public void ShowProgressBar(double dblProgress)
        {
            // Runs SetValue(RangeBase.ValueProperty, dblProgress) on the UI thread at Background
            // priority; the delegate must have been created by InitCtrls before this is called.
            Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { System.Windows.Controls.Primitives.RangeBase.ValueProperty, dblProgress });
        }

        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                this.progressBar.Visibility = Visibility.Visible;
                // Resets the bar to zero each time it is shown, so a new run does not start from
                // the previous run's value.
                this.ShowProgressBar(0);
            }
            else
            {
                this.progressBar.Visibility = Visibility.Collapsed;
            }
        }

        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the layout space reserved, so the page
                    // does not shift when the results appear.
                    grd.Visibility = Visibility.Hidden;
                    spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }

                // Fills the shared supplier cache (reloading it from the database when
                // blnReloadData is true); the combo box is rebound and the refresh flag cleared
                // only when this reports success.
                if (sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    // Copies the cached suppliers into mcolSuppliers and attaches them to
                    // cboSupplier.
                    sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    gVar.NeedRefreshSupplier_SupplierDue = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    // The wait cursor is cleared in finally so that a failed load does not leave
                    // it stuck.
                    Mouse.OverrideCursor = null;
                }
            }
        }

        private void Permission()
        {
            try
            {
                // Export is available to administrators and to users with the export flag set to
                // 1; any other value hides the button.
                if (gVar.gUser.SupplierDueExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
                // The view column follows the same rule that ViewDetail checks again before
                // opening a statement.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SupplierStatementView == 1)
                {
                    grd.Columns[COL_INDEX_VIEW].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[COL_INDEX_VIEW].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    
        private void InitCtrls()
        {
            try
            {

                // Once the flag is set it stays set here; NeedReloadCS is only asked when no
                // reload is already pending.
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = sysFun.NeedReloadCS(false);
                }

                // Fills the page size list and selects the value stored for this screen and user,
                // falling back to the default page size when none is stored.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_AP, "PAGE_SIZE", MyClass.gConst.DEFAULT_PAGE_SIZE.ToString()), 500);
                // No selection (for example, a stored value that is not in the list) falls back to
                // the default, so mintPageSize is never left unset.
                if (cboPageSize.SelectedValue == null)
                {
                    mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    mintPageSize = Convert.ToInt32(cboPageSize.SelectedValue);
                }

                // AddDays(1 - Day) moves back to the first of the current month, keeping the time
                // of day: on the 17th it adds -16 days. The To date is today.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;

                // The setting defaults to "1", so arrears-free suppliers are hidden unless the
                // user unchecked the box before; a non-numeric stored value throws here, and the
                // catch then skips the remaining steps, including the progress bar set-up.
                int intResult = Convert.ToInt32(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_AP, "HIDE_NO_ARREARS", "1"));
                if (intResult == 1)
                {
                    // Setting IsChecked raises the Checked or Unchecked handler, which does
                    // nothing while mblnFirstTimeLoad is still true.
                    chkHideNoArrears.IsChecked = true;
                }
                else
                {
                    chkHideNoArrears.IsChecked = false;
                }

                // Binds the shared delegate to this instance's progress bar; ShowProgressBar
                // relies on it.
                mDelegateProgressBar = new SupplierAP.UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Hidden;
                this.ShowProgressBar(0);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled while the query runs so that a second click cannot start
                // another search; the finally block enables it again even when the query fails.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                RefreshGrid(true, true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Clears the supplier refresh flag even when the search fails.
                gVar.NeedRefreshSupplier_SupplierDue = false;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Refuses to export an empty result with a localized message; the range dates and
                // the totals bar text are passed through as already shown on screen.
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                string strDate1 = gFun.FormatDate(dateFrom.SelectedDate.Value);
                string strDate2 = gFun.FormatDate(dateTo.SelectedDate.Value);
                ExcelHelper.ExportARAP(false, mDataSet, strDate1, strDate2, txtTotalBeginning.Text, txtTotalDebit.Text, txtTotalCredit.Text, txtTotalBalance.Text, txtCurrencyCodeTotal.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // The hosting window must be a MainWindow, because tabs are opened through it; with
            // any other host the cast throws.
            MainWindow mWin = (MainWindow)Window.GetWindow(this);
            mWin.OpenTab(sender, e, intMsgID);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip so it does not stay open after the pointer leaves the
            // grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {

                // The double-click acts on the row recorded by grd_SelectionChanged; with no
                // selection it does nothing.
                if (mstrSupplierID == null) return;

                ViewDetail(sender, e, mstrSupplierID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box runs the same search as the button.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        private void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string SQLCmd;
            string strSQLWhere = null, strSQLJoin;
            string strDateFrom = null;
            string strDateTo = null;

            try
            {
                string strKeywords;

                // Both dates are required; a missing one shows a message and returns before
                // mDataSet is cleared, so the grid keeps the previous result.
                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                else
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }

                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                else
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }

                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // A From date later than the To date is rejected the same way, before any
                    // query is built.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                // Clear removes the rows but keeps the tables, so the Fill below loads into the
                // existing "data" table.
                mDataSet.Clear();
                this.SetCtrlsVisible(true);

                // Dates are compared as 'YYYY-MM-DD' strings, so times are ignored and ranges are
                // whole days. Beginning is the supplier's initial due plus every valid movement
                // before the From date; debit and credit take only the listed document types
                // inside the range, with both ends included. Each amount goes through MySQL FORMAT
                // with the configured decimal places and locale, so the columns arrive as
                // formatted text.
                SQLCmd = "select distinct customer_supplier.row_id,customer_supplier.cs_code,customer_supplier.cs_name,customer_supplier.currency_id ";
                SQLCmd += ",FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and "
               + " DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<" + gFun.SngQuote(strDateFrom) + ")," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as "
               + " beginning "
               ;

                SQLCmd += ",FORMAT((select ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and money_io.voucher_type_id in ("
                        + MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + "," + MyClass.gConst.DOC_TYPE_RI_SHIPPING.ToString() + ") and "
                        + "DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as "
                        + " debit "
                        ;

                // Return, payment and order-deposit rows are summed negated, so a payment stored
                // with a negative due_added appears here as a positive credit.
                SQLCmd += ",FORMAT((select ifnull(sum(-money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and "
                  + " money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_PR.ToString() + "," + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString() + "," + MyClass.gConst.DOC_TYPE_PO_DEPOSITE.ToString() + ") and "
                  + "DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as "
                  + " credit "
                  ;

                // Empty placeholder column; FinanceClass.CalculateBalanceARAP fills the balance
                // after the fill.
                SQLCmd += ",'' balance ";

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    SQLCmd += ",currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new ";
                    // STRCMP returns 0 when the code and symbol are equal, which selects the false
                    // branch: code "USD" with symbol "$" gives "USD $", while code "EUR" with
                    // symbol "EUR" gives "EUR " with only the code.
                    SQLCmd += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";

                    // The _pri columns repeat beginning, debit and credit with each amount
                    // multiplied by its exchange rate (the opening due by the supplier's initial
                    // rate), giving primary-currency figures next to the supplier-currency ones.
                    SQLCmd += ",FORMAT((select customer_supplier.initial_due*customer_supplier.initial_ex_rate + ifnull(sum(money_io.due_added*money_io.ex_rate), 0) from money_io where money_io.is_valid = 1 and money_io.customer_supplier_id = customer_supplier.row_id and "
                   + " DATE_FORMAT(money_io.voucher_date, '%Y-%m-%d') < " + gFun.SngQuote(strDateFrom) + ")," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as "
                   + " beginning_pri ";

                    SQLCmd += ",FORMAT((select ifnull(sum(money_io.due_added*money_io.ex_rate),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and "
                            + " money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + ", " + MyClass.gConst.DOC_TYPE_RI_SHIPPING.ToString() + ") and "
                            + " DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") as "
                            + " debit_pri "
                            ;

                    SQLCmd += ",FORMAT((select ifnull(sum(-money_io.due_added*money_io.ex_rate),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id and "
                      + " money_io.voucher_type_id in (" + MyClass.gConst.DOC_TYPE_PR.ToString() + "," + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString() + "," + MyClass.gConst.DOC_TYPE_PO_DEPOSITE.ToString() + ") and "
                      + " DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.SysPara.AmountDP + "," + gFun.GetMySQLLocale() + ") "
                      + " as credit_pri "
                      ;

                    SQLCmd += ",'' balance_pri ";

                }
                else
                {
                    // Without multi-currency purchasing, every row gets the same primary-currency
                    // code and symbol as quoted literals, so the later steps see the same currency
                    // columns in both modes.
                    SQLCmd += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    SQLCmd += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    SQLCmd += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol());
                    SQLCmd += " as currency_code_and_symbol ";

                }

                strSQLJoin = " from customer_supplier ";
                SQLCmd += strSQLJoin;

                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    // A left join keeps suppliers whose currency_id has no matching currency row;
                    // their currency columns come back null.
                    SQLCmd += " left join currency on customer_supplier.currency_id=currency.row_id ";
                }

                // Only records of the current owner whose type is supplier or
                // customer-and-supplier are included.
                strSQLWhere = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID + "  and (type=" + MyClass.gConst.TYPE_SUPPLIER.ToString() + " or type=" + MyClass.gConst.TYPE_CUSTOMER_AND_SUPPLIER.ToString() + ")";
                // A supplier picked from the list filters by exact row id; text typed without a
                // match falls back to a name LIKE filter.
                if (cboSupplier.SelectedValue != null)
                {
                    strSQLWhere += " and customer_supplier.row_id=" + cboSupplier.SelectedValue.ToString();
                }
                else if (cboSupplier.Text.Trim().Length > 0)
                {
                    strSQLWhere += " and customer_supplier.cs_name like " + gFun.SqlLike(cboSupplier.Text.Trim());
                }

                strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    // Keywords are matched against name, code, tax number and description, and a
                    // match in any one of them is enough.
                    strSQLWhere += " and (customer_supplier.cs_name like " + gFun.SqlLike(strKeywords) + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords) + " or customer_supplier.invoice_tax_no like " + gFun.SqlLike(strKeywords) + " or customer_supplier.description like " + gFun.SqlLike(strKeywords) + ")";
                }

                SQLCmd += strSQLWhere;

                // The HAVING clause refers to the beginning, debit and credit aliases, so
                // suppliers whose three figures are all zero are dropped only while the box is
                // checked.
                if (chkHideNoArrears.IsChecked == true)
                {
                    SQLCmd += " group by customer_supplier.row_id";
                    SQLCmd += " having beginning!=0 || debit!=0 || credit!=0";
                }

                SQLCmd += " order by customer_supplier.cs_code asc ";

                MySqlDataAdapter sqlda = new MySqlDataAdapter(new MySqlCommand(SQLCmd, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD });
                // Every matching supplier is loaded at once; ShowCurPage pages this table in
                // memory.
                sqlda.Fill(mDataSet, "data");

                FinanceClass.CalculateBalanceARAP(false, mDataSet);
                // mintTotal counts rows after the balance step and drives the page count in
                // ShowCurPage.
                mintTotal = mDataSet.Tables[0].Rows.Count;
                // Clearing this flag stops uc_Loaded from running the search again when the tab is
                // shown.
                gVar.NeedRefreshData_SupplierDue = false;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void ViewDetail(object sender, MouseButtonEventArgs e, string strSupplierID)
        {
            try
            {

                // Without the permission the call returns silently, matching the hidden view
                // column.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SupplierStatementView == 1)
                {
                    if (!dateFrom.SelectedDate.HasValue)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                        return;
                    }
                    string strDate1 = gFun.FormatDate(dateFrom.SelectedDate.Value);


                    if (!dateTo.SelectedDate.HasValue)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                        return;
                    }
                    string strDate2 = gFun.FormatDate(dateTo.SelectedDate.Value);
                    MainWindow mWin = (MainWindow)Window.GetWindow(this);
                    // Opens the supplier statement tab for this supplier with the same date range
                    // shown here; -1 is passed through to MainWindow.OpenTab as it stands.
                    mWin.OpenTab(sender, e, MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, -1, strSupplierID, strDate1, strDate2);

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag, when set, is passed as the supplier id, so the view column works
            // without selecting the row first.
            if ((sender as Image).Tag != null)
            {
                ViewDetail(sender, e, (sender as Image).Tag.ToString());
            }
        }

        private void cboSupplier_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // A Return key press is also handled by cboSupplier_KeyUp, which may raise the
                // search again after this one.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // ShowCurPage clamps the page into the valid range, so these handlers only need to set
            // the target.
            this.mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else
            {
                // At page 1 nothing is redrawn; a value below 1 is only corrected.
                if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
            else
            {
                // At or past the last page the page is pinned to the last one without a redraw.
                mintCurPage = mintTotalPage;
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad == true)
                {
                    mblnFirstTimeLoad = false;
                    // Focus goes to the From date only on the first load, not each time the tab is
                    // shown again.
                    dateFrom.Focus();
                }

                // Another screen can set this flag to ask for fresh data; LoadDataFromDB clears it
                // after a successful fill.
                if (gVar.NeedRefreshData_SupplierDue == true)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Set in finally so that settings writes are enabled from now on even if the
                // refresh failed.
                mblnFirstTimeLoad = false;
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show numbers that continue across pages: on page 3 with 50 rows per
            // page, the first row is numbered 0 + 1 + 2 * 50 = 101.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnSearchDb = false;

            try
            {
                // Stored for the mouse handler, which filters again with the last non-Return key.
                this.mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    bool blnTextMatch = sysFun.cboCSTextMatch(sender, mcolSuppliers);
                    // Return with no selection, or with text that does not match the selected
                    // supplier, filters the list instead of searching; only a matching selection
                    // runs the search.
                    if ((sender as ComboBox).SelectedValue == null || blnTextMatch == false)
                    {
                        blnSearchDb = true;
                    }
                    else if (blnTextMatch == true)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                        return;
                    }
                }
                else
                {
                    // For other keys the list is filtered only when the text is empty, which shows
                    // the full list again.
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnSearchDb = true;
                    }
                    else
                    {
                        blnSearchDb = false;
                    }
                }

                if (blnSearchDb)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        // Loads the list on first use, using the customer combo box reload flag to
                        // decide whether to go to the database.
                        LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // Reloads when the shared or local list is empty or either refresh flag is set, so
                // clicking the combo box picks up supplier changes made elsewhere.
                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_SupplierDue || gVar.NeedReloadSupplier) {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }
                // Binds the list only when nothing is bound, or the box is empty with no typed
                // text, so a filtered list is not replaced.
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0)) {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                // With no selection, the last typed filter is applied again so the opened
                // drop-down matches the text already in the box.
                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch != null && mLastKeyEventSearch.Key != Key.Return) {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                }

            }
            catch (Exception ex){
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try {

                // Closes the shared tooltip so it does not stay open after the selection changes.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null) {
                    // Rows are DataRowView because the grid is bound to a DataTable DefaultView in
                    // ShowCurPage.
                    DataRowView drv = (System.Data.DataRowView)grd.SelectedItem;
                    mstrSupplierID = drv.Row["row_id"].ToString();
                } else {
                    mstrSupplierID = null;
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            
        }

        private void chkHideNoArrears_Checked(object sender, RoutedEventArgs e)
        {
            // Skipped during set-up, where InitCtrls sets IsChecked from the stored value; writing
            // it back then would be redundant.
            if (this.mblnFirstTimeLoad == true)
            {
                return;
            }
            // Only the setting is saved; the grid keeps its data until the next search applies the
            // new filter.
            sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_AP, "HIDE_NO_ARREARS", "1");
            
        }

        private void chkHideNoArrears_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad == true)
            {
                return;
            }
            sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_AP, "HIDE_NO_ARREARS", "0");
        
        }

        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mblnFirstTimeLoad == false && this.mDataSet != null)
            {
                // A new page size always restarts at page 1, so the current page cannot point past
                // the new page count.
                mintCurPage = 1;
          
                    if (cboPageSize.SelectedValue == null)
                    {
                        mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                    }
                    else
                    {
                        mintPageSize = Convert.ToInt32(cboPageSize.SelectedValue);
                        // Only a real selection is saved; the null case uses the default size
                        // without changing the stored setting.
                        sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_AP, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
          
                this.ShowCurPage(mintCurPage);
            }
        }

        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            // ShowCurPage sets the override cursor back to null in its finally block, so the wait
            // cursor set here is gone before the totals bar is computed.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Each refresh starts again at the first page.
                this.mintCurPage = 1;
                this.LoadDataFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);
                this.ShowCurPage(mintCurPage);
                // The totals are computed from the whole data set, not only from the visible page.
                FinanceClass.ShowTotalBarOnARAP(false, mDataSet, txtTotalBeginning, txtTotalDebit, txtTotalCredit, txtTotalBalance, txtCurrencyCodeTotal);
                SetProgressBarVisible(false);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void ShowCurPage(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
   
                txtTotalRecords.Text = System.Convert.ToString(mintTotal);

                // Page count rounds up and is at least 1: 101 rows at 50 per page gives 2, plus 1
                // for the remainder, which makes 3 pages, and 0 rows still gives 1 page.
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // Clamping here lets every caller pass any page number; the result is written back
                // to mintCurPage.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Navigation buttons are hidden rather than disabled: all four for a single page,
                // First and Previous on page 1, and Next and Last on the last page.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                            DataTable dt;
                            // Zero-based offset of the first row of the page: page 3 at 50 per
                            // page starts at row 100.
                            int intBeginRecord = mintPageSize * (intCurPage - 1);
                            if (intBeginRecord < 0)
                            {
                                intBeginRecord = 0;
                            }
                            // Copies that slice of the full table into a new table, so the grid
                            // only ever holds one page.
                            dt = gFun.DataTablePaging(mDataSet.Tables[0], intBeginRecord, mintPageSize);

                            grd.ItemsSource = dt.DefaultView;
                }
                else
                {
                    // An empty result unbinds the grid, so no rows from a previous search stay
                    // visible.
                    grd.ItemsSource = null;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
