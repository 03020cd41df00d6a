/*
 * Edits one sales order in a tab. ReceiveData fills the header from table so or sq and the lines
 * into mcolGoodsChose. The grid and text handlers then keep each line's figures and the totals
 * panel current through UpdateTotal. Save writes the header, the lines, the deposit and, for an
 * order made from a quotation, the quotation's new status, all in one MySQL transaction. Removed
 * lines that already had a DetailID wait in mcolGoodsRemove so SaveDetail can delete their rows.
 * mblnLoading is raised while ReceiveData fills the fields, so the selection handlers neither
 * reprice lines nor reload currencies during loading.
 */
namespace seltalor.Sale
{
    using seltalor.GoodsFolder;
    using seltalor.MyClass;
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Sales order (msg id 3): add, edit and view an order with its lines, kept in so/so_detail.
    /// Opened by MainWindow with ReceiveData(op, id): op 1 add, 2 edit, 3 view, 7 add from the
    /// quotation whose sqid is the id. Shipping (Invoice op 5), SoList, SOFollowUp and
    /// CreatePOFromSO read what is saved here.
    /// </summary>
    public partial class SaleOrder : UserControl
    {
        /// <summary>
        /// Read by MainWindow to tell whether the open tab already shows the asked-for order.
        /// </summary>
        public static int mintOPType = -1;

        /// <summary>
        /// Id (soid) of the order shown, or null while a new order is unsaved. Save's update,
        /// SaveDetail's rows and printing all use it; btnPrint_Click saves first when it is null.
        /// </summary>
        public static string mstrCurOrderID = null;

        /// <summary>
        /// Quotation link stored in so.sqid. It is "-1" when there is none. It becomes the
        /// quotation id for an add from a quotation and is read back from so.sqid on edit, so
        /// saving an edited order keeps the link.
        /// </summary>
        private string mstrSQID = "-1";

        /// <summary>
        /// Lines bound to the grid. Rows whose GoodsID is null are blank rows, and totals and
        /// saving skip them.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Lines taken off the grid that already had a so_detail row (DetailID set). SaveDetail
        /// deletes these rows before writing the remaining lines.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();

        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();

        /// <summary>
        /// Customers shown in cboCustomer, filled by CopyToColCSFromMem.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass>();

        /// <summary>
        /// Currency and exchange rate of the order. Both are saved on the header and on every line.
        /// ShowCustomer swaps in the primary currency at rate 1 when no usable currency is set.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();

        /// <summary>
        /// Customer object behind cboCustomer's selection, null until one is chosen. Prices, the
        /// default delivery way and the is_reserved value passed to the goods picker come from it.
        /// </summary>
        private CSClass moCS;

        /// <summary>
        /// Running line serial, passed by ref when lines are loaded or added. btnRemove_Click finds
        /// a row by matching its SN to the button's Tag.
        /// </summary>
        private int mintSN;

        /// <summary>
        /// 1 when entered prices include tax. In that case UpdateTotal derives the subtotal from
        /// the taxed amounts instead of the other way round.
        /// </summary>
        private int mintIsTaxInclusive;

        /// <summary>
        /// True only inside ReceiveData; the finally block there clears it even after an error.
        /// </summary>
        private bool mblnLoading;

