/*
 * A WPF control for editing one customer's exclusive prices per goods item. Picking a customer (or
 * calling ReceiveData) loads that customer's customer_exclusive_price rows into mcolGoodsChose.
 * ShowPaging copies one page of that collection into grd. Unsaved edits are found by turning the
 * goods IDs and the two exclusive prices into one string and digesting it. After each load or
 * successful save that digest becomes the baseline, and NeedSave compares a fresh digest against
 * it before a customer switch, a search or an import. Save writes every row back as batched UPDATE
 * statements in one transaction. AddToCart inserts new rows whose prices are seeded from the
 * customer's fallback price level. AddToCart depends on mstrCustomerID and
 * mintPriceLevelForNotSet, which are set when a customer is selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using seltalor.GoodsFolder;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace seltalor.Settings
{
    public partial class CustomerSpecificPrice : UserControl
    {
        /// <summary>
        /// Positions in grd.Columns that InitCtrls, SetVisibleForBigUnit and
        /// sysFun.SetVisibleGridForItemBase use directly, so they must follow the DataGrid's column
        /// order; moving a column without changing these numbers would relabel or hide the wrong
        /// column.
        /// </summary>
        private const int INDEX_MODEL = 3;
        private const int INDEX_SPEC = 4;
        private const int INDEX_RETAIL_PRICE = 6;
        private const int INDEX_WHOLESALES_PRICE = 7;
        private const int INDEX_CUSTOMER_SPECIFIC_PRICE = 8;
        /// <summary>
        /// INDEX_UNIT_NAME_LU through INDEX_CONVERSATION_RATE (9 to 13) form one contiguous block
        /// that SetVisibleForBigUnit shows or hides in a single loop, so any new big-unit column
        /// must sit inside that range and any other column outside it.
        /// </summary>
        private const int INDEX_UNIT_NAME_LU = 9;
        private const int INDEX_RETAIL_PRICE_LU = 10;
        private const int INDEX_WHOLESALES_PRICE_LU = 11;
        private const int INDEX_CUSTOMER_SPECIFIC_PRICE_LU = 12;
        private const int INDEX_CONVERSATION_RATE = 13;
        private const int INDEX_BARCODE = 14;

        /// <summary>
        /// Every row loaded for the current customer, across all pages; the grid only ever gets a
        /// slice copied from it by ShowPaging, so adding or removing rows here shows up only after
        /// ShowPaging runs again.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Customer list behind cboCustomer; LoadCustomers refills it by ref through
        /// sysFun.CopyToColCSFromMem, and the key and mouse handlers check its Count to decide
        /// whether a load is still needed.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();
        /// <summary>
        /// mintCurPage is 1-based. mintTotalPage is only computed in ShowPaging, so the page
        /// buttons step from whatever the last ShowPaging call left.
        /// </summary>
        private int    mintCurPage = 1;
        private int    mintTotalPage;
        private int    mintPageSize = gConst.DEFAULT_PAGE_SIZE;
        private bool   mblnFirstTimeLoad = true;
        /// <summary>
        /// Price level code read from customer_supplier when a customer is selected; the switch in
        /// AddToCart uses it to choose which goods price seeds new exclusive prices. It keeps the
        /// int default until a customer has been selected.
        /// </summary>
        private int    mintPriceLevelForNotSet;
        /// <summary>
        /// ID of the customer whose rows are in mcolGoodsChose. The save prompt in CanBeContinued,
        /// the DELETE in imgDelete_MouseLeftButtonDown and the INSERT values in AddToCart all use
        /// it, so it must be set before goods are added.
        /// </summary>
        private string mstrCustomerID;
        /// <summary>
        /// Digest strings from GetFlagForNeedSave: mstrOldFlagSave is the baseline taken after a
        /// load or successful save, mstrNewFlagSave the latest value NeedSave computed; unequal
        /// values mean unsaved edits.
        /// </summary>
        private string mstrOldFlagSave;
        private string mstrNewFlagSave;
        //-------------------------------------------------------------
        public CustomerSpecificPrice()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn(false);

                // Order matters: InitCtrls sets headers, page size and the empty-collection
                // baseline, Permission sets button visibility, and SetVisible(false) keeps the
                // grid hidden until RefreshDatagrid has rows. Any exception is shown in a message
                // box, so the control is still created.
                InitCtrls();
                Permission();
                SetVisible(false);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Passes true as blnReloadData, unlike the other callers, which pass
            // gVar.NeedReloadCustomerComboBox.
            LoadCustomers(true,true);
        }
        //-------------------------------------------------------------
        private void SetVisible(bool blnVisible)
        {
            try
            {
                // RefreshDatagrid is the only caller that passes true, so the grid and its bottom
                // panel appear only once a customer's rows have been loaded.
                if(blnVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void Permission()
        {
            try
            {
                // Edit rights (EPEdit) or admin rights show the add, import and save buttons;
                // delete rights are applied separately per row through CanDelete in AddToCart and
                // LoadDataFromDB.
                if(gVar.gUser.EPEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnAddGoods.Visibility = Visibility.Visible;
                    btnImport.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnAddGoods.Visibility = Visibility.Collapsed;
                    btnImport.Visibility = Visibility.Collapsed;
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool  blnSearchNow = false;

            try
            {
                // Enter searches only when nothing is selected or sysFun.cboCSTextMatch finds the
                // typed text does not match; any other key searches only when the box is empty, so
                // typing text alone never starts a search here.
                if(e.Key == Key.Return)
                {
                    if((sender as ComboBox).SelectedValue == null || !sysFun.cboCSTextMatch(sender, mcolCustomers))
                    {
                        blnSearchNow = true;
                    }
                }
                else
                {
                    if((sender as ComboBox).Text.Trim().Length <= 0)
                    {
                        blnSearchNow = true;
                    }
                    else
                    {
                        blnSearchNow = false;
                    }
                }

                if(blnSearchNow)
                {
                    // Loads customers on first use; if the load still yields an empty list, the
                    // search is skipped.
                    if(mcolCustomers.Count == 0)
                    {
                        LoadCustomers(true,gVar.NeedReloadCustomerComboBox);
                    }

                    if(mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e,mcolCustomers);
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData=false)
        {
            try
            {
                if(blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                // The combo box list is rebuilt and NeedRefreshCustomer_ExclusivePrice cleared
                // only when the helper returns true; on false the old list and flag stay, so
                // cboCustomer_PreviewMouseLeftButtonDown tries again on the next click.
                if(sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    // mcolCustomers is passed by ref, so the helper can assign a new collection to
                    // the field.
                    sysFun.CopyToColCSFromMem(cboCustomer,ref mcolCustomers, true, false, true, true);
                    gVar.NeedRefreshCustomer_ExclusivePrice = false;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The cursor is reset only if this call set it, so a caller that set its own wait
                // cursor keeps it.
                if(blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }
        ////-------------------------------------------------------------
        public void ReceiveData(string strCustomerID)
        {
            try
            {
                // A null ID does nothing. Otherwise the customer list is loaded without a wait
                // cursor, the customer is selected, the ID is set, and the grid is loaded.
                if(strCustomerID != null)
                {
                    // Loads without a wait cursor; RefreshDatagrid below sets and clears its own.
                    LoadCustomers(false, gVar.NeedReloadCustomerComboBox);

                    // Setting the selection can also raise SelectionChanged, which offers to save
                    // the previous customer's edits under the old ID still stored here, and then
                    // loads the grid for the new ID.
                    cboCustomer.SelectedValue = strCustomerID;
                    mstrCustomerID = strCustomerID;

                    // Loading here as well covers the case where strCustomerID was already
                    // selected, which raises no SelectionChanged.
                    RefreshDatagrid(strCustomerID);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void InitCtrls()
        {
            try
            {
                string strTaxType;

                // The tax suffix goes on a second header line of all six price columns, the
                // small-unit and the big-unit ones alike.
                if(gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    strTaxType = "(" + gFun.ReadTextFromLanguage("10571") + ")";
                }
                else
                {
                    strTaxType = "(" + gFun.ReadTextFromLanguage("10572") + ")";
                }

                grd.Columns[INDEX_RETAIL_PRICE].Header = gFun.ReadTextFromLanguage("10017") + "\n" + strTaxType;
                grd.Columns[INDEX_WHOLESALES_PRICE].Header = gFun.ReadTextFromLanguage("10018") + "\n" + strTaxType;
                grd.Columns[INDEX_CUSTOMER_SPECIFIC_PRICE].Header = gFun.ReadTextFromLanguage("20418") + "\n" + strTaxType;

                grd.Columns[INDEX_RETAIL_PRICE_LU].Header = gFun.ReadTextFromLanguage("10017") + "\n" + strTaxType;
                grd.Columns[INDEX_WHOLESALES_PRICE_LU].Header = gFun.ReadTextFromLanguage("10018") + "\n" + strTaxType;
                grd.Columns[INDEX_CUSTOMER_SPECIFIC_PRICE_LU].Header = gFun.ReadTextFromLanguage("20418") + "\n" + strTaxType;

                // NeedReloadCS is asked only when no reload is already pending, so a true flag set
                // elsewhere is never turned back to false here.
                if(!gVar.NeedReloadCustomerComboBox)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }

                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1,INDEX_MODEL,INDEX_SPEC);

                // The saved page size is written under message ID 33 and read back here.
                sysFun.cboLoadPaging(cboPageSize,sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_EP,"PAGE_SIZE",gConst.DEFAULT_PAGE_SIZE.ToString()),500);
                // If cboLoadPaging leaves no selection, ToString throws, the catch shows the
                // message and the steps below, including the baseline digest, are skipped.
                mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                mcolGoodsChose.Clear();
                grd.ItemsSource = null;
                
                // The baseline is taken over the empty collection, so NeedSave reports no changes
                // until rows are loaded or edited.
                mstrNewFlagSave = GetFlagForNeedSave();
                mstrOldFlagSave = mstrNewFlagSave;
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        public void RefreshDatagrid(string strCustomerID)
        {
            // Set before the try so the finally always restores the cursor.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // LoadDataFromDB fills mcolGoodsChose, ShowPaging slices it, and
                // SetVisibleForBigUnit inspects the loaded rows; in any other order paging or
                // column visibility would use the previous customer's rows.
                LoadDataFromDB(strCustomerID);
                // mintCurPage is not reset here, but ShowPaging clamps it: switching from page 3
                // to a customer with 30 rows at 20 per page lands on page 2. btnSearch_Click
                // resets it to 1 first.
                ShowPaging(mintCurPage);
                SetVisibleForBigUnit();

                SetVisible(true);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared even when loading failed; btnImport_Click reads this flag to decide
                // whether to reload.
                gVar.NeedRefreshData_ExclusivePrice=false;
                Mouse.OverrideCursor = null;
            }
        }
        //-------------------------------------------------------------
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }

                // Offers to save the loaded customer's edits. With false only Yes and No are
                // offered, so the search goes on after either answer.
                if(!CanBeContinued(false))
                {
                    return;
                }

                mintCurPage = 1;
                // Uses mstrCustomerID, the ID stored at the last selection, rather than reading
                // SelectedValue again.
                RefreshDatagrid(mstrCustomerID);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void SetVisibleForBigUnit()
        {
            try
            {
                bool blnExistMoreUnits= false;

                // Big-unit columns appear only when the system setting is on and at least one
                // loaded row uses double units; with the setting on but every row single-unit,
                // columns 9 to 13 stay collapsed.
                if(gVar.SysPara.EnabledDoubleUnits)
                {
                    for(int i=0;i<mcolGoodsChose.Count;i++)
                    {
                        if(mcolGoodsChose[i].EnabledDoubleUnits)
                        {
                            blnExistMoreUnits = true;
                            break;
                        }
                    }
                }
                for(int i=INDEX_UNIT_NAME_LU;i<=INDEX_CONVERSATION_RATE ;i++)
                {
                    if(gVar.SysPara.EnabledDoubleUnits & blnExistMoreUnits)
                    {
                        grd.Columns[i].Visibility=  Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[i].Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        public void ShowPaging(int intCurPage)
        {
            int                intStartPos;
            int                intRecordCount;

            try
            {
                mintCurPage = intCurPage;
                
                // With no page size selected, the default constant is used instead of parsing.
                if(cboPageSize.SelectedValue == null)
                {
                    mintPageSize = gConst.DEFAULT_PAGE_SIZE;
                }
                else
                {
                    mintPageSize = int.Parse(cboPageSize.SelectedValue.ToString());
                }

                // Page count is a ceiling division: 45 rows at 20 per page gives 45 / 20 = 2, plus
                // 1 for the remainder 5, so 3 pages; 0 rows gives 0, raised to 1 so the label
                // reads 1 / 1.
                intRecordCount = mcolGoodsChose.Count;

                txtTotalRecords.Text = System.Convert.ToString(intRecordCount);
                //计算总页数并取整数
                mintTotalPage = intRecordCount / mintPageSize;
                //计算能被mintPageSize整除的页数
                if(intRecordCount % mintPageSize > 0)
                {   
                    mintTotalPage++;
                }
                //如果没有记录，则总页数设置为1
                if(mintTotalPage <= 0)
                {
                    mintTotalPage = 1;
                }
                //如果提交的当前页小于1，则当前页等于第一页
                if(intCurPage < 1)
                {
                    intCurPage = 1;
                }
                //如果提交的当前页大于总页数，则当前页等于总页数的最后一页
                else if(intCurPage > mintTotalPage)
                {
                    intCurPage = mintTotalPage;
                }

                // After clamping, a request for page 5 of 3 stores 3 and page 0 stores 1; the next
                // and previous handlers step from this stored value.
                mintCurPage = intCurPage;
                txtCurPageNo.Text = intCurPage.ToString() + " / " + mintTotalPage.ToString();

                //如果只有一页，则4个button全部不显示
                if(mintTotalPage <= 1)
                {
                    // Hidden rather than Collapsed keeps the buttons' layout space, so the pager
                    // does not shift as buttons appear and disappear.
                    btnFirstPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }
                //如果有两页以上
                //如果是第一页
                else if(intCurPage == 1)
                {
                    btnFirstPage.Visibility =Visibility.Hidden;
                    btnPrevPage.Visibility = Visibility.Hidden;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                //如果不是第一页，也不是最后一页
                else if(intCurPage > 1 && intCurPage < mintTotalPage)
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility = Visibility.Visible;
                    btnLastPage.Visibility = Visibility.Visible;
                }
                //如果是最后一页
                else
                {
                    btnFirstPage.Visibility = Visibility.Visible;
                    btnPrevPage.Visibility = Visibility.Visible;
                    btnNextPage.Visibility =Visibility.Hidden;
                    btnLastPage.Visibility = Visibility.Hidden;
                }

                // Page 3 at 20 per page skips 40 rows and takes up to 20, so with 45 rows it shows
                // rows 41 to 45. ToList copies row references into a new list: cell edits change
                // the shared GoodsChoseClass objects, but rows added to or removed from
                // mcolGoodsChose need another ShowPaging call.
                intStartPos = (mintCurPage - 1) * mintPageSize;
                grd.ItemsSource=mcolGoodsChose.Skip(intStartPos).Take(mintPageSize).ToList();

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // At or past the last page the value is clamped and nothing is reloaded.
            if(mintCurPage >= mintTotalPage)
            {
                //当前页已经是最后一页则不需要重新装入文本数据
                mintCurPage = mintTotalPage;
                return;
            }

            //当前页码+1
            mintCurPage++;

            ShowPaging(mintCurPage);
        }
        //-------------------------------------------------------------
        private void cboPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new page size always returns to page 1 and is stored per user under this screen's
            // message ID, the same key InitCtrls reads back.
            mintCurPage = 1;

            //调用通用显示记录的函数
            if(cboPageSize.SelectedValue !=null)
            {
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_EP,"PAGE_SIZE",cboPageSize.SelectedValue.ToString());
            }

            ShowPaging(mintCurPage);
        }
        //-------------------------------------------------------------
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again whenever the control re-enters the visual tree, so the
            // flag limits the initial focus to the first time.
            if(mblnFirstTimeLoad)
            {
                cboCustomer.Focus();
                mblnFirstTimeLoad = false;
            }
        }
        //-------------------------------------------------------------
        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = 1;

            ShowPaging(mintCurPage);
        }
        //-------------------------------------------------------------
        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            mintCurPage = mintTotalPage;

            ShowPaging(mintCurPage);
        }
        //-------------------------------------------------------------
        private void grd_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers count across pages: the first row (index 0) of page 2 at 20 per page
            // shows 0 + 1 + 20 = 21. This depends on ShowPaging having set mintCurPage and
            // mintPageSize before assigning ItemsSource.
            e.Row.Header = e.Row.GetIndex() + 1 + (mintCurPage -1) * mintPageSize;
        }
        //-------------------------------------------------------------
        private void btnAddNewGoods_Click(object sender, RoutedEventArgs e)
        {
            OpenTab(sender, e,gConst.MSG_ID_GOODS_ADD);
        }
        //-------------------------------------------------------------
        private void imgPic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Image    img = (System.Windows.Controls.Image)sender;

            ShowBigPic window = new ShowBigPic();
            window.Owner = MainWindow.GetWindow(this);
            // The clicked image's Tag value is handed to ShowBigPic, which is shown modally over
            // this control's window.
            window.ReceiveData(img.Tag.ToString()); 
            window.ShowDialog();
        }
        //-------------------------------------------------------------
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Return)
            {
                // Enter goes through btnSearch_Click, including its customer check and save
                // prompt.
                btnSearch.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
        //-------------------------------------------------------------
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A cleared selection leaves the loaded rows and mstrCustomerID unchanged.
                if(cboCustomer.SelectedValue == null)
                {
                    return;
                }

                // The prompt runs before mstrCustomerID is overwritten below, while mcolGoodsChose
                // still holds the previous customer's rows, so NeedSave and Save both act on the
                // previous customer.
                if(!CanBeContinued(false))
                {
                    return;
                }

                mstrCustomerID = (sender as ComboBox).SelectedValue.ToString();
                string strSQL;
                // The price level is read before loading so AddToCart can seed new rows. If the
                // value is empty or not a number, int.Parse throws: the catch shows the message,
                // and the grid keeps the old rows while mstrCustomerID already names the new
                // customer.
                strSQL = "select price_level_for_not_set from customer_supplier where row_id=" + mstrCustomerID;
                string strPrice_Level_For_Not_Set = MysqlClass.GetOneFieldValue(strSQL, false);
                mintPriceLevelForNotSet = int.Parse(strPrice_Level_For_Not_Set);
                
                RefreshDatagrid(mstrCustomerID);
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private bool CanBeContinued(bool blnShowCancelButton)
        {
            bool blnCanBeContinued = true;

            try
            {
                // Prompts only when a customer is selected and a fresh digest differs from the
                // baseline.
                if(cboCustomer.SelectedValue != null && NeedSave())
                {
                    string strMsg = gFun.ReadTextFromLanguage("30215") + "\n("
                                  + sysFun.GetCustomerName(mstrCustomerID)
                                  + ")";

                    MessageBoxResult result;

                    if(blnShowCancelButton)
                    {
                        result = MessageBox.Show(strMsg,"", MessageBoxButton.YesNoCancel);
                    }
                    else
                    {
                        result = MessageBox.Show(strMsg,"", MessageBoxButton.YesNo);
                    }
                                            
                    // Yes saves under mstrCustomerID and No goes on without saving. The result of
                    // Save is not checked, so the caller continues either way. Only Cancel,
                    // offered only when blnShowCancelButton is true, stops the caller, and every
                    // caller in this control passes false.
                    if(result == MessageBoxResult.Yes)
                    {
                        Save(mstrCustomerID);
                    }
                    else if (result == MessageBoxResult.Cancel)
                    {
                        blnCanBeContinued = false;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnCanBeContinued;
        }
        //-------------------------------------------------------------
        private string GetFlagForNeedSave()
        {
            int    i;
            string strMD5=null;
            string strAllData="";

            try
            {
                // Concatenates each row's goods ID, small-unit price and big-unit price in
                // collection order, skipping rows without an ID and null prices. A row with ID 12
                // and prices "5.00" and "0" adds "125.000". The strings are compared as text, so
                // retyping 5.00 as 5 counts as a change.
                for(i=0;i<mcolGoodsChose.Count;i++)
                {
                    if(mcolGoodsChose[i].GoodsID != null)
                    {
                        if(mcolGoodsChose[i].GoodsID !=null)
                        {
                            strAllData = strAllData + mcolGoodsChose[i].GoodsID;
                        }

                        if(mcolGoodsChose[i].ExclusivePriceSmallUnit !=null)
                        {
                            strAllData = strAllData + mcolGoodsChose[i].ExclusivePriceSmallUnit;
                        }

                        if(mcolGoodsChose[i].ExclusivePriceBigUnit !=null)
                        {
                            strAllData = strAllData + mcolGoodsChose[i].ExclusivePriceBigUnit;
                        }
                    }
                }
                // The digest turns NeedSave into one string compare; if anything above throws,
                // null is returned.
                strMD5 = EncryptClass.GetMd5(strAllData,32);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return strMD5;
        }
        //-------------------------------------------------------------
        private bool NeedSave()
        {
            bool blnNeedSave=false;

            try
            {
                // Also refreshes mstrNewFlagSave. The baseline in mstrOldFlagSave moves only in
                // InitCtrls, LoadDataFromDB and a successful Save.
                mstrNewFlagSave = GetFlagForNeedSave();

                if(mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnNeedSave=false;;
                }
                else
                {
                    blnNeedSave=true;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnNeedSave;
        }
        //-------------------------------------------------------------
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }

                // Saves under the selected customer, which after a normal selection equals
                // mstrCustomerID.
                string strCustomerID = cboCustomer.SelectedValue.ToString();
                Save(strCustomerID);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private bool Save(string strCustomerID)
        {
            int    i;
            int    intCount=0;
            string strAllSQL="";
            string strCostPriceSmallUnit;
            string strCostPriceBigUnit;
            MySqlTransaction  SQLTran=null;
            bool blnSaved = false;
            bool blnNeedRollbackWhenException=false;

            try 
            {
                // With no rows, a message is shown and false is returned before any transaction is
                // opened, so the finally neither commits nor rolls back.
                if(mcolGoodsChose.Count<=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30244"));
                    return blnSaved;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                // Disabled for the duration of the save; the finally re-enables it whatever the
                // outcome.
                btnSave.IsEnabled = false;

                MysqlClass.CloseCnn(false);

                // All updates run in one transaction on the shared connection; the flag tells the
                // finally that a transaction exists and must be committed or rolled back.
                SQLTran = MysqlClass.Connection.BeginTransaction();
                blnNeedRollbackWhenException=true;

                for(i=0;i<mcolGoodsChose.Count;i++)
                {
                    if(mcolGoodsChose[i].GoodsID != null)
                    {
                        // Null or empty prices are written as 0, so clearing a cell stores 0
                        // rather than keeping the old value.
                        strCostPriceSmallUnit = mcolGoodsChose[i].ExclusivePriceSmallUnit;
                        if(strCostPriceSmallUnit==null || strCostPriceSmallUnit.Length<=0)
                        {
                            strCostPriceSmallUnit = "0";
                        }

                        strCostPriceBigUnit = mcolGoodsChose[i].ExclusivePriceBigUnit;
                        if(strCostPriceBigUnit==null || strCostPriceBigUnit.Length<=0)
                        {
                            strCostPriceBigUnit = "0";
                        }


                        // Only UPDATE statements are built, so each row must already exist in
                        // customer_exclusive_price, as AddToCart inserts it; an update that
                        // matches no row changes nothing. The stored unit IDs are left as they
                        // are.
                        strAllSQL  = strAllSQL 
                                  + "update customer_exclusive_price "
                                  + "set exclusive_price_small_unit=" + gFun.StandardSQLNumber(strCostPriceSmallUnit) + ","
                                  + "    exclusive_price_big_unit=" + gFun.StandardSQLNumber(strCostPriceBigUnit) + ","
                                  + "    modified_by=" + gVar.gUser.UserID  + ","
                                  + "    modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime())
                                  + " where owner_id = " + gVar.gstrOwnerID
                                  + " and customer_id=" + strCustomerID
                                  + " and goods_id=" + mcolGoodsChose[i].GoodsID;

                        intCount++;

                        // Every statement ends with a semicolon. Once MAX_NUMBER_OF_SQL statements
                        // have been collected, the batch runs and the buffer restarts: a limit of
                        // 100 and 250 rows gives batches of 100, 100 and 50.
                        if(strAllSQL.Length>0)
                        {
                            strAllSQL = strAllSQL + ";";
                        }

                        if(intCount>=gConst.MAX_NUMBER_OF_SQL)
                        {
                            // A negative result counts as failure; returning here still runs the
                            // finally, which rolls back because blnSaved is false.
                            if(MysqlClass.ExecuteSQL(strAllSQL, SQLTran, false) < 0)
                            {
                                return false;
                            }

                            intCount=0;
                            strAllSQL="";
                        }
                    }
                }
                // Runs the statements left over after the last full batch.
                if(strAllSQL.Length>0)
                {
                    if(MysqlClass.ExecuteSQL(strAllSQL, SQLTran, false) < 0)
                    {
                        return false;
                    }
                }

                blnSaved = true;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
                // The commit happens only after every batch has run; the baseline is then retaken
                // from the saved rows so NeedSave reports no changes. Any failure or exception
                // rolls back all batches together.
                if(blnNeedRollbackWhenException)
                {
                    if(blnSaved)
                    {
                        SQLTran.Commit();
                        mstrNewFlagSave = GetFlagForNeedSave();
                        mstrOldFlagSave = mstrNewFlagSave;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                    else
                    {
                        SQLTran.Rollback();
                    }
                }
            }
            return blnSaved;
        }
        //-------------------------------------------------------------
        private void RemoveGoods(string strGoodsID)
        {
            try
            {
                // Matches GoodsID by exact string comparison; rows without an ID are passed over.
                for(int i=0;i<mcolGoodsChose.Count;i++)
                {
                    if(mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        mcolGoodsChose.RemoveAt(i);
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The delete image's Tag holds the goods ID, and the confirmation shows that goods
                // item's code looked up from it.
                string strGoodsID = (sender as Image).Tag.ToString();
                string strGoodsCode= GoodsClass.GetGoodsCode(strGoodsID);
                if(MessageBox.Show(gFun.ReadTextFromLanguage("30020")
                   +"\n"+ gFun.ReadTextFromLanguage("21500") + strGoodsCode
                   , gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo)== MessageBoxResult.Yes)
                {
                    // The DELETE runs on its own, without a transaction, for the customer in
                    // mstrCustomerID. The local row is removed and the page re-sliced only when at
                    // least one row was affected; otherwise the grid stays as it is.
                    if(MysqlClass.ExecuteSQL("delete from customer_exclusive_price where customer_id=" + mstrCustomerID + " and goods_id=" + strGoodsID, null, false) > 0)
                    {
                        RemoveGoods(strGoodsID);
                        ShowPaging(mintCurPage);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30018"));
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void btnAddGoods_Click(object sender, RoutedEventArgs e)
        {
            string strWarehouseID=null;

            try
            {
                // The picker gets the warehouse of the last loaded row, or null when nothing is
                // loaded; this value is read before the customer check.
                if(mcolGoodsChose.Count > 0)
                {
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count -1].WarehouseID;
                }

                if(cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }

                SelectGoodsWindow window = new SelectGoodsWindow();
                window.Owner = MainWindow.GetWindow(this);
                // This screen's message ID, as for its page-size setting; the current goods count
                // is also passed to the picker.
                window.ReceiveData(this, gConst.MSG_ID_EP
                                        , mcolGoodsChose.Count, strWarehouseID, null, null, null, 0);

                window.ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            // Steps back only from page 2 or later; a value below 1 is pulled back to 1 without
            // reloading.
            if(mintCurPage > 1)
            {
                mintCurPage--;
                ShowPaging(mintCurPage);
            }
            else
            {
                if(mintCurPage < 1)
                {
                    mintCurPage = 1;
                }
            }
        }
        //-------------------------------------------------------------
        private void txtPP_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are filtered by gFun.AllowTextBoxDecimal with PriceDP decimal places; setting
            // Handled to true stops WPF from passing that key on to the text box.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }
        //-------------------------------------------------------------
        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        //-------------------------------------------------------------
        private void OpenTab(object sender, RoutedEventArgs e,int intMsgID)
        {
            // The cast requires the host window to be a MainWindow and throws otherwise.
            MainWindow window = (MainWindow) MainWindow.GetWindow(this);

            window.OpenTab(sender, e, intMsgID, -1, null,null,null,null,null,null);
        }
        //-------------------------------------------------------------
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {            
            // Typing into the customer box opens its drop-down, so matching entries show while the
            // user types.
            if(!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }
        //-------------------------------------------------------------
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The save prompt comes before the dialog because the reload that may follow it
                // replaces mcolGoodsChose and any unsaved edits in it.
                if(!CanBeContinued(false))
                {
                    return;
                }

                CustomerSpecificPriceImportWindow    window = new CustomerSpecificPriceImportWindow();
                window.Owner =MainWindow.GetWindow(this);
                window.ShowDialog();

                // After the modal dialog closes, a set NeedRefreshData_ExclusivePrice triggers the
                // search handler. That handler resets to page 1 and reloads through
                // RefreshDatagrid, which clears the flag. With no customer selected, the flag
                // stays set.
                if(gVar.NeedRefreshData_ExclusivePrice)
                {
                    if(cboCustomer.SelectedValue != null)
                    {
                        btnSearch.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }
                }
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reloads when the shared or the local customer list is empty or either flag is
                // set, passing the reload flag through to LoadCustomers.
                if(gVar.gcolCustomers.Count==0 || mcolCustomers.Count==0 || gVar.NeedRefreshCustomer_ExclusivePrice || gVar.NeedReloadCustomerComboBox)
                {
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }

                // Binds the local list when the combo box has no source, or has no items and no
                // typed text.
                if(cboCustomer.ItemsSource == null || (cboCustomer.Items.Count ==0 && cboCustomer.Text.Trim().Length<=0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //-------------------------------------------------------------
        public int GetTotalSelectedGoods()
        {
            // Counts all loaded rows across pages, not only the rows on the current page.
            return mcolGoodsChose.Count;
        }
        //-------------------------------------------------------------
        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }
        //-------------------------------------------------------------
        private void grd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking in the grid, or leaving it, closes the shared small tooltip.
            gVar.SmallTooltip.IsOpen = false;
        }
        //-------------------------------------------------------------
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }
        //-------------------------------------------------------------
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridClass.HandleGridPreviewKeyDown(sender, e);
        }
        //-------------------------------------------------------------
        private void txtPP_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }
        //-------------------------------------------------------------
        private void txtPPBitUnit_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }
        //-------------------------------------------------------------
        private bool ExistGoods(string strGoodsID)
        {
            int    i;
            bool   blnExist=false;
            
            try
            {
                // Linear search by exact string match, so n rows cost up to n comparisons per
                // call; AddToCart in batch mode calls it once for each returned goods row.
                for(i=0;i<mcolGoodsChose.Count;i++)
                {
                    if(mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnExist;
        }
        //-------------------------------------------------------------
        /// <param name="blnIsBatch">是否是批量增加货品，如果是，只增加新的，并且执行事务</param>
        public bool AddToCart(string strAllGoodsIDs,bool blnNeedCloseCnn=true,bool blnNeedRefreshData=true, bool blnIsBatch=false)
        {
            MySqlDataReader    MyData= null;
            string             strOldPrice;
            string             strOldPriceBigUnit;
            string             strAllSQL="";
            string             strInsertSQL;
            int                intTotalCount=0;
            bool               blnAdded=false;
            bool               blnExist;
            MySqlTransaction     objTran = null;
            
            try 
            {
                // Outside batch mode, the whole argument is checked as one goods ID; if it is
                // already loaded, a message is shown and true is returned without touching the
                // database.
                if(!blnIsBatch && ExistGoods(strAllGoodsIDs))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                    return true;
                }

                // Only batch mode opens a transaction; a single add runs its INSERT without one.
                if(blnIsBatch)
                {
                    objTran = MysqlClass.Connection.BeginTransaction();
                }

                strInsertSQL  = "insert into customer_exclusive_price(owner_id,customer_id,goods_id,small_unit_id,exclusive_price_small_unit,big_unit_id,exclusive_price_big_unit,created_by) values ";

                // strAllGoodsIDs is placed inside IN (...), so it is a comma-separated list of
                // goods IDs; rows come back sorted by goods code and limited to the current owner.
                MyData = new MySqlCommand(
                           "select goods.*, unit_s.unit_id as small_unit_id, unit_s.unit_name as small_unit_name, unit_b.unit_id as big_unit_id,unit_b.unit_name as big_unit_name " +
                           " from " +  
                           " goods " +  
                           " left join unit as unit_s on unit_s.unit_id=goods.small_unit_id " +
                           " left join unit as unit_b on unit_b.unit_id=goods.big_unit_id " +
                           " where goods_id in (" + strAllGoodsIDs + ") and " + 
                           " goods.owner_id=" + gVar.gstrOwnerID + " order by goods.goods_code asc", MysqlClass.Connection){CommandTimeout=gConst.TIMEOUT_CMD}.ExecuteReader();

                while(MyData.Read())
                {
                    GoodsChoseClass   GC = new GoodsChoseClass();
                    GC.IsNewAdded = false;
                    GC.NeedToSave = false;

                    if(gVar.gUser.EPEdit == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        GC.IsEnabled = true;
                    }
                    else
                    {
                        GC.IsEnabled = false;
                    }

                    if(gVar.gUser.EPDelete == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        GC.CanDelete = 1;
                    }
                    else
                    {
                        GC.CanDelete = 0;
                    }

                    GC.GoodsID = MyData["goods_id"].ToString();

                    blnExist = false;

                    // In batch mode goods already in the collection are skipped row by row, so
                    // re-adding a mix of old and new goods inserts only the new ones.
                    if(blnIsBatch)
                    {
                        blnExist = ExistGoods(GC.GoodsID);
                    }

                    if(!blnExist)
                    {
                        GC.GoodsCode = MyData["goods_code"].ToString();
                        GC.Barcode = MyData["barcode"].ToString();
                        GC.GoodsName = MyData["goods_name"].ToString();
                        GC.Model = MyData["model"].ToString();
                        GC.Spec = MyData["spec"].ToString();
                        GC.SmallUnitID = MyData["small_unit_id"].ToString();
                        GC.SmallUnitName = MyData["small_unit_name"].ToString();
                        GC.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        GC.SmallUnitID = MyData["small_unit_id"].ToString();

                        // Retail and wholesale reference prices go through MyRound here, while
                        // LoadDataFromDB formats the same columns with Thousands.
                        if(gFun.IsDecimal(MyData["retail_price"].ToString()))
                        {
                            GC.RetailPrice= gFun.MyRound(decimal.Parse(MyData["retail_price"].ToString()),gVar.SysPara.PriceDP).ToString();
                        }
                        else
                        {
                            GC.RetailPrice=null;
                        }

                        if(gFun.IsDecimal(MyData["wholesale_price"].ToString()))
                        {
                            GC.WholesalesPrice=  gFun.MyRound(decimal.Parse(MyData["wholesale_price"].ToString()),gVar.SysPara.PriceDP).ToString();
                        }
                        else
                        {
                            GC.WholesalesPrice=null;
                        }

                        // Single-unit goods get BigUnitID -1 and rate 1; the 0 placed in
                        // ExclusivePriceBigUnit is replaced below by the big-unit price taken from
                        // the chosen level.
                        if(int.Parse(MyData["enabled_double_units"].ToString()) == 0)
                        {
                            GC.EnabledDoubleUnits=false;
                            GC.BigUnitID= "-1";
                            GC.BigUnitName=null;
                            GC.UnitConversionRate=1;
                            GC.RetailPriceBigUnit=null;
                            GC.WholesalesPriceBigUnit=null;
                            GC.ExclusivePriceBigUnit= "0";
                        }
                        else
                        {
                            GC.EnabledDoubleUnits=true;
                            GC.BigUnitID=MyData["big_unit_id"].ToString();
                            GC.BigUnitName=MyData["big_unit_name"].ToString();
                            // The rate shown is rounded to ConversationRateDP, while the detail
                            // text is built from the unrounded database string.
                            GC.UnitConversionRate=gFun.MyRound(decimal.Parse(MyData["unit_conversion_rate"].ToString()),gVar.SysPara.ConversationRateDP);
                            GC.UnitConversionRateDetail = GoodsClass.GetConversionRateDetail(GC.BigUnitName, GC.SmallUnitName, MyData["unit_conversion_rate"].ToString());

                            if(gFun.IsDecimal(MyData["retail_price_big_unit"].ToString()))
                            {
                                GC.RetailPriceBigUnit=gFun.MyRound(decimal.Parse(MyData["retail_price_big_unit"].ToString()),gVar.SysPara.PriceDP).ToString();
                            }
                            else
                            {
                                GC.RetailPriceBigUnit=null;
                            }

                            if(gFun.IsDecimal(MyData["wholesale_price_big_unit"].ToString()))
                            {
                                GC.WholesalesPriceBigUnit=gFun.MyRound(decimal.Parse(MyData["wholesale_price_big_unit"].ToString()),gVar.SysPara.PriceDP).ToString();
                            }
                            else
                            {
                                GC.WholesalesPriceBigUnit=null;
                            }
                        }

                        // New exclusive prices start from the goods price of the customer's
                        // fallback level. With the wholesale level, for example, wholesale_price
                        // and wholesale_price_big_unit are used; a level with no matching case
                        // yields null, and both prices become 0.
                        switch(mintPriceLevelForNotSet)
                        {
                            case gConst.PRICE_LEVEL_RETAIL:
                                strOldPrice = MyData["retail_price"].ToString();
                                strOldPriceBigUnit = MyData["retail_price_big_unit"].ToString();
                                break;
                            case gConst.PRICE_LEVEL_WHOLESALE:
                                strOldPrice = MyData["wholesale_price"].ToString();
                                strOldPriceBigUnit = MyData["wholesale_price_big_unit"].ToString();
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM1:
                                strOldPrice = MyData["udf_price1"].ToString();
                                strOldPriceBigUnit = MyData["udf_price1_big_unit"].ToString();
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM2:
                                strOldPrice = MyData["udf_price2"].ToString();
                                strOldPriceBigUnit = MyData["udf_price2_big_unit"].ToString();
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM3:
                                strOldPrice = MyData["udf_price3"].ToString();
                                strOldPriceBigUnit = MyData["udf_price3_big_unit"].ToString();
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM4:
                                strOldPrice = MyData["udf_price4"].ToString();
                                strOldPriceBigUnit = MyData["udf_price4_big_unit"].ToString();
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM5:
                                strOldPrice = MyData["udf_price5"].ToString();
                                strOldPriceBigUnit = MyData["udf_price5_big_unit"].ToString();
                                break;
                            default:
                                strOldPrice = null;
                                strOldPriceBigUnit = null;
                                break;
                        }
                        
                        // Empty prices become 0; others go through Thousands with PriceDP, and the
                        // same string is passed through StandardSQLNumber for the INSERT.
                        if(strOldPrice == null || strOldPrice.Length<=0)
                        {
                            strOldPrice = "0";
                        }
                        else
                        {
                            strOldPrice = gFun.Thousands(decimal.Parse(strOldPrice),gVar.SysPara.PriceDP);
                        }
                        GC.ExclusivePriceSmallUnit = strOldPrice;

                        if(strOldPriceBigUnit == null || strOldPriceBigUnit.Length<=0)
                        {
                            strOldPriceBigUnit = "0";
                        }
                        else
                        {
                            strOldPriceBigUnit = gFun.Thousands(decimal.Parse(strOldPriceBigUnit),gVar.SysPara.PriceDP);
                        }
                        GC.ExclusivePriceBigUnit = strOldPriceBigUnit;

                        // The row joins the collection before the INSERT runs, and a later failure
                        // does not remove it again. The baseline digest is not moved here, so
                        // added rows count as unsaved changes for NeedSave.
                        mcolGoodsChose.Add(GC);

                        intTotalCount++;

                        // Builds one multi-row INSERT: the first row adds the statement header and
                        // each later row a comma, so two goods give "insert ... values
                        // (...),(...)".
                        if(strAllSQL.Length<=0)
                        {
                            strAllSQL = strInsertSQL;
                        }
                        else
                        {
                            strAllSQL = strAllSQL
                                      + ",";
                        }

                        strAllSQL = strAllSQL
                                  + "("
                                  + gVar.gstrOwnerID + ","
                                  + mstrCustomerID + "," 
                                  + GC.GoodsID + ","
                                  + GC.SmallUnitID + ","
                                  + gFun.StandardSQLNumber(strOldPrice) + ","
                                  + GC.BigUnitID + ","
                                  + gFun.StandardSQLNumber(strOldPriceBigUnit) + ","
                                  + gVar.gUser.UserID
                                  + ")";
                    }
                }
                // The reader must be closed before ExecuteSQL uses the same connection, because
                // MySQL Connector/NET allows only one open reader per connection.
                if(MyData != null && !MyData.IsClosed)
                {
                    MyData.Close();
                }

                if(strAllSQL.Length>0)
                {
                    // In batch mode the affected-row count must equal the number of rows built (5
                    // goods must insert 5 rows), or everything rolls back; a single add only needs
                    // a positive count. When every goods item was already loaded, no SQL runs and
                    // the call still succeeds.
                    if(objTran != null)
                    {
                        if(MysqlClass.ExecuteSQL(strAllSQL, objTran, false) != intTotalCount)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if(MysqlClass.ExecuteSQL(strAllSQL, null, false) <= 0)
                        {
                            return false;
                        }
                    }
                }

                blnAdded = true;

            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if(MyData != null && !MyData.IsClosed)
                {
                    MyData.Close();
                }

                // On success a batch transaction commits and the current page is re-sliced so the
                // new rows can appear; on failure only a batch transaction is rolled back.
                if(blnAdded)
                {
                    if(objTran !=null)
                    {
                        objTran.Commit();
                    }

                    ShowPaging(mintCurPage);

                }
                else
                {
                    if(objTran !=null)
                    {
                        objTran.Rollback();
                    }
                }
            }

            return blnAdded;
        }

        //-------------------------------------------------------------
        private void LoadDataFromDB(string strCustomerID)
        {
            int      intIndex;
            MySqlDataReader    MyData = null;

            try
            {
                MysqlClass.CloseCnn(false);

                // Unit names join on the unit IDs stored in the exclusive price row, not on the
                // goods item's current units.
                string    strSQL = "select customer_exclusive_price.*, goods.goods_code,goods.goods_name "
                               +" ,unit_s.unit_name as small_unit_name " 
                               +" ,goods.retail_price,goods.wholesale_price ";

                // Optional columns are selected only when their system setting is on, and the
                // reads below check the same settings. MySqlDataReader's indexer throws for a
                // column the query did not return, so each select and its matching read must
                // change together.
                if(gVar.SysPara.EnabledDoubleUnits)
                {
                    strSQL = strSQL 
                           + ",unit_b.unit_name as big_unit_name "
                           + ",goods.enabled_double_units,goods.unit_conversion_rate,goods.retail_price_big_unit,goods.wholesale_price_big_unit";
                }

                if(gVar.SysPara.EnabledBarcode)
                {
                    strSQL = strSQL + ",goods.barcode";
                }

                if(gVar.SysPara.EnabledModel)
                {
                    strSQL = strSQL + ",goods.model";
                }

                if(gVar.SysPara.EnabledSpec)
                {
                    strSQL = strSQL + ",goods.spec";
                }

                strSQL = strSQL
                       + " from " 
                       + " customer_exclusive_price inner join goods on customer_exclusive_price.goods_id=goods.goods_id "
                       + " left join unit as unit_s on unit_s.unit_id=customer_exclusive_price.small_unit_id ";

                    if(gVar.SysPara.EnabledDoubleUnits)
                    {
                        strSQL = strSQL + " left join unit as unit_b on unit_b.unit_id=customer_exclusive_price.big_unit_id ";
                    }

                // The owner ID is concatenated into the text, while the customer ID goes in as the
                // @customer_id parameter.
                strSQL = strSQL
                       + "  where goods.owner_id=" + gVar.gstrOwnerID
                       + " and customer_exclusive_price.customer_id=@customer_id";

                string strKeywords = txtKeywords.Text.Trim();
                // The keyword terms are grouped in parentheses, so the ORs only widen the keyword
                // test and stay inside the owner and customer filters; barcode, model and spec
                // join the group only when enabled.
                if(strKeywords.Length>0)
                {
                    strSQL = strSQL + " and (goods.goods_name like " + gFun.SqlLike(strKeywords) +" or goods.goods_code like " + gFun.SqlLike(strKeywords)
                           + " or goods.remark like " + gFun.SqlLike(strKeywords) ;

                    if(gVar.SysPara.EnabledBarcode)
                    {
                        strSQL = strSQL + " or goods.barcode like " + gFun.SqlLike(strKeywords);
                    }

                    if(gVar.SysPara.EnabledModel)
                    {
                        strSQL = strSQL + " or goods.model like " + gFun.SqlLike(strKeywords);
                    }

                    if(gVar.SysPara.EnabledSpec)
                    {
                        strSQL = strSQL + " or goods.spec like " + gFun.SqlLike(strKeywords);
                    }

                    strSQL = strSQL + ")";
                }

                strSQL = strSQL + " order by goods.goods_code asc ";

                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection){CommandTimeout=gConst.TIMEOUT_CMD};
                cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                MyData = cmd.ExecuteReader();

                intIndex=0;
                // Cleared only after the query has succeeded, so a failing query leaves the
                // previous rows in place.
                mcolGoodsChose.Clear();

                while(MyData.Read())
                {
                    GoodsChoseClass   GC = new GoodsChoseClass();
                    intIndex++;

                    // SN numbers rows 1, 2, 3 over the whole result, apart from paging.
                    GC.SN = intIndex.ToString();
                    GC.GoodsID = MyData["goods_id"].ToString();
                    GC.GoodsCode = MyData["goods_code"].ToString();
                    GC.GoodsName = MyData["goods_name"].ToString();

                    if(gVar.SysPara.EnabledBarcode)
                    {
                        GC.Barcode = MyData["barcode"].ToString();
                    }

                    if(gVar.SysPara.EnabledModel)
                    {
                        GC.Model = MyData["model"].ToString();
                    }

                    if(gVar.SysPara.EnabledSpec)
                    {
                        GC.Spec = MyData["spec"].ToString();
                    }

                    GC.SmallUnitID = MyData["small_unit_id"].ToString();
                    GC.SmallUnitName = MyData["small_unit_name"].ToString();
                    GC.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;

                    // DetailID comes from the row_id of customer_exclusive_price, the only table
                    // selected with *.
                    GC.DetailID = MyData["row_id"].ToString();

                    GC.SmallUnitID = MyData["small_unit_id"].ToString();
                    GC.SmallUnitName = MyData["small_unit_name"].ToString();

                    if(gFun.IsDecimal(MyData["retail_price"].ToString()))
                    {
                        GC.RetailPrice=gFun.Thousands(decimal.Parse(MyData["retail_price"].ToString()),gVar.SysPara.PriceDP).ToString();
                    }
                    else
                    {
                        GC.RetailPrice=null;
                    }

                    if(gFun.IsDecimal(MyData["wholesale_price"].ToString()))
                    {
                        GC.WholesalesPrice=gFun.Thousands(decimal.Parse(MyData["wholesale_price"].ToString()),gVar.SysPara.PriceDP).ToString();
                    }
                    else
                    {
                        GC.WholesalesPrice=null;
                    }

                    // The small-unit exclusive price uses MyRound while the big-unit one uses
                    // Thousands; the baseline below is built from exactly these strings, so edits
                    // are measured against this formatting.
                    if(gFun.IsDecimal(MyData["exclusive_price_small_unit"].ToString()))
                    {
                        GC.ExclusivePriceSmallUnit=gFun.MyRound(decimal.Parse(MyData["exclusive_price_small_unit"].ToString()),gVar.SysPara.PriceDP).ToString();
                    }
                    else
                    {
                        GC.ExclusivePriceSmallUnit=null;
                    }

                    //-------------------
                    GC.EnabledDoubleUnits=false;
                    // Because && short-circuits, enabled_double_units is read only when the system
                    // setting is on, which is also the only case in which the query selected it.
                    if(gVar.SysPara.EnabledDoubleUnits && int.Parse(MyData["enabled_double_units"].ToString()) != 0)
                    {
                        GC.EnabledDoubleUnits=true;

                        GC.BigUnitID=MyData["big_unit_id"].ToString();
                        GC.BigUnitName=MyData["big_unit_name"].ToString();
                        GC.UnitConversionRate=gFun.MyRound(decimal.Parse(MyData["unit_conversion_rate"].ToString()),gVar.SysPara.ConversationRateDP);
                        GC.UnitConversionRateDetail = GoodsClass.GetConversionRateDetail(GC.BigUnitName, GC.SmallUnitName, MyData["unit_conversion_rate"].ToString());

                        if(gFun.IsDecimal(MyData["retail_price_big_unit"].ToString()))
                        {
                            GC.RetailPriceBigUnit=gFun.Thousands(decimal.Parse(MyData["retail_price_big_unit"].ToString()),gVar.SysPara.PriceDP).ToString();
                        }
                        else
                        {
                            GC.RetailPriceBigUnit=null;
                        }

                        if(gFun.IsDecimal(MyData["wholesale_price_big_unit"].ToString()))
                        {
                            GC.WholesalesPriceBigUnit=gFun.Thousands(decimal.Parse(MyData["wholesale_price_big_unit"].ToString()),gVar.SysPara.PriceDP).ToString();
                        }
                        else
                        {
                            GC.WholesalesPriceBigUnit=null;
                        }

                        if(gFun.IsDecimal(MyData["exclusive_price_big_unit"].ToString()))
                        {
                            GC.ExclusivePriceBigUnit=gFun.Thousands(decimal.Parse(MyData["exclusive_price_big_unit"].ToString()),gVar.SysPara.PriceDP).ToString();
                        }
                        else
                        {
                            GC.ExclusivePriceBigUnit=null;
                        }
                    }
                    //-----------

                    GC.IsNewAdded = false;
                    GC.NeedToSave = false;

                    if(gVar.gUser.EPEdit == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        GC.IsEnabled = true;
                    }
                    else
                    {
                        GC.IsEnabled = false;
                    }

                    if(gVar.gUser.EPDelete == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        GC.CanDelete = 1;
                    }
                    else
                    {
                        GC.CanDelete = 0;
                    }

                    mcolGoodsChose.Add(GC);
                }

                // The baseline is reset after a full load. If reading throws partway, the partly
                // filled collection stays and the baseline is not reset.
                mstrNewFlagSave = GetFlagForNeedSave();
                mstrOldFlagSave = mstrNewFlagSave;
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Closes the reader whether or not loading succeeded.
                if(MyData != null)
                {
                    if(!MyData.IsClosed)
                    {
                        MyData.Close();
                    }

                    MyData=null;
                }
            }
        }
    }
}
