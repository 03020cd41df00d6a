/*
 * Lets the user add or rename one goods category. The opener calls PassParameters to choose the
 * operation and target, which sets the title and, for a rename, fills in the current name.
 * btnSave_Click then runs a single parameterized insert or update on the shared MySQL connection.
 * Pressing Enter in the name box triggers the same save.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Adds a goods category under a parent (op 1) or renames one (op 2) in goods_category.
    /// After a change it sets gVar.NeedRefreshCategory_Goods, which the opener reads.
    /// </summary>
    public partial class CategoryEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters runs. With any value other than add or edit, saving writes
        /// nothing.
        /// </summary>
        private int mintOPType = -1;
        private string mstrParentID;
        /// <summary>
        /// Kept as text and parsed only when a new category is saved.
        /// </summary>
        private string mstrParentLevelID;
        private string mstrCurID;

        public CategoryEditWindow()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// intOPType 1 add under strParentID (shown by strParentName), 2 rename strID. The new
        /// category's level is the parent's level plus one.
        /// </summary>
        public void PassParameters(int intOPType, string strParentID, string strParentName, string strParentLevelID, string strID, string strName)
        {
            mintOPType = intOPType;
            mstrParentID = strParentID;
            mstrParentLevelID = strParentLevelID;
            mstrCurID = strID;

            if (mintOPType == gConst.OP_TYPE_ADD)
            {
                // The parent name is added to the title only when one is given.
                this.Title = gFun.ReadTextFromLanguage("30002") + (strParentName == null ? "" : " - " + strParentName);
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)
            {
                this.Title = gFun.ReadTextFromLanguage("30003");
                txtName.Text = strName;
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
                // Raising the Click event sends Enter through the same checks and save as the
                // button.
                this.btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strName = txtName.Text.Trim();
                // The name is trimmed first, so a name of only spaces is rejected.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                    return;
                }

                MysqlClass.CloseCnn();

                MySqlCommand comm;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    comm = new MySqlCommand("insert into goods_category(owner_id,category_name,level,parent_category_id) values(@owner_id,@category_name,@level,@parent_category_id)", MysqlClass.Connection);
                    comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    comm.Parameters.AddWithValue("@category_name", strName);
                    // The level is one more than the parent's, so a parent at level 2 gives 3. A
                    // missing or non-numeric parent level makes int.Parse throw, and the catch
                    // shows it as a message.
                    comm.Parameters.AddWithValue("@level", int.Parse(mstrParentLevelID) + 1);
                    comm.Parameters.AddWithValue("@parent_category_id", mstrParentID);
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    comm = new MySqlCommand("update goods_category set category_name=@category_name where category_id=@category_id", MysqlClass.Connection);
                    comm.Parameters.AddWithValue("@category_name", strName);
                    comm.Parameters.AddWithValue("@category_id", mstrCurID);
                }
                else
                {
                    return;
                }

                comm.CommandTimeout = gConst.TIMEOUT_CMD;
                // The window closes only when a row was affected. If none was, it stays open with
                // no message and the refresh flag is not set.
                if (comm.ExecuteNonQuery() > 0)
                {
                    gVar.NeedRefreshCategory_Goods = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, failure and the early returns alike.
                MysqlClass.CloseCnn();
            }
        }
    }
}
