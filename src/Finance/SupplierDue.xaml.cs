/*
 * Lists suppliers with their due balance for a chosen date range, one page at a time, and can
 * export the full result or open a per-supplier detail tab. A search runs LoadDataFromDB through
 * RefreshGrid: it builds the supplier query, counts the matching rows and the overall total due,
 * and fills one page into mDataSet. ShowCurPage then fills in each row's end balance and sets the
 * pager. Paging and page-size changes reload only the page and keep the earlier count and total.
 * Export replays the saved query without its LIMIT.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    public partial class SupplierDue : UserControl
    {
        /// <summary>
        /// Current page, counted from 1; it sets the LIMIT offset and the row header numbers.
        /// </summary>
        int mintCurPage = 1;
        /// <summary>
        /// Page count worked out in ShowCurPage from mintTotal and mintPageSize; it is never below
        /// 1.
        /// </summary>
        int mintTotalPage;
        int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Stays true until the first Loaded event ends, so page-size changes raised before that do
        /// not trigger a query.
        /// </summary>
        bool mblnIsFirstTimeLoad = true;
        /// <summary>
        /// Number of matching suppliers from the count query; page-only reloads leave it unchanged.
        /// </summary>
        int mintTotal;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected; the double-click
        /// handler uses it.
        /// </summary>
        string mstrSupplierID;
        /// <summary>
        /// Last supplier query without its LIMIT clause, kept so that export returns every matching
        /// row and not just the shown page.
        /// </summary>
        string mstrSqlForAllPages;
        string mstrSupplierNameForAllPages;
        bool mblnLoadedcboSupplier = false;

        ObservableCollection<CustomerClass> mcolSuppliers = new ObservableCollection<CustomerClass>();
        /// <summary>
        /// Holds only the current page, in table "data", which every other method reads as
        /// Tables[0].
        /// </summary>
        DataSet mDataSet = new DataSet();

        public SupplierDue()
        {
            try
            {
                InitializeComponent();

                // Must run before RefreshGrid, because LoadDataFromDB stops with a message when
                // either date is unset.
                InitCtrls();
                LoadSuppliers();
                Permission();

                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region Event Handlers

        private void LoadSuppliers()
        {
            try
            {
                // Refills mcolSuppliers and the supplier combo box, then clears the global flag
                // that asks for a reload.
                sysFun.LoadCSToCollection(mcolSuppliers, cboSupplier, false, false, false, true);
                gVar.NeedRefreshSupplier_SupplierDue = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Permission()
        {
            try
            {
                // Export is offered when the user has the export right or is an admin; both flags
                // must equal 1.
                if (gVar.gUser.SupplierDueExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 初始化相关控件
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadPaging(cboRowsOfEachPage, 0);
                // Sets the start to day 1 of the previous month: on day 15, AddDays(-14) gives day
                // 1 of this month, then AddMonths(-1) moves back one month.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(-1);
                dateTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                // A new search always restarts at page 1 and recounts, unlike the pager buttons.
                mintCurPage = 1;
                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                gVar.NeedRefreshSupplier_SupplierDue = false;
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataSet ds = new DataSet();
            try
            {
                // Checks only the rows on the current page; when the page is empty, a localized
                // message is shown and nothing is exported.
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // Runs the saved full query again with the same name parameter, so all matching
                // suppliers are exported and not only the visible page.
                MySqlCommand cmd = new MySqlCommand(mstrSqlForAllPages, MysqlClass.Connection);
                AddSupplierNameParameter(cmd, mstrSupplierNameForAllPages);
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                adapter.Fill(ds, "data");
                string strBeginDate = gFun.FormatDate(dateFrom.SelectedDate.Value);
                string strEndDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                // The export takes the dates as now shown in the pickers and the total text from
                // the last counting search.
                ExcelHelper.ExportDue(false, ds, strBeginDate, strEndDate, txtTotalDue.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (ds != null)
                {
                    ds = null;
                }
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, intMsgID, -1, null, null, null);
        }

        /// <summary>
        /// Adds up the end_due of the rows on the current page, rounding each one to the configured
        /// decimal places. The result replaces the total text, so it covers one page, while
        /// LoadDataFromDB's total covers every match.
        /// </summary>
        private void UpdateTotalDue()
        {
            int i = 0;
            decimal decTotalDue;

            try
            {
                decTotalDue = 0;
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    decTotalDue = decTotalDue + Math.Round(decimal.Parse(mDataSet.Tables[0].Rows[i]["end_due"].ToString()), gVar.gSysParas.AmountDecimalPlaces);
                }
                txtTotalDue.Text = decTotalDue.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double-click on an empty area or with no selection does nothing.
                if (mstrSupplierID == null)
                {
                    return;
                }
                ViewDetail(sender, e, mstrSupplierID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion


        #region Support Functions

        /// <summary>
        /// Checks the date range, builds the supplier query, saves it for export, and fills one
        /// page into mDataSet. When blnNeedGetTotalRec is true it also refreshes mintTotal and the
        /// overall total due text. Both inputs must be set and from must not be after to; otherwise
        /// a localized message is shown and the previous data stays as it was.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSql;
            string strFromSql = null;
            string strWhere = null;
            string strSqlForGetTotalRecords = null;
            string strBeginDate = null;
            string strEndDate = null;
            string strSupplierName = null;

            try
            {
                if (dateFrom.SelectedDate != null)
                {
                    strBeginDate = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }

                if (dateTo.SelectedDate != null)
                {
                    strEndDate = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                else
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }

                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null && dateFrom.SelectedDate > dateTo.SelectedDate)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                    return;
                }

                if (blnNeedCloseCnn) MysqlClass.CloseCnn();//关闭MYSQL连接，以便重置缓存里的数据

                // Fill appends into the existing "data" table, so clearing first keeps the
                // previous page's rows out.
                mDataSet.Clear();

                // initial_due is the supplier's stored initial due plus valid due_added dated
                // before the start day. added_due is valid due_added from the start day to the end
                // day, both days included. Dates are compared as day strings, so the time of day
                // is ignored. end_due is an empty placeholder that ShowCurPage fills in.
                strSql = "select distinct customer_supplier.row_id,customer_supplier.cs_name"
                    + ", FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1" +
                           " and money_io.customer_supplier_id=customer_supplier.row_id" +
                           " and  DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<" + gFun.SngQuote(strBeginDate) + ")" +
                           "," + gVar.gSysParas.AmountDecimalPlaces + ") as  initial_due " +
                    ", FORMAT((select ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1" +
                           " and money_io.customer_supplier_id=customer_supplier.row_id" +
                           " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')>=" + gFun.SngQuote(strBeginDate) + "" +
                           " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strEndDate) + "),"
                           + gVar.gSysParas.AmountDecimalPlaces + ") as  added_due "
                    + ", '' end_due  ";

                strFromSql = " from customer_supplier ";

                strSql += strFromSql;

                strWhere = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID + "  and customer_supplier.is_reserved=0"
                    + "   and (type=2 or type=3)";

                // A picked supplier filters by exact row_id. Otherwise typed text becomes a
                // contains match on cs_name through the @cs_name parameter.
                if (cboSupplier.SelectedValue != null)
                {
                    strWhere = strWhere + " and customer_supplier.row_id=" + cboSupplier.SelectedValue.ToString();
                }
                else if (cboSupplier.Text.Trim().Length > 0)
                {
                    strSupplierName = cboSupplier.Text.Trim();
                    strWhere = strWhere + " and customer_supplier.cs_name like @cs_name";
                }

                strSql += strWhere;
                strSql = strSql + " order by customer_supplier.cs_code asc ";

                // Saved before the LIMIT is added; see mstrSqlForAllPages.
                mstrSqlForAllPages = strSql;
                mstrSupplierNameForAllPages = strSupplierName;

                // Offset for the page: page 3 with a page size of 20 gives " limit 40,20".
                int intLimitTotalCount = (mintCurPage - 1) * mintPageSize;
                string strLimit = " limit " + intLimitTotalCount.ToString() + "," + mintPageSize.ToString();
                strSql = strSql + strLimit;

                if (blnNeedGetTotalRec)
                {
                    strSqlForGetTotalRecords = "select count(distinct customer_supplier.row_id) as total ";
                    strSqlForGetTotalRecords = strSqlForGetTotalRecords + strFromSql;

                    strSqlForGetTotalRecords = strSqlForGetTotalRecords + strWhere;

                    // The count uses the same FROM and WHERE as the page query, but without the
                    // ORDER BY or LIMIT.
                    mintTotal = int.Parse(QueryOneFieldValue(strSqlForGetTotalRecords, strSupplierName));

                    //view sum
                    string strSupplierSum = QueryOneFieldValue("select sum(initial_due) from customer_supplier " + strWhere, strSupplierName);
                    // The sum is NULL when no supplier matches, and QueryOneFieldValue turns that
                    // into "", so "0" is used to keep decimal.Parse working.
                    if (string.IsNullOrEmpty(strSupplierSum)) strSupplierSum = "0";

                    //view sum
                    string strIOSum = QueryOneFieldValue("select ifnull(sum(money_io.due_added),0)  from customer_supplier left join money_io on " +
                                " customer_supplier.row_id=money_io.customer_supplier_id and money_io.is_valid=1" +
                                " and DATE_FORMAT(money_io.voucher_date,'%Y-%m-%d')<=" + gFun.SngQuote(strEndDate) + " " + strWhere, strSupplierName);
                    // Overall due up to the end day over all matching suppliers, not just this
                    // page: initial sum 100 and movements 25.5 give 125.5.
                    decimal decTotalDue = Math.Round(decimal.Parse(strSupplierSum) + decimal.Parse(strIOSum), gVar.gSysParas.AmountDecimalPlaces);
                    txtTotalDue.Text = decTotalDue.ToString();
                }

                MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
                AddSupplierNameParameter(cmd, strSupplierName);
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                adapter.Fill(mDataSet, "data");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn) MysqlClass.CloseCnn();
            }
        }

        private static void AddSupplierNameParameter(MySqlCommand cmd, string strSupplierName)
        {
            if (strSupplierName != null)
            {
                cmd.Parameters.AddWithValue("@cs_name", "%" + strSupplierName.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. It returns "" when there is no row or
        /// the value is NULL.
        /// </summary>
        private static string QueryOneFieldValue(string strSql, string strSupplierName)
        {
            DataTable dt = new DataTable();
            MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection);
            AddSupplierNameParameter(cmd, strSupplierName);
            new MySqlDataAdapter(cmd).Fill(dt);
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value) return "";
            return dt.Rows[0][0].ToString();
        }

        /// <summary>
        /// Opens the supplier due detail tab and passes the supplier id and the formatted start and
        /// end dates. If either date is unset, it shows the same localized messages as
        /// LoadDataFromDB and opens nothing.
        /// </summary>
        private void ViewDetail(object sender, MouseButtonEventArgs e, string strSupplierID)
        {
            try
            {
                if (dateFrom.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }
                string str_time_min = gFun.FormatDate(dateFrom.SelectedDate.Value);
                if (dateTo.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                    return;
                }
                string str_time_max = gFun.FormatDate(dateTo.SelectedDate.Value);

                ((MainWindow)System.Windows.Window.GetWindow(this)).OpenTab(sender, e, MyClass.Const.MSG_ID_SUPPLIER_DUE_DETAIL, -1,
                    strSupplierID,
                    str_time_min,
                    str_time_max
                    );
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Tag holds the supplier id; an image without a Tag is ignored.
            if ((sender as Image).Tag != null)
            {
                ViewDetail(sender, e, (sender as Image).Tag.ToString());
            }
        }

        private void cboSupplier_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the click event sends Enter through the same busy-state and page-reset
                // handling as the button.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            RefreshGrid(true, false);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses the page count from the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            RefreshGrid(true, false);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Reloads only when there is an earlier page; a value below 1 is reset to 1 without a
            // query.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                RefreshGrid(true, false);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the page is pinned to the last one and no query runs.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage = mintCurPage + 1;
            RefreshGrid(true, false);
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Global flags set elsewhere ask this view to reload suppliers or rerun the search
                // when it is shown again.
                if (gVar.NeedRefreshSupplier_SupplierDue)
                {
                    LoadSuppliers();
                }

                if (gVar.NeedRefreshSupplierDue)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even when the refresh fails, so later page-size changes are acted on.
                mblnIsFirstTimeLoad = false;
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo cell = grd.CurrentCell;
                if (cell.Column == null) return;
                var contents = cell.Column.GetCellContent(cell.Item);

                // The first column is skipped; other cells are cast to TextBlock to read their
                // shown text.
                if (cell.Column.DisplayIndex > 0)
                {
                    string strContent = ((TextBlock)cell.Column.GetCellContent(cell.Item)).Text;

                    if (strContent.Length > 0)
                    {
                        sysFun.CopyAndShowTooltip(strContent);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        #region Control Events

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Header shows the running row number across pages: row index 0 on page 2 with page
            // size 20 gives 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
        }

        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reloads the supplier list on a mouse press for as long as this flag is false.
            if (!mblnLoadedcboSupplier)
            {
                LoadSuppliers();
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView x = (System.Data.DataRowView)grd.SelectedItem;
                    mstrSupplierID = x.Row["row_id"].ToString();
                }
                else
                {
                    mstrSupplierID = null;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected the default size is used; otherwise the size comes from the
            // row's rows_of_show column. The page goes back to 1, and no recount is needed because
            // the page size does not change the total.
            if (!mblnIsFirstTimeLoad && mDataSet != null)
            {
                mintCurPage = 1;
                if (cboRowsOfEachPage.SelectedValue == null)
                {
                    mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    DataRowView row = cboRowsOfEachPage.SelectedItem as DataRowView;
                    mintPageSize = int.Parse(row["rows_of_show"].ToString());
                }

                RefreshGrid(true, false);
            }
        }
        #endregion

        #region Refresh

        /// <summary>
        /// Defaults recount and reset the connection; pager calls pass (true, false) to reload the
        /// page only.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                LoadDataFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);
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

        /// <summary>
        /// 重新加载某一页的数据集
        /// </summary>
        /// <param name="intCurPage">当前页码</param>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                txtTotalRecords.Text = Convert.ToString(mintTotal);

                // Rounds up: 45 rows at 20 per page gives 2 with a remainder, so 3 pages. 0 rows
                // gives 0, which is raised to 1.
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0) mintTotalPage = mintTotalPage + 1;
                if (mintTotalPage <= 0) mintTotalPage = 1;

                // The clamped value affects only the label and buttons shown here; mintCurPage is
                // left as it is.
                if (intCurPage < 1) intCurPage = 1;
                else if (intCurPage > mintTotalPage) intCurPage = mintTotalPage;

                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // With a single page all four pager buttons are hidden; otherwise the buttons that
                // point beyond either end are hidden.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intCurPage == 1)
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
                }
                if (mintTotal > 0)
                {
                    for (int i = 0; i <= mDataSet.Tables[0].Rows.Count - 1; i++)
                    {
                        // Fills the end_due placeholder as initial_due plus added_due, rounded to
                        // the configured decimals: 100.25 and 20.5 give 120.75.
                        mDataSet.Tables[0].Rows[i]["end_due"] = Math.Round(decimal.Parse(mDataSet.Tables[0].Rows[i]["initial_due"].ToString()) + decimal.Parse(mDataSet.Tables[0].Rows[i]["added_due"].ToString()), seltalor.MyClass.gVar.gSysParas.AmountDecimalPlaces).ToString();
                    }
                    grd.ItemsSource = mDataSet.Tables[0].DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Always closes the connection, even after page-only reloads that passed false for
                // blnNeedCloseCnn.
                MysqlClass.CloseCnn();
                Mouse.OverrideCursor = null;
            }
        }
        #endregion
    }
}
