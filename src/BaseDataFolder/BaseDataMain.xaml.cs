/*
 * Builds the base data home page: the constructor fills the wpMenu panel through
 * MainWindow.AddMenuButton calls, one per master data screen, in the order written.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.BaseDataFolder
{
    /// <summary>
    /// Home page of the base data module (tab 0 of MainWindow): the master data lists and the
    /// dialogs of units, currencies, payment methods and terms, delivery methods/routes/status,
    /// income and expense categories and warehouses.
    /// </summary>
    public partial class BaseDataMain : UserControl
    {
        public BaseDataMain()
        {
            InitializeComponent();
            try
            {
                // The first three labels are looked up by text id in the current language and
                // routed by message id. From Employees on, the labels are fixed strings.
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20410"), gConst.MSG_ID_CUSTOMER);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20500"), gConst.MSG_ID_SUPPLIER);
                MainWindow.AddMenuButton(wpMenu, gFun.ReadTextFromLanguage("20800"), gConst.MSG_ID_GOODS);
                MainWindow.AddMenuButton(wpMenu, "Employees", gConst.MSG_ID_EMPLOYEE);
                // The settings screens are passed as lambdas, so each window object is only
                // created when its delegate is invoked, not while the menu is built.
                MainWindow.AddMenuButton(wpMenu, "Warehouses", () => new Settings.WarehouseWindow());
                MainWindow.AddMenuButton(wpMenu, "Units", () => new Settings.UnitWindow());
                // The flag passed with the next entry is false whenever gLicense is null, because
                // the && chain stops before EditionType is read. Otherwise all four conditions
                // must hold.
                MainWindow.AddMenuButton(wpMenu, "Currencies", () => new Settings.CurrencyWindow());
                // Outside the trial and edition 5 only the primary currency is managed.
                MainWindow.AddMenuButton(wpMenu, "Primary currency", () => new Settings.CurrencyPrimaryForPROWindow(),
                    !gVar.gblnIsUsingOnlineTrial && gVar.gLicense != null && gVar.gLicense.EditionType != 5 && MainWindow.IsAllowed(gVar.gUser.CurrencyEdit));
                MainWindow.AddMenuButton(wpMenu, "Payment methods", () => new Settings.PaymentMethodsWindow());
                MainWindow.AddMenuButton(wpMenu, "Payment terms", () => new Settings.PaymentTermsWindow());
                MainWindow.AddMenuButton(wpMenu, "Delivery methods", () => new Settings.DeliveryMethodsWindow());
                MainWindow.AddMenuButton(wpMenu, "Delivery routes", () => new Settings.DeliveryRouteWindow());
                MainWindow.AddMenuButton(wpMenu, "Delivery status", () => new Settings.DeliveryStatusWindow());
                MainWindow.AddMenuButton(wpMenu, "Income categories", () => new Settings.IncomeCategoryWindow());
                MainWindow.AddMenuButton(wpMenu, "Expense categories", () => new Settings.ExpenseCategoryWindow());
            }
            catch (Exception ex)
            {
                // An exception from any call skips the entries after it and is only reported;
                // construction still completes.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
