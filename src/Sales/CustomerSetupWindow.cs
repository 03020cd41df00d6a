/*
 * Runs a WPF dialog that adds, edits or views one customer record along with editable grids of its
 * contacts and delivery addresses. After construction the caller must call ReceiveData. It stores
 * the operation type and customer id, sets control states, and fills the two shared static
 * collections either from the database or with one blank row each, then binds them to the grids.
 * Rows in both collections carry a 1-based SN; the delete images and default radio buttons pass it
 * back through their Tag to find the row. Save validates the form, opens a transaction on the
 * shared MySQL connection, writes the customer, then its contacts and addresses, and commits or
 * rolls back in its finally block. Most handlers catch exceptions and show the message in a box
 * instead of rethrowing.
 */
namespace seltalor.Sales {
    public partial class CustomerSetupWindow : System.Windows.Window {
        /// <summary>
        /// Operation type passed to ReceiveData and compared with gConst.OP_TYPE_ADD, OP_TYPE_EDIT
        /// and OP_TYPE_VIEW. Permission, the loaders, SaveContact, SaveAddr and Save all branch on
        /// it, so it must be set before any of them run.
        /// </summary>
        private int mintOPType;
        /// <summary>
        /// Row id of the customer being edited or viewed, as passed to ReceiveData, and null when
        /// none is passed. It serves as the key for loading and saving and is excluded from the
        /// duplicate code and name checks in edit mode.
        /// </summary>
        private string mstrCustomerID;
        /// <summary>
        /// Becomes true only after cboLoadFromDB reports success. Categories are therefore queried
        /// at most once per window, while a failed load is retried on the next click on the
        /// category combo.
        /// </summary>
        private bool mblnAlreadLoadCustomerCategory;
        /// <summary>
        /// Index into grdAddr.Columns of the route column, which InitCtrls shows or collapses
        /// according to SysPara.EnabledPicking.
        /// </summary>
        private const int INDEX_ROUTE = 3;
        /// <summary>
        /// Currency id stored on the customer row. It starts as the unspecified constant, is filled
        /// by LoadCustomerInfo or LoadCurrencyCodeFromCSID, and is handed to the currency edit
        /// dialog.
        /// </summary>
        private int mintCurrencyID = seltalor.MyClass.gConst.CURRENCY_ID_UNSPECIFIED;
        /// <summary>
        /// Contact rows bound to grdContact. Because the field is static, every instance of this
        /// window shares the one list, and InitCtrls and ReceiveData clear it for all of them.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<seltalor.MyClass.AddressClasss> mcolContact = new System.Collections.ObjectModel.ObservableCollection<seltalor.MyClass.AddressClasss>();
        /// <summary>
        /// Address rows bound to grdAddr, shared and reset the same way. Each row holds the address
        /// text, the route id as text, and the address_id in AddrID.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<seltalor.MyClass.AddressClasss> mcolAddr = new System.Collections.ObjectModel.ObservableCollection<seltalor.MyClass.AddressClasss>();
        /// <summary>
        /// Exceptions from InitializeComponent or InitCtrls are shown in a message box rather than
        /// thrown, so a partly initialised window can still be returned to the caller.
        /// </summary>
        public CustomerSetupWindow() {
            try {
                this.InitializeComponent();
                this.InitCtrls();
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets editability and visibility by operation type. The first block uses the intOPType
        /// argument while the switch reads the mintOPType field, so ReceiveData assigns the field
        /// before calling this.
        /// </summary>
        private void Permission(int intOPType) {
            bool blnTextBoxEnabled = false;
            try {
                // The buttons are collapsed first and then set to Hidden for view or Visible
                // otherwise, so each path leaves them in a defined state.
                this.btnSave.Visibility = System.Windows.Visibility.Collapsed;
                this.imgAddContact.Visibility = System.Windows.Visibility.Collapsed;
                this.imgAddAddr.Visibility = System.Windows.Visibility.Collapsed;
                if (intOPType == seltalor.MyClass.gConst.OP_TYPE_VIEW) {
                    blnTextBoxEnabled = false;
                    this.spBaseInfo.IsEnabled = false;
                    // Hidden, unlike Collapsed, still reserves layout space, so view mode keeps
                    // the same arrangement as edit mode with the buttons simply invisible.
                    this.btnSave.Visibility = System.Windows.Visibility.Hidden;
                    this.imgAddContact.Visibility = System.Windows.Visibility.Hidden;
                    this.imgAddAddr.Visibility = System.Windows.Visibility.Hidden;
                } else {
                    blnTextBoxEnabled = true;
                    this.spBaseInfo.IsEnabled = true;
                    this.btnSave.Visibility = System.Windows.Visibility.Visible;
                    this.imgAddContact.Visibility = System.Windows.Visibility.Visible;
                    this.imgAddAddr.Visibility = System.Windows.Visibility.Visible;
                }
                // All three currency controls start collapsed; only the add and edit cases below
                // reveal any of them.
                this.cboCurrency.Visibility = System.Windows.Visibility.Collapsed;
                this.spCurrencyEdit.Visibility = System.Windows.Visibility.Collapsed;
                this.spExRate.Visibility = System.Windows.Visibility.Collapsed;
                switch (this.mintOPType) {
                    case seltalor.MyClass.gConst.OP_TYPE_ADD: {
                            // When adding with multi-currency sales enabled, the user picks the
                            // currency and types the initial exchange rate directly.
                            if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                                this.cboCurrency.Visibility = System.Windows.Visibility.Visible;
                                this.spExRate.Visibility = System.Windows.Visibility.Visible;
                            }
                            break;
                        }

                    // In edit mode the current currency is shown read-only. The modify image
                    // appears only when multi-currency is on, the user passes CanEditCustomer, and
                    // CSClass.IsTransactedCustomer returns false for this customer id.
                    case seltalor.MyClass.gConst.OP_TYPE_EDIT: {
                            this.spCurrencyEdit.Visibility = System.Windows.Visibility.Visible;
                            this.imgModifyCurrency.Visibility = System.Windows.Visibility.Collapsed;
                            if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                                if (seltalor.MyClass.gVar.gUser.CanEditCustomer()) {
                                    if (!seltalor.MyClass.CSClass.IsTransactedCustomer(this.mstrCustomerID)) {
                                        this.imgModifyCurrency.Visibility = System.Windows.Visibility.Visible;
                                    }
                                    // This edit-mode exchange-rate visibility can be overridden,
                                    // because LoadCustomerInfo later recomputes it through
                                    // SetVisibleExRate.
                                    this.spExRate.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                            break;
                        }

                    // Any other type, including view, returns here and skips the per-control
                    // IsEnabled lines below. In view mode only the spBaseInfo and button settings
                    // made above take effect.
                    default: {
                            return;
                        }
                }
                this.txtCustomerName.IsEnabled = blnTextBoxEnabled;
                this.txtCustomerCode.IsEnabled = blnTextBoxEnabled;
                this.txtTaxNo.IsEnabled = blnTextBoxEnabled;
                this.cboPriceType.IsEnabled = blnTextBoxEnabled;
                // The discount and percentage-off boxes need both an editable mode and
                // EditSalesPrices equal to 1. Any other value leaves them disabled even when
                // adding.
                this.txtDiscount.IsEnabled = blnTextBoxEnabled && seltalor.MyClass.gVar.gUser.EditSalesPrices == 1;
                this.txtOff.IsEnabled = blnTextBoxEnabled && seltalor.MyClass.gVar.gUser.EditSalesPrices == 1;
                this.txtInitialDue.IsEnabled = blnTextBoxEnabled;
                this.cboCategory.IsEnabled = blnTextBoxEnabled;
                this.cboPaymentTerms.IsEnabled = blnTextBoxEnabled;
                this.cboDeliveryWay.IsEnabled = blnTextBoxEnabled;
                this.txtDesc.IsEnabled = blnTextBoxEnabled;
                this.grdContact.IsEnabled = blnTextBoxEnabled;
                this.grdAddr.IsEnabled = blnTextBoxEnabled;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Renumbers contact SNs to 1..n in list order and refreshes the count label. The delete
        /// and default handlers match rows by SN, so gaps must be closed after a removal: rows 1,
        /// 2, 3 with row 2 removed become 1, 2.
        /// </summary>
        private void UpdateSNForContact() {
            try {
                for (int intCount = 0; intCount < mcolContact.Count; intCount++) {
                    mcolContact[intCount].SN = (intCount + 1);
                }
                this.txtTotalContact.Text = mcolContact.Count.ToString();
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Applies the same renumbering to address rows and refreshes the address count label.
        /// </summary>
        private void UpdateSNForAddr() {
            try {
                for (int intCount = 0; intCount < mcolAddr.Count; intCount++) {
                    mcolAddr[intCount].SN = (intCount + 1);
                }
                this.txtTotalAddr.Text = mcolAddr.Count.ToString();
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Appends a blank address row with SN count+1 and IsNewAdded true, so SaveAddr inserts it
        /// rather than updating it. A row added to an empty list becomes the default.
        /// </summary>
        private void AddAddr(bool blnIsFromAdd = false) {
            try {
                seltalor.MyClass.AddressClasss oAddr = new seltalor.MyClass.AddressClasss();
                oAddr.SN = (mcolAddr.Count + 1);
                oAddr.IsNewAdded = true;
                oAddr.IsVisibleDeleteBtn = true;
                if (mcolAddr.Count == 0) {
                    oAddr.IsDefault = true;
                } else {
                    oAddr.IsDefault = false;
                }
                mcolAddr.Add(oAddr);
                this.txtTotalAddr.Text = mcolAddr.Count.ToString();
                if (blnIsFromAdd) {
                    // Scrolling happens only when the call comes from the add image. The index
                    // passed is zero-based, e.g. 2 for a third row.
                    seltalor.MyClass.sysFun.DatagridScrollIntoRow(this.grdAddr, (mcolAddr.Count - 1));
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Contact counterpart of AddAddr. The first contact in an empty list becomes the default,
        /// and SaveContact inserts the new row on save.
        /// </summary>
        private void AddContact(bool blnIsFromAdd = false) {
            try {
                seltalor.MyClass.AddressClasss oContact = new seltalor.MyClass.AddressClasss();
                oContact.SN = (mcolContact.Count + 1);
                oContact.IsNewAdded = true;
                oContact.IsVisibleDeleteBtn = true;
                if (mcolContact.Count == 0) {
                    oContact.IsDefault = true;
                } else {
                    oContact.IsDefault = false;
                }
                mcolContact.Add(oContact);
                this.txtTotalContact.Text = mcolContact.Count.ToString();
                if (blnIsFromAdd) {
                    seltalor.MyClass.sysFun.DatagridScrollIntoRow(this.grdContact, (mcolContact.Count - 1));
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Entry point after construction. The fields are set before Permission reads them, the
        /// static collections are cleared before seeding or loading, and ItemsSource is bound last,
        /// once the rows exist.
        /// </summary>
        public void ReceiveData(int intOPType, string strCustomerID = null) {
            try {
                this.mintOPType = intOPType;
                this.mstrCustomerID = strCustomerID;
                this.Permission(intOPType);
                // Clearing here discards rows left by an earlier call or another window, since
                // both collections are static.
                mcolContact.Clear();
                mcolAddr.Clear();
                string strWindowTitle;
                // Add mode seeds one blank address and one blank contact, uses the add title text
                // and asks GetNewCSCode for a fresh code. Categories and payment terms are not
                // loaded here; the combo click handlers load them lazily.
                if (intOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                    this.AddAddr(false);
                    this.AddContact(false);
                    strWindowTitle = seltalor.MyClass.gFun.ReadTextFromLanguage("30318");
                    this.txtCustomerCode.Text = seltalor.MyClass.sysFun.GetNewCSCode(true);
                } else if (intOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT || intOPType == seltalor.MyClass.gConst.OP_TYPE_VIEW) {
                    if (intOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT) {
                        strWindowTitle = seltalor.MyClass.gFun.ReadTextFromLanguage("30319");
                    } else {
                        strWindowTitle = seltalor.MyClass.gFun.ReadTextFromLanguage("30320");
                    }
                    // Edit and view load the category and payment-terms lists, then the customer,
                    // its contacts and its addresses.
                    this.LoadCustomerCategory();
                    seltalor.MyClass.sysFun.LoadPaymentTerms(this.cboPaymentTerms);
                    this.mstrCustomerID = strCustomerID;
                    this.LoadCustomerInfo(strCustomerID);
                    this.LoadContact(strCustomerID);
                    // A customer without contacts or addresses still gets one blank default row in
                    // each grid.
                    if (mcolContact.Count <= 0) {
                        this.AddContact(false);
                    }
                    this.LoadAddr(strCustomerID);
                    if (mcolAddr.Count <= 0) {
                        this.AddAddr(false);
                    }
                } else {
                    // Unknown operation types return before the button visibility, title and grid
                    // bindings are set.
                    return;
                }
                // Reapplies payment-term and button visibility once the data is loaded.
                this.SetCtrlsVisible(intOPType);
                this.Title = strWindowTitle;
                // Binding the static collections here makes later Add, RemoveAt and Clear calls
                // show up in the grids, since ObservableCollection raises change notifications.
                this.grdContact.ItemsSource = mcolContact;
                this.grdAddr.ItemsSource = mcolAddr;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows the payment-terms combo only when SysPara.EnabledPaymentTerms is set, and hides
        /// the add images and Save button in view mode, repeating what Permission already set for
        /// them.
        /// </summary>
        private void SetCtrlsVisible(int intOPType) {
            try {
                if (seltalor.MyClass.gVar.SysPara.EnabledPaymentTerms) {
                    this.cboPaymentTerms.Visibility = System.Windows.Visibility.Visible;
                } else {
                    this.cboPaymentTerms.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (intOPType == seltalor.MyClass.gConst.OP_TYPE_VIEW) {
                    this.imgAddAddr.Visibility = System.Windows.Visibility.Hidden;
                    this.imgAddContact.Visibility = System.Windows.Visibility.Hidden;
                    this.btnSave.Visibility = System.Windows.Visibility.Hidden;
                } else {
                    this.imgAddAddr.Visibility = System.Windows.Visibility.Visible;
                    this.imgAddContact.Visibility = System.Windows.Visibility.Visible;
                    this.btnSave.Visibility = System.Windows.Visibility.Visible;
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Fills the form from one customer_supplier row. The left join keeps the customer even
        /// when no currency row matches; code and symbol then stay empty. When no customer row
        /// matches, the controls keep their current values.
        /// </summary>
        private void LoadCustomerInfo(string strCustomerID) {
            string strCurrencyCode = "";
            string strCurrencySymbol = "";
            MySql.Data.MySqlClient.MySqlDataReader mySqlDataReader = null;
            try {
                MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand("select customer_supplier.* ,currency.currency_code,currency.currency_symbol  from customer_supplier " +
                        " left join currency on customer_supplier.currency_id=currency.row_id " +
                        " where customer_supplier.row_id=@row_id", seltalor.MyClass.MysqlClass.Connection);
                sqlComm.Parameters.AddWithValue("@row_id", strCustomerID);
                sqlComm.CommandTimeout = seltalor.MyClass.gConst.TIMEOUT_CMD;
                mySqlDataReader = sqlComm.ExecuteReader();
                // Only the first row is read, since the query filters on the customer's row_id.
                if (mySqlDataReader.Read()) {
                    this.txtCustomerCode.Text = mySqlDataReader["cs_code"].ToString();
                    this.txtCustomerName.Text = mySqlDataReader["cs_name"].ToString();
                    if (!(mySqlDataReader["category_id"] is System.DBNull)) {
                        this.cboCategory.SelectedValue = mySqlDataReader["category_id"].ToString();
                    }
                    // currency_id goes through int.Parse. A NULL there throws, which skips the
                    // remaining fields and shows the error.
                    this.mintCurrencyID = int.Parse(mySqlDataReader["currency_id"].ToString());
                    // Without multi-currency the primary currency's code and symbol are shown
                    // whatever the row holds.
                    if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                        if (!(mySqlDataReader["currency_code"] is System.DBNull)) {
                            strCurrencyCode = mySqlDataReader["currency_code"].ToString();
                        }
                        if (!(mySqlDataReader["currency_symbol"] is System.DBNull)) {
                            strCurrencySymbol = mySqlDataReader["currency_symbol"].ToString();
                        }
                    } else {
                        strCurrencyCode = seltalor.MyClass.gVar.PrimaryCurrency.CurrencyCode;
                        strCurrencySymbol = seltalor.MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                    }
                    this.txtCSCurrencyCode.Text = strCurrencyCode;
                    this.txtCurrencySymbol.Text = strCurrencySymbol;
                    this.txtCSCurrencyCodeExRate.Text = strCurrencyCode;
                    // Initial due is rounded to SysPara.AmountDP decimal places for display.
                    txtInitialDue.Text = seltalor.MyClass.gFun.MyRound(decimal.Parse(mySqlDataReader["initial_due"].ToString()), seltalor.MyClass.gVar.SysPara.AmountDP).ToString();
                    this.txtInitialExRate.Text = mySqlDataReader["initial_ex_rate"].ToString();
                    // SetVisibleExRate compares txtCSCurrencyCodeExRate with the primary code, so
                    // it must run after that box is filled.
                    this.SetVisibleExRate();
                    // Setting the price level and then calling SetVisiblity shows either the
                    // fallback price combo or the discount or off panel before one of them is
                    // filled below.
                    this.cboPriceType.SelectedValue = mySqlDataReader["price_level_id"].ToString();
                    this.SetVisiblity();
                    // Personalised pricing stores a fallback price level instead of a discount.
                    // Otherwise discount_rate_percentage is the percentage charged: the
                    // international layout shows it as percentage off, so a stored 85 displays as
                    // 15, while the other layout shows 85 as stored.
                    if (int.Parse(mySqlDataReader["price_level_id"].ToString()) == seltalor.MyClass.gConst.PRICE_LEVEL_PERSONALISED) {
                        this.cboPriceTypeForNotSet.SelectedValue = mySqlDataReader["price_level_for_not_set"].ToString();
                    } else {
                        if (seltalor.MyClass.gVar.gblnIsInstalledInternationalSW) {
                            this.txtOff.Text = (100 - decimal.Parse(mySqlDataReader["discount_rate_percentage"].ToString())).ToString();
                        } else {
                            this.txtDiscount.Text = mySqlDataReader["discount_rate_percentage"].ToString();
                        }
                    }
                    this.cboDeliveryWay.SelectedValue = mySqlDataReader["delivery_way_id"].ToString();
                    this.cboPaymentTerms.SelectedValue = mySqlDataReader["payment_terms_id"].ToString();
                    this.txtDesc.Text = mySqlDataReader["description"].ToString();
                    this.txtTaxNo.Text = mySqlDataReader["invoice_tax_no"].ToString();
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                if (mySqlDataReader != null) {
                    if (!mySqlDataReader.IsClosed) {
                        mySqlDataReader.Close();
                    }
                    mySqlDataReader = null;
                }
            }
        }
        /// <summary>
        /// Reads the customer's contacts default-first, then by row_id, numbering them from SN 1.
        /// AddrID holds the contact's row_id, which the update in SaveContact and the delete
        /// handler use as the key.
        /// </summary>
        private void LoadContact(string strCustomerID) {
            MySql.Data.MySqlClient.MySqlDataReader mySqlDataReader = null;
            int intCount = 0;
            try {
                MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand("select * from customer_supplier_contact where customer_supplier_id=@customer_supplier_id order by is_default desc,row_id asc", seltalor.MyClass.MysqlClass.Connection);
                sqlComm.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                sqlComm.CommandTimeout = seltalor.MyClass.gConst.TIMEOUT_CMD;
                mySqlDataReader = sqlComm.ExecuteReader();
                mcolAddr.Clear();
                while (mySqlDataReader.Read()) {
                    seltalor.MyClass.AddressClasss newItem = new seltalor.MyClass.AddressClasss();
                    intCount = intCount + 1;
                    newItem.SN = intCount;
                    newItem.IsNewAdded = false;
                    // In view mode, loaded rows get no delete button.
                    newItem.IsVisibleDeleteBtn = (mintOPType != seltalor.MyClass.gConst.OP_TYPE_VIEW);
                    newItem.AddrID = int.Parse(mySqlDataReader["row_id"].ToString());
                    newItem.Contact = mySqlDataReader["contact"].ToString();
                    newItem.Mobile = mySqlDataReader["mobile"].ToString();
                    // An empty tel falls back to the mobile number, so a contact with only a
                    // mobile still shows a phone.
                    if (mySqlDataReader["tel"].ToString().Length > 0) {
                        newItem.Tel = mySqlDataReader["tel"].ToString();
                    } else if (mySqlDataReader["mobile"].ToString().Length > 0) {
                        newItem.Tel = newItem.Mobile;
                    }
                    newItem.Fax = mySqlDataReader["fax"].ToString();
                    newItem.Email = mySqlDataReader["email"].ToString();
                    newItem.Remark = mySqlDataReader["remark"].ToString();
                    // is_default is stored as an integer and only 1 counts as default.
                    if (int.Parse(mySqlDataReader["is_default"].ToString()) == 1) {
                        newItem.IsDefault = true;
                    } else {
                        newItem.IsDefault = false;
                    }
                    mcolContact.Add(newItem);
                }
                // The count label reflects the loaded rows before any blank row is added by the
                // caller.
                this.txtTotalContact.Text = mcolContact.Count.ToString();
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                if (mySqlDataReader != null) {
                    if (!mySqlDataReader.IsClosed) {
                        mySqlDataReader.Close();
                    }
                    mySqlDataReader = null;
                }
            }
        }
        /// <summary>
        /// Reads the customer's addresses, default first and then by address_id, into mcolAddr with
        /// SNs from 1. AddrID holds the address_id used by SaveAddr's update and the delete
        /// handler.
        /// </summary>
        private void LoadAddr(string strCustomerID) {
            MySql.Data.MySqlClient.MySqlDataReader mySqlDataReader = null;
            int intCount = 0;
            try {
                MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand("select address_id,address,route_id,is_default from customer_supplier_addr " +
                        " where customer_supplier_id=@customer_supplier_id order by is_default desc,address_id asc ", seltalor.MyClass.MysqlClass.Connection);
                sqlComm.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                sqlComm.CommandTimeout = seltalor.MyClass.gConst.TIMEOUT_CMD;
                mySqlDataReader = sqlComm.ExecuteReader();
                mcolAddr.Clear();
                while (mySqlDataReader.Read()) {
                    seltalor.MyClass.AddressClasss newItem = new seltalor.MyClass.AddressClasss();
                    intCount = intCount + 1;
                    newItem.SN = intCount;
                    newItem.IsNewAdded = false;
                    newItem.IsVisibleDeleteBtn = (mintOPType != seltalor.MyClass.gConst.OP_TYPE_VIEW);
                    newItem.AddrID = int.Parse(mySqlDataReader["address_id"].ToString());
                    newItem.Address = mySqlDataReader["address"].ToString();
                    // The route id is kept as text; SaveAddr writes -1 for an empty one.
                    newItem.RouteID = mySqlDataReader["route_id"].ToString();
                    if (int.Parse(mySqlDataReader["is_default"].ToString()) == 1) {
                        newItem.IsDefault = true;
                    } else {
                        newItem.IsDefault = false;
                    }
                    mcolAddr.Add(newItem);
                }
                this.txtTotalAddr.Text = mcolAddr.Count.ToString();
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                if (mySqlDataReader != null) {
                    if (!mySqlDataReader.IsClosed) {
                        mySqlDataReader.Close();
                    }
                    mySqlDataReader = null;
                }
            }
        }
        /// <summary>
        /// One-time setup run from the constructor, before ReceiveData. It fills the price-level
        /// combos, chooses the discount layout and loads the optional routes, delivery ways and
        /// currencies according to system parameters.
        /// </summary>
        private void InitCtrls() {
            try {
                cboPriceType.Items.Clear();
                cboPriceType.ItemsSource = seltalor.MyClass.gVar.lstPriceType;
                // The main price combo lists every price type and starts on its second item.
                this.cboPriceType.SelectedIndex = 1;
                System.Collections.Generic.List<seltalor.MyClass.IDTextClass> idTextClass = new System.Collections.Generic.List<seltalor.MyClass.IDTextClass>();
                for (int c = 0; c < seltalor.MyClass.gVar.lstPriceType.Count; c++) {
                    // The fallback combo lists price types with a non-null id other than the
                    // personalised level. Skipping null ids keeps int.Parse from receiving null.
                    if (seltalor.MyClass.gVar.lstPriceType[c].id != null) {
                        if (int.Parse(seltalor.MyClass.gVar.lstPriceType[c].id) != seltalor.MyClass.gConst.PRICE_LEVEL_PERSONALISED) {
                            idTextClass.Add(seltalor.MyClass.gVar.lstPriceType[c]);
                        }
                    }
                }
                cboPriceTypeForNotSet.ItemsSource = idTextClass;
                this.cboPriceTypeForNotSet.SelectedValue = 2;
                mcolAddr.Clear();
                mcolContact.Clear();
                // The international flag selects which of the two discount panels shows;
                // SetVisiblity applies the same choice again once a price level is chosen.
                if (seltalor.MyClass.gVar.gblnIsInstalledInternationalSW) {
                    this.spOff.Visibility = System.Windows.Visibility.Visible;
                    this.spDiscount.Visibility = System.Windows.Visibility.Collapsed;
                } else {
                    this.spOff.Visibility = System.Windows.Visibility.Collapsed;
                    this.spDiscount.Visibility = System.Windows.Visibility.Visible;
                }
                // With picking enabled, routes are loaded into application resources before the
                // route column is made visible.
                if (seltalor.MyClass.gVar.SysPara.EnabledPicking) {
                    seltalor.MyClass.RouteClass.LoadToAppRes(true, true);
                    this.grdAddr.Columns[INDEX_ROUTE].Visibility = System.Windows.Visibility.Visible;
                } else {
                    this.grdAddr.Columns[INDEX_ROUTE].Visibility = System.Windows.Visibility.Collapsed;
                }
                // The delivery-way combo is shown and filled only when that feature is enabled;
                // otherwise Save leaves the delivery way at -1.
                if (seltalor.MyClass.gVar.SysPara.EnabledDeliveryWay) {
                    this.cboDeliveryWay.Visibility = System.Windows.Visibility.Visible;
                    seltalor.MyClass.sysFun.LoadDeliveryWay(seltalor.MyClass.gConst.MSG_ID_CUSTOMER_EDIT, cboDeliveryWay, true);
                } else {
                    this.cboDeliveryWay.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The currency combo is filled only for multi-currency sales; otherwise it stays
                // empty and collapsed.
                if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                    seltalor.MyClass.sysFun.cboLoadCurrency(cboCurrency, true);
                }
                // The primary currency code is shown regardless of the multi-currency setting.
                this.txtPrimaryCurrency.Text = seltalor.MyClass.gVar.PrimaryCurrency.CurrencyCode;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// When AllowTextBoxDecimal returns true the key is marked handled and suppressed; the rate
        /// may carry SysPara.ExchangeRateDP decimals.
        /// </summary>
        private void txtInitialExRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            e.Handled = seltalor.MyClass.gFun.AllowTextBoxDecimal(sender, e, seltalor.MyClass.gVar.SysPara.ExchangeRateDP, false);
        }
        /// <summary>
        /// Puts the caret in the name box once the window has loaded.
        /// </summary>
        private void uc_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.txtCustomerName.Focus();
        }
        /// <summary>
        /// The image's Tag carries its row's SN. Unsaved rows are simply removed after
        /// confirmation. Saved rows are refused when CSClass.IsUsingCustomerContact is true;
        /// otherwise they are deleted from the database at once, outside Save's transaction, so
        /// closing the window does not bring them back.
        /// </summary>
        private void imgDeleteContact_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                int intSN;
                int intCount;
                System.Windows.Controls.Image img = (sender as System.Windows.Controls.Image);
                string strSN = img.Tag.ToString();
                if (strSN.Length <= 0) {
                    return;
                }
                intSN = int.Parse(strSN);
                seltalor.MyClass.MysqlClass.CloseCnn();
                // SNs are unique, so the loop handles the first match and stops; answering No
                // breaks out and leaves the list unchanged.
                for (intCount = 0; intCount < mcolContact.Count; intCount++) {
                    if (mcolContact[intCount].SN == intSN) {
                        if (mcolContact[intCount].IsNewAdded) {
                            // The confirmation joins two language texts with the row's SN.
                            if (System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30020") + "\n" + seltalor.MyClass.gFun.ReadTextFromLanguage("30089") + intSN.ToString(), seltalor.MyClass.gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) {
                                break;
                            }
                            mcolContact.RemoveAt(intCount);
                            this.UpdateSNForContact();
                        } else {
                            string strContactID = mcolContact[intCount].AddrID.ToString();
                            // The in-use check runs before the user is asked, so a contact still
                            // referenced is never offered for deletion.
                            if (seltalor.MyClass.CSClass.IsUsingCustomerContact(strContactID)) {
                                System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("10816"));
                                return;
                            }
                            if (System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30020") + "\n" + seltalor.MyClass.gFun.ReadTextFromLanguage("30089") + intSN.ToString(), seltalor.MyClass.gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) {
                                break;
                            }
                            // The row leaves the list only if the delete affected at least one
                            // row. Only this database path raises NeedReloadCustomerGrid; removing
                            // an unsaved row does not.
                            if (seltalor.MyClass.MysqlClass.ExecuteSQL("delete from customer_supplier_contact where row_id=" + strContactID) > 0) {
                                mcolContact.RemoveAt(intCount);
                                UpdateSNForContact();
                                seltalor.MyClass.gVar.NeedReloadCustomerGrid = true;
                            }
                        }
                        break;
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e) {
            Save();
        }
        /// <summary>
        /// Returns true when another customer of the current owner already has exactly this name.
        /// In edit mode the customer's own row is excluded, so keeping an unchanged name passes.
        /// Errors show a message and return false, which lets Save continue.
        /// </summary>
        private bool ExsitedCustomerName(int intOPType, string strCustomerName, string strCustomerID) {
            bool blnResult = false;
            try {
                // Only rows with type 1 are compared, the same filter Save uses to find a new
                // customer's id by name.
                string strSQL = "select row_id from customer_supplier " +
                        " where cs_name=@cs_name and type=" + "1" + " and owner_id=@owner_id";
                if (intOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT) {
                    strSQL = strSQL + " and row_id<>@row_id";
                }
                MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, seltalor.MyClass.MysqlClass.Connection);
                sqlComm.Parameters.AddWithValue("@cs_name", strCustomerName);
                sqlComm.Parameters.AddWithValue("@owner_id", seltalor.MyClass.gVar.gstrOwnerID);
                if (intOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT) {
                    sqlComm.Parameters.AddWithValue("@row_id", strCustomerID);
                }
                sqlComm.CommandTimeout = seltalor.MyClass.gConst.TIMEOUT_CMD;
                // ExecuteScalar returns null when no row matches; a DBNull is also treated as no
                // match.
                object objResult = sqlComm.ExecuteScalar();
                blnResult = objResult != null && !(objResult is System.DBNull);
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        /// <summary>
        /// Resolves a typed category name to its id and creates the category when it is missing. An
        /// empty name returns null, and an exception shows its message and returns whatever id was
        /// found so far.
        /// </summary>
        public static string GetCategoryID(string strCategoryName) {
            string fstrCategoryID = null;
            try {
                if (strCategoryName.Length <= 0) {
                    return null;
                }
                fstrCategoryID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select category_id from customer_category where category_name=" + seltalor.MyClass.gFun.SngQuote(strCategoryName) + " and owner_id=" + seltalor.MyClass.gVar.gstrOwnerID);
                if (fstrCategoryID == null || fstrCategoryID.Length <= 0) {
                    if (seltalor.MyClass.MysqlClass.ExecuteSQL("insert into customer_category(owner_id,category_name) values(" + seltalor.MyClass.gVar.gstrOwnerID + "," + seltalor.MyClass.gFun.SngQuote(strCategoryName) + ")") > 0) {
                        // After the insert, the new id is taken as the largest category_id for the
                        // owner.
                        fstrCategoryID = seltalor.MyClass.MysqlClass.GetOneFieldValue("SELECT max(category_id) as maxid from customer_category  where owner_id=" + seltalor.MyClass.gVar.gstrOwnerID);
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return fstrCategoryID;
        }
        /// <summary>
        /// Clears the global refresh flag before opening the modal currency dialog. The currency
        /// fields and exchange-rate panel are reloaded only if the flag is true once the dialog
        /// closes.
        /// </summary>
        private void imgModifyCurrency_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            seltalor.MyClass.gVar.NeedRefreshCurrency_EditCS = false;
            seltalor.Settings.CurrencyCSEditWindow ccew = new seltalor.Settings.CurrencyCSEditWindow();
            ccew.Owner = this;
            // The dialog receives the customer id, the name currently typed and the current
            // currency id.
            ccew.ReceiveData(2, this.mstrCustomerID, this.txtCustomerName.Text, this.mintCurrencyID);
            ccew.ShowDialog();
            if (seltalor.MyClass.gVar.NeedRefreshCurrency_EditCS) {
                LoadCurrencyCodeFromCSID(this.mstrCustomerID);
                this.SetVisibleExRate();
            }
        }
        /// <summary>
        /// Rereads only the customer's currency. Unlike LoadCustomerInfo, it writes the text boxes
        /// even when no row matches, leaving them empty, and then clears the global refresh flag.
        /// </summary>
        private void LoadCurrencyCodeFromCSID(string strCSID) {
            string strCurrencyCode = "";
            string strCurrencySymbol = "";
            MySql.Data.MySqlClient.MySqlDataReader mySqlDataReader = null;
            try {
                MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand("select customer_supplier.currency_id,currency.currency_code,currency.currency_symbol  from customer_supplier " +
                        " left join currency on customer_supplier.currency_id=currency.row_id " +
                        " where customer_supplier.row_id=@row_id", seltalor.MyClass.MysqlClass.Connection);
                sqlComm.Parameters.AddWithValue("@row_id", strCSID);
                sqlComm.CommandTimeout = seltalor.MyClass.gConst.TIMEOUT_CMD;
                mySqlDataReader = sqlComm.ExecuteReader();
                if (mySqlDataReader.Read()) {
                    this.mintCurrencyID = int.Parse(mySqlDataReader["currency_id"].ToString());
                    if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                        if (!(mySqlDataReader["currency_code"] is System.DBNull)) {
                            strCurrencyCode = mySqlDataReader["currency_code"].ToString();
                        }
                        if (!(mySqlDataReader["currency_symbol"] is System.DBNull)) {
                            strCurrencySymbol = mySqlDataReader["currency_symbol"].ToString();
                        }
                    } else {
                        strCurrencyCode = seltalor.MyClass.gVar.PrimaryCurrency.CurrencyCode;
                        strCurrencySymbol = seltalor.MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                    }
                }
                // The code is written to both the read-only currency box and the exchange-rate
                // label, and SetVisibleExRate compares the latter.
                this.txtCSCurrencyCode.Text = strCurrencyCode;
                this.txtCSCurrencyCodeExRate.Text = strCurrencyCode;
                this.txtCurrencySymbol.Text = strCurrencySymbol;
                seltalor.MyClass.gVar.NeedRefreshCurrency_EditCS = false;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                if (mySqlDataReader != null) {
                    if (!mySqlDataReader.IsClosed) {
                        mySqlDataReader.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Validation runs first, so an early return there leaves no transaction open. Work after
        /// BeginTransaction runs inside the transaction, and the finally block commits when
        /// blnTransFlag is true or rolls back otherwise, then restores the cursor and Save button.
        /// On success add mode clears the form for another customer, while edit mode reloads
        /// contacts and addresses.
        /// </summary>
        private void Save() {
            int intDeliveryWayID = -1;
            // In edit mode this stays unspecified, because only add mode reads the currency combo.
            int intCurrencyID = seltalor.MyClass.gConst.CURRENCY_ID_UNSPECIFIED;
            string strCSCode, strCustomerName;
            string strID = null;
            string strCategoryID = "-1";
            string strPaymentTermsID = "-1";
            string strPriceLevelID = null;
            string strPriceLevelForNotSetID = "0";
            string strDiscount, strDiscountID;
            string strOff;
            string strInitialDue;
            string strDesc;
            string strTexNo = "";
            string strDeliveryWayID;
            // Stays 1 when multi-currency sales are off.
            System.Decimal decExRate = 1;
            MySql.Data.MySqlClient.MySqlTransaction transaction = null;
            bool blnTransFlag = false;
            bool blnHasBegunTransaction = false;
            try {
                strCSCode = this.txtCustomerCode.Text.Trim();
                if (strCSCode.Length <= 0) {
                    System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("10630"));
                    return;
                }
                // Code uniqueness is checked before the name; in edit mode the edit flag and
                // customer id are passed too.
                if (seltalor.MyClass.sysFun.ExistCSCode(true, strCSCode, this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT, this.mstrCustomerID)) {
                    System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("10631"));
                    return;
                }
                strCustomerName = this.txtCustomerName.Text.Trim();
                if (strCustomerName.Length <= 0) {
                    System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30240"));
                    return;
                }
                if (ExsitedCustomerName(this.mintOPType, strCustomerName, this.mstrCustomerID)) {
                    System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30241"));
                    return;
                }
                // A price level is required; after this check the null test below always passes.
                if (this.cboPriceType.SelectedValue == null) {
                    System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30242"));
                    return;
                }
                if (this.cboPriceType.SelectedValue != null) {
                    strPriceLevelID = this.cboPriceType.SelectedValue.ToString();
                }
                // strDiscountID ends up as the percentage charged, defaulting to 100. In the
                // international layout the user types a percentage off: values above 100 are
                // rejected, and 15 off becomes 85. The other layout stores the typed discount
                // directly. Non-numeric text makes decimal.Parse throw before the transaction
                // starts.
                strDiscountID = "100";
                if (seltalor.MyClass.gVar.gblnIsInstalledInternationalSW) {
                    if (this.spOff.Visibility == System.Windows.Visibility.Visible) {
                        strOff = txtOff.Text;
                        if (strOff.Length <= 0) {
                            strDiscountID = "100";
                        } else {
                            if (decimal.Parse(strOff) > 100) {
                                System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("10904"));
                                return;
                            }
                            strDiscountID = (100 - decimal.Parse(strOff)).ToString();
                        }
                    } else {
                        strDiscountID = "100";
                    }
                } else {
                    if (this.spDiscount.Visibility == System.Windows.Visibility.Visible) {
                        strDiscount = txtDiscount.Text;
                        if (strDiscount.Length <= 0) {
                            strDiscountID = "100";
                        } else {
                            strDiscountID = strDiscount;
                        }
                    }
                }
                // The fallback level is read only when its combo is visible, which SetVisiblity
                // allows just for personalised pricing; otherwise "0" is sent.
                if (this.cboPriceTypeForNotSet.Visibility == System.Windows.Visibility.Visible) {
                    strPriceLevelForNotSetID = this.cboPriceTypeForNotSet.SelectedValue.ToString();
                }
                // Under multi-currency, adding requires a chosen currency, and both add and edit
                // require an initial rate that is non-empty and numeric. Each failure focuses the
                // offending control and returns.
                if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                    if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                        if (this.cboCurrency.SelectedValue == null) {
                            System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11379"));
                            this.cboCurrency.Focus();
                            return;
                        }
                        intCurrencyID = int.Parse(this.cboCurrency.SelectedValue.ToString());
                    }
                    if (this.txtInitialExRate.Text.Trim().Length <= 0) {
                        System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11403"));
                        this.txtInitialExRate.Focus();
                        return;
                    }
                    if (!seltalor.MyClass.gFun.IsDecimal(this.txtInitialExRate.Text.Trim())) {
                        System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11404"));
                        this.txtInitialExRate.Focus();
                        return;
                    }
                    // The rate is rounded to ExchangeRateDP decimals and then must be non-zero; a
                    // typed 0 is rejected here.
                    decExRate = seltalor.MyClass.gFun.MyRound(decimal.Parse(this.txtInitialExRate.Text.Trim()), seltalor.MyClass.gVar.SysPara.ExchangeRateDP);
                    if (decExRate == 0) {
                        System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11383"));
                        this.txtInitialExRate.Focus();
                        return;
                    }
                }
                strInitialDue = this.txtInitialDue.Text;
                // An empty initial due is saved as "0".
                if (strInitialDue.Length <= 0) {
                    strInitialDue = "0";
                }
                strDesc = this.txtDesc.Text;
                strTexNo = txtTaxNo.Text.Trim();
                // The wait cursor and the disabled button stop a second click while saving; the
                // finally block restores both on every path.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSave.IsEnabled = false;
                // From here on, each return passes through the finally block with
                // blnHasBegunTransaction set.
                transaction = seltalor.MyClass.MysqlClass.Connection.BeginTransaction();
                blnHasBegunTransaction = true;
                // A selected category gives its id, empty text gives -1, and text that matches no
                // item is looked up or created by GetCategoryID.
                if (this.cboCategory.SelectedValue != null) {
                    strCategoryID = this.cboCategory.SelectedValue.ToString();
                } else if (this.cboCategory.Text.Trim().Length <= 0) {
                    strCategoryID = "-1";
                } else {
                    strCategoryID = GetCategoryID(this.cboCategory.Text.Trim());
                }
                // Payment terms are read only when enabled. Typed text without a selection is
                // resolved through GetPaymentTermsID, and nothing selected or typed keeps -1.
                if (seltalor.MyClass.gVar.SysPara.EnabledPaymentTerms) {
                    if (this.cboPaymentTerms.SelectedValue != null) {
                        strPaymentTermsID = this.cboPaymentTerms.SelectedValue.ToString();
                    } else {
                        if (this.cboPaymentTerms.Text.Trim().Length > 0) {
                            strPaymentTermsID = seltalor.MyClass.sysFun.GetPaymentTermsID(this.cboPaymentTerms.Text.Trim());
                        }
                    }
                }
                // Delivery way follows the same pattern; an unresolved name becomes -1.
                if (seltalor.MyClass.gVar.SysPara.EnabledDeliveryWay) {
                    if (this.cboDeliveryWay.SelectedValue != null) {
                        intDeliveryWayID = int.Parse(this.cboDeliveryWay.SelectedValue.ToString());
                    } else {
                        strDeliveryWayID = seltalor.MyClass.sysFun.GetDeliveryWayID(cboDeliveryWay, this.cboDeliveryWay.Text.Trim());
                        if (strDeliveryWayID == null || strDeliveryWayID.Length <= 0) {
                            intDeliveryWayID = -1;
                        } else {
                            intDeliveryWayID = int.Parse(strDeliveryWayID);
                        }
                    }
                }
                // A negative result returns with blnTransFlag still false, so the finally block
                // rolls back.
                if (seltalor.MyClass.CSClass.SaveCustomer(transaction, this.mintOPType, strCSCode, strCustomerName, strCategoryID, strPriceLevelID, strPriceLevelForNotSetID, strDiscountID, strDesc, strInitialDue, strTexNo, strPaymentTermsID, this.mstrCustomerID, intDeliveryWayID, intCurrencyID, decExRate) < 0) {
                    return;
                }
                // The new customer's row_id is found again by owner, type and name, which the
                // duplicate check keeps unique; an empty result shows a message and rolls back.
                if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                    strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select row_id from customer_supplier where owner_id= " + seltalor.MyClass.gVar.gstrOwnerID + " and type=" + "1" + " and cs_name=" + seltalor.MyClass.gFun.SngQuote(strCustomerName));
                    if (strID.Length <= 0) {
                        System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30243"));
                        return;
                    }
                    seltalor.MyClass.gVar.gstrCustomerIDLastAdded = strID;
                    // The currency id is read again for the exchange-rate update below.
                    if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                        if (this.cboCurrency.SelectedValue == null) {
                            System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11379"));
                            this.cboCurrency.Focus();
                            return;
                        }
                        intCurrencyID = int.Parse(this.cboCurrency.SelectedValue.ToString());
                    }
                } else {
                    strID = this.mstrCustomerID;
                }
                // Contacts and addresses are written under the customer's id. A false result from
                // either returns with blnTransFlag false, which also rolls back the customer row.
                if (mcolContact.Count > 0) {
                    blnTransFlag = SaveContact(transaction, strID);
                    if (!blnTransFlag) {
                        return;
                    }
                }
                if (mcolAddr.Count > 0) {
                    blnTransFlag = SaveAddr(transaction, strID);
                    if (!blnTransFlag) {
                        return;
                    }
                }
                // New customers in multi-currency mode pass their initial rate to
                // CurrencyClass.UpdateExRateIfIsZero within the same transaction.
                if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                    if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                        if (seltalor.MyClass.CurrencyClass.UpdateExRateIfIsZero(transaction, intCurrencyID, decExRate) < 0) {
                            return;
                        }
                    }
                }
                // Reached only when every step above succeeded without returning early.
                blnTransFlag = true;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            } finally {
                System.Windows.Input.Mouse.OverrideCursor = null;
                btnSave.IsEnabled = true;
                // A commit also calls SetFlagOfCustomer, shows the success text and, in add mode,
                // fills in the next customer code.
                if (blnHasBegunTransaction) {
                    if (blnTransFlag) {
                        transaction.Commit();
                        seltalor.MyClass.sysFun.SetFlagOfCustomer(true);
                        System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30014"));
                        if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                            this.txtCustomerCode.Text = seltalor.MyClass.sysFun.GetNewCSCode(true);
                        }
                    } else {
                        transaction.Rollback();
                    }
                }
                // The form is refreshed only after a successful commit, so a failed save keeps
                // what the user typed.
                if (blnTransFlag) {
                    if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                        ClearCtrlsAfterSave();
                    } else if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT) {
                        mcolContact.Clear();
                        this.LoadContact(this.mstrCustomerID);
                        if (mcolContact.Count <= 0) {
                            this.AddContact(false);
                        }
                        this.LoadAddr(this.mstrCustomerID);
                        if (mcolAddr.Count <= 0) {
                            this.AddAddr(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the contact rows inside the caller's transaction. In add mode each kept row is
        /// inserted; in edit mode rows with IsNewAdded are inserted and the others are updated by
        /// row_id and owner. Returns false on an exception or when ExecuteNonQuery returns -1, and
        /// true otherwise.
        /// </summary>
        private bool SaveContact(MySql.Data.MySqlClient.MySqlTransaction transaction, string strCustomerID) {
            int intCount;
            string strSQL;
            bool blnTransFlag = false;
            bool blnSQLFlag = false;
            string strContact, strTel, strFax, strEmail, strRemark;
            int intIsDefault = 0;
            try {
                for (intCount = 0; intCount < mcolContact.Count; intCount++) {
                    strContact = mcolContact[intCount].Contact;
                    // Null fields become empty strings, so Trim and the parameters never receive
                    // null.
                    if (strContact == null) {
                        strContact = "";
                    }
                    strTel = mcolContact[intCount].Tel;
                    if (strTel == null) {
                        strTel = "";
                    }
                    strFax = mcolContact[intCount].Fax;
                    if (strFax == null) {
                        strFax = "";
                    }
                    strEmail = mcolContact[intCount].Email;
                    if (strEmail == null) {
                        strEmail = "";
                    }
                    strRemark = mcolContact[intCount].Remark;
                    if (strRemark == null) {
                        strRemark = "";
                    }
                    // A row is skipped when contact, tel, fax, email and remark are all empty
                    // after trimming.
                    if ((strContact.Trim().Length > 0) || (strTel.Trim().Length > 0) || (strFax.Trim().Length > 0) || (strEmail.Trim().Length > 0) || (strRemark.Trim().Length > 0)) {
                        if (mcolContact[intCount].IsDefault) {
                            intIsDefault = 1;
                        } else {
                            intIsDefault = 0;
                        }
                        // Add mode inserts every kept row, since none of them exists in the
                        // database yet.
                        if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                            blnSQLFlag = true;
                        } else if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT) {
                            blnSQLFlag = mcolContact[intCount].IsNewAdded;
                        }
                        if (blnSQLFlag) {
                            strSQL = "insert into customer_supplier_contact(customer_supplier_id," +
                                     "owner_id,contact,tel,fax,email,remark,is_default) value(@customer_supplier_id," +
                                     "@owner_id," +
                                     "@contact,@tel," +
                                     "@fax,@email," +
                                     "@remark,@is_default" +
                                     ")";
                        } else {
                            strSQL = "update customer_supplier_contact set " +
                                     " contact=@contact" +
                                     ",tel =@tel" +
                                     ",fax =@fax" +
                                     ",email=@email" +
                                     ",remark=@remark" +
                                     ",is_default=@is_default" +
                                     " where row_id =@row_id" +
                                     " and owner_id=@owner_id";
                        }
                        // Both statements bind the same parameter set. Tying the command to the
                        // transaction lets a rollback undo these writes as well.
                        MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, seltalor.MyClass.MysqlClass.Connection, transaction);
                        sqlComm.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                        sqlComm.Parameters.AddWithValue("@owner_id", seltalor.MyClass.gVar.gstrOwnerID);
                        sqlComm.Parameters.AddWithValue("@contact", strContact);
                        sqlComm.Parameters.AddWithValue("@tel", strTel);
                        sqlComm.Parameters.AddWithValue("@fax", strFax);
                        sqlComm.Parameters.AddWithValue("@email", strEmail);
                        sqlComm.Parameters.AddWithValue("@remark", strRemark);
                        sqlComm.Parameters.AddWithValue("@is_default", intIsDefault);
                        sqlComm.Parameters.AddWithValue("@row_id", mcolContact[intCount].AddrID);
                        // A result of -1 stops the loop at once and returns false; the caller then
                        // rolls back.
                        if (sqlComm.ExecuteNonQuery() == -1) {
                            blnTransFlag = false;
                            return false;
                        }
                    }
                }
                blnTransFlag = true;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnTransFlag;
        }
        /// <summary>
        /// Address counterpart of SaveContact. Inserts and updates follow the same add and new-row
        /// rule, and updates are keyed by address_id and owner.
        /// </summary>
        private bool SaveAddr(MySql.Data.MySqlClient.MySqlTransaction transaction, string strCustomerID) {
            int intCount;
            int intIsDefault = 0;
            string strSQL;
            bool blnTransFlag = false;
            bool blnSQLFlag = false;
            try {
                for (intCount = 0; intCount < mcolAddr.Count; intCount++) {
                    string strAddr = mcolAddr[intCount].Address;
                    if (strAddr == null) {
                        strAddr = "";
                    }
                    // A row is written when it has text or is the default, so a blank default
                    // address is still saved.
                    if ((strAddr.Length > 0) || mcolAddr[intCount].IsDefault) {
                        if (mcolAddr[intCount].IsDefault) {
                            intIsDefault = 1;
                        } else {
                            intIsDefault = 0;
                        }
                        if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                            blnSQLFlag = true;
                        } else if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_EDIT) {
                            blnSQLFlag = mcolAddr[intCount].IsNewAdded;
                        }
                        string strRouteID;
                        // An empty route is stored as -1.
                        if (mcolAddr[intCount].RouteID == null || mcolAddr[intCount].RouteID.Length <= 0) {
                            strRouteID = "-1";
                        } else {
                            strRouteID = mcolAddr[intCount].RouteID;
                        }
                        if (blnSQLFlag) {
                            strSQL = "insert into customer_supplier_addr(customer_supplier_id," +
                                     "owner_id,address,route_id,is_default) value(@customer_supplier_id," +
                                     "@owner_id,@address,@route_id," +
                                     "@is_default)";
                        } else {
                            strSQL = "update customer_supplier_addr set " +
                                     " address=@address,route_id=@route_id" +
                                     ",is_default=@is_default" +
                                     " where address_id=@address_id" +
                                     " and owner_id=@owner_id";
                        }
                        MySql.Data.MySqlClient.MySqlCommand sqlComm = new MySql.Data.MySqlClient.MySqlCommand(strSQL, seltalor.MyClass.MysqlClass.Connection, transaction);
                        sqlComm.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                        sqlComm.Parameters.AddWithValue("@owner_id", seltalor.MyClass.gVar.gstrOwnerID);
                        sqlComm.Parameters.AddWithValue("@address", strAddr);
                        sqlComm.Parameters.AddWithValue("@route_id", strRouteID);
                        sqlComm.Parameters.AddWithValue("@is_default", intIsDefault);
                        sqlComm.Parameters.AddWithValue("@address_id", mcolAddr[intCount].AddrID);
                        if (sqlComm.ExecuteNonQuery() == -1) {
                            blnTransFlag = false;
                            return false;
                        }
                    }
                }
                blnTransFlag = true;
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnTransFlag;
        }
        /// <summary>
        /// Resets the form after a successful add: name, category, initial due and discount, then
        /// one blank default address and contact. The code box already holds the next code set by
        /// Save.
        /// </summary>
        private void ClearCtrlsAfterSave() {
            try {
                txtCustomerName.Text = "";
                this.cboCategory.SelectedIndex = -1;
                txtInitialDue.Text = "";
                // A discount of 100 matches what Save sends for an empty discount box.
                txtDiscount.Text = "100";
                mcolAddr.Clear();
                this.AddAddr(false);
                mcolContact.Clear();
                this.AddContact(false);
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void imgAddContact_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            AddContact(true);
        }
        /// <summary>
        /// Personalised pricing shows the fallback level combo and hides both discount panels. Any
        /// other level hides the combo and shows Off or Discount according to the international
        /// flag. With nothing selected, visibility is left as it was.
        /// </summary>
        private void SetVisiblity() {
            try {
                if (this.cboPriceType.SelectedValue != null) {
                    if (int.Parse(this.cboPriceType.SelectedValue.ToString()) == seltalor.MyClass.gConst.PRICE_LEVEL_PERSONALISED) {
                        this.cboPriceTypeForNotSet.Visibility = System.Windows.Visibility.Visible;
                        this.spDiscount.Visibility = System.Windows.Visibility.Collapsed;
                        this.spOff.Visibility = System.Windows.Visibility.Collapsed;
                    } else {
                        this.cboPriceTypeForNotSet.Visibility = System.Windows.Visibility.Collapsed;
                        if (seltalor.MyClass.gVar.gblnIsInstalledInternationalSW) {
                            this.spOff.Visibility = System.Windows.Visibility.Visible;
                            this.spDiscount.Visibility = System.Windows.Visibility.Collapsed;
                        } else {
                            this.spDiscount.Visibility = System.Windows.Visibility.Visible;
                            this.spOff.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void cboPriceType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            SetVisiblity();
        }
        /// <summary>
        /// Discount input is limited to two decimal places.
        /// </summary>
        private void txtDiscount_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            try {
                e.Handled = seltalor.MyClass.gFun.AllowTextBoxDecimal(sender, e, 2, false);
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Initial due allows SysPara.AmountDP decimal places.
        /// </summary>
        private void txtInitialDue_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            try {
                e.Handled = seltalor.MyClass.gFun.AllowTextBoxDecimal(sender, e, seltalor.MyClass.gVar.SysPara.AmountDP, false);
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Address counterpart of imgDeleteContact_MouseLeftButtonDown. It checks
        /// CSClass.IsUsingCustomerAddress and deletes by address_id immediately, outside any
        /// transaction.
        /// </summary>
        private void imgDeleteAddr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                int intSN;
                int intCount;
                System.Windows.Controls.Image img = (sender as System.Windows.Controls.Image);
                string strSN = img.Tag.ToString();
                if (strSN.Length <= 0) {
                    return;
                }
                intSN = int.Parse(strSN);
                seltalor.MyClass.MysqlClass.CloseCnn();
                // The first row with a matching SN is handled and the loop then stops.
                for (intCount = 0; intCount < mcolAddr.Count; intCount++) {
                    if (mcolAddr[intCount].SN == intSN) {
                        if (mcolAddr[intCount].IsNewAdded) {
                            if (System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30020") + "\n" + seltalor.MyClass.gFun.ReadTextFromLanguage("30089") + intSN.ToString(), seltalor.MyClass.gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) {
                                break;
                            }
                            mcolAddr.RemoveAt(intCount);
                            this.UpdateSNForAddr();
                        } else {
                            string strAddrRowID = mcolAddr[intCount].AddrID.ToString();
                            // An address still in use is refused before any confirmation is asked.
                            if (seltalor.MyClass.CSClass.IsUsingCustomerAddress(strAddrRowID)) {
                                System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("10814"));
                                return;
                            }
                            if (System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30020") + "\n" + seltalor.MyClass.gFun.ReadTextFromLanguage("30089") + intSN.ToString(), seltalor.MyClass.gFun.ReadTextFromLanguage("30021"), System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes) {
                                break;
                            }
                            // The row leaves the list only if the delete affected a row, and only
                            // then is NeedReloadCustomerGrid raised.
                            if (seltalor.MyClass.MysqlClass.ExecuteSQL("delete from customer_supplier_addr where address_id =" + strAddrRowID) > 0) {
                                mcolAddr.RemoveAt(intCount);
                                UpdateSNForAddr();
                                seltalor.MyClass.gVar.NeedReloadCustomerGrid = true;
                            }
                        }
                        break;
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private void imgAddAddr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.AddAddr(true);
        }
        /// <summary>
        /// The radio button's Tag carries its row's SN; an empty Tag is ignored.
        /// </summary>
        private void rdoIsDefaultContact_Checked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                string strSN = (sender as System.Windows.Controls.RadioButton).Tag.ToString();
                if (strSN == null || strSN.Length <= 0) {
                    return;
                }
                SetDefaultContact(int.Parse(strSN));
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Clears IsDefault on every contact except the one with the given SN and leaves that row
        /// untouched: checking SN 2 of three rows clears rows 1 and 3.
        /// </summary>
        private void SetDefaultContact(int intSN) {
            int intCount = 0;
            try {
                intCount = 0;
                while (intCount < mcolContact.Count) {
                    if (mcolContact[intCount].SN != intSN) {
                        mcolContact[intCount].IsDefault = false;
                    }
                    intCount = intCount + 1;
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Address counterpart of rdoIsDefaultContact_Checked.
        /// </summary>
        private void rdoIsDefaultAddr_Checked(object sender, System.Windows.RoutedEventArgs e) {
            try {
                string strSN = (sender as System.Windows.Controls.RadioButton).Tag.ToString();
                if (strSN == null || strSN.Length <= 0) {
                    return;
                }
                SetDefaultAddr(int.Parse(strSN));
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Keeps at most one default address in the same way, clearing every row whose SN differs.
        /// </summary>
        private void SetDefaultAddr(int intSN) {
            int intCount = 0;
            try {
                intCount = 0;
                while (intCount < mcolAddr.Count) {
                    if (mcolAddr[intCount].SN != intSN) {
                        mcolAddr[intCount].IsDefault = false;
                    }
                    intCount = intCount + 1;
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Fills the category combo once per window from customer_category for the current owner,
        /// sorted by name.
        /// </summary>
        private void LoadCustomerCategory() {
            try {
                if (!mblnAlreadLoadCustomerCategory) {
                    string strSQL = "select category_id,category_name from customer_category where owner_id=" + seltalor.MyClass.gVar.gstrOwnerID +
                            " order by category_name";
                    if (seltalor.MyClass.sysFun.cboLoadFromDB(cboCategory, strSQL, true)) {
                        mblnAlreadLoadCustomerCategory = true;
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Add mode skips category loading in ReceiveData, so the first press on the combo loads
        /// the list.
        /// </summary>
        private void cboCategory_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                if (!mblnAlreadLoadCustomerCategory) {
                    LoadCustomerCategory();
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Closes without saving; contact or address deletions already made stay in the database.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        /// <summary>
        /// Payment terms load on the first press only when the list is still empty and the feature
        /// is enabled.
        /// </summary>
        private void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                if (cboPaymentTerms.Items.Count == 0) {
                    if (seltalor.MyClass.gVar.SysPara.EnabledPaymentTerms) {
                        seltalor.MyClass.sysFun.LoadPaymentTerms(cboPaymentTerms);
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The exchange-rate panel shows only with multi-currency on and the customer's currency
        /// code different from the primary one. An empty code also differs, so the panel shows when
        /// no currency is set.
        /// </summary>
        private void SetVisibleExRate() {
            this.spExRate.Visibility = System.Windows.Visibility.Collapsed;
            if (seltalor.MyClass.gVar.SysPara.EnableMCurrencySales) {
                if (!seltalor.MyClass.gVar.PrimaryCurrency.CurrencyCode.Equals(this.txtCSCurrencyCodeExRate.Text)) {
                    this.spExRate.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// The selected item is a DataRowView from the currency list, and its symbol and code are
        /// copied into the form. A cleared selection blanks both boxes.
        /// </summary>
        private void cboCurrency_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                if ((sender as System.Windows.Controls.ComboBox).SelectedValue == null) {
                    this.txtCurrencySymbol.Text = "";
                    this.txtCSCurrencyCodeExRate.Text = "";
                } else {
                    System.Data.DataRowView drv = (System.Data.DataRowView)(sender as System.Windows.Controls.ComboBox).SelectedItem;
                    this.txtCurrencySymbol.Text = drv.Row["currency_symbol"].ToString();
                    this.txtCSCurrencyCodeExRate.Text = drv.Row["currency_code"].ToString();
                    if (this.mintOPType == seltalor.MyClass.gConst.OP_TYPE_ADD) {
                        System.Decimal decDefaultExRate;
                        string strDefaultExRate;
                        // In add mode the currency's ex_rate is proposed as the initial rate,
                        // rounded to ExchangeRateDP. A zero rate leaves the box empty, and Save
                        // then rejects it until a rate is typed.
                        decDefaultExRate = decimal.Parse(drv.Row["ex_rate"].ToString());
                        if (decDefaultExRate == 0) {
                            strDefaultExRate = "";
                        } else {
                            strDefaultExRate = seltalor.MyClass.gFun.MyRound(decDefaultExRate, seltalor.MyClass.gVar.SysPara.ExchangeRateDP).ToString();
                        }
                        this.txtInitialExRate.Text = strDefaultExRate;
                        SetVisibleExRate();
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
