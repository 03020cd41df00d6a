/*
 * Lists payment receipts in a paged grid, with running totals and a customer balance.
 * LoadDataFromDB builds one SQL query from the filter controls and loads every matching row into
 * mDataSet. ShowSummary then computes the overall total and sets mblnHasMultiCurrencyInDS, which
 * SummaryByCurrency reads, so these two must run in that order. ShowCurPage slices mDataSet in
 * memory for the current page and fills each shown row's permission columns the first time that
 * row is rendered. Row actions and double-click open receipt tabs through MainWindow.OpenTab, and
 * the customer combo box is filled lazily from a shared customer collection.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using seltalor.Model;

namespace seltalor.Finance
{
    public partial class PaymentReceiptList : UserControl
    {
        /// <summary>
        /// The current page is 1-based. The page size starts at the default and is overwritten from
        /// the page-size combo on each ShowCurPage call, so grd_LoadingRow numbers rows with the
        /// size last rendered.
        /// </summary>
        int mintCurPage = 1, mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Holds every row from the last search in table "Query", reached as Tables[0]. Paging
        /// slices this table without querying again. It stays null until the first load, and
        /// cboPageSize_SelectionChanged checks for that.
        /// </summary>
        DataSet mDataSet;
        /// <summary>
        /// Holds only the rows of the page now shown. CanEdit searches this table, so a receipt
        /// that is not on the visible page is treated as not editable.
        /// </summary>
        DataTable mdtblCurPage;
        /// <summary>
        /// ShowCurPage recomputes this with a floor of 1, even with no rows. For example, 45
        /// records at 20 per page give 45/20 = 2 with remainder 5, so 3 pages.
        /// </summary>
        int mintTotalPage; // = mintTotalRecords div mintPageSize + Math.Min(1,mintTotalRecords Mod mintPageSize)

        /// <summary>
        /// Set from the selected grid row in grd_SelectionChanged and reset to null when nothing is
        /// selected. Double-click opens the receipt id held here.
        /// </summary>
        string mstrRPID, mstrFromDocTypeID;
        /// <summary>
        /// The is_reserved value of the selected row's customer. Any non-zero value makes
        /// double-click do nothing.
        /// </summary>
        int mintIsReservedCustomer;
        /// <summary>
        /// The item source of cboCustomer. LoadCustomers fills it, and the key and mouse handlers
        /// search it.
        /// </summary>
        ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Keeps the last key event in the customer box so a mouse click on the box can replay the
        /// same filtering.
        /// </summary>
        KeyEventArgs mLastKeyEventSearchCustomer;
        /// <summary>
        /// Positional indexes into grd.Columns. They must match the column order in the markup, or
        /// Permission shows or hides the wrong column.
        /// </summary>
        const int INDEX_CURRENCY = 6;
        const int INDEX_EX_RATE = 7;
        const int INDEX_AMOUNT = 8;
        /// <summary>
        /// Filled by ShowSummary with the unified currency of the loaded rows, or set to the
        /// primary currency when multi-currency sales is off.
        /// </summary>
        CurrencyClass moCurrency = new CurrencyClass();
        /// <summary>
        /// ShowSummary writes this and SummaryByCurrency reads it, so LoadDataFromDB must call them
        /// in that order.
        /// </summary>
        bool mblnHasMultiCurrencyInDS;
        /// <summary>
        /// Cleared at the start of each load, so a search never adds new per-currency lines to the
        /// previous ones.
        /// </summary>
        List<PaymentSummaryModel> mlstSummaryByCurrency = new List<PaymentSummaryModel>();


        /// <summary>
        /// Any exception during setup is shown in a message box, and the control is still created,
        /// possibly with only some controls initialised.
        /// </summary>
        public PaymentReceiptList()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn(false);//因为，SendNotification中创建的用来发送 语音短信 的ADO.NET连接对象的ConnectionString里没有 AllowUserVariables=True，再打开这个连接对象时，去执行 设置@变量  会出错。为避免出错，先关闭掉连接对象
                InitCtrls();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        /// <summary>
        /// 数据回传接口
        /// </summary>
        /// <param name="strCustomerID"></param>
        public void ReceiveData(string strCustomerID, string strKeywords, string strFromDate)
        {
            // Lets another page pass in filters. Each argument is applied only when it is
            // non-null, and then a fresh search runs with blnNeedCloseCnn set to false.
            try
            {
                if(strCustomerID!=null)
                {
                    // Customers are loaded without forcing a reload before SelectedValue is set,
                    // so the given id has an item to match.
                    LoadCustomers(false);
                    cboCustomer.SelectedValue = strCustomerID;
                }
                if (strKeywords != null)
                {
                    txtKeywords.Text = strKeywords;
                }
                if (strFromDate != null)
                {
                    // The from date can only widen the range. It is applied when it is earlier
                    // than the current From date and ignored when the From picker is empty.
                    DateTime date = gFun.StrToDate(strFromDate);
                    if (dateVoucherFrom.SelectedDate.HasValue && date < dateVoucherFrom.SelectedDate.Value)
                    {
                        dateVoucherFrom.SelectedDate = date;
                    }
                }
                RefreshGrid(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the Add button to admins and to users with the receipt-add right. The
        /// exchange-rate column is visible only when multi-currency sales is enabled.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.ReceivePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }

            if (gVar.SysPara.EnableMCurrencySales)
            {
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Visible;
            }
            else
            {
                grd.Columns[INDEX_EX_RATE].Visibility = Visibility.Collapsed;
            }

        }
        private void InitCtrls()
        {
            try
            {
                // sysFun.NeedReloadCS is asked only when the flag is not already set, so a reload
                // that is already pending is never cleared here.
                if (!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

                PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, -1,null,true,false);
                EmployeeClass.cboLoadEmployee(cboPayee, -1, null, true, true, true, false, false, false, true);
                // Defaults the From date to the first day of the month six months back. For
                // example, on the 15th, AddMonths(-6) keeps the 15th and AddDays(1 - 15) moves
                // back 14 days to the 1st.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);
                // The page-size combo starts from this user's saved setting for this list, falling
                // back to the default page size.
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT_LIST, "PAGE_SIZE", MyClass.gConst.DEFAULT_PAGE_SIZE.ToString()), 500);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Every search restarts at page 1, because the previous page number may not exist in the
        /// new result.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            try
            {
                mintCurPage = 1;
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB(bool blnNeedCloseCnn=true)
        {
            string strSQL;
            string strBlendInCustomerIDForKeywords = "";
            string strFilterString = "";

            try
            {
                // The per-currency summary is cleared and hidden before querying, so a failed load
                // does not leave the previous figures on screen.
                mlstSummaryByCurrency.Clear();
                itemsSummaryByCurrency.ItemsSource = null;
                scrSummaryByCurrency.Visibility = Visibility.Collapsed;

                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                mDataSet = new DataSet();
                // Keywords are trimmed and lower-cased once and reused in every LIKE clause below.
                string strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length>0)
                {
                    // Customers whose contact information matches the keywords are resolved to an
                    // id list, which is appended later as an IN clause.
                    strBlendInCustomerIDForKeywords = sysFun.GetAllCustomerIDByContactInfo(strKeywords);
                }

            
                // DISTINCT is needed because the join on receive_payement_vs_invoice can repeat a
                // receipt once per linked row. The selected columns come only from one-to-one
                // joins, so the repeated rows are identical and collapse into one.
                strSQL = "select distinct receipt.*,receipt.description as desc_new,concat_ws('-', receipt_id,from_doc_type) as receipt_id_and_from_doc_type ";
                //整合来源单据类型
                strSQL = strSQL +  ",(case when receipt.from_doc_type=23 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20412"))
                    + " when receipt.from_doc_type=3 then " + gFun.SngQuote(sysFun.GetSBName())
                    + " when receipt.from_doc_type=4 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20416")) + " else " + gFun.SngQuote("") + " end ) as source_from ";
                // Dates are formatted in SQL. ShowCurPage later rewrites voucher_date_new to the
                // local short-date format.
                strSQL = strSQL +  ",DATE_FORMAT(receipt.voucher_date, '%Y-%m-%d')  as voucher_date_new "
                + ",DATE_FORMAT(receipt.account_period, '%Y-%m') as account_period_new ";
                // payment_new is a string formatted with AmountDP decimals and the MySQL locale.
                // ShowSummary and SummaryByCurrency parse it back into a decimal.
                strSQL = strSQL +  ",FORMAT(receipt.total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale() + ") as payment_new" +
                    ",settlement_account.account_name as payment_mode ";
                strSQL = strSQL +  ",customer_supplier.is_reserved ";
                // customer_name is replaced by language text when is_reserved is 1 or 2, and is
                // the stored name otherwise.
                strSQL = strSQL + ",(case when customer_supplier.is_reserved=2 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10518")) +
                    " when customer_supplier.is_reserved=1 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10519")) +
                    " else customer_supplier.cs_name end) as customer_name ";
                strSQL = strSQL +  ",customer_supplier.cs_code ";

                // These are placeholder permission columns. ShowCurPage overwrites them for each
                // row whose is_updated_right is 0 and then sets that flag to 1, so each row is
                // computed once per load.
                strSQL += ",1 as has_right_view,0 as has_right_edit,0 as has_right_delete, 0 as is_updated_right ";

                strSQL += ",payee.fullname as payee_name,prepare_person.fullname as prepared_by_name,modify_person.fullname as modified_by_name";

                // currency_id is selected in both branches because SummaryByCurrency groups rows
                // by it.
                strSQL += ",receipt.currency_id ";
                // With multi-currency purchase enabled, the currency columns come from the joined
                // currency table. ex_rate_new is an empty string for the primary currency and
                // otherwise reads "1 <code> = <rate> <primary code>", with the rate formatted to
                // ExchangeRateDP decimals.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += ",currency.currency_symbol as currency_symbol_new,currency.currency_code as currency_code_new ";
                    strSQL += ",if(receipt.currency_id=" + gVar.PrimaryCurrency.CurrencyID.ToString() + ",'',Concat('1 ',currency.currency_code,' = ', FORMAT(receipt.ex_rate, " + gVar.SysPara.ExchangeRateDP.ToString() + ", " + gFun.GetMySQLLocale() + "),' '," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + ")) as ex_rate_new ";
                    // STRCMP is non-zero when the code and symbol differ, giving "code symbol".
                    // When they are equal, the code is followed by a single space.
                    strSQL += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // Without multi-currency, every row gets the primary currency's symbol and
                    // code as constants, and ex_rate_new is 1.
                    strSQL += ","+gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol)+ " as currency_symbol_new " ;
                    strSQL += "," +  gFun.SngQuote(gVar.PrimaryCurrency.CurrencyCode) + " as currency_code_new ";
                    strSQL += ",1 as ex_rate_new ";
                    strSQL += "," + gFun.SngQuote(CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol";
                }

                // Left joins keep receipts that have no customer, payee, user, invoice link or
                // settlement account.
                strSQL += " from receipt "
                + " left join customer_supplier on customer_supplier.row_id=receipt.customer_id "
                + " left join employee as payee on payee.row_id=receipt.payee_id "
                + " left join user as prepare_person on prepare_person.user_id=receipt.created_by "
                + " left join user as modify_person on modify_person.user_id=receipt.modified_by "
                + " left join receive_payement_vs_invoice on receive_payement_vs_invoice.rpid=receipt.receipt_id "
                + " left join sb on sb.sbid=receive_payement_vs_invoice.sbid "
                + " left join settlement_account on settlement_account.account_id=receipt.payment_mode_id ";
                // The currency join must be added under the same condition as the currency columns
                // above, or the query refers to a table that is not joined.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    strSQL += " left join currency on receipt.currency_id=currency.row_id ";
                }
                // Every filter after this point starts with " and", so all of them narrow this
                // owner condition.
                strSQL = strSQL + "  where receipt.owner_id=" + gVar.gstrOwnerID; //根据Owner_ID过滤

                //根据关键字,查询
                if (strKeywords.Length > 0)
                {
                    // The keyword ORs are enclosed in one parenthesised group so they cannot
                    // bypass the owner filter.
                    strFilterString = " and (receipt.voucher_no like " + gFun.SqlLike(strKeywords);
                    strFilterString = strFilterString + " or  sb.invoice_no like " + gFun.SqlLike(strKeywords);
                    strFilterString = strFilterString + " or  sb.voucher_no like " + gFun.SqlLike(strKeywords)
                        + " or receipt.description like " + gFun.SqlLike(strKeywords)
                        + " or customer_supplier.cs_code like " + gFun.SqlLike(strKeywords)
                        + " or customer_supplier.cs_name like " + gFun.SqlLike(strKeywords);
                    if (strBlendInCustomerIDForKeywords.Length>0)
                    {
                        strFilterString = strFilterString + " or receipt.customer_id in (" + strBlendInCustomerIDForKeywords + ")";
                    }
                    strFilterString = strFilterString + ")";
                }

                //根据客户名称,查询
                if ((cboCustomer.SelectedValue != null && cboCustomer.Text.Trim().Length > 0))
                {
                    // This runs only when a value is selected and the text is non-empty, so
                    // clearing the text drops the customer filter even if SelectedValue remains.
                    strFilterString = strFilterString + " and receipt.customer_id=" + cboCustomer.SelectedValue.ToString();
                }

                //根据付款方式, 查询
                if(cboPaymentMode.SelectedValue!=null)
                {
                    strFilterString = strFilterString + " and receipt.payment_mode_id=" + cboPaymentMode.SelectedValue.ToString();
                }

                //根据收款人, 查询
                if (cboPayee.SelectedValue != null)
                {
                    string strPayeeID = cboPayee.SelectedValue.ToString();
                    strFilterString = strFilterString + " and receipt.payee_id=" + strPayeeID;
                }

                //根据单据日期, 查询
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    // Both date bounds are inclusive, and each applies only when its picker has a
                    // date.
                    strFilterString += " and receipt.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strFilterString += " and receipt.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (strFilterString.Length > 0)
                {
                    strSQL += strFilterString;
                }
                // Newest first. The receipt_id tiebreak keeps rows within one day in a stable
                // order, so page slices stay consistent.
                strSQL += " order by receipt.voucher_date desc,receipt.receipt_id desc ";

                // Uses the shared application connection with the configured command timeout.
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                MySqlDataAdapter mSDA = new MySqlDataAdapter(cmd);
                // "Query" is the only table filled, which is why other methods use Tables[0].
                mSDA.Fill(mDataSet, "Query");

                // ShowSummary must run first because it sets mblnHasMultiCurrencyInDS, which
                // SummaryByCurrency checks.
                ShowSummary();
                SummaryByCurrency();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Groups all loaded rows, not just the current page, by currency_id. For each group it
        /// takes the code, symbol and rate text from the first row and sums payment_new. It does
        /// nothing when the loaded rows use only one currency.
        /// </summary>
        void SummaryByCurrency()
        {
            try
            {
                if(!mblnHasMultiCurrencyInDS)
                {
                    return;
                }
                IEnumerable<IGrouping<object, DataRow>> listQuery = from r in mDataSet.Tables[0].Rows.Cast<DataRow>()
                                                                    group r by r["currency_id"];
                foreach (var query in listQuery)
                {
                    string strCurrencyID = query.Key.ToString();
                    string strCurrencyCode = query.First()["currency_code_new"].ToString();
                    string strCurrencySymbol = query.First()["currency_symbol_new"].ToString();
                    string strExRate = query.First()["ex_rate_new"].ToString();
                    // Amounts are summed in their own currency here, with no exchange-rate
                    // conversion, unlike ShowSummary.
                    decimal decTotalAmount = query.Sum(r => Convert.ToDecimal(r["payment_new"]));
                    mlstSummaryByCurrency.Add(new PaymentSummaryModel() { CurrencySymbol = strCurrencySymbol,CurrencyCode= strCurrencyCode, TotalPayment= gFun.Thousands(decTotalAmount,gVar.SysPara.AmountDP) ,ExchangeRate=strExRate});
                }
                // Binding and showing the panel happen only after every group is added, so a parse
                // failure leaves it hidden.
                itemsSummaryByCurrency.ItemsSource = mlstSummaryByCurrency;
                scrSummaryByCurrency.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows one grand total in a single currency. When rows use several currencies, each
        /// amount is multiplied by its own rate, rounded to ExchangeRateDP, and rounded to AmountDP
        /// before adding. For example, 100 at rate 6.5 plus 50 at rate 1 gives 650 + 50 = 700.
        /// </summary>
        void ShowSummary()
        {
            int i;
            decimal decExRate, decAmount, decTmp;
            try 
            {
                string strCurrencySymbol, strCurrencyCode;
                bool blnHasMultiCurrency;
                if(gVar.SysPara.EnableMCurrencySales)
                {
                    // moCurrency is passed by ref and filled with the unified currency and the
                    // flag telling whether several currencies appear.
                    CurrencyClass.GetUnifiedCurrencyFromDataSet(ref moCurrency, mDataSet);
                    blnHasMultiCurrency = moCurrency.HasMultiCurrenciesInQuery;
                    strCurrencySymbol = moCurrency.CurrencySymbol;
                    strCurrencyCode = moCurrency.CurrencyCode;
                }
                else
                {
                    // Here moCurrency is assigned the shared primary-currency object itself.
                    moCurrency = gVar.PrimaryCurrency;
                    strCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    strCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    blnHasMultiCurrency = false;
                }
                mblnHasMultiCurrencyInDS = blnHasMultiCurrency;

                decTmp = 0;
                // The loop covers every loaded row, so the total reflects the whole search and not
                // only the visible page.
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (gVar.SysPara.EnableMCurrencySales)
                        decExRate = gFun.MyRound(decimal.Parse( mDataSet.Tables[0].Rows[i]["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);
                    else decExRate = 1;
                    decAmount = decimal.Parse(mDataSet.Tables[0].Rows[i]["payment_new"].ToString());
                    if (blnHasMultiCurrency)
                    {
                        // Rates are applied only when currencies are mixed. With one currency, the
                        // raw amounts are already in that currency.
                        decAmount = decAmount * decExRate;
                    }
                    // Each row is rounded before adding, so the total equals the sum of the
                    // displayed row amounts.
                    decTmp = decTmp + gFun.MyRound(decAmount, gVar.SysPara.AmountDP);
                }

                txtCurrencyCodeTotal.Text = strCurrencyCode;
                txtTotalPaid.Text = strCurrencySymbol+ gFun.Thousands(decTmp, gVar.SysPara.AmountDP);
                // The balance panel is visible only when a customer is selected, and its text is
                // then filled from CSClass.GetTotalDue for that customer.
                SetVisibleBalanceDue();
                if (cboCustomer.SelectedValue != null)
                {
                    txtBalanceDue.Text = strCurrencySymbol + CSClass.GetTotalDue(cboCustomer.SelectedValue.ToString());
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets only the keyword and date filters and does not rerun the search. The customer,
        /// payment mode and payee filters are left unchanged.
        /// </summary>
        void ClearCtrls()
        {
            try
            {

                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate =  null;
                dateVoucherTo.SelectedDate =  null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show the absolute record number. For example, page 3 at 20 per page and
            // index 4 gives 4 + 1 + 2 × 20 = 45.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The grid is disabled while the tab opens so a second click cannot start another
                // open. finally re-enables it even if opening fails.
                grd.IsEnabled = false;
                // The image's Tag holds the receipt id of its row.
                string rid = (sender as Image).Tag.ToString();
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, MyClass.gConst.OP_TYPE_VIEW, rid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same pattern as the view icon, but it opens the receipt in edit mode.
                grd.IsEnabled = false;
                string rid = (sender as Image).Tag.ToString();
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, MyClass.gConst.OP_TYPE_EDIT, rid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;
            }

        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string rid;
            string strVoucherNo;
            string strSQL;
            int intDocType = -1, intDocID = -1;
            MySqlDataReader mySQLReader = null;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // The receipt id comes from the delete icon's Tag.
                rid = (sender as Image).Tag.ToString();

                //1,先取出 Voucher No,并检查关联的来源单据
                strSQL = "select from_doc_type,from_doc_id,voucher_no from receipt where receipt_id=@receipt_id";
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@receipt_id", rid);
                // The source document type, id and voucher number are read before deleting,
                // because DeleteReceivePayment needs the source document, and the voucher number
                // appears in the confirmation.
                mySQLReader = cmd.ExecuteReader();
                if (mySQLReader.Read())
                {
                    strVoucherNo = mySQLReader["voucher_no"].ToString();
                    intDocType = int.Parse(mySQLReader["from_doc_type"].ToString());
                    intDocID = int.Parse(mySQLReader["from_doc_id"].ToString());
                }
                else
                {
                    // If the receipt no longer exists, the method returns quietly. finally still
                    // resets the cursor and closes the reader.
                    return;
                }

                if (mySQLReader != null && !mySQLReader.IsClosed)
                {
                    // The reader is closed before the dialog and the delete, because a MySQL
                    // connection cannot run another command while a data reader is open on it.
                    mySQLReader.Close();
                }

                //2,删除单据
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30053") + "\n" + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Follow-up work happens only if the delete reports success. A false result
                    // leaves the grid and the flags unchanged.
                    if (DeleteClass.DeleteReceivePayment(rid, intDocType, intDocID))
                    {
                        //通知其它有关联的页面,更新数据.
                        gVar.NeedRefreshInvoiceList = true;
                        // These shared flags make other open pages reload when they next check
                        // them.
                        gVar.NeedRefreshPaymentSB = true;
                        gVar.NeedRefreshReceiveItemsQuery = true;
                        gVar.NeedRefreshStatement_CustomerStatement = true;
                        gVar.NeedRefreshData_CustomerDue = true;

                        // RefreshGrid reloads and returns to page 1, because the current page may
                        // no longer exist after a row is removed.
                        RefreshGrid();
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
                Mouse.OverrideCursor = null;
                if (mySQLReader != null && !mySQLReader.IsClosed)
                {
                    mySQLReader.Close();
                }
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage is at least 1 after any ShowCurPage call, so this never asks for page
            // 0 once data is loaded.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // The page moves back only when above 1. A value below 1 is only clamped and not
            // redrawn.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page, the value is clamped without redrawing. Otherwise the page
            // advances by one.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow win = (MainWindow)Window.GetWindow(this);
                win.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, MyClass.gConst.OP_TYPE_ADD);
            }
            catch(Exception ex )
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising the button's Click event makes Enter follow exactly the same path as
                // clicking Search.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Does a linear scan of the current page's table by receipt_id and returns true only when
        /// has_right_edit is 1. It returns false when the id is not on the page or a value fails to
        /// parse.
        /// </summary>
        private bool CanEdit(string strRowID,bool blnShowMsg=true)
        {
            bool blnCanEdit = false;
            try
            {
                int i;
                int intRowID = int.Parse(strRowID);
                for (i = 0; i < mdtblCurPage.Rows.Count; i++)
                {

                    if (int.Parse(mdtblCurPage.Rows[i]["receipt_id"].ToString()) == intRowID)
                    {
                        blnCanEdit = int.Parse(mdtblCurPage.Rows[i]["has_right_edit"].ToString()) == 1;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnCanEdit;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens without a selection or for rows whose customer is reserved.
                if (mstrRPID==null)
                {
                    return;
                }
                if (mintIsReservedCustomer>0)
                {
                    return;
                }

                grd.IsEnabled = false;
                MainWindow win = (MainWindow)Window.GetWindow(this);
                // Users with edit rights on the row get an edit tab, and all others get a view
                // tab.
                if (CanEdit(mstrRPID, false))
                {
                    win.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, MyClass.gConst.OP_TYPE_EDIT, mstrRPID);
                }
                else//没有权限编辑
                {
                    win.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, MyClass.gConst.OP_TYPE_VIEW, mstrRPID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                grd.IsEnabled = true;

            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the tooltip shared across the application when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When another page has flagged this list as stale, it is reloaded on load.
                // ShowCurPage clears the flag in its finally block.
                if (gVar.NeedRefreshReceivePaymentQuery)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;
                if(grd.SelectedItem!=null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    // The row's id, source type and reserved flag are cached for double-click.
                    // int.Parse requires is_reserved to be non-null.
                    mstrRPID = drv.Row["receipt_id"].ToString();
                    mstrFromDocTypeID = drv.Row["from_doc_type"].ToString();
                    mintIsReservedCustomer = int.Parse(drv.Row["is_reserved"].ToString());
                }
                else
                {
                    mstrRPID = null;
                    mstrFromDocTypeID =null;
                    mintIsReservedCustomer = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        void LoadCustomers(bool blnShowWaitCursors,bool blnReloadData=false)
        {
            try
            {
                // The wait cursor is optional so callers that set their own cursor are not
                // disturbed. finally clears it only when this method set it.
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                // The combo's collection is refreshed, and the refresh flag cleared, only when the
                // shared customer load succeeds.
                if(sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, true, false, true);
                    gVar.NeedRefreshCustomer_ReceivePaymentQuery = false;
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
        /// Enter with a selected, matching customer starts a search. Enter with an unmatched or
        /// unselected entry, or any key that leaves the text empty, filters the dropdown instead.
        /// Other keys while text is present do nothing here.
        /// </summary>
        void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnActionInTextChanged = false;
            try
            {
                mLastKeyEventSearchCustomer = e;

                if (e.Key == Key.Return)
                {
                    //检查输入的客户名称是否匹配
                    bool blnTextMatch=sysFun.cboCSTextMatch(sender, mcolCustomers);
                    if((sender as ComboBox).SelectedValue==null||blnTextMatch==false)
                    {
                        blnActionInTextChanged = true;
                    }
                    else if(blnTextMatch)//自动点击“搜索”按钮
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnActionInTextChanged = true;
                }
                else
                {
                    blnActionInTextChanged = false;
                }

                //手动搜索下拉框
                if (blnActionInTextChanged)
                {
                    // Customers are loaded on first use, then filtered only when the collection
                    // has items.
                    if (mcolCustomers.Count == 0)
                    {
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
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
        /// <summary>
        /// Reloads customers when either collection is empty or a refresh flag is set.
        /// </summary>
        void SetcboCustomerItemsSource()
        {
            try
            {
                if (gVar.gcolCustomers.Count == 0 || mcolCustomers.Count==0 || gVar.NeedRefreshCustomer_ReceivePaymentQuery || gVar.NeedReloadCustomerComboBox)
                {
                    LoadCustomers(true,gVar.NeedReloadCustomerComboBox);               
                }
                // ItemsSource is bound only when unbound, or when there are no items and no text,
                // so a filtered list or typed text is not reset.
                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count== 0 && cboCustomer.Text.Trim().Length<=0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        

        void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SetcboCustomerItemsSource();

                //用来解决：如果机器里按给了 回车，则筛选后的项目自动列出来了。
                if (cboCustomer.SelectedValue==null && mLastKeyEventSearchCustomer != null && mLastKeyEventSearchCustomer.Key != Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        void SetVisibleBalanceDue()
        {
            // Ties the balance panel to whether a customer is selected. ShowSummary calls this
            // after each load.
            if (cboCustomer.SelectedValue == null)
            {
                spBalanceDue.Visibility = Visibility.Collapsed;
            }
            else
            {
                spBalanceDue.Visibility = Visibility.Visible;
            }
        }
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The balance is hidden whenever the customer changes, because the shown figure
            // belongs to the previous customer until the next search.
            spBalanceDue.Visibility = Visibility.Collapsed;
        }
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing opens the dropdown so the filtered matches are visible as the user types.
            if (!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the first load there is nothing to page, so the change is ignored and not
            // saved.
            if (mDataSet == null)
            {
                return;
            }
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // The chosen size is saved per user for this list and read again by InitCtrls.
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT_LIST, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        /// <summary>
        /// Computes the page size and page count, clamps the requested page, sets the navigation
        /// buttons, fills permissions for the rows in the page range, then binds a slice of
        /// mDataSet to the grid.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int i, intFrom, intTo, intPageSize, intTotalRecords;

                #region //1,计算每页显示条数,及总页数 
                // Without a selected size, the default is used, and mintPageSize is updated to
                // match for row numbering.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;

                intTotalRecords = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);
                mintTotalPage = intTotalRecords / intPageSize;


                // Any remainder adds one partial page.
                if (intTotalRecords % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                // With zero records there is still one empty page, so the page label reads "1 /
                // 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                //////1.1 当前页不能小于0
                if (intCurPage < 1)
                {
                    // Out-of-range requests are clamped, so callers may pass any page number.
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // With one page, all four navigation buttons are hidden. Otherwise, the First and
                // Prev buttons show only after page 1, and the Next and Last buttons show only
                // before the last page.
                if (mintTotalPage <= 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else if (intCurPage == 1)
                {
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else if (intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                else//(intCurPage >= mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                //计算指定页的数据范围
                intFrom = intPageSize * (intCurPage - 1);
                // intFrom is the zero-based index of the page's first row.
                if (intFrom < 0)
                {
                    intFrom = 0;
                }
                // Example: 45 rows at 20 per page on page 3 give intFrom 40 and intTo 59, which is
                // clamped to 44. With zero rows, intTo is -1 and the loop below does not run.
                intTo = intFrom + intPageSize - 1;
                if (intTo > intTotalRecords - 1)
                {
                    intTo = intTotalRecords - 1;
                }
                #endregion
                //刷新数据前,各项按钮如何显示
                int intCanVoid = 1;

                // These defaults are overwritten for every row that the loop processes.
                int intCanEdit = 0;
                int intCanDelete = 0;

                // Permissions are computed only for rows in the page range, so rows are processed
                // as pages are first viewed.
                for (i = intFrom; i <= intTo; i++)
                {
                    // Rows already processed are skipped, so their rights and reformatted dates
                    // are not computed again.
                    if (int.Parse(mDataSet.Tables[0].Rows[i]["is_updated_right"].ToString()) == 0)
                    {
                        int intIsReserved = int.Parse(mDataSet.Tables[0].Rows[i]["is_reserved"].ToString());

                        intCanVoid = 0;
                        intCanEdit = 0;
                        intCanDelete = 0;

                        // Rows with a reserved customer get no rights at all, not even view.
                        if (intIsReserved == 0)
                        {
                            intCanVoid = 1;

                            // Admins may edit and delete every non-reserved row.
                            if (gVar.gUser.IsAdmin == 1)
                            {
                                intCanEdit = 1;
                                intCanDelete = 1;
                            }
                            else
                            {
                                intCanEdit = 0;
                                intCanDelete = 0;
                                // The creator of a receipt may edit or delete it according to
                                // their receipt edit and delete rights.
                                if (int.Parse(mDataSet.Tables[0].Rows[i]["created_by"].ToString()) == gVar.gUser.UserID)
                                {
                                    if (gVar.gUser.ReceivePaymentEdit == 1)
                                    {
                                        intCanEdit = 1;
                                    }
                                    if (gVar.gUser.ReceivePaymentDelete == 1)
                                    {
                                        intCanDelete = 1;
                                    }
                                }
                                else if (gVar.gUser.EditOtherVoucher == 1)
                                {
                                    // For receipts created by others, the same edit and delete
                                    // rights apply only with the right to edit other users'
                                    // vouchers.
                                    if (gVar.gUser.ReceivePaymentEdit == 1)
                                    {
                                        intCanEdit = 1;
                                    }
                                    if (gVar.gUser.ReceivePaymentDelete == 1)
                                    {
                                        intCanDelete = 1;
                                    }
                                }
                            }
                        }

                        // has_right_view takes the value computed as intCanVoid.
                        mDataSet.Tables[0].Rows[i]["has_right_view"] = intCanVoid;
                        mDataSet.Tables[0].Rows[i]["has_right_edit"] = intCanEdit;
                        mDataSet.Tables[0].Rows[i]["has_right_delete"] = intCanDelete;
                        mDataSet.Tables[0].Rows[i]["is_updated_right"] = 1;
                        // The date string from SQL is reparsed and written back in the local
                        // short-date format. The is_updated_right guard keeps it from being
                        // reparsed on later views.
                        mDataSet.Tables[0].Rows[i]["voucher_date_new"] = gFun.StrToDate(mDataSet.Tables[0].Rows[i]["voucher_date_new"].ToString()).ToShortDateString();
                    }
                }

                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // The slice starts at intFrom and holds at most mintPageSize rows, and the
                    // grid binds to its default view.
                    mdtblCurPage = gFun.DataTablePaging(mDataSet.Tables[0], intFrom, mintPageSize);
                    grd.ItemsSource = mdtblCurPage.DefaultView;
                }
                else
                {
                    // An empty result clears the grid instead of leaving the previous rows.
                    grd.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The refresh flag is cleared even if rendering fails, so uc_Loaded does not retry
                // on every load.
                gVar.NeedRefreshReceivePaymentQuery = false;
            }
        }
    }
}
