/*
 * Drives a WPF screen for an internal goods receipt voucher: one header row in internal_stockin
 * and its goods lines in stock_io, edited in a grid bound to mcolGoodsChose. ReceiveData fixes the
 * mode (add, edit or view) and loads the voucher. Rows come in through keyword or barcode entry,
 * the goods selection dialog and the name search popup, by way of AddToCart and sysFun helpers
 * that share the mintSN serial counter. Saved rows the user drops collect in mcolGoodsRemove, and
 * the rows as loaded stay in mcolGoodsOriginal. Save checks the input, writes header, details and
 * CostClass flags in one MySQL transaction, then commits or rolls back; HandlePrint may save
 * first. Focus flags stop the quantity, warehouse and goods-name handlers from acting on values
 * set by binding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Windows.Threading;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using seltalor.MyClass;
using MaterialDesignThemes.Wpf;

namespace seltalor.Inventory
{
    /// <summary>
    /// InternalGoodsReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class InternalGoodsReceipt : UserControl
    {
        /// <summary>
        /// Operating mode: gConst.OP_TYPE_ADD, OP_TYPE_EDIT or OP_TYPE_VIEW once ReceiveData has
        /// run, and -1 before that, which IsVisibleOfInventory treats like add mode. Save,
        /// SaveVoucher, SaveStockDetail, AddToCart, the remove handler and the visibility methods
        /// all branch on it, so it must be set before any of them run.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// True from InitCtrls until the first Loaded event. While it is true, uc_Loaded does its
        /// one-time layout, and BeginThreadDelegateReadInventory and txtGoodsName_TextChanged
        /// return early, so filling the screen during setup starts no inventory read and no name
        /// search.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Voucher date-time as stored when the voucher was loaded or last saved. Save hands it to
        /// CostClass.UpdateFlagWhenSave next to the new date, then replaces it with the date it
        /// just wrote.
        /// </summary>
        private string mstrOldDateTime;
        /// <summary>
        /// Set by AddToCart. After its modal dialog closes, SelectGoods reads this flag to learn
        /// that rows were added, recomputes the totals once, and clears it.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;
        /// <summary>
        /// True only while a quantity box has keyboard focus. txtQty_TextChanged ignores changes
        /// made while it is false, such as values written into the boxes through binding.
        /// </summary>
        private bool mblnFocusQty = false;
        /// <summary>
        /// True only while a grid warehouse combo has focus. cboWarehouseGrd_SelectionChanged
        /// returns at once otherwise, so a selection set by binding neither rewrites the ini
        /// default nor re-reads stock.
        /// </summary>
        private bool mblnFocuscboWarehouse = false;
        /// <summary>
        /// Re-entry guard for txtQty_TextChanged. While UpdateQty copies a quantity into other
        /// rows, their boxes raise TextChanged again, and this flag makes those nested calls return
        /// without syncing a second time.
        /// </summary>
        private bool mblnIsChangingQty = false;
        /// <summary>
        /// row_id of the internal_stockin header being edited or viewed. In add mode it stays unset
        /// until GetDAfterAdd fills it after the first successful save.
        /// </summary>
        private string mstrID;
        /// <summary>
        /// Fingerprint from GetFlagForNeedSave, taken when an edit has loaded and again after each
        /// successful save; NeedSave compares a fresh fingerprint with it.
        /// </summary>
        private string mstrOldFlagSave;
        /// <summary>
        /// Latest fingerprint computed by NeedSave or by Save after a commit.
        /// </summary>
        private string mstrNewFlagSave;
        /// <summary>
        /// True from the moment a background inventory read is started until the work queued on the
        /// UI thread finishes; while it is set, BeginThreadDelegateReadInventory starts no second
        /// read.
        /// </summary>
        private bool mblnIsThreadRunning = false;
        /// <summary>
        /// Running serial-number counter for grid rows, passed by ref to each sysFun helper that
        /// adds rows. A row's SN is the key used by every Tag-based lookup in the handlers, and
        /// HandleConfirmGoodsPopup reads the counter back to find the row it just filled.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// True while a goods-name box in the grid has focus; txtGoodsName_TextChanged opens the
        /// search popup only then.
        /// </summary>
        private bool mblnFoucusGoodsName = false;
        /// <summary>
        /// Goods-name box that last got focus or text. The popup confirm, paging and picture
        /// handlers read its Tag and Text, so it must be set before the popup is used.
        /// </summary>
        private TextBox mtxtCurGoodsName = null;
        /// <summary>
        /// Goods ID of the current selection in the search popup list, or null when nothing is
        /// selected; HandleConfirmGoodsPopup does nothing while it is null.
        /// </summary>
        private string mstrGoodsIDOnListView = null;

        // for goods picker of the grid
        // 货品选择器
        private int mintSNPopup = -1;

        // used for save and update existing item
        // 用来编辑已经存在的草稿
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Saved detail rows the user dropped in edit mode, either deleted from the grid or
        /// replaced through the name popup. SaveStockDetail deletes their stock_io records by
        /// DetailID, CostClass.UpdateFlagWhenSave also receives them, and a successful edit save
        /// clears the list.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Detail rows as loaded from the database, filled by LoadDocDetailsFromDB. HandlePrint
        /// prints these instead of the grid when the user declines to save edits, and Save passes
        /// them to CostClass.UpdateFlagWhenSave.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Positions in grd.Columns, so they must match the column order declared in the XAML. The
        /// model, spec and barcode indexes go to SetVisibleGridForItemBase; the others are shown or
        /// collapsed directly by this class.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_INVENTORY = 8;
        private const int INDEX_BATCH_NO = 9;
        private const int INDEX_EXPIRATION_DATE = 10;
        private const int INDEX_BATCH_NO_INVENTORY = 11;
        /// <summary>
        /// First of five adjacent user-defined columns: UpdateUDFTitle uses columns 13 to 17 for
        /// fields 1 to 5, just before INDEX_BARCODE at 18.
        /// </summary>
        private const int INDEX_UDF1 = 13;
        private const int INDEX_BARCODE = 18;

        #region "public functions"
        /// <summary>
        /// Returns mstrID, the row_id of the voucher being edited or viewed, or null while no
        /// voucher exists yet.
        /// </summary>
        public String GetID()
        {
            return mstrID;
        }
        
        /// <summary>
        /// Returns the current mode, which is -1 until ReceiveData has run.
        /// </summary>
        public int GetOPType()
        {
            return mintOPType;
        }
        #endregion

        /// <summary>
        /// Sets Handled to false so the wheel event keeps routing instead of being stopped at the
        /// grid.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Builds the screen in a fixed order: controls and grid binding, batch columns,
        /// user-defined columns, then the warehouse list. The row collection is still empty here,
        /// so SetVisibleBatchNo leaves the batch columns collapsed until rows arrive. The voucher
        /// itself is loaded later by ReceiveData; any exception here only shows a message box.
        /// </summary>
        public InternalGoodsReceipt()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn();

                InitCtrls();
                SetVisibleBatchNo();
                UpdateUDFTitle();
                WarehouseClass.LoadWarehouseToAppRes(gVar.NeedReloadWarehouse, false);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts by collapsing the sync checkbox and all three batch columns, then reopens them
        /// only when batch numbers are enabled system-wide and at least one row holding goods has
        /// EnabledBatchNo. The expiration column also needs EnabledExpirationDate, and the
        /// batch-stock column also needs chkShowInventory ticked. Example: two rows, only the
        /// second batch-enabled, expiration off, inventory unticked: the checkbox and batch column
        /// show, the other two stay collapsed. Called again after every row or checkbox change.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            bool blnFind = false;

            try
            {
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID == null) continue;
                        if (mcolGoodsChose[i].EnabledBatchNo)
                        {
                            blnFind = true;
                            break;
                        }
                    }

                    if (blnFind)
                    {
                        chkSynBatchNo.Visibility = Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;

                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                        }

                        if (chkShowInventory.IsChecked == true)
                        {
                            grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "initialize screen"
        /// <summary>
        /// Walks the five user-defined columns from INDEX_UDF1 upward, one step per field. An
        /// enabled field shows its column and takes its header from the matching GoodsUDFName
        /// parameter; a disabled one is collapsed and keeps its old header. Field 3, for example,
        /// lands on column 13 + 2 = 15.
        /// </summary>
        private void UpdateUDFTitle()
        {
            // enabled UDF
            int intCurIndex;
            try
            {
                intCurIndex = INDEX_UDF1;

                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                intCurIndex += 1;

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Visible;
                    grd.Columns[intCurIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intCurIndex].Visibility = Visibility.Collapsed;
                }

                // end enabled UDF
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        /// <summary>
        /// True when the user holds the add right, the edit right or is an administrator, and the
        /// mode is not view; a view-mode document is never editable, whatever the rights.
        /// Permission uses the result for the header inputs and the goods-entry controls.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            bool blnCanVoid = false;

            // view history can not void
            if (gVar.gUser.ItemReturnAdd == 1 || gVar.gUser.ItemReturnEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (intOPType != gConst.OP_TYPE_VIEW)
                {
                    blnCanVoid = true;
                }
            }

            return blnCanVoid;
        }

        /// <summary>
        /// Applies user rights and mode to the toolbar and entry controls. Save is Hidden rather
        /// than Collapsed when not allowed, so its place in the layout is kept, and Save and New
        /// appears only in add mode. Print, preview, export and printer settings follow the print
        /// right alone; New needs the add right outside view mode. Must run after mintOPType is
        /// set, since SetVisibleInventory reads it.
        /// </summary>
        private void Permission(int intOPType)
        {            
            try
            {
                // can add edit?
                bool blnCanAddEdit = CanAddEdit(intOPType);

                cboReceivedFrom.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;

                txtDesc.IsEnabled = blnCanAddEdit;

                btnSaveAndNew.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Hidden;

                if (blnCanAddEdit == true)
                {
                    btnSave.Visibility = Visibility.Visible;

                    if (intOPType == gConst.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }

                    txtKeywords.Visibility = Visibility.Visible;
                                        
                    // The keyword box's hint text depends on whether barcodes are enabled; both
                    // texts come from the language table.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }

                    btnSelectGoods.Visibility = Visibility.Visible;

                    chkSynWarehouse.Visibility = Visibility.Visible;
                    chkSynQTY.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Collapsed;
                    btnSelectGoods.Visibility = Visibility.Collapsed;

                    chkSynWarehouse.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                }

                // can print?
                if (gVar.gUser.ItemReturnPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnExport.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                }

                SetVisibleInventory();

                // new button visible
                if (gVar.gUser.ItemReturnAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (intOPType != gConst.OP_TYPE_VIEW)
                    {
                        btnNew.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnNew.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btnNew.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the control to an empty state: today's date, no rows, time combos filled,
        /// description limited to gConst.MAX_LEN_DESC. The keyword box is Hidden, keeping its
        /// space, when barcodes are off, and Permission sets it again from the user's rights later.
        /// Setting ItemsSource to null before assigning mcolGoodsChose makes the grid rebind to the
        /// collection.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                dateVoucher.SelectedDate = System.DateTime.Now;

                GridClass.SetListViewVisible(lsvSearchGoods);

                mblnFirstTimeLoad = true;

                txtDesc.MaxLength = gConst.MAX_LEN_DESC;
                // basic info

                mcolGoodsChose.Clear();

                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);

                // basic info                

                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                }

                // grid
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);

                // Grid
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the internal_stockin header with the given row_id into the header controls:
        /// voucher number, date, the hour, minute and second combos, description and total
        /// quantity. If no row matches, the controls keep their values and cboReceivedFrom gets a
        /// null selection. ReceiveData calls it with blnNeedCloseCnn false, so the shared
        /// connection is not closed first.
        /// </summary>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
        {
            string strHandledBy = null;
            MySqlDataReader oRead = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                string strSQL = "select *,date(voucher_date) as voucher_date_short from internal_stockin where row_id=@row_id";
                MySqlCommand oCmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                oCmd.CommandTimeout = gConst.TIMEOUT_CMD;
                oCmd.Parameters.AddWithValue("@row_id", strID);
                oRead = oCmd.ExecuteReader();

                if (oRead.Read())
                {
                    txtVoucherNo.Text = oRead["voucher_no"].ToString();
                    strHandledBy = oRead["handled_by"].ToString();
                    this.dateVoucher.SelectedDate = Convert.ToDateTime(oRead["voucher_date_short"]);

                    // this.dateVoucher above is the date picker, given only the date part from
                    // date(voucher_date); this local dateVoucher is the full stored date-time,
                    // used for the time combos and kept in mstrOldDateTime for Save.
                    DateTime dateVoucher = Convert.ToDateTime(oRead["voucher_date"]);
                    gFun.ShowTime(cboHour, cboMinute, cboSecond, dateVoucher);

                    mstrOldDateTime = gFun.FormatDateTime(dateVoucher);

                    txtDesc.Text = oRead["description"].ToString();

                    // decimal.Parse fails on a null or non-numeric total_qty, and the exception
                    // ends in the catch as a message box.
                    txtTotalQty.Text = gFun.Thousands(decimal.Parse(oRead["total_qty"].ToString()), gVar.SysPara.QtyDP);
                }

                // The reader is closed before the handled-by combo is set, so the shared
                // connection holds no open reader while selection work runs; a MySqlConnection
                // allows only one open reader at a time.
                if (oRead != null)
                {
                    if (!oRead.IsClosed)
                    {
                        oRead.Close();
                    }
                    
                    oRead = null;
                }
                
                cboReceivedFrom.SelectedValue = strHandledBy;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Repeats the close for the case where an exception left the reader open, so the
                // shared connection is not left with an active reader.
                if (oRead != null)
                {
                    if (!oRead.IsClosed)
                    {
                        oRead.Close();
                    }

                    oRead = null;
                }
            }
        }

        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Adds one goods item to the grid, or raises the quantity of the row already holding it.
        /// With blnCheckIfAlreadyAdded the first row with the same GoodsID decides: when
        /// AllowSameItemOnList is on, a second row is added unless the user answers No; when it is
        /// off, a popup call is refused with a message and any other call adds decQtyToAdd to that
        /// row. Otherwise sysFun.AddItemToListFromDB builds the row, then totals, batch columns and
        /// row numbers are refreshed.
        /// </summary>
        public bool AddToCart(String strGoodsID, bool blnCheckIfAlreadyAdded = true, decimal decQtyToAdd = 1,
            bool blnSpecifyUnit = false, int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup=-1,
            bool blnShowMsgIfExist=true, GS1Class oGS1=null)
        {
            bool blnAdded = false;
            int j = -1;

            try
            {
                if(blnCheckIfAlreadyAdded)
                {
                    for(int i=0;i<mcolGoodsChose.Count;i++)
                    {
                        if (mcolGoodsChose[i].GoodsID == null) continue;

                        if (mcolGoodsChose[i].GoodsID.Equals(strGoodsID)) {
                            if (gVar.SysPara.AllowSameItemOnList) {
                                // A No answer returns false. Any other answer, or no prompt at all
                                // when blnShowMsgIfExist is false, breaks out of the scan and
                                // falls through to add a second row for the same goods.
                                if (!blnShowMsgIfExist || MessageBox.Show(
                                    gFun.ReadTextFromLanguage("30212") + "\n" +
                                    gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" +
                                    gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName,
                                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No) {

                                    break;
                                    // continue to add and exit loop, so that allow add same item
                                }
                                return false;
                            }

                            if (blnIsFromPopup) {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                                return false;
                            }
                            
                            // haved added                        
                            if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length>0)
                            {
                                decimal decTempQTY = decimal.Parse(mcolGoodsChose[i].QTY) + decQtyToAdd;
                                mcolGoodsChose[i].QTY = decTempQTY.ToString();

                                if (mcolGoodsChose[i].UnitPrice != null)
                                {
                                    mcolGoodsChose[i].Amount = gFun.MyRound(decTempQTY * decimal.Parse(mcolGoodsChose[i].UnitPrice), gVar.SysPara.AmountDP).ToString();
                                }

                                UpdateTotalQty();
                            }

                            return true;                            
                        }
                    }
                }

                // From the name popup the target is the row whose SN is mintSNPopup, the one being
                // typed in; j is its index and stays -1 otherwise. In edit mode a target row that
                // already held goods is being replaced, so it is queued in mcolGoodsRemove and its
                // stock_io record is deleted at save.
                if (blnIsFromPopup && mintSNPopup >= 0) {
                    j = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                    // for edit ; a saved row replaced from the popup is recorded like a removed row
                    if (j >= 0 && mintOPType == gConst.OP_TYPE_EDIT && mcolGoodsChose[j].GoodsID != null)
                    {
                        mcolGoodsRemove.Add(mcolGoodsChose[j]);
                    }
                }

                // j tells AddItemToListFromDB which row to fill, and is -1 for every call that is
                // not from the popup. mintSN goes by ref so the helper can hand out new serial
                // numbers, and the inventory flag follows chkShowInventory.
                blnAdded = sysFun.AddItemToListFromDB(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, mcolGoodsChose, strGoodsID, ref mintSN,
                    null, gVar.PrimaryCurrency, grd, null, chkShowInventory.IsChecked == true, false, blnIsFromPopup, 
                    j, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1);

                UpdateTotalQty();
                SetVisibleBatchNo();
                sysFun.UpdateAllRowNo(mcolGoodsChose);

                // Read by SelectGoods after the goods dialog closes.
                mblnNeedToRefreshTotalQTY = true;

                // The result is true whenever no exception occurred, whatever AddItemToListFromDB
                // returned; HandleConfirmGoodsPopup closes the popup on true.
                blnAdded = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnAdded;
        }

        // add batch no
        public bool AddBatchNo(int intIndex, int intTotalChecked, DataSet oDS)
        {
            // Hands the batches picked in oDS for the row at intIndex to
            // sysFun.HandleSelectBatchNo, which may advance mintSN by ref. Only when two or more
            // batches were checked are the row count, the row numbers and the scroll position
            // refreshed, the grid scrolling to its last row. Returns false only after an
            // exception.
            bool blnAdded = false;

            try
            {
                sysFun.HandleSelectBatchNo(mcolGoodsChose,intIndex, oDS, ref mintSN);

                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);

                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1);
                }

                blnAdded = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnAdded;
        }


        /// <summary>
        /// Saves with the success message, the cursor reset and the Save and New flag, so a newly
        /// added voucher is followed by ClearData and a fresh placeholder row.
        /// </summary>
        private void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e, true, true, true, false);
        }

        /// <summary>
        /// Empties the rows, the totals and the description and hides the voucher number. With
        /// blnAddEmptyRow the grid gets one placeholder row; txtTotalRows is written after
        /// AddEmptyGoodsItem, so it reads "0" either way. btnNew_Click passes false.
        /// </summary>
        private void ClearData(bool blnAddEmptyRow=true)
        {
            try
            {
                mcolGoodsChose.Clear();
                if (blnAddEmptyRow)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                }                
                txtTotalRows.Text = "0";
                txtTotalQty.Text = "0";
                txtDesc.Text = "";
                spVoucherNo.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sums QTY over rows that hold goods and whose text is a decimal, skipping blank and
        /// unparsable entries, and rounds the sum to QtyDP places. Example: QTY "2", "" and "1.5"
        /// give 3.5. SaveVoucher later stores txtTotalQty as total_qty, so this must run after
        /// every quantity or row change.
        /// </summary>
        private void UpdateTotalQty()
        {
            int i;
            decimal decTotalQty = 0;

            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null) continue;
                    if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Trim().Length <= 0) continue;
                    if (!gFun.IsDecimal(mcolGoodsChose[i].QTY)) continue;

                    decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.MyRound(decTotalQty, gVar.SysPara.QtyDP).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reacts only to a user choice in a row's warehouse combo. A warehouse that differs from
        /// the current default is written to this user's ini as the new default. The combo's Tag
        /// carries the row SN: with chkSynWarehouse ticked, every enabled row holding goods takes
        /// the warehouse and has its stock re-read; otherwise only the tagged row's stock is
        /// refreshed.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strSelectedWarehouseID;
            string strSelectedWarehouseName;
            string strTag;
            string strGoodsID = null;

            try
            {
                if (!mblnFocuscboWarehouse) return;

                if ((sender as ComboBox).SelectedItem == null) return;

                strSelectedWarehouseID = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseID;
                strSelectedWarehouseName = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseName;
                
                // set default warehouse by ini

                int intDefaultWarehouseID = sysFun.GetDefaultWarehouseID(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, mcolGoodsChose);

                // if usr change the warehouse, write to default warehouse
                if (int.Parse(strSelectedWarehouseID) != intDefaultWarehouseID)
                {
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, "DEF_WAREHOUSE_ID", strSelectedWarehouseID);
                }

                // Without a Tag the ini default has already been written, but no row is refreshed.
                if ((sender as ComboBox).Tag != null)
                {
                    strTag = (sender as ComboBox).Tag.ToString();
                }
                else
                {
                    return;
                }

                // synchornized warehouse for all goods ?
                if (chkSynWarehouse.IsChecked == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID == null) continue;

                        // not disabled
                        if (mcolGoodsChose[i].IsEnabled == false) continue;

                        // Each synced row has its stock re-read for the new warehouse in the row's
                        // current unit. Batch stock is re-read only when batch numbers are enabled
                        // and the row has a BatchID; otherwise it is cleared.
                        mcolGoodsChose[i].WarehouseID = strSelectedWarehouseID;
                        mcolGoodsChose[i].WarehouseName = strSelectedWarehouseName;
                        // different warehouse -> different inventory
                        mcolGoodsChose[i].Inventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID,
                            mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit);

                        // different warehouse -> different batch no inventory
                        if (!gVar.SysPara.EnabledBatchNo || mcolGoodsChose[i].BatchID == null || mcolGoodsChose[i].BatchID.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchNoInventory = null;
                        }
                        else
                        {
                            mcolGoodsChose[i].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID,
                            mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, null, null, mcolGoodsChose[i].BatchID);
                        }
                    }
                }
                else
                {
                    // Finds the tagged row's goods and refreshes only that row.
                    strGoodsID = sysFun.GetGoodsIDFromSN(mcolGoodsChose, strTag);
                    ShowInventory(strSelectedWarehouseID, strTag, strGoodsID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region ##Part 5 CRUD##

        #region "add del"
        /// <summary>
        /// Opens the goods selection dialog modally, seeded with the keywords, the current row
        /// count and the warehouse of the last row as a default, or null on an empty grid; an empty
        /// txtTotalRows counts as zero. The dialog receives this control. If AddToCart ran during
        /// the dialog, its flag makes the totals recompute once after the dialog closes.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID;

            try
            {
                // warehouse
                if (mcolGoodsChose.Count > 0)
                {
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }
                else
                {
                    strWarehouseID = null;
                }

                // total goods selected
                int intTotalGoodsSelected = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    intTotalGoodsSelected = int.Parse(txtTotalRows.Text);
                }

                GoodsFolder.SelectGoodsWindow oGoodsWindow = new GoodsFolder.SelectGoodsWindow();
                oGoodsWindow.Owner = System.Windows.Window.GetWindow(this) as MainWindow;
                oGoodsWindow.ReceiveData(this, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, intTotalGoodsSelected, strKeywords, strWarehouseID);

                oGoodsWindow.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotalQty();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Passes the trimmed keyword text as the dialog's first search.
        /// </summary>
        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }
        #endregion

        #region "batch no"

        /// <summary>
        /// The image Tag holds the row SN. The first row holding goods with that SN is handed, with
        /// its index, to the batch-number window for this document; an empty Tag or no match opens
        /// nothing.
        /// </summary>
        private void imgSelectBatchNo_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int i, j = -1;
            string strSN;

            try
            {
                strSN = (sender as Image).Tag.ToString();
                if (strSN == null || strSN.Length <= 0) return;

                Mouse.OverrideCursor = Cursors.Wait;

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null) continue;

                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        j = i;
                        break;
                    }
                }

                if (j >= 0)
                {
                    GoodsFolder.SelectBatchNoWindow oWindow = new GoodsFolder.SelectBatchNoWindow();
                    oWindow.Owner = Window.GetWindow(this) as MainWindow;
                    oWindow.ReceiveData(this, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, j, mcolGoodsChose[j]);

                    oWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With batch numbers enabled and chkSynBatchNo ticked, each typed change copies the
        /// trimmed text into BatchNo of every batch-enabled row holding goods, the edited row
        /// included. Blank text is ignored, so clearing one box does not clear the others. Batch ID
        /// and batch stock are not resolved here; txtBatchNo_LostFocus does that for the edited
        /// row.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i;
            string strBatchNo;

            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0) return;

                strBatchNo = (sender as TextBox).Text.Trim();

                // synchronize or not?
                if (gVar.SysPara.EnabledBatchNo && chkSynBatchNo.IsChecked == true)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID == null) continue;

                        if (mcolGoodsChose[i].EnabledBatchNo)
                        {
                            mcolGoodsChose[i].BatchNo = strBatchNo;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "qty TextChanged"
        /// <summary>
        /// With chkSynQTY ticked, writes the new quantity, formatted by gFun.Thousands at QtyDP
        /// places, into every enabled row holding goods except the one with strSN, which already
        /// shows the typed text. The totals are recomputed in both cases.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            int i;

            try
            {
                // synchronized qty or not
                if (chkSynQTY.IsChecked == true)
                {
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID == null) continue;

                        if (mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            mcolGoodsChose[i].QTY = gFun.Thousands(decNewQTY, gVar.SysPara.QtyDP);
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
        /// Only typing in a focused quantity box gets past the first two guards. Text that is blank
        /// or not a decimal is ignored; otherwise it is rounded to QtyDP places and passed on with
        /// the row SN from the Tag. mblnIsChangingQty is held true across UpdateQty and also reset
        /// in the catch, so a failure does not block later edits.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal decNewQty;
            string strSN = null;
            string strQTY;

            try
            {
                // fired only by keyboard input
                if (!mblnFocusQty) return;

                // avoid ‘mcolGoodsChose_CollectionChanged' caused this event
                if (mblnIsChangingQty) return;

                TextBox txt = sender as TextBox;

                strQTY = txt.Text.Trim().ToString();

                if (strQTY.Length <= 0) return;
                if (!gFun.IsDecimal(strQTY)) return;

                mblnIsChangingQty = true;

                strSN = txt.Tag.ToString();                
                decNewQty = gFun.MyRound(decimal.Parse(strQTY), gVar.SysPara.QtyDP);

                UpdateQty(strSN, decNewQty);

                mblnIsChangingQty = false;
            }
            catch (Exception ex)
            {
                mblnIsChangingQty = false;
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region "other things"

        // qty inventory
        // 显示库存
        private void ShowInventory(string strWarehouseID, string strSN, String strGoodsID)
        {
            // Re-reads stock for the first row holding goods whose SN is strSN, using that row's
            // own WarehouseID and unit. Its batch stock is read the same way, or cleared when
            // batch numbers are off or the row has no BatchID.
            int i;

            try
            {
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null) continue;

                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        // UnitID Changed , Inventory can't be ""
                        mcolGoodsChose[i].Inventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID,
                            mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit);

                        // batch no inventory                        
                        if (!gVar.SysPara.EnabledBatchNo || mcolGoodsChose[i].BatchID == null || mcolGoodsChose[i].BatchID.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchNoInventory = null;
                        }
                        else
                        {
                            mcolGoodsChose[i].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID,
                            mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, null, null, mcolGoodsChose[i].BatchID);
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);                
            }
        }

        // switch unit
        // 切换单位
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles the tagged row between its small and big unit: a row on its small unit moves
            // to the big one with UsingSmallUnit false, and any other unit goes to the small one.
            // Example: UnitID equal to SmallUnitID switches to BigUnitID. The QTY text is kept; at
            // save SaveStockDetail multiplies a big-unit quantity by UnitConversionRate for
            // qty_small_unit. Stock is then re-read in the new unit.
            int i = 0;
            
            try
            {
                MysqlClass.CloseCnn();

                String strOldUnitID;
                string strOldUnitName;
                string strSmallUnitID;
                string strSmallUnitName;
                string strBigUnitID;
                string strBigUnitName;
                
                string strSN = (sender as Image).Tag.ToString();

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null) continue;

                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        // unit id
                        strOldUnitID = mcolGoodsChose[i].UnitID;
                        strOldUnitName = mcolGoodsChose[i].UnitName;

                        // small / big unit id
                        strSmallUnitID = mcolGoodsChose[i].SmallUnitID;
                        strSmallUnitName = mcolGoodsChose[i].SmallUnitName;
                        strBigUnitID = mcolGoodsChose[i].BigUnitID;
                        strBigUnitName = mcolGoodsChose[i].BigUnitName;
                        
                        // swtich
                        if (strOldUnitID.Equals(strSmallUnitID))
                        {                            
                            mcolGoodsChose[i].UnitID = strBigUnitID;
                            mcolGoodsChose[i].UnitName = strBigUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[i].UnitID = strSmallUnitID;
                            mcolGoodsChose[i].UnitName = strSmallUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = true;
                        }

                        UpdateTotalQty();

                        // UnitID Changed , Inventory can't be ""
                        mcolGoodsChose[i].Inventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID,
                            mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit);

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        } // switch unit
        #endregion

        #region "add remove del"

        /// <summary>
        /// Removes the row whose SN is in the image Tag. When the grid holds only the placeholder
        /// row, a message is shown and nothing is removed. In edit mode a removed row that held
        /// goods is queued in mcolGoodsRemove so its stock_io record is deleted at save. An emptied
        /// grid gets a new placeholder, then row numbers, totals and batch columns are refreshed.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }

                string strSN = (sender as Image).Tag.ToString();

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        // for edit ; new added rows will not be record
                        if (mintOPType == gConst.OP_TYPE_EDIT && mcolGoodsChose[i].GoodsID != null)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);
                        }

                        mcolGoodsChose.RemoveAt(i);
                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                        }

                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotalQty();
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
        #endregion

        #region "SaveVoucher SaveChildRows"

        /// <summary>
        /// Runs one SQL text with its parameter list on the shared connection inside the given
        /// transaction and returns ExecuteNonQuery's affected-row count. Parameter names must be
        /// unique within one text, which is why SaveStockDetail suffixes them with the row index.
        /// </summary>
        private int ExecuteWithParameters(string strSQL, MySqlTransaction transaction, List<MySqlParameter> lstParams)
        {
            MySqlCommand oCmd = new MySqlCommand(strSQL, MysqlClass.Connection, transaction);
            oCmd.Parameters.AddRange(lstParams.ToArray());
            return oCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the highest internal_stockin row_id for this owner created by the current user,
        /// taken as the voucher just added, or null when the query throws. Called after a committed
        /// add, both from Save and from HandlePrint.
        /// </summary>
        private string GetDAfterAdd()
        {
            string strID = null;

            try
            {
                strID = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from internal_stockin where owner_id=" + gVar.gstrOwnerID + 
                    " and created_by=" + gVar.gUser.UserID.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }

        #region SaveDate
        // load data from DB
        // 从数据库载入数据
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                // Add mode has no voucher number or stored time yet, so both panels are collapsed;
                // edit and view show them. Any other mode value leaves them as they are.
                switch (intOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        spVoucherNo.Visibility = Visibility.Collapsed;
                        spTime.Visibility = Visibility.Collapsed;
                        break;
                    case gConst.OP_TYPE_EDIT:
                    case gConst.OP_TYPE_VIEW:
                        spVoucherNo.Visibility = Visibility.Visible;
                        spTime.Visibility = Visibility.Visible;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point that sets the mode and loads data. Add mode fills today's date, ticks
        /// inventory display and adds a placeholder row. Edit and view load the header and the
        /// detail rows, into mcolGoodsChose and mcolGoodsOriginal, and edit records the baseline
        /// fingerprint for NeedSave. mintOPType is assigned first because the checkbox handlers,
        /// SetVisibleBatchNo and Permission all read it. ChangeFromAddToEdit calls this again in
        /// edit mode.
        /// </summary>
        public void ReceiveData(int intOPType, String strID)
        {
            try
            {
                mintOPType = intOPType;
                mstrID = strID;
                mintOPType = intOPType;

                EmployeeClass.cboLoadEmployee(cboReceivedFrom, gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, "EMPLOYEE", intOPType == gConst.OP_TYPE_ADD, true);

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = System.DateTime.Now;
                    // Ticking the box raises chkShowInventory_Checked, which sets column
                    // visibility; its background read is skipped while mblnFirstTimeLoad is still
                    // true.
                    chkShowInventory.IsChecked = true;

                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT || mintOPType == gConst.OP_TYPE_VIEW)
                {
                    mstrID = strID;

                    chkShowInventory.IsChecked = false;

                    // Title Area
                    LoadBaseInfo(mstrID, false);

                    // Goods Detail
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, mintOPType, ref mintSN, strID,
                        gVar.PrimaryCurrency, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false);

                    // The baseline is taken after the rows are loaded, so only later changes make
                    // NeedSave true.
                    if (mintOPType == gConst.OP_TYPE_EDIT)
                    {
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }

                // Visibility and rights are applied after the rows exist, so the batch columns
                // reflect the loaded goods.
                SetCtrlsVisible(intOPType);
                SetVisibleBatchNo();

                Permission(intOPType);

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // save basic info
        private int SaveVoucher(MySqlTransaction transaction, string strReceivedFrom, string strVoucherDate,
            string strDesc, string strVoucherNo)
        {
            // Writes the header row in the caller's transaction. Add mode inserts owner, voucher
            // number, date, description, total quantity from txtTotalQty, handled-by and creator;
            // any other mode updates the row with row_id mstrID, leaving voucher_no untouched and
            // stamping modified_by and modified_datetime. Text values are bound as parameters,
            // null becoming an empty string. Returns the affected-row count, or -1 after a message
            // when there is no ID or the statement throws.
            int intResult = -1;

            try
            {
                string strSQL = null;
                List<MySqlParameter> lstParams = new List<MySqlParameter>();

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // INSERT INTO table (field1, field2,...fieldN) VALUES (value1, value2,...valueN);
                    strSQL = "insert into internal_stockin(owner_id,voucher_no,voucher_date,description,total_qty,handled_by,created_by)value(" +
                             gVar.gstrOwnerID + "," +
                             "@voucher_no," +
                             "@voucher_date," +
                             "@description," +
                             gFun.StandardSQLNumber(txtTotalQty.Text) + "," +                             
                             strReceivedFrom + "," +
                             gVar.gUser.UserID.ToString() +
                             ")";

                    lstParams.Add(new MySqlParameter("@voucher_no", strVoucherNo ?? ""));
                    lstParams.Add(new MySqlParameter("@voucher_date", strVoucherDate ?? ""));
                    lstParams.Add(new MySqlParameter("@description", strDesc ?? ""));
                }
                else
                {
                    // mstrID can't be null
                    if (mstrID == null || mstrID.Length <= 0)
                    {
                        intResult = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30286"));                        
                        return intResult;
                    }

                    strSQL = "update internal_stockin set " +
                            " voucher_date=@voucher_date," +
                            " description=@description," +
                            " total_qty=" + gFun.StandardSQLNumber(txtTotalQty.Text) + "," +
                            " modified_by=" + gVar.gUser.UserID.ToString() + "," +
                            " modified_datetime=@modified_datetime" +
                            ",handled_by=" + strReceivedFrom +
                            " where row_id =" + mstrID;

                    lstParams.Add(new MySqlParameter("@voucher_date", strVoucherDate ?? ""));
                    lstParams.Add(new MySqlParameter("@description", strDesc ?? ""));
                    lstParams.Add(new MySqlParameter("@modified_datetime", gFun.GetNowDateTime()));
                }

                // exec UPDATE/INSERT
                intResult = ExecuteWithParameters(strSQL, transaction, lstParams);
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }        
        #endregion

        #region SaveDetail
        
        // save goods list
        private int SaveStockDetail(MySqlTransaction transaction, string strVoucherNo, string strVoucherDate)
        {
            // Writes the detail rows to stock_io inside the caller's transaction. Add mode first
            // looks up the new header's row_id by voucher number; edit mode uses mstrID and first
            // deletes the records of rows in mcolGoodsRemove. Each goods row is validated, then
            // appended either to a multi-row INSERT (add mode, or rows flagged IsNewAdded in edit)
            // or to a batch of UPDATE statements keyed by DetailID. A batch runs when it reaches
            // gConst.MAX_NUMBER_OF_SQL rows, the rest at the end.
            int i;
            int intResult = -1;
            string strSQL;
            string strLastID = null;

            string strDetailInsert;

            bool blnNeedSave = false;

            string strQTY;
            string strQTYSU;
            string strIsSU;

            // used for batch_no
            string strBatchNo = "";
            string strExpirationDate;
            string strBatchID = "-1";

            int intInsertCount = 0;
            int intUpdateCount = 0;
            String strInsertValues = "";
            String strUpdateValues = "";
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();

            try
            {
                // Every detail row is written with DOC_TYPE_IGR as its voucher_type_id.
                int intIOType = gConst.DOC_TYPE_IGR;

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // detail
                    strSQL = "select row_id from internal_stockin where owner_id= " + gVar.gstrOwnerID + 
                        " and voucher_no=" + gFun.SngQuote(strVoucherNo);

                    strLastID = MysqlClass.GetOneFieldValue(strSQL);

                    // An empty row_id means the header just written was not found, so no detail is
                    // inserted and -1 is returned.
                    if (strLastID.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30225"));                        
                        return intResult;
                    }
                }
                else if(mintOPType == gConst.OP_TYPE_EDIT)
                {
                    strLastID = mstrID;

                    // must delete first: rows removed by the user
                    // 因为引用的时候强制性要求主数据库上必须先做表头，并做存货检查
                    // 所以不管是做几份表尾引用的单据的表头都会在引用的时候把库存给占住
                    // 所以可以大胆的删除那些存在数据库但是在表尾不存在的旧记录来增加用户体验，增加系统响应速度，减少复杂性

                    string strDetailIDBeRemoved = "";

                    // Joins the DetailIDs of removed rows into one IN list, for example "12,15";
                    // rows without a DetailID are skipped, and with none left no delete runs.
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID == null) continue;

                        if (mcolGoodsRemove[i].DetailID != null)
                        {
                            if (strDetailIDBeRemoved.Length > 0)
                            {
                                strDetailIDBeRemoved += ",";
                            }

                            strDetailIDBeRemoved += mcolGoodsRemove[i].DetailID;
                        }
                    }

                    // ’removed’ rows by user
                    if (strDetailIDBeRemoved.Length > 0)
                    {
                        // The delete runs with the transaction passed in, like the inserts and
                        // updates below.
                        intResult = MysqlClass.ExecuteSQL("delete from stock_io where row_id in (" + strDetailIDBeRemoved + ")", transaction);
                        if (intResult == -1)
                        {
                            return intResult;
                        }
                    }
                }

                // begin save detail
                strDetailInsert = "insert into stock_io(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,remark,batch_id,sort_id)values ";

                // begin save
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Rows without goods, such as a placeholder, are not saved.
                    if (mcolGoodsChose[i].GoodsID == null) continue;

                    if (mintOPType == gConst.OP_TYPE_ADD)
                    {
                        blnNeedSave = true;
                    }
                    else if (mintOPType == gConst.OP_TYPE_EDIT)
                    {
                        // new added line but not reference
                        if (mcolGoodsChose[i].IsNewAdded)
                        {
                            blnNeedSave = true;
                        }
                        else
                        {
                            blnNeedSave = false;
                        }
                    }

                    // get batch ID
                    if (mcolGoodsChose[i].BatchNo == null || mcolGoodsChose[i].BatchNo.Length <= 0)
                    {
                        strBatchNo = "";
                        strBatchID = "-1";
                    }
                    else
                    {
                        strBatchNo = mcolGoodsChose[i].BatchNo;

                        strExpirationDate = gFun.FormatDate(mcolGoodsChose[i].ExpirationDate);                        
                        strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, true, strExpirationDate, mcolGoodsChose[i].DisplayedExpirationDate);

                        // invalid character
                        if (strBatchID == null)
                        {
                            return -1;
                        }
                    }

                    // 3. quantity
                    if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                    {
                        // A blank or non-decimal quantity stops the save with a message naming the
                        // row number; rows before it are not yet executed unless a full batch
                        // already ran.
                        MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" +
                            gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                        return -1;
                    }

                    if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" +
                            gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                        return -1;
                    }

                    // Quantities are stored as absolute values, so "-3" is saved as 3.
                    // qty_small_unit equals qty on the small unit and qty × UnitConversionRate on
                    // the big unit, for example 2 × 12 = 24, and is_small_unit records which case
                    // applies.
                    strQTY = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)).ToString();

                    if (mcolGoodsChose[i].UsingSmallUnit)
                    {
                        strIsSU = "1" ;
                        strQTYSU = strQTY;
                    }
                    else
                    {
                        strIsSU = "0";
                        strQTYSU = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY) * mcolGoodsChose[i].UnitConversionRate).ToString();
                    }

                    strQTY = gFun.StandardSQLNumber(strQTY);
                    strQTYSU = gFun.StandardSQLNumber(strQTYSU);

                    // add detail to document
                    // 增加明细
                    if (blnNeedSave)
                    {
                        intInsertCount++;

                        // The first row starts the statement with strDetailInsert; each later row
                        // adds a comma and another value tuple to the same INSERT.
                        if (strInsertValues.Length <= 0)
                        {
                            strInsertValues = strDetailInsert;
                        }
                        else
                        {
                            strInsertValues += ",";
                        }

                        strInsertValues = strInsertValues +
                            "(" +
                            gVar.gstrOwnerID + "," +
                            intIOType.ToString() + "," +
                            strLastID + "," + // voucher id
                            "@ins_date" + i + "," +
                            mcolGoodsChose[i].WarehouseID + "," +
                            mcolGoodsChose[i].GoodsID + "," +
                            mcolGoodsChose[i].UnitID + "," +
                            strQTY + "," +
                            strQTYSU + "," +
                            strIsSU + "," +
                            "@ins_remark" + i + "," +
                            strBatchID + "," +
                            mcolGoodsChose[i].RowNo +
                            ")";

                        // Date and remark are bound as parameters suffixed by the row index i, so
                        // @ins_date0 and @ins_date3 stay distinct in one statement. sort_id stores
                        // the row's RowNo.
                        lstInsertParams.Add(new MySqlParameter("@ins_date" + i, strVoucherDate ?? ""));
                        lstInsertParams.Add(new MySqlParameter("@ins_remark" + i, mcolGoodsChose[i].Remark ?? ""));

                        // A full insert batch must report exactly one affected row per tuple; any
                        // other count aborts with -1. Counter, text and parameter list are then
                        // reset for the next batch.
                        if (intInsertCount >= gConst.MAX_NUMBER_OF_SQL)
                        {
                            intResult = ExecuteWithParameters(strInsertValues, transaction, lstInsertParams);
                            if (intResult != intInsertCount)
                            {
                                return -1;
                            }
                            intInsertCount = 0;
                            strInsertValues = "";
                            lstInsertParams = new List<MySqlParameter>();
                        }

                    }// add detail to document

                    // update detail to document
                    // 修改明细
                    else
                    {
                        // Updates are separate statements joined with semicolons and run together,
                        // each aimed at its own row_id within this owner.
                        intUpdateCount++;

                        if (strUpdateValues.Length>0)
                        {
                            strUpdateValues += ";";
                        }

                        strUpdateValues = strUpdateValues + "update stock_io set" +
                            " voucher_date=@upd_date" + i +
                            ",warehouse_id=" + mcolGoodsChose[i].WarehouseID +
                            ",goods_id=" + mcolGoodsChose[i].GoodsID +
                            ",unit_id =" + mcolGoodsChose[i].UnitID +
                            ",qty=" + strQTY +
                            ",qty_small_unit=" + strQTYSU +
                            ",is_small_unit=" + strIsSU +
                            ",remark=@upd_remark" + i +
                            ",batch_id=" + strBatchID +
                            ",sort_id=" + mcolGoodsChose[i].RowNo +
                            " where row_id =" + mcolGoodsChose[i].DetailID +
                            " and owner_id=" + gVar.gstrOwnerID;

                        lstUpdateParams.Add(new MySqlParameter("@upd_date" + i, strVoucherDate ?? ""));
                        lstUpdateParams.Add(new MySqlParameter("@upd_remark" + i, mcolGoodsChose[i].Remark ?? ""));

                        // An update batch fails only on a negative result; its affected-row count
                        // is not compared with the number of statements.
                        if (intUpdateCount >= gConst.MAX_NUMBER_OF_SQL)
                        {
                            intResult = ExecuteWithParameters(strUpdateValues, transaction, lstUpdateParams);
                            if (intResult < 0)
                            {
                                return -1;
                            }
                            intUpdateCount = 0;
                            strUpdateValues = "";
                            lstUpdateParams = new List<MySqlParameter>();
                        }
                    }
                }

                // Leftover rows below the batch size run here. intResult ends as the count of the
                // last statement run; if nothing ran it keeps -1, which Save treats as failure.
                if (strInsertValues.Length>0)
                {
                    // The last partial insert and update batches are run with the transaction
                    // passed in, like the batches flushed at 500 rows.
                    intResult = ExecuteWithParameters(strInsertValues, transaction, lstInsertParams);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                if (strUpdateValues.Length > 0)
                {
                    intResult = ExecuteWithParameters(strUpdateValues, transaction, lstUpdateParams);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                intResult = -1;
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }
       
        #endregion

        #endregion

        /// <summary>
        /// Enter in the keyword box works as a scan. When GS1 DataBar parsing is enabled and
        /// succeeds, the GTIN replaces the text for the goods lookup and the parsed data goes on to
        /// AddToCart. A known code adds one small-unit item without a duplicate prompt, scrolls to
        /// the end and clears the box for the next scan; an unknown code opens the goods dialog
        /// with the original text.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            string strGoodsID;
            String strKeywords;
            GS1Class oBarCode = null;

            try
            {
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (strKeywords.Length <= 0) return;

                    string strGS1 = strKeywords;

                    // gs1
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        oBarCode = sysFun.ParseGS1(strGS1);
                        if (oBarCode != null)
                        {
                            strGS1 = oBarCode.GTIN;
                        }
                    }
                    // end gs1

                    strGoodsID = sysFun.GetGoodsIDFromCode(strGS1);

                    if (strGoodsID != null)
                    {
                        // goods not disabled
                        AddToCart(strGoodsID, true, 1, false, (int)gVar.IsUsingSU.SmallUnit, false, -1, false, oBarCode);

                        gFun.ScrollToEnd(scrMain);
                        UpdateTotalQty();

                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strKeywords);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a change fingerprint from the handled-by value, voucher date, total quantity and
        /// description, then warehouse, unit, quantity and remark of each goods row, concatenated
        /// in that order and passed to EncryptClass.GetMd5 with length 32. Only these fields count,
        /// so changing any other field, such as a batch number, leaves the fingerprint as it was.
        /// Returns null after a reported exception.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strFlag = null;
            String strTotal = "";

            try
            {
                if (cboReceivedFrom.SelectedValue != null)
                {
                    strTotal += cboReceivedFrom.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate != null)
                {
                    strTotal += gFun.FormatDate(((DateTime)dateVoucher.SelectedDate));
                }

                strTotal += txtTotalQty.Text.Trim();
                strTotal += txtDesc.Text.Trim();                

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if(mcolGoodsChose[i].GoodsID!=null)
                    {                        
                        if (mcolGoodsChose[i].WarehouseID != null)
                        {
                            strTotal += mcolGoodsChose[i].WarehouseID;
                        }

                        if (mcolGoodsChose[i].UnitID != null)
                        {
                            strTotal += mcolGoodsChose[i].UnitID;
                        }

                        if (mcolGoodsChose[i].QTY != null)
                        {
                            strTotal += mcolGoodsChose[i].QTY;
                        }

                        if (mcolGoodsChose[i].Remark != null)
                        {
                            strTotal += mcolGoodsChose[i].Remark;
                        }
                    }
                }

                strFlag = EncryptClass.GetMd5(strTotal, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strFlag;
        }

        /// <summary>
        /// Compares a fresh fingerprint with the baseline; any difference means unsaved changes. In
        /// add mode the baseline is never set, so the answer is true; a null fresh fingerprint
        /// throws into the catch and the answer is false.
        /// </summary>
        private bool NeedSave()
        {
            bool blnNeedSave = false;

            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();

                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeedSave = false;
                }
                else
                {
                    blnNeedSave = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnNeedSave;
        }


        // 添加模式转编辑模式
        private void ChangeFromAddToEdit()
        {
            // Renames this tab's header in the main window with a localized text and reloads the
            // control in edit mode with mstrID, which the caller must have filled through
            // GetDAfterAdd beforehand.
            try
            {
                MainWindow oMainWindow = ((MainWindow)Window.GetWindow(this));
                string strText = gFun.ReadTextFromLanguage("10504");
                oMainWindow.TabIsOpened(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT).Header = strText;

                ReceiveData(gConst.OP_TYPE_EDIT, mstrID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region "Print"
        /// <summary>
        /// Shared by print, preview and export. Empty rows are removed first. Add mode then saves
        /// silently and either switches to edit mode (preview, export) or clears the screen after
        /// printing; edit mode offers to save unsaved changes; view mode prints as shown.
        /// ExcelHelper.PrintDoc produces the output with the voucher ID and number.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnSetting_A4 = false;
            bool blnClearAfterPrint = false;
            bool blnCancelPrintSetting = false;
            string strVoucherNo = null;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;
                
                // before print, we must check whether we have a default printer or not
                // 在打印前，首先要确保有选择一部默认打印机

                if (intPrintType == gConst.PRINT_TYPE_PRINT)
                {
                    // Only a real print needs a printer: its name is read from the local ini under
                    // this document's message ID, and an empty or uninstalled name stops with a
                    // message and flags the settings dialog for finally.
                    string strActivePrinter = gVar.giniLocal.ReadString("active_printer", gConst.MSG_ID_INTERNAL_GOODS_RECEIPT.ToString(), "");

                    if (strActivePrinter.Length <= 0)
                    {
                        blnSetting_A4 = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        // make sure printer is installed
                        if (!PrinterClass.ExistedPrinterName(strActivePrinter))
                        {
                            blnSetting_A4 = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }
                }

                // remove empty rows
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                switch (mintOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        if (gVar.gUser.ItemReturnAdd == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            // Saves without a success message and keeps the wait cursor; if the
                            // save fails nothing is printed.
                            if(!Save(sender, e, false, false))
                            {
                                return;
                            }

                            // after save, id must be not null
                            mstrID = GetDAfterAdd();

                            if (mstrID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30294"));
                                return;
                            }

                            // not normal print: switch to edit mode
                            if (intPrintType != gConst.PRINT_TYPE_PRINT)
                            {
                                // Preview and export switch to edit mode and print with the new
                                // voucher number; a real print in add mode passes no voucher
                                // number and clears the screen afterwards.
                                ChangeFromAddToEdit();
                                strVoucherNo = txtVoucherNo.Text;
                            }
                            else
                            {
                                // normal print: start a new voucher afterwards
                                blnClearAfterPrint = true;
                            }
                        }
                        else
                        {
                            return;
                        }

                        break;
                    case gConst.OP_TYPE_EDIT:
                        if (gVar.gUser.ItemReturnEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            // current page need save?
                            if (NeedSave())
                            {
                                // ask user to save
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!Save(sender, e, false, false))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // Declining the save prints the stored rows in
                                    // mcolGoodsOriginal rather than the edited grid.
                                    blnCancelPrintSetting = true;
                                }
                            }
                        }

                        // Without the edit right no save is offered and the grid rows are printed
                        // as they are.
                        strVoucherNo = txtVoucherNo.Text;

                        break;
                    default:
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                }

                if (blnCancelPrintSetting)
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, mcolGoodsOriginal, mstrID, intPrintType, null, strVoucherNo, false);
                }
                else
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, mcolGoodsChose, mstrID, intPrintType, null, strVoucherNo, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {                
                // Re-enables both buttons and clears the cursor, also after the early returns
                // above.
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;

                if (blnSetting_A4)
                {
                    // The settings dialog is opened by raising the settings button's Click event
                    // through the dispatcher, after the cursor has been reset.
                    btnPrint.Dispatcher.Invoke(new Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }));
                }
                else if (blnClearAfterPrint)
                {
                    // Reached only after a real print of a newly added voucher; ClearData leaves a
                    // fresh placeholder row.
                    ClearData();
                }
            }
        } // func


        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // Preview path of HandlePrint; it skips the printer check.
            HandlePrint(sender, e, gConst.PRINT_TYPE_PREVIEW);
        }

        #endregion

        #endregion

        #region "GUI events"

        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Filters each typed chunk: the pattern accepts digits with at most one dot, such as
            // "5", "." or ".5", and rejects letters. A "." is also rejected when the box already
            // holds one, so "1.2" can't take a second dot. Setting Handled to true blocks the
            // input.
            Regex regex = new Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$"); //regex that matches allowed text
            if (regex.IsMatch(e.Text))
            {
                if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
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

        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing the flag stops txtQty_TextChanged from acting on later non-keyboard
                // changes to this box.
                mblnFocusQty = false;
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
                HandlePrint(sender, e, gConst.PRINT_TYPE_PRINT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marks keyboard focus for txtQty_TextChanged, then selects all the text so typing
            // replaces it.
            mblnFocusQty = true;

            GridClass.SelectAllText(sender, e);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
            // Opens the internal stock-in list tab in the main window, passing -1 as the mode.
            oMainWindow.OpenTab(sender, e, gConst.MSG_ID_INTERNAL_STOCK_IN_LIST, -1);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the printer setup dialog for this document's message ID; HandlePrint also
            // triggers it by raising a click on this button.
            Settings.PrinterSetupWindow oWindow = new Settings.PrinterSetupWindow();
            oWindow.Owner = Window.GetWindow(this) as MainWindow;

            oWindow.ReceiverData(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT);
            oWindow.ShowDialog();
        }

        private void txtQty_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // gFun.AllowTextBoxDecimal decides per key whether to block it, given QtyDP decimal
            // places.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }

        // first time to adjust whole size
        // 首次调整整体大小
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so setting the
            // grid's minimum height and placing the description above it run only the first time.
            // Clearing mblnFirstTimeLoad also allows background inventory reads and the goods-name
            // popup.
            if (mblnFirstTimeLoad)
            {
                // datagrid
                sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);

                // put description / cboMain on top of the grid
                // 把备注信息摆在DataGrid之上，这样当为小屏幕，隐藏头部后依然能看到
                gFun.PlaceAbove(txtDesc, srcBottom);
                              
                mblnFirstTimeLoad = false;
            }
        }

        private void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            // On leaving a batch box, resolves the typed batch number for the row whose SN is in
            // the Tag. Blank text clears the row's batch ID, number and stock. Otherwise
            // sysFun.InsertAndGetBatchID supplies the ID, with false as third argument where
            // SaveStockDetail passes true, and batch stock is read when batch numbers are enabled
            // and an ID came back, else cleared.
            int i = 0;
            string strSN = null;
            string strBatchNo;
            string strBatchID;

            try
            {
                // arise by input
                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null) return;

                strBatchNo = strSN;

                // get batch no
                strBatchNo = (sender as TextBox).Text.Trim().ToString();

                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null) continue;

                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchID = null;
                            mcolGoodsChose[i].BatchNo = null;
                            mcolGoodsChose[i].BatchNoInventory = null;
                            break;
                        }

                        strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, false);
                        mcolGoodsChose[i].BatchID = strBatchID;
                        mcolGoodsChose[i].BatchNo = strBatchNo;

                        if (!gVar.SysPara.EnabledBatchNo || strBatchID == null || strBatchID.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchNoInventory = null;
                        }
                        else
                        {
                            mcolGoodsChose[i].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID,
                            mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, null, null, mcolGoodsChose[i].BatchID);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Delegates batch selection to sysFun.HandelOnSelectBatchNo with this control, the
            // clicked button and the rows.
            sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, this, sender, mcolGoodsChose);
        }

        // wareouse in grid
        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            // Set here and cleared on LostFocus, so cboWarehouseGrd_SelectionChanged acts only
            // while the user is in a warehouse combo.
            mblnFocuscboWarehouse = true;
        }
        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }

        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Showing stock also updates the batch-stock column and starts a background
                // re-read for all rows; unchecking only updates the columns.
                SetVisibleInventory();
                SetVisibleBatchNo();
                BeginThreadDelegateReadInventory();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                SetVisibleInventory();
                SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the stock column as IsVisibleOfInventory decides. The checkbox itself appears only
        /// in edit mode: add mode always shows stock and view mode never does, so there is nothing
        /// to toggle there.
        /// </summary>
        private void SetVisibleInventory()
        {
            try
            {
                if (IsVisibleOfInventory())
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Collapsed;
                }

                if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    chkShowInventory.Visibility = Visibility.Visible;
                }
                else
                {
                    chkShowInventory.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private bool IsVisibleOfInventory()
        {
            // View mode gives false, edit mode follows the checkbox, and every other value, add
            // mode or -1 before ReceiveData, gives true.
            bool blnVisible = false;
            try
            {
                if (mintOPType == gConst.OP_TYPE_VIEW)
                {
                    blnVisible = false;
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    if (chkShowInventory.IsChecked == true)
                    {
                        blnVisible = true;
                    }
                    else
                    {
                        blnVisible = false;
                    }
                }
                else
                {
                    blnVisible = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnVisible;
        }

        /// <summary>
        /// Starts at most one inventory refresh at a time, and none before the first Loaded.
        /// Delegate.BeginInvoke runs DoBackgroudWork on a thread-pool thread, and that method only
        /// queues the real work back onto the UI dispatcher. mblnIsThreadRunning is set here and
        /// cleared by the queued work when it finishes.
        /// </summary>
        private void BeginThreadDelegateReadInventory()
        {
            try
            {
                // thread not finished
                if (mblnIsThreadRunning) return;
                // first time load
                if (mblnFirstTimeLoad) return;

                ThreadDelegate oThreadDelegate = new ThreadDelegate(DoBackgroudWork);
                IAsyncResult result = oThreadDelegate.BeginInvoke(null, null);

                mblnIsThreadRunning = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs off the UI thread, so instead of touching the grid it posts a callback at Normal
        /// priority to this control's Dispatcher. ReadAllInventoryForChoseGoods then works on the
        /// bound rows on the UI thread, and the running flag is cleared there.
        /// </summary>
        private void DoBackgroudWork()
        {
            try
            {
                ThreadDelegate dts = new ThreadDelegate(() =>
                {
                    InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, false);
                    mblnIsThreadRunning = false;
                });

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, dts);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Parameterless callback type, used both for the thread-pool call and for the dispatcher
        /// callback.
        /// </summary>
        private delegate void ThreadDelegate();

        /// <summary>
        /// Empties this screen without a placeholder row, resets the date and the description
        /// placement, then asks the main window to open the receipt tab in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData(false);

                dateVoucher.SelectedDate = DateTime.Now;
                gFun.PlaceAbove(txtDesc, srcBottom);

                int intMsgID = gConst.MSG_ID_INTERNAL_GOODS_RECEIPT;

                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);                
                oMainWindow.OpenTab(sender, e, intMsgID, gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects all text on focus so typing replaces the batch number.
            GridClass.SelectAllText(sender, e);
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export path of HandlePrint; like preview, it skips the printer check.
            HandlePrint(sender, e, gConst.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Validates and writes the whole voucher in one transaction. A handled-by choice, at least
        /// one goods row after empty rows are removed, and a date are required. Voucher number (add
        /// only), header, detail rows and CostClass flags are then written in that order, and any
        /// failing step returns false. finally commits or rolls back and does the follow-up for the
        /// mode and the calling button.
        /// </summary>
        private bool Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess=true, 
            bool blnSetCursorToBeNull=true, bool blnIsClickedSaveAndNewButton = false, 
            bool blnIsClickedSaveButton = false)
        {
            string strLastID = null;

            // Nothing is committed unless blnSaved is set at the end of try, so every early return
            // before it leads to a rollback or, before the transaction, to no write at all.
            string strReceivedFrom = "-1";
            string strVoucherDate = null;
            string strDesc;
            string strVoucherNo = "";

            MySqlTransaction transaction = null;

            bool blnSaved = false;
            bool blnTransactionInit = false;

            try
            {
                // received from
                if (cboReceivedFrom.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30295"));
                    return false;
                }
                strReceivedFrom = cboReceivedFrom.SelectedValue.ToString();

                // remove empty rows
                sysFun.RemoveEmptyRows(mcolGoodsChose);

                // if all empty, can't save
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }
                
                // date
                if (!dateVoucher.SelectedDate.HasValue)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return blnSaved;
                }

                // The FormatDate value is only a starting point; both branches below replace it
                // with a date-time string.
                strVoucherDate = gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                DateTime dtVoucherDate = (DateTime)dateVoucher.SelectedDate;                                

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    strVoucherDate = gFun.FormatDateTime(dtVoucherDate);

                    // Add mode stores the picker value through FormatDateTime, and
                    // IsOverRestrictedQtyOfVoucher can stop the save for that date before anything
                    // is written.
                    if (sysFun.IsOverRestrictedQtyOfVoucher("internal_stockin", (DateTime)dateVoucher.SelectedDate, true))
                    {
                        return false;
                    }
                }
                else
                {
                    // Edit mode keeps the time chosen in the combos, which LoadBaseInfo filled
                    // from the stored voucher date.
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(dtVoucherDate, cboHour, cboMinute, cboSecond);
                }

                strDesc = txtDesc.Text.Trim();
                
                // From here the buttons are disabled and the wait cursor shown; finally restores
                // the buttons in every case and the cursor when blnSetCursorToBeNull is true,
                // which HandlePrint sets false.
                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;

                // Only the two button-driven saves close the shared connection before the
                // transaction starts; the silent save from HandlePrint does not.
                if (blnIsClickedSaveAndNewButton || blnIsClickedSaveButton)
                {
                    MysqlClass.CloseCnn();
                }

                // The header, detail and cost-flag writes all receive this transaction;
                // blnTransactionInit tells finally there is something to commit or roll back.
                transaction = MysqlClass.Connection.BeginTransaction();
                blnTransactionInit = true;

                // get doc no
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // A missing voucher number returns false, and finally rolls back the still
                    // empty transaction.
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, (DateTime)dateVoucher.SelectedDate, 
                        gConst.DOC_TYPE_IGR, false);

                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }

                // head
                if (SaveVoucher(transaction, strReceivedFrom, strVoucherDate, strDesc, strVoucherNo) < 0)
                {
                    return false;
                }
                
                // detail
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // In add mode the new header's row_id is read back by voucher number, newest
                    // first, for CostClass.UpdateFlagWhenSave.
                    strLastID = MysqlClass.GetOneFieldValue("select row_id from internal_stockin where voucher_no=" + gFun.SngQuote(strVoucherNo) + " order by row_id desc");
                }
                else
                {
                    strLastID = mstrID;
                }

                // save detail rows
                if (SaveStockDetail(transaction, strVoucherNo, strVoucherDate) < 0)
                {
                    return false;
                }

                // mark flag
                if(!CostClass.UpdateFlagWhenSave(transaction, gConst.DOC_TYPE_IGR, strLastID, strVoucherDate,
                    mstrOldDateTime, mintOPType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal))
                {
                    return false;
                }

                // Reached only when every step succeeded; this assignment alone decides commit
                // versus rollback.
                blnSaved = true;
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

                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;

                if (blnTransactionInit)
                {
                    if (blnSaved)
                    {
                        // After commit, the refresh flags for other screens are raised and the
                        // first row's warehouse is stored as this user's default.
                        transaction.Commit();

                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        gVar.NeedRefreshInternalStockinQuery = true;

                        // save warehouse ID to ini
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);

                        // Add mode: Save and New clears the screen for the next voucher, and plain
                        // Save fetches the new ID and reloads in edit mode. A save from
                        // HandlePrint sets neither flag, so it does its own follow-up.
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            if (blnIsClickedSaveAndNewButton)
                            {
                                ClearData();
                            }
                            else if (blnIsClickedSaveButton)
                            {
                                mstrID = GetDAfterAdd();

                                ChangeFromAddToEdit();
                            }
                        }
                        else if (mintOPType == gConst.OP_TYPE_EDIT)
                        {
                            // clear remove goods
                            mcolGoodsRemove.Clear();

                            // get inventory again
                            // reload doc detail to add null row id
                            if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                            {
                                // Rows inserted by this save have no DetailID on screen, while
                                // later saves update by DetailID, so the details are reloaded from
                                // the database when any such row exists.
                                sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, mintOPType, ref mintSN, mstrID, gVar.PrimaryCurrency,
                                    mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false);
                            }
                            
                            if (chkShowInventory.IsChecked == true)
                            {
                                BeginThreadDelegateReadInventory();
                            }

                            // The new baseline makes NeedSave false until the next change, and
                            // mstrOldDateTime becomes the date just saved for the next CostClass
                            // call.
                            mstrNewFlagSave = GetFlagForNeedSave();
                            mstrOldFlagSave = mstrNewFlagSave;

                            mstrOldDateTime = strVoucherDate;
                        }

                        if (blnShowMsgOfSuccess)
                        {                            
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));                            
                        }
                    }
                    else
                    {
                        // Any failed step ends here, undoing every write of this save.
                        transaction.Rollback();
                    }
                }
            }

            return blnSaved;
        }

        // header click
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts a row next to the clicked one through sysFun.InsertRow, keyed by the image
            // Tag's SN; "txtQty" names the cell box handed to the helper, and mintSN advances by
            // ref.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), 
                ref mintSN, gConst.DOC_CATEGORY_INVENTORY, "txtQty", txtTotalRows);
        }


        #region "good name search popup"

        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Opens the goods search popup for the typed name, but only after the first load and
            // while a name box has user focus, so binding a name into a row never opens it. The
            // box and its row index by SN go to GridClass.SearchTextBox_TextChanged with the popup
            // list and paging labels.
            int j = -1;
            string strSN;

            try
            {
                // first time load
                if (mblnFirstTimeLoad) return;
                // not at focus
                if (!mblnFoucusGoodsName) return;

                mtxtCurGoodsName = (sender as TextBox);
                strSN = (sender as TextBox).Tag.ToString();
                j = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);

                // start open popup
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, j, popSearchGoods,
                    lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // paging popup

        private void scrMain_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The page scrolls on the wheel only when the search popup and every header drop-down
            // are closed, leaving the wheel to those lists otherwise.
            if (!popSearchGoods.IsOpen && !IsDropDownOpen())
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }
        
        private bool IsDropDownOpen()
        {
            // True as soon as the handled-by combo or any of the hour, minute and second combos
            // has its list open; false otherwise.
            bool blnIsOpen = false;

            try
            {
                if (cboReceivedFrom.IsDropDownOpen)
                {
                    return true;
                }

                if (cboHour.IsDropDownOpen)
                {
                    return true;
                }

                if (cboMinute.IsDropDownOpen)
                {
                    return true;
                }

                if (cboSecond.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnIsOpen;
        }

        // goods name grid
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Navigation keys in a name box go to GridClass with the row index found by the box's
            // SN.
            int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndex, popSearchGoods,
                lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Records the focused name box and its row SN in mintSNPopup, which AddToCart uses to
            // pick the row a popup choice fills; a box without a Tag sets -1, and int.Parse needs
            // a numeric Tag.
            mblnFoucusGoodsName = true;

            // as soon as GotFocus, save sender
            mtxtCurGoodsName = (sender as TextBox);

            // for saving the grid rows
            if ((sender as TextBox).Tag != null)
            {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                mintSNPopup = -1;
            }

            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stops txtGoodsName_TextChanged from opening the popup once focus has left.
            mblnFoucusGoodsName = false;
        }

        // 确认popup得到预选择顶端的对象的goods
        private void HandleConfirmGoodsPopup()
        {
            // Applies the popup's current selection to the row being typed in. Choosing the goods
            // the row already holds only closes the popup, restoring the stored name when the box
            // is blank or already matches it. Otherwise AddToCart fills or replaces the row; a row
            // that was empty then gets a placeholder appended and focus goes to its quantity,
            // while a replaced row keeps focus on its name. A refused add keeps the popup open,
            // scrolled to the top.
            string strSN;
            int j;
            bool blnOldHasGoodsID = false;

            try
            {
                // guard
                if (mstrGoodsIDOnListView == null) return;
                
                strSN = mtxtCurGoodsName.Tag.ToString();
                j = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);

                // old value and current not empty and confirm the same goods                
                blnOldHasGoodsID = (mcolGoodsChose[j].GoodsID != null);
                
                // Goods IDs are compared as integers, so "007" and "7" count as the same goods.
                if(blnOldHasGoodsID && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[j].GoodsID))
                {
                    popSearchGoods.IsOpen = false;

                    if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[j].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                    {
                        mtxtCurGoodsName.Text = mcolGoodsChose[j].GoodsName;
                    }
                                        
                    // 为了兼容重名的商品并且能正常显示在grid中，必须这样做
                    (mtxtCurGoodsName).Focus();

                    return;
                }

                // add the selected goods
                if (AddToCart(mstrGoodsIDOnListView, true, 1, false, (int)gVar.IsUsingSU.SmallUnit, true, mintSNPopup, true))
                {
                    // The row whose SN equals mintSN is looked up before AddEmptyGoodsItem
                    // advances the counter, and its quantity box receives focus.
                    if (!blnOldHasGoodsID && 
                        mcolGoodsChose[mcolGoodsChose.Count-1].GoodsID != null)
                    {
                        // line no of current goods
                        j = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());

                        // append an empty row and focus the qty
                        sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                        sysFun.FocusTextBoxOnGrid(grd, j, "txtQty");
                    }
                    else
                    {
                        (mtxtCurGoodsName).Focus();
                    }
                    
                    sysFun.UpdateAllRowNo(mcolGoodsChose);

                    lsvSearchGoods.ItemsSource = null;
                    popSearchGoods.IsOpen = false;
                }
                else
                {
                    popSearchGoods.IsOpen = true;
                    GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        // lsv
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key handling inside the popup list goes to GridClass with the popup and the current
            // name box.
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click confirms the selection like Enter does.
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
            // Keeps mstrGoodsIDOnListView in step with the list selection for
            // HandleConfirmGoodsPopup.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        // paging popup
        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Paging reruns the search with the current name box text, so mtxtCurGoodsName must
            // already be set by focus on a name box.
            GridClass.ListViewPaging(gConst.PREV_PAGE, sender, lsvSearchGoods, txtCurPage,
                txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(gConst.NEXT_PAGE, sender, lsvSearchGoods, txtCurPage,
                txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        // goods name grid
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Grid key handling runs only while the popup is closed, so those keys don't act
                // on the grid while a result list is shown.
                if (!popSearchGoods.IsOpen)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "other right click mnu item"
        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Copies the voucher number and shows a tooltip; txtVoucherNo_MouseLeave hides it
            // again.
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }
        #endregion

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Plain Save: success message and cursor reset, and in add mode the voucher then
            // reopens in edit mode.
            Save(sender, e, true, true, false, true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked grid cell through sysFun.CopyGridCell.
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared small tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the picked expiration date to sysFun, which writes it into the matching row
            // of mcolGoodsChose.
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a batch box parses the text as a GS1 barcode when that option is on and, if
            // parsing succeeds, updates batch number and expiration of the row named by the Tag.
            // In other cases Enter does nothing here, and the typed batch is resolved on
            // LostFocus.
            if (e.Key == Key.Return)
            {
                string strBarCode = (sender as TextBox).Text.Trim();
                if (strBarCode.Length <= 0) return;

                if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                {
                    GS1Class oGS1 = sysFun.ParseGS1(strBarCode);

                    if (oGS1 != null)
                    {
                        sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
                    }
                }
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            // Closes the goods search popup without choosing anything.
            popSearchGoods.IsOpen = false;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the goods picture for the clicked list item, passing the current search text
            // and the popup's paging labels.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
    } // class
} // namespace
