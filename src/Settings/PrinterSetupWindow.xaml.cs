/*
 * Fills the printer combo with the installed printers. ReceiverData has to be called with the
 * document's message id before Save, because Save writes under the id it stores. ReceiverData
 * shows the stored printer, and for the sales bill and sales return it also shows the paper
 * choice. Save requires a selected printer, writes its name under the id and, while the paper
 * panel is visible, also writes the A4 flag.
 */
using System;
using System.Windows;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Printer of one document type, kept in the local ini where the print code reads it:
    /// [active_printer] &lt;msg id&gt; = printer name; for the sales bill and return also
    /// [active_printer] is_a4 (1 = A4 layout, 0 = receipt printer).
    /// </summary>
    public partial class PrinterSetupWindow : Window
    {
        /// <summary>
        /// Stays MSG_ID_INVALID until ReceiverData sets it; Save uses it as the ini key.
        /// </summary>
        private int mintMsgID = gConst.MSG_ID_INVALID;

        public PrinterSetupWindow()
        {
            try
            {
                InitializeComponent();
                PrinterClass.cboLoadInstalledPrinters(cboPrinter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The document (its message id, the ini key of its printer).
        /// </summary>
        public void ReceiverData(int intMsgID)
        {
            try
            {
                mintMsgID = intMsgID;
                string strPrinterName = gVar.giniLocal.ReadString(gConst.INI_FIELD_ACTIVE_PRINTER, intMsgID.ToString(), "");
                if (strPrinterName.Length <= 0)
                {
                    // An empty ini entry is passed with the document id to
                    // FixOldVersionPrinterName, and its result replaces the name.
                    strPrinterName = ExcelHelper.FixOldVersionPrinterName(intMsgID, strPrinterName);
                }
                cboPrinter.Text = strPrinterName;
                // Both Text and SelectedItem are set; Save reads only SelectedItem and refuses to
                // save while it is null.
                cboPrinter.SelectedItem = strPrinterName;

                if (intMsgID == gConst.MSG_ID_SB || intMsgID == gConst.MSG_ID_SR)
                {
                    spPaper.Visibility = Visibility.Visible;
                    // is_a4 is one key shared by both documents and defaults to 1, so a missing
                    // entry shows A4.
                    bool blnIsA4 = gVar.giniLocal.ReadInt(gConst.INI_FIELD_ACTIVE_PRINTER, gConst.INI_FIELD_IS_A4, 1) == 1;
                    rdobtnA4.IsChecked = blnIsA4;
                    rdobtnPOS.IsChecked = !blnIsA4;
                }
                else
                {
                    spPaper.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboPrinter.SelectedItem == null)
                {
                    cboPrinter.Focus();
                    return;
                }
                gVar.giniLocal.WriteString(gConst.INI_FIELD_ACTIVE_PRINTER, mintMsgID.ToString(), cboPrinter.SelectedItem.ToString());
                // A visible panel means a sales bill or return; for other documents is_a4 is left
                // as it was.
                if (spPaper.Visibility == Visibility.Visible)
                {
                    gVar.giniLocal.WriteInt(gConst.INI_FIELD_ACTIVE_PRINTER, gConst.INI_FIELD_IS_A4, rdobtnA4.IsChecked == true ? 1 : 0);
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
