/*
 * Lists the current owner's warehouses in a grid and lets the user add, edit or delete them
 * according to their rights. LoadDataFromDB is the one refresh path: it queries the warehouses,
 * adds a localized status label and sets edit and delete flags for each row. It runs again after
 * the show-invalid checkbox changes, after a dialog sets the refresh flag and after a successful
 * delete. Grid selection keeps the chosen warehouse ID in a field that the double-click handler
 * uses to open the edit window.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Inventory
{
    /// <summary>
    /// WarehouseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WarehouseWindow : Window
    {
        /// <summary>
        /// ID of the selected grid row, kept by grd_SelectionChanged; while it is null, a
        /// double-click does nothing.
        /// </summary>
        private string mstrWarehouseID = null;
        public WarehouseWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();

                // InitCtrls runs first so that the remembered checkbox state decides whether
                // invalid warehouses are loaded.
                LoadDataFromDB();
                Permission();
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

                // The checkbox state is read from the local config under
                // remember/show_disabled_warehouse, with 1 passed as the default.
                if(MyClass.gVar.giniLocalConfig.ReadInt("remember","show_disabled_warehouse",1)==1)
                {
                    chkShowInValidWarehouses.IsChecked = true;
                }
                else
                {
                    chkShowInValidWarehouses.IsChecked =false ;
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

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.WarehouseAdd == 1)
                {
                    btnAddNew.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed, so the button keeps its place in the layout.
                    btnAddNew.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadDataFromDB()
        {
            string strSql = null;

            try
            {
                MyClass.MysqlClass.CloseCnn();

                DataSet ds = new DataSet();


                // The status label is built in SQL from two language texts wrapped by SngQuote.
                // has_right_edit and has_right_delete come back as 0 placeholders and are filled
                // for each row below. With the checkbox unchecked only rows with is_valid = 1 are
                // loaded, and reserved warehouses sort first.
                strSql = "select warehouse.*,  if (is_valid=1," + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10059")) + "," + MyClass.gFun.SngQuote(MyClass.gFun.ReadTextFromLanguage("10060")) + ")  as status_name, 0 as has_right_edit, 0 as has_right_delete  from warehouse " +
                " left join status_def on warehouse.is_valid=status_def.status_id " +
                " where warehouse.owner_id=@owner_id";
                if (chkShowInValidWarehouses.IsChecked == false)
                {
                    strSql += " and is_valid= 1 ";
                }
                strSql += " order by is_reserved desc,warehouse_name asc";
                MySqlDataAdapter mysqlDataAdapter = null;
                MySqlCommand mysqlCommand = new MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                mysqlCommand.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                mysqlDataAdapter = new MySqlDataAdapter(mysqlCommand);
                mysqlDataAdapter.Fill(ds, "ds");

                // Admins may edit every row and delete any non-reserved one; other users need
                // WarehouseEdit and WarehouseDelete, and a reserved row is never deletable. A
                // non-admin with both rights gets edit 1, delete 0 on a reserved row and 1, 1 on a
                // normal one.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    int intEdit = 0;
                    int intDelete = 0;
                    int intIsReserved = int.Parse(ds.Tables[0].Rows[i]["is_reserved"].ToString());

                    if (MyClass.gVar.gUser.IsAdmin == 1)
                    {
                        intEdit = 1;
                        if (intIsReserved == 0) intDelete = 1;
                    }
                    else
                    {
                        if (MyClass.gVar.gUser.WarehouseEdit == 1)
                        {
                            intEdit = 1;
                        }
                        if (MyClass.gVar.gUser.WarehouseDelete == 1 && intIsReserved == 0)
                        {
                            intDelete = 1;
                        }
                    }
                    ds.Tables[0].Rows[i]["has_right_edit"] = intEdit;
                    ds.Tables[0].Rows[i]["has_right_delete"] = intDelete;


                }
                // Grid items are DataRowView objects from this view, and the total shows the
                // loaded row count, which follows the invalid-warehouse filter.
                grd.ItemsSource = ds.Tables[0].DefaultView;


                txtTotal.Text = ds.Tables[0].Rows.Count.ToString();




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }

        }


        private void ShowEdit(string strID)
        {
            // The flag is cleared before the modal edit window opens, so the list reloads only if
            // the flag is true after the dialog closes.
            MyClass.gVar.NeedRefreshWarehouse = false;
            try
            {
                WarehouseEditWindow winEdit = new WarehouseEditWindow();
                winEdit.Owner = Window.GetWindow(this);
                winEdit.PassParameters(MyClass.gConst.OP_TYPE_EDIT, strID);
                winEdit.ShowDialog();
                if (MyClass.gVar.NeedRefreshWarehouse)
                {
                    LoadDataFromDB();
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void imgEdit_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The image Tag carries the warehouse ID of its row.
            string strID = (sender as Image).Tag.ToString();
            ShowEdit(strID);
        }

        private void imgDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                MyClass.MysqlClass.CloseCnn();

                string strID = (sender as Image).Tag.ToString();

                // Deletion stops with a message if the warehouse is reserved or WarehouseClass
                // reports it as in use. Otherwise it asks for OK, and only a successful
                // DeleteWarehouse reloads the list and shows the success text.
                if (MyClass.MysqlClass.ExistedData("select * from warehouse where warehouse_id=" + strID + " and is_reserved=1 "))
                {
                    MessageBox.Show( MyClass.gFun.ReadTextFromLanguage("30302"));
                    return;
                }

                if (MyClass.WarehouseClass.WarehouseIsUsed(strID))
                {
                    MessageBox.Show( MyClass.gFun.ReadTextFromLanguage("30303"));
                    return;
                }



                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30020"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (MyClass.DeleteClass.DeleteWarehouse(strID))
                    {
                        LoadDataFromDB();
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30018"));
                    }


                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MyClass.MysqlClass.CloseCnn();
            }
        }

        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            MyClass.gVar.NeedRefreshWarehouse = false;
            WarehouseEditWindow winEdit = new WarehouseEditWindow();
            winEdit.Owner = Window.GetWindow(this);
            winEdit.PassParameters(MyClass.gConst.OP_TYPE_ADD, null);
            winEdit.ShowDialog();
            if (MyClass.gVar.NeedRefreshWarehouse)
            {
                LoadDataFromDB();
            }
        }

        private void chkShowInValidWarehouses_Checked(object sender, RoutedEventArgs e)
        {
            // grd stays null until InitializeComponent has created it, so a checkbox change before
            // then neither loads nor stores anything. After that, the list reloads and the choice
            // is saved in the local config.
            if(grd!=null)
            {
                LoadDataFromDB();
                MyClass.gVar.giniLocalConfig.WriteInt("remember", "show_disabled_warehouse", 1);
            }
        }

        private void chkShowInValidWarehouses_Unchecked(object sender, RoutedEventArgs e)
        {
            if (grd != null)
            {
                LoadDataFromDB();
                // Same as the Checked handler, but stores 0.
                MyClass.gVar.giniLocalConfig.WriteInt("remember", "show_disabled_warehouse", 0);
            }
        }

        /// <summary>
        /// The result depends only on the user's admin and warehouse-edit flags; strID and
        /// blnShowMsg do not change it, and it returns false if reading the flags throws.
        /// </summary>
        private bool HasRightModify(string strID, bool blnShowMsg = true)
        {
            bool blnHasRight = false;

            try
            {
                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.WarehouseEdit == 1)
                {
                    blnHasRight = true;
                }
                else
                {
                    blnHasRight = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnHasRight;
        }

        private void grd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the ID saved when the selection last changed and opens the editor only when
                // HasRightModify allows it.
                if (mstrWarehouseID == null) return;
                if (!HasRightModify(mstrWarehouseID)) return;
                ShowEdit(mstrWarehouseID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        private void grd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // An open copy tooltip is closed whenever the selection changes, as it is on mouse
                // leave.
                MyClass.gVar.SmallTooltip.IsOpen = false;

                if(grd.SelectedItem!=null)
                {
                    DataRowView drv = (DataRowView)grd.SelectedItem;
                    mstrWarehouseID = drv.Row["warehouse_id"].ToString();
                }
                else
                {
                    mstrWarehouseID = null;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                e.Handled = true;
                MyClass.gVar.SmallTooltip.IsOpen = false;

                DataGridCellInfo currentCellInfo = grd.CurrentCell;

                // Nothing is copied when there is no current cell, when the cell is in the first
                // displayed column, or when its text is empty. The content is cast to TextBlock,
                // so a cell with other content throws and shows the message.
                if (currentCellInfo.Column == null) return;

                FrameworkElement cellFrameworkElement = currentCellInfo.Column.GetCellContent(currentCellInfo.Item);

                if (currentCellInfo.Column.DisplayIndex > 0)
                {
                    string copiedText = ((TextBlock)cellFrameworkElement).Text;
                    if (copiedText.Length > 0)
                    {
                        MyClass.sysFun.CopyAndShowTooltip(copiedText);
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
