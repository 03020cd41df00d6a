/*
 * Runs a WPF window that adds, edits or views one customer record and its list of contact
 * addresses, reading and writing a MySQL database through MyClass.MysqlClass. A caller first
 * constructs the window, which fills the category and price-level combo boxes. It then calls
 * ReceiveData with a mode and, for edit or view, the customer's row id; that call loads the record
 * and its addresses and shows or hides the add and save buttons. The addresses live in a static
 * ObservableCollection bound to the grid, so every instance of this window shares that one list,
 * and several methods clear it before refilling. Save validates the form, then writes the customer
 * and its non-blank address rows inside one transaction, committing only when both parts succeed;
 * deleting a stored address from the grid runs its own delete statement at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace seltalor.Sale
{
        /// <summary>
        /// Interaction logic for CustomerSetupWindow.xaml
        /// </summary>
        public partial class CustomerSetupWindow : Window
        {
            //////////////////////////////////////////////////////////////////////////
            //mintOPType=1:新增
            //mintOPType=2:修改
            //mintOPType=3:查询
            private int mintOPType = 0;
            /// <summary>
            /// Row id of the customer being edited or viewed; it is set only in edit and view mode
            /// and stays null on a new window in add mode. Save passes it to the duplicate-code and
            /// duplicate-name checks so an edited record is not counted against itself, and also to
            /// SaveCustomer. SaveAddr uses it as the owning id for edit-mode addresses. mintOPType
            /// above holds the mode set by ReceiveData and stays 0 until that call.
            /// </summary>
            private string mstrCustomerID;

            //==================================================================

            private static ObservableCollection<MyClass.AddressClasss> mcolAddr = new ObservableCollection<MyClass.AddressClasss>();

            //==================================================================


            //--------------------------------------------------------------------------------------------
            //初始画面
            public CustomerSetupWindow()
            {
                // Fills the combo boxes as soon as the controls exist. Any error is only shown in
                // a message box, so the window is still created and ReceiveData can still be
                // called on it.
                try
                {
                    this.InitializeComponent();
                    InitCtrls();
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }
            //--------------------------------------------------------------
            #region "窗口内部函数"
            private void ShowGrid()
            {
                try
                {
                    // Clearing the source first makes the grid drop and rebuild its rows even
                    // though the same collection is bound again.
                    grd.ItemsSource = null;
                    grd.ItemsSource = mcolAddr;
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            //-----------------------------------------------------------------------
            private void AddNewRow()
            {
                    // A row created here has no database id yet. IsNewAdded tells SaveAddr to
                    // insert it rather than update it, and tells the delete handler to remove it
                    // from the list without touching the database. Adding it to the observable
                    // list makes the bound grid show it at once.
                    MyClass.AddressClasss clsRow = new MyClass.AddressClasss();
                    clsRow.IsNewAdded = true;
                    mcolAddr.Add(clsRow);
            }

            //---------------------------------------------------------------
            public void ReceiveData(int intOPType, string strCustomerID = null)
            {
                try
                {
                    // Must be called after construction to put the window in a mode. The mode is
                    // kept because LoadAddr, Save and SaveAddr branch on it. The address list is
                    // cleared first so rows from an earlier customer never remain in the shared
                    // list.
                    mintOPType = intOPType;
                    mcolAddr.Clear();
                    string strTitle;
                    if (intOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        // Add mode starts with one blank address row and a freshly generated
                        // customer code. mstrCustomerID is not assigned here, so it keeps whatever
                        // value the window already had.
                        AddNewRow();
                        strTitle = MyClass.gFun.ReadTextFromLanguage("30318");//新增
                        txtCustomerCode.Text = MyClass.sysFun.GetNewCSCode(true);
                    }
                    else if (intOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        strTitle = MyClass.gFun.ReadTextFromLanguage("30319");//修改
                        mstrCustomerID = strCustomerID;
                        // Edit and view load the same data. They differ only in the button
                        // visibility set below and in whether LoadAddr gives each row a delete
                        // button.
                        LoadCustomerInfo(strCustomerID);
                        LoadAddr(strCustomerID);
                    }
                    else if (intOPType == MyClass.gConst.OP_TYPE_VIEW)
                    {
                        strTitle = MyClass.gFun.ReadTextFromLanguage("30320");              //查询
                        mstrCustomerID = strCustomerID;
                        LoadCustomerInfo(strCustomerID);
                        LoadAddr(strCustomerID);
                    }
                    else
                    {
                        // Any other mode returns here, before the buttons, title and grid binding
                        // are set, so the window is left as InitCtrls prepared it.
                        return;
                    }
                    SetCtrlsVisible(intOPType);
                    this.Title = strTitle;
                    // Binding here covers add mode, where no loader ran; for edit and view the
                    // list was already filled by LoadAddr.
                    grd.ItemsSource = mcolAddr;
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }
            //---------------------------------------------------------------
            //intOPType:1-新增，2-修改,3-查询
            private void SetCtrlsVisible(int intOPType)
            {
                try
                {
                    // View mode hides both add and save; every other mode shows them. The save
                    // button stays in step by copying the add button's visibility.
                    if (intOPType == MyClass.gConst.OP_TYPE_VIEW)
                    {
                        this.btnAdd.Visibility = Visibility.Hidden;
                        this.btnSave.Visibility = this.btnAdd.Visibility;

                    }
                    else
                    {
                        this.btnAdd.Visibility = Visibility.Visible;
                        this.btnSave.Visibility = this.btnAdd.Visibility;
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            /// <summary>
            /// Fills the header fields from the customer_supplier row with this id; if no row
            /// matches, the fields keep their current values. The reader is closed and the
            /// connection released in finally, whether or not reading failed.
            /// </summary>
            private void LoadCustomerInfo(string strCustomerID)
            {
                MySqlDataReader myDataReader = null;
                try
                {
                    MyClass.MysqlClass.CloseCnn();

                    string strSQL = "select * from customer_supplier where row_id=@row_id";
                    MySqlCommand myCommand = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection);
                    myCommand.Parameters.AddWithValue("@row_id", strCustomerID);
                    myDataReader = myCommand.ExecuteReader();
                    if (myDataReader.Read())
                    {
                        txtCustomerCode.Text = myDataReader["cs_code"].ToString();
                        txtCustomerName.Text = myDataReader["cs_name"].ToString();
                        // A null category leaves the combo's selection as it was rather than
                        // choosing an item.
                        if (!(myDataReader["category_id"] is System.DBNull))
                        {
                            cboCategory.SelectedValue = myDataReader["category_id"].ToString();
                        }
                        // The opening amount is rounded to the system's amount decimal places; for
                        // example, 12.3456 with 2 places shows as 12.35.
                        txtInitialDue.Text = Math.Round(Decimal.Parse(myDataReader["initial_due"].ToString()), MyClass.gVar.gSysParas.AmountDecimalPlaces).ToString();                        
                        cboPriceLevel.SelectedValue = myDataReader["price_level_id"].ToString();
                        // Visibility is switched right after the price level is set. That way the
                        // controls Save later reads match the loaded level.
                        SetVisiblity();
                        // Only one of the two level-dependent fields is loaded: the fallback level
                        // for a personalised price level, otherwise the discount rate.
                        if (int.Parse(myDataReader["price_level_id"].ToString()) == MyClass.gConst.PRICE_LEVEL_PERSONALISED)
                        {
                            cboPriceLevelForNotSet.SelectedValue = myDataReader["price_level_for_not_set"].ToString();
                        }
                        else
                        {
                            txtDiscount.Text = myDataReader["discount_rate_percentage"].ToString();
                        }
                        txtDesc.Text = myDataReader["description"].ToString();
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                finally
                {
                    if (myDataReader != null)
                    {
                        if (!myDataReader.IsClosed)
                        {
                            myDataReader.Close();
                        }
                        myDataReader = null;
                    }
                    MyClass.MysqlClass.CloseCnn();
                }
            }

            /// <summary>
            /// Replaces the shared address list with this customer's addresses, ordered by
            /// address_id. Each row is marked as already stored, so SaveAddr updates it by AddrID
            /// instead of inserting it. Its delete button is hidden only in view mode.
            /// </summary>
            private void LoadAddr(string strCustomerID)
            {
                MySqlDataReader myDataReader = null;
                try
                {
                    MyClass.MysqlClass.CloseCnn();

                    string strSQL = "select * from customer_supplier_addr where customer_supplier_id=@customer_id order by address_id ";
                    MySqlCommand myCommand = new MySqlCommand(strSQL, MyClass.MysqlClass.Connection);
                    myCommand.Parameters.AddWithValue("@customer_id", strCustomerID);
                    myDataReader = myCommand.ExecuteReader();
                    // The list is cleared only after the query has run, so a failure while opening
                    // the reader leaves the earlier rows in place; a failure while reading leaves
                    // the list partly filled.
                    mcolAddr.Clear();

                    MyClass.AddressClasss clsRow;
                    while (myDataReader.Read())
                    {
                        clsRow = new MyClass.AddressClasss();
                        clsRow.IsNewAdded = false;
                        clsRow.IsVisibleDeleteBtn = (mintOPType != MyClass.gConst.OP_TYPE_VIEW);
                        clsRow.AddrID = int.Parse(myDataReader["address_id"].ToString());
                        clsRow.Contact = myDataReader["contact"].ToString();
                        clsRow.Mobile = myDataReader["mobile"].ToString();
                        clsRow.Tel = myDataReader["tel"].ToString();
                        clsRow.Address = myDataReader["address"].ToString();
                        clsRow.Email = myDataReader["email"].ToString();
                        clsRow.Wechat = myDataReader["wechat"].ToString();
                        clsRow.Remark = myDataReader["remark"].ToString();

                        mcolAddr.Add(clsRow);                      
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                finally
                {
                    if (myDataReader != null)
                    {
                        if (!myDataReader.IsClosed)
                        {
                            myDataReader.Close();
                        }
                        myDataReader = null;
                    }
                    MyClass.MysqlClass.CloseCnn();
                }
            }

            //初始画面控件状态
            private void InitCtrls()
            {
                try
                {
                    MyClass.MysqlClass.CloseCnn();

                    string strSQL;
                    // Loads the category combo with this owner's categories sorted by name, then
                    // binds both price-level combos from the global price-level list.
                    strSQL = "select category_id,category_name from customer_category where owner_id=" + MyClass.gVar.gstrOwnerID + " order by category_name";
                    MyClass.sysFun.cboLoadFromDB(cboCategory, strSQL, true, false, 0);

                    cboPriceLevel.Items.Clear();

                    cboPriceLevel.ItemsSource = MyClass.gVar.glstPriceLevel;
                    cboPriceLevel.SelectedIndex = 0;

                    // The fallback list holds every price level except items with a null id and
                    // the personalised level itself, so a personalised customer cannot fall back
                    // to personalised.
                    List<MyClass.IDTextClass> lstPriceLevelForNotSet = new List<MyClass.IDTextClass> { };

                    for (int i = 0; i < MyClass.gVar.glstPriceLevel.Count; i++)
                    {
                        if (MyClass.gVar.glstPriceLevel[i].id != null)
                        {
                            if (int.Parse(MyClass.gVar.glstPriceLevel[i].id) != MyClass.gConst.PRICE_LEVEL_PERSONALISED)
                            {
                                lstPriceLevelForNotSet.Add(MyClass.gVar.glstPriceLevel[i]);
                            }
                        }
                    }

                    cboPriceLevelForNotSet.ItemsSource = lstPriceLevelForNotSet;
                    cboPriceLevelForNotSet.SelectedValue = 2;

                    mcolAddr.Clear();
                    // The discount panel is shown only when the current language id is 0 and is
                    // collapsed for any other language.
                    if (MyClass.gVar.gintCurLanguageID == 0)
                    {
                        spDiscount.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spDiscount.Visibility = Visibility.Collapsed;
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                finally
                {
                    MyClass.MysqlClass.CloseCnn();
                }
            }

            #endregion

            private void uc_Loaded(object sender, RoutedEventArgs e)
            {

            }


            /// <summary>
            /// Adds a blank row; the grid shows it through the collection's change notification.
            /// </summary>
            private void btnAdd_Click(object sender, RoutedEventArgs e)
            {
                AddNewRow();              
            }

            /// <summary>
            /// Deletes the address whose id is in the clicked image's Tag, and an empty Tag returns
            /// at once. A row not yet stored is removed from the list after confirmation, with no
            /// database call. A stored row is first checked with IsUsingCustomerAddress and refused
            /// if in use; otherwise it is deleted from customer_supplier_addr once the user
            /// confirms.
            /// </summary>
            private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    string strTag = (sender as Image).Tag.ToString();
                    if (strTag.Length <= 0)
                    {
                        return;
                    }
                    // A non-numeric Tag makes int.Parse throw; the catch shows the message and the
                    // list is left unchanged.
                    int intAddressID = int.Parse(strTag);
                    MyClass.MysqlClass.CloseCnn();

                    // The loop acts on the first row with a matching AddrID and then stops,
                    // whether the user confirms, cancels or the delete affects nothing.
                    for (int i = 0; i < mcolAddr.Count; i++)
                    {
                        if (mcolAddr[i].AddrID == intAddressID)
                        {
                            if (mcolAddr[i].IsNewAdded)
                            {
                                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                                {
                                    break;
                                }
                                mcolAddr.RemoveAt(i);                                
                                break;
                            }

                            // A stored address that is in use is refused before any confirmation
                            // prompt, and the method returns without changing the list.
                            if (MyClass.CustomerClass.IsUsingCustomerAddress(strTag))
                            {
                                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30234"));     //该地址已被使用，不能删除
                                return;
                            }

                            if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                            {
                                break;
                            }
                            // This delete is executed immediately, independent of Save. The row
                            // leaves the grid and the customer list is notified through
                            // Customer.Feedback only when ExecuteSQL returns a count above zero.
                            string strSQL = "delete from customer_supplier_addr where address_id=" + intAddressID;
                            if (MyClass.MysqlClass.ExecuteSQL(strSQL) > 0)
                            {
                                mcolAddr.RemoveAt(i);    
                                Sale.Customer.Feedback(true);
                            }
                            break;
                        }
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                finally
                {
                    MyClass.MysqlClass.CloseCnn();
                }

            }

            //----------------------------------------------------------
            private void btnSave_Click(object sender, RoutedEventArgs e)
            {
                Save();
            }

            //-----------------------
            private bool ExsitedCustomerName(int intOPType,string strCustomerName, string strCustomerID)
            {
                bool blnExisted = false;
                try
                {
                    // Checks whether another customer of this owner already uses this name. In
                    // edit mode the customer's own row is excluded, so saving an edited customer
                    // under its unchanged name passes; in add mode every row counts. An error is
                    // shown and reported as false, which lets the save go on.
                    string strSQL = "select * from customer_supplier where cs_name=" + MyClass.gFun.SngQuote(strCustomerName) + " and owner_id=" + MyClass.gVar.gstrOwnerID;
                    if (intOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        strSQL = strSQL + " and row_id<>" + strCustomerID;
                    }
                    blnExisted = MyClass.MysqlClass.ExistedData(strSQL);

                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                return blnExisted;

            }

            /// <summary>
            /// Returns the id of the owner's category with this name, creating the category when
            /// none exists; an empty name returns null. After a successful insert, the new id is
            /// read as the owner's highest category_id. On an error the message is shown and
            /// whatever id was found so far, possibly null, is returned. Save calls it when the
            /// category combo has typed text but no selected value.
            /// </summary>
            public static string GetCategoryID(string strCategoryName)
            {
                string strCategoryID=null;
                try
                {
                    if (strCategoryName.Length <= 0)
                    {
                        return null;
                    }
                    strCategoryID = MyClass.MysqlClass.GetOneFieldValue("select category_id from customer_category where category_name=" + MyClass.gFun.SngQuote(strCategoryName) + " and owner_id=" + MyClass.gVar.gstrOwnerID);
                    if (strCategoryID == null || strCategoryID.Length <= 0)
                    {
                        string strSQL;
                        strSQL= "insert into customer_category(owner_id,category_name) values(" + MyClass.gVar.gstrOwnerID + "," + MyClass.gFun.SngQuote(strCategoryName) + ")";

                        if (MyClass.MysqlClass.ExecuteSQL(strSQL) > 0)
                        {
                             strCategoryID = MyClass.MysqlClass.GetOneFieldValue("SELECT max(category_id) as maxid from customer_category  where owner_id=" + MyClass.gVar.gstrOwnerID);
                        }
                    }
                }
                catch (Exception err) 
                {
                    MessageBox.Show(err.Message);
                }
                return strCategoryID;

            }
            //----------------------------------------------------------
            private void Save()
            {
                //===========CS=============
                string strCode;
                // Save runs in this order: validate the code, name and price level; read the
                // level-dependent values according to which controls are visible; open a
                // transaction; resolve the category; write the customer; write the addresses. Any
                // return before BeginTransaction leaves blnTransOpened false, so finally only
                // closes the connection. Once the transaction is open, finally commits only when
                // blnTranactionCompleted is true and otherwise rolls back, which also covers an
                // exception thrown part way.
                string strCategoryID=null;
                string strCSname=null;
                string strPriceLevel=null;
                string strPriceLevelForNotSet = "0";
                string strDisCountRate;
                string strInitialDue;
                string strBankAccount;
                string strBankName;
                string strBankAddress;
                string strDesc;
                MySqlTransaction mtransaction = null;
                bool blnTransOpened=false;
                bool blnTranactionCompleted = false;
                
                try
                {
                    strCode = this.txtCustomerCode.Text.Trim();
                    if (strCode.Length <= 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10630"));
                        return;
                    }
                    // The code must be unique; in edit mode the check is told to ignore this
                    // customer's own row id.
                    if (MyClass.sysFun.ExistCSCode(true, strCode, (mintOPType == MyClass.gConst.OP_TYPE_EDIT), mstrCustomerID))
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10631"));
                        return;
                    }

                    strCSname = this.txtCustomerName.Text.Trim();
                    if (strCSname.Length <= 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30240"));  //客户名称不能为空
                        return;
                    }
                    if (ExsitedCustomerName(mintOPType, strCSname, mstrCustomerID))
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30241"));  //客户名称已存在
                        return;
                    }

                    // A price level is required before anything is written.
                    if (cboPriceLevel.SelectedValue == null)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30242"));
                        return;
                    }

                    MyClass.MysqlClass.CloseCnn();

                    if (cboPriceLevel.SelectedValue != null)
                    {
                        strPriceLevel = cboPriceLevel.SelectedValue.ToString();
                    }

                    // The discount defaults to 100.00 when its box is hidden for a personalised
                    // price level or left empty; any typed value is sent as text.
                    strDisCountRate = "100.00";
                    if (txtDiscount.Visibility == Visibility.Visible)
                    {
                        strDisCountRate = txtDiscount.Text;
                        if (strDisCountRate.Length <= 0)
                        {
                            strDisCountRate = "100.00";
                        }
                    }

                    // The fallback level is sent only while its combo is visible, that is, for a
                    // personalised price level; otherwise it stays "0".
                    if (cboPriceLevelForNotSet.Visibility == Visibility.Visible)
                    {
                        strPriceLevelForNotSet = cboPriceLevelForNotSet.SelectedValue.ToString();
                    }

                    // An empty opening amount is saved as 0.
                    strInitialDue = txtInitialDue.Text;
                    if (strInitialDue.Length <= 0)
                    {
                        strInitialDue = "0";
                    }
                
                
                    strDesc = txtDesc.Text;

                    // Bank fields are not on this form and are passed as null.
                    strBankAccount = null;
                    strBankName = null;
                    strBankAddress = null;

                    // The wait cursor and disabled save button block a second click while the
                    // transaction runs; finally restores both.
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.btnSave.IsEnabled = false;
                    mtransaction = MyClass.MysqlClass.Connection.BeginTransaction();
                    blnTransOpened = true;

                    // A selected item supplies its id. Typed text with no selection is looked up
                    // or created through GetCategoryID, and an empty box saves no category.
                    if (cboCategory.SelectedValue != null)
                    {
                        strCategoryID = cboCategory.SelectedValue.ToString();
                    }
                    else
                    {
                        if (cboCategory.Text.Trim().Length <= 0)
                        {
                            strCategoryID = null;
                        }
                        else
                        {
                            strCategoryID = GetCategoryID(cboCategory.Text.Trim());
                        }
                    }

                    // Addresses are written only if SaveCustomer reports a positive count. With no
                    // rows in the list, the customer alone completes the transaction.
                    if (MyClass.CustomerClass.SaveCustomer(mtransaction,mintOPType,strCode,strCSname,strCategoryID,strPriceLevel,strPriceLevelForNotSet,strDisCountRate,strDesc,strInitialDue,
                        strBankAccount,strBankName,strBankAddress,mstrCustomerID) > 0)
                    {
                        if (mcolAddr.Count > 0)
                        {
                            blnTranactionCompleted = SaveAddr(mtransaction, strCSname);
                        }
                        else
                        {
                            blnTranactionCompleted = true;
                        }
                    }
                    else
                    {
                        blnTranactionCompleted = false;
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                    this.btnSave.IsEnabled = true;
                    if (blnTransOpened)
                    {
                        if (blnTranactionCompleted)
                        {
                            // After the commit the customer flag is set and a success message is
                            // shown; a rollback adds no message here.
                            mtransaction.Commit();
                            MyClass.sysFun.SetFlagOfCustomer(true);
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014")); //保存成功！
                        }
                        else
                        {
                            mtransaction.Rollback();
                        }
                        MyClass.MysqlClass.CloseCnn();
                        if (blnTranactionCompleted)
                        {

                            // On success the customer list is told to refresh, and add mode clears
                            // the form for the next customer while the window stays open.
                            Sale.Customer.Feedback(true);
                            if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                            {
                                ClearCtrlsAfterSave();
                            }
                            else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                            {
                                // Edit mode reloads the rows, so the saved ones get their ids and
                                // the next save updates them instead of inserting them again.
                                LoadAddr(mstrCustomerID);
                            }
                        }
                    }
                    else
                    {
                        // No transaction was opened, because a check failed or an error came
                        // before BeginTransaction, so only the connection is closed.
                        MyClass.MysqlClass.CloseCnn();
                    }
                }
            }
        

            //intOPType:1-新增，2-修改
            private bool SaveAddr(MySqlTransaction transaction,string strCustomerName)
            {
                // Writes every non-blank address row through the given transaction and returns
                // true only when all of them succeed. The first failed insert, or an update
                // returning -1, returns false at once, and Save then rolls back. An exception is
                // shown and also yields false.
                bool blnUpdated = false;
                int i;
                try
                {
                    string strCustomerID=null,strSQL;
                    if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        // In add mode the new customer's id is not known yet, so it is read back
                        // by owner, a fixed type value and the just-saved name; Save has already
                        // checked that name as unique for this owner.
                        strSQL = "select row_id from customer_supplier where owner_id= " + MyClass.gVar.gstrOwnerID + " and type=" + 1 + " and cs_name=" + MyClass.gFun.SngQuote(strCustomerName);
                        strCustomerID = MyClass.MysqlClass.GetOneFieldValue(strSQL);
                        if (strCustomerID.Length <= 0)
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30243"));  //生成客户表ID错误，请检查
                            return false;
                        }
                    }
                    else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        strCustomerID = mstrCustomerID;
                    }
                    bool blnNew;
                    for (i = 0; i < mcolAddr.Count; i++)
                    {
                        // A row counts as blank when all seven text fields are null or empty.
                        // Blank rows, such as the untouched row AddNewRow adds, are skipped and
                        // neither inserted nor updated.
                        if ((mcolAddr[i].Contact != null && mcolAddr[i].Contact.Length > 0)
                        || (mcolAddr[i].Mobile != null && mcolAddr[i].Mobile.Length > 0)
                        || (mcolAddr[i].Tel != null && mcolAddr[i].Tel.Length > 0)
                        || (mcolAddr[i].Wechat != null && mcolAddr[i].Wechat.Length > 0)
                        || (mcolAddr[i].Email != null && mcolAddr[i].Email.Length > 0)
                        || (mcolAddr[i].Address != null && mcolAddr[i].Address.Length > 0)
                        || (mcolAddr[i].Remark != null && mcolAddr[i].Remark.Length > 0)
                        )
                        {
                            MySqlCommand myCommand = new MySqlCommand();

                            // Add mode inserts every row. Edit mode inserts only rows still
                            // flagged IsNewAdded and updates the rest by AddrID.
                            if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                            {
                                blnNew = true;
                            }
                            else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                            {
                                blnNew = mcolAddr[i].IsNewAdded;
                            }
                            else
                            {
                                blnNew = false;
                            }
                            if (blnNew)
                            {
                                strSQL = "insert customer_supplier_addr(customer_supplier_id,owner_id,contact,mobile,tel,wechat,email,address,remark) value(@customer_id,@owner_id,@contact,@mobile,@tel,@wechat,@email,@address,@remark)";
                                myCommand.CommandText = strSQL;
                                myCommand.Connection = MyClass.MysqlClass.Connection;
                                myCommand.Transaction = transaction;
                                // Parameters are filled by position, so the index in each trailing
                                // comment must match the order of the Add calls.
                                myCommand.Parameters.Add("@customer_id", MySqlDbType.Int32); //0
                                myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32); //1
                                myCommand.Parameters.Add("@contact", MySqlDbType.VarChar);  //2
                                myCommand.Parameters.Add("@mobile", MySqlDbType.VarChar);  //3
                                myCommand.Parameters.Add("@tel", MySqlDbType.VarChar);  //4
                                myCommand.Parameters.Add("@wechat", MySqlDbType.VarChar);  //5
                                myCommand.Parameters.Add("@email", MySqlDbType.VarChar);  //6
                                myCommand.Parameters.Add("@address", MySqlDbType.VarChar);  //7
                                myCommand.Parameters.Add("@remark", MySqlDbType.VarChar);  //8  

                                myCommand.Parameters[0].Value = strCustomerID;
                                myCommand.Parameters[1].Value = MyClass.gVar.gstrOwnerID;
                                myCommand.Parameters[2].Value = mcolAddr[i].Contact;
                                myCommand.Parameters[3].Value = mcolAddr[i].Mobile;
                                myCommand.Parameters[4].Value = mcolAddr[i].Tel;
                                myCommand.Parameters[5].Value = mcolAddr[i].Wechat;
                                myCommand.Parameters[6].Value = mcolAddr[i].Email;
                                myCommand.Parameters[7].Value = mcolAddr[i].Address;
                                myCommand.Parameters[8].Value = mcolAddr[i].Remark;
                                // An insert must affect at least one row to count as success.
                                if (myCommand.ExecuteNonQuery() <= 0)
                                {
                                    blnUpdated = false;
                                    return false;
                                }
                            }
                            else
                            {
                                strSQL = "update customer_supplier_addr set " +
                                    " contact=@contact,mobile=@mobile,tel=@tel,wechat=@wechat,email=@email,address=@address,remark=@remark " +
                                " where address_id = @address_id";

                                myCommand.CommandText = strSQL;
                                myCommand.Connection = MyClass.MysqlClass.Connection;
                                myCommand.Transaction = transaction;
                                myCommand.Parameters.Add("@contact", MySqlDbType.VarChar);  //0
                                myCommand.Parameters.Add("@mobile", MySqlDbType.VarChar);  //1
                                myCommand.Parameters.Add("@tel", MySqlDbType.VarChar);  //2
                                myCommand.Parameters.Add("@wechat", MySqlDbType.VarChar);  //3
                                myCommand.Parameters.Add("@email", MySqlDbType.VarChar);  //4
                                myCommand.Parameters.Add("@address", MySqlDbType.VarChar);  //5
                                myCommand.Parameters.Add("@remark", MySqlDbType.VarChar);  //6                
                                myCommand.Parameters.Add("@address_id", MySqlDbType.Int32);  //7 

                                myCommand.Parameters[0].Value = mcolAddr[i].Contact;
                                myCommand.Parameters[1].Value = mcolAddr[i].Mobile;
                                myCommand.Parameters[2].Value = mcolAddr[i].Tel;
                                myCommand.Parameters[3].Value = mcolAddr[i].Wechat;
                                myCommand.Parameters[4].Value = mcolAddr[i].Email;
                                myCommand.Parameters[5].Value = mcolAddr[i].Address;
                                myCommand.Parameters[6].Value = mcolAddr[i].Remark;
                                myCommand.Parameters[7].Value = mcolAddr[i].AddrID;
                                // An update fails only on -1; a result of 0, such as when no row
                                // has that address_id, still passes.
                                if (myCommand.ExecuteNonQuery() == -1)
                                {
                                    blnUpdated = false;
                                    return false;
                                }
                            }
                        }
                    }
                    blnUpdated = true;
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
                return blnUpdated;
            }
            /// <summary>
            /// Readies the form for another new customer: the name, category, opening amount and
            /// address list are reset, the discount returns to 100.00, and one blank address row is
            /// added. The code, description and price-level selections keep their values.
            /// </summary>
            private void ClearCtrlsAfterSave()
            {
                try
                {
                    txtCustomerName.Text = "";
                    cboCategory.SelectedIndex = -1;
                    txtInitialDue.Text = "";
                    txtDiscount.Text = "100.00";
                    mcolAddr.Clear();
                    AddNewRow();
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            /// <summary>
            /// Same action as the add button: appends a blank, not-yet-stored row to the shared
            /// list.
            /// </summary>
            private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                AddNewRow();
            }

            /// <summary>
            /// A personalised level shows the fallback combo and hides the discount label and box;
            /// any other level does the reverse. With no selection nothing changes. Save reads the
            /// discount or the fallback level according to these visibilities, so they must stay in
            /// step with the selected level.
            /// </summary>
            private void SetVisiblity()
            {
                try
                {
                    if (cboPriceLevel.SelectedValue != null)
                    {
                        if (int.Parse(cboPriceLevel.SelectedValue.ToString()) == MyClass.gConst.PRICE_LEVEL_PERSONALISED)
                        {
                            cboPriceLevelForNotSet.Visibility = Visibility.Visible;
                            txtDiscountPercentage.Visibility = Visibility.Collapsed;
                            txtDiscount.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            cboPriceLevelForNotSet.Visibility = Visibility.Collapsed;
                            txtDiscountPercentage.Visibility = Visibility.Visible;
                            txtDiscount.Visibility = Visibility.Visible;
                        }
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            /// <summary>
            /// Keeps the dependent fields in step whenever the selected level changes, whether by
            /// the user or by code.
            /// </summary>
            private void cboPriceLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                SetVisiblity();
            }

            /// <summary>
            /// A true result from AllowTextBoxDecimal marks the key handled, which stops it from
            /// reaching the box; the discount allows two decimal places.
            /// </summary>
            private void txtDiscount_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, 2, false);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }

            /// <summary>
            /// Same key filter as the discount, but it uses the system's amount decimal places,
            /// matching the rounding LoadCustomerInfo applies when showing the amount.
            /// </summary>
            private void txtInitialDue_KeyDown(object sender, KeyEventArgs e)
            {
                try
                {
                    e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, MyClass.gVar.gSysParas.AmountDecimalPlaces, false);
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message);
                }
            }
        }
}
