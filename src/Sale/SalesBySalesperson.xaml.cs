/*
 * A WPF control lists each salesperson of the current owner with their currency-converted sales
 * total for a chosen date range, and lets the user export the list or open an invoice list for one
 * person. The constructor sets the range to the first of this month through today, applies the
 * export permission, hides the grid, then raises Search itself so data loads at once.
 * LoadDataFromDB fills mcol, which the grid binds to and the export reads. Selection changes keep
 * the chosen employee in mstrEmployeeID, so a double-click or a row image can open the detail tab
 * with the same dates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System.Windows.Threading;
using System.Data.Common;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for SalesBySalesperson.xaml
    /// </summary>
    public partial class SalesBySalesperson : UserControl
    {
        /// <summary>
        /// Rows of the last search, numbered from 1, shared by the grid and the export; cleared at
        /// the start of every load and again if the load fails.
        /// </summary>
        ObservableCollection<SalesPerformanceClass> mcol = new ObservableCollection<SalesPerformanceClass>();
        /// <summary>
        /// EmployeeID of the selected row, or null when nothing is selected; a double-click does
        /// nothing while it is null.
        /// </summary>
        string mstrEmployeeID = null;

        public SalesBySalesperson()
        {
            try
            {
                InitializeComponent();

                MysqlClass.CloseCnn(false);//This is needed

                InitCtrls();
                Permission();
                SetVisible(false);
                // Raising Click runs btnSearch_Click, so the first load gets the same disabled
                // button and wait cursor as a user search.
                btnSearch.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));//Load data
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The grid and bottom panel are shown or hidden together; they stay collapsed until a load
        /// succeeds, and after a later failed load they stay visible over the now empty collection.
        /// </summary>
        private void SetVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Visibility = Visibility.Visible;
                    spBottom.Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Visibility = Visibility.Collapsed;
                    spBottom.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Permission()
        {
            try
            {
                // Either flag equal to 1 shows Export; any other value hides it.
                if (gVar.gUser.SalesPerformanceExport == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnExport.Visibility = Visibility.Visible;
                }
                else
                {
                    btnExport.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
            try
            {
                // AddDays(1 - Day) steps back to day 1 of the month, e.g. on the 15th it adds -14.
                dateFrom.SelectedDate = DateTime.Now.AddDays(1 - DateTime.Now.Day);
                dateTo.SelectedDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled and the cursor stays busy until finally, which
                // restores both even when loading throws.
                btnSearch.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnSearch.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string dteFrom = null;
            string dteTo = null;

            try
            {
                // Exports only after a load has produced rows; mcol holds the last successful
                // search, and is emptied when a search fails.
                if (mcol.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30022"));
                    return;
                }

                btnExport.IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;

                // An empty picker leaves its string null, and null is passed to the export as is.
                if (dateFrom.SelectedDate != null)
                {
                    dteFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate != null)
                {
                    dteTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }
                // The total is taken from the on-screen text, so the exported total matches what
                // the user sees.
                ExcelHelper.ExportSalesPerformance(mcol, dteFrom, dteTo, txtTotalAmount.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnExport.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void OpenTab(object sender, RoutedEventArgs e, int intMsgID)
        {
            // The hosting window must be a MainWindow; any other window makes this cast throw.
            MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, intMsgID, -1, null, null, null, null, null, null);
        }

        private void grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Closes the shared tooltip so it does not linger once the pointer leaves the grid.
            gVar.SmallTooltip.IsOpen = false;
        }


        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mstrEmployeeID == null)
                {
                    return;
                }
                ViewDetail(sender, e, mstrEmployeeID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds one grouped query per call, fills mcol and the footer, and shows the grid. By
        /// default it first calls CloseCnn(false), as the constructor does.
        /// </summary>
        private void LoadDataFromDB(bool blnNeedCloseCnn = true)
        {
            string strSQL;
            string strWhere = "";
            MySqlDataReader Reader = null;
            int intSN;
            decimal dblTotalAmount;
            decimal dblAmount;
            // The footer total is summed from each row's already rounded amount, so it equals the
            // sum of the displayed rows rather than a separately rounded grand total.
            dblTotalAmount = 0;

            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }

                // Clearing before the query means a failed search never shows or exports the rows
                // of an earlier search.
                mcol.Clear();

                strSQL = "SELECT distinct sales_id,employee.fullname, sum(sb.total_amount_after_discount*sb.ex_rate) as total_pri ";
                strSQL = strSQL + " FROM employee left join sb on employee.row_id=sb.sales_id ";
                strSQL = strSQL + " where employee.owner_id=@owner_id and employee.is_salesperson=1 ";

                // strWhere starts empty and each piece begins with " and", because it is appended
                // after the fixed WHERE clause; a missing picker drops that bound.
                if (dateFrom.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and sb.voucher_date>=@date_from";
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    strWhere = strWhere + " and sb.voucher_date<=@date_to";
                }

                if (strWhere.Length > 0)
                {
                    strSQL += strWhere;
                }
                // Rows come back one per sales_id, highest total first, so SN 1 is the top seller.
                strSQL += " group by sales_id order by total_pri desc";

                MySqlCommand Cmd = new MySqlCommand(strSQL, MysqlClass.Connection);
                Cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // Each parameter is added under the same HasValue test as its clause, so every
                // placeholder in the SQL has exactly one value.
                if (dateFrom.SelectedDate.HasValue)
                {
                    Cmd.Parameters.AddWithValue("@date_from", gFun.FormatDateTime(dateFrom.SelectedDate.Value, false, false));
                }
                if (dateTo.SelectedDate.HasValue)
                {
                    Cmd.Parameters.AddWithValue("@date_to", gFun.FormatDateTime(dateTo.SelectedDate.Value, true, false));
                }
                Cmd.CommandTimeout = gConst.TIMEOUT_CMD;//100s.
                Reader = Cmd.ExecuteReader();
                // SN follows the order the database returns, i.e. descending total.
                intSN = 1;

                while (Reader.Read())
                {
                    SalesPerformanceClass oitem = new SalesPerformanceClass();
                    oitem.SN = intSN.ToString();
                    oitem.EmployeeID = Reader["sales_id"].ToString();
                    oitem.EmployeeName = Reader["fullname"].ToString();

                    // total_pri is null for a salesperson with no matching vouchers: shown as 0.
                    dblAmount = Reader["total_pri"] == DBNull.Value ? 0 : gFun.MyRound(decimal.Parse(Reader["total_pri"].ToString()), gVar.SysPara.AmountDP);
                    oitem.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    // SalesAmount holds formatted text for display; the decimal dblAmount is what
                    // goes into the total.
                    oitem.SalesAmount = gFun.Thousands(dblAmount, gVar.SysPara.AmountDP);
                    dblTotalAmount = dblTotalAmount + dblAmount;

                    mcol.Add(oitem);
                    intSN++;
                }

                // The same collection is bound each time; because it is observable, the grid also
                // reflects the Clear and Add calls.
                grd.ItemsSource = mcol;

                txtTotalRecords.Text = mcol.Count.ToString();
                txtCurrencyCodeTotal.Text = gVar.PrimaryCurrency.CurrencyCode;
                // The symbol is prefixed here, while the code is shown in its own field.
                txtTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol + gFun.Thousands(dblTotalAmount, gVar.SysPara.AmountDP);

                SetVisible(true);
            }
            catch (Exception ex)
            {
                // A failed search leaves no rows, so export does not write a partly read result.
                mcol.Clear();
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reader is still null if the failure happened before ExecuteReader; otherwise it
                // is closed here so the connection is free for the next command.
                if (Reader != null)
                {
                    if (!Reader.IsClosed)
                    {
                        Reader.Close();
                    }
                    Reader = null;
                }
            }
        }

        /// <summary>
        /// Opens the invoice list tab filtered to one employee, with the date range formatted the
        /// same way as in the export; an empty picker is passed as null.
        /// </summary>
        private void ViewDetail(object sender, MouseButtonEventArgs e, string strEmployeeID)
        {
            string dteFrom = null;
            string dteTo = null;

            try
            {
                if (dateFrom.SelectedDate != null)
                {
                    dteFrom = gFun.FormatDate(dateFrom.SelectedDate.Value);
                }
                if (dateTo.SelectedDate != null)
                {
                    dteTo = gFun.FormatDate(dateTo.SelectedDate.Value);
                }

                MainWindow mainWindow = (MainWindow)System.Windows.Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, gConst.MSG_ID_INVOICE_LIST, -1, strEmployeeID, dteFrom, dteTo, null, null,null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The row image carries the employee ID in its Tag; an image without a Tag is
                // ignored.
                if ((sender as Image).Tag == null)
                {
                    return;
                }
                string strEmployeeID = (sender as Image).Tag.ToString();
                ViewDetail(sender, e, strEmployeeID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Copies the clicked cell of grd through the shared helper.
            sysFun.CopyGridCell(e, grd);
        }

        private void grd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Any selection change also closes the shared tooltip, then records the selected
                // EmployeeID or clears it.
                gVar.SmallTooltip.IsOpen = false;
                if (grd.SelectedItem != null)
                {
                    SalesPerformanceClass oitem = (SalesPerformanceClass)grd.SelectedItem;
                    mstrEmployeeID = oitem.EmployeeID;
                }
                else
                {
                    mstrEmployeeID = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
