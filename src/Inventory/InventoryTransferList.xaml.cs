/*
 * A WPF list control that queries inventory transfer vouchers from MySQL, keeps the whole filtered
 * result in memory and shows it one page at a time. LoadDataFromDB builds SQL from the keyword,
 * date, warehouse and handler filters and fills mDataSet. ShowCurPage then copies the current page
 * into a new table, fills each row's edit and delete flags from the current user's rights, and
 * binds that table to the grid. The dataset and paging state are static, so every instance of the
 * control shares them. Deleting removes the voucher in the database, drops the row locally and
 * redraws the page without a new query. The gVar.NeedRefreshGoodsTransferQuery flag is cleared
 * after each load and checked on Loaded to decide whether to query again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Data;

namespace seltalor.Inventory
{
    public partial class InventoryTransferList : UserControl
    {
        /// <summary>
        /// Full filtered result, in a single table named "query" that is read as Tables[0]; it is
        /// replaced on every load, and RemoveData edits it in place after a delete.
        /// </summary>
        private static DataSet mDataSet;
        /// <summary>
        /// One-based page number; ShowCurPage clamps it into 1..mintTotalPage before it is used.
        /// </summary>
        private static int mintCurPage = 1;
        /// <summary>
        /// Recomputed by ShowCurPage and at least 1 after any successful call; the next and last
        /// page buttons read it.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size used by the last ShowCurPage call; grd_LoadingRow needs it to number rows
        /// across pages.
        /// </summary>
        private static int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// row_id of the selected grid row, or null when nothing is selected; set by
        /// grd_SelectionChanged and read by the double-click handler.
        /// </summary>
        private string mstrRowID;

        public InventoryTransferList()
        {           
            try
            {
                InitializeComponent(); 
                // uc_Loaded checks this flag, so it starts out false here and the first Loaded
                // event does not repeat the query made below.
                gVar.NeedRefreshGoodsTransferQuery = false;
                // The connection is closed once here, and false is passed to RefreshGrid so that
                // LoadDataFromDB does not close it a second time.
                MysqlClass.CloseCnn();

                // InitCtrls must run before the first load, because it sets the default start date
                // and the page size combo that the query and ShowCurPage read.
                InitCtrls();
                RefreshGrid(false);

                //按钮权限
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            // Admins and users with the transfer-add right see the Add button; for everyone else
            // it is collapsed, so it takes no layout space.
            if (gVar.gUser.ItemTransferAdd == 1
                    || gVar.gUser.IsAdmin == 1)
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
                // Default start date is day 1 of the month three months back, with the current
                // time of day kept: on day 20, AddMonths(-3) keeps day 20 and AddDays(1 - 20)
                // moves back 19 days to day 1.
                dateVoucherFrom.SelectedDate = System.DateTime.Now.AddMonths(-3).AddDays(1 - System.DateTime.Now.Day);
                // The page size saved for this user and list is restored, falling back to the
                // default when none is stored.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_TRANSFER_LIST, "PAGE_SIZE", gConst.DEFAULT_PAGE_SIZE.ToString()));
                WarehouseClass.cboLoadWarehouse(cboWarehouseFrom, true);
                WarehouseClass.cboLoadWarehouse(cboWarehouseTo, true);
                EmployeeClass.cboLoadEmployee(cboHandleBy);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Queries again, then redraws the stored current page; ShowCurPage clamps that page if the
        /// new result is shorter. The default argument closes the connection before the query.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn=true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);

                gVar.NeedRefreshGoodsTransferQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the SQL from the filter controls and fills mDataSet. On failure the error is
        /// shown and mDataSet is left as a new DataSet with no table.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn= true)
        {
            String strSQL;
            String strFilter = "";
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
                
                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                mDataSet = new DataSet();

                // stock_io, goods, brand and batch are joined only so the keyword filter can match
                // line-level fields. A transfer with many lines yields many joined rows, and
                // distinct folds them back to one row per voucher, since every selected column
                // comes from voucher-level tables. Because the stock_io condition sits in the
                // WHERE clause, only transfers with at least one stock_io line of the transfer
                // type are listed. has_right_edit and has_right_delete are placeholders that
                // ShowCurPage fills in; total_qty is formatted with QtyDP decimals in the MySQL
                // locale.
                strSQL = "select distinct goods_transfer.*, tblHandlerByFrom.fullname as handled_by_name, warehouse_from.warehouse_name as warehouse_name_from, warehouse_to.warehouse_name as warehouse_name_to " +
                    ",DATE_FORMAT(goods_transfer.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                    ",DATE_FORMAT(goods_transfer.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new " +
                    ",0 as has_right_edit" +
                    ",0 as has_right_delete" +
                    ", prepare_person.fullname as prepared_by_name" +
                    ",modify_person.fullname as modified_by_name" +
                    ", FORMAT(goods_transfer.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as total_qty_new " +
                    " from goods_transfer " +
                    " left join user as prepare_person on prepare_person.user_id=goods_transfer.created_by " +
                    " left join user as modify_person on modify_person.user_id=goods_transfer.modified_by " +
                    " left join employee as tblHandlerByFrom on tblHandlerByFrom.row_id=goods_transfer.handled_by_id_from " +
                    " left join stock_io on stock_io.voucher_id=goods_transfer.row_id " +
                    " left join goods on goods.goods_id=stock_io.goods_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id " +
                    " left join warehouse as warehouse_from on warehouse_from.warehouse_id=goods_transfer.warehouse_id_from " +
                    " left join warehouse as warehouse_to on warehouse_to.warehouse_id=goods_transfer.warehouse_id_to " +
                    " where goods_transfer.owner_id=" + gVar.gstrOwnerID +
                    "  and stock_io.voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_TRANSFER.ToString();

                // The keyword is trimmed and lowercased; an empty result skips every keyword
                // condition.
                String strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    // Opens a parenthesised OR group that is closed after the optional GS1 term.
                    // This keeps the AND filters that follow applying to the whole group, not just
                    // to its last term.
                    strFilter = " and (goods.goods_name like " + gFun.SqlLike(strKeywords)
                        + " or brand.brand_name like " + gFun.SqlLike(strKeywords)
                        + " or goods.goods_code like " + gFun.SqlLike(strKeywords)
                        + " or goods.barcode like " + gFun.SqlLike(strKeywords)
                        + " or goods.model like " + gFun.SqlLike(strKeywords)
                        + " or goods.spec like " + gFun.SqlLike(strKeywords)
                        + " or stock_io.remark like " + gFun.SqlLike(strKeywords)
                        + " or goods_transfer.voucher_no like " + gFun.SqlLike(strKeywords)
                        + " or goods_transfer.description like " + gFun.SqlLike(strKeywords)
                        + " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeywords);

                    //GS1解析
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        // When GS1 parsing is enabled and the keyword parses, the GTIN taken from
                        // it is also matched against the barcode, inside the same OR group.
                        GS1Class objGS1 = sysFun.ParseGS1(strKeywords);
                        if (objGS1 != null)
                        {
                            strFilter = strFilter + " or goods.barcode like " + gFun.SqlLike(objGS1.GTIN);
                        }
                    }

                    strFilter = strFilter + ")";
                }

                // Each date bound is added only when a date is picked, so a null picker leaves
                // that end of the range open.
                if (dateVoucherFrom.SelectedDate != null)
                {
                    strFilter += " and goods_transfer.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime((DateTime)dateVoucherFrom.SelectedDate, false));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    strFilter += " and goods_transfer.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime((DateTime)dateVoucherTo.SelectedDate, true));
                }
                // The warehouse and handler filters apply only when the combo has a selection; the
                // selected value goes into the SQL as a bare number.
                if (cboWarehouseFrom.SelectedValue != null)
                {
                    strFilter += " and goods_transfer.warehouse_id_from=" + cboWarehouseFrom.SelectedValue.ToString();
                }
                if (cboWarehouseTo.SelectedValue != null)
                {
                    strFilter += " and goods_transfer.warehouse_id_to=" + cboWarehouseTo.SelectedValue.ToString();
                }
                if (cboHandleBy.SelectedValue != null)
                {
                    strFilter += " and goods_transfer.handled_by_id_from=" + cboHandleBy.SelectedValue.ToString();
                }

                if (strFilter.Length > 0)
                {
                    strSQL += strFilter;
                }

                // Newest vouchers come first, and row_id breaks ties between equal dates, which
                // keeps the page boundaries stable between loads.
                strSQL += " order by goods_transfer.voucher_date desc, goods_transfer.row_id desc ";

                // The table is named "query", and it is the only table in mDataSet, so it becomes
                // Tables[0].
                MySqlDataAdapter adapter = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD });
                adapter.Fill(mDataSet, "query");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only the keyword and the date pickers are reset; the warehouse and handler selections
        /// and the grid stay as they are until the next search.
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
            // Row headers count on across pages: on page 3 with page size 20, the first row shows
            // 0 + 1 + 2 * 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The clicked image's Tag carries the voucher row_id, which is passed to the tab
                // as the record to open read-only.
                string strID = (sender as Image).Tag.ToString();
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);

                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_TRANSFER, gConst.OP_TYPE_VIEW, strID
                    , null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Same as the view handler except for the operation type; this path does not check
                // edit rights itself.
                string strID = (sender as Image).Tag.ToString();
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);

                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_TRANSFER, gConst.OP_TYPE_EDIT, strID
                    , null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Linear search of the in-memory table that removes the first row with a matching row_id
        /// and stops; if no row matches, the table is left unchanged.
        /// </summary>
        private void RemoveData(string strID)
        {
            int i;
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

        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MySqlDataReader dr = null;
            string strVoucherNo = null;
            string strVoucherDate = null;

            try
            {
                // The connection is closed first, so the reader below starts on a connection with
                // no other reader open.
                MysqlClass.CloseCnn();
                
                string strID = (sender as Image).Tag.ToString();
                string strSQL = " select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new " +
                    " from goods_transfer where row_id=" + strID;
                MySqlCommand dcmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                dcmd.CommandTimeout = gConst.TIMEOUT_CMD;
                dr = dcmd.ExecuteReader();
                // If no voucher has this id, the number and date stay null, and the confirmation
                // is still shown with an empty number.
                if (dr.Read())
                {
                    strVoucherDate = dr["voucher_date_new"].ToString();
                    strVoucherNo = dr["voucher_no"].ToString();
                }
                // The reader is closed before the confirmation and the delete, so the delete can
                // use the connection.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }

                // The confirmation is built from language table entries plus the voucher number;
                // only Yes goes on to the delete.
                if (MessageBox.Show(
                    gFun.ReadTextFromLanguage("30293") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo
                    , gFun.ReadTextFromLanguage("30021")
                    , System.Windows.MessageBoxButton.YesNo
                    ) == System.Windows.MessageBoxResult.Yes)
                {
                    // The voucher date read above is passed along with the id; nothing changes
                    // locally unless the delete reports success.
                    if (DeleteClass.DeleteGoodsTransfer(strID, strVoucherDate))
                    {
                        // These flags make other views that show stock data reload the next time
                        // they are shown.
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;

                        // The row is removed locally instead of running the query again.
                        // ShowCurPage then clamps the page: with 21 rows and page size 20 on page
                        // 2, a delete leaves 20 rows and 1 page, so page 2 becomes page 1.
                        RemoveData(strID);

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
            // mintTotalPage is at least 1 once a page has been shown, and ShowCurPage clamps any
            // value out of range.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only from page 2 or later; a page below 1 is reset to 1 without a redraw.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward only while pages remain; otherwise the page is pinned to the last one
            // without a redraw.
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A search always closes the connection and queries again, keeping the current page
            // number, which ShowCurPage clamps.
            RefreshGrid();
        }

        private void imgShip_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the keyword box raises the Search button's Click, so it takes the same path
            // as clicking the button.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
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
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_TRANSFER, gConst.OP_TYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins always have the right. Other users need the transfer-edit right, and then either
        /// the right to edit other users' vouchers or to be the voucher's creator. Without the edit
        /// right the result is false and no message is shown. Any exception is shown and false is
        /// returned.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnHasRight = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnHasRight = true;
                }
                else if (gVar.gUser.ItemTransferEdit == 1)
                {
                    if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        blnHasRight = true;
                    }
                    else
                    {
                        int intCreatedBy;
                        // The creator is read fresh from the database by row_id rather than from
                        // the loaded grid rows.
                        intCreatedBy = int.Parse(MysqlClass.GetOneFieldValue("select created_by from goods_transfer where row_id=" + strID, false));
                        if (intCreatedBy != gVar.gUser.UserID)
                        {
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                            }
                            blnHasRight = false;
                        }
                        else
                        {
                            blnHasRight = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }
        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // With no selected row the double-click does nothing; the finally block still runs
                // and leaves the grid enabled.
                if (mstrRowID == null)
                {
                    return;
                }
                else
                {
                    // The grid is disabled while the tab opens, so a repeated click cannot start a
                    // second open; the finally block re-enables it on every path.
                    grd.IsEnabled = false;
                }
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);

                // false suppresses the no-permission message, so a user without edit rights gets a
                // read-only tab without a message.
                if (HasRightModifyVoucher(mstrRowID, false))
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_TRANSFER, gConst.OP_TYPE_EDIT, mstrRowID, null, null, null, null, null);
                }
                else
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_TRANSFER, gConst.OP_TYPE_VIEW, mstrRowID, null,null,null, null, null);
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
            // The shared small tooltip is closed when the pointer leaves the grid, so it does not
            // stay open over other content.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // The control queries again on Loaded only when another view has set this flag.
            if (gVar.NeedRefreshGoodsTransferQuery)
            {
                RefreshGrid();
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The shared tooltip is closed on any selection change before the stored row id is
                // updated.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    // Grid items are DataRowViews over the page table, so row_id is read from the
                    // underlying row.
                    mstrRowID = drv.Row["row_id"].ToString();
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
            sysFun.CopyGridCell(e,grd);
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while no result has been loaded, since ShowCurPage needs mDataSet.
            if (mDataSet == null)
            {
                return;
            }
            // A new page size always returns to page 1, and the choice is saved for this user and
            // list before the redraw.
            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
	        {
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_TRANSFER_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Shows the requested page from mDataSet: it works out the page count, clamps the page,
        /// sets the navigation buttons, copies the rows of the page, fills the rights and date
        /// columns, and binds the result.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intCurRecordNo;
                int intLastRecordNo;
                int i;
                int intPageSize;
                if(cboPageSize.SelectedValue ==null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    // The combo value is parsed as an integer page size; without a selection the
                    // default size is used.
                    intPageSize = int.Parse( cboPageSize.SelectedValue.ToString());
                }

                mintPageSize = intPageSize;

                int intTotalQty = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = System.Convert.ToString(intTotalQty);
                // Total pages rounds up: 45 rows at page size 20 gives 45 / 20 = 2, plus 1 for the
                // remainder, so 3. Zero rows gives 0, which is raised to 1.
                mintTotalPage = intTotalQty / intPageSize;
                if (intTotalQty % intPageSize > 0)
                {
                    mintTotalPage++;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // The requested page is clamped into 1..mintTotalPage, and the clamped value is
                // stored back as the current page.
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

                // Hidden keeps each button's layout space, so the other controls do not shift as
                // the buttons appear and disappear.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Hidden;
                    btnPrevPage.Visibility = System.Windows.Visibility.Hidden;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Visible;
                    btnLastPage.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }

                DataTable dt = new DataTable();
                // Clone copies only the schema; only the rows of this page are imported below. The
                // rights and date columns are then written to this copy, and the rows in mDataSet
                // keep their raw values.
                dt = mDataSet.Tables[0].Clone();

                // Page 3 at size 20 covers indexes 40 to 59; with 45 rows the last index is
                // clamped to 44. With zero rows the range is 0 to -1, so no rows are copied.
                intCurRecordNo = intPageSize * (intCurPage - 1);
                if(intCurRecordNo <0)
                {
                    intCurRecordNo = 0; 
                }
                intLastRecordNo = intCurRecordNo + intPageSize - 1;
                if (intLastRecordNo > intTotalQty - 1)
                {
                    intLastRecordNo = intTotalQty - 1;
                }

                for (i = intCurRecordNo; i <= intLastRecordNo; i++)
                {
                    dt.ImportRow(mDataSet.Tables[0].Rows[i]);
                }


                //权限判断
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    // Admins get both rights. Any other user gets each right from its own
                    // permission, and only on vouchers they created or when they may edit other
                    // users' vouchers.
                    int intHasRightEdit = 0;
                    int intHasRightDelete = 0;

                    // created_by must parse as an integer; if it does not, the exception is shown
                    // and the grid keeps its previous content.
                    int intCreatedBy = int.Parse(dt.Rows[i]["created_by"].ToString());
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (intCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.ItemTransferEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.ItemTransferDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            if (gVar.gUser.ItemTransferEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.ItemTransferDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                    }

                    dt.Rows[i]["has_right_edit"] = intHasRightEdit;
                    dt.Rows[i]["has_right_delete"] = intHasRightDelete;

                    // The dates come from SQL as fixed-format strings and are reformatted here
                    // into the system display format, only for the rows of this page.
                    dt.Rows[i]["voucher_date_new"] = gFun.FoarmatDateTimeWithSysFormat( dt.Rows[i]["voucher_date_new"].ToString() );
                    dt.Rows[i]["modified_datetime_new"] = gFun.FoarmatDateTimeWithSysFormat( dt.Rows[i]["modified_datetime_new"].ToString());
                }

                // The grid is bound to the page copy's view, so it never holds the full result.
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
