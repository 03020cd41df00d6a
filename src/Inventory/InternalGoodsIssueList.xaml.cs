/*
 * Lists internal goods-issue vouchers for the current owner in a paged WPF grid. It offers
 * keyword, date, handled-by and warehouse filters, and view, edit and delete actions on each row.
 * RefreshGrid drives a load: LoadDataFromDB may recalculate costs, runs one SQL query into the
 * shared static DataSet and sums the quantity and cost totals. ShowCurPage then copies one page of
 * cached rows into a new table, fills in per-row edit and delete rights and formatted dates, and
 * binds that table to the grid. The first load is deferred from the Loaded event through the
 * dispatcher, and later Loaded events reload only when the global refresh flag is set; paging,
 * page-size changes and deletes redraw from the cached rows without querying again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using MySql.Data.MySqlClient;
using System.Data;
using System.Windows.Threading;
using seltalor.MyClass;


namespace seltalor.Inventory
{
    public partial class InternalGoodsIssueList : UserControl
    {
        /// <summary>
        /// Stays true from construction until the first Loaded event. While it is true,
        /// cboPageSize_SelectionChanged returns early, so filling the page-size combo in InitCtrls
        /// does not call ShowCurPage before any table exists. uc_Loaded also uses it to start the
        /// initial load.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Index in grd.Columns of the column that SetVisibleForCost shows or collapses.
        /// </summary>
        private static int INDEX_COST = 5;

        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected; grd_MouseDoubleClick
        /// opens this voucher.
        /// </summary>
        string mstrRowID;

        /// <summary>
        /// These paging fields are static, so every instance of this control shares one result set,
        /// current page, page count and page size. The query fills a single table named "query",
        /// which the rest of the class reads as Tables[0].
        /// </summary>
        static DataSet mDataSet = new DataSet();
        static int mintCurPage = 1;
        static int mintTotalPage = 0;
        static int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        private delegate void ThreadDelegate();
        /// <summary>
        /// Also static; InitCtrls points it at the SetValue method of the progress bar of the
        /// instance constructed most recently.
        /// </summary>
        static UpdateProgressBarDelegate mDelegateProgressBar;
        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, Object value);

        /// <summary>
        /// Ends with the grid and totals hidden; no data is loaded here, because the first query is
        /// scheduled from uc_Loaded.
        /// </summary>
        public InternalGoodsIssueList()
        {
            try
            {
                // Required to initialize variables
                InitializeComponent();

                gVar.NeedRefreshInternalStockoutQuery = false;

                InitCtrls();

                Permission();

                SetVisible(false);

                SetVisibleForCost();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the grid and totals panel's layout space while they are
        /// invisible.
        /// </summary>
        private void SetVisible(bool blnVisible)
        {
            if (blnVisible)
            {
                this.grd.Visibility = Visibility.Visible;
                this.spTotal.Visibility = Visibility.Visible;
            }
            else
            {
                this.grd.Visibility = Visibility.Hidden;
                this.spTotal.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The value is set through the dispatcher at Background priority and Invoke waits for it.
        /// When called from the UI thread, this lets higher-priority dispatcher work such as
        /// rendering run first, so the bar can repaint during a long load.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, DispatcherPriority.Background, ProgressBar.ValueProperty, dblProgress);
        }

        /// <summary>
        /// Add New is shown to admins and to users with the add right; Collapsed also removes its
        /// layout space.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.ItemRqAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
        }

        private void InitCtrls()
        {
            try
            {
                mDelegateProgressBar = new UpdateProgressBarDelegate(this.progressBar.SetValue);
                EmployeeClass.cboLoadEmployee(cboHandledBy, -1, null, true, true, false, false, false, false, false);
                // Sets the first day of the month three months back, keeping the current time of
                // day. On 15 May, AddMonths(-3) gives 15 Feb, then AddDays(1 - 15) gives 1 Feb.
                // The To date is left empty.
                dateVoucherFrom.SelectedDate = System.DateTime.Now.AddMonths(-3).AddDays(1 - System.DateTime.Now.Day);
                // Restores the page size last stored for this user and screen, or "20" when none
                // is stored.
                MyClass.sysFun.cboLoadPaging(cboPageSize, MyClass.sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST, "PAGE_SIZE", "20"), 500);
                MyClass.WarehouseClass.cboLoadWarehouse(cboWarehouse, true);

                // Totals are always labelled with the primary currency, the same currency the
                // query attaches to every row.
                this.txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                this.txtCurrencyCodeAndSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The cost column and the cost totals need both the cost-viewing right and a checked Show
        /// Cost box. The query still returns cost_new whenever the right exists, so the box decides
        /// what is displayed and, in LoadDataFromDB, whether costs are recalculated.
        /// </summary>
        private void SetVisibleForCost()
        {
            try
            {
                if (MyClass.sysFun.CanViewCost() && chkShowCost.IsChecked == true)
                {
                    this.grd.Columns[INDEX_COST].Visibility = Visibility.Visible;
                    this.spCurrency.Visibility = Visibility.Visible;
                    this.spTotalAmount.Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[INDEX_COST].Visibility = Visibility.Collapsed;
                    this.spCurrency.Visibility = Visibility.Collapsed;
                    this.spTotalAmount.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// blnNeedCloseCnn is false only for the deferred first load, which skips closing the
        /// connection. Search stays disabled until the finally block, and the Enter handler in the
        /// keyword box checks IsEnabled, so Enter starts no second search meanwhile.
        /// </summary>
        public void RefreshGrid(Boolean blnNeedCloseCnn = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                mintCurPage = 1;
                this.btnSearch.IsEnabled = false;
                SetVisible(false);

                LoadDataFromDB(blnNeedCloseCnn);
                // A first load that stopped early has no table to page; the flag stays set.
                if (mDataSet.Tables.Count == 0)
                {
                    this.progressBar.Visibility = Visibility.Hidden;
                    return;
                }

                this.ShowCurPage(mintCurPage);

                // uc_Loaded reloads whenever it finds this flag set; clearing it here stops the
                // next Loaded event from running the same query again.
                MyClass.gVar.NeedRefreshInternalStockoutQuery = false;

                SetVisible(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// DataSet.Clear removes the rows of every table but keeps the tables. After the first
        /// successful fill, the "query" table therefore always exists. If a later load returns
        /// early, it leaves an empty table, which RefreshGrid then shows as zero records.
        /// Exceptions are shown here and not rethrown, so RefreshGrid carries on with whatever the
        /// table holds.
        /// </summary>
        private void LoadDataFromDB(Boolean blnNeedCloseCnn = true)
        {
            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn(false);
                }
                mDataSet.Clear();

                this.progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                String listWhereTotal = "";
                String listWhere = "";
                String strKeywords;

                String strVoucherDateFrom = null;
                String strVoucherDateTo = null;

                // Both date strings are built once and used in the cost recalculation query and in
                // the main filter.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strVoucherDateFrom = gFun.FormatDateTime(dateVoucherFrom.SelectedDate.Value);
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    strVoucherDateTo = gFun.FormatDateTime(dateVoucherTo.SelectedDate.Value, true);
                }

                SetVisibleForCost();

                // Costs are recalculated only when they are to be shown. Only goods that appear on
                // this owner's goods-issue stock lines within the chosen dates are included.
                if (chkShowCost.IsChecked == true && MyClass.sysFun.CanViewCost())
                {
                    String strSql;
                    String strOwnerIDList;
                    strSql = "select distinct goods_id from stock_io " +
                      " where owner_id=" + gVar.gstrOwnerID +
                      " and voucher_type_id=" + (gConst.DOC_TYPE_IGI).ToString();

                    if (strVoucherDateFrom != null)
                    {
                        strSql += " and voucher_date>=" + gFun.SngQuote(strVoucherDateFrom);
                    }

                    if (strVoucherDateTo != null)
                    {
                        strSql += " and voucher_date<=" + gFun.SngQuote(strVoucherDateTo);
                    }

                    // The goods ids are read as rows (GROUP_CONCAT would be cut at the server's
                    // length limit), joined with commas and wrapped in parentheses below so they
                    // can be used as an IN list. An empty result skips the recalculation
                    // altogether.
                    DataTable dtGoods = MysqlClass.GetDataTable(strSql);
                    // Despite its name, strOwnerIDList holds goods ids, and null ids are dropped.
                    // For ids 12, 15 and 40 it becomes "12,15,40" and then "(12,15,40)".
                    strOwnerIDList = String.Join(",", dtGoods.Rows.Cast<DataRow>().Where(r => r[0] != DBNull.Value).Select(r => r[0].ToString()));
                    if (strOwnerIDList != null && strOwnerIDList.Length > 0)
                    {
                        strOwnerIDList = "(" + strOwnerIDList + ")";

                        // A false result stops the load before the main query, leaving the data
                        // set cleared.
                        if (!CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST, this, true, strOwnerIDList))
                        {
                            return;
                        }
                    }
                }

                // The joins to stock_io, goods and brand give one row per stock line and exist for
                // the keyword and warehouse filters; distinct folds the repeats back to one row
                // per voucher. is_updated_date, has_right_edit and has_right_delete are
                // placeholder zeros that ShowCurPage fills in for each page. The dates are
                // returned as text so they can be reformatted there.
                String strSqlQuery = "select distinct internal_stockout.* " +
                    ",0 as is_updated_date" +
                    ",DATE_FORMAT(internal_stockout.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new" +
                    ",DATE_FORMAT(internal_stockout.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new" +
                    ",0 as has_right_edit,0 as has_right_delete" +
                    ",tbl_handled_by.fullname as handled_by_name " +
                    ",prepare_person.fullname as prepared_by_name" +
                    ",modify_person.fullname as modified_by_name " +
                    ",FORMAT(internal_stockout.total_qty," + gVar.SysPara.QtyDP + "," + MyClass.gFun.GetMySQLLocale() + ") as total_qty_new";

                // The cost is the sum, over this voucher's goods-issue stock lines, of average
                // unit cost times the absolute small-unit quantity, rounded to the amount
                // decimals. For example, lines of 2.50 × 4 and 1.20 × |-3| give 13.60. cost_new
                // exists only for users who may view cost, which matches the summing after the
                // fill.
                strSqlQuery += (MyClass.sysFun.CanViewCost()) ? ",(select round(sum(avg_unit_cost_su*abs(qty_small_unit))," + gVar.SysPara.AmountDP + ") from stock_io where stock_io.owner_id=" + gVar.gstrOwnerID + " and voucher_type_id=" + (gConst.DOC_TYPE_IGI).ToString() +
                    " and stock_io.voucher_id=internal_stockout.row_id) as cost_new " : "";

                // Every row carries the primary currency's symbol and code with an exchange rate
                // of 1.
                strSqlQuery += (MyClass.sysFun.CanViewCost()) ? "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new " +
                    ",1 as ex_rate_new " +
                    "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new " +
                    "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol "
                    : "";

                strSqlQuery += " from internal_stockout " +
                    " left join employee as tbl_handled_by on tbl_handled_by.row_id=internal_stockout.handled_by " +
                    " left join user as prepare_person on prepare_person.user_id=internal_stockout.created_by " +
                    " left join user as modify_person on modify_person.user_id=internal_stockout.modified_by" +
                    " left join stock_io on stock_io.voucher_id=internal_stockout.row_id" +
                    " left join goods on goods.goods_id=stock_io.goods_id" +
                    " left join brand on brand.brand_id=goods.brand_id";

                if (MyClass.gVar.SysPara.EnabledBatchNo)
                {
                    strSqlQuery += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }

                // This condition on stock_io turns its left join into an inner one, so vouchers
                // with no goods-issue stock line are not listed.
                strSqlQuery += " where internal_stockout.owner_id=" + gVar.gstrOwnerID +
                    " and stock_io.voucher_type_id=" + (gConst.DOC_TYPE_IGI).ToString();


                // Keywords are trimmed and lower-cased. Every test below goes through
                // gFun.SqlLike, and all tests are OR-ed inside one bracket that is opened with the
                // first test and closed at the end of this block.
                strKeywords = txtKeywords.Text.Trim().ToLower();

                if (strKeywords.Length > 0)
                {
                    listWhere = " and (goods.goods_name like " + gFun.SqlLike(strKeywords) +
                        " or brand.brand_name like " + gFun.SqlLike(strKeywords) +
                        " or goods.goods_code like " + gFun.SqlLike(strKeywords) +
                        " or goods.barcode like " + gFun.SqlLike(strKeywords) +
                        " or goods.model like " + gFun.SqlLike(strKeywords) +
                        " or goods.spec like " + gFun.SqlLike(strKeywords) +
                         " or stock_io.remark like " + gFun.SqlLike(strKeywords) +
                        " or internal_stockout.voucher_no like " + gFun.SqlLike(strKeywords) +
                        " or internal_stockout.description like " + gFun.SqlLike(strKeywords);

                    if (MyClass.gVar.SysPara.EnabledBatchNo)
                    {
                        listWhere += " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeywords);
                    }

                    if (MyClass.gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // If the keyword parses as a GS1 code, its GTIN is also matched against
                        // the goods barcode.
                        GS1Class tmpGS1Code = MyClass.sysFun.ParseGS1(strKeywords);
                        if (tmpGS1Code != null)
                        {
                            listWhere += " or goods.barcode like " + gFun.SqlLike(tmpGS1Code.GTIN);
                        }
                    }

                    listWhere += " )";
                }

                // Checking the pickers again agrees with the strings built above, because each
                // string is set exactly when its date is selected.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    listWhere += " and internal_stockout.voucher_date>=" + gFun.SngQuote(strVoucherDateFrom);
                }

                if (dateVoucherTo.SelectedDate != null)
                {
                    listWhere += " and internal_stockout.voucher_date<=" + gFun.SngQuote(strVoucherDateTo);
                }

                // Handled-by and warehouse are passed as command parameters, while the other
                // values are concatenated into the SQL text. A null selection adds no condition.
                Object objHandledBy = cboHandledBy.SelectedValue;
                Object objWarehouse = cboWarehouse.SelectedValue;

                if (objHandledBy != null)
                {
                    listWhere += " and internal_stockout.handled_by=@handled_by";
                }

                if (objWarehouse != null)
                {
                    listWhere += " and stock_io.warehouse_id=@warehouse_id";
                }

                if (listWhere.Length > 0)
                {
                    strSqlQuery += listWhere;
                }

                // Newest vouchers come first; row_id orders vouchers that share a date.
                strSqlQuery += " order by internal_stockout.voucher_date desc, internal_stockout.row_id desc ";

                MySqlCommand cmdMySQL = new MySqlCommand(strSqlQuery, MysqlClass.Connection);
                cmdMySQL.CommandTimeout = gConst.TIMEOUT_CMD;
                if (objHandledBy != null)
                {
                    cmdMySQL.Parameters.AddWithValue("@handled_by", objHandledBy.ToString());
                }
                if (objWarehouse != null)
                {
                    cmdMySQL.Parameters.AddWithValue("@warehouse_id", objWarehouse.ToString());
                }
                MySqlDataAdapter adapter = new MySqlDataAdapter(cmdMySQL);

                // Fills the named table "query"; being the only table, it is the Tables[0] read by
                // ShowCurPage and RemoveData.
                adapter.Fill(mDataSet, "query");

                ShowProgressBar(90);

                // The totals are computed from the whole data set, not from one page, so paging
                // does not recompute them.
                sysFun.SummaryAmount(mDataSet, "total_qty_new", this.txtTotalQty, false);

                if (MyClass.sysFun.CanViewCost())
                {
                    sysFun.SummaryAmount(mDataSet, "cost_new", this.txtTotalAmount, true);
                }

                ShowProgressBar(100);

                this.progressBar.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Resets only the keywords and both dates; the handled-by and warehouse selections stay,
        /// and nothing reloads until the next search.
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

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: on page 3 with a page size of 20, the first row gets 0 +
            // 1 + 2 × 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens and re-enabled in finally, even if
                // OpenTab throws.
                grd.IsEnabled = false;
                // The image's Tag carries the voucher row_id.
                String listTag = (sender as Image).Tag.ToString();
                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);

                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_VIEW, listTag);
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

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                grd.IsEnabled = false;

                // Same Tag convention as the view icon, opened in edit mode.
                String listTag = (sender as Image).Tag.ToString();
                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);

                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_EDIT, listTag);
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
        /// Searches the cached table linearly and removes the first row whose row_id matches.
        /// RemoveAt deletes the row outright, so the row count used by ShowCurPage drops at once.
        /// If no row matches, the table is unchanged.
        /// </summary>
        private void RemoveData(String strID)
        {
            int i = 0;
            try
            {
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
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

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            String strVoucherNo = null;
            String strVoucherDate = null;

            MySqlDataReader rd = null;
            try
            {
                MyClass.MysqlClass.CloseCnn(false);

                String listTag = (sender as Image).Tag.ToString();

                // The voucher number is read only for the confirmation text, and the date is
                // passed to the delete. If no row matches, both stay null and the message shows no
                // number.
                MySqlCommand cmdMySQLOne = new MySqlCommand(" select " +
                " voucher_no" +
                ",DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                " from internal_stockout where row_id=@row_id", MysqlClass.Connection);
                cmdMySQLOne.Parameters.AddWithValue("@row_id", listTag);
                cmdMySQLOne.CommandTimeout = gConst.TIMEOUT_CMD;
                rd = cmdMySQLOne.ExecuteReader();
                if (rd.Read())
                {
                    strVoucherDate = rd["voucher_date_new"].ToString();
                    strVoucherNo = rd["voucher_no"].ToString();
                }
                // The reader is closed before anything else uses the connection, because a MySQL
                // connection allows only one open reader at a time.
                if (rd != null)
                {
                    if (!rd.IsClosed)
                    {
                        rd.Close();
                    }
                    rd = null;
                }


                if (MessageBox.Show(gFun.ReadTextFromLanguage("30293") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // After a successful delete, the screens that show stock are flagged for
                    // refresh. The row is removed locally, the totals are summed again and the
                    // page redrawn instead of re-querying.
                    if (DeleteClass.DeleteInternalStockOut(listTag, strVoucherDate))
                    {
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        RemoveData(listTag);
                        sysFun.SummaryAmount(mDataSet, "total_qty_new", this.txtTotalQty, false);
                        if (MyClass.sysFun.CanViewCost())
                        {
                            sysFun.SummaryAmount(mDataSet, "cost_new", this.txtTotalAmount, true);
                        }
                        // ShowCurPage clamps the current page, so deleting the only row on the
                        // last page moves the view back one page.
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

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage was set by the last ShowCurPage call and is at least 1.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // The else branch only repairs a page number below 1; a click on page 1 redraws
            // nothing.
            if (mintCurPage > 1)
            {
                mintCurPage--;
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
            // At or past the last page, the click only pins the page number to the page count;
            // nothing is redrawn.
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
            else
            {
                if (mintCurPage >= mintTotalPage)
                {
                    mintCurPage = mintTotalPage;
                }
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter triggers a search only while btnSearch is enabled, that is, not during a load.
            if (e.Key == Key.Return && btnSearch.IsEnabled)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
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
                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);

                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins always pass. Other users need the edit right, plus either the right to edit other
        /// users' vouchers or to be the voucher's creator.
        /// </summary>
        Boolean HasRightModifyVoucher(String strID, Boolean blnShowMsg = true)
        {
            Boolean blnRet = false;
            String strTemp;
            try
            {
                //admin
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnRet = true;
                }
                else
                {
                    //has right to edit
                    if (gVar.gUser.ItemRqEdit == 1)
                    {
                        //can edit other voucher
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnRet = true;
                        }
                        else
                        {
                            //not admin,no right to edit other voucher
                            strTemp = MyClass.MysqlClass.GetOneFieldValue("select created_by from internal_stockout where row_id=" + strID, false);
                            if (int.Parse(strTemp) != gVar.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                }
                                blnRet = false;
                            }
                            else
                            {
                                blnRet = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // Nothing happens when no row is selected.
                if (mstrRowID == null)
                {
                    return;
                }

                grd.IsEnabled = false;

                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);


                // blnShowMsg is false here, so a user without the right silently gets the view tab
                // instead of the edit tab.
                if (HasRightModifyVoucher(mstrRowID, false))
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_EDIT, mstrRowID);
                }
                else
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_VIEW, mstrRowID);
                }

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

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

            // The first Loaded event always starts a load. Later Loaded events reload only when
            // NeedRefreshInternalStockoutQuery is set.
            if (mblnFirstTimeLoad)
            {
                if (mblnFirstTimeLoad)
                {
                    mblnFirstTimeLoad = false;
                }
                BeginThreadDelegate();
            }
            else
            {
                if (gVar.NeedRefreshInternalStockoutQuery)
                {
                    RefreshGrid();
                }
            }
        }

        private void BeginThreadDelegate()
        {
            try
            {
                // Delegate.BeginInvoke runs DoBackgroudWork on a thread-pool thread.
                ThreadDelegate threadDelegate = new ThreadDelegate(DoBackgroudWork);
                threadDelegate.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void DoBackgroudWork()
        {
            try
            {
                // The thread-pool thread only posts RefreshGrid(false) back to the dispatcher. The
                // query itself runs on the UI thread once the Loaded handler has returned, without
                // closing the connection first.
                ThreadDelegate threadDelegate = new ThreadDelegate(() => RefreshGrid(false));
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, threadDelegate);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView rowView = ((DataRowView)grd.SelectedItem);
                    // Reads row_id from the underlying DataRow of the bound page table.
                    mstrRowID = rowView.Row["row_id"].ToString();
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

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early before the first load so that the combo filled during construction
            // touches no data.
            if (mblnFirstTimeLoad)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // Saves the chosen size for this user and screen, restored by InitCtrls next time.
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Uses the combo's page size, or the default when none is selected, and keeps it in
        /// mintPageSize for the row headers. It clamps the requested page to the valid range, sets
        /// the paging buttons, and binds a copy of that page's rows with rights and dates filled
        /// in.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            int intStart;
            int intEnd;
            int intPageSize;
            try
            {
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                mintPageSize = intPageSize;

                int intTotalRows = mDataSet.Tables[0].Rows.Count;
                this.txtTotalRecords.Text = System.Convert.ToString(intTotalRows);
                // Ceiling division: 45 rows at 20 per page gives 2 with a remainder of 5, so 3
                // pages.
                mintTotalPage = intTotalRows / intPageSize;
                if (intTotalRows % intPageSize > 0)
                {
                    mintTotalPage++;
                }

                // With zero rows there is still one, empty page.
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else
                {
                    if (intCurPage > mintTotalPage)
                    {
                        intCurPage = mintTotalPage;
                    }
                }
                mintCurPage = intCurPage;

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // First and Prev are hidden on page 1, Next and Last are hidden on the last page,
                // and all four are hidden when there is only one page.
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
                        if ((intCurPage > 1) && (intCurPage < mintTotalPage))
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

                int i;

                DataTable dt = new DataTable();
                // Clone copies only the columns. The rows are imported one by one, so rights and
                // dates written below change the page copy and not mDataSet.
                dt = mDataSet.Tables[0].Clone();

                // On page 3 of 45 rows at 20 per page, start = 40 and end = 59, which is clamped
                // to 44. With zero rows, end is -1 and no row is copied.
                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intTotalRows - 1)
                {
                    intEnd = intTotalRows - 1;
                }

                for (i = intStart; i <= intEnd; i++)
                {
                    dt.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                // Admins get edit and delete. A creator gets each right their item rights allow.
                // Other users get these rights only with EditOtherVoucher. If created_by fails to
                // parse, the catch below shows the error and the grid is not rebound.
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    int intHasRight = 0;
                    int intHasRightDel = 0;
                    int intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());
                    //admin
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRight = 1;
                        intHasRightDel = 1;
                    }
                    else
                    {
                        //creator self
                        if (intCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.ItemRqEdit == 1)
                            {
                                intHasRight = 1;
                            }
                            if (gVar.gUser.ItemRqDelete == 1)
                            {
                                intHasRightDel = 1;
                            }
                        }
                        else
                        {
                            //other user's voucher,can edit
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.ItemRqEdit == 1)
                                {
                                    intHasRight = 1;
                                }
                                if (gVar.gUser.ItemRqDelete == 1)
                                {
                                    intHasRightDel = 1;
                                }
                            }
                        }
                    }

                    dt.Rows[i]["has_right_edit"] = intHasRight;
                    dt.Rows[i]["has_right_delete"] = intHasRightDel;

                    // Imported rows always carry the query's 0 here, and the 1 is written only to
                    // the page copy. Every redraw therefore formats the dates again from the
                    // unformatted strings kept in mDataSet.
                    if (int.Parse(dt.Rows[i]["is_updated_date"].ToString()) == 0)
                    {
                        dt.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["voucher_date_new"].ToString());
                        dt.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat(dt.Rows[i]["modified_datetime_new"].ToString());
                        dt.Rows[i]["is_updated_date"] = 1;
                    }

                }

                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
