/*
 * Dialog that adds a new expense category or renames an existing one in the expense_category
 * table. The caller must call PassParameters before showing it. That call records the mode and, in
 * edit mode, loads the current name into txtName and mstrCurName. On save the trimmed name must
 * not be empty and, checked through NameExists, must not repeat a name among the current owner's
 * categories; it is then inserted or updated. A successful write calls
 * ExpenseCategoryWindow.Feedback(true), so the list window reloads once this modal dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    public partial class ExpenseCategoryEditWindow
    {
        /// <summary>
        /// Operation mode set by PassParameters. btnSave_Click acts only when it equals
        /// gConst.OP_TYPE_ADD or gConst.OP_TYPE_EDIT.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// Row id of the category being edited. It is set only in edit mode and is the key of the
        /// UPDATE.
        /// </summary>
        private string mstrCurID;
        /// <summary>
        /// Name as loaded from the database. It stays null if no row matched, and then every save
        /// runs the duplicate check.
        /// </summary>
        private string mstrCurName;

        public ExpenseCategoryEditWindow()
        {
            try
            {
                InitializeComponent();
                MysqlClass.CloseCnn(false);
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }

        /// <summary>
        /// strCurID is read only in edit mode. The title comes from gFun.ReadTextFromLanguage with
        /// a different key per mode, and any other intOPType leaves the title unchanged.
        /// </summary>
        public void PassParameters(int intOPType, string strCurID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == gConst.OP_TYPE_ADD)
            {
                Title = gFun.ReadTextFromLanguage("30000");
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)
            {
                Title = gFun.ReadTextFromLanguage("30001");
                mstrCurID = strCurID;
                LoadDataFromdB(strCurID);
            }
        }

        /// <summary>
        /// Fills the text box and mstrCurName from the row whose category_id matches strID, using
        /// only the first row read. On error the message is shown and both keep their values. The
        /// reader is closed in finally whether the read succeeded or failed.
        /// </summary>
        private void LoadDataFromdB(string strID)
        {
            MySqlDataReader mysqlread = null;
            try
            {
                var mysqlcom = new MySqlCommand("select *  from expense_category " + " where category_id=@category_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                mysqlcom.Parameters.AddWithValue("@category_id", strID);
                mysqlread = mysqlcom.ExecuteReader();
                if (mysqlread.Read())
                {
                    this.txtName.Text = mysqlread["category_name"].ToString();

                    mstrCurName = mysqlread["category_name"].ToString();
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
            finally
            {
                if (mysqlread != null)
                {
                    if (mysqlread.IsClosed == false)
                    {
                        mysqlread.Close();
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true when the current owner (gVar.gstrOwnerID) already has a category with this
        /// name. ExecuteScalar yields null when the query returns no row.
        /// </summary>
        private static bool NameExists(string strName)
        {
            using (var cmd = new MySqlCommand("select 1 from expense_category where owner_id=@owner_id and category_name=@category_name limit 1", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD })
            {
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@category_name", strName);
                return cmd.ExecuteScalar() != null;
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn(false);
                string strName = null;

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // Because the text is trimmed, a name of only spaces counts as empty and is
                    // rejected below.
                    strName = this.txtName.Text.Trim();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }
                    if (NameExists(strName) == true)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                        return;
                    }

                    string strInsert = "insert into expense_category(owner_id,category_name) values(@owner_id,@category_name)";

                    int intInserted;
                    using (var cmdInsert = new MySqlCommand(strInsert, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD })
                    {
                        cmdInsert.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmdInsert.Parameters.AddWithValue("@category_name", strName);
                        intInserted = cmdInsert.ExecuteNonQuery();
                    }

                    // After a successful insert the box is cleared and the dialog stays open, so
                    // several categories can be added in one session.
                    if (intInserted > 0)
                    {
                        ExpenseCategoryWindow.Feedback(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        this.txtName.Text = "";
                    }
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    strName = this.txtName.Text.Trim();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }
                    // The duplicate check is skipped when the name is unchanged; otherwise a
                    // category would find itself and be refused. Example: loaded "Fuel" and typed
                    // " Fuel " trims to "Fuel", which is equal, so the update runs directly.
                    // "fuel" differs under this case-sensitive comparison and goes through
                    // NameExists.
                    if (strName.Equals(mstrCurName) == false)
                    {
                        if (NameExists(strName) == true)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                            return;
                        }
                    }

                    string strUpdate = "update expense_category set category_name=@category_name"
                        + " where category_id=@category_id";

                    int intUpdated;
                    using (var cmdUpdate = new MySqlCommand(strUpdate, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD })
                    {
                        cmdUpdate.Parameters.AddWithValue("@category_name", strName);
                        cmdUpdate.Parameters.AddWithValue("@category_id", mstrCurID);
                        intUpdated = cmdUpdate.ExecuteNonQuery();
                    }

                    // Feedback(true) sets the static flag that ExpenseCategoryWindow checks after
                    // ShowDialog returns. The dialog stays open.
                    if (intUpdated > 0)
                    {
                        ExpenseCategoryWindow.Feedback(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                }
            }
            catch (Exception s)
            {
                MessageBox.Show(s.Message);
            }
        }
    }
}
