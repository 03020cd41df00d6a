/*
 * Builds the sales module home page: once the XAML is loaded, the constructor fills the wpMenu
 * panel with one button per sales screen through MainWindow.AddMenuButton. Most labels come from
 * language text IDs, and each call passes the screen's message ID, sometimes with an operation
 * type and a check of the current user's rights. A failure while adding buttons is shown in a
 * message box instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Sale
{
    /// <summary>
    /// Home page of the sales module (tab 0 of MainWindow): buttons that open the sales screens.
    /// </summary>
    public partial class SaleMain : UserControl
    {
        public SaleMain()
        {
            // Must run first, because wpMenu is created by the XAML loading and the buttons below
            // are added to it.
            InitializeComponent();
            try
            {
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20410"), gConst.MSG_ID_CUSTOMER);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10466"), gConst.MSG_ID_QTN, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.SqAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20420"), gConst.MSG_ID_QTN_LIST);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10469"), gConst.MSG_ID_SO, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.SoAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20422"), gConst.MSG_ID_SO_LIST);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10472"), gConst.MSG_ID_SO_FOLLOW_UP);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10473"), gConst.MSG_ID_SB, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.SbAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10476"), gConst.MSG_ID_SR, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.SbAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20424"), gConst.MSG_ID_INVOICE_LIST);
                // This label is fixed English text rather than a language lookup, so it does not
                // change with the selected language.
                MainWindow.AddMenuButton(wpMenu, "Sales details", gConst.MSG_ID_SALES_DETAIL, -1, MainWindow.IsAllowed(gVar.gUser.SalesDetailsView));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20426"), gConst.MSG_ID_SALES_QTY);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20427"), gConst.MSG_ID_EMPLOYEE_PERFORMANCE);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20430"), gConst.MSG_ID_GROSS_PROFIT);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20428"), gConst.MSG_ID_CUSTOMER_STATEMENT, -1, MainWindow.IsAllowed(gVar.gUser.CustomerStatementView));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20418"), gConst.MSG_ID_EP, -1, MainWindow.IsAllowed(gVar.gUser.EPView));
            }
            catch (Exception ex)
            {
                // Buttons added before the failing call stay in the menu, the later ones are
                // skipped, and the page is still created.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
