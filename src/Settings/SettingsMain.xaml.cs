/*
 * Builds the settings menu by adding buttons to wpMenu through MainWindow.AddMenuButton. Each
 * button either opens a route by message id or builds a window from a factory. Print templates,
 * voucher start letters and cost recalculation pass a permission result; the other buttons pass
 * none. Labels come from language text ids where one is used, and fixed English text otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Home page of the settings module (tab 0 of MainWindow): users, roles, employees, system and
    /// print parameters, print templates, voucher number prefixes, cost recalculation, support.
    /// </summary>
    public partial class SettingsMain : UserControl
    {
        public SettingsMain()
        {
            // Runs before the try, so a failure here reaches the caller instead of a message box.
            InitializeComponent();
            try
            {
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20908"), gConst.MSG_ID_USER_SETTINGS);
                MainWindow.AddMenuButton(wpMenu, "Roles", gConst.MSG_ID_ROLES);
                MainWindow.AddMenuButton(wpMenu, "Employees", gConst.MSG_ID_EMPLOYEE);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20902"), gConst.MSG_ID_SYS_PARA_SETTINGS);
                // This entry and Recalculate cost pass a factory that builds the window instead of
                // a route id.
                MainWindow.AddMenuButton(wpMenu, "Print settings", () => new SysParaPrintWindow());
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20904"), gConst.MSG_ID_PRINT_TEMPLATE, -1, MainWindow.IsAllowed(gVar.gUser.PrintTemplateEdit));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20906"), gConst.MSG_ID_START_LETTERS, -1, MainWindow.IsAllowed(gVar.gUser.VoucherStartLettlersEdit));
                MainWindow.AddMenuButton(wpMenu, "Recalculate cost", () => new RecalculateCostWindow(), MainWindow.IsAllowed(gVar.gUser.CanRecalculateCost));
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20409"), gConst.MSG_ID_TECH_SUPPORT);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
