/*
 * Edits the opening stock of one goods spec across the current owner's warehouses and writes the
 * result back into the caller's spec list. ReceiveData must be called after construction: it keeps
 * the caller's collection and index, shows the goods and spec text, and then LoadInitialData
 * builds one editable row per warehouse, filling in rows saved earlier. The quantity and unit-cost
 * text handlers keep each row's Amount equal to quantity times unit cost. Saving copies the rows
 * back and derives the total quantity, the average unit cost and a joined location list for the
 * spec.
 */
using seltalor.MyClass;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsInitialMultiSpecWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsInitialMultiSpecWindow : Window
    {
        /// <summary>
        /// ReceiveData replaces this with the caller's own collection, so what btnSave writes lands
        /// in the caller's objects.
        /// </summary>
        private ObservableCollection<SpecSourceClass> mlstSpecSource = new ObservableCollection<SpecSourceClass>();
        /// <summary>
        /// One row per warehouse, bound to grdInitialStock; btnSave copies these rows into the
        /// selected spec's colInitial.
        /// </summary>
        private ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();
        /// <summary>
        /// Position of the edited spec in mlstSpecSource; ReceiveData sets it and btnSave uses it.
        /// </summary>
        private int mintIndex;
        /// <summary>
        /// Grid column index of the goods location column, shown only when goods locations are
        /// enabled in the system settings.
        /// </summary>
        private static int INDEX_GOODS_LOCATION = 5;

        public GoodsInitialMultiSpecWindow()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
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
                if (gVar.SysPara.EnabledGoodsLocation)
                {
                    grdInitialStock.Columns[INDEX_GOODS_LOCATION].Visibility = Visibility.Visible;
                }
                else
                {
                    grdInitialStock.Columns[INDEX_GOODS_LOCATION].Visibility = Visibility.Collapsed;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Permission()
        {
            try
            {
                // Admins and users with the view-cost right see the columns at positions 3 and 4
                // and the same-cost checkbox; for everyone else they collapse and take no space.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ViewCost == 1)
                {
                    grdInitialStock.Columns[3].Visibility = Visibility.Visible;
                    grdInitialStock.Columns[4].Visibility = Visibility.Visible;
                    chkSameCost.Visibility = Visibility.Visible;

                }
                else
                {
                    grdInitialStock.Columns[3].Visibility = Visibility.Collapsed;
                    grdInitialStock.Columns[4].Visibility = Visibility.Collapsed;
                    chkSameCost.Visibility = Visibility.Collapsed;

                }
                // Without admin, goods-add or goods-edit rights the save button collapses, and
                // since only btnSave writes back, the caller's list is then never changed.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsAdd == 1 || gVar.gUser.GoodsEdit==1)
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int i;
            decimal decStockQty = 0;
            decimal decAvgUnitCost = 0;
            decimal decTotalAmount = 0;
            string strGoodsLocation=null;

            try
            {
                // The spec's saved rows are replaced, not merged, and every warehouse row is
                // copied in, including rows left at zero. This happens before the totals are
                // parsed, so if parsing fails the new rows stay in place, the totals keep their
                // old values and the window stays open.
                mlstSpecSource[mintIndex].colInitial.Clear();

                foreach (InitialClass init in mlstInitial)
                {
                    mlstSpecSource[mintIndex].colInitial.Add(init);
                }

                // A blank or non-numeric InitialQty or Amount makes decimal.Parse throw. Non-null
                // locations are joined with commas: 'A', null, 'B' gives 'A,B', and if all are
                // null the result stays null.
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    decStockQty += decimal.Parse(mlstInitial[i].InitialQty);
                    decTotalAmount += decimal.Parse(mlstInitial[i].Amount);
                    if(null!=mlstInitial[i].GoodsLocation)
                    {
                        if (null != strGoodsLocation) strGoodsLocation +=  ",";
                        strGoodsLocation += mlstInitial[i].GoodsLocation;
                    }
                    
                    
                 
                }

                // Average cost is the total amount over the total quantity: quantities 2 and 3
                // with amounts 10 and 20 give 30 / 5 = 6. A zero total quantity gives 0 instead of
                // dividing by zero.
                if (decStockQty != decimal.Zero)
                {
                    decAvgUnitCost = decTotalAmount / decStockQty;
                }
                else
                {
                    decAvgUnitCost = 0;
                }

                mlstSpecSource[mintIndex].InitialTotalQty = Math.Round(decStockQty, gVar.SysPara.QtyDP).ToString();
                mlstSpecSource[mintIndex].AvgUnitCost = Math.Round(decAvgUnitCost, gVar.SysPara.PriceDP).ToString();
                mlstSpecSource[mintIndex].GoodsAllLocation  = strGoodsLocation;
               

                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// An intOPType of 1 lists only valid warehouses and pre-checks same cost; other values
        /// list all warehouses. If intIndex is outside colSpecSource, the indexing throws and the
        /// message is shown.
        /// </summary>
        public void ReceiveData(int intOPType, ref ObservableCollection<SpecSourceClass> colSpecSource, int intIndex, string strSmallUnitName, string strBrandName, string strGoodsName, string strModel)
        {
            string strSpec = null;

            try
            {

                mlstSpecSource = colSpecSource;
                mintIndex = intIndex;

                txtGoodsCode.Text = colSpecSource[intIndex].GoodsCode;
                txtBrand.Text = strBrandName;
                txtGoodsName.Text = strGoodsName;
                txtModel.Text = strModel;
                // The spec text joins, with '/', the values whose spec IDs are set: 'Red' and 'L'
                // give 'Red/L'. With no spec ID set, the box stays empty.
                if (colSpecSource[intIndex].SpecID1 != null)
                {
                    strSpec = colSpecSource[intIndex].SpecValue1;
                }

                if (colSpecSource[intIndex].SpecID2 != null)
                {
                    if (strSpec != null) strSpec += "/";
                    strSpec += colSpecSource[intIndex].SpecValue2;
                }
                if (colSpecSource[intIndex].SpecID3 != null)
                {
                    if (strSpec != null) strSpec += "/";
                    strSpec += colSpecSource[intIndex].SpecValue3;
                }

                txtSpec.Text = strSpec;

                // This must run after mlstSpecSource is set, because it reads the earlier saved
                // rows through that field.
                LoadInitialData(intOPType, intIndex, strSmallUnitName);

                if (intOPType == 1)
                {
                    chkSameCost.IsChecked = true;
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


        private void LoadInitialData(int intOPType, int intIndex, string strSmallUnitName)
        {
            string strSql, strWarehouseID;
            int i = 0;
            int j;
            MySql.Data.MySqlClient.MySqlDataReader mysqlReader = null;


            try
            {
                MyClass.MysqlClass.CloseCnn();
                mlstInitial.Clear();


                // The query is limited to the owner by a parameter, and reserved warehouses sort
                // first. Each warehouse starts with quantity, unit cost and amount of "0", so
                // later Parse calls find a number.
                strSql = "select * from warehouse " +
                " where owner_id=@owner_id";
                if (intOPType == 1) strSql += " and is_valid=1";

                strSql += " order by is_reserved desc,warehouse_name asc";
                MySql.Data.MySqlClient.MySqlCommand mysqlCommand = new MySql.Data.MySqlClient.MySqlCommand(strSql, MyClass.MysqlClass.Connection);
                mysqlCommand.Parameters.AddWithValue("@owner_id", MyClass.gVar.gstrOwnerID);
                mysqlReader = mysqlCommand.ExecuteReader();
                while (mysqlReader.Read())
                {
                    InitialClass init = new InitialClass();
                    init.WarehouseID = mysqlReader["warehouse_id"].ToString();
                    init.WarehouseName = mysqlReader["warehouse_name"].ToString();
                    init.UnitName = strSmallUnitName;
                    init.InitialQty = "0";
                    init.UnitCost = "0";
                    init.Amount = "0";
                    mlstInitial.Add(init);
                }

                if (null != mysqlReader)
                {
                    if (!mysqlReader.IsClosed) mysqlReader.Close();
                    mysqlReader = null;
                }

                i = 0;




                // Saved rows are matched to the warehouse rows by WarehouseID and copied over,
                // rounded to the configured decimal places; only the first match is filled. A
                // saved row whose warehouse is not listed, such as an invalid one when intOPType
                // is 1, is not shown and is dropped when btnSave replaces colInitial.
                while (i < mlstSpecSource[intIndex].colInitial.Count)
                {

                    strWarehouseID = mlstSpecSource[intIndex].colInitial[i].WarehouseID;
                    for (j = 0; j < mlstInitial.Count; j++)
                    {

                        if (string.Compare(mlstInitial[j].WarehouseID, strWarehouseID) == 0)
                        {
                            mlstInitial[j].InitialQty = Math.Round(decimal.Parse(mlstSpecSource[intIndex].colInitial[i].InitialQty), gVar.SysPara.QtyDP).ToString();
                            mlstInitial[j].UnitCost = Math.Round(decimal.Parse(mlstSpecSource[intIndex].colInitial[i].UnitCost), gVar.SysPara.PriceDP).ToString();
                            mlstInitial[j].Amount = Math.Round(decimal.Parse(mlstSpecSource[intIndex].colInitial[i].Amount), gVar.SysPara.AmountDP).ToString();
                            mlstInitial[j].GoodsLocation = mlstSpecSource[intIndex].colInitial[i].GoodsLocation;
                            break;
                        }
                    }
                    i++;
                }


                // Setting ItemsSource to null first makes the grid rebind even though the same
                // collection instance is assigned again.
                grdInitialStock.ItemsSource = null;
                grdInitialStock.ItemsSource = mlstInitial;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (null != mysqlReader)
                {
                    if (!mysqlReader.IsClosed) mysqlReader.Close();
                    mysqlReader = null;
                }
                MyClass.MysqlClass.CloseCnn();
            }

        }

        /// <summary>
        /// The TextBox Tag holds the row's WarehouseID. Blank input is ignored so Parse does not
        /// throw on it; non-numeric text throws and shows the message.
        /// </summary>
        private void txtUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;

            try
            {
                decimal decUnitCost, decAmount;
                TextBox txtInput;
                txtInput = sender as TextBox;
                string strInput = (sender as TextBox).Text.Trim();
                if (strInput.Length <= 0) return;
                decUnitCost = decimal.Parse(strInput);
                string strWarehouseID = (sender as TextBox).Tag.ToString();


                // With same cost checked, the typed cost goes to every row and each Amount is
                // recomputed, so quantities 2 and 5 at cost 3 give 6 and 15. Otherwise only the
                // matching warehouse's Amount is recomputed from its own quantity.
                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (chkSameCost.IsChecked == true)
                    {
                        decAmount = decimal.Parse(mlstInitial[i].InitialQty) * decUnitCost;
                        mlstInitial[i].UnitCost = decUnitCost.ToString();
                        mlstInitial[i].Amount = decAmount.ToString();
                    }
                    else
                    {
                        if (string.Compare(strWarehouseID, mlstInitial[i].WarehouseID) == 0)
                        {
                            decAmount = decimal.Parse(mlstInitial[i].InitialQty) * decUnitCost;

                            mlstInitial[i].Amount = decAmount.ToString();
                            break;
                        }



                    }


                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtUnitCost_KeyDown(object sender, KeyEventArgs e)
        {
            // When AllowTextBoxDecimal returns true, the key is marked handled and never reaches
            // the box. The allowed decimal places come from the price setting here and from the
            // quantity setting in txtQty_KeyDown.
            e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;

            try
            {
                decimal decInputQty, decUnitCost, decAmount;
                TextBox txtInput;
                txtInput = sender as TextBox;
                string strInput = txtInput.Text.Trim();
                if (strInput.Length <= 0) return;
                decInputQty = decimal.Parse(strInput);
                string strWarehouseID = (sender as TextBox).Tag.ToString();


                // Only the matching row's Amount changes: the typed quantity times its stored unit
                // cost, e.g. 4 × 2.5 = 10. Other rows stay the same even when same cost is
                // checked.
                for (i = 0; i < mlstInitial.Count; i++)
                {

                    if (string.Compare(strWarehouseID, mlstInitial[i].WarehouseID) == 0)
                    {
                        decUnitCost = decimal.Parse(mlstInitial[i].UnitCost);
                        decAmount = decInputQty * decUnitCost;

                        mlstInitial[i].Amount = decAmount.ToString();
                        break;
                    }


                }



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The TextChanged handler ignores blank text, so a blank quantity box is reset to "0" when
        /// it loses focus.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        private void btnAllSameUnitCost_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
