/*
 * Shows one goods item's stock ledger: an opening-balance row, then each valid stock_io line in a
 * date range, with running balances and, for permitted users, unit costs. ReceiveData fixes the
 * goods and warehouse, loads unit and batch settings through LoadGoodsInfo, sets column visibility
 * and calls RefreshData. RefreshData may recalculate cost, then clears mcolIO and adds the opening
 * row through LoadInitialData. It batch-loads source documents through GetAllDocsTable and builds
 * one InventoryIOClass per line, which an Add helper numbers from mintSN and appends.
 * UpdateBalance then fills running totals, and export and recosting act on the state left behind.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;

namespace seltalor.Inventory
{
    public partial class InventoryDetails : UserControl
    {
        /// <summary>
        /// Indexes into grd.Columns, so they must follow the column order of the grid's definition.
        /// SetVisible and SetVisibleForUnitCost show or hide columns only through these positions.
        /// </summary>
        private const int INDEX_BATCH_NO = 6;
        private const int INDEX_EXPIRATION_DATE = 7;

        /// <summary>
        /// Small-unit cost columns, visible only while NeedShowCost is true.
        /// </summary>
        private const int INDEX_UNIT_COST_STOCK_IN_SU = 10;
        private const int INDEX_UNIT_COST_STOCK_OUT_SU = 12;

        private const int INDEX_UNIT_COST_BALANCE_SU = 14;
        /// <summary>
        /// INDEX_LU and the LU quantity columns follow the goods' double-unit flag. The LU cost
        /// columns need that flag and NeedShowCost as well.
        /// </summary>
        private const int INDEX_LU = 15;
        private const int INDEX_QTY_STOCK_IN_LU = 16;
        private const int INDEX_UNIT_COST_STOCK_IN_LU = 17;
        private const int INDEX_QTY_STOCK_OUT_LU = 18;
        private const int INDEX_UNIT_COST_STOCK_OUT_LU = 19;
        private const int INDEX_QTY_BALANCE_LU = 20;
        private const int INDEX_UNIT_COST_BALANCE_LU = 21;

        /// <summary>
        /// Row sequence number. RefreshData resets it to 0, and LoadInitialData and each Add helper
        /// increment it just before appending. The opening row therefore gets 1, and the numbers
        /// follow list order.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Goods ID that ReceiveData normalizes to plain digits. RefreshData, LoadInitialData and
        /// btnRecost_Click build SQL text and ID lists such as "(123)" from it.
        /// </summary>
        private string mstrGoodsID;
        /// <summary>
        /// Set by ReceiveData. RefreshData takes the warehouse from cboWarehouse.SelectedValue
        /// instead, where "0" means all warehouses.
        /// </summary>
        private string mstrWarehouseID;

        /// <summary>
        /// Small-unit ID and name from LoadGoodsInfo, copied onto every row built afterwards.
        /// </summary>
        private string mstrSmallUnitID;
        private string mstrSmallUnitName;
        /// <summary>
        /// Big-unit ID and name. LoadGoodsInfo sets them to null when double units are off for this
        /// goods.
        /// </summary>
        private string mstrBigUnitID;
        private string mstrBigUnitName;

        /// <summary>
        /// LoadGoodsInfo makes each flag true only when both the system parameter and the goods'
        /// own setting allow it. The flags drive column visibility, the extra SQL columns and all
        /// big-unit arithmetic.
        /// </summary>
        private bool mblnEnabledDoubleUnits;
        private bool mblnEnabledBatchNo;
        /// <summary>
        /// Small units per big unit, passed through gFun.MyRound with ConversationRateDP, and 0
        /// when double units are off. GetQtyBigUnit divides by it, and big-unit costs are
        /// small-unit costs multiplied by it.
        /// </summary>
        private decimal mdecConvertionRate;

        /// <summary>
        /// Rows bound to grd and handed to the Excel export. InitCtrls and RefreshData clear it. It
        /// is then filled with the opening row, followed by stock_io lines in date and row_id
        /// order.
        /// </summary>
        private ObservableCollection<InventoryIOClass> mcolIO = new ObservableCollection<InventoryIOClass>();

        /// <summary>
        /// Text such as "1Box=12Pc", built by LoadGoodsInfo for unit names Box and Pc and a rate of
        /// 12. It is shown on screen and prefixed with a label in the export.
        /// </summary>
        private string mstrConvertionRateNote = "";

        /// <summary>
        /// InitializeComponent must run first so the named controls exist. InitCtrls then binds the
        /// grid and sets the progress-bar delegate that ShowProgressBar needs. Any exception is
        /// shown in a message box rather than propagated, so the control can exist with only part
        /// of its setup done.
        /// </summary>
        public InventoryDetails()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
                SetProgressBarVisible(false);
            }
            catch(Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// The signature matches DependencyObject.SetValue(DependencyProperty, object). This lets
        /// ShowProgressBar call progressBar.SetValue through the Dispatcher.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(
            System.Windows.DependencyProperty dp, Object value);

        /// <summary>
        /// Static, so every instance shares it, and each InitCtrls call rebinds it to that
        /// instance's progressBar. Until InitCtrls has assigned it, Dispatcher.Invoke receives a
        /// null delegate.
        /// </summary>
        private static UpdateProgressBarDelegate mDelegateProgressBar;

        /// <summary>
        /// Dispatcher.Invoke runs synchronously. At Background priority, queued work of higher
        /// priority such as rendering is processed first, which lets the bar repaint while long
        /// work runs on the UI thread. dblProgress goes straight into ProgressBar.Value, for
        /// example 100 after recosting.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar,
              System.Windows.Threading.DispatcherPriority.Background,
              new object[] { ProgressBar.ValueProperty, dblProgress }
           );
        }

        /// <summary>
        /// Showing the bar resets its value to 0. Hiding uses Collapsed so the bar takes no layout
        /// space, whereas InitCtrls and btnExport_Click use Hidden, which keeps its space.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else progressBar.Visibility = Visibility.Collapsed; 
        }

        /// <summary>
        /// Closes the application-wide small tooltip when the pointer leaves the grid, so it does
        /// not stay open over other content.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Reads mblnEnabledBatchNo and mblnEnabledDoubleUnits, so it must run after LoadGoodsInfo,
        /// as ReceiveData does. It ends by applying the cost columns through SetVisibleForUnitCost.
        /// </summary>
        private void SetVisible()
        {
            try
            {
                // Both batch columns are collapsed first and shown again below only when needed,
                // so columns shown for an earlier goods do not stay visible. The expiration column
                // also needs the system expiration-date setting.
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;

                txtBatchNo.Visibility = Visibility.Collapsed;
                if (mblnEnabledBatchNo)
                {
                    txtBatchNo.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledExpirationDate) 
                        grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible;
                }

                // The LU quantity columns and the big-unit total box follow the goods' double-unit
                // flag exactly. Their cost counterparts are handled in SetVisibleForUnitCost.
                if (mblnEnabledDoubleUnits)
                {
                    //grid control
                    txtInventoryLU.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY_STOCK_IN_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY_STOCK_OUT_LU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY_BALANCE_LU].Visibility = Visibility.Visible;
                }
                else
                {
                    //grid control
                    txtInventoryLU.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_QTY_STOCK_IN_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_QTY_STOCK_OUT_LU].Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_QTY_BALANCE_LU].Visibility = Visibility.Collapsed;
                }

                SetVisibleForUnitCost();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        
        /// <summary>
        /// Hides every cost column and the recost panel, then shows them again only if NeedShowCost
        /// is true, so unticking chkShowCost takes effect on the next call. RefreshData calls this
        /// on every refresh.
        /// </summary>
        private void SetVisibleForUnitCost()
        {
            try
            {
                 spRecost.Visibility = Visibility.Collapsed;

                grd.Columns[INDEX_UNIT_COST_STOCK_IN_SU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_STOCK_OUT_SU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_BALANCE_SU].Visibility = Visibility.Collapsed;

                grd.Columns[INDEX_UNIT_COST_STOCK_IN_LU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_STOCK_OUT_LU].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_COST_BALANCE_LU].Visibility = Visibility.Collapsed;

                if (NeedShowCost())
                {
                    // The recost panel needs cost display plus either admin rights or the
                    // recalculate-cost permission. Both fields are compared with 1.
                    if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CanRecalculateCost == 1)
                        spRecost.Visibility = Visibility.Visible;

                    grd.Columns[INDEX_UNIT_COST_STOCK_IN_SU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UNIT_COST_STOCK_OUT_SU].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_UNIT_COST_BALANCE_SU].Visibility = Visibility.Visible;

                    // LU cost columns need both cost display and double units.
                    if (mblnEnabledDoubleUnits)
                    {
                        grd.Columns[INDEX_UNIT_COST_STOCK_IN_LU].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_UNIT_COST_STOCK_OUT_LU].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_UNIT_COST_BALANCE_LU].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// Restores the last-used filters from the local ini file and per-user settings, binds the
        /// grid and wires the progress-bar delegate. The constructor calls it once.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mcolIO.Clear();
                //warehouse
                WarehouseClass.cboLoadWarehouseWithTextAll(cboWarehouse, 0);

                //date from: last saved date, otherwise first day of last month
                string strLastDateFrom = gVar.giniLocal.ReadString(
                            "DEFAULT_DATE", "DATE_FROM_INVENTORY_DETAIL", "");
                // A missing or unparsable saved date falls back to the default. For example, on 15
                // March AddMonths(-1) gives 15 February, and AddDays(1 - 15) moves back 14 days to
                // 1 February.
                if (strLastDateFrom.Length <= 0 || !gFun.IsDate(strLastDateFrom))
                    dateFrom.SelectedDate = DateTime.Now.AddMonths(-1).AddDays(1 - DateTime.Now.Day);
                else
                {
                    dateFrom.SelectedDate = gFun.StrToDate(strLastDateFrom);
                }

                // A stored flag of 1 restores end-date mode and its saved date, falling back to
                // today if that date is missing or invalid. Any other value leaves the end date
                // set to today but hidden and unused.
                if (gVar.giniLocal.ReadInt(
                            "DEFAULT_DATE", "SPECIFY_TO_DATE_INVENTORY_DETAIL", 0) == 1)
                {
                    chkSpecifyInventoryDate.IsChecked = true;
                    SetVisibleInventoryDate(true);
                    string strLastDateTo = gVar.giniLocal.ReadString(
                        "DEFAULT_DATE", "DATE_TO_INVENTORY_DETAIL", "");

                    if (strLastDateTo.Length <= 0 || !gFun.IsDate(strLastDateTo))
                        dateTo.SelectedDate = DateTime.Now;
                    else
                    {
                        dateTo.SelectedDate = gFun.StrToDate(strLastDateTo);
                    }
                }
                else
                {
                    chkSpecifyInventoryDate.IsChecked = false;
                    dateTo.SelectedDate = DateTime.Now;
                    SetVisibleInventoryDate(false);
                }
                
                // The cost checkbox starts hidden and unchecked. Only users passing CanViewCost
                // see it, and for them it is restored from the per-user SHOW_COST setting, which
                // int.Parse requires to be numeric.
                chkShowCost.Visibility = Visibility.Collapsed;
                chkShowCost.IsChecked = false;
                if (gVar.gUser.CanViewCost()) 
                {
                    chkShowCost.Visibility = Visibility.Visible;

                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_DETAIL_REPORT, "SHOW_COST", "0")) == 1)
                        chkShowCost.IsChecked = true;
                }
                else
                {
                    // Users without cost rights also do not get the recost panel from
                    // SetVisibleForUnitCost, because NeedShowCost is false for them.
                    spRecost.Visibility = Visibility.Collapsed;
                }
               
                // Clearing ItemsSource before assigning forces the grid to rebind, even if the
                // same collection was set before.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolIO;

                //Enable Model/Spec
                if (gVar.SysPara.EnabledModel)
                    spModel.Visibility = Visibility.Visible;
                else
                    spModel.Visibility = Visibility.Collapsed;

                if (gVar.SysPara.EnabledSpec)
                    spSpec.Visibility = Visibility.Visible;
                else
                    spSpec.Visibility = Visibility.Collapsed;

                //set up the delegate
                InventoryDetails.mDelegateProgressBar = new InventoryDetails.UpdateProgressBarDelegate(this.progressBar.SetValue);

                // Runs after the delegate is assigned, since ShowProgressBar invokes it. Hidden
                // keeps the bar's layout space.
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Public entry point whose string arguments mirror the report filters; a null argument
        /// keeps the current control value. The goods info must load before the batch text, column
        /// visibility and refresh, because all of them read the flags it sets.
        /// </summary>
        public void ReceiveData(string strGoodsID, string strShowCost,string strToDate,
            string strWarehouseID, string strBatchNo=null, string strFromDate = null)
        {
            try
            {
                // NumberStyles.None accepts digits only. "00123" becomes "123", while "-5", " 12"
                // or "1,000" throw, and the catch then shows the message without loading anything.
                mstrGoodsID = long.Parse(strGoodsID, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                //warehouse
                if (strWarehouseID == null)
                {
                    // With no warehouse given, the combo's current selection is kept, or "0" if
                    // nothing is selected. LoadInitialData and RefreshData treat "0" as no
                    // warehouse filter.
                    if (cboWarehouse.SelectedValue != null)
                        strWarehouseID = cboWarehouse.SelectedValue.ToString();
                    else strWarehouseID = "0";
                }
                mstrWarehouseID = strWarehouseID;
                // RefreshData reads the warehouse back from this combo, so the selection must be
                // set here.
                cboWarehouse.SelectedValue = strWarehouseID;

                //show cost
                if (strShowCost != null && int.Parse(strShowCost) == 1 && gVar.gUser.CanViewCost()) 
                {
                    if (chkShowCost.IsChecked == false) chkShowCost.IsChecked=true;  
                }

                //Detail date
                if (strToDate != null)
                {
                    // Changing IsChecked to true raises chkSpecifyInventoryDate_Checked, which
                    // also shows dateTo. Convert.ToDateTime parses with the current culture.
                    chkSpecifyInventoryDate.IsChecked = true;
                    dateTo.Visibility = Visibility.Visible;
                    dateTo.SelectedDate = Convert.ToDateTime(strToDate);
                }

                // Only the start date is replaced. A null strFromDate keeps the date restored by
                // InitCtrls or set by an earlier call.
                if (strFromDate != null) dateFrom.SelectedDate = Convert.ToDateTime(strFromDate);

                //Goods info
                LoadGoodsInfo(strGoodsID);

                // Applied after LoadGoodsInfo, because mblnEnabledBatchNo is only known then. For
                // goods without batch numbers the argument is ignored.
                if (strBatchNo != null && mblnEnabledBatchNo) txtBatchNo.Text = strBatchNo;

                SetVisible();

                // Passing false keeps the database connection open; the search button passes true
                // instead.
                RefreshData(false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        /// <summary>
        /// Reads one goods row with its brand and unit names and sets the unit, batch and
        /// double-unit fields the rest of the control depends on. The left joins keep the row when
        /// the brand or unit rows are missing. If no row matches, the text boxes and fields keep
        /// their previous values.
        /// </summary>
        private void LoadGoodsInfo(string strGoodsID)
        {
            MySqlDataReader dr = null;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select goods.*, brand.brand_name, tblSmallUnit.unit_name as SmallUnitName, tblBigUnit.unit_name as BigUnitName " + 
                    " from goods " + 
                    " left join brand on brand.brand_id=goods.brand_id"+
                    " left join unit as tblSmallUnit on tblSmallUnit.unit_id=goods.small_unit_id "+
                    " left join unit as tblBigUnit on tblBigUnit.unit_id=goods.big_unit_id" +
                    " where goods_id=@goods_id", MysqlClass.Connection) {CommandTimeout=gConst.TIMEOUT_CMD };
                // The ID goes in as a parameter. strGoodsID is the caller's raw text here, not the
                // normalized mstrGoodsID.
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    //goods code
                    txtGoodsCode.Text = dr["goods_code"].ToString();
                    //goods name
                    txtGoodsName.Text = dr["goods_name"].ToString();
                    //model, spec
                    if (dr["model"] != System.DBNull.Value) txtModel.Text = dr["model"].ToString();
                    // Model and spec are written only when not NULL, so a NULL leaves the text box
                    // showing whatever it held before.
                    if (dr["spec"] != System.DBNull.Value) txtSpec.Text = dr["spec"].ToString();

                    mstrSmallUnitID = dr["small_unit_id"].ToString();
                    mstrSmallUnitName = dr["SmallUnitName"].ToString();

                    // Batch tracking needs both the system setting and the goods' enabled_batch_no
                    // equal to 1.
                    mblnEnabledBatchNo = gVar.SysPara.EnabledBatchNo && int.Parse(dr["enabled_batch_no"].ToString()) == 1;

                    // double units
                    if (int.Parse(dr["enabled_double_units"].ToString()) == 1 && gVar.SysPara.EnabledDoubleUnits)
                    {
                        // The big-unit fields, conversion rate and visible rate note are filled
                        // only when the goods flag and the system double-unit setting are both on.
                        mblnEnabledDoubleUnits = true;
                        spConversationRate.Visibility = Visibility.Visible;
                        mstrBigUnitID = dr["big_unit_id"].ToString();
                        mstrBigUnitName = dr["BigUnitName"].ToString();
                        // Every later big-unit quantity and cost uses this adjusted rate, never
                        // the raw column value.
                        mdecConvertionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                        mstrConvertionRateNote = "1" + mstrBigUnitName + "=" + mdecConvertionRate.ToString() + mstrSmallUnitName;
                        txtConversationRateNote.Text = mstrConvertionRateNote;
                    }
                    else
                    {
                        mblnEnabledDoubleUnits = false;
                        spConversationRate.Visibility = Visibility.Collapsed;

                        // Cleared so values from a previously shown goods do not carry into this
                        // one. Every big-unit calculation in this control is guarded by
                        // mblnEnabledDoubleUnits, so the 0 rate is not used as a divisor.
                        mstrBigUnitID = null;
                        mstrBigUnitName = null;
                        mdecConvertionRate = 0;
                    }
                }

                // The return still runs the finally block below.
                return;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // The reader is closed in finally because it uses the shared
                // MysqlClass.Connection. MySQL Connector/NET allows only one open reader per
                // connection, so any later command on it would fail while this one stayed open.
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr = null;
                }
            }
        }

        //show cost
        private bool NeedShowCost()
        {
            // Cost is shown only when the user may view cost and the box is ticked. IsChecked is a
            // nullable bool, so comparing with true treats an indeterminate state as unticked.
            // Because it reads the checkbox live, each call reflects the current tick.
            if (gVar.gUser.CanViewCost())
            {
                if (chkShowCost.IsChecked == true) return true;
            }
            return false;
        }

        //balance before, initial balance, initial avg price
        private bool LoadInitialData(string strGoodsID, string strWarehouseID, string strDateFrom)
        {
            // Builds the opening row. Its quantity is the summed initial stock plus the sum of all
            // valid movements before the start date; for example, initial 100 with earlier lines
            // +30 and -50 gives 80. When cost is shown, the unit cost is the latest earlier
            // average cost, or else the initial cost.
            string strSql;
            bool blnHasData = false;

            bool blnFilterWarehouse = false;
            string strInitialQty, strPreviousQty, strInitailInventoryCost = "";
            try
            {
                //before date initial qty
                strSql = "select sum(initial_qty) as total_initial_qty " +
                    " from goods_initial " +
                    " where goods_id=" + strGoodsID;
                // Warehouse "0" means all warehouses. The flag carries that decision into the
                // later queries.
                if (int.Parse(strWarehouseID) != 0)
                {
                    blnFilterWarehouse = true;
                    strSql += " and warehouse_id=" + strWarehouseID;
                }
                strInitialQty = MysqlClass.GetOneFieldValue(strSql, false);
                // A null or empty result, such as a SUM that finds no rows, counts as 0.
                if (strInitialQty == null || strInitialQty.Length <= 0) strInitialQty = "0";

                strSql = "select sum(qty_small_unit) from stock_io ";
                strSql += " where goods_id=" + strGoodsID + " and is_valid=1";
                if (blnFilterWarehouse) strSql += " and warehouse_id=" + strWarehouseID;
                // Only lines strictly before the start date are summed. A line dated exactly on
                // strDateFrom therefore appears among RefreshData's ledger rows, which use >=, and
                // not in this sum.
                strSql += " and voucher_date<" + gFun.SngQuote(strDateFrom);

                strPreviousQty = MysqlClass.GetOneFieldValue(strSql, false);
                if (strPreviousQty == null || strPreviousQty.Length <= 0) strPreviousQty = "0";

                decimal decInitailInventory = gFun.MyRound(decimal.Parse(strInitialQty) + decimal.Parse(strPreviousQty), gVar.SysPara.QtyDP);

                //unit cost
                if (NeedShowCost())
                {
                    // This query returns the cost of the latest earlier row, ordered by date and
                    // then row_id as in the ledger.
                    strSql = "select avg_unit_cost_su from stock_io ";
                    strSql += " where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + strGoodsID + " and is_valid=1";
                    if (blnFilterWarehouse) strSql += " and warehouse_id=" + strWarehouseID;
                    strSql += " and voucher_date<" + gFun.SngQuote(strDateFrom);
                    strSql += " order by voucher_date desc,row_id desc limit 1";
                    strInitailInventoryCost = MysqlClass.GetOneFieldValue(strSql, false);
                    // With no earlier movement, the cost falls back to goods_initial when one
                    // warehouse is selected, or to the goods record when all warehouses are shown.
                    if (strInitailInventoryCost == null || strInitailInventoryCost.Length <= 0)
                    {
                        //get from initial            
                        if (blnFilterWarehouse)
                            strSql = "select initial_unit_cost from goods_initial where goods_id= " + strGoodsID +
                                       " and warehouse_id=" + strWarehouseID + " and owner_id=" + gVar.gstrOwnerID;
                        else strSql = "select initial_unit_cost from goods where goods_id= " + strGoodsID + " and owner_id=" + gVar.gstrOwnerID;
                        strInitailInventoryCost = MysqlClass.GetOneFieldValue(strSql, false);
                    }

                    // The cost is formatted with gFun.Thousands to UnitCostDP places. If no cost
                    // is found, it becomes "0".
                    if (strInitailInventoryCost != null && strInitailInventoryCost.Length > 0)
                        strInitailInventoryCost = gFun.Thousands(decimal.Parse(strInitailInventoryCost), gVar.SysPara.UnitCostDP);
                    else strInitailInventoryCost = "0";
                }

                mintSN++;
                InventoryIOClass oVoucher = new InventoryIOClass();

                oVoucher.SN = mintSN.ToString();
                // This row's date column carries a language text instead of a date, which labels
                // it as the opening row.
                oVoucher.VoucherDate = gFun.ReadTextFromLanguage("10616");

                oVoucher.VoucherTypeID = gConst.DOC_TYPE_INITIAL_DATA.ToString();
                oVoucher.VoucherTypeName = null;

                oVoucher.VoucherNo = null;

                oVoucher.SmallUnitID = mstrSmallUnitID;
                oVoucher.SmallUnitName = mstrSmallUnitName;

                oVoucher.WarehouseID = strWarehouseID;
                oVoucher.WarehouseName = cboWarehouse.Text;

                // Added and balance both hold the opening quantity. UpdateBalance starts its
                // running sum from this row's AddedQtySmallUnit.
                oVoucher.AddedQtySmallUnit = decInitailInventory.ToString();
                oVoucher.BalanceSmallUnit = decInitailInventory.ToString();

                if (NeedShowCost())
                {
                    oVoucher.UnitCostBalanceSU = gVar.PrimaryCurrency.CurrencySymbol + strInitailInventoryCost;

                    if (mblnEnabledDoubleUnits)
                    {
                        // The big-unit cost is the small-unit cost times the rate; for example,
                        // 2.50 at a rate of 12 gives 30.00.
                        oVoucher.UnitCostBalanceLU = gVar.PrimaryCurrency.CurrencySymbol + 
                           gFun.Thousands(decimal.Parse(strInitailInventoryCost)*mdecConvertionRate, gVar.SysPara.UnitCostDP);
                    }
                }

                // Double-unit fields need both the system setting and the goods flag. The quantity
                // text comes from GetQtyBigUnit without a unit suffix.
                if (gVar.SysPara.EnabledDoubleUnits && mblnEnabledDoubleUnits)
                {
                    oVoucher.BigUnitID = mstrBigUnitID;
                    oVoucher.BigUnitName = mstrBigUnitName;
                    oVoucher.AddedQtyBigUnit = GetQtyBigUnit(oVoucher.AddedQtySmallUnit,
                               oVoucher.SmallUnitName, oVoucher.BigUnitName, mdecConvertionRate, false);
                }

                // Appended right after RefreshData clears the list, so it is the first row
                // UpdateBalance sums.
                mcolIO.Add(oVoucher);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnHasData;

        }

        //sales return
        private bool AddSB(DataTable dtDoc, InventoryIOClass oVoucher, string strSBID)
        {
            // Finds the sales document header for strSBID in dtDoc, stamps the next SN, document
            // number and customer name on oVoucher, and appends it. It returns false when no
            // header matches or any error occurs, including a null dtDoc, and RefreshData then
            // stops building the ledger.
            int i, intSBID;
            string strVoucherNoWithColor;
            bool ret = false;
            try
            {
                // A non-numeric ID throws here and is caught, so the method returns false.
                intSBID = int.Parse(strSBID);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["sbid"].ToString()) == intSBID)
                    {
                        // mintSN advances only on a match, so unmatched lines do not use up
                        // numbers.
                        mintSN++;
                        oVoucher.SN = mintSN.ToString();

                        // The invoice number is shown only when the international flag is set and
                        // the document is not a return. Otherwise the voucher number is used.
                        if (gVar.gblnIsInstalledInternationalSW && int.Parse(dtDoc.Rows[i]["is_return"].ToString()) == 0)
                            strVoucherNoWithColor = dtDoc.Rows[i]["invoice_no"].ToString();
                        else strVoucherNoWithColor = dtDoc.Rows[i]["voucher_no"].ToString();

                        oVoucher.VoucherNo = strVoucherNoWithColor;

                        oVoucher.CustomerOrSupplier = dtDoc.Rows[i]["customer_name"].ToString();

                        mcolIO.Add(oVoucher);

                        // Only the first matching header is used, and the break ends the search
                        // there.
                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return ret;
        }

        /// <summary>
        /// Same search for purchase headers, keyed by piid. The counterparty is cs_name from a left
        /// join, so a missing supplier gives an empty name.
        /// </summary>
        private bool AddPI(DataTable dtDoc, InventoryIOClass oVoucher, string strID)
        {
            int i, intID;
            bool ret = false;
            try
            {
                intID = int.Parse(strID);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["piid"].ToString()) == intID)
                    {
                        mintSN++;
                        oVoucher.SN = mintSN.ToString();

                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();

                        oVoucher.CustomerOrSupplier = dtDoc.Rows[i]["cs_name"].ToString();

                        mcolIO.Add(oVoucher);

                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return ret;
        }

        /// <summary>
        /// Exports the rows currently in mcolIO along with the header values shown on screen. The
        /// finally block restores the button and cursor whether the export succeeds, fails or
        /// throws.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string strDateFrom = null;
            string strDateTo = "";
            string strWarehouseName = null;
            try
            {
                // Nothing is exported from an empty list. This return happens before the button is
                // disabled.
                if (mcolIO.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                //warehouse
                if (cboWarehouse.SelectedValue != null) strWarehouseName = cboWarehouse.Text;

                //DateFrom
                if (dateFrom.SelectedDate.HasValue)
                    strDateFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);

                //DateTo
                if (chkSpecifyInventoryDate.IsChecked == true)
                {
                    // The end date is passed only in end-date mode and otherwise stays "". A
                    // missing warehouse selection leaves strWarehouseName null.
                    if (dateTo.SelectedDate.HasValue)
                        strDateTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                string strConvertionRateNote;
                // The rate note gets a language label in front, but only for double-unit goods.
                if (mblnEnabledDoubleUnits) 
                    strConvertionRateNote = gFun.ReadTextFromLanguage("11502") + mstrConvertionRateNote;
                else strConvertionRateNote = "";

                // The flags tell the exporter which optional columns to include. The bar is hidden
                // only when the export reports success.
                if (ExcelHelper.ExportInventoryReportDetail(this, mcolIO, txtGoodsCode.Text,
                      txtGoodsName.Text, txtModel.Text, txtSpec.Text, strConvertionRateNote,
                     strWarehouseName, strDateFrom, strDateTo, txtTotalQty.Text,
                     mblnEnabledDoubleUnits, NeedShowCost(), mblnEnabledBatchNo))
                {
                    progressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            { 
                btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Passing true closes the shared connection before querying. The calls from ReceiveData,
        /// uc_Loaded and recosting pass false.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshData(true);
        }

        /// <summary>
        /// Loaded can fire each time the control re-enters a visual tree. The global flag limits
        /// reloading to when other code requests it, and RefreshData clears the flag after a full
        /// load.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if (gVar.NeedRefresh_InventoryDetail) RefreshData(false);

        }

        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Matches transfer headers by row_id. Transfers have no counterparty, so that column is
        /// set to null. A false return, when no header matches, stops RefreshData.
        /// </summary>
        private bool AddGoodsTransfer(DataTable dtDoc, InventoryIOClass oVoucher, string strID)
        {
            int i, intID;
            bool ret = false;
            try
            {
                intID = int.Parse(strID);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["row_id"].ToString()) == intID)
                    {
                        mintSN++;
                        oVoucher.SN = mintSN.ToString();

                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();

                        oVoucher.CustomerOrSupplier = null;

                        mcolIO.Add(oVoucher);

                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return ret;
        }

        /// <summary>
        /// Same pattern for stock-count headers keyed by row_id, also with no counterparty.
        /// </summary>
        private bool AddStockCount(DataTable dtDoc, InventoryIOClass oVoucher, string strID)
        {
            int i, intID;
            bool ret = false;
            try
            {
                intID = int.Parse(strID);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["row_id"].ToString()) == intID)
                    {
                        mintSN++;
                        oVoucher.SN = mintSN.ToString();

                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();

                        oVoucher.CustomerOrSupplier = null;

                        mcolIO.Add(oVoucher);

                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return ret;
        }

        /// <summary>
        /// Serves both the other-inbound and other-outbound tables, which share the row_id,
        /// voucher_no and handled_by_name columns. The handling employee's name fills the
        /// counterparty column and is empty when the employee join finds nothing.
        /// </summary>
        private bool AddOtherInboundOutbound(DataTable dtDoc, InventoryIOClass oVoucher, string strID)
        {
            int i, intID;
            bool ret = false;
            try
            {
                intID = int.Parse(strID);
                for (i = 0; i < dtDoc.Rows.Count; i++)
                {
                    if (int.Parse(dtDoc.Rows[i]["row_id"].ToString()) == intID)
                    {
                        mintSN++;
                        oVoucher.SN = mintSN.ToString();

                        oVoucher.VoucherNo = dtDoc.Rows[i]["voucher_no"].ToString();

                        oVoucher.CustomerOrSupplier = dtDoc.Rows[i]["handled_by_name"].ToString();

                        mcolIO.Add(oVoucher);

                        ret = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return ret;
        }

         

        /// <summary>
        /// Shows dateTo only in end-date mode. Collapsed removes it from the layout.
        /// </summary>
        private void SetVisibleInventoryDate(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                    dateTo.Visibility = Visibility.Visible;
                else dateTo.Visibility = Visibility.Collapsed;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Both check handlers also fire when InitCtrls or ReceiveData change IsChecked in code,
        /// which keeps the picker in step with the box.
        /// </summary>
        private void chkSpecifyInventoryDate_Checked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(true);
        }

        private void chkSpecifyInventoryDate_Unchecked(object sender, RoutedEventArgs e)
        {
            SetVisibleInventoryDate(false);
        }

        /// <summary>
        /// After confirmation, zeroes the stored average cost of every stock_io line of this goods
        /// for the owner and sets its update flags. It then recalculates through
        /// CostClass.CaculateAllCost and reloads the ledger. The finally block restores the cursor
        /// and button.
        /// </summary>
        private void btnRecost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any answer other than Yes cancels before anything is changed.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11496") + "\n" + gFun.ReadTextFromLanguage("30213") + txtGoodsCode.Text,
                    gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                ((Button)sender).IsEnabled = false;

                ShowProgressBar(0);
                SetProgressBarVisible(true);

                //reset the average cost so that it is recalculated
                string strSql = "update stock_io " +
                    "  set avg_unit_cost_su=0,need_update_purchase_avg_cost=1,stock_io.need_update_cost_after_now=1," +
                    "stock_io.is_new=1" +
                    "  where owner_id=" + gVar.gstrOwnerID + " and goods_id=" + mstrGoodsID;

                // If the update affects no rows, the method returns without recalculating or
                // refreshing.
                if (MysqlClass.ExecuteSQL(strSql, null, false) <= 0) return;

                //cal all cost(avg_unit_cost , init_cost)
                string strGoodsIDs = "(" + mstrGoodsID + ")";
                if (CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_DETAIL_REPORT, this, true, strGoodsIDs, null) == false)
                    return;

                // Reloads after recalculation so the grid shows the newly stored average costs.
                RefreshData(false);

                //progress bar
                ShowProgressBar(100);

                MessageBox.Show(gFun.ReadTextFromLanguage("11497"));

                SetProgressBarVisible(false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                ((Button)sender).IsEnabled = true;
            }
        }

        /// <summary>
        /// Enter raises the search button's Click event, so it follows the same path as a click,
        /// which is RefreshData(true).
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Turns a small-unit quantity into big-unit text by truncating division. With a rate of
        /// 12, 30 gives 2 remainder 6, i.e. "2 Box + 6 Pc", and 24 gives "2", or "2 Box" when
        /// blnReturnWithUnit is true. A non-zero remainder always names both units.
        /// </summary>
        private string GetQtyBigUnit(string strQtySmallUnit, string strSmallUnit, string strBigUnit,
                decimal decConvertionRate, bool blnReturnWithUnit)
        {
            string strQty = null;

            try
            {
                int intValue;
                decimal decReminder;
                // The cast truncates toward zero, and C#'s % keeps the dividend's sign, so -30
                // gives "-2 Box + -6 Pc". A rate of 0 throws DivideByZeroException, which is
                // caught, and null is returned.
                intValue = (int)(decimal.Parse(strQtySmallUnit) / decConvertionRate);
                // decimal.Parse(string) uses NumberStyles.Number, which accepts the current
                // culture's group separators. This lets balance text formatted by UpdateBalance be
                // passed in.
                decReminder = (decimal.Parse(strQtySmallUnit) % decConvertionRate);

                if (decReminder != 0)
                {
                    // Only the remainder goes through MyRound with QtyDP; the whole big-unit count
                    // is an int.
                    strQty = intValue.ToString() + " " + strBigUnit + " + " +
                        gFun.MyRound(decReminder, gVar.SysPara.QtyDP).ToString() + " " + strSmallUnit;
                }
                else
                {
                    strQty = intValue.ToString();
                    if (blnReturnWithUnit) strQty += " " + strBigUnit;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            // Returns null if any step above threw.
            return strQty;
        }

        /// <summary>
        /// Collects the voucher IDs of all loaded stock_io lines into one comma list per document
        /// type, then runs one query per non-empty list, so each header table is read once rather
        /// than once per line. Tables for types with no lines stay null. Each query is limited to
        /// the current owner.
        /// </summary>
        private void GetAllDocsTable(DataTable dtStockIO,
            ref DataTable dtSB, ref DataTable dtPI, ref DataTable dtTransfer, ref DataTable dtCount, ref DataTable dtOtherInbound,
            ref DataTable dtOtherOutbound)
        {
            int i;
            int voucher_type_id;
            string voucher_id;
            string strSql;

            string strSB_IDs = "";
            string strPI_IDs = "";
            string strTransfer_IDs = "";
            string strCount_IDs = "";
            string strOtherInbound_IDs = "";
            string strOtherOutbound_IDs = "";
            try
            {
                for (i = 0; i < dtStockIO.Rows.Count; i++)
                {
                    voucher_type_id = int.Parse(dtStockIO.Rows[i]["voucher_type_id"].ToString());
                    voucher_id = dtStockIO.Rows[i]["voucher_id"].ToString();

                    // Sales share the sb table and purchases share pi, so each pair of cases feeds
                    // one list. Types not listed are skipped here, and RefreshData's switch skips
                    // the same types. For example, an SB line with ID 5 and an SR line with ID 9
                    // give "5,9".
                    switch (voucher_type_id)
                    {
                        case gConst.DOC_TYPE_SB:
                        case gConst.DOC_TYPE_SR:
                            // The comma goes only before the second and later IDs. Several lines
                            // of one document repeat its ID, which IN tolerates.
                            if (strSB_IDs.Length > 0) strSB_IDs += ",";
                            strSB_IDs += voucher_id;
                            break;


                        case gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        case gConst.DOC_TYPE_PR:
                            if (strPI_IDs.Length > 0) strPI_IDs += ",";
                            strPI_IDs += voucher_id;
                            break;

                        case gConst.DOC_TYPE_INVENTORY_TRANSFER:
                            if (strTransfer_IDs.Length > 0) strTransfer_IDs += ",";
                            strTransfer_IDs += voucher_id;
                            break;

                        case gConst.DOC_TYPE_INVENTORY_ADJUSTMENT:
                            if (strCount_IDs.Length > 0) strCount_IDs += ",";
                            strCount_IDs += voucher_id;
                            break;

                        case gConst.DOC_TYPE_IGR:
                            if (strOtherInbound_IDs.Length > 0) strOtherInbound_IDs += ",";
                            strOtherInbound_IDs += voucher_id;
                            break;

                        case gConst.DOC_TYPE_IGI:
                            if (strOtherOutbound_IDs.Length > 0) strOtherOutbound_IDs += ",";
                            strOtherOutbound_IDs += voucher_id;
                            break;
                    }
                }

                // load sb/pi/transfer/count/other inbound/other outbound
                if (strSB_IDs.Length > 0)
                {
                    // Reserved retail and wholesale customers are shown under language texts
                    // instead of their stored names; other customers use cs_name. The inner join
                    // drops documents whose customer row is missing, and AddSB then finds no
                    // header for them.
                    strSql = "select distinct sb.sbid,sb.is_return,sb.invoice_no,sb.voucher_no, " +
                            "(case when customer_supplier.is_reserved=" + gConst.RESERVED_CUSTOMER_RETAIL.ToString() +
                             " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) +
                             " when customer_supplier.is_reserved=" + gConst.RESERVED_CUSTOMER_WHOLESALE.ToString() +
                             " then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) +
                             " else customer_supplier.cs_name end)" +
                             " as customer_name " +
                             " from sb inner join customer_supplier on sb.customer_id=customer_supplier.row_id " +
                             " where sb.sbid in (" + strSB_IDs + ") and sb.owner_id=" + gVar.gstrOwnerID;

                    dtSB = MysqlClass.GetDataTable(strSql);
                }

                if (strPI_IDs.Length > 0)
                {
                    // A left join here, so purchase documents without a supplier row are still
                    // returned.
                    strSql = "select distinct pi.piid,pi.voucher_no,pi.is_return,customer_supplier.cs_name " +
                             " from pi left join customer_supplier on pi.supplier_id=customer_supplier.row_id " +
                             " where pi.piid in (" + strPI_IDs + ") and pi.owner_id=" + gVar.gstrOwnerID;

                    dtPI = MysqlClass.GetDataTable(strSql);
                }

                if (strTransfer_IDs.Length > 0)
                {
                    strSql = "select distinct row_id,voucher_no " +
                             "  from goods_transfer where row_id in (" + strTransfer_IDs + ") and owner_id=" + gVar.gstrOwnerID;
                    dtTransfer = MysqlClass.GetDataTable(strSql);
                }

                if (strCount_IDs.Length > 0)
                {
                    strSql = "select distinct row_id,voucher_no " +
                             "  from stock_count where row_id in (" + strCount_IDs + ") and owner_id=" + gVar.gstrOwnerID;
                    dtCount = MysqlClass.GetDataTable(strSql);
                }

                if (strOtherInbound_IDs.Length > 0)
                {
                    // The employee left join keeps documents whose handler has no employee row.
                    strSql = "select distinct internal_stockin.row_id,internal_stockin.voucher_no,employee.fullname as handled_by_name " +
                             "  from internal_stockin " +
                             "  left join employee on employee.row_id=internal_stockin.handled_by " +
                             "  where internal_stockin.row_id in (" + strOtherInbound_IDs + ") and internal_stockin.owner_id=" + gVar.gstrOwnerID;
                    dtOtherInbound = MysqlClass.GetDataTable(strSql);
                }

                if (strOtherOutbound_IDs.Length > 0)
                {
                    strSql = "select distinct internal_stockout.row_id,internal_stockout.voucher_no,employee.fullname as handled_by_name " +
                           "  from internal_stockout " +
                           "  left join employee on employee.row_id=internal_stockout.handled_by " +
                           "  where internal_stockout.row_id in (" + strOtherOutbound_IDs + ") and internal_stockout.owner_id=" + gVar.gstrOwnerID;
                    dtOtherOutbound = MysqlClass.GetDataTable(strSql);
                }
           }
            catch (Exception err)
            {
                // On an error, the tables not yet loaded stay null, and the matching Add helper
                // later returns false.
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Rebuilds the ledger from the current filters. It validates dates, may recalculate cost,
        /// clears mcolIO, adds the opening row, loads stock_io lines and their headers, builds one
        /// row per line by document type, computes balances and saves the filters. A return before
        /// the clear leaves the grid as it was. A failed Add helper stops the loop, which skips the
        /// balance update and the saving of settings.
        /// </summary>
        private void RefreshData(Boolean blnCloseCnn)
        {
            int i;
            string strSQL, strUnitCost = null, strBigUnitCost = null, strPurchaseUnitCost;

            string strQtyStr;

            string strVoucherID;

            string strQty = null;
            string strVoucherName;

            MySqlDataReader dr = null;
            try
            {
                
                DataTable dtStockIO = null;
                decimal decQty;
                decimal decDistributorCost = 0, decBigDistributorCost = 0, decTaxedPrice;
                decimal decFreightShippingSB;
                decimal decExRateShippingSB, decExchangeRateSB;

                string strFromDate, strToDate, strWarehouseID;

                int intIsSmallUnit = 1;

                DataTable dtSB = null, dtPI = null, dtTransfer = null, dtCount = null, dtOtherInbound = null, dtOtherOutbound = null;
                string voucher_type_id;
                int intVoucherTypeID;

                // Numbering restarts so the opening row is 1.
                mintSN = 0;

                //date
                if (!dateFrom.SelectedDate.HasValue)
                {
                    // A missing start date stops the refresh before anything is cleared.
                    MessageBox.Show(gFun.ReadTextFromLanguage("30016"));
                    return;
                }
               
                strFromDate = gFun.FormatDateTime((DateTime)dateFrom.SelectedDate, false, false);

                // Outside end-date mode, strToDate stays null and no upper bound is applied.
                if (chkSpecifyInventoryDate.IsChecked == true)
                {
                    if (!dateTo.SelectedDate.HasValue)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30017"));
                        return;
                    }
                    strToDate = gFun.FormatDateTime((DateTime)dateTo.SelectedDate, true, false);
                }
                else strToDate = null;


                //warehouse
                strWarehouseID = cboWarehouse.SelectedValue.ToString();

                //release connection
                if (blnCloseCnn) MysqlClass.CloseCnn(false);

                //recalculate the cost of this goods
                if (NeedShowCost())
                {
                    // Runs before the rows are cleared, so a false result returns with the
                    // previous rows still shown.
                    string strGoodID = "(" + mstrGoodsID + ")";
                    if (CostClass.CaculateAllCost(gConst.MSG_ID_INVENTORY_DETAIL_REPORT, this, true, strGoodID, null) == false) return;
                }

                mcolIO.Clear();

                // Column visibility is reapplied on each refresh, so a changed cost checkbox takes
                // effect.
                SetVisibleForUnitCost();

                //before balance, initial
                LoadInitialData(mstrGoodsID, strWarehouseID, strFromDate);

                //load io
                strSQL = "select stock_io.* ,goods.enabled_double_units " +
                 " ,warehouse.warehouse_name " +
                 " ,DATE_FORMAT(stock_io.voucher_date,'%Y-%m-%d %H:%i:%s') as voucher_date_new";
                // Batch columns are selected only for batch-tracked goods, matching the batch_no
                // reads below, which test the same flag. The expiration column also needs the
                // system setting.
                if (mblnEnabledBatchNo)
                {
                    strSQL += ",goods_batch_no.batch_no";
                    if (gVar.SysPara.EnabledExpirationDate) strSQL += ",goods_batch_no.displayed_expiration_date";
                }
                    
                strSQL +=" from " +
                   "  stock_io " +
                   "  left join goods on goods.goods_id=stock_io.goods_id " +
                   "  left join warehouse on stock_io.warehouse_id=warehouse.warehouse_id ";
                if (mblnEnabledBatchNo)
                    strSQL += " left join goods_batch_no on stock_io.batch_id = goods_batch_no.batch_id";
               
                strSQL += " where stock_io.owner_id=" + gVar.gstrOwnerID +
                   " and stock_io.is_valid=1 " +
                   " and stock_io.goods_id=" + mstrGoodsID;
                      // The start bound is inclusive, the counterpart of LoadInitialData's
                      // strictly-earlier sums.
                      if (dateFrom.SelectedDate != null) strSQL += " and voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime((DateTime)dateFrom.SelectedDate, false, false));
                      if (strToDate != null) strSQL += " and voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime((DateTime)dateTo.SelectedDate, true, false));
                      // Warehouse "0" skips the warehouse filter.
                      if (int.Parse(strWarehouseID) != 0) strSQL += " and stock_io.warehouse_id=" + strWarehouseID;
                      // Batch filtering applies only to batch goods with non-empty text, using the
                      // LIKE pattern that gFun.SqlLike builds.
                      if (mblnEnabledBatchNo && txtBatchNo.Text.Trim().Length > 0)
                          strSQL += " and goods_batch_no.batch_no like " + gFun.SqlLike(txtBatchNo.Text.Trim());

                       // Ordering by date and then row_id matches the latest-cost lookup in
                       // LoadInitialData. UpdateBalance sums the rows in this same order.
                       strSQL +=" order by voucher_date asc,row_id asc " ;

                dtStockIO = MysqlClass.GetDataTable(strSQL);
                

                //load all docs
                if (dtStockIO.Rows.Count > 0)
                { 
                    GetAllDocsTable(dtStockIO,
                         ref dtSB, ref dtPI, ref dtTransfer, ref dtCount, ref dtOtherInbound,
                          ref dtOtherOutbound);
                }

                for (i = 0; i < dtStockIO.Rows.Count; i++)
                {
                    InventoryIOClass oVoucher = new InventoryIOClass();

                    strVoucherID = dtStockIO.Rows[i]["voucher_id"].ToString();

                    // voucher_date_new is year-month-day hours:minutes:seconds text from SQL,
                    // which is then converted to the system display format.
                    oVoucher.VoucherDate = gFun.FoarmatDateTimeWithSysFormat(dtStockIO.Rows[i]["voucher_date_new"].ToString());
               
                    oVoucher.WarehouseID = dtStockIO.Rows[i]["warehouse_id"].ToString();
                    oVoucher.WarehouseName = dtStockIO.Rows[i]["warehouse_name"].ToString();

                    // The displayed quantity is the absolute value, and its direction comes from
                    // placing it in the In or Out column. The signed value goes into
                    // AddedQtySmallUnit for the running balance.
                    strQtyStr = gFun.Thousands(Math.Abs(decimal.Parse(dtStockIO.Rows[i]["qty_small_unit"].ToString())), gVar.SysPara.QtyDP);

                    // Type of documents
                    voucher_type_id = dtStockIO.Rows[i]["voucher_type_id"].ToString();
                    intVoucherTypeID = int.Parse(voucher_type_id);
                    oVoucher.VoucherTypeID = voucher_type_id;

                    //batch no
                    if (mblnEnabledBatchNo)
                    {
                        oVoucher.BatchNo = dtStockIO.Rows[i]["batch_no"].ToString();
                        if (gVar.SysPara.EnabledExpirationDate)
                            oVoucher.ExpirationDate = dtStockIO.Rows[i]["displayed_expiration_date"].ToString();
                    }

                    oVoucher.SmallUnitID = mstrSmallUnitID;
                    oVoucher.SmallUnitName = mstrSmallUnitName;

                    // Signed quantity, e.g. -5 for an outbound line of 5, which UpdateBalance adds
                    // up.
                    decQty = gFun.MyRound(decimal.Parse(dtStockIO.Rows[i]["qty_small_unit"].ToString()), gVar.SysPara.QtyDP);
                    oVoucher.AddedQtySmallUnit = decQty.ToString();

                    //unit used in the voucher line
                    intIsSmallUnit = int.Parse(dtStockIO.Rows[i]["is_small_unit"].ToString());
                    // Only lines recorded in the big unit of a double-unit goods count as big-unit
                    // lines; everything else is treated as small-unit. The result is read only
                    // when converting purchase costs.
                    if (mblnEnabledDoubleUnits && intIsSmallUnit == 0)
                    {
                        intIsSmallUnit = 0;
                    }
                    else
                    {
                        intIsSmallUnit = 1;
                    }

                    //unit cost
                    if (NeedShowCost())
                    {
                        // The line's stored average small-unit cost. Every type except purchases
                        // and purchase returns reuses it as the in or out cost; those two compute
                        // their own.
                        strUnitCost = gVar.PrimaryCurrency.CurrencySymbol +
                            gFun.Thousands(decimal.Parse(dtStockIO.Rows[i]["avg_unit_cost_su"].ToString()), gVar.SysPara.UnitCostDP);
                        oVoucher.UnitCostBalanceSU = strUnitCost;

                        if (mblnEnabledDoubleUnits)
                        {
                            // The big-unit cost is the average cost times the rate, e.g. 2.50 × 12
                            // = 30.00.
                            strBigUnitCost = gVar.PrimaryCurrency.CurrencySymbol +
                                gFun.Thousands(decimal.Parse(dtStockIO.Rows[i]["avg_unit_cost_su"].ToString()) * mdecConvertionRate, gVar.SysPara.UnitCostDP);
                            oVoucher.UnitCostBalanceLU = strBigUnitCost;
                        }
                    }

                    //double unit
                    if (gVar.SysPara.EnabledDoubleUnits)
                    {
                        if (mblnEnabledDoubleUnits)
                        {
                            oVoucher.BigUnitID = mstrBigUnitID;
                            oVoucher.BigUnitName = mstrBigUnitName;
                            oVoucher.AddedQtyBigUnit = GetQtyBigUnit(oVoucher.AddedQtySmallUnit, oVoucher.SmallUnitName, oVoucher.BigUnitName,
                                mdecConvertionRate, false);

                            // Outbound lines produce negative big-unit text, and Replace removes
                            // every minus sign, so "-2 Box + -6 Pc" becomes "2 Box + 6 Pc".
                            if (decimal.Parse(oVoucher.AddedQtySmallUnit) >= 0)
                                strQty = oVoucher.AddedQtyBigUnit;
                            else strQty = oVoucher.AddedQtyBigUnit.Replace("-", "");
                        }
                    }
                    else strQty = null;

                    switch (intVoucherTypeID) 
                    {
                        case gConst.DOC_TYPE_SB:
                        case gConst.DOC_TYPE_SR:
                                // The SB type puts zero and negative quantities in Out and
                                // positive ones in In, so -5 shows 5 as out and +3 shows 3 as in.
                                if (intVoucherTypeID == gConst.DOC_TYPE_SB)
                                {
                                    if (gVar.gblnIsInstalledInternationalSW)
                                        strVoucherName = gFun.ReadTextFromLanguage("10820");
                                    else strVoucherName = gFun.ReadTextFromLanguage("20414");

                                    if (decQty <= 0)
                                    { 
                                        oVoucher.OutQtySmallUnit = strQtyStr;
                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.OutQtyBigUnit = strQty;
                                    }
                                    else
                                    {
                                        oVoucher.InQtySmallUnit = strQtyStr;
                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.InQtyBigUnit = strQty;
                                    }

                                    if (NeedShowCost())
                                    {
                                        if (decQty <= 0)
                                        {
                                            oVoucher.UnitCostStockOutSU = strUnitCost;

                                            if (mblnEnabledDoubleUnits)
                                                oVoucher.UnitCostStockOutLU = strBigUnitCost;
                                        }
                                        else
                                        {
                                            oVoucher.UnitCostStockInSU = strUnitCost;
                                            if (mblnEnabledDoubleUnits)
                                                oVoucher.UnitCostStockInLU = strBigUnitCost;
                                        }
                                    }
                                }
                                else
                                {
                                    // The SR type always goes to the In column, with the average
                                    // cost as its in cost.
                                    strVoucherName = gFun.ReadTextFromLanguage("20416");

                                    oVoucher.InQtySmallUnit = strQtyStr;
                                    if (mblnEnabledDoubleUnits)
                                        oVoucher.InQtyBigUnit = strQty;
              
                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockInSU = strUnitCost;

                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockInLU = strBigUnitCost;
                                    }
                                }

                                oVoucher.VoucherTypeName = strVoucherName;

                                // A missing header stops the whole refresh. Rows built so far stay
                                // in the list, but the balances and saved filters are not updated.
                                if (!AddSB(dtSB, oVoucher, strVoucherID)) return;
                            break;

                        case gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        case gConst.DOC_TYPE_PR:
                                //cost
                                strPurchaseUnitCost = null;
                                if (NeedShowCost())
                                {
                                    decTaxedPrice = decimal.Parse(dtStockIO.Rows[i]["taxed_price"].ToString());//purchase price

                                    decExchangeRateSB = gFun.MyRound(decimal.Parse(dtStockIO.Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                                    
                                    //shipping
                                    decFreightShippingSB = decimal.Parse(dtStockIO.Rows[i]["unit_price_freight"].ToString());
                                    decExRateShippingSB = gFun.MyRound(decimal.Parse(dtStockIO.Rows[i]["ex_rate_shipping"].ToString()), gVar.SysPara.ExchangeRateDP);

                                    // For example, with multi-currency and shipping, a taxed price
                                    // of 10 at rate 7 plus freight of 1 at shipping rate 7 gives
                                    // 77. Without multi-currency, the same line gives 10 + 1 = 11,
                                    // and without shipping the freight is left out.
                                    if (gVar.SysPara.EnableMCurrencyPurchase)
                                    {
                                        if (gVar.SysPara.EnabledShippingInPurchasing)
                                            strPurchaseUnitCost = gFun.Thousands(decTaxedPrice * decExchangeRateSB + decFreightShippingSB * decExRateShippingSB, gVar.SysPara.UnitCostDP);
                                        else strPurchaseUnitCost = gFun.Thousands(decTaxedPrice * decExchangeRateSB, gVar.SysPara.UnitCostDP);

                                    }
                                    else
                                    {
                                        if (gVar.SysPara.EnabledShippingInPurchasing)
                                            strPurchaseUnitCost = gFun.Thousands(decTaxedPrice + decFreightShippingSB, gVar.SysPara.UnitCostDP);
                                        else strPurchaseUnitCost = gFun.Thousands(decTaxedPrice, gVar.SysPara.UnitCostDP);
                                    }

                                    // For a line entered in the big unit, the price is per big
                                    // unit, so the small-unit cost divides it by the rate: 120 at
                                    // a rate of 12 gives 10 before MyRound with PriceDP.
                                    if (intIsSmallUnit == 0)
                                    {
                                        // strPurchaseUnitCost is the thousands-formatted string, so it is
                                        // parsed back here; the result depends on that formatting
                                        // staying parseable under the current culture.
                                        decBigDistributorCost = decimal.Parse(strPurchaseUnitCost);
                                        decDistributorCost = gFun.MyRound(decBigDistributorCost / mdecConvertionRate, gVar.SysPara.PriceDP);
                                    }
                                    else
                                    {
                                        decDistributorCost = decimal.Parse(strPurchaseUnitCost);
                                        decBigDistributorCost = decDistributorCost;
                                    }
                                }

                                // The type is compared as text here, whereas the case labels
                                // compare the integer.
                                if (voucher_type_id == gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString())
                                {
                                    //purchase
                                    strVoucherName = gFun.ReadTextFromLanguage("20506");

                                    oVoucher.InQtySmallUnit = strQtyStr;
                                    if (mblnEnabledDoubleUnits)
                                        oVoucher.InQtyBigUnit = strQty;

                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockInSU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decDistributorCost, gVar.SysPara.UnitCostDP);
                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockInLU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decBigDistributorCost, gVar.SysPara.UnitCostDP);
                                    }
                                }
                                else
                                {
                                    //purchase return
                                    oVoucher.OutQtySmallUnit = strQtyStr;
                                    // Purchase returns always go to Out. The big-unit text is
                                    // assigned even when double units are off, in which case
                                    // strQty is still null.
                                    oVoucher.OutQtyBigUnit = strQty;
                                    strVoucherName = gFun.ReadTextFromLanguage("20508");
                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockOutSU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decDistributorCost, gVar.SysPara.UnitCostDP);
                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockOutLU = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(decBigDistributorCost, gVar.SysPara.UnitCostDP);
                                    }
                                }
                                oVoucher.VoucherTypeName = strVoucherName;
                                if (!AddPI(dtPI, oVoucher, strVoucherID)) return;
                            break;

                        case gConst.DOC_TYPE_INVENTORY_TRANSFER:
                                strVoucherName = gFun.ReadTextFromLanguage("20607");
                                oVoucher.VoucherTypeName = strVoucherName;

                                // Transfers and adjustments take their direction from the line's
                                // qty column, not from qty_small_unit. Zero counts as inbound.
                                if (decimal.Parse(dtStockIO.Rows[i]["qty"].ToString()) < 0)
                                {

                                    oVoucher.OutQtySmallUnit = strQtyStr;
                                    oVoucher.OutQtyBigUnit = strQty;
                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockOutSU = strUnitCost;

                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockOutLU = strBigUnitCost;
                                    }
                                }
                                else
                                {
                                    oVoucher.InQtySmallUnit = strQtyStr;
                                    oVoucher.InQtyBigUnit = strQty;

                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockInSU = strUnitCost;

                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockInLU = strBigUnitCost;
                                    }

                                }
                                if (!AddGoodsTransfer(dtTransfer, oVoucher, strVoucherID)) return;
                            break;

                        case gConst.DOC_TYPE_INVENTORY_ADJUSTMENT:
                                strVoucherName = gFun.ReadTextFromLanguage("20605");
                                oVoucher.VoucherTypeName = strVoucherName;

                                if (decimal.Parse(dtStockIO.Rows[i]["qty"].ToString()) < 0)
                                {

                                    oVoucher.OutQtySmallUnit = strQtyStr;
                                    oVoucher.OutQtyBigUnit = strQty;
                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockOutSU = strUnitCost;

                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockOutLU = strBigUnitCost;
                                    }
                                    
                                }
                                else
                                {
                                    oVoucher.InQtySmallUnit = strQtyStr;
                                    oVoucher.InQtyBigUnit = strQty;
                                    if (NeedShowCost())
                                    {
                                        oVoucher.UnitCostStockInSU = strUnitCost;

                                        if (mblnEnabledDoubleUnits)
                                            oVoucher.UnitCostStockInLU = strBigUnitCost;
                                    }
                                }

                                if (!AddStockCount(dtCount, oVoucher, strVoucherID)) return;
                            break;

                        // The IGR type always counts as inbound, whatever the sign of the
                        // quantity.
                        case gConst.DOC_TYPE_IGR:
                                oVoucher.InQtySmallUnit = strQtyStr;
                                oVoucher.InQtyBigUnit = strQty;

                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockInSU = strUnitCost;
                                    if (mblnEnabledDoubleUnits)
                                        oVoucher.UnitCostStockInLU = strBigUnitCost;
                                }

                                strVoucherName = gFun.ReadTextFromLanguage("20601");
                                oVoucher.VoucherTypeName = strVoucherName;
                                if (!AddOtherInboundOutbound(dtOtherInbound, oVoucher, strVoucherID)) return;
                            break;

                        // The IGI type always counts as outbound, whatever the sign of the
                        // quantity.
                        case gConst.DOC_TYPE_IGI:
                                oVoucher.OutQtySmallUnit = strQtyStr;
                                oVoucher.OutQtyBigUnit = strQty;

                                if (NeedShowCost())
                                {
                                    oVoucher.UnitCostStockOutSU = strUnitCost;

                                    if (mblnEnabledDoubleUnits)
                                        oVoucher.UnitCostStockOutLU = strBigUnitCost;
                                }

                                strVoucherName = gFun.ReadTextFromLanguage("20603");
                                oVoucher.VoucherTypeName = strVoucherName;
                                if (!AddOtherInboundOutbound(dtOtherOutbound, oVoucher, strVoucherID)) return;
                            break;
                    }
                }

                //refreshflag
                gVar.NeedRefresh_InventoryDetail = false;

                //update balance
                UpdateBalance();

                // mcolIO is an ObservableCollection, so the rows added above have already reached
                // the grid through change notifications.
                grd.ItemsSource = mcolIO;

                //DateFrom
                gVar.giniLocal.WriteString(
                           "DEFAULT_DATE", "DATE_FROM_INVENTORY_DETAIL", dateFrom.SelectedDate.Value.ToShortDateString());

                //DateTo
                string strToDateStr = "";
                int intToDate;
                // InitCtrls restores the values saved here. ToShortDateString uses the current
                // culture, and InitCtrls reads the text back with gFun.IsDate and gFun.StrToDate.
                if (chkSpecifyInventoryDate.IsChecked == true)
                {
                    intToDate = 1;
                    strToDateStr = dateTo.SelectedDate.Value.ToShortDateString();
                }
                else
                {
                    intToDate = 0;
                    strToDateStr = "";
                }

                // The show-cost choice is saved per user, and only for users allowed to view cost.
                if (gVar.gUser.CanViewCost())
                {
                    int intShowCost = 0;
                    if (chkShowCost.IsChecked == true) intShowCost = 1;
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_DETAIL_REPORT, "SHOW_COST", intShowCost.ToString());
                }
                
                gVar.giniLocal.WriteInt(
                          "DEFAULT_DATE", "SPECIFY_TO_DATE_INVENTORY_DETAIL", intToDate);

                gVar.giniLocal.WriteString(
                        "DEFAULT_DATE", "DATE_TO_INVENTORY_DETAIL", strToDateStr);
              
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr = null;
                }
            }
        }

        /// <summary>
        /// Computes the running balance over mcolIO in list order by adding each row's signed
        /// quantity to the total; an opening 80 followed by +20 and -30 gives 80, 100 and 70. The
        /// final total fills txtTotalQty. For double-unit goods, the last row's big-unit balance
        /// fills txtInventoryLU.
        /// </summary>
        private void UpdateBalance()
        {
            int i;
            decimal BalanceQty;

            BalanceQty = 0;
            try
            {
                for (i = 0; i < mcolIO.Count; i++)
                {
                    // Each added quantity goes through MyRound with QtyDP before it is summed.
                    BalanceQty += gFun.MyRound(decimal.Parse(mcolIO[i].AddedQtySmallUnit), gVar.SysPara.QtyDP);
                    mcolIO[i].BalanceSmallUnit = gFun.Thousands(BalanceQty, gVar.SysPara.QtyDP);
                    if (gVar.SysPara.EnabledDoubleUnits && mblnEnabledDoubleUnits)
                    { 
                        // With a rate of 12, a balance of 70 becomes "5 Box + 10 Pc" and 72
                        // becomes "6".
                        mcolIO[i].BalanceBigUnit = GetQtyBigUnit(mcolIO[i].BalanceSmallUnit,
                             mcolIO[i].SmallUnitName, mcolIO[i].BigUnitName, mdecConvertionRate, false);
                    }
                   
                }

                string strBalance = gFun.Thousands(BalanceQty, gVar.SysPara.QtyDP);
                txtTotalQty.Text = strBalance;
                txtSmallUnitName.Text = mstrSmallUnitName;
                if (mblnEnabledDoubleUnits)
                {
                    // A plain number such as "6" gets the big-unit name appended, giving "(6
                    // Box)". Mixed text already names both units, giving "(5 Box + 10 Pc)". This
                    // reads the last row, so it relies on at least the opening row being present.
                    strBalance = "(";

                    strBalance += mcolIO[mcolIO.Count - 1].BalanceBigUnit;

                    if (gFun.IsDecimal(mcolIO[mcolIO.Count - 1].BalanceBigUnit))
                        strBalance += " " + mcolIO[mcolIO.Count - 1].BigUnitName;

                    strBalance += ")";
                    txtInventoryLU.Text = strBalance; 
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void cboWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
