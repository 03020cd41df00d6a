/*
 * Shows a filterable, paged list of purchase orders and starts view, edit, receive-goods and
 * delete actions on them. LoadDataFromDB builds one SQL query from the filter controls and fills
 * the static mDataSetOrders with every matching order. ShowDataOfCurPage then copies one page of
 * those rows into a fresh table, writes per-row permission flags into it and binds it to grd. The
 * page number, page count and page size are static fields, so every instance of the control shares
 * them. Filter controls run a search by raising the search button's Click, but only after the
 * constructor has cleared mblnFirstTimeLoad.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Data;

namespace seltalor.Purchase
{
    public partial class POQuery : UserControl
    {
        /// <summary>
        /// Zero-based column position in grd that the copy-cell menu skips, compared against the
        /// column's DisplayIndex.
        /// </summary>
        private static int INDEX_STATUS=6;
        /// <summary>
        /// Column positions of the amount and deposit columns, which Permission hides from users
        /// who may not view costs.
        /// </summary>
        private static int INDEX_AMOUNT = 10;

        private static int INDEX_DEPOSITE = 11;
        /// <summary>
        /// Holds every row of the last query, not just the current page, in its first table;
        /// static, so all instances of this control share it.
        /// </summary>
        private static DataSet mDataSetOrders = null;

        /// <summary>
        /// Current page, stored back by ShowDataOfCurPage after clamping; static, so a new instance
        /// starts from the page the previous one left.
        /// </summary>
        private static int mintCurPage=1;
        /// <summary>
        /// Page count computed by ShowDataOfCurPage; zero before the first page is shown and
        /// whenever the query returns no rows.
        /// </summary>
        private static int mintTotalPage=0;
        /// <summary>
        /// Overwritten from the rows-per-page box each time a page is shown; grd_LoadingRow uses it
        /// to number rows across pages.
        /// </summary>
        private static int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Id of the selected grid row, set by grd_SelectionChanged and read by the double-click
        /// handler; null when nothing is selected.
        /// </summary>
        private string mstrPOID = null; 

        /// <summary>
        /// True while the constructor runs, so SelectionChanged events raised by filling combo
        /// boxes and setting default dates do not start a search.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
       
        /// <summary>
        /// Builds the control, sets the default filters, runs the first query and applies the
        /// user's rights; any exception is shown in a message box rather than thrown.
        /// </summary>
        public POQuery()
        {
            try
            {
                InitializeComponent();

                // Starts the load from a closed connection; RefreshGrid(false) below does not
                // close around its own query, and the finally block closes it once at the end.
                MyClass.MysqlClass.CloseCnn();
                mblnFirstTimeLoad = true;

                // The first load happens right here, so the flag is cleared and uc_Loaded does not
                // reload unless something sets it again later.
                gVar.NeedRefreshPOQuery = false;
                InitCtrls();

                // Passing false keeps LoadDataFromDB from closing the connection before and after
                // its query, leaving that to this constructor.
                RefreshGrid(false);
                // Permission indexes grd.Columns by position, so the grid must already hold at
                // least twelve columns (index 11 is the deposit column).
                this.Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared even when loading fails, so later filter changes still trigger searches.
                mblnFirstTimeLoad = false;
                MyClass.MysqlClass.CloseCnn();
            }
        }
        /// <summary>
        /// Shows the add button only to users with the PO add right or admins. Cost-related
        /// elements (the total box, its title and the amount and deposit columns) are shown only to
        /// users with ViewCost or admins. Hidden elements are collapsed, so they take no layout
        /// space.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.PoAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNewOrder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnAddNewOrder.Visibility = System.Windows.Visibility.Collapsed;
            }


            if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
            {
                txtTotalAmount.Visibility = System.Windows.Visibility.Visible;
                txtTotalAmountTitle.Visibility = System.Windows.Visibility.Visible;
                grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Visible;
                grd.Columns[INDEX_DEPOSITE].Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtTotalAmount.Visibility = System.Windows.Visibility.Collapsed;
                txtTotalAmountTitle.Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_DEPOSITE].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void InitCtrls()
        {
            try
            {
                GoodsClass.cboLoadGoodsCategory(cboGoodsCategory, 1, true);
                UserClass.cboLoadEmployers(cboBuyer,true);

                // Start date is the first day of the month that is DefaultShowRecentMonthsForQuery
                // months away; e.g. with -2 on 15 March, AddMonths gives 15 January and AddDays(1
                // - 15) moves back 14 days to 1 January. The time of day from DateTime.Now is
                // kept.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(gVar.gSysParas.DefaultShowRecentMonthsForQuery).AddDays(1 - DateTime.Now.Day);
                dateVoucherTo.SelectedDate = DateTime.Now;

                // The status list comes from the global gVar.glstPOStatus; its selected value
                // feeds the status filter in LoadDataFromDB.
                cboOrderStatus.ItemsSource = gVar.glstPOStatus;

                sysFun.cboLoadPaging(cboRowsOfEachPage, 0);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads all matching rows, then redisplays the page held in mintCurPage, which
        /// ShowDataOfCurPage clamps to the new page count; e.g. being on page 5 when only 3 pages
        /// remain shows page 3. With the default true, the connection is closed before and after
        /// the query.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                LoadDataFromDB(blnNeedCloseCnn);
                ShowDataOfCurPage(mintCurPage);

                // Clearing the flag stops uc_Loaded from reloading again; LoadDataFromDB reports
                // its own errors, so this line runs even after a failed load.
                gVar.NeedRefreshPOQuery = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds mDataSetOrders from a single SQL string made of a fixed select, the filters
        /// taken from the controls and a fixed order. Every condition is appended with " and ",
        /// after the owner condition. Errors are shown in a message box, not thrown.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn)
        {
            string strSql;
            string strFilter = "";

            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                if (mDataSetOrders != null)
                {
                    mDataSetOrders = null;
                }

                // A new DataSet on every call, so the Fill below never adds rows to an earlier
                // search's table.
                mDataSetOrders = new DataSet();

                // Returns display-ready columns: dates as yyyy-mm-dd, quantities and amounts
                // formatted to the configured decimal places, a colour and localized status name
                // chosen by status_id, and placeholder columns (is_related_so_note, has_right_*)
                // that ShowDataOfCurPage fills per row. The joins to po_detail, goods and brand
                // give the keyword and category filters item fields to match. They repeat an order
                // once per detail line; the selected columns come only from po and the supplier
                // and user joins, and distinct folds those repeats. Not-received quantity shows 0
                // when more was received than ordered, e.g. 10 ordered and 12 received gives 0,
                // not -2. FINISHED rows get green, NORMAL blue and any other status red, and only
                // FINISHED rows get is_visible_of_ship_btn 0.
                strSql = "select distinct po.*, '' as is_related_so_note, " +
                    "DATE_FORMAT(voucher_date,'%Y-%m-%d') as voucher_date_new, " +
                    "DATE_FORMAT(ship_date,'%Y-%m-%d') as ship_date_new, " +
                    "FORMAT(total_qty," + gVar.gSysParas.QtyDecimalPlaces.ToString() + ") as total_qty_new, " +
                    " FORMAT(total_rec_qty," + gVar.gSysParas.QtyDecimalPlaces.ToString() + ") as total_rec_qty_new, " +
                    " if ((total_qty-total_rec_qty)>=0,FORMAT(total_qty-total_rec_qty," + gVar.gSysParas.QtyDecimalPlaces.ToString() + "),0)  as not_rec_qty_new, " +
                    " FORMAT(total_amount_after_discount," + gVar.gSysParas.AmountDecimalPlaces.ToString() + ") as total_amount_after_discount_new, " +
                    " FORMAT(deposit," + gVar.gSysParas.AmountDecimalPlaces.ToString() + ") as deposit_new, " +
                    "customer_supplier.cs_name as supplier_name,customer_supplier.cs_code, " +
                    "buyer_table.fullname as buyer_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name, " +
                    "(CASE po.status_id  when " + POStatus.FINISHED.ToString() + " then 'Green' " +
                    " when " + POStatus.NORMAL.ToString() + " then 'Blue' " +
                    " else 'Red' end) as StatusColor, " +
                    "(CASE po.status_id  when " + POStatus.FINISHED.ToString() + " then 0 " +
                    " else 1 end) as is_visible_of_ship_btn, " +

                    "(CASE po.status_id  when " + POStatus.FINISHED.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10576"))  + 
                    " when " + POStatus.NORMAL.ToString() + " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10574")) + 
                    " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10573")) + " end) as status_name, " +
                    
                    " 0 as has_right_rec_goods,0 as has_right_edit,0 as has_right_delete "+
                    " from po " +
                    " left join po_status on po_status.status_id=po.status_id " +
                    " left join customer_supplier on customer_supplier.row_id=po.supplier_id " +
                    " left join po_detail on po_detail.poid =po.poid " + 
                    " left join goods on goods.goods_id=po_detail.goods_id " +
                    " left join brand on brand.brand_id=goods.brand_id " +
                    " left join user as buyer_table on buyer_table.user_id=po.buyer_id " +
                    " left join user as prepare_person on prepare_person.user_id=po.created_by " +
                    " left join user as modify_person on modify_person.user_id=po.modified_by " +
                   " where po.owner_id=" + gVar.gstrOwnerID;

                // The keyword is trimmed and lowercased, then matched with gFun.SqlLike against
                // goods, brand, voucher, description and supplier fields. An order matches if its
                // header or any of its lines matches. An empty or whitespace-only keyword adds no
                // condition.
                strFilter = "";
                if (txtKeywords.Text.Trim().ToLower().Length > 0)
                {
                    strFilter = " and (lower(goods.goods_name) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(brand.brand_name) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(goods.goods_code) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(goods.barcode) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(goods.model) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(goods.spec) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(goods.remark) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(po.voucher_no) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(po.description) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " or lower(customer_supplier.cs_name) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                          " or lower(customer_supplier.cs_code) like " + gFun.SqlLike(txtKeywords.Text.Trim().ToLower()) +
                        " )";
                }

                if (cboGoodsCategory.SelectedValue != null)
                {
                    // The selected category is expanded into an id list by
                    // GoodsClass.GetAllCategoryID; an empty result adds no condition.
                    string strSubCategoryIDs = GoodsClass.GetAllCategoryID(cboGoodsCategory.SelectedValue.ToString(), 1);
                    if (strSubCategoryIDs.Length > 0)
                    {
                        strFilter += " and goods.category_id in " + strSubCategoryIDs;
                    }
                }

                if (cboBuyer.SelectedValue != null)
                {
                    string strBuyer = cboBuyer.SelectedValue.ToString();
                    strFilter += " and po.buyer_id=" + strBuyer;
                }

                
                if (cboOrderStatus.SelectedValue != null)
                {
                    string strOrderStatus = cboOrderStatus.SelectedValue.ToString();
                    // Status value 2 is treated as a group matching both NOT_STARTED and NORMAL;
                    // any other selected value must match status_id exactly.
                    if (int.Parse(strOrderStatus) == 2)
                    {
                        strFilter += " and (po.status_id=" + POStatus.NOT_STARTED.ToString() + " or po.status_id=" + POStatus.NORMAL.ToString() + ")";
                    }
                    else
                    {
                        strFilter += " and po.status_id=" + strOrderStatus;
                    }
                }

                // Each date bound is inclusive and added only when set. The voucher bounds come
                // preset from InitCtrls, while the ship-date pickers start empty.
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strFilter += " and po.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strFilter += " and po.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (dateShipFrom.SelectedDate.HasValue)
                {
                    strFilter += " and po.ship_date>=" + gFun.SngQuote(gFun.FormatDate(dateShipFrom.SelectedDate.Value));
                }
                if (dateShipTo.SelectedDate.HasValue)
                {
                    strFilter += " and po.ship_date<=" + gFun.SngQuote(gFun.FormatDate(dateShipTo.SelectedDate.Value));
                }

                if (strFilter.Length > 0)
                {
                    strSql += strFilter;
                }

                // Newest voucher date first, with poid descending breaking ties, so the same data
                // always splits into the same pages.
                strSql += " order by po.voucher_date desc,po.poid desc ";
                MySqlDataAdapter MyCommand = new MySqlDataAdapter(new MySqlCommand(strSql, MysqlClass.Connection));
                // Fill creates the "query" table as Tables[0] of the fresh DataSet, which is the
                // table ShowDataOfCurPage reads.
                MyCommand.Fill(mDataSetOrders, "query");

                // The total covers every matching order, not just the current page.
                ShowTotalAmount();
                
            }
            catch (Exception ex)
            {
                // An error thrown before Fill leaves mDataSetOrders with no table;
                // cboRowsOfEachPage_SelectionChanged checks for that case.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }
        }

        /// <summary>
        /// Sums total_amount_after_discount_new over every loaded row into txtTotalAmount, but only
        /// for users who may see costs. For other users nothing is written, matching the collapsed
        /// box from Permission.
        /// </summary>
        private void ShowTotalAmount()
        {
            if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
            {
                sysFun.SummaryAmount(mDataSetOrders, "total_amount_after_discount_new", txtTotalAmount, true);
            }
        }

        /// <summary>
        /// Resets the keyword, buyer, status and date filters, but not the category or
        /// rows-per-page boxes, and does not search directly. Setting buyer or status to null can
        /// raise their SelectionChanged handlers, and each of those runs a search. The shown date
        /// handlers search only when both dates of a pair are set, so clearing dates starts none.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
                txtKeywords.Text = "";
                cboBuyer.SelectedItem = null;
                cboOrderStatus.SelectedItem = null;

                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;

                dateShipFrom.SelectedDate = null;
                dateShipTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers number rows across pages; with 20 rows per page, the third row (index 2)
            // on page 2 shows 2 + 1 + (2 - 1) * 20 = 23.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked image's Tag carries the order id passed to OpenTab, which opens the
                // order in view mode.
                string strID = (sender as Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PO, gConst.OP_TYPE_VIEW, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same as the view image but opens edit mode; the visibility of this image is
                // expected to follow the has_right_edit column written per row.
                string strID = (sender as Image).Tag.ToString();
                 ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PO, gConst.OP_TYPE_EDIT, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the order's detail lines into GoodsChoseClass items carrying units and absolute
        /// quantities; imgDelete passes them to DeletePO for orders that came from a sales order.
        /// Errors are shown, not thrown, and whatever lines were read before the error are still
        /// returned.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> LoadPODetailForSO(string strPOID,bool blnNeedCloseCnn = true)
        {
            MySqlDataReader rsTemp = null;
            ObservableCollection<GoodsChoseClass> stlstGoods = new ObservableCollection<GoodsChoseClass>();

            string strQTY;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                // The inner join keeps only goods that have lines in this order and that belong to
                // the current owner; ordering by row_id keeps the lines in entry order.
                rsTemp = new MySqlCommand("select po_detail.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, " +
                 "goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, " +
                 "unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name," +
                 "goods.enabled_double_units,goods.unit_conversion_rate,  po_detail.warehouse_id,  abs(qty) as abs_qty " +
                 " from  goods " +
                 " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                 " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                 " left join brand on brand.brand_id=goods.brand_id " +
                 " inner join po_detail on po_detail.goods_id=goods.goods_id " +
                 " where po_detail.poid=" + strPOID + " and goods.owner_id = " + gVar.gstrOwnerID + " order by po_detail.row_id", MysqlClass.Connection).ExecuteReader();

                while (rsTemp.Read())
                {
                    GoodsChoseClass stuGoods = new GoodsChoseClass();

                     
                     stuGoods.RowIDOfSODetail =rsTemp["row_id_of_so_detail"].ToString();
                     stuGoods.DetailID = rsTemp["row_id"].ToString();
                     stuGoods.GoodsID = rsTemp["goods_id"].ToString();

                         stuGoods.SmallUnitID = rsTemp["small_unit_id"].ToString();
                         stuGoods.SmallUnitName = rsTemp["small_unit_name"].ToString();

                         // Single-unit goods get no big unit and a rate of exactly 1. For
                         // double-unit goods the stored rate is rounded to
                         // ConversationRateDecimalPlaces.
                         if (int.Parse(rsTemp["enabled_double_units"].ToString()) == 0)//单位不转换
                         {
                             stuGoods.EnabledDoubleUnits = false;
                             stuGoods.BigUnitID = null;
                             stuGoods.BigUnitName = null;
                             stuGoods.UnitConversionRate = 1;
                         }
                         else//单位转换
                         {
                             stuGoods.EnabledDoubleUnits = true;
                             stuGoods.BigUnitID = rsTemp["big_unit_id"].ToString();
                             stuGoods.BigUnitName = rsTemp["big_unit_name"].ToString();
                             stuGoods.UnitConversionRate = Math.Round(decimal.Parse(rsTemp["unit_conversion_rate"].ToString()), gVar.gSysParas.ConversationRateDecimalPlaces);
                         }

                         stuGoods.UnitID = rsTemp["unit_id"].ToString();

                         // A line whose unit_id equals the small unit id counts as small-unit. Any
                         // other id takes the big unit name, which is null for single-unit goods.
                         if (stuGoods.UnitID.Equals(stuGoods.SmallUnitID))
                         {
                             stuGoods.UnitName = stuGoods.SmallUnitName;
                             stuGoods.UnsingSmallUnit = true;
                         }
                         else
                         {
                             stuGoods.UnitName = stuGoods.BigUnitName;
                             stuGoods.UnsingSmallUnit = false;
                         }

                         // abs_qty is already absolute in SQL. With two decimal places, 5.125
                         // becomes "5.12", because Math.Round on decimal rounds halves to even.
                         strQTY = Math.Round(decimal.Parse(rsTemp["abs_qty"].ToString()), gVar.gSysParas.QtyDecimalPlaces).ToString(); 
                         
                         stuGoods.QTY = strQTY;

                         stlstGoods.Add(stuGoods);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed before the connection, since the connection is closed next
                // when blnNeedCloseCnn is true.
                if (rsTemp != null)
                {
                    if (!rsTemp.IsClosed)
                    {
                        rsTemp.Close();
                    }
                    rsTemp = null;
                }

                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }

            return stlstGoods;
        }

        /// <summary>
        /// Deletes a purchase order after checking its status and asking the user to confirm.
        /// Orders flagged is_from_so first load their detail lines for DeletePO. On success the
        /// grid is reloaded and the purchase-advice view is flagged for refresh.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strID = null;
            string strVoucherNo = null;
            int intSONO = 0;
             
            MySqlDataReader RSGrid = null;

            try
            {
                MysqlClass.CloseCnn();


                // Any status other than NOT_STARTED blocks deletion, NORMAL included. If
                // GetOrderStatus fails it returns null, int.Parse throws, and the catch reports
                // it.
                strID = (sender as Image).Tag.ToString();

                //凡是已完成收货的采购订单都不能删除！
                if (int.Parse(GetOrderStatus(strID)) != POStatus.NOT_STARTED)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30230"));
                    return;//不能删除
                }

                // Reads the voucher number for the confirmation text and the is_from_so flag. If
                // no row comes back, the number stays null and intSONO stays 0. The reader is
                // closed right away so the connection is free for the queries that follow.
                RSGrid = new MySqlCommand("select voucher_no,is_from_so from po where poid=" + strID, MysqlClass.Connection).ExecuteReader();

                if (RSGrid.Read())
                {
                    strVoucherNo = RSGrid["voucher_no"].ToString();
                    intSONO = int.Parse(RSGrid["is_from_so"].ToString());
                }
                if (RSGrid != null)
                {
                    if (!RSGrid.IsClosed)
                    {
                        RSGrid.Close();
                    }
                    RSGrid = null;
                }

                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo,
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    ObservableCollection<GoodsChoseClass> stlstGoods = null;
                    // Detail lines are loaded only for orders with a nonzero is_from_so; otherwise
                    // DeletePO receives null.
                    if (intSONO != 0)
                    {
                        stlstGoods = LoadPODetailForSO(strID);
                    }
                    
                    if (DeleteClass.DeletePO(strID, intSONO, stlstGoods))
                    {
                        // RefreshGrid reloads with the connection closed around the query, and the
                        // page is clamped if the deletion removed the last page.
                        RefreshGrid();
                        ShowTotalAmount();

                        if (intSONO != 0)
                        {
                            // Only deletions of sales-order-linked orders mark the purchase advice
                            // view as needing a refresh.
                            gVar.NeedRefreshPurchaseAdvise = true;
                        }

                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader again in case an exception was thrown between opening it and
                // the normal close above.
                if (RSGrid != null)
                {
                    if (!RSGrid.IsClosed)
                    {
                        RSGrid.Close();
                    }
                    RSGrid = null;
                }

                MysqlClass.CloseCnn();
            }
        }
        

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Goes to page 1; ShowDataOfCurPage lowers this to 0 when there are no rows.
            mintCurPage = 1;
            ShowDataOfCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // When there are zero pages this sets the page to 0. ShowDataOfCurPage then clamps it
            // and stores the clamped page back in the field.
            mintCurPage = mintTotalPage;
            ShowDataOfCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // From page 1 nothing happens. A stored value below 1 is reset to 1 without redrawing
            // the grid.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage -1;
                ShowDataOfCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the field is pinned to mintTotalPage and nothing is
            // redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }

            mintCurPage = mintCurPage + 1;

            ShowDataOfCurPage(mintCurPage);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A search keeps the current page number, which ShowDataOfCurPage then clamps to the
            // new result's page count.
            RefreshGrid();
        }

        /// <summary>
        /// Returns the order's status_id as text, or null after showing the error. Every caller
        /// shown parses the result with int.Parse, so a null ends in that caller's catch block.
        /// </summary>
        private string GetOrderStatus(string strOrderID)
        {
            string strOrderStatus = null;
            try
            {
                strOrderStatus = MysqlClass.GetOneFieldValue("select status_id from po where poid=" + strOrderID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strOrderStatus;
        }

        /// <summary>
        /// Opens a purchase receipt tab prefilled from the order in the Tag, unless the order is
        /// already FINISHED.
        /// </summary>
        private void imgReceiveGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                if (int.Parse(GetOrderStatus(strID)) == (int)POStatus.FINISHED)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30229"));
                    return;
                }

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PURCHASE_RECEIPT, gConst.OP_TYPE_ADD_FROM_ORDER, strID); 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

     

        /// <summary>
        /// Enter raises the search button's Click, so the keyword box searches through the same
        /// path as clicking Search.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        /// <summary>
        /// Opens the order tab in add mode with no order id.
        /// </summary>
        private void btnAddNewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PO, gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Admins always pass. Other users need PoEdit, plus either EditOtherVoucher or being the
        /// order's creator; e.g. PoEdit 1, EditOtherVoucher 0, created_by 7 and user 5 gives false.
        /// Without PoEdit the result is false with no message. Any error also returns false after
        /// showing it.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnIsOK = false;
            try
            {
                if (gVar.gUser.IsAdmin == 1)
                {
                    blnIsOK = true;
                }
                else
                { 

                   if( gVar.gUser.PoEdit == 1)
                   {
                       if (gVar.gUser.EditOtherVoucher == 1)
                       {
                           blnIsOK = true;
                       }
                       else
                       {
                           if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from po where poid=" + strID)) != gVar.gUser.UserID)
                           {
                               if (blnShowMsg)
                               {
                                   MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                               }
                               blnIsOK = false;                   
                           }
                           else
                           {
                               blnIsOK = true;                               
                           }
                       }
                   }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOK;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Does nothing when no row is selected; mstrPOID is maintained by
                // grd_SelectionChanged.
                if (mstrPOID == null)
                {
                    return;
                }

                MainWindow mainWindow = ((MainWindow)Window.GetWindow(this));
                // The false argument suppresses the no-right message, so users without the right
                // get view mode silently.
                if (HasRightModifyVoucher(mstrPOID, false))
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_PO, gConst.OP_TYPE_EDIT, mstrPOID);
                }
                else
                {
                    mainWindow.OpenTab(sender, e, gConst.MSG_ID_PO, gConst.OP_TYPE_VIEW, mstrPOID);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // The shared tooltip from a cell copy is closed when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void cboGoodsCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during construction; afterwards any category change runs a full search.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboBuyer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during construction; afterwards any buyer change, including clearing it,
            // runs a search.
            if (mblnFirstTimeLoad)
            {
                return;
            }

            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void cboOrderStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during construction; afterwards any status change runs a search.
            if (mblnFirstTimeLoad)
            {
                return;
            }
            
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void dateVoucherFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            
            // Searches only when both voucher dates are set and the end is not before the start;
            // e.g. from 10 May to 1 May starts no search.
            if (dateVoucherFrom.SelectedDate != null 
                && dateVoucherTo.SelectedDate != null 
                && dateVoucherTo.SelectedDate >= dateVoucherFrom.SelectedDate)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void dateShipFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            // Same rule for the ship dates: both must be set, with the end on or after the start.
            if (dateShipFrom.SelectedDate != null
                && dateShipTo.SelectedDate != null
                && dateShipTo.SelectedDate >= dateShipFrom.SelectedDate)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads on Loaded only when some other part of the app has set NeedRefreshPOQuery;
            // RefreshGrid clears the flag again.
            if (gVar.NeedRefreshPOQuery)
            {
                RefreshGrid();
            }
       }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    // Rows are DataRowView items because ShowDataOfCurPage binds grd to a
                    // DataTable's DefaultView.
                    System.Data.DataRowView DR = (System.Data.DataRowView)grd.SelectedItem;
                    mstrPOID = DR.Row["poid"].ToString();
                }
                else
                {
                    mstrPOID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marking the event handled stops it routing further up the tree.
                e.Handled = true;

                gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo CI = grd.CurrentCell;
                if (CI.Column == null)
                {
                    return;
                }

                var Value = CI.Column.GetCellContent(CI.Item);
                
                // Columns are skipped by current DisplayIndex, so reordering columns changes which
                // ones the menu skips.
                if (CI.Column.DisplayIndex != 0 && CI.Column.DisplayIndex != INDEX_STATUS)//表格中没有详细内容列
                {
                    string strCopyMsg = (CI.Column.GetCellContent(CI.Item) as TextBlock).Text;
                    if (strCopyMsg.Length > 0)
                    {
                        // Empty cells are not copied, and no tooltip is shown for them.
                        sysFun.CopyAndShowTooltip(strCopyMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns when no table has been loaded yet, since ShowDataOfCurPage reads Tables[0].
            if (mDataSetOrders == null)
            {
                return;
            }
            if (mDataSetOrders.Tables.Count <= 0)
            {
                return;
            }

            // A new page size changes the page count, so the view returns to page 1.
            mintCurPage = 1;
            ShowDataOfCurPage(mintCurPage);
        }

        /// <summary>
        /// Computes the page count from the rows-per-page box and clamps the requested page, then
        /// sets navigation buttons. It copies that page's rows into a cloned table and fills its SO
        /// note and permission columns. The clone is bound to grd, so mDataSetOrders keeps its
        /// original rows.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPage)
        {
            int intCurStartPos;
            int intCurEndPos;
            int intTotalRecord;
            string strSO=null;
            int intReceiveRight = 0; 
            int intEditRight = 0; 
            int intDeleteRight = 0;

            try
            {
                int intPageSize;

                if (cboRowsOfEachPage.SelectedItem == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    // The selected item is a DataRowView whose rows_of_show column gives the page
                    // size; with nothing selected, DEFAULT_PAGE_SIZE applies.
                    intPageSize = int.Parse((cboRowsOfEachPage.SelectedItem as System.Data.DataRowView)["rows_of_show"].ToString());
                }
                mintPageSize = intPageSize;

                 
                int intStatusID;
                int intCreatedBy;

                 
                intTotalRecord = mDataSetOrders.Tables[0].Rows.Count;

                txtTotalRecords.Text = Convert.ToString(intTotalRecord);
                // Rounds up: 45 rows at 20 per page give 45 / 20 = 2 plus 1 for the remainder of
                // 5, so 3 pages.
                mintTotalPage = intTotalRecord / intPageSize;
                if ((intTotalRecord % intPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }

                // With no rows mintTotalPage is 0, so page 1 passes the first check but is then
                // lowered to 0, and the label reads "0 / 0".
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

                // Hidden keeps the buttons' layout space. One page or none hides all four buttons,
                // the first page hides First and Prev, and the last page hides Next and Last.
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

                DataTable DataTableTemp = new System.Data.DataTable();
                // Clone copies only the schema, so the page rows can be rewritten without touching
                // mDataSetOrders.
                DataTableTemp = mDataSetOrders.Tables[0].Clone();
           
                // Page 3 at 20 rows starts at index 40 and would end at 59; with 45 rows the end
                // is clamped to 44. On page 0 the start becomes negative and is raised to 0, while
                // the end is clamped to -1, so no rows are copied.
                intCurStartPos = intPageSize * (intCurPage - 1);
                if (intCurStartPos < 0) intCurStartPos = 0;

                intCurEndPos = intCurStartPos + intPageSize - 1;
                if (intCurEndPos > (intTotalRecord - 1)) intCurEndPos = intTotalRecord - 1;

                for (int i = intCurStartPos; i <= intCurEndPos; i++)
                {
                    DataTableTemp.ImportRow(mDataSetOrders.Tables[0].Rows[i]);
                }

                for (int intRow = 0; intRow < DataTableTemp.Rows.Count; intRow++)
                {
                    intEditRight = 0;
                    intDeleteRight = 0;
                    intReceiveRight = 0;

                    intStatusID = int.Parse(DataTableTemp.Rows[intRow]["status_id"].ToString());

                    intCreatedBy = int.Parse(DataTableTemp.Rows[intRow]["created_by"].ToString());

                    // is_from_so equal to 1 picks one note text; any other value picks the other.
                    if (int.Parse(DataTableTemp.Rows[intRow]["is_from_so"].ToString()) == 1)
                    {
                        strSO = gFun.ReadTextFromLanguage("30322");
                    }
                    else
                    {
                        strSO = gFun.ReadTextFromLanguage("30323");
                    }

                    DataTableTemp.Rows[intRow]["is_related_so_note"] = strSO;

                    // Admins may edit and delete any order. A creator gets each right that PoEdit
                    // and PoDelete grant. For someone else's order those rights also require
                    // EditOtherVoucher.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intEditRight = 1;
                        intDeleteRight = 1;
                    }
                    else if (intCreatedBy == gVar.gUser.UserID)//自己做的
                    {
                        if (gVar.gUser.PoEdit == 1)
                        {
                            intEditRight = 1;
                        }
                        if (gVar.gUser.PoDelete == 1)
                        {
                            intDeleteRight = 1;
                        }
                    }
                    else if (gVar.gUser.EditOtherVoucher == 1)
                    {
                        if (gVar.gUser.PoEdit == 1)
                        {
                            intEditRight = 1;
                        }
                        if (gVar.gUser.PoDelete == 1)
                        {
                            intDeleteRight = 1;
                        }
                    }

                    // The receive right does not depend on who created the order: it needs admin
                    // or PiAdd, and a status other than FINISHED.
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PiAdd == 1)
                    {
                        if (intStatusID != POStatus.FINISHED)//采购订单的状态不为已完成
                        {
                            intReceiveRight = 1;
                        }
                    }

                    DataTableTemp.Rows[intRow]["has_right_rec_goods"] = intReceiveRight;
                    DataTableTemp.Rows[intRow]["has_right_edit"] = intEditRight;
                    DataTableTemp.Rows[intRow]["has_right_delete"] = intDeleteRight;
                }

                grd.ItemsSource = DataTableTemp.DefaultView;
                DataTableTemp.Dispose();
                DataTableTemp = null;
                 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        

        
    }
}
