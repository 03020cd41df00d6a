/*
 * Edits one row of goods_spec_type, following the same pattern as SpecEditWindow with no parent
 * type. PassParameters stores the operation type and current ID that btnSave_Click later reads to
 * pick an insert or an update. The refresh flag is set, and the dialog closes, only after a
 * command that affects a row.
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
    /// Adds (op 1) or renames (op 2) a specification type in goods_spec_type. After a change it
    /// sets gVar.NeedRefreshSpecType_GoodsEdit, which the opener reads.
    /// </summary>
    public partial class SpecTypeEditWindow : Window
    {
        /// <summary>
        /// -1 until PassParameters runs; any value other than add or edit makes Save return before
        /// running a command.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// The spec_type_id of the row renamed in edit mode; not used when adding.
        /// </summary>
        private string mstrCurID;

        public SpecTypeEditWindow()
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

        public void PassParameters(int intOPType, string strID, string strName)
        {
            mintOPType = intOPType;
            mstrCurID = strID;

            if (mintOPType == gConst.OP_TYPE_ADD)
            {
                this.Title = gFun.ReadTextFromLanguage("30002");
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)
            {
                this.Title = gFun.ReadTextFromLanguage("30003");
                // Only edit mode shows the current name.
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
                // Enter goes through the Save button's Click event, so it is checked the same way
                // as a click.
                this.btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strName = txtName.Text.Trim();
                // An empty or all-space name is refused here, before any database command is
                // built.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                    return;
                }

                MysqlClass.CloseCnn();

                MySqlCommand comm;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    comm = new MySqlCommand("insert into goods_spec_type(owner_id,spec_type_name) values(@owner_id,@spec_type_name)", MysqlClass.Connection);
                    // A new type is tied to the current owner; the rename below matches on
                    // spec_type_id alone.
                    comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    comm.Parameters.AddWithValue("@spec_type_name", strName);
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    comm = new MySqlCommand("update goods_spec_type set spec_type_name=@spec_type_name where spec_type_id=@spec_type_id", MysqlClass.Connection);
                    comm.Parameters.AddWithValue("@spec_type_name", strName);
                    comm.Parameters.AddWithValue("@spec_type_id", mstrCurID);
                }
                else
                {
                    return;
                }

                comm.CommandTimeout = gConst.TIMEOUT_CMD;
                // A zero row count leaves the window open and shows no message.
                if (comm.ExecuteNonQuery() > 0)
                {
                    gVar.NeedRefreshSpecType_GoodsEdit = true;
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
                MysqlClass.CloseCnn();
            }
        }
    }
}