        public SaleOrder()
        {
            try
            {
                InitializeComponent();
                // Both dates default to today. LoadHeader replaces them only for a stored order;
                // an order made from a quotation keeps today's dates.
                dateVoucher.SelectedDate = DateTime.Now;
                dateShip.SelectedDate = DateTime.Now;
                grd.ItemsSource = mcolGoodsChose;
                // With sales tax off, the rate panel is hidden, UpdateTotal shows zero tax and
                // Save stores a rate of "0".
                if (!gVar.SysPara.EnabledSalesTax)
                {
                    spTaxRate.Visibility = Visibility.Collapsed;
                }
                spPaymentTerms.Visibility = gVar.SysPara.EnabledPaymentTerms ? Visibility.Visible : Visibility.Collapsed;
                spDeliveryWay.Visibility = gVar.SysPara.EnabledDeliveryWay ? Visibility.Visible : Visibility.Collapsed;
                sysFun.LoadPaymentTerms(cboPaymentTerms);
                sysFun.LoadDeliveryWay(gConst.MSG_ID_SO, cboDeliveryWay, true, false);
                PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, gConst.MSG_ID_SO, "PAYMENT_MODE", false, false);
                // Sets mintIsTaxInclusive through cboIsTaxInclusive_SelectionChanged when the
                // choice is shown; otherwise prices exclude tax.
                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void ReceiveData(int intOPType, string strID = null)
        {
            try
            {
                // Raised before any combo is filled. Setting cboCustomer or cboIsTaxInclusive in
                // LoadHeader would otherwise fire their handlers, reload the customer's currency
                // and reprice the loaded lines.
                mblnLoading = true;
                mintOPType = intOPType;
                // Reset on every call so a link from a previously shown order is not carried over.
                mstrSQID = "-1";
                EmployeeClass.cboLoadEmployee(cboSales, gConst.MSG_ID_SALE, "SALESMAN", intOPType == gConst.OP_TYPE_ADD, true, true, true, false, false, false);
                LoadCustomers();
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    mstrCurOrderID = null;
                    // No number is shown for a plain add, because Save generates it from the
                    // voucher date.
                    spVoucherNo.Visibility = Visibility.Collapsed;
                    EmployeeClass.SelectEmployeeByUser(cboSales);
                    // Only a plain add takes the default rate; the other modes take the rate
                    // stored with the quotation or order.
                    if (gVar.SysPara.EnabledSalesTax) txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                }
                else if (mintOPType == gConst.OP_TYPE_ADD_FROM_QTN)
                {
                    // The quotation's customer, terms and lines become a new order; its lines are
                    // inserted as new so_detail rows.
                    mstrCurOrderID = null;
                    mstrSQID = strID;
                    spVoucherNo.Visibility = Visibility.Visible;
                    LoadHeader("sq", "sqid", strID);
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_QTN, gConst.OP_TYPE_VIEW, ref mintSN, strID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                    // The lines were read in view mode from the quotation, so their DetailIDs are
                    // quotation row ids. Clearing them makes SaveDetail insert each line rather
                    // than update a so_detail row with that id.
                    for (int i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        mcolGoodsChose[i].DetailID = null;
                        mcolGoodsChose[i].IsNewAdded = true;
                        mcolGoodsChose[i].IsEnabled = true;
                    }
                    // Clears any number left from an order shown earlier in this tab; Save
                    // generates a new one. The quotation's number is shown in txtQtnNo instead.
                    txtVoucherNo.Text = "";
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT || mintOPType == gConst.OP_TYPE_VIEW)
                {
                    mstrCurOrderID = strID;
                    spVoucherNo.Visibility = Visibility.Visible;
                    LoadHeader("so", "soid", strID);
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_SO, mintOPType, ref mintSN, strID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                }
                // Run after loading, so view mode also locks the fields that LoadHeader just
                // filled.
                Permission();
                // Recomputes the totals panel from the loaded lines, since the header's stored
                // totals are not shown.
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                mblnLoading = false;
            }
        }

        private void Permission()
        {
            // Only view mode locks the form. Add, add from quotation and edit leave every control
            // listed here editable. The grid is both read-only and disabled, which also disables
            // its remove buttons.
            bool blnCanEdit = mintOPType != gConst.OP_TYPE_VIEW;
            cboCustomer.IsEnabled = blnCanEdit;
            cboSales.IsEnabled = blnCanEdit;
            dateVoucher.IsEnabled = blnCanEdit;
            dateShip.IsEnabled = blnCanEdit;
            txtCustomerPONo.IsReadOnly = !blnCanEdit;
            txtDesc.IsReadOnly = !blnCanEdit;
            txtTaxRate.IsReadOnly = !blnCanEdit;
            spOtherInfo.IsEnabled = blnCanEdit;
            spDeposit.IsEnabled = blnCanEdit;
            grd.IsReadOnly = !blnCanEdit;
            grd.IsEnabled = blnCanEdit;
            btnSelectGoods.IsEnabled = blnCanEdit;
            btnSave.IsEnabled = blnCanEdit;
        }

