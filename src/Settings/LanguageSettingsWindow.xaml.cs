/*
 * Offers the two shipped languages in a combo box whose item ids are the language constants as
 * strings, and preselects the current one. On OK it switches language only if the choice differs
 * from the current one, and it raises the title-refresh flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Chooses the interface language among the dictionaries that ship (English and Simplified
    /// Chinese) and applies it through gFun.LanguageChange; MainWindow then rebuilds its title.
    /// </summary>
    public partial class LanguageSettingsWindow : Window
    {
        public LanguageSettingsWindow()
        {
            try
            {
                InitializeComponent();
                List<IDTextClass> lstLanguage = new List<IDTextClass>();
                lstLanguage.Add(new IDTextClass { id = gConst.LANGUAGE_ENGLISH.ToString(), text = "English" });
                lstLanguage.Add(new IDTextClass { id = gConst.LANGUAGE_SIMPLIFIED_CHINESE.ToString(), text = "简体中文" });
                cboLanguage.ItemsSource = lstLanguage;
                // Any current language other than Simplified Chinese falls back to English, so the
                // preselected value is always one of the two ids in the list.
                cboLanguage.SelectedValue = (gVar.gintCurLanguageID == gConst.LANGUAGE_SIMPLIFIED_CHINESE ? gConst.LANGUAGE_SIMPLIFIED_CHINESE : gConst.LANGUAGE_ENGLISH).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboLanguage.SelectedValue == null) return;
                // The id string is parsed back into the language constant. Picking the current
                // language still closes the dialog with true but changes nothing.
                int intLanguageID = int.Parse(cboLanguage.SelectedValue.ToString());
                if (intLanguageID != gVar.gintCurLanguageID)
                {
                    gFun.LanguageChange(intLanguageID);
                    // The flag is raised only together with an actual language change.
                    gVar.NeedRefreshTitle_MainPage = true;
                }
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
