/*
 * Shows the current owner's income vouchers in a paged grid, filtered by voucher-number keyword,
 * category and voucher date range. RefreshGrid resets to page 1, runs one query that loads every
 * matching row into the static mDataSet, and then calls ShowCurPage. ShowCurPage copies one page
 * of rows into a new table, works out per-row edit and delete flags from the user's rights, and
 * binds that table to the grid. The paging buttons and the page-size combo only move the static
 * page counters and call ShowCurPage again, without going back to the database. View, edit, add
 * and double-click all open tabs in MainWindow through OpenTab, passing an operation type and the
 * voucher id.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    public partial class IncomeList : UserControl
    {
        /// <summary>
        /// These fields are static, so every IncomeList instance shares them. mDataSet holds the
        /// full unpaged query result, and ShowCurPage reads it as Tables[0].
        /// </summary>
        private static DataSet mDataSet = null;
        /// <summary>
        /// mintCurPage is 1-based. ShowCurPage clamps it into 1..mintTotalPage, so Prev and Next
        /// always start from the page actually shown.
        /// </summary>
        private static int mintCurPage = 1;
        private static int mintTotalPage = 0;
        /// <summary>
        /// ShowCurPage overwrites this with the combo's value on every call. grd_LoadingRow uses it
        /// to number rows across pages.
        /// </summary>
        private static int mintPageSize = MyClass.gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Holds the income_id of the selected grid row as a string, or null when nothing is
        /// selected. grd_SelectionChanged sets it and grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrRowID;

        public IncomeList()
        {
            try
            {
                InitializeComponent();
                // uc_Loaded searches again only when this flag is true. Clearing it here keeps the
                // first Loaded event from repeating the query that RefreshGrid runs just below.
                MyClass.gVar.NeedRefreshOtherIncomeQuery = false;
                // InitCtrls must run before RefreshGrid, because the query reads dateVoucherFrom
                // and cboCategory, and ShowCurPage reads cboPageSize.
                InitCtrls();
                // Passing false skips closing the connection before this first load.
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
            // The Add button is shown to users with the income-add right or to admins; everyone
            // else gets it collapsed.
            if (MyClass.gVar.gUser.IncomeAdd == 1 || MyClass.gVar.gUser.IsAdmin == 1)
            {
                btnAddNew.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddNew.Visibility = Visibility.Collapsed;
            }
        }

        private void InitCtrls()
        {
            try
            {
                // The default lower bound is the first day of the month six months back. For
                // example, on the 15th of March, AddMonths(-6) gives the 15th of September, and
                // AddDays(1 - 15) moves back 14 days to the 1st of September.
                dateVoucherFrom.SelectedDate = DateTime.Now.AddMonths(-6).AddDays(1 - DateTime.Now.Day);

              

                // Only the current owner's income categories are loaded, sorted by name, and this
                // combo's selected value becomes the @category_id filter.
                string strSQL = "select category_id,category_name from income_category " +
                                        "where owner_id=" + MyClass.gVar.gstrOwnerID +
                                        " order by category_name ";
                MyClass.sysFun.cboLoadFromDB(cboCategory, strSQL);


                // The page size is read from the per-user ini value stored under the income query
                // message id and the "PAGE_SIZE" key. cboPageSize_SelectionChanged writes it back
                // under the same key.
                MyClass.sysFun.cboLoadPaging(cboPageSize, MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_INCOME_QUERY, "PAGE_SIZE", MyClass.gConst.DEFAULT_PAGE_SIZE.ToString()), 500);

                txtCurrencyCodeTotal.Text = MyClass.gVar.PrimaryCurrency.CurrencyCode;
                txtSymbol.Text = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void RefreshGrid(bool blnNeedCloseCnn = true)
        {
            // The wait cursor is cleared in finally, so it is restored even when loading or paging
            // throws.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Each new search starts at page 1, because the old page number may not exist in
                // the new result.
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
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strSearch = "";
            try
            {
                // Callers pass true when refreshing after a search or delete. The constructor
                // passes false.
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }

                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                // A fresh DataSet is built on every load. The grid stays bound to the page table
                // ShowCurPage built earlier until ShowCurPage runs again.
                mDataSet = new DataSet();

                string strKeywords = txtKeywords.Text.Trim();
                // has_right_edit and has_right_delete come back as 0 placeholders that ShowCurPage
                // fills per row. voucher_date_new arrives as yyyy-mm-dd text, and total_amount_new
                // is formatted with AmountDP decimals in the MySQL locale. Because the where
                // clause tests money_io.voucher_type_id, only incomes with a money_io row of the
                // income document type are returned. distinct collapses incomes that several such
                // rows would repeat.
                strSQL = "select distinct income.* ,DATE_FORMAT(income.voucher_date, '%Y-%m-%d')  as voucher_date_new " +
                            ",FORMAT(total_amount," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as total_amount_new " +
                            ",0 as has_right_edit" +
                            ",0 as has_right_delete" +
                            " ,prepare_person.fullname as prepared_by_name" +
                            " ,modify_person.fullname as modified_by_name" +
                            "," + MyClass.gFun.SngQuote(MyClass.gVar.PrimaryCurrency.CurrencySymbol) + "" +
                            " as currency_symbol_new " +

                             " from income " +
                             " left join user as prepare_person on prepare_person.user_id=income.created_by" +
                            " left join user as modify_person on modify_person.user_id=income.modified_by" +
                             " left join money_io on money_io.voucher_id=income.income_id " +

                             "where income.owner_id=" + MyClass.gVar.gstrOwnerID +
                              " and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_INCOME;
                // The keyword is matched against voucher_no only, through SqlLike.
                if (strKeywords.Length > 0)
                {
                    strSearch = " and (income.voucher_no like " + MyClass.gFun.SqlLike(strKeywords) + ")";
                }

                // The category goes in as a parameter. The same null check at the command below
                // adds its value, so the placeholder and the parameter always appear together.
                if (cboCategory.SelectedValue != null)
                {
                    strSearch = strSearch + " and money_io.income_expense_category_id=@category_id";
                }

                // Both date bounds are inclusive, and each is applied only when its picker has a
                // date.
                if (dateVoucherFrom.SelectedDate.HasValue)
                {
                    strSearch = strSearch + " and income.voucher_date>=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateVoucherFrom.SelectedDate.Value));
                }

                if (dateVoucherTo.SelectedDate.HasValue)
                {
                    strSearch = strSearch + " and income.voucher_date<=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDate(dateVoucherTo.SelectedDate.Value));
                }

                if (strSearch.Length > 0)
                {
                    strSQL += strSearch;
                }

                // Newest vouchers come first, with income_id descending as a tie-breaker so rows
                // on the same date keep a fixed order across pages.
                strSQL += " order by income.voucher_date desc,income.income_id desc ";
                MySqlCommand myCmd = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD };
                if (cboCategory.SelectedValue != null)
                {
                    myCmd.Parameters.AddWithValue("@category_id", cboCategory.SelectedValue.ToString());
                }
                MySqlDataAdapter myDA = new MySqlDataAdapter(myCmd);
                // The result lands in a table named "Query". It is the only table filled here,
                // which is why ShowCurPage reads Tables[0].
                myDA.Fill(mDataSet, "Query");
                // The total is summed over every matching row, not just the visible page.
                MyClass.sysFun.SummaryAmount(mDataSet, "total_amount_new", txtTotalAmount);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only the keyword and the two dates are reset; the category stays as chosen. No search
        /// runs until the user searches again.
        /// </summary>
        private void ClearCtrls()
        {
            try
            {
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
            // Row headers number rows across pages. For example, on page 3 with a page size of 20,
            // the first row (index 0) gets 0 + 1 + 2 * 20 = 41.
            e.Row.Header = (e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize).ToString();
        }
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag carries the income_id of its row.
                string strID = (sender as Image).Tag.ToString();
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, MyClass.gConst.MSG_ID_INCOME,
                    MyClass.gConst.OP_TYPE_VIEW,
                   strID);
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
                string strID = (sender as Image).Tag.ToString();
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, MyClass.gConst.MSG_ID_INCOME,
                    MyClass.gConst.OP_TYPE_EDIT,
                   strID);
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
                string strOldValue;
                // The voucher number is fetched only to show it in the confirmation message.
                strOldValue = MyClass.MysqlClass.GetOneFieldValue("select voucher_no from income where income_id=" + strID);

                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020") +
                    MyClass.gFun.ReadTextFromLanguage("10405") + strOldValue,
                    MyClass.gFun.ReadTextFromLanguage("30021"),
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The grid reloads, back to page 1, and the success message shows only when
                    // DeleteIncome returns true.
                    if (MyClass.DeleteClass.DeleteIncome(strID))
                    {
                        RefreshGrid(true);
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30018"));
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
            // Jumps straight to the last page computed by the previous ShowCurPage call.
            mintCurPage = mintTotalPage;
            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // On page 1 Prev does nothing. A value below 1 is only reset, without redrawing.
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
            // On or past the last page Next does nothing except pin the counter to mintTotalPage.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
                return;
            }
            else
            {
                mintCurPage++;
                ShowCurPage(mintCurPage);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            RefreshGrid(true);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearCtrls();
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                mw.OpenTab(sender, e, MyClass.gConst.MSG_ID_INCOME,
                   MyClass.gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter raises the Search button's Click, so it takes the same path as clicking
                // the button.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        /// <summary>
        /// Admins always pass. Other users need the income-edit right, and without the right to
        /// edit others' vouchers they must also be the voucher's creator, read from
        /// income.created_by. Missing the edit right returns false with no message; blnShowMsg only
        /// governs the not-creator message. A failed lookup or parse is caught, shown, and returns
        /// false.
        /// </summary>
        private bool HasRightModifyVoucher(string strID, bool blnShowMsg = true)
        {
            bool blnResult = false;
            try
            {
                if (MyClass.gVar.gUser.IsAdmin == 1)
                {
                    blnResult = true;
                }
                else
                {
                    if (MyClass.gVar.gUser.IncomeEdit == 1)
                    {
                        if (MyClass.gVar.gUser.EditOtherVoucher == 1)
                        {
                            blnResult = true;
                        }
                        else
                        {
                            int intCreatedBy = int.Parse(MyClass.MysqlClass.GetOneFieldValue("select created_by from income where income_id=" + strID));
                            if (intCreatedBy != MyClass.gVar.gUser.UserID)
                            {
                                if (blnShowMsg)
                                {
                                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30032"));
                                }
                                blnResult = false;
                            }
                            else
                            {
                                blnResult = true;
                            }
                        }
                    }
                }
                return blnResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-click does nothing when no row is selected.
                if (mstrRowID == null)
                {
                    return;
                }
                // hasrightmodify
                MainWindow mw = (MainWindow)Window.GetWindow(this);
                // Users who may modify the voucher get an edit tab, everyone else gets a view tab.
                // The not-allowed message is suppressed because falling back to view is the
                // intended outcome.
                if (HasRightModifyVoucher(mstrRowID,false))
                {
                    mw.OpenTab(sender, e, MyClass.gConst.MSG_ID_INCOME,
                    MyClass.gConst.OP_TYPE_EDIT,
                   mstrRowID);
                }
                else
                {
                    mw.OpenTab(sender, e, MyClass.gConst.MSG_ID_INCOME,
                        MyClass.gConst.OP_TYPE_VIEW,
                       mstrRowID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the grid.
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        private void cboExpenceCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The search runs through the button's Click event, so it follows the same
                // RefreshGrid(true) path as a user search.
                if (MyClass.gVar.NeedRefreshOtherIncomeQuery)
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
                MyClass.gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    // SelectedItem is a DataRowView because ShowCurPage binds the grid to a
                    // DataTable's DefaultView.
                    DataRowView dr = (DataRowView)grd.SelectedItem;
                    mstrRowID = dr.Row["income_id"].ToString();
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
            MyClass.sysFun.CopyGridCell(e, grd);
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before the first load there is nothing to page, so the size change is neither
            // applied nor saved.
            if (mDataSet == null)
            {
                return;
            }
            // Returns to page 1, because the current page number may not exist under the new page
            // size.
            mintCurPage = 1;
            if (cboPageSize.SelectedValue != null)
            {
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_INCOME_QUERY, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }
            ShowCurPage(mintCurPage);
        }

        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intStart;
                int intEnd;
                int intFinal;
                // With no size selected, DEFAULT_PAGE_SIZE is used.
                if (cboPageSize.SelectedValue == null)
                {
                    intFinal = MyClass.gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intFinal = int.Parse(cboPageSize.SelectedValue.ToString());
                }
                mintPageSize = intFinal;
                int intTotalRec = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intTotalRec);
                // The page count rounds up. For example, 45 records at 20 per page gives 45 / 20 =
                // 2, and the remainder of 5 adds one more page, so 3 pages. Zero records gives 0
                // pages, which the next check raises to 1.
                mintTotalPage = intTotalRec / intFinal;
                if (intTotalRec % intFinal > 0)
                    mintTotalPage++;

                if (mintTotalPage <= 0)
                    mintTotalPage = 1;

                // The requested page is clamped into 1..mintTotalPage and kept in mintCurPage, so
                // later Prev/Next start from the page shown.
                if (intCurPage < 1)
                    intCurPage = 1;
                else if (intCurPage > mintTotalPage)
                    intCurPage = mintTotalPage;

                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                // Only one page hides every navigation button. Page 1 hides First and Prev, a
                // middle page shows all four, and the last page hides Next and Last.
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

                System.Data.DataTable mDataTable;
                mDataTable = new System.Data.DataTable();
                // Clone copies the columns and no rows, so the page table has the same schema as
                // the full result.
                mDataTable = mDataSet.Tables[0].Clone();



                // For page 3 at 20 per page, start is 40 and end is 59, and with 45 records end is
                // cut to 44. With zero records end becomes -1, and the loop adds no rows.
                intStart = intFinal * (intCurPage - 1);
                if (intStart < 0)
                {
                    intStart = 0;
                }
                intEnd = intStart + intFinal - 1;
                if (intEnd > intTotalRec - 1)
                {
                    intEnd = intTotalRec - 1;
                }
                for (int i = intStart; i <= intEnd; i++)
                {
                    mDataTable.ImportRow(mDataSet.Tables[0].Rows[i]);
                }

                int intEdit;
                int intDelete;
                int intCreated;

                // The flags are computed only for rows on this page.
                for (int i = 0; i < mDataTable.Rows.Count; i++)
                {
                    intCreated = int.Parse(mDataTable.Rows[i]["created_by"].ToString());

                    intEdit = 0;
                    intDelete = 0;
                    // Admins get both rights. A creator gets edit and delete from the income-edit
                    // and income-delete rights. A non-creator gets them only if they may also edit
                    // others' vouchers. These flags feed the grid's edit and delete images, while
                    // HasRightModifyVoucher decides between edit and view on double-click.
                    if (MyClass.gVar.gUser.IsAdmin == 1)
                    {
                        intEdit = 1;
                        intDelete = 1;
                    }
                    else
                    {
                        if (intCreated == MyClass.gVar.gUser.UserID)
                        {
                            if (MyClass.gVar.gUser.IncomeEdit == 1)
                            {
                                intEdit = 1;
                            }
                            if (MyClass.gVar.gUser.IncomeDelete == 1)
                            {
                                intDelete = 1;
                            }
                        }
                        else
                        {
                            if (MyClass.gVar.gUser.EditOtherVoucher == 1)
                            {
                                if (MyClass.gVar.gUser.IncomeEdit == 1)
                                {
                                    intEdit = 1;
                                }
                                if (MyClass.gVar.gUser.IncomeDelete == 1)
                                {
                                    intDelete = 1;
                                }
                            }
                        }
                    }
                    mDataTable.Rows[i]["has_right_edit"] = intEdit;
                    mDataTable.Rows[i]["has_right_delete"] = intDelete;
                    // The yyyy-mm-dd text from the query is parsed with StrToDate and rewritten as
                    // a short date string for display.
                    mDataTable.Rows[i]["voucher_date_new"] = MyClass.gFun.StrToDate(mDataTable.Rows[i]["voucher_date_new"].ToString()).ToShortDateString();
                }
                grd.ItemsSource = mDataTable.DefaultView;
                mDataTable.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The refresh flag is cleared after every page display, whether or not it
                // succeeded.
                MyClass.gVar.NeedRefreshOtherIncomeQuery = false;
            }
        }
    }
}