        private bool LoadCustomers()
        {
            // The result is true whenever no exception is thrown, whether or not the combo was
            // refilled; it is false only after an error message.
            bool blnRet = false;
            try
            {
                if (sysFun.LoadCSToCollectionFromDB(true, false))
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                }
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        /// <summary>
        /// Reads the header of an order (so) or of the quotation it is made from (sq); both
        /// tables share these column names.
        /// </summary>
        private void LoadHeader(string strTable, string strIDName, string strID)
        {
            MySqlDataReader dr = null;
            string strCustomerID = null;
            string strCustomerAddrID = null;
            string strCustomerContactID = null;
            try
            {
                // Table and id column are built into the text, so only the pairs passed by
                // ReceiveData ("so"/"soid" and "sq"/"sqid") fit here. The id and the owner go in
                // as parameters, so a row of another owner is never read.
                MySqlCommand cmd = new MySqlCommand("select * from " + strTable + " where " + strIDName + "=@id and owner_id=@owner_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@id", strID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                dr = cmd.ExecuteReader();
                // When no row matches, the customer id stays null, which clears cboCustomer
                // further down; the other fields keep their earlier values.
                if (dr.Read())
                {
                    strCustomerID = dr["customer_id"].ToString();
                    strCustomerAddrID = dr["customer_address_id"].ToString();
                    strCustomerContactID = dr["customer_contact_id"].ToString();
                    cboSales.SelectedValue = dr["sales_id"].ToString();
                    cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                    // The order keeps the column name payment_tearms_id; the quotation has payment_terms_id.
                    cboPaymentTerms.SelectedValue = dr[strTable == "so" ? "payment_tearms_id" : "payment_terms_id"].ToString();
                    // The field is set directly because cboIsTaxInclusive_SelectionChanged returns
                    // early while mblnLoading is true.
                    mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                    cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
                    txtDesc.Text = dr["description"].ToString();
                    // The stored rate is rounded to TaxRateDP places for display; for example,
                    // 5.000 with two places shows as 5.00.
                    txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                    // The customer's currency is the starting point, and the previous one is kept
                    // if none is found. A currency and rate stored on the document then override
                    // it, so a saved order keeps its own exchange rate.
                    moCSCurreny = CurrencyClass.LoadCurrencyOfCustomer(strCustomerID) ?? moCSCurreny;
                    if (dr["currency_id"] != DBNull.Value)
                    {
                        moCSCurreny.CurrencyID = int.Parse(dr["currency_id"].ToString());
                        moCSCurreny.ExRate = decimal.Parse(dr["ex_rate"].ToString());
                    }
                    // Only an order has its own number, dates, customer PO, deposit, payment mode
                    // and quotation link. A quotation's number goes to txtQtnNo, so the new
                    // order's number stays empty.
                    if (strTable == "so")
                    {
                        txtVoucherNo.Text = dr["voucher_no"].ToString();
                        dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date"]);
                        if (dr["ship_date"] != DBNull.Value)
                        {
                            dateShip.SelectedDate = Convert.ToDateTime(dr["ship_date"]);
                        }
                        txtCustomerPONo.Text = dr["customer_po_no"].ToString();
                        txtDeposit.Text = gFun.MyRound(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP).ToString();
                        cboPaymentMode.SelectedValue = dr["settlement_account_id"].ToString();
                        // A null sqid maps to "-1", the same value used when no quotation is
                        // involved.
                        mstrSQID = dr["sqid"] == DBNull.Value ? "-1" : dr["sqid"].ToString();
                    }
                    else
                    {
                        txtQtnNo.Text = dr["voucher_no"].ToString();
                    }
                }
                // Closed here, not only in finally, so the reader is no longer open while the
                // customer combos below are filled.
                dr.Close();
                dr = null;
                // Selected while mblnLoading is true, so the selection handler does not reload
                // currency or reprice the lines. ShowCustomer then picks up moCS and shows the
                // currency already chosen.
                cboCustomer.SelectedValue = strCustomerID;
                ShowCustomer();
                // The stored address id is passed so it is preselected. The contact is chosen by
                // value after its list is loaded.
                CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strCustomerAddrID);
                CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                cboCustomerContact.SelectedValue = strCustomerContactID;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Reached with an open reader only when an exception occurred before the explicit
                // close.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        private void ShowCustomer()
        {
            if (cboCustomer.SelectedItem != null)
            {
                // With nothing selected, moCS keeps whatever customer it held before.
                moCS = (CSClass)cboCustomer.SelectedItem;
            }
            // Falls back to the primary currency at rate 1. This happens when multi-currency sales
            // are off, even if a currency was read from the document, and also when the currency
            // is missing or its CurrencyID is not positive.
            if (!gVar.SysPara.EnableMCurrencySales || moCSCurreny == null || moCSCurreny.CurrencyID <= 0)
            {
                moCSCurreny = new CurrencyClass();
                moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                moCSCurreny.ExRate = 1;
            }
            txtCSCurrencyCode.Text = moCSCurreny.CurrencyCode;
            txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
            txtSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
        }

        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skipped while loading, because LoadHeader sets the customer and currency itself.
                if (mblnLoading || cboCustomer.SelectedValue == null)
                {
                    return;
                }
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // With multi-currency sales, the newly chosen customer's currency replaces the
                    // order's. A failed lookup shows a message and leaves an empty CurrencyClass;
                    // ShowCustomer turns that into the primary currency if its CurrencyID is not
                    // positive.
                    moCSCurreny = CurrencyClass.LoadCurrencyOfCustomer(cboCustomer.SelectedValue.ToString());
                    if (moCSCurreny == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                        moCSCurreny = new CurrencyClass();
                    }
                }
                ShowCustomer();
                // Address and contact lists are reloaded for the new customer, with no address
                // preselected.
                CSClass.cboLoadCustomerAddr(cboCustomerAddr, cboCustomer.SelectedValue.ToString(), null);
                CSClass.cboLoadCustomerContact(cboCustomerContact, cboCustomer.SelectedValue.ToString(), true);
                // The customer's default delivery way is applied only when the delivery-way
                // feature is on.
                if (moCS != null && gVar.SysPara.EnabledDeliveryWay)
                {
                    cboDeliveryWay.SelectedValue = moCS.delivery_way_id;
                }
                // Lines are repriced only when there is real goods on the list; a single row with
                // a null GoodsID is just the blank row. Prices are re-read for the new customer
                // and currency, and the totals follow.
                if (mcolGoodsChose.Count > 0 && !(mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null))
                {
                    SalesClass.ReadAllPricesFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                    UpdateTotal();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called by SelectGoodsWindow for each chosen goods: a goods already on the list gets
        /// one more, any other is added with the customer's price.
        /// </summary>
        public bool AddToCart(string strGoodsID)
        {
            bool blnRet = false;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // When the same goods may not appear twice, the existing line is bumped
                    // instead of a new one added.
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID) && !gVar.SysPara.AllowSameItemOnList)
                    {
                        if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)
                        {
                            // The quantity's absolute value plus one: "-3" becomes "4" and "2"
                            // becomes "3". An empty quantity is left as it is, yet the call still
                            // reports success.
                            mcolGoodsChose[i].QTY = (Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY)) + 1).ToString();
                            if (mcolGoodsChose[i].UnitPrice != null)
                            {
                                // The line amounts are recomputed only when the line has a unit
                                // price.
                                SalesClass.UpdateAmount(ref mcolGoodsChose, i, true, true, true);
                            }
                        }
                        UpdateTotal();
                        return true;
                    }
                }
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                // The result of adding the line from the database becomes this method's result;
                // the header tax rate and tax-inclusive flag are passed along with it.
                blnRet = sysFun.AddItemToListFromDB(gConst.MSG_ID_SO, mcolGoodsChose, strGoodsID, ref mintSN, moCS, moCSCurreny, grd, txtTaxRate.Text.Trim(), false, false, false, -1, 1m, false, 1, null, mintIsTaxInclusive);
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A customer is required before goods are picked, because the picker receives the
                // customer's id, name and is_reserved value, and line prices depend on moCS.
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return;
                }
                // The picker is told how many real rows the order already has.
                int intTotalRows = sysFun.GetTotalRows(mcolGoodsChose);
                var win = new SelectGoodsWindow();
                win.Owner = Window.GetWindow(this);
                win.ReceiveData(this, gConst.MSG_ID_SO, intTotalRows, null, null, cboCustomer.SelectedValue.ToString(), cboCustomer.Text, moCS == null ? 0 : moCS.is_reserved);
                win.ShowDialog();
                // Recomputed after the dialog closes, covering all lines that AddToCart added
                // while it was open.
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each remove button's Tag holds its row's SN.
                string strSN = (sender as Button).Tag.ToString();
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        // A line already (partly) shipped stays on the order.
                        if (mcolGoodsChose[i].ShippedQTY != null && gFun.IsDecimal(mcolGoodsChose[i].ShippedQTY) && decimal.Parse(mcolGoodsChose[i].ShippedQTY) != 0)
                        {
                            return;
                        }
                        // Only lines that already have a so_detail row need deleting at save time;
                        // new lines are simply dropped.
                        if (mcolGoodsChose[i].DetailID != null)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[i]);
                        }
                        mcolGoodsChose.RemoveAt(i);
                        // Row numbers are renumbered because SaveDetail stores RowNo as sort_id.
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotal();
                        // Only the first row with this SN is removed.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reacts only to typing in a focused box, so text written back by the recalculation
            // does not trigger another recalculation.
            if (!(sender as TextBox).IsKeyboardFocused) return;
            DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, false, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
            UpdateTotal();
        }

        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender as TextBox).IsKeyboardFocused) return;
            DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
            UpdateTotal();
        }

        private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender as TextBox).IsKeyboardFocused) return;
            DispalyedPriceClass.txtDiscountRate_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
            UpdateTotal();
        }

        private void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same focus rule as the line boxes. An empty rate is applied to the lines as "0".
            if (!txtTaxRate.IsKeyboardFocused) return;
            // The header rate is copied into every line, as the quotation does.
            SalesClass.UpdateAllTaxRate(txtTaxRate.Text.Trim().Length > 0 ? txtTaxRate.Text.Trim() : "0", ref mcolGoodsChose);
            UpdateTotal();
        }

        /// <summary>
        /// Switching tax-inclusive rederives each line from its displayed figures, as the
        /// quotation does.
        /// </summary>
        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while loading; LoadHeader sets mintIsTaxInclusive itself.
            if (mblnLoading || cboIsTaxInclusive.SelectedValue == null) return;
            mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
            DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
            UpdateTotal();
        }

        /// <summary>
        /// Totals as the quotation computes them: the subtotal sums the line amounts; tax is the
        /// sum of the line taxes with taxed prices, else the header rate on the subtotal.
        /// </summary>
        private void UpdateTotal()
        {
            try
            {
                decimal decTotalQTY = 0, decTotalAmount = 0, decTaxedAmount = 0, decTotalTax = 0;
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    // Blank rows are skipped, and values that do not parse as decimals add
                    // nothing.
                    if (mcolGoodsChose[i].GoodsID == null) continue;
                    if (mcolGoodsChose[i].QTY != null && gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        decTotalQTY += decimal.Parse(mcolGoodsChose[i].QTY);
                    if (mcolGoodsChose[i].Amount != null && gFun.IsDecimal(mcolGoodsChose[i].Amount))
                        decTotalAmount += decimal.Parse(mcolGoodsChose[i].Amount);
                    if (mcolGoodsChose[i].TaxedAmount != null && gFun.IsDecimal(mcolGoodsChose[i].TaxedAmount))
                        decTaxedAmount += decimal.Parse(mcolGoodsChose[i].TaxedAmount);
                    // Line taxes are summed only when taxed prices are enabled. Otherwise the tax
                    // is recomputed below from the header rate.
                    if (gVar.SysPara.EnabledSalesTaxedPrice && mcolGoodsChose[i].Tax != null && gFun.IsDecimal(mcolGoodsChose[i].Tax))
                        decTotalTax += decimal.Parse(mcolGoodsChose[i].Tax);
                }
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        string strTaxRate = txtTaxRate.Text.Trim();
                        if (!gFun.IsDecimal(strTaxRate)) strTaxRate = "0";
                        // The header rate applies to the summed amounts. For example, amounts of
                        // 200 at a rate of 5 give 200 × 5 / 100 = 10, rounded to AmountDP places.
                        decTotalTax = gFun.MyRound(decTotalAmount * decimal.Parse(strTaxRate) / 100, gVar.SysPara.AmountDP);
                    }
                }
                else
                {
                    decTotalTax = 0;
                }
                // Tax-inclusive: a taxed sum of 105 with tax 5 shows a subtotal of 100.
                // Tax-exclusive: a subtotal of 100 plus tax 5 gives a total of 105.
                if (mintIsTaxInclusive == 1)
                    decTotalAmount = decTaxedAmount - decTotalTax;
                else
                    decTaxedAmount = decTotalAmount + decTotalTax;

                // These formatted texts are what Save later reads back through SqlNumber for the
                // header totals.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQTY, gVar.SysPara.QtyDP);
                txtSubtotal.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTaxedAmount, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static string SqlNumber(string strValue)
        {
            // A null or blank value becomes "0"; anything else goes through StandardSQLNumber.
            if (strValue == null || strValue.Trim().Length <= 0) return "0";
            return gFun.StandardSQLNumber(strValue);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private bool Save()
        {
            MySqlTransaction transaction = null;
            bool blnRet = false;
            try
            {
                // Checks run in order: customer, salesman, at least one real line, then each
                // line's quantity is present and decimal. The first failure shows its message
                // (with the row number for lines) and stops.
                if (cboCustomer.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return false;
                }
                if (cboSales.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30223"));
                    return false;
                }
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (mcolGoodsChose.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                        return false;
                    }
                    if (!gFun.IsDecimal(mcolGoodsChose[i].QTY))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                        return false;
                    }
                }
                // Recomputed first because the header totals are saved from the totals text boxes.
                UpdateTotal();
                // A deposit that does not parse counts as 0. Any non-zero deposit needs a payment
                // mode.
                decimal decDeposit = gFun.IsDecimal(txtDeposit.Text.Trim()) ? decimal.Parse(txtDeposit.Text.Trim()) : 0;
                if (decDeposit != 0 && cboPaymentMode.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30024"));
                    return false;
                }

                bool blnIsAdd = mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_QTN;
                string strVoucherNo = txtVoucherNo.Text;
                if (blnIsAdd)
                {
                    // The new number is taken before the transaction starts. An empty result ends
                    // the save here with no message shown by this method.
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, gConst.DOC_TYPE_SO, false);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }
                string strTaxRate = gVar.SysPara.EnabledSalesTax ? SqlNumber(txtTaxRate.Text.Trim()) : "0";
                // Typed addresses, contacts, delivery methods and payment terms are found or added
                // as the quotation does; -1 means none.
                string strCustomerID = cboCustomer.SelectedValue.ToString();
                string strCustomerAddrID = sysFun.GetCustomerAddrID(cboCustomerAddr, strCustomerID) ?? "-1";
                string strCustomerContactID = sysFun.GetCustomerContactID(cboCustomerContact, "", strCustomerID, "") ?? "-1";
                string strDeliveryWayID = sysFun.GetDeliveryWayID(cboDeliveryWay, null) ?? "-1";
                string strPaymentTermsID = sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim()) ?? "-1";
                // The payment mode is stored only together with a deposit; otherwise it is "-1".
                string strPaymentModeID = decDeposit != 0 ? cboPaymentMode.SelectedValue.ToString() : "-1";

                // Header, lines, deposit receipt and quotation status share this transaction, so
                // any failure rolls all of them back.
                transaction = MysqlClass.Connection.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Transaction = transaction;
                if (blnIsAdd)
                {
                    // A new order starts with nothing shipped, zero shipping, other fees and
                    // adjustment, a total after discount equal to the total, and the not-started
                    // status.
                    cmd.CommandText = "insert into so(owner_id,customer_id,customer_address_id,customer_contact_id,sales_id,voucher_no,voucher_date,ship_date,customer_po_no,description,is_tax_inclusive,total_order_qty,total_shiped_qty,subtotal,tax_rate,tax,taxed_subtotal,shipping,other_fees,total_amount,adjustment,total_amount_after_discount,deposit,currency_id,ex_rate,status_id,sqid,delivery_way_id,payment_tearms_id,settlement_account_id,created_by)"
                        + " values(@owner_id,@customer_id,@customer_address_id,@customer_contact_id,@sales_id,@voucher_no,@voucher_date,@ship_date,@customer_po_no,@description,@is_tax_inclusive,@total_order_qty,0,@subtotal,@tax_rate,@tax,@taxed_subtotal,0,0,@total_amount,0,@total_amount,@deposit,@currency_id,@ex_rate,@status_id,@sqid,@delivery_way_id,@payment_tearms_id,@settlement_account_id,@user_id)";
                    cmd.Parameters.AddWithValue("@voucher_no", strVoucherNo);
                    cmd.Parameters.AddWithValue("@status_id", gConst.STATUS_NOT_STARTED_YET);
                    cmd.Parameters.AddWithValue("@sqid", mstrSQID);
                }
                else
                {
                    // The update keeps the stored adjustment and adds it to the new total: a total
                    // of 500 with an adjustment of -20 gives 480. The voucher number, status,
                    // shipped quantity and sqid are left unchanged.
                    cmd.CommandText = "update so set customer_id=@customer_id,customer_address_id=@customer_address_id,customer_contact_id=@customer_contact_id,delivery_way_id=@delivery_way_id,payment_tearms_id=@payment_tearms_id,deposit=@deposit,settlement_account_id=@settlement_account_id,sales_id=@sales_id,voucher_date=@voucher_date,ship_date=@ship_date,customer_po_no=@customer_po_no,description=@description,is_tax_inclusive=@is_tax_inclusive,total_order_qty=@total_order_qty,subtotal=@subtotal,tax_rate=@tax_rate,tax=@tax,taxed_subtotal=@taxed_subtotal,total_amount=@total_amount,total_amount_after_discount=@total_amount+ifnull(adjustment,0),currency_id=@currency_id,ex_rate=@ex_rate,modified_by=@user_id"
                        + " where soid=@soid and owner_id=@owner_id";
                    cmd.Parameters.AddWithValue("@soid", mstrCurOrderID);
                }
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                cmd.Parameters.AddWithValue("@customer_address_id", strCustomerAddrID);
                cmd.Parameters.AddWithValue("@customer_contact_id", strCustomerContactID);
                cmd.Parameters.AddWithValue("@delivery_way_id", strDeliveryWayID);
                cmd.Parameters.AddWithValue("@payment_tearms_id", strPaymentTermsID);
                cmd.Parameters.AddWithValue("@deposit", decDeposit);
                cmd.Parameters.AddWithValue("@settlement_account_id", strPaymentModeID);
                cmd.Parameters.AddWithValue("@sales_id", cboSales.SelectedValue.ToString());
                cmd.Parameters.AddWithValue("@voucher_date", dateVoucher.SelectedDate.Value);
                // The ship date falls back to the voucher date, and the time part is dropped.
                cmd.Parameters.AddWithValue("@ship_date", (dateShip.SelectedDate ?? dateVoucher.SelectedDate).Value.Date);
                cmd.Parameters.AddWithValue("@customer_po_no", txtCustomerPONo.Text.Trim());
                cmd.Parameters.AddWithValue("@description", txtDesc.Text.Trim());
                cmd.Parameters.AddWithValue("@is_tax_inclusive", mintIsTaxInclusive);
                cmd.Parameters.AddWithValue("@total_order_qty", SqlNumber(txtTotalQty.Text));
                cmd.Parameters.AddWithValue("@subtotal", SqlNumber(txtSubtotal.Text));
                cmd.Parameters.AddWithValue("@tax_rate", strTaxRate);
                cmd.Parameters.AddWithValue("@tax", SqlNumber(txtTotalTax.Text));
                // The taxed subtotal and the total amount are both the taxed total, since this
                // form adds no shipping or fees.
                cmd.Parameters.AddWithValue("@taxed_subtotal", SqlNumber(txtTotalAmount.Text));
                cmd.Parameters.AddWithValue("@total_amount", SqlNumber(txtTotalAmount.Text));
                cmd.Parameters.AddWithValue("@currency_id", moCSCurreny.CurrencyID);
                cmd.Parameters.AddWithValue("@ex_rate", moCSCurreny.ExRate);
                cmd.Parameters.AddWithValue("@user_id", gVar.gUser.UserID);
                // Anything other than exactly one affected row rolls back and returns false
                // without a message.
                if (cmd.ExecuteNonQuery() != 1)
                {
                    transaction.Rollback();
                    return false;
                }
                // A new order's id is the auto-increment id from the insert on this command; an
                // edit keeps its current id.
                string strSOID = blnIsAdd ? cmd.LastInsertedId.ToString() : mstrCurOrderID;

                if (!SaveDetail(transaction, strSOID, strTaxRate))
                {
                    transaction.Rollback();
                    return false;
                }
                // The deposit is a receipt from the order (from-document type 23), as the receipt
                // screen and the order's delete read it back.
                if (sysFun.SaveSalesPayment(gConst.MSG_ID_SO, mintOPType, transaction, strSOID, strCustomerID, dateVoucher.SelectedDate.Value, gFun.FormatDate(dateVoucher.SelectedDate.Value), strVoucherNo,
                    decDeposit, strPaymentModeID, cboSales.SelectedValue.ToString(), gConst.DOC_TYPE_SO_DEPOSITE, strSOID, strSOID, moCSCurreny.CurrencyID, gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString()), 0) < 0)
                {
                    transaction.Rollback();
                    return false;
                }

                // A quotation turned into an order is marked as ordered, as QtnList expects.
                if (mintOPType == gConst.OP_TYPE_ADD_FROM_QTN)
                {
                    // The result of this update is not checked before commit.
                    MySqlCommand cmdQtn = new MySqlCommand("update sq set status_id=@status_id where sqid=@sqid and owner_id=@owner_id", MysqlClass.Connection, transaction);
                    cmdQtn.Parameters.AddWithValue("@status_id", gConst.QTN_STATUS_PLACE_ORDER);
                    cmdQtn.Parameters.AddWithValue("@sqid", mstrSQID);
                    cmdQtn.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmdQtn.ExecuteNonQuery();
                }
                transaction.Commit();
                // Cleared so the catch block never rolls back a transaction that is already
                // committed.
                transaction = null;
                // Flags that tell the list screens to reload their data.
                gVar.NeedRefreshSOList = true;
                gVar.NeedRefreshSOFollowUp = true;
                if (mintOPType == gConst.OP_TYPE_ADD_FROM_QTN) gVar.NeedRefreshQtnList = true;

                MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                // Reloading in edit mode sets mstrCurOrderID, shows the new voucher number and
                // reloads the lines with their DetailIDs, so the next save updates rows instead of
                // inserting them again.
                ReceiveData(gConst.OP_TYPE_EDIT, strSOID);
                blnRet = true;
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                MessageBox.Show(ex.Message);
            }
            return blnRet;
        }

        private bool SaveDetail(MySqlTransaction transaction, string strSOID, string strTaxRate)
        {
            // Deletes come first, each limited to this order and owner. Removed lines without a
            // DetailID have no row to delete.
            for (int i = 0; i < mcolGoodsRemove.Count; i++)
            {
                if (mcolGoodsRemove[i].DetailID == null) continue;
                MySqlCommand cmdDelete = new MySqlCommand("delete from so_detail where row_id=@row_id and soid=@soid and owner_id=@owner_id", MysqlClass.Connection, transaction);
                cmdDelete.Parameters.AddWithValue("@row_id", mcolGoodsRemove[i].DetailID);
                cmdDelete.Parameters.AddWithValue("@soid", strSOID);
                cmdDelete.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmdDelete.ExecuteNonQuery();
            }

            for (int i = 0; i < mcolGoodsChose.Count; i++)
            {
                GoodsChoseClass oGoods = mcolGoodsChose[i];
                // Blank rows are skipped. Lines without a DetailID are inserted, and the others
                // update their own row.
                if (oGoods.GoodsID == null) continue;
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Transaction = transaction;
                if (oGoods.DetailID == null)
                {
                    cmd.CommandText = "insert into so_detail(soid,owner_id,goods_id,unit_id,order_qty,shipped_qty,unit_price,discount_rate,price_after_discount,amount,remark,tax_rate,tax,taxed_price,taxed_disc_price,taxed_amount,currency_id,ex_rate,sort_id,ship_date)"
                        + " values(@soid,@owner_id,@goods_id,@unit_id,@order_qty,0,@unit_price,@discount_rate,@price_after_discount,@amount,@remark,@tax_rate,@tax,@taxed_price,@taxed_disc_price,@taxed_amount,@currency_id,@ex_rate,@sort_id,@ship_date)";
                }
                else
                {
                    cmd.CommandText = "update so_detail set goods_id=@goods_id,unit_id=@unit_id,order_qty=@order_qty,unit_price=@unit_price,discount_rate=@discount_rate,price_after_discount=@price_after_discount,amount=@amount,remark=@remark,tax_rate=@tax_rate,tax=@tax,taxed_price=@taxed_price,taxed_disc_price=@taxed_disc_price,taxed_amount=@taxed_amount,currency_id=@currency_id,ex_rate=@ex_rate,sort_id=@sort_id,ship_date=@ship_date"
                        + " where row_id=@row_id and soid=@soid and owner_id=@owner_id";
                    cmd.Parameters.AddWithValue("@row_id", oGoods.DetailID);
                }
                // With taxed prices enabled, a line keeps its own non-empty rate; otherwise it
                // takes the header rate, which is "0" when sales tax is off.
                string strLineTaxRate = (gVar.SysPara.EnabledSalesTaxedPrice && oGoods.TaxRate != null && oGoods.TaxRate.Length > 0) ? oGoods.TaxRate : strTaxRate;
                cmd.Parameters.AddWithValue("@soid", strSOID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@goods_id", oGoods.GoodsID);
                cmd.Parameters.AddWithValue("@unit_id", oGoods.UnitID);
                cmd.Parameters.AddWithValue("@order_qty", SqlNumber(oGoods.QTY));
                cmd.Parameters.AddWithValue("@unit_price", SqlNumber(oGoods.UnitPrice));
                // An empty discount rate is stored as 100, while every other empty number becomes
                // 0 through SqlNumber.
                cmd.Parameters.AddWithValue("@discount_rate", oGoods.DiscountRate == null || oGoods.DiscountRate.Length <= 0 ? "100" : SqlNumber(oGoods.DiscountRate));
                cmd.Parameters.AddWithValue("@price_after_discount", SqlNumber(oGoods.DiscPrice));
                cmd.Parameters.AddWithValue("@amount", SqlNumber(oGoods.Amount));
                cmd.Parameters.AddWithValue("@remark", oGoods.Remark ?? "");
                cmd.Parameters.AddWithValue("@tax_rate", SqlNumber(strLineTaxRate));
                cmd.Parameters.AddWithValue("@tax", SqlNumber(oGoods.Tax));
                // Taxed figures fall back to the untaxed ones when a line has none, so their
                // columns are never left empty.
                cmd.Parameters.AddWithValue("@taxed_price", SqlNumber(oGoods.TaxedPrice ?? oGoods.UnitPrice));
                cmd.Parameters.AddWithValue("@taxed_disc_price", SqlNumber(oGoods.TaxedDiscPrice ?? oGoods.DiscPrice));
                cmd.Parameters.AddWithValue("@taxed_amount", SqlNumber(oGoods.TaxedAmount ?? oGoods.Amount));
                cmd.Parameters.AddWithValue("@currency_id", moCSCurreny.CurrencyID);
                cmd.Parameters.AddWithValue("@ex_rate", moCSCurreny.ExRate);
                // The line order is saved from RowNo, which btnRemove_Click keeps consecutive.
                cmd.Parameters.AddWithValue("@sort_id", oGoods.RowNo);
                // Every line gets the header's ship date, with the same fallback to the voucher
                // date.
                cmd.Parameters.AddWithValue("@ship_date", (dateShip.SelectedDate ?? dateVoucher.SelectedDate).Value.Date);
                // ExecuteNonQuery returns the affected row count, so only a negative result fails
                // here. An update that matches no row returns 0 and still passes.
                if (cmd.ExecuteNonQuery() < 0)
                {
                    return false;
                }
            }
            return true;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mw = (MainWindow)Window.GetWindow(this);
                // Opens a separate tab for a new order; this one stays as it is.
                mw.OpenTab(sender, e, gConst.MSG_ID_SO, gConst.OP_TYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prints (or previews) the order on the sales-order template; a new order is saved first.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An unsaved new order is saved first, and a failed save cancels printing. A
                // successful save reloads the control in edit mode, which sets mstrCurOrderID
                // before PrintDoc uses it.
                if (mstrCurOrderID == null && !Save())
                {
                    return;
                }
                // Handles both buttons; the sender decides between preview and print.
                ExcelHelper.PrintDoc(gConst.MSG_ID_SO, mcolGoodsChose, mstrCurOrderID, sender == btnPreview ? gConst.PRINT_TYPE_PREVIEW : gConst.PRINT_TYPE_PRINT, moCSCurreny, txtVoucherNo.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            var mw = (MainWindow)Window.GetWindow(this);
            // Opens the order list in its own tab with an op type of -1.
            mw.OpenTab(sender, e, gConst.MSG_ID_SO_LIST, -1, null, null, null, null, null, null);
        }
    }
}
