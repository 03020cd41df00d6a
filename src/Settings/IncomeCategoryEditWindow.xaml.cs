/*
 * Dialog that adds an income category for the current owner or renames one. The caller constructs
 * it, calls PassParameters with the add or edit operation type, and then shows it. PassParameters
 * sets the title and, in edit mode, loads the current name. Saving trims the name and rejects it
 * if it is empty or already exists for this owner. It then inserts or updates the row and calls
 * IncomeCategoryWindow.Feedback(true), so the list reloads once the dialog closes.
 */
using seltalor.MyClass;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// IncomeCategoryEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class IncomeCategoryEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters runs. With -1, neither save branch matches, so Save does
        /// nothing.
        /// </summary>
        private int mintOPType = -1;
        private string mstrCurID;
        /// <summary>
        /// The name as loaded from the database, used to skip the duplicate check when an edit
        /// leaves the name unchanged. It stays null if no row was found.
        /// </summary>
        private string mstrCurName;

        public IncomeCategoryEditWindow()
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

        public void PassParameters(int intOPType, string strCurID = null)
        {
            mintOPType = intOPType;

            if (mintOPType == gConst.OP_TYPE_ADD)
            {
                this.Title = gFun.ReadTextFromLanguage("30002");
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)
            {
                this.Title = gFun.ReadTextFromLanguage("30003");
                mstrCurID = strCurID;

                // The id is stored before the load, so the later update targets this category.
                LoadDataFromdB(strCurID);
            }
        }

        private void LoadDataFromdB(string strID)
        {
            MySql.Data.MySqlClient.MySqlDataReader rd = null;
            try
            {
                string strSQL = "select * from income_category where category_id=@category_id";

                MySql.Data.MySqlClient.MySqlCommand comm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                comm.CommandTimeout = gConst.TIMEOUT_CMD;
                comm.Parameters.AddWithValue("@category_id", strID);
                rd = comm.ExecuteReader();

                // Only the first row is read. If no row matches, the text box keeps its content
                // and mstrCurName stays null.
                if (rd.Read())
                {
                    txtName.Text = rd["category_name"].ToString();
                    mstrCurName = rd["category_name"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // An open reader keeps its connection busy, so the reader is closed here even when
                // the read throws.
                if (rd != null && !rd.IsClosed)
                {
                    rd.Close();
                }
            }
        }

        private bool CategoryNameExists(string strName)
        {
            // Matches the exact name within this owner, and any row found counts as a duplicate.
            // The using block disposes the reader before the insert or update runs on the same
            // connection.
            string strSQL = "select * from income_category where owner_id=@owner_id and category_name=@category_name";
            MySql.Data.MySqlClient.MySqlCommand comm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
            comm.CommandTimeout = gConst.TIMEOUT_CMD;
            comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            comm.Parameters.AddWithValue("@category_name", strName);
            using (MySql.Data.MySqlClient.MySqlDataReader rd = comm.ExecuteReader())
            {
                return rd.HasRows;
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
                // Pressing Enter in the name box runs the same save path as clicking Save.
                this.btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strSQL = null;

                MysqlClass.CloseCnn();

                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    string strName = txtName.Text.Trim();
                    // A name of only spaces trims to length 0 and is rejected like an empty one.
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    if (CategoryNameExists(strName))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                        return;
                    }

                    strSQL = "insert into income_category(owner_id,category_name) values(@owner_id,@category_name)";
                    MySql.Data.MySqlClient.MySqlCommand comm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                    comm.CommandTimeout = gConst.TIMEOUT_CMD;
                    comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    comm.Parameters.AddWithValue("@category_name", strName);
                    if (comm.ExecuteNonQuery() > 0)
                    {
                        // Runs only when the insert affected a row. The box is then cleared and
                        // the window stays open for another entry.
                        IncomeCategoryWindow.Feedback(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        txtName.Text = "";
                    }
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    string strName = txtName.Text.Trim();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    // Example: a category loaded as Rent and saved as Rent skips the check, since
                    // its own row would match. Renamed to Sales while this owner already has a
                    // Sales, the save stops. When mstrCurName is null, the check always runs.
                    if (!strName.Equals(mstrCurName))
                    {
                        if (CategoryNameExists(strName))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                            return;
                        }
                    }

                    // The update is keyed by category_id alone, using the id stored by
                    // PassParameters. The window stays open afterwards.
                    strSQL = "update income_category set "
                           + " category_name=@category_name"
                           + " where category_id=@category_id";
                    MySql.Data.MySqlClient.MySqlCommand comm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, MysqlClass.Connection);
                    comm.CommandTimeout = gConst.TIMEOUT_CMD;
                    comm.Parameters.AddWithValue("@category_name", strName);
                    comm.Parameters.AddWithValue("@category_id", mstrCurID);
                    if (comm.ExecuteNonQuery() > 0)
                    {
                        IncomeCategoryWindow.Feedback(true);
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
