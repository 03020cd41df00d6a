/*
 * Shows each customer's amount due over a chosen date range from a MySQL database, one grid page
 * at a time, with paging, a grand total, Excel export and a link to a per-customer detail tab.
 * RefreshGrid drives the data path: LoadDataFromDB checks the dates, builds and runs the SQL, and
 * fills mDataSet with the current page only. When asked, it also recounts the matching customers
 * and the grand total due. ShowCurPage then works out the page count, the pager buttons and each
 * row's end_due, and binds the grid. Search and paging share mintCurPage, mintPageSize and
 * mintTotal: Search recounts, while paging and page-size changes reuse the last count. Shared gVar
 * flags make uc_Loaded reload the customer list or rerun the search.
 */
using System;
using System.Data;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.Windows.Input;

namespace seltalor.Finance
{
    public partial class CustomerDue : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds only the current page's rows in the table named "data". ShowCurPage writes each
        /// row's end_due column and binds the grid to this table's view.
        /// </summary>
        DataSet mDataSet = new DataSet();
        /// <summary>
        /// Derived in ShowCurPage from mintTotal and mintPageSize, and always at least 1.
        /// </summary>
        int mintTotalPage = 0;
        /// <summary>
        /// Count of matching customers. It is updated only when LoadDataFromDB runs with
        /// blnNeedGetTotalRec set, so paging keeps the count from the last search.
        /// </summary>
        int mintTotal = 0;
        /// <summary>
        /// The current page number, counted from 1.
        /// </summary>
        int mintCurPage = 1;
        int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Page-size changes are ignored while this is true. uc_Loaded clears it in its finally
        /// block, so a failed first load still clears it.
        /// </summary>
        bool mblnIsFirstTimeLoad = true;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected. The double-click
        /// handler reads it.
        /// </summary>
        string mstrCustomerID;
        /// <summary>
        /// The last query without its LIMIT clause, so an export covers every page and not just the
        /// one shown.
        /// </summary>
        string mstrSqlForAllPages;
        /// <summary>
        /// Backs cboCustomer and its type-ahead search in cboCustomer_KeyUp.
        /// </summary>
        private ObservableCollection<CustomerClass> mcolCustomers = new ObservableCollection<CustomerClass>();

