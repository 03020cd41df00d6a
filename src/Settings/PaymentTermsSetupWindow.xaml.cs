/*
 * A modal add or edit dialog for one payment-term name, stored in the note column of
 * payment_terms. ReceiveData must be called before the dialog is shown: it sets the mode and the
 * title, and in edit mode it keeps the row id and loads the current name. Save trims the name and
 * rejects blanks and names already used by this owner. It then runs a parameterised insert or
 * update built by CreateNameCommand and, on success, raises the payment-terms refresh flag through
 * sysFun. The dialog stays open after saving; in add mode the box is cleared for the next entry.
 */
using System;
using System.Linq;
using System.Windows;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// PaymentTermsSetupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class PaymentTermsSetupWindow : Window
    {
        /// <summary>
        /// Set by ReceiveData and -1 until then.
        /// </summary>
        private int mintOPType=-1;//操作類型 1:新增 2:編輯
        private string mstrID;
        /// <summary>
        /// The name as loaded for editing; when the name is left unchanged, the duplicate check is
        /// skipped.
        /// </summary>
        private string mstrName;
        
        public PaymentTermsSetupWindow()
        {
            try{
                InitializeComponent();

                MysqlClass.CloseCnn(false);
            }catch (Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        public void ReceiveData(int intOPType,string strID=null){
            try{
                mintOPType = intOPType;

                if(mintOPType==gConst.OP_TYPE_ADD){
                    this.Title = gFun.ReadTextFromLanguage("11282");
                }else if(mintOPType==gConst.OP_TYPE_EDIT){
                    this.Title = gFun.ReadTextFromLanguage("11284");
                    mstrID = strID;
                    string strSQL = "select note from payment_terms where owner_id=" + gVar.gstrOwnerID + " and row_id=" + strID;
                    mstrName=MysqlClass.GetOneFieldValue(strSQL);
                    txtName.Text = mstrName;
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }
        

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter raises the Save button's Click event, so it runs the same handler as a mouse
            // click.
            if(e.Key==System.Windows.Input.Key.Return){
                btnSave.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent
                    ));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try{
                MysqlClass.CloseCnn(false);

                string strSQL;
                string strName = txtName.Text.Trim();

                // Trimming happens first, so input made only of spaces counts as empty.
                if(strName.Length<=0){
                    MessageBox.Show(gFun.ReadTextFromLanguage("11285"));
                    return;
                }

                if(mintOPType==gConst.OP_TYPE_ADD){
                    strSQL = "select row_id from payment_terms where owner_id=@owner_id and note=@name";
                    if(NameExists(strSQL,strName)==true){
                        MessageBox.Show(gFun.ReadTextFromLanguage("11286"));
                        return;
                    }
                    strSQL="insert into payment_terms(owner_id,note) values(@owner_id,@name)";
                }else{
                    // An exact, case-sensitive .NET comparison. Saving the same text skips the
                    // lookup; any other text is checked against the owner's existing notes.
                    if(strName.Equals(mstrName)==false){
                        strSQL="select row_id from payment_terms where owner_id=@owner_id and note=@name";
                        if(NameExists(strSQL,strName)==true){
                            MessageBox.Show(gFun.ReadTextFromLanguage("11286"));
                            return;
                        }

                    }
                    strSQL = "update payment_terms set note=@name"
                        + " where row_id=@id and owner_id=@owner_id";
                }

                // ExecuteNonQuery returns the number of affected rows, so ">= 0" holds for any
                // statement that did not throw, including an update that matched no row.
                if(ExecuteWithName(strSQL,strName)>=0){
                    if(mintOPType==gConst.OP_TYPE_ADD){
                        txtName.Text = "";
                    }

                    sysFun.SetRefreshFlagPaymentTerms(true);

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
            }
        }

        private MySql.Data.MySqlClient.MySqlCommand CreateNameCommand(string strSQL,string strName){
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            cmd.Parameters.AddWithValue("@name", strName);
            if(mstrID!=null){
                cmd.Parameters.AddWithValue("@id", mstrID);
            }
            return cmd;
        }

        /// <summary>
        /// Fills a table only to count rows; any match means the name is already taken for this
        /// owner. The adapter opens and closes a closed connection by itself.
        /// </summary>
        private bool NameExists(string strSQL,string strName){
            using(MySql.Data.MySqlClient.MySqlCommand cmd = CreateNameCommand(strSQL,strName))
            using(MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd)){
                System.Data.DataTable dt = new System.Data.DataTable();
                ad.Fill(dt);
                return dt.Rows.Count>0;
            }
        }

        private int ExecuteWithName(string strSQL,string strName){
            using(MySql.Data.MySqlClient.MySqlCommand cmd = CreateNameCommand(strSQL,strName)){
                // Opens the shared connection only if it was closed, and closes it again only in
                // that case. A connection the caller left open stays open, and the finally block
                // still runs when the statement throws.
                bool blnOpened = cmd.Connection.State != System.Data.ConnectionState.Open;
                if(blnOpened){
                    cmd.Connection.Open();
                }
                try{
                    return cmd.ExecuteNonQuery();
                }finally{
                    if(blnOpened){
                        cmd.Connection.Close();
                    }
                }
            }
        }

    }
}
