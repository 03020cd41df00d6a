/*
 * Lists the owner's employees in a paged grid that can be filtered by keyword and by resigned
 * status, and opens add, edit and view dialogs or a role tab for a row. The constructor fills in
 * missing employee codes once per owner, sets the page size, applies the add permission and then
 * loads the data. LoadDataFromDB reads all matching rows into mDataSet at once, and ShowCurPage
 * copies one page out of that in-memory table, so the paging buttons never query the database.
 * Grid selection stores mstrID and mintCanEdit for double-click editing. The static
 * mblnNeedRefreshData flag, set through Feedback, decides whether the grid reloads after a dialog
 * closes.
 */
namespace seltalor.Settings
{
    using seltalor.MyClass;
    using MySql.Data.MySqlClient;
    using System;
    using System.Data;
    using System.Net.Http.Headers;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;


    public partial class Employee : UserControl
    {
        /// <summary>
        /// Current page, 1-based; ShowCurPage clamps it into 1..mintTotalPage.
        /// </summary>
        private int mintCurPage = 1;
        private DataSet mDataSet;
        /// <summary>
        /// Kept equal to the combo box value by InitCtrls and ShowCurPage, and used by
        /// grd_LoadingRow to number rows across pages.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Set by ShowCurPage and never below 1, even when there are no rows.
        /// </summary>
        private int mintTotalPage;
        /// <summary>
        /// Static, so one value is shared by every instance; Feedback sets it, and RefreshGrid and
        /// ShowCurPage clear it.
        /// </summary>
        private static bool mblnNeedRefreshData;
        /// <summary>
        /// Row ID and can_edit value of the selected grid row, kept by grd_SelectionChanged for
        /// grd_MouseDoubleClick.
        /// </summary>
        private string mstrID;
        private int mintCanEdit;
        public Employee()
        {
            try
            {
                this.InitializeComponent();
                MyClass.MysqlClass.CloseCnn(false);

                this.InitCtrls();

                // Codes are filled in before the first load because the grid query sorts by code.
                this.UpdateCode();

                this.Permission();

                this.RefreshGrid(false);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void Permission()
        {
            try
            {

                // Admins, or users whose EmployeeAdd is 1, see the add button; Hidden keeps its
                // layout space.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.EmployeeAdd == 1)
                {
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddNew.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UpdateCode()
        {
            MySqlTransaction myTran = null;
            bool blnIsTranOK = false;
            bool blnIsSetOldTrans = false;
            try
            {
                // The flag is stored per owner ID and written as 1 only after a successful commit,
                // so the backfill is retried on each open until it completes once for that owner.
                if (gVar.giniLocal.ReadInt("is_updated_employee_code", gVar.gstrOwnerID, 0) == 0)
                {
                    // Only rows without a code are read, in row_id order, so older rows get their
                    // codes first.
                    DataTable dtResult = MysqlClass.GetDataTable("select row_id  from employee where owner_id=" + gVar.gstrOwnerID + " and code is null  order by row_id asc ");
                    if (dtResult.Rows.Count > 0)
                    {
                        // A transaction is opened only when there are rows to fix;
                        // blnIsSetOldTrans tells the finally block that there is something to
                        // commit or roll back.
                        myTran = MysqlClass.Connection.BeginTransaction();
                        blnIsSetOldTrans = true;
                        int intFlag = 0;
                        for (int i = 0; i < dtResult.Rows.Count; i++)
                        {
                            intFlag = intFlag + 1;
                            string strId = dtResult.Rows[i]["row_id"].ToString();
                            string strCode = sysFun.GetNewEmployeeCode();
                            // A negative result stops the loop; the return still runs the finally
                            // block, which rolls back because blnIsTranOK is still false.
                            if (MysqlClass.ExecuteSQL("update employee set  code=" + gFun.SngQuote(strCode) + " where row_id=" + strId+ " and owner_id=" + gVar.gstrOwnerID, null, false) < 0)
                            {
                                return;
                            }                           
                        }
                        blnIsTranOK = true;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
            finally
            {
                // Commit only if every row was updated. For example, with three code-less rows
                // where the second update returns -1, everything rolls back, the flag is not
                // written and the next open tries again. An exception also leads to rollback after
                // its message is shown.
                if (blnIsSetOldTrans)
                {
                    if (blnIsTranOK)
                    {
                        myTran.Commit();
                        gVar.giniLocal.WriteInt("is_updated_employee_code", gVar.gstrOwnerID,  1);
                    }
                    else
                    {
                        myTran.Rollback();
                    }
                }
            }

        }



        public static void Feedback(bool blnNeedToRefresh)
        {
            mblnNeedRefreshData = blnNeedToRefresh;
        }

        private void InitCtrls()
        {
            try
            {
                // Fills the page-size combo box, passing the value stored under PAGE_SIZE for this
                // screen and user, or DEFAULT_PAGE_SIZE.
                sysFun.cboLoadPaging(this.cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_EMPLOYEE, "PAGE_SIZE", gConst.DEFAULT_PAGE_SIZE.ToString()), 500);
                // Throws if no value is selected; the catch only shows the message, and
                // mintPageSize keeps its default.
                mintPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void RefreshGrid(bool blnClosecnn)
        {
            try
            {
                // Starts again at page 1 because the new result may have fewer pages than the old
                // one.
                mintCurPage = 1;
                this.LoadDataFromDB(blnClosecnn);
                this.ShowCurPage(mintCurPage);
                mblnNeedRefreshData = false;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void LoadDataFromDB(bool blnClosecnn)
        {
            try
            {
                if (blnClosecnn)
                {
                    MysqlClass.CloseCnn(false);
                }
                if (mDataSet != null)
                {
                    mDataSet = null;
                }
                mDataSet = new DataSet();
                // can_edit and can_delete are built from the current user's flags, so every row
                // carries the same values. For example, IsAdmin 0 and EmployeeEdit 1 give "0=1 or
                // 1 =1", so can_edit is 1. status_note is the language text chosen by on_job.
                string commandText = "select employee.*,dept.dept_name " +
                    " ,(case when (" + 
                    gVar.gUser.IsAdmin.ToString() + "=1 or " + 
                    gVar.gUser.EmployeeEdit.ToString() +

                    " =1)  then 1  else 0 end) as can_edit " +

                    "  ,(case when (" +
                    gVar.gUser.IsAdmin.ToString() + "=1 or " +
                    gVar.gUser.EmployeeDelete.ToString() +

                    " =1)  then 1  else 0 end) as can_delete "
                     

                    + "  ,(case when on_job = 1 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10345")) + " else " + gFun.SngQuote(gFun.ReadTextFromLanguage("10591")) + " end) as status_note  from employee  left join dept on dept.dept_id=employee.dept_id   where employee.owner_id=" + gVar.gstrOwnerID+"";
                string strWhere = "";
                // Trimmed and lowercased, then compared with LIKE against lowercased columns, so
                // the search ignores case and matches part of a value.
                string strKeywords = this.txtKeywords.Text.Trim().ToLower();
                if (strKeywords.Length > 0)
                { 
                    // The single @keywords parameter is reused for all six columns.
                    strWhere +=  " and (lower(code) like @keywords or lower(fullname) like @keywords or lower(mobile) like @keywords or lower(remark) like @keywords or lower(dept_name) like @keywords or lower(email) like @keywords)";
                }


                // IsChecked is a nullable bool, so an indeterminate (null) check box does not
                // equal false and resigned employees are included.
                if (this.chkShowResignedEmployee.IsChecked == false)
                {
                    strWhere += " and on_job=1 ";
                }

                if (strWhere.Length > 0)
                {
                    commandText = commandText + strWhere;
                }


                commandText = commandText + " order by code asc,fullname asc ";
 
                    MySqlDataAdapter adapter ;
                    MySqlCommand command = new MySqlCommand(commandText, MysqlClass.Connection) {CommandTimeout = gConst.TIMEOUT_CMD};
                    if (strKeywords.Length > 0)
                    {
                        // The value is wrapped in wildcards; for example "ann" becomes "%ann%" and
                        // matches anywhere in the column.
                        command.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                    }
                    adapter = new MySqlDataAdapter(command);

                // The DataSet is new, so "data" is its only table, and ShowCurPage reads it as
                // Tables[0].
                adapter.Fill(mDataSet, "data");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            this.ShowCurPage(mintCurPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the last page computed by the most recent ShowCurPage.
            mintCurPage = mintTotalPage;
            this.ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only from page 2 or higher; otherwise nothing is redrawn.
            if (mintCurPage > 1)
            {
                mintCurPage--;
                this.ShowCurPage(mintCurPage);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // On the last page the value is clamped to the last page and nothing is redrawn.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage++;
                this.ShowCurPage(mintCurPage);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Passes true so LoadDataFromDB calls CloseCnn before querying.
            this.RefreshGrid(true);
        }

        private void txtKeywords_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter raises the search button's click, so it follows the same path as the
                // button.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run before any data has loaded; this check skips it until mDataSet
            // exists.
            if (mDataSet != null)
            {
                mintCurPage = 1;
                if (cboPageSize.SelectedValue != null)
                {
                    // Saves the chosen size for this screen and user; ShowCurPage reads the new
                    // size from the combo box.
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_EMPLOYEE, "PAGE_SIZE",cboPageSize.SelectedValue.ToString());
                }
                this.ShowCurPage(mintCurPage);
            }
        }

        private void imgDelete_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {

                MysqlClass.CloseCnn(false);

                string rowid = (sender as Image).Tag.ToString();

                // An employee still in use is not deleted; only a message is shown.
                if (EmployeeClass.IsUsing(rowid))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10721"));
                    return;
                }


                string strName = EmployeeClass.GetName(rowid);

                // Because && short-circuits, DeleteEmployee runs only after the user answers Yes,
                // and the refresh happens only if it returns true.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" + strName + ")", gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes && MyClass.DeleteClass.DeleteEmployee(rowid) )
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    this.RefreshGrid(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // Row header shows the overall position. For example, page 3 with page size 20 gives
            // the first row header 0 + 1 + 2 × 20 = 41.
            e.Row.Header = ((e.Row.GetIndex() + 1) + ((mintCurPage - 1) * mintPageSize));
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            Window window;
            try
            {
                 window = new EmployeeEditWindow();
                if (window != null)
                {
                    window.Owner = Window.GetWindow(this);
                    (window as  EmployeeEditWindow).ReceiveData(gConst.OP_TYPE_ADD, null);
                    window.ShowDialog();
                }
                // ShowDialog blocks until the dialog closes, so the flag is read after the dialog
                // has had a chance to set it.
                if (mblnNeedRefreshData)
                {
                    this.RefreshGrid(false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowEdit(string strUserID)
        {
            Window window;
            try
            {
                 window = new EmployeeEditWindow();
               
                if (window != null)
                {
                    window.Owner = Window.GetWindow(this);
                    (window as EmployeeEditWindow).ReceiveData(gConst.OP_TYPE_EDIT, strUserID);
                    window.ShowDialog();
                }
                if (mblnNeedRefreshData)
                {
                    this.RefreshGrid(false);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();
                // An empty Tag does not open the dialog.
                if (!(strID == null || strID.Length <= 0))
                {
                    this.ShowEdit(strID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {           
            try
            {
                string strID = (sender as Image).Tag.ToString();

                if (strID.Length <= 0)
                    return;

                Window window = new EmployeeEditWindow();
              
                if (window != null)
                {
                    window.Owner = Window.GetWindow(this);
                    (window as EmployeeEditWindow).ReceiveData(gConst.OP_TYPE_VIEW, strID);
                    window.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgResetPSW_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

       
        private void imgPerssion_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {       
                string strID = (sender as Image).Tag.ToString();                 
                // The hosting window is cast to MainWindow to open the role-edit tab with this
                // employee's row ID.
                var mainWin = ((MainWindow)Window.GetWindow(this));               
                mainWin.OpenTab(sender, e, gConst.MSG_ID_ROLE_EDIT, -1, strID, null, null, null, null, null);             
        }

        private void imgForbid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        private void grd_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (this.mstrID == null)
                {
                    return;
                }
                // Double-click edits only when the selected row's can_edit is 1, using the values
                // stored by grd_SelectionChanged.
                if (this.mintCanEdit == 1)
                {
                    ShowEdit(this.mstrID);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the shared tooltip when the mouse leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                // With no selection, the stored ID and permission are reset so a double-click does
                // nothing.
                if (grd.SelectedItem != null)
                {
                    DataRowView GridRow = (DataRowView)grd.SelectedItem;
                    mstrID = GridRow.Row["row_id"].ToString();
                    mintCanEdit = int.Parse(GridRow.Row["can_edit"].ToString());
                }
                else
                {
                    mstrID = null;
                    mintCanEdit = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Only clears the text box; the grid stays as it is until the next search.
            txtKeywords.Text = "";
        }

        private void ShowCurPage(int intCurPage)
        {
            try
            {
                int intEndPos;
                int intPageSize;
                int intStartPos;
                // Reads the page size again from the combo box so that a new selection takes
                // effect here.
                if (this.cboPageSize.SelectedValue == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(this.cboPageSize.SelectedValue.ToString());
                }
                this.mintPageSize = intPageSize;
                int intDataRowsCount = mDataSet.Tables[0].Rows.Count;
                txtTotalRecords.Text = Convert.ToString(intDataRowsCount);
                // Ceiling division. For example, 45 rows with size 20 give 2 with remainder 5, so
                // 3 pages.
                mintTotalPage = intDataRowsCount / intPageSize;
                if ((intDataRowsCount % intPageSize) > 0)
                {
                    mintTotalPage++;
                }
                // No rows still gives one page, so the label reads "1 / 1".
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                // Out-of-range page numbers are clamped for display and slicing, and mintCurPage
                // keeps the clamped page.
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
                // Hides the buttons that have nowhere to go: all four with a single page, first
                // and previous on page 1, and next and last on the final page.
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
                else if ((intCurPage > 1) && (intCurPage < mintTotalPage))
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
                int i;
                DataTable dt = new DataTable();
                // Clone copies only the columns, so the page table starts empty with the same
                // schema.
                dt = mDataSet.Tables[0].Clone();
                // Page 3 with size 20 starts at index 40 and ends at 59. With 45 rows the end is
                // clamped to 44, so rows 40–44 are shown. With no rows the end is -1 and the loop
                // copies nothing.
                intStartPos = intPageSize * (intCurPage - 1);
                if (intStartPos < 0)
                {
                    intStartPos = 0;
                }
                intEndPos = intStartPos + intPageSize - 1;
                if (intEndPos > (intDataRowsCount - 1))
                {
                    intEndPos = intDataRowsCount - 1;
                }
                for (i = intStartPos; i <= intEndPos; i++)
                {
                    dt.ImportRow(mDataSet.Tables[0].Rows[i]);
                }
                grd.ItemsSource = dt.DefaultView;
                dt.Dispose();
                // Clears a pending refresh request, since the grid has just been redrawn.
                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
    }
}
