/*
 * Shows one document's stock movement rows with per-item cost and gross profit, plus totals. The
 * constructor sizes the window and sets which columns and panels are visible. The caller then
 * passes in the document through ReceiveData, which fills the header boxes and runs LoadDetail.
 * LoadDetail queries MySQL into the shared DataSet, binds the grid and calls CalTotal, which fills
 * the empty profit columns row by row and writes the summary boxes. Export, search and row
 * numbering all read that same DataSet, so they only see data after ReceiveData has run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using MySql.Data.MySqlClient;
using System.Windows.Resources;
using System.Printing;

// 毛利明细对话框
namespace seltalor.Finance
{
    //毛利明细对话框
    public partial class GrossProfitDetails : Window
    {
        /// <summary>
        /// Column positions of the barcode, brand, model and spec columns in the grid. They are
        /// passed to SetVisibleGridForItemBase, so they must match the column order defined in the
        /// XAML.
        /// </summary>
        private const int INDEX_BARCODE = 1;
        private const int INDEX_BRAND = 2;
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;

        /// <summary>
        /// Document ID kept by ReceiveData and returned by GetSBID. It stays null until ReceiveData
        /// is called.
        /// </summary>
        private string mstrSBID;
        /// <summary>
        /// Holds the single "data" table. LoadDetail fills it, CalTotal writes computed text into
        /// its rows, the grid binds to its default view, and export and search read it.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// Currency of the loaded rows. CalTotal sets it, and export passes it on, so export
        /// reflects the last CalTotal run.
        /// </summary>
        private MyClass.CurrencyClass moCurrency = new MyClass.CurrencyClass();

        public GrossProfitDetails()
        {
            // The named controls exist only after InitializeComponent, so it must run before
            // InitCtrls touches grd or spAdjustment.
            InitializeComponent();

            InitCtrls();

        }

        
        #region "过程"
        // 获取单据ID
        public string GetSBID()
        {
            // Returns null if ReceiveData has not been called yet.
            return mstrSBID;
        }

        #region "控件子过程"
        //初始化控件
        private void InitCtrls()
        {
            try
            {
                //窗体大小按屏幕比例
                double w = SystemParameters.PrimaryScreenWidth;
                double h = SystemParameters.PrimaryScreenHeight;
                // The window takes 80% of the primary screen's width and 70% of its height; a
                // 1920x1080 screen gives 1536 by 756.
                this.Width = w * 0.8;
                this.Height = h * 0.7;

                // 条码 品牌 型号 规格
                MyClass.sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, INDEX_BRAND, INDEX_MODEL, INDEX_SPEC);

                // 设置是否可见 调价
                if (MyClass.gVar.SysPara.EnabledAdjustment)
                {
                    // The adjustment panel is shown only when price adjustment is enabled in the
                    // system parameters. Otherwise it is collapsed, so it takes no layout space.
                    spAdjustment.Visibility = Visibility.Visible;
                }
                else
                {
                    spAdjustment.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception err)
            {
                // Any error during setup is only shown in a message box, and the window still
                // opens.
                MessageBox.Show(err.Message);
            }

        }
        #endregion

        #region "事件过程"

        // 接收信息
        public void ReceiveData(string strSBID, string strDocNo, string strDate, string strCustomerCode, string strCustomerName)
        {
            try
            {
                // Stored before loading, so GetSBID returns this ID even if the load fails.
                mstrSBID = strSBID;

                // 显示销售单信息
                txtDocNo.Text = strDocNo;
                // The document number is appended to the title text set in the XAML.
                this.Title = this.Title + " " + strDocNo;
                txtDocDate.Text = strDate;
                txtCustomerCode.Text = strCustomerCode;
                txtCustomerName.Text = strCustomerName;

                // 显示详细信息
                LoadDetail(strSBID);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        //载入 DataSet
        private void LoadDetail(string strSBID)
        {
            try
            {
                // DISTINCT removes duplicate rows that the joins below could produce. Every number
                // comes back as locale-formatted text from MySQL FORMAT, with the decimal places
                // taken from the system parameters.
                string strSQL = "SELECT distinct stock_io.row_id,stock_io.goods_id ,goods.goods_code,goods.barcode,brand.brand_name,goods.goods_name ,goods.model,goods.spec";
                // The quantity is negated, so a stored -3 is shown as 3. Average cost is a
                // small-unit cost: it is used as is for small-unit rows and multiplied by the
                // conversion rate otherwise, so a cost of 2 at rate 12 becomes 24. The empty
                // string columns are placeholders that CalTotal fills in for each row.
                strSQL += " ,unit.unit_name  ,format(-stock_io.qty," + MyClass.gVar.SysPara.QtyDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as qty_new ,format(stock_io.price_after_discount," + MyClass.gVar.SysPara.PriceDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as unit_price_new ,format(stock_io.amount," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as amount_new ,(case when stock_io.is_small_unit=1 then  format(stock_io.avg_unit_cost_su," + MyClass.gVar.SysPara.UnitCostDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") else  format(stock_io.avg_unit_cost_su*goods.unit_conversion_rate," + MyClass.gVar.SysPara.UnitCostDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") end) as avg_unit_cost_pri,'' as avg_unit_cost_cc,'' as item_cost_pri,'' as item_cost_cc,'' as item_gross_profit_pri,'' as item_gross_profit_cc ,'' as item_gross_profit_rate ,adjustment,sb.currency_id,sb.ex_rate";

                // Both branches produce columns with the same names, so the grid bindings and
                // CalTotal work either way.
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += ", currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new  ";
                    // For a document in the primary currency the exchange-rate label is empty.
                    // Otherwise it reads "1 <code> = <rate> <primary code>".
                    strSQL += ",if(sb.currency_id=" + MyClass.gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(sb.ex_rate, " + MyClass.gVar.SysPara.ExchangeRateDP.ToString() + ", " + MyClass.gFun.GetMySQLLocale() + "),' '," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is nonzero when the code and the symbol differ, so both are shown;
                    // when they are equal, only the code is shown.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // With multi-currency sales off, every row gets the primary currency's symbol
                    // and code as literals and a fixed rate of 1, and no currency table is joined.
                    strSQL += "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += "," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";

                }

                // 根据销售单的币种 设置 主币种货币符号
                strSQL += ",if(sb.currency_id=" + MyClass.gVar.PrimaryCurrency.CurrencyID.ToString() + ",0,1) as is_visible_pri_currency";
                // The primary currency's symbol and code are added as constant columns on every
                // row, so the bindings can show both currencies.
                strSQL += "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_pri ," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_pri ," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol_pri ";


                // Left joins keep a movement row even when it has no brand, unit or document
                // header; those columns then come back as NULL.
                strSQL += " from goods  inner join stock_io on goods.goods_id=stock_io.goods_id  left join brand on brand.brand_id=goods.brand_id  left join unit on unit.unit_id=stock_io.unit_id  left join sb on sb.sbid=stock_io.voucher_id ";

                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    // This join is added only when the multi-currency columns above reference the
                    // currency table.
                    strSQL += " left join currency on sb.currency_id=currency.row_id ";
                }

                // Only the owner ID and document ID are passed as parameters. Only movement rows
                // of voucher type 3 or 4 are included.
                string strWhere = " where stock_io.owner_id=@owner_id and stock_io.voucher_id=@sbid and  (stock_io.voucher_type_id=3 or stock_io.voucher_type_id=4)";

                strSQL += strWhere;

                // Sorting by row_id keeps the grid in the order the rows were recorded. The search
                // handler relies on this order for its row indexes.
                strSQL += " order by stock_io.row_id ";

                // Clear empties the rows but keeps the table, so a later Fill reuses the "data"
                // table and Tables[0] still points to it.
                mDataSet.Clear();


                MySqlCommand myCmd = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                myCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                myCmd.Parameters.AddWithValue("@sbid", strSBID);
                MySqlDataAdapter myAdp = new MySqlDataAdapter(myCmd);
                myAdp.Fill(mDataSet, "data");
                //数据绑定
                grd.ItemsSource = mDataSet.Tables[0].DefaultView;

                // 显示总行数
                txtTotalRows.Text = mDataSet.Tables[0].Rows.Count.ToString();

                // 获取币种
                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // The header shows the currency code from the first row only. An empty result
                    // leaves the box unchanged.
                    txtCurrencyCode.Text = mDataSet.Tables[0].Rows[0]["currency_code_new"].ToString();
                }


                // 计算转换不同币种金额
                CalTotal();

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        // 计算总计
        private void CalTotal()
        {
            int i;

            decimal dTotalQty = 0;
            decimal dSubTotal = 0;
            decimal dTatalRevenue = 0;
            decimal dTotalCost = 0;
            decimal dTotalGrossProfit = 0;
            decimal dGrossProfitRate = 0;
            decimal dExRate = 1;
            decimal dAdjustment = 0;

            bool blnVisible = false;
            bool blnHasMCurrency = false;

            string strCurrencySymbol;


            try
            {

                // 获取调价金额
                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // The adjustment is taken from the first row as a single value per document,
                    // and it stays 0 when there are no rows. decimal.Parse reads the formatted
                    // text, so it depends on the current culture accepting MySQL's separators.
                    dAdjustment = decimal.Parse(mDataSet.Tables[0].Rows[0]["adjustment"].ToString());
                }

                // 多币种
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    // 获取单据统一币种
                    MyClass.CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    // When the rows span several currencies, the totals loop sums the other pair
                    // of amount and cost values.
                    blnHasMCurrency = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;

                    // 判断是否的主币种
                    if (moCurrency.CurrencyID == MyClass.gVar.PrimaryCurrency.CurrencyID)
                    {
                        // blnVisible means the rows are already in the primary currency, so the
                        // loop uses a rate of 1 instead of each row's rate.
                        blnVisible = true;
                    }
                    else
                    {
                        blnVisible = false;
                    }
                }
                else // 单币种
                {
                    // In single-currency mode, moCurrency refers to the global primary currency
                    // object, so export sees the primary currency.
                    moCurrency = MyClass.gVar.PrimaryCurrency;

                    strCurrencySymbol = MyClass.gVar.PrimaryCurrency.CurrencySymbol;

                    blnVisible = true;
                    blnHasMCurrency = false;
                }

                // Each pass parses the formatted query text, writes the computed cost and profit
                // strings back into the same row, and adds to the totals.
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {

                    // 不需要转换汇率
                    if (blnVisible)
                    {
                        dExRate = 1;
                    }
                    else
                    {
                        dExRate = decimal.Parse(mDataSet.Tables[0].Rows[i]["ex_rate"].ToString());
                    }


                    // 计算商品金额
                    decimal dQty = MyClass.gFun.MyRound(decimal.Parse(mDataSet.Tables[0].Rows[i]["qty_new"].ToString()), MyClass.gVar.SysPara.QtyDP);
                    decimal dUnitCostPri = decimal.Parse(mDataSet.Tables[0].Rows[i]["avg_unit_cost_pri"].ToString());
                    decimal dUnitCostCC = MyClass.gFun.MyRound(dUnitCostPri / dExRate, MyClass.gVar.SysPara.UnitCostDP);
                    mDataSet.Tables[0].Rows[i]["avg_unit_cost_cc"] = MyClass.gFun.Thousands(dUnitCostCC, MyClass.gVar.SysPara.UnitCostDP);


                    decimal dAmountPri = decimal.Parse(mDataSet.Tables[0].Rows[i]["amount_new"].ToString());
                    decimal dAmountCC = MyClass.gFun.MyRound(dAmountPri * dExRate, MyClass.gVar.SysPara.AmountDP);

                    decimal dCostPri = MyClass.gFun.MyRound(dUnitCostPri * dQty, MyClass.gVar.SysPara.AmountDP);
                    decimal dCostCC = MyClass.gFun.MyRound(dUnitCostCC * dQty, MyClass.gVar.SysPara.AmountDP);

                    mDataSet.Tables[0].Rows[i]["item_cost_pri"] = MyClass.gFun.Thousands(dCostPri, MyClass.gVar.SysPara.AmountDP);
                    mDataSet.Tables[0].Rows[i]["item_cost_cc"] = MyClass.gFun.Thousands(dCostCC, MyClass.gVar.SysPara.AmountDP);

                    //计算毛利
                    decimal dItemGrossProfitPri = dAmountCC - dCostPri;
                    decimal dItemGrossProfitCC = dAmountPri - dCostCC;
                    mDataSet.Tables[0].Rows[i]["item_gross_profit_pri"] = MyClass.gFun.Thousands(dItemGrossProfitPri, MyClass.gVar.SysPara.AmountDP);
                    mDataSet.Tables[0].Rows[i]["item_gross_profit_cc"] = MyClass.gFun.Thousands(dItemGrossProfitCC, MyClass.gVar.SysPara.AmountDP);

                    // 计算毛利率
                    decimal dItemGrossProfitRate;
                    // This guard keeps a zero amount row, such as a free item, from dividing by
                    // zero; its rate is then shown as 0%.
                    if (dAmountPri != 0)
                    {
                        dItemGrossProfitRate = MyClass.gFun.MyRound(dItemGrossProfitCC / dAmountPri * 100, 2);
                    }
                    else
                    {
                        dItemGrossProfitRate = 0;
                    }
                    // The rate is rounded to 2 places and stored as text with a percent sign, such
                    // as "12.5%".
                    mDataSet.Tables[0].Rows[i]["item_gross_profit_rate"] = dItemGrossProfitRate.ToString() + "%";



                    // Quantities are summed after rounding, so the total matches the shown row
                    // values.
                    dTotalQty = dTotalQty + dQty;

                    if (blnHasMCurrency)
                    {
                        dSubTotal = dSubTotal + dAmountCC;
                        dTotalCost = dTotalCost + dCostPri;
                    }
                    else
                    {
                        dSubTotal = dSubTotal + dAmountPri;
                        dTotalCost = dTotalCost + dCostCC;
                    }

                }


                // 计总收入
                dTatalRevenue = dSubTotal + dAdjustment;
                // 计算总毛利
                dTotalGrossProfit = dTatalRevenue - dTotalCost;

                // 计算毛利率
                if (dTatalRevenue != 0)
                {
                    // Example: a subtotal of 1,000 with an adjustment of -50 gives revenue 950.
                    // With a cost of 600, gross profit is 350 and the rate is 350 / 950 * 100 =
                    // 36.84 after rounding at display.
                    dGrossProfitRate = dTotalGrossProfit / dTatalRevenue * 100;
                }
                else
                {
                    dGrossProfitRate = 0;
                }


                // Every amount box is prefixed with the currency symbol chosen above. Quantity and
                // rate boxes are not.
                txtTotalQty.Text = MyClass.gFun.Thousands(dTotalQty, MyClass.gVar.SysPara.QtyDP);
                txtSubtotal.Text = strCurrencySymbol + MyClass.gFun.Thousands(dSubTotal, MyClass.gVar.SysPara.AmountDP);
                txtAdjustment.Text = strCurrencySymbol + MyClass.gFun.Thousands(dAdjustment, MyClass.gVar.SysPara.AmountDP);
                txtTotalRevenue.Text = strCurrencySymbol + MyClass.gFun.Thousands(dTatalRevenue, MyClass.gVar.SysPara.AmountDP);
                txtTotalCost.Text = strCurrencySymbol + MyClass.gFun.Thousands(dTotalCost, MyClass.gVar.SysPara.AmountDP);
                txtTotalGrossProfit.Text = strCurrencySymbol + MyClass.gFun.Thousands(dTotalGrossProfit, MyClass.gVar.SysPara.AmountDP);
                txtGrossProfitRate.Text = MyClass.gFun.MyRound(dGrossProfitRate, 2).ToString() + "%";


            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        #endregion

        #endregion
        
        // 加载行时显示行号
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so the first row is labelled 1.
            e.Row.Header = (e.Row.GetIndex() + 1);  // 1 start
        }

        // 复制单元格
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            MyClass.sysFun.CopyGridCell(e, grd);
        }
        // 选择单元格
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Closes the shared small tooltip whenever the selection changes, so it does not
                // stay over the wrong cell.
                MyClass.gVar.SmallTooltip.IsOpen = false;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // An empty result shows a message instead of exporting. The finally block still
                // runs and resets the button and cursor.
                if (mDataSet.Tables[0].Rows.Count <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10638"));
                    return;
                }

                // The button is disabled and a wait cursor is shown while the export runs. The
                // finally block restores both even if the export throws.
                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // 导出到excel
                MyClass.ExcelHelper.ExportGrossProfitDetail(mDataSet, moCurrency, txtDocNo.Text, txtDocDate.Text
                    , txtCustomerCode.Text, txtCustomerName.Text, txtAdjustment.Text
                    , txtTotalRevenue.Text, txtTotalCost.Text, txtTotalGrossProfit.Text, txtGrossProfitRate.Text);


            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing the window discards the DataSet with it.
            this.Close();
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
        }


        // 当搜索条码框下,回车键时,查询商品
        private void txtGoodsCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    // Raising the button's Click event makes Enter follow the same search path as
                    // a mouse click.
                    btnSearchGoods.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        // 查询按钮
        private void btnSearchGoods_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                int i;
                // Trimming and lower-casing both sides makes the match case-insensitive and ignore
                // surrounding spaces.
                string strSearch = txtGoodsCode.Text.Trim().ToLower();


                // 检查商品
                if (strSearch.Length <= 0)
                {
                    // 搜索空行就不处理
                    return;
                }

                // 查找商品
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    // Matches any goods code that contains the search text, not only an exact
                    // code. Only the first match in row order is selected; for example "12" finds
                    // "A123" before "B120" if A123 comes first.
                    if (mDataSet.Tables[0].Rows[i]["goods_code"].ToString().ToLower().Contains(strSearch))
                    {
                        // 定位行
                        MyClass.sysFun.DatagridScrollIntoRow(grd, i, true);
                        // Stopping at the first match means a repeated search lands on the same
                        // row.
                        break;
                    }

                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }


    }

}
