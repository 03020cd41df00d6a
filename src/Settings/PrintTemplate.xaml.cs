/*
 * Lists each printable document for which ExcelHelper.GetPrintTemplateName returns a file name.
 * Each item's id is that file name and its text is the document label. Edit and Restore both act
 * on the selected row's file name and are enabled by the PrintTemplateEdit right; a double click
 * edits only while Edit is enabled. Restore asks for confirmation with the file name, then
 * overwrites the local copy with the shipped one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Print templates (route 303). The print code uses the copy under
    /// Local\&lt;template folder&gt;\; ExcelHelper.OpenPrintTemplate makes that copy from the shipped
    /// one under Resources\Template\&lt;template folder&gt;\ when missing, backs it up and opens it in
    /// Excel for editing. Restore copies the shipped template over the local copy.
    /// </summary>
    public partial class PrintTemplate : UserControl
    {
        public PrintTemplate()
        {
            try
            {
                InitializeComponent();
                Permission();
                // The documents ExcelHelper.GetPrintTemplateName names a template for.
                List<IDTextClass> lstTemplates = new List<IDTextClass>();
                AddTemplate(lstTemplates, gConst.MSG_ID_QTN, "Quotation");
                AddTemplate(lstTemplates, gConst.MSG_ID_SO, "Sales order");
                AddTemplate(lstTemplates, gConst.MSG_ID_SB, "Bill of sale");
                AddTemplate(lstTemplates, gConst.MSG_ID_PO, "Purchase order");
                AddTemplate(lstTemplates, gConst.MSG_ID_PURCHASE_RECEIPT, "Warehouse receipt");
                // GetPrintTemplateName keys the customer statement by the old Const id (53), not gConst's.
                AddTemplate(lstTemplates, Const.MSG_ID_CUSTOMER_STATEMENT, "Customer statement");
                AddTemplate(lstTemplates, gConst.MSG_ID_SUPPLIER_STATEMENT, "Supplier statement");
                grd.ItemsSource = lstTemplates;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            // Both buttons share the single PrintTemplateEdit right, so a user either gets both or
            // neither.
            bool blnAllowed = MainWindow.IsAllowed(gVar.gUser.PrintTemplateEdit);
            btnEdit.IsEnabled = blnAllowed;
            btnRestore.IsEnabled = blnAllowed;
        }

        private static void AddTemplate(List<IDTextClass> lstTemplates, int intMsgID, string strDocument)
        {
            // Documents for which GetPrintTemplateName returns null get no row, so the grid can
            // hold fewer than the seven entries requested.
            string strFileName = ExcelHelper.GetPrintTemplateName(intMsgID);
            if (strFileName != null)
            {
                lstTemplates.Add(new IDTextClass { id = strFileName, text = strDocument });
            }
        }

        /// <summary>
        /// Returns null when nothing is selected, and each caller treats that as nothing to do.
        /// </summary>
        private string GetSelectedFileName()
        {
            IDTextClass oItem = grd.SelectedItem as IDTextClass;
            return oItem == null ? null : oItem.id;
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFileName = GetSelectedFileName();
                if (strFileName == null) return;
                ExcelHelper.OpenPrintTemplate(strFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the Edit handler, so a double click obeys the same permission as the button.
            if (btnEdit.IsEnabled)
            {
                btnEdit_Click(sender, e);
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strFileName = GetSelectedFileName();
                if (strFileName == null) return;
                string strFolderName = ExcelHelper.GetPrintTemplateFolderName();
                // Both the shipped and the local path are built from the application base
                // directory, the template folder name and the file name.
                string strShipped = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Template\" + strFolderName + @"\" + strFileName;
                // The shipped file is checked first, so a missing source shows message 30104 with
                // the file name and nothing is copied.
                if (!File.Exists(strShipped))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30104") + "\n" + strFileName);
                    return;
                }
                // The confirmation shows only the file name with an empty caption; anything but OK
                // leaves the local copy untouched.
                if (MessageBox.Show(strFileName, "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
                ExcelHelper.CheckAndCreateLocalFolder();
                // CheckAndCreateLocalFolder is called before copying into Local\<folder>\.
                // File.Copy with overwrite true replaces the existing local copy, so edits made to
                // it are lost.
                File.Copy(strShipped, AppDomain.CurrentDomain.BaseDirectory + @"Local\" + strFolderName + @"\" + strFileName, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
