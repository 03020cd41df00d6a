/*
 * Lists inventory adjustment vouchers (stock_count headers joined to their stock_io lines) in a
 * paged WPF DataGrid, filtered by keyword, start date and warehouse. LoadDataFromDB builds one
 * MySQL query and fills a static DataSet with every matching voucher, plus the quantity and
 * optional cost totals. When costs are shown, it first recalculates costs for the goods on recent
 * adjustment lines. ShowCurPage then copies one page of rows into a buffer table, stamps per-row
 * edit/delete rights, formats dates and binds the result to the grid. RefreshGrid runs the two in
 * order and is reached from the search button, Enter in the keyword box and the Loaded event. The
 * dataset and paging fields are static, so every instance of this control shares them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Inventory
{
    /// <summary>
    /// InventoryAdjustmentList.xaml 的交互逻辑
    /// </summary>
    public partial class InventoryAdjustmentList
    {
        /// <summary>
        /// Full result of the last query, as the single table "query" (Tables[0]). It is replaced
        /// at the start of each LoadDataFromDB, and paging, deletion and totals all read it.
        /// </summary>
        private static DataSet mDataSet = new DataSet();
        /// <summary>
        /// One-based page shown in the grid. ShowCurPage clamps it into 1..mintTotalPage before
        /// displaying.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Page count computed by ShowCurPage, at least 1 once that method has run. It stays 0
        /// until then.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size of the last ShowCurPage call, used by grd_LoadingRow to number rows across
        /// pages.
        /// </summary>
        private static int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        /// <summary>
        /// row_id of the selected grid row, kept by grd_SelectionChanged and null when nothing is
        /// selected; grd_MouseDoubleClick opens this voucher.
        /// </summary>
        private String mstrRowID;

        /// <summary>
        /// True until the first Loaded event. While true, page-size changes made during InitCtrls
        /// are ignored, and the first load goes through the dispatcher instead of running at once.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Position of the cost column in grd.Columns; it must match the column order defined for
        /// the grid.
        /// </summary>
        const int INDEX_COST = 5;

        private delegate void ThreadDelegate();

        /// <summary>
        /// Matches DependencyObject.SetValue so a progress-bar update can be passed to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);

        /// <summary>
        /// Static, and rebound to the progress bar of whichever instance last ran InitCtrls.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// Hides the grid until data is loaded and clears the pending-refresh flag. InitCtrls must
        /// run before Permission, because it creates the progress delegate and fills the controls
        /// Permission and later loads depend on; any failure is shown as a message instead of being
        /// thrown.
        /// </summary>
        public InventoryAdjustmentList()
        {
            try
            {
                this.InitializeComponent();

                gVar.NeedRefreshStockCountQuery = false;

                MyClass.MysqlClass.CloseCnn(false);

                InitCtrls();
                Permission();
                SetVisible(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The add button needs StockCountAdd or admin rights, and the show-amount checkbox needs
        /// cost-viewing rights. SetVisibleForAmount then makes the cost column agree with both.
        /// </summary>
        private void Permission()
        {
            if ((gVar.gUser.StockCountAdd == 1) || (gVar.gUser.IsAdmin == 1))
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
            if (sysFun.CanViewCost() == true)
            {
                this.chkShowAmount.Visibility = Visibility.Visible;
            }
            else
            {
                this.chkShowAmount.Visibility = Visibility.Collapsed;
            }
            SetVisibleForAmount();
        }
        /// <summary>
        /// The cost total panel and the cost column appear only when the user may view costs and
        /// the checkbox is checked; a null (indeterminate) IsChecked counts as unchecked.
        /// </summary>
        private void SetVisibleForAmount()
        {
            if ((sysFun.CanViewCost() == true) && (this.chkShowAmount.IsChecked == true))
            {
                this.spTotalAmount.Visibility = Visibility.Visible;
                this.grd.Columns[INDEX_COST].Visibility = Visibility.Visible;
            }
            else
            {
                this.spTotalAmount.Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_COST].Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and totals keep their layout space while
        /// empty.
        /// </summary>
        private void SetVisible(Boolean blnVisible)
        {
            if (blnVisible == true)
            {
                grd.Visibility = Visibility.Visible;
                this.spTotal.Visibility = Visibility.Visible;
            }
            else
            {
                grd.Visibility = Visibility.Hidden;
                this.spTotal.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sends ProgressBar.ValueProperty = dblProgress through the dispatcher at Background
        /// priority and waits for it. Callers pass percentages from 0 to 100 as the load advances.
        /// </summary>
        public void ShowProgressBar(Double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, System.Windows.Controls.ProgressBar.ValueProperty, dblProgress);

        }

        private void InitCtrls()
        {
            try
            {
                // Must exist before any ShowProgressBar call, since ShowProgressBar invokes it
                // unconditionally.
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);

                // Default start date is the first day of the month twelve months back; on the 15th
                // of a month, for example, AddMonths(-12) then AddDays(-14) lands on the 1st of
                // that month a year earlier.
                this.dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-12).AddDays(1 - DateTime.Now.Day);

                // Fills the page-size choices, preselecting this user's stored value or
                // DEFAULT_PAGE_SIZE. Any selection change this raises is ignored by
                // cboPageSize_SelectionChanged, because mblnFirstTimeLoad is still true.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST, "PAGE_SIZE", gConst.DEFAULT_PAGE_SIZE.ToString()), 500);

                WarehouseClass.cboLoadWarehouse(this.cboWarehouse, true);
                this.txtSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Reloads from the database and shows page 1. Search is disabled for the duration, so
        /// Enter in the keyword box cannot start a second load, and the finally block re-enables it
        /// and restores the cursor even on the early return.
        /// </summary>
        public void RefreshGrid()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                mintCurPage = 1;
                btnSearch.IsEnabled = false;
                this.SetVisible(false);

                // Passes false so the connection is not closed before the query.
                LoadDataFromDB(false);
                // There is no table when LoadDataFromDB stopped before Fill, either because cost
                // recalculation returned false or because an exception was already reported. The
                // grid then stays hidden and ShowCurPage, which needs Tables[0], is skipped.
                if (mDataSet.Tables.Count == 0)
                {
                    this.progressBar.Visibility = Visibility.Hidden;
                    return;
                }
                ShowCurPage(mintCurPage);

                this.SetVisible(true);
                ShowProgressBar(100);

                // The grid now reflects the database, so the Loaded handler need not reload until
                // some other screen sets this flag again.
                gVar.NeedRefreshStockCountQuery = false;

                this.progressBar.Visibility = Visibility.Hidden;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            finally
            {
                btnSearch.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Builds and runs the voucher query into a fresh mDataSet, updating the progress bar
        /// between steps and computing totals over all rows. Exceptions are shown as messages and
        /// leave whatever mDataSet holds at that point.
        /// </summary>
        private void LoadDataFromDB(Boolean blnNeedCloseCnn = true)
        {
            string strSQL;
            String strCondition;
            String strGetCondition;
            String strVoucherDateFrom = null;
            String strWarehouseID = null;
            try
            {
                // A new, empty DataSet comes first, so any early return leaves zero tables for
                // RefreshGrid to detect.
                mDataSet = new System.Data.DataSet();

                this.progressBar.Visibility = Visibility.Visible;
                this.ShowProgressBar(0);
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn(false);
                }
                // Re-applies the cost column visibility here, so the column matches the checkbox
                // state the query is built from: cost_new is selected only under that same
                // condition.
                SetVisibleForAmount();
                ShowProgressBar(10);

                if (dateVoucherFrom.SelectedDate != null)
                {
                    // This date keeps its time part and filters stock_io lines; the header filter
                    // further down uses a date-only value instead.
                    strVoucherDateFrom = gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value);
                }

                // Before costs are shown, costs are recalculated for every goods item on an
                // adjustment line dated from the start date on. Ids 4 and 9, for example, are
                // passed as "(4,9)"; a false return from CaculateAllCost abandons the load with no
                // table.
                if ((this.chkShowAmount.IsChecked == true) && (sysFun.CanViewCost() == true))
                {
                    strSQL = "select distinct goods_id from stock_io "
                        + " where " + "owner_id=" + gVar.gstrOwnerID
                        + " and voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_ADJUSTMENT.ToString();
                    if (strVoucherDateFrom != null)
                    {
                        strSQL += " and voucher_date>=" + gFun.SngQuote(strVoucherDateFrom);
                    }
                    // The list is empty when no lines match. In that case the
                    // recalculation is skipped and the query still runs.
                    DataTable objGoodsTable = MysqlClass.GetDataTable(strSQL);
                    // Rows with a NULL goods_id are skipped, so they add no empty entries between
                    // commas.
                    string strGoodsID = String.Join(",", objGoodsTable.Rows.Cast<DataRow>().Where(r => r[0] != DBNull.Value).Select(r => r[0].ToString()));

                    if (strGoodsID != null && strGoodsID.Length > 0)
                    {
                        strGoodsID = "(" + strGoodsID + ")";
                        if (!CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST, this, true, strGoodsID))
                        {
                            return;
                        }
                    }
                }

                // Joining stock_io and goods yields one row per voucher line, and distinct folds
                // these back to one row per voucher, because every selected column depends only on
                // the voucher. is_updated_date, has_right_edit and has_right_delete are
                // placeholders that ShowCurPage fills. The *_new columns are preformatted strings,
                // with total_qty_new rounded to QtyDP decimals in the MySQL locale.
                strSQL = "select distinct stock_count.* "
                    + ",0 as is_updated_date,DATE_FORMAT(stock_count.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new "
                    + ",DATE_FORMAT(stock_count.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new "
                    + ",DATE_FORMAT(stock_count.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new "
                    + ",warehouse.warehouse_name"
                    + ", 0 as has_right_edit,0 as has_right_delete"
                    + ", prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name"
                    + ", format(stock_count.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new";

                if (sysFun.CanViewCost() == true)
                {
                    if (this.chkShowAmount.IsChecked == true)
                    {
                        strSQL += ",(select format(sum(avg_unit_cost_su*qty_small_unit)," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") from stock_io "
                            + " where " + "owner_id=" + gVar.gstrOwnerID
                            + " and voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_ADJUSTMENT.ToString() + " and voucher_id=stock_count.row_id";
                        if (strVoucherDateFrom != null)
                        {
                            strSQL += " and voucher_date>=" + gFun.SngQuote(strVoucherDateFrom);
                        }
                        strSQL += ") as cost_new ";
                        strSQL += "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new";
                    }
                }

                // Although stock_io is a left join, the WHERE clause tests
                // stock_io.voucher_type_id, so a voucher with no matching stock_io line is
                // excluded from the list.
                strSQL += " from stock_count "
                    + " left join user as prepare_person on prepare_person.user_id=stock_count.created_by "
                    + " left join user as modify_person on modify_person.user_id=stock_count.modified_by "
                    + " left join stock_io on stock_io.voucher_id=stock_count.row_id "
                    + " left join goods on goods.goods_id=stock_io.goods_id "
                    + " left join warehouse on warehouse.warehouse_id=stock_count.warehouse_id ";
                // This join and the batch-number keyword term below depend on the same flag; the
                // term references goods_batch_no, so it needs this join.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }
                strSQL += " where " + "stock_count.owner_id=" + gVar.gstrOwnerID + " "
                    + " and stock_io.voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_ADJUSTMENT.ToString();

                //查询条件
                strCondition = "";
                // Trimmed and lowercased. An empty box adds no keyword condition at all.
                strGetCondition = txtKeywords.Text.Trim().ToLower();
                if (strGetCondition.Length > 0)
                {
                    // All keyword alternatives are ORed inside one parenthesis, closed after the
                    // optional terms, so the group is ANDed as a whole with the date and warehouse
                    // filters.
                    strCondition = " and (goods.goods_name like " + gFun.SqlLike(strGetCondition)
                        + " or goods.goods_code like " + gFun.SqlLike(strGetCondition)
                        + " or stock_io.remark like " + gFun.SqlLike(strGetCondition)
                        + " or stock_count.voucher_no like " + gFun.SqlLike(strGetCondition);

                    strCondition += " or stock_count.description like " + gFun.SqlLike(strGetCondition);

                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        strCondition += " or goods_batch_no.batch_no like " + gFun.SqlLike(strGetCondition);
                    }
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When the keyword parses as GS1 data, its GTIN is also matched against
                        // goods barcodes.
                        GS1Class gs1 = sysFun.ParseGS1(strGetCondition);
                        if (gs1 != null)
                        {
                            strCondition += " or goods.barcode like " + gFun.SqlLike(gs1.GTIN);
                        }
                    }
                    if (gVar.SysPara.EnabledModel)
                    {
                        strCondition += " or goods.model like " + gFun.SqlLike(strGetCondition);
                    }
                    if (gVar.SysPara.EnabledSpec)
                    {
                        strCondition += " or goods.spec like " + gFun.SqlLike(strGetCondition);
                    }
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strCondition += " or goods.barcode like " + gFun.SqlLike(strGetCondition);
                    }
                    strCondition += ")";
                }

                if (dateVoucherFrom.SelectedDate != null)
                {
                    // Date-only filter on the voucher header.
                    strCondition += " and stock_count.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (this.cboWarehouse.SelectedValue != null)
                {
                    strWarehouseID = this.cboWarehouse.SelectedValue.ToString();
                    // The placeholder is bound further down, under the same strWarehouseID check,
                    // so the condition and its parameter always appear together.
                    strCondition += " and stock_count.warehouse_id=@warehouse_id";
                }

                if (strCondition.Length > 0)
                {
                    strSQL += strCondition;
                }

                // Newest vouchers first; row_id breaks ties between vouchers with the same date.
                strSQL += " order by stock_count.voucher_date desc, stock_count.row_id desc ";

                ShowProgressBar(20);
                var objCmd = new MySqlCommand(strSQL, MysqlClass.Connection)
                {
                    CommandTimeout = gConst.TIMEOUT_CMD
                };
                if (strWarehouseID != null)
                {
                    objCmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                MySqlDataAdapter mAdapter = new MySqlDataAdapter(objCmd);
                // The table name "query" is the only table, so later code reaches it as Tables[0].
                mAdapter.Fill(mDataSet, "query");
                ShowProgressBar(80);

                // Totals cover every matching voucher, not just the current page.
                sysFun.SummaryAmount(mDataSet, "total_qty_new", this.txtTotalQty);
                ShowProgressBar(85);
                if (sysFun.CanViewCost() == true)
                {
                    if (this.chkShowAmount.IsChecked == true)
                    {
                        sysFun.SummaryAmount(mDataSet, "cost_new", this.txtTotalAmount);
                    }
                }
                ShowProgressBar(90);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets only the filter inputs; the grid keeps its data until the next search.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Numbers rows continuously across pages: on page 3 with size 10, the first row is shown
        /// as 0 + 1 + 2 × 10 = 21.
        /// </summary>
        private void grd_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {

            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// The clicked image's Tag supplies the voucher row_id, which is opened read-only in a new
        /// tab. The grid is disabled during the call and re-enabled in finally.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                var img = sender as System.Windows.Controls.Image;

                String strID;
                strID = img.Tag.ToString();

                MainWindow mainwindow = (MainWindow)Window.GetWindow(this);
                mainwindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_ADJUSTMENT, gConst.OP_TYPE_VIEW, strID);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same as the view handler, but opens the voucher in edit mode; no permission check is
        /// made here.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;
                var img = sender as System.Windows.Controls.Image;

                String strID;
                strID = img.Tag.ToString();

                MainWindow mainwindow = (MainWindow)Window.GetWindow(this);
                mainwindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_ADJUSTMENT, gConst.OP_TYPE_EDIT, strID);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        /// <summary>
        /// Removes the first row whose row_id matches from the full result table, so paging and
        /// totals can be refreshed without requerying. If nothing matches, nothing changes.
        /// </summary>
        private void RemoveData(String strID)
        {
            try
            {
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (mDataSet.Tables[0].Rows[i]["row_id"].ToString().Equals(strID))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(i);
                        break;

                    }
                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the voucher number and date for the confirmation prompt and for DeleteStockCount,
        /// then deletes only after the user answers Yes. If the row is not found, both values stay
        /// null.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MySqlDataReader objRsLocal = null;
            String strVoucherNo = null;
            String strVoucherDate = null;
            String strID;
            try
            {
                MysqlClass.CloseCnn(false);
                var img = sender as System.Windows.Controls.Image;

                strID = img.Tag.ToString();
                var objCmd1 = new MySqlCommand(" select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new "
                    + " from stock_count where row_id=@row_id", MysqlClass.Connection)
                {
                    CommandTimeout = gConst.TIMEOUT_CMD
                };
                objCmd1.Parameters.AddWithValue("@row_id", strID);
                objRsLocal = objCmd1.ExecuteReader();
                if (objRsLocal.Read())
                {
                    strVoucherDate = objRsLocal["voucher_date_new"].ToString();
                    strVoucherNo = objRsLocal["voucher_no"].ToString();
                }
                // The reader is closed before DeleteStockCount runs, because a MySQL connection
                // allows only one open data reader at a time.
                if (objRsLocal != null)
                {
                    if (objRsLocal.IsClosed == false)
                    {

                        objRsLocal.Close();
                    }
                    objRsLocal = null;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30293") + "\n" +
                    gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                    gFun.ReadTextFromLanguage("30021"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // After a successful delete, other screens are flagged for refresh and the row
                    // is dropped locally. Redisplaying the current page lets ShowCurPage clamp it:
                    // deleting the only row of page 3 from 21 rows (size 10) leaves 2 pages, so
                    // page 2 is shown.
                    if (MyClass.DeleteClass.DeleteStockCount(strID, strVoucherDate))
                    {
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;

                        RemoveData(strID);
                        sysFun.SummaryAmount(mDataSet, "total_qty_new", this.txtTotalQty);
                        // cost_new exists only when the last query ran with amounts shown.
                        if (mDataSet.Tables[0].Columns.Contains("cost_new"))
                        {
                            sysFun.SummaryAmount(mDataSet, "cost_new", this.txtTotalAmount);
                        }
                        ShowCurPage(mintCurPage);

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }

        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// ShowCurPage clamps the value, so a zero count still shows page 1.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }



        /// <summary>
        /// On page 1 nothing happens; a value below 1 is only corrected, without redisplaying.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                ShowCurPage(mintCurPage);

            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
                return;
            }
        }

        /// <summary>
        /// At or past the last page, the page is clamped and nothing is redisplayed.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }

        }



        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void imgShip_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Enter starts a search only while the search button is enabled, which means no refresh is
        /// running.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return && btnSearch.IsEnabled)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainwindow = (MainWindow)Window.GetWindow(this);
                mainwindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_ADJUSTMENT, gConst.OP_TYPE_ADD);

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins may always modify. Users with StockCountEdit may modify others' vouchers only
        /// with EditOtherVoucher; otherwise the voucher's created_by must equal their UserID. Any
        /// failure to read or parse created_by is reported and returns false.
        /// </summary>
        private Boolean HasRightModifyVoucher(String strID, Boolean blnShowMsg = true)
        {
            Boolean blnReturn = false;
            try
            {
                int intCreatedBy;
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnReturn = true;
                }
                else if (gVar.gUser.StockCountEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnReturn = true;
                    }
                    else
                    {
                        // Reads the creator directly from the database rather than from the grid
                        // row.
                        intCreatedBy = int.Parse(MysqlClass.GetOneFieldValue("select created_by from stock_count where row_id=" + strID));
                        if (intCreatedBy != gVar.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                            }
                            blnReturn = false;
                        }
                        else
                        {
                            blnReturn = true;

                        }

                    }

                }

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        /// <summary>
        /// Opens the selected voucher in edit mode when HasRightModifyVoucher allows it, otherwise
        /// read-only. The permission check runs silently, so no refusal message appears.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (mstrRowID == null)
                {
                    return;
                }
                grd.IsEnabled = false;

                String strID;

                strID = mstrRowID;

                MainWindow mainwindow = (MainWindow)Window.GetWindow(this);

                //有修改权限
                if (HasRightModifyVoucher(strID, false))
                {
                    mainwindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_ADJUSTMENT, gConst.OP_TYPE_EDIT, strID);
                }
                else
                {
                    mainwindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_ADJUSTMENT, gConst.OP_TYPE_VIEW, strID);
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.grd.IsEnabled = true;
            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// The first Loaded event loads data through BeginThreadDelegate. Later Loaded events
        /// reload only when another screen has set NeedRefreshStockCountQuery.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                if (mblnFirstTimeLoad) { mblnFirstTimeLoad = false; }
                BeginThreadDelegate();
                return;
            }
            if (gVar.NeedRefreshStockCountQuery)
            {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Invoking the delegate asynchronously runs DoBackgroudWork on a pool thread, which only
        /// queues RefreshGrid back onto this control's dispatcher. The load itself still runs on
        /// the UI thread, after the Loaded handler has returned.
        /// </summary>
        private void BeginThreadDelegate()
        {
            try
            {
                ThreadDelegate workerDel = new ThreadDelegate(DoBackgroudWork);
                workerDel.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// RefreshGrid touches controls, so it is queued to the dispatcher instead of being called
        /// on the pool thread.
        /// </summary>
        private void DoBackgroudWork()
        {
            try
            {
                ThreadDelegate backgroudload = new ThreadDelegate(() =>
                {
                    RefreshGrid();

                }
                );
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, backgroudload);
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Grid items are DataRowViews because ItemsSource is a DataView of the page buffer.
        /// </summary>
        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView dRowSelected = (DataRowView)grd.SelectedItem;
                    mstrRowID = dRowSelected.Row["row_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Stores the chosen size for this user and re-pages the already loaded rows from page 1,
        /// without querying again.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Shows one page of mDataSet.Tables[0], so Tables[0] must already exist. The page size
        /// comes from the combo, or the default when nothing is selected. Page navigation buttons
        /// are hidden where they would lead nowhere.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intRows;
                int intStart;
                int intEnd;
                int intPageSize;
                //每页记录数
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;
                //总数显示
                intRows = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intRows);
                //总页数
                mintTotalPage = intRows / intPageSize;
                if ((intRows % intPageSize) > 0)
                {
                    mintTotalPage++;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                //当前页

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


                // Clone copies only the schema and ImportRow copies values, so the rights and
                // formatted dates set below never change mDataSet.
                DataTable objBufferTable = new DataTable();
                objBufferTable = mDataSet.Tables[0].Clone();
                // For example, on page 3 with size 10 and 23 rows, intStart is 20 and intEnd is 29,
                // which is clipped to 22. With 0 rows, intEnd is -1 and nothing is copied.
                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0) { intStart = 0; }
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intRows - 1)
                {
                    intEnd = intRows - 1;
                }
                for (int i = intStart; i <= intEnd; i++)
                {
                    objBufferTable.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                for (int i = 0; i < objBufferTable.Rows.Count; i++)
                {
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;
                    // Admins get both rights. The creator gets edit and delete from StockCountEdit
                    // and StockCountDelete. Anyone else gets them only if EditOtherVoucher is also
                    // set; a non-admin, non-creator without it gets 0 and 0.
                    int creatdBy = int.Parse(objBufferTable.Rows[i]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else if (creatdBy == gVar.gUser.UserID)
                    {
                        if (gVar.gUser.StockCountEdit == 1)
                        {
                            intHasRightEdit = 1;
                        }
                        if (gVar.gUser.StockCountDelete == 1)
                        {
                            intHasRightDelete = 1;
                        }
                    }
                    else
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            if (gVar.gUser.StockCountEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.StockCountDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                    }
                    // The results go into the placeholder columns the query created with value 0.
                    objBufferTable.Rows[i]["has_right_edit"] = intHasRightEdit;
                    objBufferTable.Rows[i]["has_right_delete"] = intHasRightDelete;

                    // Rows copied from mDataSet always arrive with is_updated_date 0, so each
                    // display converts the query's yyyy-mm-dd strings into the system date format
                    // and marks the row as converted.
                    if (int.Parse(objBufferTable.Rows[i]["is_updated_date"].ToString()) == 0)
                    {
                        objBufferTable.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(objBufferTable.Rows[i]["voucher_date_new"].ToString());
                        objBufferTable.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(objBufferTable.Rows[i]["modified_datetime_new"].ToString());
                        objBufferTable.Rows[i]["created_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(objBufferTable.Rows[i]["created_datetime_new"].ToString());
                        objBufferTable.Rows[i]["is_updated_date"] = 1;
                    }
                }

                // The grid shows only this page's copy; mDataSet stays the full source for later
                // pages and deletions.
                grd.ItemsSource = objBufferTable.DefaultView;
                objBufferTable.Dispose();

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
    }
}
