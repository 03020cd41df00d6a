using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// A warehouse (id and name), and the warehouse helpers: combo loading, the shared warehouse
    /// resource, the reserved (default) warehouse and the in-use check before a delete.
    /// </summary>
    public class WarehouseClass
    {
        public string WarehouseID { get; set; }
        public string WarehouseName { get; set; }

        /// <summary>
        /// Fills the combo with the owner's valid warehouses (value warehouse_id, text
        /// warehouse_name). With needAllOption an empty first item stands for all warehouses.
        /// </summary>
        public static void cboLoadWarehouse(ComboBox cbo, bool needAllOption)
        {
            try
            {
                DataTable dt = GetValidWarehouses();
                if (needAllOption)
                {
                    dt.Rows.InsertAt(dt.NewRow(), 0);
                }
                cbo.DisplayMemberPath = "warehouse_name";
                cbo.SelectedValuePath = "warehouse_id";
                cbo.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The owner's valid warehouses (warehouse_id, warehouse_name) by name.
        /// </summary>
        private static DataTable GetValidWarehouses()
        {
            DataTable dt = new DataTable();
            MySqlCommand cmd = new MySqlCommand("select warehouse_id,warehouse_name from warehouse where owner_id=@owner_id and is_valid=1 order by warehouse_name ",
                MysqlClass.Connection)
            { CommandTimeout = gConst.TIMEOUT_CMD };
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
            {
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Fills the combo with an "all warehouses" first item (id gConst.ID_FOR_ALL_WAREHOUSE)
        /// followed by the owner's valid warehouses, and selects the item at intSelectedIndex.
        /// </summary>
        public static void cboLoadWarehouseWithTextAll(ComboBox cbo, int intSelectedIndex = 0)
        {
            try
            {
                DataTable dt = GetValidWarehouses();
                DataRow dr = dt.NewRow();
                dr["warehouse_id"] = gConst.ID_FOR_ALL_WAREHOUSE;
                dr["warehouse_name"] = gFun.ReadTextFromLanguage("10061");
                dt.Rows.InsertAt(dr, 0);
                cbo.DisplayMemberPath = "warehouse_name";
                cbo.SelectedValuePath = "warehouse_id";
                cbo.ItemsSource = dt.DefaultView;
                if (intSelectedIndex >= 0 && intSelectedIndex < cbo.Items.Count)
                {
                    cbo.SelectedIndex = intSelectedIndex;
                }
                else
                {
                    cbo.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the owner's warehouses into the application resource "WarehouseSource" (also
        /// offered as "WarehouseList", which the stock-in/out line grids bind), creating it when
        /// absent. A list already filled is kept unless blnNeedReload; blnAddVoidItem puts an
        /// empty warehouse first.
        /// </summary>
        public static void LoadWarehouseToAppRes(bool blnNeedReload, bool blnAddVoidItem = false)
        {
            MySqlDataReader reader = null;
            try
            {
                WarehouseCollection col = Application.Current.Resources["WarehouseSource"] as WarehouseCollection;
                if (col == null)
                {
                    col = new WarehouseCollection();
                }
                else if (!blnNeedReload && col.Count > 0)
                {
                    Application.Current.Resources["WarehouseList"] = col;
                    return;
                }
                col.Clear();
                MySqlCommand cmd = new MySqlCommand("select warehouse_id,warehouse_name from warehouse where owner_id=@owner_id and is_valid=1 order by warehouse_name ",
                    MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    WarehouseClass oWarehouse = new WarehouseClass();
                    oWarehouse.WarehouseID = reader["warehouse_id"].ToString();
                    oWarehouse.WarehouseName = reader["warehouse_name"].ToString();
                    col.Add(oWarehouse);
                }
                if (blnAddVoidItem)
                {
                    col.Insert(0, new WarehouseClass());
                }
                Application.Current.Resources["WarehouseSource"] = col;
                Application.Current.Resources["WarehouseList"] = col;
                gVar.NeedReloadWarehouse = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (reader != null && !reader.IsClosed) reader.Close();
            }
        }

        /// <summary>
        /// The id of the owner's reserved (default) warehouse; null when there is none.
        /// </summary>
        public static string GetReservedWarehouseID()
        {
            string strID = null;
            try
            {
                MySqlCommand cmd = new MySqlCommand("select warehouse_id from warehouse where owner_id=@owner_id and is_reserved=1 order by warehouse_id limit 0,1",
                    MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                object obj = cmd.ExecuteScalar();
                if (obj != null && obj != DBNull.Value) strID = obj.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }

        /// <summary>
        /// True when any opening stock, stock movement, transfer, stock count or purchase order
        /// line refers to the warehouse.
        /// </summary>
        public static bool WarehouseIsUsed(string strWarehouseID)
        {
            try
            {
                string[] arrSql = {
                    "select warehouse_id from goods_initial where warehouse_id=@id and owner_id=@owner_id limit 0,1",
                    "select warehouse_id from stock_io where warehouse_id=@id and owner_id=@owner_id limit 0,1",
                    "select warehouse_id_from from goods_transfer where (warehouse_id_from=@id or warehouse_id_to=@id) and owner_id=@owner_id limit 0,1",
                    "select warehouse_id from stock_count where warehouse_id=@id and owner_id=@owner_id limit 0,1",
                    "select warehouse_id from po_detail where warehouse_id=@id and owner_id=@owner_id limit 0,1"
                };
                foreach (string strSql in arrSql)
                {
                    MySqlCommand cmd = new MySqlCommand(strSql, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@id", strWarehouseID);
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows) return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return true;
            }
            return false;
        }
    }
}
