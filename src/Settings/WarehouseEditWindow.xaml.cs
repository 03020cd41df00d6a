/*
 * Dialog for adding or editing one warehouse of the current owner. The caller constructs it and
 * calls PassParameters with the operation type, plus the id for edits, before ShowDialog; Save
 * then inserts or updates the warehouse table. In edit mode LoadCurWarehouseInfo fills the text
 * boxes and remembers the loaded name, which Save uses to skip the duplicate-name check when the
 * name is unchanged. A successful save sets gVar.NeedRefreshWarehouse so the opening window can
 * reload its list once the dialog closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// WarehouseEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WarehouseEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters runs; with -1, Save matches neither branch and does
        /// nothing.
        /// </summary>
        private int mintOPType = -1; // 1:add,2:modify
        /// <summary>
        /// Set in edit mode; this id is the key of the update statement.
        /// </summary>
        private string mstrCurWarehouseID;// only for modify
        /// <summary>
        /// The name as loaded from the database, compared with the edited name to decide whether a
        /// duplicate check is needed.
        /// </summary>
        private string mstrCurWarehouseName;// only for modify

        public WarehouseEditWindow()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        public void PassParameters(int intOPType, string strCurWarehouseID = null)
        {
            mintOPType = intOPType;

            // Add mode hides chkInvalid because the insert statement does not write is_valid,
            // leaving that column to whatever the table supplies.
            if (mintOPType == gConst.OP_TYPE_ADD)// add
            {
                this.Title = gFun.ReadTextFromLanguage("30010");
                chkInvalid.Visibility = Visibility.Collapsed;//“启用”选项对于新增，要隐藏掉。
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)// modify
            {
                this.Title = gFun.ReadTextFromLanguage("30011");
                mstrCurWarehouseID = strCurWarehouseID;

                // Only edit mode loads existing data; an id with no matching row leaves the fields
                // empty because Read returns false.
                LoadCurWarehouseInfo(strCurWarehouseID);
            }
        }

        private void LoadCurWarehouseInfo(string strWarehouseID)
        {
            MySqlCommand cmd = null;
            MySqlDataReader DataReader = null;
            try
            {
                cmd = new MySqlCommand("select * from warehouse where warehouse_id=@warehouse_id", MysqlClass.Connection);
                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                cmd.Parameters.AddWithValue("@warehouse_id", strWarehouseID);

                DataReader = cmd.ExecuteReader();
                if (DataReader.Read())
                {
                    // A reserved warehouse gets an unchecked, hidden chkInvalid, so Save always
                    // writes is_valid=1 for it and it cannot be disabled here. int.Parse throws on
                    // a non-numeric value, which the catch turns into a message box.
                    if (int.Parse(DataReader["is_reserved"].ToString()) == 1)
                    {
                        chkInvalid.IsChecked = false;
                        chkInvalid.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        chkInvalid.Visibility = Visibility.Visible;
                        // chkInvalid shows the inverse of is_valid: a value of 1 shows unchecked,
                        // and any other number shows checked.
                        if (int.Parse(DataReader["is_valid"].ToString()) == 1)
                        {
                            chkInvalid.IsChecked = false;
                        }
                        else
                        {
                            chkInvalid.IsChecked = true;
                        }
                    }

                    txtName.Text = DataReader["warehouse_name"].ToString();
                    mstrCurWarehouseName = DataReader["warehouse_name"].ToString();
                    txtContact.Text = DataReader["contact"].ToString();
                    txtTel.Text = DataReader["tel"].ToString();
                    txtAddr.Text = DataReader["address"].ToString();
                    txtRemark.Text = DataReader["remark"].ToString();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                // Closing the reader in finally frees the connection for the next command even
                // when reading a field throws.
                if (DataReader != null) { if (!DataReader.IsClosed) { DataReader.Close(); } }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool WarehouseNameExists(string strName)
        {
            // Looks for any warehouse of the same owner with exactly this name. Returning
            // reader.Read() means a single found row is enough for true.
            using (MySqlCommand cmd = new MySqlCommand("select * from warehouse where owner_id=@owner_id and warehouse_name=@warehouse_name", MysqlClass.Connection))
            {
                cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@warehouse_name", strName);
                using (MySqlDataReader reader = cmd.ExecuteReader())
                {
                    return reader.Read();
                }
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MysqlClass.CloseCnn();

                string strName = null;
                // Every text field is trimmed, so a name made only of spaces becomes empty and is
                // rejected below.
                string strContact = txtContact.Text.Trim();
                string strTel = txtTel.Text.Trim();
                string strAddr = txtAddr.Text.Trim();
                string strRemark = txtRemark.Text.Trim();

                if (mintOPType == gConst.OP_TYPE_ADD)//add
                {
                    strName = txtName.Text.Trim();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                        return;
                    }
                    if (WarehouseNameExists(strName))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30300"));
                        return;
                    }

                    int intInserted;
                    using (MySqlCommand cmd = new MySqlCommand("insert into warehouse(owner_id,warehouse_name,contact,tel,address,remark) values(@owner_id,@warehouse_name,@contact,@tel,@address,@remark)", MysqlClass.Connection))
                    {
                        cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@warehouse_name", strName);
                        cmd.Parameters.AddWithValue("@contact", strContact);
                        cmd.Parameters.AddWithValue("@tel", strTel);
                        cmd.Parameters.AddWithValue("@address", strAddr);
                        cmd.Parameters.AddWithValue("@remark", strRemark);
                        intInserted = cmd.ExecuteNonQuery();
                    }

                    // On success the fields are cleared and the dialog stays open, so several
                    // warehouses can be added one after another. The flag tells the caller to
                    // reload.
                    if (intInserted > 0)
                    {
                        gVar.NeedRefreshWarehouse = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));//added success

                        txtName.Text = "";
                        txtContact.Text = "";
                        txtTel.Text = "";
                        txtAddr.Text = "";
                        txtRemark.Text = "";
                    }
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)//modify
                {
                    strName = txtName.Text.Trim();
                    if (strName.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30301"));
                        return;
                    }
                    // An unchanged name skips the lookup, because the lookup would find this
                    // warehouse itself and report a duplicate.
                    if (strName.Equals(mstrCurWarehouseName) == false)
                    {
                        if (WarehouseNameExists(strName))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30300"));
                            return;
                        }
                    }

                    string strValid;
                    // Only false maps to valid, so a null IsChecked writes 0. strValid is always
                    // one of the two literals "1" or "0", and that is all that gets concatenated
                    // into the SQL.
                    if (chkInvalid.IsChecked == false)
                    {
                        strValid = "1";//valid
                    }
                    else { strValid = "0"; }

                    int intUpdated;
                    using (MySqlCommand cmd = new MySqlCommand("update warehouse set warehouse_name=@warehouse_name,contact=@contact,tel=@tel,address=@address,remark=@remark,is_valid=" + strValid + " where warehouse_id=@warehouse_id", MysqlClass.Connection))
                    {
                        cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                        cmd.Parameters.AddWithValue("@warehouse_name", strName);
                        cmd.Parameters.AddWithValue("@contact", strContact);
                        cmd.Parameters.AddWithValue("@tel", strTel);
                        cmd.Parameters.AddWithValue("@address", strAddr);
                        cmd.Parameters.AddWithValue("@remark", strRemark);
                        cmd.Parameters.AddWithValue("@warehouse_id", mstrCurWarehouseID);
                        intUpdated = cmd.ExecuteNonQuery();
                    }

                    // The dialog also stays open after editing. When intUpdated is 0, neither the
                    // refresh flag nor a message is set.
                    if (intUpdated > 0)
                    {
                        gVar.NeedRefreshWarehouse = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));//modified success
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }
}
