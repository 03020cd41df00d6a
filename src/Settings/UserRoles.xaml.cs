/*
 * Shows the current owner's roles in a paged grid and starts the add, edit, view, clone and delete
 * actions for them. LoadDataFromDB reads the whole matching result into mDataSet once. Each row
 * carries can_add, can_edit and can_delete flags taken from the current user's rights. ShowCurPage
 * then cuts the page being shown from that cached table, so the paging buttons and the page-size
 * box never query again. Search, delete, clone and the shared gVar.NeedRefresh_Roles flag go
 * through RefreshGrid for a full reload, while row selection keeps mstrRoleID ready for
 * double-click.
 */
using seltalor.MyClass;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// UserRoles.xaml 的交互逻辑
    /// </summary>
    public partial class UserRoles : UserControl
    {
        /// <summary>
        /// Holds the whole query result for the current search, and table 0 is the source every
        /// page is cut from; null means nothing has been loaded yet.
        /// </summary>
        private DataSet mDataSet;
        /// <summary>
        /// Set only by ShowCurPage, where it is kept at 1 or more; it stays 0 until the first page
        /// has been shown.
        /// </summary>
        private int mintTotalPage = 0;
        /// <summary>
        /// The current page, counted from 1.
        /// </summary>
        private int mintCurPage = 1;
        /// <summary>
        /// The page size last used by ShowCurPage, kept so grd_LoadingRow can number rows across
        /// pages.
        /// </summary>
        private int mintPageSize = gConst.DEFAULT_PAGE_SIZE;

        /// <summary>
        /// The role_id of the selected grid row, or null when no row is selected;
        /// grd_MouseDoubleClick reads it.
        /// </summary>
        private string mstrRoleID;

        public UserRoles()
        {
            try
            {
                InitializeComponent();

                seltalor.MyClass.MysqlClass.CloseCnn();

                // The page-size box must be filled before RefreshGrid, because ShowCurPage reads
                // its selected value to size the first page.
                InitCtrls();

                // Sets only the Add button; the per-row rights come from the can_* columns built
                // in LoadDataFromDB.
                Permission();

                RefreshGrid();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 检查当前用户是否有对角色的相关操作权限
        /// </summary>
        private void Permission()
        {
            try
            {
                // The rights are compared with 1, so any other stored value counts as not granted.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UserAdd == 1)
                {
                    this.btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnAddNew.Visibility = Visibility.Collapsed;
                }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 初始化控件状态
        /// </summary>
        private void InitCtrls()
        {
            try
            {


                //加载分页下拉框的数据
                sysFun.cboLoadPaging(cboPageSize, sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_ROLES, "PAGE_SIZE", gConst.DEFAULT_PAGE_SIZE.ToString()), 500);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 重新刷新显示表格中的记录
        /// </summary>
        public void RefreshGrid(bool blnCloseCnn = false)
        {
            try
            {
                // A reload always starts again at page 1, since the new result may have fewer
                // pages than the page that was open.
                mintCurPage = 1;

                LoadDataFromDB(blnCloseCnn);

                ShowCurPage(mintCurPage); //显示第一页的数据

                // Cleared after the reload so uc_Loaded and OpenRole do not reload again until the
                // flag is set once more.
                gVar.NeedRefresh_Roles = false; //记录未刷新前保存的记录，防止重复刷新
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 从数据库中读取数据
        /// </summary>
        private void LoadDataFromDB(bool blnCloseCnn)
        {
            string CommandText;
            string strWhere = "";

            try
            {
                // Only btnSearch_Click passes true; the other reloads leave the connection as it
                // is.
                if (blnCloseCnn)
                {
                    MysqlClass.CloseCnn();
                }


                if (mDataSet != null)
                {
                    mDataSet = null;
                }

                // A new DataSet each time, so the result table holds only this query's rows and
                // not rows appended to an earlier fill.
                mDataSet = new DataSet();

                //栏目
                CommandText = "select " +
                              "role_id,role_name,description ";
                     // The three rights become constant columns on every row. An admin gets 1 for
                     // all three; a user with only the edit right gets can_add 0, can_edit 1,
                     // can_delete 0.
                     if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UserAdd == 1)    
                     {
                         CommandText += ",1 as can_add";
                     }
                     else
                     {
                         CommandText += ",0 as can_add";
                     }

                     if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UserEdit == 1)
                     {
                         CommandText += ",1 as can_edit";
                     }
                     else
                     {
                         CommandText += ",0 as can_edit";
                     }

                     if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UserDelete == 1)
                     {
                         CommandText += ",1 as can_delete";
                     }
                     else
                     {
                         CommandText += ",0 as can_delete";
                     }

                  // Limits rows to the current owner through the @owner_id parameter bound below.
                  CommandText +=" from role " +

                              "  where owner_id=@owner_id";

                              

                //搜索
                string strKeywords = txtKeywords.Text.Trim();


                // An empty or all-blank box adds no filter. Otherwise a role matches when its name
                // or description contains the trimmed text anywhere, e.g. "adm" is bound as
                // "%adm%".
                if (strKeywords.Length > 0)
                {
                    strWhere = strWhere + " and (role_name like @keywords or description like @keywords)";
                }


                if (strWhere.Length > 0)
                {
                    CommandText = CommandText + strWhere;
                }

                //排序
              
                    CommandText += " order by role_name asc ";

                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(CommandText, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // @keywords is bound on every call, even when no keyword clause was added.
                cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                MySql.Data.MySqlClient.MySqlDataAdapter IAdp = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd);
                // Fill names the table "data", and ShowCurPage reads the same table as Tables[0]
                // because the DataSet was created empty just above.
                IAdp.Fill(mDataSet, "data");



            }
            catch (Exception ex)
            {
                // Errors are shown, not thrown, so RefreshGrid still goes on to ShowCurPage
                // afterwards.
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
            // Jumps to the stored page count; ShowCurPage recomputes that count and clamps the
            // page into range.
            mintCurPage = mintTotalPage;

            ShowCurPage(mintCurPage);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back only when above page 1; otherwise it just pulls a value below 1 back to 1
            // without redrawing.
            if (mintCurPage > 1)
            {
                mintCurPage--;

                ShowCurPage(mintCurPage);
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
            // Moves forward only while below the page count; at the end it stays on the last page
            // and the grid is not redrawn.
            if (mintCurPage < mintTotalPage)
            {
                mintCurPage++;

                ShowCurPage(mintCurPage);
            }
            else
            {
                mintCurPage = mintTotalPage;


            }


        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Queries the database again with the current keywords, passing true so LoadDataFromDB
            // first closes the connection.
            RefreshGrid(true);
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the keyword box raises the Search button's Click event, so both ways of
                // searching run btnSearch_Click.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }

        }

        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The box can raise this while InitCtrls fills it, before any data exists; returning
            // here keeps ShowCurPage from reading a null mDataSet.
            if (mDataSet == null) return;

            mintCurPage = 1;

            if (cboPageSize.SelectedValue != null)
            {
                // Saves the chosen size for this screen and user, so InitCtrls preselects it next
                // time.
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_ROLES, "PAGE_SIZE", cboPageSize.SelectedValue.ToString());
            }

            // Only re-cuts the cached rows at the new size and shows page 1; no query runs.
            ShowCurPage(mintCurPage);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Each delete icon carries its row's role_id in Tag.
                string strID = (sender as Image).Tag.ToString();

                //判断是否正在使用
                if (UserClass.IsRoleUsing(strID))
                {
                    // When UserClass.IsRoleUsing returns true, a localized message is shown and
                    // nothing is deleted.
                    MessageBox.Show(gFun.ReadTextFromLanguage("11799"));
                    return;
                }



                //显示角色名
                string strName = sysFun.GetDstValueFromDataSet(mDataSet, strID, "role_id", "role_name");



                if (MessageBox.Show(gFun.ReadTextFromLanguage("30020") + "\n(" + strName + ")", gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The success message and the reload happen only when DeleteClass.DeleteRole
                    // returns true; on false nothing further is shown.
                    if (DeleteClass.DeleteRole(strID))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));

                        RefreshGrid();
                    }
                }




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }




        }

        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {

            // The row header is the overall record number: the third row on page 2 at 20 rows per
            // page gets 2 + 1 + 1 * 20 = 23.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage - 1) * mintPageSize;


        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            this.OpenRole(sender, e, gConst.OP_TYPE_ADD);
        }

        private void OpenRole(object sender, RoutedEventArgs e, int intOPType, string strRoleID = null)
        {
            // The cast expects this control to sit inside a MainWindow and throws otherwise.
            MainWindow mw = (MainWindow)Window.GetWindow(this);
            mw.OpenTab(sender, e, gConst.MSG_ID_ROLE_EDIT, intOPType, strRoleID);

            // Reloads right after OpenTab only if the shared flag is set by then; otherwise
            // uc_Loaded checks it again when this control is loaded.
            if (gVar.NeedRefresh_Roles)
            {


                RefreshGrid();
            }
        }

        private void imgEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                // An empty Tag means there is no role id, so nothing is opened.
                if (strID == null || strID.Length <= 0)
                {
                    return;
                }

                this.OpenRole(sender, e, gConst.OP_TYPE_EDIT, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();

                if (strID.Length <= 0)
                {
                    return;
                }

                this.OpenRole(sender, e, gConst.OP_TYPE_VIEW, strID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
               

                // Opens only while a row is selected. The mode follows the user's edit right, not
                // the row's can_edit column, though both come from the same rights.
                if (mstrRoleID == null)
                {
                    return;
                }

                int intOPType;

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.UserEdit == 1)
                {
                    intOPType = gConst.OP_TYPE_EDIT; //允许修改时默认打开编辑界面
                }
                else
                {
                   intOPType= gConst.OP_TYPE_VIEW; //不允许修改时才打开预览界面
                }

                OpenRole(sender, e, intOPType, mstrRoleID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hides the shared tooltip when the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the cell under the context menu of grd.
            sysFun.CopyGridCell(e, grd);
        }

        private void imgClone_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strID = (sender as Image).Tag.ToString();


                 // Without a role id there is nothing to copy from.
                 if (strID == null || strID.Length <= 0)
                    {
                        return;
                    }


                    //根据关键列字段，复制产一行新记录
                   string id = sysFun.CloneTableRow("role", "role_id", strID, "role_name");

                    //刷新显示表中的记录
                    if (id != null)
                    {


                        
                           // Reloads first so the copy appears in the list before the prompt; a
                           // null id from CloneTableRow means no copy was made and nothing further
                           // happens.
                           RefreshGrid();
                        

                        if (MessageBox.Show(gFun.ReadTextFromLanguage("11807") + "\n" + gFun.ReadTextFromLanguage("11808"), "", MessageBoxButton.OK,MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                        {
                          

                                 // The copy, not the source row, is opened in edit mode.
                                 this.OpenRole(sender, e, gConst.OP_TYPE_EDIT, id);
                            


                        }

                        

                    }



            }
            catch (Exception ex)
            {
               MessageBox.Show(ex.Message);
            }
        }

        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloads on load only when a refresh was flagged, so returning to this tab does not
            // query every time.
            if (gVar.NeedRefresh_Roles)
            {
                RefreshGrid();
            }
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                gVar.SmallTooltip.IsOpen = false;

                if (grd.SelectedItem != null)
                {


                    DataRowView rowview = (DataRowView)grd.SelectedItem;

                    // DataRow lookup by name falls back to ignoring case, so "role_Id" reads the
                    // role_id column.
                    mstrRoleID = rowview.Row["role_Id"].ToString();

                }
                else
                {
                    mstrRoleID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 显示某个指定页的数据
        /// </summary>
        /// <param name="intCurPage"></param>
        private void ShowCurPage(int intCurPage)
        {
            try
            {


                //每页显示的记录条数
                int intPageSize;

                // Falls back to the default size when the box has no selection.
                if (cboPageSize.SelectedValue == null)
                {
                    intPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    intPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                // Stored before the rows are bound, because grd_LoadingRow numbers rows while the
                // grid loads them.
                mintPageSize = intPageSize; //保存起来通过Grid_LoadingRow使用


                //显示记录数
                int intRecords = mDataSet.Tables[0].Rows.Count;
                this.txtTotalRecords.Text = Convert.ToString(intRecords);



                //计算总的页码数
                mintTotalPage = intRecords / intPageSize;

                // Rounds the page count up: 45 records at 20 per page gives 45 / 20 = 2, and the
                // remainder 5 adds a page, so 3 pages.
                if (intRecords % intPageSize > 0)
                {
                    mintTotalPage = mintTotalPage + 1;
                }
                // Zero records still count as one page, so the label reads "1 / 1" and page 1
                // stays valid.
                if (mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }


                // Clamping here lets the buttons pass any page number; e.g. a request for page 5
                // of 3 shows page 3.
                if (intCurPage < 1) //上一页时超过范围
                {
                    intCurPage = 1;
                }
                else if (intCurPage > mintTotalPage) //下一页时超出范围
                {
                    intCurPage = mintTotalPage;
                }




                // Writes the clamped page back so the button handlers step from the page actually
                // shown.
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();




                //控制按钮显示状态
                if (mintTotalPage <= 1)
                {
                    //没有记录或只有一页记录时，则首页、前页、后页、未页均不显示；
                    btnFirstPage.Visibility = Visibility.Collapsed;
                    btnNextPage.Visibility = Visibility.Collapsed;
                    btnPrevPage.Visibility = Visibility.Collapsed;
                    btnLastPage.Visibility = Visibility.Collapsed;
                }
                else

                    if (intCurPage == 1) //如果是第一页时
                    {
                        // On the first of several pages only the forward buttons remain.
                        btnFirstPage.Visibility = Visibility.Collapsed; //设置为不显示
                        btnPrevPage.Visibility = Visibility.Collapsed;
                        btnNextPage.Visibility = Visibility.Visible; //设置为显示
                        btnLastPage.Visibility = Visibility.Visible;

                    }
                    else
                        if (intCurPage > 1 && intCurPage < mintTotalPage) //如果是第一页和最后一页之间
                        {
                            btnFirstPage.Visibility = Visibility.Visible; //均设置为显示
                            btnPrevPage.Visibility = Visibility.Visible;
                            btnNextPage.Visibility = Visibility.Visible;
                            btnLastPage.Visibility = Visibility.Visible;
                        }
                        else
                            if (intCurPage == mintTotalPage) //如果是最后一页时
                            {
                                // On the last page only the backward buttons remain.
                                btnFirstPage.Visibility = Visibility.Visible; //设置为显示
                                btnPrevPage.Visibility = Visibility.Visible;
                                btnNextPage.Visibility = Visibility.Collapsed; //设置为不显示
                                btnLastPage.Visibility = Visibility.Collapsed;
                            }

              
                // Clone copies the columns, including the can_* flags, but no rows, so dtPage gets
                // only this page's rows: page 3 of 45 rows at 20 per page copies rows 40 to 44.
                DataTable dtPage = mDataSet.Tables[0].Clone();
                int intStart = (intCurPage - 1) * intPageSize;
                for (int i = intStart; i < intRecords && i < intStart + intPageSize; i++)
                {
                    dtPage.ImportRow(mDataSet.Tables[0].Rows[i]);
                }
                // Binding the new view reloads the grid rows, which raises grd_LoadingRow for
                // their headers.
                grd.ItemsSource = dtPage.DefaultView;
                


            }
            catch (Exception ex)
            {
                // The error is shown and the grid keeps whatever it showed before.
                MessageBox.Show(ex.Message);
            }
        }


    }
}
