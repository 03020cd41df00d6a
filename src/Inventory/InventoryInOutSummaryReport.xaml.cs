/*
 * A WPF user control that shows a paged stock summary per goods item for a date range, with
 * optional warehouse, category and keyword filters: opening quantity, in and out quantities and
 * amounts, and closing quantity. LoadGoodsFromDB builds one MySQL select with a correlated
 * subquery per figure, keeps the unpaged text for export, appends a LIMIT for the current page and
 * fills mDataSetGoods. ShowGoodsForPaging then works out the page count, sets the pager buttons,
 * writes big-unit text into the rows and binds the grid. RefreshGrid runs those two steps in
 * order, and the search, paging, page-size and warehouse handlers set mintCurPage or mintPageSize
 * before calling it. Export re-runs the saved unpaged query.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace seltalor.Inventory
{
    //出入库汇总报表
    public partial class InventoryInOutSummaryReport : UserControl
    {
        /// <summary>
        /// Category rows for trvCategory, filled by LoadGoodsCategoryFromDB together with the tree
        /// in the constructor.
        /// </summary>
        private DataSet mDataSetCategory = new DataSet();
        /// <summary>
        /// Rows for the current page only, in a table named "goods". It is cleared and refilled on
        /// every load, and ShowGoodsForPaging writes the computed big-unit text back into these
        /// rows.
        /// </summary>
        private DataSet mDataSetGoods = new DataSet();

        /// <summary>
        /// 1-based page number that drives the LIMIT offset and the row header numbers.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Rows per page, used for the LIMIT clause and for row numbering; ShowGoodsForPaging
        /// overwrites it from cboRowsOfEachPage every time it runs.
        /// </summary>
        private int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;

        /// <summary>
        /// Level of the selected category node. It stays -1 until a tree node is picked, and only
        /// values above 0 add a category filter.
        /// </summary>
        private int mintCurLevelID = -1;
        /// <summary>
        /// Page count computed in ShowGoodsForPaging, never below 1; the next and last buttons read
        /// it.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Count of distinct matching goods. It is refreshed only when blnNeedGetTotalRec is true,
        /// so paging, page-size and warehouse changes reuse the last count.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// Stays true until uc_Loaded runs, so selection changes raised while InitCtrls fills the
        /// combo boxes do not start extra loads.
        /// </summary>
        private bool mblnIsFirstTimeLoad = true;
        /// <summary>
        /// The full report query without its LIMIT clause, kept by LoadGoodsFromDB so that export
        /// can fetch every row matching the last search.
        /// </summary>
        private string mstrSqlForAllPage;
        /// <summary>
        /// Category id taken from the first '-' separated part of the selected node's
        /// id_level_issys value; it stays null until a node is selected.
        /// </summary>
        private string mstrCurCategoryID;
        /// <summary>
        /// goods_id of the grid's selected row, or null when nothing is selected; the double-click
        /// handler opens the detail report with it.
        /// </summary>
        private string mstrGoodsID;

        /// <summary>
        /// Order matters here: InitCtrls sets the default dates and fills the combo boxes before
        /// the first load, because LoadGoodsFromDB refuses to run while either date is empty.
        /// </summary>
        public InventoryInOutSummaryReport()
        {
            try
            {
                this.InitializeComponent();
                this.mblnIsFirstTimeLoad = true;

                MyClass.MysqlClass.CloseCnn();


                this.InitCtrls();


                //分类

                MyClass.GoodsClass.LoadGoodsCategoryFromDB(this.trvCategory, this.mDataSetCategory, false);

                // Passing false keeps RefreshGrid and LoadGoodsFromDB from closing the connection
                // themselves; the constructor's finally block closes it once at the end.
                this.RefreshGrid(false); //这个语句导致加载了两次数据，让loaded事件里面控制一下

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally { MyClass.MysqlClass.CloseCnn(); }
        }

        /// <summary>
        /// Display runs only when the load returns true, so a failed date check or a query error
        /// leaves the grid showing its previous rows. blnNeedGetTotalRec set to false reuses
        /// mintTotal instead of running the count query. ShowGoodsForPaging closes the connection
        /// in its own finally block whatever blnNeedCloseCnn says.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (this.LoadGoodsFromDB(blnNeedCloseCnn, blnNeedGetTotalRec))
                {
                    this.ShowGoodsForPaging(this.mintCurPage);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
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
        /// Grid column positions in XAML column order. InitCtrls steps up from GRID_INDEX_UDF1, so
        /// the five UDF columns must sit at indexes 8 through 12.
        /// </summary>
        private const int GRID_INDEX_GOODS_LOCATION = 1;
        private const int GRID_INDEX_BARCODE = 2;
        private const int GRID_INDEX_UDF1 = 8;

        /// <summary>
        /// Shows or collapses the optional grid columns according to the system parameters, and
        /// gives enabled UDF columns their configured header names. It also sets the default date
        /// range and fills the page-size and warehouse combo boxes.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                //Grid

                //Goods_Location
                if (MyClass.gVar.gSysParas.EnabledGoodsLocation)
                {
                    this.grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = Visibility.Collapsed;
                }

                //Barcode
                if (MyClass.gVar.gSysParas.EnabledBarcode)
                {
                    this.grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    this.grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                //UDFs

                int intIndex = GRID_INDEX_UDF1;

                if (MyClass.gVar.gSysParas.EnabledGoodsUDF1)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName1;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex++;

                if (MyClass.gVar.gSysParas.EnabledGoodsUDF2)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName2;
                }
                else
                {

                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;

                }

                intIndex++;

                if (MyClass.gVar.gSysParas.EnabledGoodsUDF3)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName3;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex++;

                if (MyClass.gVar.gSysParas.EnabledGoodsUDF4)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName4;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex++;

                if (MyClass.gVar.gSysParas.EnabledGoodsUDF5)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = MyClass.gVar.gSysParas.GoodsUDFName5;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                //增加日期条件
                this.dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                // Together with the line above, the default range runs from the first day of this
                // month to today. For example, on the 17th the start date is Now plus (1 − 17)
                // days. Both dates keep the current time of day.
                this.dateTo.SelectedDate = DateTime.Now;

                //每页多少条记录

                MyClass.sysFun.cboLoadPaging(this.cboRowsOfEachPage, 0);


                //仓库   
                MyClass.WarehouseClass.cboLoadWarehouseWithTextAll(this.cboWarehouse);



            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Sets the page back to 1 and recounts, because a new keyword or category can change the
        /// number of matching goods.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            this.RefreshGrid();
        }


        /// <summary>
        /// Export fetches every row of the last search, not just the current page, and passes it to
        /// ExcelHelper with the start date, the warehouse id and the warehouse name. The button
        /// stays disabled while the export runs and is enabled again in the finally block, even
        /// after an error.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateForCost;
            string strWarehouseID = null;
            string strWarehouseName = null;
            DataSet dataSetForAllPage = null;

            try
            {
                //看有没有商品
                if (int.Parse(this.txtTotalRecords.Text) <= 0)
                {
                    // txtTotalRecords holds mintTotal from the last display, so export stops with
                    // a message when the last search found no goods.
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                this.btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                //重新检索所有记录
                dataSetForAllPage = new DataSet();
                // Runs mstrSqlForAllPage from the last LoadGoodsFromDB. Filters typed since the
                // last search are therefore ignored until the user searches again.
                MySqlDataAdapter myDataAdapter = new MySqlDataAdapter(new MySqlCommand(this.mstrSqlForAllPage, MyClass.MysqlClass.Connection));
                myDataAdapter.Fill(dataSetForAllPage, "data");

                // Only the start date goes to the export, under the name used for cost.
                strDateForCost = MyClass.gFun.FormatDate(dateFrom.SelectedDate.Value);

                if (this.cboWarehouse.SelectedValue == null)
                {
                    // With no warehouse selected, the export receives the all-warehouse id
                    // constant as text.
                    strWarehouseID = MyClass.gConst.ID_FOR_ALL_WAREHOUSE.ToString();

                }
                else
                {
                    strWarehouseID = this.cboWarehouse.SelectedValue.ToString();
                }

                // The combo's displayed text is passed as the warehouse name for the export.
                strWarehouseName = cboWarehouse.Text;

                MyClass.ExcelHelper.ExportInventoryReport(dataSetForAllPage, strDateForCost, strWarehouseID, strWarehouseName);




            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                if (dataSetForAllPage != null)
                {
                    dataSetForAllPage = null;
                }

                this.btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// Casts the hosting window to MainWindow and opens a tab for the given message id, with -1
        /// and null for the extra arguments.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow winMain = (MainWindow)Window.GetWindow(this);
            winMain.OpenTab(sender, e, intMsgID, -1, null, null, null);
        }



        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // The node's Header is the DataRowView of its category row; id_level_issys packs
                // several values separated by '-'.
                string strIDAndLevelID = ((e.OriginalSource as TreeViewItem).Header as DataRowView)["id_level_issys"].ToString();

                // SeparateStr is called with index 0 for the category id and index 1, parsed
                // below, for the level; a non-numeric level part throws and ends up in the message
                // box.
                this.mstrCurCategoryID = MyClass.gFun.SeparateStr(strIDAndLevelID, 0, '-');



                this.mintCurLevelID = int.Parse(MyClass.gFun.SeparateStr(strIDAndLevelID, 1, '-'));

                // Raising the search button's Click event follows the same path as clicking it, so
                // the page resets to 1 and the total is counted again.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }



        /// <summary>
        /// Checks the dates, builds the report SQL, optionally counts the matching goods and fills
        /// mDataSetGoods with one page. It returns true only when the fill completes; a failed
        /// check returns false after a message, and an exception is shown and also returns false.
        /// </summary>
        private bool LoadGoodsFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSql = null;
            string strSqlGetTotalRec = null;
            string strSqlJoin = null;

            string where = null;
            string voucherDate = null, strVoucherDate2 = null;
            string strKeywords;
            string category_ids = null;
            string orderBy;
            string limit;



            bool blnIsSuccessful = false;

            try
            {


                if (this.dateFrom.SelectedDate == null)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30016"));
                    return false;
                }

                if (this.dateTo.SelectedDate == null)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30017"));
                    return false;
                }


                // The check is strictly less-than, so equal dates are accepted and give a one-day
                // range.
                if (this.dateTo.SelectedDate < this.dateFrom.SelectedDate)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30023"));
                    return false;
                }



                // These strings are compared as text with DATE_FORMAT(voucher_date,'%Y-%m-%d'), so
                // FormatDate must give the same year-month-day pattern for the comparisons to
                // order correctly. The comparisons are made per day, and both ends of the range
                // are inclusive.
                voucherDate = MyClass.gFun.FormatDate(this.dateFrom.SelectedDate.Value);
                strVoucherDate2 = MyClass.gFun.FormatDate(this.dateTo.SelectedDate.Value);





                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                // Clear removes the rows but keeps the "goods" table and its columns, so the Fill
                // below refills the same table.
                this.mDataSetGoods.Clear();


                //SQL

                //最外层
                strSql = "select distinct goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name,  brand.brand_name,model,spec,tblsmall_unit.unit_name as small_unit_name,goods.remark,goods.is_valid, 0 as already_got_inventory_small_unit, " +
                "'' as inventory_big_unit,0 as already_got_inventory_big_unit, if (goods.is_valid=0," + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10060")) + "," + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note, " +
                "(CASE goods.is_valid  when 1 then 'Black'  else 'Red' end) as status_color," +
                "enabled_double_units,unit_conversion_rate,if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=', FORMAT(unit_conversion_rate," + MyClass.gVar.gSysParas.ConversationRateDecimalPlaces.ToString() + "),tblsmall_unit.unit_name)) as new_unit_conversion_rate," +
                "tblbig_unit.unit_name as big_unit_name,goods.udf1,goods.udf2,goods.udf3,goods.udf4,goods.udf5,";

                //期初
                strSql += " FORMAT(ifnull((select sum(goods_initial.initial_qty) from goods_initial where goods_initial.goods_id=goods.goods_id  ";

                // Every subquery repeats this test. A null selection or a boxed 0 means all
                // warehouses and adds no filter; any other value adds a warehouse_id condition.
                // The outer select's constant columns inventory_big_unit and
                // already_got_inventory_big_unit are placeholders that ShowGoodsForPaging fills
                // in.
                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and goods_initial.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                //先加上本日单据日期之前的
                strSql += " ),0) +" +
                "ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and " +
                " DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<" + MyClass.gFun.SngQuote(voucherDate);

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }
                // beginning_qty is the initial quantity plus all valid movements dated strictly
                // before the start date. For example, initial 100 and net −30 before the start
                // gives 70. MySQL FORMAT returns text rounded to QtyDecimalPlaces.
                strSql += "),0) " +
                     "," + MyClass.gVar.gSysParas.QtyDecimalPlaces.ToString() + ")  as  beginning_qty,";

                // 本期入库

                strSql += " FORMAT(ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and " +
                " DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')>=" + MyClass.gFun.SngQuote(voucherDate) + " and DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<=" + MyClass.gFun.SngQuote(strVoucherDate2);

                // stock_io stores signed quantities. Rows with quantity zero or above count as
                // incoming, and negative rows count as outgoing.
                strSql += " and stock_io.qty_small_unit>=0 ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                strSql += "),0) " +
                     "," + MyClass.gVar.gSysParas.QtyDecimalPlaces.ToString() + ")  as  in_qty, ";

                //本期入库金额

                strSql += " FORMAT(ifnull((select sum(stock_io.amount) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and " +
                " DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')>=" + MyClass.gFun.SngQuote(voucherDate) + " and DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<=" + MyClass.gFun.SngQuote(strVoucherDate2);

                // The in amount uses the same quantity sign test, not the sign of the amount, so
                // every amount is paired with its quantity row.
                strSql += " and stock_io.qty_small_unit>=0 ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                strSql += "),0) " +
                        "," + MyClass.gVar.gSysParas.AmountDecimalPlaces.ToString() + ")  as  in_amount, ";

                // 本期出库
                strSql += " FORMAT(ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and " +
                " DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')>=" + MyClass.gFun.SngQuote(voucherDate) + " and DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<=" + MyClass.gFun.SngQuote(strVoucherDate2);

                // Outgoing rows are negative, so out_qty is zero or negative, for example −25.
                strSql += " and stock_io.qty_small_unit<0 ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                strSql += "),0) " +
                     "," + MyClass.gVar.gSysParas.QtyDecimalPlaces.ToString() + ")  as  out_qty, ";


                //本期出库金额

                strSql += " FORMAT(ifnull((select sum(stock_io.amount) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and " +
               " DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')>=" + MyClass.gFun.SngQuote(voucherDate) + " and DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<=" + MyClass.gFun.SngQuote(strVoucherDate2);

                // out_amount sums the amounts of the same negative-quantity rows as out_qty.
                strSql += " and stock_io.qty_small_unit<0 ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                strSql += "),0) " +
                        "," + MyClass.gVar.gSysParas.AmountDecimalPlaces.ToString() + ")  as  out_amount, ";

                // 期末

                strSql += " FORMAT(ifnull((select sum(goods_initial.initial_qty) from goods_initial where goods_initial.goods_id=goods.goods_id  ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and goods_initial.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                strSql += " ),0) +" +
                     //加上截止日期之前的数量

                     "ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and " +
                     " DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')<=" + MyClass.gFun.SngQuote(strVoucherDate2);

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                // end_qty is the initial quantity plus all valid movements up to and including the
                // end date. With the same warehouse filter this equals beginning + in + out, for
                // example 70 + 40 + (−25) = 85.
                strSql += "),0) " +
                "," + MyClass.gVar.gSysParas.QtyDecimalPlaces.ToString() + ")  as  end_qty,";


                //期初成本
                strSql += " FORMAT(ifnull((select sum(goods_initial.initial_amount) from goods_initial where goods_initial.goods_id=goods.goods_id  ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and goods_initial.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                // period_in_amount is the initial amount plus qty × avg_unit_cost_su over in-range
                // rows, restricted below to stock-in and transfer-in vouchers.
                strSql += " ),0) +" +
                      "ifnull((select sum(stock_io.qty_small_unit*stock_io.avg_unit_cost_su) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')>=" + MyClass.gFun.SngQuote(voucherDate)
                      + " and  DATE_FORMAT(stock_io.voucher_date, '%Y-%m-%d') <= " + MyClass.gFun.SngQuote(strVoucherDate2)


                    ;

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }


                // Only these two voucher types add to period_in_amount; all other in-range
                // movements are left out of it.
                strSql += " and (stock_io.voucher_type_id=" + ((int)MyClass.gVar.enumStockType.StockIn).ToString() +
                    " or stock_io.voucher_type_id=" + ((int)MyClass.gVar.enumStockType.StockTransferIn).ToString() + ")";

                strSql += "),0) " +
                  "," + MyClass.gVar.gSysParas.QtyDecimalPlaces.ToString() + ")  as  period_in_amount,";


                //期初数量
                strSql += " FORMAT(ifnull((select sum(goods_initial.initial_qty) from goods_initial where goods_initial.goods_id=goods.goods_id  ";

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and goods_initial.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }

                // period_in_qty is the initial quantity plus in-range quantities of the same two
                // voucher types. Unlike beginning_qty, it does not add movements dated before the
                // start date.
                strSql += " ),0) +" +
                  "ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id and DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d')>=" + MyClass.gFun.SngQuote(voucherDate)
                    + " and  DATE_FORMAT(stock_io.voucher_date, '%Y-%m-%d') <= " + MyClass.gFun.SngQuote(strVoucherDate2)


                  ;

                if (this.cboWarehouse.SelectedValue != null && !this.cboWarehouse.SelectedValue.Equals(0))
                {
                    strSql += " and stock_io.warehouse_id=" + this.cboWarehouse.SelectedValue?.ToString();
                }
                strSql += " and (stock_io.voucher_type_id=" + ((int)MyClass.gVar.enumStockType.StockIn).ToString() +
                    " or stock_io.voucher_type_id=" + ((int)MyClass.gVar.enumStockType.StockTransferIn).ToString() + ")";

                // This is the last select column, so it has no trailing comma before the from
                // clause that follows.
                strSql += "),0) " +
                    "," + MyClass.gVar.gSysParas.QtyDecimalPlaces.ToString() + ")  as  period_in_qty ";


                //内层
                strSqlJoin = " from goods  left join goods_category on goods.category_id=goods_category.category_id " +
                " left join brand on goods.brand_id=brand.brand_id " +
                " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id " +
                " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id ";


                where = "  where goods.owner_id=" + MyClass.gVar.gstrOwnerID;


                //关键字
                strKeywords = (this.txtKeywords.Text.Trim());

                // A non-empty trimmed keyword is matched through SqlLike against 14 columns joined
                // by OR. These are name, brand, code, barcode, model, remark, spec, category name,
                // other, and udf1 to udf5.
                if (strKeywords.Length > 0)
                {
                    where = where + " and (goods.goods_name like " + MyClass.gFun.SqlLike(strKeywords) + " or brand.brand_name like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.goods_code like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.barcode like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.model like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.remark like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.spec like " + MyClass.gFun.SqlLike(strKeywords) + " or goods_category.category_name like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.other  like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.udf1 like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.udf2 like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.udf3 like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.udf4 like " + MyClass.gFun.SqlLike(strKeywords) + " or goods.udf5 like " + MyClass.gFun.SqlLike(strKeywords) + ")";
                }

                //需要查找子分类
                if (this.mstrCurCategoryID != null && this.mintCurLevelID > 0)
                {
                    // Runs only after a tree node with a level above 0 is chosen. The result is
                    // appended straight after "in", so it must already be a bracketed list, and an
                    // empty string adds no category filter.
                    category_ids = MyClass.GoodsClass.GetAllCategoryID(this.mstrCurCategoryID, this.mintCurLevelID);
                    if (category_ids.Length > 0)
                    {
                        where = where + " and goods.category_id in " + category_ids;
                    }
                }







                // The count query uses the same join and where clause, so the total and the page
                // rows share the filters. The warehouse filter exists only inside the column
                // subqueries, so matching goods appear with zero figures even when that warehouse
                // has no records for them.
                strSql += strSqlJoin;
                strSql += where;

                // A fixed order by goods_code keeps the LIMIT pages consistent, so pages neither
                // overlap nor skip rows.
                orderBy = " order by goods.goods_code asc ";
                strSql += orderBy;

                //保留未翻页前的,为了检索所有
                this.mstrSqlForAllPage = strSql;






                //分页

                int intBeginForEachPage = (this.mintCurPage - 1) * this.mintPageSize;

                // The offset is (page − 1) × size; for example, page 3 at 20 rows gives "limit
                // 40,20". mintPageSize here is the value left by the last display or set by the
                // page-size handler.
                limit = " limit " + intBeginForEachPage.ToString() + "," + this.mintPageSize.ToString();

                strSql += limit;

                //先统计总记录

                if (blnNeedGetTotalRec)
                {
                    // count(distinct goods_id) matches the outer select distinct, so the total and
                    // the paged rows count goods the same way.
                    strSqlGetTotalRec = "select count(distinct goods.goods_id) as total ";
                    strSqlGetTotalRec += strSqlJoin;
                    strSqlGetTotalRec += where;
                    // A failure here goes to the catch block, shows the message and returns false,
                    // so RefreshGrid skips the display step.
                    this.mintTotal = int.Parse(MyClass.MysqlClass.GetOneFieldValue(strSqlGetTotalRec));
                }

                //再检索该页的商品

                MySqlDataAdapter dataAdapter = new MySqlDataAdapter(new MySqlCommand(strSql, MyClass.MysqlClass.Connection));

                // This is the only table filled into mDataSetGoods, so ShowGoodsForPaging's
                // Tables[0] refers to it.
                dataAdapter.Fill(this.mDataSetGoods, "goods");


                blnIsSuccessful = true;

                return blnIsSuccessful;


            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                // The connection stays open when the caller passes false.
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }

            return blnIsSuccessful;
        }

        /// <summary>
        /// Reads the page size from the combo box and works out the page count by rounding up. It
        /// clamps the requested page to 1..mintTotalPage for display only; mintCurPage itself is
        /// left unchanged. It then sets pager visibility, builds the big-unit text and binds or
        /// clears the grid.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                int intEveryPage;

                if (this.cboRowsOfEachPage.SelectedItem == null)
                {
                    intEveryPage = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    // Each page-size item is a DataRowView whose rows_of_show column holds the row
                    // count.
                    intEveryPage = int.Parse((this.cboRowsOfEachPage.SelectedItem as DataRowView)["rows_of_show"].ToString());
                }

                this.mintPageSize = intEveryPage;

                this.txtTotalRecords.Text = Convert.ToString(this.mintTotal);


                // Integer division rounds down, and the remainder check adds a page for the
                // leftover rows. For example, 45 goods at 20 per page gives 2 + 1 = 3 pages.
                this.mintTotalPage = (int)(this.mintTotal / intEveryPage);

                if ((this.mintTotal % intEveryPage) > 0)
                {
                    this.mintTotalPage++;
                }

                // With zero goods the page count is still 1, so the pager reads "1 / 1".
                if (this.mintTotalPage <= 0)
                {
                    this.mintTotalPage = 1;
                }


                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > this.mintTotalPage)
                {
                    intCurPage = this.mintTotalPage;
                }

                //更新翻页区

                this.txtCurPageNo.Text = intCurPage.ToString() + " / " + this.mintTotalPage.ToString();

                //只有一页
                if (this.mintTotalPage <= 1)
                {
                    // Four cases: a single page hides every pager button, the first page hides
                    // first and previous, a middle page shows all four, and the last page hides
                    // next and last. Hidden keeps each button's layout space.
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1) //第一页
                {
                    this.btnFirstPage.Visibility = Visibility.Hidden;
                    this.btnPrevPage.Visibility = Visibility.Hidden;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else if ((intCurPage > 1) && (intCurPage < this.mintTotalPage))
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Visible;
                    this.btnLastPage.Visibility = Visibility.Visible;
                }
                else //最后一页
                {
                    this.btnFirstPage.Visibility = Visibility.Visible;
                    this.btnPrevPage.Visibility = Visibility.Visible;
                    this.btnNextPage.Visibility = Visibility.Hidden;
                    this.btnLastPage.Visibility = Visibility.Hidden;
                }

                //显示本页商品
                if (this.mintTotal > 0)
                {
                    int index = 0;
                    int max = this.mDataSetGoods.Tables[0].Rows.Count - 1;
                    int i; int intQty = 0; decimal sngBalance = 0; string strQty = null;


                    for (i = index; i <= max; i++)
                    {
                        //以大单位查看,且换算比率>0
                        if (MyClass.gVar.gSysParas.EnabledDoubleUnits)
                        {
                            // Rows are converted only when the system enables double units and
                            // this goods item enables them too. The already_got flag then stops
                            // the same row from being converted twice.
                            if (int.Parse(this.mDataSetGoods.Tables[0].Rows[i]["enabled_double_units"].ToString()) == 1)
                            {
                                if (int.Parse(this.mDataSetGoods.Tables[0].Rows[i]["already_got_inventory_big_unit"].ToString()) == 0)
                                {
                                    strQty = null;

                                    // The conversion rate is rounded to
                                    // ConversationRateDecimalPlaces before it is used. If it
                                    // rounds to 0, no conversion is done and the cell is set to
                                    // null.
                                    decimal sngUnitConversionRate = Math.Round(decimal.Parse(this.mDataSetGoods.Tables[0].Rows[i]["unit_conversion_rate"].ToString()), MyClass.gVar.gSysParas.ConversationRateDecimalPlaces);

                                    if (sngUnitConversionRate != 0)
                                    {
                                        // The cast truncates toward zero and % keeps the sign of
                                        // end_qty. For example, 25 at rate 12 gives "2" + big unit
                                        // + "1" + small unit, while −25 gives −2 and a remainder
                                        // of −1.
                                        decimal sngQtySmall = Math.Round(decimal.Parse(this.mDataSetGoods.Tables[0].Rows[i]["end_qty"].ToString()), MyClass.gVar.gSysParas.QtyDecimalPlaces);
                                        //先算大单位数量
                                        intQty = (int)(sngQtySmall / sngUnitConversionRate);

                                        //再算小单位余额
                                        sngBalance = sngQtySmall % sngUnitConversionRate;

                                        if (sngBalance != 0)
                                        {
                                            // With a remainder, the text shows the whole big units
                                            // followed by the remaining small units; the remainder
                                            // is rounded to QtyDecimalPlaces.
                                            strQty = intQty.ToString() + this.mDataSetGoods.Tables[0].Rows[i]["big_unit_name"].ToString() + Math.Round(sngBalance, MyClass.gVar.gSysParas.QtyDecimalPlaces).ToString() + this.mDataSetGoods.Tables[0].Rows[i]["small_unit_name"].ToString();
                                        }
                                        else
                                        {
                                            strQty = intQty.ToString() + this.mDataSetGoods.Tables[0].Rows[i]["big_unit_name"].ToString();
                                        }
                                    }
                                    // The column came from the literal '' in the select, so it
                                    // holds text and accepts the built string or null.
                                    this.mDataSetGoods.Tables[0].Rows[i]["inventory_big_unit"] = strQty;

                                    this.mDataSetGoods.Tables[0].Rows[i]["already_got_inventory_big_unit"] = 1;
                                }
                            }
                        }

                    }


                    // Binds the DataTable's default view, so the big-unit values written above
                    // appear in the grid.
                    this.grd.ItemsSource = this.mDataSetGoods.Tables[0].DefaultView;
                }
                else
                {
                    // With a total of zero the grid is cleared, whatever rows the page fill
                    // returned.
                    this.grd.ItemsSource = null;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                // This closes the connection on every call, including the constructor's first
                // load.
                MyClass.MysqlClass.CloseCnn();
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// Pressing Enter in the keyword box raises the search button's Click event, so the page
        /// resets and the total is counted again.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Runs after the constructor's first load. From here on, combo box selection changes start
        /// a refresh.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            this.mblnIsFirstTimeLoad = false;
        }

        /// <summary>
        /// Uses the id saved by grd_SelectionChanged, so nothing happens unless a row is selected.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.mstrGoodsID != null)
                {
                    this.ShowDetail(sender, e, this.mstrGoodsID);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Closes the shared small tooltip that the copy-cell command may have opened.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Reloads without counting again, because the warehouse filter is not in the count query's
        /// where clause. The current page number is kept.
        /// </summary>
        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!this.mblnIsFirstTimeLoad)
                {
                    this.RefreshGrid(true, false);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Goes to the first page and reloads, reusing the last total.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = 1;
            this.RefreshGrid(true, false);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last display, so this requests the final page of the
            // last count.
            this.mintCurPage = this.mintTotalPage;
            this.RefreshGrid(true, false);
        }

        /// <summary>
        /// Reloads only when the page is above 1. A value below 1 is reset to 1 without reloading.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (this.mintCurPage > 1)
            {
                this.mintCurPage--;
                this.RefreshGrid(true, false);
            }
            else if (this.mintCurPage < 1)
            {
                this.mintCurPage = 1;
            }
        }

        /// <summary>
        /// Row headers continue across pages: display index + 1 + the page offset. For example, the
        /// fifth row (index 4) on page 3 at 20 rows shows 45.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            //显示行头递增序号的代码
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Opens the inventory detail report tab for one goods item, passing the start date and the
        /// warehouse id. With no warehouse selected, it passes the all-warehouse id, and it stops
        /// with a message when the start date is empty.
        /// </summary>
        private void ShowDetail(object sender, MouseButtonEventArgs e, string strGoodsID)
        {
            string strWarehouseIDForcfa = null;

            try
            {
                if (this.cboWarehouse.SelectedValue == null)
                {
                    strWarehouseIDForcfa = MyClass.gConst.ID_FOR_ALL_WAREHOUSE.ToString();
                }
                else
                {
                    strWarehouseIDForcfa = this.cboWarehouse.SelectedValue.ToString();
                }

                if (!this.dateFrom.SelectedDate.HasValue)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30296"));

                    return;
                }

                string strDateCFA = MyClass.gFun.FormatDate(this.dateFrom.SelectedDate.Value);

                MainWindow winMain = (MainWindow)Window.GetWindow(this);
                winMain.OpenTab(sender, e, MyClass.gConst.MSG_ID_INVENTORY_DETAIL_REPORT, -1, strGoodsID, strDateCFA, strWarehouseIDForcfa);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// The view image's Tag carries the goods id, so clicking the icon opens the details of its
        /// own row, whichever row is selected.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strGoodsID = (sender as Image).Tag.ToString();

            this.ShowDetail(sender, e, strGoodsID);
        }

        /// <summary>
        /// After the first load, a status change reloads the grid with a new count, keeping the
        /// current page number.
        /// </summary>
        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.mblnIsFirstTimeLoad)
            {
                this.RefreshGrid();
            }
        }

        /// <summary>
        /// Copies the current cell's text and shows the tooltip. It skips when no cell is current,
        /// for the column at display index 0, and for empty text. The cast assumes the cell content
        /// is a TextBlock; any other content throws and is shown in the message box.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;

                MyClass.gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo info = this.grd.CurrentCell;

                if (info.Column == null)
                {
                    return;
                }

                if (info.Column.DisplayIndex > 0)
                {
                    string strValue = ((TextBlock)info.Column.GetCellContent(info.Item)).Text;
                    if (strValue.Length > 0)
                    {
                        MyClass.sysFun.CopyAndShowTooltip(strValue);
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Keeps mstrGoodsID in step with the selected row for the double-click handler, and closes
        /// the copy tooltip on every selection change.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.gVar.SmallTooltip.IsOpen = false;

                if (this.grd.SelectedItem != null)
                {
                    DataRowView rowView = (DataRowView)this.grd.SelectedItem;

                    this.mstrGoodsID = rowView.Row["goods_id"].ToString();



                }
                else
                {
                    this.mstrGoodsID = null;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Moves forward and reloads only when below the last page; at or past it, the page is set
        /// to the last page without reloading.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {

            if (this.mintCurPage >= this.mintTotalPage)
            {
                this.mintCurPage = this.mintTotalPage;
            }
            else
            {
                this.mintCurPage++;
                this.RefreshGrid(true, false);
            }
        }

        /// <summary>
        /// A new page size returns to page 1 and reloads without counting again, since the filters
        /// are unchanged. ShowGoodsForPaging reads the combo box again and sets mintPageSize to the
        /// same value.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.mblnIsFirstTimeLoad)
            {
                this.mintCurPage = 1;

                if (this.cboRowsOfEachPage.SelectedValue == null)
                {
                    this.mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    DataRowView rowView = this.cboRowsOfEachPage.SelectedItem as DataRowView;

                    this.mintPageSize = int.Parse(rowView["rows_of_show"].ToString());

                }

                this.RefreshGrid(true, false);
            }
        }
    }
}
