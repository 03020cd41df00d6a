/*
 * Handles the goods-edit screen's events: picture handling for single-spec and per-row goods, unit
 * selection, and converting prices between the small and big unit using the conversion rate.
 * Handlers read shared state: mintOPType, which ReceiveData assigns and which turns picture
 * editing into a no-op in view mode; mlstSpecSource, the list of spec rows whose index matches the
 * Tag of each grid image; and mblnNeedToSavePicSingleSpec, the pending-save flag for the
 * single-spec picture. Price conversion runs either on the single-spec text boxes through
 * AutoSetPrice or row by row on mlstSpecSource. Adding a spec or spec type opens a modal window
 * and refreshes only when a global flag is true after it closes. ReceiveData initializes the form
 * and must run before the other handlers see a meaningful mintOPType.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        #region 事件函数

        /// <summary>
        /// Puts the placeholder "AddPic" resource back into the single-spec picture, clears its Tag
        /// and hides the remove icon, then marks the single-spec picture as needing to be saved.
        /// </summary>
        private void imgRemovePic_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                imgPic.Source = (BitmapSource)this.Resources["AddPic"];
                imgPic.Tag = null;
                imgRemovePic.Visibility = Visibility.Collapsed;

                // The check only skips a redundant assignment; after this block the flag is true
                // either way.
                if (!mblnNeedToSavePicSingleSpec)
                {
                    mblnNeedToSavePicSingleSpec = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown to the user and not rethrown, so the picture state may be
                // partly reset.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checking "same picture" hides the per-row picture column and shows the shared picture
        /// panel instead; colPic is null-checked before use, spPic is not.
        /// </summary>
        private void chkSamePic_Checked(object sender, RoutedEventArgs e)
        {
            if (colPic != null)
            {
                colPic.Visibility = Visibility.Hidden;
            }
            // Visible here pairs with Collapsed in the Unchecked handler, so the panel takes no
            // layout space when unchecked.
            spPic.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverse of the Checked handler: per-row picture column shown, shared panel collapsed.
        /// </summary>
        private void chkSamePic_Unchecked(object sender, RoutedEventArgs e)
        {
            if (colPic != null)
            {
                colPic.Visibility = Visibility.Visible;
            }
            spPic.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only a non-null selection is handled; clearing the selection leaves txtSmallUnit
        /// unchanged.
        /// </summary>
        private void cboSmallUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboSmallUnit.SelectedItem != null)
            {
                // Items are DataRowViews, so the combo is bound to a DataTable with a "unit_name"
                // column; a missing column would throw here, and nothing in this handler catches
                // it.
                DataRowView drvTemp = cboSmallUnit.SelectedItem as DataRowView;
                txtSmallUnit.Text = drvTemp["unit_name"].ToString();
                // Pushes the chosen unit name into the initial-data grid so its rows match the
                // selected small unit.
                UpdateSmallUnitNameOnInitialDataGrid(txtSmallUnit.Text);
            }
        }

        /// <summary>
        /// Copies whatever text the combo holds, including free-typed text, into txtSmallUnit;
        /// unlike SelectionChanged it does not update the initial-data grid.
        /// </summary>
        private void cboSmallUnit_LostFocus(object sender, RoutedEventArgs e)
        {
            txtSmallUnit.Text = cboSmallUnit.Text;
        }

        private void cboSmallUnit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Converts the single-spec prices between units using txtConversionRate: true means big =
        /// small × rate, false means small = big ÷ rate. With blnSpecifiyPriceLevel false all eight
        /// price kinds are converted; with it true only the one whose constant equals
        /// intPriceLevelID is. Each result is rounded to SysPara.PriceDP decimal places with
        /// Math.Round's default banker's rounding, so 0.125 at 2 places becomes 0.12.
        /// </summary>
        private void AutoSetPrice(bool blnAutoSetBigPrice, bool blnSpecifiyPriceLevel=false,int intPriceLevelID=0)
        {
            string strConversionRate = null;

            try
            {
                // An empty rate makes the whole method a no-op. A non-numeric rate throws on the
                // first conversion and is reported by the catch at the end.
                strConversionRate=txtConversionRate.Text.Trim();
                if (strConversionRate.Length > 0)
                {
                    // The direction flag decides which box of each pair is read and which is
                    // overwritten.
                    if (blnAutoSetBigPrice)
                    {
                        // 自动计算大单位价格:自动使用小单位*转换率
                        string strPrice;
                        decimal deCalPrice;

                        //零售价
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_RETAIL))
                        {
                            strPrice = txtRetailPrice.Text.Trim();

                            // An empty source box leaves the target box untouched, so only filled
                            // prices are converted.
                            if (strPrice.Length > 0)
                            {
                                // Example: retail 2.50 with rate 12 gives 30.00, written as
                                // "30.00" when PriceDP is 2. decimal.Parse uses the current
                                // culture, so the decimal separator must match it.
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtRetailPriceBigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }
                        //批发价
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_WHOLESALE))
                        {
                            strPrice = txtWholesalePrice.Text.Trim();

                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtWholesalePriceBigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // 成本/进价
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_PURCHASE))
                        {
                            // The small-unit purchase price comes from txtPurchasePriceSingleSpec,
                            // not from a box named like the other small prices.
                            strPrice = txtPurchasePriceSingleSpec.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtPurchasePriceBigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }



                        // UDFPrice1
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM1))
                        {
                            strPrice = txtUDFPrice1.Text.Trim();

                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtUDFPrice1BigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice2
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM2))
                        {
                            strPrice = txtUDFPrice2.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtUDFPrice2BigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice3
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM3))
                        {
                            strPrice = txtUDFPrice3.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtUDFPrice3BigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice4

                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM4))
                        {
                            strPrice = txtUDFPrice4.Text.Trim();

                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtUDFPrice4BigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice5
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM5))
                        {
                            strPrice = txtUDFPrice5.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) * decimal.Parse(strConversionRate);
                                txtUDFPrice5BigUnit.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }
                    }
                    else
                    {
                        // 自动计算小单位价格:自动使用大单位/转换率
                        string strPrice;
                        decimal deCalPrice;

                        // 零售价
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_RETAIL))
                        {
                            strPrice = txtRetailPriceBigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                // Example: big-unit retail 10 with rate 3 gives 3.3333…, rounded
                                // to 3.33 at PriceDP 2; converting back gives 9.99, so a round
                                // trip may not restore the original. A rate of 0 throws
                                // DivideByZeroException, which the catch reports.
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtRetailPrice.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // 批发价
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_WHOLESALE))
                        {
                            strPrice = txtWholesalePriceBigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtWholesalePrice.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // 成本/进价
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_PURCHASE))
                        {
                            strPrice = txtPurchasePriceBigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                // The result is written back into txtPurchasePriceSingleSpec, the
                                // same box the big-unit direction reads.
                                txtPurchasePriceSingleSpec.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice1
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM1))
                        {
                            strPrice = txtUDFPrice1BigUnit.Text.Trim();

                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtUDFPrice1.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice2
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM2))
                        {
                            strPrice = txtUDFPrice2BigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtUDFPrice2.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice3
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM3))
                        {
                            strPrice = txtUDFPrice3BigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtUDFPrice3.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }

                        // UDFPrice4
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM4))
                        {
                            strPrice = txtUDFPrice4BigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtUDFPrice4.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }


                        // UDFPrice5
                        if (!blnSpecifiyPriceLevel || (blnSpecifiyPriceLevel && intPriceLevelID == MyClass.gConst.PRICE_LEVEL_CUSTOM5))
                        {
                            strPrice = txtUDFPrice5BigUnit.Text.Trim();
                            if (strPrice.Length > 0)
                            {
                                deCalPrice = decimal.Parse(strPrice) / decimal.Parse(strConversionRate);
                                txtUDFPrice5.Text = Math.Round(deCalPrice, MyClass.gVar.SysPara.PriceDP).ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or division error ends the method with a message box; there is no
                // rollback of boxes already changed.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Converts every single-spec price from the small to the big unit, for all levels.
        /// </summary>
        private void btnCaculatePriceBigUnit_Click(object sender, RoutedEventArgs e)
        {
            // 多单位未启用 则不执行任何操作
            if (chkEnabledTwoUnits.IsChecked == false)
            {
                return;
            }

            // A blank rate is reported with language text "30035" and focus moves to the rate box;
            // AutoSetPrice would otherwise silently do nothing.
            if (txtConversionRate.Text.Trim().Length <= 0)
            {
                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30035"));
                txtConversionRate.Focus();
                return;
            }

            AutoSetPrice(true);
        }

        /// <summary>
        /// Same checks as the big-unit button, but converts big-unit prices down to small-unit
        /// prices.
        /// </summary>
        private void btnCaculatePriceSmallUnit_Click(object sender, RoutedEventArgs e)
        {
            // 多单位未启用 则不执行任何操作
            if (chkEnabledTwoUnits.IsChecked == false)
            {
                return;
            }

            if (txtConversionRate.Text.Trim().Length <= 0)
            {
                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30035"));
                txtConversionRate.Focus();
                return;
            }

            AutoSetPrice(false);
        }

        /// <summary>
        /// Converts the small-unit prices of every spec row in mlstSpecSource to big-unit prices
        /// with the shared rate. Unlike the single-spec buttons it does not check
        /// chkEnabledTwoUnits, and a blank rate uses language text "30049".
        /// </summary>
        private void btnCaculateBigUnitPrice_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strConversionRate = txtConversionRate.Text.Trim();

                if (strConversionRate.Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30049"));
                    txtConversionRate.Focus();
                    return;
                }

                // The rate is parsed once before the loop; an invalid rate throws here and no row
                // is changed.
                decimal deTemp = decimal.Parse(strConversionRate);

                // Rows are processed in list order; a bad price in one row stops the loop, and
                // earlier rows keep their converted values.
                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    // 自动使用小单位*转换率
                    if (mlstSpecSource[i].PurchasePrice != null && mlstSpecSource[i].PurchasePrice.Length > 0)
                    {
                        // Results are stored as strings on the row object, rounded to PriceDP
                        // places like the single-spec path.
                        mlstSpecSource[i].PurchasePriceBigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].PurchasePrice) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].RetailPrice != null && mlstSpecSource[i].RetailPrice.Length > 0)
                    {
                        mlstSpecSource[i].RetailPriceBigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].RetailPrice) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].WholeSalePrice != null && mlstSpecSource[i].WholeSalePrice.Length > 0)
                    {
                        mlstSpecSource[i].WholeSalePriceBigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].WholeSalePrice) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice1 != null && mlstSpecSource[i].UDFPrice1.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice1BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice1) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice2 != null && mlstSpecSource[i].UDFPrice2.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice2BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice2) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice3 != null && mlstSpecSource[i].UDFPrice3.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice3BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice3) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice4 != null && mlstSpecSource[i].UDFPrice4.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice4BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice4) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice5 != null && mlstSpecSource[i].UDFPrice5.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice5BigUnit = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice5) * deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Row-by-row reverse of the multi-spec big-unit button: each filled big-unit price is
        /// divided by the rate into its small-unit price.
        /// </summary>
        private void btnCaculateSmallUnitPrice_MultiSpecs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strConversionRate = txtConversionRate.Text.Trim();

                if (strConversionRate.Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30049"));
                    txtConversionRate.Focus();
                    return;
                }

                // A rate of 0 parses, then throws DivideByZeroException at the first filled
                // big-unit price; the catch reports it.
                decimal deTemp = decimal.Parse(strConversionRate);

                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    // 自动使用大单位/转换率
                    if (mlstSpecSource[i].PurchasePriceBigUnit != null && mlstSpecSource[i].PurchasePriceBigUnit.Length > 0)
                    {
                        // The small-unit fields on each row are overwritten, replacing any value
                        // typed there before.
                        mlstSpecSource[i].PurchasePrice = Math.Round(decimal.Parse(mlstSpecSource[i].PurchasePriceBigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].RetailPriceBigUnit != null && mlstSpecSource[i].RetailPriceBigUnit.Length > 0)
                    {
                        mlstSpecSource[i].RetailPrice = Math.Round(decimal.Parse(mlstSpecSource[i].RetailPriceBigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].WholeSalePriceBigUnit != null && mlstSpecSource[i].WholeSalePriceBigUnit.Length > 0)
                    {
                        mlstSpecSource[i].WholeSalePrice = Math.Round(decimal.Parse(mlstSpecSource[i].WholeSalePriceBigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice1BigUnit != null && mlstSpecSource[i].UDFPrice1BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice1 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice1BigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice2BigUnit != null && mlstSpecSource[i].UDFPrice2BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice2 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice2BigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice3BigUnit != null && mlstSpecSource[i].UDFPrice3BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice3 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice3BigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice4BigUnit != null && mlstSpecSource[i].UDFPrice4BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice4 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice4BigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }

                    if (mlstSpecSource[i].UDFPrice5BigUnit != null && mlstSpecSource[i].UDFPrice5BigUnit.Length > 0)
                    {
                        mlstSpecSource[i].UDFPrice5 = Math.Round(decimal.Parse(mlstSpecSource[i].UDFPrice5BigUnit) / deTemp, MyClass.gVar.SysPara.PriceDP).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Left-clicking a grid picture lets the user pick an image file for that spec row, shows a
        /// thumbnail, and stores small and big picture bytes on the row.
        /// </summary>
        private void imgPicDatagrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Drawing.Image imgOriginal = null; 
            try
            {
                // In view mode the click does nothing.
                if (mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    return;
                }

                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Filter = "图片|*.jpg;*.jpeg;*.png";

                // Cancelling the dialog leaves the row unchanged.
                if (dlg.ShowDialog() == true)
                {
                    string strFileName = dlg.FileName;
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(strFileName);
                    // The displayed image is decoded at 60 pixels wide to keep the grid thumbnail
                    // light; the stored bytes come from the full file below.
                    bitmapImage.DecodePixelWidth = 60;
                    bitmapImage.EndInit();
                    Image imgSelect = (Image)sender;
                    imgSelect.Source = bitmapImage;

                    // A System.Drawing copy of the file is loaded for GetPicData; it is disposed
                    // in finally because an Image from FromFile holds the file open until
                    // disposed.
                    imgOriginal = System.Drawing.Image.FromFile(strFileName);

                    // Each grid image's Tag holds its row index as text, which is the index into
                    // mlstSpecSource; a missing Tag throws and is reported by the catch.
                    int intRow = int.Parse(imgSelect.Tag.ToString());

                    // The last argument to GetPicData is false here and true below, producing two
                    // byte arrays stored as bytesPicSmall and bytesPicBig.
                    mlstSpecSource[intRow].bytesPicSmall = MyClass.gFun.GetPicData(imgOriginal, strFileName,false);
                    mlstSpecSource[intRow].bytesPicBig = MyClass.gFun.GetPicData(imgOriginal, strFileName, true);

                    // Marks the row so the picture is saved, and records that the row now has a
                    // picture (ExistedPic 1).
                    mlstSpecSource[intRow].NeedToSavePic = true;
                    mlstSpecSource[intRow].ExistedPic = 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on success, failure and cancel alike; on cancel imgOriginal is still null
                // and nothing is disposed.
                if (imgOriginal != null)
                {
                    imgOriginal.Dispose();
                    imgOriginal = null;
                }
            }
        }

        /// <summary>
        /// Clears NeedToSavePic on every spec row; a null list is tolerated and nothing happens.
        /// The single-spec flag mblnNeedToSavePicSingleSpec is not touched here.
        /// </summary>
        private void ResetAfterSave()
        {
            try
            {
                if (mlstSpecSource != null)
                {
                    for (int i = 0; i < mlstSpecSource.Count; i++)
                    {
                        mlstSpecSource[i].NeedToSavePic = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Right-clicking a grid picture copies the picture of the row above into this row, e.g.
        /// the image tagged "3" receives row 2's picture.
        /// </summary>
        private void imgPicDatagrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    return;
                }

                Image imgSelect = (Image)sender;

                int intRow = int.Parse(imgSelect.Tag.ToString());

                // Row 0 has no row above, and a row above without picture bytes or with ExistedPic
                // 0 has nothing to copy, so the click is ignored in those cases.
                if ((intRow - 1) < 0 ||
                    mlstSpecSource[intRow - 1].bytesPicSmall == null ||
                    mlstSpecSource[intRow - 1].ExistedPic == 0)
                {
                    return;
                }

                // Both rows end up referencing the same byte arrays, since arrays are assigned by
                // reference.
                mlstSpecSource[intRow].bytesPicSmall = mlstSpecSource[intRow - 1].bytesPicSmall;
                mlstSpecSource[intRow].bytesPicBig = mlstSpecSource[intRow - 1].bytesPicBig;
                mlstSpecSource[intRow].NeedToSavePic = true;
                mlstSpecSource[intRow].ExistedPic = 1;
                // Shows the copied small picture in the clicked image.
                MyClass.gFun.ShowPicFromByteArray(imgSelect, mlstSpecSource[intRow].bytesPicSmall);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the picture of one spec row: resets the grid cell to the placeholder and clears
        /// the row's picture data.
        /// </summary>
        private void imgRemovePicDatagrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    return;
                }

                int intRow = int.Parse(((Image)sender).Tag.ToString());

                // A negative index from the Tag is ignored.
                if (intRow < 0)
                {
                    return;
                }

                // Row data is cleared only if the cell image was reset, so the grid and
                // mlstSpecSource stay consistent; ExistedPic 0 with NeedToSavePic true marks the
                // removal as a change to save.
                if (InitPicOnGrid(intRow))
                {
                    mlstSpecSource[intRow].ExistedPic = 0;
                    mlstSpecSource[intRow].NeedToSavePic = true;
                    mlstSpecSource[intRow].bytesPicSmall = null;
                    mlstSpecSource[intRow].bytesPicBig = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Finds the "imgPicDatagrid" element inside the first column's cell template for the item
        /// at intIndex and shows the "AddPic" placeholder in it. Returns true on success; any
        /// failure, such as the element not being found or the first column not being a template
        /// column, is shown in a message box and yields false.
        /// </summary>
        private bool InitPicOnGrid(int intIndex)
        {
            bool blnRes = false;
            try
            {
                DataGridTemplateColumn tc = grdSpecs.Columns[0] as DataGridTemplateColumn;
                // The cell content acts as the template's root, which FindName needs in order to
                // locate the named element inside that row's template instance.
                FrameworkElement fe1 = grdSpecs.Columns[0].GetCellContent(grdSpecs.Items[intIndex]);
                Image I1 = tc.CellTemplate.FindName("imgPicDatagrid", fe1) as Image;
                I1.Source = (BitmapSource)this.Resources["AddPic"];
             
                I1.Visibility = Visibility.Visible;
                blnRes = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRes;
        }

        /// <summary>
        /// The three add-spec buttons share AddSpec; the number selects which check-box group is
        /// refreshed.
        /// </summary>
        private void btnAddSpec1_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 1);
        }

        /// <summary>
        /// Opens the spec editor in add mode for the category encoded in the button Tag, then
        /// refreshes the matching check-box group if the global refresh flag is true after the
        /// dialog closes.
        /// </summary>
        private void AddSpec(object sender, int intButtonNo)
        {
            try
            {
                // The Tag is split on '-' with SeparateStr, taking part 0 as the category ID and
                // part 1 as its name.
                string strTag = (sender as Button).Tag.ToString();
                string strCategoryID = MyClass.gFun.SeparateStr(strTag, 0, '-');

                string strCategoryName = MyClass.gFun.SeparateStr(strTag, 1, '-');

                // The flag is cleared before showing the dialog, so only a change made during this
                // dialog triggers a refresh.
                MyClass.gVar.NeedRefreshSpec_GoodsEdit = false;

                SpecEditWindow SEW = new SpecEditWindow();
                // The owner is cast to MainWindow; hosting this control in any other window type
                // throws here and is reported by the catch.
                SEW.Owner = (MainWindow)Window.GetWindow(this);
                SEW.PassParameters(MyClass.gConst.OP_TYPE_ADD, strCategoryID, strCategoryName, null, null);
                SEW.ShowDialog();

                if (MyClass.gVar.NeedRefreshSpec_GoodsEdit)
                {
                    switch (intButtonNo)
                    {
                        case 1:
                            RefreshSpec(wpCheckBoxGroup1, strCategoryID, strCategoryName);
                            break;
                        case 2:
                            RefreshSpec(wpCheckBoxGroup2, strCategoryID, strCategoryName);
                            break;
                        case 3:
                            RefreshSpec(wpCheckBoxGroup3, strCategoryID, strCategoryName);
                            break;
                        // Any other button number returns without clearing the flag.
                        default:
                            return;
                    }

                    // Clearing the flag after the refresh keeps a later dialog from seeing a stale
                    // true.
                    MyClass.gVar.NeedRefreshSpec_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnAddSpec2_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 2);
        }

        private void btnAddSpec3_Click(object sender, RoutedEventArgs e)
        {
            AddSpec(sender, 3);
        }

        /// <summary>
        /// Same flag pattern as AddSpec, but for spec types: when the flag is true after the add
        /// window closes, spec types are reloaded with LoadSpecTypeFromDB(true).
        /// </summary>
        private void btnAddSpecType_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyClass.gVar.NeedRefreshSpecType_GoodsEdit = false;

                SpecTypeEditWindow STEW = new SpecTypeEditWindow();
                STEW.Owner = (MainWindow)Window.GetWindow(this);
                STEW.PassParameters(MyClass.gConst.OP_TYPE_ADD, null, null);
                STEW.ShowDialog();

                if (MyClass.gVar.NeedRefreshSpecType_GoodsEdit)
                {
                    LoadSpecTypeFromDB(true);
                    MyClass.gVar.NeedRefreshSpecType_GoodsEdit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// txtSameUnitCost and btnSameUnitCost_MultiSpecs are collapsed in every mode; view mode
        /// also hides the single-spec remove-picture icon.
        /// </summary>
        private void SetVisible(int intOPType)
        {
            try
            {
                if (intOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    this.imgRemovePic.Visibility = Visibility.Collapsed;
                    this.txtSameUnitCost.Visibility = Visibility.Collapsed;
                    this.btnSameUnitCost_MultiSpecs.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.txtSameUnitCost.Visibility = Visibility.Collapsed;
                    this.btnSameUnitCost_MultiSpecs.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Entry point that prepares the form for an operation type. Add mode generates a new goods
        /// code and loads single-spec initial data. Other modes load the goods identified by
        /// strGoodsID, then choose the multi-spec or single-spec path from mstrCurGroupID.
        /// </summary>
        public void ReceiveData(int intOPType, string strGoodsID=null)
        {
            try
            {
                // Stored first because SetVisible, the loaders and the picture handlers all depend
                // on the operation type.
                mintOPType = intOPType;
                MyClass.sysFun.SetSaveButtonContent(this.btnSave, intOPType);
                // The shared MySQL connection is closed before loading and again in finally,
                // whether the load succeeds or fails.
                MyClass.MysqlClass.CloseCnn();

                SetVisible(intOPType);

                LoadWarehouse(intOPType, false);

                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    txtGoodsCode.Text = MyClass.GoodsClass.GetNewGoodsCode();
                    // Called after the goods record is loaded in the edit path, and before the
                    // initial-data loads in both paths.
                    SetVisibleForSpecAndUnit();
                    // cboSmallUnit.Text is passed so the initial data rows use the current small
                    // unit name.
                    LoadInitialDataSingleSpec(intOPType, null, cboSmallUnit.Text);
                }
                else
                {
                    mstrCurGoodsID = strGoodsID;
                    LoadGoodsInfoFromDB(strGoodsID, false);

                    SetVisibleForSpecAndUnit();

                    // mstrCurGroupID is read after LoadGoodsInfoFromDB; a non-empty value sends
                    // the goods down the multi-spec path, anything else down the single-spec path.
                    if (mstrCurGroupID != null && mstrCurGroupID.Length>0)
                    {
                        // Multi-spec rows are loaded before their initial data.
                        LoadMultiSpecsForEditFromDB(mstrCurGroupID, cboSmallUnit.Text, false);
                        LoadInitialDataMultiSpec(intOPType, mstrCurGroupID, cboSmallUnit.Text);
                    }
                    else
                    {
                        LoadInitialDataSingleSpec(intOPType, strGoodsID, cboSmallUnit.Text);
                    }
                }

                // Applied after all loading, so it acts on the fully populated controls.
                Permission();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // In finally, so the form always starts with no pending single-spec picture save,
                // whatever the loaders set and even after an error.
                mblnNeedToSavePicSingleSpec = false;
                MyClass.MysqlClass.CloseCnn();
            }
        }
        #endregion

    }
}
