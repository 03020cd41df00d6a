/*
 * Lists sales-order detail lines with ordered, shipped and unshipped quantities, filtered by order
 * date, ship date, keywords, customer and shipping status. A search builds a MySQL query from the
 * system parameters and the filter controls, fills mDataSet, and totals the quantities.
 * ShowCurPage then cuts the cached table into pages for the grid. The paging buttons and the
 * page-size box only re-slice that cache and never query again. The customer box fills lazily from
 * a shared in-memory customer cache. Clicking a row's images or double-clicking a row opens its
 * sales order in a main-window tab, in edit or view mode according to the user's rights.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Sale
{
    /// <summary>
    /// SOFollowUp.xaml 的交互逻辑
    /// </summary>
    public partial class SOFollowUp : UserControl
    {
        // so list query
        const int INDEX_CUSTOMER_PO_NO             = 6;
        /// <summary>
        /// Positions in grd.Columns, so they must follow the grid's column order; every visibility
        /// or header change here addresses columns by these numbers.
        /// </summary>
        const int INDEX_MODEL                      = 9;
        const int INDEX_SPEC                       = 10;
        const int INDEX_BRAND                      = 11;
        const int INDEX_BARCODE                    = 12;

        /// <summary>
        /// Price-related columns; SetVisibleForShowPrice collapses them all and reopens some only
        /// when Show price is checked.
        /// </summary>
        const int INDEX_CURRENCY                   = 18;
        const int INDEX_EX_RATE                    = 19;
        const int INDEX_UNIT_PRICE                 = 20;
        const int INDEX_OFF                        = 21;
        const int INDEX_DISC_PRICE                 = 22;
        const int INDEX_AMOUNT                     = 23;
        const int INDEX_TAX_RATE                   = 24;
        const int INDEX_TAX_INCLUSIVE_PRICE        = 25;
        const int INDEX_TAXED_AMOUNT               = 26;

        /// <summary>
        /// First of five consecutive user-defined goods columns; InitCtrls walks indexes 28 to 32
        /// by incrementing from here.
        /// </summary>
        const int INDEX_UDF1                       = 28;


        /// <summary>
        /// Customers bound to cboCustomer, copied from the shared customer cache by LoadCustomers;
        /// it stays empty until the first load is triggered by a key or mouse event.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Full result of the last search, in table 0 named "data"; paging, totals, export and the
        /// own-voucher permission check all read it.
        /// </summary>
        DataSet mDataSet = new DataSet();
        /// <summary>
        /// Last key event from the customer box, kept so a later mouse press can replay the same
        /// filtering.
        /// </summary>
        System.Windows.Input.KeyEventArgs mLastKeyEventSearchCustomer = null;

        /// <summary>
        /// One-based current page; ShowCurPage clamps it into 1..mintTotalPage and writes the
        /// clamped value back.
        /// </summary>
        int mintCurPage = 1;
        int mintTotalPage;
        /// <summary>
        /// Row count of the last search, which drives the page count.
        /// </summary>
        int mintTotal;
        int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// True until the first Loaded event; while true the page-size handler does nothing, and
        /// the first Loaded uses it to start the initial search.
        /// </summary>
        bool mblnFirstTimeLoad = true;
        CurrencyClass moCurrency = new CurrencyClass();

        /// <summary>
        /// soid of the selected grid row, or null when no row is selected; read by the double-click
        /// handler.
        /// </summary>
        string mstrSOID;
        
        /// <summary>
        /// Set from the checkbox at query time, so export uses the setting of the last search, not
        /// the checkbox's current state.
        /// </summary>
        int mintIsShowPrice;//0=> 不显示金额  1=>显示金额

        /// <summary>
        /// Builds the controls and permissions and starts with the result area hidden; the first
        /// search happens on Loaded.
        /// </summary>
        public SOFollowUp()
        {
            try
            {
                InitializeComponent();
                InitCtrls();

                // Must come after InitCtrls, which restores chkShowPrice from the per-user setting
                // that this method reads.
                SetVisibleForShowPrice();

                Permission();

                // Grid and bottom bar stay hidden until ShowCurPage shows them after a search.
                SetVisible(false);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Context-menu refresh forces the customer cache to reload from the database, unlike the
        /// lazy loads triggered by typing or clicking.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and bottom bar keep their layout space
        /// while hidden.
        /// </summary>
        void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    this.grd.Visibility = Visibility.Visible;
                    this.spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Visibility = Visibility.Hidden;
                    this.spBottom.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Any change before the first Loaded event is ignored, which covers the selection
        /// InitCtrls makes before any data exists. Afterwards a new size resets to page 1 and
        /// re-slices the cached result without querying. A null selection falls back to 500.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.mblnFirstTimeLoad)
            {
                mintCurPage = 1;
                if (this.cboPageSize.SelectedValue ==null)
                {
                    mintPageSize = 500;
                }
                else
                {
                    mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                    if (cboPageSize.SelectedValue != null)
                    {
                        // Stores the chosen size per user under message ID 53, the same key
                        // InitCtrls reads at startup.
                        sysFun.WriteIniByMsgIDAndUser(53, "PAGE_SIZE", this.cboPageSize.SelectedValue.ToString());

                    }
                }
                ShowCurPage(mintCurPage);
            }
        }


        /// <summary>
        /// Return with text that matches a customer raises the search. Return without a selection
        /// or match, or any key that leaves the text empty, runs the customer filtering. Other keys
        /// with text present do nothing here.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool mblnIsEmpty = false;
            try
            {
                // Stored before any branch so the mouse-down handler can replay a non-Return key
                // later.
                mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)
                {
                    bool blnIsMatch = sysFun.cboCSTextMatch(sender, this.mcolCustomers);

                    if (((sender as System.Windows.Controls.ComboBox).SelectedValue == null) || !blnIsMatch)
                    {
                        mblnIsEmpty = true;
                    }
                    else if (blnIsMatch)
                    {
                        // Returns at once after starting the search so no filtering runs on the
                        // matched text.
                        btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        return;
                    }
                }
                else if ((sender as System.Windows.Controls.ComboBox).Text.Trim().Length <= 0)
                {
                    mblnIsEmpty = true;
                }
                else
                {
                    mblnIsEmpty = false;
                }
                if (mblnIsEmpty)                    
                {
                    // First use loads the list lazily, reloading from the database only when the
                    // global reload flag is set.
                    if (this.mcolCustomers.Count == 0)//加载所有数据
                    {
                        this.LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }
                    // Filtering is skipped when loading still left the list empty.
                    if (this.mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, this.mcolCustomers);
                    }
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Loads customers into the shared cache, from the database when blnReloadData is true,
        /// then copies them into mcolCustomers and binds them to cboCustomer. The refresh flag is
        /// cleared only when the load reports success. The wait cursor is reset in finally, even
        /// after an exception.
        /// </summary>
        void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData=false)
        {
            try
            {                
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                }
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(this.cboCustomer, ref this.mcolCustomers
                                                    , true, false, false, true);
                    gVar.NeedRefreshCustomer_SO_FOLLOW_UP = false;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally 
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Runs before the drop-down opens. It reloads when either list is empty or a refresh or
        /// reload flag is pending.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || this.mcolCustomers.Count == 0
                    || gVar.NeedRefreshCustomer_SO_FOLLOW_UP || gVar.NeedReloadCustomerComboBox)
                {
                    //Populate by Search Result, otherwise, click dropdown will reload data.
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // Rebinds only when unbound, or when the list is empty and no text is typed, so a
                // typed filter that matched nothing is not replaced with the full list.
                if (this.cboCustomer.ItemsSource == null
                    || (this.cboCustomer.Items.Count == 0 && this.cboCustomer.Text.Trim().Length <= 0))
                {
                    this.cboCustomer.ItemsSource = this.mcolCustomers;
                }

                // Replays the last non-Return key filter when nothing is selected, so the opened
                // list shows the filtered customers.
                if ((this.cboCustomer.SelectedValue == null)
                     && (this.mLastKeyEventSearchCustomer != null)
                     && (this.mLastKeyEventSearchCustomer.Key != Key.Return)
                    )
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, this.mLastKeyEventSearchCustomer, this.mcolCustomers);
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// The export button appears only with the follow-up export right or admin rights;
        /// Collapsed removes its space from the layout.
        /// </summary>
        void Permission()
        {
            try
            {
                if (gVar.gUser.SoFollowUpExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Collapses every price column first, then reopens columns from the checkbox and system
        /// parameters. For example, with the box checked, sales tax on and line discount off, this
        /// shows unit price, tax rate, tax-inclusive price and taxed amount. Amount and discount
        /// stay hidden because amount is shown only without sales tax.
        /// </summary>
        void SetVisibleForShowPrice()
        {
            try
            {
                grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_OFF].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_INCLUSIVE_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAXED_AMOUNT].Visibility = Visibility.Collapsed;

                if (chkShowPrice.IsChecked == true)
                {
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;

                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        grd.Columns[INDEX_OFF].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Visible;
                    }

                    // With sales tax the three tax columns replace the plain amount column; the
                    // two are never shown together.
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_INCLUSIVE_PRICE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAXED_AMOUNT].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    }

                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
                    }

                    // The currency column is shown only when a primary currency code is
                    // configured, whatever the multi-currency setting.
                    if (gVar.PrimaryCurrency.CurrencyCode!=null && gVar.PrimaryCurrency.CurrencyCode.Length > 0)
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Sets filter defaults, the page size and the show-price state, and shows or hides grid
        /// columns from the system parameters. It runs once from the constructor before any data is
        /// loaded.
        /// </summary>
        void InitCtrls()
        {
            try
            {
                // Only checks for a reload when none is already pending, so an existing reload
                // request is never cleared here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

                EmployeeClass.cboLoadEmployee(cboSales, -1, null, true, true, true, true);

                // Restores the per-user page size saved under message ID 53, defaulting to "500";
                // the parse below throws if nothing ends up selected.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(53, "PAGE_SIZE", "500"), 500);
                this.mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                // Start date about six months back, moved toward the start of the month by
                // subtracting today's day number minus one.
                this.dateFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);

                this.cboOrderStatus.ItemsSource = gVar.lstSalesOrderStatus;
                // Defaults the status filter to lines not yet fully shipped.
                this.cboOrderStatus.SelectedValue = gConst.STATUS_NOT_DONE.ToString(); 

                // Shows or hides the barcode, brand, model and spec columns according to the
                // system parameters.
                sysFun.SetVisibleGridForItemBase(this.grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    this.grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_CUSTOMER_PO_NO].Visibility = Visibility.Collapsed;
                }

                // Restores the per-user show-price choice; a missing value defaults to 0, which
                // leaves the box unchecked.
                if (sysFun.ReadIniByID("SHOW_PRICE", gVar.gUser.UserID.ToString(), 0) == 1)
                {
                    this.chkShowPrice.IsChecked = true;
                }
                else
                {
                    this.chkShowPrice.IsChecked = false;
                }

                // Each of the five user-defined columns is shown, with its configured name as
                // header, only when that field is enabled; index steps from 28 to 32.
                int index = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }
                index++;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }
                index++;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }
                index++;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }
                index++;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// Computes the page count as the ceiling of mintTotal divided by mintPageSize, with a
        /// minimum of one. For example, 1234 rows at 500 per page gives 2 with remainder 234, so 3
        /// pages; 0 rows gives 1 page. It then clamps the requested page, sets the navigation
        /// buttons, and binds that slice of mDataSet.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // The clamped value is kept in mintCurPage.
                if (intCurPage < 1)
                    intCurPage = 1;
                if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;
                mintCurPage = intCurPage;

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // With a single page every navigation button is hidden. The first page hides First
                // and Prev, the last page hides Next and Last, and middle pages show all four.
                if (mintTotalPage <= 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intCurPage == 1)
                    {
                        this.btnFirstPage.Visibility = Visibility.Hidden;
                        this.btnPrevPage.Visibility = Visibility.Hidden;
                        this.btnNextPage.Visibility = Visibility.Visible;
                        this.btnLastPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (intCurPage > 1 && intCurPage < mintTotalPage)
                        {
                            this.btnFirstPage.Visibility = Visibility.Visible;
                            this.btnPrevPage.Visibility = Visibility.Visible;
                            this.btnNextPage.Visibility = Visibility.Visible;
                            this.btnLastPage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.btnFirstPage.Visibility = Visibility.Visible;
                            this.btnPrevPage.Visibility = Visibility.Visible;
                            this.btnNextPage.Visibility = Visibility.Hidden;
                            this.btnLastPage.Visibility = Visibility.Hidden;
                        }
                    }
                }

                int intBeginIndex, intEndIndex;
                // Zero-based first row of the page: page 3 at 500 rows per page starts at row 1000
                // and, with 1234 rows, shows rows 1000 to 1233.
                intBeginIndex = mintPageSize * (intCurPage - 1);
                if (intBeginIndex < 0)
                {
                    intBeginIndex = 0;
                }
                intEndIndex = intBeginIndex + mintPageSize - 1;
                if (intEndIndex > this.mDataSet.Tables[0].Rows.Count - 1)
                {
                    intEndIndex = this.mDataSet.Tables[0].Rows.Count - 1;
                }
                if (this.mintTotal > 0)
                {
                    // DataTablePaging receives the start row and page size; the grid binds to the
                    // default view of the slice it returns.
                    grd.ItemsSource = gFun.DataTablePaging(mDataSet.Tables[0], intBeginIndex, mintPageSize).DefaultView;
                }
                else
                {
                    // An empty result unbinds the grid; the grid is still made visible below.
                    grd.ItemsSource = null;
                }

                SetVisible(true);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// The navigation handlers rely on ShowCurPage to clamp and redraw. Prev on page 1 and Next
        /// on the last page return without redrawing.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            else
            {
                if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
        }

        /// <summary>
        /// Disables the button while working so a second click or Enter cannot start an overlapping
        /// query. It always restarts at page 1.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                btnSearch.IsEnabled = false;
                mintCurPage = 1;
                SetVisible(false);
                // Recomputed before the query so the visible price columns match the fields
                // LoadDataFromDB selects for the same checkbox state.
                SetVisibleForShowPrice();
                LoadDataFromDB();

                ShowCurPage(mintCurPage);


            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Exports the whole cached result, not just the current page. An empty result shows a
        /// message instead of exporting.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.mDataSet.Tables[0].Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;   // Hour glass

                // Totals are passed as the already formatted strings from the summary boxes;
                // mintIsShowPrice comes from the last query.
                ExcelHelper.ExportSOFollowUp(this.mDataSet
                                          , txtTotalOrderQty.Text, txtTotalShippedQty.Text, txtTotalUnshippedQty.Text
                                          , mintIsShowPrice);

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;   // Hour glass
            }
        }

        /// <summary>
        /// Opens a main-window tab for the given message ID; the cast throws when the control is
        /// not hosted in a MainWindow.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow mw = ((MainWindow)Window.GetWindow(this));
            mw.OpenTab(sender, e, intMsgID, -1, null, null, null, null, null,null);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Admins may always edit. Users without the SbEdit right may not. Users allowed to edit
        /// others' vouchers may. Otherwise the first row on the current page whose soid matches
        /// decides, through the has_right_edit column the query computed. No match or any exception
        /// gives false.
        /// </summary>
        bool HasRightModifyVoucher(string strSBID)
        {
            bool blnCanModify = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnCanModify = true;
                    return (true);
                }
                else
                {
                    if (gVar.gUser.SbEdit != 1)
                        return (false);
                    else
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnCanModify = true;
                            return (true);
                        }
                        else//just can modify your self voucher
                        {
                            int intBeginIndex, intEndIndex;
                            // Same page range as ShowCurPage: page 2 at 500 per page scans rows
                            // 500 to 999, capped at the last row.
                            intBeginIndex = mintPageSize * (mintCurPage - 1);
                            if (intBeginIndex < 0)
                            {
                                intBeginIndex = 0;
                            }
                            intEndIndex = intBeginIndex + mintPageSize - 1;
                            if (intEndIndex > this.mDataSet.Tables[0].Rows.Count - 1)
                            {
                                intEndIndex = this.mDataSet.Tables[0].Rows.Count - 1;
                            }

                            for (int i = intBeginIndex; i <= intEndIndex; i++)
                            {
                                // Only rows on the current page are searched, which covers the
                                // selected row because selection comes from the shown page.
                                if (strSBID == mDataSet.Tables[0].Rows[i]["soid"].ToString())
                                {
                                    if (int.Parse(mDataSet.Tables[0].Rows[i]["has_right_edit"].ToString()) != 1)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        blnCanModify = true;
                                        return (true);
                                    }
                                }
                            }
                        }
                    }
                }
                if (!blnCanModify)
                    return (false);
                return (blnCanModify);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);

                return (false);
            }
        }

        /// <summary>
        /// Does nothing when no row is selected; otherwise it opens the order in edit mode if
        /// HasRightModifyVoucher allows it, else in view mode.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSOID == null)
                {
                    return;
                }
                int oprMode;
                if (HasRightModifyVoucher(mstrSOID))
                {
                    oprMode = gConst.OP_TYPE_EDIT;
                }
                else
                {
                    oprMode = gConst.OP_TYPE_VIEW;
                }
                ViewEdit(sender, e, mstrSOID, oprMode);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Totals ordered and shipped quantities over all cached rows, not just the current page.
        /// Unshipped is the difference of the totals. Lines ordered 10 with 4 shipped and ordered 5
        /// with 7 shipped give 15 and 11, so 4, while the per-line unshipped column would add 6 and
        /// 0.
        /// </summary>
        private void ShowSummary()
        {
            int i;
            decimal decOrderQty, decShippedQty, decTotalOrderQty, decTotalShippedQty;
            try
            {
                decTotalOrderQty = 0;
                decTotalShippedQty = 0;
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    decOrderQty = decimal.Parse(mDataSet.Tables[0].Rows[i]["order_qty_new"].ToString());
                    decTotalOrderQty = decTotalOrderQty + decOrderQty;

                    decShippedQty = decimal.Parse(mDataSet.Tables[0].Rows[i]["shipped_qty_new"].ToString());
                    decTotalShippedQty = decTotalShippedQty + decShippedQty;

                    // Rewrites both date strings in place as culture short dates, so the grid and
                    // the export show the rewritten text.
                    mDataSet.Tables[0].Rows[i]["voucher_date_new"] = gFun.StrToDate(mDataSet.Tables[0].Rows[i]["voucher_date_new"].ToString()).ToShortDateString();
                    mDataSet.Tables[0].Rows[i]["ship_date_new"] = gFun.StrToDate(mDataSet.Tables[0].Rows[i]["ship_date_new"].ToString()).ToShortDateString();
                }

                this.txtTotalOrderQty.Text = gFun.Thousands(decTotalOrderQty,gVar.SysPara.QtyDP);
                this.txtTotalShippedQty.Text = gFun.Thousands(decTotalShippedQty, gVar.SysPara.QtyDP);

                this.txtTotalUnshippedQty.Text = gFun.Thousands(decTotalOrderQty - decTotalShippedQty, gVar.SysPara.QtyDP);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Builds the query from the system parameters and filters, fills mDataSet, then updates
        /// the row count and totals. Selected columns vary with the parameters and the show-price
        /// box, which is why the grid columns are toggled with the same conditions.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strSQLCondition = "";
            try
            {
                if (chkShowPrice.IsChecked == true)
                {
                    mintIsShowPrice = 1;
                }
                else
                {
                    mintIsShowPrice = 0;
                }

                string strKeywords = txtKeywords.Text.Trim();

                // Keywords are also matched against customer contact details; the returned
                // customer IDs are used in an IN clause below, and an empty result adds nothing.
                if (strKeywords.Length > 0)
                {
                    strSQLCondition = sysFun.GetAllCustomerIDByContactInfo(strKeywords);
                }

                // The tag column is "soid-row_id"; ViewEdit takes the part before the first '-' as
                // the order ID.
                strSQL = "SELECT distinct so_detail.row_id as so_detail_row_id,so_detail.soid,CONCAT(so_detail.soid,'-',so_detail.row_id) as tag";
                strSQL = strSQL + " ,goods.goods_code,goods.goods_name";
                if (gVar.SysPara.EnabledBarcode)
                {
                    strSQL = strSQL + " ,goods.barcode";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL = strSQL + ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledModel)
                {
                    strSQL = strSQL + ",goods.model";
                }
                if (gVar.SysPara.EnabledSpec)
                {
                    strSQL = strSQL + ",goods.spec";
                }
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        strSQL += ",goods.udf1 as goods_udf1";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        strSQL += ",goods.udf2 as goods_udf2";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        strSQL += ",goods.udf3 as goods_udf3";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        strSQL += ",goods.udf4 as goods_udf4";
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        strSQL += ",goods.udf5 as goods_udf5";
                    }
                }

                // Status text and color follow the same thresholds: shipped at least ordered gives
                // the done text and Green, any shipment gives Blue, none gives Red. Ordered 10
                // with 4 shipped is Blue.
                strSQL = strSQL + " ,(CASE when so_detail.shipped_qty>=so_detail.order_qty " +
                                    " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10555")) +
                                    " when so_detail.shipped_qty>0" +
                                    " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10553")) +
                                    " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10552")) +
                                    " end) as status_name " +
                                ",(CASE when so_detail.shipped_qty>=so_detail.order_qty " +
                                    " then 'Green' " +
                                    " when so_detail.shipped_qty>0" +
                                    " then 'Blue' " +
                                    " else 'Red' " +
                                    " end) as status_color";
                strSQL = strSQL + ",current_unit.unit_name as unit_name_new ";

                // Quantities are rounded in SQL to the configured quantity decimals, so the totals
                // add rounded values.
                strSQL = strSQL + " ,round(so_detail.order_qty," + gVar.SysPara.QtyDP.ToString() + ") as order_qty_new";
                strSQL = strSQL + " ,round(so_detail.shipped_qty," + gVar.SysPara.QtyDP.ToString() + ") as shipped_qty_new";
                // Unshipped never goes negative: ordered 10 with 12 shipped gives 0.
                strSQL = strSQL + " ,round(if(so_detail.shipped_qty>=so_detail.order_qty,0, so_detail.order_qty-so_detail.shipped_qty)," + gVar.SysPara.QtyDP.ToString() + ") as unshipped_qty_new";

                // Price, tax and currency fields are selected only when prices are shown, so those
                // columns are absent otherwise.
                if (mintIsShowPrice == 1)
                {
                    strSQL = strSQL + " ,round(so_detail.unit_price," + gVar.SysPara.PriceDP.ToString() + ") as unit_price_new";
                    if (gVar.SysPara.EnabledSingleRowDiscount)
                    {
                        strSQL = strSQL + " ,round(so_detail.price_after_discount," + gVar.SysPara.PriceDP.ToString() + ") as disc_price_new";
                        // When gVar.gblnIsInstalledInternationalSW is set, the rate is shown as
                        // the amount taken off, so a discount_rate of 85 displays "15% off";
                        // otherwise it displays "85%".
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            strSQL += ",CONCAT(round(100-so_detail.discount_rate,2),'%',' ','off') as discount_rate_new";
                        }
                        else
                        {
                            strSQL += ",CONCAT(round(so_detail.discount_rate,2),'%') as discount_rate_new";
                        }
                    }
                    // FORMAT produces locale-formatted text with thousands separators, so these
                    // amount columns hold strings, not numbers.
                    strSQL = strSQL + " ,FORMAT(so_detail.amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as amount_new";

                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        strSQL = strSQL + ",CONCAT(round(so_detail.tax_rate," + gVar.SysPara.TaxRateDP.ToString() + "),'%') as tax_rate_new";
                        strSQL = strSQL + ",FORMAT(so_detail.taxed_disc_price," + gVar.SysPara.PriceDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_price_new";
                        strSQL = strSQL + ",FORMAT(so_detail.taxed_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as taxed_amount_new";
                        strSQL = strSQL + ",FORMAT(so_detail.tax," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as tax_new ";
                    }

                    strSQL = strSQL + ",so_detail.currency_id,so_detail.ex_rate ";
                    if (gVar.SysPara.EnableMCurrencySales)
                    {
                        strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";

                        // Rows in the primary currency get an empty rate text; others read like "1
                        // CODE = rate PRIMARY", with the rate formatted to the configured
                        // decimals.
                        strSQL = strSQL + ",if(so_detail.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = '"
                        + ", FORMAT(so_detail.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                        // STRCMP is non-zero when code and symbol differ, giving "code symbol";
                        // identical values give the code followed by one space.
                        strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol)"
                            + ", Concat(currency.currency_code, ' ',currency.currency_symbol)"
                            + ",Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                    }
                    else
                    {
                        // Without multi-currency every row gets the primary currency's symbol and
                        // code as constants and a rate of 1.
                        strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                        strSQL += ",1 as ex_rate_new ";
                        strSQL = strSQL + "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                        strSQL = strSQL + "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                    }
                }
                strSQL += ",so_detail.remark ";
                strSQL += " ,so.voucher_no as so_no,so.customer_po_no ";
                strSQL += " ,so.ship_date,DATE_FORMAT(so.voucher_date,'%Y-%m-%d') as voucher_date_new,DATE_FORMAT(so.ship_date,'%Y-%m-%d') as ship_date_new,customer_supplier.cs_name as customer_name ,customer_supplier.cs_code";
                // The user's rights are put into the SQL as literal numbers. Admins get 1, editors
                // who may edit others get 1, editors limited to their own orders get 1 only on
                // orders they created, and everyone else gets 0.
                strSQL = strSQL + " ,(case when " + gVar.gUser.IsAdmin.ToString() + "=1 then 1 " +
                                    " when (" + gVar.gUser.SoEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=1) then 1" +
                                    " when (" + gVar.gUser.SoEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and so.created_by=" + gVar.gUser.UserID.ToString() + ") then 1" +
                                    " when (" + gVar.gUser.SoEdit.ToString() + "=1 and " + gVar.gUser.EditOtherVoucher.ToString() + "=0 and so.created_by!=" + gVar.gUser.UserID.ToString() + ") then 0" +
                                    " else 0 end) as has_right_edit ";
                strSQL = strSQL + ",sales.fullname as sales_name ";

                // The inner join drops lines whose goods row is missing; the left joins keep lines
                // even without a matching unit, brand, currency, order, salesperson or customer.
                strSQL = strSQL + " from so_detail " +
                    " inner join goods on goods.goods_id=so_detail.goods_id " +
                    " left join unit as current_unit on current_unit.unit_id=so_detail.unit_id ";

                // The brand join is added under the same flag as the brand column and the brand
                // keyword test, both of which need it.
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL = strSQL + " left join brand on brand.brand_id=goods.brand_id ";
                }

                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL = strSQL + " left join currency on so_detail.currency_id=currency.row_id ";
                }

                strSQL = strSQL + " left join so on so.soid=so_detail.soid " +
                                    " left join employee as sales on sales.row_id=so.sales_id " +
                                    " left join customer_supplier on customer_supplier.row_id=so.customer_id ";

                // Every query is limited to the current owner's rows; the other conditions are
                // appended with "and".
                string strWhere = " where so_detail.owner_id=" + gVar.gstrOwnerID;
                //Condition
                if (dateFrom.SelectedDate.HasValue)
                {
                    // Date bounds are inclusive and compare against the date text from
                    // gFun.FormatDate.
                    strWhere = strWhere + " and so.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateFrom.SelectedDate.Value));
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and so.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateTo.SelectedDate.Value));
                }
                if (dateShipFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and so.ship_date>=" + gFun.SngQuote(gFun.FormatDate(dateShipFrom.SelectedDate.Value));
                }
                if (dateShipTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and so.ship_date<=" + gFun.SngQuote(gFun.FormatDate(dateShipTo.SelectedDate.Value));
                }
                if (strKeywords.Length > 0)
                {
                    // All keyword tests form one parenthesized OR group, so a row matches on any
                    // field and must still pass the other filters.
                    strWhere = strWhere + " and (goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.goods_name like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.EnabledBrand)
                    {
                        strWhere = strWhere + " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledModel)
                    {
                        strWhere = strWhere + " or goods.model like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        strWhere = strWhere + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When GS1 composite parsing is enabled and the keywords parse, the
                        // extracted GTIN is also matched against barcodes.
                        GS1Class gs1 = sysFun.ParseGS1(strKeywords);
                        if (gs1 != null)
                        {
                            strWhere = strWhere + " or goods.barcode like " + gFun.SqlLike(gs1.GTIN);
                        }
                    }
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        strWhere = strWhere + " or so.customer_po_no like " + gFun.SqlLike(strKeywords);
                    }
                    if (strSQLCondition.Length > 0)
                    {
                        strWhere = strWhere + " or so.customer_id in ( " + strSQLCondition + ")";
                    }
                    strWhere = strWhere + " or goods.remark like " + gFun.SqlLike(strKeywords) +
                                    " or so.voucher_no like " + gFun.SqlLike(strKeywords) +
                                    " or so.description like " + gFun.SqlLike(strKeywords) + ")";
                }

                // The customer filter needs both a selected value and non-empty text, so clearing
                // the text removes the filter even if a selection lingers.
                if (this.cboCustomer.SelectedValue != null && this.cboCustomer.Text.Trim().Length > 0)
                {
                    strWhere = strWhere + " and so.customer_id=" + this.cboCustomer.SelectedValue.ToString();
                }

                if (this.cboOrderStatus.SelectedValue != null)
                {
                    //Filter by Order Status
                    switch (int.Parse(this.cboOrderStatus.SelectedValue.ToString()))
                    {
                        case gConst.STATUS_NOT_STARTED_YET :
                            {
                                strWhere += " and so_detail.shipped_qty=0 ";
                                break;
                            }
                        case gConst.STATUS_PARTLY_DONE :
                            {
                                strWhere += " and so_detail.shipped_qty>0 and so_detail.shipped_qty<so_detail.order_qty";
                                break;
                            }
                        case gConst.STATUS_NOT_DONE :
                            {
                                strWhere += " and so_detail.shipped_qty<so_detail.order_qty";
                                break;
                            }
                        case gConst.STATUS_DONE :
                            {
                                strWhere += " and so_detail.shipped_qty>=so_detail.order_qty";
                                break;
                            }
                    }
                }

                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }

                // Oldest ship dates first, then by order number and line order.
                strSQL += " order by so.ship_date asc,voucher_no asc,so_detail.row_id asc";

                // Clear empties the rows but keeps the "data" table, so Fill refills table 0;
                // columns added by an earlier query stay and hold DBNull in the new rows.
                mDataSet.Clear();
                MySqlDataAdapter mda = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD });
                mda.Fill(mDataSet, "data");

                // The row count becomes the paging total; ShowSummary then reformats the dates and
                // fills the totals.
                mintTotal = mDataSet.Tables[0].Rows.Count;
                this.txtTotalRecords.Text = mintTotal.ToString();
                ShowSummary();

                // Clearing the refresh flag stops the next Loaded event from searching again; an
                // exception before this leaves the flag and the saved show-price setting
                // unchanged.
                gVar.NeedRefreshSOFollowUp = false;
                
                sysFun.WriteIniByID("SHOW_PRICE", gVar.gUser.UserID.ToString(), mintIsShowPrice);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag carries the row tag "soid-row_id", which ViewEdit reduces to the
                // order ID.
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewEdit(sender, e, strTag, gConst.OP_TYPE_VIEW);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the search through the button's Click event, the same
            // path as clicking it.
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: on page 3 at 500 per page, the fifth row (index 4) shows
            // 4 + 1 + 2 × 500 = 1005.
            e.Row.Header = e.Row.GetIndex() + 1 + (this.mintCurPage - 1) * (this.mintPageSize);
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Searches on the first Loaded and again whenever another part of the program has set
            // NeedRefreshSOFollowUp; otherwise a reload keeps the current result.
            if (mblnFirstTimeLoad || gVar.NeedRefreshSOFollowUp)
            {
                mblnFirstTimeLoad = false;

                this.btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void txtKeywordsItemCode_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the clicked row's order in edit mode.
                string strTag = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewEdit(sender, e, strTag, gConst.OP_TYPE_EDIT);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Takes the part of the tag before the first '-' as the order ID and opens the sales-order
        /// tab in the requested mode.
        /// </summary>
        private void ViewEdit(object sender, System.Windows.Input.MouseButtonEventArgs e,string strTag,int intOPType)
        {
            try
            {
                string strSOID = gFun.SeparateStr(strTag, 0, '-');
                MainWindow mw = ((MainWindow)Window.GetWindow(this));
                mw.OpenTab(sender, e, gConst.MSG_ID_SO, intOPType, strSOID, null, null, null, null,null);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }


        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing opens the drop-down so the matching customers become visible while the user
            // types.
            if (!(sender as System.Windows.Controls.ComboBox).IsDropDownOpen)
            {
                (sender as System.Windows.Controls.ComboBox).IsDropDownOpen = true;
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through the shared helper.
            sysFun.CopyGridCell(e, grd);
        }

       /// <summary>
       /// Keeps mstrSOID in step with the selected row so the double-click handler knows which
       /// order to open; no selection sets it to null.
       /// </summary>
       private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrSOID = drv.Row["soid"].ToString();
                }
                else
                {
                    mstrSOID = null;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        private void cboGoodsCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
