/*
 * Drives the customer, goods grid and header parts of the invoice form, for both sales bills and
 * sales returns (mblnIsReturn). Choosing a customer runs a chain of steps: customer info, address
 * and contact lists, visibility for reserved customers, currency, an optional price reload, and
 * recording the customer in mstrOldCustomerID for the next comparison. Grid edits to quantity,
 * price and amount are passed to DispalyedPriceClass with the shared row list mcolGoodsChose, then
 * UpdateTotal recomputes the totals. Focus flags such as mblnFocusCS and mblnFocusQty, together
 * with mblnFirstTimeLoad, make the change handlers skip events the user didn't cause. The
 * remaining methods set panel and column visibility by operation type, and read deposits and
 * payments from MySQL into decimal fields.
 */
using System;
using System.Data.Common;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using seltalor.GoodsFolder;
using seltalor.MyClass;
namespace seltalor.Sale
{
    public partial class Invoice
    {
        /// <summary>
        /// Handles a warehouse change in one grid row, which it identifies by the SN stored in the
        /// combobox Tag. With chkSynWarehouse checked, the new warehouse is copied to the other
        /// rows and inventory is re-read for all of them. Otherwise only the edited row's inventory
        /// is read, and only when chkShowInventory is checked. Example: rows SN 1, 2 and 3 with row
        /// 2 set to warehouse W and sync on; rows 1 and 3 take W unless they are disabled or hold
        /// no goods.
        /// </summary>
        private void cboWarehouseGrd_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cbo = default(System.Windows.Controls.ComboBox);

            string strWarehouseID;
            string strSN;

            int intRealIndex;
            bool blnWarehouseChanged = true;

