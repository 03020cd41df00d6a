/*
 * A dialog for choosing a warehouse and a date and time, which are then handed to
 * InventoryAdjustment.UpdateFlag. The constructor fills the controls first, and a caller may then
 * call ReceiveData to preselect values. On OK the chosen warehouse ID is saved as a per-user
 * default, which ReceiveData reads back the next time no valid ID is passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySql.Data;
using MySql.Data.MySqlClient;

using seltalor.MyClass;

namespace seltalor.Inventory
{
    /// <summary>
    /// Interaction logic for SelectWarehouseDate.xaml
    /// </summary>
    public partial class SelectWarehouseDate : Window
    {
        /// <summary>
        /// Any error during setup is shown in a message box, and the window is still created.
        /// </summary>
        public SelectWarehouseDate()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void InitCtrls()
        {
            try
            {
                dateVoucher.SelectedDate = DateTime.Now;

                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);

                WarehouseClass.cboLoadWarehouse(cboWarehouse, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Tries three sources for the warehouse in turn: the given ID, the stored per-user default
        /// (with "-1" when nothing is stored), and then the second list item. Assigning an ID that
        /// isn't in the list leaves SelectedValue null, and that is what each check tests for.
        /// </summary>
        public void ReceiveData(string strWarehouseID, DateTime oDateTime)
        {
            Boolean IsMin = false;

            try
            {
                cboWarehouse.SelectedValue = strWarehouseID;
                if (cboWarehouse.SelectedValue == null)
                {
                    string strTemp = sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_ADJUSTMENT, "DEFAULT_WAREHOUSE_ID", "-1");

                    cboWarehouse.SelectedValue = strTemp;

                    if (cboWarehouse.SelectedValue == null)
                    {
                        cboWarehouse.SelectedIndex = 1;
                    }
                }

                // A date before 1 January 2000, such as DateTime.MinValue, counts as not given and
                // is replaced by today.
                if (oDateTime < new DateTime(2000,1,1))
                {
                    oDateTime = DateTime.Now;
                    IsMin = true;
                }

                dateVoucher.SelectedDate = oDateTime;

                // With no date given, the time is set to 23:59:59, so it falls on the last second
                // of today.
                if (IsMin)
                {
                    cboHour.SelectedValue = "23";
                    cboMinute.SelectedValue = "59";
                    cboSecond.SelectedValue = "59";
                }
                else
                {
                    // The D2 format turns an hour of 7 into "07", and that text is the value the
                    // combo box looks up.
                    cboHour.SelectedValue = string.Format("{0:D2}", oDateTime.Hour);
                    cboMinute.SelectedValue = string.Format("{0:D2}", oDateTime.Minute);
                    cboSecond.SelectedValue = string.Format("{0:D2}", oDateTime.Second);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks only that the warehouse and date boxes have text, and shows a localized message
        /// for the first one that is empty.
        /// </summary>
        private Boolean IsValid()
        {
            Boolean blnOK = false;

            try
            {
                if (cboWarehouse.Text.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30346"));
                    return false;
                }

                if (dateVoucher.Text.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10981"));
                    return false;
                }

                blnOK = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            return blnOK;
        }
      
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValid())
                {
                    return;
                }

                // The warehouse default is written before the date is built, so it is stored even
                // if building the date fails later.
                string strWarehouseID = cboWarehouse.SelectedValue.ToString();
                string strWarehouseName = cboWarehouse.Text.Trim();

                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_INVENTORY_ADJUSTMENT, "DEFAULT_WAREHOUSE_ID", strWarehouseID);

                int intYear = dateVoucher.SelectedDate.Value.Year;
                int intMonth = dateVoucher.SelectedDate.Value.Month;
                int intDay = dateVoucher.SelectedDate.Value.Day;
                // If a time combo box has no selection, this throws, the catch below shows the
                // message, and the window stays open.
                int intHour = int.Parse(cboHour.SelectedValue.ToString());
                int intMinute = int.Parse(cboMinute.SelectedValue.ToString());
                int intSecond = int.Parse(cboSecond.SelectedValue.ToString());

                // Takes the day from the date picker and the time from the three combo boxes, so a
                // chosen day with 23, 59, 59 gives the last second of that day.
                DateTime dtStart = new DateTime(intYear, intMonth, intDay, intHour, intMinute, intSecond);

                InventoryAdjustment.UpdateFlag(strWarehouseID, strWarehouseName, dtStart);

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
    }
}
