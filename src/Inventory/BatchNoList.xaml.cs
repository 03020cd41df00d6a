/*
 * Lists the on-hand stock of each batch of batch-tracked goods in a paged WPF grid, filtered by
 * warehouse, cut-off date, goods code, keywords, category and days until expiration. A search
 * calls RefreshGrid. RefreshGrid resets to page 1 and has LoadGoodsFromDB run one MySQL aggregate
 * query into mDataSet, then has ShowGoodsForPaging cut the cached table into the current page. The
 * paging buttons only re-slice that cache. Grid selection stores the goods ID and batch number in
 * fields, so a double-click or the row's view image opens the inventory detail tab with this
 * screen's warehouse and date. Column visibility and the export button follow system parameters
 * and user rights applied at construction.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace seltalor.Inventory
{
    public partial class BatchNoList : UserControl
    {
        // data index for grd.SelectedCells[i].Column.DisplayIndex.
        // Must be modified if column order changes.
        private const int INDEX_VIEW = 0;



        /// <summary>
        /// Column positions passed to sysFun.SetVisibleGridForItemBase in InitCtrls for the
        /// barcode, brand, model and spec columns.
        /// </summary>
        private const int INDEX_BARCODE = 2;
        private const int INDEX_BRAND = 3;
        private const int INDEX_MODEL = 5;
        private const int INDEX_SPEC = 6;

        /// <summary>
        /// Expiration columns, shown only while expiration dates are enabled in the system
        /// parameters.
        /// </summary>
        private const int INDEX_EXPIRATION_DATE = 9;
        private const int INDEX_DAYS_UNTIL_EXPIRATION_DATE = 10;

        /// <summary>
        /// Double-unit columns: big unit name, stock in big units and conversion rate text, shown
        /// only while double units are enabled.
        /// </summary>
        private const int INDEX_BIG_UNIT = 13;
        private const int INDEX_INVENTORY_OF_BIG_UNIT = 14;
        private const int INDEX_CONVERSATION_RATE = 15;

        /// <summary>
        /// First of five user-defined goods columns. InitCtrls steps from here with idx++ through
        /// index 21, so the columns for UDF2 to UDF5 must follow it directly.
        /// </summary>
        private const int INDEX_UDF1 = 17;

        /// <summary>
        /// Page count from the last ShowGoodsForPaging call, never below 1. The next and last page
        /// buttons use it as the upper bound.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Number of rows in the cached result table, which is also what the total box shows.
        /// </summary>
        private int mintTotal;
        /// <summary>
        /// Category filter copied from gVar after the category window closes. LoadGoodsFromDB
        /// applies it only when the ID is non-null and the level is above 0.
        /// </summary>
        private string mstrCurCategoryID;
        private string mstrCurCategoryName;
        /// <summary>
        /// Goods ID and batch number of the selected grid row, set in grd_SelectionChanged and null
        /// when no row is selected. grd_MouseDoubleClick acts only when both are set.
        /// </summary>
        private string mstrGoodsID;
        private string mstrBatchNo;

        /// <summary>
        /// Holds the whole query result as table "data". Paging slices this table in memory, so
        /// changing pages does not query the database.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// 1-based page number. ShowGoodsForPaging clamps it into 1..mintTotalPage.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Replaced by 0 in InitCtrls, which means no category filter.
        /// </summary>
        private int mintCurCategoryLevel = -1;
        /// <summary>
        /// True until the first Loaded event. It keeps selection-change handlers that fire during
        /// setup from querying, and makes uc_Loaded skip its refresh check once.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        public BatchNoList()
        {
            try
            {
                    InitializeComponent();

                    mblnFirstTimeLoad = true;
                    // Closes the shared MysqlClass connection before the control makes its first
                    // query.
                    MysqlClass.CloseCnn(false);

                    // InitCtrls sets the columns and lists. Permission then applies user rights to
                    // the view column.
                    InitCtrls();
                    Permission();
            }
            catch (Exception ex)
            {
                // A setup failure is only shown; construction still returns and the control stays
                // as far as it got.
                MessageBox.Show(ex.Message);
                return;
            }
        }



        /// <summary>
        /// Lets other screens open this list pre-filtered: it fills the goods-code box, optionally
        /// selects a warehouse and queries at once without first closing the connection. A null
        /// warehouse ID keeps the current selection.
        /// </summary>
        public void ReceiveData(string strGoodsCode = null, string strWarehoueID = null)
        {
            txtGoodsCode.Text = strGoodsCode;

            if (strWarehoueID != null)
            {
                // Selects by warehouse ID among the entries loaded by
                // WarehouseClass.cboLoadWarehouseWithTextAll in InitCtrls.
                cboWarehouse.SelectedValue = strWarehoueID;
            }

            this.RefreshGrid(blnNeedCloseCnn: false, blnNeedGetTotalRec: true);
        }
        //
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            try
            {
                // The wait cursor covers the whole load, and the finally block clears it even when
                // loading fails.
                Mouse.OverrideCursor = Cursors.Wait;

                this.mintCurPage = 1;
                // When the load fails, LoadGoodsFromDB has already shown the error, so no page is
                // drawn.
                if (this.LoadGoodsFromDB(needCloseCnn: blnNeedCloseCnn, needGetTotal: blnNeedGetTotalRec) == true)
                {
                    this.ShowGoodsForPaging(this.mintCurPage);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Applies user rights. BatchNoListExport or admin shows the export button;
        /// InventoryReportView or admin shows the view column. A hidden view column also turns off
        /// double-click detail, because grd_MouseDoubleClick checks column 0's visibility.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.BatchNoListExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InventoryReportView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    grd.Columns[INDEX_VIEW].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_VIEW].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void InitCtrls()
        {
            try
            {
                // Resets the shared category selection, so a category chosen on another screen
                // does not filter this list. Level 0 keeps the category condition out of the query
                // until the user picks one.
                gVar.CategoryID = null;
                gVar.CategoryName = null;
                gVar.CategoryLevel = 0;
                this.mstrCurCategoryID = gVar.CategoryID;
                this.mstrCurCategoryName = gVar.CategoryName;
                this.mintCurCategoryLevel = gVar.CategoryLevel;
                // Text looked up from the language table, shown while no category is picked.
                txtCategory.Text = gFun.ReadTextFromLanguage("10062");


                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                // The days-until-expiration filter panel and both expiration columns follow one
                // switch. LoadGoodsFromDB adds the matching SQL columns and conditions only under
                // the same switch.
                if (gVar.SysPara.EnabledExpirationDate == true)
                {
                    spDaysUntilExpiration.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION_DATE].Visibility = Visibility.Visible;
                }
                else
                {
                    spDaysUntilExpiration.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_DAYS_UNTIL_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                }

                // With double units off, the big-unit text computed in ShowGoodsForPaging is
                // skipped as well, so these columns stay empty.
                if (gVar.SysPara.EnabledDoubleUnits == true)
                {
                    grd.Columns[INDEX_BIG_UNIT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_BIG_UNIT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_CONVERSATION_RATE].Visibility = Visibility.Collapsed;
                }

                // Each enabled user-defined column takes its header from the system parameters.
                // Disabled ones are collapsed.
                int idx = INDEX_UDF1;
                //Show Hide User-defined column
                if (gVar.SysPara.EnabledGoodsUDF1 == true)
                {
                    grd.Columns[idx].Visibility = Visibility.Visible;
                    grd.Columns[idx].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[idx].Visibility = Visibility.Collapsed;
                }

                idx++;
                if (gVar.SysPara.EnabledGoodsUDF2 == true)
                {
                    grd.Columns[idx].Visibility = Visibility.Visible;
                    grd.Columns[idx].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[idx].Visibility = Visibility.Collapsed;
                }

                idx++;
                if (gVar.SysPara.EnabledGoodsUDF3 == true)
                {
                    grd.Columns[idx].Visibility = Visibility.Visible;
                    grd.Columns[idx].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[idx].Visibility = Visibility.Collapsed;
                }

                idx++;
                if (gVar.SysPara.EnabledGoodsUDF4 == true)
                {
                    grd.Columns[idx].Visibility = Visibility.Visible;
                    grd.Columns[idx].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[idx].Visibility = Visibility.Collapsed;
                }

                idx++;
                if (gVar.SysPara.EnabledGoodsUDF5 == true)
                {
                    grd.Columns[idx].Visibility = Visibility.Visible;
                    grd.Columns[idx].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[idx].Visibility = Visibility.Collapsed;
                }


                if (gVar.gUser.BatchNoListExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                // Fills the page-size list from the value stored per user for this screen, with
                // "10" as the default when nothing is stored. cboPageSize_SelectionChanged writes
                // the value back.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_BATCH_NO_LIST, "PAGE_SIZE", "10"), 500);

                // Throws if the list ends up with no selection, and the catch shows the message.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                // LoadGoodsFromDB reads a selected value of 0 from this list as "no warehouse
                // filter".
                WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse, 0);
                // The paging bar stays hidden until a query succeeds.
                spBottom.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A plain search closes the connection first and restarts at page 1.
            this.RefreshGrid();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strVoucherDate = "";
            string tmpWarehouseID = null;
            string strWarehouseName = null;

            try
            {
                // The total box holds the row count written by ShowGoodsForPaging. Before any
                // search it is empty, int.Parse throws, and the catch shows the message.
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                // An unset date is passed to the export as an empty string.
                if (this.dateInventory.SelectedDate != null)
                {
                    strVoucherDate = gFun.FormatDate(this.dateInventory.SelectedDate.Value);
                }

                if (cboWarehouse.SelectedValue == null)
                {
                    tmpWarehouseID = "0";
                }
                else
                {
                    tmpWarehouseID = cboWarehouse.SelectedValue.ToString();
                }

                strWarehouseName = cboWarehouse.Text;

                // Exports the whole cached table, every page. The batch_no_inventory_big_unit
                // column is filled only for rows that ShowGoodsForPaging has already displayed.
                ExcelHelper.ExportBatchNoList(mDataSet, strVoucherDate, strWarehouseName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // The cast expects this control to be hosted in a MainWindow.
            MainWindow window = (MainWindow)Window.GetWindow(this);
            window.OpenTab(sender, e, intMsgID, -1, null, null, null, null, null, null);
        }

        /// <summary>
        /// Builds one SQL statement from the filters, runs it and refills mDataSet, returning true
        /// on success or false after showing the error. Derived table b unions opening quantities
        /// from goods_initial with stock movements from stock_io. The outer query sums them per
        /// warehouse, batch and goods to give the batch's stock in small units.
        /// </summary>
        private Boolean LoadGoodsFromDB(bool needCloseCnn = true, bool needGetTotal = true)
        {
            string strSQL;

            string strOrderBy;
            string strGroupBy;

            string strKeywords;

            string strCategoryPath = null;
            string strVoucherDate = null;

            Boolean blnRetVal = false;

            try
            {
                // Only stock_io rows dated on or before this day are summed. With no date, every
                // movement counts.
                if (dateInventory.SelectedDate != null)
                {
                    strVoucherDate = gFun.FormatDate(dateInventory.SelectedDate.Value);
                }

                if (needCloseCnn == true)
                {
                    MysqlClass.CloseCnn(false);
                }

                // Clears the cached rows so Fill loads "data" afresh, then empties the grid and
                // total box.
                mDataSet.Clear();
                mintCurPage = 1;
                ClearCtrls();

                // main SQL
                strSQL = "SELECT distinct goods.goods_id,goods.goods_code,goods.category_id,goods_category.category_name,goods.barcode,goods.model,goods.spec,goods.goods_name " +
                ",goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5,goods.remark " +
                ",unit_s.unit_name as small_unit_name ,unit_b.unit_name as big_unit_name " +
                ",goods.enabled_double_units,goods.unit_conversion_rate " +
                ",if(goods.enabled_double_units=0,null," +
                    "CONCAT_WS('','1',unit_b.unit_name,'=', FORMAT(goods.unit_conversion_rate," + gVar.SysPara.ConversationRateDP.ToString() + "," + gFun.GetMySQLLocale() + "),unit_s.unit_name)" +
                      ") as new_unit_conversion_rate" +
                  ",b.warehouse_id,warehouse.warehouse_name" +
                 ",b.batch_id,goods_batch_no.batch_no" +
                ",CONCAT_WS('|', goods.goods_id, goods_batch_no.batch_no) as goods_id_and_batch_no";

                // goods_id_and_batch_no joins the two keys with '|', the form
                // imgView_MouseLeftButtonDown splits apart. new_unit_conversion_rate is text such
                // as "1Box=12Pcs" for a rate of 12, and null for single-unit goods.
                if (gVar.SysPara.EnabledExpirationDate == true)
                {
                    // days_until_expiration counts from today: a batch expiring tomorrow gives 1,
                    // one that expired yesterday gives -1.
                    strSQL += ",goods_batch_no.displayed_expiration_date,goods_batch_no.expiration_date,DATEDIFF(goods_batch_no.expiration_date, CURDATE()) as days_until_expiration";
                }

                if (gVar.SysPara.EnabledBrand == true)
                {
                    strSQL += ",brand.brand_name";
                }

                // Sums the small-unit quantity of each group and formats it with QtyDP decimals in
                // the MySQL locale. The two constant columns give ShowGoodsForPaging space to
                // store big-unit text and a per-row "already converted" flag.
                strSQL += ", FORMAT(sum(new_qty_new_small)," + gVar.SysPara.QtyDP.ToString() + "," + gFun.GetMySQLLocale() + ") as batch_no_inventory_small_unit " +
                    ",'' as batch_no_inventory_big_unit,0 as updated_big_unit ";


                // First branch of b: each goods_initial row counts as an opening quantity.
                strSQL += " FROM " +
                " (" +
                 "select owner_id,goods_id,warehouse_id, batch_id, initial_qty as new_qty_new_small from goods_initial ";

                // With a specific warehouse, opening rows are limited to that warehouse and the
                // current owner. With 0 they are not filtered here, and the outer goods.owner_id
                // condition limits the owner.
                if (int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    // USE goods_initial.initial_qty
                    strSQL += " where warehouse_id=" +
                            cboWarehouse.SelectedValue.ToString() +
                            " and owner_id=" + gVar.gstrOwnerID;
                }

                // UNION ALL keeps rows that happen to be equal, so each record's quantity is added
                // once.
                strSQL += " UNION all ";

                // Second branch of b: each stock_io row of the owner adds its qty_small_unit to
                // the sum.
                strSQL += " select owner_id,goods_id,warehouse_id, batch_id, stock_io.qty_small_unit as new_qty_new_small from stock_io " +
                    " where owner_id=" + gVar.gstrOwnerID;

                if (strVoucherDate != null)
                {
                    // Compares only the date part, so every movement on the cut-off day itself is
                    // included.
                    strSQL += " and DATE_FORMAT(voucher_date,'%Y-%m-%d')<= " + gFun.SngQuote(strVoucherDate);
                }

                if (int.Parse(cboWarehouse.SelectedValue.ToString()) != 0)
                {
                    strSQL += " and warehouse_id=" +
                        cboWarehouse.SelectedValue.ToString();
                }

                // The goods join requires enabled_batch_no=1. For other goods the joined columns
                // are null, and the goods.owner_id condition below then drops those rows.
                strSQL += ") AS b" +
                " left join goods_batch_no on b.batch_id = goods_batch_no.batch_id" +

                " left join goods on goods.goods_id=b.goods_id and goods.enabled_batch_no=1" +

                " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                "  left join goods_category on goods_category.category_id=goods.category_id " +
                " left join warehouse on warehouse.warehouse_id=b.warehouse_id ";

                if (gVar.SysPara.EnabledBrand == true)
                {
                    strSQL += " left join brand on brand.brand_id=goods.brand_id ";
                }

                //Query condition
                strSQL += " where goods.owner_id=" + gVar.gstrOwnerID;

                // The goods-code box is a separate LIKE condition, ANDed with the keyword group
                // below. gFun.SqlLike builds the pattern text.
                strKeywords = this.txtGoodsCode.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strSQL += " and goods.goods_code like " + gFun.SqlLike(strKeywords);
                }

                // filter  
                strKeywords = this.txtKeywords.Text.Trim().ToLower();
                // Keywords are lowercased and matched with OR across goods, category and batch
                // fields. All alternatives sit inside one parenthesis that closes at the end of
                // this block.
                if (strKeywords.Length > 0)
                {
                    strSQL += " and (goods.goods_name like " + gFun.SqlLike(strKeywords) +
                            " or goods.goods_code like " + gFun.SqlLike(strKeywords) +
                            " or goods.barcode like " + gFun.SqlLike(strKeywords) +
                            " or goods.model like " + gFun.SqlLike(strKeywords) +
                            " or goods.remark like " + gFun.SqlLike(strKeywords) +
                            " or goods.spec like " + gFun.SqlLike(strKeywords) +
                            " or goods_category.category_name like " + gFun.SqlLike(strKeywords) +
                            " or goods_batch_no.batch_no like " + gFun.SqlLike(strKeywords);

                    // User-defined fields are searched only when user-defined goods fields are
                    // enabled.
                    if (gVar.SysPara.EnabledGoodsUDF == true)
                    {
                        strSQL += " or goods.udf1 like " + gFun.SqlLike(strKeywords) +
                        " or goods.udf2 like " + gFun.SqlLike(strKeywords) +
                        " or goods.udf3 like " + gFun.SqlLike(strKeywords) +
                        " or goods.udf4 like " + gFun.SqlLike(strKeywords) +
                        " or goods.udf5 like " + gFun.SqlLike(strKeywords);
                    }
                    
                    // Support search GS1 DataBar Expanded Composite code's first GTIN
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite == true)
                    {
                        // When GS1 composite codes are enabled and the keyword parses as one, its
                        // GTIN is also matched against the barcode. Scanning a full composite
                        // label therefore still finds the goods.
                        GS1Class gs1GS = sysFun.ParseGS1(strKeywords);
                        if (gs1GS != null)
                        {
                            strSQL += " or goods.barcode like " + gFun.SqlLike(gs1GS.GTIN);
                        }
                    }

                    // Brand search relies on the brand join added above under the same switch.
                    if (gVar.SysPara.EnabledBrand == true)
                    {
                        strSQL += " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                    }

                    strSQL = strSQL + ")";
                }

                if (this.mstrCurCategoryID != null && this.mintCurCategoryLevel > 0)
                {
                    // GoodsClass.GetAllCategoryID returns list text that is placed directly after
                    // IN. An empty result adds no condition.
                    strCategoryPath = GoodsClass.GetAllCategoryID(this.mstrCurCategoryID, this.mintCurCategoryLevel);

                    if (strCategoryPath.Length > 0)
                    {
                        strSQL += " and goods.category_id in " + strCategoryPath;
                    }
                }

                string tmpFrom;
                string tmpTo;
                decimal decDays;

                // Customized Query
                if (gVar.SysPara.EnabledExpirationDate == true)
                {
                    tmpFrom = this.txtDaysUntilExpirationFrom.Text;
                    tmpTo = this.txtDaysUntilExpirationTo.Text;

                    // Non-numeric input is ignored. The number is written with invariant culture,
                    // so a comma-decimal locale still produces valid SQL: an entry of 30 gives
                    // ">=30".
                    if (tmpFrom.Length > 0 && decimal.TryParse(tmpFrom, out decDays))
                    {
                        strSQL += " and DATEDIFF(goods_batch_no.expiration_date, CURDATE()) >=" +
                        decDays.ToString(CultureInfo.InvariantCulture);
                    }

                    if (tmpTo.Length > 0 && decimal.TryParse(tmpTo, out decDays))
                    {
                        strSQL += " and DATEDIFF(goods_batch_no.expiration_date, CURDATE()) <=" +
                        decDays.ToString(CultureInfo.InvariantCulture);
                    }
                }

                // Grouping by warehouse, batch and goods gives one row per batch per warehouse.
                // HAVING b.batch_id>=0 drops groups with a null or negative batch_id.
                strGroupBy = " GROUP BY b.warehouse_id,b.batch_id,b.goods_id HAVING b.batch_id>=0  ";

                // The zero-stock condition goes into HAVING, so it tests each group's sum after
                // summing.
                if (chkHideZeroInventory.IsChecked == true)
                {
                    strGroupBy += " and batch_no_inventory_small_unit !=0 ";
                }

                strSQL += strGroupBy;
                
                
            
                // Rows are sorted by goods code, then batch, then warehouse, and paging keeps this
                // order.
                strOrderBy = " order by goods.goods_code,b.batch_id,b.warehouse_id asc ";
                strSQL += strOrderBy;

                MySqlCommand objCommand = new MySqlCommand(strSQL, MysqlClass.Connection)
                {
                    CommandTimeout = gConst.TIMEOUT_CMD
                };

                MySqlDataAdapter mda;
                mda = new MySqlDataAdapter(objCommand);
                // Fills table "data". ShowGoodsForPaging reads Tables[0], which is this table
                // while the set holds only it.
                mda.Fill(this.mDataSet, "data");

                spBottom.Visibility = Visibility.Visible;

                // Clears the shared refresh flag, so uc_Loaded does not reload until another
                // screen sets it again.
                if (gVar.NeedRefresh_BatchNoList == true)
                {
                    gVar.NeedRefresh_BatchNoList = false;
                }

                blnRetVal = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return blnRetVal;
        }

        private void ClearCtrls()
        {
            try
            {
                // Empties the total box and unbinds the grid before each new query.
                txtTotalRecords.Text = "";
                grd.ItemsSource = null;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// show the result on the grid and handle the paging issue
        /// </summary>
        /// <param name="intCurPage">current page</param>
        private void ShowGoodsForPaging(int intCurPage)
        {
            string tmpGoodsID = null;
            int intMyPageSize;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Falls back to the default page size when the page-size list has no selection.
                if (cboPageSize.SelectedValue == null)
                {
                    intMyPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intMyPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                this.mintPageSize = intMyPageSize;
                this.mintTotal = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(this.mintTotal);

                // Ceiling division with a floor of 1: 25 rows at 10 per page gives 2, then 3
                // pages; 0 rows gives 1 page.
                mintTotalPage = (this.mintTotal / intMyPageSize);
                if ((this.mintTotal % intMyPageSize) > 0) mintTotalPage++;
                if (mintTotalPage <= 0) mintTotalPage = 1;
                // Clamps the requested page into 1..mintTotalPage, so callers may pass an
                // out-of-range page.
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
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();
                // With one page all navigation is hidden. The first page hides first/previous, the
                // last page hides next/last, and middle pages show all four.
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

                if (this.mintTotal > 0)
                {
                    // Inclusive row range of the page, cut to the last row: page 3 at 10 per page
                    // covers rows 20..29, and with 25 rows it ends at 24.
                    int intBegin = (this.mintCurPage - 1) * this.mintPageSize;
                    int intEnd = this.mintCurPage * this.mintPageSize - 1;
                    int i;

                    int intCmpRowCount;
                    intCmpRowCount = mDataSet.Tables[0].Rows.Count - 1;
                    if (intEnd > intCmpRowCount)
                    {
                        intEnd = intCmpRowCount;
                    }

                    // Big-unit text is computed only for the rows of the page being shown, and it
                    // is stored back into the cached table.
                    if (gVar.SysPara.EnabledDoubleUnits == true)
                    {
                        decimal tmpConversationRate;
                        decimal tmpInventoryConversionSmall;
                        decimal tmpBig;
                        decimal tmpSmall;
                        string tmpBatchNoInventoryBigUnit = null;

                        for (i = intBegin; i <= intEnd; i++)
                        {
                            tmpGoodsID = mDataSet.Tables[0].Rows[i]["goods_id"].ToString();

                            // Only double-unit goods that are not yet converted. The flag set
                            // below makes revisiting a page skip this work.
                            if (int.Parse(mDataSet.Tables[0].Rows[i]["enabled_double_units"].ToString()) == 1
                                && int.Parse(mDataSet.Tables[0].Rows[i]["updated_big_unit"].ToString()) == 0)
                            {
                                tmpBatchNoInventoryBigUnit = null;

                                //
                                tmpConversationRate = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);

                                // A zero rate leaves the text null and avoids dividing by zero.
                                if (tmpConversationRate != 0)
                                {
                                    tmpInventoryConversionSmall = gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["batch_no_inventory_small_unit"].ToString()), gVar.SysPara.QtyDP);

                                    // The cast truncates toward zero, and % keeps the dividend's
                                    // sign. 27 at rate 12 gives 2 and 3, so "2Box + 3Pcs"; 24
                                    // gives "2Box"; -27 gives -2 and -3.
                                    tmpBig = (int)(tmpInventoryConversionSmall / tmpConversationRate);
                                    tmpSmall = tmpInventoryConversionSmall % tmpConversationRate;

                                    if (tmpSmall != 0)
                                    {
                                        tmpBatchNoInventoryBigUnit = tmpBig.ToString() + mDataSet.Tables[0].Rows[i]["big_unit_name"].ToString()
                                            + " + " + gFun.MyRound(tmpSmall, gVar.SysPara.QtyDP).ToString() + mDataSet.Tables[0].Rows[i]["small_unit_name"].ToString();
                                    }
                                    else
                                    {
                                        tmpBatchNoInventoryBigUnit = tmpBig.ToString() + mDataSet.Tables[0].Rows[i]["big_unit_name"].ToString();
                                    }
                                }

                                // The value is written into the cached DataTable, so later views
                                // of the page and the export see it.
                                mDataSet.Tables[0].Rows[i]["batch_no_inventory_big_unit"] = tmpBatchNoInventoryBigUnit;

                                // set flag to prevent repeatly compute 
                                mDataSet.Tables[0].Rows[i]["updated_big_unit"] = 1;
                            }
                        }
                    }

                    // gFun.DataTablePaging takes the start row and the row count. The DefaultView
                    // of its result becomes the grid source.
                    grd.ItemsSource = gFun.DataTablePaging(mDataSet.Tables[0], (intCurPage - 1) * mintPageSize, mintPageSize).DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button.
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Loaded fires again each time the control re-enters the visual tree. The first time it
        /// only ends the setup phase; later it reloads when another screen has set
        /// NeedRefresh_BatchNoList.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad == true)
            {
                mblnFirstTimeLoad = false;
                return;
            }

            if (gVar.NeedRefresh_BatchNoList == true)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Requires a selected row and a visible view column, the same right that shows the
                // view image.
                if (mstrGoodsID != null && mstrBatchNo != null)
                {
                    if ((Visibility)grd.Columns[0].Visibility == Visibility.Visible)
                    {
                        this.ShowInventoryDetail(sender, e, mstrGoodsID,mstrBatchNo);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Paging buttons only re-slice mDataSet and never query again.
            this.mintCurPage = 1;
            this.ShowGoodsForPaging(this.mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            this.mintCurPage = this.mintTotalPage;
            this.ShowGoodsForPaging(this.mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Steps back only when a previous page exists, and otherwise just keeps the page at 1
            // or above.
            if (mintCurPage > 1)
            {
                this.mintCurPage -= 1;
                this.ShowGoodsForPaging(this.mintCurPage);
            }
            else
            {
                if (this.mintCurPage < 1)
                {
                    this.mintCurPage = 1;
                }
            }

        }
        // Add row numbers to rows
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row numbers continue across pages: index 0 on page 3 at 10 per page shows 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (this.mintCurPage - 1) * this.mintPageSize;
        }



        /// <summary>
        /// Opens the inventory detail report tab for one goods and batch, using this screen's
        /// warehouse, passed as "0" when none is selected, and its cut-off date, passed as null
        /// when unset.
        /// </summary>
        private void ShowInventoryDetail(object sender, MouseButtonEventArgs e, string strGoodsID, string strBatchNo )
        {
            string strWarehouseID;
            string strVoucherDate = null;


            try
            {
                if (strGoodsID == null || strBatchNo==null)
                {
                    return;
                }

                if (cboWarehouse.SelectedValue == null)
                {
                    strWarehouseID = "0";
                }
                else
                {
                    strWarehouseID = cboWarehouse.SelectedValue.ToString();
                }

                if (dateInventory.SelectedDate != null)
                {
                    strVoucherDate = gFun.FormatDate(dateInventory.SelectedDate.Value);
                }

                MainWindow window = (MainWindow)Window.GetWindow(this);
                window.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_DETAIL_REPORT, -1, strGoodsID, null, strVoucherDate, strWarehouseID, strBatchNo, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // The image's Tag holds "goodsID|batchNo". If the Tag is null, ToString throws and
                // the catch shows the message.
                string tmpData = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (tmpData == null)
                {
                    return;
                }

                string strGoodsID;
                string strBatchNo;

                // Field 0 is the goods ID and field 1 is the batch number, matching the order of
                // goods_id_and_batch_no in the query.
                strGoodsID = gFun.SeparateStr(tmpData, 0, '|');
                strBatchNo = gFun.SeparateStr(tmpData, 1, '|');

                ShowInventoryDetail(sender, e, strGoodsID,strBatchNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads only after setup, so filling the list during construction runs no query.
            if (!this.mblnFirstTimeLoad)
            {
                this.RefreshGrid();
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through sysFun.CopyGridCell.
            sysFun.CopyGridCell(e, grd);
        }

        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void txtCategory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the category text opens the same category window as the button.
            txtCategory.Dispatcher.Invoke((Action)(() =>
            {
                this.btnSelectCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }));
        }

        private void txtDaysUntilExpirationFrom_KeyDown(object sender, KeyEventArgs e)
        {
            // gFun.AllowTextBoxDecimal decides whether the key is blocked, allowing decimals up to
            // QtyDP. Enter also starts a search.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP,true);

            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSelectCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The category window is modal, and its choice is read back from gVar after it
                // closes. The new category takes effect only at the next search.
                GoodsFolder.CategoryWindow win = new GoodsFolder.CategoryWindow();
                win.Owner = (MainWindow)Window.GetWindow(this);
                win.ReceiveData(gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY);
                win.ShowDialog();

                this.mstrCurCategoryID = gVar.CategoryID;
                this.mstrCurCategoryName = gVar.CategoryName;
                this.mintCurCategoryLevel = gVar.CategoryLevel;
                // When no category name comes back, the text keeps its previous value.
                if (this.mstrCurCategoryName != null)
                {
                    txtCategory.Text = GoodsClass.GetCategoryFullPath(this.mstrCurCategoryID, this.mstrCurCategoryName, this.mintCurCategoryLevel);
                    txtCategory.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCategory.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
               MessageBox.Show(ex.Message);
                return;
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any open tooltip is closed on every selection change.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView rv = (DataRowView)grd.SelectedItem;
                    // Caches the keys of the selected row for grd_MouseDoubleClick.
                    mstrGoodsID = rv.Row["goods_id"].ToString();
                    mstrBatchNo = rv.Row["batch_no"].ToString(); 
                }
                else
                {
                    mstrGoodsID = null;
                    mstrBatchNo = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the click does nothing beyond pinning the page number.
            if (this.mintCurPage >= this.mintTotalPage)
            {
                this.mintCurPage = this.mintTotalPage;
                return;
            }
            this.mintCurPage += 1;
            this.ShowGoodsForPaging(this.mintCurPage);
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.mblnFirstTimeLoad)
            {
                this.mintCurPage = 1;

                if (cboPageSize.SelectedValue == null)
                {
                    this.mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    this.mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                    // Saves the chosen size per user for this screen, and InitCtrls reads it back
                    // on the next construction.
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_BATCH_NO_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                }

                this.RefreshGrid(blnNeedGetTotalRec: false); // no need to refresh stock qty because no change on stock qty.
            }

        }
    }
}
