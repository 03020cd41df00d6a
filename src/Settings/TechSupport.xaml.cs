using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Tech support tab (title-bar support icon, id 400): the vendor's web site and the details a
    /// support request needs (software, version, region and time zone).
    /// </summary>
    public partial class TechSupport : UserControl
    {
        public TechSupport()
        {
            try
            {
                InitializeComponent();
                txtSoftwareName.Text = gFun.GetSoftwareName();
                runWebsite.Text = gConst.URL_OFFICAIL_WEBSITE;
                txtVersion.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                txtRegion.Text = gFun.GetReginAndTimeZone();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void lnkWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(gConst.URL_OFFICAIL_WEBSITE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
