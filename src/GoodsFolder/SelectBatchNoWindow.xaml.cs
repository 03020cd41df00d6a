/*
 * A window that lists the stock batches of one goods item, per warehouse, and returns the ones the
 * user checks to the document that opened it. The caller first passes the goods and unit data to
 * ReceiveData, which runs RefreshData; that loads the batch totals into mDataSet through
 * LoadGoodsFromDB and then shows one page of them with ShowGoodsForPaging. The checkbox handlers
 * and the double-click handler set each row's is_checked flag inside mDataSet. btnOK_Click then
 * gives the whole DataSet and the checked count to the caller's AddBatchNo, chosen by the page ID
 * it stored. mblnFirstTimeLoad stays true until Window_Loaded, so combo box changes made during
 * setup do not trigger a reload.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// SelectBatchNoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectBatchNoWindow : Window
    {
        /// <summary>
        /// Holds one table, filled by LoadGoodsFromDB as "data" and always read as Tables[0];
        /// paging, checking and the returned result all work on this same in-memory table.
        /// </summary>
        DataSet mDataSet = new DataSet();
        /// <summary>
        /// Page count and row count, recomputed on each ShowGoodsForPaging call and used by the
        /// paging buttons and row headers.
        /// </summary>
        int mintTotalPage;
        int mintTotal;
        int mintCurPage = 1;
        int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        int mintTotalChecked;
        /// <summary>
        /// Page ID of the calling document; btnOK_Click switches on it to pick the AddBatchNo
        /// target, and -1 matches no case.
        /// </summary>
        int mintFromPage = -1;
        /// <summary>
        /// Warehouse and batch of the grid's selected row, set by grd_SelectionChanged; -1 means no
        /// row is selected, and in that case a double-click does nothing.
        /// </summary>
        int mintSelectedBatchID = -1;
        int mintSelectedWarehouseID = -1;
        /// <summary>
        /// Index passed back to the caller's AddBatchNo; it is stored as received and never read
        /// here for any other purpose.
        /// </summary>
        int mintIndexOfGoodsChose = -1;
        UserControl moFromUC;
        /// <summary>
        /// True from the constructor until Window_Loaded, so the two SelectionChanged handlers skip
        /// reloading while the combo boxes are filled and preset.
        /// </summary>
        bool mblnFirstTimeLoad;  // 第一次加载
        string mstrGoodsID;
        /// <summary>
        /// Unit settings copied from the goods in ReceiveData; when mblnUsingSmallUnit is false,
        /// quantities are rewritten as big units plus a small-unit remainder.
        /// </summary>
        bool mblnUsingSmallUnit = true;
        decimal mdecUnitConversionRate = 1;
        string mstrUnitName;
        string mstrSmallUnitName;
        /// <summary>
        /// Grid column positions of the two expiration columns, which SetVisible shows or hides;
        /// they must match the column order in the XAML.
        /// </summary>
        const int INDEX_EXPIRATION_DATE = 2;
        const int INDEX_DAYS_UNTIL_EXPIRATION = 3;

        /// <summary>
        /// Sets up state and controls only; no data is loaded until ReceiveData is called.
        /// </summary>
        public SelectBatchNoWindow()
        {
            try
            {
                InitializeComponent();

                // Calls CloseCnn(false) before setup; LoadGoodsFromDB makes the same call when
                // asked to.
                MysqlClass.CloseCnn(false);

                InitVar();
                InitCtrls();
                SetVisible();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The expiration columns appear only when the system setting is on, which matches the SQL
        /// that adds those fields only under the same setting.
        /// </summary>
        void SetVisible()
        {
            try
            {
                // 是否显示有效期
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void InitVar()
        {
            mintTotalChecked = 0;
            mblnFirstTimeLoad = true;
        }

        /// <summary>
        /// Fills the warehouse list and the page size list, then reads the saved page size for this
        /// window and user, falling back to the default when none is saved.
        /// </summary>
        void InitCtrls()
        {
            try
            {
                txtTotalChecked.Text = "0";
                WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse, 0);

                sysFun.cboLoadPaging(cboPageSize
                    , sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_SELECT_BATCH_NO, "PAGE_SIZE", gConst.DEFAULT_PAGE_SIZE.ToString()), 500);
                // The page size comes from the combo box's resolved value rather than the ini
                // string, so it is whatever entry the combo box actually selected.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the checked counter, because the reload below replaces every row and so drops all
        /// is_checked flags, then reloads and redraws the current page. The wait cursor is reset in
        /// finally even when a step fails.
        /// </summary>
        public void RefreshData(bool blnNeedCloseCnn = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                mintTotalChecked = 0;
                txtTotalChecked.Text = mintTotalChecked.ToString();

                LoadGoodsFromDB(blnNeedCloseCnn);
                ShowGoodsForPaging(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds one grouped query that returns a row per warehouse and batch, with the summed
        /// quantity of the goods, and fills it into mDataSet. The optional warehouse filter is
        /// added after HAVING so that it joins the same condition list.
        /// </summary>
        void LoadGoodsFromDB(bool blnNeedCloseCnn = true)
        {
            try
            {
                if (blnNeedCloseCnn == true)
                {
                    MysqlClass.CloseCnn(false);
                }

                // Clear removes the old rows but keeps the "data" table, so Fill adds the new rows
                // to that same table.
                mDataSet.Clear();
                string strWarehouseID = null;
                string strSQL = "SELECT b.warehouse_id,warehouse.warehouse_name,b.batch_id,goods_batch_no.batch_no";
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    strSQL += (",goods_batch_no.displayed_expiration_date"
                        + ",goods_batch_no.expiration_date"
                        + ",DATEDIFF(goods_batch_no.expiration_date, CURDATE()) as days_until_expiration");
                }
                // Adds constant columns for the grid and for later use: the unit name as a quoted
                // literal, is_checked starting at 0, and a "warehouse-batch" key. For example,
                // warehouse 3 and batch 17 give "3-17", which the checkboxes hold as their Tag.
                strSQL += ("," + gFun.SngQuote(mstrUnitName)
                    + " as unit_name,0 as is_checked ,CONCAT_WS('-', b.warehouse_id, b.batch_id) as warehouse_id_batch_id");
                // total_qty is formatted in SQL with the system's quantity decimals and locale.
                // is_updated_qty_big_unit starts at 0 so that ShowGoodsForPaging converts each row
                // only once.
                strSQL += (", FORMAT(sum(new_small_qty),"
                            + gVar.SysPara.QtyDP.ToString() +
                            "," + gFun.GetMySQLLocale() + ") as total_qty ,0 as is_updated_qty_big_unit ");

                // Quantities come from the initial stock plus every stock movement of the goods,
                // joined by UNION ALL so that equal rows are not merged. Only groups with a total
                // above zero and a batch ID of zero or more are kept.
                strSQL += (" FROM "
                        + " (select warehouse_id, batch_id, initial_qty as new_small_qty from goods_initial where goods_initial.goods_id = "
                        + "@goods_id" + " UNION all "
                        + " select  warehouse_id, batch_id, stock_io.qty_small_unit as new_small_qty from stock_io where stock_io.goods_id = " + "@goods_id"
                        + ") AS b "
                        + " left join goods_batch_no on b.batch_id = goods_batch_no.batch_id "
                        + " left join warehouse on warehouse.warehouse_id=b.warehouse_id "
                        + " GROUP BY b.warehouse_id,b.batch_id "
                        + " HAVING total_qty > 0 and b.batch_id>=0");
                // Index 0 of the warehouse combo box adds no filter; any other index restricts the
                // rows to the selected warehouse.
                if (int.Parse(cboWarehouse.SelectedIndex.ToString()) != 0)
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                    strSQL += " and b.warehouse_id=@warehouse_id";
                }
                // With expiration dates enabled, the earliest expiring batch is listed first;
                // otherwise batches are sorted by batch number and then by warehouse.
                if (gVar.SysPara.EnabledExpirationDate)
                {
                    strSQL += " order by goods_batch_no.expiration_date asc,goods_batch_no.batch_no asc,b.warehouse_id asc ";
                }
                else
                {
                    strSQL += " order by goods_batch_no.batch_no asc,b.warehouse_id asc ";
                }

                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                // The goods ID and warehouse ID are passed as parameters; the warehouse parameter
                // is added only when the filter text was appended.
                cmd.Parameters.AddWithValue("@goods_id", mstrGoodsID);
                if (strWarehouseID != null)
                {
                    cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);
                }
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                da.Fill(mDataSet, "data");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works out the page count, clamps the requested page into range and sets the paging
        /// buttons. It converts quantities for the rows of that page only, then binds just that
        /// slice of the table to the grid.
        /// </summary>
        void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                // 计算总行数
                mintTotal = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = mintTotal.ToString();

                // 计算总页数
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage++;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // 显示当前页数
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

                // 按钮可见性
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

                // 转换成布局方式显示的大单位或带小数小单位格式
                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // The conversion overwrites total_qty in place with display text and sets
                    // is_updated_qty_big_unit to 1. That way, revisiting a page does not parse and
                    // divide text that has already been converted.
                    if (!mblnUsingSmallUnit)
                    {
                        // 总数量（带单位）
                        int intRowStart = (intCurPage - 1) * mintPageSize;
                        int intRowEnd = intCurPage * mintPageSize - 1;
                        if (intRowEnd > mDataSet.Tables[0].Rows.Count - 1)
                        {
                            intRowEnd = mDataSet.Tables[0].Rows.Count - 1;
                        }
                        for (int i = intRowStart; i <= intRowEnd; i++)
                        {
                            if (int.Parse(mDataSet.Tables[0].Rows[i]["is_updated_qty_big_unit"].ToString()) == 0)
                            {
                                decimal curQty = decimal.Parse(mDataSet.Tables[0].Rows[i]["total_qty"].ToString());
                                decimal curQtyBigUnit;
                                decimal curQtySmallUnit;
                                // Splits the small-unit total into whole big units and a
                                // remainder. For example, a quantity of 25 at a rate of 12 gives 2
                                // and 1, so the text is "2" + unit name + "1" + small unit name; a
                                // remainder of 0 leaves just "2".
                                curQtyBigUnit = curQty / mdecUnitConversionRate;
                                string strQty = ((int)curQtyBigUnit).ToString();
                                curQtySmallUnit = curQty % mdecUnitConversionRate;
                                if ((int)curQtySmallUnit != 0)
                                {
                                    strQty += (mstrUnitName + ((int)curQtySmallUnit).ToString() + mstrSmallUnitName);
                                }
                                mDataSet.Tables[0].Rows[i]["total_qty"] = strQty;
                                mDataSet.Tables[0].Rows[i]["is_updated_qty_big_unit"] = 1;
                            }
                        }
                    }

                    // The grid gets a paged copy starting at the page's first row, so edits made
                    // through the grid do not reach mDataSet; the checkboxes update mDataSet
                    // through their Tag instead.
                    grd.ItemsSource = gFun.DataTablePaging(mDataSet.Tables[0]
                    , (intCurPage - 1) * mintPageSize
                    , mintPageSize).DefaultView;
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
        }

        /// <summary>
        /// On the last page this only clamps the page number and does not redraw.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage++;
            ShowGoodsForPaging(mintCurPage);
        }

        /// <summary>
        /// A new page size restarts at page 1, is saved for this user when a value is selected, and
        /// triggers a full reload, which also clears the checked rows.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            if (mDataSet == null)
            {
                return;
            }

            mintCurPage = 1;
            if (cboPageSize.SelectedValue == null)
            {
                mintPageSize = gConst.DEFAULT_PAGE_SIZE;
            }
            else
            {
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SELECT_BATCH_NO, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            RefreshData(true);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowGoodsForPaging(mintCurPage);
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowGoodsForPaging(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            ShowGoodsForPaging(mintCurPage);
        }

        /// <summary>
        /// Shows the row's position across all pages. For example, the first row of page 3 at a
        /// page size of 20 gets header 0 + 1 + 40 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// The entry point the calling document uses after creating the window. It stores the
        /// return target, shows the goods, presets the warehouse and sets the units, then loads the
        /// data. The units must be set before RefreshData because both the query and the paging use
        /// them.
        /// </summary>
        public void ReceiveData(UserControl oFromUC, int intFromPage, int intIndex
            , GoodsChoseClass oGoods, string strWarehouseID = null)
        {
            string strGoodsInfo = "";
            try
            {
                mintFromPage = intFromPage;
                moFromUC = oFromUC;
                mintIndexOfGoodsChose = intIndex;

                mstrGoodsID = oGoods.GoodsID;
                txtGoodsCode.Text = oGoods.GoodsCode;

                strGoodsInfo = oGoods.GoodsName;
                if (oGoods.Model != null && oGoods.Model.Length > 0)
                {
                    strGoodsInfo += " " + oGoods.Model;
                }
                if (oGoods.Spec != null && oGoods.Spec.Length > 0)
                {
                    strGoodsInfo += " " + oGoods.Spec;
                }
                txtGoodsInfo.Text = strGoodsInfo;

                // 默认仓库
                if (oGoods.WarehouseID != null)
                {
                    cboWarehouse.SelectedValue = oGoods.WarehouseID;
                }
                else if (strWarehouseID != null)
                {
                    cboWarehouse.SelectedValue = strWarehouseID;
                }

                // 单位换算
                mblnUsingSmallUnit = oGoods.UsingSmallUnit;
                mstrUnitName = oGoods.UnitName;
                mdecUnitConversionRate = oGoods.UnitConversionRate;
                mstrSmallUnitName = oGoods.SmallUnitName;

                RefreshData(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            RefreshData(true);
        }

        /// <summary>
        /// Counts the checked rows across the whole table, not just the visible page, and hands
        /// over every row together with that count. The close in finally runs on every path, but
        /// the window closes only when the target's AddBatchNo returned true.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool blnRsg = false;
            try
            {
                // 判断是否有选择商品
                int n = 0;
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (int.Parse(mDataSet.Tables[0].Rows[i]["is_checked"].ToString()) == 1)
                    {
                        n++;
                    }
                }
                // With nothing checked, a message is shown and the window stays open, because
                // blnRsg is still false when finally runs.
                if (n == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10699"));
                    return;
                }

                // 把选择的批号带回来源单据
                switch (mintFromPage)
                {
                    case gConst.MSG_ID_SB:
                        blnRsg = ((Sale.Invoice)moFromUC).AddBatchNo(mintIndexOfGoodsChose, n, mDataSet);
                        break;
                    case gConst.MSG_ID_PURCHASE_RECEIPT:
                        blnRsg = ((Purchase.PurchaseReceipt)moFromUC).AddBatchNo(mintIndexOfGoodsChose, n, mDataSet);
                        break;
                    case gConst.MSG_ID_INTERNAL_GOODS_RECEIPT:
                        blnRsg = ((Inventory.InternalGoodsReceipt)moFromUC).AddBatchNo(mintIndexOfGoodsChose, n, mDataSet);
                        break;
                    case gConst.MSG_ID_INVENTORY_GOODS_ISSUE:
                        blnRsg = ((Inventory.InternalGoodsIssue)moFromUC).AddBatchNo(mintIndexOfGoodsChose, n, mDataSet);
                        break;
                    case gConst.MSG_ID_INVENTORY_TRANSFER:
                        blnRsg = ((Inventory.InventoryTransfer)moFromUC).AddBatchNo(mintIndexOfGoodsChose, n, mDataSet);
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT:
                        blnRsg = ((Inventory.InventoryAdjustment)moFromUC).AddBatchNo(mintIndexOfGoodsChose, n, mDataSet);
                        break;
                    // The list page IDs are accepted but do nothing, so blnRsg stays false and the
                    // window remains open.
                    case gConst.MSG_ID_INVENTORY_TRANSFER_LIST:
                        break;
                    case gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST:
                        break;
                    case gConst.MSG_ID_INTERNAL_STOCK_IN_LIST:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // 关闭窗口
                if (blnRsg)
                {
                    Close();
                }
            }
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            Check(sender, 1);
        }

        /// <summary>
        /// Finds the row whose warehouse and batch match the checkbox's Tag key, sets its
        /// is_checked flag and updates the counter, which is clamped between 0 and the row count.
        /// The break stops at the first match, since each warehouse and batch pair appears once
        /// after grouping.
        /// </summary>
        void Check(object sender, int intIsCheck)
        {
            try
            {
                string strWarehouse_id_batch_id = (sender as CheckBox).Tag.ToString();
                // The Tag key is split at '-' into its warehouse part and its batch part. These
                // are compared as strings with the row values.
                string strWarehouseID = gFun.SeparateStr(strWarehouse_id_batch_id, 0, '-');
                string strBatchID = gFun.SeparateStr(strWarehouse_id_batch_id, 1, '-');
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (strWarehouseID.Equals(mDataSet.Tables[0].Rows[i]["warehouse_id"].ToString())
                        && strBatchID.Equals(mDataSet.Tables[0].Rows[i]["batch_id"].ToString()))
                    {
                        mDataSet.Tables[0].Rows[i]["is_checked"] = intIsCheck;
                        if (intIsCheck == 1)
                        {
                            mintTotalChecked++;
                            if (mintTotalChecked > mDataSet.Tables[0].Rows.Count)
                            {
                                mintTotalChecked = mDataSet.Tables[0].Rows.Count;
                            }
                        }
                        else
                        {
                            mintTotalChecked--;
                            if (mintTotalChecked < 0)
                            {
                                mintTotalChecked = 0;
                            }
                        }
                        txtTotalChecked.Text = mintTotalChecked.ToString();
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            Check(sender, 0);
        }

        /// <summary>
        /// Double-clicking checks the selected row and then raises the OK click, so that row is
        /// returned along with any rows already checked. With no selection the IDs are -1 and
        /// nothing happens.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int i = 0;

            try
            {
                // 双击时单选，并返回客户端
                if (mintSelectedBatchID != -1 && mintSelectedWarehouseID != -1)
                {
                    for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                    {
                        if (int.Parse(mDataSet.Tables[0].Rows[i]["batch_id"].ToString()) == mintSelectedBatchID
                            && int.Parse(mDataSet.Tables[0].Rows[i]["warehouse_id"].ToString()) == mintSelectedWarehouseID)
                        {
                            mDataSet.Tables[0].Rows[i]["is_checked"] = 1;
                            btnOK.RaiseEvent(new System.Windows.RoutedEventArgs(Button.ClickEvent));
                            break;
                        }
                    }
                }

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Remembers the selected row's IDs for grd_MouseDoubleClick; a cleared selection resets
        /// both to -1.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (grd.SelectedItem != null)
                {
                    DataRowView row = (DataRowView)grd.SelectedItem;
                    mintSelectedBatchID = int.Parse(row.Row["batch_id"].ToString());
                    mintSelectedWarehouseID = int.Parse(row.Row["warehouse_id"].ToString());
                }
                else
                {
                    mintSelectedBatchID = -1;
                    mintSelectedWarehouseID = -1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Drops the references to the data and to the calling control when the window closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mDataSet != null)
            {
                mDataSet = null;
            }
            moFromUC = null;
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    break;
                default:
                    break;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// From here on, changes to the warehouse or the page size reload the data.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mblnFirstTimeLoad = false;
        }

        /// <summary>
        /// Goes back one page only when not already on the first page; a page number below 1 is
        /// reset to 1 without redrawing.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowGoodsForPaging(mintCurPage);
            }
            else
            {
                if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }
    }
}
