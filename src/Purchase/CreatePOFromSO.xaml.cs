/*
 * Lists open sales-order detail lines for the current owner, filtered by ship date, keywords,
 * brand and purchase completion, and lets a permitted user tick lines, choose a supplier and pass
 * the ticked lines to the main window to create a purchase order. A search, started by the button,
 * by Enter in the keyword box, or on load when the global refresh flag is set, runs
 * LoadDataFromDB. That method rebuilds mcol from one MySQL query, fills stock per goods through
 * UpdateInventory, binds the grid and recounts the ticked rows. Checkbox handlers keep
 * txtTotalSelected in step with the IsChecked flags in mcol, and Create PO uses GetChoseItem to
 * copy valid ticked rows into mcolChose. The supplier combo box is filled lazily from a global
 * cache and filtered as the user types. Per-row buttons and images find their row by matching
 * their Tag to the SN that the load assigned.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for CreatePOFromSO.xaml
    /// </summary>
    public partial class CreatePOFromSO : UserControl
    {
        /// <summary>
        /// Rows of the last search, bound to grd; each row's SN is its 1-based position in query
        /// order, and row controls use it to locate the row.
        /// </summary>
        ObservableCollection<PurchaseToSOClass> mcol = new ObservableCollection<PurchaseToSOClass>();
        /// <summary>
        /// Rebuilt by GetChoseItem on each Create PO click from the ticked rows of mcol; this is
        /// what the main window receives.
        /// </summary>
        ObservableCollection<PurchaseToSOClass> mcolChose = new ObservableCollection<PurchaseToSOClass>();
        /// <summary>
        /// Supplier list shown by cboSupplier, copied from the in-memory customer/supplier cache by
        /// LoadSuppliers.
        /// </summary>
        ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Last key event seen by the supplier combo box, replayed by the mouse-down handler to
        /// reapply the filter.
        /// </summary>
        KeyEventArgs mLastKeyEventSearch;

        //UDF
        private const int INDEX_MODEL = 4;
        /// <summary>
        /// Grid column indexes; UpdateUDFTitle takes UDF1 at 14 and the next four UDF columns at 15
        /// to 18 by incrementing, so the XAML column order must match.
        /// </summary>
        private const int INDEX_SPEC = 5;
        private const int INDEX_UDF1 = 14;
        private const int INDEX_BARCODE = 20;

        /// <summary>
        /// Setup order matters: InitCtrls clears the refresh flag and sets the dates,
        /// UpdateUDFTitle and Permission need the grid and controls built by InitializeComponent,
        /// and SetVisible(false) hides the grid until the first search. An exception is only shown,
        /// so the control may come up partly initialised.
        /// </summary>
        public CreatePOFromSO()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn();
                      InitCtrls();
                UpdateUDFTitle();
                Permission();
                SetVisible(false);


            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
       

        /// <summary>
        /// Context-menu action that forces a reload of suppliers from the database, with a wait
        /// cursor.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadSuppliers(true, true);
        }

        /// <summary>
        /// Fills the shared customer/supplier cache through sysFun.LoadCSToCollectionFromDB, and
        /// only when that reports success copies it into mcolSuppliers and clears the supplier
        /// refresh flag; on a false result both stay as they were, so the next open tries again.
        /// The finally block restores the cursor even after an exception.
        /// </summary>
        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {

                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    gVar.NeedRefreshSupplier_PurchaseAdviser = false;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }
        /// <summary>
        /// Loads suppliers when the global cache or the local list is empty or either refresh flag
        /// is set, passing NeedReloadSupplier as the reload-from-database choice.
        /// </summary>
        private void SetcboSupplierItemsSource()
        {
            try
            {

                if (gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_PurchaseAdviser || gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, gVar.NeedReloadSupplier);
                }

                // ItemsSource is set only when none is bound, or when the combo box shows no items
                // and no text, so a list the user has already filtered by typing is not replaced.
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter with text that matches a supplier and a selected value starts a search; Enter
        /// otherwise filters the list. For any other key, filtering runs only when the text is
        /// empty; typed text is filtered later by the mouse-down handler through
        /// mLastKeyEventSearch.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {

            bool blnFilter = false;

            try
            {

                mLastKeyEventSearch = e;

                if  (e.Key == Key.Return)
                {
                    // sysFun.cboCSTextMatch decides whether the typed text matches an entry of
                    // mcolSuppliers.
                    bool blnMatch = sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    if ((sender as ComboBox).SelectedValue == null || !blnMatch)
                    {
                        blnFilter = true;
                    }else if ( blnMatch  )
                    {
                        // Raising the Click event runs btnSearch_Click as if the button were
                        // pressed; returning skips the filter step below.
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        return;
                    }
                    
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnFilter = true;
                    }
                    else
                    {
                        blnFilter = false;
                    }
                }


                if (blnFilter)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        // An empty list is loaded first, with NeedReloadCustomerComboBox passed as
                        // the reload-from-database choice.
                        LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }


            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Before the drop-down opens, this makes sure the combo box has its full list, then
        /// reapplies the last typed filter unless nothing is selected yet or the last key was
        /// Enter, which has already been handled by KeyUp.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //20190327 改为下拉列表展示所有的值
                SetcboSupplierItemsSource();

                if (cboSupplier.SelectedValue == null
                        && mLastKeyEventSearch != null
                        && mLastKeyEventSearch.Key != Key.Return
                )
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hidden keeps the grid's and the select-all box's layout space while collapsed removes
        /// the totals panel entirely.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    spTotalAmount.Visibility = Visibility.Visible;
                    grd.Visibility = Visibility.Visible;
                    chkSelectAll.Visibility = Visibility.Visible;
                }
                else
                {
                    spTotalAmount.Visibility = Visibility.Collapsed;
                    grd.Visibility = Visibility.Hidden;
                    chkSelectAll.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or collapses the five goods UDF columns from system settings and uses the
        /// configured names as their headers; barcode, model and spec column visibility is left to
        /// sysFun.SetVisibleGridForItemBase.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                // The index starts at UDF1 and is incremented once per later field, e.g. UDF3 ends
                // at 14 + 2 = 16.
                int index = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                // The third argument is passed as -1, as given.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE,-1, INDEX_MODEL, INDEX_SPEC);

                //Goods UDF2
                index++;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                //Goods UDF3
                index++;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                //Goods UDF4
                index++;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

                //Goods UDF5
                index++;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[index].Visibility = Visibility.Visible;
                    grd.Columns[index].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[index].Visibility = Visibility.Collapsed;
                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// The Create PO button and the supplier box are shown only to users with
        /// PurchaseAdviserEdit set to 1 or IsAdmin set to 1; for anyone else both are collapsed, so
        /// this screen can only search.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.PurchaseAdviserEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnCreatePO.Visibility = Visibility.Visible;
                    cboSupplier.Visibility = Visibility.Visible;

                }
                else
                {
                    btnCreatePO.Visibility = Visibility.Collapsed;
                    cboSupplier.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledBrand)
                {
                    cboBrand.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than collapsed keeps the brand box's layout space when brands
                    // are off.
                    cboBrand.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prepares flags, the brand list and the default ship-date range.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                 // Once the reload flag is true it is kept; sysFun.NeedReloadCS is only asked when
                 // it is still false.
                 if (!gVar.NeedReloadSupplier) gVar.NeedReloadSupplier = sysFun.NeedReloadCS(false);

                // Clearing the flag here means the first uc_Loaded does not start a search unless
                // other code sets it again before the control loads.
                gVar.NeedRefreshPurchaseAdvise = false;

                //brand
                if (gVar.SysPara.EnabledBrand) sysFun.cboLoadBrand(cboBrand);

                //DataPicker
                dateShipFrom.SelectedDate = DateTime.Now.AddMonths(-1).AddDays(1 - DateTime.Now.Day);
                // The start date above goes back one month and then back Day-1 days: if today is
                // the 15th, the result is the 1st of the previous month. The end is six months
                // after today.
                dateShipTo.SelectedDate = DateTime.Now.AddMonths(6);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
      /// <summary>
      /// The button is disabled and a wait cursor shown during the load so a second click cannot
      /// start another query. The finally block clears the refresh flag and restores both, even
      /// after an error.
      /// </summary>
      private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {

                gVar.NeedRefreshPurchaseAdvise = false;

                this.btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Checks run in this order, each stopping with a localized message: some rows are loaded,
        /// the ticked count in txtTotalSelected is above zero, GetChoseItem accepts every ticked
        /// row (it shows its own message), and a supplier is chosen. Only then are the ticked rows
        /// passed to the main window.
        /// </summary>
        private void btnCreatePO_Click(object sender, RoutedEventArgs e)
        {

            try
            {

                if (mcol.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30231"));
                    return;
                }

                // The count is parsed from the text that UpdateTotalSelected and SelectAll write.
                if (Int32.Parse(txtTotalSelected.Text) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return;
                }

                if (!GetChoseItem())
                {
                    return;
                }

                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return;
                }
                // The button stays disabled while the main window builds the order and is
                // re-enabled in finally.
                btnCreatePO.IsEnabled = false;

                Mouse.OverrideCursor = Cursors.Wait;
                // The supplier's SelectedValue is passed on as a string id together with the
                // add-from-SO operation type.
                string supplier_id = cboSupplier.SelectedValue.ToString();
                ((MainWindow)System.Windows.Window.GetWindow(this)).CreatePOFromSO(mcolChose, gConst.OP_TYPE_ADD_FROM_SO, supplier_id);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnCreatePO.IsEnabled = true;

                Mouse.OverrideCursor = null;
            }
         
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;

        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Copies the clicked grid cell through sysFun.CopyGridCell.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }
        #region "Functions"
        /// <summary>
        /// Rebuilds mcol from one SELECT that joins goods with their sales-order lines, the small,
        /// big and line units, the order header and the customer. Filters are collected in
        /// strFilter, and the result is sorted by goods code, then ship date. Each row becomes a
        /// PurchaseToSOClass with rounded quantities, a computed unpurchased quantity and a status.
        /// Stock is then filled in, and the grid is shown and rebound.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {

            string strSql;
            string strFilter = "";
            string strKeywords;
            MySqlDataReader rsMySQL = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // mcol is emptied before the query, so if the query fails, a grid bound by an
                // earlier search shows only the rows added before the failure.
                mcol.Clear();

                //no where choice
                strSql = "SELECT distinct  so.voucher_no as so_voucher_no, customer_supplier.cs_name as customer_name, " +
                    "goods.goods_code,goods.barcode,goods.goods_name,goods.purchase_price,goods.purchase_price_big_unit " +
                    ",goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4" +
                    ",goods.udf5 as goods_udf5" +
                    ", unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, goods.enabled_double_units" +
                    ",unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name,goods.unit_conversion_rate" +
                    ", unit_using.unit_name, so_detail.*,goods.remark as goods_remark  ";

                // These optional columns must match the reads further down, which test the same
                // settings; reading brand_name while the brand join is off would throw.
                if (gVar.SysPara.EnabledBrand) strSql += ",brand.brand_name";
                if (gVar.SysPara.EnabledModel) strSql += ",goods.model";
                if (gVar.SysPara.EnabledSpec) strSql += ",goods.spec";
 
                // The inner join keeps only goods that have sales-order lines; the left joins keep
                // a line even when its unit, order header or customer row is missing.
                strSql += " from goods " +
                    " inner join so_detail on goods.goods_id=so_detail.goods_id " +
                    " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                    " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                    " left join unit as unit_using on unit_using.unit_id=so_detail.unit_id " +
                    " left join so on so.soid=so_detail.soid " +
                    " left join customer_supplier on customer_supplier.row_id = so.customer_id ";

                //joint
                if (gVar.SysPara.EnabledBrand) strSql += " left join brand on brand.brand_id=goods.brand_id ";

                //owner
                strSql += " where so_detail.owner_id=" + gVar.gstrOwnerID;

                //datetime range
                if (dateShipFrom.SelectedDate != null) strFilter += " and so_detail.ship_date>=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateShipFrom.SelectedDate));
                // Both ends of the ship-date range are inclusive and are sent as quoted strings
                // from gFun.FormatDate; an empty picker leaves that side open.
                if (dateShipTo.SelectedDate != null) strFilter += " and so_detail.ship_date<=" + gFun.SngQuote(gFun.FormatDate((DateTime)dateShipTo.SelectedDate));

                //Keywords
                strKeywords = txtKeywords.Text.Trim();
                // The keyword is matched against several columns inside one OR group, opened here
                // and closed after the optional columns.
                if (strKeywords.Length > 0)
                {
                    strFilter += " and (goods.goods_name like " + gFun.SqlLike(strKeywords) +
                        " or goods.goods_code like " + gFun.SqlLike(strKeywords) +
                        " or goods.remark like " + gFun.SqlLike(strKeywords) +
                        " or so.voucher_no like " + gFun.SqlLike(strKeywords) +
                        " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledBrand) strFilter += " or brand.brand_name like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledModel) strFilter += " or goods.model like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledSpec) strFilter += " or goods.spec like " + gFun.SqlLike(strKeywords);
                    if (gVar.SysPara.EnabledBarcode) strFilter += " or goods.barcode like " + gFun.SqlLike(strKeywords);

                    // With the GS1 setting, the keyword is also parsed by sysFun.ParseGS1, and
                    // when that returns an object its GTIN is matched against barcodes too.
                    if ( gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        var objGS1Encode = sysFun.ParseGS1(strKeywords);
                        if (objGS1Encode != null)
                            strFilter += " or goods.barcode like " + gFun.SqlLike(objGS1Encode.GTIN);
                    }

                    // Closing the group keeps the ORs from escaping the AND with the owner, date
                    // and brand conditions.
                    strFilter += ")";          
                }

                //Brand
                if (gVar.SysPara.EnabledBrand && cboBrand.SelectedValue != null) strFilter += " and goods.brand_id=" + cboBrand.SelectedValue.ToString() + "";

          
             
                // Unless finished lines are requested, only lines where purchased plus
                // inventory-used is below ordered are kept; for example, ordered 10, purchased 4
                // and from stock 3 gives 7 < 10, so the line is kept.
                if (chkShowPurchaseFinshedGoods.IsChecked == false) strFilter += " and (purchased_qty+use_inventory_qty)<order_qty ";

                // Each filter piece begins with " and", so the string can be appended directly
                // after the owner condition.
                if (strFilter.Length > 0)
                {
                    strSql = strSql + strFilter;
                }

                strSql += " order by goods.goods_code asc,so_detail.ship_date asc ";

                rsMySQL = new MySqlCommand(strSql, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();

                // SN numbering starts at 1 and follows the ORDER BY, so it changes when the
                // filters change.
                int i = 1;


                while (rsMySQL.Read())
                {

                    PurchaseToSOClass objPO = new PurchaseToSOClass();

                    objPO.SN = i.ToString();
                    // row_id, goods_id, unit_id and the quantity fields come from so_detail.*,
                    // which is the only table selected with *.
                    objPO.RowIDOfSODetail = rsMySQL["row_id"].ToString();

                    objPO.GoodsID = rsMySQL["goods_id"].ToString();
                    objPO.GoodsCode = rsMySQL["goods_code"].ToString();
                    // Barcode is in the base column list, but it is read only when barcodes are
                    // enabled, like the other optional fields.
                    if (gVar.SysPara.EnabledBrand) objPO.BrandName = rsMySQL["brand_name"].ToString();
                    if (gVar.SysPara.EnabledModel) objPO.Model = rsMySQL["model"].ToString();
                    if (gVar.SysPara.EnabledSpec) objPO.Spec = rsMySQL["spec"].ToString();
                    if (gVar.SysPara.EnabledBarcode) objPO.Barcode = rsMySQL["barcode"].ToString();

                    objPO.GoodsName = rsMySQL["goods_name"].ToString();

                    //UDF
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        // The five UDF columns are always selected but only copied when goods UDFs
                        // are enabled.
                        objPO.UDF1 = rsMySQL["goods_udf1"].ToString();
                        objPO.UDF2 = rsMySQL["goods_udf2"].ToString();
                        objPO.UDF3 = rsMySQL["goods_udf3"].ToString();
                        objPO.UDF4 = rsMySQL["goods_udf4"].ToString();
                        objPO.UDF5 = rsMySQL["goods_udf5"].ToString();
                    }

                    // A NULL goods remark becomes an empty string.
                    if ((rsMySQL["goods_remark"] is DBNull))
                    {
                        objPO.Remark = "";
                    }
                    else
                    {
                        objPO.Remark = rsMySQL["goods_remark"].ToString();
                    }

                    objPO.UnitID = rsMySQL["unit_id"].ToString();
                    objPO.UnitName = rsMySQL["unit_name"].ToString();

                    objPO.SmallUnitID = rsMySQL["small_unit_id"].ToString();
                    objPO.SmallUnitName = rsMySQL["small_unit_name"].ToString();

                    // Goods without double units are treated as small-unit lines, and their
                    // big-unit fields are left unset. Otherwise the big unit and the conversion
                    // rate (rounded to ConversationRateDP) are read, and the line counts as
                    // big-unit only when its unit_id equals the goods' big unit id.
                    objPO.EnabledDoubleUnits = Int32.Parse(rsMySQL["enabled_double_units"].ToString());
                    if (Int32.Parse(rsMySQL["enabled_double_units"].ToString()) == 0)
                    {
                        objPO.IsSmallUnit = true;
                    }
                    else
                    {
                        objPO.BigUnitID = rsMySQL["big_unit_id"].ToString();
                        objPO.BigUnitName = rsMySQL["big_unit_name"].ToString();
                        objPO.ConversionRate = gFun.MyRound(decimal.Parse(rsMySQL["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);

                        if (objPO.UnitID.Equals(rsMySQL["big_unit_id"].ToString()))
                        {
                            objPO.IsSmallUnit = false;
                        }
                        else
                        {
                            objPO.IsSmallUnit = true;
                        }
                    }
                    objPO.PurchasePrice = gFun.MyRound(Decimal.Parse(rsMySQL["purchase_price"].ToString()), gVar.SysPara.PriceDP);
                    // The big-unit price is read only for big-unit lines.
                    if (!objPO.IsSmallUnit) objPO.PurchasePriceBigUnit = gFun.MyRound(Decimal.Parse(rsMySQL["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP);
                    objPO.OrderQty = gFun.MyRound(Decimal.Parse(rsMySQL["order_qty"].ToString()), gVar.SysPara.QtyDP);

                    objPO.PurchasedQty = gFun.MyRound(Decimal.Parse(rsMySQL["purchased_qty"].ToString()), gVar.SysPara.QtyDP);
                    objPO.UseInventoryQTY = gFun.MyRound(Decimal.Parse(rsMySQL["use_inventory_qty"].ToString()), gVar.SysPara.QtyDP);


                    //Unpurchased Qty
                    objPO.UnpurchasedQty = gFun.MyRound(objPO.OrderQty - objPO.UseInventoryQTY- objPO.PurchasedQty, gVar.SysPara.QtyDP);
                    objPO.ThisTimePurchaseQTY = objPO.UnpurchasedQty.ToString();//update on modify
                    
                    //Purchase status
                    if (objPO.PurchasedQty == 0)
                    {
                        objPO.PurchaseStatusID = gConst.STATUS_NOT_STARTED_YET;
                        objPO.PurchaseStatusNote = gFun.ReadTextFromLanguage("10577");
                        objPO.StatusColor = "Red";
                    }else if (objPO.UnpurchasedQty<=0)
                    {
                        objPO.PurchaseStatusID = gConst.STATUS_DONE;
                        objPO.PurchaseStatusNote = gFun.ReadTextFromLanguage("10579");
                        objPO.StatusColor = "Green";
                    }
                    else
                    {
                        objPO.PurchaseStatusID = gConst.STATUS_PARTLY_DONE;
                        objPO.PurchaseStatusNote = gFun.ReadTextFromLanguage("10578");
                        objPO.StatusColor = "Blue";
                    }

                    // New rows take the current select-all state, so a reload keeps the header
                    // checkbox and the rows consistent.
                    if (chkSelectAll.IsChecked == true) objPO.IsChecked = true;
                    else objPO.IsChecked = false;

                    //Information of SO
                    objPO.SONo = rsMySQL["so_voucher_no"].ToString();
                    objPO.ShipDate = DateTime.Parse(rsMySQL["ship_date"].ToString());
                    objPO.CustomerName = rsMySQL["customer_name"].ToString();

                    mcol.Add(objPO);
                    i++;
                }

                // The reader is closed as soon as reading ends, before the stock lookup runs; the
                // finally block repeats this for the error path.
                if(rsMySQL!=null)
                {
                    if (!rsMySQL.IsClosed) rsMySQL.Close();
                    rsMySQL = null;
                }

                //Update inventory of all goods for you to buy with all supplier
                UpdateInventory();

                // The grid is shown and bound only after all rows and their stock are filled.
                SetVisible(true);


                grd.ItemsSource = mcol;
                txtTotalRecords.Text = mcol.Count.ToString();
                UpdateTotalSelected();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if(rsMySQL!=null)
                {
                    if (!rsMySQL.IsClosed) rsMySQL.Close();
                    rsMySQL = null;
                }
            }

        }
        /// <summary>
        /// Clears mcolChose and copies every ticked row whose purchase quantity is non-empty and
        /// passes gFun.IsDecimal. The first bad row shows a message (goods code for an empty value,
        /// SN for a non-number) and returns false, leaving mcolChose partly filled. True is
        /// returned only when at least one row was copied; an exception also gives false.
        /// </summary>
        private bool GetChoseItem()
        {
            bool result = false;
         
            try
            {

                mcolChose.Clear();
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].IsChecked == true)
                    {

                        //Check ThisTimePurchaseQTY is range . 
                        if (mcol[i].ThisTimePurchaseQTY == null || mcol[i].ThisTimePurchaseQTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30232") + "\n" + gFun.ReadTextFromLanguage("30213") + mcol[i].GoodsCode);
                            return false;
                        }

                        if (!gFun.IsDecimal(mcol[i].ThisTimePurchaseQTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcol[i].SN);
                            return false;
                        }


                        PurchaseToSOClass objPO = mcol[i];
                        mcolChose.Add(objPO);
                    }
                }

                if (mcolChose.Count > 0) result = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Counts ticked rows in mcol and writes the count for btnCreatePO_Click to parse.
        /// </summary>
        private void UpdateTotalSelected()
        {
            int i = 0;
            int intTotal = 0;

            try
            {
                for (i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].IsChecked)
                        intTotal++;
                }

                txtTotalSelected.Text = intTotal.ToString();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets every row's IsChecked to the given state and writes mcol.Count or 0 as the ticked
        /// total.
        /// </summary>
        private void SelectAll(bool blnSelectAll)
        {
            int i = 0;
            int intTotal = 0;

            try
            {
                for (i = 0; i < mcol.Count; i++)
                {
                    if (blnSelectAll)
                    {
                        intTotal++;

                        mcol[i].IsChecked = true;

                    }
                    else
                    {

                        mcol[i].IsChecked = false;

                    }
                }

                txtTotalSelected.Text = intTotal.ToString();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks up stock for all loaded goods in one call and stores it on each row as display
        /// text, then decides whether the use-inventory button shows. Nothing happens for an empty
        /// mcol.
        /// </summary>
        private void UpdateInventory()
        {
            try
            {

                if (mcol.Count <= 0)
                {
                    return;
                }
                else
                {
                    //In stock
                    string strGoodsIDs = string.Join(",", mcol.Select(x => x.GoodsID));
                    // The ids form a parenthesised comma list, e.g. "(3,7,7)"; a goods id appears
                    // once per sales-order line, so repeats are possible.
                    strGoodsIDs = "(" + strGoodsIDs + ")";
                    // InventoryClass.GetInventoryQtySuDataTable receives the id list, null for the
                    // other filters and "1" as the last argument.
                    DataTable dt = InventoryClass.GetInventoryQtySuDataTable(null, strGoodsIDs, null, null, null, null, null, null, "1");


                    int i = 0; int j = 0;
                    int intGoodsID;
                    decimal decInventoryQtySU;
                    // Each row scans the returned table linearly for its goods_id and stops at the
                    // first match; a row with no match keeps its previous Inventory text.
                    for (i = 0; i < mcol.Count; i++)
                    {
                        intGoodsID = Int32.Parse(mcol[i].GoodsID);

                        for (j = 0; j < dt.Rows.Count; j++)
                        {
                            if (intGoodsID ==Int32.Parse( dt.Rows[j]["goods_id"].ToString()))
                            {
                                decInventoryQtySU = Decimal.Parse(dt.Rows[j]["inventory_qty_su"].ToString());
                                // Stock arrives in small units; small-unit rows show it with
                                // thousands formatting at QtyDP, and big-unit rows get text from
                                // InventoryClass.ConvertToLargeUnit using the row's rate and unit
                                // names.
                                if (mcol[i].IsSmallUnit)
                                {
                                    mcol[i].Inventory = gFun.Thousands(decInventoryQtySU, gVar.SysPara.QtyDP);
                                }
                                else
                                {
                                    mcol[i].Inventory = InventoryClass.ConvertToLargeUnit(decInventoryQtySU, mcol[i].ConversionRate,mcol[i].SmallUnitName,mcol[i].BigUnitName);
                                }
                            
                                break;
                            }
                        }

                        // The use-inventory button is hidden by default and shown only to editors
                        // or admins. For them it shows when Inventory is a decimal above zero, or
                        // when gFun.IsDecimal rejects the Inventory text.
                        mcol[i].VisibleOfBtnUseInventory = 0;

                        if (gVar.gUser.PurchaseAdviserEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (gFun.IsDecimal(mcol[i].Inventory))
                            {
                                if (decimal.Parse(mcol[i].Inventory) > 0)
                                {
                                    mcol[i].VisibleOfBtnUseInventory = 1;

                                }
                            }
                            else
                            {
                                mcol[i].VisibleOfBtnUseInventory = 1;
                            }
                        }

                    }

                }


            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "monitor ctrl event"
        /// <summary>
        /// Opens the invoice-list tab in the main window, passing the image's Tag and the current
        /// date range as formatted strings, or null for an empty picker.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            string strDateFrom = null, strDateTo = null;
            try
            {
                string strSNNo = (sender as Image).Tag.ToString();

                if ( dateShipFrom.SelectedDate!=null)
                {
                    strDateFrom = gFun.FormatDate((DateTime)dateShipFrom.SelectedDate);
                }

                if (dateShipTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDate((DateTime)dateShipTo.SelectedDate);
                }

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_INVOICE_LIST, -1, strSNNo, strDateFrom, strDateTo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Enter in the keyword box runs the same search as the button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }

        }
        /// <summary>
        /// Each row checkbox change recounts the ticked rows across all of mcol.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            UpdateTotalSelected();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateTotalSelected();
        }

        /// <summary>
        /// The header checkbox ticks or clears every loaded row.
        /// </summary>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {

            try
            {
                SelectAll(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectAll(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A search runs on load only when other code set NeedRefreshPurchaseAdvise after it was
        /// last cleared by InitCtrls or a search.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                if (gVar.NeedRefreshPurchaseAdvise)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// gFun.AllowTextBoxDecimal decides whether the key is blocked, limiting entry to a decimal
        /// with QtyDP places.
        /// </summary>
        private void txtThisTimePurchaseQTY_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        private void txtThisTimePurchaseQTY_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Finds the row whose SN equals the button's Tag; if none matches, a localized message is
        /// shown. The ModifyOccupiedQty dialog then opens modally over the main window with the
        /// whole collection and the row index.
        /// </summary>
        private void btnUseInventoryQty_Click(object sender, RoutedEventArgs e)
        {

            int j = -1;

            try
            {
                string strSNNo = (sender as Button).Tag.ToString();
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (strSNNo.Equals(mcol[i].SN))
                    {
                        j = i;
                        break;
                    }
                }
                if (j == -1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30222"));
                    return;
                }

                ModifyOccupiedQty objWin = new ModifyOccupiedQty() { Owner = (MainWindow)Window.GetWindow(this) };
                objWin.ReceiveData(mcol, j);
                objWin.ShowDialog();

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Same row lookup and dialog as the use-inventory button, triggered from the edit image
        /// instead.
        /// </summary>
        private void imgEditUseInventoryQty_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            int j = -1;

            try
            {
                string strSNNo = (sender as Image).Tag.ToString();
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (strSNNo.Equals(mcol[i].SN))
                    {
                        j = i;
                        break;
                    }
                }
                if (j == -1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30222"));
                    return;
                }

                ModifyOccupiedQty objWin = new ModifyOccupiedQty() { Owner = (MainWindow)Window.GetWindow(this) };
                objWin.ReceiveData(mcol, j);
                objWin.ShowDialog();

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Selecting all text on focus lets a typed quantity replace the default unpurchased value.
        /// </summary>
        private void txtThisTimePurchaseQTY_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Typing opens the drop-down so the filtered suppliers are visible while the user types.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen) (sender as ComboBox).IsDropDownOpen = true;
        }
    }
}
