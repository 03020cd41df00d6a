/*
 * A WPF user control that lists goods page by page with each item's stock quantity as of a chosen
 * date, filtered by warehouse, keywords, status and a category picked in the tree. Search, paging,
 * tree and key events set mintCurPage and call RefreshGrid. RefreshGrid runs LoadGoodsFromDB,
 * which builds and runs the paged SQL (plus an optional count) into mDataSetGoods.
 * ShowGoodsForPaging then works out the page count, the navigation buttons and the big-unit text
 * before binding the grid. The unpaged SQL is kept in mstrSqlForAllPage for export, and the
 * selected row's goods id feeds the detail tab.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;


namespace seltalor.Inventory
{
    public partial class InventoryReport2 : UserControl
    {
        /// <summary>
        /// Passed to the category tree loader in the constructor.
        /// </summary>
        private DataSet mDataSetCategory = new DataSet();
        /// <summary>
        /// Holds only the current page's rows in its "goods" table. It is cleared and refilled on
        /// each load, and ShowGoodsForPaging writes the computed inventory_big_unit text back into
        /// these rows.
        /// </summary>
        private DataSet mDataSetGoods = new DataSet();
        /// <summary>
        /// One-based page number. LoadGoodsFromDB turns it into the LIMIT offset (page - 1) *
        /// mintPageSize.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// LoadGoodsFromDB reads whatever value this holds at the time it runs, so the page-size
        /// handler sets it before calling RefreshGrid. ShowGoodsForPaging then reloads it from
        /// cboRowsOfEachPage.
        /// </summary>
        private int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Stays true until Loaded fires. This stops cboRowsOfEachPage_SelectionChanged from
        /// reloading while InitCtrls fills that combo during construction.
        /// </summary>
        private bool mblnIsFirstTimeLoad = true;
        /// <summary>
        /// Level of the selected tree category. -1 means no category is chosen, and the category
        /// filter is applied only when this is greater than 0.
        /// </summary>
        private int mintCurLevelID = -1;

        /// <summary>
        /// Recomputed only by ShowGoodsForPaging. The last-page and next-page buttons rely on the
        /// value from the most recent display.
        /// </summary>
        private int mintTotalPage = 0;           //总页数
        /// <summary>
        /// Refreshed only when LoadGoodsFromDB is asked for the total, so paging reuses the count
        /// from the last search.
        /// </summary>
        private int mintTotal = 0;              //总记录数
        /// <summary>
        /// The full SELECT with filters and ordering but without LIMIT, so export gets every
        /// matching row, not just the visible page.
        /// </summary>
        private string mstrSqlForAllPage;
        /// <summary>
        /// Category id taken from part 0 of the selected tree item's '-'-separated id_level_issys
        /// value.
        /// </summary>
        private string mstrCurCategoryID;
        /// <summary>
        /// goods_id of the selected grid row, or null when nothing is selected. Double-click uses
        /// it to open the detail tab.
        /// </summary>
        private string mstrGoodsID;


        /// <summary>
        /// Fixed column positions in grd, which must match the XAML column order. Columns 9, 10 and
        /// 11 are the double-unit columns and are toggled together, 12 through 16 are the five
        /// user-defined fields, and 17 is the barcode.
        /// </summary>
        private const int GRID_INDEX_BIG_UNIT = 9;
        private const int GRID_INDEX_UDF1 = 12;
        private const int GRID_INDEX_BARCODE = 17;


        public InventoryReport2()
        {
            try
            {

                InitializeComponent();
                mblnIsFirstTimeLoad = true;
                MyClass.MysqlClass.CloseCnn();
                // InitCtrls must run before the first load, because LoadGoodsFromDB reads the
                // date, warehouse and status controls that InitCtrls fills.
                InitCtrls();
                MyClass.GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSetCategory, false);
                // Passing false leaves the connection open across load and display. The finally
                // block below closes it once.
                RefreshGrid(false, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }



        /// <summary>
        /// Loads the current page and shows it, with a wait cursor meanwhile. blnNeedCloseCnn false
        /// is used by the constructor, which closes the connection itself. blnNeedGetTotalRec false
        /// skips the count query when only the page changes, so mintTotal is reused.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // LoadGoodsFromDB returns false after showing its own error, and in that case the
                // grid keeps its previous contents.
                if (LoadGoodsFromDB(blnNeedCloseCnn, blnNeedGetTotalRec))
                {
                    ShowGoodsForPaging(mintCurPage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                Mouse.OverrideCursor = null;
            }
        }



        /// <summary>
        /// Sets column visibility from system parameters, renames the user-defined-field columns to
        /// their configured names, sets the date to today and fills the paging, warehouse and
        /// status combos.
        /// </summary>
        private void InitCtrls()
        {
            try
            {

                if (MyClass.gVar.gSysParas.EnabledDoubleUnits)
                {
                    grd.Columns[GRID_INDEX_BIG_UNIT].Visibility = Visibility.Visible;
                    grd.Columns[GRID_INDEX_BIG_UNIT + 1].Visibility = Visibility.Visible;
                    grd.Columns[GRID_INDEX_BIG_UNIT + 2].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BIG_UNIT].Visibility = Visibility.Hidden;
                    grd.Columns[GRID_INDEX_BIG_UNIT + 1].Visibility = Visibility.Hidden;
                    grd.Columns[GRID_INDEX_BIG_UNIT + 2].Visibility = Visibility.Hidden;

                }

                if (MyClass.gVar.gSysParas.EnabledBarcode)
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Hidden;
                }


                // lngCurIndex steps from column 12 to column 16, one column per user-defined
                // field, in order 1 to 5.
                int lngCurIndex = GRID_INDEX_UDF1;
                if (MyClass.gVar.gSysParas.EnabledGoodsUDF1)
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[lngCurIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Hidden;
                }

                lngCurIndex++;
                if (MyClass.gVar.gSysParas.EnabledGoodsUDF2)
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[lngCurIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Hidden;
                }


                lngCurIndex++;
                if (MyClass.gVar.gSysParas.EnabledGoodsUDF3)
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[lngCurIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Hidden;
                }


                lngCurIndex++;
                if (MyClass.gVar.gSysParas.EnabledGoodsUDF4)
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[lngCurIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Hidden;
                }


                lngCurIndex++;
                if (MyClass.gVar.gSysParas.EnabledGoodsUDF5)
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[lngCurIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[lngCurIndex].Visibility = Visibility.Hidden;
                }



                // Load, export and detail all read SelectedDate.Value, so the date needs a value
                // from the start.
                dateInventory.SelectedDate = Convert.ToDateTime(DateTime.Now);
                MyClass.sysFun.cboLoadPaging(cboRowsOfEachPage, 0);
                MyClass.WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse);
                // LoadGoodsFromDB maps status index 1 to is_valid = 1 and index 2 to is_valid = 0.
                // Any other index applies no status filter.
                MyClass.sysFun.cboLoadGoodsStatus(cboStatus, 1);  //默认为1
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Filters may have changed, so the search restarts at page 1 and RefreshGrid's
            // defaults recount the total.
            mintCurPage = 1;
            RefreshGrid();
        }



        /// <summary>
        /// Exports all rows of the last search to Excel. The rows come from the SQL saved at the
        /// last refresh, while the date and warehouse passed along are read from the controls at
        /// export time.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDate;
            string lstrWarehouseId = null;
            string lstrWarehouseName = null;
            DataSet lDataSetForExcel = null;


            try
            {
                // txtTotalRecords is written by ShowGoodsForPaging, so this guard checks the total
                // from the last display.
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                lDataSetForExcel = new DataSet();
                MySql.Data.MySqlClient.MySqlDataAdapter myAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(new MySql.Data.MySqlClient.MySqlCommand(mstrSqlForAllPage, MyClass.MysqlClass.Connection));
                myAdapter.Fill(lDataSetForExcel, "data");

                strDate = MyClass.gFun.FormatDate(dateInventory.SelectedDate.Value);

                // A null warehouse selection is passed on as "0".
                if (cboWarehouse.SelectedValue == null)
                {
                    lstrWarehouseId = "0";
                }
                else
                {
                    lstrWarehouseId = cboWarehouse.SelectedValue.ToString();

                }
                lstrWarehouseName = cboWarehouse.Text;
                MyClass.ExcelHelper.ExportInventoryReport(lDataSetForExcel, strDate, lstrWarehouseId, lstrWarehouseName);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (lDataSetForExcel != null)
                {
                    lDataSetForExcel = null; //释放内存
                }


                // The finally block re-enables the button and restores the cursor even if the
                // query or the export throws.
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {

            // Window.GetWindow returns the hosting window. The cast requires that window to be
            // MainWindow.
            MainWindow wnd = (MainWindow)Window.GetWindow(this);
            wnd.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }




        /// <summary>
        /// Selected is a routed event, so e.OriginalSource is the TreeViewItem actually selected.
        /// Its Header is a DataRowView whose id_level_issys value is split on '-' into category id
        /// (part 0) and level (part 1).
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                string strIdLevelIsSys = ((e.OriginalSource as TreeViewItem).Header as DataRowView)["id_level_issys"].ToString();
                mstrCurCategoryID = MyClass.gFun.SeparateStr(strIdLevelIsSys, 0, '-');
                mintCurLevelID = int.Parse(MyClass.gFun.SeparateStr(strIdLevelIsSys, 1, '-'));
                // Raising Click runs the same path as the search button: page 1 and a fresh count.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// Builds the FROM and WHERE parts once and shares them between the paged SELECT and the
        /// count query, so the total matches the rows that can be paged. Returns true only when the
        /// fill succeeds. On an exception it shows the message and returns false.
        /// </summary>
        private bool LoadGoodsFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string lstrSqlForCount;
            string lstrSqlForSelect;

            string lstrSqlCommFrom;
            string lstrSqlCommWhere;
            string lstrSqlCommOrderby;
            string lstrSqlPaging;
            string lstrKeywords;
            int lngBegin;

            string lstrCategoryIdList = null;

            Boolean blnResult = default(bool);
            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                // Clear empties the tables but keeps their schema. Without it, the Fill below
                // would append the new page to the old one.
                mDataSetGoods.Clear();

                lstrSqlForSelect = "select distinct goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name,  brand.brand_name,model,spec,tblsmall_unit.unit_name as small_unit_name";
                // Placeholder columns give ShowGoodsForPaging somewhere to write the big-unit text
                // and its done flag.
                lstrSqlForSelect = lstrSqlForSelect + ",goods.remark,goods.is_valid, 0 as already_got_inventory_small_unit, '' as inventory_big_unit,0 as already_got_inventory_big_unit";
                lstrSqlForSelect = lstrSqlForSelect + ", if (goods.is_valid=0," + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10060")) + "," + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note";
                // Valid goods get Black and others Red, presumably used by the grid to color rows.
                lstrSqlForSelect = lstrSqlForSelect + ", (CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color";
                // Builds text such as "1box=12.00pcs" for a big unit "box", rate 12, two decimal
                // places and small unit "pcs". CONCAT_WS with an empty separator adds no spaces.
                // The column is null when the item has double units off.
                lstrSqlForSelect = lstrSqlForSelect + ",enabled_double_units,unit_conversion_rate,if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + MyClass.gVar.gSysParas.ConversationRateDecimalPlaces + "),tblsmall_unit.unit_name)) as new_unit_conversion_rate";
                lstrSqlForSelect = lstrSqlForSelect + ",tblbig_unit.unit_name as big_unit_name,goods.udf1,goods.udf2,goods.udf3,goods.udf4,goods.udf5,";
                // inventory_small_unit is the initial quantity plus all valid stock movements up
                // to the selected date. Each sum is wrapped in ifnull, so an item with no rows
                // counts as 0.
                lstrSqlForSelect = lstrSqlForSelect + " FORMAT(ifnull((select sum(goods_initial.initial_qty) from goods_initial where goods_initial.goods_id=goods.goods_id  ";
                // The warehouse filter is added only for a non-null selection that does not equal
                // the integer 0. Otherwise the sums cover every warehouse.
                if (cboWarehouse.SelectedValue != null && !cboWarehouse.SelectedValue.Equals(0))
                {
                    lstrSqlForSelect = lstrSqlForSelect + " and goods_initial.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }

                // The voucher date is reduced to its day and compared as text with the formatted
                // selected date. Vouchers from any time on that day are therefore included.
                lstrSqlForSelect = lstrSqlForSelect + " ),0) +ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and  DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateInventory.SelectedDate.Value));
                if (cboWarehouse.SelectedValue != null && !cboWarehouse.SelectedValue.Equals(0))
                {
                    lstrSqlForSelect = lstrSqlForSelect + " and stock_io.warehouse_id=" + cboWarehouse.SelectedValue.ToString();
                }

                // MySQL FORMAT rounds to QtyDecimalPlaces and returns text. ShowGoodsForPaging
                // parses that text back with decimal.Parse.
                lstrSqlForSelect = lstrSqlForSelect + "),0) ," + MyClass.gVar.gSysParas.QtyDecimalPlaces + ")  as  inventory_small_unit ";

                lstrSqlCommFrom = " from goods  left join goods_category on goods.category_id=goods_category.category_id ";
                lstrSqlCommFrom = lstrSqlCommFrom + " left join brand on goods.brand_id=brand.brand_id ";
                lstrSqlCommFrom = lstrSqlCommFrom + " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id ";
                lstrSqlCommFrom = lstrSqlCommFrom + " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id ";


                // Every query is limited to the current owner's goods.
                lstrSqlCommWhere = "  where goods.owner_id=" + MyClass.gVar.gstrOwnerID;
                lstrKeywords = txtKeywords.Text.Trim();
                if (lstrKeywords.Length > 0)
                {
                    // A non-empty keyword is matched with LIKE against any of fourteen columns. An
                    // empty keyword adds no condition.
                    lstrSqlCommWhere = lstrSqlCommWhere + " and (goods.goods_name like " + MyClass.gFun.SqlLike(lstrKeywords) + " or brand.brand_name like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.goods_code like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.barcode like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.model like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.remark like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.spec like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods_category.category_name like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.other  like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.udf1 like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.udf2 like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.udf3 like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.udf4 like " + MyClass.gFun.SqlLike(lstrKeywords) + " or goods.udf5 like " + MyClass.gFun.SqlLike(lstrKeywords) + ")";
                }

                if (cboStatus.SelectedIndex == 1)
                {
                    lstrSqlCommWhere = lstrSqlCommWhere + " and goods.is_valid =1 ";
                }
                else if (cboStatus.SelectedIndex == 2)
                {
                    lstrSqlCommWhere = lstrSqlCommWhere + " and goods.is_valid =0 ";
                }


                // Applied only when a tree category is selected. GetAllCategoryID's result is
                // appended directly after "in", and an empty result means no category filter.
                if (mstrCurCategoryID != null && mintCurLevelID > 0)
                {
                    lstrCategoryIdList = MyClass.GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    if (lstrCategoryIdList.Length > 0)
                    {
                        lstrSqlCommWhere = lstrSqlCommWhere + " and goods.category_id in " + lstrCategoryIdList;
                    }
                }

                lstrSqlForSelect = lstrSqlForSelect + lstrSqlCommFrom;


                lstrSqlForSelect = lstrSqlForSelect + lstrSqlCommWhere;

                lstrSqlCommOrderby = " order by goods.goods_code asc ";
                lstrSqlForSelect = lstrSqlForSelect + lstrSqlCommOrderby;

                //Save the sql used for excel export
                mstrSqlForAllPage = lstrSqlForSelect;

                // For example, page 3 with 20 rows per page gives "limit 40,20", which is rows 41
                // to 60.
                lngBegin = (mintCurPage - 1) * mintPageSize;
                lstrSqlPaging = " limit " + lngBegin.ToString() + "," + mintPageSize.ToString();
                lstrSqlForSelect = lstrSqlForSelect + lstrSqlPaging;

                if (blnNeedGetTotalRec)
                {
                    // The count uses distinct goods_id to match the distinct SELECT, and it skips
                    // ORDER BY and LIMIT.
                    lstrSqlForCount = "select count(distinct goods.goods_id) as total ";
                    lstrSqlForCount = lstrSqlForCount + lstrSqlCommFrom;
                    lstrSqlForCount = lstrSqlForCount + lstrSqlCommWhere;
                    mintTotal = int.Parse(MyClass.MysqlClass.GetOneFieldValue(lstrSqlForCount));
                }

                MySql.Data.MySqlClient.MySqlDataAdapter myAdapter = new MySql.Data.MySqlClient.MySqlDataAdapter(new MySql.Data.MySqlClient.MySqlCommand(lstrSqlForSelect, MyClass.MysqlClass.Connection));
                // This is the only table in mDataSetGoods, so it is Tables[0] in
                // ShowGoodsForPaging.
                myAdapter.Fill(mDataSetGoods, "goods");
                blnResult = true;
                return blnResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {

                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }

            return blnResult;
        }


        /// <summary>
        /// Works out the total pages and the page-button states, converts each row's small-unit
        /// stock into big-unit text, and binds the grid. The clamping below changes only the local
        /// intCurPage, not mintCurPage.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                int lngEnd;
                int lngBegin = 0;
                decimal lobjChangeUnitValue;
                decimal lobjConversionRate;
                string lstrDate;


                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;

                }
                else
                {
                    DataRowView drv = cboRowsOfEachPage.SelectedItem as DataRowView;
                    mintPageSize = int.Parse(drv["rows_of_show"].ToString());
                }

                txtTotalRecords.Text = Convert.ToString(mintTotal);
                // Ceiling division, for example 45 records at 20 per page gives 2 plus 1 for the
                // remainder, so 3 pages. With 0 records the result is forced to 1, so the label
                // reads "1 / 1".
                mintTotalPage = mintTotal / mintPageSize;  //全部的页数


                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1; //加上余下来的页数
                }

                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }


                //加入限制，不得超过第一页或最后一页
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                //'显示当前页数
                txtCurPageNo.Text = intCurPage + " / " + mintTotalPage;

                //根据实际情况，设置按钮的可见性

                if (mintTotalPage <= 1)
                {
                    //'全部的页只有一页二最前页和最后页都不显示
                    btnFirstPage.Visibility = Visibility.Hidden;
                    // With a single page, all four navigation buttons are hidden.
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    //'现在是最前页,隐藏最前页按钮及后退按钮
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    //'现在不是最前页也不是最后一页,所有按钮都显示出来
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else
                {
                    //'现在是最后一页,隐藏下一页和最后一页按钮
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }


                // With no matching records the grid is unbound, so it shows nothing rather than
                // stale rows.
                if (mintTotal > 0)
                {


                    // mDataSetGoods already holds only the current page, so the loop walks every
                    // fetched row from index 0.
                    lngEnd = mDataSetGoods.Tables[0].Rows.Count - 1;

                    //库存的转换算法
                    int lngBaseQty = 0;
                    decimal lngLeftChangeQty = 0;
                    string lstrBigOther = null;

                    string lstrGoodsId;

                    lstrDate = MyClass.gFun.FormatDate(dateInventory.SelectedDate.Value);

                    for (int i = lngBegin; i <= lngEnd; i++)
                    {

                        lstrGoodsId = mDataSetGoods.Tables[0].Rows[i]["goods_id"].ToString();


                        // Runs only when double units are on both system-wide and for this item,
                        // and the text has not yet been computed for the row. The flag set below
                        // marks the row as done.
                        if (MyClass.gVar.gSysParas.EnabledDoubleUnits && int.Parse(mDataSetGoods.Tables[0].Rows[i]["enabled_double_units"].ToString()) == 1 && int.Parse(mDataSetGoods.Tables[0].Rows[i]["already_got_inventory_big_unit"].ToString()) == 0)
                        {
                            lstrBigOther = null;
                            lobjChangeUnitValue = Math.Round(decimal.Parse(mDataSetGoods.Tables[0].Rows[i]["unit_conversion_rate"].ToString()), MyClass.gVar.gSysParas.ConversationRateDecimalPlaces);
                            // With a rate of 0 the text stays null, so the cell is empty and no
                            // division by zero occurs.
                            if (lobjChangeUnitValue != 0)
                            {
                                lobjConversionRate = Math.Round(decimal.Parse(mDataSetGoods.Tables[0].Rows[i]["inventory_small_unit"].ToString()), MyClass.gVar.gSysParas.QtyDecimalPlaces);
                                // The cast truncates toward zero and % keeps the sign of the
                                // stock. For rate 12, stock 30 gives 2 and remainder 6, so
                                // "2box6pcs"; stock 24 gives "2box"; stock -30 gives "-2box-6pcs".
                                lngBaseQty = (int)(lobjConversionRate / lobjChangeUnitValue);
                                lngLeftChangeQty = lobjConversionRate % lobjChangeUnitValue;

                                if (lngLeftChangeQty != 0)
                                {
                                    lstrBigOther = lngBaseQty.ToString() + mDataSetGoods.Tables[0].Rows[i]["big_unit_name"] + Math.Round(lngLeftChangeQty, MyClass.gVar.gSysParas.QtyDecimalPlaces) + mDataSetGoods.Tables[0].Rows[i]["small_unit_name"];
                                }

                                else
                                {
                                    lstrBigOther = lngBaseQty.ToString() + mDataSetGoods.Tables[0].Rows[i]["big_unit_name"];
                                }
                            }

                            //'向grd界面上反输出
                            mDataSetGoods.Tables[0].Rows[i]["inventory_big_unit"] = lstrBigOther;
                            mDataSetGoods.Tables[0].Rows[i]["already_got_inventory_big_unit"] = 1;
                        }
                    }


                    // Binding the DefaultView shows the rows together with the text just written
                    // into them.
                    grd.ItemsSource = this.mDataSetGoods.Tables[0].DefaultView;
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
                // Closes the connection whatever the caller's flags. The constructor's
                // RefreshGrid(false, true) therefore ends with the connection closed here as well.
                MyClass.MysqlClass.CloseCnn();
                Mouse.OverrideCursor = null;
            }

        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same path as the search button.
            if (e.Key == Key.Return)
            {
                //以execute_click的方式来模拟触发单击操作
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // From now on, page-size changes reload the grid.
            mblnIsFirstTimeLoad = false;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Depends on grd_SelectionChanged having stored the row's goods id. Without a
                // selection, the double-click does nothing.
                if (mstrGoodsID != null)
                {
                    ShowDetail(sender, e, mstrGoodsID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared tooltip that the copy-cell action opens.
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            // No recount is done, because the filters have not changed.
            RefreshGrid(true, false);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses mintTotalPage from the last display.
            mintCurPage = mintTotalPage;
            RefreshGrid(true, false);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Stays put on page 1 without reloading.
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


        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Shows the absolute record number, for example row index 0 on page 3 at 20 per page
            // shows 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Opens the inventory detail tab for one item, passing the selected date and the warehouse
        /// id, with "0" when no warehouse is chosen. Without a date it shows a message and opens
        /// nothing.
        /// </summary>
        private void ShowDetail(object sender, MouseButtonEventArgs e, string strGoodsID)
        {
            MainWindow wnd = (MainWindow)Window.GetWindow(this);

            string lstrWarehouseId = null;


            string strDate;
            try
            {
                if (cboWarehouse.SelectedValue == null)
                {
                    lstrWarehouseId = "0";
                }
                else
                {
                    lstrWarehouseId = cboWarehouse.SelectedValue.ToString();

                }

                if (dateInventory.SelectedDate.HasValue == false)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30296"));
                    return;


                }

                strDate = MyClass.gFun.FormatDate(dateInventory.SelectedDate.Value);


                wnd.OpenTab(sender, e, MyClass.gConst.MSG_ID_INVENTORY_DETAIL_REPORT, -1, strGoodsID, strDate, lstrWarehouseId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)  //查看历史库存
        {


            // The image's Tag holds the goods id of its row.
            string strGoodsID = (sender as Image).Tag.ToString();

            ShowDetail(sender, e, strGoodsID);

        }


        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the text of the current cell and shows a tooltip. The first displayed column is
        /// skipped, and the cast assumes the cell content is a TextBlock; any failure is caught and
        /// shown.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                MyClass.gVar.SmallTooltip.IsOpen = false;
                DataGridCellInfo cell = this.grd.CurrentCell;
                if (cell.Column == null)
                {
                    return;
                }
                cell.Column.GetCellContent(cell.Item);
                if (cell.Column.DisplayIndex > 0)
                {
                    TextBlock txtVal = ((TextBlock)cell.Column.GetCellContent(cell.Item));
                    string str = txtVal.Text;

                    if (str.Length > 0)
                    {
                        MyClass.sysFun.CopyAndShowTooltip(str);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps mstrGoodsID in step with the selected row for the double-click detail view, and
        /// hides the copy tooltip.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)(grd.SelectedItem);
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                }
                else
                {
                    mstrGoodsID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the page is pinned to the last one without reloading.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage = mintCurPage + 1;
            RefreshGrid(true, false);
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until Loaded, because filling the combo in InitCtrls raises this event
            // during construction.
            if (!mblnIsFirstTimeLoad)
            {
                mintCurPage = 1;
                if (cboRowsOfEachPage.SelectedValue == null)
                {
                    mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;

                }
                else
                {
                    DataRowView drv = cboRowsOfEachPage.SelectedItem as DataRowView;
                    mintPageSize = int.Parse(drv["rows_of_show"].ToString());
                }
                // The page size does not change the total, so only the page is reloaded, starting
                // from page 1.
                RefreshGrid(true, false);
            }
        }
    }


}