        /// <summary>
        /// InitCtrls must run before RefreshGrid, because LoadDataFromDB reads the date pickers and
        /// the customer combo. It stops with a message if either date is empty.
        /// </summary>
        public CustomerDue()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                Permission();
                RefreshGrid();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers keep counting across pages. With a page size of 20 on page 3, the first
            // row's header is 0 + 1 + 40 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }
        private void Permission()
        {
            try
            {
                // The export button is shown only when the user has the customer-due export right
                // or the admin flag, each equal to 1.
                if (gVar.gUser.CustomerDueExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    this.btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnExport.Visibility = Visibility.Collapsed;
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
                sysFun.cboLoadPaging(this.cboRowsOfEachPage, 0);
                // Sets the start to the first day of the previous month, keeping the current time
                // of day. On 15 March, AddDays(1 - 15) gives 1 March, and AddMonths(-1) then gives
                // 1 February.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                dateTo.SelectedDate = DateTime.Now;

                LoadCustomers();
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
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // A new search always goes back to page 1 and, through RefreshGrid's defaults,
                // recounts the records and the grand total.
                mintCurPage = 1;
                RefreshGrid();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally, so a later uc_Loaded does not search again even if this
                // search failed.
                gVar.NeedRefreshData_CustomerDue = false;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataSet ds = new DataSet();
            try
            {
                // Only the current page's rows are checked, and the export is refused when that
                // page is empty.
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Runs the unpaged query into a separate DataSet. Its initial_due and added_due
                // come back as text formatted by SQL, and end_due is the empty string the query
                // returns, because only ShowCurPage fills end_due, and only on mDataSet. The grand
                // total is passed separately from txtTotalDue.
                MySqlDataAdapter adp = new MySqlDataAdapter(new MySqlCommand(mstrSqlForAllPages, MysqlClass.Connection));
                adp.Fill(ds, "data");

                // SelectedDate.Value throws when a date picker is empty, and the catch below
                // reports it.
                string strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                string strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                ExcelHelper.ExportDue(true, ds, strDateFrom, strDateTo, txtTotalDue.Text);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (ds != null)
                {
                    // Setting the variable to null only drops this local reference.
                    ds = null;
                }
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }


        }

        /// <summary>
        /// Opens a tab for the given message ID through the hosting MainWindow, with no customer or
        /// dates passed.
        /// </summary>
        void OpenTab(object sender, RoutedEventArgs e, Int32 intMsgID)
        {
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        /// <summary>
        /// Adds up end_due over the rows of the current page only, rounding each row to
        /// AmountDecimalPlaces. The grand total from LoadDataFromDB instead covers every matching
        /// customer.
        /// </summary>
        void UpdateTotalDue()
        {
            int i = 0;
            decimal decSubTotal = 0;
            try
            {
                for (i = 0; i <= mDataSet.Tables[0].Rows.Count - 1; i++)
                {
                    decSubTotal += Math.Round(
                        decimal.Parse(mDataSet.Tables[0].Rows[i]["end_due"].ToString())
                        , gVar.gSysParas.AmountDecimalPlaces);
                }
                txtTotalDue.Text = decSubTotal.ToString();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared tooltip that mnuitemCopyCell_Click shows after copying a cell.
            gVar.SmallTooltip.IsOpen = false;
        }
        void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no selected row, a double-click does nothing.
                if (mstrCustomerID == null)
                {
                    return;
                }
                ViewDetail(sender, e, mstrCustomerID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// blnNeedCloseCnn closes the shared connection before and after the queries.
        /// blnNeedGetTotalRec reruns the count and grand-total queries, and paging passes false for
        /// it.
        /// </summary>
        void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSql;
            string strWhere = null;
            string strSqlForGetTotalRecords = null;
            string strFromSql = null;
            string strDateFrom = null;
            string strDateTo = null;
            try
            {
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

                // Both dates are known to be set at this point. A range whose start date is after
                // its end date is rejected before any query runs.
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }


                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                // Clear empties every table but keeps their columns, so the Fill below reloads
                // rows into the existing "data" table.
                mDataSet.Clear();

                 // For each customer, initial_due is the stored initial_due plus valid due_added
                 // dated strictly before the start date. added_due is the valid due_added from the
                 // start date to the end date, inclusive, comparing date parts only. Both come
                 // back as text through FORMAT, and end_due is an empty placeholder. Example: an
                 // initial 100, 30 added before the range and 20 added within it gives initial_due
                 // 130 and added_due 20.
                 strSql = "select distinct customer_supplier.row_id,customer_supplier.cs_code,customer_supplier.cs_name,customer_supplier.is_reserved, "
                  + " FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                  + " and  DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<" + gFun.SngQuote(strDateFrom) + "),"+gVar.gSysParas.AmountDecimalPlaces.ToString() +") as  initial_due , "
                  + " FORMAT((select ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id "
                  + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strDateFrom) + " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + ")," + gVar.gSysParas.AmountDecimalPlaces.ToString() + ") as  added_due , '' end_due  ";

                  strFromSql = " from customer_supplier ";
                  strSql = strSql + strFromSql;


                  // The owner, not-reserved and customer-or-both filter is shared by the page
                  // query, the count and both total queries, so they all cover the same customers.
                  strWhere = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID + "  and customer_supplier.is_reserved=0   and (type=" + ((Int32)CustomerSupplier.Customer).ToString() + " or type=" + ((Int32)CustomerSupplier.Both).ToString() + ")";
                // Picking a customer in the combo narrows every query to that one row_id.
                if (cboCustomer.SelectedValue != null)
                {
                    strWhere = strWhere + " and customer_supplier.row_id=" + cboCustomer.SelectedValue.ToString();
                }
                strSql = strSql + strWhere;
                strSql = strSql + " order by customer_supplier.cs_code asc ";
                // Saved before the LIMIT is added, for btnExport_Click.
                mstrSqlForAllPages = strSql;
                //for current page
                int intBegRow = (mintCurPage - 1) * mintPageSize;
                string strRowLimit = " limit " + intBegRow.ToString() + "," + mintPageSize.ToString();
                strSql = strSql + strRowLimit;

