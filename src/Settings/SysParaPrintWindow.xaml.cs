/*
 * Shows each document type's print settings from the shared collection gcolPrintParas in a grid
 * and saves them to sys_para_print. The constructor loads and binds the collection, so grid edits
 * change its items directly. The change handlers keep items consistent: turning fixed rows off
 * clears that item's row count, a typed row count can be copied to every fixed-row item, and an
 * auto-fit choice can be copied to all other items. Saving validates every item and sends one
 * batch of updates. After a successful save, closing the window clears the collection so it is
 * reloaded from the database.
 */
using MySql.Data.MySqlClient;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// SysParaPrintWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SysParaPrintWindow : Window
    {
        /// <summary>
        /// Set only after a save whose ExecuteSQL result equals the item count; Window_Closing
        /// reads it to decide whether to clear the shared collection.
        /// </summary>
        private bool mblnNeedRefreshData = false;
        /// <summary>
        /// False until Window_Loaded, so selection and text events raised while the grid first
        /// binds its values are ignored.
        /// </summary>
        private bool mblnIsLoaded = false;
        /// <summary>
        /// Guards against reentry while the auto-fit value is copied to other items, because those
        /// assignments can raise SelectionChanged on their own combos.
        /// </summary>
        private bool mblnIsChangingAutoFit = false;
        /// <summary>
        /// True only while an auto-fit combo has keyboard focus, so only user-made choices
        /// propagate to other rows.
        /// </summary>
        private bool mblnGotFocusIsAutoFitRowHeight = false;

        public SysParaPrintWindow()
        {
            try
            {
                InitializeComponent();

                Permission();
                MyClass.YesNoClass.LoadToAppResources();
                MyClass.sysFun.LoadSysParaPrint();
                txtTotalRecords.Text = MyClass.gVar.gcolPrintParas.Count.ToString();

                grd.ItemsSource = MyClass.gVar.gcolPrintParas;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Permission()
        {
            try
            {
                // Either flag equal to 1 shows the save button; otherwise the window stays
                // view-only with the save button collapsed.
                if (MyClass.gVar.gUser.IsAdmin==1 || MyClass.gVar.gUser.PrintTemplateEdit==1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one update per item from its current values and aborts the whole save, writing
        /// nothing, on the first item with a missing or non-integer fixed row count.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            
            string strSql = "";
            try
            {
                for(int i=0;i< MyClass.gVar.gcolPrintParas.Count;i++)
                {
                    string strNumberOfRows;
                    string strIsInsertBlankRows = "0";

                    // For items that allow fixed rows, an empty count is an error only when fixed
                    // rows are on; otherwise it is saved as 0. A value such as "007" is normalised
                    // to "7", and the blank-row flag is saved as "1" or "0" only when fixed rows
                    // are on, otherwise forced to "0".
                    if (MyClass.gVar.gcolPrintParas[i].AllowFixRows == 1)
                    {
                        strNumberOfRows = MyClass.gVar.gcolPrintParas[i].NumberOfRows;
                        if (strNumberOfRows.Length <= 0)
                        {
                            if (MyClass.gVar.gcolPrintParas[i].IsFixRows == 1)
                            {
                                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11224") + "\n" + MyClass.gFun.ReadTextFromLanguage("11225") + MyClass.gVar.gcolPrintParas[i].DocTypeName);
                                return;
                            }
                            else
                            {
                                strNumberOfRows = "0";
                            }

                        }
                        int intNumberOfRows;
                        if (!int.TryParse(strNumberOfRows, out intNumberOfRows))
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11224") + "\n" + MyClass.gFun.ReadTextFromLanguage("11225") + MyClass.gVar.gcolPrintParas[i].DocTypeName);
                            return;
                        }
                        strNumberOfRows = intNumberOfRows.ToString();
                        if (MyClass.gVar.gcolPrintParas[i].IsFixRows == 1)
                        {
                            strIsInsertBlankRows = MyClass.gVar.gcolPrintParas[i].IsInsertBlankRows.ToString();
                        }
                    }
                    else
                    {
                        // Items that do not allow fixed rows write back their original row count,
                        // with an empty value saved as 0.
                        strNumberOfRows = MyClass.gVar.gcolPrintParas[i].NumberOfRowsOrginal.ToString();
                        if (strNumberOfRows.Length <= 0)
                        {
                            strNumberOfRows = "0";
                        }
                    }
                    // Statements are joined with ";", so three items give three updates in a
                    // single batch string.
                    if (i>0)
                    {
                        strSql += ";";
                    }

                    strSql += "update sys_para_print set is_fix_rows=" + MyClass.gVar.gcolPrintParas[i].IsFixRows + ",number_of_rows=" + strNumberOfRows + ",is_insert_blank_rows=" + strIsInsertBlankRows + ",is_autofit_row_height=" + MyClass.gVar.gcolPrintParas[i].IsAutoFitRowHeight + " where owner_id=" + MyClass.gVar.gstrOwnerID + " and row_id=" + MyClass.gVar.gcolPrintParas[i].RowID;
                }

                // Success is judged only when the value returned by ExecuteSQL equals the number
                // of items; any other result shows no message and leaves the refresh flag unset.
                if (MyClass.MysqlClass.ExecuteSQL(strSql) == MyClass.gVar.gcolPrintParas.Count)
                {
                    mblnNeedRefreshData = true;

                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014"));
                }
             }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (mblnNeedRefreshData)
            {
                MyClass.gVar.gcolPrintParas.Clear(); //返回前，需清除內存參數，需重新訪問sql數據庫，否則列印口ID不對。
            }

        }

        /// <summary>
        /// Finds the item whose SN equals the combo's Tag. If that item's IsFixRows is now 0, its
        /// row count and blank-row flag are cleared; if it is non-zero, the item is left unchanged.
        /// </summary>
        private void cboIsFixRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsLoaded == false)
                {
                    return;
                }
                var strSN = (sender as ComboBox).Tag.ToString();
                if (strSN == null || strSN.Length <= 0)
                {
                    return;
                }
                // A non-numeric Tag throws here, and the message is shown by the catch.
                int intSN = int.Parse(strSN);
                for (int i = 0; i < MyClass.gVar.gcolPrintParas.Count; i++)
                {
                    if (MyClass.gVar.gcolPrintParas[i].SN == intSN)
                    {
                        if (MyClass.gVar.gcolPrintParas[i].IsFixRows != 0)
                        {
                            break;
                        }
                        else
                        {
                            MyClass.gVar.gcolPrintParas[i].NumberOfRows = "";
                            MyClass.gVar.gcolPrintParas[i].IsInsertBlankRows = 0;
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void txtRows_KeyDown(object sender, KeyEventArgs e)
        {
            // The helper's return value becomes Handled, so a true result suppresses the key.
            e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, 0);
        }

        private void cboIsAutoFitRowHeight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {//選擇自動調整行高
            try
            {
                if (mblnIsLoaded == false)
                {
                    return;
                }
                if(mblnGotFocusIsAutoFitRowHeight==false)
                {
                    return;
                }
                if (mblnIsChangingAutoFit == true)
                {
                    return;
                }

                // Copies only when sync is checked; every item except the sender's own (matched by
                // SN) gets the selected value.
                if (chkSyncAutoFitHeight.IsChecked == true)
                {//如果選擇同步更新
                    var strSN = (sender as ComboBox).Tag; //參數序號
                    if (strSN==null)
                    {
                        return;
                    }
                    int intSN = int.Parse((sender as ComboBox).Tag.ToString());
                    // A null SelectedValue throws here and is reported by the catch before the
                    // guard flag is set.
                    int intAutoFitRowHeight = int.Parse((sender as ComboBox).SelectedValue.ToString());
                    mblnIsChangingAutoFit = true;
                    for (int i = 0; i < MyClass.gVar.gcolPrintParas.Count; i++)
                    {
                        if (MyClass.gVar.gcolPrintParas[i].SN != intSN)
                        {
                            MyClass.gVar.gcolPrintParas[i].IsAutoFitRowHeight = intAutoFitRowHeight;
                        }
                    }
                    mblnIsChangingAutoFit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mblnIsLoaded = true;
        }

        private void cboIsAutoFitRowHeight_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusIsAutoFitRowHeight = false;
        }

        private void cboIsAutoFitRowHeight_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusIsAutoFitRowHeight = true;
        }

        private void txtRows_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                if (mblnIsLoaded == false)
                {
                    return;
                }

                string strDataGridValue=(sender as TextBox).Text;
                if (strDataGridValue.Length <= 0)
                {
                    return;
                }

                // With chkSameRows checked, the typed count goes to every item that both allows
                // and uses fixed rows, including the sender's own; an empty box returns earlier,
                // so clearing one count never clears the others.
                if (chkSameRows.IsChecked == true)
                {//如果選擇行數相同
                    for (int i = 0; i < MyClass.gVar.gcolPrintParas.Count; i++)
                    {
                        if (MyClass.gVar.gcolPrintParas[i].AllowFixRows == 1 && MyClass.gVar.gcolPrintParas[i].IsFixRows == 1)
                        {
                            MyClass.gVar.gcolPrintParas[i].NumberOfRows = strDataGridValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
