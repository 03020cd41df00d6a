/*
 * Builds a customer account statement in a WPF control: the user picks a customer and a date
 * range, and a search reads that customer's sales bills, sales returns, receipts and sales-order
 * deposits from money_io in date order. These become rows of mcolStatementItems, which is bound to
 * the grid. Each document row carries a running balance built on the previous document row, with
 * an optional opening-balance row first and optional goods lines from stock_io after each bill or
 * return. UpdateTotal then fills the totals bar from the finished rows, and print, preview and
 * export hand the same rows and totals to ExcelHelper.PrintDoc. Checkbox choices and the date
 * range are saved per user, and shared flags in gVar decide when the customer list and the
 * statement are reloaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using seltalor.MyClass;
using seltalor.Settings;
using MySql.Data.MySqlClient;
using static seltalor.MyClass.MysqlClass;
using static seltalor.MyClass.gFun;


namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for CustomerStatement.xaml
    /// </summary>
    public partial class CustomerStatement : UserControl
    {
        /// <summary>
        /// Column positions in grd.Columns, so they must follow the column order of the grid's
        /// markup. Goods-detail columns run from INDEX_GOODS_BEGIN to INDEX_GOODS_END, and the five
        /// UDF columns sit at INDEX_UDF1 through INDEX_UDF1 + 4, that is 20 to 24.
        /// </summary>
        private const int INDEX_BARCODE = 9;
        private const int INDEX_BRAND = 10;
        private const int INDEX_MODEL = 12;
        private const int INDEX_SPEC = 13;
        private const int INDEX_UNIT_PRICE = 16;
        private const int INDEX_AMOUNT = 17;
        private const int INDEX_TAX_RATE = 18;
        private const int INDEX_TAX = 19;
        private const int INDEX_UDF1 = 20;
        private const int INDEX_GOODS_BEGIN = 8;
        private const int INDEX_GOODS_END = 25;

        /// <summary>
        /// Serial number shown on document rows. It is reset to 0 at the start of each load and
        /// raised only when an opening, bill, return, receipt or deposit row is actually added;
        /// goods lines get no serial.
        /// </summary>
        private int mintSN;
        /// <summary>
        /// Copy of the goods-detail checkbox, taken when a load finishes. Printing therefore
        /// follows the shape of the rows on screen even if the checkbox has been toggled since.
        /// </summary>
        private bool mblnShowDocumentDetail;
        /// <summary>
        /// True while either date picker has focus, which tells a date the user edits apart from
        /// dates set in code by a range choice.
        /// </summary>
        private bool mblnGotFocusDate;
        /// <summary>
        /// Last key event from the customer box, replayed by a mouse click on the box to rerun the
        /// same search.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer;
        /// <summary>
        /// Statement rows in display order. Document rows have a null GoodsCode and carry Debit,
        /// Credit and Balance; goods lines have a GoodsCode and carry item fields only. The grid
        /// stays bound to this one instance, so Clear and Add show up without rebinding.
        /// </summary>
        private ObservableCollection<StatementItemClass> mcolStatementItems = new ObservableCollection<StatementItemClass>();
        /// <summary>
        /// Stays true from construction until the first Loaded event. The checkbox handlers skip
        /// saving while it is set, so the values InitCtrls applies from the settings are not
        /// written back.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Customer list bound to cboCustomer and used by the type-ahead search, copied from the
        /// shared list in memory by LoadCustomers.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Currency of the selected customer, passed to the printer. It is reset to id -1 with an
        /// empty code and symbol when no customer is selected.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();
        /// <summary>
        /// Name of the selected customer as filled by ShowCurrencyCodeOnTextBlock, used in the
        /// export file name and on the printed statement.
        /// </summary>
        private string mstrCurCSName = "";

        public CustomerStatement()
        {
            try
            {
                // The controls must exist before the setup calls below touch them. The grid starts
                // hidden and is shown only after a search. Any failure during setup is shown in a
                // message box, and the control still opens.
                InitializeComponent();
                CloseCnn(false);
                InitCtrls();
                UpdateUDFTitle();
                SetCtrlsVisible(false);
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Forces a reload of the customer list, showing the wait cursor.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        /// <summary>
        /// While a date picker has focus, date changes are treated as the user's own:
        /// dateFrom_SelectedDateChanged switches the range type to custom, and
        /// cboDateRangeType_SelectionChanged then leaves the dates alone.
        /// </summary>
        private void dateFrom_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateFrom_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }

        private void dateTo_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateTo_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }
        /// <summary>
        /// The print, preview and export buttons are shown only to admins or to users whose
        /// CustomerStatementExport flag is 1. Any other value hides the whole button panel.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CustomerStatementExport == 1)
                {
                    spButtons.Visibility = Visibility.Visible;
                }
                else
                {
                    spButtons.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the space of the grid and the bottom bar in the layout,
        /// so the page does not shift when results appear.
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets the five goods UDF columns, 20 to 24, with index rising by one per field. An
        /// enabled field gets its configured name as header and is shown, and a disabled one is
        /// collapsed. ShowGoodsDetail sets their visibility again on each search.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Restores the user's saved choices for goods detail, opening balance and date range, then
        /// binds the empty row collection to the grid.
        /// </summary>
        private void InitCtrls()
        {
            int intShowInitialData = 0;
            try
            {
                // sysFun is asked whether the customer list needs reloading only when no reload is
                // pending yet, so a pending true is never cleared here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }
                // Stored settings are read as text and parsed. A value that is not a number
                // throws, and the catch below then skips the rest of the setup.
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "SHOW_ITEM_DETAIL", "0"))==1)
                {
                    chkShowGoodsDetail.IsChecked = true;
                }
                else
                {
                    chkShowGoodsDetail.IsChecked = false;
                }
                // With international software installed, the opening-balance row is always shown
                // and its checkbox is hidden. Otherwise the saved choice applies, and it defaults
                // to shown ("1").
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    intShowInitialData = 1;
                    chkShowInitialData.Visibility = Visibility.Collapsed;
                }
                else
                {
                    chkShowInitialData.Visibility = Visibility.Visible;                    
                    intShowInitialData = int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "SHOW_OPENNING_BALANCE", "1"));
                }
                
                if (intShowInitialData == 1)
                {
                    chkShowInitialData.IsChecked = true;
                }
                else
                {
                    chkShowInitialData.IsChecked = false;
                }
                sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                // The saved range type defaults to last month. If it matches no entry of the
                // combo, SelectedValue stays null, and the last-month type is then used for both
                // the combo and the date calculation.
                int intDateRangeType = int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "DATE_RANGE_TYPE", MyClass.gConst.DATE_RANGE_TYPE_LAST_MONTH.ToString()));
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_LAST_MONTH;
                    intDateRangeType = MyClass.gConst.DATE_RANGE_TYPE_LAST_MONTH;
                }
                // Fills dateFrom and dateTo for the chosen range type.
                sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, intDateRangeType, dateFrom, dateTo);
                mcolStatementItems.Clear();
                grd.ItemsSource = null;
                // Setting null first forces the grid to rebind to the collection.
                grd.ItemsSource = mcolStatementItems;
                ChangeGridPriceAmountTitle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Price and amount headers get tax-inclusive titles only when sales tax is enabled and
        /// sales prices include tax; in every other case the flag stays 0. AddSalesBillDetail uses
        /// the same condition to pick the displayed price.
        /// </summary>
        private void ChangeGridPriceAmountTitle()
        {
            int iIsTaxInclusive = 0;
            if (gVar.SysPara.EnabledSalesTax)
            {
                if (gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    iIsTaxInclusive = 1;
                }
            }
            DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(MyClass.gConst.DOC_CATEGORY_SALES, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, iIsTaxInclusive);
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled and the wait cursor is set for the load. The finally
                // block restores both, even when the load returns early or fails.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;                
                LoadDataFromDB(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
       
        /// <summary>
        /// Enter, when a customer is selected and the text matches one, starts the search at once.
        /// Enter without such a match, or any other key while the box is empty, runs the type-ahead
        /// search over mcolCustomers instead, loading the list first if it is empty. Other keys
        /// with text in the box do nothing more.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnSearchSingleMatchItem = false;

            try
            {
                // Kept for cboCustomer_PreviewMouseLeftButtonDown, which replays it.
                mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)
                {
                    bool blnTextMatch = sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if ((sender as ComboBox).SelectedValue == null || !blnTextMatch)
                    {
                        blnSearchSingleMatchItem = true;
                    }
                    else if (blnTextMatch)
                    {
                        // Raising the Click event routes the search through btnSearch_Click, with
                        // its cursor and button handling.
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        return;
                    }
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnSearchSingleMatchItem = true;
                    }
                    else
                    {
                        blnSearchSingleMatchItem = false;
                    }
                }

                if (blnSearchSingleMatchItem)
                {
                    // The list is loaded only on demand. The second check keeps the search from
                    // running on a list that is still empty after loading.
                    if (mcolCustomers.Count==0)
                    {
                        LoadCustomers(true,  gVar.NeedReloadCustomerComboBox);
                    }
                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_EXPORT);
        }
        /// <summary>
        /// Asks the hosting main window to open another tab by message id, so it relies on the
        /// control being hosted in MainWindow.
        /// </summary>
        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            MainWindow oMainWin;
            oMainWin = (MainWindow)System.Windows.Window.GetWindow(this);
            oMainWin.OpenTab(sender, e, intMsgID, -1, null, null, null, null, null, null);
        }       

        /// <summary>
        /// Completes a bill or return row from its sb header, appends it and returns true. When no
        /// header row is found or the query fails, nothing is added, no serial is used and false is
        /// returned. The caller then skips the goods lines, and later balances build on the row
        /// before it.
        /// </summary>
        private bool AddSalesBillInfo(StatementItemClass oVoucher, string strSalesBillID)
        {
            MySqlDataReader oReader = null;
            bool blnRet = false;

            try
            {
                string strSql;
                strSql = "select voucher_no,invoice_no,customer_po_no,is_return,description from sb where sbid=@sbid";
                MySqlCommand oCmd = new MySqlCommand(strSql, MysqlClass.Connection);
                oCmd.Parameters.AddWithValue("@sbid", strSalesBillID);
                oCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                oReader = oCmd.ExecuteReader();
                if (oReader.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    // With international software installed, a bill that is not a return shows its
                    // invoice number. Returns, and every bill otherwise, show the voucher number.
                    // is_return must parse as an integer, or the row is lost to the catch.
                    if (gVar.gblnIsInstalledInternationalSW && int.Parse(oReader["is_return"].ToString()) == 0)
                    {
                        oVoucher.VoucherNo = oReader["invoice_no"].ToString();
                    }
                    else
                    {
                        oVoucher.VoucherNo = oReader["voucher_no"].ToString();
                    }

                    oVoucher.Desc = oReader["description"].ToString();
                    oVoucher.CustomerPONO= oReader["customer_po_no"].ToString();
                    mcolStatementItems.Add(oVoucher);
                    blnRet = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed in every case because the command shares
                // MysqlClass.Connection, and MySql.Data allows only one open reader per
                // connection. A reader left open would make the next query on that connection
                // fail.
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }
            return blnRet;
        }
        /// <summary>
        /// Returns the balance the next document row builds on. It is 0 with no rows, the last
        /// row's Balance when goods lines are off, and otherwise the Balance of the last row whose
        /// GoodsCode is null. For example, with rows opening 1,000, bill 1,250 and two goods lines,
        /// it walks back past the two lines and returns 1,250. A Balance that does not parse is
        /// reported, and 0 is returned.
        /// </summary>
        private decimal GetPrevBalanceOfDocument()
        {
            int i = 0;
            decimal decRet = 0;

            try
            {
                if (mcolStatementItems.Count == 0)
                {
                    decRet = 0;
                }
                else if (chkShowGoodsDetail.IsChecked == false)
                {
                    // Balance is held as display text, so it is parsed back here in the current
                    // culture and rounded to AmountDP.
                    decRet = MyRound(Decimal.Parse(mcolStatementItems[mcolStatementItems.Count - 1].Balance), gVar.SysPara.AmountDP);
                }
                else
                {
                    for (i = mcolStatementItems.Count - 1; i >= 0; i--)
                    {
                        if (mcolStatementItems[i].GoodsCode == null)
                        {
                            decRet = MyRound(Decimal.Parse(mcolStatementItems[i].Balance), gVar.SysPara.AmountDP);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return decRet;
        }
        /// <summary>
        /// Appends one goods line per valid stock_io row of the voucher, in row_id order, directly
        /// after the bill row that AddSalesBillInfo has already added. It returns true even when
        /// there are no lines and false only when reading fails; lines read before a failure stay
        /// in the list.
        /// </summary>
        private bool AddSalesBillDetail(StatementItemClass oVoucher, string strVoucherTypeID, string strSalesBillID)
        {
            string strSql;
            MySqlDataReader oReader = null;
            bool blnRet = false;
            try
            {
                // The quantity is read as its absolute value and given its sign below by voucher
                // type. The goods UDF columns are aliased so each can be read by a name that
                // belongs only to goods.
                strSql = "select goods.*, unit.unit_name,brand.brand_name,  goods.udf1 as goods_udf1,goods.udf2 as goods_udf2,goods.udf3 as goods_udf3,goods.udf4 as goods_udf4,goods.udf5 as goods_udf5, abs(stock_io.qty) qty_abs,stock_io.remark as bill_remark ";
                strSql += ",stock_io.price_after_discount,stock_io.amount ";
                strSql += ",stock_io.tax_rate,stock_io.tax,stock_io.taxed_price,stock_io.taxed_amount";
                strSql += " from stock_io inner join goods on goods.goods_id=stock_io.goods_id ";
                strSql += " left join unit on unit.unit_id=stock_io.unit_id ";
                strSql += " left join brand on brand.brand_id =goods.brand_id ";
                strSql += " where stock_io.voucher_id=@voucher_id and stock_io.owner_id=@owner_id and stock_io.voucher_type_id=@voucher_type_id and stock_io.is_valid=1 ";
                strSql += " order by stock_io.row_id asc";

                MySqlCommand oCmd = new MySqlCommand(strSql, MysqlClass.Connection);
                oCmd.Parameters.AddWithValue("@voucher_id", strSalesBillID);
                oCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                oCmd.Parameters.AddWithValue("@voucher_type_id", strVoucherTypeID);
                oCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                oReader = oCmd.ExecuteReader();

                while (oReader.Read())
                {
                    StatementItemClass oRecord = new StatementItemClass();
                    // GoodsCode is always set here, to an empty string for a database null. A
                    // non-null GoodsCode is what marks a goods line for GetPrevBalanceOfDocument
                    // and UpdateTotal.
                    oRecord.GoodsCode = oReader["goods_code"].ToString();
                    oRecord.Barcode = oReader["barcode"].ToString();

                    // Brand and UDF values are filled only when that feature is enabled in the
                    // system settings, and a UDF that is null in the database stays unset.
                    if (gVar.SysPara.EnabledBrand)
                    {
                        oRecord.BrandName = oReader["brand_name"].ToString();
                    }
                    
                    oRecord.GoodsName = oReader["goods_name"].ToString();
                    oRecord.Model = oReader["model"].ToString();
                    oRecord.Spec = oReader["spec"].ToString();
                    oRecord.Remark = oReader["bill_remark"].ToString();
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        if (gVar.SysPara.EnabledGoodsUDF1 && !(oReader["goods_udf1"] is System.DBNull))
                        {
                            oRecord.UDF1 = oReader["goods_udf1"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2 && !(oReader["goods_udf2"] is System.DBNull))
                        {
                            oRecord.UDF2 = oReader["goods_udf2"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3 && !(oReader["goods_udf3"] is System.DBNull))
                        {
                            oRecord.UDF3 = oReader["goods_udf3"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4 && !(oReader["goods_udf4"] is System.DBNull))
                        {
                            oRecord.UDF4 = oReader["goods_udf4"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5 && !(oReader["goods_udf5"] is System.DBNull))
                        {
                            oRecord.UDF5 = oReader["goods_udf5"].ToString();
                        }
                    }
                    oRecord.UnitName = oReader["unit_name"].ToString();
                    // Returns show their quantity with a leading minus sign, built from the
                    // absolute value. For example, a return line with qty -3 is read as 3 and
                    // shown as the formatted 3 with "-" in front.
                    oRecord.Qty = Thousands(Decimal.Parse(oReader["qty_abs"].ToString()), gVar.SysPara.QtyDP);
                    if (int.Parse(strVoucherTypeID) == MyClass.gConst.DOC_TYPE_SR)
                    {
                        oRecord.Qty = "-" + oRecord.Qty;
                    }
                    // Goods lines take the currency of their bill row, so prices show the same
                    // symbol.
                    oRecord.CurrencySymbol = oVoucher.CurrencySymbol;
                    oRecord.CurrencyCodeAndSymbol = oVoucher.CurrencyCodeAndSymbol;
                    oRecord.UnitPrice = Thousands(Decimal.Parse(oReader["price_after_discount"].ToString()), gVar.SysPara.PriceDP);
                    oRecord.Amount = Thousands(Decimal.Parse(oReader["amount"].ToString()), gVar.SysPara.AmountDP);

                    // The tax rate is rounded to TaxRateDP and shown with a percent sign appended.
                    oRecord.TaxRate = MyRound(Decimal.Parse(oReader["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString() + "%";
                    oRecord.Tax = Thousands(Decimal.Parse(oReader["tax"].ToString()), gVar.SysPara.AmountDP);
                    oRecord.AfterTaxPrice= Thousands(Decimal.Parse(oReader["taxed_price"].ToString()), gVar.SysPara.PriceDP);
                    oRecord.AfterTaxAmount = Thousands(Decimal.Parse(oReader["taxed_amount"].ToString()), gVar.SysPara.AmountDP);

                    // The displayed price and amount are the tax-inclusive ones only when sales
                    // tax is on and sales prices include tax, which matches the headers set by
                    // ChangeGridPriceAmountTitle.
                    if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.IsSalesPriceTaxInclusive)
                    {
                        oRecord.DiplayedPrice = oRecord.AfterTaxPrice;
                        oRecord.DiplayedAmount = oRecord.AfterTaxAmount;
                    }
                    else
                    {
                        oRecord.DiplayedPrice = oRecord.UnitPrice;
                        oRecord.DiplayedAmount = oRecord.Amount;
                    }

                    // Each line is appended after the previous one, which keeps the stock_io row
                    // order under its bill.
                    mcolStatementItems.Add(oRecord);
                }
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }
            return blnRet;
        }
        /// <summary>
        /// Completes a receipt row from the receipt table and appends it with the next serial
        /// number. Like AddSalesBillInfo, it adds nothing and returns false when no receipt is
        /// found.
        /// </summary>
        private bool AddReceipt(StatementItemClass oVoucher, string strReceiptID)
        {
            MySqlDataReader oReader = null;
            bool blnRet = false;

            try
            {
                string strSql;
                strSql = "select voucher_no,description from receipt where receipt_id=@receipt_id";
                MySqlCommand oCmd = new MySqlCommand(strSql, MysqlClass.Connection);
                oCmd.Parameters.AddWithValue("@receipt_id", strReceiptID);
                oCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                oReader = oCmd.ExecuteReader();
                if (oReader.Read())
                {
                    mintSN++;
                    oVoucher.SN = mintSN.ToString();
                    oVoucher.VoucherNo = oReader["voucher_no"].ToString();
                    // The money_io remark set by the caller wins. The receipt's own description is
                    // used only when that remark is null or empty.
                    if(oVoucher.Desc == null||oVoucher.Desc.Length<=0)
                    {
                        oVoucher.Desc = oReader["description"].ToString();
                    }
                    mcolStatementItems.Add(oVoucher);
                    blnRet = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }
            return blnRet;
        }
        /// <summary>
        /// Fills the totals bar from the finished rows and sets which rows show a currency symbol
        /// in each column. With no rows it returns at once and leaves the previous totals text as
        /// it was.
        /// </summary>
        private void UpdateTotal()
        {
            int i;
            decimal decTotalBeginningBalance = 0;
            decimal decTotalDeditAmount = 0;
            decimal decTotalCreditAmount = 0;
            decimal decTotalClosingBalance = 0;
            try
            {
                if (mcolStatementItems.Count <= 0)
                {
                    return;
                }
                string strCurrencyCode;
                string strCurrencySymbol;
                // The currency code and symbol for the whole statement come from the first row.
                strCurrencyCode = mcolStatementItems[0].CurrencyCode;
                strCurrencySymbol = mcolStatementItems[0].CurrencySymbol;

                // The beginning total is taken from the first row's Balance, less its own debit and
                // plus its own credit. When the opening row is off, this gives the balance before
                // the first document.
                decTotalBeginningBalance = MyRound(Decimal.Parse(mcolStatementItems[0].Balance), gVar.SysPara.AmountDP);
                // For example, with the opening row off and a first bill whose Debit is 250 and
                // Balance 250, the beginning total is 250 - 250 = 0. With an opening row of 1,000,
                // which has neither Debit nor Credit, it is 1,000.
                if (mcolStatementItems[0].Debit != null)
                {
                    decTotalBeginningBalance -= MyRound(Decimal.Parse(mcolStatementItems[0].Debit), gVar.SysPara.AmountDP);
                }
                if (mcolStatementItems[0].Credit != null)
                {
                    decTotalBeginningBalance += MyRound(Decimal.Parse(mcolStatementItems[0].Credit), gVar.SysPara.AmountDP);
                }
                for (i = 0; i < mcolStatementItems.Count; i++)
                {
                    // Every row starts with all currency marks hidden. Document rows then show the
                    // mark on Balance and on whichever of Debit and Credit they hold, and only
                    // those rows add to the debit and credit totals. Goods lines show the mark on
                    // the price only.
                    mcolStatementItems[i].IsVisibleCurrencyForDebit = (int)System.Windows.Visibility.Collapsed;
                    mcolStatementItems[i].IsVisibleCurrencyForCredit = (int)System.Windows.Visibility.Collapsed;
                    mcolStatementItems[i].IsVisibleCurrencyForBalance = (int)System.Windows.Visibility.Collapsed;
                    mcolStatementItems[i].IsVisibleCurrencyForPrice = (int)System.Windows.Visibility.Collapsed;


                    if (mcolStatementItems[i].GoodsCode == null)
                    {
                        if (mcolStatementItems[i].Debit != null)
                        {
                            mcolStatementItems[i].IsVisibleCurrencyForDebit= (int)System.Windows.Visibility.Visible;
                            decTotalDeditAmount += MyRound(Decimal.Parse(mcolStatementItems[i].Debit), gVar.SysPara.AmountDP);
                        }
                        if (mcolStatementItems[i].Credit != null)
                        {
                            mcolStatementItems[i].IsVisibleCurrencyForCredit = (int)System.Windows.Visibility.Visible;
                            decTotalCreditAmount += MyRound(Decimal.Parse(mcolStatementItems[i].Credit), gVar.SysPara.AmountDP);
                        }
                        mcolStatementItems[i].IsVisibleCurrencyForBalance = (int)System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        mcolStatementItems[i].IsVisibleCurrencyForPrice = (int)System.Windows.Visibility.Visible;
                    }
                }
                txtTotalBeginningBalance.Text = Thousands(decTotalBeginningBalance, gVar.SysPara.AmountDP);
                txtTotalDebit.Text = Thousands(decTotalDeditAmount, gVar.SysPara.AmountDP);
                txtTotalCredit.Text = Thousands(decTotalCreditAmount, gVar.SysPara.AmountDP);
                // The closing total is the Balance of the last document row, found the same way a
                // new row finds its previous balance.
                decTotalClosingBalance = GetPrevBalanceOfDocument();
                txtTotalClosingBalance.Text = Thousands(decTotalClosingBalance, gVar.SysPara.AmountDP);
                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtCurrencyCodeAndSymbol1.Text = strCurrencySymbol;
                txtCurrencyCodeAndSymbol2.Text = strCurrencySymbol;
                txtCurrencyCodeAndSymbol3.Text = strCurrencySymbol;
                txtCurrencyCodeAndSymbol4.Text = strCurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the statement for the selected customer and dates. After checking the input, it
        /// saves the date range, sets the columns for the current options, optionally adds an
        /// opening row, then reads the matching money_io rows and adds one row per document, each
        /// with a running balance from the row before. Every input check returns before the rows
        /// are cleared, so a failed check leaves the previous statement in place. By the
        /// opening-row check, however, the range is already saved and the columns already reset.
        /// </summary>
        private void LoadDataFromDB(bool blnCloseCnn)
        {
            int i, intVoucherTypeID;
            string strSql, strVoucherType, strVoucherID;
            DataTable oTable = null;
            MySqlDataReader oReader = null;
            string  strCustomerID;

            string strLongDateFrom = null;
            string strLongDateTo = null;

            decimal decReceiveReturn = 0;

            try
            {
                // The serial counter restarts for each load.
                mintSN = 0;
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(ReadTextFromLanguage("30034"));//客户不能为空
                    return;
                }
                strCustomerID = cboCustomer.SelectedValue.ToString();
                // A start date after the end date is refused. Either date may be empty, which
                // leaves that end of the range open.
                if (dateFrom.SelectedDate != null && dateTo.SelectedDate != null)
                {
                    if (dateFrom.SelectedDate > dateTo.SelectedDate)
                    {
                        MessageBox.Show(ReadTextFromLanguage("30023"));
                        return;
                    }
                }

                if (dateFrom.SelectedDate != null)
                {
                    strLongDateFrom = FormatDateTime(dateFrom.SelectedDate.Value, false, true);
                }
                if (dateTo.SelectedDate != null)
                {
                    strLongDateTo = FormatDateTime(dateTo.SelectedDate.Value, true, false);
                }
                // The range type and dates are saved per user before the remaining checks.
                sysFun.WriteIniDateRange(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, cboDateRangeType.SelectedValue.ToString(), strLongDateFrom, strLongDateTo);

                ChangeGridPriceAmountTitle();
                ShowGoodsDetail();
                // An opening balance needs a start date to be taken at.
                if (chkShowInitialData.IsChecked==true)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        MessageBox.Show(ReadTextFromLanguage("30237"));
                        return;
                    }
                }
                // Rows are cleared only after all checks have passed.
                mcolStatementItems.Clear();
                if(chkShowInitialData.IsChecked==true)
                {
                    // The opening row has a null GoodsCode and a Balance, so it serves as the
                    // previous balance for the first document and as the source of the beginning
                    // total. Its type id is set to "1", and its date column holds a caption from
                    // the language file instead of a date.
                    string strCustomerOpeningBalance= CSClass.GetStatementInitialBalance(strCustomerID, strLongDateFrom);
                    StatementItemClass oRecord = new StatementItemClass();
                    mintSN++;
                    oRecord.SN = mintSN.ToString();
                    oRecord.VoucherDate = ReadTextFromLanguage("10545"); //期初
                    oRecord.VoucherTypeID = "1";
                    oRecord.VoucherTypeName = "";
                    oRecord.Balance = strCustomerOpeningBalance;
                    CurrencyClass oCurrency = new CurrencyClass();
                    // The opening row uses the customer's currency from the combo box.
                    CurrencyClass.GetCSCurrencyFromComboBox(MyClass.gConst.DOC_CATEGORY_SALES, cboCustomer, ref oCurrency);
                    oRecord.CurrencySymbol = oCurrency.CurrencySymbol;
                    oRecord.CurrencyCode = oCurrency.CurrencyCode;
                    oRecord.CurrencyCodeAndSymbol= CurrencyClass.GetCSCurrencyCodeAndSymbol(oCurrency,false);
                    mcolStatementItems.Add(oRecord);
                }
                
                // distinct drops exact duplicate money_io rows, and date(voucher_date) gives the
                // day alone for the date column.
                strSql = "select distinct money_io.* , date(voucher_date) as voucher_date_new ";
                // With multi-currency enabled, each row takes its own currency from the currency
                // table. Otherwise the primary currency's symbol, code and label are put into the
                // query as quoted constants, so every row has the same three columns either way.
                if(gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // STRCMP is 0 when code and symbol are equal, and the label is then the code
                    // with a trailing space; otherwise it is code, space and symbol. For example,
                    // code USD with symbol $ gives "USD $", while code and symbol both EUR give
                    // "EUR ".
                    strSql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";

                }
                else
                {
                    strSql += "," + SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSql += "," + SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSql += "," + SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }
                strSql += " from  money_io ";

                // The left join keeps money_io rows whose currency_id matches no currency. Their
                // currency columns are then null and read below as empty strings.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSql += " left join currency on money_io.currency_id=currency.row_id ";
                }

                // Only valid rows of this owner and customer are kept, and only if their type is
                // one of those CSClass lists for customer statements.
                strSql += " where money_io.owner_id=" + gVar.gstrOwnerID + " and money_io.customer_supplier_id=" + strCustomerID + " and money_io.is_valid=1 " +
                    " and money_io.voucher_type_id in " + CSClass.GetAllVoucherTypeForCustomerStatement();
                if (strLongDateFrom != null)
                {
                    strSql += " and voucher_date>=" + SngQuote(strLongDateFrom);
                }
                if (strLongDateTo != null)
                {
                    strSql += " and voucher_date<=" + SngQuote(strLongDateTo);
                }
                // Running balances depend on this order: by date, then by row_id for documents on
                // the same day.
                strSql += " order by money_io.voucher_date asc,money_io.row_id asc ";
                oTable = MysqlClass.GetDataTable(strSql);

                for (i = 0; i < oTable.Rows.Count; i++)
                {
                    StatementItemClass oRecord = new StatementItemClass();
                    strVoucherID = oTable.Rows[i]["voucher_id"].ToString();
                    // The date text goes through StrToDate and is shown in the current culture's
                    // short date form.
                    string strVoucherDate = StrToDate(oTable.Rows[i]["voucher_date_new"].ToString()).ToShortDateString();
                    strVoucherType = oTable.Rows[i]["voucher_type_id"].ToString();
                    intVoucherTypeID = int.Parse(strVoucherType);
                    oRecord.VoucherDate = strVoucherDate;
                    oRecord.CurrencySymbol= oTable.Rows[i]["currency_symbol_new"].ToString();
                    oRecord.CurrencyCode= oTable.Rows[i]["currency_code_new"].ToString();
                    oRecord.CurrencyCodeAndSymbol = oTable.Rows[i]["currency_code_and_symbol"].ToString();

                    // Bills and returns are debits, and receipts and deposits are credits. Each
                    // balance adds or subtracts the row's amount from the previous document
                    // balance. For example, after an opening balance of 1,000, a bill with
                    // due_added 250 gives 1,250, and a receipt with paid 300 then gives 950.
                    switch (intVoucherTypeID)
                    {
                        case MyClass.gConst.DOC_TYPE_SB:
                        case MyClass.gConst.DOC_TYPE_SR:
                            // Returns get their own type name, and bills are named differently
                            // when international software is installed.
                            if (intVoucherTypeID == MyClass.gConst.DOC_TYPE_SR)
                            {
                                strVoucherType = ReadTextFromLanguage("20416");
                            }
                            else
                            {
                                if (gVar.gblnIsInstalledInternationalSW)
                                {
                                    strVoucherType = ReadTextFromLanguage("10820");
                                }
                                else
                                {
                                    strVoucherType = ReadTextFromLanguage("20414");
                                }
                            }

                            oRecord.VoucherTypeName = strVoucherType;
                            
                            oRecord.Credit = null;
                            // Debit comes from due_added for both bills and returns, so any sign
                            // stored there carries into the balance. The balance is worked from
                            // the Debit text parsed back, that is, from the amount already rounded
                            // to AmountDP.
                            oRecord.Debit = Thousands(Decimal.Parse(oTable.Rows[i]["due_added"].ToString()), gVar.SysPara.AmountDP);
                            oRecord.Balance = Thousands((GetPrevBalanceOfDocument() + MyRound(Decimal.Parse(oRecord.Debit), gVar.SysPara.AmountDP)), gVar.SysPara.AmountDP);

                            // The row is appended only if its sb header is found, and its goods
                            // lines are added only after that, so they always follow their own
                            // bill.
                            if (AddSalesBillInfo(oRecord, strVoucherID))
                            {
                                if (chkShowGoodsDetail.IsChecked == true)
                                {
                                    AddSalesBillDetail(oRecord, intVoucherTypeID.ToString(), strVoucherID);
                                }
                            }
                            break;
                        case MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT:
                            // A receipt's credit is its paid amount, used as read without the
                            // MyRound step the other cases apply. Its money_io remark becomes the
                            // description, and AddReceipt falls back to the receipt's own when the
                            // remark is empty.
                            oRecord.Amount = null;
                            strVoucherType = ReadTextFromLanguage("20700");

                            oRecord.VoucherTypeName = strVoucherType;

                            decimal decReceiveBalanceAmount = decimal.Parse(oTable.Rows[i]["paid"].ToString());
                            decimal decClosingBal = GetPrevBalanceOfDocument() - decReceiveBalanceAmount;

                            oRecord.Credit = Thousands(decReceiveBalanceAmount, gVar.SysPara.AmountDP);
                            oRecord.Balance = Thousands(decClosingBal, gVar.SysPara.AmountDP);
                            oRecord.Desc = oTable.Rows[i]["remark"].ToString();
                            AddReceipt(oRecord, strVoucherID);
                            break;
                        case MyClass.gConst.DOC_TYPE_SO_DEPOSITE:
                            // A deposit against a sales order counts as a credit only when the
                            // paid amount, rounded to AmountDP, is not zero. A zero deposit adds
                            // no row and uses no serial number.
                            decReceiveReturn = MyRound(decimal.Parse(oTable.Rows[i]["paid"].ToString()), gVar.SysPara.AmountDP);
                            if (decReceiveReturn != 0)
                            {
                                strVoucherType = ReadTextFromLanguage("20412");
                                oRecord.VoucherTypeName = strVoucherType;
                                oRecord.Desc = ReadTextFromLanguage("10152");// 'Referring to Sales Order
                                mintSN++;
                                oRecord.SN = mintSN.ToString();
                                // The voucher number comes from the sales order the deposit refers
                                // to, looked up by voucher_id.
                                strSql = "select voucher_no from so where soid=" + strVoucherID;
                                oRecord.VoucherNo = MysqlClass.GetOneFieldValue(strSql, false);
                                oRecord.Credit = Thousands(decReceiveReturn, gVar.SysPara.AmountDP);
                                oRecord.Balance = Thousands(GetPrevBalanceOfDocument() - MyRound(Decimal.Parse(oRecord.Credit), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
                                mcolStatementItems.Add(oRecord);
                            }
                            break;
                        default:
                            // Any other voucher type shows its id and stops the load at once. Rows
                            // added so far stay in the collection, but the totals are not updated
                            // and the grid's visibility is left as it was.
                            MessageBox.Show(ReadTextFromLanguage("30238") + "\nID:" + strVoucherType);
                            return;
                    }
                }
                // Totals are worked out only after all rows exist, because they read both the
                // first and the last document rows.
                UpdateTotal();
                SetCtrlsVisible(true);
                // Rebinding the same instance keeps the grid on the collection that was just
                // filled.
                grd.ItemsSource = mcolStatementItems;
                // Records whether these rows include goods lines, for use by HandlePrint.
                if (chkShowGoodsDetail.IsChecked == true)
                {
                    mblnShowDocumentDetail = true;
                }
                else
                {
                    mblnShowDocumentDetail = false;
                }
                if (mcolStatementItems.Count <= 0)
                {
                    // An empty result still shows the grid along with a message. With the opening
                    // row on, the result is never empty.
                    MessageBox.Show(ReadTextFromLanguage("30239"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The pending-refresh flag is cleared whether the load succeeded, failed or
                // returned early, so uc_Loaded does not repeat it.
                gVar.NeedRefreshStatement_CustomerStatement = false;
                if (oReader != null)
                {
                    if (!oReader.IsClosed)
                    {
                        oReader.Close();
                    }
                    oReader = null;
                }
            }
        }
        /// <summary>
        /// Loads customers through sysFun, passing blnReloadData on, and copies them into
        /// mcolCustomers for the combo. The refresh flag is cleared only when that load reports
        /// success, so a failed load is tried again the next time SetcboCustomerItemsSource runs.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData=false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_CustomerStatement = false;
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
        /// The first Loaded event only puts focus on the customer box. Later ones, raised when the
        /// control is put back into the visual tree, rerun the search if another part of the
        /// program has set NeedRefreshStatement_CustomerStatement.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    mblnFirstTimeLoad = false;
                    cboCustomer.Focus();
                }
                else
                {
                    if (gVar.NeedRefreshStatement_CustomerStatement)//在进销存处理完单据之后要刷新本程序的界面
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets the goods columns for the current checkbox. Unchecked collapses every column from 8
        /// to 25. Checked shows the columns below 20 and column 25, lets sysFun set barcode, brand,
        /// model and spec, follows the UDF settings for columns 20 to 24, and shows price and
        /// amount.
        /// </summary>
        private void ShowGoodsDetail()
        {
            try
            {
                int index = 9;
                // The loop covers the item columns 8 to 25. When detail is on, it shows those
                // below INDEX_UDF1 and the Remark column (INDEX_GOODS_END). The UDF and tax
                // columns are set separately below.
                for (int i = 8; i <= INDEX_GOODS_END; i++)
                {
                    if (chkShowGoodsDetail.IsChecked == true)
                    {
                        if (i < INDEX_UDF1 || i == INDEX_GOODS_END)
                        {
                            grd.Columns[i].Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }
                if (chkShowGoodsDetail.IsChecked == true)
                {
                    sysFun.SetVisibleGridForItemBase(grd,INDEX_BARCODE,INDEX_BRAND,INDEX_MODEL,INDEX_SPEC);
                    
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
                        // index is 9, so index + 12 to index + 15 are columns 21 to 24, the UDF2
                        // to UDF5 columns that UpdateUDFTitle titled.
                        grd.Columns[index + 12].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[index + 12].Visibility = Visibility.Collapsed;
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3)
                    {
                        grd.Columns[index + 13].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[index + 13].Visibility = Visibility.Collapsed;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF4)
                    {
                        grd.Columns[index + 14].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[index + 14].Visibility = Visibility.Collapsed;
                    }
                    if (gVar.SysPara.EnabledGoodsUDF5)
                    {
                        grd.Columns[index + 15].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[index + 15].Visibility = Visibility.Collapsed;
                    }


                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Saves the goods-detail choice per user. It takes effect at the next search, because the
        /// rows already shown are not rebuilt.
        /// </summary>
        private void chkShowGoodsDetail_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "SHOW_ITEM_DETAIL", "1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowGoodsDetail_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "SHOW_ITEM_DETAIL", "0");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A new customer hides the grid and empties the rows, so the previous customer's statement
        /// can no longer be shown or printed. The method then shows the customer's currency code,
        /// updates mstrCurCSName, and copies the customer's currency into moCSCurreny, or blanks it
        /// when nothing is selected.
        /// </summary>
        private void HandlecboCustomerSelectionChange()
        {
            try
            {
                SetCtrlsVisible(false);
                mcolStatementItems.Clear();

                CurrencyClass.ShowCurrencyCodeOnTextBlock(cboCustomer, txtCSCurrencyCode, ref mstrCurCSName);
                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    return;
                }
                CurrencyClass.GetCSCurrencyFromComboBox(MyClass.gConst.DOC_CATEGORY_SALES, cboCustomer, ref moCSCurreny);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                HandlecboCustomerSelectionChange();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 判断记录的条件跟现有条件是否一致
        /// </summary>
        /// <param name="strCustomerID"></param>
        /// <param name="strDateFrom"></param>
        /// <param name="strDateTo"></param>
        /// <returns></returns>
        public bool IsSameCustomerAndDate(string strCustomerID, string strDateFrom, string strDateTo)
        {
            // A null customer id skips the customer check, and the dates are compared only when
            // both are given. Each given value must equal the current selection exactly, and a
            // null selection counts as different. An exception is shown in a message box, and true
            // is then returned.
            try
            {
                if (strCustomerID != null)
                {
                    if (cboCustomer.SelectedValue == null)
                    {
                        return false;
                    }
                    if (!strCustomerID.Equals(cboCustomer.SelectedValue.ToString()))
                    {
                        return false;
                    }
                }

                if (strDateFrom != null && strDateTo != null)
                {
                    if (dateFrom.SelectedDate == null)
                    {
                        return false;
                    }
                    if (StrToDate(strDateFrom) != dateFrom.SelectedDate)
                    {
                        return false;
                    }
                    if (dateTo.SelectedDate == null)
                    {
                        return false;
                    }
                    if (StrToDate(strDateTo) != dateTo.SelectedDate)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Opens the statement for a given customer and dates from outside this control. The
        /// customer list is bound first so the id can be selected. The range type is set to custom
        /// before the dates, so cboDateRangeType_SelectionChanged does not overwrite them. The
        /// dates are parsed with Convert.ToDateTime in the current culture, and nothing happens
        /// when the id is null.
        /// </summary>
        public void ReceiveData(string strCustomerID, string strDateFrom, string strDateTo)
        {
            try
            {
                if (strCustomerID != null)
                {
                    SetcboCustomerItemsSource();
                    cboCustomer.SelectedValue = strCustomerID;
                    HandlecboCustomerSelectionChange();
                    cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
                    dateFrom.SelectedDate = Convert.ToDateTime(strDateFrom);
                    dateTo.SelectedDate = Convert.ToDateTime(strDateTo);
                    LoadDataFromDB(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the printer setup for this statement as a modal dialog owned by the main window.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow oSetup = new PrinterSetupWindow() { Owner = (MainWindow)System.Windows.Window.GetWindow(this) };
            oSetup.ReceiverData(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT);
            oSetup.ShowDialog();
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_PRINT);
        }
        /// <summary>
        /// Shared by print, preview and export. It needs loaded rows, a selected customer and both
        /// dates; a missing customer or date throws on ToString or .Value and is reported by the
        /// catch. The three buttons and the cursor are restored in finally in every case.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnRet = false;
            string strFileName=null;
            try
            {
                // Nothing is printed while the statement is empty, for example right after the
                // customer has been changed.
                if (mcolStatementItems.Count <= 0)
                {
                    MessageBox.Show(ReadTextFromLanguage("30022"));
                    return;
                }
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = false;
                btnExport.IsEnabled = false;

                string strCurCSName = mstrCurCSName;
                string strCustomerID = cboCustomer.SelectedValue.ToString();
                string strShortDateFrom = dateFrom.SelectedDate.Value.ToShortDateString();
                string strShortDateTo = dateTo.SelectedDate.Value.ToShortDateString();

                switch (intPrintType)
                {
                    case MyClass.gConst.PRINT_TYPE_PRINT:
                        // Printing needs an active printer that is saved for this statement in the
                        // local settings and still exists. Otherwise a message is shown, and
                        // blnRet makes the finally block open the printer settings dialog.
                        string strActivePrinter = gVar.giniLocal.ReadString("active_printer", MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT.ToString(), "");
                        if (strActivePrinter.Length <= 0)
                        {
                            blnRet = true;
                            MessageBox.Show(ReadTextFromLanguage("30030"));
                            return;
                        }
                        if (!PrinterClass.ExistedPrinterName(strActivePrinter))
                        {
                            blnRet = true;
                            MessageBox.Show(ReadTextFromLanguage("30031"));
                            return;
                        }
                        break;
                    case MyClass.gConst.PRINT_TYPE_EXPORT:
                        // The export file name is a caption followed by the customer name and the
                        // two dates inside parentheses. Each slash becomes a space in the name and
                        // a dash in the dates, since a slash would be read as a folder separator.
                        // For example, a customer named North/East gives "North East".
                        strFileName = ReadTextFromLanguage("20428") + "(" + strCurCSName.Replace("/", " ");
                        var strSpanDates = strShortDateFrom.Replace("/", "-") + " To " + strShortDateTo.Replace("/", "-");
                        strFileName += " " + strSpanDates;
                        strFileName += ")";
                        break;
                    default:
                        break;
                }

                // The totals are taken from the text boxes filled by UpdateTotal, so the printed
                // totals match the ones on screen.
                StatementClass oStatement = new StatementClass();
                oStatement.ShowDocDetail = mblnShowDocumentDetail;

                oStatement.CSID = strCustomerID;
                oStatement.CSName = strCurCSName;
                oStatement.DateFrom = strShortDateFrom;
                oStatement.DateTo = strShortDateTo;
                oStatement.OpenningBalance= txtTotalBeginningBalance.Text;
                oStatement.TotalDebit= txtTotalDebit.Text;
                oStatement.TotalCredit= txtTotalCredit.Text;
                oStatement.ClosingBalance= txtTotalClosingBalance.Text;

                // mcolStatementItems is passed as it is, including goods lines when
                // mblnShowDocumentDetail is set.
                ExcelHelper.PrintDoc(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, null, null, intPrintType, moCSCurreny, strFileName, false, "[debit]", mcolStatementItems, oStatement, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if (intPrintType == MyClass.gConst.PRINT_TYPE_PRINT)
                {
                    if (blnRet)
                    {
                        // The settings dialog is opened only after the buttons and the cursor are
                        // back to normal.
                        btnPrint.Dispatcher.Invoke(
                        new Action(
                            delegate
                            {
                                btnPrinterSettings.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                            }
                        )
                    );
                    }
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_PREVIEW);
        }

        /// <summary>
        /// Saves the opening-balance choice per user, skipped during setup like the goods-detail
        /// handlers.
        /// </summary>
        private void chkShowInitialData_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "SHOW_OPENNING_BALANCE", "1");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void chkShowInitialData_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, "SHOW_OPENNING_BALANCE", "0");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads the customer list when the shared list or the local copy is empty or a refresh
        /// is pending. It then binds the list to the combo only if the combo has no source, or has
        /// no items and no typed text.
        /// </summary>
        private void SetcboCustomerItemsSource()
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count==0 || gVar.NeedRefreshCustomer_CustomerStatement || gVar.NeedReloadCustomerComboBox)
                {
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A non-custom range type recomputes both dates. This is skipped while a date picker has
        /// focus, because the change then comes from dateFrom_SelectedDateChanged switching to
        /// custom, and the date the user picked must stay.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnGotFocusDate == true)
                {
                    return;
                }
                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }
                int intSelectedValue = int.Parse(cboDateRangeType.SelectedValue.ToString());
                if (intSelectedValue != MyClass.gConst.DATE_RANGE_TYPE_CUSTOM)
                {
                    sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_CUSTOMER_STATEMENT, intSelectedValue, dateFrom, dateTo);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the clicked grid cell through sysFun.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the mouse leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Typing opens the drop-down, so matches are visible while the user types.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Only a date the user picks switches the range type to custom. Dates set during setup, or
        /// set by a range choice while no picker has focus, are ignored here.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad)
            {
                return;
            }
            if (!mblnGotFocusDate)
            {
                return;
            }
            cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
        }

        /// <summary>
        /// A click on the customer box first makes sure the list is bound. Then, when nothing is
        /// selected, it reruns the search for the last key typed; a last Return is not replayed.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetcboCustomerItemsSource();
                if ((cboCustomer.SelectedValue == null) && (mLastKeyEventSearchCustomer != null))
                {
                    if (mLastKeyEventSearchCustomer.Key != Key.Return)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
