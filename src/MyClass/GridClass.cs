/*
 * Drives a goods-search popup attached to text boxes in DataGrid rows, along with keyboard and
 * focus helpers for those grids. Typing runs GetDataTableByKeywords, which pages a goods query and
 * writes the current page, total pages and total records into three TextBlocks. ListViewPaging and
 * ShowPic read those TextBlocks back to reload a page. The ListView's Tag keeps the
 * hide-not-tracking flag from the last search, so later reloads reuse it. Controls are found by
 * walking the logical tree up and the visual tree down by control name, and most methods show any
 * exception in a message box instead of rethrowing it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Data;

namespace seltalor.MyClass
{
    public class GridClass
    {
        /// <summary>
        /// Column positions within the search ListView's GridView, used only by SetListViewVisible;
        /// the view must keep model at index 3 and spec at index 4, or other columns get hidden
        /// instead.
        /// </summary>
        private static int INDEX_MODEL = 3;//商品列表表头-型号
        private static int INDEX_SPEC = 4;//商品列表表头-規格



        //pageDirection:1(first Page); 2(previous page); 3(next page); 4(last page); others:no page
        public static void ListViewPaging(int intPageDirection, object sender, ListView lsv, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords, string strKeywords)
        {
            // Reads back the page numbers that the last query wrote into the TextBlocks, moves by
            // the direction constant and reloads that page with 20 rows. Example: on page 3 of 5,
            // NEXT_PAGE loads 4, and on page 5 it reloads 5. The clicked image is disabled while
            // the query runs and is re-enabled in finally, including after the early return for an
            // unknown direction.
            try
            {
                //Disable the image when query records from database
                Image img = (System.Windows.Controls.Image)sender;
                img.IsEnabled = false;
                //Get the current page value
                int intCurPage = int.Parse(txtCurPage.Text);
                //Get the whole pages value
                int intTotalPage = int.Parse(txtTotalPage.Text);

                switch (intPageDirection)
                {
                    case gConst.FIRST_PAGE:
                        intCurPage = 1;
                        break;
                    case gConst.LAST_PAGE:
                        intCurPage = intTotalPage;
                        break;
                    case gConst.PREV_PAGE:
                        intCurPage--;
                        if (intCurPage <= 0) { intCurPage = 1; }
                        break;
                    case gConst.NEXT_PAGE:
                        intCurPage++;
                        if (intCurPage > intTotalPage) { intCurPage = intTotalPage; }
                        break;
                    default:
                        return;
                }

                // Covers zero total pages: with 0 records, NEXT_PAGE or LAST_PAGE yields page 0,
                // which becomes 1 here so the LIMIT offset stays non-negative.
                if (intCurPage <= 0) { intCurPage = 1; }

                // Page size 20 matches the other callers. true.Equals(lsv.Tag) is true only when
                // Tag holds the boolean true stored by SearchTextBox_TextChanged, so a null Tag
                // means goods are not hidden.
                DataTable dt = GetDataTableByKeywords(strKeywords, intCurPage, 20, txtCurPage, txtTotalPage, txtTotalRecords, true, true.Equals(lsv.Tag));
                // A failed query returns null, and the exception that DefaultView then raises here
                // is caught below.
                lsv.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                System.Windows.Controls.Image img = (System.Windows.Controls.Image)sender;
                img.IsEnabled = true;
            }
        }

        public static void SetListViewVisible(ListView lsv)
        {
            // Hides the model and spec columns by setting their width to 0 instead of removing
            // them, so the indexes of the remaining columns stay unchanged; the query still
            // returns empty model and spec columns in that case. If the view is not a GridView,
            // gridView is null and the indexing fails into the catch.
            try
            {
                GridView gridView = lsv.View as GridView;

                //不使用型号
                if (!gVar.SysPara.EnabledModel)
                {
                    gridView.Columns[INDEX_MODEL].Width = 0;
                }

                //不使用規格
                if (!gVar.SysPara.EnabledSpec)
                {
                    gridView.Columns[INDEX_SPEC].Width = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Returns the goods_id text of the selected row, or null when nothing is selected or the
        /// lookup fails; rows must be DataRowView, as they are when ItemsSource is a DataTable's
        /// DefaultView as set throughout this class.
        /// </summary>
        public static string lsv_SelectionChanged(object sender)
        {
            string goodsid = null;
            try
            {

                ListView lsv = sender as ListView;
                if (lsv.SelectedItem != null)
                {
                    DataRowView objSelectRow = (DataRowView)lsv.SelectedItem;
                    goodsid = objSelectRow.Row["goods_id"].ToString();
                }
                else
                {
                    goodsid = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return goodsid;

        }

        //滚动到某一行
        public static void ListViewScrollIntoRow(ListView lsv, int intIndex, bool blnSelectRow = false)
        {
            // Gets the row container for intIndex and optionally selects and focuses it. With UI
            // virtualization, a row that is off screen has no container yet, so ContainerFromIndex
            // returns null; scrolling to the item and forcing a layout pass generates the
            // container before the second lookup. An index past the last item throws at
            // Items[intIndex] and ends in the catch.
            try
            {
                if (intIndex >= 0 && lsv.Items.Count > 0)
                {
                    ListViewItem listViewItem = (ListViewItem)lsv.ItemContainerGenerator.ContainerFromIndex(intIndex);

                    if (listViewItem == null)
                    {
                        lsv.ScrollIntoView(lsv.Items[intIndex]);
                        lsv.UpdateLayout();//强制更新布局

                        // 重试或进一步检查
                        listViewItem = (ListViewItem)lsv.ItemContainerGenerator.ContainerFromIndex(intIndex);
                    }

                    if (listViewItem != null && blnSelectRow)
                    {
                        listViewItem.IsSelected = true;
                        // Moving keyboard focus into the row makes the following arrow keys go to
                        // the list rather than the text box.
                        listViewItem.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Converts the popup's PlacementRectangle top-left from PlacementTarget coordinates to
        /// screen coordinates. Child and PlacementTarget must be set, and exceptions reach the
        /// caller because nothing is caught here.
        /// </summary>
        public static Point GetPopupScreenCoordinates(Popup popup)
        {
            Size PopContentSize = new Size(popup.Child.DesiredSize.Width, popup.Child.DesiredSize.Height);
            Point PopPlacementRectangleTopLeftPoint = new Point(popup.PlacementRectangle.TopLeft.X, popup.PlacementRectangle.TopLeft.Y);
            return popup.PlacementTarget.PointToScreen(PopPlacementRectangleTopLeftPoint);
        }


        //检测下方是否有足够空间
        public static bool IsEnoughSpaceBelow(Popup popup, StackPanel sp, DataGrid grd, int intRowIndex)
        {
            // 获取表格在屏幕上的全局坐标
            Point gridScreenPoint = grd.PointToScreen(new Point(0, 0));

            // PointToScreen yields device pixels while PrimaryScreenHeight is in
            // device-independent units, so the comparison below is consistent only when
            // gdblScreenScale equals the display's pixels-per-unit ratio.
            double dblGridScreenY = gridScreenPoint.Y/ gVar.gdblScreenScale;//表格实际Y位置

            //获取Popup的全局坐标
            double popupHeight = sp.ActualHeight;
            double screenHeight = SystemParameters.PrimaryScreenHeight;//主屏幕实际的高度

            // SearchTextBox_TextChanged sets VerticalOffset relative to grd, so the grid top plus
            // the offset gives the popup's screen top. Example: grid top 300, offset 400, list
            // height 250, screen height 1080 gives 1080 - 700 = 380, which is at least 250, so the
            // list fits below.
            double dblPopupScreenY = dblGridScreenY + popup.VerticalOffset;

            // 检测下方是否有足够空间
            if (screenHeight - dblPopupScreenY >= popupHeight)
            {
                return true;
            }
            return false;
        }



        //处理txtGoodsName的TextChanged事件
        public static void SearchTextBox_TextChanged(TextBox txtGoodsName, DataGrid grd, int intRowIndex, Popup pop, ListView lsv, StackPanel sp, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords, bool blnHideNotTrackingInvenotryGoods = false)
        {
            // Always loads page 1 for the current text and places the popup just under the text
            // box, using a point translated into grd coordinates. It then opens the popup and
            // moves it above the text box when IsEnoughSpaceBelow reports that the list would pass
            // the bottom of the screen. The wait cursor is not shown here, unlike in paging and
            // refresh.
            try
            {
                string strKeywords = txtGoodsName.Text;

                // 根据搜索词加载数据
                DataTable dt = GetDataTableByKeywords(strKeywords, 1, 20, txtCurPage, txtTotalPage, txtTotalRecords, false, blnHideNotTrackingInvenotryGoods);
                lsv.ItemsSource = dt.DefaultView;
                //记录本次搜索是否隐藏不跟踪库存的商品，供分页和刷新沿用
                lsv.Tag = blnHideNotTrackingInvenotryGoods;


                // 计算相对于整个DataGrid的偏移量
                Point offset = txtGoodsName.TranslatePoint(new Point(0, 0), grd);

                // 调整 Popup 的位置（根据 Y 偏移调整）
                pop.HorizontalOffset = offset.X;
                pop.VerticalOffset = offset.Y + txtGoodsName.ActualHeight;  //  Y 正数是在下方，负数是在上方


                // 展示 Popup
                if (!pop.IsOpen)
                {
                    pop.IsOpen = true;
                }

                //计算当xtGoodsName是在grd最后一行时，ListView是否会超过Grid下边界。如果会超过，则传过来的Y轴偏移量=offset.Y - sp.ActualHeight - 10
                if (!IsEnoughSpaceBelow(pop, sp, grd, intRowIndex))
                {
                    // Places the popup above the text box: text box top minus list height minus a
                    // 10 unit gap. Example: offset.Y 400 and a list 250 high give a VerticalOffset
                    // of 140.
                    pop.VerticalOffset = offset.Y - sp.ActualHeight - 10;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Expects the text box directly inside a StackPanel. That StackPanel's parent must also
        /// hold a Popup named popSearchGoods, whose Child is a Border containing the ListView
        /// lsvSearchGoods. The method climbs two logical parents and then searches the visual tree
        /// downward. With any other layout, a cast or lookup yields null, the next member access
        /// throws, and null is returned after the message.
        /// </summary>
        public static ListView GetListViewByTextBox(TextBox txtGoodsName)
        {
            ListView lsv = null;
            try
            {
                DependencyObject gsp = txtGoodsName.Parent;
                if (gsp != null)
                {
                    DependencyObject gg = (gsp as StackPanel).Parent;
                    if (gg != null)
                    {
                        DependencyObject masspopBorder = FindVisualChild<Popup>(gg, gConst.CTRL_POPUP, "popSearchGoods", true).Child;
                        lsv = FindVisualChild<ListView>((masspopBorder as Border).Child, gConst.CTRL_LISTVIEW, "lsvSearchGoods");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return lsv;
        }


        /// <summary>
        /// Uses the same Border-then-ListView layout as GetListViewByTextBox, starting from the
        /// popup itself.
        /// </summary>
        public static ListView GetListViewByPopup(Popup oPop)
        {
            ListView lsv = null;
            try
            {
                lsv = FindVisualChild<ListView>((oPop.Child as Border).Child, gConst.CTRL_LISTVIEW, "lsvSearchGoods");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return lsv;
        }

        /// <summary>
        /// Uses the same two-level climb as GetListViewByTextBox, stopping at the popup.
        /// </summary>
        public static Popup GetPopupByTextBox(TextBox txtGoodsName)
        {
            Popup pop = null;
            try
            {
                DependencyObject gsp = txtGoodsName.Parent;
                if (gsp != null)
                {
                    DependencyObject gg = (gsp as StackPanel).Parent;
                    if (gg != null)
                    {
                        pop = FindVisualChild<Popup>(gg, gConst.CTRL_POPUP, "popSearchGoods");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return pop;
        }


        /// <summary>
        /// Works as the inverse of GetListViewByTextBox. It climbs from the ListView through the
        /// StackPanel, the Border and the Popup to the popup's parent. It then searches that parent
        /// for the StackPanel spGoodsNameAndBtn and the TextBox txtGoodsName inside it, returning
        /// null when any step finds nothing.
        /// </summary>
        public static TextBox GetTxtGoodsNameByListView(ListView lsv)
        {

            TextBox txt = null;
            try
            {
                DependencyObject gsp = lsv.Parent;
                if (gsp != null)
                {
                    DependencyObject gg = (gsp as StackPanel).Parent;
                    if (gg != null)
                    {
                        //此gg是Border
                        DependencyObject gg1 = ((gg as Border).Parent as Popup).Parent;
                        if (gg1 != null)
                        {
                            //此gg1是Popup的父控件
                            StackPanel grdSp = FindVisualChild<StackPanel>(gg1, gConst.CTRL_STACKPANEL, "spGoodsNameAndBtn");
                            if (grdSp != null)
                            {
                                txt = FindVisualChild<TextBox>(grdSp, gConst.CTRL_TEXTBOX, "txtGoodsName");
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return txt;
        }


        //在txtGoodsName中按上下好时，是否弹出列表
        public static void HandletxtGoodsNamePreviewDown(object sender, KeyEventArgs e, DataGrid grd, int intRowIndex, Popup pop, ListView lsv, StackPanel sp, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords, bool blnHideNotTrackingInvenotryGoods = false)
        {
            // Routes keys for the goods text box. With the popup closed, Up and Down move to the
            // same-named text box in the neighbouring grid row. With the popup open, they load
            // results if none are loaded yet and select the first list row. Return opens the popup
            // with a fresh search only when it is closed, and Escape closes it. Other keys are
            // left alone, so typing reaches the text box.
            try
            {
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    // Marking the arrow key handled stops the text box and the grid from also
                    // acting on it.
                    e.Handled = true;

                    if (!pop.IsOpen)
                    {
                        HandleUpDownKey(sender, e, grd);
                    }
                    else
                    {
                        if (lsv.ItemsSource == null)
                        {
                            SearchTextBox_TextChanged(sender as TextBox, grd, intRowIndex, pop, lsv, sp, txtCurPage, txtTotalPage, txtTotalRecords, blnHideNotTrackingInvenotryGoods);

                        }
                        // Selecting and focusing row 0 hands the following arrow keys to the list;
                        // an empty list is skipped by the count check in ListViewScrollIntoRow.
                        ListViewScrollIntoRow(lsv, 0, true);

                    }
                }
                else if (e.Key == Key.Return)
                {
                    e.Handled = true;
                    if (!pop.IsOpen)
                    {
                        SearchTextBox_TextChanged(sender as TextBox, grd, intRowIndex, pop, lsv, sp, txtCurPage, txtTotalPage, txtTotalRecords, blnHideNotTrackingInvenotryGoods);
                        ListViewScrollIntoRow(lsv, 0, true);
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    e.Handled = true;
                    if (pop.IsOpen)
                    {
                        pop.IsOpen = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        //lsvSearchGoods_PreviewKeyDown
        public static void ListViewPreviewKeyDown(ListView lsv, Popup pop, TextBox txtGoodsName, KeyEventArgs e)
        {
            // Down moves the selection one row until the last row, where the key is swallowed;
            // with no selection (-1), Down goes to row 0. Up moves the selection up one row, and
            // at row 0 it gives focus back to the text box. Escape closes the popup and refocuses
            // the text box. Return is neither handled nor redirected, so it continues to other
            // handlers. Any other key refocuses the text box and stays unhandled.
            bool blnNeedScrollIntoTheRow = false;
            try
            {
                if (e.Key == Key.Down)
                {
                    if (lsv.SelectedIndex < lsv.Items.Count - 1)
                    {
                        lsv.SelectedIndex += 1;
                        if (lsv.SelectedIndex <= lsv.Items.Count - 1)
                        {
                            blnNeedScrollIntoTheRow = true;
                        }
                        e.Handled = true;
                    }
                    else if (lsv.SelectedIndex == lsv.Items.Count - 1)
                    {
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    if (lsv.SelectedIndex > 0)
                    {
                        lsv.SelectedIndex -= 1;
                        blnNeedScrollIntoTheRow = true;
                        e.Handled = true;
                    }
                    else if (lsv.SelectedIndex == 0)
                    {
                        if (txtGoodsName != null)
                        {
                            txtGoodsName.Focus();
                        }
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    if (pop.IsOpen)
                    {
                        pop.IsOpen = false;
                    }

                    txtGoodsName.Focus();
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)
                {

                }
                else
                {
                    txtGoodsName.Focus();
                    e.Handled = false;
                    // Returning here skips the scroll step, since the selection did not change.
                    return;
                }

                //滚动到相应行
                if (blnNeedScrollIntoTheRow)
                {
                    // Scrolling the new selection into view also focuses its container, which
                    // keeps keyboard focus on the selected row.
                    ListViewScrollIntoRow(lsv, lsv.SelectedIndex, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        //根据关键字进行数据查询
        public static DataTable GetDataTableByKeywords(string strKeywords, int intPageNo, int intPageSize, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotal, bool blnShowCursorsWait = false, bool blnHideNotTrackingInvenotryGoods = false)
        {
            // Builds one paged SELECT over goods joined to its first picture, with optional
            // columns and search fields chosen by system parameters. It then runs a COUNT over the
            // same FROM and WHERE to get the totals. On success it writes the page number, total
            // pages and total records into the three TextBlocks, which ListViewPaging and ShowPic
            // read back. On failure it shows the message, leaves the TextBlocks unchanged and
            // returns null.
            string strSql = "";
            string strWhere = "";
            string strFrom = "";
            DataTable dt = null;
            
            int offset;

            try
            {

                if (blnShowCursorsWait) { Mouse.OverrideCursor = Cursors.Wait; }

                //查询goods表
                strSql = "select goods.goods_id,goods_code,barcode,goods_name,goods.remark,goods_pic.small_pic";
                // The tag value is '<goods_id>-1' when the first picture has a small_pic and
                // '<goods_id>-0' otherwise, including goods with no picture row. ShowPic splits
                // this value on '-'. Example: goods 57 with a picture gives '57-1'.
                strSql += ",concat_ws('-', goods.goods_id,if (isnull(goods_pic.small_pic),'0','1')) as goods_id_and_pic_tag";
                strSql += ", 0 as IsSelected ";

                if (gVar.SysPara.EnabledModel)
                {
                    strSql += ",goods.model";
                }
                else
                {
                    // When model or spec is disabled, the query still yields an empty column of
                    // that name, so the result always has model and spec columns for bindings.
                    strSql += ",'' as model";
                }

                if (gVar.SysPara.EnabledSpec)
                {
                    strSql += ",goods.spec";
                }
                else
                {
                    strSql += ",'' as spec";
                }

                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    // This column is valid only together with the goods_detail join added under
                    // the same setting below, so the two must change together.
                    strSql += ",goods_detail.detail ";
                }

                if (gVar.SysPara.EnabledGoodsUDF) {
                    if (gVar.SysPara.EnabledGoodsUDF1) { strSql += ",goods.udf1 as goods_udf1"; }
                    if (gVar.SysPara.EnabledGoodsUDF2) { strSql += ",goods.udf2 as goods_udf2"; }
                    if (gVar.SysPara.EnabledGoodsUDF3) { strSql += ",goods.udf3 as goods_udf3"; }
                    if (gVar.SysPara.EnabledGoodsUDF4) { strSql += ",goods.udf4 as goods_udf4"; }
                    if (gVar.SysPara.EnabledGoodsUDF5) { strSql += ",goods.udf5 as goods_udf5"; }
                }


                //From,使用goods_detail是因为在每个模块中，会使用detail命名其他val
                strFrom = " from goods  left join (select goods_id, min(row_id) as row_id from goods_pic group by goods_id) as first_pic" +
                          " on first_pic.goods_id=goods.goods_id left join goods_pic on goods_pic.row_id=first_pic.row_id ";
                // first_pic picks, per goods_id, the goods_pic row with the smallest row_id. Each
                // goods row therefore joins at most one picture row, and extra pictures do not
                // inflate the count query.
                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    strFrom += " left join goods_detail on goods_detail.goods_id=goods.goods_id";
                }

                // strFrom and strWhere stay separate strings because the count query below reuses
                // them without the column list, ORDER BY and LIMIT.
                strSql += strFrom;


                //where
                strWhere = " where goods.owner_id=" + gVar.gstrOwnerID + " and goods.is_valid=1 ";
                if (blnHideNotTrackingInvenotryGoods)
                {
                    strWhere += sysFun.GetWhereForTrackInventory(blnHideNotTrackingInvenotryGoods);
                }

                // Empty keywords add no filter, so all valid goods of the owner are returned; null
                // keywords throw here and end in the catch.
                if (strKeywords.Length > 0)
                {
                    strWhere += " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or goods.goods_code like " + gFun.SqlLike(strKeywords) + " or goods.remark like " + gFun.SqlLike(strKeywords);

                    if (gVar.SysPara.EnabledModel)
                    {
                        strWhere += " or goods.model like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledSpec)
                    {
                        strWhere += " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledBarcode)
                    {
                        strWhere += " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }

                    if (gVar.SysPara.EnabledGoodsUDF) {
                        if (gVar.SysPara.EnabledGoodsUDF1) { strWhere += " or goods.udf1 like " + gFun.SqlLike(strKeywords); }
                        if (gVar.SysPara.EnabledGoodsUDF2) { strWhere += " or goods.udf2 like " + gFun.SqlLike(strKeywords); }
                        if (gVar.SysPara.EnabledGoodsUDF3) { strWhere += " or goods.udf3 like " + gFun.SqlLike(strKeywords); }
                        if (gVar.SysPara.EnabledGoodsUDF4) { strWhere += " or goods.udf4 like " + gFun.SqlLike(strKeywords); }
                        if (gVar.SysPara.EnabledGoodsUDF5) { strWhere += " or goods.udf5 like " + gFun.SqlLike(strKeywords); }

                    }

                    if (gVar.SysPara.EnabledMultiProductPic)
                    {
                        strWhere += " or goods_detail.detail like " + gFun.SqlLike(strKeywords);
                    }

                    // The parenthesis groups all OR branches, so the owner, validity and inventory
                    // conditions still apply to every keyword match.
                    strWhere += ")";
                }

                strSql += strWhere;


                //insert order by
                strSql += " order by goods.goods_code asc ";



                //进行分页查询数据
                offset = (intPageNo - 1) * intPageSize;
                // Uses MySQL LIMIT offset,count. Example: page 3 with size 20 gives offset 40, so
                // 'limit 40,20' returns rows 41 to 60; a page below 1 would give a negative
                // offset.
                strSql += "  limit " + offset.ToString() + "," +intPageSize.ToString();
               

                dt = MysqlClass.GetDataTable(strSql);


                //query the records for the whole page

                strSql = "select count(goods.goods_id) " + strFrom + strWhere;
                string strTotalRecords = MysqlClass.GetOneFieldValue(strSql,false);
                int intTotalRecords = int.Parse(strTotalRecords);

                // Performs ceiling division. Example: 45 records at 20 per page gives 2, plus 1
                // for the remainder, so 3 pages. 0 records gives 0 pages, which ListViewPaging
                // later turns into page 1.
                int intTotalPage = intTotalRecords / intPageSize;
                if (intTotalRecords % intPageSize != 0)
                {
                    intTotalPage++;
                }

                //返回记录集，及显示当前分页和总分页数
                txtCurPage.Text = intPageNo.ToString();
                txtTotalPage.Text = intTotalPage.ToString();
                txtTotal.Text = strTotalRecords;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            finally
            {
                // Resets the cursor only when this call set it, including when the query failed.
                if (blnShowCursorsWait) { Mouse.OverrideCursor = null; }
            }

            return dt;


        }



        //重写popup调用图片大图的方法
        public static void ShowPic(Image img, Popup pop, ListView lsv, string strKeywords, TextBlock txtCurPage, TextBlock txtTotalPage, TextBlock txtTotalRecords)
        {
            // The image Tag carries goods_id_and_pic_tag, which is split into the goods id and the
            // picture flag. With multiple pictures enabled, the multi-picture dialog opens for any
            // goods; otherwise the single-picture dialog opens only when the flag is 1. StaysOpen
            // is set to true before a modal dialog so the popup stays open while focus is away,
            // and finally sets it back to false.
            try
            {
                // Cleared before the dialog, so the check after it reacts only to a value set
                // while the dialog was open.
                gVar.NeedRefreshGoods_Popup = false;
                string strTag = img.Tag.ToString();

                string strGoodsID = gFun.SeparateStr(strTag, 0, '-');
                string strTagType = gFun.SeparateStr(strTag, 1, '-');

                if (gVar.SysPara.EnabledMultiProductPic)
                {
                    pop.StaysOpen = true;
                    GoodsFolder.ShowBigPicMultiPics frm1 = new GoodsFolder.ShowBigPicMultiPics();
                    frm1.ReceiveData(strGoodsID);
                    frm1.ShowDialog();
                }
                else
                {

                    // 0:no pic by using watermark; 1: there is pic,use real pic
                    if (int.Parse(strTagType) == 1)
                    {
                        pop.StaysOpen = true;

                        GoodsFolder.ShowBigPic frm = new GoodsFolder.ShowBigPic();
                        frm.ReceiveData(strGoodsID);
                        frm.ShowDialog();
                    }
                }

                //refresh datagrid
                if (gVar.NeedRefreshGoods_Popup)
                {
                    // Reloads the same page with the same keywords and the hide flag stored in
                    // lsv.Tag, so the list keeps its position in the results.
                    int intCurPage = int.Parse(txtCurPage.Text);
                    DataTable dt = GetDataTableByKeywords(strKeywords, intCurPage, 20, txtCurPage, txtTotalPage, txtTotalRecords, true, true.Equals(lsv.Tag));
                    lsv.ItemsSource = dt.DefaultView;
                    gVar.NeedRefreshGoods_Popup = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                pop.StaysOpen = false;
            }
        }

        //全选textbox中的text
        public static void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Does nothing when the sender is not a TextBox.
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }


        //根据上下键移动grid上下行
        private static void HandleUpDownKey(object sender, KeyEventArgs e, DataGrid grd)
        {
            // Finds the sender's row by locating its DataContext in grd.Items, steps one row, and
            // focuses the TextBox with the same Name in that row. Example: with the sender in row
            // 4, Down targets row 5, and on the last row Down does nothing. If the DataContext is
            // not in the grid, IndexOf gives -1, so Down targets row 0 and Up does nothing.
            int idx;
            try
            {
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    e.Handled = true;
                    TextBox txtSender = sender as TextBox;
                    string strTxtName = txtSender.Name;
                    object oGrdData = txtSender.DataContext;
                    int intIndex = grd.Items.IndexOf(oGrdData);

                    if (e.Key == Key.Down)
                    {
                        idx = intIndex + 1;
                        if (idx > grd.Items.Count - 1)
                        {
                            return;
                        }
                    }
                    else if (e.Key == Key.Up)
                    {
                        idx = intIndex - 1;
                        if (idx < 0)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                    grd.ScrollIntoView(grd.Items[idx]);
                    // ScrollIntoView is not followed by UpdateLayout here, so when the row
                    // container has not been generated yet, dr is null and focus stays where it
                    // is.
                    DataGridRow dr = grd.ItemContainerGenerator.ContainerFromIndex(idx) as DataGridRow;

                    if (dr != null)
                    {
                        TextBox curTb = FindVisualChild<TextBox>(dr, gConst.CTRL_TEXTBOX, strTxtName);
                        if (curTb != null)
                        {
                            curTb.Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Scrolls to and selects the last grid row, then focuses its TextBox named
        /// strCurTextBoxName. Each scroll is followed by UpdateLayout so the last row's container
        /// exists before ContainerFromIndex runs. An empty grid makes Items[-1] throw, which ends
        /// in the message box.
        /// </summary>
        public static void FocusTextBox(DataGrid grd, ScrollViewer src, string strCurTextBoxName)
        {
            try
            {

                grd.ScrollIntoView(grd.Items[grd.Items.Count - 1]);
                grd.UpdateLayout();
                src.ScrollToEnd();
                src.UpdateLayout();

                DataGridRow dr = grd.ItemContainerGenerator.ContainerFromIndex(grd.Items.Count - 1) as DataGridRow;
                if (dr != null)
                {
                    dr.IsSelected = true;
                    TextBox curTextBox = FindVisualChild<TextBox>(dr, gConst.CTRL_TEXTBOX, strCurTextBoxName);
                    if (curTextBox != null)
                    {
                        curTextBox.Focus();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        //查找VisualTree中指定的父类控件
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Returns the nearest visual ancestor of type T, without checking child itself, or
            // null at the top of the tree.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
            {
                return null;
            }
            else
            {
                T targetParent = parent as T;
                if (targetParent != null)
                {
                    return targetParent;
                }
                else
                {
                    return FindVisualParent<T>(parent);
                }
            }
        }




        //textbox获得焦点后，datagrid会自动选中此textbox所在行，防止所中image后页面行自动无法选中状态
        public static void SelectRowWhenGotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender outside any DataGridRow is left unchanged, and the event stays
                // unhandled.
                System.Windows.Controls.DataGridRow gridRow = FindVisualParent<System.Windows.Controls.DataGridRow>((DependencyObject)sender);
                if (gridRow != null)
                {
                    gridRow.IsSelected = true;
                    e.Handled = true;//阻止减少IsSelected的事件，防止点选textbox后的滚动跳动 
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        //grid单元格按上下键或左右键时，源选中随键盘移动。
        public static void HandleGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Turns arrow keys into focus moves between cells. Inside a TextBox, Left leaves only
            // at caret 0 and Right leaves only at the end of the text. Example: in text 'abc',
            // Right with the caret at 3 moves focus, while with the caret at 1 it just moves the
            // caret. Up is ignored on row 0, and other keys return unhandled.
            try
            {
                FocusNavigationDirection foc;
                if (e.Key == Key.Left)
                {
                    foc = FocusNavigationDirection.Left;
                } 
                else if (e.Key == Key.Right)
                {
                    foc = FocusNavigationDirection.Right;
                }
                else if (e.Key == Key.Down)
                {
                    foc = FocusNavigationDirection.Down;
                }
                else if (e.Key == Key.Up)
                {
                    foc = FocusNavigationDirection.Up;
                }
                else
                {
                    return;
                }
          
                var elementWithFocus = Keyboard.FocusedElement as UIElement;
                if (elementWithFocus != null)
                {
                    if (elementWithFocus is TextBox)
                    {
                        //textbox是一个文本框，如果将鼠标指针放在文本框上，则通过使用左键和右键可以实现文本在文本框内部的切换。 
                        //所以首先需要判断光标是否在textbox的txt的首端或者尾端，如果是首端，则按左键无效，如果是尾端， 
                        //则按右键无效。因为当光标在文本端处，此时再按上下键表格不移动。 
                        var tb = elementWithFocus as TextBox;
                        int index = tb.CaretIndex;//获取光标当前插入点位置
                        if (e.Key == Key.Left) //左键
                        {
                            if (index != 0) return;//不是首端，返回
                        }
                        else if (e.Key == Key.Right)//右键
                        {
                            if (index != tb.Text.Length) return;//不是尾端，返回 
                        }
                    }

                    if (e.Key == Key.Up)
                    {
                        DataGridRow dr = FindVisualParent<DataGridRow>(elementWithFocus);
                        //在第一行的时候 不进行上箭头的切换。
                        if (dr != null)
                        {
                            if (dr.GetIndex() == 0) return;
                        }
                    }

                    TraversalRequest tRequest = new TraversalRequest(foc);
                    // MoveFocus picks the neighbouring focusable element in that direction; the
                    // event is marked handled even if no such element is found.
                    elementWithFocus.MoveFocus(tRequest);

                    //设置PreviewKeyDown时间已被处理，不再进行GotFocus事件的相关处理
                    e.Handled = true;
                }

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }  

        }



        /// <summary>
        /// Performs a depth-first search of the visual tree below obj; a child of type T is tested
        /// but not searched into, while other children are searched recursively. The Name is read
        /// through the cast chosen by intCtrlType, so that type must match T. An intCtrlType
        /// outside the listed cases ends the whole search with null at the first child of type T.
        /// With blnSpecifyCtrlName true, the first T with that Name is returned. With false and
        /// TextBlock, the first TextBlock whose text sysFun.IsCurrencySymbol rejects is returned.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj, int intCtrlType, string strCtrlName, bool blnSpecifyCtrlName=true) where T : DependencyObject
        {
            string strCurObjName;
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
    
                    if (child != null && child is T)
                    {
                        switch(intCtrlType)
                        {
                            case gConst.CTRL_TEXTBOX:
                                strCurObjName = (child as TextBox).Name;
                                break;
                            case gConst.CTRL_TEXTBLOCK:
                                strCurObjName = (child as TextBlock).Name;
                                break;
                            case gConst.CTRL_POPUP:
                                strCurObjName = (child as Popup).Name;
                                break;
                            case gConst.CTRL_DATAGRID:
                                strCurObjName = (child as DataGrid).Name;
                                break;
                            case gConst.CTRL_LISTVIEW:
                                strCurObjName = (child as ListView).Name;
                                break;
                            case gConst.CTRL_STACKPANEL:
                                strCurObjName = (child as StackPanel).Name;
                                break;                         
                            default:
                                return null;
                        }

                        if (blnSpecifyCtrlName)//如果指定了特定txt的name
                        {
                            if (strCurObjName.Equals(strCtrlName))
                            {
                                return (T)child;
                            }
                        }
                        else//如果未指定特定txt的name，则一般仅出现在textblock的VisualTree中
                        {
                            //如果未指定textname，则仅返回非货币符号的textblock
                            if (intCtrlType == gConst.CTRL_TEXTBLOCK)
                            {
                                if (child is TextBlock ATextBlock && !sysFun.IsCurrencySymbol(ATextBlock.Text))
                                {
                                    return ATextBlock as T;                                   
                                }
                            }

                        }                           
                    }
                    else
                    {

                        T childOfChild = FindVisualChild<T>(child, intCtrlType, strCtrlName, blnSpecifyCtrlName);
                        if (childOfChild != null)
                        {

                            if (!blnSpecifyCtrlName)
                            {
                                //如果未指定txtname，则仅返回非货币符号的textblock
                                if (intCtrlType == gConst.CTRL_TEXTBLOCK)
                                {
                                    if (childOfChild is TextBlock ATextBlock && !sysFun.IsCurrencySymbol(ATextBlock.Text))
                                    {
                                        return childOfChild;
                                    }
                                    else
                                    {
                                        continue;//继续循环
                                    }
                                }
                                else
                                {
                                    //如果未指定txtname，也非5类型的控件，则也会返回form下的第一个控件
                                    return childOfChild;
                                }
                                
                            }
                            else
                            {
                                return childOfChild;
                            }
                            
                        }
                    }
                }

            }
            catch (Exception ex)

            {
                // Any exception is shown, and the search returns null.
                System.Windows.MessageBox.Show(ex.Message);
            }

            return null;
        }




    }
}
