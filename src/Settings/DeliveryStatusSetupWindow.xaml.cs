/*
 * A modal dialog that either adds a delivery_status row for the current owner or renames an
 * existing one, with the note column serving as the name. PassParameters must be called before the
 * dialog is shown: it sets the mode and, in edit mode, the id and the stored name. btnSave_Click
 * trims the input and rejects it if empty. It then checks for a duplicate name within the owner
 * through NameExists and runs an insert or update built by CreateCommand, with the name bound as
 * @note.
 */
namespace seltalor.Settings
{
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using seltalor.MyClass;
    using MySql.Data.MySqlClient;

    public partial class DeliveryStatusSetupWindow : Window//采购管理->物流方式设置->物流状态设置(新增、编辑)
    {
        /// <summary>
        /// 类型1:新增 2:编辑
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// 物流状态ID
        /// </summary>
        private string mstrID;
        /// <summary>
        /// This is the name loaded in edit mode. The save compares against it so it can skip the
        /// duplicate check when the name has not changed.
        /// </summary>
        private string mstrName;

        public DeliveryStatusSetupWindow()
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
        /// If the mode is neither add nor edit, no branch runs here, and btnSave_Click later does
        /// nothing beyond the empty-name check.
        /// </summary>
        public void PassParameters(int intOPType, string strID = null)
        {
            mintOPType = intOPType;
            if (mintOPType == gConst.OP_TYPE_ADD)//新增
            {
                this.Title = gFun.ReadTextFromLanguage("11600");
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)//编辑
            {
                this.Title = gFun.ReadTextFromLanguage("11601");
                mstrID = strID;
                string strSQL = "select note from delivery_status where row_id=" + strID;
                // The stored note becomes both the baseline for comparison and the initial text
                // shown in txtName.
                mstrName = MysqlClass.GetOneFieldValue(strSQL);
                this.txtName.Text = mstrName;

            }
        }

        private static MySqlCommand CreateCommand(string strSQL, string strName)
        {
            var cnn = MysqlClass.Connection;
            if (cnn.State != ConnectionState.Open)
            {
                cnn.Open();
            }
            MySqlCommand cmd = new MySqlCommand(strSQL, cnn);
            cmd.Parameters.AddWithValue("@note", strName);
            return cmd;
        }

        /// <summary>
        /// Counts rows of the current owner whose note equals the name, and any count above zero
        /// means the name is taken. Convert.ToInt64 turns the boxed scalar into a number that can
        /// be compared.
        /// </summary>
        private static bool NameExists(string strName)
        {
            using (MySqlCommand cmd = CreateCommand("select count(*) from delivery_status where owner_id=" + gVar.gstrOwnerID + " and note=@note", strName))
            {
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtName_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter runs the same save path as clicking btnSave.
            if (e.Key == Key.Return)
            {
                this.btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strName = txtName.Text.Trim();

                // Trimming happens first, so a name made only of spaces is rejected as empty.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11602"));//提示 物流状态名称不能为空
                    return;
                }
                if (mintOPType == gConst.OP_TYPE_ADD)//新增
                {
                    if (NameExists(strName))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11603"));//提示 物流状态名称已存在,请使用其他名称!
                        return;
                    }

                    string strSQL = "insert into delivery_status(owner_id,note) values(" + gVar.gstrOwnerID + ",@note)";
                    int intResult;
                    using (MySqlCommand cmd = CreateCommand(strSQL, strName))
                    {
                        intResult = cmd.ExecuteNonQuery();
                    }
                    // ExecuteNonQuery returns the number of rows affected, and with 0 no flag is
                    // set and no message appears. After a successful add the text box is cleared
                    // and the window stays open for another entry.
                    if (intResult > 0)
                    {
                        sysFun.SetFlagOfDeliveryStatus(true);
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        this.txtName.Text = "";
                    }
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)//编辑
                {
                    // string.Equals is ordinal and case-sensitive. With the stored name "Shipped",
                    // the input "Shipped " trims to an equal value and skips the check, while
                    // "shipped" counts as a change and runs it. Without this skip, an unchanged
                    // name would match its own record and be rejected.
                    if (!strName.Equals(mstrName))//如果名称有更改
                    {
                        if (NameExists(strName))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11603"));//提示 物流状态名称已存在,请使用其他名称!
                            return;
                        }
                    }
                    string strSQL = "update delivery_status set note=@note where row_id=" + mstrID;
                    int intResult;
                    using (MySqlCommand cmd = CreateCommand(strSQL, strName))
                    {
                        intResult = cmd.ExecuteNonQuery();
                    }
                    if (intResult > 0)
                    {
                        sysFun.SetFlagOfDeliveryStatus(true);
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
