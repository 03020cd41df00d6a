/*
 * Fills the about window once, in the constructor, from global state: the software name, the
 * executing assembly's version, a licence-state text chosen by the trial and activation flags, and
 * the details of an activated licence. The buttons hand the update check, the agreement and the
 * purchase to static routines.
 */
using System;
using System.Windows;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// About box: software name, version and the licence or trial state as the start computed it
    /// (the same texts 20400/20401/20402 as the main window title).
    /// </summary>
    public partial class VersionWindow : Window
    {
        public VersionWindow()
        {
            try
            {
                InitializeComponent();
                txtSoftwareName.Text = gFun.GetSoftwareName();
                txtVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                // The trial flag is checked first, so while it is set, a trial text is shown even
                // for an activated licence.
                if (gVar.gblnIsUsingOnlineTrial)
                {
                    if (gVar.gblnHasExpired)
                    {
                        txtLicenseState.Text = gFun.ReadTextFromLanguage("20400");
                    }
                    else
                    {
                        // Every "?" in the text becomes the remaining days, for example 7 gives
                        // "...7...". The ?? "" stops a missing text from throwing.
                        txtLicenseState.Text = (gFun.ReadTextFromLanguage("20401") ?? "").Replace("?", gVar.TrialDaysRemainning.ToString());
                    }
                }
                else if (gVar.gLicense != null && gVar.gLicense.IsActived == 1)
                {
                    txtLicenseState.Text = gFun.ReadTextFromLanguage("20402");
                }
                else
                {
                    txtLicenseState.Text = gFun.ReadTextFromLanguage("20403");
                }

                // This checks activation only, apart from the trial branch above, so licence
                // details can appear beside a trial text.
                if (gVar.gLicense != null && gVar.gLicense.IsActived == 1)
                {
                    txtLicenseDetail.Text = gVar.gLicense.CompanyName + "\n" + gVar.gLicense.SN
                        + "\n" + gVar.gLicense.ActivatedTime + " - " + gVar.gLicense.AfterSalesServiceTime;
                    btnBuy.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown as a message and the constructor returns normally, so the
                // texts after the failing step stay unset.
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            gVar.gblnIsFromAboutPage = true;
            gVar.gblnAlreadyShowMsgForNoNeedUpgrade = false;
            sysFun.AutoUpdate(false, false, true, true, gVar.gintCurLanguageID);
        }

        private void btnAgreement_Click(object sender, RoutedEventArgs e)
        {
            sysFun.OpenAgreement();
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            sysFun.BuyNow();
        }
    }
}
