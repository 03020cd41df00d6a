/*
 * Loads roles into the role combo and all of the owner's users, with their role names, into the
 * grid; button visibility follows the add, edit and delete rights. Add and Edit share one edit
 * panel, and mstrEditUserID tells Save whether to insert or update. Save rejects an empty or
 * duplicate name, writes, hides the panel and reloads the list. Forbid toggles forbid_login and
 * Reset writes the initial password; each handler that writes closes the connection in finally.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Users of the `user` table (route 300): list, add, edit (name, role, administrator),
    /// disable/enable login (forbid_login) and reset the password to gConst.INIT_PSW. The login
    /// name is user.fullname, so it must be unique within the company.
    /// </summary>
    public partial class UserSettings : UserControl
    {
        /// <summary>
        /// The owner's users as last loaded and bound to the grid; a new table replaces it on each
        /// load.
        /// </summary>
        private DataTable mdtUsers = new DataTable();
        /// <summary>
        /// The user being edited; null while adding.
        /// </summary>
        private string mstrEditUserID = null;

        public UserSettings()
        {
            try
            {
                InitializeComponent();
                Permission();
                // LoadRoles has no catch or finally of its own. Its errors reach the constructor's
                // catch and skip LoadUsers, which is the step that closes the connection.
                LoadRoles();
                LoadUsers();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            btnAdd.Visibility = MainWindow.IsAllowed(gVar.gUser.UserAdd) ? Visibility.Visible : Visibility.Collapsed;
            btnEdit.Visibility = MainWindow.IsAllowed(gVar.gUser.UserEdit) ? Visibility.Visible : Visibility.Collapsed;
            // Resetting a password uses the edit right; disabling and enabling use the delete
            // right.
            btnResetPSW.Visibility = MainWindow.IsAllowed(gVar.gUser.UserEdit) ? Visibility.Visible : Visibility.Collapsed;
            btnForbid.Visibility = MainWindow.IsAllowed(gVar.gUser.UserDelete) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoadRoles()
        {
            DataTable dtRoles = new DataTable();
            MySqlCommand cmd = new MySqlCommand("select role_id, role_name from role where owner_id=@owner_id order by role_name asc", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            using (MySqlDataAdapter ad = new MySqlDataAdapter(cmd)) { ad.Fill(dtRoles); }
            cboRole.ItemsSource = dtRoles.DefaultView;
        }

        private void LoadUsers()
        {
            try
            {
                mdtUsers = new DataTable();
                // The left join keeps users whose role_id is null or matches no role; their
                // role_name is null.
                MySqlCommand cmd = new MySqlCommand("select user.user_id, user.fullname, user.is_admin, user.forbid_login, user.role_id, role.role_name"
                    + " from user left join role on role.role_id=user.role_id"
                    + " where user.owner_id=@owner_id order by user.user_id asc", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                using (MySqlDataAdapter ad = new MySqlDataAdapter(cmd)) { ad.Fill(mdtUsers); }
                grd.ItemsSource = mdtUsers.DefaultView;
                // The total counts every user, disabled ones included.
                txtTotal.Text = mdtUsers.Rows.Count.ToString();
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

        private DataRowView GetSelectedUser()
        {
            return grd.SelectedItem as DataRowView;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // An expired trial allows only restricted_qty_of_user active users.
            if (sysFun.IsOverRestrictedQtyOfUser())
            {
                return;
            }
            // Null marks an insert for Save. All fields are cleared so no values remain from an
            // earlier edit.
            mstrEditUserID = null;
            txtFullname.Text = "";
            cboRole.SelectedValue = null;
            chkIsAdmin.IsChecked = false;
            gbEdit.Visibility = Visibility.Visible;
            txtFullname.Focus();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView row = GetSelectedUser();
            if (row == null) return;
            mstrEditUserID = row["user_id"].ToString();
            txtFullname.Text = row["fullname"].ToString();
            // A DBNull role_id becomes null, so the combo shows no role and Save writes NULL back.
            cboRole.SelectedValue = row["role_id"] is DBNull ? null : row["role_id"];
            // is_admin is compared as text, so only a stored 1 checks the box.
            chkIsAdmin.IsChecked = row["is_admin"].ToString() == "1";
            gbEdit.Visibility = Visibility.Visible;
            txtFullname.Focus();
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click edits only when the Edit button is visible, that is, when the user
            // has the edit right.
            if (btnEdit.Visibility == Visibility.Visible)
            {
                btnEdit_Click(sender, e);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFullname = txtFullname.Text.Trim();
                if (strFullname.Length <= 0)
                {
                    txtFullname.Focus();
                    return;
                }

                // Checks name uniqueness within the owner, excluding the user being edited so that
                // saving an unchanged name passes.
                MySqlCommand cmd = new MySqlCommand("select user_id from user where owner_id=@owner_id and fullname=@fullname and user_id<>@user_id limit 1", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@fullname", strFullname);
                cmd.Parameters.AddWithValue("@user_id", mstrEditUserID ?? "-1");
                if (cmd.ExecuteScalar() != null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30013"));
                    txtFullname.Focus();
                    return;
                }

                if (mstrEditUserID == null)
                {
                    // New users start with the initial password and with login allowed.
                    cmd = new MySqlCommand("insert into user(owner_id, fullname, psw, is_admin, forbid_login, role_id) values(@owner_id, @fullname, @psw, @is_admin, 0, @role_id)", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@psw", gConst.INIT_PSW);
                }
                else
                {
                    // The update leaves psw and forbid_login untouched.
                    cmd = new MySqlCommand("update user set fullname=@fullname, is_admin=@is_admin, role_id=@role_id where user_id=@user_id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@user_id", mstrEditUserID);
                }
                // These parameters are added after the command is chosen because both statements
                // use them; a null role is bound as SQL NULL.
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@fullname", strFullname);
                cmd.Parameters.AddWithValue("@is_admin", chkIsAdmin.IsChecked == true ? 1 : 0);
                cmd.Parameters.AddWithValue("@role_id", cboRole.SelectedValue ?? (object)DBNull.Value);
                // The panel is hidden and the list reloaded only when the statement reports an
                // affected row; otherwise the panel stays open and no message is shown.
                if (cmd.ExecuteNonQuery() > 0)
                {
                    gbEdit.Visibility = Visibility.Collapsed;
                    LoadUsers();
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

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            gbEdit.Visibility = Visibility.Collapsed;
        }

        private void btnForbid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataRowView row = GetSelectedUser();
                if (row == null) return;
                // The logged-in user cannot lock himself out.
                if (row["user_id"].ToString() == gVar.gUser.UserID.ToString())
                {
                    return;
                }
                // Toggles the flag: a stored 1 becomes 0 (enable) and anything else becomes 1
                // (disable).
                int intForbidLogin = row["forbid_login"].ToString() == "1" ? 0 : 1;
                // Only re-enabling counts against the user limit; disabling is allowed past it.
                if (intForbidLogin == 0 && sysFun.IsOverRestrictedQtyOfUser())
                {
                    return;
                }
                MySqlCommand cmd = new MySqlCommand("update user set forbid_login=@forbid_login where user_id=@user_id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@forbid_login", intForbidLogin);
                cmd.Parameters.AddWithValue("@user_id", row["user_id"].ToString());
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.ExecuteNonQuery();
                // Reloading keeps the row's forbid_login in step with the database for the next
                // toggle.
                LoadUsers();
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

        private void btnResetPSW_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataRowView row = GetSelectedUser();
                if (row == null) return;
                // Anything but Yes leaves the password as it is.
                if (MessageBox.Show(gFun.ReadTextFromLanguage("30278"), gFun.ReadTextFromLanguage("30279"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                MySqlCommand cmd = new MySqlCommand("update user set psw=@psw where user_id=@user_id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@psw", gConst.INIT_PSW);
                cmd.Parameters.AddWithValue("@user_id", row["user_id"].ToString());
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // The check passes for any completed update, including one that matched no row.
                if (cmd.ExecuteNonQuery() >= 0)
                {
                    // A null text lookup becomes an empty string before Replace.
                    MessageBox.Show((gFun.ReadTextFromLanguage("30280") ?? "").Replace("?", gConst.INIT_PSW)); //密碼已設為 ?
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
