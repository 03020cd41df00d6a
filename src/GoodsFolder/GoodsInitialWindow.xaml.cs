/*
 * Edits a product's opening stock for each warehouse of the current owner and saves it to the
 * database in one transaction. After construction, the caller must invoke ReceiveData with a
 * product id. That call fills the header boxes and builds a static list with one row per
 * warehouse, overlaid with any saved opening figures, and binds the list to the grid. Text-change
 * handlers keep each row's amount equal to quantity times unit cost as the user types. Save
 * upserts one goods_initial row per warehouse, then writes the summed totals onto the goods
 * record.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System.ComponentModel;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// A bindable row holding an id, a name and a checked flag; each setter stores the value first
    /// and only then raises PropertyChanged with the property's name.
    /// </summary>
    public class SpecTypeClass
    {
        private string mstrSpecTypeID;
        private string mstrSpecTypeName;
        private bool mblnIsChecked;

        /// <summary>
        /// Raised by every setter below; the null check in each setter means nothing is raised
        /// while no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public string SpecTypeID
        {
            set
            {
                mstrSpecTypeID = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SpecTypeID"));
            }
            get
            {
                return mstrSpecTypeID;
            }
        }
        public string SpecTypeName
        {
            set
            {
                mstrSpecTypeName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SpecTypeName"));
            }
            get
            {
                return mstrSpecTypeName;
            }
        }
        public bool IsChecked
        {
            set
            {
                mblnIsChecked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
            get
            {
                return mblnIsChecked;
            }
        }
    }

    /// <summary>
    /// GoodsInitialWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsInitialWindow : Window
    {
        /// <summary>
        /// Static, so one list is shared by every instance of this window; LoadInitialDataFromDB
        /// clears and refills it and the grid is bound to it.
        /// </summary>
        private static ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();
        /// <summary>
        /// Set by ReceiveData and reused by btnSave_Click to build its SQL, so ReceiveData must run
        /// before saving.
        /// </summary>
        private static string mstrGoodsID = null;
        /// <summary>
        /// InitializeComponent must come first because InitCtrls and Permission change grid columns
        /// and buttons that it creates; any failure is shown in a message box instead of being
        /// thrown.
        /// </summary>
        public GoodsInitialWindow()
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
        /// <summary>
        /// Shows grid column 5 and picks the location-aware title only when goods locations are
        /// enabled; otherwise that column is collapsed.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                if (gVar.SysPara.EnabledGoodsLocation == true)
                {
                    this.Title = gFun.ReadTextFromLanguage("10626");
                    this.grdInitialStock.Columns[5].Visibility = Visibility.Visible;
                }
                else
                {
                    this.Title = gFun.ReadTextFromLanguage("10043");
                    this.grdInitialStock.Columns[5].Visibility = Visibility.Collapsed;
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
        /// <summary>
        /// Cost columns 3 and 4 and the same-cost checkbox appear only for admins or users with
        /// ViewCost; the Save button appears for admins or users with GoodsAdd or GoodsEdit.
        /// </summary>
        private void Permission()
        {
            try
            {
                if ((gVar.gUser.IsAdmin == 1) || (gVar.gUser.ViewCost == 1))
                {
                    grdInitialStock.Columns[3].Visibility = Visibility.Visible;
                    grdInitialStock.Columns[4].Visibility = Visibility.Visible;
                    this.chkSameCost.Visibility = Visibility.Visible;
                }
                else
                {
                    grdInitialStock.Columns[3].Visibility = Visibility.Collapsed;
                    grdInitialStock.Columns[4].Visibility = Visibility.Collapsed;
                    this.chkSameCost.Visibility = Visibility.Collapsed;
                }

                if ((gVar.gUser.IsAdmin == 1) ||
                     (gVar.gUser.GoodsAdd == 1) ||
                     (gVar.gUser.GoodsEdit == 1))
                {
                    this.btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes every row inside one transaction, and a zero-row result from any statement aborts
        /// all of it. For each warehouse it updates the existing goods_initial row or inserts a new
        /// one, then stores the totals on goods. Commit or rollback is decided only in the finally
        /// block.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            int i;
            string strSQLExisted, strSQL;
            decimal dclInitalQty = 0, dclInitialUnitCost=0, dclInitialAmount=0;
            MySqlCommand myCommand;
            // Used in finally only if blnBeginTrans was set, so an exception thrown before
            // BeginTransaction skips both commit and rollback.
            MySqlTransaction myTrans = null;
            bool blnBeginTrans = false, blnTransOK = false;
            // Keeps the last assigned value across iterations; it is assigned only when locations
            // are enabled, so otherwise the empty string is passed.
            string strLocation="";
            try
            {
                MysqlClass.CloseCnn();

                myTrans = MysqlClass.Connection.BeginTransaction();
                blnBeginTrans = true;

                myCommand = new MySqlCommand();
                myCommand.Connection = MysqlClass.Connection;
                myCommand.Transaction = myTrans;

                for (i = 0; i < mlstInitial.Count; i++)
                {
                    if (gVar.SysPara.EnabledGoodsLocation == true)
                    {
                        strLocation = mlstInitial[i].GoodsLocation;
                        // A null location is stored as an empty string.
                        if (strLocation == null)
                            strLocation = "";
                    }
                    // The goods and warehouse ids are concatenated into the SQL text; a non-empty
                    // row_id means an opening row already exists for this pair.
                    strSQL = "select row_id from goods_initial where goods_id=" + mstrGoodsID + " and warehouse_id=" + mlstInitial[i].WarehouseID;
                    strSQLExisted=MysqlClass.GetOneFieldValue(strSQL);

                    if ((strSQLExisted != null) && (strSQLExisted.Length > 0))
                    {
                        // The same @initial_qty value is written to both initial_qty and
                        // initial_qty_small_unit.
                        strSQL = "update goods_initial set initial_qty=@initial_qty,initial_qty_small_unit=@initial_qty"
                                                        + ",initial_unit_cost=@unit_cost"
                                                        + ",initial_amount=@amount";
                        if (gVar.SysPara.EnabledGoodsLocation == true)
                            strSQL += ",location=@location";
                        strSQL += " where row_id=" + strSQLExisted;
                    }
                    else
                    {
                        // owner_id, goods_id and warehouse_id are concatenated into the text,
                        // while the figures go through parameters.
                        strSQL = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount";
                        if (gVar.SysPara.EnabledGoodsLocation == true)
                            strSQL += ",location";
                        strSQL += ") values(" + gVar.gstrOwnerID
                                          + "," + mstrGoodsID
                                          + "," + mlstInitial[i].WarehouseID
                                          + ",@initial_qty"
                                          + ",@initial_qty"
                                          + ",@unit_cost"
                                          + ",@amount";
                        if (gVar.SysPara.EnabledGoodsLocation == true)
                            strSQL += ",@location";
                        strSQL += ")";
                    }

                    myCommand.CommandText = strSQL;
                    // Parameters are cleared because the command object is reused for every row.
                    // @location is always added, even when the SQL text has no location
                    // placeholder.
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.AddWithValue("@initial_qty", mlstInitial[i].InitialQty);
                    myCommand.Parameters.AddWithValue("@unit_cost", mlstInitial[i].UnitCost);
                    myCommand.Parameters.AddWithValue("@amount", mlstInitial[i].Amount);
                    myCommand.Parameters.AddWithValue("@location", strLocation);
                    // Returning here leaves blnTransOK false, so finally rolls back every row
                    // already written in this transaction.
                    if (myCommand.ExecuteNonQuery() <= 0)
                        return;

                    // These string values are parsed after the write, so a row that cannot be
                    // parsed throws and the whole save is rolled back.
                    dclInitalQty += decimal.Parse(mlstInitial[i].InitialQty);
                    dclInitialAmount += decimal.Parse(mlstInitial[i].Amount);
                }
                // The overall unit cost is total amount divided by total quantity, e.g. rows (qty
                // 2, amount 10) and (qty 3, amount 20) give qty 5, amount 30 and cost 6. A zero
                // total quantity gives cost 0 instead of dividing by zero.
                if (dclInitalQty != 0)
                    dclInitialUnitCost = dclInitialAmount / dclInitalQty;
                else
                    dclInitialUnitCost = 0;

                // Invariant-culture formatting keeps a period as the decimal separator in the SQL
                // text whatever the user's locale is.
                strSQL = "update goods set " +
                                                        "	initial_qty=" + dclInitalQty.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                                        ",initial_unit_cost=" + dclInitialUnitCost.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                                        ",initial_amount=" + dclInitialAmount.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                                        " where goods_id=" + mstrGoodsID;
                myCommand.CommandText = strSQL;
                // If no goods row matches, this returns with blnTransOK false and the whole
                // transaction is rolled back.
                if (myCommand.ExecuteNonQuery() <= 0)
                    return;

                blnTransOK = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success, after an early return and after an exception alike; only a
                // fully completed loop plus goods update commits, sets the refresh flag and shows
                // the success message.
                if (blnBeginTrans == true)
                {
                    if (blnTransOK == true)
                    {
                        myTrans.Commit();
                        gVar.NeedRefreshGoods_Goods = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                    }
                    else
                        myTrans.Rollback();
                }

                MysqlClass.CloseCnn();
            }
        }
        /// <summary>
        /// Entry point called after construction: remembers the product id, fills the read-only
        /// header fields, then loads the per-warehouse grid.
        /// </summary>
        public void ReceiveData(string strGoodsID)
        {
            string strSmallUnitName = "";
            MySqlDataReader myReader = null;
            try
            {
                MysqlClass.CloseCnn();
                mstrGoodsID = strGoodsID;

                // The inner join on unit returns nothing when the product's small unit is missing,
                // and in that case the header stays blank and the unit name stays empty. The brand
                // left join can yield DBNull, which ToString turns into an empty string.
                myReader = (new MySqlCommand("select goods_code,goods_name,model,spec,unit.unit_name "
                                        + ",brand.brand_name from goods "
                                        + " inner join unit on unit.unit_id=goods.small_unit_id "
                                        + " left join brand on brand.brand_id=goods.brand_id "
                                        + " where goods_id=" + strGoodsID, MysqlClass.Connection)).ExecuteReader();
                if (myReader.Read())
                {
                    this.txtGoodsCode.Text = myReader["goods_code"].ToString();
                    this.txtBrand.Text = myReader["brand_name"].ToString();
                    this.txtGoodsName.Text = myReader["goods_name"].ToString();
                    this.txtModel.Text = myReader["model"].ToString();
                    this.txtSpec.Text = myReader["spec"].ToString();
                    strSmallUnitName = myReader["unit_name"].ToString();
                }
                // The reader is closed before LoadInitialDataFromDB because that method runs new
                // commands on the same connection.
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                        myReader.Close();
                    myReader = null;
                }
                LoadInitialDataFromDB(strGoodsID, strSmallUnitName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                        myReader.Close();
                    myReader = null;
                }

                MysqlClass.CloseCnn();
            }
        }
        /// <summary>
        /// Works in two passes. The first builds a zero-filled row for every warehouse of the
        /// owner, with reserved warehouses first and the rest by name. The second overwrites the
        /// matching rows with saved goods_initial figures, rounded to the system's quantity, price
        /// and amount decimal places.
        /// </summary>
        private void LoadInitialDataFromDB(string strGoodsID, string strSmallUnitName)
        {
            string strWarehouseID;
            int iRow = 0;
            MySqlDataReader myReader = null;
            try
            {
                MysqlClass.CloseCnn();

                mlstInitial.Clear();
                myReader = (new MySqlCommand("select * from warehouse "
                                    + " where owner_id=" + gVar.gstrOwnerID
                                        + " order by is_reserved desc,warehouse_name asc", MysqlClass.Connection)).ExecuteReader();
                while (myReader.Read())
                {
                    InitialClass iniData = new InitialClass();
                    iniData.WarehouseID = myReader["warehouse_id"].ToString();
                    iniData.WarehouseName = myReader["warehouse_name"].ToString();
                    iniData.UnitName = strSmallUnitName;
                    iniData.InitialQty = "0";
                    iniData.UnitCost = "0";
                    iniData.Amount = "0";
                    mlstInitial.Add(iniData);
                }
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                        myReader.Close();
                    myReader = null;
                }

                myReader = (new MySqlCommand("select *  from goods_initial  "
                                        + " where goods_id=" + strGoodsID + " order by warehouse_id", MysqlClass.Connection)).ExecuteReader();
                // Each saved row is matched to the list by warehouse id with a linear search;
                // saved rows for warehouses not in the list are ignored.
                while (myReader.Read())
                {
                    strWarehouseID = myReader["warehouse_id"].ToString();
                    iRow = 0;
                    while (iRow < mlstInitial.Count)
                    {
                        if (string.Compare(mlstInitial[iRow].WarehouseID, strWarehouseID) == 0)
                        {
                            mlstInitial[iRow].InitialQty = Math.Round(decimal.Parse(myReader["initial_qty"].ToString()), gVar.SysPara.QtyDP).ToString();
                            mlstInitial[iRow].UnitCost = Math.Round(decimal.Parse(myReader["initial_unit_cost"].ToString()), gVar.SysPara.PriceDP).ToString();
                            mlstInitial[iRow].Amount = Math.Round(decimal.Parse(myReader["initial_amount"].ToString()), gVar.SysPara.AmountDP).ToString();
                            mlstInitial[iRow].GoodsLocation = myReader["location"].ToString();
                            break;
                        }
                        iRow++;

                    }
                }
                // The first reader must be closed before the second command runs, and this closes
                // the second one before rebinding.
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                        myReader.Close();
                    myReader = null;
                }

                // The ItemsSource is first set to null so the grid rebinds to the same collection
                // instance.
                this.grdInitialStock.ItemsSource = null;
                this.grdInitialStock.ItemsSource = mlstInitial;
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (myReader.IsClosed == false)
                        myReader.Close();
                    myReader = null;
                }

                MysqlClass.CloseCnn();
            }
        }

        /// <summary>
        /// The sender's Tag holds the row's warehouse id. When chkSameCost is checked, every row
        /// receives this cost text and has its amount recomputed. Otherwise only the matching row's
        /// Amount is set; its UnitCost is not assigned here. For example, qty 4 with cost 2.5 gives
        /// amount 10.0.
        /// </summary>
        private void txtUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            try
            {
                decimal decQty, decUnitCost, decAmount;
                TextBox txtbox = sender as TextBox;
                string strTxt = txtbox.Text.Trim();
                // Blank text changes nothing, so a cleared box leaves the previous amount in
                // place.
                if (strTxt.Length <= 0)
                    return;

                // Text that cannot be parsed throws, and the catch shows the message without
                // changing any row.
                decUnitCost = decimal.Parse(strTxt);
                string strWarehouseID = txtbox.Tag.ToString();

                i = 0;
                while (i < mlstInitial.Count)
                {
                    if (this.chkSameCost.IsChecked == true)
                    {
                        decQty = decimal.Parse(mlstInitial[i].InitialQty);
                        mlstInitial[i].UnitCost = strTxt;
                        decAmount = decQty * decUnitCost;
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
                    i++;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Whatever AllowTextBoxDecimal returns becomes Handled, so a true result stops the key
        /// from reaching the box; the price decimal places are passed.
        /// </summary>
        private void txtUnitCost_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        /// <summary>
        /// Same filter as the cost box, but it is given the quantity decimal places.
        /// </summary>
        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }


        /// <summary>
        /// Recomputes only the row whose warehouse id matches the sender's Tag, using that row's
        /// stored UnitCost, e.g. qty 3 with cost 1.5 gives amount 4.5.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int i = 0;
            try
            {
                decimal decQty, decUnitCost, decAmount;
                TextBox txtbox = sender as TextBox;
                string strTxt = txtbox.Text.Trim();
                if (strTxt.Length <= 0)
                    return;

                decQty = decimal.Parse(strTxt);
                string strWarehouseID = txtbox.Tag.ToString();

                i = 0;
                while (i < mlstInitial.Count)
                {
                    if (string.Compare(strWarehouseID, mlstInitial[i].WarehouseID) == 0)
                    {
                        decUnitCost = decimal.Parse(mlstInitial[i].UnitCost);
                        decAmount = decQty * decUnitCost;

                        mlstInitial[i].Amount = decAmount.ToString();
                        break;
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A blank quantity becomes "0" on leaving the box, which keeps the later decimal.Parse
        /// calls in the cost handler and in Save from failing on empty text.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtbox = sender as TextBox;
            if (txtbox.Text.Trim().Length <= 0)
                txtbox.Text = "0";
        }
    }
}
