/*
 * Fills the wpMenu panel with entries, each made by one MainWindow.AddMenuButton call. Most
 * entries pass a message ID, with an operation type and a permission result for the ones that add
 * records. The last three pass a function that builds a window instead. CreateBarcodePrint is one
 * of these: it loads the goods list and hands it to BarcodePrint.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Inventory
{
    /// <summary>
    /// Home page of the inventory module (tab 0 of MainWindow): buttons that open the goods and
    /// stock screens, and the warehouse and barcode dialogs.
    /// </summary>
    public partial class InventoryMain : UserControl
    {
        public InventoryMain()
        {
            // Runs outside the try, so a failure in InitializeComponent goes to whoever creates
            // this control instead of to a message box.
            InitializeComponent();
            try
            {
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20800"), gConst.MSG_ID_GOODS);
                // Add entries pass OP_TYPE_ADD and whether the user holds the matching gVar.gUser
                // right from MainWindow.IsAllowed.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10511"), gConst.MSG_ID_INVENTORY_TRANSFER, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.ItemTransferAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20615"), gConst.MSG_ID_INVENTORY_TRANSFER_LIST);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10514"), gConst.MSG_ID_INVENTORY_ADJUSTMENT, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.StockCountAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20613"), gConst.MSG_ID_INVENTORY_ADJUSTMENT_LIST);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10505"), gConst.MSG_ID_INTERNAL_GOODS_RECEIPT, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.ItemReturnAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20609"), gConst.MSG_ID_INTERNAL_STOCK_IN_LIST);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10508"), gConst.MSG_ID_INVENTORY_GOODS_ISSUE, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.ItemRqAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20611"), gConst.MSG_ID_INVENTORY_GOODS_ISSUE_LIST);
                // The report passes -1 as its operation type, with the view right as the last
                // argument.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20617"), gConst.MSG_ID_INVENTORY_REPORT, -1, MainWindow.IsAllowed(gVar.gUser.InventoryReportView));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("30347"), gConst.MSG_ID_INVENTORY_IN_OUT_SUMARRY);
                // These two labels are literal text, not looked up through
                // gFun.ReadTextFromLanguage.
                MainWindow.AddMenuButton(wpMenu, "Batch numbers", gConst.MSG_ID_BATCH_NO_LIST);
                MainWindow.AddMenuButton(wpMenu, "Warehouses", () => new Settings.WarehouseWindow());
                // Barcodes are an edition feature (sysFun.CanUseBarcode).
                MainWindow.AddMenuButton(wpMenu, "Barcodes", () => new GoodsFolder.BarcodeGen(), sysFun.CanUseBarcode());
                // Passed as a method group, so the query in CreateBarcodePrint runs only when
                // AddMenuButton calls it.
                MainWindow.AddMenuButton(wpMenu, "Print barcodes", CreateBarcodePrint, sysFun.CanUseBarcode());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The label printer window with every enabled goods item that has a barcode.
        /// </summary>
        private static Window CreateBarcodePrint()
        {
            // Without a catch here, a query error goes to the caller once finally has called
            // CloseCnn.
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                // Takes only valid goods of the current owner whose barcode is neither NULL nor
                // empty, sorted by goods_code.
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select * from goods where owner_id=@owner_id and is_valid=1 and barcode is not null and barcode<>'' order by goods_code asc", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                using (MySql.Data.MySqlClient.MySqlDataAdapter ad = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd)) { ad.Fill(dt); }
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
            GoodsFolder.BarcodePrint oBarcodePrint = new GoodsFolder.BarcodePrint();
            oBarcodePrint.ReceiverData(dt, true);
            return oBarcodePrint;
        }
    }
}
