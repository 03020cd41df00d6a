/*
 * Dialog for adding a delivery route or renaming an existing one; the name is stored in the note
 * column of the route table for the current owner. The caller constructs the window and then must
 * call PassParameters to choose add or edit mode. Edit mode loads the row by row_id into the text
 * box and remembers its original name. Saving, by the button or by Enter in the text box, trims
 * the name and rejects it if it is empty or already used by the same owner. It then inserts or
 * updates the row and reports the outcome in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace seltalor.Settings
{
    /// <summary>
    /// DeliveryRouteEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeliveryRouteEditWindow : Window
    {
        /// <summary>
        /// Mode chosen by PassParameters; it stays -1 until then, and btnSave_Click acts only when
        /// it matches the add or edit constant.
        /// </summary>
        int mintOPType = -1;
        /// <summary>
        /// row_id of the route being edited; it is set only in edit mode and is the key of the
        /// UPDATE.
        /// </summary>
        string mstrCurID = null;
        /// <summary>
        /// Name as loaded from the database, so saving an unchanged name skips the duplicate check;
        /// it stays null if no row was found.
        /// </summary>
        string mstrCurName = null;

        public DeliveryRouteEditWindow()
        {
            try
            {
                // A failure while building the window is shown in a message box instead of being
                // thrown, so the caller still gets a window object.
                InitializeComponent();

                MyClass.MysqlClass.CloseCnn();
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// Must be called before the window is shown; strCurID is needed only in edit mode and is
        /// ignored when adding.
        /// </summary>
        public void PassParameters(int intOPType, string strCurID = null)
        {
            mintOPType = intOPType;

            if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
            {
                this.Title = MyClass.gFun.ReadTextFromLanguage("10962");
            }
            else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
            {
                this.Title = MyClass.gFun.ReadTextFromLanguage("10963");
                mstrCurID = strCurID;

                // Loading happens here rather than in the constructor because the row id is only
                // known once this method is called.
                LoadDataFromdB(strCurID);
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        private void LoadDataFromdB(string strID)
        {
            // Declared outside the try so the finally block can close the reader whether or not
            // the query failed.
            MySqlDataReader drd = null;

            try
            {
                MySqlCommand sqlCmd = new MySqlCommand("select * from route where row_id = @row_id", MyClass.MysqlClass.Connection);
                sqlCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                sqlCmd.Parameters.AddWithValue("@row_id", strID);
                drd = sqlCmd.ExecuteReader();
                // Only the first matching row is read; with no match the text box keeps its
                // content and mstrCurName stays null, so save runs the duplicate check even for
                // the original name.
                if (drd.Read())
                {
                    txtName.Text = drd["note"].ToString();

                    mstrCurName = drd["note"].ToString();
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
            finally
            {
                // Closing the reader frees the shared connection for the next command, since the
                // MySQL connector allows one open reader per connection.
                if (drd != null)
                {
                    if (!drd.IsClosed)
                    {
                        drd.Close();
                    }
                }
            }
        }

        /// <summary>
        /// True when a route of the current owner already has exactly this note; case and
        /// trailing-space rules come from the column's collation in the database. count(*) comes
        /// back as a 64-bit integer, hence Convert.ToInt64.
        /// </summary>
        private bool RouteNameExists(string strName)
        {
            using (MySqlCommand sqlCmd = new MySqlCommand("select count(*) from route where owner_id=@owner_id and note=@note", MyClass.MysqlClass.Connection))
            {
                sqlCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                sqlCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                sqlCmd.Parameters.AddWithValue("@note", strName);
                return Convert.ToInt64(sqlCmd.ExecuteScalar()) > 0;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void txtName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Raising Click on the save button makes Enter run the same validation and save
                // path in btnSave_Click.
                btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Validates and saves according to mintOPType; any database error ends in a message box,
        /// and the window stays open in both modes.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool blnSavedStatus = false;

            try
            {
                MyClass.MysqlClass.CloseCnn();

                string strValue = null;

                //新增
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    // Trimming first means '  East  ' is stored and compared as 'East', and a name
                    // made only of spaces counts as empty.
                    strValue = txtName.Text.Trim();

                    //名称是否空
                    if (strValue.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    //名称是否存在
                    if (RouteNameExists(strValue))
                    {
                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30013"));
                        return;
                    }

                    // Both early returns above leave the database untouched.
                    int intInserted;
                    using (MySqlCommand sqlCmd = new MySqlCommand("insert into route(owner_id,note) values(@owner_id,@note)", MyClass.MysqlClass.Connection))
                    {
                        sqlCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                        sqlCmd.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                        sqlCmd.Parameters.AddWithValue("@note", strValue);
                        intInserted = sqlCmd.ExecuteNonQuery();
                    }

                    // The window stays open and the text box is cleared so another route can be
                    // entered; blnSavedStatus lets the list window be told afterwards.
                    if (intInserted > 0)
                    {
                        blnSavedStatus = true;

                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));

                        txtName.Text = "";
                    }
                }
                //编辑
                else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {
                    strValue = txtName.Text.Trim();

                    //名称是否空
                    if (strValue.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30012"));
                        return;
                    }

                    //名称是否存在
                    if (strValue.Equals(mstrCurName) == false)
                    {
                        // Example: loaded 'North', user saves 'North ', which trims to 'North' and
                        // is equal, so there is no lookup; user saves 'South', so the lookup runs
                        // and blocks if that owner already has 'South'. Equals here is
                        // case-sensitive.
                        if (RouteNameExists(strValue))
                        {
                            System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30013"));
                            return;
                        }
                    }

                    int intUpdated;
                    using (MySqlCommand sqlCmd = new MySqlCommand("update route set note=@note where row_id=@row_id", MyClass.MysqlClass.Connection))
                    {
                        sqlCmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                        sqlCmd.Parameters.AddWithValue("@note", strValue);
                        sqlCmd.Parameters.AddWithValue("@row_id", mstrCurID);
                        intUpdated = sqlCmd.ExecuteNonQuery();
                    }

                    // Edit shows the same success text as add and leaves the text box as typed.
                    if (intUpdated > 0)
                    {
                        System.Windows.MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                    }
                }

                // Only the add branch sets this flag, so DeliveryRouteWindow.Feedback is called
                // after a successful insert but not after an edit.
                if (blnSavedStatus)
                {
                    DeliveryRouteWindow.Feedback(true);
                }
            }
            catch (Exception err)
            {
                System.Windows.MessageBox.Show(err.Message);
            }
        }
    }
}