                if (blnNeedGetTotalRec)
                {
                    strSqlForGetTotalRecords = "select count(distinct customer_supplier.row_id) as total ";
                    strSqlForGetTotalRecords = strSqlForGetTotalRecords + strFromSql;
                    strSqlForGetTotalRecords = strSqlForGetTotalRecords + strWhere;
                    // Counts distinct customers with the same FROM and WHERE, so it matches the
                    // rows the unpaged query would return.
                    mintTotal = int.Parse(MysqlClass.GetOneFieldValue(strSqlForGetTotalRecords));

                    //total amount                   
                    string strCustomerSum = null;
                    strCustomerSum = MysqlClass.GetOneFieldValue("select sum(initial_due) from customer_supplier " + strWhere);
                    // An empty result, such as SUM over no customers, is treated as zero before
                    // parsing.
                    if (string.IsNullOrEmpty(strCustomerSum))
                    {
                        strCustomerSum = "0";
                    }
                    // Sums due_added up to the end date with no lower bound. Added to the initial
                    // sums, this equals the sum of every customer's end_due across all pages:
                    // initial plus before-range plus in-range. The left join keeps customers
                    // without vouchers, and ifnull turns an empty sum into 0.
                    string strIOSum = MysqlClass.GetOneFieldValue("select ifnull(sum(money_io.due_added),0)  from customer_supplier left join money_io on "
                        + " customer_supplier.row_id=money_io.customer_supplier_id and money_io.is_valid=1 and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strDateTo) + " " + strWhere);
                    // Rounded once over the whole sum, while the per-row figures are formatted and
                    // rounded separately.
                    decimal decSubTotal = Math.Round(decimal.Parse(strCustomerSum) + decimal.Parse(strIOSum), gVar.gSysParas.AmountDecimalPlaces);
                    txtTotalDue.Text = decSubTotal.ToString();
                }

                MySqlDataAdapter adp = new MySqlDataAdapter(new MySqlCommand(strSql, MysqlClass.Connection));
                adp.Fill(mDataSet, "data");


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }

        }

        /// <summary>
        /// Needs both dates. It passes the customer ID and the formatted range to
        /// MainWindow.OpenTab for the detail tab.
        /// </summary>
        void ViewDetail(object sender, MouseButtonEventArgs e, string strCustomerSupplierID)
        {
            try
            {
                if (!dateFrom.SelectedDate.HasValue)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }
                string strBeginDate = gFun.FormatDate(dateFrom.SelectedDate.Value);

                if (!dateTo.SelectedDate.HasValue)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }
                string strEndDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                // The cast assumes this control is hosted inside MainWindow. Otherwise it throws,
                // and the catch shows the message.
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, MyClass.Const.MSG_ID_CUSTOMER_DUE_DETAIL, -1, strCustomerSupplierID, strBeginDate, strEndDate);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image's Tag, when set, is the customer ID passed to the detail view.
            if ((sender as System.Windows.Controls.Image).Tag != null)
            {
                string strCustomerSupplier = (sender as System.Windows.Controls.Image).Tag.ToString();
                ViewDetail(sender, e, strCustomerSupplier);
            }
        }

        void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            // Paging passes false for the recount, so the total records and grand total keep their
            // last values.
            RefreshGrid(true, false);
        }

        void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses the page count worked out by the last ShowCurPage.
            mintCurPage = mintTotalPage;
            RefreshGrid(true, false);
        }

        void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is queried, and the page stays at 1.
            if (mintCurPage <= 1)
            {
                mintCurPage = 1;
            }
            else
            {
                mintCurPage = mintCurPage - 1;
                RefreshGrid(true, false);
            }

        }

        void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page nothing is queried.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                RefreshGrid(true, false);
            }

        }

        void LoadCustomers()
        {
            try
            {
                sysFun.LoadCSToCollection(mcolCustomers, cboCustomer, true, false, false, true);
                // Cleared so the next uc_Loaded does not reload the list again unless the flag is
                // set anew.
                gVar.NeedRefreshCustomer_CustomerDue = false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire again when the control re-enters the visual tree. These flags
                // decide whether the customer list or the grid is reloaded then.
                if (gVar.NeedRefreshCustomer_CustomerDue)
                {
                    LoadCustomers();
                }

                if (gVar.NeedRefreshData_CustomerDue)
                {
                    // Raising Click runs btnSearch_Click, which resets to page 1 and clears the
                    // data flag.
                    this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnIsFirstTimeLoad = false;
            }
        }

        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marked handled so the click does not travel further up the tree.
                e.Handled = true;
                gVar.SmallTooltip.IsOpen = false;
                DataGridCellInfo cellInfor = grd.CurrentCell;

                if (cellInfor.Column == null)
                {
                    return;
                }
                var cellContent = cellInfor.Column.GetCellContent(cellInfor.Item);
                // The first column is never copied. The cast means only text-block cells can be
                // copied, and other content throws into the catch.
                if (cellInfor.Column.DisplayIndex > 0)
                {
                    string strCopy = ((TextBlock)cellInfor.Column.GetCellContent(cellInfor.Item)).Text;
                    if (strCopy.Length > 0)
                    {
                        sysFun.CopyAndShowTooltip(strCopy);
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dataRowView = (DataRowView)grd.SelectedItem;
                    // row_id comes from the SQL query, one per customer.
                    mstrCustomerID = dataRowView.Row["row_id"].ToString();
                }
                else
                {
                    mstrCustomerID = null;
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnIsFirstTimeLoad)
            {
                // Any new page size goes back to page 1 so the offset stays within range.
                if (mDataSet != null)
                {
                    mintCurPage = 1;
                    if (cboRowsOfEachPage.SelectedValue == null)
                    {
                        mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                    }
                    else
                    {
                        DataRowView drv = (cboRowsOfEachPage.SelectedItem as DataRowView);
                        // The page size is read from the rows_of_show field of the combo's row.
                        mintPageSize = int.Parse(drv["rows_of_show"].ToString());
                    }
                    // The record count does not change with page size. ShowCurPage recomputes the
                    // page count from the stored mintTotal.
                    RefreshGrid(true, false);
                }
            }
        }

        /// <summary>
        /// Loads first, then shows the page. ShowCurPage reads mintTotal and mDataSet as
        /// LoadDataFromDB left them, even if it stopped early.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                LoadDataFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);

                // The page number ShowCurPage clamps stays local, so mintCurPage itself is not
                // changed there.
                ShowCurPage(mintCurPage);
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
                this.txtTotalRecords.Text = System.Convert.ToString(mintTotal);

                // Rounds the page count up: 45 records at 20 per page gives 2, plus 1 for the
                // remainder, so 3 pages. Zero records gives 0, which the next check raises to 1.
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // A single page hides all four buttons. The first page hides First and Prev, a
                // middle page shows all, and the last page hides Next and Last.
                if (mintTotalPage <= 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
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

                // Each row's end_due is initial_due plus added_due, rounded to
                // AmountDecimalPlaces. For example, 130 + 20 is stored as "150". This runs only
                // when the last count found records.
                if (mintTotal > 0)
                {
                    for (int i = 0; i <= mDataSet.Tables[0].Rows.Count - 1; i++)
                    {
                        mDataSet.Tables[0].Rows[i]["end_due"] = Math.Round(
                           decimal.Parse(mDataSet.Tables[0].Rows[i]["initial_due"].ToString()) + decimal.Parse(mDataSet.Tables[0].Rows[i]["added_due"].ToString())
                           , gVar.gSysParas.AmountDecimalPlaces).ToString();
                    }
                    grd.ItemsSource = mDataSet.Tables[0].DefaultView;
                }
                else
                {
                    // With no matching records, the grid is unbound instead of showing an empty
                    // table.
                    grd.ItemsSource = null;
                }



            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Always closes the connection after showing a page, whatever blnNeedCloseCnn was.
                MysqlClass.CloseCnn();
                Mouse.OverrideCursor = null;
            }

        }

    }
}
