/*
 * Fills the purchase home page's menu panel with buttons that open the purchase screens. Most
 * labels are read from the language table by ID. Some buttons also pass an operation type and a
 * permission check on the current user's rights. Any exception during setup is shown in a message
 * box, and buttons added before the failure stay in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// Home page of the purchase module (tab 0 of MainWindow): buttons that open the purchase screens.
    /// </summary>
    public partial class PurchaseMain : UserControl
    {
        public PurchaseMain()
        {
            // This must run first, because it creates wpMenu, which every call below adds to.
            InitializeComponent();
            try
            {
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20500"), gConst.MSG_ID_SUPPLIER);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10488"), gConst.MSG_ID_PO, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.PoAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20510"), gConst.MSG_ID_PO_LIST);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20502"), gConst.MSG_ID_PURCHASE_ADVISER, -1, MainWindow.IsAllowed(gVar.gUser.PurchaseAdviserEdit));
                // Receipt and return are both gated by the same PiAdd right.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10482"), gConst.MSG_ID_PURCHASE_RECEIPT, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.PiAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10485"), gConst.MSG_ID_PURCHASE_RETURN, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.PiAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20512"), gConst.MSG_ID_PURCHASE_RECEIPT_LIST);
                // This label is a fixed string, so it is not read from the language table.
                MainWindow.AddMenuButton(wpMenu, "Purchase details", gConst.MSG_ID_PURCHASE_DETAILS);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20514"), gConst.MSG_ID_SUPPLIER_STATEMENT, -1, MainWindow.IsAllowed(gVar.gUser.SupplierStatementView));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
