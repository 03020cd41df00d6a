/*
 * Shows internal goods-receipt vouchers in a paged grid and opens, edits or deletes them through
 * tabs in the main window. LoadDataFromDB runs one filtered query into the static mDataSet, which
 * holds every matching voucher. ShowCurPage copies one page of those rows into a temporary table,
 * fills in per-row edit and delete rights and display dates, and binds the grid to it. The page
 * counters and the data set are static, so every instance of this control shares them. Deleting a
 * voucher removes its row from the cached set and redraws the page without querying again, and it
 * sets refresh flags for other screens.
 */
using seltalor.MyClass;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Inventory
{
    /// <summary>
    /// InternalGoodsReceiptList.xaml 的交互逻辑
    /// </summary>
    public partial class InternalGoodsReceiptList : UserControl
    {
        /// <summary>
        /// Row id of the grid's selected voucher, kept by grd_SelectionChanged and read on
        /// double-click; null when nothing is selected.
        /// </summary>
        private string mstrRowID;
        /// <summary>
        /// Holds every matching voucher; ShowCurPage pages through Tables[0] instead of querying
        /// per page.
        /// </summary>
        private static DataSet mDataSet = null;
        private static int mintCurPage = 1;
        private static int mintTotalPage = 0;
        private static int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        public InternalGoodsReceiptList()
        {
            try
            {
                this.InitializeComponent();

                // The list is about to load fresh, so a pending refresh request from elsewhere is
                // cleared and uc_Loaded will not repeat the load.
                seltalor.MyClass.gVar.NeedRefreshInternalStockinQuery = false;
                // The connection is closed here, so the first load below passes false and skips
                // closing it again.
                MysqlClass.CloseCnn(false);

                // Controls are loaded before the first query because LoadDataFromDB reads the
                // keyword, date, employee and warehouse filters from them.
                InitCtrls();
                RefreshGrid(false);
                Permission();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The add button shows only to admins or users with the ItemReturnAdd right; edit and
        /// delete rights are set per row in ShowCurPage.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.ItemReturnAdd == 1 || gVar.gUser.IsAdmin == 1)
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
                EmployeeClass.cboLoadEmployee(cboHandledBy, -1, null, true, true);
                // Default start date is the first day of the month three months back, e.g. on 15
                // May AddMonths(-3) gives 15 Feb and AddDays(1 - 15) moves it to 1 Feb.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-3).AddDays(1 - DateTime.Now.Day);

                // The page-size combo starts with the value this user saved under this list's
                // message ID, or "20" when none is saved; cboPageSize_SelectionChanged writes it
                // back.
                seltalor.MyClass.sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INTERNAL_STOCK_IN_LIST, "PAGE_SIZE", "20"), 500);

                WarehouseClass.cboLoadWarehouse(cboWarehouse, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Every full reload goes back to page 1, since the old page number may not exist in the
        /// new result. Callers pass false only when the connection was just closed.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                mintCurPage = 1;

                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);

                // Clears the cross-screen flag so uc_Loaded does not reload again when the control
                // is next shown.
                gVar.NeedRefreshInternalStockinQuery = false;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strKeyWords = "";

            try
            {
                if(blnNeedCloseCnn)
                {
                    seltalor.MyClass.MysqlClass.CloseCnn(false);
                }

                // A new DataSet replaces the old one on each load, so rows removed by RemoveData
                // or filters from the last search do not carry over.
                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                mDataSet = new DataSet();

                // Joining stock_io, goods, brand and batch rows repeats a voucher once per line,
                // so distinct keeps one row per voucher. The constant 0 columns reserve space that
                // ShowCurPage fills in per page: rights and a formatting flag. Because the where
                // clause tests stock_io.voucher_type_id, only vouchers with at least one stock_io
                // row of that type are returned.
                strSQL = "select distinct internal_stockin.* "
                        + " ,0 as is_updated_date "
                        + " ,DATE_FORMAT(internal_stockin.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new " //单据日期
                        + " ,DATE_FORMAT(internal_stockin.modified_datetime,'%Y-%m-%d %H:%i:%s') as modified_datetime_new " //录入时间
                        + " ,0 as has_right_edit"
                        + " ,0 as has_right_delete"
                        + ", tbl_handled_by.fullname as handled_by_name"
                        + " ,prepare_person.fullname as prepared_by_name"
                        + ",modify_person.fullname as modified_by_name"
                        + ",FORMAT(internal_stockin.total_qty," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as  total_qty_new "
                        + " from internal_stockin "
                        +" left join employee as tbl_handled_by on tbl_handled_by.row_id=internal_stockin.handled_by"
                        +" left join user as prepare_person on prepare_person.user_id=internal_stockin.created_by "
                        +" left join user as modify_person on modify_person.user_id=internal_stockin.modified_by "
                        +" left join stock_io on stock_io.voucher_id=internal_stockin.row_id "
                        +" left join goods on goods.goods_id=stock_io.goods_id "
                        +" left join brand on brand.brand_id=goods.brand_id "
                        +" left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id "
                        + " where internal_stockin.owner_id=" + gVar.gstrOwnerID
                        + "  and stock_io.voucher_type_id=" + (gConst.DOC_TYPE_IGR).ToString()
                        ;

                // The keyword is trimmed and lowercased, and it is matched against voucher fields
                // and the fields of every line's goods, so one matching line is enough to list the
                // whole voucher.
                string strKeyword = txtKeywords.Text.Trim().ToLower();
                if (strKeyword.Length > 0)
                {
                    strKeyWords = " and (goods.goods_name like " + gFun.SqlLike(strKeyword) + " or brand.brand_name like " + gFun.SqlLike(strKeyword) + " or goods.goods_code like " + gFun.SqlLike(strKeyword)
                        + " or goods.barcode like " + gFun.SqlLike(strKeyword)
                        + " or goods.model like " + gFun.SqlLike(strKeyword) 
                        + " or goods.spec like " + gFun.SqlLike(strKeyword)
                        + " or stock_io.remark like " + gFun.SqlLike(strKeyword)
                        + " or internal_stockin.voucher_no like " + gFun.SqlLike(strKeyword)
                        + " or internal_stockin.description like " + gFun.SqlLike(strKeyword);
                    // Batch numbers are searched only when the system uses them.
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        strKeyWords += " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeyword);
                    }
                    // When GS1 composite barcodes are enabled, a scanned GS1 string is parsed and
                    // its GTIN also matched against goods barcodes; a keyword that does not parse
                    // adds nothing.
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite == true)
                    {
                        GS1Class gs1 = sysFun.ParseGS1(strKeyword);
                        if (gs1 != null)
                        {
                            strKeyWords += " or goods.barcode like " + gFun.SqlLike(gs1.GTIN);
                        }
                    }
                    // Closes the OR group opened with the keyword, so the filters below are joined
                    // with AND to the keyword group as a whole.
                    strKeyWords += ")";
                }

                if (dateVoucherFrom.SelectedDate.HasValue == true)
                {
                    strKeyWords += " and internal_stockin.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(((DateTime)dateVoucherFrom.SelectedDate)));
                }
                if (dateVoucherTo.SelectedDate.HasValue == true)
                {
                    // The end date gets 23:59:59 appended so vouchers later on that day are still
                    // included, e.g. a 10 March limit keeps a voucher dated 10 March 14:30.
                    strKeyWords += " and internal_stockin.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(((DateTime)dateVoucherTo.SelectedDate)) + " 23:59:59");
                }

                // Employee and warehouse go in as named parameters; each placeholder is added
                // under the same null test as its AddWithValue below, and the two must stay
                // matched or the command fails.
                if(cboHandledBy.SelectedValue!=null)
                {
                    strKeyWords += " and internal_stockin.handled_by=@handled_by";
                }

                if (cboWarehouse.SelectedValue != null)
                {
                    strKeyWords += " and stock_io.warehouse_id=@warehouse_id";
                }

                if(strKeyWords.Length>0)
                {
                    strSQL += strKeyWords;
                }

                // Newest vouchers come first; row_id breaks ties between vouchers with the same
                // date.
                strSQL += " order by internal_stockin.voucher_date desc, internal_stockin.row_id desc ";

                MySqlCommand myCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                if (cboHandledBy.SelectedValue != null)
                {
                    myCmd.Parameters.AddWithValue("@handled_by", cboHandledBy.SelectedValue.ToString());
                }
                if (cboWarehouse.SelectedValue != null)
                {
                    myCmd.Parameters.AddWithValue("@warehouse_id", cboWarehouse.SelectedValue.ToString());
                }
                MySqlDataAdapter da = new MySqlDataAdapter(myCmd);
                // ShowCurPage and RemoveData read the result as Tables[0].
                da.Fill(mDataSet, ("query"));

                // The quantity total covers every matching voucher, not just the visible page.
                sysFun.SummaryAmount(mDataSet, "total_qty_new", txtTotalQty);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only the keyword and dates are cleared; the employee and warehouse filters stay, and the
        /// grid stays as it is until the next search.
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
            // Row headers number rows across pages, e.g. with page size 20 the first row on page 3
            // shows 0 + 1 + 2 * 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize); ;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strID;

            try
            {
                grd.IsEnabled = false;
                // The image's Tag carries the voucher row id bound from the grid row.
                strID = (((System.Windows.Controls.Image)sender).Tag).ToString();

                MainWindow win = (MainWindow)System.Windows.Window.GetWindow(this);
                win.OpenTab(sender, e, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, gConst.OP_TYPE_VIEW , strID);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The grid is re-enabled in finally so a failed tab open does not leave it locked.
                grd.IsEnabled = true;
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strID;

            try
            {
                grd.IsEnabled = false;
                strID = (((System.Windows.Controls.Image)sender).Tag).ToString();

                MainWindow win = (MainWindow)System.Windows.Window.GetWindow(this);
                win.OpenTab(sender, e, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, gConst.OP_TYPE_EDIT , strID);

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
        /// Removes only the first row whose row_id matches, which is enough because the query
        /// returns one row per voucher. It changes the cached set without touching the database.
        /// </summary>
        private void RemoveData(string strID)
        {
            try
            {
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if ((mDataSet.Tables[0].Rows[i]["row_id"]).ToString().Equals(strID))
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
            string strID;
            string strVoucher = null;
            string strVoucherDate = null;

            MySqlDataReader dReader = null;

            try
            {
                // Closes the connection before using MysqlClass.Connection for the lookup below.
                seltalor.MyClass.MysqlClass.CloseCnn(false);

                strID = (((System.Windows.Controls.Image)sender).Tag).ToString();
                MySqlCommand myCmd = new MySqlCommand(" select voucher_no,DATE_FORMAT(voucher_date, '%Y-%m-%d %H:%i:%s') as voucher_date_new "
                        + " from internal_stockin where row_id=@row_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                myCmd.Parameters.AddWithValue("@row_id", strID);
                dReader = myCmd.ExecuteReader();
                // Voucher number and date are read for the prompt and the delete call; if no row
                // matches, both stay null.
                if (dReader.Read())
                {
                    strVoucherDate = dReader["voucher_date_new"].ToString();
                    strVoucher = dReader["voucher_no"].ToString();
                }
                // The reader is closed before the confirmation and delete, so the connection holds
                // no open reader when DeleteInternalStockIn runs.
                if (dReader != null)
                {
                    if (dReader.IsClosed == false)
                    {
                        dReader.Close();
                    }
                    dReader = null;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30293") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucher, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) 
                    == MessageBoxResult.Yes)
                {
                    // The delete gets the voucher date as well as the id.
                    if (DeleteClass.DeleteInternalStockIn(strID, strVoucherDate) == true)
                    {
                        // Stock changed, so the goods, inventory report, inventory detail and
                        // batch-number screens are flagged to reload when they next load.
                        gVar.NeedRefreshGoods_Goods = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        // The deleted voucher is dropped from the cache and the total recomputed,
                        // then the same page is redrawn; ShowCurPage moves back a page if this one
                        // is now past the end.
                        RemoveData(strID);
                        sysFun.SummaryAmount(mDataSet, "total_qty_new", txtTotalQty);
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
            // Uses the page count from the last ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 nothing is redrawn; values below 1 are only corrected.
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
            // On the last page the grid is not redrawn; the page number is only held at the last
            // page.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                ShowCurPage(mintCurPage);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter raises the search button's Click event, so it runs the same handler as
                // clicking the button.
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
                MainWindow win = (MainWindow)System.Windows.Window.GetWindow(this);
                // No row id is passed, so the tab opens for a new voucher.
                win.OpenTab(sender, e, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, gConst.OP_TYPE_ADD);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Admins always pass. Other users need ItemReturnEdit, and then EditOtherVoucher or being
        /// the creator of the voucher, which is read from internal_stockin. With blnShowMsg false
        /// the refusal is silent; any exception shows its message and returns false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnRtn = false;
            int intCreatedBy = 0;

            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnRtn = true;
                }
                else
                {
                    if (gVar.gUser.ItemReturnEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnRtn = true;
                        }
                        else
                        {
                            // strID is the grid's row id, put into the SQL text as is.
                            intCreatedBy = int.Parse(MysqlClass.GetOneFieldValue("select created_by from internal_stockin where row_id=" + strID, false));
                            if (intCreatedBy != gVar.gUser.UserID)
                            {
                                if (blnShowMsg == true)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                }
                                blnRtn = false;
                            }
                            else
                            {
                                blnRtn = true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRtn;
        }


        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // mstrRowID is null until grd_SelectionChanged has seen a selected row, so a
                // double-click on empty grid space does nothing.
                if (mstrRowID == null)
                {
                    return;
                }

                grd.IsEnabled = false;
                MainWindow win = (MainWindow)System.Windows.Window.GetWindow(this);
                // The message is turned off here, so users without edit rights get the read-only
                // view without a prompt.
                if (HasRightModifyVoucher(mstrRowID, false))
                {
                    win.OpenTab(sender, e, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, gConst.OP_TYPE_EDIT, mstrRowID);
                }
                else
                {
                    win.OpenTab(sender, e, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, gConst.OP_TYPE_VIEW, mstrRowID);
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

        /// <summary>
        /// Other screens set NeedRefreshInternalStockinQuery to make this list reload the next time
        /// it is loaded; otherwise the cached result stays.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (gVar.NeedRefreshInternalStockinQuery == true)
            {
                RefreshGrid(true);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView DataV = (DataRowView)grd.SelectedItem;
                    // The grid is bound to a DataTable view, so each item is a DataRowView.
                    mstrRowID = DataV.Row["row_id"].ToString();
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
            // Returns before the first load, when the combo is filled in InitCtrls and no data
            // exists yet to page.
            if (mDataSet == null)
            {
                return;
            }

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
            {
                // Saves the chosen size for this user so InitCtrls restores it next time.
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INTERNAL_STOCK_IN_LIST, "PAGE_SIZE", (cboPageSize.SelectedValue.ToString()));
            }

            ShowCurPage(mintCurPage);

        }

        //显示当前页
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intStart;
                int intEnd;
                int intRows;
                int intPageSize;

                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    // The combo value must parse as an integer; a parse failure is caught below
                    // and the page is not redrawn.
                    intPageSize = Int32.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                // Counts the cached rows, not a database total, so rows removed by a delete lower
                // it at once.
                intRows = mDataSet.Tables[0].Rows.Count;

                //总记录数
                txtTotalRecords.Text = Convert.ToString(intRows);

                //总页数
                mintTotalPage = intRows / intPageSize;

                if (intRows % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                // An empty result still counts as one page so the label reads "1 / 1" and the
                // clamp below has a valid upper bound.
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                //检查是否超范围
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

                // Navigation buttons are hidden rather than collapsed, so the pager layout keeps
                // its place.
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
                else //最后一页
                {

                    btnFirstPage.Visibility = System.Windows.Visibility.Visible;
                    btnPrevPage.Visibility = System.Windows.Visibility.Visible;
                    btnNextPage.Visibility = System.Windows.Visibility.Hidden;
                    btnLastPage.Visibility = System.Windows.Visibility.Hidden;
                }

                DataTable tblTemp = new DataTable();
                // Clone copies only the columns; rows for the page are imported into it one at a
                // time below.
                tblTemp = mDataSet.Tables[0].Clone();

                // For page 3 at size 20 with 45 rows, start is 40 and end 59 is cut to 44. With no
                // rows the end becomes -1 and the loop adds nothing.
                intStart = intPageSize * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                intEnd = intStart + intPageSize - 1;
                if (intEnd > intRows - 1)
                {
                    intEnd = intRows - 1;
                }
                for (int i = intStart; i <= intEnd; i++)
                {
                    tblTemp.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                int intHasRightEdit;
                int intHasRightDelete;
                int intVoucherCreatedBy;
                for (int i = 0; i < tblTemp.Rows.Count; i++)
                {
                    intHasRightEdit = 0;
                    intHasRightDelete = 0;
                    // created_by must parse as an integer; a row without it stops the redraw
                    // through the catch below.
                    intVoucherCreatedBy = int.Parse(tblTemp.Rows[i]["created_by"].ToString());
                    // Rights are worked out for each voucher on the page: admins get both; others
                    // get edit or delete from ItemReturnEdit or ItemReturnDelete, on their own
                    // vouchers or, with EditOtherVoucher, on anyone's.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (intVoucherCreatedBy == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.ItemReturnEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.ItemReturnDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else
                        {
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.ItemReturnEdit == 1)
                                {
                                    intHasRightEdit = 1;
                                }
                                if (gVar.gUser.ItemReturnDelete == 1)
                                {
                                    intHasRightDelete = 1;
                                }
                            }
                        }
                    }
                    // The has_right_edit and has_right_delete columns are written here because the
                    // query only returns 0 for them.
                    tblTemp.Rows[i]["has_right_edit"] = intHasRightEdit;
                    tblTemp.Rows[i]["has_right_delete"] = intHasRightDelete;

                    // ImportRow copies rows, so the flag and formatted dates change only the page
                    // copy; the cached rows keep the query's date strings and are formatted again
                    // on every redraw.
                    if (int.Parse(tblTemp.Rows[i]["is_updated_date"].ToString()) == 0)
                    {
                        tblTemp.Rows[i]["voucher_date_new"] = seltalor.MyClass.gFun.FoarmatDateTimeWithSysFormat(tblTemp.Rows[i]["voucher_date_new"].ToString());
                        tblTemp.Rows[i]["modified_datetime_new"] = seltalor.MyClass.gFun.FoarmatDateTimeWithSysFormat(tblTemp.Rows[i]["modified_datetime_new"].ToString());
                        tblTemp.Rows[i]["is_updated_date"] = 1;
                    }
                }

                grd.ItemsSource = tblTemp.DefaultView;
                tblTemp.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
