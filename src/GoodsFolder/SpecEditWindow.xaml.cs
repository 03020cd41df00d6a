/*
 * Edits one row of goods_spec. PassParameters must be called first: it stores the operation type
 * and IDs in fields and fills the dialog. btnSave_Click then builds an insert or an update from
 * those fields. The refresh flag is set, and the dialog closes, only when the command reports at
 * least one affected row.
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
    /// Adds (op 1) or renames (op 2) a specification of one specification type in goods_spec.
    /// After a change it sets gVar.NeedRefreshSpec_GoodsEdit, which the opener reads.
    /// </summary>
    public partial class SpecEditWindow : Window
    {
        /// <summary>
        /// Stays -1 until PassParameters sets it; with any value other than add or edit, Save
        /// validates the name and then returns without touching the database.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// Used only by the insert, as the new row's spec_type_id.
        /// </summary>
        private string mstrSpecTypeID;
        /// <summary>
        /// Used only by the update, as the spec_id to rename.
        /// </summary>
        private string mstrCurID;

        public SpecEditWindow()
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
        /// strSpecTypeID/strSpecTypeName: the type the specification belongs to; strID/strName:
        /// the specification to rename (op 2).
        /// </summary>
        public void PassParameters(int intOPType, string strSpecTypeID, string strSpecTypeName, string strID, string strName)
        {
            mintOPType = intOPType;
            mstrSpecTypeID = strSpecTypeID;
            mstrCurID = strID;
            // The type name is shown for context only; the insert uses mstrSpecTypeID.
            txtParent.Text = strSpecTypeName;

            if (mintOPType == gConst.OP_TYPE_ADD)
            {
                this.Title = gFun.ReadTextFromLanguage("30002");
            }
            else if (mintOPType == gConst.OP_TYPE_EDIT)
            {
                this.Title = gFun.ReadTextFromLanguage("30003");
                // Only an edit pre-fills the name; an add starts with an empty box.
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
                // Raising Click on btnSave runs the same handler as a mouse click, so Enter saves
                // with the same validation.
                this.btnSave.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strName = txtName.Text.Trim();
                // Trimming first means a name made only of spaces counts as empty and is rejected
                // before any database call.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30012"));
                    return;
                }

                MysqlClass.CloseCnn();

                MySqlCommand comm;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    comm = new MySqlCommand("insert into goods_spec(owner_id,spec_type_id,spec_name) values(@owner_id,@spec_type_id,@spec_name)", MysqlClass.Connection);
                    comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    comm.Parameters.AddWithValue("@spec_type_id", mstrSpecTypeID);
                    comm.Parameters.AddWithValue("@spec_name", strName);
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    comm = new MySqlCommand("update goods_spec set spec_name=@spec_name where spec_id=@spec_id", MysqlClass.Connection);
                    comm.Parameters.AddWithValue("@spec_name", strName);
                    comm.Parameters.AddWithValue("@spec_id", mstrCurID);
                }
                else
                {
                    return;
                }

                comm.CommandTimeout = gConst.TIMEOUT_CMD;
                // If no row is affected, for example when spec_id matches nothing, the dialog
                // stays open with no message.
                if (comm.ExecuteNonQuery() > 0)
                {
                    gVar.NeedRefreshSpec_GoodsEdit = true;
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
