/*
 * Drives a WPF screen that moves goods from one warehouse to another. Each transfer is stored as a
 * goods_transfer header plus, for every line, a negative stock_io row in the source warehouse
 * written just before a positive stock_io row in the destination. ReceiveData is the entry point:
 * it sets the shared mode and id, then either seeds an empty grid row (add) or loads the header
 * and lines through LoadBaseInfo and LoadDetail (edit/view). The grid binds to mcolGoodsChose,
 * which AddToCart, the search popup, barcode entry and the row icons edit, while ReadInventory
 * fills the stock columns for both warehouses. Save writes the header, details, queued removals
 * and cost flags in one transaction, and mcolGoodsAll, mcolGoodsRemove and mcolGoodsOriginal track
 * existing rows so that edits update, delete or reprint the right stock_io rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Inventory
{
    public partial class InventoryTransfer : UserControl
    {
        /// <summary>
        /// Id of the goods_transfer record being edited or viewed; it is null in add mode until a
        /// save or print looks the id up. Because it is static, every instance of this control
        /// shares it, and both InitVar and ReceiveData overwrite it.
        /// </summary>
        public static string mstrID = null;
        /// <summary>
        /// Current mode (add, edit or view). It is static, so every instance shares it. ReceiveData
        /// sets it; SaveGoodsTransfer and SaveDetail choose insert or update from it, and
        /// LoadDetail uses it to lock rows in view mode.
        /// </summary>
        public static int mintOPType = gConst.OP_TYPE_ADD;
        /// <summary>
        /// AddToCart sets this flag so that SelectGoods knows, once its modal dialog closes, that
        /// lines were added and the total quantity must be recomputed once.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// Grid source holding one entry per transfer line, possibly with a trailing placeholder
        /// whose GoodsID is null. This is why most loops skip entries with a null GoodsID.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Saved lines that were removed or replaced in edit mode. Each one contributes its
        /// stock-out row and, when found, its paired stock-in row. SaveDetail deletes these row ids
        /// before writing the remaining lines, and Save clears the queue after a successful commit.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Snapshot of the lines as read from the database, taken by LoadDetail. HandlePrint prints
        /// it when the user declines to save edits, and Save passes it to CostClass.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Every stock_io row of the loaded voucher, of both signs, in row_id order, holding only
        /// row, goods and unit ids. GetRowIDStockIn walks this list to find the stock-in row that
        /// follows a stock-out row.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsAll = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// True while a quantity cell has focus; txtQty_TextChanged acts only then.
        /// </summary>
        private bool mblnFocusQty = false;
        /// <summary>
        /// Running serial number given to each new line as its SN. The grid's icons and text boxes
        /// carry the SN in their Tag to find their line. It grows with every added line and is
        /// reset to zero in InitCtrls, LoadDetail and ClearData.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// MD5 fingerprints of the form: the old one is taken after load or save, the new one when
        /// a change check runs. NeedSave compares them to detect unsaved edits.
        /// </summary>
        private string mstrOldFlagSave = null, mstrNewFlagSave = null;
        /// <summary>
        /// Voucher date-time as loaded, formatted by gFun.FormatDateTime. It is handed to
        /// CostClass.UpdateFlagWhenSave together with the new date.
        /// </summary>
        private string mstrOldDateTime = null;
        /// <summary>
        /// True while a goods-name cell has focus, so typing there drives the search popup but text
        /// set by code does not.
        /// </summary>
        private bool mblnFoucusGoodsName = false;
        /// <summary>
        /// Goods-name text box that last had focus. The popup confirm, paging and picture handlers
        /// read its Tag and Text.
        /// </summary>
        private TextBox mtxtCurGoodsName = null;
        /// <summary>
        /// Goods id of the entry currently selected in the search popup list, or null when nothing
        /// is selected.
        /// </summary>
        private string mstrGoodsIDOnListView = null;
        /// <summary>
        /// Cleared by the first Loaded event. Until then txtGoodsName_TextChanged ignores text
        /// changes made while the grid fills.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// SN of the row whose goods-name cell last got focus, or -1. AddToCart uses it to find
        /// which row a popup choice replaces.
        /// </summary>
        private int mintSNPopup = -1;
        /// <summary>
        /// Fixed column positions in grd. They must match the column order in the XAML, because
        /// visibility and headers are set by index.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_BATCH_NO = 8;
        private const int INDEX_EXPIRATION_DATE = 9;
        private const int INDEX_BATCH_NO_INVENTORY = 10;
        private const int INDEX_BATCH_NO_INVENTORY_WAREHOUSE_TO = 12;
        /// <summary>
        /// First of five adjacent user-defined columns; UpdateUDFTitle walks indexes 14 through 18.
        /// </summary>
        private const int INDEX_UDF1 = 14;
        private const int INDEX_BARCODE = 19;

        /// <summary>
        /// Controls are initialised and the grid is bound before the batch-number and user-defined
        /// columns are adjusted. ReceiveData must still be called afterwards to choose the mode and
        /// load data. Any exception is shown in a message box instead of propagating, so a failure
        /// here leaves a partly set-up control.
        /// </summary>
        public InventoryTransfer()
        {
            try
            {
                this.InitializeComponent();
                MysqlClass.CloseCnn(false);
                this.InitCtrls();
                this.InitVar();
                this.SetVisibleBatchNo();
                this.UpdateUDFTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the wheel event marked as unhandled, so the grid does not stop its routing and
        /// scrolling stays with the page's handler.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Shows or hides the five goods user-defined columns according to the system settings, and
        /// takes each visible column's header from the configured name. Columns are addressed by
        /// index, starting at INDEX_UDF1 and stepping by one, so the five columns must stay
        /// adjacent in the grid.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int intIndex = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }
                // Moves to the next user-defined column; for example index 14 becomes 15 for the
                // second field.
                intIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }
                intIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }
                intIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }
                intIndex += 1;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Visible;
                    this.grd.Columns[intIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    this.grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the shared document id, so a fresh control stays unsaved until ReceiveData
        /// supplies an id.
        /// </summary>
        private void InitVar()
        {
            mstrID = null;
        }

        /// <summary>
        /// True only when the user holds add rights, edit rights or admin, and the mode is not
        /// view. Either right is enough on its own, so a user with add rights alone also gets
        /// editable controls on an opened voucher.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if ((gVar.gUser.ItemTransferAdd == 1) || (gVar.gUser.ItemTransferEdit == 1) || (gVar.gUser.IsAdmin == 1))
            {
                if (intOPType != gConst.OP_TYPE_VIEW)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies user rights to the screen. Editing controls follow CanAddEdit, save-and-new
        /// appears only in add mode, print, preview, export and printer settings need print rights
        /// or admin, and the new button needs add rights or admin outside view mode.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                bool blnCanAddEdit = this.CanAddEdit(intOPType);
                this.cboHandleBy.IsEnabled = blnCanAddEdit;
                this.dateVoucher.IsEnabled = blnCanAddEdit;
                this.txtDesc.IsEnabled = blnCanAddEdit;
                this.btnSaveAndNew.Visibility = Visibility.Collapsed;
                // Hidden rather than Collapsed keeps the save button's layout space while it is
                // not shown, unlike save-and-new.
                this.btnSave.Visibility = Visibility.Hidden;
                if (blnCanAddEdit)
                {
                    this.btnSave.Visibility = Visibility.Visible;
                    if(intOPType==gConst.OP_TYPE_ADD)
                    {
                        this.btnSaveAndNew.Visibility = Visibility.Visible;
                    }                    
                    this.txtKeywords.Visibility = Visibility.Visible;
                    // The keyword box hint depends on whether barcode scanning is enabled; both
                    // texts come from the language table.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        MaterialDesignThemes.Wpf.HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        MaterialDesignThemes.Wpf.HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }
                    this.btnSelectGoods.Visibility = Visibility.Visible;
                    this.chkSynQTY.Visibility = Visibility.Visible;                  
                    this.cboWarehouseFrom.IsEnabled = true;
                    this.cboWarehouseTo.IsEnabled = true;
                }
                else
                {
                    this.txtKeywords.Visibility = Visibility.Collapsed;
                    this.btnSelectGoods.Visibility = Visibility.Collapsed;
                    this.chkSynQTY.Visibility = Visibility.Collapsed;                  
                    this.cboWarehouseFrom.IsEnabled = false;
                    this.cboWarehouseTo.IsEnabled = false;
                }
                
                if (((gVar.gUser.ItemTransferPrint == 1) || (gVar.gUser.IsAdmin == 1)))
                {
                    this.btnPreview.Visibility = Visibility.Visible;
                    this.btnPrint.Visibility = Visibility.Visible;
                    this.btnExport.Visibility = Visibility.Visible;
                    this.btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnPreview.Visibility = Visibility.Collapsed;
                    this.btnPrint.Visibility = Visibility.Collapsed;
                    this.btnExport.Visibility = Visibility.Collapsed;
                    this.btnPrinterSettings.Visibility = Visibility.Collapsed;
                }                

                if (((gVar.gUser.ItemTransferAdd == 1) || (gVar.gUser.IsAdmin == 1)))
                {
                    if (intOPType != gConst.OP_TYPE_VIEW)
                    {
                        this.btnNew.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btnNew.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.btnNew.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// One-time setup called from the constructor. It binds grd to mcolGoodsChose, fills the
        /// time pickers and both warehouse lists, limits description length, and shows only the
        /// columns the system settings allow.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                GridClass.SetListViewVisible(lsvSearchGoods);
                mintSN = 0;
                this.txtDesc.MaxLength = gConst.MAX_LEN_DESC;
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                this.mcolGoodsChose.Clear();
                // The keyword box starts visible only with barcode support; Permission later shows
                // it whenever editing is allowed.
                if (gVar.SysPara.EnabledBarcode)
                {
                    this.txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    this.txtKeywords.Visibility = Visibility.Hidden;
                }
                // Visibility of the barcode, model and spec columns is delegated to sysFun using
                // the column index constants.
                sysFun.SetVisibleGridForItemBase(this.grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                WarehouseClass.cboLoadWarehouse(this.cboWarehouseFrom, true);
                WarehouseClass.cboLoadWarehouse(this.cboWarehouseTo, true);
                this.dateVoucher.SelectedDate = DateTime.Now;
                // Setting ItemsSource to null first forces the grid to rebind, even when the same
                // collection was already assigned.
                this.grd.ItemsSource = null;
                this.grd.ItemsSource = mcolGoodsChose;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the saved lines of transfer strID into the grid. Only stock_io rows with negative
        /// qty (the source-warehouse side) are read, so each transfer line appears once and shows
        /// its absolute quantity. It then snapshots the lines, reads stock for both warehouses,
        /// loads every row id for pairing, and updates the batch columns. Errors are shown in a
        /// message box, and the reader is closed on every path.
        /// </summary>
        private void LoadDetail(string strID, bool blnNeedCloseCnn)
        {
            string strSQL, strQty;
            MySqlDataReader dbRead = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }
                // All three line collections restart empty, so stale removals or snapshots from a
                // previous load cannot leak into the next save.
                this.mcolGoodsChose.Clear();
                this.mcolGoodsRemove.Clear();
                this.mcolGoodsOriginal.Clear();
                // The select list grows with the enabled features. Each optional column is read
                // below only under the same setting, because reading a column the query did not
                // return would throw.
                strSQL = "select distinct stock_io.*, goods.goods_code,goods.model,goods.spec,goods.goods_name, goods_category.category_name,goods.enabled_batch_no";
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += ",brand.brand_name";
                }
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL += ",goods_batch_no.batch_no";
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        strSQL += ",goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                    }
                }
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    strSQL += " ,goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5";
                }
                strSQL += " ,goods.track_inventory ,unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name ,unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name ,goods.enabled_double_units,goods.unit_conversion_rate, goods.barcode ,stock_io.warehouse_id ,abs(stock_io.qty) as abs_qty ";
                strSQL += " from  goods  inner join stock_io on stock_io.goods_id=goods.goods_id  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join goods_category on goods_category.category_id=goods.category_id ";
                if (gVar.SysPara.EnabledBatchNo)
                {
                    strSQL += " left join goods_batch_no on goods_batch_no.batch_id=stock_io.batch_id ";
                }
                if (gVar.SysPara.EnabledBrand)
                {
                    strSQL += " left join brand on brand.brand_id=goods.brand_id ";
                }
                // qty<0 picks the stock-out rows. Ordering by sort_id restores the saved line
                // order, with row_id breaking ties.
                strSQL = strSQL + " where stock_io.voucher_id=" + strID + " and stock_io.voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_TRANSFER + " and stock_io.qty<0 and goods.owner_id = " + gVar.gstrOwnerID + " order by stock_io.sort_id asc,stock_io.row_id asc ";

                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                dbRead = myCommand.ExecuteReader();

                // SN numbering restarts for the loaded lines. For example, three rows get SN 1, 2
                // and 3, and mintSN ends at 3, so the next added line gets 4.
                mintSN = 0;
                while (dbRead.Read())
                {
                    GoodsChoseClass colOJ = new GoodsChoseClass();
                    mintSN++;
                    colOJ.MaxLengthQty = sysFun.GetMaxLengthQty();

                    // DetailID holds the stock-out row id. A non-empty DetailID marks a line as
                    // already saved, which the remove, replace and update paths rely on.
                    colOJ.DetailID = dbRead["row_id"].ToString();
                    colOJ.SN = mintSN.ToString();
                    colOJ.GoodsID = dbRead["goods_id"].ToString();
                    if (gVar.SysPara.EnabledBrand)
                    {
                        colOJ.BrandName = dbRead["brand_name"].ToString();
                    }
                    colOJ.GoodsCode = dbRead["goods_code"].ToString();
                    colOJ.Barcode = dbRead["barcode"].ToString();
                    colOJ.GoodsName = dbRead["goods_name"].ToString();
                    colOJ.Model = dbRead["model"].ToString();
                    colOJ.Spec = dbRead["spec"].ToString();
                    colOJ.Category = dbRead["category_name"].ToString();
                    colOJ.TrackInventory = int.Parse(dbRead["track_inventory"].ToString());

                    colOJ.EnabledBatchNo = false;
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        if (int.Parse(dbRead["enabled_batch_no"].ToString()) == 1)
                        {
                            colOJ.EnabledBatchNo = true;
                        }
                    }
                    colOJ.BatchID = null;
                    colOJ.BatchNo = null;
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        // batch_no is null when the row has no batch (left join), so BatchID and
                        // BatchNo stay null.
                        if (!(dbRead["batch_no"] is DBNull))
                        {
                            colOJ.BatchID = dbRead["batch_id"].ToString();
                            colOJ.BatchNo = dbRead["batch_no"].ToString();
                        }
                    }
                    // Expiration data is read only for goods that use batches, and only when
                    // expiration tracking put those columns into the query.
                    if ((colOJ.EnabledBatchNo) && (gVar.SysPara.EnabledExpirationDate))
                    {
                        if (!(dbRead["expiration_date"] is DBNull))
                        {
                            colOJ.ExpirationDate = Convert.ToDateTime(dbRead["expiration_date"].ToString());
                        }
                        colOJ.DisplayedExpirationDate = dbRead["displayed_expiration_date"].ToString();
                    }
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (!(dbRead["goods_udf1"] is DBNull))
                        {
                            colOJ.UDF1 = dbRead["goods_udf1"].ToString();
                        }
                        if (!(dbRead["goods_udf2"] is DBNull))
                        {
                            colOJ.UDF2 = dbRead["goods_udf2"].ToString();
                        }
                        if (!(dbRead["goods_udf3"] is DBNull))
                        {
                            colOJ.UDF3 = dbRead["goods_udf3"].ToString();
                        }
                        if (!(dbRead["goods_udf4"] is DBNull))
                        {
                            colOJ.UDF4 = dbRead["goods_udf4"].ToString();
                        }
                        if (!(dbRead["goods_udf5"] is DBNull))
                        {
                            colOJ.UDF5 = dbRead["goods_udf5"].ToString();
                        }
                    }
                    colOJ.SmallUnitID = dbRead["small_unit_id"].ToString();
                    colOJ.SmallUnitName = dbRead["small_unit_name"].ToString();
                    // Single-unit goods get a conversion rate of 1 and no big unit. For
                    // double-unit goods the stored rate is rounded to the configured decimals.
                    if (int.Parse(dbRead["enabled_double_units"].ToString()) == 0)
                    {
                        colOJ.EnabledDoubleUnits = false;
                        colOJ.BigUnitID = null;
                        colOJ.BigUnitName = null;
                        colOJ.UnitConversionRate = 1;
                    }
                    else
                    {
                        colOJ.EnabledDoubleUnits = true;
                        colOJ.BigUnitID = dbRead["big_unit_id"].ToString();
                        colOJ.BigUnitName = dbRead["big_unit_name"].ToString();
                        colOJ.UnitConversionRate = gFun.MyRound(decimal.Parse(dbRead["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                    }

                    // The stored unit decides the shown unit name: matching the small unit id
                    // means small unit, and any other id is treated as the big unit.
                    colOJ.UnitID = dbRead["unit_id"].ToString();
                    if (colOJ.UnitID.Equals(colOJ.SmallUnitID))
                    {
                        colOJ.UnitName = colOJ.SmallUnitName;
                        colOJ.UsingSmallUnit = true;
                    }
                    else
                    {
                        colOJ.UnitName = colOJ.BigUnitName;
                        colOJ.UsingSmallUnit = false;
                    }

                    // abs_qty is the positive value of the stock-out quantity. For example, a
                    // stored -12.5 becomes 12.5 and is then rounded to QtyDP places.
                    strQty = gFun.MyRound(decimal.Parse(dbRead["abs_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                    colOJ.QTY = strQty;

                    colOJ.Remark = dbRead["remark"].ToString();
                    
                    // View mode disables row editing, which also hides the unit-switch icon below.
                    colOJ.IsEnabled = !(mintOPType == gConst.OP_TYPE_VIEW);
                    // IsNewAdded false makes SaveDetail update these rows instead of inserting
                    // them.
                    colOJ.IsNewAdded = false;
                    if ((colOJ.EnabledDoubleUnits) && (colOJ.IsEnabled))
                    {
                        colOJ.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        colOJ.IsVisibleForSwitchUnitIcon = false;
                    }

                    // Warehouse of the stock-out row; ReadInventory later overwrites it with the
                    // currently selected source warehouse.
                    colOJ.WarehouseID = dbRead["warehouse_id"].ToString();

                    this.mcolGoodsChose.Add(colOJ);
                }
                // Row numbers feed the saved order, because SaveDetail writes RowNo as sort_id.
                sysFun.UpdateAllRowNo(this.mcolGoodsChose);
                // The reader is closed here, and not only in finally, because the steps below run
                // further queries.
                if (dbRead != null)
                {
                    if (!dbRead.IsClosed)
                    {
                        dbRead.Close();
                    }
                    dbRead = null;
                }
                // The snapshot is taken before stock is read, so it holds the lines as stored.
                this.mcolGoodsOriginal = sysFun.CopymcolGoodsChose(this.mcolGoodsChose);
                // Reads stock for every line in both warehouses and overwrites any cached values.
                this.ReadInventory(true, true, true, true, false);
                // This runs after the lines are loaded; GetRowIDStockIn depends on the list it
                // builds.
                this.LoadAllRowIDOfGoods(strID, blnNeedCloseCnn);
                this.SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dbRead != null)
                {
                    if (!dbRead.IsClosed)
                    {
                        dbRead.Close();
                    }
                    dbRead = null;
                }
            }
        }

        /// <summary>
        /// Collects every stock_io row of the voucher, stock-out and stock-in alike, in row_id
        /// order. SaveDetail writes each line's stock-out row just before its stock-in row, so
        /// among this voucher's rows the stock-in row follows its partner in this list.
        /// </summary>
        private void LoadAllRowIDOfGoods(string strID, bool blnNeedCloseCnn)
        {
            MySqlDataReader dbRead = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }
                this.mcolGoodsAll.Clear();

                MySqlCommand myCommand = new MySqlCommand("select distinct *  from  stock_io  where voucher_id=" + strID + " and voucher_type_id=" + gConst.DOC_TYPE_INVENTORY_TRANSFER + " and owner_id = " + gVar.gstrOwnerID + " order by row_id asc", MysqlClass.Connection);
                myCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                dbRead = myCommand.ExecuteReader();

                // Only ids are kept; the displayed line data comes from LoadDetail.
                while (dbRead.Read())
                {
                    GoodsChoseClass colOJ = new GoodsChoseClass();
                    colOJ.DetailID = dbRead["row_id"].ToString();
                    colOJ.GoodsID = dbRead["goods_id"].ToString();
                    colOJ.UnitID = dbRead["unit_id"].ToString();

                    this.mcolGoodsAll.Add(colOJ);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dbRead != null)
                {
                    if (!dbRead.IsClosed)
                    {
                        dbRead.Close();
                    }
                    dbRead = null;
                }
            }
        }

        /// <summary>
        /// Finds the stock-in row paired with a stock-out row id by taking the next entry in
        /// mcolGoodsAll. For example, with rows 101 (out), 102 (in), 103 (out) and 104 (in), id 101
        /// gives 102. It returns null when the id is not in the list, for instance for lines added
        /// since the last load.
        /// </summary>
        private string GetRowIDStockIn(string strRowIDStockOut)
        {
            string strRowID = null;

            try
            {
                for (int i = 0; i < this.mcolGoodsAll.Count; i++)
                {
                    if (this.mcolGoodsAll[i].DetailID.Equals(strRowIDStockOut))
                    {
                        strRowID = this.mcolGoodsAll[i + 1].DetailID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            

            return strRowID;
        }

        /// <summary>
        /// Loads the goods_transfer header into the header controls: voucher number, handler, date
        /// and time, description and stored total. The previous voucher time is kept in
        /// mstrOldDateTime. The warehouse combos are set only after the reader is closed, because
        /// setting them raises the selection handlers, which call ReadInventory.
        /// </summary>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
        {
            string strWarehouseFrom = null;
            string strWarehouseTo = null;
            MySqlDataReader dbRead = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }
                MySqlCommand myCommand = new MySqlCommand("select *,date(voucher_date) as voucher_date_short  from goods_transfer  where row_id=" + strID, MysqlClass.Connection);
                myCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                dbRead = myCommand.ExecuteReader();

                if (dbRead.Read())
                {
                    this.txtVoucherNo.Text = dbRead["voucher_no"].ToString();
                    strWarehouseFrom = dbRead["warehouse_id_from"].ToString();
                    strWarehouseTo = dbRead["warehouse_id_to"].ToString();
                    this.cboHandleBy.SelectedValue = dbRead["handled_by_id_from"].ToString();
                    // The date picker gets only the date part, while the hour, minute and second
                    // combos get the full timestamp.
                    this.dateVoucher.SelectedDate = Convert.ToDateTime(dbRead["voucher_date_short"]);

                    DateTime dateVoucher = Convert.ToDateTime(dbRead["voucher_date"]);
                    gFun.ShowTime(cboHour, cboMinute, cboSecond, dateVoucher);
                    mstrOldDateTime = gFun.FormatDateTime(dateVoucher, false, false);
                    this.txtDesc.Text = dbRead["description"].ToString();
                    // The total shown is the stored value rounded to QtyDP; UpdateTotalQty
                    // recomputes it once lines change.
                    this.txtTotalQty.Text = gFun.MyRound(decimal.Parse(dbRead["total_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                }
                if (dbRead != null)
                {
                    if (!dbRead.IsClosed)
                    {
                        dbRead.Close();
                    }
                    dbRead = null;

                }
                // If no header row was found, both values stay null and the combos lose their
                // selection.
                this.cboWarehouseFrom.SelectedValue = strWarehouseFrom;
                this.cboWarehouseTo.SelectedValue = strWarehouseTo;                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dbRead != null)
                {
                    if (!dbRead.IsClosed)
                    {
                        dbRead.Close();
                    }
                    dbRead = null;
                }
            }
        }


        /// <summary>
        /// Line count as reported by sysFun.GetTotalRows, the same figure shown in txtTotalRows.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(this.mcolGoodsChose);
        }

        /// <summary>
        /// Adds goods strGoodsID as a line, or merges it into an existing one, and returns true
        /// when handled. For duplicates: if the settings allow the same item twice, the user is
        /// asked, unless blnShowMsgIfExist is false, and No cancels. Otherwise a popup pick is
        /// rejected and any other add raises the existing quantity by decQtyToAdd. A new line is
        /// read from goods with its units, batch and user-defined fields, then replaces the popup
        /// row, fills the trailing empty row, or is appended.
        /// </summary>
        public bool AddToCart(string strGoodsID, decimal decQtyToAdd = 1m, bool blnSpecifyUnit = false, int intIsUsingSU = (int)gVar.IsUsingSU.SmallUnit, bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            string strWarehouseIDfrom = null;
            int i, intIndex = -1;
            MySqlDataReader dbRead = null;
            bool blnResult = false;

            try
            {
                if (this.cboWarehouseFrom.SelectedValue != null)
                {
                    strWarehouseIDfrom = this.cboWarehouseFrom.SelectedValue.ToString();
                }
                // Only the first existing line with the same goods id is considered.
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if ((this.mcolGoodsChose[i].GoodsID != null) && (this.mcolGoodsChose[i].GoodsID.Equals(strGoodsID)))
                    {
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            // With the prompt suppressed the condition fails at its first test, so
                            // the loop breaks and a second line for the same goods is added
                            // without asking.
                            if ((blnShowMsgIfExist) &&
                                (MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" + gFun.ReadTextFromLanguage("30213") +
                                    this.mcolGoodsChose[i].GoodsCode + "\n" + gFun.ReadTextFromLanguage("10072") + this.mcolGoodsChose[i].GoodsName, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No))
                            {                             
                                return false;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A pick from the search popup replaces a row, so merging quantities
                            // does not apply and the pick is refused with a message.
                            if (blnIsFromPopup)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                                return false;
                            }
                            else
                            {
                                if ((this.mcolGoodsChose[i].QTY != null) && (this.mcolGoodsChose[i].QTY.Length > 0))
                                {
                                    // For example, an existing QTY of 2 plus decQtyToAdd 1 gives
                                    // 3. This path returns before stock is re-read or
                                    // mblnNeedToRefreshTotalQTY is set; txtKeywords_KeyDown calls
                                    // UpdateTotalQty itself afterwards.
                                    decimal decQtyNew = decimal.Parse(this.mcolGoodsChose[i].QTY) + decQtyToAdd;
                                    this.mcolGoodsChose[i].QTY = decQtyNew.ToString();
                                }
                                return true;
                            }
                        }
                    }
                }
                // A popup pick replaces the row whose goods-name cell last had focus, found by its
                // SN.
                if ((blnIsFromPopup) && (mintSNPopup >= 0))
                {
                    intIndex = sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, mintSNPopup.ToString());
                }

                // This query selects the user-defined, brand and category columns whatever the
                // settings, so the user-defined fields can be read unconditionally below.
                MySqlCommand myCommand = new MySqlCommand("select goods.*, goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name, brand.brand_name, goods_category.category_name,goods.track_inventory from  goods  left join unit as unit_s on unit_s.unit_id=goods.small_unit_id  left join unit as unit_b on unit_b.unit_id=goods.big_unit_id  left join brand on brand.brand_id=goods.brand_id  left join goods_category on goods_category.category_id=goods.category_id  where goods_id=" + strGoodsID, MysqlClass.Connection);
                myCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                dbRead = myCommand.ExecuteReader();

                if (dbRead.Read())
                {
                    GoodsChoseClass colOJ = new GoodsChoseClass();                    
                    // The new line takes the next serial number.
                    mintSN++;
                    colOJ.MaxLengthQty = sysFun.GetMaxLengthQty();
                    // A null DetailID marks the line as never saved.
                    colOJ.DetailID = null;
                    colOJ.SN = mintSN.ToString();
                    colOJ.GoodsID = strGoodsID;
                    if (gVar.SysPara.EnabledBrand)
                    {
                        colOJ.BrandName = dbRead["brand_name"].ToString();
                    }
                    colOJ.Barcode = dbRead["barcode"].ToString();
                    colOJ.GoodsCode = dbRead["goods_code"].ToString();
                    colOJ.Barcode = dbRead["barcode"].ToString();
                    colOJ.GoodsName = dbRead["goods_name"].ToString();
                    colOJ.Model = dbRead["model"].ToString();
                    colOJ.Spec = dbRead["spec"].ToString();
                    colOJ.Category = dbRead["category_name"].ToString();
                    colOJ.Remark = dbRead["remark"].ToString();
                    colOJ.SmallUnitID = dbRead["small_unit_id"].ToString();
                    colOJ.SmallUnitName = dbRead["small_unit_name"].ToString();
                    colOJ.TrackInventory = int.Parse(dbRead["track_inventory"].ToString());

                    if (int.Parse(dbRead["enabled_double_units"].ToString()) == 0)
                    {
                        colOJ.EnabledDoubleUnits = false;
                        colOJ.BigUnitID = null;
                        colOJ.BigUnitName = null;
                        colOJ.UnitConversionRate = 1;
                    }
                    else
                    {
                        colOJ.EnabledDoubleUnits = true;
                        colOJ.BigUnitID = dbRead["big_unit_id"].ToString();
                        colOJ.BigUnitName = dbRead["big_unit_name"].ToString();
                        colOJ.UnitConversionRate = gFun.MyRound(decimal.Parse(dbRead["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                    }
                    // Unit choice: the small or big unit as requested when blnSpecifyUnit is set,
                    // otherwise always the small unit.
                    if (blnSpecifyUnit)
                    {
                        if (intIsUsingSU == (int)gVar.IsUsingSU.SmallUnit)
                        {
                            colOJ.UnitID = colOJ.SmallUnitID;
                            colOJ.UnitName = colOJ.SmallUnitName;
                        }
                        else
                        {
                            colOJ.UnitID = colOJ.BigUnitID;
                            colOJ.UnitName = colOJ.BigUnitName;
                        }
                        colOJ.UsingSmallUnit = (intIsUsingSU == (int)gVar.IsUsingSU.SmallUnit);
                    }
                    else
                    {
                        colOJ.UnitID = colOJ.SmallUnitID;
                        colOJ.UnitName = colOJ.SmallUnitName;
                        colOJ.UsingSmallUnit = true;
                    }

                    // A new line starts with the requested quantity, 1 by default, counted in the
                    // chosen unit.
                    colOJ.QTY = decQtyToAdd.ToString();
                    colOJ.IsEnabled = true;
                    // IsNewAdded makes SaveDetail insert this line, even in edit mode.
                    colOJ.IsNewAdded = true;
                    if ((colOJ.EnabledDoubleUnits) && (colOJ.IsEnabled))
                    {
                        colOJ.IsVisibleForSwitchUnitIcon = true;
                    }
                    else
                    {
                        colOJ.IsVisibleForSwitchUnitIcon = false;
                    }
                    colOJ.EnabledBatchNo = false;
                    
                    if (gVar.SysPara.EnabledBatchNo)
                    {
                        if (int.Parse(dbRead["enabled_batch_no"].ToString()) == 1)
                        {
                            colOJ.EnabledBatchNo = true;
                        }
                        // When a parsed GS1 code came with the scan and GS1 support is on, its
                        // batch number and expiration dates prefill the line.
                        if ((oGS1 != null) && (gVar.SysPara.enabled_gs1_databar_expanded_composite))
                        {
                            colOJ.BatchNo = oGS1.BatchNo;
                            colOJ.DisplayedExpirationDate = oGS1.DisplayedExpirationDate;
                            colOJ.ExpirationDate = oGS1.ExpirationDate;
                        }
                    }
                    if (!(dbRead["goods_udf1"] is DBNull))
                    {
                        colOJ.UDF1 = dbRead["goods_udf1"].ToString();
                    }
                    if (!(dbRead["goods_udf2"] is DBNull))
                    {
                        colOJ.UDF2 = dbRead["goods_udf2"].ToString();
                    }
                    if (!(dbRead["goods_udf3"] is DBNull))
                    {
                        colOJ.UDF3 = dbRead["goods_udf3"].ToString();
                    }
                    if (!(dbRead["goods_udf4"] is DBNull))
                    {
                        colOJ.UDF4 = dbRead["goods_udf4"].ToString();
                    }
                    if (!(dbRead["goods_udf5"] is DBNull))
                    {
                        colOJ.UDF5 = dbRead["goods_udf5"].ToString();
                    }
                    // The line is stamped with the current source warehouse, which ReadInventory
                    // also reapplies.
                    colOJ.WarehouseID = strWarehouseIDfrom;
                    if (blnIsFromPopup)
                    {
                        // Replacing an already saved line in edit mode queues its stock-out row
                        // and paired stock-in row for deletion. The replacement line is then
                        // inserted as new on save.
                        if ((mintOPType == gConst.OP_TYPE_EDIT) && (this.mcolGoodsChose[intIndex].GoodsID != null) && (this.mcolGoodsChose[intIndex].DetailID != null) && (this.mcolGoodsChose[intIndex].DetailID.Length > 0))
                        {
                            this.mcolGoodsRemove.Add(this.mcolGoodsChose[intIndex]);
                            string strDetailIDIn = GetRowIDStockIn(this.mcolGoodsChose[intIndex].DetailID);
                            if (strDetailIDIn != null)
                            {
                                GoodsChoseClass colOJIn = new GoodsChoseClass();
                                colOJIn.DetailID = strDetailIDIn;
                                this.mcolGoodsRemove.Add(colOJIn);
                            }
                        }
                        this.mcolGoodsChose[intIndex] = colOJ;
                    }
                    else
                    {
                        // A trailing placeholder row (null GoodsID) is reused instead of appending
                        // after it.
                        if ((this.mcolGoodsChose.Count > 0) && (this.mcolGoodsChose[this.mcolGoodsChose.Count - 1].GoodsID == null))
                        {
                            this.mcolGoodsChose[this.mcolGoodsChose.Count - 1] = colOJ;
                        }
                        else
                        {
                            this.mcolGoodsChose.Add(colOJ);
                        }
                    }
                    this.txtTotalRows.Text = sysFun.GetTotalRows(this.mcolGoodsChose).ToString();

                    sysFun.UpdateAllRowNo(this.mcolGoodsChose);                    
                    // The reader is closed before ReadInventory issues its own queries.
                    if ((dbRead != null) && (!dbRead.IsClosed))
                    {
                        dbRead.Close();
                    }
                    // Refreshes stock for this goods id only, in both warehouses.
                    this.ReadInventory(true, true, true, true, true, int.Parse(strGoodsID));
                    SetVisibleBatchNo();
                }

                // This is also reached when no goods row was found, so an unknown id still returns
                // true without adding a line.
                this.mblnNeedToRefreshTotalQTY = true;
                blnResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if ((dbRead != null) && (!dbRead.IsClosed))
                {
                    dbRead.Close();
                }
                // Runs even after an exception and scrolls the grid to the last row.
                sysFun.DatagridScrollIntoRow(this.grd, this.mcolGoodsChose.Count - 1, false);
            }

            return blnResult;
        }

        /// <summary>
        /// Applies a batch selection (oDS) to the line at intIndex through
        /// sysFun.HandleSelectBatchNo, which receives mintSN by reference and so may advance it.
        /// When two or more batches were checked, the row count, row numbers and scroll position
        /// are refreshed here as well.
        /// </summary>
        public bool AddBatchNo(int intIndex, int intTotalChecked, DataSet oDS)
        {
            bool blnResult = false;
            try
            {
                sysFun.HandleSelectBatchNo(this.mcolGoodsChose, intIndex, oDS, ref this.mintSN);
                if (intTotalChecked >= 2)
                {
                    this.txtTotalRows.Text = sysFun.GetTotalRows(this.mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(this.mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(this.grd, this.mcolGoodsChose.Count - 1, false);
                }
                blnResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnResult;
        }

        /// <summary>
        /// First hides every batch column and the batch-sync checkbox. They are shown again if
        /// batch tracking is on and at least one goods line uses batches; the expiration column
        /// also needs expiration tracking.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            int i;
            bool blnHasBatchNo = false;

            try
            {
                this.chkSynBatchNo.Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;
                this.grd.Columns[INDEX_BATCH_NO_INVENTORY_WAREHOUSE_TO].Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo)
                {
                    for (i = 0; i < this.mcolGoodsChose.Count; i++)
                    {
                        if ((this.mcolGoodsChose[i].GoodsID != null) && (this.mcolGoodsChose[i].EnabledBatchNo))
                        {
                            blnHasBatchNo = true;
                            break;
                        }
                    }
                    if (blnHasBatchNo)
                    {
                        this.chkSynBatchNo.Visibility = Visibility.Visible;
                        this.grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            this.grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                        }
                        this.grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
                        this.grd.Columns[INDEX_BATCH_NO_INVENTORY_WAREHOUSE_TO].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Saves with a success message and cursor reset, flagged as save-and-new so that an add
        /// clears the form afterwards.
        /// </summary>
        private void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            Save(true, true, true, false);
        }

        /// <summary>
        /// Empties the lines, optionally seeds one placeholder row, and clears the total and the
        /// description. mintSN is set to zero after the placeholder row is added.
        /// </summary>
        private void ClearData(bool blnAddEmptyRow = true)
        {
            try
            {
                this.mcolGoodsChose.Clear();
                if (blnAddEmptyRow)
                {
                    sysFun.AddEmptyGoodsItem(this.mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, this.txtTotalRows);
                }
                this.txtTotalQty.Text = "0";
                this.txtDesc.Text = "";
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the row count and the total quantity from the lines. Quantities are summed as
        /// entered, whatever their unit; for example 2 big units and 3.5 small units give 5.5,
        /// rounded to QtyDP. Rows without goods or with a blank quantity are skipped, while a
        /// non-numeric quantity throws and is reported in a message box.
        /// </summary>
        private void UpdateTotalQty()
        {
            int i;
            decimal decQty = 0;

            try
            {
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if ((this.mcolGoodsChose[i].GoodsID != null) && (this.mcolGoodsChose[i].QTY != null) && (this.mcolGoodsChose[i].QTY.Trim().Length > 0))
                    {
                        decQty = decQty + decimal.Parse(this.mcolGoodsChose[i].QTY);
                    }
                }
                this.txtTotalRows.Text = sysFun.GetTotalRows(this.mcolGoodsChose).ToString();
                this.txtTotalQty.Text = gFun.MyRound(decQty, gVar.SysPara.QtyDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the goods picker modally, giving it the keywords, the source warehouse and the
        /// current line count. AddToCart sets mblnNeedToRefreshTotalQTY, so if goods were added
        /// while the dialog was open the total is recomputed once after it closes.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID = null;

            try
            {
                if (this.cboWarehouseFrom.SelectedValue != null)
                {
                    strWarehouseID = this.cboWarehouseFrom.SelectedValue.ToString();
                }

                int intTotalGoodsSelected = 0;
                // An empty row-count box counts as zero lines.
                if (this.txtTotalRows.Text.Length > 0)
                {
                    intTotalGoodsSelected = int.Parse(this.txtTotalRows.Text);
                }

                GoodsFolder.SelectGoodsWindow oSelectGoodsWindow = new GoodsFolder.SelectGoodsWindow();
                oSelectGoodsWindow.Owner = Window.GetWindow(this);
                oSelectGoodsWindow.ReceiveData(this, gConst.MSG_ID_INVENTORY_TRANSFER, intTotalGoodsSelected, strKeywords, strWarehouseID);
                oSelectGoodsWindow.ShowDialog();

                if (this.mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotalQty();
                    this.mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(this.txtKeywords.Text.Trim());
        }

        /// <summary>
        /// When the sync checkbox is ticked, copies decNewQTY to every other enabled goods line;
        /// the edited line strSN keeps its own text. The totals are recomputed in either case.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                int i;

                if (this.chkSynQTY.IsChecked == true)
                {
                    for (i = 0; i < this.mcolGoodsChose.Count; i++)
                    {
                        if ((this.mcolGoodsChose[i].GoodsID != null) && (this.mcolGoodsChose[i].IsEnabled) && (!this.mcolGoodsChose[i].SN.Equals(strSN)))
                        {
                            this.mcolGoodsChose[i].QTY = decNewQTY.ToString();
                        }
                    }
                }                

                UpdateTotalQty();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles live quantity edits. It acts only while a quantity cell has focus and the text
        /// is a complete decimal. Empty text, a lone minus sign or other partial input returns
        /// early, so typing '-' then '5' syncs only once '-5' arrives.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!this.mblnFocusQty)
                {
                    return;
                }

                TextBox txtQtyGrid = sender as TextBox;
                string strQty = txtQtyGrid.Text.Trim().ToString();
                if (strQty.Length <= 0)
                {
                    return;
                }

                if (strQty.Equals("-"))
                {
                    return;
                }

                if (!gFun.IsDecimal(strQty))
                {
                    return;
                }

                // Tag holds the row's SN. The value is rounded to QtyDP before syncing; for
                // example 1.23456 with two places becomes 1.23.
                string strSN = txtQtyGrid.Tag.ToString();
                decimal decNewQTY = gFun.MyRound(decimal.Parse(strQty), gVar.SysPara.QtyDP);
                UpdateQty(strSN, decNewQTY);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fills the stock columns: InventoryWarehouseFrom and InventoryWarehouseTo per line, and
        /// the batch stock fields per batch. A first pass builds comma-separated goods and batch id
        /// lists for each side; a line is included when its side must be refreshed or its cached
        /// value is empty, and with blnSpecifyGoods only lines of intCurGoodsID count. A second
        /// pass queries each list once, source then destination, and formats the stock in each
        /// line's current unit.
        /// </summary>
        private void ReadInventory(bool blnGetSrcWarehouseInventory, bool blnNeedRefreshSrcWarehouse, bool blnGetDstWarehouseInventory, bool blnNeedRefreshDstWarehouse, bool blnSpecifyGoods=false, int intCurGoodsID=-1)
        {
            int i, j, k, intGoodsID;
            string strProductID = "", strGoodsIDSrc = "", strGoodsIDDst="";
            string strBatchID = "";
            string strBatchIDSrc = "";
            string strBatchIDDst = "";
            string strInventory;
            bool blnNeedToRead, blnSpecifyThisGoods, blnNeedToReadBatchNo;
            DataTable oDtable = null;
            decimal decQty;
            string strSrcWarehouseID = null;
            string strDstWarehouseID = null;

            try
            {

                // With no lines there is nothing to read; returning here also skips the wait
                // cursor.
                if (this.mcolGoodsChose.Count == 0)
                {
                    return;
                }

                // The finally block restores the cursor on every exit, including the early return
                // below.
                Mouse.OverrideCursor = Cursors.Wait;
                if (this.cboWarehouseFrom.SelectedValue != null)
                {
                    strSrcWarehouseID = this.cboWarehouseFrom.SelectedValue.ToString();
                }
                if (this.cboWarehouseTo.SelectedValue != null)
                {
                    strDstWarehouseID = this.cboWarehouseTo.SelectedValue.ToString();
                }
                // At least one warehouse must be chosen. With only one chosen, the other side's
                // lists stay empty and its query is skipped.
                if ((strSrcWarehouseID == null) && (strDstWarehouseID==null))
                {
                    return;
                }

                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].GoodsID != null)
                    {
                        // Every goods line is stamped with the source warehouse, even when
                        // blnGetSrcWarehouseInventory is false.
                        this.mcolGoodsChose[i].WarehouseID = strSrcWarehouseID;
                        //read src
                        if ((strSrcWarehouseID!=null) && (blnGetSrcWarehouseInventory))
                        {
                            // The refresh flag forces a read; otherwise only lines without cached
                            // source stock are read.
                            if (blnNeedRefreshSrcWarehouse)
                            {
                                blnNeedToRead = true;
                            }
                            else
                            {
                                if (this.mcolGoodsChose[i].InventoryWarehouseFrom == null)
                                {
                                    blnNeedToRead = true;
                                }
                                else
                                {
                                    blnNeedToRead = false;
                                }
                            }
                            if (blnNeedToRead)
                            {
                                blnSpecifyThisGoods = false;
                                // With blnSpecifyGoods only the given goods id is listed; for
                                // example intCurGoodsID 7 skips lines for goods 5 and 9.
                                if (blnSpecifyGoods)
                                {
                                    if (int.Parse(this.mcolGoodsChose[i].GoodsID) == intCurGoodsID)
                                    {
                                        blnSpecifyThisGoods = true;
                                    }
                                }
                                else
                                {
                                    blnSpecifyThisGoods = true;
                                }
                                if (blnSpecifyThisGoods)
                                {
                                    if (strGoodsIDSrc.Length > 0)
                                    {
                                        strGoodsIDSrc += ",";
                                    }
                                    strGoodsIDSrc += this.mcolGoodsChose[i].GoodsID;
                                }
                            }

                            blnNeedToReadBatchNo = false;
                            // Batch stock is needed only for batch goods that already have a batch
                            // number.
                            if ((gVar.SysPara.EnabledBatchNo) && (this.mcolGoodsChose[i].EnabledBatchNo) && (this.mcolGoodsChose[i].BatchNo != null))
                            {
                                if (blnNeedRefreshSrcWarehouse)
                                {
                                    blnNeedToReadBatchNo = true;
                                }
                                else
                                {
                                    if (this.mcolGoodsChose[i].BatchNoInventory == null)
                                    {
                                        blnNeedToReadBatchNo = true;
                                    }
                                    else
                                    {
                                        blnNeedToReadBatchNo = false;
                                    }
                                }
                            }
                            if (blnNeedToReadBatchNo)
                            {
                                if (strBatchIDSrc.Length > 0)
                                {
                                    strBatchIDSrc += ",";
                                }
                                // A line with a typed batch number but no id gets the id looked up
                                // from goods and batch number before it joins the list.
                                if ((this.mcolGoodsChose[i].BatchID == null) && (this.mcolGoodsChose[i].BatchNo != null))
                                {
                                    this.mcolGoodsChose[i].BatchID = sysFun.GetBatchID(this.mcolGoodsChose[i].GoodsID, this.mcolGoodsChose[i].BatchNo);
                                }
                                strBatchIDSrc += this.mcolGoodsChose[i].BatchID;
                            }
                        }

                        //read dst
                        if ((strDstWarehouseID != null) && (blnGetDstWarehouseInventory))
                        {
                            // Same rule for the destination: a forced refresh, or an empty cached
                            // destination stock, triggers a read.
                            if (blnNeedRefreshDstWarehouse)
                            {
                                blnNeedToRead = true;
                            }
                            else
                            {
                                if (this.mcolGoodsChose[i].InventoryWarehouseTo == null)
                                {
                                    blnNeedToRead = true;
                                }
                                else
                                {
                                    blnNeedToRead = false;
                                }
                            }
                            if (blnNeedToRead)
                            {
                                blnSpecifyThisGoods = false;
                                if (blnSpecifyGoods)
                                {
                                    if (int.Parse(this.mcolGoodsChose[i].GoodsID) == intCurGoodsID)
                                    {
                                        blnSpecifyThisGoods = true;
                                    }
                                }
                                else
                                {
                                    blnSpecifyThisGoods = true;
                                }
                                if (blnSpecifyThisGoods)
                                {
                                    if (strGoodsIDDst.Length > 0)
                                    {
                                        strGoodsIDDst += ",";
                                    }
                                    strGoodsIDDst += this.mcolGoodsChose[i].GoodsID;
                                }
                            }

                            blnNeedToReadBatchNo = false;
                            // Same batch test as for the source, but checked against the
                            // destination's cached batch stock.
                            if ((gVar.SysPara.EnabledBatchNo) && (this.mcolGoodsChose[i].EnabledBatchNo) && (this.mcolGoodsChose[i].BatchNo != null))
                            {
                                if (blnNeedRefreshDstWarehouse)
                                {
                                    blnNeedToReadBatchNo = true;
                                }
                                else
                                {
                                    if (this.mcolGoodsChose[i].BatchNoInventoryWarehouseTo == null)
                                    {
                                        blnNeedToReadBatchNo = true;
                                    }
                                    else
                                    {
                                        blnNeedToReadBatchNo = false;
                                    }
                                }
                            }
                            if (blnNeedToReadBatchNo)
                            {
                                if (strBatchIDDst.Length > 0)
                                {
                                    strBatchIDDst += ",";
                                }
                                if ((this.mcolGoodsChose[i].BatchID == null) && (this.mcolGoodsChose[i].BatchNo != null))
                                {
                                    this.mcolGoodsChose[i].BatchID = sysFun.GetBatchID(this.mcolGoodsChose[i].GoodsID, this.mcolGoodsChose[i].BatchNo);
                                }
                                strBatchIDDst += this.mcolGoodsChose[i].BatchID;
                            }
                        }
                    }
                }

                // Pass k=1 handles the source warehouse and k=2 the destination, each with the
                // lists built above.
                for (k = 1; k <= 2; k++)
                {
                    bool blnGetInventoryWarehouse;
                    string strWarehouseIDToQuery;
                    if (k == 1)
                    {
                        blnGetInventoryWarehouse = blnGetSrcWarehouseInventory;
                        strWarehouseIDToQuery = strSrcWarehouseID;
                        strProductID = strGoodsIDSrc;
                        strBatchID = strBatchIDSrc;
                    }
                    else
                    {
                        blnGetInventoryWarehouse = blnGetDstWarehouseInventory;
                        strWarehouseIDToQuery = strDstWarehouseID;
                        strProductID = strGoodsIDDst;
                        strBatchID = strBatchIDDst;
                    }
                    // Wraps the id list in parentheses before it goes to
                    // GetInventoryQtySuDataTable; for example '5,9' becomes '(5,9)'.
                    if (strProductID.Length > 0)
                    {
                        strProductID = "(" + strProductID + ")";
                    }

                    //read warehouse
                    if ((blnGetInventoryWarehouse) && (strWarehouseIDToQuery!=null) && (strProductID.Length>0))
                    {
                        // One query per side returns small-unit stock per goods id, and every line
                        // with that goods id receives the value.
                        oDtable = InventoryClass.GetInventoryQtySuDataTable(strWarehouseIDToQuery, strProductID, null, null, null, null, null, null, "1");
                        if (oDtable.Rows.Count > 0)
                        {
                            for (j = 0; j < oDtable.Rows.Count; j++)
                            {
                                intGoodsID = int.Parse(oDtable.Rows[j]["goods_id"].ToString());
                                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                                {
                                    if ((this.mcolGoodsChose[i].GoodsID != null) && (int.Parse(this.mcolGoodsChose[i].GoodsID) == intGoodsID))
                                    {
                                        decQty = decimal.Parse(oDtable.Rows[j]["inventory_qty_su"].ToString());
                                        // Small-unit lines show the number with thousands
                                        // separators; big-unit lines get it converted with the
                                        // line's conversion rate and unit names.
                                        if (this.mcolGoodsChose[i].UsingSmallUnit)
                                        {
                                            strInventory = gFun.Thousands(decQty, gVar.SysPara.QtyDP);
                                        }
                                        else
                                        {
                                            strInventory = InventoryClass.ConvertToLargeUnit(decQty, this.mcolGoodsChose[i].UnitConversionRate, this.mcolGoodsChose[i].SmallUnitName, this.mcolGoodsChose[i].BigUnitName);
                                        }
                                        if (k == 1)
                                        {
                                            this.mcolGoodsChose[i].InventoryWarehouseFrom = strInventory;
                                        }
                                        else
                                        {
                                            this.mcolGoodsChose[i].InventoryWarehouseTo = strInventory;
                                        }
                                    }
                                }
                            }
                        }

                        //read batch no
                        if ((gVar.SysPara.EnabledBatchNo) && (strBatchID.Length > 0))
                        {
                            // Batch stock uses the same goods list, narrowed by the batch ids.
                            oDtable = InventoryClass.GetInventoryQtySuDataTable(strWarehouseIDToQuery, strProductID, strBatchID, null, null, null, null, null, "1");
                            if (oDtable.Rows.Count > 0)
                            {
                                for (j = 0; j < oDtable.Rows.Count; j++)
                                {
                                    intGoodsID = int.Parse(oDtable.Rows[j]["goods_id"].ToString());
                                    for (i = 0; i < this.mcolGoodsChose.Count; i++)
                                    {
                                        if ((this.mcolGoodsChose[i].GoodsID != null) && (int.Parse(this.mcolGoodsChose[i].GoodsID) == intGoodsID))
                                        {
                                            // Each result row is applied only to the first line of
                                            // its goods id, and to no line if that first line does
                                            // not use batches.
                                            if (!this.mcolGoodsChose[i].EnabledBatchNo)
                                            {
                                                break;
                                            }
                                            decQty = decimal.Parse(oDtable.Rows[j]["inventory_qty_su"].ToString());
                                            if (this.mcolGoodsChose[i].UsingSmallUnit)
                                            {
                                                strInventory = gFun.Thousands(decQty, gVar.SysPara.QtyDP);
                                            }
                                            else
                                            {
                                                strInventory = InventoryClass.ConvertToLargeUnit(decQty, this.mcolGoodsChose[i].UnitConversionRate, this.mcolGoodsChose[i].SmallUnitName, this.mcolGoodsChose[i].BigUnitName);
                                            }
                                            if (k == 1)
                                            {
                                                this.mcolGoodsChose[i].BatchNoInventory = strInventory;
                                            }
                                            else
                                            {
                                                this.mcolGoodsChose[i].BatchNoInventoryWarehouseTo = strInventory;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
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
        /// Toggles the clicked line between its small and big unit; the line is found by the SN in
        /// the icon's Tag. The quantity number is kept as it is, so 3 small units become 3 big
        /// units. Totals and the stock display for that goods are then refreshed in the new unit.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intIndex = 0;
            try
            {
                MysqlClass.CloseCnn(false);

                string strUnitID, strUnitName, strSmallUnitID, strSmallUnitName, strBigUnitID, strBigUnitName;
                string strSN = (sender as Image).Tag.ToString();
                intIndex = 0;
                for (intIndex = 0; intIndex < this.mcolGoodsChose.Count; intIndex++)
                {
                    if ((this.mcolGoodsChose[intIndex].GoodsID != null) && (this.mcolGoodsChose[intIndex].SN.Equals(strSN)))
                    {
                        strUnitID = this.mcolGoodsChose[intIndex].UnitID;
                        strUnitName = this.mcolGoodsChose[intIndex].UnitName;
                        strSmallUnitID = this.mcolGoodsChose[intIndex].SmallUnitID;
                        strSmallUnitName = this.mcolGoodsChose[intIndex].SmallUnitName;
                        strBigUnitID = this.mcolGoodsChose[intIndex].BigUnitID;
                        strBigUnitName = this.mcolGoodsChose[intIndex].BigUnitName;

                        // Any unit other than the small one counts as big, so from there the
                        // toggle always returns to the small unit.
                        if (strUnitID.Equals(strSmallUnitID))
                        {
                            this.mcolGoodsChose[intIndex].UnitID = strBigUnitID;
                            this.mcolGoodsChose[intIndex].UnitName = strBigUnitName;
                            this.mcolGoodsChose[intIndex].UsingSmallUnit = false;
                        }
                        else
                        {
                            this.mcolGoodsChose[intIndex].UnitID = strSmallUnitID;
                            this.mcolGoodsChose[intIndex].UnitName = strSmallUnitName;
                            this.mcolGoodsChose[intIndex].UsingSmallUnit = true;
                        }
                        UpdateTotalQty();
                        ReadInventory(true, true, true, true, true, int.Parse(this.mcolGoodsChose[intIndex].GoodsID));
                        break;
                    }
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
        }

        /// <summary>
        /// Deletes the clicked line. In edit mode, a saved line's stock-out row and, if found, its
        /// stock-in row are queued in mcolGoodsRemove for deletion on save. If the pair is not
        /// found, a message names the goods code, but the line is still removed. A lone placeholder
        /// row cannot be removed, and removing the last line adds a fresh placeholder.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((this.mcolGoodsChose.Count == 1) && (this.mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }

                int i;
                string strSN = (sender as Image).Tag.ToString();
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if ((mintOPType==gConst.OP_TYPE_EDIT) && (this.mcolGoodsChose[i].GoodsID != null))
                        {
                            string strDetailID = this.mcolGoodsChose[i].DetailID;

                            if ((strDetailID != null) && (strDetailID.Length>0))
                            {
                                this.mcolGoodsRemove.Add(this.mcolGoodsChose[i]);
                                string strDetailIDNew;
                                GoodsChoseClass colOJ = new GoodsChoseClass();
                                //need remove stock-in and stock-out rows
                                strDetailIDNew = GetRowIDStockIn(strDetailID);
                                if (strDetailIDNew == null)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30285") + "\n" + gFun.ReadTextFromLanguage("30213") + this.mcolGoodsChose[i].GoodsCode);
                                }
                                else
                                {
                                    colOJ.DetailID = strDetailIDNew;
                                    this.mcolGoodsRemove.Add(colOJ);
                                }
                            }                      
                        }
                        this.mcolGoodsChose.RemoveAt(i);
                        if (this.mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(this.mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, this.txtTotalRows);
                        }
                        sysFun.UpdateAllRowNo(this.mcolGoodsChose);          
                        UpdateTotalQty();
                        // The batch columns may hide if the removed line was the only one using
                        // batches.
                        SetVisibleBatchNo();
                        break;
                    }
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the newest goods_transfer id created by the current user for this owner, or null
        /// on error. It is used after an add to learn the new record's id.
        /// </summary>
        private string GetIDAfterAdd()
        {
            string strID =null;
            try
            {
                strID = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from goods_transfer  where owner_id=" + gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID.ToString(), false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }

        /// <summary>
        /// The voucher number and time panels appear only for saved vouchers (edit or view). Add
        /// mode hides them because the number is assigned during save.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                switch (intOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        this.spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        this.spTime.Visibility = Visibility.Collapsed;
                        break;
                    case gConst.OP_TYPE_EDIT:
                    case gConst.OP_TYPE_VIEW:
                        this.spSaleVoucherNo.Visibility = Visibility.Visible;
                        this.spTime.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point after construction. It records the mode, loads the handler list, then
        /// prepares an empty add form or loads voucher strID for edit or view. In edit mode the
        /// change-detection fingerprint is taken right after loading, and panels and rights are
        /// applied last.
        /// </summary>
        public void ReceiveData(int intOPType, string strID, bool blnIsReturn = false)
        {
            try
            {
                // The mode is set before anything else because LoadDetail and the save paths read
                // mintOPType.
                mintOPType = intOPType;
                mstrID = null;
                EmployeeClass.cboLoadEmployee(this.cboHandleBy, gConst.MSG_ID_INVENTORY_TRANSFER, gConst.INI_EMPLOYEE, (intOPType == gConst.OP_TYPE_ADD), true);

                sysFun.SetSaveButtonContent(btnSaveAndNew, intOPType);

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    this.dateVoucher.SelectedDate = DateTime.Now;
                    EmployeeClass.SelectEmployeeByUser(this.cboHandleBy);
                    // Add mode starts with one placeholder row for typing a goods name.
                    sysFun.AddEmptyGoodsItem(this.mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, this.txtTotalRows);
                }
                else if ((mintOPType == gConst.OP_TYPE_EDIT) || (mintOPType == gConst.OP_TYPE_VIEW))
                {
                    mstrID = strID;
                    // Header first, then lines: the header selects the warehouses whose stock
                    // ReadInventory, called from LoadDetail, reads.
                    this.LoadBaseInfo(mstrID, false);
                    this.LoadDetail(mstrID, false);

                    if (mintOPType == gConst.OP_TYPE_EDIT)
                    {
                        // Baseline fingerprint that NeedSave later compares against.
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }

                SetCtrlsVisible(intOPType);
                Permission(intOPType);                
                this.txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Inserts or updates the goods_transfer header inside the caller's transaction, and
        /// returns the rows affected, or -1 after showing a message. Add inserts owner, warehouses,
        /// handler, number, date, description, total and creator. Edit updates the same fields
        /// except number and owner, plus modifier and time, for row mstrID.
        /// </summary>
        private int SaveGoodsTransfer(MySqlTransaction transaction, string strSrcWarehouseID, string strDstWarehouseID, string strHandledBy, string strVoucherNo, string strVoucherDate, string strDesc)
        {
            MySqlCommand myCommand;
            MySqlDataReader dbRead = null;
            int intRowAffected = 0;
            string sqlCommand = null;

            try
            {
                myCommand = new MySqlCommand();
                myCommand.CommandTimeout = gConst.TIMEOUT_CMD;
                myCommand.Connection = MysqlClass.Connection;

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    sqlCommand = "insert into goods_transfer(owner_id,warehouse_id_from,warehouse_id_to,handled_by_id_from,voucher_no,voucher_date,description,total_qty,created_by)value(@owner_id,@warehouse_id_from,@warehouse_id_to,@handled_by_id_from,@voucher_no,@voucher_date,@description,@total_qty,@created_by)";
                    myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@warehouse_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@warehouse_id_to", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@handled_by_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@voucher_no", MySqlDbType.VarString);
                    myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarString);
                    myCommand.Parameters.Add("@description", MySqlDbType.VarString);
                    myCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@created_by", MySqlDbType.Int32);

                    // Values are set by position, so they must follow the order in which the
                    // parameters were added.
                    myCommand.Parameters[0].Value = gVar.gstrOwnerID;
                    myCommand.Parameters[1].Value = strSrcWarehouseID;
                    myCommand.Parameters[2].Value = strDstWarehouseID;
                    myCommand.Parameters[3].Value = strHandledBy;
                    myCommand.Parameters[4].Value = strVoucherNo;
                    myCommand.Parameters[5].Value = strVoucherDate;
                    myCommand.Parameters[6].Value = strDesc;
                    // The total comes from the total box as last computed by UpdateTotalQty.
                    myCommand.Parameters[7].Value = this.txtTotalQty.Text;
                    myCommand.Parameters[8].Value = gVar.gUser.UserID;
                }
                else
                {
                    // Edit needs a known id; without one nothing is updated and -1 is returned.
                    if ((mstrID == null) || (mstrID.Length <= 0))
                    {
                        intRowAffected = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
                        return intRowAffected;
                    }
                    sqlCommand = "update goods_transfer set  warehouse_id_from=@warehouse_id_from, warehouse_id_to=@warehouse_id_to, handled_by_id_from=@handled_by_id_from, voucher_date=@voucher_date, description=@description, total_qty=@total_qty, modified_by=@modified_by, modified_datetime=@modified_datetime  where row_id = @row_id";
                    myCommand.Parameters.Add("@warehouse_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@warehouse_id_to", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@handled_by_id_from", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarString);
                    myCommand.Parameters.Add("@description", MySqlDbType.VarString);
                    myCommand.Parameters.Add("@total_qty", MySqlDbType.Decimal);

                    myCommand.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@modified_datetime", MySqlDbType.VarString);
                    myCommand.Parameters.Add("@row_id", MySqlDbType.Int32);

                    myCommand.Parameters[0].Value = strSrcWarehouseID;
                    myCommand.Parameters[1].Value = strDstWarehouseID;
                    myCommand.Parameters[2].Value = strHandledBy;
                    myCommand.Parameters[3].Value = strVoucherDate;
                    myCommand.Parameters[4].Value = strDesc;
                    myCommand.Parameters[5].Value = this.txtTotalQty.Text;

                    myCommand.Parameters[6].Value = gVar.gUser.UserID;
                    myCommand.Parameters[7].Value = gFun.GetNowDateTime();
                    myCommand.Parameters[8].Value = mstrID;
                }
                myCommand.CommandText = sqlCommand;
                myCommand.Transaction = transaction;
                intRowAffected = myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                intRowAffected = -1;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dbRead != null)
                {
                    if (!dbRead.IsClosed)
                    {
                        dbRead.Close();
                    }
                    dbRead = null;
                }
            }

            return intRowAffected;
        }

        /// <summary>
        /// Writes the stock_io rows for all lines inside the caller's transaction. In edit mode it
        /// first deletes the queued removals. Each goods line then yields two rows: stock-out
        /// (negative, source warehouse) then stock-in (positive, destination). New lines are
        /// inserted in multi-row statements, and saved lines update their existing pair. Statements
        /// run every gConst.MAX_NUMBER_OF_SQL rows and at the end; any failure returns -1 and
        /// leaves the rollback to Save.
        /// </summary>
        private int SaveDetail(MySqlTransaction transaction, string strSrcWarehouseID, string strDstWarehouseID, string strVoucherDate, string strID = null)
        {
            int i, j;
            int intRowAffected = -1;
            int intVoucherType;
            string strWarehouseID;
            string strQty, strQtySmallUnit, strIsUsingSU = "", strBatchNo, strBatchID = "-1", strRowID;
            bool blnAddNew = false;
            string strDetails = "", strExpirationDate;
            int intTotalRows = 0, intExecuteRows = 0;
            string strDetailsToUpdateDate = "";
            string strIDs;
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();
            MySqlParameter oRemarkParam;

            try
            {
                intVoucherType = gConst.DOC_TYPE_INVENTORY_TRANSFER;
                // Deletions apply only in edit mode.
                if ((mintOPType != gConst.OP_TYPE_ADD) && (mintOPType == gConst.OP_TYPE_EDIT))
                {
                    strIDs = "";
                    for (i = 0; i < this.mcolGoodsRemove.Count; i++)
                    {
                        // Entries without a detail id were never saved and are skipped. For
                        // example, ids 101, 102 and 105 produce one delete with row_id in
                        // (101,102,105).
                        if ((this.mcolGoodsRemove[i].DetailID != null) && (this.mcolGoodsRemove[i].DetailID.Length > 0) && (this.mcolGoodsRemove[i].DetailID != null))
                        {
                            if (strIDs.Length > 0)
                            {
                                strIDs += ",";
                            }
                            strIDs += this.mcolGoodsRemove[i].DetailID;
                        }
                    }
                    if (strIDs.Length > 0)
                    {
                        // Deleting first means that rows of replaced lines are gone before the new
                        // inserts in the same transaction.
                        intRowAffected = MysqlClass.ExecuteSQL("delete from stock_io where row_id in (" + strIDs + ")", transaction);
                        if (intRowAffected == -1)
                        {
                            return intRowAffected;
                        }
                    }
                }

                string strSQLInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,remark,batch_id,sort_id)values ";
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].GoodsID != null)
                    {
                        // In add mode every line is new; in edit mode only lines marked IsNewAdded
                        // are inserted, and the rest are updated.
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOPType == gConst.OP_TYPE_EDIT)
                        {
                            if (this.mcolGoodsChose[i].IsNewAdded)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }

                        //get batch id
                        if ((this.mcolGoodsChose[i].BatchNo == null) || (this.mcolGoodsChose[i].BatchNo.Length <= 0))
                        {
                            // Lines without a batch number are written with batch_id -1.
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = this.mcolGoodsChose[i].BatchNo;
                            strExpirationDate = gFun.FormatDate(this.mcolGoodsChose[i].ExpirationDate);
                            // A batch number gets its id from sysFun.InsertAndGetBatchID, together
                            // with the expiration dates; a null id aborts the whole save.
                            strBatchID = sysFun.InsertAndGetBatchID(this.mcolGoodsChose[i].GoodsID, strBatchNo, true, strExpirationDate, this.mcolGoodsChose[i].DisplayedExpirationDate);
                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }

                        // j=1 builds the stock-out row and j=2 the stock-in row for the same line.
                        for (j = 1; j <= 2; j++)
                        {
                            // Missing or non-numeric quantities abort with a message naming the
                            // row number.
                            if ((this.mcolGoodsChose[i].QTY == null) ||(this.mcolGoodsChose[i].QTY.Length<=0))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + this.mcolGoodsChose[i].RowNo);                                
                                return -1;
                            }
                            if (!gFun.IsDecimal(this.mcolGoodsChose[i].QTY))
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + this.mcolGoodsChose[i].RowNo);                               
                                return -1;
                            }

                            decimal decQty = decimal.Parse(this.mcolGoodsChose[i].QTY);
                            // The sign comes only from the direction: the absolute value is used,
                            // and the source side gets a minus. For example, QTY 4 gives -4 in the
                            // source and 4 in the destination; QTY -4 gives the same.
                            strQty = Math.Abs(decQty).ToString();
                            if (j == 1)
                            {
                                strWarehouseID = strSrcWarehouseID;
                                strQty = "-" + strQty;
                            }
                            else
                            {
                                strWarehouseID = strDstWarehouseID;
                            }

                            if (this.mcolGoodsChose[i].UsingSmallUnit)
                            {
                                strQtySmallUnit = strQty;
                                strIsUsingSU = "1";
                            }
                            else
                            {
                                // For big units, the small-unit quantity is quantity times
                                // conversion rate; 3 boxes at rate 12 give -36 and 36. A zero rate
                                // stores 0.
                                strIsUsingSU = "0";
                                //calculate unit conversion rate
                                if (this.mcolGoodsChose[i].UnitConversionRate != 0)
                                {
                                    strQtySmallUnit = Math.Abs(decQty * this.mcolGoodsChose[i].UnitConversionRate).ToString();
                                    if (j == 1)
                                    {
                                        strQtySmallUnit = "-" + strQtySmallUnit;
                                    }
                                }
                                else
                                {
                                    strQtySmallUnit = "0";
                                }
                            }

                            // Both numbers are normalised by gFun.StandardSQLNumber before they
                            // are placed into SQL text.
                            strQty = gFun.StandardSQLNumber(strQty);
                            strQtySmallUnit = gFun.StandardSQLNumber(strQtySmallUnit);
                            if (blnAddNew)
                            {
                                // Each inserted row counts toward the current batch. The first row
                                // starts the statement with the insert header, and later rows are
                                // appended after a comma.
                                intTotalRows++;
                                if (strDetails.Length <= 0)
                                {
                                    strDetails = strSQLInsert;
                                }
                                else
                                {
                                    strDetails += ",";
                                }
                                // Remarks go through a uniquely named parameter per row
                                // (@remark_i1, @remark_i2 and so on) because many rows share one
                                // command. A null remark becomes an empty string.
                                oRemarkParam = new MySqlParameter("@remark_i" + intTotalRows.ToString(), MySqlDbType.VarString);
                                oRemarkParam.Value = this.mcolGoodsChose[i].Remark ?? "";
                                lstInsertParams.Add(oRemarkParam);
                                // Values follow the column list of strSQLInsert. voucher_date is
                                // the shared @voucher_date parameter that ExecuteDetailSQL adds,
                                // and RowNo becomes sort_id.
                                strDetails += "(" + gVar.gstrOwnerID + "," + intVoucherType.ToString() + "," + strID + ",@voucher_date," + strWarehouseID + "," + this.mcolGoodsChose[i].GoodsID + "," + this.mcolGoodsChose[i].UnitID + "," + strQty + "," + strQtySmallUnit + "," + strIsUsingSU + "," + oRemarkParam.ParameterName + "," + strBatchID +","+ this.mcolGoodsChose[i].RowNo+")";

                                // When the batch reaches gConst.MAX_NUMBER_OF_SQL rows it is
                                // executed. Fewer rows inserted than built aborts the save;
                                // otherwise the count, text and parameter list restart, and
                                // numbering restarts at 1 because names only need to be unique
                                // within one command.
                                if (intTotalRows >= gConst.MAX_NUMBER_OF_SQL)
                                {
                                    intRowAffected = ExecuteDetailSQL(strDetails, lstInsertParams, strVoucherDate, transaction);
                                    if (intRowAffected != intTotalRows)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        intTotalRows = 0;
                                        strDetails = "";
                                        lstInsertParams = new List<MySqlParameter>();
                                    }
                                }
                            }
                            else
                            {
                                //update row
                                if (j == 1)
                                {
                                    // A saved line updates its stock-out row by DetailID.
                                    strRowID = this.mcolGoodsChose[i].DetailID;
                                }
                                else
                                {
                                    //j==2
                                    strRowID = GetRowIDStockIn(this.mcolGoodsChose[i].DetailID);
                                    // The stock-in row is the next row in mcolGoodsAll; if it
                                    // cannot be found, the save stops with a message.
                                    if (strRowID == null)
                                    {
                                        MessageBox.Show(gFun.ReadTextFromLanguage("30285") + "\n" + gFun.ReadTextFromLanguage("30213") + this.mcolGoodsChose[i].GoodsID);
                                        return -1;
                                    }
                                }
                                // Updates are joined with ';' into one command text, each with its
                                // own @remark_uN parameter.
                                intExecuteRows++;
                                if (strDetailsToUpdateDate.Length > 0)
                                {
                                    strDetailsToUpdateDate += ";";
                                }
                                oRemarkParam = new MySqlParameter("@remark_u" + intExecuteRows.ToString(), MySqlDbType.VarString);
                                oRemarkParam.Value = this.mcolGoodsChose[i].Remark ?? "";
                                lstUpdateParams.Add(oRemarkParam);
                                // Each update is limited to its row id and the current owner.
                                strDetailsToUpdateDate = strDetailsToUpdateDate + "update stock_io set voucher_date=@voucher_date,warehouse_id=" + strWarehouseID + ",unit_id =" + this.mcolGoodsChose[i].UnitID + ",qty=" + strQty + ",qty_small_unit=" + strQtySmallUnit + ",is_small_unit=" + strIsUsingSU + ",remark=" + oRemarkParam.ParameterName + ",batch_id=" + strBatchID + ",sort_id=" + this.mcolGoodsChose[i].RowNo + " where row_id =" + strRowID + " and owner_id=" + gVar.gstrOwnerID;

                                // Update batches run at the same size limit; only a negative
                                // result aborts here, unlike the exact count check for inserts.
                                if (intExecuteRows >= gConst.MAX_NUMBER_OF_SQL)
                                {
                                    intRowAffected = ExecuteDetailSQL(strDetailsToUpdateDate, lstUpdateParams, strVoucherDate, transaction);
                                    if (intRowAffected < 0)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        intExecuteRows = 0;
                                        strDetailsToUpdateDate = "";
                                        lstUpdateParams = new List<MySqlParameter>();
                                    }
                                }
                            }
                        }//loop for j
                    }//handle not null goods
                }//end of loop for i

                //add left items
                if (strDetails.Length > 0)
                {
                    // Inserts and updates left below the batch size run here, and the last result
                    // becomes the return value.
                    intRowAffected = ExecuteDetailSQL(strDetails, lstInsertParams, strVoucherDate, transaction);
                    if (intRowAffected < 0)
                    {
                        return -1;
                    }
                }

                if (strDetailsToUpdateDate.Length > 0)
                {
                    intRowAffected = ExecuteDetailSQL(strDetailsToUpdateDate, lstUpdateParams, strVoucherDate, transaction);
                    if (intRowAffected < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                intRowAffected = -1;
                MessageBox.Show(ex.Message);
            }

            return intRowAffected;
        }

        private int ExecuteDetailSQL(string strSQL, List<MySqlParameter> lstParams, string strVoucherDate, MySqlTransaction transaction)
        {
            MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
            myCommand.CommandTimeout = gConst.TIMEOUT_CMD;
            myCommand.Transaction = transaction;
            myCommand.Parameters.Add("@voucher_date", MySqlDbType.VarString).Value = strVoucherDate;
            foreach (MySqlParameter oParam in lstParams)
            {
                // The caller starts a fresh list after each run, so each command gets only its own
                // rows' parameters.
                myCommand.Parameters.Add(oParam);
            }
            return myCommand.ExecuteNonQuery();
        }    

        /// <summary>
        /// When batch sync is ticked, copies non-empty batch text to every goods line that uses
        /// batches. Clearing the text does not spread to other lines because of the early return.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if((sender as TextBox).Text.Trim().Length<=0)
                {
                    return;
                }
                int i;
                string strBatchNo = (sender as TextBox).Text.Trim();
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (this.chkSynBatchNo.IsChecked == true)
                    {
                        for (i = 0; i < this.mcolGoodsChose.Count; i++)
                        {
                            if ((this.mcolGoodsChose[i].GoodsID != null) && (this.mcolGoodsChose[i].EnabledBatchNo))
                            {
                                this.mcolGoodsChose[i].BatchNo = strBatchNo;
                            }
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
        /// Opens the batch picker modally for the clicked line. The line is found by the SN in the
        /// icon's Tag and passed together with its index; placeholder rows and an empty Tag are
        /// ignored.
        /// </summary>
        private void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i;
            int intIndex = -1;

            try
            {
                string strSN = (sender as Image).Tag.ToString();
                if ((strSN == null)||(strSN.Length<=0))
                {
                    return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if ((this.mcolGoodsChose[i].GoodsID != null)&& (this.mcolGoodsChose[i].SN.Equals(strSN)))
                    {
                        intIndex = i;
                        break;
                    }
                }
                if (intIndex >= 0)
                {
                    GoodsFolder.SelectBatchNoWindow oSelectBatchNoWindow = new GoodsFolder.SelectBatchNoWindow();
                    oSelectBatchNoWindow.Owner = Window.GetWindow(this);
                    oSelectBatchNoWindow.ReceiveData(this, gConst.MSG_ID_INVENTORY_TRANSFER, intIndex, this.mcolGoodsChose[intIndex]);
                    oSelectBatchNoWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
        }

        /// <summary>
        /// Handles Enter in the keyword box. With GS1 support the text is parsed and its GTIN is
        /// used as the code. A code that resolves to a goods id adds one small unit, merging into
        /// an existing line without asking, and clears the box for the next scan; otherwise the
        /// goods picker opens with the original text.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            string strGoodsID, strCode, strOriCode;
            GS1Class oGS1 = null;

            try
            {
                if (e.Key == Key.Return)
                {
                    strOriCode = txtKeywords.Text.Trim();
                    if (strOriCode.Length <= 0)
                    {
                        return;
                    }
                    strCode = strOriCode;
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        oGS1 = sysFun.ParseGS1(strCode);
                        if (oGS1 != null)
                        {
                            strCode = oGS1.GTIN;
                        }
                    } //GS1
                    strGoodsID = sysFun.GetGoodsIDFromCode(strCode);                    
                    if (strGoodsID != null)
                    {   
                        // Arguments: quantity 1, small unit, not from the popup, no duplicate
                        // prompt, and the GS1 data for the batch prefill.
                        AddToCart(strGoodsID, 1, false, (int)gVar.IsUsingSU.SmallUnit, false, -1, false, oGS1);
                        gFun.ScrollToEnd(this.scrMain);
                        UpdateTotalQty();
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strOriCode);
                    }
                }                
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a fingerprint of the form: both warehouses, the date, the total, the description,
        /// and per goods line its warehouse, unit, quantities, price, amount and remark. These are
        /// concatenated and hashed with MD5 to 32 characters, so any change in them changes the
        /// hash. The time combos are not part of it. Returns null after an error.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            string strAll = "";
            try
            {
                if (this.cboWarehouseFrom.SelectedValue != null)
                {
                    strAll = this.cboWarehouseFrom.SelectedValue.ToString();
                }
                if (this.cboWarehouseTo.SelectedValue != null)
                {
                    strAll += this.cboWarehouseTo.SelectedValue.ToString();
                }
                if (this.dateVoucher.SelectedDate != null)
                {
                    // Only the date part counts, as formatted by gFun.FormatDate.
                    strAll = strAll + gFun.FormatDate((DateTime)this.dateVoucher.SelectedDate);
                }
                strAll = strAll + this.txtTotalQty.Text.Trim();
                strAll = strAll + this.txtDesc.Text.Trim();

                for (int i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if ((this.mcolGoodsChose[i].GoodsID != null))
                    {
                        if (this.mcolGoodsChose[i].WarehouseID != null)
                        {
                            strAll += this.mcolGoodsChose[i].WarehouseID;
                        }

                        if (this.mcolGoodsChose[i].UnitID != null)
                        {
                            strAll += this.mcolGoodsChose[i].UnitID;
                        }
                        if (this.mcolGoodsChose[i].OrderQTY != null)
                        {
                            strAll += this.mcolGoodsChose[i].OrderQTY;
                        }
                        if (this.mcolGoodsChose[i].QTY != null)
                        {
                            strAll += this.mcolGoodsChose[i].QTY;
                        }
                        if (this.mcolGoodsChose[i].DiscPrice != null)
                        {
                            strAll += this.mcolGoodsChose[i].DiscPrice;
                        }
                        if (this.mcolGoodsChose[i].Amount != null)
                        {
                            strAll += this.mcolGoodsChose[i].Amount;
                        }
                        if (this.mcolGoodsChose[i].Remark != null)
                        {
                            strAll += this.mcolGoodsChose[i].Remark;
                        }
                    }
                }

                strFlag = EncryptClass.GetMd5(strAll,32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }

        /// <summary>
        /// True when the current fingerprint differs from the one stored at load or at the last
        /// save; mstrNewFlagSave keeps the latest value.
        /// </summary>
        private bool NeedSave()
        {
            bool blnNeed = false;
            try
            {
                mstrNewFlagSave = this.GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeed = false;
                }
                else
                {
                    blnNeed = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeed;
        }

        /// <summary>
        /// Turns a freshly added voucher into an edit session. It renames the open tab and calls
        /// ReceiveData in edit mode with mstrID, which reloads the header and lines from the
        /// database.
        /// </summary>
        private void ChangeFromAddToEdit()
        {
            try
            {
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                string strHeaderText = gFun.ReadTextFromLanguage("10510");
                oMainWindow.TabIsOpened(gConst.MSG_ID_INVENTORY_TRANSFER).Header = strHeaderText;
                ReceiveData(gConst.OP_TYPE_EDIT, mstrID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared by print, preview and export. Printing first needs a configured printer that
        /// exists. Then the lines are made current: add mode saves and fetches the new id, with
        /// preview and export switching to edit mode and printing clearing the form afterwards.
        /// Edit mode offers to save changes, and if the offer is declined, the loaded snapshot is
        /// printed instead. Both warehouses must be chosen before ExcelHelper.PrintDoc runs.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNeedPrinterSettings = false, blnNeedClear = false, blnDoNotSaveYet = false;
            string strVoucherNo = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The buttons are disabled while the work runs and re-enabled in finally.
                this.btnPrint.IsEnabled = false;
                this.btnPreview.IsEnabled = false;

                //check active printer                
                string strActPrinter;
                if (intPrintType == gConst.PRINT_TYPE_PRINT)
                {
                    // The active printer name is read from the local ini settings, keyed by this
                    // screen's id.
                    strActPrinter = gVar.giniLocal.ReadString("active_printer", gConst.MSG_ID_INVENTORY_TRANSFER.ToString(), "");
                    if (strActPrinter.Length <= 0)
                    {
                        // This flag makes finally open printer settings after the cursor and
                        // buttons are restored.
                        blnNeedPrinterSettings = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        if (!PrinterClass.ExistedPrinterName(strActPrinter))
                        {
                            blnNeedPrinterSettings = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }
                }
                //remove empty row
                sysFun.RemoveEmptyRows(this.mcolGoodsChose);
                switch (mintOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        // Without add rights, add mode neither saves nor prints.
                        if ((gVar.gUser.ItemTransferAdd == 1) || (gVar.gUser.IsAdmin == 1))
                        {
                            if (!Save(false, false))
                            {
                                return;
                            }
                            mstrID = this.GetIDAfterAdd();
                            if (mstrID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                                return;
                            }                            
                            // Preview and export leave the screen on the saved voucher; direct
                            // printing clears the form once done.
                            if (intPrintType != gConst.PRINT_TYPE_PRINT)
                            {
                                ChangeFromAddToEdit();
                                strVoucherNo = this.txtVoucherNo.Text;
                            }
                            else
                            {
                                blnNeedClear = true;
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case gConst.OP_TYPE_EDIT:
                        // Users without edit rights print the current lines without being asked.
                        if ((gVar.gUser.ItemTransferEdit == 1) || (gVar.gUser.IsAdmin == 1))
                        {
                            if (this.NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!Save(false, false))
                                    {
                                        return;
                                    }                                    
                                }
                                else
                                {
                                    // Declining prints mcolGoodsOriginal, so the printout matches
                                    // the stored voucher rather than the unsaved edits.
                                    blnDoNotSaveYet = true;                                    
                                }
                            }                            
                        }
                        
                        strVoucherNo = this.txtVoucherNo.Text;
                        break;
                    default:
                        strVoucherNo = this.txtVoucherNo.Text;
                        break;
                }

                if (this.cboWarehouseFrom.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30287"));
                    return;
                }
                string strWarehouseIDFrom = this.cboWarehouseFrom.SelectedValue.ToString();
                string strWarehouseNameFrom = this.cboWarehouseFrom.Text;
                if (this.cboWarehouseTo.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30288"));
                    return;
                }
                string strWarehouseIDTo = this.cboWarehouseTo.SelectedValue.ToString();
                string strWarehouseNameTo = this.cboWarehouseTo.Text;

                if (blnDoNotSaveYet)
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_INVENTORY_TRANSFER, this.mcolGoodsOriginal, mstrID, intPrintType, null, strVoucherNo);
                }
                else
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_INVENTORY_TRANSFER, this.mcolGoodsChose, mstrID, intPrintType, null, strVoucherNo);
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                this.btnPrint.IsEnabled = true;
                this.btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (blnNeedPrinterSettings)
                {
                    // Printer settings open by raising a click on btnPrinterSettings through the
                    // dispatcher, which reuses btnPrinterSettings_Click.
                    this.btnPrint.Dispatcher.Invoke((Action)(() =>
                    {
                        this.btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }));
                }
                else if (blnNeedClear)
                {
                    // After a printed add, ClearData leaves a blank form with one empty row.
                    ClearData();
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // Preview path of HandlePrint; an unsaved add is saved first.
            HandlePrint(sender, e, gConst.PRINT_TYPE_PREVIEW);
        }

        /// <summary>
        /// Accepts typed text made of digits with at most one dot, and rejects a '.' when the box
        /// already contains one. For example '7' passes, 'a' is blocked, and a '.' typed into '1.5'
        /// is blocked.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$"); //regex that matches allowed text
            if (regex.IsMatch(e.Text))
            {
                if ((e.Text == ".") && ((sender as TextBox).Text.Contains(e.Text)))
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// On leaving a quantity cell the focus flag drops. A zero quantity is replaced by 1 and
        /// the totals are recomputed; for example '0.00' becomes '1'.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.mblnFocusQty = false;

                string strGrossWeight = (sender as TextBox).Text.Trim();
                if (strGrossWeight.Length > 0)
                {
                    if (gFun.IsDecimal(strGrossWeight))
                    {
                        if (decimal.Parse(strGrossWeight) == 0)
                        {
                            (sender as TextBox).Text = "1";
                            UpdateTotalQty();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Print path of HandlePrint, which checks the active printer first.
                HandlePrint(sender, e, gConst.PRINT_TYPE_PRINT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A blank box is filled with '0' when it loses focus.
        /// </summary>
        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        /// <summary>
        /// Marks a quantity cell as focused so that txtQty_TextChanged acts, and selects its text
        /// for overtyping.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFocusQty = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filter that allows decimals with two places.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2);
        }

        private void txtDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filter that uses the configured price decimals.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }

        /// <summary>
        /// Changing the source warehouse re-reads stock in both warehouses for every line; a
        /// cleared selection is ignored.
        /// </summary>
        private void cboWarehouseFrom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cboWarehouseFrom.SelectedValue == null)
                {
                    return;
                }
                ReadInventory(true, true, true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Changing the destination warehouse re-reads stock the same way; a cleared selection is
        /// ignored.
        /// </summary>
        private void cboWarehouseTo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cboWarehouseTo.SelectedValue == null)
                {
                    return;
                }
                ReadInventory(true, true, true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the transfer list tab in the main window.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
            oMainWindow.OpenTab(sender, e, gConst.MSG_ID_INVENTORY_TRANSFER_LIST);
        }

        /// <summary>
        /// Opens the printer setup for this screen modally.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow oPrinterSetupWindow = new Settings.PrinterSetupWindow();
            oPrinterSetupWindow.Owner = Window.GetWindow(this);
            oPrinterSetupWindow.ReceiverData(gConst.MSG_ID_INVENTORY_TRANSFER);
            oPrinterSetupWindow.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Key filter that uses the configured quantity decimals.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }

        /// <summary>
        /// On leaving a batch cell, stores the batch for the line with the text box's SN. Empty
        /// text clears the batch and its stock. Otherwise the id comes from
        /// sysFun.InsertAndGetBatchID, and when batch tracking is on and an id was found, the batch
        /// stock in the source warehouse is read in the line's unit.
        /// </summary>
        private void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int i = 0;
            string strSN = null, strSrcWarehouseID = null;
            string strBatchNo = "", strBatchID;
            
            try
            {
                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null)
                {
                    return;
                }

                strBatchNo = (sender as TextBox).Text.Trim().ToString();
                if (this.cboWarehouseFrom.SelectedValue != null)
                {
                    strSrcWarehouseID = this.cboWarehouseFrom.SelectedValue.ToString();
                }
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if ((this.mcolGoodsChose[i].GoodsID != null) && (this.mcolGoodsChose[i].SN.Equals(strSN)))
                    {
                        if (strBatchNo.Length <= 0)
                        {
                            this.mcolGoodsChose[i].BatchID = null;
                            this.mcolGoodsChose[i].BatchNo = null;
                            this.mcolGoodsChose[i].BatchNoInventory = null;
                            break;
                        }

                        strBatchID = sysFun.InsertAndGetBatchID(this.mcolGoodsChose[i].GoodsID, strBatchNo,false);
                        this.mcolGoodsChose[i].BatchID = strBatchID;
                        this.mcolGoodsChose[i].BatchNo = strBatchNo;
                        if ((!gVar.SysPara.EnabledBatchNo) || (strBatchID==null) || (strBatchID.Length<=0))
                        {
                            this.mcolGoodsChose[i].BatchNoInventory = null;
                            break;
                        }
                        this.mcolGoodsChose[i].BatchNoInventory = InventoryClass.ReadInventory(this.mcolGoodsChose[i].GoodsID, strSrcWarehouseID, this.mcolGoodsChose[i].UsingSmallUnit, null, null, this.mcolGoodsChose[i].BatchID);                        
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Delegates batch selection for the clicked row to sysFun.
            sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_INVENTORY_TRANSFER, this, sender, this.mcolGoodsChose);
        }

        /// <summary>
        /// Clears this form, then asks the main window to open a transfer tab in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ClearData();
                this.dateVoucher.SelectedDate = DateTime.Now;
                gFun.PlaceAbove(this.txtDesc, this.srcBottom, 0);
                int intTabItemType = gConst.MSG_ID_INVENTORY_TRANSFER;
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                oMainWindow.OpenTab(sender, e, intTabItemType, gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export path of HandlePrint.
            HandlePrint(sender, e, gConst.PRINT_TYPE_EXPORT);
        }

        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Layout work that needs the rendered grid runs only on the first Loaded event; clearing
        /// mblnFirstTimeLoad also enables the goods-name search.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.mblnFirstTimeLoad)
            {
                this.mblnFirstTimeLoad = false;
                sysFun.SetMinHeightGrid(this.grd, this.txtDesc, this.srcBottom);
                gFun.PlaceAbove(this.txtDesc, this.srcBottom, 0);
            }
        }

        /// <summary>
        /// Validates and saves the voucher in one transaction, and returns true only after a
        /// commit. Both warehouses must be set and differ, and every goods line needs a present,
        /// numeric, non-zero quantity. Header, id lookup, details, an inventory check and cost
        /// flags run in that order; any false result or exception skips the commit, and finally
        /// rolls back. After a commit, dependent views are flagged for refresh and the screen is
        /// cleared, switched to edit or reloaded, depending on mode and button.
        /// </summary>
        private bool Save(bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            int i;
            string strDecQty;
            string strID = null;
            string strWarehouseIDSrc,strWarehouseIDDst, strHandledBy;
            string strVoucherNo = "", strVoucherDate, strDesc;
            MySqlTransaction oSqlTransaction = null;
            bool blnTransactionSuccess = false, blnHasTransaction = false, blnSaveSuccess = false;

            try
            {
                //check src warehouse
                if (this.cboWarehouseFrom.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30287"));
                    return false;
                }
                strWarehouseIDSrc = this.cboWarehouseFrom.SelectedValue.ToString();

                //check dst warehouse
                if (this.cboWarehouseTo.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30288"));
                    return false;
                }
                strWarehouseIDDst = this.cboWarehouseTo.SelectedValue.ToString();
                // A transfer into the same warehouse is refused.
                if(strWarehouseIDSrc.Equals(strWarehouseIDDst))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30291"));
                    return false;
                }

                //check handled by
                strHandledBy = "-1";
                if (this.cboHandleBy.SelectedValue != null)
                {
                    strHandledBy = this.cboHandleBy.SelectedValue.ToString();
                }

                //remove empty row
                sysFun.RemoveEmptyRows(this.mcolGoodsChose);
                //check datagrid
                if ((this.mcolGoodsChose.Count <= 0) || ((this.mcolGoodsChose.Count == 1) && (this.mcolGoodsChose[0].GoodsID == null)))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }
                for (i = 0; i < this.mcolGoodsChose.Count; i++)
                {
                    if (this.mcolGoodsChose[i].GoodsID != null)
                    {
                        strDecQty = this.mcolGoodsChose[i].QTY;
                        if (strDecQty.Length <= 0)
                        {                            
                            MessageBox.Show(gFun.ReadTextFromLanguage("30292"));
                            return false;
                        }
                        if (!gFun.IsDecimal(this.mcolGoodsChose[i].QTY))
                        {                            
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + this.mcolGoodsChose[i].SN);                            
                            return false;
                        }
                        // Zero quantities are refused; for example '0.0' parses to 0 and stops the
                        // save.
                        if (decimal.Parse(strDecQty) == 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30289"));
                            return false;
                        }
                    }
                }
                strDesc = this.txtDesc.Text.Trim();

                //set cursor
                Mouse.OverrideCursor = Cursors.Wait;

                // The buttons are disabled for the duration and re-enabled in finally, whatever
                // the outcome.
                this.btnSaveAndNew.IsEnabled = false;
                this.btnSave.IsEnabled = false;
                if ((blnIsClickedSaveAndNewButton) || (blnIsClickedSaveButton))
                {
                    MysqlClass.CloseCnn(false);
                }

                // From here on, every return false leaves blnTransactionSuccess false, so finally
                // rolls the transaction back.
                oSqlTransaction = MysqlClass.Connection.BeginTransaction();
                blnHasTransaction = true;
                DateTime dateTime = (DateTime)this.dateVoucher.SelectedDate;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // A new voucher number is generated only when adding; an empty number aborts
                    // and rolls back.
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, (DateTime)this.dateVoucher.SelectedDate, gConst.DOC_TYPE_INVENTORY_TRANSFER);
                    if ((strVoucherNo == null) || (strVoucherNo.Length <= 0))
                    {
                        return false;
                    }
                    // Add formats the picked date with gFun.FormatDateTime; edit combines the date
                    // with the hour, minute and second combos.
                    strVoucherDate = gFun.FormatDateTime(dateTime, false);                    
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(dateTime, this.cboHour, this.cboMinute, this.cboSecond);
                }

                if (SaveGoodsTransfer(oSqlTransaction, strWarehouseIDSrc, strWarehouseIDDst, strHandledBy, strVoucherNo, strVoucherDate, strDesc) < 0)
                {
                    return false;
                }
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // The new header id is found by voucher number and creator, newest first,
                    // because the insert returns only a row count.
                    strID = MysqlClass.GetOneFieldValue("select row_id from goods_transfer where voucher_no=" + gFun.SngQuote(strVoucherNo) + " and created_by=" + gVar.gUser.UserID.ToString() + " order by row_id desc limit 0,1", false);
                }
                else
                {
                    strID = mstrID;
                }

                if (SaveDetail(oSqlTransaction, strWarehouseIDSrc, strWarehouseIDDst, strVoucherDate, strID) < 0)
                {
                    return false;
                }

                // The inventory check runs after the details are written but before the commit, so
                // a false result rolls everything back.
                if (!sysFun.CanContinueIfExceedInventory(this.mcolGoodsChose, true))
                {
                    return false;
                }

                // Cost flags are updated in the same transaction, using the old and new dates, the
                // removed lines and the original snapshot.
                if (!CostClass.UpdateFlagWhenSave(oSqlTransaction, gConst.DOC_TYPE_INVENTORY_TRANSFER, strID, strVoucherDate, mstrOldDateTime, mintOPType, this.mcolGoodsChose, this.mcolGoodsRemove, this.mcolGoodsOriginal))
                {
                    return false;
                }

                blnTransactionSuccess = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                this.btnSaveAndNew.IsEnabled = true;
                this.btnSave.IsEnabled = true;

                if (blnHasTransaction)
                {
                    if (blnTransactionSuccess)
                    {
                        // The commit happens in finally only after every step succeeded.
                        oSqlTransaction.Commit();
                        blnSaveSuccess = true;

                        // Other screens that show inventory, batches or transfers are told to
                        // reload.
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        gVar.NeedRefreshGoodsTransferQuery = true;

                        // After an add, save-and-new clears the form, while plain save looks up
                        // the new id and reopens the voucher in edit mode. Saves started from
                        // printing do neither and leave that to HandlePrint.
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            if (blnIsClickedSaveAndNewButton)
                            {
                                this.ClearData();
                            }
                            else if (blnIsClickedSaveButton)
                            {
                                mstrID = this.GetIDAfterAdd();
                                ChangeFromAddToEdit();
                            }
                        }
                        else
                        {
                            if (mintOPType == gConst.OP_TYPE_EDIT)
                            {
                                // After an edit the removal queue is emptied and the lines are
                                // reloaded, so new rows get their ids and the fingerprint baseline
                                // matches the saved state.
                                this.mcolGoodsRemove.Clear();
                                this.LoadDetail(mstrID, false);
                                mstrNewFlagSave = this.GetFlagForNeedSave();
                                mstrOldFlagSave = mstrNewFlagSave;
                            }

                        }

                        if (blnShowMsgOfSuccess)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        }
                    }
                    else
                    {
                        oSqlTransaction.Rollback();
                    }
                }
            }

            return blnSaveSuccess;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts a blank line at the clicked row through sysFun.InsertRow, naming txtQty as
            // the quantity cell and passing mintSN by reference.
            sysFun.InsertRow(this.grd, this.mcolGoodsChose, (sender as Image).Tag.ToString(), ref this.mintSN, gConst.DOC_CATEGORY_INVENTORY, "txtQty", this.txtTotalRows, "1");
        }

        /// <summary>
        /// Typing in a goods-name cell searches goods for the popup. It is ignored before the first
        /// Loaded event and when the change did not come while the cell had focus. The cell is
        /// remembered and its row is found by its SN.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.mblnFirstTimeLoad)
                {
                    return;
                }
                if (!this.mblnFoucusGoodsName)
                {
                    return;
                }
                this.mtxtCurGoodsName = sender as TextBox;
                string strSN = (sender as TextBox).Tag.ToString();
                int intIndex = sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, strSN);
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, intIndex, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// While the search popup or any combo list is open, the wheel is left to them; otherwise
        /// sysFun scrolls the page.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((this.popSearchGoods.IsOpen) || (IsDropDownOpen()))
            {
                return;
            }

            sysFun.ScrollViewerPreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// True if any of the six combo boxes on the form has its list open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnResult = false;

            try
            {

                if (this.cboWarehouseFrom.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboWarehouseTo.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboHandleBy.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboHour.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboMinute.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboSecond.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key presses in a goods-name cell go to GridClass together with the row index and the
            // popup controls.
            int intIndex = sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndex, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        /// <summary>
        /// Records the focused goods-name cell and its row SN (from Tag) for popup handling, then
        /// selects its text.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFoucusGoodsName = true;
            this.mtxtCurGoodsName = sender as TextBox;
            if ((sender as TextBox).Tag != null)
            {
                this.mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                this.mintSNPopup = -1;
            }
            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stops later text changes from triggering searches.
            this.mblnFoucusGoodsName = false;
        }

        /// <summary>
        /// Applies the goods selected in the search popup to the row of the current goods-name
        /// cell. Picking the goods already on that row only closes the popup and restores the name.
        /// Otherwise AddToCart replaces the row, keeping its quantity or 1. If the row was the
        /// empty placeholder, a new placeholder is appended and focus moves to the filled row's
        /// quantity. A failed add keeps the popup open.
        /// </summary>
        private void HandleConfirmGoodsPopup()
        {
            string strSN, strQTY;
            int intRowIndex;
            bool blnCurGoodsListInvoice = false;

            try
            {
                if (this.mstrGoodsIDOnListView == null)
                {
                    return;
                }

                strSN = this.mtxtCurGoodsName.Tag.ToString();
                intRowIndex = sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, strSN);
                blnCurGoodsListInvoice = (this.mcolGoodsChose[intRowIndex].GoodsID != null);
                if ((blnCurGoodsListInvoice) && (int.Parse(this.mstrGoodsIDOnListView) == int.Parse(this.mcolGoodsChose[intRowIndex].GoodsID)))
                {
                    this.popSearchGoods.IsOpen = false;
                    // The name is restored when the cell is blank or still matches; other typed
                    // text is left as it is.
                    if ((this.mtxtCurGoodsName.Text.Trim().Length <= 0) || (this.mcolGoodsChose[intRowIndex].GoodsName.Equals(this.mtxtCurGoodsName.Text.Trim())))
                    {
                        this.mtxtCurGoodsName.Text = this.mcolGoodsChose[intRowIndex].GoodsName;
                    }
                    this.mtxtCurGoodsName.Focus();
                    return;
                }

                strQTY = this.mcolGoodsChose[intRowIndex].QTY;
                if ((strQTY == null) || (strQTY.Length <= 0))
                {
                    strQTY = "1";
                }

                if (AddToCart(this.mstrGoodsIDOnListView, decimal.Parse(strQTY), false, (int)gVar.IsUsingSU.SmallUnit, true, this.mintSNPopup))
                {
                    if ((!blnCurGoodsListInvoice) && (this.mcolGoodsChose[this.mcolGoodsChose.Count - 1].GoodsID != null))
                    {
                        // mintSN now equals the SN that AddToCart gave the new line, so this finds
                        // the filled row before the next placeholder is appended.
                        intRowIndex = sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, mintSN.ToString());
                        sysFun.AddEmptyGoodsItem(this.mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, this.txtTotalRows);
                        sysFun.FocusTextBoxOnGrid(this.grd, intRowIndex, "txtQty");
                    }
                    else
                    {
                        this.mtxtCurGoodsName.Focus();
                    }
                    sysFun.UpdateAllRowNo(this.mcolGoodsChose);
                    this.lsvSearchGoods.ItemsSource = null;
                    this.popSearchGoods.IsOpen = false;
                }
                else
                {
                    this.popSearchGoods.IsOpen = true;
                    GridClass.ListViewScrollIntoRow(this.lsvSearchGoods, 0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key presses in the popup list are handed to GridClass together with the current
            // goods-name cell.
            GridClass.ListViewPreviewKeyDown(this.lsvSearchGoods, this.popSearchGoods, this.mtxtCurGoodsName, e);
        }

        private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click confirms the selected goods, as Enter does.
            HandleConfirmGoodsPopup();
        }

        private void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                HandleConfirmGoodsPopup();
            }
        }

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tracks the selected goods id for HandleConfirmGoodsPopup.
            this.mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pages the search results using the current goods-name text.
            GridClass.ListViewPaging(gConst.PREV_PAGE, sender, this.lsvSearchGoods, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords, this.mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(gConst.NEXT_PAGE, sender, this.lsvSearchGoods, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords, this.mtxtCurGoodsName.Text);
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // While the popup is open, the grid's own key handling is skipped so that keys
                // reach the popup.
                if (this.popSearchGoods.IsOpen)
                {
                    return;
                }

                GridClass.HandleGridPreviewKeyDown(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            this.popSearchGoods.IsOpen = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves with a message; after an add, the new voucher reopens in edit mode.
            Save(true, true, false, true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, this.grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared tooltip when the mouse leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the line's displayed expiration text in step with its date picker.
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, this.mcolGoodsChose);
        }

        /// <summary>
        /// Enter in a batch cell with GS1 enabled parses the scanned code and fills batch and
        /// expiration for the row with that SN. Plain text is left for txtBatchNo_LostFocus.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                {
                    string strOriCode = (sender as TextBox).Text.Trim();
                    if (strOriCode.Length <= 0)
                    {
                        return;
                    }
                    GS1Class oGS1 = sysFun.ParseGS1(strOriCode);
                    if (oGS1 != null)
                    {
                        sysFun.UpdateBatchNoAndExpiration(this.mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
                    }                    
                } //GS1
            }
            
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the goods picture, reusing the search popup controls and the current
            // goods-name text.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
    }
}
