/*
 * A WPF dialog for changing how much existing stock one sales-order line occupies, for a row of a
 * collection of purchase-to-sales-order rows that the caller shares with it. The caller must call
 * ReceiveData with the collection and index before the user saves; ReceiveData keeps both and
 * fills the text boxes. Saving checks the entered quantity against available stock, writes it to
 * so_detail, and, if any row was updated, recalculates the row's unpurchased and this-time
 * purchase quantities in place. Because the collection is the caller's own object, its view sees
 * those changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    /// <summary>
    /// ModifyOccupiedQty.xaml 的互動邏輯
    /// </summary>
    public partial class ModifyOccupiedQty : Window
    {
        /// <summary>
        /// Stays -1 until ReceiveData runs. Saving before that fails, and the exception message is
        /// shown.
        /// </summary>
        private int mintIndex = -1;
        private ObservableCollection<PurchaseToSOClass> mcol;
        public ModifyOccupiedQty()
        {
            try
            {
                InitializeComponent();
                Permission();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs after InitializeComponent because the brand, model and spec panels exist only once
        /// the XAML is loaded.
        /// </summary>
        private void Permission()
        {
            if (!gVar.SysPara.EnabledBrand)
            {
                spBrand.Visibility = Visibility.Collapsed;
            }
            if (!gVar.SysPara.EnabledModel)
            {
                spModel.Visibility = Visibility.Collapsed;
            }
            if (!gVar.SysPara.EnabledSpec)
            {
                spSpec.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 接收傳遞過來來的值
        /// </summary>
        /// <param name="col">傳遞過來的集合</param>
        /// <param name="intIndex">列表索引</param>
        public void ReceiveData(ObservableCollection<PurchaseToSOClass> col, int intIndex)
        {
            try
            {
                mcol = col;
                mintIndex = intIndex;

                // mcol and mintIndex are already set at this point. If intIndex is out of range,
                // the exception is caught and shown, and the remaining boxes stay empty.
                txtGoodsCode.Text = col[intIndex].GoodsCode;
                txtBrand.Text = col[intIndex].BrandName;
                txtGoodsName.Text = col[intIndex].GoodsName;
                txtModel.Text = col[intIndex].Model;
                txtSpec.Text = col[intIndex].Spec;
                txtOrderQty.Text = col[intIndex].OrderQty.ToString();
                txtPurchaedQty.Text = col[intIndex].PurchasedQty.ToString();
                txtUnpurchasedQty.Text = col[intIndex].UnpurchasedQty.ToString();
                txtInventory.Text = col[intIndex].Inventory.ToString();
                txtUnitName.Text = col[intIndex].UnitName.ToString();
                txtUseInventoryQty.Text = col[intIndex].UseInventoryQTY.ToString();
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtUseInventoryQty.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30209"));
                    return;
                }

                string strCurInventoryQty;  //当前的库存量
                string strCurUseInventoryQty = txtUseInventoryQty.Text.Trim();  //本次用户输入的库存占用量
                // The text is rounded to QtyDP decimal places, and that rounded value is what gets
                // saved. Non-numeric text makes Decimal.Parse throw, and the catch reports it.
                decimal CurUseInventoryQty = gFun.MyRound(Decimal.Parse(strCurUseInventoryQty), gVar.SysPara.QtyDP);
                strCurInventoryQty = txtInventory.Text;
                //判断独立库存时的库存量，当前的库存量不能小于用户输入的占用库存量
                if (gFun.IsDecimal(strCurInventoryQty))
                {
                    if (Decimal.Parse(strCurUseInventoryQty) > Decimal.Parse(strCurInventoryQty))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30210"));
                        return;
                    }
                }
                else   //判断同用库存时的库存量，当前的库存量不能小于用户输入的占用库存量
                {
                    // When the inventory box holds no decimal, the stock total is read by GoodsID
                    // instead. The entered quantity is scaled by ConversionRate to match that
                    // total, so 5 × 12 = 60 against a total of 50 is rejected.
                    string strSumInventoryQty = InventoryClass.ReadInventory(mcol[mintIndex].GoodsID);
                    if (CurUseInventoryQty * mcol[mintIndex].ConversionRate > Decimal.Parse(strSumInventoryQty))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30210"));
                        return;
                    }
                }
                // Without a sales-order detail row id there is nothing to update, so saving stops
                // here.
                if (mcol[mintIndex].RowIDOfSODetail == null || mcol[mintIndex].RowIDOfSODetail.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30211"));
                    return;
                }


                MysqlClass.CloseCnn();   //关闭数据库连接
                // The in-memory row changes only if at least one database row was affected. If
                // none was, the collection stays as it was and no message appears.
                if (MysqlClass.ExecuteSQL("update so_detail set use_inventory_qty=" + CurUseInventoryQty.ToString() + " where row_id=" + mcol[mintIndex].RowIDOfSODetail + " and owner_id=" + gVar.gstrOwnerID) > 0)
                {
                    mcol[mintIndex].UseInventoryQTY = CurUseInventoryQty;

                    // Unpurchased equals ordered minus occupied minus purchased. For example, 100
                    // − 30 − 20 = 50, and ThisTimePurchaseQTY becomes "50".
                    mcol[mintIndex].UnpurchasedQty = gFun.MyRound(mcol[mintIndex].OrderQty - mcol[mintIndex].UseInventoryQTY - mcol[mintIndex].PurchasedQty, gVar.SysPara.QtyDP);
                    mcol[mintIndex].ThisTimePurchaseQTY = mcol[mintIndex].UnpurchasedQty.ToString();

                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtUseInventoryQty_KeyDown(object sender, KeyEventArgs e)
        {
            // When the helper returns true, the key is marked handled and never reaches the box,
            // which limits what can be typed for QtyDP decimals.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }
    }
}
