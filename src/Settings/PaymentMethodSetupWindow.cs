/*
 * A dialog that adds a settlement account name or renames an existing one. The caller calls
 * PassParameters with the operation type, plus the account ID when editing, before showing it;
 * that call sets the title and, when editing, loads the current name. Save rejects blank names and
 * names already used by another account of the same owner, writes the row, and calls
 * SetFlagOfPaymentMode(true) after a successful write.
 */
namespace seltalor.Settings
{
    using System;
    
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class PaymentMethodSetupWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters sets it; Save acts only on the add or edit values.
        /// </summary>
        private int mintOPType = -1;

        private string mstrID;
        /// <summary>
        /// The name as loaded, compared in Save so that keeping the same name skips the duplicate
        /// check, which would otherwise find this account itself.
        /// </summary>
        private string mstrName;
        public PaymentMethodSetupWindow()
        {
            try
            {
                this.InitializeComponent();
                MyClass.MysqlClass.CloseCnn(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void PassParameters(int intOPType,string strID=null)
        {
            mintOPType = intOPType;
            if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
            {
                this.Title =MyClass.gFun.ReadTextFromLanguage( "30331");
            }
            else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
            {
                this.Title = MyClass.gFun.ReadTextFromLanguage("30332"); 

                mstrID = strID;
                string strSQL = "select account_name from settlement_account where account_id=" + strID;
                // Stored both for the text box and for comparison when saving.
                mstrName = MyClass.MysqlClass.GetOneFieldValue(strSQL, false);
                txtName.Text = mstrName;
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimmed, so a name of only spaces counts as blank.
                string strName = txtName.Text.Trim();
                if (strName.Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30334"));                  
                    return;
                }
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {

                    // Duplicates are checked only among accounts of the current owner.
                    if (MyClass.MysqlClass.ExistedData("select * from settlement_account where owner_id=" + MyClass.gVar.gstrOwnerID + " and account_name=" + MyClass.gFun.SngQuote(strName), false))
                    {
       
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30335")); ;
                        return;
                    }

                    // A positive affected-row count means the insert succeeded; the box is cleared
                    // so another name can be added without closing the dialog.
                    if (MyClass.MysqlClass.ExecuteSQL("insert into settlement_account(owner_id,account_name) values(" + MyClass.gVar.gstrOwnerID + "," + MyClass.gFun.SngQuote(strName) + ")", null, false) > 0)
                    {
                        MyClass.sysFun.SetFlagOfPaymentMode(true);

                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }

                }
                else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {                  

                    // Equals is an exact, case-sensitive comparison, so any change in spelling or
                    // case runs the duplicate check.
                    if (!strName.Equals(mstrName))
                    {
                        if (MyClass.MysqlClass.ExistedData("select * from settlement_account where owner_id=" + MyClass.gVar.gstrOwnerID + " and account_name=" + MyClass.gFun.SngQuote(strName), false))
                        {

                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30335"));
                            return;
                        }
                    }
                    

                    // The dialog stays open after a successful rename.
                    if (MyClass.MysqlClass.ExecuteSQL("update settlement_account set account_name=" + MyClass.gFun.SngQuote(strName) + " where account_id=" + mstrID , null, false) > 0)
                    {
                        MyClass.sysFun.SetFlagOfPaymentMode(true);
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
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
