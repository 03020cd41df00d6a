/*
 * Shows a paged, filterable list of expense vouchers for the current owner and lets the user view,
 * edit, add or delete them through tabs of the main window. The constructor fills the filter
 * controls, then RefreshGrid calls LoadDataFromDB, which builds one SQL query from the keyword,
 * category and date filters and loads the whole result into mDataSet. ShowCurPage then copies only
 * the rows of the requested page into a new table, works out per-row edit and delete flags, and
 * binds that table to the grid. Paging state lives in static fields, so every instance of this
 * control shares it. ShowCurPage reads mDataSet, so a load must come before it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.Common;
using System.Windows.Controls.Primitives;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Finance
{
    public partial class ExpenseList : UserControl
    {
        /// <summary>
        /// Holds the full query result, and table 0 ("Query") is what ShowCurPage pages through. It
        /// is null until the first load, and cboPageSize_SelectionChanged checks for that.
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// One-based page number. ShowCurPage keeps it within 1..mintTotalPage, and grd_LoadingRow
        /// uses it to number rows across pages.
        /// </summary>
        private static int mintCurPage = 1;//current page
        /// <summary>
        /// Recomputed by ShowCurPage from the row count and is never left below 1 there.
        /// </summary>
        private static int mintTotalPage = 0;
        /// <summary>
        /// Page size last applied by ShowCurPage, read back by grd_LoadingRow for row headers.
        /// </summary>
        private static int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// expense_id of the selected grid row as text, set by grd_SelectionChanged. When it is
        /// null, a double click does nothing.
        /// </summary>
        private string mstrRowID=null;

        public ExpenseList()
        {

            try
            {
                InitializeComponent();

                // The connection is closed here, so the first load below passes false and
                // LoadDataFromDB does not close it a second time.
                MysqlClass.CloseCnn();
                // Cleared so that uc_Loaded does not start a second search right after
                // construction.
                gVar.NeedRefreshOtherExpenseQuery = false;

                // The combos must be filled before RefreshGrid, because the query and the paging
                // read their selected values.
                InitCtrls();
                RefreshGrid(false);
                Permission();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            // The add button is shown only to admins or to users with the add right. Hidden keeps
            // its layout space.
            if (gVar.gUser.ExpenseAdd == 1 || gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Hidden;
            }
        }
        private void InitCtrls()
        {
            try
            {

                // Starts the filter at the first day of a month six months back. For example, on
                // the 15th, AddMonths(-6) then AddDays(1 - 15) moves back 14 days to the 1st.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);

                string strSQL;
                // Only this owner's categories are loaded, sorted by name.
                strSQL = "select category_id,category_name from expense_category where owner_id="+ gVar.gstrOwnerID + " order by category_name ";
                sysFun.cboLoadFromDB(cboExpenceCategory, strSQL, true);

               // Page size comes from the per-user setting stored under the expense query message
               // ID, or "20" when none is stored. cboPageSize_SelectionChanged writes the same
               // key.
               sysFun.cboLoadPaging(  cboPageSize, sysFun.ReadIniByMsgIDAndUser( MyClass.gConst.MSG_ID_EXPENSE_QUERY, "PAGE_SIZE", "20"),500);

                // Totals are labelled with the primary currency, which the query also uses for
                // currency_symbol_new.
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtSymbol.Text = gVar.PrimaryCurrency.CurrencySymbol;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //刷新Grid
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            // The wait cursor is reset in finally, even when the load fails.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // Every refresh goes back to page 1, since the new result may have fewer pages
                // than before.
                mintCurPage = 1;
                LoadDataFromDB(blnNeedCloseCnn);
                ShowCurPage(mintCurPage);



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

        //从数据库那里读入数据到mDataSet
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strWhere = "";
            try
            {
                // Callers other than the constructor leave this true, so the shared connection is
                // closed before each query.
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }


                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A fresh DataSet means Fill creates table 0 anew instead of adding rows to the
                // previous "Query" table.
                mDataSet = new DataSet(); //重新实例化一个新的数据集


                // Trimmed keyword. When it is empty, no voucher-number filter is added.
                string strPara = txtKeywords.Text.Trim();



                //-------------组合查询条件---------------
                strSQL = "select distinct expense.* " +
                    ",DATE_FORMAT(expense.voucher_date, '%Y-%m-%d' ) " + " as voucher_date_new " +
                    ",FORMAT(total_amount," + gVar.SysPara.AmountDP.ToString() + "," + gFun.GetMySQLLocale()  +")" + " as total_amount_new " +
                    ",0 as has_right_edit,0 as has_right_delete " +
                     ",prepare_person.fullname as prepared_by_name" +
                     ",modify_person.fullname as modified_by_name" +
                    "," + gFun.SngQuote(gVar.PrimaryCurrency.CurrencySymbol) + " as currency_symbol_new" +
                     " from expense  " +
                    " left join user as prepare_person on prepare_person.user_id=expense.created_by  " +
                    " left join user as modify_person on modify_person.user_id=expense.modified_by " +
                    " left join money_io on money_io.voucher_id=expense.expense_id " +
                    " where expense.owner_id=" + gVar.gstrOwnerID + "  and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_EXPENSE.ToString() ;
                   

                // The base query joins money_io on the voucher id and requires the expense voucher
                // type, so only expenses with such a money_io row appear. distinct collapses
                // repeated rows. It also adds display columns: the date as yyyy-mm-dd,
                // total_amount formatted to the system's decimal places and locale, has_right_edit
                // and has_right_delete as 0 for ShowCurPage to fill, and the currency symbol.
                // Filters start with "and" because the base already has a where clause.
                if (strPara.Length > 0)
                {
                   
                    // The voucher number is matched against the pattern returned by gFun.SqlLike.
                    strWhere = " and (expense.voucher_no like " + gFun.SqlLike(strPara) + ")";

                  
                }

                // The category filter applies to money_io's category, and only when a category is
                // selected.
                if (cboExpenceCategory.SelectedValue != null)
                {
                    strWhere += " and money_io.income_expense_category_id="+cboExpenceCategory.SelectedValue;
                }
                if (dateVoucherFrom.SelectedDate != null)
                {
                    // Inclusive lower bound, with the date formatted by gFun.FormatDate and
                    // quoted.
                    strWhere += " and expense.voucher_date>=" + gFun.SngQuote(gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }
                if (dateVoucherTo.SelectedDate != null)
                {
                    // Inclusive upper bound, formatted the same way as the lower bound.
                    strWhere += " and expense.voucher_date<=" + gFun.SngQuote(gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }



                if (strWhere.Length > 0)
                {
                    strSQL = strSQL + strWhere;
                }


                // Newest first. expense_id desc orders vouchers that share a date.
                strSQL = strSQL + " order by expense.voucher_date desc,expense.expense_id desc ";

                // Runs on the shared connection with the command timeout from gConst.
                MySqlDataAdapter da = new MySqlDataAdapter(new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD } ); //连接数据库实例化mycommand(mysql数据的操作命令集合)
                da.Fill(mDataSet, "Query");//填充数据


                // The total is computed from the whole result set, not just the page shown.
                sysFun.SummaryAmount(mDataSet, "total_amount_new", txtTotalAmount);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void ClearCtrls()
        {
            try
            {
                // Only the keyword and both dates are cleared. The category and page size stay as
                // they are, and the grid is not reloaded until Search runs.
                txtKeywords.Text = "";
                dateVoucherFrom.SelectedDate = null;
                dateVoucherTo.SelectedDate = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // The header gives the absolute row number. For example, page 3 with size 20 gives row
            // index 0 the number 0 + 1 + 2 * 20 = 41.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;
        }


        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID;
                // The clicked image's Tag carries the expense id, which is passed to the view tab.
                strID = (sender as Image).Tag.ToString();
                MainWindow mainWin = (MainWindow)Window.GetWindow(this);
                mainWin.OpenTab(sender, e, MyClass.gConst.MSG_ID_EXPENSE, MyClass.gConst.OP_TYPE_VIEW, strID, null, null, null, null, null);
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
                string strID;
                // Same Tag lookup as view, but the tab opens in edit mode.
                strID = (sender as Image).Tag.ToString();
                MainWindow mainWin = (MainWindow)Window.GetWindow(this);
                mainWin.OpenTab(sender, e, MyClass.gConst.MSG_ID_EXPENSE, MyClass.gConst.OP_TYPE_EDIT, strID, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                // The voucher number is fetched only for the confirmation text.
                string strVoucherNo = MysqlClass.GetOneFieldValue("select voucher_no from expense where expense_id=" + strID);

                if (MessageBox.Show(gFun.ReadTextFromLanguage("20410") + gFun.ReadTextFromLanguage("10405") + strVoucherNo, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {

                    // Reload and the success message happen only when DeleteExpense returns true.
                    // RefreshGrid closes the connection and returns to page 1.
                    if (DeleteClass.DeleteExpense(strID) == true)
                    {
                        RefreshGrid();
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                    

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the last page computed by the previous ShowCurPage.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only when above page 1. A value below 1 is reset without redrawing.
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
            // At or past the last page, the page is only pinned to the total and nothing is
            // redrawn.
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
            // Re-queries with the current filters and resets to page 1.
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

                MainWindow mainWin = (MainWindow)Window.GetWindow(this);
                mainWin.OpenTab(sender, e, MyClass.gConst.MSG_ID_EXPENSE, MyClass.gConst.OP_TYPE_ADD);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter raises the Search button's Click event, so the keyword box and the button
                // share one code path.
                btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Returns true for admins. Otherwise the user needs ExpenseEdit plus either
        /// EditOtherVoucher or being the voucher's creator, which is read from expense.created_by.
        /// Without ExpenseEdit it returns false silently. Any exception, such as an unparsable
        /// created_by, shows its message and returns false. blnShowMsg only controls the "other
        /// user's voucher" message.
        /// </summary>
        bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool bln = false;
            try
            {
                ///------check right
                if (gVar.gUser.IsAdmin == 1)
                {
                    bln = true;
                }
                else
                {
                    if (gVar.gUser.ExpenseEdit == 1)
                    {
                        if (gVar.gUser.EditOtherVoucher == 1)
                        {
                            bln = true;
                        }
                        else
                        {
                            //---other user's voucher,cannot edit
                            if (int.Parse(MysqlClass.GetOneFieldValue("select created_by from expense where expense_id=" + strID)) != gVar.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(gFun.ReadTextFromLanguage("30032"));
                                }
                                bln = false;
                            }
                            else
                            {
                                bln = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return bln;
        }
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Relies on the id stored by grd_SelectionChanged.
                if (mstrRowID == null)
                {
                    return;
                }

                MainWindow mainWin = (MainWindow)Window.GetWindow(this);

                ///--only modify if he has edit right
                if (HasRightModifyVoucher(mstrRowID,false) == true)
                {
                    // The rights check passes false so it shows no message, and users without edit
                    // rights get the view tab instead.
                    mainWin.OpenTab(sender, e, MyClass.gConst.MSG_ID_EXPENSE, MyClass.gConst.OP_TYPE_EDIT, mstrRowID);
                }
                else
                {
                    //---view else
                    mainWin.OpenTab(sender, e, MyClass.gConst.MSG_ID_EXPENSE, MyClass.gConst.OP_TYPE_VIEW, mstrRowID);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // The shared small tooltip is closed when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void cboExpenceCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // When the shared refresh flag is set, the search is re-run on load. ShowCurPage
                // clears the flag afterwards.
                if (gVar.NeedRefreshOtherExpenseQuery == true)
                {
                    btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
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
                // The tooltip is closed on every selection change before the selected id is
                // updated.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    DataRowView r;

                    r = (DataRowView)grd.SelectedItem;
                    // The id is read from the bound row, since the grid's items are DataRowViews
                    // of the page table.
                    mstrRowID = r.Row["expense_id"].ToString();
                }
                else
                {
                    mstrRowID = null;
                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the cell under the context menu of grd.
            sysFun.CopyGridCell(e, grd);
        }
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored before any data is loaded, because ShowCurPage needs mDataSet.
            if (mDataSet == null)
            {
                return;
            }

            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                // The chosen size is saved under the same per-user key that InitCtrls reads. The
                // redraw below reuses cached rows without querying.
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_EXPENSE_QUERY, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());

            }

            ShowCurPage(mintCurPage);
        }

        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intBegin, intEnd, intPageSize;

                if (cboPageSize.SelectedValue == null)
                {
                    // Falls back to the default size when the combo has no selection.
                    intPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intPageSize;


                //----设置分页显示信息，包括总记录，总页数，当前记录------------------
                int intTotalRecords;
                intTotalRecords = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRecords);




                // Ceiling division. For example, 45 rows at size 20 gives 2 plus 1 for the
                // remainder, so 3 pages. Zero rows gives 0 pages, which is raised to 1.
                mintTotalPage = intTotalRecords / intPageSize;
                if (intTotalRecords % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1; //最少有一页
                }

                // The requested page is clamped into 1..mintTotalPage and kept in mintCurPage.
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



                //--set button show------------
                if (mintTotalPage <= 1)
                {
                    // One page hides all four buttons. On the first page, First and Prev are
                    // hidden. On a middle page, all are shown. On the last page, Next and Last are
                    // hidden.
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
                //--end set button show------

                //-------------按当前页剪切数据到要显示的表，并绑定到数据grid   

                System.Data.DataTable Application_Source_data_table = new System.Data.DataTable();
                // Clone copies only the columns. Rows for this page are imported below.
                Application_Source_data_table = mDataSet.Tables[0].Clone();

                // intBegin and intEnd are inclusive indexes. For example, page 3 at size 20 with
                // 45 rows gives 40 to 59, and 59 is clamped to 44, so 5 rows. With 0 rows, intEnd
                // becomes -1 and no rows are imported.
                intBegin = (intPageSize * (intCurPage - 1));
                if (intBegin < 0)
                {
                    intBegin = 0; //开始项目
                }
                intEnd = (intBegin + intPageSize - 1);
                if (intEnd > intTotalRecords - 1)
                {
                    intEnd = intTotalRecords - 1;//分页后最大项目
                }

         

                int intHasRightEdit = 0;
                int intHasRightDelete = 0;
           
                for (int i = intBegin; i <= intEnd; i++)
                {
                    Application_Source_data_table.ImportRow(mDataSet.Tables[0].Rows[i]);
                }
          

                for (int j = 0; j < Application_Source_data_table.Rows.Count; j++)
                {

                 


                    // Flags are reset for each row so one row's rights do not carry into the next.
                    intHasRightEdit = 0; intHasRightDelete = 0;
                    int int_created_by;
                    // created_by must parse as an integer, otherwise the catch stops the whole
                    // page.
                    int_created_by = int.Parse(Application_Source_data_table.Rows[j]["created_by"].ToString());
                    // Admins get both rights. For their own vouchers, users get edit and delete
                    // from ExpenseEdit and ExpenseDelete. For other users' vouchers,
                    // EditOtherVoucher is also needed.
                    if (gVar.gUser.IsAdmin == 1)
                    {
                        intHasRightEdit = 1;
                        intHasRightDelete = 1;
                    }
                    else
                    {
                        if (int_created_by == gVar.gUser.UserID)
                        {
                            if (gVar.gUser.ExpenseEdit == 1)
                            {
                                intHasRightEdit = 1;
                            }
                            if (gVar.gUser.ExpenseDelete == 1)
                            {
                                intHasRightDelete = 1;
                            }
                        }
                        else
                        {//单据的制单人为其他人
                            if (gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (gVar.gUser.ExpenseEdit == 1)
                                {
                                    intHasRightEdit = 1;
                                }
                                if (gVar.gUser.ExpenseDelete == 1)
                                {
                                    intHasRightDelete = 1;
                                }
                            }
                        }
                    }
                    // The results fill the placeholder columns that the query created as 0.
                    Application_Source_data_table.Rows[j]["has_right_edit"] = intHasRightEdit;
                    Application_Source_data_table.Rows[j]["has_right_delete"] = intHasRightDelete;


          
                     
                    // The yyyy-mm-dd text is parsed and shown again as a short date in the current
                    // culture's format.
                    Application_Source_data_table.Rows[j]["voucher_date_new"] = gFun.StrToDate(Application_Source_data_table.Rows[j]["voucher_date_new"].ToString()).ToShortDateString();
                }


        

                // The grid binds to the page table's default view, not to mDataSet.
                grd.ItemsSource = Application_Source_data_table.DefaultView;
                Application_Source_data_table.Dispose();

             
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The flag is cleared even when paging fails, so uc_Loaded does not keep
                // re-running the search.
                gVar.NeedRefreshOtherExpenseQuery = false;
            }


        }




    }
}
