/*
 * Adds or renames a delivery method, a note text kept in delivery_way for the current owner. The
 * caller sets the mode through PassParameters, and edit mode loads the current name.
 * btnSave_Click, also fired by Enter in the name box, rejects an empty or duplicate name, then
 * inserts or updates. It then sets the delivery-methods flag through sysFun.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    public partial class DeliveryMethodsSetupWindow : Window
    {
        private int mintOPType = -1;
        private string mstrID = null;
        /// <summary>
        /// Name as loaded in edit mode, kept so Save can tell whether the user changed it.
        /// </summary>
        private string mstrName = null;
        public DeliveryMethodsSetupWindow()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Must be called before saving: Save does nothing for any mode other than add or edit, and
        /// the default -1 is neither.
        /// </summary>
        public void PassParameters(int intOPType, string strID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == gConst.OP_TYPE_ADD)
            {
                this.Title = gFun.ReadTextFromLanguage("11607");// "New";
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)
            {
                this.Title = gFun.ReadTextFromLanguage("11608");// "Modify ";
                mstrID = strID;
                string strSQL = "select note from delivery_way where row_id=" + gFun.SngQuote(strID) + " and owner_id=" + gVar.gstrOwnerID;
                mstrName = MysqlClass.GetOneFieldValue(strSQL);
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
                // Raising the Click event runs btnSave_Click just as a mouse click would.
                this.btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strDM = txtName.Text.Trim();
                if (strDM.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11609"));
                    return;
                }

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    if (MysqlClass.ExistedData("select * from delivery_way where owner_id=" + gVar.gstrOwnerID + " and note=" + gFun.SngQuote(strDM)))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11610"));
                        return;
                    }

                    // Here success needs at least one affected row; a result of 0 shows no message
                    // and keeps the typed text.
                    if (MysqlClass.ExecuteSQL("insert into delivery_way(owner_id,note) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote(strDM) + ")") > 0)
                    {
                        sysFun.SetFlagOfDeliveryMethods(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    // Equals is case-sensitive: keeping "Courier" skips the check, which would
                    // otherwise find this same row and refuse the save, while changing it to
                    // "courier" runs the check.
                    if (!strDM.Equals(mstrName))
                    {
                        if (MysqlClass.ExistedData("select * from delivery_way where owner_id=" + gVar.gstrOwnerID + " and note=" + gFun.SngQuote(strDM)))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11610"));
                            return;
                        }
                    }
                    if (MysqlClass.ExecuteSQL("update delivery_way set note=" + gFun.SngQuote(strDM) + " where row_id=" + gFun.SngQuote(mstrID) + " and owner_id=" + gVar.gstrOwnerID) > 0)
                    {
                        sysFun.SetFlagOfDeliveryMethods(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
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
