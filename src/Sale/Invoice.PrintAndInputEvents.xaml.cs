/*
 * Handles printing and user input for the sales invoice and sales return screen. HandlePrint saves
 * or reads the voucher depending on mintOPType, checks the configured printer, then prints either
 * a POS receipt or a document from mcolGoodsChose or mcolGoodsOriginal. Its finally block restores
 * the cursor and print buttons, then either opens printer setup or clears the form. GotFocus
 * handlers set mblnFocus* flags and strip number group separators; LostFocus handlers clear the
 * flags, put separators back and, on returns, force a minus sign. TextChanged handlers read those
 * flags and call UpdateTotal. Customer, address and contact combo boxes load their items only when
 * first opened or when global refresh flags ask for it.
 */
using seltalor.MyClass;
using seltalor.Settings;
using seltalor.Sales;
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for Invoice.xaml
    /// </summary>
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Prints the current voucher. intMsgID chooses the document type, and sender must be a
        /// Button whose Tag holds an integer; Tag 1 marks the main print button. Any exception is
        /// shown in a message box, and the finally block always runs, including after the early
        /// returns.
        /// </summary>
        private void HandlePrint(object sender, int intMsgID)
        {
            bool blnSetPrinterFirst = false;
            string strWhichVoucherNo = null;
            string strUserName = null;
            bool blnPOSPrint;
            bool blnNeedClearDataAfterPrintFirst = false;
            bool blnUseOriginalProductList = false;

            // Starts at -1 so that, if reading the Tag fails, the finally block skips the
            // print-button steps.
            int intWhichPrinted = -1;

            try
            {
                // The finally block undoes both of these on every exit path, so the buttons cannot
                // stay disabled after a failed save or a missing printer.
                Mouse.OverrideCursor = Cursors.Wait;
                SetEnablePrintButtons(false);

                intWhichPrinted = int.Parse((sender as Button).Tag.ToString());

                // Set when called with MSG_ID_INVOICE. In that case the voucher number printed
                // comes from txtInvoiceNo instead of txtVoucherNo.
                bool blnBacthPrint = (intMsgID == gConst.MSG_ID_INVOICE);

                //Read a4 or pos
                if (gVar.giniLocal.ReadInt("active_printer", "is_a4", 1) == 0)
                {
                    // A POS receipt is used only when the local ini key active_printer/is_a4 is 0
                    // and the message is SB or SR. The default of 1 means A4, and MSG_ID_INVOICE
                    // always takes the document path.
                    if (intMsgID == gConst.MSG_ID_SB || intMsgID == gConst.MSG_ID_SR)
                        blnPOSPrint = true;
                    else
                        blnPOSPrint = false;
                }
                else
                    blnPOSPrint = false;

                // Blank grid rows are dropped first, so neither Save nor the printout sees them.
                sysFun.RemoveEmptyRows(mcolGoodsChose); //remove extra rows

                switch (mintOPType)
                {
                    // In add modes the voucher must be saved before printing. Users without SbAdd
                    // who are not admin leave silently. If Save returns false, printing stops.
                    case OPTYPE_ADD:
                    case OPTYPE_ADD_FROM_VO:
                        if (gVar.gUser.SbAdd == 1 || gVar.gUser.IsAdmin == 1 )
                        {                           
                            if(!Save(sender, false, false, false, false))
                                return;                           

                            // The new bill ID goes into mstrSBID, which both print calls below use
                            // to find the saved voucher.
                            mstrSBID = GetLatestBillIDAfterAddNew(); 

                            if (mstrSBID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30226")); //Cannot get receivable bill ID.
                                return;
                            }

                            // For the main print button the form stays in add mode,
                            // strWhichVoucherNo stays null and the form is cleared in finally. For
                            // other buttons the form switches to edit mode and the voucher number
                            // is read from the text box without trimming.
                            if (intWhichPrinted != 1)  //pos need clear data before toggle to edit mode.
                            {
                                ChangeFromAddToEdit();

                                if (blnBacthPrint)
                                    strWhichVoucherNo = txtInvoiceNo.Text;
                                else
                                    strWhichVoucherNo = txtVoucherNo.Text;
                            }
                            else
                                blnNeedClearDataAfterPrintFirst = true;
                        }
                        else
                            return; //exit for no right

                        break;

                    case OPTYPE_EDIT:
                        // In edit mode with the right permission and unsaved changes, the user is
                        // asked whether to save. Yes saves, and a failed save aborts the print. No
                        // prints mcolGoodsOriginal instead of the edited rows. Without the
                        // permission the prompt is skipped and printing continues.
                        if (gVar.gUser.SbEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            //use original list to print
                            if (NeedSave())
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (!Save(sender, false, false, false, false))                                   
                                        return;
                                }
                                else
                                    blnUseOriginalProductList = true;
                            }
                        }

                        if (blnBacthPrint)
                            strWhichVoucherNo = txtInvoiceNo.Text.Trim();
                        else
                            strWhichVoucherNo = txtVoucherNo.Text.Trim();
                        break;

                    // In other modes nothing is saved; only the trimmed voucher number is taken.
                    default:
                        if (blnBacthPrint)
                            strWhichVoucherNo = txtInvoiceNo.Text.Trim();
                        else
                            strWhichVoucherNo = txtVoucherNo.Text.Trim();
                        break;
                }

                //Check printer name first
                //intWhichPrinted==1-print button
                if (intWhichPrinted == 1)
                {
                    // The printer name is stored in the local ini under active_printer, keyed by
                    // the message ID. If that is empty, a second lookup through
                    // ExcelHelper.FixOldVersionPrinterName is tried.
                    string strPrinterName = gVar.giniLocal.ReadString("active_printer", intMsgID.ToString(), "");

                    if (strPrinterName.Length <= 0)
                        strPrinterName = ExcelHelper.FixOldVersionPrinterName(intMsgID, strPrinterName);

                    if (strPrinterName.Length <= 0)
                    {
                        // Setting blnSetPrinterFirst makes the finally block open the printer
                        // setup window after this message.
                        blnSetPrinterFirst = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        // A configured name that is not among the installed printers is handled
                        // the same way as a missing one.
                        if (!PrinterClass.ExistedPrinterName(strPrinterName))
                        {
                            blnSetPrinterFirst = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }
                }

                if (blnPOSPrint)
                    ExcelHelper.PrintPOSReceipt(mstrSBID, intWhichPrinted, mblnIsReturn, strUserName, moCSCurreny);
                else
                {
                    // On the document path a return always prints with MSG_ID_SR, even when called
                    // with MSG_ID_SB or MSG_ID_INVOICE.
                    if(mblnIsReturn)                    
                        intMsgID = gConst.MSG_ID_SR;                    

                    if (blnUseOriginalProductList)
                        ExcelHelper.PrintDoc(intMsgID, mcolGoodsOriginal, mstrSBID, intWhichPrinted, moCSCurreny, strWhichVoucherNo, mblnIsReturn, "[qty]", null, null, null);
                    else
                        ExcelHelper.PrintDoc(intMsgID, mcolGoodsChose, mstrSBID, intWhichPrinted, moCSCurreny, strWhichVoucherNo, mblnIsReturn, "[qty]", null, null, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // These steps run after every outcome, including the early returns above.
                Mouse.OverrideCursor = null;
                SetEnablePrintButtons(true);


                if (intWhichPrinted == 1)
                {
                    if (blnSetPrinterFirst)
                    {
                        // Raising Click on btnPrinter through the dispatcher runs
                        // btnPrinter_Click, so the user lands in printer setup for the same
                        // message ID that btnPrint_Click chose.
                        btnPrint.Dispatcher.Invoke(new Action(() => { btnPrinter.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); }));
                    }
                    else if (blnNeedClearDataAfterPrintFirst)
                    {
                        // Runs in finally, so after a main-button print in add mode the form is
                        // cleared whether or not the print call raised an exception.
                        ClearData(false);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks any typed text that is not digits with at most one dot, or a dot followed by
        /// digits. A typed "." is also blocked when the box already has one. For example, "7"
        /// passes, "a" is blocked, and "." is blocked when the box holds "1.5".
        /// </summary>
        private void textBoxAllow2DP_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex strNeedCheck = new System.Text.RegularExpressions.Regex(@"^[.][0-9]+$|^[0-9]*[.]{0,1}[0-9]*$");
            if (strNeedCheck.IsMatch(e.Text))
            {
                if (e.Text == "." && (sender as TextBox).Text.Contains(e.Text))
                {
                    e.Handled = true;
                }
                else
                    e.Handled = false;
            }
            else
                e.Handled = true;
        }

        /// <summary>
        /// Clears the focus flag before UpdateTotal runs, so other code that checks
        /// mblnFocusDiscRate sees that editing has finished.
        /// </summary>
        private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = false;
            UpdateTotal(true);
        }

        /// <summary>
        /// For returns, a positive quantity is made negative: "3" becomes "-3", and the row is
        /// recalculated with the new value. An empty box or a lone "-" returns early, which skips
        /// separator formatting and the total update.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusQty = false;

                // Closes the goods search popup when the quantity box loses focus.
                if (popSearchGoods.IsOpen == true)
                    popSearchGoods.IsOpen = false;

                if (mblnIsReturn) //return
                {
                    string strText = (sender as TextBox).Text.Trim();

                    if (strText.Length <= 0)
                        return;

                    if (strText.Equals("-"))
                    {
                        return;
                    }

                    if (!strText.Contains("-"))
                    {
                        strText = "-" + strText;
                        (sender as TextBox).Text = strText;
                        // Recalculates the row's figures from the new negative quantity, and also
                        // passes whether chkSynQTY is checked.
                        DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, mblnIsReturn, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                    }
                }
                // Formatting uses QtyDP decimal places. It happens after the sign fix, so the
                // minus sign is kept.
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);//get 2 number group separator.
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDisplayedDiscPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);//get 2 number group separator.
            UpdateTotal(true);
        }

        /// <summary>
        /// Works like txtQty_LostFocus, but for the amount column: on returns a missing minus is
        /// added and the row is recalculated from the amount, then AmountDP formatting and
        /// UpdateTotal follow.
        /// </summary>
        private void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusAmount = false;

                if (mblnIsReturn)
                {
                    //return
                    string strText = (sender as TextBox).Text.Trim();

                    if (strText.Length <= 0)
                        return;

                    if (strText.Equals("-"))
                    {
                        return;
                    }

                    if (!strText.Contains("-"))
                    {
                        strText = "-" + strText;
                        (sender as TextBox).Text = strText;
                        DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, mblnIsReturn, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                    }
                }
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);//get 2 number group separator.
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses MSG_ID_SB by default, or MSG_ID_INVOICE when gblnIsInstalledInternationalSW is set.
        /// The latter makes HandlePrint read the number from txtInvoiceNo.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int iIndex = gConst.MSG_ID_SB;

                if (gVar.gblnIsInstalledInternationalSW)
                    iIndex = gConst.MSG_ID_INVOICE;

                HandlePrint(sender, iIndex);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// For returns, a non-zero payment without a minus is negated; "0" is left as it is.
        /// decimal.Parse throws on text that is not numeric, and the catch reports it. Empty text
        /// on a return exits before the empty-to-"0" step, so only non-return vouchers get "0".
        /// </summary>
        private void txtThisPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsReturn) //return
                {
                    string strText = (sender as TextBox).Text.Trim();

                    if (strText.Length <= 0)
                        return;

                    if (strText.Equals("-"))
                    {
                        return;
                    }
                    if (!strText.Contains("-"))
                    {
                        if (decimal.Parse(strText) != 0)
                        {
                            strText = "-" + strText;
                            (sender as TextBox).Text = strText;
                        }
                    }
                }

                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    (sender as TextBox).Text = "0";                    
                }
                
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);//get 2 number group separator.
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes group separators so the raw number can be edited; LostFocus puts them back.
        /// </summary>
        private void txtAdjustment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAdjustment = true;

            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// No sign is forced here because txtAdjustment_KeyDown allows minus for both sales and
        /// returns. An empty box or a lone "-" is left unformatted.
        /// </summary>
        private void txtAdjustment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusAdjustment = false;

                string strText = (sender as TextBox).Text.Trim();

                if (strText.Length <= 0)
                    return;

                if (strText.Equals("-"))
                {
                    return;
                }

                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);//get 2 number group separator.
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets the quantity focus flag, removes separators and selects all the text, so typing
        /// replaces the old value.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Unlike the other numeric cells, separators are not removed here, because discount rate
        /// is never formatted with them.
        /// </summary>
        private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedDiscPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Each KeyDown handler stores AllowTextBoxDecimal's result in e.Handled; true rejects the
        /// key. The arguments set the allowed decimal places and whether minus is allowed.
        /// </summary>
        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, blnAllowMinus: false);
        }


        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            // The discount rate always allows 2 decimals and no minus, whatever the system decimal
            // settings are.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtDisplayedDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, blnAllowMinus: false);
        }

        /// <summary>
        /// A minus is allowed only on return vouchers, which matches the sign forcing in
        /// txtDisplayedAmount_LostFocus.
        /// </summary>
        private void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, mblnIsReturn);
        }

        private void txtAdjustment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, blnAllowMinus: true);
        }

        private void txtThisPayment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, mblnIsReturn);
        }

        /// <summary>
        /// Opens the invoice list in a new tab of the host MainWindow.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow parent = (MainWindow)Window.GetWindow(this);
            parent.OpenTab(sender, e, gConst.MSG_ID_INVOICE_LIST, -1, null, null, null, null, null, null);
        }

        /// <summary>
        /// Opens PrinterSetupWindow as a modal dialog owned by the host window. The message ID is
        /// passed in before ShowDialog, so the dialog knows which document it sets up.
        /// </summary>
        private void HandlePrinterSetting(int intMsgID)
        {
            try
            {
                PrinterSetupWindow childWindow = new PrinterSetupWindow();
                childWindow.Owner = (MainWindow)Window.GetWindow(this);
                childWindow.ReceiverData(intMsgID);
                childWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Picks the message ID the same way btnPrint_Click does, so setup and printing refer to
        /// the same document type.
        /// </summary>
        private void btnPrinter_Click(object sender, RoutedEventArgs e)
        {
            int intMsgID;
            //pos
            if (gVar.gblnIsInstalledInternationalSW)
                intMsgID = gConst.MSG_ID_INVOICE;
            else
                intMsgID = gConst.MSG_ID_SB;

            HandlePrinterSetting(intMsgID);
        }



        /// <summary>
        /// Copies the clicked voucher number through sysFun.CopyAndShowTooltip. The MouseLeave
        /// handlers close the shared gVar.SmallTooltip again.
        /// </summary>
        private void txtOrderVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        private void txtVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Stores the last key event so cboCustomer_MouseLeftButtonDown can replay the search. On
        /// Enter, a reset is needed when nothing is selected or the text does not match
        /// mcolCustomers. For other keys, a reset happens only when the text is empty.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnNeedReset = false;

            try
            {
                mLastKeyEventSearchCustomer = e;

                if (e.Key == Key.Return)
                {
                    if (((ComboBox)sender).SelectedValue == null || !sysFun.cboCSTextMatch(sender, mcolCustomers))
                        blnNeedReset = true;
                }
                else
                {
                    if ((sender as ComboBox).Text.Trim().Length <= 0)
                    { blnNeedReset = true; }
                    else
                        blnNeedReset = false;
                }

                if (blnNeedReset)
                {
                    // A reset clears the address and contact first, loads customers if the list is
                    // empty, and searches only when customers exist.
                    ClearAddrAndContact();

                    if (mcolCustomers.Count == 0)
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                    if (mcolCustomers.Count > 0)
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnSelectBatchNo_Click(object sender, RoutedEventArgs e)
        {
            // Passes the grid rows to the shared batch-number picker under MSG_ID_SB.
            sysFun.HandelOnSelectBatchNo(gConst.MSG_ID_SB, this, sender, mcolGoodsChose, null);           
        }

        /// <summary>
        /// The TextBox Tag holds the row's SN. The first row with a GoodsID and a matching SN is
        /// updated. Empty text clears the batch ID, number and batch inventory. Otherwise the batch
        /// ID is fetched or created and stored along with the typed number.
        /// </summary>
        private void txtBatchNo_LostFocus(object sender, RoutedEventArgs e)
        {
            int iIndex = 0;
            string strSN = null;
            string strBatchID = null;
            string strOriginalValue = "";

            try
            {
                strSN = (sender as TextBox).Tag.ToString();

                if (strSN == null)
                    return;

                strOriginalValue = (sender as TextBox).Text.Trim();

                //for repeating
                iIndex = 0;
                for (; iIndex < mcolGoodsChose.Count; iIndex++)
                {
                    if (mcolGoodsChose[iIndex].GoodsID == null)
                        continue;

                    if (mcolGoodsChose[iIndex].SN.Equals(strSN))
                    {
                        if (strOriginalValue.Length <= 0)
                        {
                            mcolGoodsChose[iIndex].BatchID = null;
                            mcolGoodsChose[iIndex].BatchNo = null;
                            mcolGoodsChose[iIndex].BatchNoInventory = null;
                            break;
                        }

                        //Insert batch number first before save data, other the inventory will be lost.
                        strBatchID = sysFun.InsertAndGetBatchID(mcolGoodsChose[iIndex].GoodsID, strOriginalValue, false, null, "");

                        mcolGoodsChose[iIndex].BatchID = strBatchID;
                        mcolGoodsChose[iIndex].BatchNo = strOriginalValue;

                        // Batch inventory is read only when batch numbers are enabled and an ID
                        // came back; otherwise it is null. With batch numbers enabled,
                        // NeedReadInventory treats a null as a row that still needs reading.
                        if (gVar.SysPara.EnabledBatchNo && strBatchID != null && strBatchID.Length > 0)
                            mcolGoodsChose[iIndex].BatchNoInventory = InventoryClass.ReadInventory(mcolGoodsChose[iIndex].GoodsID, mcolGoodsChose[iIndex].WarehouseID, mcolGoodsChose[iIndex].UsingSmallUnit, strBatchID: strBatchID);
                        else
                            mcolGoodsChose[iIndex].BatchNoInventory = null;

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
        /// Customers are reloaded when the list is empty, when the refresh flag for the current
        /// voucher kind is set (invoice or return), or when a global reload is requested.
        /// ItemsSource is set only when none exists yet, or when the box is empty and has no text.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolCustomers.Count == 0 || (!mblnIsReturn && gVar.NeedRefreshCustomer_Invoice) || (mblnIsReturn && gVar.NeedRefreshCustomer_SalesReturn) || gVar.NeedReloadCustomerComboBox)
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                    cboCustomer.ItemsSource = mcolCustomers;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgAddCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Cleared first so that only a customer created by this dialog gets selected
                // afterward.
                gVar.gstrCustomerIDLastAdded = null;

                Sales.CustomerSetupWindow childWindow = new Sales.CustomerSetupWindow();
                childWindow.Owner = Window.GetWindow(this);
                childWindow.ReceiveData(OPTYPE_ADD, null);
                childWindow.ShowDialog();

                if (gVar.NeedReloadCustomerComboBox)
                {
                    // After a reload, the new customer is selected and its selection logic runs,
                    // so address and contact follow the new choice.
                    if (LoadCustomers(true, gVar.NeedReloadCustomerComboBox))
                    {
                        if (gVar.gstrCustomerIDLastAdded != null)
                        {
                            cboCustomer.SelectedValue = gVar.gstrCustomerIDLastAdded;
                            HandlecboCustomerSelectionChange(cboCustomer.SelectedValue.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboCustomerContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Tel and fax are blanked first, so they stay empty whenever the customer or the
                // contact is not selected.
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";

                if (cboCustomer.SelectedValue == null)
                    return;

                string strCustomerID = cboCustomer.SelectedValue.ToString();

                if (cboCustomerContact.SelectedValue == null)
                    return;

                string strCustomerContactPersonID = cboCustomerContact.SelectedValue.ToString();

                sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strCustomerContactPersonID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboCustomerAddr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                    return;

                // Addresses load on first open only, when the box has no items; the finally block
                // resets the wait cursor on every path.
                if (cboCustomerAddr.Items.Count == 0)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    CSClass.cboLoadCustomerAddr(cboCustomerAddr, cboCustomer.SelectedValue.ToString(), null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void cboCustomerContact_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                    return;

                // Contacts are loaded lazily in the same way as addresses.
                if (cboCustomerContact.Items.Count == 0)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    CSClass.cboLoadCustomerContact(cboCustomerContact, cboCustomer.SelectedValue.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void txtThisPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtOrderVoucherNo_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            // return goods count can be minus
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, gVar.SysPara.AllowMinusQtyInv || mblnIsReturn);
        }

        private void txtShipping_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, mblnIsReturn);
        }

        /// <summary>
        /// Same sign rule as txtThisPayment_LostFocus: on returns, a non-zero value gets a minus.
        /// Empty text is not replaced with "0" here.
        /// </summary>
        private void txtShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnIsReturn) //return
                {
                    string strText = (sender as TextBox).Text.Trim();

                    if (strText.Length <= 0)
                        return;

                    if (strText.Equals("-"))
                    {
                        return;
                    }

                    if (!strText.Contains("-"))
                    {
                        if (decimal.Parse(strText) != 0)
                        {
                            strText = "-" + strText;
                            (sender as TextBox).Text = strText;
                        }
                    }
                }
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);//get 2 number group separator.
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Totals are recalculated only after the initial load, and only for non-empty text that
        /// gFun.IsDecimal accepts. Partial or invalid input leaves the totals unchanged.
        /// </summary>
        private void txtOtherFees_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                    return;

                if ((sender as TextBox).Text.Trim().Length <= 0)
                    return;

                if (!gFun.IsDecimal((sender as TextBox).Text.Trim()))
                    return;

                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// The amount focus flag is set here and cleared in txtDisplayedAmount_LostFocus.
        /// </summary>
        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Always opens setup for the A4 invoice (MSG_ID_INVOICE), whichever install type is
        /// active.
        /// </summary>
        private void btnPrinterINV_Click(object sender, RoutedEventArgs e)
        {
            PrinterSetupWindow childWindow = new PrinterSetupWindow();
            childWindow.Owner = (MainWindow)Window.GetWindow(this);
            childWindow.ReceiverData(gConst.MSG_ID_INVOICE); //here is index for a4 invoice 
            childWindow.ShowDialog();
        }

        /// <summary>
        /// Acts only while mblnFocusUnitPrice is set by txtDisplayedPrice_GotFocus; changes that
        /// arrive while the flag is false are ignored. The row is recalculated from the typed price
        /// before totals are updated.
        /// </summary>
        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusUnitPrice)
                    return;

                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);

                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uses the same reload rules as the PreviewMouseLeftButtonDown handler. It also repeats
        /// the last customer search when nothing is selected and the last key was not Enter.
        /// </summary>
        private void cboCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (mcolCustomers.Count == 0 || (!mblnIsReturn && gVar.NeedRefreshCustomer_Invoice) || (mblnIsReturn && gVar.NeedRefreshCustomer_SalesReturn) || gVar.NeedReloadCustomerComboBox)
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);

                if (cboCustomer.ItemsSource == null || (cboCustomer.Items.Count == 0 && cboCustomer.Text.Trim().Length <= 0))
                    cboCustomer.ItemsSource = mcolCustomers;

                if (cboCustomer.SelectedValue == null && mLastKeyEventSearchCustomer != null && mLastKeyEventSearchCustomer.Key != Key.Return)
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true at the first row with a GoodsID that lacks Inventory. With batch numbers
        /// enabled, it also returns true for a row that lacks BatchNoInventory. An empty grid gives
        /// false, and after an exception the value found so far is returned.
        /// </summary>
        private bool NeedReadInventory()
        {
            int iIndex;

            bool blnNeed = false;

            try
            {
                for (iIndex = 0; iIndex < mcolGoodsChose.Count; iIndex++)
                {
                    if (mcolGoodsChose[iIndex].GoodsID != null && mcolGoodsChose[iIndex].Inventory == null)
                    {
                        blnNeed = true;
                        break;
                    }

                    if (gVar.SysPara.EnabledBatchNo && mcolGoodsChose[iIndex].GoodsID != null && mcolGoodsChose[iIndex].BatchNoInventory == null)
                    {
                        blnNeed = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return blnNeed;
        }

        /// <summary>
        /// The warehouse combo's focus flag is set here and cleared in cboWarehouseGrd_LostFocus.
        /// </summary>
        private void cboWarehouseGrd_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = true;
        }

        private void txtTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// An empty tax rate becomes "0" when focus leaves, so the cell never stays blank.
        /// </summary>
        private void txtTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = false;

            if ((sender as TextBox).Text.Trim().Length <= 0)
                (sender as TextBox).Text = "0";
        }

        private void cboCustomerAddr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Routes are used only when picking is enabled. With both customer and address
                // chosen the route is shown; otherwise the route selection is cleared.
                if (gVar.SysPara.EnabledPicking)
                {
                    if (cboCustomerAddr.SelectedValue != null && cboCustomer.SelectedValue != null)
                        ShowRoute(cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
                    else
                        cboRoute.SelectedValue = null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboRoute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cboDeliveryWay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skipped during the first load, so filling the form does not overwrite the saved
                // choice. The value is stored per user under the MSG_ID_SB key, for both invoices
                // and returns.
                if (mblnFirstTimeLoad)
                    return;

                if (cboDeliveryWay.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SB, "DELIVERY_WAY", cboDeliveryWay.SelectedValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the form, moves txtDesc above srcBottom and resets the date before
                // opening a new add tab for SR or SB.
                ClearData(true);
                gFun.PlaceAbove(txtDesc, srcBottom, 0d);
                dateVoucher.SelectedDate = DateTime.Now;
                
                int iIndex;

                if (mblnIsReturn) 
                    iIndex = gConst.MSG_ID_SR;
                else
                    iIndex = gConst.MSG_ID_SB;

                MainWindow parent = (MainWindow)Window.GetWindow(this);
                parent.OpenTab(sender, e, iIndex, OPTYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the warehouse focus flag when the combo loses focus.
        /// </summary>
        private void cboWarehouseGrd_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocuscboWarehouse = false;
        }


    }



}
