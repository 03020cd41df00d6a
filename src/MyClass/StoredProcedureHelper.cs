/*
 * Runs MySQL stored procedures that compute inventory and purchase-in-transit quantities,
 * returning each result set as a DataTable. Both methods build the same six parameters: the owner
 * id from global state, then optional warehouse, voucher date, goods ids and validity filters, and
 * a decimal count. Any failure, including non-numeric input, is shown in a message box, and the
 * caller gets whatever the table held, usually empty, instead of an exception.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;

namespace seltalor.MyClass
{
    public class StoredProcedureHelper
    {
        /// <summary>
        /// Optional arguments left null or empty are sent as SQL NULL.
        /// </summary>
        public static DataTable CalcInventoryQtySU(string strWarehouseID = null, string strVoucherDate = null,
                                                 string strGoodsIds = null, int? intIsValid = null,
                                                 int? intDecimals = null)
        {
            var result = new DataTable();
            try
            {
                using (var cmd = new MySqlCommand("calc_inventory_qty_su", MysqlClass.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;

                    // The owner id must be numeric text; int.Parse throws otherwise, and the catch
                    // below turns that into a message box.
                    cmd.Parameters.AddWithValue("@p_owner_id", int.Parse(gVar.gstrOwnerID));
                    // Warehouse id is parsed to int only when present, e.g. "7" sends 7 while ""
                    // or null sends NULL; "abc" throws.
                    cmd.Parameters.AddWithValue("@p_warehouse_id",
                        string.IsNullOrEmpty(strWarehouseID) ? (object)DBNull.Value : int.Parse(strWarehouseID));
                    cmd.Parameters.AddWithValue("@p_voucher_date",
                        !string.IsNullOrEmpty(strVoucherDate) ? strVoucherDate : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@p_goods_ids",
                        !string.IsNullOrEmpty(strGoodsIds) ? strGoodsIds : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@p_is_valid", intIsValid.HasValue ? (object)intIsValid.Value : DBNull.Value);
                    // Decimals defaults to 2 when not given, so passing null and passing 2 behave
                    // the same.
                    cmd.Parameters.AddWithValue("@p_decimals", intDecimals.HasValue ? intDecimals.Value : 2);

                    using (var adapter = new MySqlDataAdapter(cmd))
                    {
                        // If the connection is closed, Fill opens it for this call and closes it
                        // again afterwards.
                        adapter.Fill(result);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Same parameter handling as CalcInventoryQtySU, but calls the
        /// calc_purchase_in_transit_qty procedure.
        /// </summary>
        public static DataTable CalcPurchaseInTransitQtySU(string strWarehouseID = null, string strVoucherDate = null,
                                                 string strGoodsIds = null, int? intIsValid = null,
                                                 int? intDecimals = null)
        {
            var result = new DataTable();
            try
            {
                using (var cmd = new MySqlCommand("calc_purchase_in_transit_qty", MysqlClass.Connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandTimeout = gConst.TIMEOUT_CMD;

                    cmd.Parameters.AddWithValue("@p_owner_id", int.Parse(gVar.gstrOwnerID));
                    cmd.Parameters.AddWithValue("@p_warehouse_id",
                        string.IsNullOrEmpty(strWarehouseID) ? (object)DBNull.Value : int.Parse(strWarehouseID));
                    cmd.Parameters.AddWithValue("@p_voucher_date",
                        !string.IsNullOrEmpty(strVoucherDate) ? strVoucherDate : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@p_goods_ids",
                        !string.IsNullOrEmpty(strGoodsIds) ? strGoodsIds : (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@p_is_valid", intIsValid.HasValue ? (object)intIsValid.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@p_decimals", intDecimals.HasValue ? intDecimals.Value : 2);

                    using (var adapter = new MySqlDataAdapter(cmd))
                    {
                        adapter.Fill(result);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return result;
        }

    }
}
