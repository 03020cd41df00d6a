/*
 * Backs a WPF screen for entering, editing, viewing and printing an internal stock-out voucher,
 * which is a header row in internal_stockout plus one negative-quantity stock_io row for each
 * goods line. ReceiveData sets the mode (add, edit or view), loads the header and lines into
 * mcolGoodsChose, which is the grid's ItemsSource, and applies visibility and permissions. Grid
 * handlers edit that collection in place and recompute totals after each change. They find a row
 * by comparing its SN with the Tag of the control that raised the event. Save writes the header
 * and lines in one MySQL transaction, using mcolGoodsRemove for deleted lines, and commits only
 * when every step succeeds. Cost and inventory refreshes start through delegates on a pool thread,
 * are marshalled back onto the UI dispatcher, and are guarded by running flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Windows;

namespace seltalor.Inventory
{
    public partial class InternalGoodsIssue : UserControl
    {
        #region const

        /// <summary>
        /// Zero-based column positions in grd. They are used to toggle column visibility and
        /// headers, or are passed to sysFun.SetVisibleGridForItemBase, so they must follow the
        /// column order declared for the grid.
        /// </summary>
        private const int INDEX_MODEL = 4;

        private const int INDEX_SPEC = 5;

        private const int INDEX_UNIT_COST = 7;

        private const int INDEX_AMOUNT = 8;

        private const int INDEX_INVENTORY = 10;

        private const int INDEX_BATCH_NO = 11;

        private const int INDEX_EXPIRATION_DATE = 12;

        private const int INDEX_BATCH_NO_INVENTORY = 13;

        /// <summary>
        /// INDEX_UDF1 is the first of five adjacent custom-field columns, 15 to 19. UpdateUDFTitle
        /// steps through them by adding one each time, so their order matters.
        /// </summary>
        private const int INDEX_UDF1 = 15;

        private const int INDEX_BARCODE = 20;

        #endregion const

        /// <summary>
        /// Delegate signature used to start the cost refresh on a pool thread through BeginInvoke.
        /// The bool travels on as the reread flag of HandleCalCost.
        /// </summary>
        private delegate void ThreadDelegateReadCost(bool blnReread);

        /// <summary>
        /// Set by AddToCart so that SelectGoods knows to recompute totals once after its modal
        /// goods window closes, instead of once for every item added.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY = false;

        /// <summary>
        /// True only while a quantity text box has focus. txtQty_TextChanged ignores changes
        /// otherwise, so quantities written by code (loading, AddToCart, same-quantity sync) never
        /// restart UpdateQty.
        /// </summary>
        private bool mblnFocusQty = false;

        /// <summary>
        /// True only while a grid warehouse combo has focus. Selection changes raised by binding or
        /// loading therefore neither rewrite the stored default warehouse nor sync other rows.
        /// </summary>
        private bool mblnFocuscboWarehouse = false;

        /// <summary>
        /// Re-entrancy guard. UpdateQty may rewrite other rows' QTY while mblnFocusQty is still
        /// true, and the TextChanged events of those rows must not start another UpdateQty.
        /// </summary>
        private bool mblnIsChangingQty = false;

        /// <summary>
        /// Serial counter passed by ref to the sysFun helpers that add rows.
        /// HandleConfirmGoodsPopup looks a row up by its current value. InitCtrls and ClearData
        /// reset it to 0.
        /// </summary>
        private int mintSN = 0;

        /// <summary>
        /// row_id of the internal_stockout header being edited or viewed. It stays null in add mode
        /// until HandlePrint or Save looks it up with GetDAfterAdd.
        /// </summary>
        private string mstrID;

        /// <summary>
        /// Lines shown in grd. Rows with a null GoodsID are empty placeholder lines, and totals,
        /// cost, inventory, fingerprinting and saving all skip them.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Saved lines removed while editing. SaveStockDetail deletes their stock_io rows by
        /// DetailID, and a successful edit save clears this list.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Lines as loaded from the database, filled through ref by LoadDocDetailsFromDB. They are
        /// passed to CostClass.UpdateFlagWhenSave and are printed instead of mcolGoodsChose when
        /// the user declines to save before printing.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Current mode: gConst.OP_TYPE_ADD, OP_TYPE_EDIT or OP_TYPE_VIEW. It is -1 until
        /// ReceiveData runs.
        /// </summary>
        private int mintOPType = -1;

        /// <summary>
        /// MD5 fingerprint from GetFlagForNeedSave, taken after loading or saving in edit mode.
        /// NeedSave compares it with a fresh one to detect edits.
        /// </summary>
        private string mstrOldFlagSave;

        private string mstrNewFlagSave;

        /// <summary>
        /// Voucher date-time as last loaded or saved. Save passes it to
        /// CostClass.UpdateFlagWhenSave together with the new date-time.
        /// </summary>
        private string mstrOldDateTime;

        /// <summary>
        /// True until uc_Loaded has sized the layout once. Several handlers return early while it
        /// is set, because ReceiveData changes checkboxes and combos before the control is loaded.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        private delegate void ThreadDelegateReadInventory();

        /// <summary>
        /// Set when an inventory refresh is started and cleared when its dispatcher work finishes.
        /// While it is set, Save, HandlePrint, unit switching and warehouse changes do nothing.
        /// </summary>
        private bool mblnIsThreadRunningReadInventory = false;

        private bool mblnIsThreadRunningReadCost = false;

        /// <summary>
        /// Cancellation request checked by HandleCalCost before each row. EndThreadReadCost sets
        /// it, and every new cost refresh resets it.
        /// </summary>
        private bool mblnNeedEndThreadReadCost = false;

        /// <summary>
        /// SN of the row whose goods-name box last got focus, or -1. AddToCart uses it to find the
        /// row to fill when an item is confirmed from the search popup.
        /// </summary>
        private int mintSNPopup = -1;

        /// <summary>
        /// Set during imgSwitchUnit_MouseLeftButtonDown so that cboWarehouseGrd_SelectionChanged
        /// ignores selection changes raised while a unit is being switched.
        /// </summary>
        private bool mblnIsSwitchingUnit = false;

        private bool mblnFoucusGoodsName = false;

        /// <summary>
        /// Goods-name box that last got focus or raised a search. The popup confirm, paging and
        /// picture handlers read its Tag and Text.
        /// </summary>
        private TextBox mtxtCurGoodsName;

        /// <summary>
        /// GoodsID of the item selected in the search list, as returned by
        /// GridClass.lsv_SelectionChanged. Null means nothing is selected, and confirming then does
        /// nothing.
        /// </summary>
        private string mstrGoodsIDOnListView;

        /// <summary>
        /// Leaves the wheel event unhandled so it keeps routing. Scrolling itself is done in
        /// scrMain_PreviewMouseWheel.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        public string GetID()
        {
            return mstrID;
        }

        public int GetOPType()
        {
            return mintOPType;
        }

        /// <summary>
        /// Order matters here. InitCtrls binds grd and sets chkShowCost from the user's stored
        /// setting before SetVisibleForCost reads that checkbox. The list is still empty at this
        /// point, so the checkbox's Checked handler neither reads costs nor writes the setting.
        /// </summary>
        public InternalGoodsIssue()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn();
                InitCtrls();
                SetVisibleForCost();
                UpdateUDFTitle();
                SetVisibleBatchNo();
                WarehouseClass.LoadWarehouseToAppRes(gVar.NeedReloadWarehouse);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With batch numbers enabled and "same batch" checked, typing in any row's batch box
        /// copies the trimmed text to every goods row that uses batch numbers, the edited row
        /// included. Blank text is ignored, so clearing one box never clears the others.
        /// </summary>
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    return;
                }

                string strBatchNo = (sender as TextBox).Text.Trim();
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (chkSynBatchNo.IsChecked == true)
                    {
                        for (int i = 0; i < mcolGoodsChose.Count; i++)
                        {
                            if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].EnabledBatchNo)
                            {
                                mcolGoodsChose[i].BatchNo = strBatchNo;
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
        /// The Tag holds the row SN. The method finds the first goods row with that SN and opens
        /// the batch selection window modally for it, passing this control, the screen id, the row
        /// index and the row.
        /// </summary>
        private void imgSelectBatchNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intIndex = -1;
            try
            {
                string strSN = (sender as Image).Tag.ToString();
                if (strSN == null || strSN.Length <= 0)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        intIndex = i;
                        break;
                    }
                }

                // An SN that matches no goods row, such as a placeholder line, opens nothing.
                if (intIndex >= 0)
                {
                    GoodsFolder.SelectBatchNoWindow selectBatchNoWindow = new GoodsFolder.SelectBatchNoWindow();
                    selectBatchNoWindow.Owner = (MainWindow)Window.GetWindow(this);
                    selectBatchNoWindow.ReceiveData(this, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, intIndex, mcolGoodsChose[intIndex]);
                    selectBatchNoWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows each of the five custom goods fields only when system parameters enable it, using
        /// the configured name as the column header. The index starts at INDEX_UDF1 and steps by
        /// one, so UDF2 to UDF5 must be columns 16 to 19.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int intColIndexOfGrd = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Visible;
                    grd.Columns[intColIndexOfGrd].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Collapsed;
                }

                intColIndexOfGrd++;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Visible;
                    grd.Columns[intColIndexOfGrd].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Collapsed;
                }

                intColIndexOfGrd++;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Visible;
                    grd.Columns[intColIndexOfGrd].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Collapsed;
                }

                intColIndexOfGrd++;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Visible;
                    grd.Columns[intColIndexOfGrd].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Collapsed;
                }

                intColIndexOfGrd++;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Visible;
                    grd.Columns[intColIndexOfGrd].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intColIndexOfGrd].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Editing is allowed in every mode except view when the user has any one of add right,
        /// edit right or admin. For example, add right alone still returns true in edit mode.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if ((gVar.gUser.ItemRqAdd == 1 || gVar.gUser.ItemRqEdit == 1 || gVar.gUser.IsAdmin == 1) && intOPType != gConst.OP_TYPE_VIEW)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies CanAddEdit to the header inputs and goods-entry tools. Save is shown only when
        /// editing is allowed, and Save-and-new only in add mode. The print, preview, export and
        /// printer-settings buttons need print right or admin. btnNew needs add right or admin;
        /// edit right is not enough.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                bool blnCanAddEdit = CanAddEdit(intOPType);
                cboHandledBy.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;
                // Both save buttons start out invisible. btnSave uses Hidden and keeps its layout
                // slot, while btnSaveAndNew is Collapsed and gives up its space.
                btnSaveAndNew.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Hidden;
                if (blnCanAddEdit)
                {
                    btnSave.Visibility = Visibility.Visible;
                    if (intOPType == gConst.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }

                    txtKeywords.Visibility = Visibility.Visible;
                    // The hint text of the search box depends on whether barcode entry is enabled.
                    // The text is looked up in the language table by id.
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
                    txtKeywords.Visibility = Visibility.Hidden;
                    btnSelectGoods.Visibility = Visibility.Hidden;
                    chkSynWarehouse.Visibility = Visibility.Hidden;
                    chkSynQTY.Visibility = Visibility.Hidden;
                }

                if (gVar.gUser.ItemRqPrint == 1 || gVar.gUser.IsAdmin == 1)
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

                // Inventory column visibility depends on the mode, which ReceiveData has already
                // stored in mintOPType before it calls this method.
                SetVisibleInventory();
                if ((gVar.gUser.ItemRqAdd == 1 || gVar.gUser.IsAdmin == 1) && intOPType != gConst.OP_TYPE_VIEW)
                {
                    btnNew.Visibility = Visibility.Visible;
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
        /// Resets the grid and header for a fresh document: row counter at 0, an empty list bound
        /// to grd, today's date and filled time combos. For users allowed to see cost, the cost
        /// checkbox is restored from the per-user SHOW_COST setting.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                GridClass.SetListViewVisible(lsvSearchGoods);
                mintSN = 0;
                txtDesc.MaxLength = gConst.MAX_LEN_DESC;
                mcolGoodsChose.Clear();
                progressBar.Visibility = Visibility.Hidden;
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                }

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                chkShowCost.IsChecked = false;
                // SHOW_COST is stored per screen and user as "0" or "1". The stored text must
                // parse as an int.
                if (gVar.gUser.CanViewCost() && int.Parse(sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, "SHOW_COST", "0")) == 1)
                {
                    chkShowCost.IsChecked = true;
                }
                else
                {
                    chkShowCost.IsChecked = false;
                }

                dateVoucher.SelectedDate = DateTime.Now;
                grd.ItemsSource = mcolGoodsChose;
                txtCodeAndSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The cost columns and the total amount are hidden first. They are shown again only when
        /// the user may view cost (ViewCost or admin) and chkShowCost is checked. Hiding them
        /// leaves the cost values already in the rows unchanged.
        /// </summary>
        private void SetVisibleForCost()
        {
            grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
            grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
            spTotalAmount.Visibility = Visibility.Collapsed;
            if (gVar.gUser.ViewCost == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (chkShowCost.IsChecked == true)
                {
                    chkShowCost.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    spTotalAmount.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Reads one internal_stockout header by row_id into the header controls.
        /// voucher_date_short feeds the date picker, while the full voucher_date feeds the time
        /// combos and mstrOldDateTime. If no row matches, the controls keep their values and the
        /// handled-by combo gets null. ReceiveData passes false to skip closing the shared
        /// connection.
        /// </summary>
        private void LoadBaseInfo(string strID, bool blnNeedCloseCnn = true)
        {
            string strHandledBy = null;
            MySqlDataReader mySqlDataReader = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                MySqlCommand mySqlCommand = new MySqlCommand("select *,date(voucher_date) as voucher_date_short from internal_stockout " + " where row_id=@row_id", MysqlClass.Connection)
                {
                    CommandTimeout = gConst.TIMEOUT_CMD
                };
                mySqlCommand.Parameters.AddWithValue("@row_id", strID);
                mySqlDataReader = mySqlCommand.ExecuteReader();
                if (mySqlDataReader.Read())
                {
                    txtVoucherNo.Text = mySqlDataReader["voucher_no"].ToString();
                    strHandledBy = mySqlDataReader["handled_by"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(mySqlDataReader["voucher_date_short"]);
                    DateTime dtVoucherDate = Convert.ToDateTime(mySqlDataReader["voucher_date"]);
                    gFun.ShowTime(cboHour, cboMinute, cboSecond, dtVoucherDate);
                    mstrOldDateTime = gFun.FormatDateTime(dtVoucherDate);
                    txtDesc.Text = mySqlDataReader["description"].ToString();
                    txtTotalQty.Text = gFun.Thousands(decimal.Parse(mySqlDataReader["total_qty"].ToString()), gVar.SysPara.QtyDP);
                    txtTotalAmount.Text = gFun.Thousands(decimal.Parse(mySqlDataReader["total_amount"].ToString()), gVar.SysPara.AmountDP);
                }

                // A MySqlConnection allows only one open reader at a time, so the reader is closed
                // as soon as the row is read. The finally block repeats the close for the
                // exception path.
                if (mySqlDataReader != null)
                {
                    if (!mySqlDataReader.IsClosed)
                    {
                        mySqlDataReader.Close();
                    }

                    mySqlDataReader = null;
                }

                cboHandledBy.SelectedValue = strHandledBy;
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
            }
        }

        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Adds a goods item by id and returns whether the list changed. If the item is already
        /// listed and duplicates are allowed, the user may be asked first, and a No returns false.
        /// If duplicates are not allowed, a popup pick is refused with a message, and any other
        /// pick adds decQtyToAdd to the existing row and returns true. New rows are created through
        /// sysFun.AddItemToListFromDB.
        /// </summary>
        public bool AddToCart(string strGoodsID, bool blnCheckIfAlreadyAdded = true, decimal decQtyToAdd = 1m, bool blnSpecifyUnit = false, int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            bool blnAdded = false;
            try
            {
                if (blnCheckIfAlreadyAdded)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID == null || !mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                        {
                            continue;
                        }

                        // With duplicates allowed the loop breaks, and the item falls through
                        // below to be added as a separate row. blnShowMsgIfExist false skips the
                        // question.
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            if (blnShowMsgIfExist && MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                return false;
                            }

                            break;
                        }

                        if (blnIsFromPopup)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                            return false;
                        }

                        // Merges into the existing row. For example, QTY "2" plus decQtyToAdd 1
                        // gives "3", and with UnitPrice "4.5" the amount becomes 13.5 rounded to
                        // AmountDP. A row whose QTY is empty is left as it is but still reported
                        // as added.
                        if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                        {
                            decimal decNewQty = decimal.Parse(mcolGoodsChose[i].QTY) + decQtyToAdd;
                            mcolGoodsChose[i].QTY = decNewQty.ToString();
                            if (mcolGoodsChose[i].UnitPrice != null)
                            {
                                mcolGoodsChose[i].Amount = gFun.MyRound(decNewQty * decimal.Parse(mcolGoodsChose[i].UnitPrice), gVar.SysPara.AmountDP).ToString();
                            }

                            UpdateTotalQty();
                        }

                        return true;
                    }
                }

                // intRow stays -1 for a normal add. For a popup pick it is the index of the row
                // whose goods-name box had focus, and it is passed to AddItemToListFromDB together
                // with blnIsFromPopup.
                int intRow = -1;
                if (blnIsFromPopup && mintSNPopup >= 0)
                {
                    intRow = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                    // In edit mode a saved row replaced from the popup is remembered like a
                    // removed row, so SaveStockDetail deletes its stock_io row.
                    if (intRow >= 0 && mintOPType == gConst.OP_TYPE_EDIT && mcolGoodsChose[intRow].GoodsID != null)
                    {
                        mcolGoodsRemove.Add(mcolGoodsChose[intRow]);
                    }
                }

                // After the add, the row count, row numbers, totals and batch column visibility
                // are refreshed. When cost is shown, costs are reread for all rows.
                blnAdded = sysFun.AddItemToListFromDB(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, mcolGoodsChose, strGoodsID, ref mintSN, null, gVar.PrimaryCurrency, grd, null, chkShowInventory.IsChecked == true, false, blnIsFromPopup, intRow, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1);
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                UpdateTotalQty();
                SetVisibleBatchNo();
                // blnReread true recomputes the cost of every goods row, not only the new one.
                if (chkShowCost.IsChecked == true)
                {
                    BeginThreadDelegateReadCost(blnReread: true);
                }

                mblnNeedToRefreshTotalQTY = true;
                blnAdded = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnAdded;
        }

        /// <summary>
        /// Returns a row's average unit cost as text, from CostClass.GetAvgUnitCost for the voucher
        /// moment, the row's unit and its conversion rate. Add mode formats the picked date
        /// directly; other modes add the time from the hour, minute and second combos. A null
        /// RowIDOfSODetail becomes -1. Returns null if reading fails.
        /// </summary>
        private string GetUnitCost(GoodsChoseClass oGoods)
        {
            string strDate = null;
            string result = null;
            try
            {
                DateTime dtVoucherDate = dateVoucher.SelectedDate.Value;
                strDate = ((mintOPType != gConst.OP_TYPE_ADD) ? sysFun.AddSpecifyTimeToDate(dtVoucherDate, cboHour, cboMinute, cboSecond) : gFun.FormatDateTime(dtVoucherDate));
                int intDetailIDFromPurchase = ((oGoods.RowIDOfSODetail == null) ? (-1) : int.Parse(oGoods.RowIDOfSODetail));
                result = CostClass.GetAvgUnitCost(oGoods.GoodsID, strDate, intDetailIDFromPurchase, oGoods.UsingSmallUnit, oGoods.UnitConversionRate).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Commits a row's batch text when its box loses focus. Blank text clears the row's batch
        /// id, number and batch inventory. Otherwise the batch id is fetched or created for the
        /// goods item. Batch inventory is then read for the row's warehouse and unit only when
        /// batch numbers are enabled and an id came back, and is cleared in every other case.
        /// </summary>
        private void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int i = 0;
            string strSN = null;
            string strBatchID = null;
            string strBatchNo = "";
            try
            {
                strSN = (sender as TextBox).Tag.ToString();
                if (strSN == null)
                {
                    return;
                }

                strBatchNo = (sender as TextBox).Text.Trim().ToString();
                i = 0;
                // Looks for the first goods row whose SN matches the Tag. Every path out of the
                // loop returns, so at most one row is changed.
                while (true)
                {
                    if (i < mcolGoodsChose.Count)
                    {
                        if (mcolGoodsChose[i].GoodsID == null || !mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            i++;
                            continue;
                        }

                        if (strBatchNo.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchID = null;
                            mcolGoodsChose[i].BatchNo = null;
                            mcolGoodsChose[i].BatchNoInventory = null;
                            return;
                        }

                        strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, true);
                        mcolGoodsChose[i].BatchID = strBatchID;
                        mcolGoodsChose[i].BatchNo = strBatchNo;
                        if (!gVar.SysPara.EnabledBatchNo || strBatchID == null || strBatchID.Length <= 0)
                        {
                            mcolGoodsChose[i].BatchNoInventory = null;
                            return;
                        }

                        mcolGoodsChose[i].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[i].GoodsID, mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, null, null, mcolGoodsChose[i].BatchID);
                        return;
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies a batch selection for row intIndex through sysFun.HandleSelectBatchNo, which
        /// also receives the row counter by ref. With two or more batches checked it then recounts
        /// rows, renumbers them and scrolls grd to the last row. Returns false after showing an
        /// error.
        /// </summary>
        public bool AddBatchNo(int intIndex, int intTotalChecked, DataSet oDS)
        {
            bool result = false;
            try
            {
                sysFun.HandleSelectBatchNo(mcolGoodsChose, intIndex, oDS, ref mintSN);
                if (intTotalChecked >= 2)
                {
                    txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    sysFun.DatagridScrollIntoRow(grd, mcolGoodsChose.Count - 1, false);
                }

                result = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// The batch, expiration and batch-inventory columns and the same-batch checkbox are hidden
        /// first. They are shown again only if batch numbers are enabled and at least one goods row
        /// uses them. Expiration also needs the expiration setting, and batch inventory also needs
        /// Show inventory checked.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            bool blnHasBatchNo = false;
            try
            {
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;
                if (!gVar.SysPara.EnabledBatchNo)
                {
                    return;
                }

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].EnabledBatchNo)
                    {
                        blnHasBatchNo = true;
                        break;
                    }
                }

                if (blnHasBatchNo)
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After a successful save in add mode, Save clears the form for the next voucher instead
        /// of switching to edit mode.
        /// </summary>
        private void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e, blnShowMsgOfSuccess: true, blnSetCursorToBeNull: true, blnIsClickedSaveAndNewButton: true);
        }

        /// <summary>
        /// Resets the lines and the header totals and description, and hides the voucher number.
        /// btnNew passes false and is left with an empty list, because it opens a new add tab
        /// anyway.
        /// </summary>
        private void ClearData(bool blnAddEmptyRow = true)
        {
            try
            {
                mcolGoodsChose.Clear();
                if (blnAddEmptyRow)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                }

                txtTotalQty.Text = "0";
                txtTotalRows.Text = "0";
                txtDesc.Text = "";
                spVoucherNo.Visibility = Visibility.Collapsed;
                mintSN = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes footer totals from the goods rows. Blank or non-decimal quantities are
        /// skipped; for example, QTY "2", "3.5" and "" give 5.5. Amounts are summed only while cost
        /// is shown, and otherwise txtTotalAmount keeps its previous text. SaveVoucher later stores
        /// these footer texts as total_qty and total_amount.
        /// </summary>
        private void UpdateTotalQty()
        {
            decimal decTotalQty = 0.0m;
            decimal decTotalAmount = 0.0m;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Trim().Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                        }

                        if (chkShowCost.IsChecked == true && mcolGoodsChose[i].Amount != null && mcolGoodsChose[i].Amount.Trim().Length > 0)
                        {
                            decTotalAmount += decimal.Parse(mcolGoodsChose[i].Amount);
                        }
                    }
                }

                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP).ToString();
                if (chkShowCost.IsChecked == true)
                {
                    txtTotalAmount.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP).ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Acts only on a user change in a focused combo after the first load, with no inventory
        /// refresh or unit switch running. A warehouse different from the current default is stored
        /// as this user's DEF_WAREHOUSE_ID. The Tag begins with the row SN, followed by '-'.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string strWarehouseID;
            string strSN;
            bool blnChanged = false;
            try
            {
                if (!mblnFocuscboWarehouse || mblnFirstTimeLoad || (sender as ComboBox).SelectedItem == null || mblnIsThreadRunningReadInventory || mblnIsSwitchingUnit)
                {
                    return;
                }

                strWarehouseID = ((WarehouseClass)(sender as ComboBox).SelectedItem).WarehouseID;
                int intDefaultWarehouseID = sysFun.GetDefaultWarehouseID(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, mcolGoodsChose);
                if (int.Parse(strWarehouseID) != intDefaultWarehouseID)
                {
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, "DEF_WAREHOUSE_ID", strWarehouseID);
                }

                if ((sender as ComboBox).Tag == null)
                {
                    return;
                }

                string strTag = (sender as ComboBox).Tag.ToString();
                strSN = gFun.SeparateStr(strTag, 0, '-');
                gFun.SeparateStr(strTag, 1, '-');
                // With same warehouse on, every other enabled goods row takes the picked
                // warehouse, and one refresh for all rows starts only if at least one row actually
                // changed. Otherwise, with Show inventory on, only this row's inventory is reread.
                if (chkSynWarehouse.IsChecked == true)
                {
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN) && strWarehouseID != mcolGoodsChose[i].WarehouseID)
                        {
                            if (!blnChanged)
                            {
                                blnChanged = true;
                            }

                            mcolGoodsChose[i].WarehouseID = strWarehouseID;
                        }
                    }

                    if (!mblnIsThreadRunningReadInventory && blnChanged)
                    {
                        BeginThreadDelegateReadInventory();
                    }
                }
                else if (chkShowInventory.IsChecked == true && !mblnIsThreadRunningReadInventory)
                {
                    for (int j = 0; j < mcolGoodsChose.Count; j++)
                    {
                        if (mcolGoodsChose[j].GoodsID != null && mcolGoodsChose[j].SN.Equals(strSN))
                        {
                            InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[j], true);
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
        /// Opens the goods selection window modally, seeded with the keywords, the current row
        /// count and the last row's warehouse as the default. If AddToCart ran while the window was
        /// open, mblnNeedToRefreshTotalQTY is set and totals are recomputed once after the window
        /// closes.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            string strWarehouseID = null;
            try
            {
                // With an empty list the default warehouse stays null.
                if (mcolGoodsChose.Count > 0)
                {
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }

                int intTotalGoodsSelected = 0;
                // txtTotalRows must hold a plain integer here; empty text counts as 0.
                if (txtTotalRows.Text.Length > 0)
                {
                    intTotalGoodsSelected = int.Parse(txtTotalRows.Text);
                }

                GoodsFolder.SelectGoodsWindow selectGoodsWindow = new GoodsFolder.SelectGoodsWindow
                {
                    Owner = (MainWindow)Window.GetWindow(this)
                };
                selectGoodsWindow.ReceiveData(this, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, intTotalGoodsSelected, strKeywords, strWarehouseID);
                selectGoodsWindow.ShowDialog();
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

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        /// <summary>
        /// Applies a new quantity coming from row strSN and then refreshes totals. Each amount is
        /// UnitPrice × quantity; for example, 4 at 2.5 gives 10, formatted to AmountDP. Rows
        /// without a UnitPrice keep their amount.
        /// </summary>
        private void UpdateQty(string strSN, decimal decNewQTY)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null)
                    {
                        continue;
                    }

                    // With "same quantity" on, every other enabled row is overwritten with the new
                    // value. The edited row keeps the typed text that its binding already holds,
                    // and only its amount is recomputed.
                    if (chkSynQTY.IsChecked == true)
                    {
                        if (mcolGoodsChose[i].IsEnabled && !mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            mcolGoodsChose[i].QTY = gFun.Thousands(decNewQTY, gVar.SysPara.QtyDP);
                            if (mcolGoodsChose[i].UnitPrice != null)
                            {
                                mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                            }
                        }
                        else if (mcolGoodsChose[i].IsEnabled && mcolGoodsChose[i].UnitPrice != null)
                        {
                            mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decNewQTY, gVar.SysPara.AmountDP);
                        }
                    }
                    else if (mcolGoodsChose[i].IsEnabled && mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        // Without Same quantity only the edited row changes. Its amount is
                        // recomputed from its own QTY text, and the loop stops at that row.
                        if (mcolGoodsChose[i].UnitPrice != null && mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                        {
                            mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                        }

                        break;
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
        /// Reacts only to typing in a focused quantity box. Non-empty decimal text is rounded to
        /// QtyDP (for example "1.239" with 2 decimals becomes 1.24) and passed to UpdateQty with
        /// the row SN from the Tag. Blank or non-numeric text is ignored until it becomes valid.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty || mblnIsChangingQty)
                {
                    return;
                }

                TextBox textBox = sender as TextBox;
                string strQty = textBox.Text.Trim().ToString();
                if (strQty.Length > 0 && gFun.IsDecimal(strQty))
                {
                    mblnIsChangingQty = true;
                    string strSN = textBox.Tag.ToString();
                    decimal decNewQTY = gFun.MyRound(decimal.Parse(strQty), gVar.SysPara.QtyDP);
                    UpdateQty(strSN, decNewQTY);
                    mblnIsChangingQty = false;
                }
            }
            catch (Exception ex)
            {
                // Clears the guard after a failure so that later edits are not blocked.
                mblnIsChangingQty = false;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Toggles one row between its small and big unit; the Tag is "SN-GoodsID". A row on its
        /// small unit moves to the big unit, and any other row moves to the small unit. The cost is
        /// then reread for the new unit when cost is shown, and inventory is reread in the new unit
        /// when Show inventory is on. Nothing happens while an inventory refresh is pending.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int i = 0;
            try
            {
                if (mblnIsThreadRunningReadInventory)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // Blocks cboWarehouseGrd_SelectionChanged until the finally block clears the flag.
                mblnIsSwitchingUnit = true;
                MysqlClass.CloseCnn();
                string strTag = (sender as Image).Tag.ToString();
                string strSN = gFun.SeparateStr(strTag, 0, '-');
                string strGoodsID = gFun.SeparateStr(strTag, 1, '-');
                string strVoucherDate = gFun.FormatDate(dateVoucher.SelectedDate.Value);
                i = 0;
                while (true)
                {
                    if (i < mcolGoodsChose.Count)
                    {
                        if (mcolGoodsChose[i].GoodsID == null || !mcolGoodsChose[i].SN.Equals(strSN))
                        {
                            i++;
                            continue;
                        }

                        string unitID = mcolGoodsChose[i].UnitID;
                        string smallUnitID = mcolGoodsChose[i].SmallUnitID;
                        string smallUnitName = mcolGoodsChose[i].SmallUnitName;
                        string bigUnitID = mcolGoodsChose[i].BigUnitID;
                        string bigUnitName = mcolGoodsChose[i].BigUnitName;
                        if (unitID.Equals(smallUnitID))
                        {
                            mcolGoodsChose[i].UnitID = bigUnitID;
                            mcolGoodsChose[i].UnitName = bigUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = false;
                        }
                        else
                        {
                            mcolGoodsChose[i].UnitID = smallUnitID;
                            mcolGoodsChose[i].UnitName = smallUnitName;
                            mcolGoodsChose[i].UsingSmallUnit = true;
                        }

                        UpdateTotalQty();
                        if (chkShowCost.IsChecked == true)
                        {
                            mcolGoodsChose[i].UnitPrice = GetUnitCost(mcolGoodsChose[i]);
                            // Amount is cost × quantity; for example, a unit cost of 6 with QTY 2
                            // gives 12, formatted to AmountDP.
                            mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                        }

                        if (chkShowInventory.IsChecked == true)
                        {
                            mcolGoodsChose[i].Inventory = InventoryClass.ReadInventory(strGoodsID, mcolGoodsChose[i].WarehouseID, mcolGoodsChose[i].UsingSmallUnit, null, null, mcolGoodsChose[i].BatchID);
                        }

                        break;
                    }

                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnIsSwitchingUnit = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Removes the row whose SN is the first part of the Tag. The single remaining placeholder
        /// row cannot be removed. In edit mode a saved row goes to mcolGoodsRemove so that Save
        /// deletes its stock_io row. If the list becomes empty, a new placeholder is added, so grd
        /// always keeps a line to type into.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }

                string strSN = gFun.SeparateStr((sender as Image).Tag.ToString(), 0, '-');
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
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

        /// <summary>
        /// Returns the highest internal_stockout row_id created by the current user for this owner,
        /// which is that user's latest saved voucher. It is used after an add-mode save to find the
        /// voucher just written.
        /// </summary>
        private string GetDAfterAdd()
        {
            string result = null;
            try
            {
                result = MysqlClass.GetOneFieldValue("select max(row_id) as max_id from internal_stockout " + " where owner_id=" + gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// The voucher number and time combos are shown only for existing vouchers. In add mode the
        /// number is assigned at save time and the time comes from the system clock.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                switch (intOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        spVoucherNo.Visibility = Visibility.Collapsed;
                        break;
                    case gConst.OP_TYPE_EDIT:
                    case gConst.OP_TYPE_VIEW:
                        spVoucherNo.Visibility = Visibility.Visible;
                        break;
                }

                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    spTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spTime.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point that sets the mode and voucher id. Add mode starts with today's date, Show
        /// inventory checked and one placeholder row. Edit and view load the header, then the lines
        /// with mcolGoodsRemove and the mcolGoodsOriginal snapshot, with Show inventory off.
        /// Visibility and permissions are applied last because they read the mode and the loaded
        /// rows. ChangeFromAddToEdit calls this again with OP_TYPE_EDIT.
        /// </summary>
        public void ReceiveData(int intOPType, string strID)
        {
            try
            {
                mintOPType = intOPType;
                mstrID = strID;
                mintOPType = intOPType;
                sysFun.SetSaveButtonContent(btnSaveAndNew, intOPType);
                EmployeeClass.cboLoadEmployee(cboHandledBy, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, "EMPLOYEE", intOPType == gConst.OP_TYPE_ADD, true, false, false, false, false, false);
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    chkShowInventory.IsChecked = true;
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT || mintOPType == gConst.OP_TYPE_VIEW)
                {
                    mstrID = strID;
                    chkShowInventory.IsChecked = false;
                    LoadBaseInfo(mstrID, blnNeedCloseCnn: false);
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, mintOPType, ref mintSN, strID, gVar.PrimaryCurrency, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                    UpdateTotalQty();
                    if (mintOPType == gConst.OP_TYPE_EDIT)
                    {
                        // Taken after UpdateTotalQty, because the fingerprint includes the total
                        // quantity text.
                        mstrOldFlagSave = GetFlagForNeedSave();
                    }
                }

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

        /// <summary>
        /// Runs one non-query on the shared connection inside trans and returns the affected row
        /// count. Several statements separated by ';' run as one command, which is how
        /// SaveStockDetail sends its updates in batches.
        /// </summary>
        private int ExecuteWithParameters(string strSQL, MySqlTransaction trans, List<MySqlParameter> lstParameters)
        {
            using (MySqlCommand mySqlCommand = new MySqlCommand(strSQL, MysqlClass.Connection, trans))
            {
                mySqlCommand.Parameters.AddRange(lstParameters.ToArray());
                return mySqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes the voucher header. Add mode inserts a new internal_stockout row with the new
        /// voucher number and the creator. Other modes update row mstrID and stamp modified_by and
        /// modified_datetime, and show a message and return -1 when no id is set. Totals come from
        /// the footer text, so UpdateTotalQty must have run first. Returns the affected row count,
        /// or -1 on error.
        /// </summary>
        private int SaveVoucher(MySqlTransaction trans, string strHandledBy, string strVoucherDate, string strDesc, string strVoucherNo)
        {
            int result = -1;
            string strSQL = null;
            List<MySqlParameter> lstParameters = new List<MySqlParameter>();
            try
            {
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // voucher_no, voucher_date and description are bound as parameters, while
                    // owner, totals, handled-by and user ids are written into the SQL text.
                    strSQL = "insert into internal_stockout" + "(owner_id,voucher_no,voucher_date,description,total_qty,total_amount,handled_by,created_by)" + "value(" + gVar.gstrOwnerID + ",@voucher_no,@voucher_date,@description," + gFun.StandardSQLNumber(txtTotalQty.Text) + "," + gFun.StandardSQLNumber(txtTotalAmount.Text) + "," + strHandledBy + "," + gVar.gUser.UserID + ")";
                    lstParameters.Add(new MySqlParameter("@voucher_no", strVoucherNo));
                }
                else
                {
                    if (mstrID == null || mstrID.Length <= 0)
                    {
                        result = -1;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30286"));
                        return result;
                    }

                    // The update leaves voucher_no and created_by unchanged.
                    strSQL = "update internal_stockout set " + " voucher_date=@voucher_date,description=@description,total_qty=" + gFun.StandardSQLNumber(txtTotalQty.Text) + ",total_amount=" + gFun.StandardSQLNumber(txtTotalAmount.Text) + ",modified_by=" + gVar.gUser.UserID + ",modified_datetime=@modified_datetime,handled_by=" + strHandledBy + " where row_id =" + mstrID;
                    lstParameters.Add(new MySqlParameter("@modified_datetime", gFun.GetNowDateTime()));
                }

                lstParameters.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                lstParameters.Add(new MySqlParameter("@description", strDesc));
                result = ExecuteWithParameters(strSQL, trans, lstParameters);
            }
            catch (Exception ex)
            {
                result = -1;
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes the stock_io lines for document strDocID. In edit mode it first deletes the rows
        /// of the lines in mcolGoodsRemove. Each goods row then becomes an insert (every row in add
        /// mode, only IsNewAdded rows in edit mode) or an update by DetailID. Inserts are joined
        /// into multi-row statements and updates into ';' batches, each sent once
        /// gConst.MAX_NUMBER_OF_SQL rows are queued and again at the end. Returns -1 at the first
        /// failure.
        /// </summary>
        private int SaveStockDetail(MySqlTransaction trans, string strVoucherNo, string strVoucherDate, string strDocID)
        {
            int intResult = -1;
            int i = 0;
            string strIsSU = null;
            string strUpdateValues = "";
            string strAvgUnitCostSU = null;
            string strBatchNo = null;
            string strInsertValues = string.Empty;
            string strDetailIDBeRemoved;
            string strBatchID = "-1";
            string strQTY;
            bool blnNeedSave = false;
            string strDetailInsert;
            string strQtyS;
            int intInsertCount = 0;
            int intUpdateCount = 0;
            string strAmount = "";
            string strUnitPrice = "";
            List<MySqlParameter> lstInsertParams = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParams = new List<MySqlParameter>();
            try
            {
                int intIOType = gConst.DOC_TYPE_IGI;
                if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    // DetailIDs are joined into a comma list; for example, 15 and 22 give "15,22".
                    // Rows without a DetailID were never saved and are skipped.
                    strDetailIDBeRemoved = "";
                    i = 0;
                    while (i < mcolGoodsRemove.Count)
                    {
                        if (mcolGoodsRemove[i].DetailID != null)
                        {
                            if (strDetailIDBeRemoved.Length > 0)
                            {
                                strDetailIDBeRemoved += ",";
                            }

                            strDetailIDBeRemoved += mcolGoodsRemove[i].DetailID;
                        }

                        i++;
                    }

                    if (strDetailIDBeRemoved.Length > 0)
                    {
                        // This delete runs with the passed transaction, so a rollback undoes it.
                        intResult = MysqlClass.ExecuteSQL("delete from stock_io where row_id in (" + strDetailIDBeRemoved + ")", trans);
                        if (intResult == -1)
                        {
                            return intResult;
                        }
                    }
                }

                strDetailInsert = "insert into stock_io" + "(owner_id,voucher_type_id,voucher_id,voucher_date,warehouse_id,goods_id,unit_id,qty,qty_small_unit,is_small_unit,remark,batch_id,avg_unit_cost_su,unit_price,taxed_price,price_after_discount,taxed_disc_price,amount,taxed_amount,currency_id,sort_id) values ";
                i = 0;
                while (i < mcolGoodsChose.Count)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            blnNeedSave = true;
                        }
                        else if (mintOPType == gConst.OP_TYPE_EDIT)
                        {
                            blnNeedSave = mcolGoodsChose[i].IsNewAdded;
                        }

                        // A blank batch number is stored as batch_id -1. Otherwise the batch id is
                        // fetched or created together with the row's expiration date, and a null
                        // id stops the save.
                        if (mcolGoodsChose[i].BatchNo == null || mcolGoodsChose[i].BatchNo.Length <= 0)
                        {
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        else
                        {
                            strBatchNo = mcolGoodsChose[i].BatchNo;
                            string expirationDate = gFun.FormatDate(mcolGoodsChose[i].ExpirationDate);
                            strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[i].GoodsID, strBatchNo, true, expirationDate, mcolGoodsChose[i].DisplayedExpirationDate);
                            if (strBatchID == null)
                            {
                                return -1;
                            }
                        }

                        // A missing price or amount is written as 0.
                        strUnitPrice = mcolGoodsChose[i].UnitPrice;
                        strUnitPrice = ((strUnitPrice == null) ? "0" : gFun.StandardSQLNumber(strUnitPrice));
                        strAmount = mcolGoodsChose[i].Amount;
                        strAmount = ((strAmount == null) ? "0" : gFun.StandardSQLNumber(strAmount));
                        // A goods row with a blank or non-numeric quantity stops the save with a
                        // message that names its row number.
                        if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }

                        if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return -1;
                        }

                        // Issues are stored as negative quantities whatever sign was typed; "3"
                        // and "-3" both become "-3".
                        decimal decQty = Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                        strQTY = "-" + decQty;
                        // On the small unit, qty_small_unit equals qty and the small-unit cost is
                        // the unit price. On the big unit both are scaled by UnitConversionRate;
                        // for example, 3 boxes at rate 12 give qty_small_unit -36, and a price of
                        // 24 gives a small-unit cost of 2, rounded to UnitCostDP.
                        if (mcolGoodsChose[i].UsingSmallUnit)
                        {
                            strIsSU = "1";
                            strQtyS = strQTY;
                            strAvgUnitCostSU = strUnitPrice;
                        }
                        else
                        {
                            strIsSU = "0";
                            strQtyS = "-" + Math.Abs(decQty * mcolGoodsChose[i].UnitConversionRate);
                            strAvgUnitCostSU = gFun.MyRound(decimal.Parse(strUnitPrice) / mcolGoodsChose[i].UnitConversionRate, gVar.SysPara.UnitCostDP).ToString();
                            strAvgUnitCostSU = gFun.StandardSQLNumber(strAvgUnitCostSU);
                        }

                        strQTY = gFun.StandardSQLNumber(strQTY);
                        strQtyS = gFun.StandardSQLNumber(strQtyS);
                        // @voucher_date is added once at the start of each insert batch, because
                        // the parameter list is cleared after every send. @remark carries the row
                        // index i, so each row's parameter name is unique within a batch.
                        if (blnNeedSave)
                        {
                            intInsertCount++;
                            if (strInsertValues.Length <= 0)
                            {
                                strInsertValues = strDetailInsert;
                                lstInsertParams.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                            }
                            else
                            {
                                strInsertValues += ",";
                            }

                            // intIOType is written as voucher_type_id. It matches the type
                            // given to GetNewDocNo and UpdateFlagWhenSave in Save.
                            strInsertValues = strInsertValues + "(" + gVar.gstrOwnerID + "," + intIOType + "," + strDocID + ",@voucher_date," + mcolGoodsChose[i].WarehouseID + "," + mcolGoodsChose[i].GoodsID + "," + mcolGoodsChose[i].UnitID + "," + strQTY + "," + strQtyS + "," + strIsSU + ",@remark" + i + "," + strBatchID + "," + strAvgUnitCostSU + "," + strUnitPrice + "," + strUnitPrice + "," + strUnitPrice + "," + strUnitPrice + "," + strAmount + "," + strAmount + "," + gVar.PrimaryCurrency.CurrencyID + "," + mcolGoodsChose[i].RowNo + ")";
                            lstInsertParams.Add(new MySqlParameter("@remark" + i, mcolGoodsChose[i].Remark ?? string.Empty));
                            // A send inside the loop must affect exactly as many rows as were
                            // queued. The final send below checks only for a negative result.
                            if (intInsertCount >= gConst.MAX_NUMBER_OF_SQL)
                            {
                                intResult = ExecuteWithParameters(strInsertValues, trans, lstInsertParams);
                                if (intResult != intInsertCount)
                                {
                                    return -1;
                                }

                                intInsertCount = 0;
                                strInsertValues = "";
                                lstInsertParams.Clear();
                            }
                        }
                        else
                        {
                            // Updates match both row_id and owner_id. As in inserts, the same
                            // price fills unit_price, taxed_price, price_after_discount and
                            // taxed_disc_price, and amount also fills taxed_amount.
                            intUpdateCount++;
                            if (strUpdateValues.Length > 0)
                            {
                                strUpdateValues += ";";
                            }
                            else
                            {
                                // The first update of each batch adds @voucher_date, again because
                                // the list is cleared after each send.
                                lstUpdateParams.Add(new MySqlParameter("@voucher_date", strVoucherDate));
                            }

                            strUpdateValues = strUpdateValues + "update stock_io set voucher_date=@voucher_date,warehouse_id=" + mcolGoodsChose[i].WarehouseID + ",goods_id=" + mcolGoodsChose[i].GoodsID + ",unit_id =" + mcolGoodsChose[i].UnitID + ",qty=" + strQTY + ",qty_small_unit=" + strQtyS + ",is_small_unit=" + strIsSU + ",remark=@remark" + i + ",batch_id=" + strBatchID + ",unit_price=" + strUnitPrice + ",taxed_price=" + strUnitPrice + ",price_after_discount=" + strUnitPrice + ",taxed_disc_price=" + strUnitPrice + ",amount=" + strAmount + ",taxed_amount=" + strAmount + ",sort_id=" + mcolGoodsChose[i].RowNo + " where row_id =" + mcolGoodsChose[i].DetailID + " and owner_id=" + gVar.gstrOwnerID;
                            lstUpdateParams.Add(new MySqlParameter("@remark" + i, mcolGoodsChose[i].Remark ?? string.Empty));
                            if (intUpdateCount >= gConst.MAX_NUMBER_OF_SQL)
                            {
                                intResult = ExecuteWithParameters(strUpdateValues, trans, lstUpdateParams);
                                if (intResult < 0)
                                {
                                    return -1;
                                }

                                intUpdateCount = 0;
                                strUpdateValues = "";
                                lstUpdateParams.Clear();
                            }
                        }
                    }

                    i++;
                }

                // Sends whatever remains of the last insert batch, then the last update batch.
                if (strInsertValues.Length > 0)
                {
                    intResult = ExecuteWithParameters(strInsertValues, trans, lstInsertParams);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                if (strUpdateValues.Length > 0)
                {
                    intResult = ExecuteWithParameters(strUpdateValues, trans, lstUpdateParams);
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

        /// <summary>
        /// Enter in the search box adds goods by code. With the GS1 option on, text that parses as
        /// GS1 is reduced to its GTIN, and the parsed data goes on to AddToCart. A known code is
        /// added without the duplicate question: with duplicates allowed each scan adds a new row,
        /// otherwise it adds one to the existing row. An unknown code opens the goods selection
        /// window with the text as keywords.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key != Key.Return)
                {
                    return;
                }

                string strKeywords = txtKeywords.Text.Trim();
                if (strKeywords.Length <= 0)
                {
                    return;
                }

                string strCode = strKeywords;
                GS1Class oGS = null;
                if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                {
                    oGS = sysFun.ParseGS1(strCode);
                    if (oGS != null)
                    {
                        strCode = oGS.GTIN;
                    }
                }

                string strGoodsID = sysFun.GetGoodsIDFromCode(strCode);
                if (strGoodsID != null)
                {
                    AddToCart(strGoodsID, blnCheckIfAlreadyAdded: true, decimal.One, blnSpecifyUnit: false, 1, blnIsFromPopup: false, -1, blnShowMsgIfExist: false, oGS);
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds an MD5 fingerprint of handled-by, voucher date, total quantity text, description,
        /// and each goods row's warehouse, unit, quantity and remark, joined without separators.
        /// Time of day, batch numbers and costs are not included, so changing only those leaves
        /// NeedSave false.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string result = null;
            string strFlag = "";
            try
            {
                if (cboHandledBy.SelectedValue != null)
                {
                    strFlag += cboHandledBy.SelectedValue.ToString();
                }

                if (dateVoucher.SelectedDate.HasValue)
                {
                    strFlag += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }

                strFlag += txtTotalQty.Text.Trim();
                strFlag += txtDesc.Text.Trim();
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].WarehouseID != null)
                        {
                            strFlag += mcolGoodsChose[i].WarehouseID;
                        }

                        if (mcolGoodsChose[i].UnitID != null)
                        {
                            strFlag += mcolGoodsChose[i].UnitID;
                        }

                        if (mcolGoodsChose[i].QTY != null)
                        {
                            strFlag += mcolGoodsChose[i].QTY;
                        }

                        if (mcolGoodsChose[i].Remark != null)
                        {
                            strFlag += mcolGoodsChose[i].Remark;
                        }
                    }
                }

                result = EncryptClass.GetMd5(strFlag, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// True when the current fingerprint differs from mstrOldFlagSave. That value is set only
        /// in edit mode, and only the edit branch of HandlePrint calls this method.
        /// </summary>
        private bool NeedSave()
        {
            bool result = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Shared path for print, preview and export. Printing first needs an active printer stored
        /// for this screen that still exists; otherwise the printer settings dialog opens in the
        /// finally block. In add mode the voucher is saved first; preview and export then switch to
        /// editing it, while printing clears the form afterwards. In edit mode unsaved changes can
        /// be saved first, or the lines as loaded are printed instead.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnOpenPrinterSettings = false;
            bool blnClearData = false;
            bool blnPrintOriginal = false;
            string strVoucherNo = null;
            try
            {
                if (mblnIsThreadRunningReadInventory)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;
                if (intPrintType == gConst.PRINT_TYPE_PRINT)
                {
                    string strActivePrinter = gVar.giniLocal.ReadString("active_printer", gConst.MSG_ID_INVENTORY_GOODS_ISSUE.ToString(), "");
                    if (strActivePrinter.Length <= 0)
                    {
                        blnOpenPrinterSettings = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }

                    if (!PrinterClass.ExistedPrinterName(strActivePrinter))
                    {
                        blnOpenPrinterSettings = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }

                // Placeholder rows are removed so they are not printed.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                switch (mintOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        if (gVar.gUser.ItemRqAdd != 1 && gVar.gUser.IsAdmin != 1)
                        {
                            return;
                        }

                        // Save gets no button flags here, so it neither clears the form nor
                        // switches modes. The steps below choose that by print type.
                        if (!Save(sender, e, blnShowMsgOfSuccess: false, blnSetCursorToBeNull: false))
                        {
                            return;
                        }

                        // The id of the voucher just saved is needed to print it; null stops with
                        // a message.
                        mstrID = GetDAfterAdd();
                        if (mstrID == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30294"));
                            return;
                        }

                        if (intPrintType != gConst.PRINT_TYPE_PRINT)
                        {
                            ChangeFromAddToEdit();
                            strVoucherNo = txtVoucherNo.Text;
                        }
                        else
                        {
                            blnClearData = true;
                        }

                        break;
                    case gConst.OP_TYPE_EDIT:
                        // Users without edit right print the lines on screen without being asked.
                        if (gVar.gUser.ItemRqEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!Save(sender, e, blnShowMsgOfSuccess: false, blnSetCursorToBeNull: false))
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // Declining prints mcolGoodsOriginal, the lines as loaded,
                                    // with the current header id and voucher number.
                                    blnPrintOriginal = true;
                                }
                            }
                        }

                        strVoucherNo = txtVoucherNo.Text;
                        break;
                    default:
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                }

                if (blnPrintOriginal)
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, mcolGoodsOriginal, mstrID, intPrintType, null, strVoucherNo, isZebraPrinter: false, "[goods_name]");
                }
                else
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, mcolGoodsChose, mstrID, intPrintType, null, strVoucherNo, isZebraPrinter: false, "[goods_name]");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                // Raising Click on the settings button reuses btnPrinterSettings_Click, so the
                // dialog opens after the cursor and buttons have been restored.
                if (blnOpenPrinterSettings)
                {
                    btnPrint.Dispatcher.Invoke(delegate
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    });
                }
                else if (blnClearData)
                {
                    // After a new voucher is printed, the form is reset for the next one.
                    ClearData();
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, gConst.PRINT_TYPE_PREVIEW);
        }

        /// <summary>
        /// Accepts input made only of digits with at most one '.', such as "5" or ".25". A '.'
        /// typed into text that already contains one is rejected. The check looks at the incoming
        /// text and the whole existing text, not at the caret or selection.
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (regex.IsMatch(e.Text) && (e.Text != "." || !((TextBox)sender).Text.Contains(e.Text)))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Closes the focus window, so later quantity changes made by code are ignored by
        /// txtQty_TextChanged.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusQty = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns this tab into an edit tab for mstrID: it renames this screen's tab header in the
        /// main window, then reloads everything through ReceiveData in edit mode. mstrID must
        /// already hold the saved voucher's id.
        /// </summary>
        private void ChangeFromAddToEdit()
        {
            try
            {
                MainWindow oMainWindow = (MainWindow)Window.GetWindow(this);
                string strText = gFun.ReadTextFromLanguage("10507");
                oMainWindow.TabIsOpened(gConst.MSG_ID_INVENTORY_GOODS_ISSUE).Header = strText;
                ReceiveData(gConst.OP_TYPE_EDIT, mstrID);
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

        /// <summary>
        /// Opens the focus window for txtQty_TextChanged and selects the text so that typing
        /// replaces it.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Opens the list screen of internal goods issues in the main window.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST);
        }

        /// <summary>
        /// Printer choices are kept per screen id, and HandlePrint reads the active printer back
        /// for the same id.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            Settings.PrinterSetupWindow printerSetupWindow = new Settings.PrinterSetupWindow();
            printerSetupWindow.Owner = (MainWindow)Window.GetWindow(this);
            printerSetupWindow.ReceiverData(gConst.MSG_ID_INVENTORY_GOODS_ISSUE);
            printerSetupWindow.ShowDialog();
        }

        /// <summary>
        /// Marks the key handled, and so blocks it, when AllowTextBoxDecimal rejects it for QtyDP
        /// decimals.
        /// </summary>
        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }

        /// <summary>
        /// Layout sizing runs on the first Loaded only. Clearing mblnFirstTimeLoad here enables the
        /// handlers that wait for it.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
                gFun.PlaceAbove(txtDesc, srcBottom, 0.0);
                mblnFirstTimeLoad = false;
            }
        }

        /// <summary>
        /// Batch selection from a grid button is handled by sysFun, which receives this control,
        /// the clicked button and the list.
        /// </summary>
        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, this, sender, mcolGoodsChose);
        }

        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = true;
        }

        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }

        /// <summary>
        /// Starts the inventory refresh unless one is pending or the control has not loaded yet.
        /// The delegate runs on a pool thread, and the flag is set right after. The reading itself
        /// is posted back to the UI dispatcher, which cannot run it before this UI-thread method
        /// returns, so the flag is set before that work clears it.
        /// </summary>
        private void BeginThreadDelegateReadInventory()
        {
            try
            {
                if (!mblnIsThreadRunningReadInventory && !mblnFirstTimeLoad)
                {
                    new ThreadDelegateReadInventory(DoBackgroudWorkReadInventory).BeginInvoke(null, null);
                    mblnIsThreadRunningReadInventory = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only posts work back to the dispatcher. ReadAllInventoryForChoseGoods runs on the UI
        /// thread because the rows are bound to grd, and the running flag is cleared when that work
        /// ends.
        /// </summary>
        private void DoBackgroudWorkReadInventory()
        {
            try
            {
                ThreadDelegateReadInventory threadDelegateReadInventory = delegate
                {
                    InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, false);
                    mblnIsThreadRunningReadInventory = false;
                };
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, threadDelegateReadInventory);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks a running cost refresh to stop; HandleCalCost checks the flag between rows.
        /// </summary>
        private void EndThreadReadCost()
        {
            mblnNeedEndThreadReadCost = true;
        }

        /// <summary>
        /// Starts a cost refresh unless one is already pending. A request made in the meantime is
        /// dropped, not queued. The cancel flag is reset before the start.
        /// </summary>
        private void BeginThreadDelegateReadCost(bool blnReread)
        {
            try
            {
                if (!mblnIsThreadRunningReadCost)
                {
                    mblnNeedEndThreadReadCost = false;
                    new ThreadDelegateReadCost(DoBackgroudWorkReadCost).BeginInvoke(blnReread, null, null);
                    mblnIsThreadRunningReadCost = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Blocks the pool thread with Dispatcher.Invoke while HandleCalCost runs on the UI thread,
        /// then clears the running flag there.
        /// </summary>
        private void DoBackgroudWorkReadCost(bool blnReread)
        {
            try
            {
                ThreadDelegateReadCost threadDelegateReadCost = delegate (bool Reread)
                {
                    HandleCalCost(blnReread);
                    mblnIsThreadRunningReadCost = false;
                };
                base.Dispatcher.Invoke(DispatcherPriority.Normal, threadDelegateReadCost, blnReread);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignored before the first load, because ReceiveData checks this box during setup. After
        /// loading it shows the inventory columns and rereads all rows.
        /// </summary>
        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mblnFirstTimeLoad)
                {
                    SetVisibleInventory();
                    SetVisibleBatchNo();
                    BeginThreadDelegateReadInventory();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only hides columns; inventory values already read stay in the rows.
        /// </summary>
        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mblnFirstTimeLoad)
                {
                    SetVisibleInventory();
                    SetVisibleBatchNo();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The inventory column follows IsVisibleOfInventory. The Show inventory checkbox itself is
        /// visible only in edit mode, because add mode always shows inventory and view mode never
        /// does.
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

        /// <summary>
        /// View mode: never visible. Edit mode: follows the checkbox. Add mode and any other mode:
        /// always visible.
        /// </summary>
        private bool IsVisibleOfInventory()
        {
            bool result = false;
            try
            {
                if (mintOPType == gConst.OP_TYPE_VIEW)
                {
                    result = false;
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    if (chkShowInventory.IsChecked == true)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Clears this form without adding a placeholder row, then asks the main window to open the
        /// goods issue screen in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData(blnAddEmptyRow: false);
                dateVoucher.SelectedDate = DateTime.Now;
                gFun.PlaceAbove(txtDesc, srcBottom, 0.0);
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes unit cost and amount for goods rows: every row when blnReread is true,
        /// otherwise only rows without a UnitPrice. A list holding only the placeholder is skipped.
        /// If cancellation is requested partway, the remaining rows, the totals and column
        /// visibility stay as they are.
        /// </summary>
        private void HandleCalCost(bool blnReread)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    return;
                }

                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mblnNeedEndThreadReadCost)
                        {
                            break;
                        }

                        // The non-short-circuit '|' evaluates both sides and gives the same result
                        // as '||' for these bools. Amount is cost × QTY; for example, 2.5 × 4 =
                        // 10, formatted to AmountDP. QTY must parse as a decimal.
                        if (mcolGoodsChose[i].UnitPrice == null | blnReread)
                        {
                            mcolGoodsChose[i].UnitPrice = GetUnitCost(mcolGoodsChose[i]);
                            mcolGoodsChose[i].Amount = gFun.Thousands(decimal.Parse(mcolGoodsChose[i].UnitPrice) * decimal.Parse(mcolGoodsChose[i].QTY), gVar.SysPara.AmountDP);
                        }
                    }
                }

                if (mblnNeedEndThreadReadCost)
                {
                    return;
                }

                UpdateTotalQty();
                SetVisibleForCost();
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
        /// Reads costs for all rows and stores SHOW_COST=1 only when the list has rows; with an
        /// empty list nothing is stored.
        /// </summary>
        private void chkShowCost_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count > 0)
                {
                    BeginThreadDelegateReadCost(blnReread: true);
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, "SHOW_COST", "1");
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
        /// Costs depend on the voucher date, so they are reread when the date changes in add mode
        /// while cost is shown.
        /// </summary>
        private void dateVoucher_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (chkShowCost.IsChecked == true && mintOPType == gConst.OP_TYPE_ADD && mcolGoodsChose.Count > 0)
            {
                BeginThreadDelegateReadCost(blnReread: true);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, gConst.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Stops any cost refresh when the control is unloaded.
        /// </summary>
        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {
            EndThreadReadCost();
        }

        private void txtBatchNo_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Stops a refresh in progress, hides the cost columns and stores SHOW_COST=0 for this
        /// user.
        /// </summary>
        private void chkShowCost_Unchecked(object sender, RoutedEventArgs e)
        {
            EndThreadReadCost();
            SetVisibleForCost();
            sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, "SHOW_COST", "0");
        }

        /// <summary>
        /// Validates the form, then saves header and lines in one transaction and returns true
        /// after commit. The checks run in this order: no inventory refresh pending, handled-by
        /// chosen, at least one goods row after empty rows are dropped, a date picked, and in add
        /// mode the voucher-count limit for that date. After an add, the two button flags choose
        /// between switching to edit and clearing for a new voucher; HandlePrint passes neither and
        /// handles that itself.
        /// </summary>
        private bool Save(object sender, RoutedEventArgs e, bool blnShowMsgOfSuccess = true, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            string strLastID = null;
            string strHandledBy = "-1";
            string strVoucherDate = null;
            string strDesc = null;
            string strVoucherNo = "";
            MySqlTransaction mySqlTransaction = null;
            bool blnSaved = false;
            bool blnTransactionInit = false;
            bool result = false;
            try
            {
                if (mblnIsThreadRunningReadInventory)
                {
                    return false;
                }

                if (cboHandledBy.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30305"));
                    return false;
                }

                strHandledBy = cboHandledBy.SelectedValue.ToString();
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }

                if (!dateVoucher.SelectedDate.HasValue)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return blnSaved;
                }

                // Uses the date part of the picker. Add mode appends the current system time;
                // other modes append the time from the combos.
                DateTime dtVoucherDate = gFun.StrToDate(dateVoucher.SelectedDate.Value.ToShortDateString());
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    if (sysFun.IsOverRestrictedQtyOfVoucher("internal_stockout", dateVoucher.SelectedDate.Value, true))
                    {
                        return false;
                    }

                    strVoucherDate = sysFun.AddSystemTimeToDate(dtVoucherDate);
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate(dtVoucherDate, cboHour, cboMinute, cboSecond);
                }

                strDesc = txtDesc.Text.Trim();
                Mouse.OverrideCursor = Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                if (blnIsClickedSaveButton || blnIsClickedSaveAndNewButton)
                {
                    // Saves started by a button close the shared connection first; saves started
                    // from printing keep it open.
                    MysqlClass.CloseCnn();
                }

                // The transaction opens here. From this point every early "return false" falls
                // through to the finally block, which rolls back because blnSaved stays false.
                mySqlTransaction = MysqlClass.Connection.BeginTransaction();
                // blnTransactionInit records that a transaction exists, so the finally block only
                // commits or rolls back when BeginTransaction actually ran.
                blnTransactionInit = true;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // An empty voucher number stops the save.
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, gConst.DOC_TYPE_IGI, false);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }

                if (SaveVoucher(mySqlTransaction, strHandledBy, strVoucherDate, strDesc, strVoucherNo) < 0)
                {
                    return false;
                }

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // Finds the new header's id by its voucher number, newest first, so that the
                    // lines can reference it.
                    strLastID = MysqlClass.GetOneFieldValue("select row_id from internal_stockout" + " where voucher_no=" + gFun.SngQuote(strVoucherNo) + " order by row_id desc");
                }
                else
                {
                    strLastID = mstrID;
                }

                if (SaveStockDetail(mySqlTransaction, strVoucherNo, strVoucherDate, strLastID) < 0)
                {
                    return false;
                }

                // The inventory check comes after the lines are written, so refusing here discards
                // header and lines together.
                if (!sysFun.CanContinueIfExceedInventory(mcolGoodsChose, true))
                {
                    return false;
                }

                // The cost update receives the old and new date-times plus the current, removed
                // and as-loaded lines. A false result also discards the save.
                if (!CostClass.UpdateFlagWhenSave(mySqlTransaction, gConst.DOC_TYPE_IGI, strLastID, strVoucherDate, mstrOldDateTime, mintOPType, mcolGoodsChose, mcolGoodsRemove, mcolGoodsOriginal))
                {
                    return false;
                }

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
                // The commit happens here, after the cursor and buttons are restored. Other
                // screens are flagged to refresh, and the first row's warehouse becomes this
                // user's default warehouse. At least one row exists because of the earlier check.
                if (blnTransactionInit)
                {
                    if (blnSaved)
                    {
                        mySqlTransaction.Commit();
                        gVar.NeedRefreshInternalStockoutQuery = true;
                        gVar.NeedRefresh_InventoryReport = true;
                        gVar.NeedRefresh_InventoryDetail = true;
                        gVar.NeedRefresh_BatchNoList = true;
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, "DEF_WAREHOUSE_ID", mcolGoodsChose[0].WarehouseID);
                        result = true;
                        // In add mode, Save-and-new clears the form and Save switches to editing
                        // the new voucher. In edit mode removed lines are forgotten, and the lines
                        // are reloaded when any row lacks a stored detail id. Inventory is reread
                        // if shown, and the fingerprint and old date-time are reset to the saved
                        // state.
                        switch (mintOPType)
                        {
                            case gConst.OP_TYPE_ADD:
                                if (blnIsClickedSaveAndNewButton)
                                {
                                    ClearData();
                                }
                                else if (blnIsClickedSaveButton)
                                {
                                    mstrID = GetDAfterAdd();
                                    ChangeFromAddToEdit();
                                }

                                break;
                            case gConst.OP_TYPE_EDIT:
                                {
                                    mcolGoodsRemove.Clear();
                                    if (SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                                    {
                                        sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_INVENTORY_GOODS_ISSUE, mintOPType, ref mintSN, mstrID, gVar.PrimaryCurrency, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                                    }

                                    if (chkShowInventory.IsChecked == true)
                                    {
                                        BeginThreadDelegateReadInventory();
                                    }

                                    mstrNewFlagSave = GetFlagForNeedSave();
                                    mstrOldFlagSave = mstrNewFlagSave;
                                    mstrOldDateTime = strVoucherDate;
                                    break;
                                }
                        }

                        if (blnShowMsgOfSuccess)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        }
                    }
                    else
                    {
                        mySqlTransaction.Rollback();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts a row at the row whose SN is in the Tag, through sysFun.InsertRow with the
        /// txtQty field name and "1".
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, gConst.DOC_CATEGORY_INVENTORY, "txtQty", txtTotalRows, "1");
        }

        /// <summary>
        /// Forwards typing in a focused goods-name box to the search popup for that row. It is
        /// ignored before the first load and for text set by code while the box has no focus.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad || !mblnFoucusGoodsName)
                {
                    return;
                }

                mtxtCurGoodsName = sender as TextBox;
                string strSN = (sender as TextBox).Tag.ToString();
                int indexOfmcolGoods = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);
                GridClass.SearchTextBox_TextChanged(sender as TextBox, grd, indexOfmcolGoods, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Scrolls the outer viewer only when the search popup and all header drop-downs are
        /// closed, so the wheel reaches those lists instead.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!popSearchGoods.IsOpen && !IsDropDownOpen())
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// True if any of the four header combos has its drop-down open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool result = false;
            try
            {
                if (cboHandledBy.IsDropDownOpen)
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

            return result;
        }

        /// <summary>
        /// GridClass receives the key, the box's row index and the popup controls.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int indexOfmcolGoods = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, indexOfmcolGoods, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, true);
        }

        /// <summary>
        /// Records the row SN for popup replacement. When the Tag is set it must hold an integer
        /// SN.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = sender as TextBox;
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
            mblnFoucusGoodsName = false;
        }

        /// <summary>
        /// Confirms the item selected in the search list for the current name box. Picking the
        /// goods already on that row only closes the popup, and puts the goods name back if the box
        /// is blank. Otherwise the item goes into the row through AddToCart from the popup. When
        /// that fills the last row, a new placeholder is appended and focus moves to the quantity
        /// box of the row found by mintSN. If AddToCart refuses, the popup stays open at the first
        /// item.
        /// </summary>
        private void HandleConfirmGoodsPopup()
        {
            string strSN;
            try
            {
                if (mstrGoodsIDOnListView == null)
                {
                    return;
                }

                strSN = mtxtCurGoodsName.Tag.ToString();
                int indexOfmcolGoods = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strSN);
                bool blnHasGoods = mcolGoodsChose[indexOfmcolGoods].GoodsID != null;
                // GoodsIDs are compared as integers, not as text.
                if (blnHasGoods && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[indexOfmcolGoods].GoodsID))
                {
                    popSearchGoods.IsOpen = false;
                    if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[indexOfmcolGoods].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                    {
                        mtxtCurGoodsName.Text = mcolGoodsChose[indexOfmcolGoods].GoodsName;
                    }

                    mtxtCurGoodsName.Focus();
                }
                else if (AddToCart(mstrGoodsIDOnListView, blnCheckIfAlreadyAdded: true, decimal.One, blnSpecifyUnit: false, 1, blnIsFromPopup: true, mintSNPopup))
                {
                    if (!blnHasGoods && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                    {
                        indexOfmcolGoods = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                        sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_INVENTORY, txtTotalRows);
                        sysFun.FocusTextBoxOnGrid(grd, indexOfmcolGoods, "txtQty");
                    }
                    else
                    {
                        mtxtCurGoodsName.Focus();
                    }

                    sysFun.UpdateAllRowNo(mcolGoodsChose);
                    lsvSearchGoods.ItemsSource = null;
                    popSearchGoods.IsOpen = false;
                }
                else
                {
                    popSearchGoods.IsOpen = true;
                    GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// List keys go to GridClass together with the popup and the current name box.
        /// </summary>
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HandleConfirmGoodsPopup();
        }

        private void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                HandleConfirmGoodsPopup();
            }
        }

        /// <summary>
        /// Keeps the selected goods id for HandleConfirmGoodsPopup.
        /// </summary>
        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        /// <summary>
        /// Paging reuses the current name text as the search query.
        /// </summary>
        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(gConst.PREV_PAGE, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(gConst.NEXT_PAGE, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Grid keyboard handling is skipped while the search popup is open, so keys stay with the
        /// popup.
        /// </summary>
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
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

        /// <summary>
        /// Shows the success message and, in add mode, switches to editing the saved voucher.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(sender, e, blnShowMsgOfSuccess: true, blnSetCursorToBeNull: true, blnIsClickedSaveAndNewButton: false, blnIsClickedSaveButton: true);
        }

        /// <summary>
        /// Copies the voucher number and shows a tooltip; moving the mouse away hides it.
        /// </summary>
        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Passes the changed expiration picker to sysFun, which updates the rows of
        /// mcolGoodsChose.
        /// </summary>
        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            sysFun.UpdateDisplayedExpirationToColGoodsChose(sender as DatePicker, mcolGoodsChose);
        }

        /// <summary>
        /// With the GS1 option on, Enter in a batch box parses the text as GS1. If it parses, the
        /// batch number and expiration are set on the row whose SN is in the Tag.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || !gVar.SysPara.enabled_gs1_databar_expanded_composite)
            {
                return;
            }

            string strText = (sender as TextBox).Text.Trim();
            if (strText.Length <= 0)
            {
                return;
            }

            GS1Class oGS1 = sysFun.ParseGS1(strText);
            if (oGS1 != null)
            {
                sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, oGS1, (sender as TextBox).Tag.ToString());
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        /// <summary>
        /// Shows the picture for the clicked item, passing the popup, the list and the current
        /// search text.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }
    }
}