            try
            {
                // While mblnFirstTimeLoad is set, selection changes are ignored, so filling the
                // form triggers no syncing or inventory reads.
                if (mblnFirstTimeLoad)
                {
                    return;
                }

                // The handler acts only while mblnFocuscboWarehouse is true; any other selection
                // change is ignored.
                if (!mblnFocuscboWarehouse)
                {
                    return;
                }

                cbo = (System.Windows.Controls.ComboBox)sender;
                if (cbo.SelectedItem == null)
                {
                    return;
                }

                // Skips changes made while mblnIsSwitchingUnit is set, so a unit switch in
                // progress doesn't set off warehouse syncing.
                if (mblnIsSwitchingUnit)
                {
                    return;
                }

                strWarehouseID = ((WarehouseClass)cbo.SelectedItem).WarehouseID;
                // Without a Tag the edited row can't be found, so nothing is changed.
                if (cbo.Tag != null)
                {
                    strSN = cbo.Tag.ToString();
                }
                else
                {
                    return;
                }

                if (chkSynWarehouse.IsChecked == true)
                {
                    // Walks every row. Rows with no GoodsID (empty placeholder rows), disabled
                    // rows and the edited row itself are left alone, and only rows whose warehouse
                    // differs are reassigned.
                    for (intRealIndex = 0; intRealIndex <= mcolGoodsChose.Count - 1; intRealIndex++)
                    {

                        if (mcolGoodsChose[intRealIndex].GoodsID != null)
                        {
                            if (mcolGoodsChose[intRealIndex].IsEnabled == true)
                            {
                                if (mcolGoodsChose[intRealIndex].SN.Equals(strSN) == false)
                                {
                                    if (mcolGoodsChose[intRealIndex].WarehouseID != strWarehouseID)
                                    {
                                        // The flag records whether any row actually moved. It
                                        // starts true because the edited row has already moved.
                                        if (blnWarehouseChanged == false)
                                        {
                                            blnWarehouseChanged = true;
                                        }

                                        mcolGoodsChose[intRealIndex].WarehouseID = strWarehouseID;
                                    }
                                }
                            }
                        }
                    }


                    // The background inventory read starts only when none is already running, so
                    // two reads never overlap on the shared row list.
                    if (mblnIsThreadRunning == false)
                    {
                        if (blnWarehouseChanged)
                        {
                            BeginThreadDelegateReadInventory();
                        }
                    }
                }
                else
                {
                    if (chkShowInventory.IsChecked == true)
                    {
                        // The same running-thread guard also suppresses the single-row read.
                        if (mblnIsThreadRunning == false)
                        {
                            // Finds the edited row by SN and reads its inventory directly. The
                            // loop stops at the first match because the SN picks out one row.
                            for (intRealIndex = 0; intRealIndex <= mcolGoodsChose.Count - 1; intRealIndex++)
                            {
                                if (mcolGoodsChose[intRealIndex].GoodsID != null)
                                {
                                    if (mcolGoodsChose[intRealIndex].SN.Equals(strSN))
                                    {
                                        InventoryClass.ReadInventoryForChoseGoods(mcolGoodsChose[intRealIndex]);
                                        break;
                                    }
                                }
                            }
                        }
                    }



                }


            }
            catch (Exception exp)
            {
                // Any exception is shown and swallowed, so rows already reassigned before the
                // failure keep their new warehouse.
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Opens the modal goods selection window. It passes this form, the document kind (sales
        /// return or sales bill), the current row count, the search keywords, the last row's
        /// warehouse, and the selected customer's ID, name and reserved flag. After the window
        /// closes, totals are recalculated only if mblnNeedToRefreshTotalQTY was set in the
        /// meantime, and the flag is then cleared.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            SelectGoodsWindow goodsWin = default(SelectGoodsWindow);
            string strWarehouseID = null;
            string strCustomerName = "";
            int intCustomerIsReserved = 0;

            int intMsgID;
            int intTotalRows = 0;

            try
            {
                // Stops before any window opens when IsValidCSAndExRate returns false.
                if (IsValidCSAndExRate() == false)
                {
                    return;
                }

                // The last row's warehouse is handed to the window. With an empty list,
                // strWarehouseID stays null.
                if (mcolGoodsChose.Count > 0)
                {
                    strWarehouseID = mcolGoodsChose[mcolGoodsChose.Count - 1].WarehouseID;
                }


                // The wait cursor stays on while the dialog is open. The finally block resets it
                // even when an exception is thrown.
                Mouse.OverrideCursor = Cursors.Wait;


                goodsWin = new seltalor.GoodsFolder.SelectGoodsWindow
                {
                    Owner = Window.GetWindow(this)
                };

                // With no customer selected, the name stays "" and the reserved flag stays 0.
                if (cboCustomer.SelectedItem != null)
                {
                    CSClass cs = (CSClass)cboCustomer.SelectedItem;
                    strCustomerName = cs.name;
                    intCustomerIsReserved = cs.is_reserved;
                }

                // A return opens goods selection as a sales return, not as a sales bill.
                if (mblnIsReturn)
                {
                    intMsgID = gConst.MSG_ID_SR;
                }
                else
                {
                    intMsgID = gConst.MSG_ID_SB;// sales prices
                }

                // An empty row-count box sends 0. Text that isn't an integer makes int.Parse
                // throw, and the catch shows the message without opening the window.
                if (txtTotalRows.Text.Length > 0)
                {
                    intTotalRows = int.Parse(txtTotalRows.Text);
                }

                // The customer ID comes from SelectedValue, while the name and reserved flag come
                // from the selected CSClass item.
                goodsWin.ReceiveData(this, intMsgID, intTotalRows, strKeywords, strWarehouseID, cboCustomer.SelectedValue.ToString(), strCustomerName, intCustomerIsReserved);

                goodsWin.ShowDialog();

                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal();
                    mblnNeedToRefreshTotalQTY = false;
                }


            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// The keyword text is trimmed, so leading and trailing spaces don't reach the search.
        /// </summary>
        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

     

        /// <summary>
        /// Sets customer-detail visibility. For the reserved retail and wholesale customer IDs,
        /// address, contact, phone, fax, PO number and payment terms are hidden, and the payment
        /// box is locked. For other customers or no selection, those fields are shown, but PO
        /// number and payment terms are only made visible when enabled in system parameters;
        /// otherwise their visibility is left as it was. Route visibility follows EnabledPicking.
        /// </summary>
        private void HandleReservedCustomer(string strCustomerID)
        {
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    if (int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedRetail ||
                            int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedWholesale)
                    {
                        cboCustomerAddr.Visibility = Visibility.Hidden;
                        cboCustomerContact.Visibility = Visibility.Hidden;
                        txtCustomerTel.Visibility = Visibility.Hidden;
                        txtCustomerFax.Visibility = Visibility.Hidden;
                        txtCustomerPONo.Visibility = Visibility.Hidden;
                        cboPaymentTerms.Visibility = Visibility.Hidden;

                        // For reserved customers the payment box can't be edited and is filled
                        // with the total after discount, so the whole amount counts as paid.
                        txtThisPayment.IsEnabled = false;
                        txtThisPayment.Text = txtTotalAmountAfterDiscount.Text;

                    }
                    else
                    {
                        cboCustomerAddr.Visibility = Visibility.Visible;
                        cboCustomerContact.Visibility = Visibility.Visible;
                        txtCustomerTel.Visibility = Visibility.Visible;
                        txtCustomerFax.Visibility = Visibility.Visible;
                        if (gVar.SysPara.EnabledCustomerPONo)
                        {
                            txtCustomerPONo.Visibility = Visibility.Visible;
                        }

                        if (gVar.SysPara.EnabledPaymentTerms)
                        {
                            cboPaymentTerms.Visibility = Visibility.Visible;
                        }

                        // The payment box is editable only when the operation type allows editing
                        // and EnabledSmallChange is off.
                        txtThisPayment.IsEnabled = CanAddEdit(mintOPType) && gVar.SysPara.EnabledSmallChange == false;
                    }



                }
                else
                {
                    cboCustomerAddr.Visibility = Visibility.Visible;
                    cboCustomerContact.Visibility = Visibility.Visible;
                    txtCustomerTel.Visibility = Visibility.Visible;
                    txtCustomerFax.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledCustomerPONo)
                    {
                        txtCustomerPONo.Visibility = Visibility.Visible;
                    }

                    if (gVar.SysPara.EnabledPaymentTerms)
                    {
                        cboPaymentTerms.Visibility = Visibility.Visible;
                    }

                    txtThisPayment.IsEnabled = CanAddEdit(mintOPType) && gVar.SysPara.EnabledSmallChange == false;
                }


                if(gVar.SysPara.EnabledPicking)
                {
                    cboRoute.Visibility = Visibility.Visible;
                }
                else
                {
                    cboRoute.Visibility = Visibility.Hidden;
                }

                // Runs last, so an empty or null ID hides address, route, contact, phone and fax
                // whatever was set above. This includes the route when picking is enabled.
                if (strCustomerID == null || strCustomerID.Length <= 0)
                {
                    cboCustomerAddr.Visibility = Visibility.Hidden;
                    cboRoute.Visibility = Visibility.Hidden;
                    cboCustomerContact.Visibility = Visibility.Hidden;
                    txtCustomerTel.Visibility = Visibility.Hidden;
                    txtCustomerFax.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Empties the address and contact lists and the phone and fax boxes. ItemsSource is set to
        /// null before Items.Clear because WPF throws when Items is changed while an ItemsSource is
        /// bound.
        /// </summary>
        private void ClearAddrAndContact()
        {
            try
            {
                cboCustomerAddr.ItemsSource = null;
                cboCustomerAddr.Items.Clear();

                // Only the route selection is cleared; the route list itself keeps its items.
                cboRoute.SelectedValue = null;

                cboCustomerContact.ItemsSource = null;
                cboCustomerContact.Items.Clear();

                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Returns true only when the selected customer ID equals one of the two reserved customer
        /// IDs; no selection returns false. This method has no catch, so a non-numeric
        /// SelectedValue makes int.Parse throw into the caller's handler.
        /// </summary>
        private bool IsReservedCustomer()
        {
            if (cboCustomer.SelectedValue != null)
            {
                if (int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedRetail ||
                                int.Parse(cboCustomer.SelectedValue.ToString()) == gVar.CustomerIDReservedWholesale)
                {
                    return true;

                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the follow-up steps after a customer is chosen. When the customer differs from
        /// mstrOldCustomerID, the grid holds goods and the document is editable, the user is asked
        /// whether to reload prices. Currency is then set before any price reload, because
        /// ReadAllPricesFromDB uses moCSCurreny. The new customer is recorded as the old one at the
        /// end.
        /// </summary>
        private void HandlecboCustomerSelectionChange(string strCustomerID)
        {
            string strID;

            bool blnIsNeedReloadPrices = false;

            try
            {

                // mstrOldCustomerID is null until a customer has been recorded, so the first
                // selection never asks about reloading prices.
                if (mstrOldCustomerID != null && mstrOldCustomerID.Equals(cboCustomer.SelectedValue) == false)
                {
                    if (mcolGoodsChose.Count > 0)
                    {
                        if (CanAddEdit(mintOPType))
                        {
                            // A single row with no GoodsID is only the empty placeholder, so there
                            // are no prices to reload and the question is skipped.
                            if (mcolGoodsChose.Count == 1)
                            {
                                if (mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                                {
                                    if (MessageBox.Show(gFun.ReadTextFromLanguage("11459"),
                                        gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        blnIsNeedReloadPrices = true;
                                    }
                                }
                            }
                            else
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("11459"),
                                        gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    blnIsNeedReloadPrices = true;
                                }
                            }
                        }


                    }


                }


                // With no selection the currency is reset and the method returns early, so
                // mstrOldCustomerID still holds the previous customer.
                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = gConst.CURRENCY_ID_UNSPECIFIED;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";


                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                ShowCSOtherInfo(true);
                // Clears the address and contact lists so a reserved customer, for whom nothing is
                // loaded below, shows none of the previous customer's entries.
                ClearAddrAndContact();




                HandleReservedCustomer(strCustomerID);

                // Stored in mblnIsReservedCustomer. It reads the same combobox value that
                // HandleReservedCustomer has just used.
                mblnIsReservedCustomer = IsReservedCustomer();


                // Addresses and contacts are loaded only for non-reserved customers. The address
                // ID saved in the per-user ini entry CUSTOMER_ADDR for this customer is used to
                // preselect an address, with "" when nothing is stored.
                if (cboCustomer.SelectedValue == null || mblnIsReservedCustomer == false)
                {
                    strID = sysFun.ReadIniByIDAndUser("CUSTOMER_ADDR", strCustomerID, "");

                    CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strID);

                    CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID);
                }


                HandleCurrency(strCustomerID, true);

                SetVisiblePaymentBtns(mintOPType);

                // All row prices are re-read only when the user answered Yes. UpdateTotal(false)
                // then recomputes the totals from the new prices.
                if (blnIsNeedReloadPrices)
                {

                    SalesClass.ReadAllPricesFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);

                    UpdateTotal(false);


                }

                // Must run after the comparison at the top, so the next selection change is
                // compared with this customer.
                SetOldCustomerID();


                // Keeps at least one row in the grid, for example after clearing the customer has
                // removed the lone empty row.
                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_SALES, txtTotalRows, 1, mblnIsReturn);
                }




            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Only users with the exchange-rate edit right, or admins, get the dialog; for anyone else
        /// nothing happens. The modal dialog receives the currency, the customer and the goods
        /// list. After it closes, totals are recomputed and the rate is shown, with a rate of 0
        /// shown as an empty box.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    Settings.CurrencyChangeExRateFromDoc win = new Settings.CurrencyChangeExRateFromDoc()
                    {
                        Owner = Window.GetWindow(this)
                    };

                    win.ReceiveData(gConst.MSG_ID_SB, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);
                    win.ShowDialog();
                    UpdateTotal(false);

                    if (moCSCurreny.ExRate == 0)
                    {
                        txtExRate.Text = "";
                    }
                    else
                    {
                        txtExRate.Text = moCSCurreny.ExRate.ToString();
                    }
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Passes the click to HandleModfiyExRate, which also catches its own exceptions.
        /// </summary>
        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            try
            {
                HandleModfiyExRate();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// Sets moCSCurreny for the document and shows it. With multi-currency sales on, the
        /// currency may first be taken from the customer combobox, then loaded for the customer if
        /// still unspecified. With multi-currency off, the primary currency with rate 1 is copied
        /// in. The code and symbol labels and every row's symbol are then updated to match.
        /// </summary>
        private void HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            int intIndex;
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(gConst.DOC_CATEGORY_SALES, cboCustomer, ref moCSCurreny);
                    }

                    // When the currency is still unspecified it is loaded for the customer. A null
                    // result shows a message and returns before any label or row symbol is
                    // updated.
                    if (moCSCurreny.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED)
                    {
                        var oLoadedCurrency = CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }




                    // The primary currency is always shown with rate "1", whatever ExRate holds.
                    // Example: a primary-currency customer whose stored ExRate is 0 still shows
                    // "1".
                    if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                    {
                        txtExRate.Text = "1";
                    }
                    else
                    {
                        // For a foreign currency, a rate of 0 leaves the box empty instead of
                        // showing 0.
                        if (moCSCurreny.ExRate == 0)
                        {
                            txtExRate.Text = null;
                        }
                        else
                        {
                            txtExRate.Text = moCSCurreny.ExRate.ToString();
                        }
                    }
                }
                else
                {
                    // Copies the primary currency's fields one by one into the existing
                    // moCSCurreny object and fixes the rate at 1.
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;
                }



                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;

                // Visibility of the exchange-rate controls and the edit image is decided by
                // CurrencyClass from the operation type, customer and currency.
                CurrencyClass.SetVisibleCurrency(mintOPType, gConst.DOC_CATEGORY_SALES, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);

                txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTax.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTaxedSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolShipping.Text = moCSCurreny.CurrencySymbol;
                txtSymbolOtherFees.Text = moCSCurreny.CurrencySymbol;
                txtSymbolDeposit.Text = moCSCurreny.CurrencySymbol;
                txtSymbolDepositDeduction.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTotalPaid.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolAdjustment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmountAfterDiscount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolBalanceDue.Text = moCSCurreny.CurrencySymbol;

                // set currency symbol of goods list
                for (intIndex = 0; intIndex <= mcolGoodsChose.Count - 1; intIndex++)
                {
                    mcolGoodsChose[intIndex].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }


            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }


        /// <summary>
        /// Records the current customer ID as the baseline for the next price-reload comparison, or
        /// null when nothing is selected.
        /// </summary>
        private void SetOldCustomerID()
        {
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    mstrOldCustomerID = cboCustomer.SelectedValue.ToString();
                }
                else
                {
                    mstrOldCustomerID = null;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }


        /// <summary>
        /// Copies the selected CSClass into moCS and shows its price type name. Delivery way and
        /// payment terms defaults are applied only when blnIsFromComboBoxSelection is true and the
        /// matching feature is enabled. With false, the current choices are kept.
        /// </summary>
        private void ShowCSOtherInfo(bool blnIsFromComboBoxSelection)
        {
            try
            {
                if (cboCustomer.SelectedItem != null)
                {
                    // With no selected item, moCS keeps its previous value.
                    moCS = (CSClass)cboCustomer.SelectedItem;

                    txtPriceType.Text = SalesClass.GetPriceTypeName(moCS.price_level_id);

                    if (blnIsFromComboBoxSelection)
                    {
                        if (gVar.SysPara.EnabledDeliveryWay)
                        {
                            cboDeliveryWay.SelectedValue = moCS.delivery_way_id;
                        }

                        if (gVar.SysPara.EnabledPaymentTerms)
                        {
                            cboPaymentTerms.SelectedValue = moCS.payment_terms_id;
                        }
                    }
                }

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }


        /// <summary>
        /// When picking is enabled, looks up the route of the given customer address and selects
        /// it. A null or empty result leaves the current route selection unchanged. When picking is
        /// disabled, the route selection is cleared.
        /// </summary>
        private void ShowRoute(string strCustomerID,string strAddrID)
        {
            string strRouteID;
            try
            {
                if(gVar.SysPara.EnabledPicking)
                {
                    // The customer and address IDs are escaped with MySqlHelper.EscapeString and
                    // placed inside quotes, with null turned into "".
                    strRouteID = MysqlClass.GetOneFieldValue("select route_id from customer_supplier_addr where owner_id=" + gVar.gstrOwnerID + " "
                         + "and customer_supplier_id='" + MySqlHelper.EscapeString(strCustomerID ?? "") + "' and address_id='" + MySqlHelper.EscapeString(strAddrID ?? "") + "'");

                    if(strRouteID!=null && strRouteID.Length>0)
                    {
                        cboRoute.SelectedValue = strRouteID;
                    }
                }
                else
                {
                    cboRoute.SelectedValue = null;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// Handles customer combobox changes, ignoring them during the first load. Clearing the
        /// selection resets currency and the detail selections even without focus. A real selection
        /// goes on to HandlecboCustomerSelectionChange only while mblnFocusCS is true.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }


                if (cboCustomer.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = gConst.CURRENCY_ID_UNSPECIFIED;
                    moCSCurreny.CurrencyCode = "";
                    moCSCurreny.CurrencySymbol = "";
                    cboCustomerAddr.SelectedIndex = -1;
                    cboCustomerContact.SelectedIndex = -1;
                    txtPriceType.Text = "";
                    txtCSCurrencyCode1.Text = "";
                    cboPaymentTerms.SelectedIndex = -1;
                    cboDeliveryWay.SelectedIndex = -1;
                    // Only a lone row with no goods is removed; rows with goods stay. The grid can
                    // then be empty until a customer is chosen, when
                    // HandlecboCustomerSelectionChange adds a new empty row.
                    if (mcolGoodsChose.Count == 1)
                    {
                        if (mcolGoodsChose[0].GoodsID == null)
                        {
                            mcolGoodsChose.Clear();
                        }
                    }
               

                    return;
                }

                if (mblnFocusCS == false)
                {
                    return;
                }

                string strCustomerID = cboCustomer.SelectedValue.ToString();



                HandlecboCustomerSelectionChange(strCustomerID);

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);

            }


        }

        /// <summary>
        /// Clears mblnFocusUnitPrice, reformats the box with group separators at PriceDP decimals,
        /// and recomputes totals with UpdateTotal(true).
        /// </summary>
        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        /// <summary>
        /// Acts only while mblnFocusQty is set. DispalyedPriceClass recalculates the row using the
        /// sync-quantity option, the return flag and the tax-inclusive setting, and totals follow.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFocusQty == false)
                {
                    return;
                }

                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, mblnIsReturn, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Acts only while mblnFocusDiscPrice is set. The row is recalculated from the discounted
        /// price, then totals are updated.
        /// </summary>
        private void txtDisplayedDiscPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFocusDiscPrice == false)
                {
                    return;
                }

                DispalyedPriceClass.txtDisplayedDiscPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }


        }

