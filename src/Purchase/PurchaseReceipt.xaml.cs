/*
 * Purchase-receipt editing screen, a WPF user control, whose shown part sets up the goods grid,
 * handles the supplier and shipping-company currencies, and reads payment totals from MySQL. The
 * constructor builds the controls, sets the user-defined grid columns and loads warehouses,
 * payment modes and shipping companies. HandleCurrency and HandleCurrencyShippingCompany fill the
 * shared currency objects moCSCurreny and moCurrencyFreight, then call SetVisibleCurrency and
 * SetCurrencySymbol and copy the symbol onto every row in mcolGoodsChose. Exchange-rate panels and
 * edit icons depend on the system parameters, the user's permissions and mintOPType. Every method
 * catches its own exceptions and shows the message in a box instead of passing them on.
 */
using seltalor.MyClass;
using seltalor.Settings;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    public partial class PurchaseReceipt : UserControl
    {
        /// <summary>
        /// Goods rows shown in the grid. The currency handlers stamp the current supplier and
        /// shipping currency onto each row, and the exchange-rate dialog receives the same
        /// collection.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        private bool mblnNeedToRefreshTotalQTY;

        ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();

        bool mblnFirstTimeLoad = true;
        /// <summary>
        /// Operation mode of the screen, -1 until set and exposed through GetOPType.
        /// SetVisibleCurrency and CanAddEdit treat gConst.OP_TYPE_VIEW as read-only.
        /// </summary>
        private int mintOPType = -1;
        int mintOldCurrencyID = -1;
        CurrencyClass moCSCurreny = new CurrencyClass();

        int mintSNPopup = -1;

        bool mblnIsReturn = false;
        bool mblnFocuscboWarehouse = false;
        bool mblnFocusQty = false;
        /// <summary>
        /// Positional indexes into grd.Columns, so they must match the column order in the XAML.
        /// Adding or moving a column ahead of them shifts every later index.
        /// </summary>
        private const int INDEX_MODEL = 4;
        private const int INDEX_SPEC = 5;
        private const int INDEX_QTY = 6;
        private const int INDEX_ORDER_QTY = 7;
        private const int INDEX_REC_QTY = 8;
        private const int INDEX_NOT_REC_QTY = 9;
        private const int INDEX_UNIT_PRICE = 10;
        private const int INDEX_AMOUNT = 11;
        private const int INDEX_TAX_RATE = 12;
        private const int INDEX_TAX = 13;
        private const int INDEX_UNIT_PRICE_FREIGHT = 14;
        private const int INDEX_AMOUNT_FREIGHT = 15;
        private const int INDEX_PAID_FREIGHT = 16;
        private const int INDEX_TRACKING_NO = 17;
        private const int INDEX_INVENTORY = 20;
        private const int INDEX_BATCH_NO = 21;
        private const int INDEX_EXPIRATION_DATE = 22;
        private const int INDEX_BATCH_NO_INVENTORY = 23;
        /// <summary>
        /// UpdateUDFTitle treats this as the first of five consecutive user-defined columns, 24 to
        /// 28. That is why INDEX_BARCODE starts at 29.
        /// </summary>
        private const int INDEX_UDF1 = 24;
        private const int INDEX_BARCODE = 29;
        private const int INDEX_PO_NO = 30;
        /// <summary>
        /// Returns the receipt id held in mstrPIID, which is null until something assigns it.
        /// </summary>
        public string GetID()
        {
            return mstrPIID;
        }

        public int GetOPType()
        {
            return mintOPType;
        }

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadSuppliers(true, true);
        }

        bool mblnGotFocusUnitPriceFreight = false;
        bool mblnGotFocusAmountFreight = false;
        bool mblnGotFocusPaidFreight = false;

        /// <summary>
        /// True only while the deposit-deduction box has focus. txtDepositDeduction_TextChanged
        /// reads it so that only user typing, and not code setting the text, recalculates payments.
        /// </summary>
        bool mblnFocusDepositDeduction = false;
        bool mblnGotFocusShippingCompany = false;
        bool mblnGotFocusTrackingNo = false;
        string mstrSupplierID = null;
        bool mblnFocusItemTaxRate = false;
        bool mblnFocusUnitPrice = false;
        bool mblnFocusAmount = false;
        string mstrPIID = null;
        string mstrPOID = null;
        string mstrOldFlagSave = "";
        string mstrNewFlagSave = "";

        KeyEventArgs mLastKeyEventSearch;
        string mstrOldDateTime = null;

        string mstrOldSupplierID = null;
        int mintSN = 0;
        int mintIsTaxInclusive = 0;
        bool mblnFoucusGoodsName = false;
        TextBox mtxtCurGoodsName = null;
        string mstrGoodsIDOnListView = null;

        /// <summary>
        /// InitializeComponent must run first because the later steps touch grd and
        /// cboExpressCompany. If any step throws, the message is shown and the remaining steps are
        /// skipped, leaving the control partly set up.
        /// </summary>
        public PurchaseReceipt()
        {
            try
            {
                InitializeComponent();
                InitVar();
                InitCtrls();
                UpdateUDFTitle();
                WarehouseClass.LoadWarehouseToAppRes(gVar.NeedReloadWarehouse, false);
                PaymentModeClass.LoadDataToRes(true);
                sysFun.cboLoadExpressCompany(cboExpressCompany, true);
                SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Walks five consecutive grid columns starting at INDEX_UDF1, pairing each with one UDF
        /// flag and name from the system parameters. For example, with UDF1 disabled and UDF2
        /// enabled, column 24 collapses and column 25 becomes visible with GoodsUDFName2 as its
        /// header.
        /// </summary>
        private void UpdateUDFTitle()
        {
            try
            {
                int intColIndex = INDEX_UDF1;
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }

                intColIndex++;
                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Visible;
                    grd.Columns[intColIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intColIndex].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows or hides both deposit panels together. They appear only when IsValidPOID() is true
        /// and mdecOrderDeposit is above zero, so a zero deposit hides them.
        /// </summary>
        private void SetVisibleDeposit()
        {
            try
            {
                if (IsValidPOID() && mdecOrderDeposit > 0)
                {
                    spDeposit.Visibility = Visibility.Visible;
                    spDepositDeduction.Visibility = Visibility.Visible;
                }
                else
                {
                    spDeposit.Visibility = Visibility.Collapsed;
                    spDepositDeduction.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The total is reset to zero before anything else. A failed IsValidPOID() check, an empty
        /// sum or an exception in the query therefore all leave zero rather than a value from an
        /// earlier call. A sum that is found is rounded to AmountDP decimals.
        /// </summary>
        private void GetTotalPaidExceptDepositDeduction(string strPIID)
        {
            try
            {
                mdecTotalPaidExceptDepositDeduction = 0;
                if (IsValidPOID())
                {
                    // Deposit deduction and order deposit rows are left out of this sum, so the
                    // figure is money actually paid against the receipt. An empty result means no rows matched and leaves the total at zero.
                    string strVal = MysqlClass.GetOneFieldValue("select sum(payment) as total_payment from make_payment_vs_receive_items where piid='" + MySqlHelper.EscapeString(strPIID ?? "") + "' and owner_id='" + MySqlHelper.EscapeString(gVar.gstrOwnerID ?? "") + "' and from_doc_type_id not in (" + gConst.DOC_TYPE_PO.ToString() + "," + gConst.DOC_TYPE_PO_DEPOSITE.ToString() + ")", false);
                    if (strVal != null && strVal.Length > 0)
                    {
                        mdecTotalPaidExceptDepositDeduction = gFun.MyRound(decimal.Parse(strVal), gVar.SysPara.AmountDP);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        bool mblnExistPayment = false;

        /// <summary>
        /// Deposit carried over from the order. SetVisibleDeposit shows the deposit panels only
        /// when this is greater than zero.
        /// </summary>
        decimal mdecOrderDeposit = 0;
        decimal mdecDepositBalance = 0;

        decimal mdecTotalPaid = 0;
        decimal mdecTotalPaidExceptDepositDeduction = 0;
        decimal mdecTotalPaidExceptThisPayAndDepositDeduction = 0;

        bool mblnIsThreadRunning = false;
        bool mblnIsSwitchingUnit = false;

        /// <summary>
        /// The else branch sets zero when the sum is empty. If the query or the parse throws, the
        /// field keeps whatever value it held before.
        /// </summary>
        private void GetTotalPaidExceptThisPayAndDepositDeduction(string strPIID)
        {
            try
            {
                // This sum leaves out the payment made on the receipt itself (receipt or return)
                // as well as deposit deduction and order deposit rows. Unlike the
                // method above, it runs whatever the order state, and the value is not rounded.
                string strValExceptThisPay = MysqlClass.GetOneFieldValue("select sum(payment) from make_payment_vs_receive_items  where owner_id='" + MySqlHelper.EscapeString(gVar.gstrOwnerID ?? "") + "' and piid='" + MySqlHelper.EscapeString(strPIID ?? "") + "' and from_doc_type_id not in (" + gConst.DOC_TYPE_PURCHASE_RECEIPT.ToString() + "," + gConst.DOC_TYPE_PR.ToString() + "," + gConst.DOC_TYPE_PO.ToString() + "," + gConst.DOC_TYPE_PO_DEPOSITE.ToString() + ")", false);
                if (strValExceptThisPay != null && strValExceptThisPay.Length > 0)
                {
                    mdecTotalPaidExceptThisPayAndDepositDeduction = decimal.Parse(strValExceptThisPay);
                }
                else
                {
                    mdecTotalPaidExceptThisPayAndDepositDeduction = 0;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts the number back into formatted form with group separators and AmountDP decimals
        /// once editing ends.
        /// </summary>
        private void txtDepositDeduction_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDepositDeduction = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Strips the group separators so the user edits a plain number, and raises the flag that
        /// lets TextChanged recalculate.
        /// </summary>
        private void txtDepositDeduction_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDepositDeduction = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// Text set by code while the box lacks focus returns early here, which stops programmatic
        /// updates from triggering ShowPaid.
        /// </summary>
        private void txtDepositDeduction_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mblnFocusDepositDeduction)
            {
                return;
            }

            ShowPaid(mintOPType, false, false);
        }

        /// <summary>
        /// Does nothing unless the user has EditExRate or is an admin. The dialog receives either
        /// the freight currency with the express company or the supplier currency with the
        /// supplier, according to blnIsForShipping. After the modal dialog closes, the rate is read
        /// back from that same currency object into the matching text box, and a zero rate shows as
        /// empty text.
        /// </summary>
        private void HandleModfiyExRate(bool blnIsForShipping = false)
        {
            try
            {

                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    CurrencyChangeExRateFromDoc winDialog = new CurrencyChangeExRateFromDoc();
                    winDialog.Owner = (MainWindow)Window.GetWindow(this);
                    if (blnIsForShipping)
                    {
                        winDialog.ReceiveData(121, moCurrencyFreight, moExpressCompany, mcolGoodsChose, mintIsTaxInclusive);
                    }
                    else
                    {
                        winDialog.ReceiveData(105, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);
                    }
                    winDialog.ShowDialog();

                    if (blnIsForShipping)
                    {
                        if (moCurrencyFreight.ExRate == 0)
                        {
                            txtExRateShipping.Text = "";
                        }
                        else
                        {
                            txtExRateShipping.Text = moCurrencyFreight.ExRate.ToString();
                        }
                    }
                    else
                    {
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
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Only ever opens the supplier-currency variant; the shipping rate goes through
        /// HandleModfiyExRate(true) elsewhere.
        /// </summary>
        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleModfiyExRate(false);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// In each branch the edit icon is collapsed first, so any path that does not reach the
        /// show line leaves it hidden. The shipping panel needs multi-currency purchasing, shipping
        /// enabled, a selected company and cost-view rights. The rate row stays hidden when the
        /// currency is unspecified or is the primary currency. The icon appears only outside view
        /// mode for users who may edit rates.
        /// </summary>
        private void SetVisibleCurrency(bool blnIsShippingCompany)
        {
            try
            {
                if (blnIsShippingCompany)
                {
                    imgModifyExRateShipping.Visibility = Visibility.Collapsed;
                    if (gVar.SysPara.EnableMCurrencyPurchase && gVar.SysPara.EnabledShippingInPurchasing && cboExpressCompany.SelectedValue != null && gVar.gUser.CanViewCost())
                    {
                        spExchangeRateShipping.Visibility = Visibility.Visible;
                        if (moCurrencyFreight.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED || moCurrencyFreight.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                        {
                            spExRateAndEditShipping.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            spExRateAndEditShipping.Visibility = Visibility.Visible;
                            if (mintOPType != gConst.OP_TYPE_VIEW && (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1))
                            {
                                imgModifyExRateShipping.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    else
                    {
                        spExchangeRateShipping.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    imgModifyExRate.Visibility = Visibility.Collapsed;
                    // Users without cost-view rights lose the currency code and rate rows. When
                    // multi-currency is off or no supplier is selected, spCurrency is left
                    // unchanged.
                    if (gVar.gUser.CanViewCost())
                    {
                        if (gVar.SysPara.EnableMCurrencyPurchase && cboSupplier.SelectedValue != null)
                        {
                            spCurrency.Visibility = Visibility.Visible;
                            if (moCSCurreny.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED || moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                            {
                                spExRateAndEdit.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                spExRateAndEdit.Visibility = Visibility.Visible;
                                if (mintOPType != gConst.OP_TYPE_VIEW && (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1))
                                {
                                    imgModifyExRate.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        spCSCurrencyCode.Visibility = Visibility.Collapsed;
                        spExRateAndEdit.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Tracks focus on the supplier combo in the same way as the other focus flags.
        /// </summary>
        bool mblnFocusCS = false;
        private void cboSupplier_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = true;
        }

        private void cboSupplier_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }

        /// <summary>
        /// Copies one currency symbol to every amount label of the chosen group: two freight
        /// labels, or seven supplier-side labels covering subtotal, tax, total, deposit, paid,
        /// balance and payment.
        /// </summary>
        private void SetCurrencySymbol(bool blnIsShippingCompany)
        {
            try
            {
                if (blnIsShippingCompany)
                {
                    txtCodeAndSymbolTotalShipping.Text = moCurrencyFreight.CurrencySymbol;
                    txtCodeAndSymbolTotalPaidFreight.Text = moCurrencyFreight.CurrencySymbol;
                }
                else
                {
                    txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                    txtSymbolTax.Text = moCSCurreny.CurrencySymbol;
                    txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                    txtSymbolDeposit.Text = moCSCurreny.CurrencySymbol;
                    txtSymbolTotalPaid.Text = moCSCurreny.CurrencySymbol;
                    txtSymbolBalanceDue.Text = moCSCurreny.CurrencySymbol;
                    txtSymbolPayment.Text = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// With multi-currency on, the supplier currency can be re-read from cboSupplier. If it is
        /// still unspecified, the currency stored for strCSID is loaded instead. The rate box shows
        /// "1" for the primary currency, empty text for a zero rate, and the rate otherwise. With
        /// multi-currency off, the primary currency is copied in with rate 1. Labels, visibility
        /// and the row symbols are then refreshed.
        /// </summary>
        private void HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(gConst.DOC_CATEGORY_PURCHASE, cboSupplier, ref moCSCurreny);
                    }

                    if (moCSCurreny.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED)
                    {
                        //'customer or supplier currency is not added,so set defaut currency
                        CurrencyClass oLoadedCurrency = CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        // No stored currency is an error: a message is shown and the method
                        // returns before any label, panel or grid row is updated, so they keep the
                        // previous currency.
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;

                    }
                    if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                    {
                        txtExRate.Text = "1";
                    }
                    else if (moCSCurreny.ExRate == 0)
                    {
                        txtExRate.Text = null;
                    }
                    else
                    {
                        txtExRate.Text = moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    // Fields are copied into the existing object instead of replacing it, so
                    // anything that already holds moCSCurreny sees the primary currency.
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;
                    txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                }


                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;
                SetVisibleCurrency(false);
                SetCurrencySymbol(false);

                // Only rows already in the collection are updated, so rows added afterwards need
                // their symbol set separately.
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    mcolGoodsChose[intIndex].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Gated by EnabledShippingInPurchasing rather than the multi-currency flag. Unlike
        /// HandleCurrency, it has no fallback for an unspecified currency and does not force "1"
        /// for the primary currency. The rate box simply shows ExRate, or empty text when it is
        /// zero. When shipping is disabled, the primary currency is copied in with rate 1.
        /// </summary>
        private void HandleCurrencyShippingCompany(bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(gConst.DOC_CATEGORY_PURCHASE, cboExpressCompany, ref moCurrencyFreight);
                    }

                    txtCSCurrencyCode1Shipping.Text = moCurrencyFreight.CurrencyCode;
                    txtCSCurrencyCode2Shipping.Text = moCurrencyFreight.CurrencyCode;
                    if (moCurrencyFreight.ExRate == 0)
                    {
                        txtExRateShipping.Text = null;
                    }
                    else
                    {
                        txtExRateShipping.Text = moCurrencyFreight.ExRate.ToString();
                    }
                }
                else
                {
                    moCurrencyFreight.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCurrencyFreight.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCurrencyFreight.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCurrencyFreight.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCurrencyFreight.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCurrencyFreight.ExRate = 1;
                }
                SetVisibleCurrency(true);
                SetCurrencySymbol(true);

                // Sets both the symbol and the code on every current row, where HandleCurrency
                // sets only the supplier symbol.
                for (int intIndex = 0; intIndex < mcolGoodsChose.Count; intIndex++)
                {
                    mcolGoodsChose[intIndex].CurrencySymbolShipping = moCurrencyFreight.CurrencySymbol;
                    mcolGoodsChose[intIndex].CurrencyCodeShipping = moCurrencyFreight.CurrencyCode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Currency of the shipping company, filled by HandleCurrencyShippingCompany and passed to
        /// the exchange-rate dialog for freight.
        /// </summary>
        CurrencyClass moCurrencyFreight = new CurrencyClass();
        /// <summary>
        /// Supplier and express-company records passed to the exchange-rate dialog; both start as
        /// null.
        /// </summary>
        CSClass moCS = null;
        CSClass moExpressCompany = null;
        /// <summary>
        /// Marks the next load as the first one and clears any order id.
        /// </summary>
        private void InitVar()
        {
            mblnFirstTimeLoad = true;
            mstrPOID = null;

        }
        /// <summary>
        /// True only when the user may add or edit receipts, or is an admin, and the screen is not
        /// in view mode. Either permission is enough: a user with PiAdd=1 and PiEdit=0 gets true in
        /// an edit mode, and false in OP_TYPE_VIEW.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if (gVar.gUser.PiAdd == 1 || gVar.gUser.PiEdit == 1 || gVar.gUser.IsAdmin == 1)
            {
                if (intOPType != gConst.OP_TYPE_VIEW)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
