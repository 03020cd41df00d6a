using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    /// <summary>
    /// The printers installed on this computer.
    /// </summary>
    public class PrinterClass
    {
        /// <summary>
        /// Fills the combo with the names of the installed printers.
        /// </summary>
        public static void cboLoadInstalledPrinters(ComboBox cbo)
        {
            try
            {
                cbo.Items.Clear();
                foreach (string strPrinterName in PrinterSettings.InstalledPrinters)
                {
                    cbo.Items.Add(strPrinterName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// True when a printer of this name is installed.
        /// </summary>
        public static bool ExistedPrinterName(string strPrinterName)
        {
            try
            {
                if (strPrinterName == null || strPrinterName.Length <= 0) return false;
                foreach (string strName in PrinterSettings.InstalledPrinters)
                {
                    if (string.Compare(strName, strPrinterName, true) == 0) return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }
    }
}
