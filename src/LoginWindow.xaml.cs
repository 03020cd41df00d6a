/*
 * Fills the form from the local ini when the window loads, and on login writes the database fields
 * back and reloads MysqlClass before it queries the user table, so the lookup runs on the
 * connection that was just entered. Window_Loaded sets the starting focus and the remember box
 * from the saved name. btnLogin_Click stops at the first failed check: empty name, bad port,
 * unknown user or wrong password, then the forbid flag, then the user load. Only a full pass
 * records the last login and closes the dialog with true.
 */
using System;
using System.Windows;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor
{
    /// <summary>
    /// Login: the database settings (kept in the [database] section of the local ini and reloaded
    /// into MysqlClass), then the user name (user.fullname) and password (user.psw) checked against
    /// the user table. On success gVar.gstrOwnerID and gVar.gUser are set and DialogResult is true.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A missing ini key gives the default shown, such as 3306 for the port. Any exception goes
        /// to a message box and leaves the remaining fields unfilled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtServer.Text = gVar.giniLocal.ReadString(gConst.INI_DATABASE, gConst.INI_DB_SERVER, "127.0.0.1");
                txtPort.Text = gVar.giniLocal.ReadInt(gConst.INI_DATABASE, gConst.INI_DB_PORT, 3306).ToString();
                txtDBUser.Text = gVar.giniLocal.ReadString(gConst.INI_DATABASE, gConst.INI_DB_USER, "root");
                pswDBPassword.Password = gVar.giniLocal.ReadString(gConst.INI_DATABASE, gConst.INI_DB_PASSWORD, "");
                txtDatabase.Text = gVar.giniLocal.ReadString(gConst.INI_DATABASE, gConst.INI_DB_NAME, gConst.DEFAULT_DB_NAME);

                txtUserName.Text = gVar.giniLocal.ReadString(gConst.INI_LOGIN, gConst.INI_USER_NAME_LAST_LOGIN, "");
                // A remembered name ticks the remember box and puts the focus on the password box.
                // An empty one puts the focus on the user name.
                chkRemember.IsChecked = txtUserName.Text.Length > 0;
                if (txtUserName.Text.Length > 0)
                {
                    pswPassword.Focus();
                }
                else
                {
                    txtUserName.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // 保存数据库设置并重新载入连接
        private bool SaveDBSettings()
        {
            // The port is checked before anything is written, so an invalid port leaves the ini
            // untouched. The database panel is expanded so that the port box can be seen and
            // focused.
            if (!gFun.IsInt(txtPort.Text.Trim()))
            {
                expDatabase.IsExpanded = true;
                txtPort.Focus();
                return false;
            }
            gVar.giniLocal.WriteString(gConst.INI_DATABASE, gConst.INI_DB_SERVER, txtServer.Text.Trim());
            gVar.giniLocal.WriteInt(gConst.INI_DATABASE, gConst.INI_DB_PORT, int.Parse(txtPort.Text.Trim()));
            gVar.giniLocal.WriteString(gConst.INI_DATABASE, gConst.INI_DB_USER, txtDBUser.Text.Trim());
            gVar.giniLocal.WriteString(gConst.INI_DATABASE, gConst.INI_DB_PASSWORD, pswDBPassword.Password);
            gVar.giniLocal.WriteString(gConst.INI_DATABASE, gConst.INI_DB_NAME, txtDatabase.Text.Trim());
            // This runs after all five writes so that the reloaded settings include every field.
            // btnLogin_Click then queries MysqlClass.Connection.
            MysqlClass.ReloadSettings(gVar.giniLocal);
            return true;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            MySqlDataReader msdr = null;
            string strUserID = null;
            string strOwnerID = null;
            string strPSW = null;
            int intForbidLogin = 0;
            try
            {
                // A name of only spaces counts as empty and stops here, before the database
                // settings are saved.
                if (txtUserName.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30372"));
                    txtUserName.Focus();
                    return;
                }
                if (!SaveDBSettings())
                {
                    return;
                }

                // If several users share a fullname, the ordering and limit pick the one with the
                // lowest user_id.
                string strSQL = "select user_id, owner_id, psw, forbid_login from user where fullname=@fullname order by user_id asc limit 1";
                MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@fullname", txtUserName.Text.Trim());
                msdr = cmd.ExecuteReader();
                if (msdr.Read())
                {
                    strUserID = msdr["user_id"].ToString();
                    strOwnerID = msdr["owner_id"].ToString();
                    strPSW = msdr["psw"].ToString();
                    // When gFun.IsInt rejects the stored value, it counts as 0, so only a stored
                    // value of exactly 1 blocks the login.
                    intForbidLogin = gFun.IsInt(msdr["forbid_login"].ToString()) ? int.Parse(msdr["forbid_login"].ToString()) : 0;
                }
                msdr.Close();

                // No matching row leaves strUserID null, so an unknown name gets the same message
                // as a wrong password. The comparison is ordinal and case-sensitive.
                if (strUserID == null || !string.Equals(strPSW, pswPassword.Password))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30373"));
                    pswPassword.Focus();
                    return;
                }
                if (intForbidLogin == 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30374"));
                    return;
                }

                // The owner ID is set before UserClass.LoadUser. When that returns null, the
                // window stays open with the owner ID already changed.
                gVar.gstrOwnerID = strOwnerID;
                gVar.gUser = UserClass.LoadUser(strUserID);
                if (gVar.gUser == null)
                {
                    return;
                }

                // The user ID is always stored. The name is stored only when remember is ticked
                // and is otherwise cleared, so the next Window_Loaded leaves the box unticked.
                gVar.giniLocal.WriteString(gConst.INI_LOGIN, gConst.INI_USER_ID_LAST_LOGIN, strUserID);
                gVar.giniLocal.WriteString(gConst.INI_LOGIN, gConst.INI_USER_NAME_LAST_LOGIN, chkRemember.IsChecked == true ? txtUserName.Text.Trim() : "");

                // Setting DialogResult closes the window shown as a dialog and returns true to its
                // caller.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is still open here only when an exception was thrown between
                // ExecuteReader and the normal Close.
                if (msdr != null && !msdr.IsClosed)
                {
                    msdr.Close();
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false, without saving any settings.
            this.DialogResult = false;
        }
    }
}
