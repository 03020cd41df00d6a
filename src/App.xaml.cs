using System;
using System.Windows;
using seltalor.MyClass;

namespace seltalor
{
    public partial class App : Application
    {
        /// <summary>
        /// The start: ini files, the login (database settings, user, owner), the licence state,
        /// the schema upgrade, then the main window. Switch user restarts the exe, so every process
        /// start comes through here.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // The login window closes before the main window opens, so the program must not end
                // when the last window closes until the main window is set.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                sysFun.InitINIFile();

                // The language saved by gFun.LanguageChange; only the shipped dictionaries are applied.
                int intLanguageID = gVar.giniLocal.ReadInt(gConst.INI_LANGUAGE, gConst.INI_DEFAULT, gConst.LANGUAGE_ENGLISH);
                if (intLanguageID != gConst.LANGUAGE_SIMPLIFIED_CHINESE)
                {
                    intLanguageID = gConst.LANGUAGE_ENGLISH;
                }
                gFun.LanguageChange(intLanguageID);

                LoginWindow oLoginWindow = new LoginWindow();
                if (oLoginWindow.ShowDialog() != true)
                {
                    this.Shutdown();
                    return;
                }

                // Licence: the server check of this machine. Without an answer the licence stays
                // inactive (the object exists, all flags 0), so the program runs unlicensed.
                if (gVar.gLicense == null)
                {
                    gVar.gLicense = new LicenseClass();
                }
                HttpHelper.VerifyPCNew(false);

                DBClass.UpdateDBStructure();
                MysqlClass.CloseCnn();

                CurrencyClass.LoadPrimaryCurrencyFromDB();

                MainWindow oMainWindow = new MainWindow();
                this.MainWindow = oMainWindow;
                this.ShutdownMode = ShutdownMode.OnMainWindowClose;
                oMainWindow.Show();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                this.Shutdown();
            }
        }
    }
}
