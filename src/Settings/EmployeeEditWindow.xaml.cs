/*
 * Adds or edits one employee row for the current owner in MySQL through a WPF dialog. The
 * constructor fills the department combo, and the caller must then call ReceiveData with the add
 * or edit operation type: add pre-fills a new code and role defaults, while edit stores the row id
 * and loads the row through LoadData. Saving checks the code (non-empty, and unique among the
 * owner's employees regardless of case, ignoring the edited row) and the full name. It then
 * resolves the department, creating a dept row through GetDeptID when the typed name matches none.
 * Finally it inserts or updates and calls Employee.Feedback so the list can refresh. The password
 * reset button updates the user row keyed by the same stored row id.
 */
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace seltalor.Settings
{
    /// <summary>
    /// EmployeeEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EmployeeEditWindow : Window
    {
        /// <summary>
        /// Row id of the employee being edited, set only by the edit branch of ReceiveData; the
        /// save update and the password reset both key on it, and it stays null in add mode.
        /// </summary>
        private string mstrID;
        /// <summary>
        /// Stays -1 until ReceiveData runs; if it matches neither operation constant, save still
        /// validates but neither the insert nor the update branch executes.
        /// </summary>
        private int mintOPType = -1; //opType:1.新增 2.編輯
        public EmployeeEditWindow()
        {
            try
            {
                InitializeComponent();

                MyClass.MysqlClass.CloseCnn();

                // Only the current owner's departments are listed, sorted by name; LoadData later
                // sets the selection by dept_id string and save reads SelectedValue back as the
                // department id.
                string strSql = "select dept_id,dept_name from dept where owner_id=" + MyClass.gVar.gstrOwnerID + " order by dept_name";
                MyClass.sysFun.cboLoadFromDB(cboDept, strSql);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Must be called after construction to choose the mode; strID is used only for
        /// OP_TYPE_EDIT, so add callers may omit it.
        /// </summary>
        public void ReceiveData(int intOPType, string strID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == MyClass.gConst.OP_TYPE_ADD) //新增
            {
                // A new record starts with a generated code and all four role flags checked, so an
                // untouched form saves the employee with every role set to "1".
                this.txtCode.Text = MyClass.sysFun.GetNewEmployeeCode();
                chkIsSalesperson.IsChecked = true;
                chkIsBuyer.IsChecked = true;
                chkIsPayer.IsChecked = true;
                chkIsPayee.IsChecked = true;
                this.Title = MyClass.gFun.ReadTextFromLanguage("10724");
                // The on-job/resigned panel is hidden when adding because the insert statement
                // does not write on_job; only the update sets it.
                spStatus.Visibility = Visibility.Collapsed;
            }
            else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT) //編輯
            {
                this.Title = MyClass.gFun.ReadTextFromLanguage("10725"); ;
                spStatus.Visibility = Visibility.Visible;
                // Stored before LoadData so the later update and password reset target the same
                // row that was displayed.
                mstrID = strID;
              
                LoadData(strID);
            }
        }
        /// <summary>
        /// Reads the single employee row matching both the current owner and strID; if no row
        /// matches, the controls keep their current values and no message is shown.
        /// </summary>
        private void LoadData(string strID)
        {
            MySqlDataReader oRead = null;
            try
            {
                string strSql = "select * from employee where  owner_id=@owner_id and row_id=@row_id";

                MySqlCommand mSQLCmd = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                mSQLCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                mSQLCmd.Parameters.AddWithValue("@row_id", strID);
                oRead = mSQLCmd.ExecuteReader();

                if(oRead.Read())
                {
                    this.txtCode.Text = oRead["code"].ToString();
                    this.txtFullname.Text = oRead["fullname"].ToString();
                    this.txtMobile.Text = oRead["mobile"].ToString();
                    this.txtEmail.Text = oRead["email"].ToString();
                    this.txtRemark.Text = oRead["remark"].ToString();
                    // The selection applies only if an item with this value is loaded in cboDept;
                    // otherwise SelectedValue stays null and save falls back to the combo's typed
                    // text.
                    this.cboDept.SelectedValue = oRead["dept_id"].ToString();
                    // The column is parsed through its string form, so a NULL value gives "" and
                    // int.Parse throws; the catch shows the message, and the controls after this
                    // point keep their previous state.
                    if (int.Parse(oRead["on_job"].ToString()) == 1)
                    {
                        this.rdoOnJob.IsChecked = true;
                    }
                    else
                    {
                        this.rdoResign.IsChecked = true;
                    }

                    // Each role column maps 1 to checked and any other integer to unchecked; the
                    // same pattern repeats for buyer, payer and payee.
                    if (int.Parse(oRead["is_salesperson"].ToString()) == 1)
                    {
                        this.chkIsSalesperson.IsChecked = true;
                    }
                    else
                    {
                        this.chkIsSalesperson.IsChecked = false;
                    }

                    if (int.Parse(oRead["is_buyer"].ToString()) == 1)
                    {
                        this.chkIsBuyer.IsChecked = true;
                    }
                    else
                    {
                        this.chkIsBuyer.IsChecked = false;
                    }

                    if (int.Parse(oRead["is_payer"].ToString()) == 1)
                    {
                        this.chkIsPayer.IsChecked = true;
                    }
                    else
                    {
                        this.chkIsPayer.IsChecked = false;
                    }

                    if (int.Parse(oRead["is_payee"].ToString()) == 1)
                    {
                        this.chkIsPayee.IsChecked = true;
                    }
                    else
                    {
                        this.chkIsPayee.IsChecked = false;
                    }
                }
                
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // Runs whether Read succeeded, found nothing or threw, so the reader is closed
                // before the shared connection is used by the next command.
                if(oRead!=null)
                {
                    if(!oRead.IsClosed)
                    {
                        oRead.Close();
                    }
                    oRead = null;
                }
            }
           
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Resets only the text boxes; the department selection, role check boxes and status keep
        /// their values, so the next new entry inherits them.
        /// </summary>
        private void ClearCtrls()
        {
            txtCode.Text = "";
            txtFullname.Text = "";
            txtMobile.Text = "";
            txtEmail.Text = "";
            txtRemark.Text = "";
        }

        /// <summary>
        /// Returns a department id for a typed name: the existing id when the owner already has a
        /// department with exactly that name, otherwise the id obtained after inserting one. An
        /// empty name returns "-1" without touching the database.
        /// </summary>
        private string GetDeptID(string strDeptName)
        {//取部門id，讓值傳給后臺
            string strID = "-1";
            try
            {
                if(strDeptName.Length<=0)
                {
                    return strID;
                }

                MySqlCommand mSQLCmd = new MySqlCommand("select dept_id from dept where dept_name=@dept_name and owner_id=@owner_id", MyClass.MysqlClass.Connection);
                mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                mSQLCmd.Parameters.AddWithValue("@dept_name", strDeptName);
                mSQLCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                object oDeptID = mSQLCmd.ExecuteScalar();
                // ExecuteScalar gives null when no row matched and DBNull when dept_id is NULL;
                // both become null here so the insert branch below runs.
                strID = (oDeptID == null || oDeptID == DBNull.Value) ? null : oDeptID.ToString(); //表示存在 ,則直接返回

                if (strID==null || strID.Length<=0) //不存在，則自動新增
                {
                    mSQLCmd = new MySqlCommand("insert into dept(owner_id,dept_name) values(@owner_id,@dept_name)", MyClass.MysqlClass.Connection);
                    mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                    mSQLCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                    mSQLCmd.Parameters.AddWithValue("@dept_name", strDeptName);
                    // After a successful insert, the highest dept_id for the owner is taken as the
                    // new department's id. If the insert affects no rows, strID stays null and
                    // null is returned.
                    if (mSQLCmd.ExecuteNonQuery() > 0  )
                    {
                        //取生成的自動ID
                        strID = MyClass.MysqlClass.GetOneFieldValue("SELECT max(dept_id) as maxid from dept  where owner_id=" + MyClass.gVar.gstrOwnerID);
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // If an exception was caught, the value held at that moment is returned: "-1" if the
            // lookup never ran, or null if it ran and found nothing.
            return strID;
        }

        /// <summary>
        /// Validation runs in this order, and each failure shows a message and stops: empty code,
        /// duplicate code, then empty full name. After that the department is resolved and the
        /// insert or update runs according to mintOPType.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strSql;
            string strCode;
            string strFullname;
            string strDeptID = "-1";
            string strMobile;
            string strEmail;
            string strRemark;
            string strIsSalesPerson;
            string strIsBuyer;
            string strIsPayer;
            string strIsPayee;
            string strIsOnJob = "1";
            string strInputDeptName = null;

            try
            {
                //Code
                strCode = txtCode.Text.Trim();
                if (strCode.Length<=0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10726"));
                    return;
                }

                //存在否
                if(chkIsSalesperson.IsChecked == true )
                {
                    // IsChecked is nullable, so only true gives "1"; unchecked and indeterminate
                    // (null) both give "0". The same rule applies to the three flags below.
                    strIsSalesPerson = "1";
                }
                else
                {
                    strIsSalesPerson = "0";
                }
                if (chkIsBuyer.IsChecked == true)
                {
                    strIsBuyer = "1";
                }
                else
                {
                    strIsBuyer = "0";
                }
                if (chkIsPayer.IsChecked == true)
                {
                    strIsPayer = "1";
                }
                else
                {
                    strIsPayer = "0";
                }
                if (chkIsPayee.IsChecked == true)
                {
                    strIsPayee = "1";
                }
                else
                {
                    strIsPayee = "0";
                }
               
                MyClass.MysqlClass.CloseCnn();
                // Both sides are lowercased, so "E001" and "e001" count as the same code; in edit
                // mode the row being edited is excluded so keeping its own code is allowed.
                strSql = "select code from employee where owner_id=@owner_id and lower(code)=@code";
                if (this.mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {
                    strSql = strSql + " and row_id!=@row_id";
                }
                MySqlCommand mSQLCmd = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                mSQLCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                mSQLCmd.Parameters.AddWithValue("@code", strCode.ToLower());
                if (this.mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {
                    mSQLCmd.Parameters.AddWithValue("@row_id", this.mstrID);
                }
                // Any matching row returns its code, which is non-null, and the save stops; null
                // means no other employee of this owner uses the code.
                if (mSQLCmd.ExecuteScalar() != null)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10727"));
                    return;
                }

                //Fullname
                strFullname = txtFullname.Text.Trim();
                if (strFullname.Length<=0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30275"));
                    return;
                }


                // A non-null SelectedValue means a listed department was picked; null means the
                // user typed free text or chose nothing.
                if (cboDept.SelectedValue!=null)
                {
                    strDeptID = cboDept.SelectedValue.ToString();
                }
                else
                {//可能是人工輸入的值
                    strInputDeptName = cboDept.Text.Trim();
                    if (strInputDeptName.Length>0)
                    {
                        // When the typed name is new, GetDeptID inserts a dept row here, before
                        // the employee statement runs.
                        strDeptID = GetDeptID(strInputDeptName);
                    }
                    else
                    {
                        // "-1" is written to dept_id when no department is given.
                        strDeptID = "-1";
                    }
                    
                }

                //mobile
                strMobile = txtMobile.Text.Trim();

                //email
                strEmail = txtEmail.Text.Trim();

                //remark
                strRemark = txtRemark.Text.Trim();

                
                // The insert writes eleven columns; on_job is not among them.
                if (this.mintOPType == MyClass.gConst.OP_TYPE_ADD) //新增時
                {
                    //插入記錄
                    strSql = "insert into employee(owner_id,code,fullname,dept_id,mobile,email,remark,is_salesperson,is_buyer,is_payer,is_payee) values(@owner_id";//1.owner_id
                    strSql = strSql + ",@code"; //2.Code
                    strSql = strSql + ",@fullname";//3.Fullname
                    strSql = strSql + ",@dept_id";//4.部門
                    strSql = strSql + ",@mobile";//5.Mobile
                    strSql = strSql + ",@email";//6.Email
                    strSql = strSql + ",@remark";//7.Remark
                    strSql = strSql + ",@is_salesperson";//8.is_salesperson
                    strSql = strSql + ",@is_buyer";//9.is_buyer
                    strSql = strSql + ",@is_payer";//10.is_payer
                    strSql = strSql + ",@is_payee";//11.is_payee
                    strSql = strSql + ")";

                    mSQLCmd = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                    mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                    mSQLCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                    mSQLCmd.Parameters.AddWithValue("@code", strCode);
                    mSQLCmd.Parameters.AddWithValue("@fullname", strFullname);
                    mSQLCmd.Parameters.AddWithValue("@dept_id", strDeptID);
                    mSQLCmd.Parameters.AddWithValue("@mobile", strMobile);
                    mSQLCmd.Parameters.AddWithValue("@email", strEmail);
                    mSQLCmd.Parameters.AddWithValue("@remark", strRemark);
                    mSQLCmd.Parameters.AddWithValue("@is_salesperson", strIsSalesPerson);
                    mSQLCmd.Parameters.AddWithValue("@is_buyer", strIsBuyer);
                    mSQLCmd.Parameters.AddWithValue("@is_payer", strIsPayer);
                    mSQLCmd.Parameters.AddWithValue("@is_payee", strIsPayee);

                    // On success the form stays open for another entry: the text boxes are
                    // cleared, a fresh code is generated and Feedback notifies the employee list.
                    if (mSQLCmd.ExecuteNonQuery() > 0)
                    {//新增否
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));

                        //清空
                        ClearCtrls();
                        //重設新的代碼
                        this.txtCode.Text = MyClass.sysFun.GetNewEmployeeCode();

                        //回復用戶列表
                        Settings.Employee.Feedback(true);
                    }
                    
                }
                else if (this.mintOPType == MyClass.gConst.OP_TYPE_EDIT) //編輯
                {
                    // on_job is taken from the radio buttons only when editing; rdoResign checked
                    // or neither checked both give "0".
                    if (rdoOnJob.IsChecked == true)
                    {
                        strIsOnJob = "1";
                    }
                    else
                    {
                        strIsOnJob = "0";
                    }
                   
                    // Filtering by owner_id as well as row_id limits the update to the current
                    // owner's employee with the stored id.
                    strSql = "update employee set code=@code, fullname=@fullname, dept_id=@dept_id, mobile=@mobile, email=@email, remark=@remark, is_salesperson=@is_salesperson, is_buyer=@is_buyer, is_payer=@is_payer, is_payee=@is_payee, on_job=@on_job where owner_id=@owner_id and row_id =@row_id";

                    mSQLCmd = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                    mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                    mSQLCmd.Parameters.AddWithValue("@code", strCode);
                    mSQLCmd.Parameters.AddWithValue("@fullname", strFullname);
                    mSQLCmd.Parameters.AddWithValue("@dept_id", strDeptID);
                    mSQLCmd.Parameters.AddWithValue("@mobile", strMobile);
                    mSQLCmd.Parameters.AddWithValue("@email", strEmail);
                    mSQLCmd.Parameters.AddWithValue("@remark", strRemark);
                    mSQLCmd.Parameters.AddWithValue("@is_salesperson", strIsSalesPerson);
                    mSQLCmd.Parameters.AddWithValue("@is_buyer", strIsBuyer);
                    mSQLCmd.Parameters.AddWithValue("@is_payer", strIsPayer);
                    mSQLCmd.Parameters.AddWithValue("@is_payee", strIsPayee);
                    mSQLCmd.Parameters.AddWithValue("@on_job", strIsOnJob);
                    mSQLCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                    mSQLCmd.Parameters.AddWithValue("@row_id", this.mstrID);

                    // When the update affects no rows, no confirmation appears and Feedback is not
                    // called.
                    if (mSQLCmd.ExecuteNonQuery() > 0)
                    {//修改否
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));

                        //回復用戶列表
                        Settings.Employee.Feedback(true);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

       
        /// <summary>
        /// After a Yes answer, sets psw to INIT_PSW on the user row whose user_id equals the stored
        /// employee row id, then shows the message with "?" replaced by that value.
        /// </summary>
        private void btnResetPSW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30278"), MyClass.gFun.ReadTextFromLanguage("30279"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    MySqlCommand mSQLCmd = new MySqlCommand("update user set psw=@psw where user_id=@user_id", MyClass.MysqlClass.Connection);
                    mSQLCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                    mSQLCmd.Parameters.AddWithValue("@psw", MyClass.gConst.INIT_PSW);
                    mSQLCmd.Parameters.AddWithValue("@user_id", mstrID);
                    // The ">= 0" test is true whenever the command completes, so the confirmation
                    // appears even when no user row matched, including in add mode where mstrID is
                    // null.
                    if (mSQLCmd.ExecuteNonQuery() >= 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30280").Replace("?", MyClass.gConst.INIT_PSW)); //密碼已設為 ?
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
