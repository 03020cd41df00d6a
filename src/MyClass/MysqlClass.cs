using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// Shared-connection MySQL helper. The connection settings come from the [database] section of
    /// the local ini (local_config.ini): server, port, user, password, database.
    /// Connection opens the shared connection on demand; CloseCnn closes it. The helpers below
    /// never close it themselves, so they can run inside a transaction begun on Connection.
    /// blnShowErrMsg = false: a failure is not shown, the caller handles the return value.
    /// </summary>
    public static class MysqlClass
    {
        private static MySqlConnection mCnn = null;
        private static string mstrConnectionString = null;

        /// <summary>
        /// The shared connection, opened if it is not open.
        /// </summary>
        public static MySqlConnection Connection
        {
            get
            {
                if (mCnn == null) mCnn = new MySqlConnection(mstrConnectionString);
                if (mCnn.State != ConnectionState.Open)
                {
                    if (mCnn.State != ConnectionState.Closed) mCnn.Close();
                    mCnn.Open();
                    // The statements join their values into the SQL text and group by keys while
                    // selecting other columns; the strict and full-group-by modes of current
                    // servers would refuse them.
                    using (MySqlCommand cmd = new MySqlCommand("SET SESSION sql_mode='NO_ENGINE_SUBSTITUTION'", mCnn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                return mCnn;
            }
        }

        /// <summary>
        /// Reads the connection settings from the local ini (the login window passes gVar.giniLocal
        /// after saving them); the next use of Connection opens a connection with them.
        /// </summary>
        public static void ReloadSettings(IniFile oIni)
        {
            if (mCnn != null)
            {
                mCnn.Dispose();
                mCnn = null;
            }
            MySqlConnectionStringBuilder oBuilder = new MySqlConnectionStringBuilder();
            oBuilder.Server = oIni.ReadString(gConst.INI_DATABASE, gConst.INI_DB_SERVER, "127.0.0.1");
            oBuilder.Port = (uint)oIni.ReadInt(gConst.INI_DATABASE, gConst.INI_DB_PORT, 3306);
            oBuilder.UserID = oIni.ReadString(gConst.INI_DATABASE, gConst.INI_DB_USER, "root");
            oBuilder.Password = oIni.ReadString(gConst.INI_DATABASE, gConst.INI_DB_PASSWORD, "");
            oBuilder.Database = oIni.ReadString(gConst.INI_DATABASE, gConst.INI_DB_NAME, gConst.DEFAULT_DB_NAME);
            oBuilder.CharacterSet = "utf8mb4";
            oBuilder.AllowUserVariables = true;
            oBuilder.TreatTinyAsBoolean = false;
            oBuilder.ConvertZeroDateTime = true;
            mstrConnectionString = oBuilder.ConnectionString;
        }

        public static void CloseCnn(bool blnShowErrMsg = true)
        {
            try
            {
                if (mCnn != null)
                {
                    mCnn.Close();
                    mCnn.Dispose();
                    mCnn = null;
                }
            }
            catch (Exception ex)
            {
                mCnn = null;
                if (blnShowErrMsg) MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs a statement; returns the rows affected, or -1 on error.
        /// </summary>
        public static int ExecuteSQL(string strSQL, MySqlTransaction trans = null, bool blnShowErrMsg = true)
        {
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, trans != null ? trans.Connection : Connection, trans))
                {
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (blnShowErrMsg) MessageBox.Show(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// First column of the first row as text: null when there is no row (or on error), "" for NULL.
        /// </summary>
        public static string GetOneFieldValue(string strSQL, bool blnShowErrMsg = true)
        {
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, Connection))
                {
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    object obj = cmd.ExecuteScalar();
                    return obj == null ? null : obj.ToString();
                }
            }
            catch (Exception ex)
            {
                if (blnShowErrMsg) MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// True when the query returns at least one row.
        /// </summary>
        public static bool ExistedData(string strSQL, bool blnShowErrMsg = true)
        {
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, Connection))
                {
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        return reader.Read();
                    }
                }
            }
            catch (Exception ex)
            {
                if (blnShowErrMsg) MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The result of the query; an empty table on error.
        /// </summary>
        public static DataTable GetDataTable(string strSQL)
        {
            DataTable dt = new DataTable();
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, Connection))
                using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                {
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    adapter.Fill(dt);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// The result of the query as Tables[0] of a DataSet, named strTableName when given.
        /// </summary>
        public static DataSet GetDataSet(string strSQL, string strTableName)
        {
            DataSet ds = new DataSet();
            DataTable dt = GetDataTable(strSQL);
            if (!string.IsNullOrEmpty(strTableName)) dt.TableName = strTableName;
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Code 1 and Result = first column of the first row when found, 0 when no row, -1 on error.
        /// </summary>
        public static ResultClass GetOneValue(string strSQL)
        {
            ResultClass oResult = new ResultClass { Code = gConst.RESULT_CODE_NOT_FOUND, Result = null };
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, Connection))
                {
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;
                    object obj = cmd.ExecuteScalar();
                    if (obj != null)
                    {
                        oResult.Code = gConst.RESULT_CODE_FOUND;
                        oResult.Result = obj.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                oResult.Code = gConst.RESULT_CODE_ERROR;
                oResult.Result = ex.Message;
            }
            return oResult;
        }
    }
}
