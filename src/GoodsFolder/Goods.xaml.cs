/*
 * Shows a paged, filterable list of goods from MySQL, with the category tree, the goods actions
 * and the category menu beside it. The constructor fills the combos, the tree and the first page,
 * then hides columns and buttons by system settings and user rights; UserControl_Loaded then
 * selects the first tree node. Reloads go through RefreshDatagrid, which queries in
 * LoadGoodsFromDB and redraws in ShowGoodsForPaging, sharing the page fields, the saved WHERE
 * clause and mDataSetGoods. Each dialog is bracketed by clearing and re-reading a global
 * gVar.NeedRefresh flag, and mblnFirstTimeLoad keeps selection handlers from reloading until the
 * first Loaded.
 */
using seltalor.MyClass;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace seltalor.GoodsFolder
{
    public partial class Goods : UserControl
    {
        /// <summary>
        /// Holds one table, "goods", with only the current page's rows; LoadGoodsFromDB clears and
        /// refills it, and the delete and enable handlers edit its rows in place before redrawing.
        /// </summary>
        private DataSet mDataSetGoods = new DataSet();
        /// <summary>
        /// Passed with the tree to GoodsClass.LoadGoodsCategoryFromDB on every category load.
        /// </summary>
        private DataSet mDataSetCategory = new DataSet();

        /// <summary>
        /// Column positions in grd, which must match the column order declared for the grid; the
        /// checkbox column at 0 is always collapsed.
        /// </summary>
        private const int GRID_INDEX_CHECKBOX = 0;
        /// <summary>
        /// The five small-unit custom price columns sit at 13 to 17, directly before the small-unit
        /// purchase price at 18.
        /// </summary>
        private const int GRID_INDEX_DEFINE_PRICE1 = 13;
        private const int GRID_INDEX_PURCHASE_PRICE_S = 18;
        /// <summary>
        /// The big-unit block spans 19 to 28: five fixed columns at 19 to 23, then big-unit custom
        /// prices 1 to 5 at 24 to 28, with the big-unit purchase price following at 29.
        /// </summary>
        private const int GRID_INDEX_BIG_UNIT_BEGIN = 19;
        private const int GRID_INDEX_PURCHASE_PRICE_B = 29;

        /// <summary>
        /// The five user-defined field columns occupy 30 to 34, so the barcode column at 35 comes
        /// right after them.
        /// </summary>
        private const int GRID_INDEX_UDF1 = 30;
        private const int GRID_INDEX_BARCODE = 35;
        private const int GRID_INDEX_GOODS_LOCATION = 38;
        private const int GRID_INDEX_INVENTORY_ALERT = 40;

        /// <summary>
        /// mintTotal changes only when a counted load runs; mintTotalPage is derived from it and
        /// mintPageSize in ShowGoodsForPaging.
        /// </summary>
        private int mintTotalPage;
        private int mintTotal;
        /// <summary>
        /// WHERE clause of the last goods load, kept so the export selects the same goods as the
        /// list, without paging.
        /// </summary>
        private string mstrWhere = "";

        /// <summary>
        /// One-based page number; ShowGoodsForPaging clamps it into 1 to mintTotalPage.
        /// </summary>
        private int mintCurPage = 1;
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        /// <summary>
        /// The flag string holds id, level and a third part joined by '-', read back with
        /// gFun.SeparateStr at positions 0, 1 and 2; for example "15-2-0" gives category 15 at
        /// level 2 with third part 0.
        /// </summary>
        private string mstrSelectedCategoryName;
        private string mstrSelectedIDLevelSysFlag;

        /// <summary>
        /// Category filter taken from the tree. The initial -1, like level 0, fails the level &gt;
        /// 0 test in LoadGoodsFromDB, so no category filter is applied until a deeper node is
        /// selected.
        /// </summary>
        private string mstrCurCategoryID;
        private int mintCurLevelID = -1;
        /// <summary>
        /// Same id-level format for the parent of the selected node, or null when it has none; read
        /// when editing a category.
        /// </summary>
        private string mstrParentIDLevelSysFlag;
        /// <summary>
        /// Goods id of the selected grid row, set by grd_SelectionChanged and read on double-click.
        /// </summary>
        private string mstrGoodsID;

        /// <summary>
        /// True from construction until the first UserControl_Loaded; the tree, page-size, status
        /// and warehouse handlers check it so selections made during setup don't trigger a reload.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Builds the initial state in a fixed order: combos, tree, first page, column visibility,
        /// button rights. Errors are shown, and the finally block still clears the category flag
        /// and closes the connection.
        /// </summary>
        public Goods()
        {
            try
            {
                this.InitializeComponent();
                mblnFirstTimeLoad = true;

                // Starts from a closed connection; LoadCategory and the first goods load receive
                // false so they leave it open between steps, and the finally block closes it once
                // at the end.
                MysqlClass.CloseCnn();

                sysFun.cboLoadPaging(cboRowsOfEachPage, "10", 100);
                // Preselects the normal-status filter; its SelectionChanged reload is skipped
                // because mblnFirstTimeLoad is still true.
                sysFun.cboLoadGoodsStatus(cboStatus, gConst.GOODS_STATUS_NORMAL_INDEX);

                // The tree loads first, but no node is selected yet, so mstrCurCategoryID is null
                // and the first page lists goods of every category.
                LoadCategory(false);
                // Loads page 1 with a record count, using the default page size because the
                // page-size combo's change handler is still suppressed.
                RefreshDatagrid(false);

                // Column visibility depends only on system parameters and user rights, not on the
                // rows, so it can run after the first fill.
                SetVisibleGrdColumns();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared here so the first UserControl_Loaded does not rebuild the tree that was
                // just built.
                gVar.NeedRefreshCategory_Goods = false;
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Rebuilds the tree from the database and then clears the category refresh flag. If the
        /// load throws, the flag keeps its value and the error is shown.
        /// </summary>
        private void LoadCategory(bool blnNeedCloseCnn = true)
        {
            try
            {
                GoodsClass.LoadGoodsCategoryFromDB(trvCategory, mDataSetCategory, blnNeedCloseCnn);
                gVar.NeedRefreshCategory_Goods = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Depth-first search for the tree item whose bound DataRowView has the given category_id,
        /// checking the container itself first. Children are reached through
        /// ItemContainerGenerator, which returns null for items whose containers have not been
        /// generated, such as those under collapsed nodes, so those branches are skipped. Returns
        /// null when nothing matches or after showing an error.
        /// </summary>
        private TreeViewItem FindTreeViewItem(TreeViewItem oContainer, string strID)
        {
            TreeViewItem rootItem;

            try
            {
                if (oContainer == null)
                {
                    return null;
                }

                DataRowView data = oContainer.Header as DataRowView;

                if (data["category_id"].ToString().Equals(strID))
                {
                    return oContainer;
                }

                for (int i = 0; i < oContainer.Items.Count; i++)
                {
                    rootItem = (TreeViewItem)oContainer.ItemContainerGenerator.ContainerFromIndex(i);
                    if (rootItem != null)
                    {
                        TreeViewItem itemInside = FindTreeViewItem(rootItem, strID);
                        if (itemInside != null)
                        {
                            return itemInside;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Searches only beneath the first top-level item. Setting IsSelected raises
        /// trvCategory_Selected, which records the category and, after the first load, runs a
        /// search; an empty tree throws on Items[0] and the error is shown.
        /// </summary>
        private void SelectTreeViewByID(string strID)
        {
            try
            {
                TreeViewItem rootItem = trvCategory.ItemContainerGenerator.ContainerFromItem(trvCategory.Items[0]) as TreeViewItem;

                TreeViewItem itemResult = FindTreeViewItem(rootItem, strID);
                if (itemResult != null)
                {
                    itemResult.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each button is shown when the user is an admin or holds the matching right flag equal to
        /// 1, and collapsed otherwise.
        /// </summary>
        private void Permission()
        {
            try
            {
                #region 商品
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsAdd == 1)
                {
                    btnAddNewGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNewGoods.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsImport == 1)
                {
                    btnImportGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    btnImportGoods.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsExport == 1)
                {
                    btnExportGoods.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExportGoods.Visibility = Visibility.Collapsed;
                }

                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies system parameters and user rights to column visibility and headers, addressing
        /// columns only through the index constants. An index outside grd.Columns throws, and every
        /// column after that point keeps its declared visibility once the message is shown.
        /// </summary>
        private void SetVisibleGrdColumns()
        {
            try
            {
                grd.Columns[GRID_INDEX_CHECKBOX].Visibility = System.Windows.Visibility.Collapsed;

                #region 成本
                // Cost columns need the admin or ViewCost right; inside that, the big-unit
                // purchase price also needs double units enabled.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ViewCost == 1)
                {
                    grd.Columns[GRID_INDEX_PURCHASE_PRICE_S].Visibility = System.Windows.Visibility.Visible;

                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        grd.Columns[GRID_INDEX_PURCHASE_PRICE_B].Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[GRID_INDEX_PURCHASE_PRICE_B].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    grd.Columns[GRID_INDEX_PURCHASE_PRICE_S].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_PURCHASE_PRICE_B].Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                #region 单价级次
                // Walks columns 13 to 17 for custom price types 1 to 5 by incrementing one index,
                // showing each enabled type under its configured name.
                int intColumnIndex = GRID_INDEX_DEFINE_PRICE1;

                if (gVar.SysPara.EnabledCustomPriceType1)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = gVar.SysPara.CustomPriceTypeName1;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }
                intColumnIndex = intColumnIndex + 1;

                if (gVar.SysPara.EnabledCustomPriceType2)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = gVar.SysPara.CustomPriceTypeName2;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }
                intColumnIndex = intColumnIndex + 1;

                if (gVar.SysPara.EnabledCustomPriceType3)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = gVar.SysPara.CustomPriceTypeName3;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }
                intColumnIndex = intColumnIndex + 1;

                if (gVar.SysPara.EnabledCustomPriceType4)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = gVar.SysPara.CustomPriceTypeName4;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }
                intColumnIndex = intColumnIndex + 1;

                if (gVar.SysPara.EnabledCustomPriceType5)
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intColumnIndex].Header = gVar.SysPara.CustomPriceTypeName5;
                }
                else
                {
                    grd.Columns[intColumnIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                #endregion

                #region 多单位
                // With double units on, the five fixed big-unit columns are always shown and 24 to
                // 28 follow the same custom price settings and names as 13 to 17.
                if (gVar.SysPara.EnabledDoubleUnits)
                {
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 1].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 2].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 3].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 4].Visibility = System.Windows.Visibility.Visible;

                    if (gVar.SysPara.EnabledCustomPriceType1)
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 5].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 5].Header = gVar.SysPara.CustomPriceTypeName1;
                    }
                    else
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 5].Visibility = System.Windows.Visibility.Collapsed;
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 5].Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledCustomPriceType2)
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 6].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 6].Header = gVar.SysPara.CustomPriceTypeName2;
                    }
                    else
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 6].Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledCustomPriceType3)
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 7].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 7].Header = gVar.SysPara.CustomPriceTypeName3;
                    }
                    else
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 7].Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledCustomPriceType4)
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 8].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 8].Header = gVar.SysPara.CustomPriceTypeName4;
                    }
                    else
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 8].Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledCustomPriceType5)
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 9].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 9].Header = gVar.SysPara.CustomPriceTypeName5;
                    }
                    else
                    {
                        grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 9].Visibility = System.Windows.Visibility.Collapsed;
                    }

                    grd.Columns[GRID_INDEX_PURCHASE_PRICE_B].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // With double units off, all ten big-unit columns and the big-unit purchase
                    // price are collapsed whatever the price settings.
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 1].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 2].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 3].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 4].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 5].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 6].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 7].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 8].Visibility = System.Windows.Visibility.Collapsed;
                    grd.Columns[GRID_INDEX_BIG_UNIT_BEGIN + 9].Visibility = System.Windows.Visibility.Collapsed;

                    grd.Columns[GRID_INDEX_PURCHASE_PRICE_B].Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                #region 其它字段
                // User-defined fields 1 to 5 map to columns 30 to 34 and take their configured
                // names as headers.
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[GRID_INDEX_UDF1].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_UDF1].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[GRID_INDEX_UDF1].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[GRID_INDEX_UDF1 + 1].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_UDF1 + 1].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[GRID_INDEX_UDF1 + 1].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[GRID_INDEX_UDF1 + 2].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_UDF1 + 2].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[GRID_INDEX_UDF1 + 2].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[GRID_INDEX_UDF1 + 3].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_UDF1 + 3].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[GRID_INDEX_UDF1 + 3].Visibility = System.Windows.Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[GRID_INDEX_UDF1 + 4].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[GRID_INDEX_UDF1 + 4].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[GRID_INDEX_UDF1 + 4].Visibility = System.Windows.Visibility.Collapsed;
                }

                #endregion

                #region 条码
                // Barcode and location columns are shown only when their system feature is
                // enabled; their headers are left as declared.
                if (gVar.SysPara.EnabledBarcode)
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_BARCODE].Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                #region 商品位置
                if (gVar.SysPara.EnabledGoodsLocation)
                {
                    grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    grd.Columns[GRID_INDEX_GOODS_LOCATION].Visibility = System.Windows.Visibility.Collapsed;
                }
                #endregion

                // The inventory alert column follows sysFun.CanUseInventoryAlert alone, without a
                // user right.
                grd.Columns[GRID_INDEX_INVENTORY_ALERT].Visibility = sysFun.CanUseInventoryAlert() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the current page from the database and redraws it. Pass blnNeedGetTotalRec=false
        /// when only the page changes, so the stored total is reused and the count query is
        /// skipped. The wait cursor is always reset in finally.
        /// </summary>
        /// <summary>
        /// Progress of the goods export (NPOIClass.ExportGoods), 0 to 100.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            // Marshals onto the UI thread with Dispatcher.Invoke, so the export may call it from
            // any thread; the call waits until the bar has been updated.
            this.Dispatcher.Invoke(new Action(() => progressBar.Value = dblProgress));
        }

        /// <summary>
        /// LoadGoodsFromDB catches its own errors, so the redraw and the clearing of
        /// NeedRefreshGoods_Goods still run after a failed load, on whatever rows the table then
        /// holds.
        /// </summary>
        public void RefreshDatagrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                LoadGoodsFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);
                ShowGoodsForPaging(mintCurPage);
                gVar.NeedRefreshGoods_Goods = false;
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
        /// A new search restarts at page 1 and recounts, because the filters may have changed.
        /// </summary>
        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mintCurPage = 1;
                RefreshDatagrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one paged select of display columns plus, when asked, a count over the same joins
        /// and WHERE, then fills mDataSetGoods. The WHERE clause is assembled from owner, keyword,
        /// status and category and saved for the export.
        /// </summary>
        private void LoadGoodsFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSQL, strKeywords, strWhere, strOtherSQL;
            string strLimit;
            string strCategoryID = null;

            MySqlDataAdapter adapter;

            try
            {
                // Callers that chain several loads pass false and close the connection themselves.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Clears every row so the fill below holds only the requested page. The select
                // begins with the inventory in small units: initial_qty plus the sum of
                // qty_small_unit over valid stock_io rows, or plus 0 when there are none, returned
                // as text by FORMAT with QtyDP decimals and parsed back in ShowGoodsForPaging.
                mDataSetGoods.Clear();

                #region 整理案件条件

                //基本的SQL
                strSQL = "select distinct goods.goods_id,goods_code,barcode,goods_category.category_name,goods_name," +
                      " brand.brand_name,model,spec,tblsmall_unit.unit_name as small_unit_name,goods.remark,goods.is_valid, " +
                      "DATE_FORMAT(goods.created_datetime,'%Y-%m-%d %H:%i:%s') as created_datetime_new, " +
                      "FORMAT(goods.initial_qty+ifnull((select sum(stock_io.qty_small_unit) from stock_io where stock_io.is_valid=1 and stock_io.goods_id=goods.goods_id),0) ," + gVar.SysPara.QtyDP + ")  as  inventory_small_unit, ";

                // location_combination joins the non-empty goods_initial locations of each goods
                // with commas; it is selected only when goods locations are enabled.
                if (gVar.SysPara.EnabledGoodsLocation)
                {
                    strSQL = strSQL + "(SELECT GROUP_CONCAT( goods_initial.location SEPARATOR ',')  from goods_initial where goods_initial.goods_id=goods.goods_id and  length(goods_initial.location)>0  GROUP BY goods_initial.goods_id ) as location_combination,";
                }

                // already_got_small_pic, inventory_big_unit and already_got_inventory_big_unit are
                // placeholders filled on the client. Status text and colour follow is_valid.
                // has_right_edit and has_right_delete embed the current user's rights as
                // constants, so every row carries them for binding. new_unit_conversion_rate
                // concatenates 1, the big unit name, =, the rate formatted with ConversationRateDP
                // and the small unit name, and is null for goods with double units off.
                strSQL = strSQL + " goods_pic.small_pic as small_pic_new," +
                      "0 as already_got_small_pic, '' as inventory_big_unit,0 as already_got_inventory_big_unit, " +
                      "if (goods.is_valid=0," + gFun.SngQuote(gFun.ReadTextFromLanguage("10060")) + "," + gFun.SngQuote(gFun.ReadTextFromLanguage("10059")) + ")  as goods_status_note, " +
                      "(CASE goods.is_valid  " +
                      "when 1 then 'Black'  " +
                      "else 'Red' " +
                      "end) as status_color," +
                      "enabled_double_units,unit_conversion_rate," +

                "if(enabled_double_units=0,null,CONCAT_WS('','1',tblbig_unit.unit_name,'=', " +
                "FORMAT(unit_conversion_rate," + gVar.SysPara.ConversationRateDP + "),tblsmall_unit.unit_name)) as new_unit_conversion_rate," +

                      "tblbig_unit.unit_name as big_unit_name,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit, " +
                      " FORMAT(retail_price," + gVar.SysPara.PriceDP + ") as retail_price_new, " +
                      " FORMAT(wholesale_price," + gVar.SysPara.PriceDP + ") as wholesale_price_new, " +
                      " FORMAT(purchase_price," + gVar.SysPara.PriceDP + ") as purchase_price_new, " +
                      " FORMAT(udf_price1," + gVar.SysPara.PriceDP + ") as udf_price1_new, " +
                      " FORMAT(udf_price2," + gVar.SysPara.PriceDP + ") as udf_price2_new, " +
                      " FORMAT(udf_price3," + gVar.SysPara.PriceDP + ") as udf_price3_new, " +
                      " FORMAT(udf_price4," + gVar.SysPara.PriceDP + ") as udf_price4_new, " +
                      " FORMAT(udf_price5," + gVar.SysPara.PriceDP + ") as udf_price5_new, " +
                      " goods.udf1,goods.udf2,goods.udf3,goods.udf4,goods.udf5, " +
                      " FORMAT(retail_price_big_unit," + gVar.SysPara.PriceDP + ") as retail_price_big_unit_new, " +
                      " FORMAT(wholesale_price_big_unit," + gVar.SysPara.PriceDP + ") as wholesale_price_big_unit_new, " +
                      " FORMAT(purchase_price_big_unit," + gVar.SysPara.PriceDP + ") as purchase_price_big_unit_new, " +
                      " FORMAT(udf_price1_big_unit," + gVar.SysPara.PriceDP + ") as udf_price1_big_unit_new, " +
                      " FORMAT(udf_price2_big_unit," + gVar.SysPara.PriceDP + ") as udf_price2_big_unit_new, " +
                      " FORMAT(udf_price3_big_unit," + gVar.SysPara.PriceDP + ") as udf_price3_big_unit_new, " +
                      " FORMAT(udf_price4_big_unit," + gVar.SysPara.PriceDP + ") as udf_price4_big_unit_new, " +
                      " FORMAT(udf_price5_big_unit," + gVar.SysPara.PriceDP + ") as udf_price5_big_unit_new, " +
                      " FORMAT(goods.initial_qty," + gVar.SysPara.QtyDP + ") as initial_qty_new, " +
                      " FORMAT(goods.initial_unit_cost," + gVar.SysPara.PriceDP + ") as initial_unit_cost_new, " +
                      " FORMAT(goods.initial_amount," + gVar.SysPara.AmountDP + ") as initial_amount_new, " +
                      " (case when " + gVar.gUser.IsAdmin + "=1 " +
                      " then 1 " +
                      " when " + gVar.gUser.GoodsEdit + "=1" +
                      " then 1 " +
                      " else 0 " +
                      " end) as has_right_edit, " +
                      " (case when " + gVar.gUser.IsAdmin + "=1 " +
                      " then 1 " +
                      " when " + gVar.gUser.GoodsDelete + "=1" +
                      " then 1 " +
                      " else 0 " +
                      " end) as has_right_delete ";

                // These joins are shared with the count query. goods_initial can have several rows
                // per goods, which is why the select uses distinct and the count uses
                // count(distinct goods.goods_id).
                strOtherSQL = " from goods " +
                     " left join goods_category on goods.category_id=goods_category.category_id " +
                     " left join brand on goods.brand_id=brand.brand_id " +
                     " left join customer_supplier on goods.supplier_id=customer_supplier.row_id " +
                     " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id " +
                     " left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id " +
                     " left join goods_initial on goods_initial.goods_id=goods.goods_id " +
                     " left join goods_pic on goods_pic.goods_id=goods.goods_id";

                strSQL = strSQL + strOtherSQL;

                //where
                strWhere = " where goods.owner_id=" + gVar.gstrOwnerID;

                // The owner filter always applies. A keyword is matched with gFun.SqlLike against
                // fourteen columns, brand and category names included, so the brand and
                // goods_category joins are needed by the WHERE clause.
                strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length > 0)
                {
                    strWhere = strWhere + " and (goods.goods_name like " + gFun.SqlLike(strKeywords) + " or " +
                          "brand.brand_name like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.goods_code like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.barcode like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.model like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.remark like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.spec like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods_category.category_name like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.other  like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.udf1 like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.udf2 like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.udf3 like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.udf4 like " + gFun.SqlLike(strKeywords) + " or " +
                          "goods.udf5 like " + gFun.SqlLike(strKeywords) +
                          ")";
                }

                // The normal index keeps is_valid=1 rows, the disabled index keeps 0, and any
                // other index, such as all, adds no status filter.
                if (cboStatus.SelectedIndex == gConst.GOODS_STATUS_NORMAL_INDEX)
                {
                    strWhere += " and goods.is_valid =1 ";
                }
                else if (cboStatus.SelectedIndex == gConst.GOODS_STATUS_DISABLED_INDEX)
                {
                    strWhere += " and goods.is_valid =0 ";
                }

                // Only a node above level 0 filters; GoodsClass.GetAllCategoryID's result is
                // appended directly after "in", and an empty result adds no filter.
                if (mstrCurCategoryID != null && mintCurLevelID > 0)
                {
                    strCategoryID = GoodsClass.GetAllCategoryID(mstrCurCategoryID, mintCurLevelID);
                    if (strCategoryID.Length > 0)
                    {
                        strWhere = strWhere + " and goods.category_id in " + strCategoryID;
                    }
                }

                strSQL = strSQL + strWhere;
                // Saved without order or limit so btnExportGoods_Click can reuse it as the
                // export's filter.
                mstrWhere = strWhere;

                // Ordering by code keeps pages stable between calls.
                strSQL += " order by goods.goods_code asc ";

                //limit
                int intStart = (mintCurPage - 1) * mintPageSize;
                // The offset is zero-based: page 3 with 10 rows per page gives " limit 20,10".
                strLimit = " limit " + intStart.ToString() + "," + mintPageSize.ToString();
                strSQL += strLimit;
                #endregion

                #region 取总数
                // Paging calls pass false and reuse the stored mintTotal. The count uses the same
                // joins and WHERE, so it matches the rows the list can page through.
                if (blnNeedGetTotalRec)
                {
                    string strTotalSQL = "select count(distinct goods.goods_id) as total ";
                    strTotalSQL = strTotalSQL + strOtherSQL;
                    strTotalSQL = strTotalSQL + strWhere;
                    // int.Parse throws if the count comes back empty, and the catch below then
                    // skips the fill.
                    mintTotal = int.Parse(MysqlClass.GetOneFieldValue(strTotalSQL));
                }
                #endregion

                // Fill adds the page's rows to the existing "goods" table; on an error the table
                // stays empty after the Clear above.
                adapter = new MySqlDataAdapter(strSQL, MysqlClass.Connection);
                adapter.Fill(mDataSetGoods, "goods");


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Redraws from mDataSetGoods without querying: it sets the record and page labels and the
        /// paging buttons from mintTotal, fills the big-unit inventory text once per row and binds
        /// the table. It closes the shared connection at the end on every call, whatever the caller
        /// passed for closing.
        /// </summary>
        private void ShowGoodsForPaging(int intCurPage)
        {
            int intRow;
            MySqlDataReader mySqlDataReader = null;

            try
            {
                txtTotalRecords.Text = Convert.ToString(mintTotal);

                #region 分页按钮
                // Ceiling division: 25 records at 10 per page give 2 full pages plus 1 for the
                // remainder, so 3.
                mintTotalPage = mintTotal / mintPageSize;
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage++;
                }

                // With no records the count is 0, which is shown as page 1 of 1.
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                // The clamped page is kept in mintCurPage as well as shown.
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

                // Buttons are hidden rather than collapsed, so the paging bar keeps its layout.
                // First and previous are hidden on page 1, next and last on the final page, and
                // all four when there is only one page.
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
                #endregion

                #region show rows
                // When mintTotal is 0 the grid is unbound, even if the table still holds rows.
                if (mintTotal > 0)
                {
                    int intTotalSmall = 0;
                    decimal decBig, decSmall, decBase;
                    string strInventoryBigUnit = null;

                    decBase = 0;

                    for (intRow = 0; intRow < mDataSetGoods.Tables[0].Rows.Count; intRow++)
                    {
                        #region inventory big unit
                        // A row is filled only when both the system and the goods have double
                        // units on and its text has not been filled yet.
                        if (gVar.SysPara.EnabledDoubleUnits)
                        {
                            if (int.Parse(mDataSetGoods.Tables[0].Rows[intRow]["enabled_double_units"].ToString()) == 1 && int.Parse(mDataSetGoods.Tables[0].Rows[intRow]["already_got_inventory_big_unit"].ToString()) == 0)
                            {
                                strInventoryBigUnit = null;

                                // A rate that rounds to 0 leaves the text null, so no division by
                                // zero happens.
                                decBase = Math.Round(decimal.Parse(mDataSetGoods.Tables[0].Rows[intRow]["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                if (decBase != 0)
                                {
                                    decBig = Math.Round(decimal.Parse(mDataSetGoods.Tables[0].Rows[intRow]["inventory_small_unit"].ToString()), gVar.SysPara.QtyDP);

                                    // decBig holds the small-unit inventory and intTotalSmall the
                                    // whole number of big units. Example: 30 small units at rate
                                    // 12 give (int)(30/12)=2 big units and 30 % 12 = 6 small units
                                    // left, shown as 2, the big unit name, 6 and the small unit
                                    // name. A negative inventory truncates toward zero and keeps
                                    // the sign on both parts.
                                    intTotalSmall = (int)(decBig / decBase);
                                    decSmall = decBig % decBase;

                                    // Without a remainder only the big-unit count and name are
                                    // shown.
                                    if (decSmall != 0)
                                    {
                                        strInventoryBigUnit = intTotalSmall.ToString() + mDataSetGoods.Tables[0].Rows[intRow]["big_unit_name"].ToString() + (Math.Round(decSmall, gVar.SysPara.QtyDP)).ToString() + mDataSetGoods.Tables[0].Rows[intRow]["small_unit_name"].ToString();
                                    }
                                    else
                                    {
                                        strInventoryBigUnit = intTotalSmall.ToString() + mDataSetGoods.Tables[0].Rows[intRow]["big_unit_name"].ToString();
                                    }
                                }

                                mDataSetGoods.Tables[0].Rows[intRow]["inventory_big_unit"] = strInventoryBigUnit;
                                // Marks the row done so later redraws after a delete, an enable
                                // change or a warehouse change keep the text instead of
                                // recomputing it.
                                mDataSetGoods.Tables[0].Rows[intRow]["already_got_inventory_big_unit"] = 1;
                            }
                        }

                        #endregion
                    }
                    // The grid binds to the table's DefaultView, so rows removed or edited in the
                    // table show up in the grid.
                    grd.ItemsSource = mDataSetGoods.Tables[0].DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }
                #endregion

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mySqlDataReader != null)
                {
                    if (!mySqlDataReader.IsClosed)
                    {
                        mySqlDataReader.Close();
                    }

                    mySqlDataReader = null;
                }

                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Walks up the visual tree with VisualTreeHelper.GetParent until it meets an element whose
        /// exact type is T, not a subclass, and returns it, or null when no such ancestor exists.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source;
        }

        /// <summary>
        /// Selected is a routed event, so OriginalSource is the item actually selected. The node's
        /// id_level_issys value is split into the current category id and level, and the parent's
        /// value is kept for editing. After the first load the search button is clicked in code,
        /// which resets to page 1 and recounts with the new category filter.
        /// </summary>
        private void trvCategory_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem selectedItem = e.OriginalSource as TreeViewItem;
                DataRowView selectData = (DataRowView)selectedItem.Header;
                mstrSelectedCategoryName = selectData["category_name"].ToString();
                txtSelectedItem.Text = mstrSelectedCategoryName;

                mstrSelectedIDLevelSysFlag = selectData["id_level_issys"].ToString();
                mstrCurCategoryID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                // int.Parse throws when the second part isn't a number, and the error is shown
                // without a search.
                mintCurLevelID = int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-'));

                TreeViewItem parentTreeViewItem = gFun.GetParentTreeViewItem(selectedItem);
                if (parentTreeViewItem != null)
                {
                    DataRowView parentSelectData = (DataRowView)parentTreeViewItem.Header;
                    mstrParentIDLevelSysFlag = parentSelectData["id_level_issys"].ToString();
                }
                else
                {
                    mstrParentIDLevelSysFlag = null;
                }

                if (!mblnFirstTimeLoad)
                {
                    btnSearchGoods.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The Tag on each edit image carries the goods id of its row.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                // Opens the edit tab for this goods id.
                mainWindow.OpenTab(sender, e, gConst.MSG_ID_GOODS_EDIT, -1, (sender as Image).Tag.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the code first to show it in the confirmation. Goods that DeleteClass.GoodsIsUsed
        /// reports as used are refused before asking. After a successful delete only the matching
        /// local row is removed and the grid redrawn; mintTotal keeps its value until the next
        /// counted load.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                string strCode;
                int intRow;

                strCode = MysqlClass.GetOneFieldValue("select goods_code from goods where goods_id=" + strID);
                if (DeleteClass.GoodsIsUsed(strID))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30057"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("21500") + strCode, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (DeleteClass.DeleteGoods(true, strID))
                    {
                        for (intRow = 0; intRow < mDataSetGoods.Tables[0].Rows.Count; intRow++)
                        {
                            if (mDataSetGoods.Tables[0].Rows[intRow]["goods_id"].ToString().CompareTo(strID) == 0)
                            {
                                mDataSetGoods.Tables[0].Rows.RemoveAt(intRow);
                                break;
                            }
                        }

                        ShowGoodsForPaging(mintCurPage);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The button is disabled during the load so repeated clicks can't overlap; on the last
        /// page the page stays put and nothing reloads. The stored total is reused.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;

                if (mintCurPage >= mintTotalPage)
                {
                    mintCurPage = mintTotalPage;
                }
                else
                {
                    mintCurPage = mintCurPage + 1;

                    RefreshDatagrid(true, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                (sender as Button).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Resets to page 1 because the old page number may not exist at the new size; the total
        /// does not depend on page size, so it is not recounted.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mblnFirstTimeLoad)
            {
                if (mDataSetGoods != null)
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

                    RefreshDatagrid(true, false);
                }
            }
        }

        /// <summary>
        /// The container of the first item may not be generated yet, in which case nothing is
        /// selected. Selecting raises trvCategory_Selected.
        /// </summary>
        private void SelectFirstTreeViewItem()
        {
            try
            {
                TreeViewItem rootItem = trvCategory.ItemContainerGenerator.ContainerFromItem(trvCategory.Items[0]) as TreeViewItem;

                if (rootItem != null)
                {
                    rootItem.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "SelectFirstTreeViewItem()");
            }
        }

        /// <summary>
        /// Loaded can run each time the control re-enters the visual tree. A pending category
        /// refresh takes precedence over a pending goods refresh, because reselecting the first
        /// node already runs a search; a goods refresh alone reloads the current page with a
        /// recount.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    // Selection must happen while mblnFirstTimeLoad is still true, so its handler
                    // records the category without a second search; the flag is cleared only
                    // afterwards.
                    SelectFirstTreeViewItem();
                    mblnFirstTimeLoad = false;
                }
                else
                {
                    if (gVar.NeedRefreshCategory_Goods)
                    {
                        LoadCategory();
                        SelectFirstTreeViewItem();
                    }
                    else
                    {
                        if (gVar.NeedRefreshGoods_Goods)
                        {
                            RefreshDatagrid();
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
        /// Jumps to page 1 and reuses the stored total.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;

                mintCurPage = 1;

                RefreshDatagrid(true, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }

        /// <summary>
        /// mintTotalPage comes from the last redraw, so the jump relies on the stored total.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;

                mintCurPage = mintTotalPage;
                RefreshDatagrid(true, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Numbers rows across pages: on page 3 with 10 rows per page, the first row gets
            // header 21.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// Opens the add-goods tab through the OpenTab helper below.
        /// </summary>
        private void btnAddNewGoods_Click(object sender, RoutedEventArgs e)
        {
            OpenTab(sender, e, gConst.MSG_ID_GOODS_ADD);
        }

        /// <summary>
        /// Enter starts a search through the search button's click, so the page resets to 1.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearchGoods.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Blocked for an expired online trial. The goods flag is cleared before the dialog, so a
        /// reload afterwards happens only if the import sets it; a category change reloads the tree
        /// first, then the goods are reloaded and recounted.
        /// </summary>
        private void btnImportGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (gVar.gblnIsUsingOnlineTrial && gVar.gblnHasExpired)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30058"));
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;

                GoodsImportWindow oWin = new GoodsImportWindow();
                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ShowDialog();

                if (gVar.NeedRefreshCategory_Goods)
                {
                    LoadCategory();
                }

                if (gVar.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports every goods matching the last loaded filters, not just the current page, through
        /// NPOIClass.ExportGoods, which reports progress through ShowProgressBar. Filter text typed
        /// but not yet searched is not applied, since the clause comes from mstrWhere.
        /// </summary>
        private void btnExportGoods_Click(object sender, RoutedEventArgs e)
        {
            DataSet oDataSet = new DataSet();
            try
            {
                // The check uses the count from the last counted load.
                if (mintTotal <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                // The button is disabled and the bar shown at 0 before the query; the finally
                // block re-enables the button and resets the cursor whether or not the export
                // succeeds.
                btnExportGoods.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                // The columns NPOIClass.ExportGoods reads, for the goods the list's filters match.
                string strSQL = "select goods_code,barcode,goods_category.category_name,brand.brand_name,goods_name,model,spec," +
                    "tblsmall_unit.unit_name as small_unit_name,tblbig_unit.unit_name as big_unit_name,unit_conversion_rate as conversion_rate," +
                    "currency.currency_code as currency_code_purchase,ex_rate_purchase,enabled_double_units,enabled_batch_no,enabled_inventory_alert,track_inventory," +
                    "round(purchase_price,@price_dp) as purchase_price_new,round(purchase_price_big_unit,@price_dp) as purchase_price_lu," +
                    "round(retail_price,@price_dp) as retail_price_new,round(retail_price_big_unit,@price_dp) as retail_price_lu," +
                    "round(wholesale_price,@price_dp) as wholesale_price_new,round(wholesale_price_big_unit,@price_dp) as wholesale_price_lu," +
                    "round(limit_price,@price_dp) as limit_price_new,round(limit_price_big_unit,@price_dp) as limit_price_lu,round(min_stock,@qty_dp) as min_stock_new,";
                // For i from 1 to 5 this adds custom_price i, its big-unit custom_price i_lu and
                // goods_udf i, for example udf_price2 as custom_price2.
                for (int i = 1; i <= 5; i++)
                {
                    strSQL += "round(udf_price" + i + ",@price_dp) as custom_price" + i + ",round(udf_price" + i + "_big_unit,@price_dp) as custom_price" + i + "_lu,goods.udf" + i + " as goods_udf" + i + ",";
                }
                // initial_combination packs each goods_initial row as
                // warehouse_id,initial_qty,initial_unit_cost and joins rows with '|'. The joins
                // include brand and goods_category because the keyword part of mstrWhere refers to
                // them.
                strSQL += "goods.remark,goods_detail.detail as item_detail," +
                    "(select group_concat(concat_ws(',',warehouse_id,initial_qty,initial_unit_cost) separator '|') from goods_initial where goods_initial.goods_id=goods.goods_id) as initial_combination" +
                    " from goods left join goods_category on goods.category_id=goods_category.category_id left join brand on goods.brand_id=brand.brand_id" +
                    " left join unit as tblsmall_unit on goods.small_unit_id=tblsmall_unit.unit_id left join unit as tblbig_unit on goods.big_unit_id=tblbig_unit.unit_id" +
                    " left join currency on currency.row_id=goods.currency_id_purchase left join goods_detail on goods_detail.goods_id=goods.goods_id" +
                    mstrWhere + " order by goods.goods_code asc ";
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                // Only the decimal places are passed as parameters; the WHERE clause is reused as
                // text.
                cmd.Parameters.AddWithValue("@price_dp", gVar.SysPara.PriceDP);
                cmd.Parameters.AddWithValue("@qty_dp", gVar.SysPara.QtyDP);
                new MySqlDataAdapter(cmd).Fill(oDataSet, "goods");

                // The bar is collapsed only when the export reports success; otherwise it stays
                // visible with its last value.
                if (NPOIClass.ExportGoods(this, oDataSet))
                {
                    progressBar.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExportGoods.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The flag is cleared before the dialog so only a change made in it reloads the tree.
        /// </summary>
        private void btnGoodsCategorySettings_Click(object sender, RoutedEventArgs e)
        {
            gVar.NeedRefreshCategory_Goods = false;

            CategoryWindow oWin = new CategoryWindow();
            oWin.Owner = (MainWindow)Window.GetWindow(this);
            oWin.ReceiveData(0);
            oWin.ShowDialog();

            if (gVar.NeedRefreshCategory_Goods)
            {
                LoadCategory();
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                // Opens the view-only tab for this goods id.
                mainWindow.OpenTab(sender, e, gConst.MSG_ID_GOODS_VIEW, -1, (sender as Image).Tag.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Empty tags are ignored. The goods flag is cleared before the dialog, and the page is
        /// reloaded without a recount only when the dialog sets it.
        /// </summary>
        private void imgInitialData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;

                GoodsInitialWindow oWin = new GoodsInitialWindow();

                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ReceiveData(strID);
                oWin.ShowDialog();

                if (gVar.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid(true, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The image's Tag is passed to ShowBigPic unchanged; this handler has no error catch, so
        /// failures propagate to the caller.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image oImg = (Image)sender;
            ShowBigPic oWin = new ShowBigPic();
            oWin.Owner = (MainWindow)Window.GetWindow(this);
            oWin.PassParameters(oImg.Tag.ToString());
            oWin.ShowDialog();
        }

        /// <summary>
        /// The alert dialog receives the goods id from the Tag; the list is not reloaded
        /// afterwards.
        /// </summary>
        private void imgInventoryAlert_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                InventoryAlertEditWindow oWin = new InventoryAlertEditWindow();
                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ReceiveData((sender as Image).Tag.ToString());
                oWin.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as the initial-data image: ignore an empty id, clear the flag, show the
        /// dialog and reload without recount if it set the flag.
        /// </summary>
        private void imgViewGoodsLocation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                string strID = (sender as Image).Tag.ToString();

                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;

                GoodsLocationWindow oWin = new GoodsLocationWindow();

                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ReceiveData(strID);
                oWin.ShowDialog();

                if (gVar.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid(true, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The result depends only on whether the current user is an admin or holds the goods edit
        /// right.
        /// </summary>
        private bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            bool blnReturn = false;

            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    blnReturn = true;
                }
                else
                {
                    blnReturn = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnReturn;
        }

        /// <summary>
        /// Uses the id from the last selection change; users with edit rights get the edit tab,
        /// others the view tab.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrGoodsID == null)
                {
                    return;
                }

                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                if (HasRightModify(mstrGoodsID, false))
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_GOODS_EDIT, gConst.OP_TYPE_EDIT, mstrGoodsID);
                }
                else
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_GOODS_VIEW, gConst.OP_TYPE_VIEW, mstrGoodsID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes the shared tooltip that copying a cell opens.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Redraws the current page from mDataSetGoods without a query; rows keep their big-unit
        /// text because their flags are already set.
        /// </summary>
        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            ShowGoodsForPaging(mintCurPage);
        }

        /// <summary>
        /// Same as the location image, but the goods id comes from the Button's Tag.
        /// </summary>
        private void btnGoodsLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strID = (sender as Button).Tag.ToString();

                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                gVar.NeedRefreshGoods_Goods = false;

                GoodsLocationWindow oWin = new GoodsLocationWindow();

                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ReceiveData(strID);
                oWin.ShowDialog();

                if (gVar.NeedRefreshGoods_Goods)
                {
                    RefreshDatagrid(true, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enables the goods whose id is in the image's Tag by passing 1 to EnableGoods.
        /// </summary>
        private void imgEnabled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                EnableGoods(strID, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disables the goods whose id is in the image's Tag by passing 0 to EnableGoods.
        /// </summary>
        private void imgDisabled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                EnableGoods(strID, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes is_valid for one goods and mirrors the change locally instead of reloading. Any
        /// non-negative ExecuteSQL result counts as success, including zero affected rows. The
        /// first row with the matching id is updated or removed, the page is redrawn, and the loop
        /// stops.
        /// </summary>
        private void EnableGoods(string strGoodsID, int intIsEnable)
        {
            int intRow;

            try
            {
                if (MysqlClass.ExecuteSQL("update goods set is_valid=" + intIsEnable.ToString() +
                    " where goods_id=" + strGoodsID) >= 0)
                {
                    for (intRow = 0; intRow < mDataSetGoods.Tables[0].Rows.Count; intRow++)
                    {
                        if (mDataSetGoods.Tables[0].Rows[intRow]["goods_id"].ToString().Equals(strGoodsID))
                        {
                            // Under the all filter the row keeps its place and gets the same
                            // status text keys and colours the query produces: 10059 with Black
                            // for enabled, 10060 with Red for disabled.
                            if (cboStatus.SelectedIndex == gConst.GOODS_STATUS_ALL_INDEX)
                            {
                                mDataSetGoods.Tables[0].Rows[intRow]["is_valid"] = intIsEnable.ToString();

                                string strGoodsStatus;
                                string strStatusColor;

                                if (intIsEnable == 1)
                                {
                                    strGoodsStatus = gFun.ReadTextFromLanguage("10059");
                                    strStatusColor = "Black";
                                }
                                else
                                {
                                    strGoodsStatus = gFun.ReadTextFromLanguage("10060");
                                    strStatusColor = "Red";
                                }

                                mDataSetGoods.Tables[0].Rows[intRow]["goods_status_note"] = strGoodsStatus;
                                mDataSetGoods.Tables[0].Rows[intRow]["status_color"] = strStatusColor;
                            }
                            else if (cboStatus.SelectedIndex == gConst.GOODS_STATUS_NORMAL_INDEX)
                            {
                                // Under the normal filter a disabled row no longer matches, so it
                                // is removed.
                                if (intIsEnable == 0)
                                {
                                    mDataSetGoods.Tables[0].Rows.RemoveAt(intRow);
                                }
                            }
                            else
                            {
                                // Every other index is handled like the disabled filter, where an
                                // enabled row is removed.
                                if (intIsEnable == 1)
                                {
                                    mDataSetGoods.Tables[0].Rows.RemoveAt(intRow);
                                }
                            }

                            ShowGoodsForPaging(mintCurPage);
                            break;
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
        /// A status change reloads from page 1 with a fresh count, because the number of matching
        /// rows changes.
        /// </summary>
        private void cboStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during setup, when the constructor sets the default index.
            if (!mblnFirstTimeLoad)
            {
                mintCurPage = 1;
                RefreshDatagrid(true, true);
            }
        }

        private void imgAddCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgDeleteCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void imgEditCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// With no selection, selecting the first node fills mstrSelectedIDLevelSysFlag through
        /// trvCategory_Selected before the parsing below. The selected node becomes the parent of
        /// the new category.
        /// </summary>
        private void mnuitemAddCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    SelectFirstTreeViewItem();
                }

                string parentID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevelID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');

                // A level-1 node whose third part is 1 cannot receive children, nor can a node at
                // MAX_CATEGORY_LEVEL or deeper.
                if (int.Parse(gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-')) == 1 && int.Parse(strLevelID) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30059"));
                    return;
                }

                if (int.Parse(strLevelID) >= gConst.MAX_CATEGORY_LEVEL)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30047"));
                    return;
                }

                CategoryEditWindow oWin = new CategoryEditWindow();
                oWin.PassParameters(gConst.OP_TYPE_ADD, parentID, mstrSelectedCategoryName, strLevelID, null, null);
                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ShowDialog();

                // After a change the tree is rebuilt and the parent reselected, which also reruns
                // the goods search.
                if (gVar.NeedRefreshCategory_Goods)
                {
                    LoadCategory();
                    SelectTreeViewByID(parentID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Root nodes at level 0 and nodes whose third part is 1 are refused. The dialog gets the
        /// parent's id and level plus the node's id and name; after a change the tree is reloaded
        /// and the edited node reselected.
        /// </summary>
        private void mnuitemEditCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    return;
                }

                string strID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevelID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strSysFlag = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-');

                if (int.Parse(strLevelID) == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30036"));
                    return;
                }

                if (int.Parse(strSysFlag) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30045"));
                    return;
                }

                string strParentID = gFun.SeparateStr(mstrParentIDLevelSysFlag, 0, '-');
                string strParentLevelID = gFun.SeparateStr(mstrParentIDLevelSysFlag, 1, '-');

                CategoryEditWindow oWin = new CategoryEditWindow();
                oWin.PassParameters(gConst.OP_TYPE_EDIT, strParentID, null, strParentLevelID, strID, mstrSelectedCategoryName);
                oWin.Owner = (MainWindow)Window.GetWindow(this);
                oWin.ShowDialog();

                if (gVar.NeedRefreshCategory_Goods)
                {
                    LoadCategory();
                    SelectTreeViewByID(strID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reuses the menu item's handler by raising its Click event.
        /// </summary>
        private void btnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            mnuitemAddCategory.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.MenuItem.ClickEvent));
        }

        /// <summary>
        /// Refuses root nodes and nodes whose third part is 1. The connection is closed before the
        /// checks and again in the finally block.
        /// </summary>
        private void mnuitemDeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mstrSelectedIDLevelSysFlag == null)
                {
                    return;
                }

                string strID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 0, '-');
                string strLevelID = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 1, '-');
                string strSysFlag = gFun.SeparateStr(mstrSelectedIDLevelSysFlag, 2, '-');

                int intLevelID = int.Parse(strLevelID);
                if (intLevelID == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30037"));
                    return;
                }

                if (int.Parse(strSysFlag) == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30046"));
                    return;
                }

                MysqlClass.CloseCnn();

                // The id list from GoodsClass.GetAllCategoryID is used both to test for goods with
                // a single-row query and, after confirmation, to delete every category in it, so a
                // category in use anywhere in the list blocks the whole delete.
                string strAllCategoryID = GoodsClass.GetAllCategoryID(strID, intLevelID);

                if (MysqlClass.ExistedData("select * from goods where category_id in " + strAllCategoryID + " limit 0,1"))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30060"));
                    return;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + mstrSelectedCategoryName, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Only when rows were deleted is the tree reloaded and its first node
                    // selected.
                    if (MysqlClass.ExecuteSQL("delete from  goods_category where category_id in " + strAllCategoryID) > 0)
                    {
                        gVar.NeedRefreshCategory_Goods = false;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                        LoadCategory();
                        SelectFirstTreeViewItem();
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Marks the event handled and closes any open tooltip first. Cells at display positions 0,
        /// 1, 3 and GRID_INDEX_UDF1 are never copied. For other cells the content is cast to
        /// TextBlock, so a column with other content throws and the error is shown; empty text
        /// isn't copied.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;

                gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo objCell = grd.CurrentCell;
                if (objCell.Column != null)
                {
                    objCell.Column.GetCellContent(objCell.Item);

                    if (objCell.Column.DisplayIndex > 1 && objCell.Column.DisplayIndex != GRID_INDEX_UDF1 &&
                        objCell.Column.DisplayIndex != 3)
                    {
                        if (objCell.Column.GetCellContent(objCell.Item) == null)
                        {
                            return;
                        }

                        string strVal = ((TextBlock)objCell.Column.GetCellContent(objCell.Item)).Text;
                        if (strVal.Length > 0)
                        {
                            sysFun.CopyAndShowTooltip(strVal);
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
        /// Keeps mstrGoodsID in step with the selected row for the double-click handler; it is null
        /// when nothing is selected.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView item = (DataRowView)grd.SelectedItem;
                    mstrGoodsID = item.Row["goods_id"].ToString();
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

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void cboStatus_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// On page 1 nothing reloads, and a page below 1 is reset to 1 without reloading; otherwise
        /// the previous page loads with the stored total.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as Button).IsEnabled = false;

                if (mintCurPage > 1)
                {
                    //Previous
                    mintCurPage = mintCurPage - 1;
                    RefreshDatagrid(true, false);
                }
                else if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as Button).IsEnabled = true;
            }
        }

        /// <summary>
        /// Passes the message id to the hosting MainWindow; the cast fails if the control is hosted
        /// in any other window type.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, intMsgID);
        }

    }
}
