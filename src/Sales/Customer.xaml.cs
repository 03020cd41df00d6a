/*
 * Shows the current owner's customers (customer_supplier rows with type 1 that are not reserved)
 * in a paged WPF grid, with keyword and combo-box filters, row view/edit/delete, batch delete,
 * import and Excel export. LoadDataFromDB builds the filtered query from the controls, keeps it
 * without its limit clause in mstrSqlWithoutLimit, counts the matches into mintTotal and fills
 * mDataSet with one page through MakeDataSet. BuildDataForPaging reuses that stored query with a
 * new offset, and ShowCurPage turns mintTotal and mintPageSize into a page count, clamps
 * mintCurPage and binds the grid. A full load has to run before paging or exporting, since both
 * rely on mstrSqlWithoutLimit and mintTotal from it. Dialogs and other screens ask for a reload
 * through shared flags in MyClass.gVar, which are checked after the dialog closes or when the
 * control loads.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace seltalor.Sales
{
    public partial class Customer : UserControl
    {

        /// <summary>
        /// Every row of the filtered query with no limit, used only by the export. LoadDataFromDB
        /// sets it to null, and btnExport_Click fills it on first use, so an export reflects the
        /// filters from the last full load.
        /// </summary>
        private DataSet mDataSetAll = null;
        /// <summary>
        /// Holds only the current page in a table named "data". The grid binds to the DefaultView
        /// of its first table, and the per-row is_checked column behind the selection check boxes
        /// lives here.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// Current page, counted from 1. ShowCurPage clamps it into 1..mintTotalPage each time it
        /// draws.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Page count worked out by ShowCurPage from mintTotal and mintPageSize. It is never below
        /// 1 after that call.
        /// </summary>
        private int mintTotalPage = 0;
        /// <summary>
        /// Rows per page. It is used as a divisor in the paging arithmetic and as the limit count,
        /// so it has to stay above zero. InitCtrls replaces it with the value chosen in
        /// cboPageSize.
        /// </summary>
        private int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Number of distinct customers that match the filters, from the count query in
        /// LoadDataFromDB. It is also written to txtTotalRecords, which the export checks.
        /// </summary>
        private int mintTotal = 0;
        /// <summary>
        /// Stays true until UserControl_Loaded runs. While it is true, cboPageSize_SelectionChanged
        /// ignores selection changes, so setting up the combo box does not trigger a page query.
        /// </summary>
        Boolean mblnFirstTimeLoad = true;
        /// <summary>
        /// Set once the category combo box has been filled, so the query runs only on the first
        /// mouse press that succeeds.
        /// </summary>
        private bool mblnAlreadyLoadCategory = false;
        /// <summary>
        /// row_id of the selected grid row, or null when no row is selected. grd_SelectionChanged
        /// sets it and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrCustomerID = null;
        /// <summary>
        /// The full select with its from and where clauses but no limit. Paging and export reuse
        /// it, so they follow the filters of the last LoadDataFromDB and not the current contents
        /// of the filter controls.
        /// </summary>
        private string mstrSqlWithoutLimit = null;
        /// <summary>
        /// has_right_edit of the selected row, or 0 when no row is selected.
        /// </summary>
        private int mintHasRightEdit = 0;

        /// <summary>
        /// Positions in grd.Columns that InitCtrls shows or hides. They have to match the column
        /// order declared in the XAML.
        /// </summary>
        private const int INDEX_CHECKBOX = 0;
        private const int INDEX_PAYMENT_TERMS = 4;
        private const int INDEX_CURRENCY = 6;
        private const int INDEX_DELIVERY_WAY = 9;
        /// <summary>
        /// Wraps progressBar.SetValue, so ShowProgressBar can set the bar's value through the
        /// Dispatcher. The field is static, so it holds the delegate created by the latest
        /// InitCtrls.
        /// </summary>
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private static UpdateProgressBarDelegate mDelegateProgressBar;
        /// <summary>
        /// InitCtrls has to run before the first load, because it sets mintPageSize and the column
        /// visibility. RefreshGrid gets false because the connection was closed just above, so
        /// LoadDataFromDB does not close it a second time.
        /// </summary>
        public Customer()
        {
            try
            {
                InitializeComponent();

                MyClass.MysqlClass.CloseCnn();

                InitCtrls();
                RefreshGrid(false);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Both handlers recount every row instead of adding or subtracting one. The total stays
        /// right even when CheckAll changes many rows at once.
        /// </summary>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTotalChecked.Text = GetTotalChecked().ToString();
        }

        /// <summary>
        /// Writes 1 or 0 into is_checked on each row of the current page. When checking, the total
        /// shown is simply the row count, so the rows are not counted one by one. Only the loaded
        /// page is affected, never customers on other pages.
        /// </summary>
        private void CheckAll(bool blnIsCheck)
        {
            try
            {
                int i, intIsChecked, intTotalChecked;
                if (blnIsCheck)
                {
                    intIsChecked = 1;
                    intTotalChecked = mDataSet.Tables[0].Rows.Count;
                }
                else
                {
                    intIsChecked = 0;
                    intTotalChecked = 0;
                }

                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    mDataSet.Tables[0].Rows[i]["is_checked"] = intIsChecked;
                }

                txtTotalChecked.Text = intTotalChecked.ToString();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Counts the rows on the current page whose is_checked parses to 1. If a value fails to
        /// parse, the message is shown and the count reached so far is returned.
        /// </summary>
        private int GetTotalChecked()
        {
            int i, intRetVal = 0;
            try
            {
                for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (int.Parse(mDataSet.Tables[0].Rows[i]["is_checked"].ToString()) == 1)
                    {
                        intRetVal += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return intRetVal;
        }
        /// <summary>
        /// Deletes every checked customer on the current page inside one transaction. Customers
        /// that are still in use are skipped and counted. The rest are joined into a
        /// comma-separated id list and passed to the delete routine together with the transaction.
        /// The transaction is committed only when that routine reports more than zero deleted
        /// records; otherwise it is rolled back in the finally block.
        /// </summary>
        private void btnDeleteInBatch_Click(object sender, RoutedEventArgs e)
        {
            int i;
            int intDeleteRecords = 0, intTotalChecked = 0, intCustomerInUsing = 0;
            string strCustomerID;
            string strCustomerIDs = "";
            string strMsg;
            bool blnCommit = false;
            MySqlTransaction tn = null;
            try
            {
                intTotalChecked = GetTotalChecked();
                if (intTotalChecked <= 0)
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11092"));
                    return;
                }

                // The count shown for confirmation is every checked row, including rows that are
                // later skipped because they are in use.
                if (System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11093") + "\n" + MyClass.gFun.ReadTextFromLanguage("10160") + intTotalChecked.ToString(), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The transaction starts before the loop, so every path after this point
                    // reaches the commit-or-rollback in the finally block.
                    tn = MyClass.MysqlClass.Connection.BeginTransaction();
                    for (i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                    {
                        if (int.Parse(mDataSet.Tables[0].Rows[i]["is_checked"].ToString()) == 1)
                        {
                            strCustomerID = mDataSet.Tables[0].Rows[i]["row_id"].ToString();
                            // Passing false keeps IsUsingCustomer quiet here. The skipped rows are
                            // reported together at the end through intCustomerInUsing.
                            if (MyClass.CSClass.IsUsingCustomer(strCustomerID, false))
                            {
                                intCustomerInUsing += 1;
                                continue;
                            }
                            // The comma goes between ids, never in front of the first one. For ids
                            // 7 and 12 the list becomes "7,12".
                            if (strCustomerIDs.Length > 0)
                            {
                                strCustomerIDs += ",";
                            }
                            strCustomerIDs += strCustomerID;
                        }
                    }

                    // Returning here still runs the finally block, and because blnCommit is false
                    // it rolls back the open transaction.
                    if (strCustomerIDs.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11094"));
                        return;
                    }
                    intDeleteRecords = MyClass.DeleteClass.ExecDeleteCustomerProess(tn, strCustomerIDs);
                    if (intDeleteRecords > 0)
                    {
                        blnCommit = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // tn stays null when the user answers No or the check count is zero, so nothing is
                // committed or rolled back on those paths.
                if (tn != null)
                {
                    if (blnCommit)
                    {
                        // The grid is reloaded only after the commit, so it shows the rows that
                        // remain. The customer flag goes up so other screens know the customer
                        // list has changed.
                        tn.Commit();
                        RefreshGrid(false);
                        MyClass.sysFun.SetFlagOfCustomer(true);

                        strMsg = MyClass.gFun.ReadTextFromLanguage("11090") + intDeleteRecords.ToString();

                        if (intCustomerInUsing > 0)
                        {
                            strMsg += "\n" + MyClass.gFun.ReadTextFromLanguage("11091") + intCustomerInUsing.ToString();
                        }
                        System.Windows.MessageBox.Show(strMsg);
                    }
                    else
                    {
                        tn.Rollback();
                    }
                }
            }
        }

        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            CheckAll(true);
        }

        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckAll(false);
        }

        /// <summary>
        /// Clearing the first-load flag lets page-size changes reload the grid from now on. A
        /// reload that another screen requested through NeedRefreshCustomer_Customer runs here, and
        /// the flag is then reset.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            mblnFirstTimeLoad = false;
            if (MyClass.gVar.NeedRefreshCustomer_Customer)
            {
                RefreshGrid(false);
                MyClass.gVar.NeedRefreshCustomer_Customer = false;
            }
        }

        /// <summary>
        /// Fills the page-size combo box from the saved per-user value (default "20"), then sets
        /// which columns and buttons show from the user's rights and the system parameters. The
        /// progress bar delegate is created last, because ShowProgressBar cannot run without it.
        /// </summary>
        void InitCtrls()
        {
            try
            {
                MyClass.sysFun.cboLoadPaging(cboPageSize, MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER, "PAGE_SIZE", "20"), 500);
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());

                cboPriceType.Items.Clear();
                cboPriceType.ItemsSource = MyClass.gVar.lstPriceType;
                cboPriceType.SelectedIndex = 0;

                if (MyClass.gVar.gUser.CustomerExport == 1 || MyClass.gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }

                if (MyClass.gVar.SysPara.EnabledPaymentTerms)
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Visible;
                    cboPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_PAYMENT_TERMS].Visibility = Visibility.Collapsed;
                    cboPaymentTerms.Visibility = Visibility.Collapsed;
                }

                // The currency column is hidden only when multi-currency sales are off and no
                // primary currency code is set. It shows in every other case.
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                }
                else if (MyClass.gVar.PrimaryCurrency.CurrencyCode == null || MyClass.gVar.PrimaryCurrency.CurrencyCode.Length <= 0)
                {
                    grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Collapsed;
                }
                else
                {
                    grd.Columns[INDEX_CURRENCY].Visibility = Visibility.Visible;
                }

                if (MyClass.gVar.SysPara.EnabledDeliveryWay)
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_DELIVERY_WAY].Visibility = Visibility.Collapsed;
                }

                // The check-box column and the batch actions panel show only to users who may
                // delete customers.
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.CustomerDelete == 1)
                {
                    grd.Columns[INDEX_CHECKBOX].Visibility = Visibility.Visible;
                    spBatchActions.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_CHECKBOX].Visibility = Visibility.Collapsed;
                    spBatchActions.Visibility = Visibility.Collapsed;
                }

                mDelegateProgressBar = new UpdateProgressBarDelegate(progressBar.SetValue);
                progressBar.Visibility = Visibility.Hidden;
                ShowProgressBar(0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Dispatcher.Invoke waits while the call is queued at Background priority. Work of higher
        /// priority, such as rendering, is handled first, so the bar can repaint during a long job
        /// that runs on the UI thread.
        /// </summary>
        public void ShowProgressBar(double dblProgress)
        {
            this.Dispatcher.Invoke(mDelegateProgressBar, System.Windows.Threading.DispatcherPriority.Background, new object[] { ProgressBar.ValueProperty, dblProgress });
        }
        /// <summary>
        /// Showing the bar also resets it to 0. Hiding it uses Collapsed, so it takes no space in
        /// the layout.
        /// </summary>
        public void SetProgressBarVisible(bool blnIsVisible)
        {
            if (blnIsVisible)
            {
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);
            }
            else
            {
                progressBar.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Runs a full reload with the filters in the controls. It clears the check state,
        /// requeries the count and the page, clamps the page and draws it. NeedReloadCustomerGrid
        /// is cleared only when all of this succeeds. By default the connection is closed before
        /// querying.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                chkSelectAll.IsChecked = false;
                txtTotalChecked.Text = "0";
                LoadDataFromDB(blnNeedCloseCnn);
                // If the total has shrunk below the current page, move to the last page and reload it.
                int intLastPage = Math.Max(1, (mintTotal + mintPageSize - 1) / mintPageSize);
                // intLastPage is ceiling division with a minimum of 1. With 41 rows at 20 per page
                // it is (41+19)/20 = 3, and with 0 rows Math.Max keeps it at 1.
                if (mintCurPage > intLastPage)
                {
                    mintCurPage = intLastPage;
                    LoadDataFromDB(blnNeedCloseCnn, false);
                }
                ShowCurPage(mintCurPage);
                MyClass.gVar.NeedReloadCustomerGrid = false;
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Builds and runs both the page query and the count query for the current filters. The two
        /// share the same from and where text, so the row total and the rows shown always cover the
        /// same set. The select without its limit is kept for paging and export.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            int intStartRec;
            string strSql;
            string strCustomerIDs = "";
            string strWhere = null;
            string strFrom = null;
            string strSqlTotal, strKeywords, strLimit;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                // Emptying the page and dropping the cached export set means neither one can
                // outlive a change of filters.
                mDataSet.Clear();

                if (mDataSetAll != null)
                {
                    mDataSetAll = null;
                }
                // Keywords are trimmed and made lower case. When they are not empty,
                // GetAllCustomerIDByContactInfo returns a comma-separated id list that is used in
                // an "in (...)" clause further down.
                strKeywords = txtKeywords.Text.Trim().ToLower();
                strKeywords = txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                {
                    strCustomerIDs = MyClass.sysFun.GetAllCustomerIDByContactInfo(strKeywords);
                }

                // Besides the stored columns, every row gets is_checked 0, which backs the check
                // boxes, and a price_level_name taken from a case over levels 1 to 8, or empty for
                // any other level. The current user's rights are written into the SQL as literals,
                // so has_right_edit and has_right_delete are the same for every row. has_right_ep
                // is 1 only on price level 3 rows, and only for an admin or a user with EP view
                // rights.
                strSql = "select distinct customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.cs_code,customer_supplier.is_reserved,customer_supplier.status_id,customer_supplier.type,customer_supplier.price_level_id, customer_supplier.category_id,customer_supplier.description,customer_supplier.invoice_tax_no, '' as status_name,"
                        + "0 as is_checked, customer_category.category_name,payment_terms.note as payment_terms_note, (case when price_level_id=1 then " + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10017"))
                        + " when price_level_id=2 then " + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10018"))
                        + " when price_level_id=3 then " + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("20418"))
                        + " when price_level_id=4 then " + MyClass.gFun.SngQuote(MyClass.sysFun.GetPriceLevelText(4))
                        + " when price_level_id=5 then " + MyClass.gFun.SngQuote(MyClass.sysFun.GetPriceLevelText(5))
                        + " when price_level_id=6 then " + MyClass.gFun.SngQuote(MyClass.sysFun.GetPriceLevelText(6))
                        + " when price_level_id=7 then " + MyClass.gFun.SngQuote(MyClass.sysFun.GetPriceLevelText(7))
                        + " when price_level_id=8 then " + MyClass.gFun.SngQuote(MyClass.sysFun.GetPriceLevelText(8))
                        + " else  ''  end) as price_level_name, (case when "
                        + MyClass.gVar.gUser.IsAdmin + "=1 " + " then 1 " + " when " + MyClass.gVar.gUser.CustomerEdit + "=1" + " then 1 " + " else 0 " + " end) as has_right_edit, (case when "
                        + MyClass.gVar.gUser.IsAdmin + "=1 " + " then 1 " + " when " + MyClass.gVar.gUser.CustomerDelete + "=1" + " then 1 " + " else 0 " + " end) as has_right_delete, (case when price_level_id=3"
                          + " && (" + MyClass.gVar.gUser.IsAdmin + "=1 || " + MyClass.gVar.gUser.EPView + "=1) then 1 " + " else 0 " + " end) as has_right_ep ";
                // due_new is initial_due plus the due_added of this customer's valid money_io rows
                // for the same owner. ifnull turns "no rows" into 0. FORMAT rounds to AmountDP
                // decimals in the MySQL locale, so the column comes back as formatted text and not
                // as a number.
                strSql += ",FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io  ";
                strSql += " where money_io.owner_id=" + MyClass.gVar.gstrOwnerID;
                strSql += " and money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id) ," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as  due_new ";
                // Each optional column here needs the matching optional join added to strFrom
                // below.
                if (MyClass.gVar.SysPara.EnabledDeliveryWay)
                {
                    strSql += ",delivery_way.note as delivery_way_note";
                }
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    strSql += ",currency.currency_code,currency.currency_symbol ";
                    // STRCMP is nonzero when code and symbol differ. For example, "USD" and "$"
                    // give "USD $", while a symbol equal to its code gives just the code followed
                    // by a space.
                    strSql += ",if(STRCMP(currency.currency_code,currency.currency_symbol), Concat(currency.currency_code, ' ',currency.currency_symbol),Concat(currency.currency_code, ' ')) as currency_code_and_symbol ";
                }
                else
                {
                    // With a single currency the same three column names are filled with quoted
                    // constants for the primary currency, so the grid bindings work in both modes.
                    strSql += "," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencyCode()) + " as currency_code ," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencySymbol()) + " as currency_symbol ," + MyClass.gFun.SngQuote(MyClass.CurrencyClass.GetPrimaryCurrencyCodeAndSymbol()) + " as currency_code_and_symbol ";
                }

                strFrom = " from customer_supplier " + " left join customer_category on customer_category.category_id=customer_supplier.category_id " + " left join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id ";
                if (MyClass.gVar.SysPara.EnabledDeliveryWay)
                {
                    strFrom += " left join delivery_way on delivery_way.row_id=customer_supplier.delivery_way_id ";
                }
                if (MyClass.gVar.SysPara.EnableMCurrencySales)
                {
                    strFrom += " left join currency on customer_supplier.currency_id=currency.row_id ";
                }
                strSql += strFrom;
                // Only unreserved rows with type 1 that belong to the current owner are listed.
                strWhere = "  where customer_supplier.owner_id=" + MyClass.gVar.gstrOwnerID + "  and customer_supplier.is_reserved=0   and type=1";

                if (strKeywords.Length > 0)
                {
                    // The keyword tests are ORed inside one pair of parentheses, so the category,
                    // price and payment-terms filters ANDed after them apply to every keyword
                    // match.
                    strWhere += " and (customer_supplier.cs_name  like " + MyClass.gFun.SqlLike(strKeywords) + " or customer_supplier.cs_code like " + MyClass.gFun.SqlLike(strKeywords) + " or customer_supplier.description like " + MyClass.gFun.SqlLike(strKeywords);
                    if (strCustomerIDs.Length > 0)
                    {
                        strWhere += " or customer_supplier.row_id in (" + strCustomerIDs + ")";
                    }
                    strWhere += ")";
                }

                // A combo box that has no selection adds no filter.
                if (cboCustomerCategory.SelectedValue != null)
                {
                    strWhere += " and customer_supplier.category_id=" + cboCustomerCategory.SelectedValue.ToString();
                }

                if (cboPriceType.SelectedValue != null)
                {
                    strWhere += " and customer_supplier.price_level_id=" + cboPriceType.SelectedValue.ToString();
                }

                if (cboPaymentTerms.SelectedValue != null)
                {
                    strWhere += " and customer_supplier.payment_terms_id=" + cboPaymentTerms.SelectedValue.ToString();
                }

                strSql += strWhere;
                // Saved before the limit is appended, so BuildDataForPaging and the export can
                // attach their own range.
                mstrSqlWithoutLimit = strSql;

                // MySQL "limit offset,count". For page 3 at 20 per page this gives "limit 40,20".
                intStartRec = (mintCurPage - 1) * mintPageSize;
                strLimit = " limit " + intStartRec.ToString() + "," + mintPageSize.ToString();
                strSql += strLimit;

                // The count uses distinct row_id to match the "select distinct" of the page query,
                // so the joins cannot inflate the total.
                strSqlTotal = "select count(distinct customer_supplier.row_id) as total ";
                strSqlTotal += strFrom;
                strSqlTotal += strWhere;

                mintTotal = int.Parse(MyClass.MysqlClass.GetOneFieldValue(strSqlTotal, false));

                txtTotalRecords.Text = mintTotal.ToString();

                MakeDataSet(strSql);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches another page with the saved query and does not run the count again, so mintTotal
        /// is kept. The new rows come back with is_checked 0, which is why the select-all box and
        /// the checked total are reset first.
        /// </summary>
        private void BuildDataForPaging(int intCurPage)
        {
            try
            {
                chkSelectAll.IsChecked = false;
                txtTotalChecked.Text = "0";
                string strSql, strLimit;
                int intStartRec = (intCurPage - 1) * mintPageSize;
                strLimit = " limit " + intStartRec.ToString() + "," + mintPageSize.ToString();
                strSql = mstrSqlWithoutLimit + strLimit;
                MakeDataSet(strSql);
                ShowCurPage(mintCurPage);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the rows and fills the "data" table of mDataSet with the query result. On failure
        /// the message is shown and false is returned, and the grid is left with an empty page.
        /// </summary>
        private bool MakeDataSet(string strSql)
        {
            bool blnRetVal = false;
            try
            {
                mDataSet.Clear();

                MySqlDataAdapter adapter = new MySqlDataAdapter(new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD });
                adapter.Fill(mDataSet, "data");
                blnRetVal = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            BuildDataForPaging(mintCurPage);
        }

        /// <summary>
        /// mintTotalPage comes from the last ShowCurPage call.
        /// </summary>
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;
            BuildDataForPaging(mintCurPage);
        }

        /// <summary>
        /// Already on page 1 there is no query. A value below 1 is only corrected and nothing is
        /// loaded.
        /// </summary>
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage > 1)
            {
                mintCurPage -= 1;
                BuildDataForPaging(mintCurPage);
            }
            else
            {
                if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }

        /// <summary>
        /// On or past the last page mintCurPage is set to mintTotalPage and nothing is loaded.
        /// </summary>
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage += 1;
                BuildDataForPaging(mintCurPage);
            }
        }

        /// <summary>
        /// A new search always starts at page 1. RefreshGrid runs with its default, so the
        /// connection is closed before querying.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            RefreshGrid();
        }

        /// <summary>
        /// Enter raises the search button's Click, so both ways of searching go through the same
        /// handler.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }

        /// <summary>
        /// Ignored until the control has loaded. A null selection falls back to DEFAULT_PAGE_SIZE
        /// and is not saved, while a real selection is written to the per-user ini. The page
        /// reloads from page 1 without a new count, and ShowCurPage works out the page count again
        /// with the new size.
        /// </summary>
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!mblnFirstTimeLoad)
            {
                if (mDataSet != null)
                {
                    mintCurPage = 1;
                    if (cboPageSize.SelectedValue == null)
                    {
                        mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                    }
                    else
                    {
                        mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                        MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_CUSTOMER, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
                    }
                    BuildDataForPaging(mintCurPage);
                }
            }
        }

        /// <summary>
        /// The image's Tag holds the customer's row_id. After a successful delete the row is taken
        /// out of mDataSet and the page is redrawn without a new query, so mintTotal and
        /// txtTotalRecords keep their old values until the next RefreshGrid.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            bool blnRetVal = false;
            string strCustomerID = null;
            try
            {
                strCustomerID = (sender as System.Windows.Controls.Image).Tag.ToString();

                // If the customer is in use, nothing is deleted. IsUsingCustomer shows its
                // message here, unlike the batch path.
                if (MyClass.CSClass.IsUsingCustomer(strCustomerID, true))
                {
                    return;
                }
                MyClass.MysqlClass.CloseCnn();
                string strName = MyClass.MysqlClass.GetOneFieldValue("select cs_name from customer_supplier where row_id=" + strCustomerID);

                // The confirmation shows the customer name looked up just above, so the user can
                // see which record will go.
                if (System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020") + "(" + strName + ")", MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    blnRetVal = MyClass.DeleteClass.DeleteCustomer(strCustomerID);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The follow-up steps run only when DeleteCustomer returned true. A No answer or
                // an exception leaves the grid as it is.
                if (blnRetVal)
                {
                    MyClass.sysFun.SetFlagOfCustomer(true);
                    DeleteFromDataSet(strCustomerID);
                    ShowCurPage(mintCurPage);
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30018"));
                }
            }
        }


        /// <summary>
        /// Removes the first row of the current page whose row_id equals strID. It returns true
        /// even when no row matched, and false only if an exception was caught.
        /// </summary>
        private bool DeleteFromDataSet(string strID)
        {
            bool blnRetVal = false;
            try
            {
                for (int i = 0; i < mDataSet.Tables[0].Rows.Count; i++)
                {
                    if (strID.Equals(mDataSet.Tables[0].Rows[i]["row_id"].ToString()))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(i);
                        break;
                    }
                }
                blnRetVal = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnRetVal;
        }


        /// <summary>
        /// Scans indexes from (intCurPage-1)*intPageSize up to that plus intPageSize, inclusive,
        /// but never past the last row index. For page 2 at size 20 that is 20..40, and the first
        /// row whose row_id matches is removed.
        /// </summary>
        private void RemoveCustomerFromDataSet(string strCustomerID, int intCurPage, int intPageSize)
        {
            try
            {
                int intStart = (intCurPage - 1) * intPageSize;
                int i, intEnd;
                intEnd = intStart + intPageSize;
                if (intEnd > mDataSet.Tables[0].Rows.Count - 1)
                {
                    intEnd = mDataSet.Tables[0].Rows.Count - 1;
                }

                for (i = intStart; i <= intEnd; i++)
                {
                    if (mDataSet.Tables[0].Rows[i]["row_id"].ToString().Equals(strCustomerID))
                    {
                        mDataSet.Tables[0].Rows.RemoveAt(i);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Row headers carry the absolute position across pages. For example, the first row (index
        /// 0) of page 3 at 20 per page shows 0+1+40 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }

        /// <summary>
        /// The flag is cleared before the dialog opens, so RefreshGrid runs only if it is set to
        /// true while the dialog is open.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyClass.gVar.NeedReloadCustomerGrid = false;
                CustomerSetupWindow sw = new CustomerSetupWindow();
                sw.Owner = Window.GetWindow(this);
                sw.ReceiveData(MyClass.gConst.OP_TYPE_ADD, null);

                sw.ShowDialog();
                if (MyClass.gVar.NeedReloadCustomerGrid)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the setup dialog for an existing customer in the given mode. Unlike
        /// btnAddNew_Click it does not clear NeedReloadCustomerGrid first; RefreshGrid sets the
        /// flag back to false after a successful load.
        /// </summary>
        private void ShowCustomer(int intOPType, string strCustomerID)
        {
            try
            {
                CustomerSetupWindow sw = new CustomerSetupWindow();
                sw.Owner = Window.GetWindow(this);

                sw.ReceiveData(intOPType, strCustomerID);
                sw.ShowDialog();
                if (MyClass.gVar.NeedReloadCustomerGrid)
                {
                    RefreshGrid();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The Tag holds the row_id, and an empty Tag does nothing.
        /// </summary>
        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (strID.Length <= 0)
                {
                    return;
                }
                ShowCustomer(MyClass.gConst.OP_TYPE_EDIT, strID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The same reload-flag handshake as adding a customer. The flag is also cleared here after
        /// the refresh.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyClass.gVar.NeedReloadCustomerGrid = false;
                CustomerImportWindow cw = new CustomerImportWindow();
                cw.Owner = Window.GetWindow(this);
                cw.ShowDialog();

                if (MyClass.gVar.NeedReloadCustomerGrid)
                {
                    RefreshGrid();
                    MyClass.gVar.NeedReloadCustomerGrid = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as System.Windows.Controls.Image).Tag.ToString();
                if (strID.Length <= 0)
                {
                    return;
                }
                ShowCustomer(MyClass.gConst.OP_TYPE_VIEW, strID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// The Tag holds the customer's row_id, which is passed to a new tab opened by the hosting
        /// MainWindow. The cast expects that window type.
        /// </summary>
        private void imgExclusivePriceSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strCustomerID = (sender as System.Windows.Controls.Image).Tag.ToString();
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, MyClass.gConst.MSG_ID_EP, -1, strCustomerID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Uses the row remembered by grd_SelectionChanged and does nothing when no row is
        /// selected. Users with edit rights get the edit mode, and everyone else gets view.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                if (mstrCustomerID == null)
                {
                    return;
                }
                int intOPType;
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.CustomerEdit == 1)
                {
                    intOPType = MyClass.gConst.OP_TYPE_EDIT;
                }
                else
                {
                    intOPType = MyClass.gConst.OP_TYPE_VIEW;
                }

                ShowCustomer(intOPType, mstrCustomerID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// The tooltip is shared through MyClass.gVar, so the grid closes it whenever the mouse
        /// leaves or the selection moves.
        /// </summary>
        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Keeps mstrCustomerID and mintHasRightEdit in step with the selected row. Both are reset
        /// when the selection is cleared.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MyClass.gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    DataRowView dr = (DataRowView)grd.SelectedItem;
                    mstrCustomerID = dr.Row["row_id"].ToString();
                    mintHasRightEdit = int.Parse(dr.Row["has_right_edit"].ToString());
                }
                else
                {
                    mstrCustomerID = null;
                    mintHasRightEdit = 0;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Payment terms are loaded on the first mouse press, and only while the list is empty and
        /// the feature is on.
        /// </summary>
        private void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (cboPaymentTerms.Items.Count == 0 && MyClass.gVar.SysPara.EnabledPaymentTerms)
                {
                    MyClass.sysFun.LoadPaymentTerms(cboPaymentTerms);
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when the last count was 0. Otherwise it fills mDataSetAll on the first
        /// export after a load, then passes it to ExcelHelper.ExportCustomer with the progress bar
        /// at 10. The bar is hidden only when the export returns true. The button and cursor are
        /// restored in every case.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (int.Parse(txtTotalRecords.Text) <= 0)
                {
                    System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                progressBar.Visibility = Visibility.Visible;
                ShowProgressBar(0);

                // A later export with the same filters reuses the rows already fetched.
                // LoadDataFromDB sets the cache back to null.
                if (mDataSetAll == null)
                {
                    mDataSetAll = new DataSet();
                    mDataSetAll.Clear();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(new MySqlCommand(mstrSqlWithoutLimit, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD });
                    adapter.Fill(mDataSetAll, "data");
                }
                ShowProgressBar(10);
                if (MyClass.ExcelHelper.ExportCustomer(this, mDataSetAll))
                {
                    progressBar.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Lists the owner's categories sorted by name. The loaded flag is set only after the fill
        /// succeeds, so a failed load is tried again on the next press.
        /// </summary>
        private void cboCustomerCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!mblnAlreadyLoadCategory)
                {
                    string strSql = "select category_id,category_name from customer_category where owner_id=" + MyClass.gVar.gstrOwnerID + " order by category_name ";

                    MyClass.sysFun.cboLoadFromDB(cboCustomerCategory, strSql);
                    mblnAlreadyLoadCategory = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            MyClass.sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Works out the page count, clamps the requested page and stores it in mintCurPage, shows
        /// "current / total", picks which navigation buttons to show and binds the grid to the rows
        /// in mDataSet.
        /// </summary>
        private void ShowCurPage(int intCurPage)
        {
            try
            {
                // This is ceiling division with at least one page. For example, 45 rows at 20 per
                // page gives 2 plus a remainder, so 3 pages, and 0 rows still gives 1. The page
                // shown, and mintCurPage with it, is clamped into that range.
                mintTotalPage = mintTotal / mintPageSize;
                if (mintTotal % mintPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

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

                // With one page all four buttons are hidden. Page 1 hides only first and previous,
                // a middle page shows all four, and the last page hides next and last.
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
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                // The grid is rebound on every redraw, so it shows whatever mDataSet holds now,
                // including rows removed by a single delete.
                grd.ItemsSource = mDataSet.Tables[0].DefaultView;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }

}
