/*
 * Loads one goods item's opening-stock rows, one per warehouse for the current owner, into an
 * editable grid, then writes each row's location back by row_id. ReceiveData must run first: it
 * fills the shared DataTable mdt, which the grid edits in place and btnSave_Click later walks.
 * Both methods call MysqlClass.CloseCnn in a finally block, so it runs whether the database work
 * succeeds or throws.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Data;
using System.Windows;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// Edits the storage location (goods_initial.location) of one goods item in each warehouse
    /// that holds its opening-stock row. Sets gVar.NeedRefreshGoods_Goods after a save.
    /// </summary>
    public partial class GoodsLocationWindow : Window
    {
        private string mstrGoodsID;
        /// <summary>
        /// Filled by ReceiveData and bound to grd through its DefaultView, so grid edits land
        /// directly in these rows; still null if ReceiveData was never called.
        /// </summary>
        private DataTable mdt;

        public GoodsLocationWindow()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void ReceiveData(string strGoodsID)
        {
            try
            {
                mstrGoodsID = strGoodsID;
                // The header text comes from GoodsClass.GetProductBaseInfo; only the grid below
                // depends on the query.
                txtGoodsInfo.Text = GoodsClass.GetProductBaseInfo(strGoodsID, false);

                MysqlClass.CloseCnn();
                MySqlCommand comm = new MySqlCommand("select goods_initial.row_id,warehouse.warehouse_name,goods_initial.location from goods_initial"
                    + " inner join warehouse on goods_initial.warehouse_id=warehouse.warehouse_id"
                    + " where goods_initial.goods_id=@goods_id and goods_initial.owner_id=@owner_id order by warehouse.warehouse_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                comm.Parameters.AddWithValue("@goods_id", strGoodsID);
                comm.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                mdt = new DataTable();
                new MySqlDataAdapter(comm).Fill(mdt);
                // Binding the DefaultView, not a copy, is what lets btnSave_Click read the edited
                // values straight from mdt.
                grd.ItemsSource = mdt.DefaultView;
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
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Pushes a cell still in edit mode into its DataRow; without this the last value
                // typed before clicking Save would not be in mdt.
                grd.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
                MysqlClass.CloseCnn();
                // Every row is written back, changed or not.
                foreach (DataRow dr in mdt.Rows)
                {
                    MySqlCommand comm = new MySqlCommand("update goods_initial set location=@location where row_id=@row_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    // A DBNull location turns into an empty string through ToString, so a missing
                    // location is saved as empty text; spaces around typed text are trimmed.
                    comm.Parameters.AddWithValue("@location", dr["location"].ToString().Trim());
                    comm.Parameters.AddWithValue("@row_id", dr["row_id"]);
                    comm.ExecuteNonQuery();
                }

                // Reached only after every update ran; if one throws, rows already updated stay
                // written and the flag and message are skipped.
                gVar.NeedRefreshGoods_Goods = true;
                MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                this.Close();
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
