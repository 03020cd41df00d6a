/*
 * Builds a supplier account statement for a chosen supplier and date range. LoadDataFromDB reads
 * valid purchase receipts, returns, freight, payments and prepayments from money_io in date order
 * and turns each into a header row with a running balance; it can also add the goods lines of each
 * receipt under its header. All rows go into one observable collection bound to the grid, and
 * header rows are told apart from goods rows by a null GoodsCode. GetPrevBalanceOfDocument reads
 * the last header balance to chain each new balance, and UpdateTotal derives the opening, debit,
 * credit and closing figures shown below the grid. Selecting a supplier hides the grid and clears
 * the rows, so a search must run before print, preview or export hand the rows and totals to the
 * Excel helper. The other handlers keep the supplier combo filled and searchable, keep the range
 * type and date pickers consistent, and persist the goods-detail switch and date range per user.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for SupplierStatement.xaml
    /// </summary>
    public partial class SupplierStatement : UserControl
    {
        /// <summary>
        /// Grid source for the statement. It holds header rows for vouchers, which leave GoodsCode
        /// null, and, when goods detail is on, goods rows with GoodsCode set, placed right after
        /// their header. Balance lookups and totals depend on both that distinction and that order.
        /// </summary>
        private ObservableCollection<StatementItemClass> mcolStatementItems = new ObservableCollection<StatementItemClass>();
        /// <summary>
        /// Supplier list bound to cboSupplier and searched by the fuzzy matching; LoadSuppliers
        /// refills it from the shared in-memory supplier collection.
        /// </summary>
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// True from construction until the first Loaded event. While it is true, the checkbox and
        /// date handlers fired by InitCtrls setting initial values neither write settings back nor
        /// switch the range type.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Currency of the selected supplier, set on each supplier change and passed to the print
        /// helper. It is reset to ID -1 with empty code and symbol when nothing is selected.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();

        /// <summary>
        /// Column positions in the grid defined in XAML. ShowGoodsDetail, UpdateUDFTitle and
        /// ChangeGridPriceAmountTitle index grd.Columns with these, so reordering the XAML columns
        /// means changing these constants too.
        /// </summary>
        private const int INDEX_BARCODE = 9;

        private const int INDEX_BRAND = 10;

        private const int INDEX_MODEL = 12;

        private const int INDEX_SPEC = 13;


        private const int INDEX_UNIT_PRICE = 16;

        private const int INDEX_AMOUNT = 17;

        private const int INDEX_TAX_RATE = 18;

        private const int INDEX_TAX = 19;

        /// <summary>
        /// First of five consecutive user-defined goods columns; UpdateUDFTitle and ShowGoodsDetail
        /// treat the next four indexes as the remaining UDF columns.
        /// </summary>
        private const int INDEX_UDF1 = 20;

        /// <summary>
        /// Inclusive range of goods-detail columns that ShowGoodsDetail toggles together.
        /// </summary>
        private const int INDEX_GOODS_BEGIN = 8;

        private const int INDEX_GOODS_END = 25;



        /// <summary>
        /// Serial number given to header rows in the current search. LoadDataFromDB resets it to 0,
        /// and it is incremented only when a header row is actually added, so goods rows and
        /// skipped prepayments get no number.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// Supplier name written by ShowCurrencyCodeOnTextBlock on each selection change;
        /// HandlePrint uses it as the statement name.
        /// </summary>
        private string mstrCSName = "";
        /// <summary>
        /// Goods-detail state captured at the end of the last search. HandlePrint uses it instead
        /// of the checkbox, so the printout matches the rows that were loaded even if the box was
        /// toggled afterwards.
        /// </summary>
        private bool mblnShowDocumentDetail = false;
        /// <summary>
        /// While true, a date change switches the range type to custom, and
        /// cboDateRangeType_SelectionChanged skips recomputing the dates, so the two handlers do
        /// not undo each other.
        /// </summary>
        private bool mblnGotFocusDate = false; //store flag which datepicker was changed by user.
        /// <summary>
        /// Last key event from cboSupplier_KeyUp. The mouse-down handler replays it to run the
        /// fuzzy search when the typed text selected no supplier.
        /// </summary>
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearch = null;
        /// <summary>
        /// Sets up controls in a fixed order: InitCtrls restores saved options and binds the grid,
        /// UpdateUDFTitle names the UDF columns, the grid stays hidden until a search, and
        /// Permission decides whether the output buttons show. Any exception is reported in a
        /// message box and the control is still created.
        /// </summary>
        public SupplierStatement()
        {
            try
            {
                InitializeComponent();
                MyClass.MysqlClass.CloseCnn(false);
                InitCtrls();
                UpdateUDFTitle();
                SetCtrlsVisible(false);
                Permission();
            }
            catch (System.Exception Ex)
            {

                System.Windows.MessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Passes true as the reload argument, so suppliers added elsewhere are read from the
        /// database again, with a wait cursor.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadSuppliers(true, true);
        }

        /// <summary>
        /// Runs on every supplier change, including the one ReceiveData makes. Clearing the rows
        /// and hiding the grid means HandlePrint finds no rows and refuses to output a statement
        /// left over from the previous supplier.
        /// </summary>
        private void HandlecboSupplierSelectionChange()
        {
            try
            {
                SetCtrlsVisible(false);
                mcolStatementItems.Clear();
                // Fills the currency code text block and, by reference, mstrCSName for the newly
                // selected supplier.
                CurrencyClass.ShowCurrencyCodeOnTextBlock(cboSupplier, txtCSCurrencyCode, ref mstrCSName);

                // With nothing selected, the stored currency becomes an empty currency with ID -1
                // and nothing more is loaded.
                if (cboSupplier.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    return;
                }

                // Loads the supplier's purchase currency into moCSCurreny, which HandlePrint later
                // passes to the print helper.
                CurrencyClass.GetCSCurrencyFromComboBox(MyClass.gConst.DOC_CATEGORY_PURCHASE, cboSupplier, ref moCSCurreny);

            }
            catch (System.Exception Ex)
            {

                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Only a change made while a date picker has focus counts as the user picking a date.
        /// Changes made by GetDateRangeByTypeForStatement or ReceiveData happen without focus and
        /// leave the range type alone.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }

            if (!mblnGotFocusDate)
            {
                return;
            }

            //20 means user customize periodic.
            cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
        }

        /// <summary>
        /// The GotFocus and LostFocus pairs of both pickers bracket the user's editing of a date
        /// and drive mblnGotFocusDate.
        /// </summary>
        private void dateFrom_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }
        private void dateFrom_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }
        private void dateTo_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }
        private void dateTo_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }
        /// <summary>
        /// Print, preview and export sit in spButtons. They are shown only to administrators or to
        /// users whose SupplierStatementExport right equals 1.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.SupplierStatementExport == 1)
                {
                    spButtons.Visibility = Visibility.Visible;
                }
                else
                {
                    spButtons.Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception Ex)
            {

                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Persists the goods-detail choice per user as "1". The write is skipped during first load
        /// because InitCtrls itself sets IsChecked from the stored value.
        /// </summary>
        private void chkShowGoodsDetail_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, "SHOW_ITEM_DETAIL", "1");

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the grid and the totals panel keep their layout
        /// space while no statement is loaded.
        /// </summary>
        private void SetCtrlsVisible(bool blnVisible)
        {
            try
            {
                if (blnVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Hidden;
                    spBottom.Visibility = Visibility.Hidden;
                }

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Shows each of the five UDF columns with its configured name as header, or collapses it
        /// when that UDF is disabled. The index starts at INDEX_UDF1 and rises by one per UDF.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int intIndex = INDEX_UDF1;
                if (MyClass.gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = MyClass.gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex = intIndex + 1;
                if (MyClass.gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = MyClass.gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex = intIndex + 1;
                if (MyClass.gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = MyClass.gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex = intIndex + 1;
                if (MyClass.gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = MyClass.gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }

                intIndex = intIndex + 1;
                if (MyClass.gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intIndex].Visibility = Visibility.Visible;
                    grd.Columns[intIndex].Header = MyClass.gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Asks LoadCSToCollectionFromDB to fill the shared supplier collection, passing
        /// blnReloadData through. Only when it reports success are the suppliers copied into
        /// mcolSuppliers for the combo box. The wait cursor is restored in finally only if this
        /// call set it.
        /// </summary>
        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }

                bool blnFlagLoad = sysFun.LoadCSToCollectionFromDB(false, blnReloadData);
                if (blnFlagLoad)
                {
                    MyClass.sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    // Cleared only after a successful copy, so after a failed load
                    // SetcboSupplierItemsSource tries again on the next click.
                    gVar.NeedRefreshSupplier_SupplierStatement = false;
                }


            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }

        }

        /// <summary>
        /// Restores saved options before the first Loaded event. Int32.Parse throws on a
        /// non-numeric stored value; the catch then shows the message and skips the remaining
        /// steps, including binding the grid.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                // A reload flag already set elsewhere is kept; otherwise NeedReloadCS decides it.
                if (!gVar.NeedReloadSupplier)
                {
                    gVar.NeedReloadSupplier = sysFun.NeedReloadCS(false);
                }
                // The default "-1", like any value other than 1, leaves goods detail unchecked.
                int intRet = Int32.Parse(MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, "SHOW_ITEM_DETAIL", "-1"));
                if (intRet == 1)
                {
                    chkShowGoodsDetail.IsChecked = true;
                }
                else
                {
                    chkShowGoodsDetail.IsChecked = false;
                }

                // The range-type list must be filled before a stored value can be selected from
                // it.
                sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                // The stored range type defaults to last month. If it matches no combo entry,
                // SelectedValue stays null and this month is used instead, both for the combo and
                // for the date calculation.
                int intDateRangeType = Int32.Parse(MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, "DATE_RANGE_TYPE", MyClass.gConst.DATE_RANGE_TYPE_LAST_MONTH.ToString()));
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                    intDateRangeType = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                }

                //Refresh date.
                sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, intDateRangeType, dateFrom, dateTo);

                // Assigning null first forces the grid to rebind to the now empty collection.
                mcolStatementItems.Clear();
                grd.ItemsSource = null;
                grd.ItemsSource = mcolStatementItems;
                txtCSCurrencyCode.Text = "";

                // Sets the price and amount column headers for tax-inclusive or tax-exclusive
                // pricing before any data is shown.
                ChangeGridPriceAmountTitle();

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Disables the button and shows a wait cursor during the load. Finally restores both, even
        /// when LoadDataFromDB returns early after a validation message.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnSearch.IsEnabled = false;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                LoadDataFromDB();

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Print, preview and export all go through HandlePrint and differ only in the print type.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Forwards to the main window's OpenTab with -1 as the last argument; the cast requires
        /// this control to be hosted in a MainWindow.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow wndMain = (MainWindow)System.Windows.Window.GetWindow(this);
            wndMain.OpenTab(sender, e, intMsgID, -1);
        }
        /// <summary>
        /// Completes a freight header row: reads the receipt's voucher number by ID, assigns the
        /// next serial number and appends the row. Unlike LoadPI, it keeps the description already
        /// set from the money_io remark. It returns false when no receipt is found or the query
        /// throws, and that makes LoadDataFromDB stop.
        /// </summary>
        private bool LoadPIFreight(ref StatementItemClass oVoucher, string strPIID)
        {
            string strSql;
            bool blnFlagRun = false;
            MySqlDataReader MyDataReader0 = default(MySqlDataReader);
            try
            {
                strSql = "select voucher_no from pi " +
                         " where piid=@piid";

                MySqlCommand MyCommand0 = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                MyCommand0.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                MyCommand0.Parameters.AddWithValue("@piid", strPIID);
                MyDataReader0 = MyCommand0.ExecuteReader();
                if (MyDataReader0.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = MyDataReader0["voucher_no"].ToString();
                    mcolStatementItems.Add(oVoucher);


                    blnFlagRun = true;
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyDataReader0 != null)
                {
                    if (!MyDataReader0.IsClosed)
                    {
                        MyDataReader0.Close();
                    }
                    MyDataReader0 = null;
                }

            }

            return blnFlagRun;
        }
        /// <summary>
        /// Completes a receipt or return header row from the pi table with voucher number,
        /// description and the next serial number, then appends it. It must run before LoadPIDetail
        /// so the header comes before its goods rows. A missing receipt or an exception returns
        /// false, and LoadDataFromDB then stops without totals.
        /// </summary>
        private bool LoadPI(ref StatementItemClass oVoucher, string strPIID)
        {
            string strSql;
            bool blnFlagRun = false;
            MySqlDataReader MyDataReader0 = default(MySqlDataReader);
            try
            {
                strSql = "select voucher_no,description  from pi " +
                         " where piid=@piid";

                MySqlCommand MyCommand0 = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                MyCommand0.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                MyCommand0.Parameters.AddWithValue("@piid", strPIID);
                MyDataReader0 = MyCommand0.ExecuteReader();
                if (MyDataReader0.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = MyDataReader0["voucher_no"].ToString();
                    oVoucher.Desc = MyDataReader0["description"].ToString();
                    mcolStatementItems.Add(oVoucher);


                    blnFlagRun = true;
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyDataReader0 != null)
                {
                    if (!MyDataReader0.IsClosed)
                    {
                        MyDataReader0.Close();
                    }
                    MyDataReader0 = null;
                }

            }

            return blnFlagRun;
        }
        /// <summary>
        /// Appends one goods row per valid stock_io line of the voucher for the current owner, in
        /// row_id order, right after the header that is already added. Freight selects lines by a
        /// fixed set of voucher types and uses the freight unit price and amount; otherwise lines
        /// are selected by strVoucherTypeID and priced after discount. Any exception, such as a
        /// NULL numeric column failing decimal.Parse, shows a message and returns false, keeping
        /// the rows added so far.
        /// </summary>
        private bool LoadPIDetail(ref StatementItemClass oVoucher, string strVoucherTypeID, string strPIID, bool blnIsFreight = false)
        {
            string strSql;
            bool blnFlagRun = false;

            string strUnitPrice = null, strAmount = null;
            MySqlDataReader MyDataReader0 = default(MySqlDataReader);
            try
            {
                strSql = "select goods.*, unit.unit_name,brand.brand_name,  goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, abs(stock_io.qty) qty_abs,stock_io.price_after_discount, stock_io.amount,stock_io.remark as voucher_remark, stock_io.unit_price_freight,stock_io.amount_freight";
                strSql = strSql + ",stock_io.tax_rate,stock_io.tax,stock_io.taxed_price,stock_io.taxed_amount";
                strSql = strSql + " from stock_io inner join goods on goods.goods_id=stock_io.goods_id " +
                    " left join unit on unit.unit_id=stock_io.unit_id " +
                    " left join brand on brand.brand_id =goods.brand_id " +
                    "  where stock_io.voucher_id=@voucher_id";

                MySqlCommand MyCommand0 = new MySqlCommand();
                MyCommand0.Connection = MyClass.MysqlClass.Connection;
                MyCommand0.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                MyCommand0.Parameters.AddWithValue("@voucher_id", strPIID);

                // Freight lines are matched by a fixed list of types instead of the passed type
                // ID.
                if (blnIsFreight == false)
                {
                    strSql = strSql + " and stock_io.voucher_type_id =@voucher_type_id";
                    MyCommand0.Parameters.AddWithValue("@voucher_type_id", strVoucherTypeID);
                }
                else
                {
                    strSql = strSql + " and stock_io.voucher_type_id in (12,13)";
                }

                strSql = strSql + " and stock_io.is_valid=1 ";

                strSql = strSql + " and stock_io.owner_id=@owner_id order by stock_io.row_id asc";
                MyCommand0.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);

                MyCommand0.CommandText = strSql;
                MyDataReader0 = MyCommand0.ExecuteReader();
                while (MyDataReader0.Read())
                {
                    StatementItemClass oSub = new StatementItemClass();
                    // ToString on a database value never yields null (DBNull gives an empty
                    // string), so every goods row gets a non-null GoodsCode.
                    // GetPrevBalanceOfDocument and UpdateTotal rely on that to tell goods rows
                    // from headers.
                    oSub.GoodsCode = MyDataReader0["goods_code"].ToString();
                    oSub.Barcode = MyDataReader0["barcode"].ToString();
                    // Brand is filled only when brands are enabled; otherwise BrandName stays
                    // unset.
                    if (gVar.SysPara.EnabledBrand)
                    {
                        oSub.BrandName = MyDataReader0["brand_name"].ToString();
                    }
                    oSub.GoodsName = MyDataReader0["goods_name"].ToString();
                    oSub.Model = MyDataReader0["model"].ToString();
                    oSub.Spec = MyDataReader0["spec"].ToString();
                    oSub.Remark = MyDataReader0["voucher_remark"].ToString();

                    // Each UDF value is copied only when it is not NULL; otherwise the property is
                    // left unset.
                    if (!(MyDataReader0["goods_udf1"] is System.DBNull))
                    {
                        oSub.UDF1 = MyDataReader0["goods_udf1"].ToString();
                    }

                    if (!(MyDataReader0["goods_udf2"] is System.DBNull))
                    {
                        oSub.UDF2 = MyDataReader0["goods_udf2"].ToString();
                    }
                    if (!(MyDataReader0["goods_udf3"] is System.DBNull))
                    {
                        oSub.UDF3 = MyDataReader0["goods_udf3"].ToString();
                    }
                    if (!(MyDataReader0["goods_udf4"] is System.DBNull))
                    {
                        oSub.UDF4 = MyDataReader0["goods_udf4"].ToString();
                    }

                    if (!(MyDataReader0["goods_udf5"] is System.DBNull))
                    {
                        oSub.UDF5 = MyDataReader0["goods_udf5"].ToString();
                    }

                    oSub.UnitName = MyDataReader0["unit_name"].ToString();
                    // The quantity is read as an absolute value and formatted with QtyDP, and a
                    // return gets a leading minus instead. For example, a return line stored as -3
                    // is read as 3 and shown with a minus sign.
                    oSub.Qty = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["qty_abs"].ToString()), MyClass.gVar.SysPara.QtyDP);
                    if (Int32.Parse(strVoucherTypeID) == MyClass.gConst.DOC_TYPE_PR)
                    {
                        oSub.Qty = "-" + oSub.Qty;
                    }
                    if (blnIsFreight == false)
                    {
                        strUnitPrice = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["price_after_discount"].ToString()), MyClass.gVar.SysPara.PriceDP);
                        strAmount = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["amount"].ToString()), MyClass.gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        strUnitPrice = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["unit_price_freight"].ToString()), MyClass.gVar.SysPara.PriceDP);
                        strAmount = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["amount_freight"].ToString()), MyClass.gVar.SysPara.AmountDP);

                    }

                    oSub.UnitPrice = strUnitPrice;
                    oSub.Amount = strAmount;

                    // The tax rate is rounded to TaxRateDP and shown with a percent sign, without
                    // thousands formatting.
                    oSub.TaxRate = MyClass.gFun.MyRound(decimal.Parse(MyDataReader0["tax_rate"].ToString()), MyClass.gVar.SysPara.TaxRateDP).ToString() + "%";
                    oSub.Tax = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["tax"].ToString()), MyClass.gVar.SysPara.AmountDP);
                    oSub.AfterTaxPrice = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["taxed_price"].ToString()), MyClass.gVar.SysPara.PriceDP);
                    oSub.AfterTaxAmount = MyClass.gFun.Thousands(decimal.Parse(MyDataReader0["taxed_amount"].ToString()), MyClass.gVar.SysPara.AmountDP);

                    oSub.CurrencySymbol = oVoucher.CurrencySymbol;
                    oSub.CurrencyCodeAndSymbol = oVoucher.CurrencyCodeAndSymbol;
                    // With purchase tax enabled and tax-inclusive purchase prices, the displayed
                    // price and amount are the taxed ones; otherwise they are the pre-tax ones.
                    // ChangeGridPriceAmountTitle uses the same condition for the headers.
                    if (MyClass.gVar.SysPara.EnabledPurchaseTax && MyClass.gVar.SysPara.IsPurchasePriceTaxInclusive)
                    {
                        oSub.DiplayedPrice = oSub.AfterTaxPrice;
                        oSub.DiplayedAmount = oSub.AfterTaxAmount;
                    }
                    else
                    {
                        oSub.DiplayedPrice = oSub.UnitPrice;
                        oSub.DiplayedAmount = oSub.Amount;
                    }
                    mcolStatementItems.Add(oSub);
                }
                // Set after the loop, so a voucher with no matching lines still succeeds with no
                // goods rows.
                blnFlagRun = true;

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyDataReader0 != null)
                {
                    if (!MyDataReader0.IsClosed)
                    {
                        MyDataReader0.Close();
                    }
                    MyDataReader0 = null;
                }

            }

            return blnFlagRun;
        }

        /// <summary>
        /// Completes a payment header row from payment_bill. The bill's description is used only
        /// when the money_io remark left Desc empty. The serial number is assigned and the row
        /// appended only when the bill is found.
        /// </summary>
        private bool LoadPaymentBill(ref StatementItemClass oVoucher, string strPaymentID)
        {
            string strSql;
            bool blnFlagRun = false;
            MySqlDataReader MyDataReader0 = default(MySqlDataReader);
            try
            {
                strSql = "select voucher_no,description from payment_bill " +
                         " where payment_id=@payment_id";

                MySqlCommand MyCommand0 = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                MyCommand0.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                MyCommand0.Parameters.AddWithValue("@payment_id", strPaymentID);
                MyDataReader0 = MyCommand0.ExecuteReader();
                if (MyDataReader0.Read())
                {
                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = MyDataReader0["voucher_no"].ToString();
                    if (oVoucher.Desc == null || oVoucher.Desc.Length <= 0)
                    {
                        oVoucher.Desc = MyDataReader0["description"].ToString();
                    }

                    mcolStatementItems.Add(oVoucher);


                    blnFlagRun = true;
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (MyDataReader0 != null)
                {
                    if (!MyDataReader0.IsClosed)
                    {
                        MyDataReader0.Close();
                    }
                    MyDataReader0 = null;
                }

            }

            return blnFlagRun;
        }

        /// <summary>
        /// Returns the balance of the most recent header row. That value is the base for the next
        /// voucher's running balance and becomes the closing balance. Without goods detail every
        /// row is a header, so the last row is used. With detail, it scans back past goods rows to
        /// the last row whose GoodsCode is null; for example, rows of opening 100, receipt 150,
        /// goods, goods return 150. An empty list returns 0, so without an opening row the first
        /// voucher starts from zero.
        /// </summary>
        private decimal GetPrevBalanceOfDocument()
        {
            int intSN = 0;
            decimal decBalance = 0;

            try
            {
                if (mcolStatementItems.Count == 0)
                {
                    decBalance = 0;
                    return decBalance;
                }

                // The checkbox is read at call time. It matches the loaded rows because
                // LoadDataFromDB consults the same box when deciding whether to load goods rows.
                if (chkShowGoodsDetail.IsChecked == false)
                {
                    decBalance = MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[mcolStatementItems.Count - 1].Balance), gVar.SysPara.AmountDP);
                    return decBalance;
                }

                for (intSN = mcolStatementItems.Count - 1; intSN >= 0; intSN += -1)
                {
                    if (mcolStatementItems[intSN].GoodsCode == null)
                    {
                        decBalance = MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[intSN].Balance), gVar.SysPara.AmountDP);
                        break;
                    }
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
            return decBalance;
        }
        /// <summary>
        /// Fills the totals panel from the loaded rows and sets per-row flags for which cells show
        /// a currency symbol. Debit and credit show one only where present on headers, balance on
        /// every header, and price on goods rows. The totals sum header debits and credits only.
        /// Example: opening 100, receipt debit 50 (balance 150), payment credit 30 (balance 120)
        /// gives beginning 100, debit 50, credit 30 and closing 120, which is 100 + 50 − 30.
        /// </summary>
        private void UpdateTotal()
        {
            int intSN = 0;
            decimal decBeginningBalance = 0;
            decimal decTotalDebit = 0;
            decimal decTotalCredit = 0;
            decimal decClosingBalance = 0;

            string strcurrencycode = "";
            try
            {
                if (mcolStatementItems.Count <= 0)
                {
                    return;
                }

                strcurrencycode = mcolStatementItems[0].CurrencySymbol;
                txtCurrencyCodeTotal.Text = mcolStatementItems[0].CurrencyCode;

                // Beginning balance is row 0's balance less its own debit and plus its own credit.
                // When there is no opening row, this gives the balance before the first voucher.
                decBeginningBalance = MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[0].Balance), gVar.SysPara.AmountDP);
                // Example: without an opening row, a first receipt with debit 50 has balance 50 (0
                // + 50), so the beginning balance comes out as 0.
                if (mcolStatementItems[0].Debit != null)
                {
                    decBeginningBalance -= MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[0].Debit), gVar.SysPara.AmountDP);
                }
                if (mcolStatementItems[0].Credit != null)
                {
                    decBeginningBalance += MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[0].Credit), gVar.SysPara.AmountDP);
                }

                // Flags are reset to 0 first, so each row ends with exactly the flags set below.
                for (intSN = 0; intSN < mcolStatementItems.Count; intSN++)
                {
                    mcolStatementItems[intSN].IsVisibleCurrencyForDebit = 0;
                    mcolStatementItems[intSN].IsVisibleCurrencyForCredit = 0;
                    mcolStatementItems[intSN].IsVisibleCurrencyForBalance = 0;
                    mcolStatementItems[intSN].IsVisibleCurrencyForPrice = 0;


                    // Header rows are recognised by a null GoodsCode; goods rows carry an empty or
                    // real code from LoadPIDetail.
                    if (mcolStatementItems[intSN].GoodsCode == null)
                    {
                        //voucher
                        if (mcolStatementItems[intSN].Debit != null)
                        {
                            mcolStatementItems[intSN].IsVisibleCurrencyForDebit = 1;
                            decTotalDebit = decTotalDebit + MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[intSN].Debit), gVar.SysPara.AmountDP);
                        }

                        if (mcolStatementItems[intSN].Credit != null)
                        {
                            mcolStatementItems[intSN].IsVisibleCurrencyForCredit = 1;
                            decTotalCredit = decTotalCredit + MyClass.gFun.MyRound(decimal.Parse(mcolStatementItems[intSN].Credit), gVar.SysPara.AmountDP);
                        }

                        mcolStatementItems[intSN].IsVisibleCurrencyForBalance = 1;
                    }
                    else
                    {
                        //goods
                        mcolStatementItems[intSN].IsVisibleCurrencyForPrice = 1;
                    }
                }

                txtBeginningBalance.Text = MyClass.gFun.Thousands(decBeginningBalance, gVar.SysPara.AmountDP);
                txtTotalDebit.Text = MyClass.gFun.Thousands(decTotalDebit, gVar.SysPara.AmountDP);
                txtTotalCredit.Text = MyClass.gFun.Thousands(decTotalCredit, gVar.SysPara.AmountDP);
                // The closing balance is read from the last header rather than computed from the
                // totals.
                decClosingBalance = GetPrevBalanceOfDocument();
                txtClosingBalance.Text = MyClass.gFun.Thousands(decClosingBalance, gVar.SysPara.AmountDP);

                txtCurrencyCodeAndSymbol1.Text = strcurrencycode;
                txtCurrencyCodeAndSymbol2.Text = strcurrencycode;
                txtCurrencyCodeAndSymbol3.Text = strcurrencycode;
                txtCurrencyCodeAndSymbol4.Text = strcurrencycode;

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }


        /// <summary>
        /// Columns 8 to 25 are the goods columns. The loop shows those below the UDF index and
        /// Remark (25), and hides the whole range when detail is off. UDF and tax visibility are
        /// then set from system parameters, so the column order in the XAML must match the
        /// INDEX_ constants.
        /// </summary>
        private void ShowGoodsDetail()
        {
            try
            {
                //goods list
                for (int intSN = INDEX_GOODS_BEGIN; intSN <= INDEX_GOODS_END; ++intSN)
                {
                    if (chkShowGoodsDetail.IsChecked == true)
                    {
                        // UDF columns (20–24) are skipped here and set below according to the UDF
                        // switches. Column 25 (Remark) is shown by this loop.
                        if (intSN < INDEX_UDF1 || intSN == INDEX_GOODS_END)
                        {
                            grd.Columns[intSN].Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[intSN].Visibility = Visibility.Collapsed;
                    }
                }
                //hide price and amount title first.
                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                // Tax columns are hidden as well and reappear only when detail is on and purchase
                // tax is enabled.
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;

                if (chkShowGoodsDetail.IsChecked == true)
                {
                    // Barcode, brand, model and spec visibility is handed to
                    // SetVisibleGridForItemBase together with their column indexes.
                    sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);
                    //UDF
                    if (gVar.SysPara.EnabledGoodsUDF1)
                    {
                        grd.Columns[INDEX_UDF1].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_UDF1].Visibility = Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2)
                    {
                        // Columns 21 to 24 are the UDF2 to UDF5 columns that follow INDEX_UDF1.
                        grd.Columns[21].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[21].Visibility = Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        grd.Columns[22].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[22].Visibility = Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        grd.Columns[23].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[23].Visibility = Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        grd.Columns[24].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[24].Visibility = Visibility.Collapsed;
                    }


                    //And then show price and amount title.
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                    }
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Passes 1 when purchase tax is enabled and prices are tax-inclusive, otherwise 0, to
        /// retitle the price and amount columns. LoadPIDetail uses the same condition to pick the
        /// displayed values.
        /// </summary>
        private void ChangeGridPriceAmountTitle()
        {
            int intFlag = 0;
            if (gVar.SysPara.EnabledPurchaseTax && gVar.SysPara.IsPurchasePriceTaxInclusive)
            {
                intFlag = 1;
            }

            MyClass.DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(MyClass.gConst.DOC_CATEGORY_PURCHASE,
                    grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, intFlag);
            return;
        }
        /// <summary>
        /// Builds the statement for the selected supplier and dates. It validates the selection,
        /// saves the date range, adjusts the columns and optionally adds an opening-balance row. It
        /// then reads money_io rows in date and row order and turns each into a header row with a
        /// running balance, plus goods rows when detail is on. A validation failure, a missing
        /// receipt or an unknown voucher type returns early, and UpdateTotal and the later steps
        /// are then skipped.
        /// </summary>
        private void LoadDataFromDB()
        {
            int intSN;

            string strSql;
            string strCSID;
            string strDateFrom = null;
            string strDateTo = null;
            string strVoucherID;
            string strVoucherDate;
            string strVoucherTypeID;
            int intVoucherTypeID;
            string strSubtitle;
            decimal decPaid, decBalane;

            DataTable MyDataTable = null;
            MySqlDataReader MyDataReader = null;
            try
            {
                // Serial numbers restart with every search.
                mintSN = 0;
                if (cboSupplier.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return;
                }
                strCSID = cboSupplier.SelectedValue.ToString();

                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    // A From date later than the To date is rejected. Either date may be empty,
                    // which leaves that side unbounded in the query.
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                if (dateFrom.SelectedDate != null)
                {
                    strDateFrom = gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false);
                }

                if (dateTo.SelectedDate != null)
                {
                    strDateTo = gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false);
                }

                // Saves the range type and dates for this screen; InitCtrls reads the range type
                // back on the next start.
                sysFun.WriteIniDateRange(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, cboDateRangeType.SelectedValue.ToString(), strDateFrom, strDateTo);

                ChangeGridPriceAmountTitle();
                ShowGoodsDetail();
                // An opening-balance row needs a From date, because the initial balance is
                // computed for that date.
                if (chkShowInitialData.IsChecked == true)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30237"));
                        return;
                    }

                    mcolStatementItems.Clear();
                    string strInitialBalance = CSClass.GetStatementInitialBalance(strCSID, strDateFrom);

                    // The opening row has no debit, credit or goods code, so it counts as a
                    // header. Its balance seeds GetPrevBalanceOfDocument, and UpdateTotal takes it
                    // as the beginning balance.
                    StatementItemClass oVoucher = new StatementItemClass();

                    mintSN = mintSN + 1;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherDate = gFun.ReadTextFromLanguage("10545");
                    oVoucher.VoucherTypeID = "1";
                    oVoucher.VoucherTypeName = "";
                    oVoucher.Balance = strInitialBalance;

                    // The opening row's currency comes from the selected supplier, since there is
                    // no money_io row to read it from.
                    CurrencyClass oCurrency = new CurrencyClass();
                    CurrencyClass.GetCSCurrencyFromComboBox(MyClass.gConst.DOC_CATEGORY_PURCHASE, cboSupplier, ref oCurrency);
                    oVoucher.CurrencySymbol = oCurrency.CurrencySymbol;
                    oVoucher.CurrencyCode = oCurrency.CurrencyCode;
                    oVoucher.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(oCurrency, false);
                    mcolStatementItems.Add(oVoucher);
                }
                else
                {
                    mcolStatementItems.Clear();
                }

                MySqlCommand MyCommand1 = default(MySqlCommand);
                MyCommand1 = new MySqlCommand();
                MyCommand1.Connection = MyClass.MysqlClass.Connection;

                // date(voucher_date) supplies a date-only value for the VoucherDate column, while
                // filtering and ordering still use the full voucher_date.
                strSql = "select distinct money_io.* ,date(voucher_date) as voucher_date_new ";
                // With multi-currency purchasing, each row takes its own currency from the
                // currency table. STRCMP is non-zero when code and symbol differ, giving "code
                // symbol"; otherwise the result is the code followed by a space. Without
                // multi-currency, every row gets the primary currency as quoted literals.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql = strSql + ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    strSql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    strSql = strSql + "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSql = strSql + "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSql = strSql + "," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }

                strSql = strSql + " from  money_io ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql = strSql + " left join currency on money_io.currency_id=currency.row_id ";
                }
                // Only valid entries of the current owner and the selected supplier are read. All
                // values go in as parameters except the voucher type list and the primary-currency
                // literals.
                strSql = strSql + " where money_io.owner_id=@owner_id and money_io.customer_supplier_id=@cs_id and money_io.is_valid=1 ";
                MyCommand1.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                MyCommand1.Parameters.AddWithValue("@cs_id", strCSID);

                // Allowed voucher types come from PurchaseClass as a ready-made SQL list. Any
                // returned type that the switch below does not handle stops the load with a
                // message.
                strSql = strSql + " and money_io.voucher_type_id in " + MyClass.PurchaseClass.GetAllVoucherTypeForSupplierStatement();
                if (dateFrom.SelectedDate != null)
                {
                    strSql = strSql + " and money_io.voucher_date>=@date_from";
                    MyCommand1.Parameters.AddWithValue("@date_from", strDateFrom);
                }

                if (dateTo.SelectedDate != null)
                {
                    strSql = strSql + " and money_io.voucher_date<=@date_to";
                    MyCommand1.Parameters.AddWithValue("@date_to", strDateTo);
                }

                // Date-then-row_id order is what lets each running balance build on the previous
                // voucher.
                strSql = strSql + " order by money_io.voucher_date asc,money_io.row_id asc ";
                MyCommand1.CommandText = strSql;
                MyDataTable = new DataTable();
                new MySqlDataAdapter(MyCommand1).Fill(MyDataTable);

                for (intSN = 0; intSN <= MyDataTable.Rows.Count - 1; intSN++)
                {

                    StatementItemClass oVoucher = new StatementItemClass();

                    strVoucherID = MyDataTable.Rows[intSN]["voucher_id"].ToString();
                    // Short date in the current culture, taken from the date-only column.
                    strVoucherDate = gFun.StrToDate(MyDataTable.Rows[intSN]["voucher_date_new"].ToString()).ToShortDateString();
                    strVoucherTypeID = MyDataTable.Rows[intSN]["voucher_type_id"].ToString();
                    intVoucherTypeID = Int32.Parse(strVoucherTypeID);
                    oVoucher.VoucherDate = strVoucherDate;

                    oVoucher.CurrencySymbol = MyDataTable.Rows[intSN]["currency_symbol_new"].ToString();
                    oVoucher.CurrencyCode = MyDataTable.Rows[intSN]["currency_code_new"].ToString();
                    oVoucher.CurrencyCodeAndSymbol = MyDataTable.Rows[intSN]["currency_code_and_symbol"].ToString();

                    // Each case sets the type name, debit or credit and running balance, then
                    // appends the header and any goods rows through a helper. The balance is
                    // computed before the append, so GetPrevBalanceOfDocument still sees the
                    // previous voucher.
                    switch (intVoucherTypeID)
                    {
                        //goods received
                        case MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        case MyClass.gConst.DOC_TYPE_PR:
                            if (intVoucherTypeID == MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT)
                            {
                                strSubtitle = gFun.ReadTextFromLanguage("20506");
                            }
                            else
                            {
                                strSubtitle = gFun.ReadTextFromLanguage("20508");
                            }

                            oVoucher.VoucherTypeName = strSubtitle;
                            //debit
                            oVoucher.Debit = MyClass.gFun.Thousands(decimal.Parse(MyDataTable.Rows[intSN]["due_added"].ToString()), gVar.SysPara.AmountDP);
                            // The balance adds the displayed Debit parsed back and rounded, so it
                            // uses the same rounded amount the row shows.
                            oVoucher.Balance = MyClass.gFun.Thousands(GetPrevBalanceOfDocument() + MyClass.gFun.MyRound(decimal.Parse(oVoucher.Debit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);

                            if (LoadPI(ref oVoucher, strVoucherID) == false)
                            {
                                return;
                            }
                            // Goods rows are added only after LoadPI has appended the header.
                            if (chkShowGoodsDetail.IsChecked == true)
                            {
                                if (LoadPIDetail(ref oVoucher, (strVoucherTypeID), strVoucherID, false) == false)
                                {
                                    return;
                                }
                            }

                            break;
                        //freight
                        case MyClass.gConst.DOC_TYPE_RI_SHIPPING:
                            strSubtitle = gFun.ReadTextFromLanguage("10776");
                            oVoucher.VoucherTypeName = strSubtitle;
                            oVoucher.Debit = gFun.Thousands(decimal.Parse(MyDataTable.Rows[intSN]["due_added"].ToString()), gVar.SysPara.AmountDP);
                            oVoucher.Balance = gFun.Thousands(GetPrevBalanceOfDocument() + MyClass.gFun.MyRound(decimal.Parse(oVoucher.Debit), MyClass.gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
                            // Freight keeps the money_io remark as its description, and
                            // LoadPIFreight does not overwrite it.
                            oVoucher.Desc = MyDataTable.Rows[intSN]["remark"].ToString();

                            if (LoadPIFreight(ref oVoucher, strVoucherID) == false)
                            {
                                return;
                            }
                            if (chkShowGoodsDetail.IsChecked == true)
                            {
                                // Passing the receipt type keeps freight quantities positive, and
                                // true switches to freight prices.
                                if (LoadPIDetail(ref oVoucher, MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString(), strVoucherID, true) == false)
                                {
                                    return;
                                }
                            }
                            break;
                        //Payment
                        case MyClass.gConst.DOC_TYPE_MAKE_PAYMENT:
                            strSubtitle = gFun.ReadTextFromLanguage("20702");
                            oVoucher.VoucherTypeName = strSubtitle;
                            // Payments post paid as a credit. Unlike the debit cases, the balance
                            // subtracts the raw paid value rather than the rounded display.
                            // Example: previous 1,250.50 minus paid 300 gives 950.50.
                            decPaid = decimal.Parse(MyDataTable.Rows[intSN]["paid"].ToString());
                            oVoucher.Credit = gFun.Thousands(decPaid, gVar.SysPara.AmountDP);

                            decBalane = GetPrevBalanceOfDocument() - decPaid;

                            oVoucher.Balance = gFun.Thousands(decBalane, gVar.SysPara.AmountDP);
                            oVoucher.Desc = MyDataTable.Rows[intSN]["remark"].ToString();

                            // The result is not checked. A payment without a payment_bill record
                            // is left out of the rows and the loop continues.
                            LoadPaymentBill(ref oVoucher, strVoucherID);

                            break;
                        //Prepayment
                        case MyClass.gConst.DOC_TYPE_PO_DEPOSITE:
                            // Prepayments with zero paid are skipped entirely and use no serial
                            // number. Otherwise the absolute paid amount is posted as a credit, so
                            // a prepayment always lowers the balance whatever its sign in
                            // money_io.
                            if (decimal.Parse(MyDataTable.Rows[intSN]["paid"].ToString()) != 0)
                            {
                                strSubtitle = MyClass.gFun.ReadTextFromLanguage("20504");
                                oVoucher.VoucherTypeName = strSubtitle;
                                oVoucher.Desc = MyClass.gFun.ReadTextFromLanguage("10152");
                                mintSN = mintSN + 1;
                                oVoucher.SN = mintSN.ToString();
                                strSql = "select voucher_no from po where poid=@poid";
                                MySqlCommand MyCommand2 = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                                MyCommand2.Parameters.AddWithValue("@poid", strVoucherID);
                                object objVoucherNo = MyCommand2.ExecuteScalar();
                                // ExecuteScalar gives null when no PO row exists and DBNull for a
                                // NULL number. Both become an empty voucher number, and the row is
                                // still added.
                                oVoucher.VoucherNo = (objVoucherNo == null || objVoucherNo is System.DBNull) ? "" : objVoucherNo.ToString();
                                oVoucher.Credit = MyClass.gFun.Thousands(Math.Abs(decimal.Parse(MyDataTable.Rows[intSN]["paid"].ToString())), gVar.SysPara.AmountDP);

                                decBalane = GetPrevBalanceOfDocument() - MyClass.gFun.MyRound(decimal.Parse(oVoucher.Credit), gVar.SysPara.AmountDP);

                                oVoucher.Balance = gFun.Thousands(decBalane, gVar.SysPara.AmountDP);

                                mcolStatementItems.Add(oVoucher);
                            }

                            break;
                        // Unknown voucher type: the message shows its ID and the load stops,
                        // leaving the rows built so far in the collection without totals.
                        default:
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30238") + "\nID:" + strVoucherTypeID);
                            return;
                    }

                }
                // Totals are computed only after all rows exist, because the beginning balance
                // comes from row 0 and the closing balance from the last header.
                UpdateTotal();
                SetCtrlsVisible(true);
                grd.ItemsSource = mcolStatementItems;
                // Recorded here so later printing knows whether the loaded rows include goods
                // lines.
                if (chkShowGoodsDetail.IsChecked == true)
                {
                    mblnShowDocumentDetail = true;
                }
                else
                {
                    mblnShowDocumentDetail = false;
                }

                // When nothing was found, the message appears after the grid has been made
                // visible.
                if (mcolStatementItems.Count <= 0)
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30239"));
                }

                return;
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared even after errors, so uc_Loaded does not rerun the search until another
                // part of the program sets the flag again.
                MyClass.gVar.NeedRefreshStatement_SupplierStatement = false;
                if (MyDataReader != null)
                {
                    if (!MyDataReader.IsClosed)
                    {
                        MyDataReader.Close();
                    }
                    MyDataReader = null;
                }

            }
        }
        /// <summary>
        /// Persists "0"; first load is skipped for the same reason as in the Checked handler.
        /// </summary>
        private void chkShowGoodsDetail_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }

                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, "SHOW_ITEM_DETAIL", "0");
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// The first Loaded event ends the initial-load phase and focuses the supplier box. Later
        /// Loaded events, when the control is shown again, rerun the search if another part of the
        /// program has set NeedRefreshStatement_SupplierStatement.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    mblnFirstTimeLoad = false;
                    cboSupplier.TabIndex = 0;
                    cboSupplier.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshStatement_SupplierStatement) //Statement of purchase invoice
                    {
                        // Raising Click runs btnSearch_Click, with its wait cursor and button
                        // handling.
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Makes sure the combo has suppliers before the dropdown opens. When the typed text
        /// selected nothing, it replays the last non-Enter key event to filter the list.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                SetcboSupplierItemsSource();

                //search customer by fuzzy matching
                if (cboSupplier.SelectedValue == null && mLastKeyEventSearch != null)
                {
                    if (mLastKeyEventSearch.Key != Key.Return)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearch, mcolSuppliers);
                    }
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }

        }

        private void cboSupplier_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            HandlecboSupplierSelectionChange();
        }


        /// <summary>
        /// Shared by print, preview and export. It requires loaded rows and disables the three
        /// buttons with a wait cursor while working, restoring them in finally. Print checks the
        /// configured printer first, and export builds a title from the supplier name and period.
        /// Header values come from the totals text boxes and the supplier name captured on
        /// selection, and the rows go out with the detail flag of the last search.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNeedCallPrinterSetting = false;
            string strCSName;
            string strCSID;
            string strDateFrom;
            string strDateTo;


            string strTitle = null;
            string strPeriod = null;
            try
            {

                // The check is on rows loaded, not on the dates; a new supplier clears them.
                // Whatever was last searched is printed.
                if (mcolStatementItems.Count <= 0)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;


                strCSName = mstrCSName;
                strCSID = cboSupplier.SelectedValue.ToString();
                // Both date pickers must hold a date here; an empty one makes the Value read
                // throw, and the catch reports it.
                strDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                strDateTo = dateTo.SelectedDate.Value.ToShortDateString();

                switch (intPrintType)
                {
                    case MyClass.gConst.PRINT_TYPE_PRINT:
                        // The printer is read per screen from the local ini, keyed by this
                        // screen's message ID.
                        string strPrinterName = gVar.giniLocal.ReadString("active_printer", MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT.ToString(), "");
                        if (strPrinterName.Length <= 0)
                        {
                            // Setting the flag before returning lets finally open the printer
                            // settings dialog.
                            blnNeedCallPrinterSetting = true;
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                            return;
                        }

                        if (PrinterClass.ExistedPrinterName(strPrinterName) == false)
                        {
                            blnNeedCallPrinterSetting = true;
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                        break;
                    case MyClass.gConst.PRINT_TYPE_EXPORT:
                        // The title is the language text followed, in parentheses, by the supplier
                        // name with slashes replaced by spaces and the period with slashes
                        // replaced by hyphens. For example, the name "A/B" becomes "A B".
                        strTitle = gFun.ReadTextFromLanguage("20514") + "(" + strCSName.Replace("/", " ");
                        strPeriod = strDateFrom.Replace("/", "-") + " To " + strDateTo.Replace("/", "-");

                        strTitle = strTitle + " " + strPeriod;

                        strTitle = strTitle + ")";

                        break;
                }


                StatementClass oSub = new StatementClass();
                oSub.ShowDocDetail = mblnShowDocumentDetail;
                oSub.CSID = strCSID;
                oSub.CSName = strCSName;
                oSub.DateFrom = strDateFrom;
                oSub.DateTo = strDateTo;
                oSub.OpenningBalance = txtBeginningBalance.Text;
                oSub.TotalDebit = txtTotalDebit.Text;
                oSub.TotalCredit = txtTotalCredit.Text;
                oSub.ClosingBalance = txtClosingBalance.Text;
                // strTitle stays null for print and preview, because only the export case sets it.
                MyClass.ExcelHelper.PrintDoc(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, null, null, intPrintType, moCSCurreny, strTitle, false, "[debit]", mcolStatementItems, oSub, null);


            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                btnExport.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;

                if (intPrintType == MyClass.gConst.PRINT_TYPE_PRINT)
                {
                    if (blnNeedCallPrinterSetting == true)
                    {
                        // Runs after the buttons are re-enabled. Raising Click on the settings
                        // button opens the printer setup window for this screen.
                        btnPrint.Dispatcher.Invoke(new Action(() => btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent))));
                    }
                }

            }
        }
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_PRINT);
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_PREVIEW);
        }

        /// <summary>
        /// Shows the printer setup for this screen as a modal dialog owned by the main window.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            seltalor.Settings.PrinterSetupWindow oWnd = new seltalor.Settings.PrinterSetupWindow();
            oWnd.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
            oWnd.ReceiverData(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT);
            oWnd.ShowDialog();
        }

        /// <summary>
        /// Lets callers check whether this statement already shows a given supplier and range. A
        /// null supplier ID skips the supplier check. Dates are compared only when both strings are
        /// given, each parsed with StrToDate and compared with the picker's date. If an exception
        /// occurs, the message is shown and true is returned.
        /// </summary>
        public bool IsSameCustomerAndDate(string strSupplierID, string strDateFrom, string strDateTo)
        {

            //compare customer combobox
            try
            {
                if (strSupplierID != null)
                {
                    if (cboSupplier.SelectedValue == null)
                    {
                        return false;
                    }

                    if (strSupplierID.Equals(cboSupplier.SelectedValue.ToString()) == false)
                    {
                        return false;
                    }
                }

                //compare dates
                if (strDateFrom != null && strDateTo != null)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        return false;
                    }

                    DateTime dateTempFrom = gFun.StrToDate(strDateFrom);
                    if (dateTempFrom != dateFrom.SelectedDate)
                    {
                        return false;
                    }


                    if (dateTo.SelectedDate == null)
                    {
                        return false;
                    }

                    DateTime dateTempTo = gFun.StrToDate(strDateTo);
                    if (dateTempTo != dateTo.SelectedDate)
                    {
                        return false;
                    }

                }

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);

            }

            return true;
        }

        /// <summary>
        /// Reloads suppliers when either the shared or the local list is empty or a refresh or
        /// reload flag is set. It then binds the combo only when it has no source yet, or has no
        /// items and no typed text.
        /// </summary>
        private void SetcboSupplierItemsSource()
        {
            try
            {
                if (MyClass.gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || gVar.NeedRefreshSupplier_SupplierStatement || MyClass.gVar.NeedReloadSupplier)
                {
                    LoadSuppliers(true, MyClass.gVar.NeedReloadSupplier);
                }

                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }
        /// <summary>
        /// Opens the statement for a supplier and explicit dates from elsewhere and searches at
        /// once; a null supplier ID does nothing. Choosing the custom range type makes
        /// cboDateRangeType_SelectionChanged leave the dates alone. Setting the dates without
        /// picker focus leaves the range type at custom. Convert.ToDateTime parses the strings with
        /// the current culture.
        /// </summary>
        public void ReceiveData(string strSupplierID, string strDateFrom, string strDateTo)
        {
            try
            {
                if (strSupplierID != null)
                {

                    SetcboSupplierItemsSource();

                    //hide grid and bottom totalamount button
                    cboSupplier.SelectedValue = strSupplierID;
                    // Called directly so the currency and supplier name are set before the search,
                    // whether or not SelectionChanged fired.
                    HandlecboSupplierSelectionChange(); //also set grid visibe to false.                   

                    //20 means user customize periodic.
                    cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;

                    dateFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                    dateTo.SelectedDate = Convert.ToDateTime(strDateTo);


                    LoadDataFromDB();
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Copies the clicked grid cell through the shared helper.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            MyClass.sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Typing opens the dropdown, so matches are visible while the user types.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if ((sender as ComboBox).IsDropDownOpen == false)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Recomputes both dates for any range type except custom. It is skipped while a date
        /// picker has focus, because dateFrom_SelectedDateChanged then sets the custom type and the
        /// chosen dates must stay. The dates set here change without focus, so they do not flip the
        /// type back to custom.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnGotFocusDate)
                {
                    //User selects dates from calendar.
                    return;
                }

                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }

                // Int32.Parse throws if the value is not numeric, and the catch reports it.
                int intOption = Int32.Parse(cboDateRangeType.SelectedValue.ToString());

                //20 means customize periodic.
                if (intOption != MyClass.gConst.DATE_RANGE_TYPE_CUSTOM)
                {
                    sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_SUPPLIER_STATEMENT, intOption, dateFrom, dateTo);
                }

            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }

        /// <summary>
        /// Enter with text that fully matches the selected supplier starts a search. Enter without
        /// a full match, or clearing the text, runs the fuzzy search over mcolSuppliers, loading
        /// suppliers first if the list is empty. Other keys are only remembered for the mouse-down
        /// handler.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnFlagLoaded = false;
            try
            {
                //open combobox by fuzzy matching
                mLastKeyEventSearch = e;
                if (e.Key == Key.Return)
                {
                    //check customer name string finally
                    bool blnAllMatch = MyClass.sysFun.cboCSTextMatch(sender, mcolSuppliers);

                    if ((sender as ComboBox).SelectedValue == null || blnAllMatch == false)
                    {
                        blnFlagLoaded = true;
                    }
                    else if (blnAllMatch == true)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnFlagLoaded = true;
                }
                else
                {
                    blnFlagLoaded = false;
                }

                if (blnFlagLoaded == true)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        // Loading is tried once here, and the search below runs only if suppliers
                        // are now available.
                        LoadSuppliers(true, gVar.NeedReloadCustomerComboBox);
                    }

                    if (mcolSuppliers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
            }
            catch (System.Exception Ex)
            {
                System.Windows.MessageBox.Show(Ex.Message);
            }
        }
    }

}
