/*
 * Shows a paged, filterable list of goods and hands the chosen goods to the screen that opened the
 * window. The caller registers itself through ReceiveData, which fills the keywords and warehouse
 * and then raises the search button. Searches, category picks, brand changes, page-size changes
 * and paging steps run RefreshDatagrid, which calls LoadGoodsFromDB to fetch one page into
 * mDataSetGoods and then ShowGoodsForPaging to work out the page count, pin the current page and
 * bind the grid. Paging reuses the total counted by the last search. Picks from the add icon, a
 * double click or the add-all button go to the caller's AddToCart, chosen by the caller's type.
 * mblnFirstTimeLoad stays true until Window_Loaded, so page-size and warehouse selection changes
 * made while the window is being built do not reload anything.
 */
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using seltalor.MyClass;
using seltalor.Sale;
using seltalor.Purchase;
namespace seltalor.GoodsFolder
{
    /// <summary>
    /// SelectGoodsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectGoodsWindow : Window
    {
        /// <summary>
        /// Holds only the rows of the current page, in a table named "goods" that
        /// ShowGoodsForPaging and the handlers read as Tables[0]; it is cleared before each load
        /// and set to null on closing.
        /// </summary>
        DataSet mDataSetGoods = new DataSet();
        /// <summary>
        /// Category rows that GoodsClass.LoadGoodsCategoryFromDB loads for the tree; the tree item
        /// headers are DataRowViews from this data.
        /// </summary>
        DataSet mDataSetCategory = new DataSet();
        /// <summary>
        /// 1-based page number, clamped to 1..mintTotalPage by ShowGoodsForPaging after each
        /// display.
        /// </summary>
        int mintCurPage = 1;
        int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// mintTotal is the matching goods count from the last query that asked for a total;
        /// mintTotalPage is derived from it and the page size.
        /// </summary>
        int mintTotalPage, mintTotal;
        /// <summary>
        /// Category chosen in the tree; together with mintCurLevelID it decides whether
        /// LoadGoodsFromDB adds a category filter.
        /// </summary>
        string mstrCurCategoryID;
        /// <summary>
        /// Starts at -1, so no category filter applies until a tree item is selected.
        /// </summary>
        int mintCurLevelID = -1;
        /// <summary>
        /// Id list that the last load filtered on; it is reset to null at the start of each load.
        /// </summary>
        string mstrAllCategoryID;
        // Message id of the screen that opened the window (its own gConst id, e.g. 1 quotation,
        // 10/11 sales bill/return, 33 customer specific prices, 352 stock count); the goods are
        // handed to that screen by its type, see AddGoods.
        int mintCurOPObject;
        /// <summary>
        /// Screen that receives the chosen goods; its runtime type picks the AddToCart overload in
        /// AddGoods and in btnAddSearchResult_Click.
        /// </summary>
        UserControl moFromUC;
        /// <summary>
        /// True from construction until Window_Loaded; the page-size and warehouse combo handlers
        /// ignore changes while it is set.
        /// </summary>
        bool mblnFirstTimeLoad;
        /// <summary>
        /// Keeps the brand list from being loaded more than once by
        /// cboBrand_PreviewMouseLeftButtonDown.
        /// </summary>
        bool mblnLoadedBrand = false;
        string mstrGoodsID, mstrGoodsCode;//双击dg时记录当前双击的编号

        /// <summary>
        /// Column positions in grd; SetVisible and SetVisibleForBigUnit index grd.Columns with
        /// them, so they must follow the column order declared for the grid.
        /// </summary>
        private const int GRID_INDEX_BIG_UNIT = 10;
        private const int GRID_INDEX_INVENTORY_OF_BIG_UNIT = 11;
        private const int GRID_INDEX_CONVERATION_RATE = 12;        
        /// <summary>
        /// First of five consecutive custom-property columns, 13 to 17, handled in order by
        /// SetVisible.
        /// </summary>
        private const int GRID_INDEX_CUSTOM_GOODS_PROPERTY = 13;
        private const int GRID_INDEX_BARCODE = 19;
        public SelectGoodsWindow()
        {
            try
            {
                // Must run first, because every later step reads or changes grd and the combo
                // boxes it creates.
                InitializeComponent();
                InitVar();
                InitCtrls();
                // Fills the page-size combo; any SelectionChanged this raises is ignored because
                // mblnFirstTimeLoad is still true.
                sysFun.cboLoadPaging(cboRowsOfEachPage, "10", 100);
                SetVisibleForBigUnit();
                SetVisible();
                // Fills the category tree; no goods are loaded here, the first search runs from
                // ReceiveData.
                GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSetCategory, true);
            }
            catch (Exception ex)
            {
                // A failure here is only shown, so the window still opens with whatever setup
                // finished.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows or hides the barcode column and the five custom-property columns according to the
        /// system parameters, and sets each shown custom column's header to its configured name.
        /// </summary>
        private void SetVisible()
        {
            try
            {
                //条码的显示隐藏
                if (gVar.SysPara.EnabledBarcode)
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = Visibility.Collapsed;
                }

                //自定义列
                int intColIndex = GRID_INDEX_CUSTOM_GOODS_PROPERTY;//UDF1是第13个字段，从第13个开始循环
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }
                // Moves to the next custom column; UDF1 to UDF5 map to columns 13 to 17 in that
                // order.
                intColIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }
                intColIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }
                intColIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }
                intColIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void InitVar()
        {
            mblnFirstTimeLoad = true;
        }
        private void InitCtrls()
        {
            try
            {
                //Width会被grid撑开,要写一个固定宽度
                double width = SystemParameters.PrimaryScreenWidth;
                // For example, a 1920-pixel-wide primary screen gives a 1536-pixel window.
                this.Width = width * 0.8;
                WarehouseClass.cboLoadWarehouseWithTextAll(this.cboWarehouse);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }      
        /// <summary>
        /// Reloads the current page and redraws it under a wait cursor. LoadGoodsFromDB shows its
        /// own errors, so ShowGoodsForPaging still runs after a failed load and shows whatever
        /// mDataSetGoods and mintTotal then hold. Every call inside this window keeps
        /// blnNeedCloseCnn true; only a new search asks for the total again.
        /// </summary>
        public void RefreshDatagrid(bool blnNeedCloseCnn=true, bool blnNeedGetTotalRec =true)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                LoadGoodsFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);
                ShowGoodsForPaging(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs even after an error, so the wait cursor is always cleared.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Also raised from code by the tree, the Enter key, the brand combo and ReceiveData, so
        /// each of them starts over at page 1 with a fresh total. The button is disabled while the
        /// query runs.
        /// </summary>
        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).IsEnabled = false;
            try
            {
                mintCurPage = 1;
                RefreshDatagrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
            }
        }
        /// <summary>
        /// Builds one SQL statement for the current page and, when asked, a second one that counts
        /// all matches. Both share the FROM and WHERE text, so the total and the pages describe the
        /// same set of goods.
        /// </summary>
        private void LoadGoodsFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSQL, strAllFieldsSelect, strAllFieldsTable, strCondition;
            string strKeywords;
            string strIDs = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Clears the rows but keeps the "goods" table, so Fill refills the same Tables[0].
                mDataSetGoods.Clear();
                //set query condition
                //数据表的所有字段查询，与后面滚动页数的那里有联系，两者必须一样
                strSQL= "select goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name," +
                    " brand.brand_name,model,spec,goods.remark,goods.is_valid,enabled_double_units," +
                    "CONCAT_WS('|', goods.goods_id, goods.goods_code) as goods_id_and_code " +
                    ",goods_pic.small_pic,tblsmall_unit.unit_name as small_unit_name,tblbig_unit.unit_name as big_unit_name, " +
                    "FORMAT(goods.initial_qty+ifnull((select sum(stock_io.qty_small_unit) from stock_io " +
                    "where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id),0) ," +
                    gVar.SysPara.QtyDP.ToString() + ")" +
                    " as  inventory_small_unit, if(enabled_double_units=0,1,0) as" +
                    " updated_qty_big_unit,if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=',FORMAT(unit_conversion_rate," +
                    gVar.SysPara.ConversationRateDP.ToString() + "),tblsmall_unit.unit_name)) as new_unit_conversion_rate," +
                    "tblsmall_unit.unit_name as small_unit_name,tblbig_unit.unit_name as big_unit_name," +
                    "purchase_price_big_unit,"+
                    "\tretail_price_big_unit,wholesale_price_big_unit ";

                //数据表的所有字段From
                strAllFieldsTable = " from goods " +
                                    " left join goods_category on goods.category_id=goods_category.category_id" +
                                    " left join brand on goods.brand_id=brand.brand_id" +
                                    " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id" +
                                    " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id" +
                                    " left join (select goods_id, min(row_id) as row_id from goods_pic group by goods_id) as first_pic" +
                                    " on first_pic.goods_id=goods.goods_id" +
                                    " left join goods_pic on goods_pic.row_id=first_pic.row_id ";

                // The FROM text is kept in its own variable so that the count query can reuse it
                // unchanged.
                strSQL += strAllFieldsTable;

                // Only valid goods of the current owner are listed; every other filter is appended
                // to this condition with "and".
                strCondition = " where goods.owner_id=" + gVar.gstrOwnerID+
                                     " and goods.is_valid=1 ";//只显示有效的商品

                //keywords
                strKeywords = txtKeywords.Text.Trim();
                // Keywords that are empty after trimming add no filter; otherwise one OR group
                // matches the text against the name, brand, code, barcode, model, remark, spec,
                // the five custom fields and the category name.
                if (strKeywords.Length > 0)
                {
                    strCondition += " and (goods.goods_name like " + gFun.SqlLike(strKeywords) +
                                        " or brand.brand_name like " + gFun.SqlLike(strKeywords) +
                                        " or goods.goods_code like " + gFun.SqlLike(strKeywords) +
                                        " or goods.barcode like " + gFun.SqlLike(strKeywords) +
                                        " or goods.model like " + gFun.SqlLike(strKeywords) +
                                        " or goods.remark like " + gFun.SqlLike(strKeywords) +
                                        " or goods.spec like " + gFun.SqlLike(strKeywords) +
                                        " or goods.udf1 like " + gFun.SqlLike(strKeywords) +
                                        " or goods.udf2 like " + gFun.SqlLike(strKeywords) +
                                        " or goods.udf3 like " + gFun.SqlLike(strKeywords) +
                                        " or goods.udf4 like " + gFun.SqlLike(strKeywords) +
                                        " or goods.udf5 like " + gFun.SqlLike(strKeywords) +
                                        " or goods_category.category_name like " + gFun.SqlLike(strKeywords) +
                                        ")";
                }

                mstrAllCategoryID = null;//先清空，赋值后没有就会用上次的值

                // The filter applies only after a tree item has set a category with a level above
                // zero. GetAllCategoryID's result goes straight after "in", so it has to be a
                // bracketed SQL list; an empty result adds no filter.
                if (mstrCurCategoryID != null && mintCurLevelID > 0) //没有做一个时候的0值
                {
                    strIDs = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    mstrAllCategoryID = strIDs;
                    if (strIDs.Length > 0)
                    {
                        strCondition += " and goods.category_id in " + strIDs;
                    }
                }

                // With no brand chosen, SelectedValue is null and every brand matches.
                if (cboBrand.SelectedValue != null)
                {
                    strCondition += " and goods.brand_id=" + cboBrand.SelectedValue.ToString();
                }

                //add condition to variable
                strSQL += strCondition;

                //order by
                strSQL += " order by goods.goods_code asc ";

                //分页显示分别在这里滚动
                int startPageIndex = (mintCurPage - 1) * mintPageSize; 
                // For example, page 3 with 20 rows per page gives "limit 40,20", which returns
                // rows 41 to 60 in goods_code order.
                string limitResult = " limit " + startPageIndex.ToString() + "," + mintPageSize.ToString();
                strSQL += limitResult;//不能反过来加了

                //取总记录数
                if (blnNeedGetTotalRec)
                {
                    // The goods_pic join takes only each goods' first picture row, so the page
                    // rows and this count of distinct goods_id agree.
                    strAllFieldsSelect = "select count(distinct goods.goods_id) as total ";//重设总记录数查询
                    // The count query takes the FROM and WHERE but no ORDER BY or LIMIT, so it
                    // counts every match, not just one page.
                    strAllFieldsSelect += strAllFieldsTable;//+From部分
                    strAllFieldsSelect += strCondition;//+Where部分
                    // int.Parse throws if the query returns no number; the catch below then shows
                    // the message and mintTotal keeps its old value.
                    mintTotal = int.Parse(MysqlClass.GetOneFieldValue(strAllFieldsSelect));
                }

                MySqlDataAdapter dataAdapter = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection));
                // The table name "goods" must match what later code reads as Tables[0].
                dataAdapter.Fill(mDataSetGoods, "goods");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the connection after the load, including after a failure.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }
        /// <summary>
        /// Hides the big-unit name, big-unit inventory and conversion-rate columns unconditionally;
        /// nothing shown here makes them visible again.
        /// </summary>
        private void SetVisibleForBigUnit()
        {
            try
            {
                grd.Columns[GRID_INDEX_BIG_UNIT].Visibility = Visibility.Collapsed;
                grd.Columns[GRID_INDEX_INVENTORY_OF_BIG_UNIT].Visibility = Visibility.Collapsed;
                grd.Columns[GRID_INDEX_CONVERATION_RATE].Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Works out the page count from mintTotal, clamps the requested page, shows the page label
        /// and the arrows, and binds the grid to the loaded rows.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            try
            {
                txtTotalRecords.Text = Convert.ToString(mintTotal);
                // Rounds up: 45 goods at 20 per page give 2 with a remainder of 5, so 3 pages; 0
                // goods give 0, which the next check raises to 1.
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage += 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                // The page number is clamped for the display and kept in mintCurPage.
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                // Saving the clamped value keeps the next and last buttons and grd_LoadingRow
                // working from a page that exists.
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                //分页按钮显示隐藏
                //总页数小于=1的情况
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)//总页数大于1，当前页是第一页
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)//总页数大于1，当前页是中间一页
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else//总页数大于1，当前页是最后一页
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                if (mintTotal > 0)//修正没有找到记录时的点击行为显示
                {
                    // Binding to the view of Tables[0] lets rows removed from the table by
                    // iconDelete disappear from the grid.
                    grd.ItemsSource = mDataSetGoods.Tables[0].DefaultView;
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
        /// Walks up the visual tree from source until it reaches an element whose type is exactly T
        /// (a subclass does not match); it returns null when the root is passed without a match.
        /// </summary>
        static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            //判断是否到最上层，Application为最上层
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            return source;
        }
        private void trvCategory_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Handles the Selected event that bubbles up from a TreeViewItem; OriginalSource is that
        /// item and its Header is a DataRowView of mDataSetCategory.
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                string strIDs;

                // 获取被选中的TreeViewItem中的数据，转换后取其值
                strIDs = ((e.OriginalSource as TreeViewItem).Header as DataRowView)["id_level_issys"].ToString();
                // The id_level_issys field is split at '-': part 0 is the category id and part 1
                // the level, so "12-2" gives category "12" at level 2.
                mstrCurCategoryID = gFun.SeparateStr(strIDs, 0, '-');
                mintCurLevelID = int.Parse(gFun.SeparateStr(strIDs, 1, '-'));


                // Runs a full search from page 1 with the new category filter.
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The icon's Tag holds the goods id; the code is read again from the database only to show
        /// it in the confirmation.
        /// </summary>
        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strGoodsID, strGoodsCode;
                int intCurRow;
                strGoodsID = (sender as PackIcon).Tag.ToString();

                strGoodsCode = MysqlClass.GetOneFieldValue( "select goods_code from goods where goods_id=" + strGoodsID);

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") +
                   gFun.ReadTextFromLanguage("21500") + strGoodsCode, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteGoods(true, strGoodsID))//与grd没关系，所以不用再返回前一页
                    {
                        // Removes the deleted goods from the loaded page instead of querying
                        // again; mintTotal is not recounted, so the total shown keeps the old
                        // count.
                        for (intCurRow = 0; intCurRow < mDataSetGoods.Tables[0].Rows.Count; intCurRow++)
                        {
                            if (mDataSetGoods.Tables[0].Rows[intCurRow]["goods_id"].ToString().CompareTo(strGoodsID) == 0)
                            {
                                mDataSetGoods.Tables[0].Rows.RemoveAt(intCurRow);//从dataset中删掉已删除的记录
                                break;
                            }
                        }
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                        ShowGoodsForPaging(mintCurPage);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// On the last page it only pins mintCurPage; otherwise it loads the next page without
        /// counting again.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage += 1;
                RefreshDatagrid(blnNeedGetTotalRec:false);
            }
        }
        /// <summary>
        /// Ignored until Window_Loaded and after closing, when mDataSetGoods is null. A new page
        /// size starts again at page 1. The total does not depend on the page size, so it is not
        /// recounted, and ShowGoodsForPaging derives the new page count from it.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnFirstTimeLoad && mDataSetGoods != null)
            {
                mintCurPage = 1;
                if (cboRowsOfEachPage.SelectedValue == null)
                {
                    mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    // The combo rows come from cboLoadPaging; their id is the page size.
                    mintPageSize = int.Parse(cboRowsOfEachPage.SelectedValue.ToString());
                }
                // For example, 45 goods switched to 10 rows per page show page 1 of 5.
                RefreshDatagrid(blnNeedGetTotalRec:false);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Redraws the paging state from data that is already loaded; it queries nothing.
            ShowGoodsForPaging(mintCurPage);
        }
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            RefreshDatagrid(blnNeedGetTotalRec:false);
        }
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Uses the page count worked out by the last ShowGoodsForPaging, which comes from the
            // last counted total.
            mintCurPage = mintTotalPage;
            RefreshDatagrid(blnNeedGetTotalRec:false);
        }
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: the first row of page 2 at 20 rows per page gets header 0
            // + 1 + 20 = 21.
            e.Row.Header = e.Row.GetIndex() + 1 + ((mintCurPage - 1) * mintPageSize);
        }
        /// <summary>
        /// The image's Tag is handed to ShowBigPic, which opens as a modal child owned by this
        /// window.
        /// </summary>
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image imgTemp = ((Image)sender);
            ShowBigPic oShowBigPic = new ShowBigPic();
            oShowBigPic.Owner = Window.GetWindow(this) as SelectGoodsWindow;
            oShowBigPic.PassParameters(imgTemp.Tag.ToString());
            oShowBigPic.ShowDialog();
        }
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button, starting again at page
            // 1.
            if (e.Key == Key.Return)
            {
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Form used by PO: the caller's message id and the search keywords.
        /// </summary>
        public void ReceiveData(UserControl oFromUC, int intMsgID, string strKeywords = null, string strWarehouseID = null)
        {
            // Forwards with a row count of 0 and no customer arguments.
            ReceiveData(oFromUC, intMsgID, 0, strKeywords, strWarehouseID);
        }

        /// <summary>
        /// oFromUC is the screen the chosen goods are handed to through its AddToCart; intMsgID
        /// is the caller's message id (kept in mintCurOPObject). The row count and the customer
        /// arguments the sales screens pass are accepted, the window does not use them. Only
        /// customer specific prices and stock count show the "add all" button.
        /// </summary>
        public void ReceiveData(UserControl oFromUC, int intMsgID, int intTotalRows, string strKeywords = null, string strWarehouseID = null,
            string strCustomerID = null, string strCustomerName = null, int intCustomerIsReserved = 0)
        {
            try
            {
                mintCurOPObject = intMsgID;
                // Only these two screens get the add-all button; btnAddSearchResult_Click handles
                // no other target.
                if (oFromUC is seltalor.Inventory.InventoryAdjustment || oFromUC is seltalor.Settings.CustomerSpecificPrice)//盘点单
                {
                    btnAddAll.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddAll.Visibility = Visibility.Collapsed;
                }

                moFromUC = oFromUC;
                txtKeywords.Text = strKeywords;

                // A null warehouse leaves the combo as it was; a selection made here does nothing
                // until Window_Loaded clears mblnFirstTimeLoad.
                if (strWarehouseID != null)
                {
                    this.cboWarehouse.SelectedValue = strWarehouseID;
                }

                // Raised last, so the search uses the keywords and the caller set above.
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void AddGoods(string strGoodsID, string strGoodsCode)
        {
            bool blnAllOK = false;
            try
            {
                // The goods go to the screen that opened the window. Any other screen returns
                // without adding anything and without a tooltip.
                if (moFromUC is Qtn)
                {
                    // Each AddToCart returns whether the goods were added; only success shows the
                    // tooltip below.
                    blnAllOK = ((Qtn)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is SaleOrder)
                {
                    blnAllOK = ((SaleOrder)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is Invoice)
                {
                    blnAllOK = ((Invoice)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is seltalor.Settings.CustomerSpecificPrice)
                {
                    // Single adds pass true, true to this screen, while the bulk add in
                    // btnAddSearchResult_Click passes false, false.
                    blnAllOK = ((seltalor.Settings.CustomerSpecificPrice)moFromUC).AddToCart(strGoodsID, true, true);
                }
                else if (moFromUC is PurchaseReceipt)
                {
                    blnAllOK = ((PurchaseReceipt)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is PO)
                {
                    blnAllOK = ((PO)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is seltalor.Inventory.InventoryTransfer)
                {
                    blnAllOK = ((seltalor.Inventory.InventoryTransfer)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is seltalor.Inventory.InventoryAdjustment)
                {
                    // The inventory adjustment screen takes its flag first and the goods id
                    // second.
                    blnAllOK = ((seltalor.Inventory.InventoryAdjustment)moFromUC).AddToCart(true, strGoodsID);
                }
                else if (moFromUC is seltalor.Inventory.InternalGoodsReceipt)
                {
                    blnAllOK = ((seltalor.Inventory.InternalGoodsReceipt)moFromUC).AddToCart(strGoodsID);
                }
                else if (moFromUC is seltalor.Inventory.InternalGoodsIssue)
                {
                    blnAllOK = ((seltalor.Inventory.InternalGoodsIssue)moFromUC).AddToCart(strGoodsID);
                }
                else
                {
                    return;
                }

                if (blnAllOK)
                {
                    sysFun.ShowTooltip(gFun.ReadTextFromLanguage("30328") + 
                        "\n"+gFun.ReadTextFromLanguage("30213")+strGoodsCode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The image Tag holds the query's goods_id_and_code column, the id and the code joined by
        /// '|', so "57|A001" gives id "57" and code "A001".
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //先判断是哪个窗口传的值回来
                string strTagID = ((Image)sender).Tag.ToString();
                string strGoodsID = gFun.SeparateStr(strTagID, 0,'|');
                string strGoodsCode = gFun.SeparateStr(strTagID, 1, '|');
                AddGoods(strGoodsID, strGoodsCode);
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

        /// <summary>
        /// Drops the references to both data sets and to the calling screen; the null data set then
        /// stops cboRowsOfEachPage_SelectionChanged from reloading.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mDataSetGoods != null)
            {
                mDataSetGoods = null;
            }

            if (mDataSetCategory != null)
            {
                mDataSetCategory = null;
            }

            moFromUC = null;

        }

        /// <summary>
        /// Only redraws the loaded page and runs no new query, and it does nothing during
        /// construction.
        /// </summary>
        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            ShowGoodsForPaging(mintCurPage);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // From now on, page-size and warehouse changes come from the user and are acted on.
            mblnFirstTimeLoad = false;
        }

        /// <summary>
        /// Adds the row that grd_SelectionChanged last recorded; nothing happens when no row is
        /// selected.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrGoodsID != null)
                {
                    AddGoods(mstrGoodsID, mstrGoodsCode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This handler has no first-load guard, so any change of brand, including one made from
        /// code, runs a new search from page 1.
        /// </summary>
        private void cboBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// The brand list loads on the first click, before the drop-down opens; the flag stops a
        /// list that loaded empty from being loaded again.
        /// </summary>
        private void cboBrand_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.cboBrand.Items.Count <= 0)
            {
                if (this.mblnLoadedBrand == false)
                {
                    sysFun.cboLoadBrand(this.cboBrand);
                    this.mblnLoadedBrand = true;
                }
            }
        }

        /// <summary>
        /// Closes the shared tooltip and records the selected row's id and code for a double click;
        /// with no selection both are set to null.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = drv.Row["goods_id"].ToString();
                    mstrGoodsCode = drv.Row["goods_code"].ToString();
                } else
                {
                    mstrGoodsID = null;
                    mstrGoodsCode = null;
                }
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

        /// <summary>
        /// Adds every goods row on the current page to the caller, not every match: with 45 matches
        /// at 20 per page, 20 rows are added. The loop stops at the first AddToCart that fails.
        /// </summary>
        private void btnAddSearchResult_Click(object sender, RoutedEventArgs e)
        {
            int intRow, intTotal;
            string strGoodsID;
            bool blnAllOK = false;
            try
            {
                intTotal = this.mDataSetGoods.Tables[0].Rows.Count;
                // An empty page shows a message and returns; the finally block still re-enables
                // the button and closes the connection.
                if (intTotal <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30083"));
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30084") + "\n"
                    + gFun.ReadTextFromLanguage("10030") + intTotal.ToString(), "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    ((Button)sender).IsEnabled = false;
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Closes the connection before the loop; each AddToCart works on its own from
                    // here.
                    MysqlClass.CloseCnn();

                    for (intRow = 0; intRow < this.mDataSetGoods.Tables[0].Rows.Count; intRow++)
                    {
                        strGoodsID = this.mDataSetGoods.Tables[0].Rows[intRow]["goods_id"].ToString();
                        //分别执行每个窗体的专场价格的函数。
                        if (moFromUC is seltalor.Settings.CustomerSpecificPrice)
                        {
                            blnAllOK = ((seltalor.Settings.CustomerSpecificPrice)moFromUC).AddToCart(strGoodsID, false, false);
                        }
                        else if (moFromUC is seltalor.Inventory.InventoryAdjustment)//增加盘点单
                        {
                            blnAllOK = ((seltalor.Inventory.InventoryAdjustment)moFromUC).AddToCart(true, strGoodsID);
                        }

                        // For a caller of any other type blnAllOK stays false, so the loop returns
                        // on its first row; after a return the finally block shows no success
                        // message.
                        if (!blnAllOK)
                        {
                            return;
                        }
                    }

                    // Reached only after every row was added, so the finally block shows the
                    // success message.
                    blnAllOK = true;


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                
                ((Button)sender).IsEnabled = true;
                Mouse.OverrideCursor = null;
                // For the customer specific prices screen, its paging is redrawn from page 1 so
                // that the new rows show.
                if (blnAllOK)
                {
                    if (moFromUC is seltalor.Settings.CustomerSpecificPrice)
                    {
                        ((seltalor.Settings.CustomerSpecificPrice)moFromUC).ShowPaging(1);//显示专场价格窗口的第一页
                    }
                    MessageBox.Show(gFun.ReadTextFromLanguage("30085"));
                }
                
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// On page 1 nothing happens; a page number below 1 is only reset to 1, without a reload.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                RefreshDatagrid(blnNeedGetTotalRec:false);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        /// <summary>
        /// Passes the tab request and message id on to the OpenTab method of the MainWindow found
        /// by Window.GetWindow(this).
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            //窗体不显示，只是路线模拟一下;需要强调的是，当前窗体被挡在子弹出窗体后，两者之间没有ShowDialog的模拟型级连关系
            MainWindow Win = (MainWindow)Window.GetWindow(this);
            Win.OpenTab(sender, e, intMsgID);
        }
    }
}
