/*
 * Fills the funds home page's wpMenu panel through MainWindow.AddMenuButton calls, each given a
 * localized label and the message id of the screen to open. Voucher entries pass OP_TYPE_ADD and
 * list entries pass -1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Finance
{
    /// <summary>
    /// Home page of the funds module (tab 0 of MainWindow): buttons that open the receipt, payment,
    /// income, expense and account screens.
    /// </summary>
    public partial class FundsMain : UserControl
    {
        public FundsMain()
        {
            InitializeComponent();
            try
            {
                // The last argument is MainWindow.IsAllowed applied to the user right for that
                // screen: add rights for new vouchers, view rights for their lists.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10495"), gConst.MSG_ID_PAYMENT_RECEIPT, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.ReceivePaymentAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20708"), gConst.MSG_ID_PAYMENT_RECEIPT_LIST, -1, MainWindow.IsAllowed(gVar.gUser.ReceivePaymentView));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("10498"), gConst.MSG_ID_PAYMENT_VOUCHER, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.MakePaymentAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20710"), gConst.MSG_ID_PAYMENT_VOUCHER_LIST, -1, MainWindow.IsAllowed(gVar.gUser.MakePaymentView));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20704"), gConst.MSG_ID_INCOME, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.IncomeAdd));
                // The income and expense queries, journals, net profit, AR and AP entries pass no
                // op type or permission, unlike the receipt and payment lists.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20713"), gConst.MSG_ID_INCOME_QUERY);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20705"), gConst.MSG_ID_EXPENSE, gConst.OP_TYPE_ADD, MainWindow.IsAllowed(gVar.gUser.ExpenseAdd));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20715"), gConst.MSG_ID_EXPENSE_QUERY);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20717"), gConst.MSG_ID_JOURNALS);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20719"), gConst.MSG_ID_NET_PROFIT);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20429"), gConst.MSG_ID_CUSTOMER_AR);
                // The two statement entries are gated by their own view rights, while the AR and
                // AP summaries beside them are not.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20428"), gConst.MSG_ID_CUSTOMER_STATEMENT, -1, MainWindow.IsAllowed(gVar.gUser.CustomerStatementView));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20516"), gConst.MSG_ID_SUPPLIER_AP);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20514"), gConst.MSG_ID_SUPPLIER_STATEMENT, -1, MainWindow.IsAllowed(gVar.gUser.SupplierStatementView));
            }
            catch (Exception ex)
            {
                // An exception skips the remaining entries and is shown as a message; construction
                // still finishes.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