        /// <summary>
        /// Acts only while mblnFocusAmount is set. The row is recalculated from the typed amount,
        /// taking the return flag into account, then totals are updated.
        /// </summary>
        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFocusAmount == false)
                {
                    return;
                }


                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, mblnIsReturn, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);

                UpdateTotal();


            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// Recomputes totals when the adjustment box changes, but only while mblnFocusAdjustment is
        /// set.
        /// </summary>
        private void txtAdjustment_TextChanged(object sender, TextChangedEventArgs e)
        {
            System.Windows.Controls.TextBox txtForUnitPrice = default(System.Windows.Controls.TextBox);
            try
            {
                if (mblnFocusAdjustment == false)
                {
                    return;
                }


                txtForUnitPrice = (System.Windows.Controls.TextBox)sender;
                // A lone "-" or blank text is skipped. A negative number is therefore applied only
                // once a digit follows, and clearing the box leaves the totals at their last
                // value.
                if (txtForUnitPrice.Text.Trim().Equals("-"))
                {
                    return;
                }

                if (txtForUnitPrice.Text.Trim().Length <= 0)
                {
                    return;
                }



                UpdateTotal(true);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }



        /// <summary>
        /// SalesClass switches the row's unit using the customer, currency and tax-inclusive
        /// setting, and totals are then recomputed.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SalesClass.HandleSwitchUnit(sender, mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                UpdateTotal(false);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Removes the row whose SN matches the clicked image's Tag. A lone empty row can't be
        /// removed, and a message is shown instead. After a removal, an emptied list gets a new
        /// empty row, rows are renumbered, and totals and batch-number visibility are refreshed.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int intIndex;
            string strSN;
            try
            {
                if (mcolGoodsChose.Count == 1)
                {
                    if (mcolGoodsChose[0].GoodsID == null)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                        return;
                    }
                }

                strSN = ((System.Windows.Controls.Image)sender).Tag.ToString();

                for (intIndex = 0; intIndex <= mcolGoodsChose.Count - 1; intIndex++)
                {
                    if (mcolGoodsChose[intIndex].SN.Equals(strSN))
                    {
                        if (mintOPType == OPTYPE_EDIT)
                        {
                            // 如果在編輯狀態下用戶刪除一項貨品，我們需要記錄下自動刪除那些batch在一個“垃圾桶”結構中，但絕不會更改batch 的數據庫保存，
                            // 直到用户保存單據時才會真正在數據方面更改，這么做是保證，如果用戶在編輯過程中取消了編輯，能夠回到原狀態。
                            if (mcolGoodsChose[intIndex].GoodsID != null)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[intIndex]);
                            }

                        }

                        // The loop breaks right after RemoveAt because removing a row shifts the
                        // indexes of the rows after it.
                        mcolGoodsChose.RemoveAt(intIndex);

                        if (mcolGoodsChose.Count == 0)
                        {
                            sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_SALES, txtTotalRows, 1, mblnIsReturn);

                        }

                        // Renumbers the rows so their numbers stay consecutive. Example: after
                        // removing row 2 of 3, the former row 3 becomes row 2.
                        sysFun.UpdateAllRowNo(mcolGoodsChose);

                        UpdateTotal();


                        SetVisibleBatchNo();

                        break;
                    }
                }

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Returns the highest sbid created by the current user for this owner. It returns null
        /// when the query throws, after the message has been shown.
        /// </summary>
        private string GetLatestBillIDAfterAddNew()
        {
            string strID = null;

            try
            {
                strID = MysqlClass.GetOneFieldValue("select max(sbid) as max_id from sb "
                                                               + " where owner_id=" + gVar.gstrOwnerID + " "
                                                               + "and created_by=" + gVar.gUser.UserID.ToString());


            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

            return strID;
        }

        /// <summary>
        /// Sets print, number and time panel visibility from the print right, the return flag and
        /// the operation type. For sales bills, intCount counts how many of the two extra print
        /// options (spPrintSB, spPrintDN) are hidden, and ppMore is hidden only when both are.
        /// Example: spPrintSB conditions fail but EnabledPrintDN is on with the right, so intCount
        /// is 1 and ppMore stays visible.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            int intCount = 0;
            try
            {
                // The print right is SbPrint or admin, and it also gates the extra print options
                // below.
                bool blnHasSBPrintRight = gVar.gUser.SbPrint==1 || gVar.gUser.IsAdmin==1;


                if (blnHasSBPrintRight)
                {
                    spPrint.Visibility = Visibility.Visible;
                }
                else
                {
                    spPrint.Visibility = Visibility.Hidden;
                }


                if (mblnIsReturn)
                {
                    ppMore.Visibility = Visibility.Hidden;
                }
                else
                {
                    // spPrintSB is hidden first and shown only when all three conditions hold, so
                    // its else branch only needs to count.
                    spPrintSB.Visibility = Visibility.Hidden;


                    if (gVar.gblnIsInstalledInternationalSW == true &&
                            gVar.SysPara.EnabledPrintSB == true &&
                            blnHasSBPrintRight == true
                            )
                    {
                        spPrintSB.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        intCount = intCount + 1;
                    }




                    if (gVar.SysPara.EnabledPrintDN == true && blnHasSBPrintRight == true)
                    {
                        spPrintDN.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spPrintDN.Visibility = Visibility.Hidden;
                        intCount = intCount + 1;
                    }


                    if (intCount == 2)
                    {
                        ppMore.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        ppMore.Visibility = Visibility.Visible;
                    }


                }



                // Hidden by default, so an operation type that matches no case leaves the number
                // panel hidden.
                spNo.Visibility = Visibility.Hidden;
                switch (intOPType)
                {
                    case OPTYPE_ADD:
                        {
                            spNo.Visibility = Visibility.Hidden;

                            break;
                        }
                    case OPTYPE_EDIT:
                    case OPTYPE_SHOW:
                        {
                            spNo.Visibility = Visibility.Visible;
                            spBillNo.Visibility = Visibility.Visible;
                            // With gblnIsInstalledInternationalSW set, returns show the bill
                            // number and sales bills show the invoice number instead. Without it,
                            // the invoice number is hidden and the bill number shown.
                            if (gVar.gblnIsInstalledInternationalSW)
                            {
                                if (mblnIsReturn)
                                {
                                    spInvoiceNo.Visibility = Visibility.Hidden;
                                    spBillNo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    spInvoiceNo.Visibility = Visibility.Visible;
                                    spBillNo.Visibility = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                spInvoiceNo.Visibility = Visibility.Hidden;
                            }

                            break;
                        }
                    // OPTYPE_ADD_FROM_VO shows only spOrderVoucherNo among the number panels.
                    case OPTYPE_ADD_FROM_VO:
                        {
                            spNo.Visibility = Visibility.Visible;
                            spBillNo.Visibility = Visibility.Hidden;
                            spInvoiceNo.Visibility = Visibility.Hidden;
                            spOrderVoucherNo.Visibility = Visibility.Visible;
                            break;
                        }
                }


                // Order, shipped and not-shipped quantity columns are shown only for
                // OPTYPE_ADD_FROM_VO.
                SetGridOrderQtyVisible(intOPType == OPTYPE_ADD_FROM_VO);

                // The time panel is hidden for both add modes and shown for edit and show.
                if (intOPType == OPTYPE_ADD || intOPType == OPTYPE_ADD_FROM_VO)
                {
                    spTime.Visibility = Visibility.Hidden;
                }
                else
                {
                    spTime.Visibility = Visibility.Visible;
                }

            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }

        /// <summary>
        /// Shows or hides the order, shipped and not-shipped columns and switches the quantity
        /// column header between two language texts. The SO number column is decided separately: it
        /// is visible when mblnIsMultipleSO is set or IsValidSOID holds, whatever blnIsVisible is.
        /// </summary>
        private void SetGridOrderQtyVisible(bool blnIsVisible)
        {
            try
            {
                if (blnIsVisible)
                {
                    grd.Columns[INDEX_ORDER_QTY].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_SHIP_QTY].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_NOT_SHIPPED_QTY].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_QTY].Header = gFun.ReadTextFromLanguage("10531");
                }
                else
                {
                    grd.Columns[INDEX_ORDER_QTY].Visibility = Visibility.Hidden;
                    grd.Columns[INDEX_SHIP_QTY].Visibility = Visibility.Hidden;
                    grd.Columns[INDEX_NOT_SHIPPED_QTY].Visibility = Visibility.Hidden;
                    grd.Columns[INDEX_QTY].Header = gFun.ReadTextFromLanguage("10100");
                }


                if (mblnIsMultipleSO || IsValidSOID())
                {
                    grd.Columns[INDEX_SO_NO].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[INDEX_SO_NO].Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }


        }

        /// <summary>
        /// Loads employees into cboSales. The last argument is true only for OPTYPE_ADD and
        /// OPTYPE_ADD_FROM_VO.
        /// </summary>
        private void LoadSalesperson()
        {
            try
            {
                EmployeeClass.cboLoadEmployee(cboSales, gConst.MSG_ID_SALE, "SALESMAN", mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO);
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Reads the linked order's deposit into mdecOrderDeposit and then calls
        /// GetDepositeBalance. An empty, null or non-positive ID skips everything and leaves
        /// mdecOrderDeposit unchanged. The field is reset to 0 before the query, so an order with
        /// no row gives 0.
        /// </summary>
        private void LoadDepositFromDB(string strSOID)
        {
            MySqlDataReader mrd = null;
            try
            {
                if (strSOID != null && strSOID.Length > 0)
                {
                    if (int.Parse(strSOID) > 0)
                    {
                        mdecOrderDeposit = 0;
                        // The int.Parse check above has confirmed strSOID is a positive number
                        // before it is placed unquoted in the SQL.
                        mrd = new MySqlCommand("select deposit from so "
                            + " where soid=" + strSOID + " and owner_id=" + gVar.gstrOwnerID, MysqlClass.Connection)
                        {
                            CommandTimeout = gConst.TIMEOUT_CMD
                        }.ExecuteReader();
                        if (mrd.Read())
                        {
                            mdecOrderDeposit = decimal.Parse(mrd["deposit"].ToString());
                        }

                        // The reader is closed before GetDepositeBalance runs, because a MySQL
                        // connection allows only one open reader at a time and this one uses the
                        // shared MysqlClass.Connection.
                        if (mrd != null && !mrd.IsClosed)
                        {
                            mrd.Close();
                        }


                        GetDepositeBalance(mintOPType, strSOID, mstrSBID);
                    }
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
            finally
            {
                // Closes the reader when an exception left it open.
                if (mrd != null && !mrd.IsClosed)
                {
                    mrd.Close();
                }
            }
        }

        /// <summary>
        /// Reads this bill's amount_received into mdecTotalAmountReceived, rounded to AmountDP
        /// decimals.
        /// </summary>
        private void GetAmountReceivedFromDB(string strSBID)
        {
            try
            {
                // Reset first, so a failed query or an empty result leaves 0.
                mdecTotalAmountReceived = 0;

               
                string strAmountReceived = MysqlClass.GetOneFieldValue("select amount_received from sb where sbid='" + MySqlHelper.EscapeString(strSBID ?? "") + "'"
                                            + " and owner_id=" + gVar.gstrOwnerID);

                if (strAmountReceived != null && strAmountReceived.Length > 0)
                {
                    mdecTotalAmountReceived = gFun.MyRound(decimal.Parse(strAmountReceived), gVar.SysPara.AmountDP);
                }



            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }
        }




        /// <summary>
        /// Adds up payments received against this invoice, leaving out deposit deductions and sales
        /// order deposits, so deposit deductions aren't counted twice. The total is rounded to AmountDP
        /// and stays 0 when there is no linked order or no payment.
        /// </summary>
        private void GetTotalPaidExceptDepositDeduction(string strSBID)
        {

            string strTotalPayment = null;


            try
            {
                mdecTotalPaidExceptDepositDeduction = 0;
                // The query filters by bill and owner and leaves out the two deposit document
                // types through a NOT IN list built from their constants. The null or empty check
                // keeps 0 when no value comes back.
                if (IsValidSOID() == true)
                {
                    strTotalPayment = MysqlClass.GetOneFieldValue("select sum(payment) as total_payment from receive_payement_vs_invoice"
                        + " where sbid='" + MySqlHelper.EscapeString(strSBID ?? "") + "' and owner_id=" + gVar.gstrOwnerID
                        + " and from_doc_type_id not in (" + gConst.DOC_TYPE_DEPOSIT_DEDUCTION.ToString() + "," + gConst.DOC_TYPE_SO_DEPOSITE.ToString() + ")");

                    if (strTotalPayment != null && strTotalPayment.Length > 0)
                    {
                        mdecTotalPaidExceptDepositDeduction = gFun.MyRound(decimal.Parse(strTotalPayment), gVar.SysPara.AmountDP);
                    }
                }
            }
            catch (Exception exp)
            {
                System.Windows.MessageBox.Show(exp.Message);
            }

        }



    }
}
