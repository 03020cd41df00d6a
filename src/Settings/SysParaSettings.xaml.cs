/*
 * Loads the owner's first sys_para row into mdtSysPara and copies each editable column into a
 * name/value row of mdtEdit, which the grid edits. Save walks mdtEdit in order and looks each name
 * up in mdtSysPara to learn its column type. It builds one parameterised SET clause and stops at
 * the first non-numeric entry for a numeric column. After the update it reloads the global
 * parameters and then refills the grid from the database.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// System parameters (route 302): the columns of the company's sys_para row, one per line,
    /// edited as text and written back with one UPDATE; sysFun.LoadSysParameters then reloads
    /// gVar.SysPara. Flags are 1/0, decimal places and other numbers must stay numbers.
    /// </summary>
    public partial class SysParaSettings : UserControl
    {
        /// <summary>
        /// The sys_para row as read (its columns give the names and types).
        /// </summary>
        private DataTable mdtSysPara = new DataTable();
        /// <summary>
        /// name/value lines shown in the grid.
        /// </summary>
        private DataTable mdtEdit = new DataTable();

        public SysParaSettings()
        {
            try
            {
                InitializeComponent();
                mdtEdit.Columns.Add("name", typeof(string));
                mdtEdit.Columns.Add("value", typeof(string));
                LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Key and bookkeeping columns are not parameters.
        /// </summary>
        private static bool IsEditable(string strColumnName)
        {
            // Every other column of the row appears in the grid and is written back on save.
            return strColumnName != "row_id" && strColumnName != "owner_id" && strColumnName != "created_datetime" && strColumnName != "modified_datetime";
        }

        private void LoadDataFromDB()
        {
            try
            {
                // A fresh table on each load lets the columns and types follow the current schema;
                // the query reads at most one row.
                mdtSysPara = new DataTable();
                MySqlCommand cmd = new MySqlCommand("select * from sys_para where owner_id=@owner_id limit 0,1", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                using (MySqlDataAdapter ad = new MySqlDataAdapter(cmd)) { ad.Fill(mdtSysPara); }

                mdtEdit.Rows.Clear();
                // With no row for the owner the grid stays empty and Save returns at once.
                if (mdtSysPara.Rows.Count > 0)
                {
                    foreach (DataColumn col in mdtSysPara.Columns)
                    {
                        if (!IsEditable(col.ColumnName)) continue;
                        // Values are shown as text. A NULL becomes an empty string, which Save
                        // writes back as '' for text columns and rejects for numeric ones.
                        mdtEdit.Rows.Add(col.ColumnName, mdtSysPara.Rows[0][col].ToString());
                    }
                }
                grd.ItemsSource = mdtEdit.DefaultView;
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

        private static bool IsNumericType(Type t)
        {
            // Integer and floating types alike count as numeric, and all of them are parsed as
            // decimal at save.
            return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(sbyte) || t == typeof(byte)
                || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort) || t == typeof(decimal) || t == typeof(double) || t == typeof(float);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mdtSysPara.Rows.Count <= 0) return;
                // Commits the row still being edited, so its last typed value reaches mdtEdit
                // before it is read.
                grd.CommitEdit(DataGridEditingUnit.Row, true);

                MySqlCommand cmd = new MySqlCommand() { Connection = MysqlClass.Connection, CommandTimeout = gConst.TIMEOUT_CMD };
                string strSet = "";
                int i = 0;
                foreach (DataRow row in mdtEdit.Rows)
                {
                    string strName = row["name"].ToString();
                    string strValue = row["value"].ToString().Trim();
                    DataColumn col = mdtSysPara.Columns[strName];
                    object oValue;
                    if (IsNumericType(col.DataType))
                    {
                        decimal decValue;
                        // decimal.TryParse uses the current culture: e.g. "2" passes, while "abc"
                        // or an empty value stops the save, shows name: value and selects that
                        // row. Nothing has been written at that point.
                        if (!decimal.TryParse(strValue, out decValue))
                        {
                            MessageBox.Show(strName + ": " + strValue);
                            grd.SelectedIndex = mdtEdit.Rows.IndexOf(row);
                            grd.ScrollIntoView(grd.SelectedItem);
                            return;
                        }
                        oValue = decValue;
                    }
                    else
                    {
                        oValue = strValue;
                    }
                    // Column names are back-quoted and values bound in order, e.g. two rows a and
                    // b give `a`=@p0,`b`=@p1.
                    strSet = strSet + (strSet.Length > 0 ? "," : "") + "`" + strName + "`=@p" + i.ToString();
                    cmd.Parameters.AddWithValue("@p" + i.ToString(), oValue);
                    i++;
                }
                // The WHERE clause matches every sys_para row of the owner, not only the one row
                // that was read.
                cmd.CommandText = "update sys_para set " + strSet + " where owner_id=@owner_id";
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.ExecuteNonQuery();
                MysqlClass.CloseCnn();

                sysFun.LoadSysParameters();
                // The grid is refilled from the database, so it shows the stored values rather
                // than the typed text.
                LoadDataFromDB();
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

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            LoadDataFromDB();
        }
    }
}
