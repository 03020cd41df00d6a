/*
 * Lists the current owner's customers in a paged, filterable grid, and opens dialogs or a tab to
 * add, view, edit, import or delete them or to set exclusive prices. Every reload goes through
 * RefreshGrid. It calls LoadDataFromDB to query one page, and optionally the total count, into
 * mDataSet. It then calls ShowDataOfCurPage to work out the page count, clamp the page, set the
 * paging buttons and bind the grid. Paging handlers change mintCurPage or mintPageSize before
 * calling RefreshGrid, while searches and filter changes also reset the page to 1 and recount.
 * Dialogs report changes through the static Feedback flag, which the caller checks once ShowDialog
 * returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;

using seltalor;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// Customer.xaml 的交互逻辑
    /// </summary>
    public partial class Customer : UserControl
    {
        /// <summary>
        /// Holds the single "data" table filled by LoadDataFromDB; its rows are cleared and
        /// refilled on every load, and ShowDataOfCurPage binds Tables[0] to the grid.
        /// </summary>
        private DataSet mDataSet = new DataSet();
        /// <summary>
        /// One-based page number; it is clamped by the page buttons and reset to 1 by a new search.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// Page count worked out in ShowDataOfCurPage from mintTotal and mintPageSize, never below
        /// 1; the last-page and next-page buttons read it.
        /// </summary>
        private int mintTotalPage = 0;
        /// <summary>
        /// Number of matching customers from the count query; it is refreshed only when RefreshGrid
        /// is called with blnNeedGetTotalRec true, so plain paging reuses the previous value.
        /// </summary>
        private int mintTotal = 0;
        /// <summary>
        /// Rows per page; feeds both the LIMIT clause and the row-number header, and changes only
        /// through the rows-per-page combo.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        /// <summary>
        /// Static so Feedback can set it without an instance; callers clear it before a dialog and
        /// test it afterwards, and RefreshGrid and ShowDataOfCurPage clear it again after a reload.
        /// </summary>
        private static bool mblnNeedRefreshData = false;
        /// <summary>
        /// True until the Loaded event; while it is true the combo selection handlers do nothing,
        /// so selections made during construction do not start extra queries.
        /// </summary>
        private bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Set once the category combo has been filled from the database, so later clicks do not
        /// query again.
        /// </summary>
        private bool mblnAlreadyLoadCategory = false;

        /// <summary>
        /// row_id of the grid's selected row as text, or null when nothing is selected; used by
        /// double-click editing.
        /// </summary>
        private string mstrCustomerID = null;
        /// <summary>
        /// 1 when the selected row's has_right_edit column is 1, else 0; double-click editing also
        /// checks gVar.gUser.CustomerEdit.
        /// </summary>
        private int mintHasRightEdit = 0;

        /// <summary>
        /// Builds the paging combo and loads the first page with a fresh total before the control
        /// is shown.
        /// </summary>
        public Customer()
        {
            try
            {
                InitializeComponent();

                //初始化控件
                InitCtrls();

                //刷新网格和数据集
                RefreshGrid(true, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            mblnFirstTimeLoad = false;
        }
        private void InitCtrls()
        {
            try
            {
                sysFun.cboLoadPaging(this.cboRowsOfEachPage, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// blnNeedCloseCnn closes the shared connection first and blnNeedGetTotalRec recounts the
        /// matches. LoadDataFromDB shows its own errors, so ShowDataOfCurPage still runs and
        /// displays whatever mDataSet then holds.
        /// </summary>
        public void RefreshGrid(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                //加载数据
                LoadDataFromDB(blnNeedCloseCnn, blnNeedGetTotalRec);

                //显示当前页的数据
                ShowDataOfCurPage(mintCurPage);

                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Restored in finally so an exception cannot leave the wait cursor on.
                Mouse.OverrideCursor = null;
            }
        }
        /// <summary>
        /// Builds one SQL select from pieces: strPart1 holds the joins and strPart2 the filters.
        /// Both are reused by the count query, so the total matches the listed rows, while the page
        /// query adds grouping, ordering by cs_code and a LIMIT for the current page.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true, bool blnNeedGetTotalRec = true)
        {
            string strSql = null;
            string strPart1 = null;
            string strPart2 = null;
            string strPart3 = null;
            string strPart4 = null;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }

                // Clear removes the rows but keeps the table, so the Fill below refills the same
                // "data" table.
                mDataSet.Clear();

                strSql = "select distinct customer_supplier.row_id,customer_supplier.cs_name,customer_supplier.cs_code,customer_supplier.is_reserved,customer_supplier.status_id,customer_supplier.type,customer_supplier.price_level_id, customer_supplier.category_id,customer_supplier.description, '' as status_name, customer_category.category_name";
                // Turns price_level_id 1, 2 and 3 into display text read from the language
                // resources; any other value shows as an empty string.
                strSql += ", (case when price_level_id=1 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10017")) + " when price_level_id=2 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("10018")) + " when price_level_id=3 then " + gFun.SngQuote(gFun.ReadTextFromLanguage("20418")) + " else  ''  end) as price_level_name";
                // The user's permission flags are written into the SQL as literals, so
                // has_right_edit and has_right_delete are the same for every row. With IsAdmin
                // printing as 0 and CustomerEdit as 1, the text reads "case when 0=1 then 1 when
                // 1=1 then 1 else 0 end", giving 1. has_right_ep is 1 only for rows with
                // price_level_id 3 when the user is admin or has EPView.
                strSql += ", (case when " + gVar.gUser.IsAdmin.ToString() + "=1  then 1" + "  when " + gVar.gUser.CustomerEdit.ToString() + "=1 then 1" +"  else 0  end) as has_right_edit, (case when " + gVar.gUser.IsAdmin.ToString() + "=1  then 1" + "  when " + gVar.gUser.CustomerDelete.ToString() + "=1 then 1" + "  else 0  end) as has_right_delete, (case when price_level_id=3 && (" + gVar.gUser.IsAdmin.ToString() + "=1 || " + gVar.gUser.EPView.ToString() + "=1)" + " then 1" + "  else 0  end) as has_right_ep ";
                // Joins each address as contact, phone and address with commas, taking mobile when
                // it is non-null and non-empty and tel otherwise; several addresses of one
                // customer are joined with " / ". concat_ws skips NULL parts.
                strSql += ", group_concat(concat_ws(',',customer_supplier_addr.contact,if (isnull(customer_supplier_addr.mobile)=0 && length(customer_supplier_addr.mobile)>0,customer_supplier_addr.mobile,customer_supplier_addr.tel),customer_supplier_addr.address) separator ' / ')  as addr_new";
                // The balance is initial_due plus the sum of due_added over this customer's valid
                // money_io rows, with ifnull turning "no rows" into 0. For example, initial_due
                // 100 with due_added 20 and 30 gives 150, which MySQL FORMAT turns into text with
                // the configured decimal places and group separators.
                strSql += ",  FORMAT((select customer_supplier.initial_due+ ifnull(sum(money_io.due_added),0) from money_io where money_io.is_valid=1 and money_io.customer_supplier_id=customer_supplier.row_id)," + gVar.gSysParas.AmountDecimalPlaces.ToString() + ") as  due_new ";

                // The address join yields one row per address, which is why the page query groups
                // by row_id and the count uses count(distinct row_id).
                strPart1 = " from customer_supplier  left join customer_category on customer_category.category_id=customer_supplier.category_id  left join customer_supplier_addr on customer_supplier_addr.customer_supplier_id = customer_supplier.row_id  ";
                strSql += strPart1;

                //条件
                strPart2 = "  where customer_supplier.owner_id=" + gVar.gstrOwnerID + "  and customer_supplier.is_reserved=0   and (type=1 or type=3)";

                //关键字
                string strKeywords = txtKeywords.Text.Trim().ToLower();
                // Keywords are trimmed, lowercased and matched against lowercased name, code,
                // description and address fields, while mobile and tel are compared without LOWER.
                // Because address columns take part, a customer is listed when any one of its
                // addresses matches.
                if (strKeywords.Length > 0)
                {
                    strPart2 = strPart2 + " and (LOWER(customer_supplier.cs_name)  like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier.cs_code) like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier.description) like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier_addr.contact) like " + gFun.SqlLike(strKeywords) + " or customer_supplier_addr.mobile like " + gFun.SqlLike(strKeywords) + " or customer_supplier_addr.tel like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier_addr.wechat) like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier_addr.email)  like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier_addr.address) like " + gFun.SqlLike(strKeywords) + " or LOWER(customer_supplier_addr.remark) like " + gFun.SqlLike(strKeywords) + ")";
                }

                //分类
                if (cboCustomerCategory.SelectedValue != null)
                {
                    // A null selection means no category filter; otherwise the selected value is
                    // appended as it is.
                    strPart2 = strPart2 + " and customer_supplier.category_id=" + cboCustomerCategory.SelectedValue.ToString();
                }

                //价格类型
                if (cboPriceLevel.SelectedValue != null)
                {
                    // Same for the price level: no selection means all levels.
                    strPart2 = strPart2 + " and customer_supplier.price_level_id=" + cboPriceLevel.SelectedValue.ToString();
                }

                // strPart2 always starts with the owner, is_reserved=0 and type 1 or 3 conditions,
                // and the keyword, category and price-level tests are appended to it with "and".
                strSql += strPart2;

                // Grouping by row_id gives one row per customer, so group_concat can collect all
                // its addresses.
                strPart3 = " group by customer_supplier.row_id ";
                strSql += strPart3;

                strPart4 = " order by customer_supplier.cs_code asc ";
                strSql += strPart4;

                //翻页
                int intPageStart = (mintCurPage - 1) * mintPageSize;
                // MySQL "limit offset,count": page 3 with 20 rows per page gives "limit 40,20".
                string strLimit = " limit " + intPageStart.ToString() + "," + mintPageSize.ToString();
                strSql += strLimit;

                // The count query takes the same joins and filters but no grouping, ordering or
                // limit, so it counts all matching customers, not just the page.
                if (blnNeedGetTotalRec == true)
                {
                    //加载总记录条数
                    string strSql2;
                    strSql2 = "select count(distinct customer_supplier.row_id) as total ";
                    strSql2 += strPart1;
                    strSql2 += strPart2;
                    // If the returned value is not a number, Int32.Parse throws; the catch shows
                    // the message and the page query below is skipped.
                    mintTotal = Int32.Parse(MysqlClass.GetOneFieldValue(strSql2));
                }

                // Runs the page query on the MysqlClass connection and fills the "data" table.
                MySqlDataAdapter mDataAdapter = new MySqlDataAdapter(new MySqlCommand(strSql, MysqlClass.Connection));
                mDataAdapter.Fill(mDataSet, "data");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The connection is closed whether or not loading succeeded.
                MysqlClass.CloseCnn();
            }
        }
        private void cboCustomerCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == false)
            {
                // Raising Click runs the same full search as the button, so the total is counted
                // again and the current page goes back to 1.
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }
        /// <summary>
        /// The paging buttons call RefreshGrid with blnNeedGetTotalRec false and reuse mintTotal,
        /// because the filters have not changed.
        /// </summary>
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;

            RefreshGrid(true, false);
        }
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // mintTotalPage comes from the last ShowDataOfCurPage call.
            mintCurPage = mintTotalPage;

            RefreshGrid(true, false);
        }
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves and queries only when there is a previous page; at page 1 nothing reloads.
            if (mintCurPage > 1)
            {
                mintCurPage = mintCurPage - 1;

                RefreshGrid(true, false);
            }
            else if (mintCurPage < 1)
            {
                mintCurPage = 1;
            }
        }
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page it only clamps mintCurPage and does not query.
            if (mintCurPage >= mintTotalPage)
            {
                mintCurPage = mintTotalPage;
            }
            else
            {
                mintCurPage = mintCurPage + 1;

                RefreshGrid(true, false);
            }
        }
        /// <summary>
        /// A new search starts again at page 1 and recounts, since the filters may have changed.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;
            RefreshGrid(true, true);
        }
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the keyword box runs the same search as the button.
            if (e.Key == Key.Return) this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
        private void cboRowsOfEachPage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == false)
            {
                if ((mDataSet != null))
                {
                    //设置当前页为第一页
                    mintCurPage = 1;

                    //刷新网格和数据集
                    if (this.cboRowsOfEachPage.SelectedValue == null) mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                    else
                    {
                        // The combo items are DataRowViews whose rows_of_show column holds the
                        // page size; a null selection falls back to the default size.
                        DataRowView drv = this.cboRowsOfEachPage.SelectedItem as DataRowView;
                        mintPageSize = Int32.Parse(drv["rows_of_show"].ToString());
                    }
                    // The page goes back to 1 because the old page may not exist at the new size;
                    // the total is unchanged, so it is not recounted.
                    RefreshGrid(true, false);
                }
            }
        }
        /// <summary>
        /// Deletes the customer whose row_id is in the clicked image's Tag. When
        /// CustomerClass.IsUsingCustomer returns true, or the user cancels the confirmation that
        /// shows the cs_name, nothing changes. Only when DeleteCustomer returns true are the
        /// current page reloaded and sysFun.SetFlagOfCustomer(true) called.
        /// </summary>
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool blnNeedRefreshGrid = false;
            string strCustomerID = null;
            try
            {
                strCustomerID = (sender as Image).Tag.ToString();

                //检查是否已经使用
                if (CustomerClass.IsUsingCustomer(strCustomerID, true)) return;
                else
                {
                    MysqlClass.CloseCnn();
                    string nameStr = MysqlClass.GetOneFieldValue("select cs_name from customer_supplier where row_id=" + strCustomerID);
                    if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "(" + nameStr + ")", gFun.ReadTextFromLanguage("30021"),
                        MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        blnNeedRefreshGrid = DeleteClass.DeleteCustomer(strCustomerID);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (blnNeedRefreshGrid)
                {
                    RefreshGrid(true, false);

                    sysFun.SetFlagOfCustomer(true);

                    //提醒已经被删除
                    MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                }
            }
        }
        private void RemoveCustomerFromDataSet(string strCustomerID, int intCurPage, int intPageSize)
        {
            try
            {
                int intStart = (intCurPage - 1) * intPageSize;

                int i;
                int intEnd = intStart + intPageSize;
                if (intEnd > (mDataSet.Tables[0].Rows.Count - 1)) intEnd = mDataSet.Tables[0].Rows.Count - 1;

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
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Row numbers continue across pages: on page 3 with 20 rows per page, the first row shows
        /// 0 + 1 + 40 = 41.
        /// </summary>
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1) + ((mintCurPage - 1) * mintPageSize);
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared before the dialog so that only a Feedback(true) made while it is open
                // triggers the reload with a fresh total.
                mblnNeedRefreshData = false;

                CustomerSetupWindow objWindow = new CustomerSetupWindow();
                objWindow.Owner = Window.GetWindow(this);
                objWindow.ReceiveData((int)Enumjalletia.ActionStatus.ActionAdd);
                objWindow.ShowDialog();

                if (mblnNeedRefreshData)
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
        /// Opens the setup window in edit mode for the given id and, as with adding, reloads with a
        /// recount only if the flag is set once the window closes.
        /// </summary>
        private void ShowCustomerEdit(string strCustomerID)
        {
            try
            {
                CustomerSetupWindow objWindow = new CustomerSetupWindow();
                objWindow.Owner = Window.GetWindow(this);
                objWindow.ReceiveData((int)Enumjalletia.ActionStatus.ActionEdit, strCustomerID);
                objWindow.ShowDialog();

                if (mblnNeedRefreshData)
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
            string strCustomerID = null;

            try
            {
                // The image's Tag holds the customer's row_id; an empty id does nothing.
                strCustomerID = (sender as Image).Tag.ToString();

                if (strCustomerID.Length <= 0) return;

                ShowCustomerEdit(strCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the online trial has expired, import is refused with a message before any
                // window opens.
                if (gVar.gblnIsUsingOnlineTrial == true && gVar.gblnHasExpired == true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30227"));
                    return;
                }

                mblnNeedRefreshData = false;

                CustomerImportWindow objFrm = new CustomerImportWindow();
                objFrm.Owner = Window.GetWindow(this);
                objFrm.ShowDialog();

                if (mblnNeedRefreshData)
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
        /// Opens the setup window in view mode for the row_id in the image's Tag and reloads if the
        /// refresh flag is set afterwards.
        /// </summary>
        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strCustomerID = (sender as Image).Tag.ToString();
                if (strCustomerID.Length <= 0) return;

                CustomerSetupWindow objWindow = new CustomerSetupWindow();
                objWindow.Owner = Window.GetWindow(this);
                objWindow.ReceiveData((int)Enumjalletia.ActionStatus.ActionView, strCustomerID);
                objWindow.ShowDialog();

                if (mblnNeedRefreshData)
                {
                    RefreshGrid(true, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgExclusivePriceSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Needs the hosting window to be MainWindow; otherwise the cast throws and the
                // message is shown.
                string strCustomerID = (sender as Image).Tag.ToString();

                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, (int)Enumjalletia.TabID.ExclusivePriceSetting, -1, strCustomerID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //active edit
        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Double-click needs a selected row, set by grd_SelectionChanged, and CustomerEdit
                // 1. Because has_right_edit is 1 whenever CustomerEdit is 1, an admin without
                // CustomerEdit cannot edit this way.
                if (this.mstrCustomerID == null) return;

                if (gVar.gUser.CustomerEdit == 1 && this.mintHasRightEdit == 1)
                {
                    ShowCustomerEdit(this.mstrCustomerID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;  
        }

        private void cboPriceLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoad == false)
            {
                this.btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any open copy tooltip closes when the selection changes.
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {
                    System.Data.DataRowView drv = (System.Data.DataRowView)grd.SelectedItem;
                    this.mstrCustomerID = drv.Row["row_id"].ToString();
                    // Caches the row's id and edit right so the double-click handler does not read
                    // the row again.
                    mintHasRightEdit = System.Int32.Parse(drv.Row["has_right_edit"].ToString());
                }
                else
                {
                    this.mstrCustomerID = null;
                    mintHasRightEdit = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboPriceLevel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Binds the shared price-level list on the first click, while the combo is still
            // empty.
            if (this.cboPriceLevel.Items.Count <= 0)
            {
                cboPriceLevel.ItemsSource = gVar.glstPriceLevel;
            }
        }

        private void cboCustomerCategory_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The flag is set only after cboLoadFromDB returns, so a failed load is tried
                // again on the next click.
                if (mblnAlreadyLoadCategory == false)
                {
                    string strSql = "select category_id,category_name from customer_category where owner_id=" + gVar.gstrOwnerID + " order by category_name ";
                    sysFun.cboLoadFromDB(cboCustomerCategory, strSql,true);
                    mblnAlreadyLoadCategory = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Marks the event handled so it does not route further.
                e.Handled = true;

                gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo cellInfo = grd.CurrentCell;
                if (cellInfo.Column == null) return;
                FrameworkElement fe = cellInfo.Column.GetCellContent(cellInfo.Item) as FrameworkElement;

                // Copies the TextBlock text of cells outside display indexes 0 and 4, and only
                // when that text is non-empty.
                if (cellInfo.Column.DisplayIndex > 0 && cellInfo.Column.DisplayIndex != 4)
                {
                    string strValue = ((TextBlock)cellInfo.Column.GetCellContent(cellInfo.Item)).Text;
                    if (strValue.Length > 0)
                    {
                        sysFun.CopyAndShowTooltip(strValue);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Called with true to make the opener of a dialog reload after ShowDialog returns; being
        /// static, it is seen by whichever Customer control checks the flag next.
        /// </summary>
        public static void Feedback(bool blnNeedRefershData)
        {
            mblnNeedRefreshData = blnNeedRefershData;
        }

        /// <summary>
        /// intCurPage is clamped into 1..mintTotalPage and written back to mintCurPage.
        /// </summary>
        private void ShowDataOfCurPage(int intCurPage)
        {
            try
            {
                this.txtTotalRecords.Text = Convert.ToString(mintTotal);

                //计算总页数
                mintTotalPage = mintTotal / mintPageSize;
                // Rounds the page count up: 45 records at 20 per page give 2 full pages and a
                // remainder of 5, so 3 pages; 0 records give 0, which is raised to 1.
                if ((mintTotal % mintPageSize) > 0) mintTotalPage = mintTotalPage + 1;
                if (mintTotalPage <= 0) mintTotalPage = 1;

                //check the value of curpage
                if (intCurPage < 1) intCurPage = 1;
                else if (intCurPage > mintTotalPage) intCurPage = mintTotalPage;
                mintCurPage = intCurPage;

                //tbkCurPageNo
                this.txtCurPageNo.Text = intCurPage + " / " + mintTotalPage;

                //set visibility
                if (mintTotalPage <= 1)
                {
                    // With one page all four buttons hide; otherwise first and previous hide on
                    // page 1, next and last hide on the last page, and all four show in between.
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intCurPage == 1)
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
                }

                //show data
                if (mDataSet.Tables[0].Rows.Count > 0)
                {
                    // The grid binds to the table's DefaultView; an empty result unbinds it so the
                    // grid shows no rows.
                    grd.ItemsSource = mDataSet.Tables[0].DefaultView;
                }
                else
                {
                    grd.ItemsSource = null;
                }

                if (mblnNeedRefreshData)
                {
                    mblnNeedRefreshData = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
