/*
 * Configures the sales invoice screen: which fields can be edited, which grid columns and panels
 * are shown, and the defaults a fresh form starts with. Permission takes one editable flag from
 * CanAddEdit for the operation type and combines it with user rights in gVar.gUser and system
 * parameters in gVar.SysPara to set each control; it calls SetVisibleSubtotal for the totals
 * panels. InitCtrls empties the shared collections mcolGoodsChose, mcolGoodsOriginal and
 * mcolGoodsRemove, rebinds the grid to mcolGoodsChose, fills combo boxes and defaults, and sets
 * mintIsTaxInclusive, which SetVisibleSubtotal reads. SetVisibleInventory and SetVisibleBatchNo
 * adjust grid columns from the inventory checkbox and the rows now in mcolGoodsChose. The event
 * handlers recalculate totals, make other fees negative on returns, and copy a batch number to
 * rows; most methods catch their own exceptions and show the message in a MessageBox, which skips
 * only that method's remaining steps.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using MaterialDesignThemes.Wpf;
using System.ServiceProcess;

namespace seltalor.Sale
{
    /// <summary>
    /// Invoice.xaml 的逻辑交互
    /// </summary>
    public partial class Invoice : UserControl
    {
        #region 人员权限
        /// <summary>
        /// Sets the enabled and visible state of header fields, payment fields, grid columns and
        /// buttons for operation type intOPType. Several groups (discount columns, save buttons,
        /// tax columns) are first hidden and then shown only when their parameter and, for some, a
        /// user right allow it, so calling this again after a mode change resets earlier choices
        /// instead of adding to them.
        /// </summary>
        private void Permission(int intOPType)
        {
            bool blnIsAddEdit;
            try
            {
                // blnIsAddEdit is the one editable flag; each IsEnabled below copies it, except
                // txtThisPayment and, when sales tax is on, txtTaxRate.
                blnIsAddEdit = CanAddEdit(intOPType);
                // The add-customer icon needs both a right (CustomerAdd or IsAdmin equal to 1) and
                // an editable mode, so an administrator viewing a bill still gets it collapsed.
                if ((gVar.gUser.CustomerAdd == 1 || gVar.gUser.IsAdmin == 1) && blnIsAddEdit)
                {
                    imgAddCustomer.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAddCustomer.Visibility = Visibility.Collapsed;
                }
                cboCustomer.IsEnabled = blnIsAddEdit;
                txtCustomerPONo.IsEnabled = blnIsAddEdit;
                cboPaymentTerms.IsEnabled = blnIsAddEdit;
                cboDeliveryWay.IsEnabled = blnIsAddEdit;
                cboSales.IsEnabled = blnIsAddEdit;
                dateVoucher.IsEnabled = blnIsAddEdit;
                cboHour.IsEnabled = blnIsAddEdit;
                cboMinute.IsEnabled = blnIsAddEdit;
                cboSecond.IsEnabled = blnIsAddEdit;
                cboDeliveryStatus.IsEnabled = blnIsAddEdit;
                dateDelivery.IsEnabled = blnIsAddEdit;
                cboCustomerAddr.IsEnabled = blnIsAddEdit;
                cboRoute.IsEnabled = blnIsAddEdit;
                cboCustomerContact.IsEnabled = blnIsAddEdit;
                txtCustomerTel.IsEnabled = blnIsAddEdit;
                txtCustomerFax.IsEnabled = blnIsAddEdit;
                txtTaxRate.IsEnabled = blnIsAddEdit;
                txtShipping.IsEnabled = blnIsAddEdit;
                txtOtherFees.IsEnabled = blnIsAddEdit;
                txtAdjustment.IsEnabled = blnIsAddEdit;
                txtDepositDeduction.IsEnabled = blnIsAddEdit;
                // All three conditions must hold; for example, in an editable bill with small
                // change enabled the field stays disabled and payment is shown through the
                // spWholeSmallChange panel set further down.
                txtThisPayment.IsEnabled = blnIsAddEdit && !mblnIsReservedCustomer && !gVar.SysPara.EnabledSmallChange; //预约销售不允许输入收款，或不允许编辑抹零
                btnPayInFull.IsEnabled = blnIsAddEdit;
                cboPaymentMode.IsEnabled = blnIsAddEdit;
                txtDesc.IsEnabled = blnIsAddEdit;
                txtCustomField1.IsEnabled = blnIsAddEdit;
                txtCustomField2.IsEnabled = blnIsAddEdit;
                txtCustomField3.IsEnabled = blnIsAddEdit;
                txtCustomField4.IsEnabled = blnIsAddEdit;
                txtCustomField5.IsEnabled = blnIsAddEdit;

                // The three discount columns and the sync checkbox start hidden, so when
                // single-row discount is off or the user lacks the right they stay hidden whatever
                // an earlier call did.
                grd.Columns[INDEX_OFF].Visibility = Visibility.Hidden; //折扣
                grd.Columns[INDEX_DISCOUNT_RATE].Visibility = Visibility.Hidden; //折扣率
                grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Hidden; //折扣后单价
                chkSynDiscountRate.Visibility = Visibility.Hidden;
                if (gVar.SysPara.EnabledSingleRowDiscount)
                {
                    // Users who may not edit sales prices still see the discount columns in edit
                    // and show modes, so discounts on an existing bill stay visible; in other
                    // modes EditSalesPrices must be non-zero.
                    if (gVar.gUser.EditSalesPrices != 0 || intOPType == OPTYPE_EDIT || intOPType == OPTYPE_SHOW)
                    {
                        // Only one of the two discount columns is shown: the international build
                        // gets INDEX_OFF, the other gets the discount rate; the discounted price
                        // column appears in both cases.
                        if (gVar.gblnIsInstalledInternationalSW)
                        {
                            grd.Columns[INDEX_OFF].Visibility = Visibility.Visible; //折扣
                        }
                        else
                        {
                            grd.Columns[INDEX_DISCOUNT_RATE].Visibility = Visibility.Visible; //折扣率
                        }
                        grd.Columns[INDEX_DISC_PRICE].Visibility = Visibility.Visible; //折扣后单价
                        if (blnIsAddEdit)
                        {
                            chkSynDiscountRate.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            chkSynDiscountRate.Visibility = Visibility.Hidden;
                        }
                    }
                }

                // Both save buttons start hidden; btnSave is Collapsed rather than Hidden, so it
                // gives up its layout space when the bill cannot be edited.
                btnSaveAndNew.Visibility = Visibility.Hidden;
                btnSave.Visibility = Visibility.Collapsed;
                // In an editable mode the goods search box, goods picker, save button and the
                // warehouse and quantity sync checkboxes appear; Save-and-new is offered only when
                // adding.
                if (blnIsAddEdit)
                {
                    // The search box hint depends on barcode support and is read from one of two
                    // language text entries.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }
                    txtKeywords.Visibility = Visibility.Visible;
                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                    if (intOPType == OPTYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }
                    chkSynWarehouse.Visibility = Visibility.Visible;
                    chkSynQTY.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                    btnSelectGoods.Visibility = Visibility.Hidden;
                    chkSynWarehouse.Visibility = Visibility.Hidden;
                    chkSynQTY.Visibility = Visibility.Hidden;
                }

                // The totals panels come from SetVisibleSubtotal using EnabledSalesTaxedPrice and
                // mintIsTaxInclusive; the two tax columns below start hidden and are shown only
                // when sales tax and taxed prices are both enabled.
                SetVisibleSubtotal();
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Hidden; //含税价T
                grd.Columns[INDEX_TAX].Visibility = Visibility.Hidden; //税额
                if (gVar.SysPara.EnabledSalesTax)
                {
                    spTaxAndRate.Visibility = Visibility.Visible;
                    // The default sales tax rate is used only for a new bill. In modes 2, 3 and 5
                    // the rate LoadSB or LoadSBBySO read from the stored document is kept.
                    if (intOPType == OPTYPE_ADD)
                    {
                        txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                    }
                    // With sales tax on, this replaces the state txtTaxRate got from blnIsAddEdit
                    // above, so the field then follows CanModifySalesTaxRate alone.
                    if (gVar.SysPara.CanModifySalesTaxRate)
                    {
                        txtTaxRate.IsEnabled = true;
                    }
                    else
                    {
                        txtTaxRate.IsEnabled = false;
                    }

                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible; //含税价T
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible; //税额
                    }
                }
                else
                {
                    // With sales tax off, the rate and the total tax text are both forced to 0,
                    // whatever was loaded before.
                    spTaxAndRate.Visibility = Visibility.Hidden;
                    txtTaxRate.Text = "0";
                    txtTotalTax.Text = "0";
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    cboDeliveryWay.Visibility = Visibility.Visible;
                }
                else
                {
                    cboDeliveryWay.Visibility = Visibility.Hidden;
                }

                // The New button needs the SbAdd right or admin, and it is hidden in show mode
                // even for those users.
                if ((gVar.gUser.SbAdd == 1 || gVar.gUser.IsAdmin == 1) && intOPType != OPTYPE_SHOW)
                {
                    btnNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnNew.Visibility = Visibility.Hidden;
                }
                spFastPayment.Visibility = Visibility.Visible; //快捷收款
                // The small-change panel and the this-payment panel exclude each other: exactly
                // one is visible, chosen by EnabledSmallChange.
                if (gVar.SysPara.EnabledSmallChange)
                {
                    spWholeSmallChange.Visibility = Visibility.Visible; //整零
                    spThisPayment.Visibility = Visibility.Hidden;
                }
                else
                {
                    spWholeSmallChange.Visibility = Visibility.Hidden; //整零
                    spThisPayment.Visibility = Visibility.Visible;
                }

                // The clear-list menu item is offered only while editing and only when non-order
                // items are prohibited.
                if (blnIsAddEdit && gVar.SysPara.EnabledProhibitNonOrderItem)
                {
                    mnuitemClearList.Visibility = Visibility.Visible;
                }
                else
                {
                    mnuitemClearList.Visibility = Visibility.Hidden;//非订货商品一键清除
                }

                // Delivery status is never shown on a return (mblnIsReturn), even when the system
                // parameter enables it.
                if (gVar.SysPara.EnabledDeliveryStatus && !mblnIsReturn)
                {
                    cboDeliveryStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    cboDeliveryStatus.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // After an exception, each control that comes after the failing statement keeps
                // its previous state.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the subtotal panels that match the price mode and relabels the price columns. With
        /// taxed prices enabled, exactly one of spTaxedSubtotal or spSubtotal is shown, chosen by
        /// mintIsTaxInclusive; without taxed prices, spSubtotal and spTaxRate are both shown and
        /// spTaxedSubtotal stays hidden.
        /// </summary>
        private void SetVisibleSubtotal()
        {
            try
            {
                // All three panels are hidden first, so repeated calls after mintIsTaxInclusive
                // changes never leave two conflicting panels visible.
                spSubtotal.Visibility = Visibility.Hidden;
                spTaxRate.Visibility = Visibility.Hidden;
                spTaxedSubtotal.Visibility = Visibility.Hidden;
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    // Only the value 1 counts as tax-inclusive; 0 or any other value takes the
                    // untaxed branch.
                    if (mintIsTaxInclusive == 1)
                    {
                        //含税
                        spTaxedSubtotal.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spSubtotal.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    spSubtotal.Visibility = Visibility.Visible;
                    spTaxRate.Visibility = Visibility.Visible;
                }

                //含税，未税
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(gConst.DOC_CATEGORY_SALES, grd, INDEX_UNIT_PRICE, INDEX_DISC_PRICE, INDEX_AMOUNT, mintIsTaxInclusive);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 运费Text_TextChanged
        /// <summary>
        /// Recalculates totals when the shipping amount changes, but only after the first load has
        /// finished, so filling the field from a stored bill does not call UpdateTotal.
        /// </summary>
        private void txtShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                // Blank or non-decimal text returns without recalculating, so the totals keep the
                // last valid amount, for example while the field is empty.
                if ((sender as TextBox).Text.Trim().Length <= 0) return;
                if (!gFun.IsDecimal((sender as TextBox).Text.Trim())) return;
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 其他费用Text_GotFocus
        /// <summary>
        /// Removes group separators when the field gains focus, so the user edits the plain number
        /// that LostFocus formats again.
        /// </summary>
        private void txtOtherFees_GotFocus(object sender, RoutedEventArgs e)
        {//去掉分位符
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }
        #endregion
        #region 其他费用Text_LostFocus
        /// <summary>
        /// On a return bill this makes other fees negative, then shows the value with group
        /// separators at gVar.SysPara.AmountDP decimals.
        /// </summary>
        private void txtOtherFees_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsReturn)//退货
                {
                    string strValue = (sender as TextBox).Text.Trim();
                    if (strValue.Length <= 0)
                    {
                        return;
                    }
                    // An empty text or a lone minus sign is left as typed and gets no separators,
                    // because the method returns before formatting.
                    if (strValue.Equals("-"))
                    {
                        return;
                    }

                    //转负值
                    if (!strValue.Contains("-") && decimal.Parse(strValue) != 0m)
                    {
                        // Example: 12.5 becomes -12.5, while 0 or 0.00 stays as typed because it
                        // parses to zero; text that already holds a minus anywhere is not changed.
                        // Text that decimal.Parse rejects throws, and the catch reports it without
                        // formatting.
                        strValue = "-" + strValue;
                        (sender as TextBox).Text = strValue;
                    }
                }

                //分位符
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 设置库存列的可见性
        /// <summary>
        /// Reports whether the show-inventory checkbox is checked; an unchecked or indeterminate
        /// (null) state both give false.
        /// </summary>
        private bool IsVisibleOfInventory()
        {
            bool blnIsVisibleOfInventory = false;
            try
            {
                if (chkShowInventory.IsChecked == true)
                {
                    blnIsVisibleOfInventory = true;
                }
                else
                {
                    blnIsVisibleOfInventory = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsVisibleOfInventory;
        }

        /// <summary>
        /// Shows the inventory column according to the checkbox, then decides whether the checkbox
        /// itself is offered: visible in add, add-from-VO and edit modes, hidden in every other
        /// mode. The column follows the checkbox state even when the checkbox is hidden.
        /// </summary>
        private void SetVisibleInventory()
        {
            try
            {
                if (IsVisibleOfInventory())
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Visible; //库存
                }
                else
                {
                    grd.Columns[INDEX_INVENTORY].Visibility = Visibility.Hidden;
                }

                switch (this.mintOPType)
                {
                    case OPTYPE_ADD:
                    case OPTYPE_ADD_FROM_VO:
                        chkShowInventory.Visibility = Visibility.Visible;
                        break;
                    case OPTYPE_EDIT:
                        chkShowInventory.Visibility = Visibility.Visible;
                        break;
                    default:
                        chkShowInventory.Visibility = Visibility.Hidden;
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion


        #region 设置批次的可见性
        /// <summary>
        /// Shows the batch columns only when batch numbers are enabled system-wide and at least one
        /// row in mcolGoodsChose has a GoodsID and its own EnabledBatchNo set. InitCtrls shows them
        /// from the system parameter alone; this method narrows that to the goods actually listed.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            int intIndex;
            bool blnEnabledBatchNo = false;
            try
            {
                // Everything starts hidden, so an empty list, or one whose goods have no batch
                // tracking, leaves no batch column visible.
                chkSynBatchNo.Visibility = Visibility.Hidden;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Hidden;//批号
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Hidden; //有效期
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Hidden;//批库存

                if (MyClass.gVar.SysPara.EnabledBatchNo)
                {
                    // The scan stops at the first qualifying row; rows whose GoodsID is null are
                    // skipped.
                    for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                    {
                        if (mcolGoodsChose[intIndex].GoodsID != null)
                        {
                            if (mcolGoodsChose[intIndex].EnabledBatchNo)
                            {
                                blnEnabledBatchNo = true;
                                break;
                            }
                        }
                    }

                    if (blnEnabledBatchNo)
                    {
                        chkSynBatchNo.Visibility = Visibility.Visible;
                        grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible; //批号
                        // The expiration date column also needs its own parameter, and batch
                        // inventory also needs the inventory checkbox, checked through
                        // IsVisibleOfInventory.
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Visible; //有效期
                        }
                        if (IsVisibleOfInventory())
                        {
                            grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region 初始化控件界面

        /// <summary>
        /// Puts the form into its starting state: resets mintSN and the three goods collections,
        /// loads the custom field, time, payment mode, route, delivery way and tax-inclusive
        /// controls, sets length limits, default dates and rates, and shows or hides panels from
        /// system parameters.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                dateVoucher.SelectedDate = DateTime.Now;
                gVar.NeedRefreshPaymentTerms_sb = false;
                txtDesc.MaxLength = 1000;
                mintSN = 0;
                MyClass.sysFun.InitCustomFiled(gConst.MSG_ID_SB, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);//时分秒
                MyClass.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, gConst.MSG_ID_SB, "PAYMENT_MODE", false/*只启用*/ , false);
                txtAdjustment.MaxLength = MyClass.sysFun.GetMaxLengthAmount();
                txtThisPayment.MaxLength = MyClass.sysFun.GetMaxLengthAmount();
                txtPaymentReceived.MaxLength = MyClass.sysFun.GetMaxLengthAmount();

                //清空
                mcolGoodsChose.Clear();
                // All three collections are emptied together, so no rows from a previous bill
                // remain in any of them.
                mcolGoodsOriginal.Clear();
                mcolGoodsRemove.Clear();

                if (gVar.SysPara.EnabledBarcode)
                {
                    grd.Columns[INDEX_BARCODE].Visibility = Visibility.Visible; //条码
                }
                else
                {
                    grd.Columns[INDEX_BARCODE].Visibility = Visibility.Hidden;
                }

                //批号批次设置
                if (gVar.SysPara.EnabledBatchNo)
                {
                    // Batch columns here follow only the system parameter; SetVisibleBatchNo can
                    // later hide them when no listed goods use batches. The expiration date column
                    // is not touched here.
                    chkSynBatchNo.Visibility = Visibility.Visible;
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Visible; //批号
                    grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;//批库存
                }
                else
                {
                    chkSynBatchNo.Visibility = Visibility.Hidden;
                    grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Hidden;//批号
                    grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Hidden;//批库存
                }

                //有序列号，置灰单价、折扣、折扣后金额、含税价、税额、数量、折扣后单价、可退货数量、辅助数量         
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                #region 初始化单据日期
                //清空
                dateVoucher.SelectedDate = DateTime.Now;
                // Delivery defaults to the next day and skips Sunday only when today is Saturday:
                // Saturday gives Monday (+2), Friday gives Saturday (+1), Sunday gives Monday
                // (+1). The time of day comes from DateTime.Now.
                if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                {
                    dateDelivery.SelectedDate = DateTime.Now.AddDays(2);
                }
                else
                {
                    dateDelivery.SelectedDate = DateTime.Now.AddDays(1);
                }
                #endregion

                //清空其他采购信息
                spOtherPaymentInfo.Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledCustomerPONo)
                {
                    txtCustomerPONo.Visibility = Visibility.Visible;
                }
                else
                {
                    txtCustomerPONo.Visibility = Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    cboPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    cboPaymentTerms.Visibility = Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledShippingInSales)
                {
                    spShipping.Visibility = Visibility.Visible;
                }
                else
                {
                    // When shipping is disabled its text is reset to 0 before the panel is hidden;
                    // other fees get the same treatment below, while the adjustment panel is only
                    // hidden and its text left as is.
                    txtShipping.Text = "0";
                    spShipping.Visibility = Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    spOtherFees.Visibility = Visibility.Visible;
                }
                else
                {
                    txtOtherFees.Text = "0";
                    spOtherFees.Visibility = Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledAdjustment)
                {
                    spAdjustment.Visibility = Visibility.Visible;
                }
                else
                {
                    spAdjustment.Visibility = Visibility.Hidden;
                }
                // Both deposit panels are hidden here whatever the parameters say.
                spDeposit.Visibility = Visibility.Hidden;
                spDepositDeduction.Visibility = Visibility.Hidden;

                //表格
                grd.ItemsSource = null;
                // ItemsSource is cleared first and then set, so the grid binds afresh to
                // mcolGoodsChose even if it already held that collection.
                grd.ItemsSource = mcolGoodsChose;

                if (!gVar.gblnIsInstalledInternationalSW)
                {
                    // Outside the international build, the sync-discount checkbox gets a label
                    // from the language text; the international build keeps the content it already
                    // had.
                    chkSynDiscountRate.Content = gFun.ReadTextFromLanguage("10943");
                }
                // Route and delivery date are shown, and the route list loaded, only when picking
                // is enabled.
                if (gVar.SysPara.EnabledPicking)
                {
                    cboRoute.Visibility = Visibility.Visible;
                    dateDelivery.Visibility = Visibility.Visible;
                    RouteClass.cboLoadRoute(cboRoute, true);
                }
                else
                {
                    cboRoute.Visibility = Visibility.Hidden;
                    dateDelivery.Visibility = Visibility.Hidden;
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    sysFun.LoadDeliveryWay(gConst.MSG_ID_SB, cboDeliveryWay, true, false);
                }
                //汇率
                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                // The currency controls are set from mintOPType, so mintOPType must already hold
                // the current operation type when InitCtrls runs.
                CurrencyClass.SetVisibleCurrency(mintOPType, gConst.DOC_CATEGORY_SALES, imgModifyExRate,
                     spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);
                //税率
                if (gVar.SysPara.EnabledSalesTax)
                {
                    txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                }
                else
                {
                    txtTaxRate.Text = "0";
                }

                GridClass.SetListViewVisible(lsvSearchGoods);

                #region  单据是否含税
                //是否含税
                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                // mintIsTaxInclusive changes only when the combo is visible and has a selection;
                // otherwise it keeps its earlier value. The selected value must parse as an int,
                // or int.Parse throws and the catch reports it. SetVisibleSubtotal reads this
                // field.
                if (cboIsTaxInclusive.Visibility == Visibility.Visible && cboIsTaxInclusive.SelectedValue != null)
                    this.mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        //批号批次改变
        private void txtBatchNo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When batch numbers are enabled and the sync checkbox is ticked, this copies the
            // typed batch number to each row that has a GoodsID and tracks batches; rows without
            // batch tracking keep their own value. Blank text is ignored, so clearing the box
            // never blanks the rows.
            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0) return;
                int intIndex;
                string strBatchNo = (sender as TextBox).Text.Trim();
                if (gVar.SysPara.EnabledBatchNo && chkSynBatchNo.IsChecked == true)
                {
                    for (intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                    {
                        if (mcolGoodsChose[intIndex].GoodsID != null &&
                           mcolGoodsChose[intIndex].EnabledBatchNo)
                        {
                            mcolGoodsChose[intIndex].BatchNo = strBatchNo;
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
