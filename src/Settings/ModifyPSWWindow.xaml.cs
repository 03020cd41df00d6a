/*
 * Reads the stored password of the current user within the current owner and compares it with the
 * typed old one. It then checks the new password's length and its confirmation before updating
 * that same row. Each failed check shows a localized message, focuses the box at fault and stops
 * before any write. The dialog closes with true only when the update affects a row, and the
 * connection is closed in finally on every path.
 */
using System;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Changes the password (user.psw) of the logged-in user after checking the current one.
    /// </summary>
    public partial class ModifyPSWWindow : Window
    {
        public ModifyPSWWindow()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MySqlCommand cmd = new MySqlCommand("select psw from user where user_id=@user_id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@user_id", gVar.gUser.UserID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                object oPSW = cmd.ExecuteScalar();
                // A missing row (null scalar) is treated as a wrong old password. string.Equals
                // compares ordinally, so case matters.
                if (oPSW == null || !string.Equals(oPSW.ToString(), pswOld.Password))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30375"));
                    pswOld.Focus();
                    return;
                }
                if (pswNew.Password.Length < gConst.LEN_MIN_PSW)
                {
                    // The text's ? is replaced by the minimum, e.g. LEN_MIN_PSW 6 yields the text
                    // with 6 in place of ?.
                    MessageBox.Show(gFun.ReadTextFromLanguage("30376").Replace("?", gConst.LEN_MIN_PSW.ToString()));
                    pswNew.Focus();
                    return;
                }
                if (!string.Equals(pswNew.Password, pswConfirm.Password))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30377"));
                    pswConfirm.Focus();
                    return;
                }

                cmd = new MySqlCommand("update user set psw=@psw where user_id=@user_id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@psw", pswNew.Password);
                cmd.Parameters.AddWithValue("@user_id", gVar.gUser.UserID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // If no row matched, the dialog stays open and shows no message.
                if (cmd.ExecuteNonQuery() > 0)
                {
                    this.DialogResult = true;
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
