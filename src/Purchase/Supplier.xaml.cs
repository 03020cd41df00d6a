/*
 * Shows a paged, searchable grid of the current owner's suppliers loaded from MySQL, with add,
 * view, edit, delete and import actions gated by the user's permission flags. RefreshGrid is the
 * reload path: LoadDataFromDB builds one query from the keyword box and category combo, fills
 * mDataSet with a single page through LIMIT and optionally counts all matches, then
 * ShowDataOfCurPage derives the page count, clamps the current page, sets the paging buttons and
 * binds the grid. Paging handlers only change mintCurPage or mintPageSize and then call
 * RefreshGrid. After each modal dialog closes, the grid reloads only if the static flag set
 * through Feedback is true.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.MyClass;
using seltalor.Purchase;

namespace seltalor.Purchase
{
    /// <summary>
    /// Interaction logic for Supplier.xaml
    /// </summary>
    public partial class Supplier : UserControl
    {
        #region "Global var"

        /// <summary>
        /// Holds the current page in a table named "data"; ShowDataOfCurPage reads Tables[0], which
        /// is that table because it is the only one filled here.
        /// </summary>
        private DataSet mDataSet = new DataSet();

        /// <summary>
        /// Index into grd.Columns, counted in the column order declared in the XAML, of the column
        /// that InitCtrls hides.
        /// </summary>
        private static int INDEX_STATUS = 3;

        //Auto refresh once any data has been modified
        private static bool mblnNeedRefreshData = false;

        //Has load category for first time
        private static bool mblnAlreadyLoadCategory = false;

        //Has load the window for first time
        private static bool mblnFirstTimeLoad = true;

        //Total page no.
        private int mintTotalPage = 0;

        //Total records
        private int mintTotal = 0;

        //Current showed page no.
        private int mintCurPage = 1;

        //Rows of show on each page
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        //The supplier selected in dgGrid
        private string mstrSupplierID;

        //If the supplier selected in dgGrid has the right to edit
        private int mintHasRightEdit;

        #endregion

        /// <summary>
        /// The order matters: the page-size combo is filled before the first load, and the flag is
        /// set first so that filling the combo does not trigger a reload. Any exception is shown in
        /// a message box and leaves the control partly set up.
        /// </summary>
        public Supplier()
        {
            try
            {
                InitializeComponent();
                // Static, so it resets the flag shared by all instances; UserControl_Loaded sets
                // it back to false.
                mblnFirstTimeLoad = true;
                InitCtrls();
                RefreshGrid();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Add and Import are shown when their own flag is 1 or the user is an admin; Hidden keeps
        /// the buttons' layout space.
        /// </summary>
        private void Permission()
        {
            if (gVar.gUser.SupplierAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Hidden;
            }

            if (gVar.gUser.SupplierImport == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnImport.Visibility = Visibility.Visible;
            }
            else
            {
                btnImport.Visibility = Visibility.Hidden;
            }
        }

        #region "Init ctrls"
        /// <summary>
        /// The connection is closed both before and after the combo is filled from the shared MySQL
        /// helper.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                MysqlClass.CloseCnn();

                sysFun.cboLoadPaging(cboRowsOfEachPage, 0);

                // Hiding happens in code, so the column still exists and keeps its index.
                grd.Columns[INDEX_STATUS].Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        #endregion


        #region "Public procedures"

        //Refresh data
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            // The wait cursor covers both queries and the binding, and the finally block restores
            // it even when loading fails.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                //Load data
                LoadDataFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);

                // If the total has shrunk below the current page, move to the last page and reload it.
                int intLastPage = Math.Max(1, (mintTotal + mintPageSize - 1) / mintPageSize);
                // Worked example: with mintTotal 41 and page size 20, (41+19)/20 gives 3; with
                // mintTotal 0 the division gives 0 and Max raises it to 1. If the user is on page
                // 3 and a delete drops the total to 40, the last page becomes 2 and that page is
                // fetched again without recounting.
                if (mintCurPage > intLastPage)
                {
                    mintCurPage = intLastPage;
                    LoadDataFromDB(blnNeedCloseCnn, false);
                }

                //Show
                ShowDataOfCurPage(mintCurPage);

                // Clearing the flag here means the checks after each dialog react only to changes
                // reported after this reload.
                mblnNeedRefreshData = false;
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

        //Load data from DB
        private void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            // The query is kept in separate pieces so the count query can reuse the FROM and WHERE
            // parts without the select list, grouping, ordering or limit.
            string strSQL_Full = null;

            string strSQLForTotalRec = null;
            string strSQL_From = null;
            string strSQL_Where = null;
            string strSQL_GroupBy = null;
            string strSQL_OrderBy = null;
            string strSQL_LimitOn = null;
            string strKeywords = null;

            try
            {
                // Callers pass true to start from a closed connection; the finally block closes it
                // again in every case.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Clear removes the rows but keeps the "data" table and its columns, so Fill loads
                // the new page instead of adding it to the previous rows.
                mDataSet.Clear();
                //Load the supplier records
                strSQL_Full = "select distinct  distinct customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.cs_code, customer_supplier.status_id,status_def.status_name,customer_supplier.type,customer_supplier.description, (case when " + gVar.gUser.IsAdmin.ToString() + "=1  then 1  when " + gVar.gUser.SupplierEdit.ToString() + "=1 then 1  else 0  end) as has_right_edit, (case when " + gVar.gUser.IsAdmin.ToString() + "=1  then 1  when " + gVar.gUser.SupplierDelete.ToString() + "=1 then 1  else 0  end) as has_right_delete, group_concat(concat_ws(',',customer_supplier_addr.contact,customer_supplier_addr.mobile,customer_supplier_addr.tel,customer_supplier_addr.address) separator ' / ')  as addr_new,  FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id) ," + gVar.SysPara.AmountDP.ToString() + ") as  due_new ";

                // Left joins keep suppliers that have no category, status or address. The address
                // join yields one row per address, which is why the query groups by row_id and the
                // count uses distinct.
                strSQL_From = " from customer_supplier  left join supplier_category on supplier_category.category_id=customer_supplier.supplier_category_id  left join status_def on status_def.status_id=customer_supplier.status_id  left join customer_supplier_addr on customer_supplier_addr.customer_supplier_id = customer_supplier.row_id  ";

                // The select list appends has_right_edit and has_right_delete as constant 0 or 1
                // values taken from the user's flags. It joins each supplier's addresses with ' /
                // ', with the fields of each address joined by commas. It computes due_new as
                // initial_due plus the sum of due_added over valid money_io rows, where ifnull
                // gives 0 when there are none, formatted to AmountDP decimals.
                strSQL_Full = strSQL_Full + strSQL_From;

                //strSQL_Where
                strSQL_Where = "  where customer_supplier.owner_id = " + gVar.gstrOwnerID + "  and (type=" + gConst.TYPE_SUPPLIER.ToString() + " or type=" + gConst.TYPE_CUSTOMER_AND_SUPPLIER.ToString() + ")";

                //strKeywords
                strKeywords = txtKeywords.Text.Trim().ToLower();
                // The keyword is trimmed and lower-cased and is matched against several columns
                // through one @keywords parameter; mobile and tel are compared without lower(). An
                // empty keyword adds no clause.
                if (strKeywords.Length > 0)
                {
                    strSQL_Where = strSQL_Where + " and ( lower(customer_supplier.cs_name) like @keywords or lower(customer_supplier.cs_code) like @keywords or customer_supplier_addr.mobile like @keywords or lower(customer_supplier_addr.contact) like @keywords or lower(customer_supplier_addr.remark) like @keywords or customer_supplier_addr.tel like @keywords or lower(customer_supplier.description) like @keywords)";
                }

                //category_id
                if (cboCategory.SelectedValue != null)
                {
                    // This clause and the @category_id parameter in AddSearchParameters test the
                    // same condition, so the placeholder is always bound when it appears.
                    strSQL_Where = strSQL_Where + " and customer_supplier.supplier_category_id=@category_id";
                }

                // The WHERE part is now complete and is reused unchanged by the count query below.
                strSQL_Full = strSQL_Full + strSQL_Where;

                //strSQL_GroupBy
                strSQL_GroupBy = " group by customer_supplier.row_id ";
                // Collapses the one-row-per-address result back to one row per supplier so that
                // group_concat can merge the addresses.
                strSQL_Full = strSQL_Full + strSQL_GroupBy;

                //strSQL_OrderBy
                strSQL_OrderBy = " order by customer_supplier.cs_code asc ";
                // Ordering by code keeps page boundaries stable between loads.
                strSQL_Full = strSQL_Full + strSQL_OrderBy;

                //strSQL_Limit
                int intStartRow = (mintCurPage - 1) * mintPageSize;
                // MySQL "limit offset,count": page 3 with a page size of 20 gives "limit 40,20",
                // which means rows 41 to 60.
                strSQL_LimitOn = " limit " + intStartRow.ToString() + "," + mintPageSize.ToString();
                strSQL_Full = strSQL_Full + strSQL_LimitOn;


                //open db source
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL_Full, MysqlClass.Connection);
                // Each command needs its own parameters, so the same binding is repeated for the
                // count command below.
                AddSearchParameters(cmd, strKeywords);
                MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd);

                // Fills the "data" table that ShowDataOfCurPage binds.
                da.Fill(mDataSet, "data");


                //Get total records
                if (blnNeedGetTotalRec == true)
                {
                    // Counts distinct suppliers over the same joins and filters but without a
                    // limit, so mintTotal covers every page. Callers that only change page skip
                    // this step and keep the previous total.
                    strSQLForTotalRec = "select count(distinct customer_supplier.row_id) as total ";
                    strSQLForTotalRec = strSQLForTotalRec + strSQL_From;
                    strSQLForTotalRec = strSQLForTotalRec + strSQL_Where;

                    MySql.Data.MySqlClient.MySqlCommand cmdTotal = new MySql.Data.MySqlClient.MySqlCommand(strSQLForTotalRec, MysqlClass.Connection);
                    AddSearchParameters(cmdTotal, strKeywords);
                    DataTable dtTotal = new DataTable();
                    new MySql.Data.MySqlClient.MySqlDataAdapter(cmdTotal).Fill(dtTotal);

                    // The count query returns one row with one column.
                    mintTotal = int.Parse(dtTotal.Rows[0][0].ToString());
                }
            }
            catch (Exception ex)
            {
                // On failure the error is shown and mDataSet keeps whatever was filled, possibly
                // nothing, and mintTotal keeps its old value.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// Binds the placeholders that LoadDataFromDB added, using the same conditions so that
        /// parameters and clauses match.
        /// </summary>
        private void AddSearchParameters(MySql.Data.MySqlClient.MySqlCommand cmd, string strKeywords)
        {
            if (strKeywords.Length > 0)
            {
                // The backslash is escaped first so the escapes added for % and _ are not doubled;
                // this makes those characters match literally. For example, "a_b" becomes
                // "%a\_b%", a substring match.
                string strPattern = strKeywords.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
                cmd.Parameters.AddWithValue("@keywords", "%" + strPattern + "%");
            }

            if (cboCategory.SelectedValue != null)
            {
                // The selected category id is bound as a string.
                cmd.Parameters.AddWithValue("@category_id", cboCategory.SelectedValue.ToString());
            }
        }

        #endregion

        #region "Search"
        /// <summary>
        /// Routing through the search click resets to page 1 and recounts the total for the new
        /// category.
        /// </summary>
        private void cboCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        #endregion

        #region "Paging"
        /// <summary>
        /// The filters are unchanged, so the total is not recounted.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;

            RefreshGrid(true, false);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage was set by the last ShowDataOfCurPage; it is at least 1.
            mintCurPage = mintTotalPage;

            RefreshGrid(true, false);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing on page 1; the else branch only repairs a page number below 1.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;

                RefreshGrid(true, false);
            }
            else
            {
                if (mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or beyond the last page it stays put without reloading.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            else
            {
                mintCurPage = mintCurPage + 1;
                RefreshGrid(true, false);
            }
        }

        /// <summary>
        /// intCurPage is clamped into 1..mintTotalPage and written back to mintCurPage, so the row
        /// numbering and later paging use the clamped value.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPage)
        {
            try
            {
                txtTotalRecords.Text = Convert.ToString(mintTotal);

                //total page
                mintTotalPage = mintTotal / mintPageSize;
                // A partial last page adds one: 41 rows at 20 per page gives 2 with remainder 1,
                // so 3 pages.
                if ((mintTotal % mintPageSize) > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                // No rows still counts as one page, so the label reads "1 / 1" and the current
                // page is never 0.
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }

                //current page
                if (intCurPage < 1)
                {
                    intCurPage = 1;
                }
                else
                {
                    if (intCurPage > mintTotalPage)
                    {
                        intCurPage = mintTotalPage;
                    }
                }
                //label
                mintCurPage = intCurPage;
                // For example "2 / 3".
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                //Button
                if (mintTotalPage <= 1)
                {
                    //hide button
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    // With several pages, First and Prev are hidden on page 1, and Next and Last
                    // are hidden on the last page; a middle page shows all four.
                    if (intCurPage == 1)
                    {
                        //first page
                        btnFirstPage.Visibility = Visibility.Hidden;
                        btnPrevPage.Visibility = Visibility.Hidden;
                        //last page
                        btnNextPage.Visibility = Visibility.Visible;
                        btnLastPage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (intCurPage > 1 && intCurPage < mintTotalPage)
                        {
                            //middle page
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Visible;
                            btnLastPage.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            //last page
                            btnFirstPage.Visibility = Visibility.Visible;
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Hidden;
                            btnLastPage.Visibility = Visibility.Hidden;
                        }
                    }
                }



                //load grid
                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // Binds the table's DefaultView; with no rows the grid is unbound instead of
                    // showing an empty view.
                    grd.ItemsSource = mDataSet.Tables[0].DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }

                // Also cleared by RefreshGrid after this method returns.
                mblnNeedRefreshData = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Filters may have changed, so paging restarts at page 1 and the total is recounted.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            //first page
            mintCurPage = 1;

            RefreshGrid(true, true);
        }

        /// <summary>
        /// Pressing Enter in the keyword box runs the same path as the Search button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Ignores selection changes raised before Loaded, such as those from filling the combo in
        /// InitCtrls.
        /// </summary>
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == false && mDataSet != null)
            {
                //first page
                mintCurPage = 1;

                // No selection falls back to the default size, so the paging divisions never
                // divide by an unset size.
                if (cboRowsOfEachPage.SelectedValue == null)
                {
                    mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    DataRowView selectItem = cboRowsOfEachPage.SelectedItem as DataRowView;

                    // The combo items are DataRowView rows, and their rows_of_show column holds
                    // the page size.
                    mintPageSize = int.Parse(selectItem["rows_of_show"].ToString());
                }

                // The total does not depend on page size; ShowDataOfCurPage recomputes the page
                // count from it.
                RefreshGrid(true, false);
            }
        }

        /// <summary>
        /// Each delete image carries its supplier row_id in Tag, so the handler does not depend on
        /// the grid's selection.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSupplierID = (sender as Image).Tag.ToString();

                // A supplier still in use is refused with a message and nothing is deleted.
                if (PurchaseClass.IsUsingSupplier(strSupplierID) == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30233"));
                    return;
                }

                MysqlClass.CloseCnn();

                // The name is fetched only to show in the confirmation text.
                string strSupplierName = MysqlClass.GetOneFieldValue("select cs_name from customer_supplier where row_id=" + strSupplierID);
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" + strSupplierName + ")", gFun.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) ==
            MessageBoxResult.OK)
                {
                    // After a successful delete, the total is recounted; RefreshGrid steps back a
                    // page if the delete emptied the last one.
                    if (DeleteClass.DeleteSupplier(strSupplierID) == true)
                    {
                        sysFun.SetFlagOfSupplier(true);

                        RefreshGrid(true, true);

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
                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// GetIndex is 0-based within the page, so on page 3 with 20 rows per page the first row is
        /// numbered 0+1+40 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1 + (this.mintCurPage - 1) * this.mintPageSize;
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared before the dialog opens so the reload below happens only if
                // Feedback(true) is called while the dialog is open.
                mblnNeedRefreshData = false;

                SupplierSetupWindow x = new SupplierSetupWindow();
                x.Owner = Window.GetWindow(this);
                // Add mode has no supplier id, so null is passed.
                x.ReceiveData(gConst.OP_TYPE_ADD, null);

                x.ShowDialog();

                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid(true, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shared by the edit image and the double-click; it reloads with a recount when the flag
        /// is true after the dialog closes.
        /// </summary>
        private void ShowEdit(string strSupplierID)
        {
            try
            {
                SupplierSetupWindow x = new SupplierSetupWindow();
                x.Owner = Window.GetWindow(this);
                x.ReceiveData(gConst.OP_TYPE_EDIT, strSupplierID);
                x.ShowDialog();

                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid(true, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tag holds the supplier row_id; an empty Tag opens nothing.
                string strSupplierID = (sender as Image).Tag.ToString();

                if (strSupplierID.Length > 0)
                {
                    ShowEdit(strSupplierID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Import is refused while the online trial is in use and has expired.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //If is using demo mode
                if (gVar.gblnIsUsingOnlineTrial == true && gVar.gblnHasExpired == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30227"));
                    return;
                }

                SupplierImportWindow x = new SupplierImportWindow();
                x.Owner = Window.GetWindow(this);
                // An import can add many rows, so a flagged refresh also recounts the total.
                x.ShowDialog();

                if (mblnNeedRefreshData == true)
                {
                    RefreshGrid(true, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the same dialog in view mode and still reloads if the flag is set while it is
        /// open.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strSupplierID = (sender as Image).Tag.ToString();

                if (strSupplierID.Length > 0)
                {
                    SupplierSetupWindow x = new SupplierSetupWindow();
                    x.Owner = Window.GetWindow(this);
                    x.ReceiveData(gConst.OP_TYPE_VIEW, strSupplierID);
                    x.ShowDialog();

                    if (mblnNeedRefreshData == true)
                    {
                        RefreshGrid(true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets both filters but does not call RefreshGrid itself.
        /// </summary>
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtKeywords.Text = "";
            cboCategory.SelectedValue = null;
        }

        /// <summary>
        /// Opens edit only when a row is selected, the user's SupplierEdit flag is 1 and the row's
        /// has_right_edit is 1.
        /// </summary>
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrSupplierID != null)
                {
                    if (gVar.gUser.SupplierEdit == 1 && mintHasRightEdit == 1)
                    {
                        ShowEdit(mstrSupplierID);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides the shared tooltip, for example the one shown after a cell copy.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// From now on, page-size changes reload the grid.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Has already load this window
            mblnFirstTimeLoad = false;
        }

        /// <summary>
        /// The category list is queried lazily on the first click and then cached by the static
        /// flag.
        /// </summary>
        private void cboCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mblnAlreadyLoadCategory == false)
                {
                    string strSQL = "select category_id,category_name from supplier_category where owner_id=" + gVar.gstrOwnerID + " order by category_name ";
                    sysFun.cboLoadFromDB(cboCategory, strSQL, true, false);

                    // Set only after the load succeeds, so a failed load is tried again on the
                    // next click.
                    mblnAlreadyLoadCategory = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Caches the selected row's id and edit right for grd_MouseDoubleClick; with no selection
        /// both are reset, which blocks the double-click edit.
        /// </summary>
        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //Hide tooltip
                gVar.SmallTooltip.IsOpen = false;

                //If the supplier selected in dgGrid has the right to edit
                if (grd.SelectedItem != null)
                {
                    DataRowView selectitem = (DataRowView)grd.SelectedItem;
                    mstrSupplierID = selectitem.Row["row_id"].ToString();
                    // has_right_edit is the 0 or 1 computed in the SQL select list.
                    mintHasRightEdit = int.Parse(selectitem.Row["has_right_edit"].ToString());
                }
                else
                {
                    mstrSupplierID = null;
                    mintHasRightEdit = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copies the current cell's text through the shared helper, which also shows a tooltip.
        /// Columns at display index 0 and empty cells are skipped.
        /// </summary>
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo currentCellInfo = grd.CurrentCell;

                if (currentCellInfo.Column == null)
                {
                    return;
                }

                currentCellInfo.Column.GetCellContent(currentCellInfo.Item);
                if (currentCellInfo.Column.DisplayIndex > 0)
                {
                    // Assumes the cell content is a TextBlock; any other content throws, and the
                    // catch shows the message.
                    string strCellValue = ((TextBlock)currentCellInfo.Column.GetCellContent(currentCellInfo.Item)).Text;
                    if (strCellValue.Length > 0)
                    {
                        sysFun.CopyAndShowTooltip(strCellValue);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The only setter of the shared refresh flag in this class; the add, edit, view and import
        /// handlers reload only when it has been set to true while their dialog was open.
        /// </summary>
        public static void Feedback(bool blnNeedRefershData)
        {
            //Auto refresh once any data has been modified
            mblnNeedRefreshData = blnNeedRefershData;
        }

    }
}
