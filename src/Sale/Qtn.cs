/*
 * Runs a WPF user control for adding, editing, viewing, printing and exporting a sales quotation,
 * which is stored as a header row in sq and item rows in sq_detail. ReceiveData sets the mode and
 * loads the lookup combos; for edit and view it reads the rows through sysFun and the header
 * through LoadQtn, then Permission shows or hides fields according to the user's rights and the
 * system settings. The item rows live in mcolGoodsChose, which is bound to grd. Cell and field
 * handlers are each gated by a focus flag or by mblnFirstTimeLoad; they pass edits to
 * DispalyedPriceClass or SalesClass, and UpdateTotal then rebuilds the footer totals. Save
 * validates the form, opens one transaction, writes the header with SaveQtn and the rows with
 * SaveDetail, and commits only when both succeed. In edit mode an MD5 of the visible fields, taken
 * by GetFlagForNeedSave, lets printing detect unsaved changes.
 */
namespace seltalor.Sale
{
    using seltalor.GoodsFolder;
    using seltalor.MyClass;
    using seltalor.Sales;
    using seltalor.Settings;
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public partial class Qtn : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Grid column positions, counted from the XAML: 0 holds the add/remove images, 1 No., 2
        /// Code, 3 Name, 4 Model, 5 Spec, 6 Qty, 7 Unit Price, 8 Off, 9 Discount Rate, 10 Disc.
        /// Price, 11 Amount, 12 Tax Rate, 13 Tax, 14 Remark, 15 to 19 UDF1 to UDF5, 20 Barcode.
        /// Inserting or reordering a column in the XAML shifts these.
        /// </summary>
        private const int INDEX_MODEL = 4;

        private const int INDEX_SPEC = 5;

        private const int INDEX_UNIT_PRICE = 7;

        private const int INDEX_OFF = 8;

        private const int INDEX_DISCOUNT_RATE = 9;

        private const int INDEX_DISC_PRICE = 10;

        private const int INDEX_AMOUNT = 11;

        private const int INDEX_TAX_RATE = 12;

        private const int INDEX_TAX = 13;

        private const int INDEX_UDF1 = 15;

        private const int INDEX_BARCODE = 20;

        /// <summary>
        /// Last key event seen by cboCustomer_KeyUp. cboCustomer_PreviewMouseLeftButtonDown replays
        /// it to repeat the customer search when the list is opened by mouse with nothing selected,
        /// unless that key was Return.
        /// </summary>
        private System.Windows.Input.KeyEventArgs mLastKeyEventSearchCustomer;

        /// <summary>
        /// True until uc_Loaded runs for the first time. While it is true, the customer,
        /// delivery-way, tax-inclusive, shipping, other-fees and goods-name handlers return at
        /// once, so values set while the form loads cause no prompts or recalculation. UpdateTotal
        /// also skips its per-row amount checks while it is true.
        /// </summary>
        private bool mblnFirstTimeLoad = true;

        /// <summary>
        /// Read and reset by SelectGoods after the goods window closes; when it is true, the totals
        /// are recomputed once.
        /// </summary>
        private bool mblnNeedToRefreshTotalQTY;

        /// <summary>
        /// Focus flags. Each is set by the GotFocus handler of a cell or field and cleared by its
        /// LostFocus handler. The matching TextChanged handler acts only while its flag is set, so
        /// text that code writes into a cell, such as recalculated prices or separator formatting,
        /// does not re-enter the price logic.
        /// </summary>
        private bool mblnFocusQty;

        private bool mblnFocusUnitPrice;

        private bool mblnFocusDiscRate;

        private bool mblnFocusDiscPrice;

        private bool mblnFocusAmount;

        private bool mblnFocusItemTaxRate;

        /// <summary>
        /// Guards txtTaxRate_TextChanged, which pushes the header rate into every row. The flag
        /// stops text written by code from doing that.
        /// </summary>
        private bool mblnFocusTaxRate;

        /// <summary>
        /// Guards txtAdjustment_TextChanged, so only typing in the adjustment box recomputes the
        /// totals from it.
        /// </summary>
        private bool mblnFocusAdjustment;

        /// <summary>
        /// Customers offered by cboCustomer. LoadCustomers copies them from the shared in-memory
        /// customer list, and the key and mouse handlers search them.
        /// </summary>
        private ObservableCollection<seltalor.MyClass.CSClass> mcolCustomers = new ObservableCollection<seltalor.MyClass.CSClass>();

        /// <summary>
        /// Item rows bound to grd. A row with a null GoodsID is a blank entry row; totals, saving
        /// and the change hash skip it. imgRemove adds a new blank row when the last row is
        /// removed.
        /// </summary>
        private ObservableCollection<seltalor.MyClass.GoodsChoseClass> mcolGoodsChose = new ObservableCollection<seltalor.MyClass.GoodsChoseClass>();

        /// <summary>
        /// Saved rows (those with a GoodsID) that were removed or replaced in edit mode. SaveDetail
        /// deletes their DetailIDs from sq_detail inside the save transaction, and Save clears this
        /// list after the commit.
        /// </summary>
        private ObservableCollection<seltalor.MyClass.GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<seltalor.MyClass.GoodsChoseClass>();

        /// <summary>
        /// Row list that LoadDocDetailsFromDB fills alongside mcolGoodsChose. HandlePrint prints it
        /// instead of the edited rows when the user declines to save changes first.
        /// </summary>
        private ObservableCollection<seltalor.MyClass.GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<seltalor.MyClass.GoodsChoseClass>();

        /// <summary>
        /// sqid of the quotation being edited. It is static, so every Qtn instance shares one
        /// value. ReceiveData sets it in edit and view mode, and Save or HandlePrint set it after a
        /// new quotation is saved.
        /// </summary>
        public static string mstrCurQtnID = null;

        /// <summary>
        /// Current mode, compared against gConst.OP_TYPE_ADD, OP_TYPE_EDIT and OP_TYPE_VIEW and set
        /// by ReceiveData. Like mstrCurQtnID it is static, so all instances share it.
        /// </summary>
        public static int mintOPType = -1;

        /// <summary>
        /// Currency and exchange rate of the quotation. HandleCurrency fills it from the customer
        /// or forces the primary currency, the rate dialog receives it, and Save writes its
        /// CurrencyID and ExRate to the header and to every row.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();

        /// <summary>
        /// Tag of the goods-name cell that last got focus, or -1 when that cell had no tag.
        /// AddToCart uses it to find the row that a popup choice replaces.
        /// </summary>
        private int mintSNPopup = -1;

        /// <summary>
        /// MD5 from GetFlagForNeedSave, taken when a quotation is loaded for editing and after each
        /// successful edit save. NeedSave compares a fresh hash with it to tell whether anything
        /// changed.
        /// </summary>
        private string mstrOldFlagSave;

        private string mstrNewFlagSave;

        /// <summary>
        /// True while cboCustomer has focus. cboCustomer_SelectionChanged handles a non-null
        /// selection only then, so selections made by code, such as loading a quotation or adding a
        /// customer, skip the change logic.
        /// </summary>
        private bool mblnFocusCS;

        /// <summary>
        /// Customer in effect before the latest change. HandlecboCustomerSelectionChange compares
        /// the new customer with it to decide whether to offer re-pricing the rows.
        /// </summary>
        private string mstrOldCustomerID;

        /// <summary>
        /// Selected customer object, taken from cboCustomer.SelectedItem by ShowCSOtherInfo. It is
        /// passed to the pricing helpers and the rate dialog.
        /// </summary>
        private CSClass moCS;

        /// <summary>
        /// Running serial for new rows, passed by ref to the sysFun helpers that add rows.
        /// HandleConfirmGoodsPopup also reads it to locate a row.
        /// </summary>
        private int mintSN;

        /// <summary>
        /// Set to 1 when entered prices include tax; it comes from cboIsTaxInclusive or from the
        /// stored quotation. It decides which subtotal UpdateTotal derives from the other, and it
        /// is passed to every price helper and stored with the header.
        /// </summary>
        private int mintIsTaxInclusive;

        /// <summary>
        /// True while a goods-name cell has focus; txtGoodsName_TextChanged runs the popup search
        /// only then.
        /// </summary>
        private bool mblnFoucusGoodsName;

        /// <summary>
        /// Goods-name cell that the popup search belongs to. Its Tag identifies the target row, and
        /// its text is the search term for paging and pictures.
        /// </summary>
        private TextBox mtxtCurGoodsName;

        /// <summary>
        /// Goods ID selected in the popup list, or null; HandleConfirmGoodsPopup does nothing while
        /// it is null.
        /// </summary>
        private string mstrGoodsIDOnListView;

        /// <summary>
        /// Builds the XAML tree and runs InitCtrls. Any exception is shown in a message box rather
        /// than thrown, so construction still completes.
        /// </summary>
        public Qtn()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the wheel event unhandled so that routing continues past the grid.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Reloads customers from the database with the wait cursor; passing true as the second
        /// argument asks for a reload rather than reuse.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        /// <summary>
        /// Off-amount cell handler. It is gated by the discount-rate focus flag rather than a flag
        /// of its own, and it passes the state of chkSynDiscountRate and the tax mode to
        /// DispalyedPriceClass before the totals are redone.
        /// </summary>
        private void txtOff_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscRate)
                {
                    return;
                }
                DispalyedPriceClass.txtOff_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked==true, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// True when the user has quotation add or edit rights, or is an admin, and the mode is not
        /// view. Example: SqAdd 0 and SqEdit 1 in edit mode gives true; the same rights in view
        /// mode give false. The | operators evaluate all three tests, but only the combined result
        /// is used.
        /// </summary>
        private bool CanAddEdit(int intOPType)
        {
            if (!(gVar.gUser.SqAdd == 1 | gVar.gUser.SqEdit == 1 | gVar.gUser.IsAdmin == 1) || intOPType == gConst.OP_TYPE_VIEW)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies rights and system settings to the form. Most controls are set in both branches,
        /// so the method can run again when ReceiveData changes mode. When a feature is off, its
        /// amount box is set to "0", so UpdateTotal and SaveQtn see no shipping, other fees or tax.
        /// </summary>
        private void Permission(int intOPType)
        {
            try
            {
                var blnCanAddEdit = CanAddEdit(intOPType);
                // The add-customer image needs customer-add rights or admin rights, and it also
                // requires that the quotation itself can be edited.
                if ((gVar.gUser.CustomerAdd == 1 | gVar.gUser.IsAdmin == 1) & blnCanAddEdit)
                {
                    imgAddCustomer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    imgAddCustomer.Visibility = System.Windows.Visibility.Hidden;
                }
                cboCustomer.IsEnabled = blnCanAddEdit;
                cboPaymentTerms.IsEnabled = blnCanAddEdit;
                cboDeliveryWay.IsEnabled = blnCanAddEdit;
                cboStatus.IsEnabled = blnCanAddEdit;
                cboSales.IsEnabled = blnCanAddEdit;
                dateVoucher.IsEnabled = blnCanAddEdit;
                cboCustomerAddr.IsEnabled = blnCanAddEdit;
                cboCustomerContact.IsEnabled = blnCanAddEdit;
                txtCustomerTel.IsEnabled = blnCanAddEdit;
                txtCustomerFax.IsEnabled = blnCanAddEdit;
                txtTaxRate.IsEnabled = blnCanAddEdit;
                txtShipping.IsEnabled = blnCanAddEdit;
                txtOtherFees.IsEnabled = blnCanAddEdit;
                txtAdjustment.IsEnabled = blnCanAddEdit;
                txtDesc.IsEnabled = blnCanAddEdit;
                txtCustomField1.IsEnabled = blnCanAddEdit;
                txtCustomField2.IsEnabled = blnCanAddEdit;
                txtCustomField3.IsEnabled = blnCanAddEdit;
                txtCustomField4.IsEnabled = blnCanAddEdit;
                txtCustomField5.IsEnabled = blnCanAddEdit;
                // Both save buttons start hidden; only the branch below shows them, and
                // save-and-new appears only in add mode.
                btnSaveAndNew.Visibility = System.Windows.Visibility.Collapsed;
                btnSave.Visibility = System.Windows.Visibility.Hidden;
                if (blnCanAddEdit)
                {
                    txtKeywords.Visibility = System.Windows.Visibility.Visible;
                    btnSelectGoods.Visibility = System.Windows.Visibility.Visible;
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                    if (intOPType == gConst.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    // Without edit rights, goods entry and both sync boxes are collapsed; the
                    // discount sync box may be shown again further down only when blnCanAddEdit is
                    // true.
                    txtKeywords.Visibility = System.Windows.Visibility.Collapsed;
                    btnSelectGoods.Visibility = System.Windows.Visibility.Collapsed;
                    chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;
                    chkSynQTY.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    cboPaymentTerms.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboPaymentTerms.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.SqPrint == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = System.Windows.Visibility.Visible;
                    btnPrint.Visibility = System.Windows.Visibility.Visible;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Visible;
                    btnExport.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrint.Visibility = System.Windows.Visibility.Collapsed;
                    btnPrinterSettings.Visibility = System.Windows.Visibility.Collapsed;
                    btnExport.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    spShipping.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtShipping.Text = "0";
                    spShipping.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledOtherFeesSales)
                {
                    spOtherFees.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    txtOtherFees.Text = "0";
                    spOtherFees.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledAdjustment)
                {
                    spAdjustment.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spAdjustment.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The discount columns and their sync box start collapsed. They are shown when
                // single-row discount is enabled and either the user may edit sales prices or the
                // mode is edit or view. The international build shows the Off column; other builds
                // show the discount-rate column. The discounted-price column is shown in both
                // cases.
                grd.Columns[INDEX_DISCOUNT_RATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_OFF].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_DISC_PRICE].Visibility = System.Windows.Visibility.Collapsed;
                chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;
                if (gVar.SysPara.EnabledSingleRowDiscount && (gVar.gUser.EditSalesPrices != 0 || intOPType == gConst.OP_TYPE_EDIT || intOPType == gConst.OP_TYPE_VIEW))
                {
                    if (gVar.gblnIsInstalledInternationalSW)
                    {
                        grd.Columns[INDEX_OFF].Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[INDEX_DISCOUNT_RATE].Visibility = System.Windows.Visibility.Visible;
                    }
                    grd.Columns[INDEX_DISC_PRICE].Visibility = System.Windows.Visibility.Visible;
                    if (blnCanAddEdit)
                    {
                        chkSynDiscountRate.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        chkSynDiscountRate.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                // The subtotal panels depend on mintIsTaxInclusive, which LoadQtn has already read
                // in edit and view mode.
                SetVisibleSubtotal();
                // The per-row tax-rate and tax columns appear only when both sales tax and taxed
                // prices are enabled.
                grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Collapsed;
                if (gVar.SysPara.EnabledSalesTax)
                {
                    spTaxAndRate.Visibility = System.Windows.Visibility.Visible;
                    // The default sales tax rate is used only for a new quotation. In modes 2 and
                    // 3 the rate LoadQtn read from the stored quotation is kept.
                    if (intOPType == gConst.OP_TYPE_ADD)
                    {
                        txtTaxRate.Text = sysFun.GetDefaultSalesTaxRate();
                    }
                    // This assignment overrides the blnCanAddEdit value given to txtTaxRate above,
                    // so editing the rate follows the system setting alone.
                    txtTaxRate.IsEnabled = gVar.SysPara.CanModifySalesTaxRate;
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        grd.Columns[INDEX_TAX_RATE].Visibility = System.Windows.Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    // With sales tax off, the rate and total tax are zeroed, so UpdateTotal and
                    // SaveQtn compute no tax.
                    spTaxAndRate.Visibility = System.Windows.Visibility.Collapsed;
                    txtTaxRate.Text = "0";
                    txtTotalTax.Text = "0";
                }
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    cboDeliveryWay.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    cboDeliveryWay.Visibility = System.Windows.Visibility.Collapsed;
                }
                // btnNew needs add rights or admin rights, not edit rights, and is hidden in view
                // mode.
                if ((gVar.gUser.SqAdd == 1 || gVar.gUser.IsAdmin == 1) && intOPType != gConst.OP_TYPE_VIEW)
                {
                    btnNew.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    btnNew.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Shows the subtotal line that matches how prices are entered. Example: with taxed prices
        /// on and mintIsTaxInclusive 1, only the taxed subtotal shows; with taxed prices off, the
        /// plain subtotal and the header tax-rate line show. The grid's price column titles are
        /// then relabelled for the mode. Permission and the tax-inclusive combo handler call it.
        /// </summary>
        private void SetVisibleSubtotal()
        {
            try
            {
                spSubtotal.Visibility = System.Windows.Visibility.Collapsed;
                spTaxRate.Visibility = System.Windows.Visibility.Collapsed;
                spTaxedSubtotal.Visibility = System.Windows.Visibility.Collapsed;
                if (gVar.SysPara.EnabledSalesTaxedPrice)
                {
                    if (mintIsTaxInclusive == 1)
                    {
                        spTaxedSubtotal.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        spSubtotal.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    spSubtotal.Visibility = System.Windows.Visibility.Visible;
                    spTaxRate.Visibility = System.Windows.Visibility.Visible;
                }
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(gConst.DOC_CATEGORY_SALES, grd, INDEX_UNIT_PRICE, INDEX_DISC_PRICE, INDEX_AMOUNT, mintIsTaxInclusive);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Loads customers into the shared in-memory list, then copies them into mcolCustomers and
        /// cboCustomer and clears the quotation refresh flag. It returns true whenever no exception
        /// occurs, even when the loader reports false and nothing is copied. A wait cursor it set
        /// is cleared in finally.
        /// </summary>
        private bool LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            var blnRet = false;
            try
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
                if (seltalor.MyClass.sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    seltalor.MyClass.sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_Qtn = false;
                }
                blnRet = true;
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
            return blnRet;
        }

        /// <summary>
        /// One-time setup from the constructor: custom fields, date, maximum lengths, combos,
        /// currency display and grid binding. It runs before ReceiveData, so SetVisibleCurrency
        /// reads the static mintOPType as it stands at construction.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                seltalor.MyClass.sysFun.InitCustomFiled(gConst.MSG_ID_QTN, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                dateVoucher.SelectedDate = System.DateTime.Now;
                GridClass.SetListViewVisible(lsvSearchGoods);
                txtDesc.MaxLength = 1000;
                txtAdjustment.MaxLength = sysFun.GetMaxLengthAmount();
                txtOtherFees.MaxLength = sysFun.GetMaxLengthAmount();
                txtShipping.MaxLength = sysFun.GetMaxLengthAmount();
                mcolGoodsChose.Clear();
                // Shows or hides the barcode, model and spec columns according to the item
                // settings; -1 is passed where no column index applies.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                cboStatus.ItemsSource = gVar.lstQtnStatus;
                dateVoucher.SelectedDate = System.DateTime.Now;
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    seltalor.MyClass.sysFun.LoadDeliveryWay(gConst.MSG_ID_QTN, cboDeliveryWay, true, false);
                }
                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                CurrencyClass.SetVisibleCurrency(mintOPType, gConst.DOC_CATEGORY_SALES, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);
                // Clearing ItemsSource before assigning mcolGoodsChose forces the grid to rebind
                // to the collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
                if (gVar.gblnIsInstalledInternationalSW == false)
                {
                    chkSynDiscountRate.Content = gFun.ReadTextFromLanguage("10943");
                }
                // Column titles for the user-defined fields start at INDEX_UDF1, and the five
                // columns that follow it are relabelled.
                sysFun.UpdateUDFTitle(grd, INDEX_UDF1);
                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                // The tax-inclusive mode is taken from the combo only when the combo is visible
                // and has a value; otherwise it stays 0 until LoadQtn or a selection sets it.
                if (cboIsTaxInclusive.Visibility == System.Windows.Visibility.Visible && cboIsTaxInclusive.SelectedValue != null)
                {
                    mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Reads one sq row by id, fills the header fields, then selects the customer, address and
        /// contact. Totals are shown as stored rather than recomputed. If no row matches, the
        /// customer ID stays null and the combos receive null.
        /// </summary>
        private void LoadQtn(string strID, bool blnNeedCloseCnn)
        {
            string strSQL;
            string strCustomerID = null;
            string strCustomerAddrID = null;
            string strCustomerContactID = null;
            MySqlDataReader dr = null;
            try
            {
                // ex_rate is also selected under the alias ex_rate_new. With multi-currency on,
                // the currency columns and a formatted rate-update date are joined in for
                // SetCurrencyOfDocByDr to read.
                strSQL = "select sq.*,sq.ex_rate as ex_rate_new  ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }
                strSQL += " from sq ";
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    strSQL += " left join currency on currency.row_id=sq.currency_id ";
                }
                strSQL += " where sq.sqid=@sqid";
                var cmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@sqid", strID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // The tax-inclusive mode is read first, because Permission and
                    // SetVisibleSubtotal, which ReceiveData calls later, depend on it.
                    mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                    txtVoucherNo.Text = dr["voucher_no"].ToString();
                    strCustomerID = dr["customer_id"].ToString();
                    strCustomerAddrID = dr["customer_address_id"].ToString();
                    strCustomerContactID = dr["customer_contact_id"].ToString();
                    cboSales.SelectedValue = dr["sales_id"].ToString();
                    cboDeliveryWay.SelectedValue = dr["delivery_way_id"].ToString();
                    // Status 1 shows a fixed label in place of the status combo. Save then writes
                    // status 1, because it uses 1 whenever cboStatus is hidden.
                    if (int.Parse(dr["status_id"].ToString()) == 1)
                    {
                        spStatus.Visibility = System.Windows.Visibility.Visible;
                        txtStatus.Text = gFun.ReadTextFromLanguage("10569");
                    }
                    else
                    {
                        cboStatus.Visibility = System.Windows.Visibility.Visible;
                        cboStatus.SelectedValue = dr["status_id"].ToString();
                    }
                    if (gVar.SysPara.EnabledPaymentTerms)
                    {
                        cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                    }
                    dateVoucher.SelectedDate = System.Convert.ToDateTime(dr["voucher_date"]);
                    txtDesc.Text = dr["description"].ToString();
                    // The tax rate is rounded to TaxRateDP; the quantity and amounts are formatted
                    // with thousands separators to QtyDP or AmountDP.
                    txtTaxRate.Text = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                    txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                    txtTotalTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                    txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                    txtTaxedSubtotal.Text = gFun.Thousands(decimal.Parse(dr["taxed_subtotal"].ToString()), gVar.SysPara.AmountDP);
                    txtShipping.Text = gFun.Thousands(decimal.Parse(dr["shipping"].ToString()), gVar.SysPara.AmountDP);
                    txtOtherFees.Text = gFun.Thousands(decimal.Parse(dr["other_fees"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    txtAdjustment.Text = gFun.Thousands(decimal.Parse(dr["adjustment"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalAmountAfterDiscount.Text = gFun.Thousands(decimal.Parse(dr["total_amount_after_discount"].ToString()), gVar.SysPara.AmountDP);
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        txtCustomField1.Text = dr["custom_field1"].ToString();
                        txtCustomField2.Text = dr["custom_field2"].ToString();
                        txtCustomField3.Text = dr["custom_field3"].ToString();
                        txtCustomField4.Text = dr["custom_field4"].ToString();
                        txtCustomField5.Text = dr["custom_field5"].ToString();
                    }
                    CurrencyClass.SetCurrencyOfDocByDr(gConst.MSG_ID_QTN, dr, moCSCurreny);
                }
                // The reader is closed before the calls below, which run further queries. MySQL
                // Connector/NET allows only one open reader per connection.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
                // Selecting the customer from code does not run the change logic, because
                // mblnFocusCS is false at this point.
                cboCustomer.SelectedValue = strCustomerID;
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
                // A null selection after the assignment means the customer is not in the loaded
                // list. The flag is set, customers are reloaded from the database, and the
                // selection is tried again.
                if (cboCustomer.SelectedValue == null)
                {
                    sysFun.SetFlagOfCustomer(true);
                    LoadCustomers(false, true);
                    cboCustomer.SelectedValue = strCustomerID;
                }
                // An empty address combo is loaded for this customer with the stored address
                // preselected; a filled combo just has the stored address selected.
                if (cboCustomerAddr.Items.Count <= 0)
                {
                    CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strCustomerAddrID);
                }
                else
                {
                    cboCustomerAddr.SelectedValue = strCustomerAddrID;
                }
                // Contacts are always reloaded for the customer; then the stored contact is
                // selected and its phone and fax are shown.
                CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, false);
                cboCustomerContact.SelectedValue = strCustomerContactID;
                sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strCustomerContactID);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            finally
            {
                // Closes the reader a second time if an exception left it open.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
        }

        /// <summary>
        /// Row count from sysFun.GetTotalRows over mcolGoodsChose, the same figure that ReceiveData
        /// and UpdateTotal write into txtTotalRows.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return seltalor.MyClass.sysFun.GetTotalRows(mcolGoodsChose);
        }

        /// <summary>
        /// Adds a goods item as a new row, or adds to the quantity of a row that already holds it.
        /// Returns true when a row was added or changed; returns false when the user declines, a
        /// popup duplicate is refused, or the helper fails. Only the first row with a matching
        /// GoodsID is considered.
        /// </summary>
        public bool AddToCart(string strGoodsID, decimal decQtyToAdd = 1m, bool blnSpecifyUnit = false, int intIsUsingSU = 1, bool blnIsFromPopup = false, int intSNPopup = -1, bool blnShowMsgIfExist = true, GS1Class oGS1 = null)
        {
            var blnRet = false;
            var intIndexOnListForPopup = -1;
            try
            {
                for (var i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].GoodsID.Equals(strGoodsID))
                    {
                        // Duplicates allowed: a silent call (blnShowMsgIfExist false) or any
                        // answer other than No leaves the loop and falls through to add a separate
                        // row. No returns false.
                        if (gVar.SysPara.AllowSameItemOnList)
                        {
                            if (!blnShowMsgIfExist)
                            {
                                break;
                            }
                            if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30212") + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode + "\n" + gFun.ReadTextFromLanguage("10072") + mcolGoodsChose[i].GoodsName, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.No)
                            {
                                break;
                            }
                            return blnRet;
                        }
                        // Duplicates not allowed: a choice from the popup is refused with a
                        // message, while a scan or a search adds to the existing row's quantity.
                        if (blnIsFromPopup)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11628"));
                            return blnRet;
                        }
                        if (((mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0)))
                        {
                            // The quantity grows from its absolute value. Example: an existing
                            // "-2" plus decQtyToAdd 1 becomes 3, and "4" becomes 5. A blank
                            // quantity is left blank, and the method still returns true.
                            var dec = System.Math.Abs(decimal.Parse(mcolGoodsChose[i].QTY));
                            dec += decQtyToAdd;
                            mcolGoodsChose[i].QTY = dec.ToString();
                            // Row amounts are recomputed only when the row already has a unit
                            // price.
                            if (mcolGoodsChose[i].UnitPrice != null)
                            {
                                SalesClass.UpdateAmount(ref mcolGoodsChose, i, true, true, true);
                            }
                        }
                        UpdateTotal();
                        return true;
                    }
                }
                if (blnIsFromPopup)
                {
                    // The popup's target row is found from the tag of the focused goods-name cell;
                    // when that row is not found the index stays -1.
                    if (mintSNPopup >= 0)
                    {
                        intIndexOnListForPopup = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSNPopup.ToString());
                        // In edit mode a saved row replaced from the popup is recorded for
                        // deletion on save, like a removed row.
                        if (intIndexOnListForPopup >= 0 && mintOPType == gConst.OP_TYPE_EDIT && mcolGoodsChose[intIndexOnListForPopup].GoodsID != null)
                        {
                            mcolGoodsRemove.Add(mcolGoodsChose[intIndexOnListForPopup]);
                        }
                    }
                }
                // The helper loads the goods from the database into mcolGoodsChose. It receives
                // the popup row index (-1 when there is none), the customer and currency for
                // pricing, the header tax rate, the GS1 data and the tax mode.
                blnRet = sysFun.AddItemToListFromDB(gConst.MSG_ID_QTN, mcolGoodsChose, strGoodsID, ref mintSN, moCS, moCSCurreny, grd, txtTaxRate.Text.Trim(), false, false, blnIsFromPopup, intIndexOnListForPopup, decQtyToAdd, blnSpecifyUnit, intIsUsingSU, oGS1, mintIsTaxInclusive);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return blnRet;
        }

        /// <summary>
        /// Save with a message and a cursor reset, marked as save-and-new. After the commit in add
        /// mode, the form is cleared for the next quotation.
        /// </summary>
        private void btnSaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            Save(true, true, true);
        }

        /// <summary>
        /// Empties the rows and the footer; called after save-and-new, after printing in add mode,
        /// and by New. Header fields other than the customer and the description are kept. The
        /// adjustment box gets "-", which txtAdjustment_TextChanged and txtAdjustment_LostFocus
        /// skip.
        /// </summary>
        private void ClearData()
        {
            try
            {
                // Clearing the customer runs the null branch of cboCustomer_SelectionChanged,
                // which resets the currency and the customer-dependent fields.
                cboCustomer.SelectedIndex = -1;
                mcolGoodsChose.Clear();
                txtTotalRows.Text = "";
                txtTotalQty.Text = "";
                txtSubtotal.Text = "";
                txtTotalTax.Text = "";
                txtTaxedSubtotal.Text = "";
                txtShipping.Text = "0";
                txtOtherFees.Text = "0";
                txtTotalAmount.Text = "";
                txtAdjustment.Text = "-";
                txtTotalAmountAfterDiscount.Text = "";
                txtDesc.Text = "";
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Recomputes the footer from the rows. Quantity, Amount and TaxedAmount are summed over
        /// rows that have a GoodsID. Tax is summed from the rows in taxed-price mode, or else
        /// computed from the header rate. The side not entered is then derived: taxed minus tax
        /// when prices include tax, otherwise amount plus tax. Shipping, other fees and the
        /// adjustment are added last.
        /// </summary>
        public void UpdateTotal(bool blnNeedUpdateAmount = false)
        {
            try
            {
                decimal decTotalQTY = 0;
                decimal decTotalAmount = 0;
                decimal decTaxedAmount = 0;
                decimal decTotalTax = 0;
                int i;
                var strTotalRows = seltalor.MyClass.sysFun.GetTotalRows(mcolGoodsChose).ToString();
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].QTY != null && mcolGoodsChose[i].QTY.Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].QTY))
                        {
                            decTotalQTY += decimal.Parse(mcolGoodsChose[i].QTY);
                        }
                        // Per-row consistency checks run only after the first load and only when
                        // the caller asks, as the LostFocus handlers and Save do. The TextChanged
                        // callers use the default of false.
                        if (mblnFirstTimeLoad == false & blnNeedUpdateAmount)
                        {
                            DispalyedPriceClass.CheckDisplayedAmountIsCorrect(mcolGoodsChose, i, gConst.DOC_CATEGORY_SALES, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckAmountIsCorrect(mcolGoodsChose, i, gConst.DOC_CATEGORY_SALES, mintIsTaxInclusive);
                            DispalyedPriceClass.CheckTaxedAmountIsCorrect(mcolGoodsChose, i, gConst.DOC_CATEGORY_SALES, mintIsTaxInclusive);
                        }
                        if (mcolGoodsChose[i].Amount != null && mcolGoodsChose[i].Amount.Length > 0)
                        {
                            decTotalAmount = decTotalAmount + decimal.Parse(mcolGoodsChose[i].Amount);
                        }
                        if (mcolGoodsChose[i].TaxedAmount != null && mcolGoodsChose[i].TaxedAmount.Length > 0)
                        {
                            decTaxedAmount = decTaxedAmount + decimal.Parse(mcolGoodsChose[i].TaxedAmount);
                        }
                        // In taxed-price mode each row carries its own tax, and only numeric
                        // values are summed.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (mcolGoodsChose[i].Tax != null && mcolGoodsChose[i].Tax.Length > 0 && gFun.IsDecimal(mcolGoodsChose[i].Tax))
                            {
                                decTotalTax = decTotalTax + decimal.Parse(mcolGoodsChose[i].Tax);
                            }
                        }
                    }
                }
                if (gVar.SysPara.EnabledSalesTax)
                {
                    // Header-rate mode. Example: amounts 100 and 50 with rate "8" give 150 × 0.08
                    // = 12.00 at AmountDP 2. An empty rate counts as 0. Row tax values summed
                    // above are replaced here.
                    if (!gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        var strTaxRate = txtTaxRate.Text.Trim();
                        if (strTaxRate.Length <= 0)
                        {
                            strTaxRate = "0";
                        }
                        var decTaxRate = decimal.Parse(strTaxRate) / 100;
                        decTotalTax = gFun.MyRound(decTotalAmount * decTaxRate, gVar.SysPara.AmountDP);
                    }
                }
                else
                {
                    decTotalTax = 0;
                }
                txtTotalRows.Text = strTotalRows;
                txtTotalQty.Text = gFun.Thousands(decTotalQTY, gVar.SysPara.QtyDP);
                decimal decShipping;
                // Shipping counts only when it is enabled in sales, whatever the box holds.
                if (gVar.SysPara.EnabledShippingInSales)
                {
                    if (txtShipping != null && txtShipping.Text.Trim().Length > 0)
                    {
                        decShipping = gFun.MyRound(decimal.Parse(txtShipping.Text), gVar.SysPara.AmountDP);
                    }
                    else
                    {
                        decShipping = 0;
                    }
                }
                else
                {
                    decShipping = 0;
                }
                decimal decOtherFees;
                // Other fees are not gated by their setting here; Permission writes "0" into the
                // box when the feature is off.
                if (txtOtherFees != null && txtOtherFees.Text.Trim().Length > 0)
                {
                    decOtherFees = gFun.MyRound(decimal.Parse(txtOtherFees.Text), gVar.SysPara.AmountDP);
                }
                else
                {
                    decOtherFees = 0;
                }
                // Example, prices without tax: subtotal 150 and tax 12 give a taxed subtotal of
                // 162. With prices including tax: a taxed sum of 162 and tax 12 give a subtotal of
                // 150. The row sum for the derived side is overwritten.
                if (mintIsTaxInclusive == 1)
                {
                    decTotalAmount = decTaxedAmount - decTotalTax;
                }
                else
                {
                    decTaxedAmount = decTotalAmount + decTotalTax;
                }
                // Example: taxed subtotal 162 + shipping 10 + other fees 5 = 177.
                decimal decTotal = decTaxedAmount + decShipping + decOtherFees;
                txtSubtotal.Text = gFun.Thousands(decTotalAmount, gVar.SysPara.AmountDP);
                txtTotalTax.Text = gFun.Thousands(decTotalTax, gVar.SysPara.AmountDP);
                txtTaxedSubtotal.Text = gFun.Thousands(decTaxedAmount, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotal, gVar.SysPara.AmountDP);
                // The adjustment counts only when the feature is enabled and the text is numeric;
                // blank text or a lone "-" adds 0. Example: 177 + (-7) = 170.
                decimal decAdjustment = 0;
                if (gVar.SysPara.EnabledAdjustment)
                {
                    var strAdjustment = txtAdjustment.Text.Trim();
                    if ((strAdjustment.Length > 0) && gFun.IsDecimal(strAdjustment))
                    {
                        decAdjustment = gFun.MyRound(decimal.Parse(strAdjustment), gVar.SysPara.AmountDP);
                    }
                }
                txtTotalAmountAfterDiscount.Text = gFun.Thousands(decTotal + decAdjustment, gVar.SysPara.AmountDP).ToString();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Recomputes the totals while the adjustment box has focus. Blank text and a lone minus
        /// sign, the first key of a negative value, are skipped.
        /// </summary>
        private void txtAdjustment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAdjustment)
                {
                    return;
                }
                if ((sender as TextBox).Text.Trim().Equals("-"))
                {
                    return;
                }
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    return;
                }
                UpdateTotal(true);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Gate run before goods are added. A customer must be chosen, because pricing uses moCS,
        /// and focus moves to the customer combo when none is. The exchange rate must then pass
        /// IsValidExRate.
        /// </summary>
        private bool IsValidCSAndExRate()
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11462"));
                    cboCustomer.Focus();
                    return false;
                }
                if (IsValidExRate() == false)
                {
                    return false;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return true;
        }

        /// <summary>
        /// Checked only with multi-currency on. A blank rate shows a message and opens the rate
        /// dialog, and a zero rate shows a message. Text that is not a number throws; the catch
        /// reports it and the result stays false.
        /// </summary>
        private bool IsValidExRate()
        {
            bool blnRet = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    if (txtExRate.Text.Trim().Length <= 0)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        HandleModfiyExRate();
                        return false;
                    }
                    if (decimal.Parse(txtExRate.Text.Trim()) == 0)
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11383"));
                        return false;
                    }
                }
                blnRet = true;
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return blnRet;
        }

        /// <summary>
        /// Opens the rate dialog for users with rate rights or admin rights, passing moCSCurreny,
        /// the customer, the rows and the tax mode. Afterwards, the totals are redone when
        /// moCSCurreny.ExRate no longer matches the box text. A zero rate is shown as blank, so
        /// IsValidExRate asks again.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    var win = new CurrencyChangeExRateFromDoc();
                    win.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
                    win.ReceiveData(gConst.MSG_ID_QTN, moCSCurreny, moCS, mcolGoodsChose, mintIsTaxInclusive);
                    win.ShowDialog();
                    if (moCSCurreny.ExRate.ToString().Equals(txtExRate.Text.Trim()) == false)
                    {
                        UpdateTotal();
                    }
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
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Opens the goods selection window after the customer and rate checks. It passes this
        /// control, the current row count parsed from txtTotalRows, and any keywords. The totals
        /// are redone afterwards only when mblnNeedToRefreshTotalQTY was set.
        /// </summary>
        private void SelectGoods(string strKeywords = null)
        {
            try
            {
                if (IsValidCSAndExRate() == false)
                {
                    return;
                }
                int intTotalRows = 0;
                if (txtTotalRows.Text.Length > 0)
                {
                    intTotalRows = int.Parse(txtTotalRows.Text);
                }
                var win = new SelectGoodsWindow();
                win.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
                win.ReceiveData(this, gConst.MSG_ID_QTN, intTotalRows, strKeywords, null, null, null, 0);
                win.ShowDialog();
                if (mblnNeedToRefreshTotalQTY)
                {
                    UpdateTotal();
                    mblnNeedToRefreshTotalQTY = false;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            SelectGoods(txtKeywords.Text.Trim());
        }

        /// <summary>
        /// Strips group separators so the raw number can be edited; LostFocus adds them back.
        /// </summary>
        private void txtAdjustment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAdjustment = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// The focus flag is cleared first, so the separator formatting below does not trigger a
        /// recalculation. Blank text and "-" are left unformatted.
        /// </summary>
        private void txtAdjustment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusAdjustment = false;
                var strAdjustment = (sender as TextBox).Text.Trim();
                if (strAdjustment.Length <= 0)
                {
                    return;
                }
                if (strAdjustment.Equals("-"))
                {
                    return;
                }
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Marks user interaction with the customer combo; see mblnFocusCS.
        /// </summary>
        private void cboCustomer_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = true;
        }

        private void cboCustomer_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }

        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleModfiyExRate();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Applies a newly chosen customer: customer info, address and contact lists, currency, and
        /// optional re-pricing of the rows. It runs from cboCustomer_SelectionChanged when the user
        /// picks a customer, and from imgAddCustomer after a new customer is added.
        /// </summary>
        private void HandlecboCustomerSelectionChange(string strCustomerID)
        {
            var blnNeedReset = false;
            try
            {
                // Asks about re-pricing only when an earlier customer exists and differs, the list
                // has rows, the user may edit, and the list is not just one blank row. Example:
                // old "12", new "15" and two filled rows give a prompt; the first customer on a
                // new quotation (old null) gives none.
                if (!((mstrOldCustomerID == null || mstrOldCustomerID.Equals(cboCustomer.SelectedValue)) || (mcolGoodsChose.Count <= 0 || CanAddEdit(mintOPType) == false)) && (mcolGoodsChose.Count != 1 || mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null))
                {
                    if (System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11459"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        blnNeedReset = true;
                    }
                }
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                ShowCSOtherInfo(true);
                ClearAddrAndContact();
                // Preselects the address this user last saved for this customer, which Save writes
                // after a successful commit.
                var strCustomerAddrIDLastSelected = sysFun.ReadIniByIDAndUser("CUSTOMER_ADDR", strCustomerID, "");
                CSClass.cboLoadCustomerAddr(cboCustomerAddr, strCustomerID, strCustomerAddrIDLastSelected);
                CSClass.cboLoadCustomerContact(cboCustomerContact, strCustomerID, true);
                // The currency is settled before re-pricing, so prices are read for the new
                // customer's currency.
                HandleCurrency(strCustomerID, true);
                // If the user declines, the existing row prices are kept while the header switches
                // to the new customer.
                if (blnNeedReset)
                {
                    SalesClass.ReadAllPricesFromDB(mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                    UpdateTotal();
                }
                mstrOldCustomerID = strCustomerID;
                // A quotation with no rows gets one blank entry row once a customer is chosen.
                if (mcolGoodsChose.Count == 0)
                {
                    sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_SALES, txtTotalRows, 1, false);
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Sets moCSCurreny and shows its code, rate and symbol on the form and on every row. With
        /// multi-currency on, the currency comes from the customer; without it, the primary
        /// currency at rate 1 is forced.
        /// </summary>
        private void HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    // True takes the customer's currency from the combo item. ReceiveData passes
                    // false to keep the currency that LoadQtn read from the stored quotation.
                    if (blnLoadDefaultCSCurrency)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(gConst.DOC_CATEGORY_SALES, cboCustomer, ref moCSCurreny);
                    }
                    // If the currency is still unspecified, the customer's currency is read from
                    // the database. If none is found, the method stops with a message and the
                    // symbols are left unchanged.
                    if (moCSCurreny.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED)
                    {
                        var oLoadedCurrency = CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("11685"));
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }
                    // The primary currency shows rate 1. A zero rate shows blank, so IsValidExRate
                    // will ask for a rate before goods are added.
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
                    moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate = 1;
                }
                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;
                CurrencyClass.SetVisibleCurrency(mintOPType, gConst.DOC_CATEGORY_SALES, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);
                txtSymbolSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTax.Text = moCSCurreny.CurrencySymbol;
                txtSymbolTaxedSubtotal.Text = moCSCurreny.CurrencySymbol;
                txtSymbolShipping.Text = moCSCurreny.CurrencySymbol;
                txtSymbolOtherFees.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmount.Text = moCSCurreny.CurrencySymbol;
                txtSymbolAdjustment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolTotalAmountAfterDiscount.Text = moCSCurreny.CurrencySymbol;
                int i;
                // Each row carries the symbol shown in its price cells.
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    mcolGoodsChose[i].CurrencySymbol = moCSCurreny.CurrencySymbol;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Payment terms are loaded lazily, the first time the combo is clicked, or again after
        /// another screen sets the refresh flag.
        /// </summary>
        private void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((cboPaymentTerms.Items.Count <= 0 || gVar.NeedRefreshPaymentTerms_qtn))
            {
                sysFun.LoadPaymentTerms(cboPaymentTerms);
                gVar.NeedRefreshPaymentTerms_qtn = false;
            }
        }

        /// <summary>
        /// Copies the selected customer into moCS and shows its price type. The customer's delivery
        /// way replaces the current one only for a user selection; when a saved quotation is
        /// loaded, the stored delivery way is kept.
        /// </summary>
        private void ShowCSOtherInfo(bool blnIsFromComboBoxSelection)
        {
            try
            {
                if (cboCustomer.SelectedItem != null)
                {
                    moCS = (seltalor.MyClass.CSClass)cboCustomer.SelectedItem;
                    txtPriceType.Text = SalesClass.GetPriceTypeName(moCS.price_level_id);
                    if (blnIsFromComboBoxSelection && gVar.SysPara.EnabledDeliveryWay)
                    {
                        cboDeliveryWay.SelectedValue = moCS.delivery_way_id;
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                // Clearing the customer resets the currency and the customer-dependent fields, and
                // drops a lone blank row, so the grid stays empty until a customer is picked
                // again.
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
                    if (mcolGoodsChose.Count == 1)
                    {
                        if (mcolGoodsChose[0].GoodsID == null)
                        {
                            mcolGoodsChose.Clear();
                        }
                    }
                    return;
                }
                // Selections made by code stop here. Callers that set the customer from code, such
                // as imgAddCustomer, call HandlecboCustomerSelectionChange directly instead.
                if (!mblnFocusCS)
                {
                    return;
                }
                var strCustomerID = cboCustomer.SelectedValue.ToString();
                HandlecboCustomerSelectionChange(strCustomerID);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Unit-price cell: while it has focus, each text change is handed to DispalyedPriceClass
        /// with the tax mode, then the totals follow.
        /// </summary>
        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusUnitPrice)
                {
                    return;
                }
                DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Quantity cell: while it has focus, the change and the state of chkSynQTY are handed to
        /// DispalyedPriceClass, then the totals follow.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusQty)
                {
                    return;
                }
                DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, chkSynQTY.IsChecked == true, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// A blank quantity becomes "1" before the focus flag is cleared, so txtQty_TextChanged
        /// still recomputes the row for that default. The separator formatting afterwards runs with
        /// the flag cleared. Totals are then redone with the per-row checks.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((sender as TextBox).Text.Trim().Length <= 0)
                {
                    (sender as TextBox).Text = "1";
                }
                mblnFocusQty = false;
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);
                UpdateTotal(true);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Discount-rate cell: hands the change and the state of chkSynDiscountRate to
        /// DispalyedPriceClass while the cell has focus.
        /// </summary>
        private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscRate)
                {
                    return;
                }
                DispalyedPriceClass.txtDiscountRate_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Discounted-price cell: handled by DispalyedPriceClass with the tax mode while the cell
        /// has focus.
        /// </summary>
        private void txtDisplayedDiscPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusDiscPrice)
                {
                    return;
                }
                DispalyedPriceClass.txtDisplayedDiscPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Amount cell: handled by DispalyedPriceClass while the cell has focus, with false passed
        /// as its first flag.
        /// </summary>
        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusAmount)
                {
                    return;
                }
                DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Switches the clicked row's unit through SalesClass, passing the customer, the currency
        /// and the tax mode, then redoes the totals.
        /// </summary>
        private void imgSwitchUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SalesClass.HandleSwitchUnit(sender, mcolGoodsChose, moCS, moCSCurreny, mintIsTaxInclusive);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Removes the row whose SN equals the clicked image's Tag; a lone blank row cannot be
        /// removed. In edit mode a saved row is queued in mcolGoodsRemove for deletion on save. An
        /// emptied list gets a new blank row, and the rows are renumbered before the totals are
        /// redone.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((mcolGoodsChose.Count == 1) && (mcolGoodsChose[0].GoodsID == null)))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11618"));
                    return;
                }
                int i;
                var strIndex = (sender as Image).Tag.ToString();
                for (i = 0; (i < mcolGoodsChose.Count); i++)
                {
                    if (mcolGoodsChose[i].SN.Equals(strIndex))
                    {
                        if (mintOPType == gConst.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[i].GoodsID != null)
                            {
                                mcolGoodsRemove.Add(mcolGoodsChose[i]);
                            }
                        }
                        mcolGoodsChose.RemoveAt(i);
                        if (mcolGoodsChose.Count == 0)
                        {
                            seltalor.MyClass.sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_SALES, txtTotalRows, 1, false);
                        }
                        seltalor.MyClass.sysFun.UpdateAllRowNo(mcolGoodsChose);
                        UpdateTotal();
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Puts the form into a mode and loads its data; it is called when the tab opens and by
        /// ChangeFromAddToEdit. Add mode prepares a blank quotation. Edit and view load the stored
        /// quotation, then Permission applies rights, and edit mode records the change-hash
        /// baseline.
        /// </summary>
        public void ReceiveData(int intOPType, string strID = null)
        {
            try
            {
                mintOPType = intOPType;
                EmployeeClass.cboLoadEmployee(cboSales, gConst.MSG_ID_SALE, "SALESMAN", intOPType == gConst.OP_TYPE_ADD, true, true, true, false, false, false);
                // Once the reload flag is set it is kept; otherwise sysFun decides whether the
                // customers must be reloaded.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }
                // Both status displays start hidden; LoadQtn shows one of them for a stored
                // quotation.
                cboStatus.Visibility = System.Windows.Visibility.Collapsed;
                spStatus.Visibility = System.Windows.Visibility.Collapsed;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = System.DateTime.Now;
                    // With exactly two salesman entries the second is selected; otherwise the
                    // entry for the current user is selected.
                    if (cboSales.Items.Count == 2)
                    {
                        cboSales.SelectedIndex = 1;
                    }
                    else
                    {
                        seltalor.MyClass.EmployeeClass.SelectEmployeeByUser(cboSales);
                    }
                    spVoucherNo.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT || mintOPType == gConst.OP_TYPE_VIEW)
                {
                    mstrCurQtnID = strID;
                    spVoucherNo.Visibility = System.Windows.Visibility.Visible;
                    sysFun.LoadPaymentTerms(cboPaymentTerms);
                    LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                    // Rows are loaded before the header. LoadDocDetailsFromDB fills mcolGoodsChose
                    // and mcolGoodsOriginal, receives mcolGoodsRemove, and advances mintSN.
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_QTN, mintOPType, ref mintSN, strID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                    // The header comes next, then customer info that keeps the stored delivery
                    // way, then the currency without the customer default, so the stored currency
                    // and rate stay.
                    LoadQtn(strID, false);
                    ShowCSOtherInfo(false);
                    // If no customer ended up selected, ToString throws; the catch shows the
                    // message and the rest of the setup, including Permission, is skipped.
                    HandleCurrency(cboCustomer.SelectedValue.ToString(), false);
                }
                // Permission runs after loading, so the tax rate and tax-inclusive mode read from
                // the quotation are already in place.
                Permission(mintOPType);
                if (cboCustomer.SelectedValue != null)
                {
                    mstrOldCustomerID = cboCustomer.SelectedValue.ToString();
                }
                else
                {
                    mstrOldCustomerID = null;
                }
                txtTotalRows.Text = seltalor.MyClass.sysFun.GetTotalRows(mcolGoodsChose).ToString();
                // The baseline hash is taken after everything is shown, so an untouched form
                // compares equal in NeedSave.
                if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    mstrOldFlagSave = GetFlagForNeedSave();
                    mstrNewFlagSave = mstrOldFlagSave;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Writes the quotation header inside the given transaction: an insert in add mode,
        /// otherwise an update by mstrCurQtnID. Values come from the footer boxes normalised by
        /// gFun.StandardSQLNumber and from the resolved address, contact and payment-terms IDs.
        /// Returns the affected row count, -1 when a contact rule fails, or 0 after an exception;
        /// Save goes on only for a positive result.
        /// </summary>
        private int SaveQtn(MySqlTransaction transaction, string strCustomerID, string strSalesID, string strVoucherDate, string strDesc, string strVoucherNo, int intDeliveryWayID, string strStatusID, int intCurrencyID, string strExRate)
        {
            var strCustomerContactID = "-1";
            var intInvoiceType = -1;
            var intRet = 0;
            string strSql;
            try
            {
                var strCustomerAddrID = "-1";
                // Address ID: the selected value, else typed text resolved through
                // sysFun.GetCustomerAddrID, else "-1". A hidden address combo always gives "-1".
                if (cboCustomerAddr.Visibility == System.Windows.Visibility.Visible)
                {
                    if (cboCustomerAddr.SelectedValue != null)
                    {
                        strCustomerAddrID = cboCustomerAddr.SelectedValue.ToString().Trim();
                    }
                    else
                    {
                        if (cboCustomerAddr.Text.Trim().Length > 0)
                        {
                            strCustomerAddrID = sysFun.GetCustomerAddrID(cboCustomerAddr, strCustomerID);
                        }
                    }
                }
                var strCustomerContactTel = txtCustomerTel.Text.Trim();
                var strCustomerContactFax = txtCustomerFax.Text.Trim();
                // A selected contact also has its phone and fax written back to the contact; if
                // that fails, the save stops with -1.
                if (cboCustomerContact.SelectedValue != null)
                {
                    strCustomerContactID = cboCustomerContact.SelectedValue.ToString();
                    if (sysFun.UpdateCustomerTelFax(strCustomerID, strCustomerContactID, strCustomerContactTel, strCustomerContactFax) == false)
                    {
                        return -1;
                    }
                }
                else
                {
                    // Phone or fax without a contact name is refused with a message.
                    if (cboCustomerContact.Text.Trim().Length <= 0)
                    {
                        if (strCustomerContactTel.Length > 0 || strCustomerContactFax.Length > 0)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("10886"));
                            return -1;
                        }
                    }
                    // Typed contact text, or a phone or fax, is resolved to a contact ID through
                    // sysFun; an empty result falls back to "-1".
                    if (cboCustomerContact.Text.Trim().Length > 0 || strCustomerContactTel.Length > 0 || strCustomerContactFax.Length > 0)
                    {
                        strCustomerContactID = sysFun.GetCustomerContactID(cboCustomerContact, strCustomerContactTel, strCustomerID, strCustomerContactFax);
                        if (((strCustomerContactID == null || strCustomerContactID.Length <= 0)))
                        {
                            strCustomerContactID = "-1";
                        }
                    }
                }
                var strTotalQty = gFun.StandardSQLNumber(txtTotalQty.Text);
                var strTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);
                var strAdjustment = "0";
                if (gVar.SysPara.EnabledAdjustment)
                {
                    if (((txtAdjustment.Text.Trim().Length > 0)) && gFun.IsDecimal(txtAdjustment.Text.Trim()))
                    {
                        strAdjustment = gFun.StandardSQLNumber(txtAdjustment.Text.Trim());
                    }
                }
                var strTotalAmountAfterDiscount = gFun.StandardSQLNumber(txtTotalAmountAfterDiscount.Text);
                var strTaxRate = txtTaxRate.Text.Trim();
                var strSubtotal = txtSubtotal.Text;
                string strTaxedSubtotal;
                // Header-rate mode derives the taxed subtotal: subtotal 150 at rate 8 gives 162 at
                // AmountDP. Taxed-price mode stores the first row's rate as the header rate and
                // takes the taxed subtotal from the footer. A blank header rate in header-rate
                // mode stops the save.
                if (gVar.SysPara.EnabledSalesTax)
                {
                    if (gVar.SysPara.EnabledSalesTaxedPrice)
                    {
                        if (mcolGoodsChose.Count > 0)
                        {
                            strTaxRate = mcolGoodsChose[0].TaxRate;
                        }
                        strTaxedSubtotal = txtTaxedSubtotal.Text;
                    }
                    else
                    {
                        if (strTaxRate.Length <= 0)
                        {
                            System.Windows.MessageBox.Show(seltalor.MyClass.gFun.ReadTextFromLanguage("30250"));
                            return -1;
                        }
                        strTaxedSubtotal = gFun.MyRound(decimal.Parse((txtSubtotal.Text)) * (1 + (decimal.Parse(strTaxRate) / 100)), gVar.SysPara.AmountDP).ToString();
                    }
                }
                else
                {
                    // With tax off, the taxed subtotal equals the subtotal and a blank rate is
                    // stored as 0.
                    if (((strTaxRate.Length <= 0)))
                    {
                        strTaxRate = "0";
                    }
                    strTaxedSubtotal = strSubtotal;
                }
                strSubtotal = gFun.StandardSQLNumber(txtSubtotal.Text);
                strTaxRate = gFun.StandardSQLNumber(strTaxRate);
                strTaxedSubtotal = gFun.StandardSQLNumber(strTaxedSubtotal);
                var strShipping = txtShipping.Text.Trim();
                if (((strShipping.Length <= 0)))
                {
                    strShipping = "0";
                }
                else
                {
                    strShipping = gFun.StandardSQLNumber(strShipping);
                }
                var strOtherFees = txtOtherFees.Text;
                if (((strOtherFees.Length <= 0)))
                {
                    strOtherFees = "0";
                }
                else
                {
                    strOtherFees = gFun.StandardSQLNumber(strOtherFees);
                }
                var strTax = txtTotalTax.Text.Trim();
                if (strTax.Length <= 0)
                {
                    strTax = "0";
                }
                else
                {
                    strTax = gFun.StandardSQLNumber(strTax);
                }
                // Payment terms: the selected value, else typed text resolved through sysFun, else
                // "-1". The ID is written only when the feature is enabled.
                var strPaymentTermsID = "-1";
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    if (cboPaymentTerms.SelectedValue != null)
                    {
                        strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                    }
                    else if (cboPaymentTerms.Text.Trim().Length > 0)
                    {
                        strPaymentTermsID = seltalor.MyClass.sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim());
                    }
                }
                var cmd = new MySqlCommand();
                // A new header gets the owner, the new voucher number, created_by, included_tax 1
                // and discount_rate_for_whole 100; status_id is not written on insert.
                // Custom-field and payment-terms columns are appended only when those features are
                // on, which matches the parameters added below.
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    strSql = "insert into sq(owner_id,is_tax_inclusive,customer_id,customer_address_id,customer_contact_id,sales_id,voucher_no,voucher_date,description,total_qty,total_amount,total_amount_after_discount,subtotal,other_fees,tax, discount_rate_for_whole,created_by,delivery_way_id,included_tax,tax_rate,invoice_type,shipping,taxed_subtotal,currency_id,ex_rate,adjustment";
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        strSql += ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }
                    if (gVar.SysPara.EnabledPaymentTerms)
                    {
                        strSql += ",payment_terms_id";
                    }
                    strSql = strSql + ")value(@owner_id,@is_tax_inclusive,@customer_id,@customer_address_id,@customer_contact_id,@sales_id,@voucher_no,@voucher_date,@description,@total_qty,@total_amount,@total_amount_after_discount,@subtotal,@other_fees,@tax,@discount_rate_for_whole,@created_by,@delivery_way_id,1,@tax_rate,@invoice_type,@shipping,@taxed_subtotal,@currency_id,@ex_rate,@adjustment";
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        strSql = strSql + ",@custom_field1,@custom_field2,@custom_field3,@custom_field4,@custom_field5";
                    }
                    if (gVar.SysPara.EnabledPaymentTerms)
                    {
                        strSql = strSql + ",@payment_terms_id";
                    }
                    strSql = strSql + ")";
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    cmd.Parameters.AddWithValue("@voucher_no", strVoucherNo);
                    cmd.Parameters.AddWithValue("@discount_rate_for_whole", 100);
                    cmd.Parameters.AddWithValue("@created_by", gVar.gUser.UserID);
                }
                else
                {
                    // An update also sets the modifier, the time and the status, keyed by sqid;
                    // the voucher number and owner are left as stored.
                    strSql = "update sq set " + " customer_id=@customer_id,sales_id =@sales_id,is_tax_inclusive=@is_tax_inclusive,voucher_date=@voucher_date,customer_address_id=@customer_address_id,customer_contact_id=@customer_contact_id,description=@description,total_qty=@total_qty,subtotal=@subtotal,taxed_subtotal=@taxed_subtotal,shipping=@shipping,other_fees=@other_fees,total_amount=@total_amount,total_amount_after_discount=@total_amount_after_discount,modified_by=@modified_by,modified_datetime=@modified_datetime,delivery_way_id=@delivery_way_id,tax_rate=@tax_rate,tax=@tax,invoice_type=@invoice_type,status_id=@status_id,currency_id=@currency_id,ex_rate=@ex_rate,adjustment=@adjustment";
                    if (gVar.SysPara.EnabledQtnCustomFileds)
                    {
                        strSql = strSql + ",custom_field1=@custom_field1,custom_field2=@custom_field2,custom_field3=@custom_field3,custom_field4=@custom_field4,custom_field5=@custom_field5";
                    }
                    if (gVar.SysPara.EnabledPaymentTerms)
                    {
                        strSql = strSql + ",payment_terms_id=@payment_terms_id";
                    }
                    strSql = strSql + " where sqid = @sqid";
                    cmd.Parameters.AddWithValue("@modified_by", gVar.gUser.UserID);
                    cmd.Parameters.AddWithValue("@modified_datetime", gFun.GetNowDateTime());
                    cmd.Parameters.AddWithValue("@status_id", strStatusID);
                    cmd.Parameters.AddWithValue("@sqid", mstrCurQtnID);
                }
                // Parameters shared by the insert and the update; the statement uses only the ones
                // it names.
                cmd.Parameters.AddWithValue("@is_tax_inclusive", mintIsTaxInclusive);
                cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                cmd.Parameters.AddWithValue("@customer_address_id", strCustomerAddrID);
                cmd.Parameters.AddWithValue("@customer_contact_id", strCustomerContactID);
                cmd.Parameters.AddWithValue("@sales_id", strSalesID);
                cmd.Parameters.AddWithValue("@voucher_date", strVoucherDate);
                cmd.Parameters.AddWithValue("@description", strDesc);
                cmd.Parameters.AddWithValue("@total_qty", strTotalQty);
                cmd.Parameters.AddWithValue("@total_amount", strTotalAmount);
                cmd.Parameters.AddWithValue("@total_amount_after_discount", strTotalAmountAfterDiscount);
                cmd.Parameters.AddWithValue("@subtotal", strSubtotal);
                cmd.Parameters.AddWithValue("@other_fees", strOtherFees);
                cmd.Parameters.AddWithValue("@tax", strTax);
                cmd.Parameters.AddWithValue("@delivery_way_id", intDeliveryWayID);
                cmd.Parameters.AddWithValue("@tax_rate", strTaxRate);
                cmd.Parameters.AddWithValue("@invoice_type", intInvoiceType);
                cmd.Parameters.AddWithValue("@shipping", strShipping);
                cmd.Parameters.AddWithValue("@taxed_subtotal", strTaxedSubtotal);
                cmd.Parameters.AddWithValue("@currency_id", intCurrencyID);
                cmd.Parameters.AddWithValue("@ex_rate", strExRate);
                cmd.Parameters.AddWithValue("@adjustment", strAdjustment);
                if (gVar.SysPara.EnabledQtnCustomFileds)
                {
                    cmd.Parameters.AddWithValue("@custom_field1", txtCustomField1.Text);
                    cmd.Parameters.AddWithValue("@custom_field2", txtCustomField2.Text);
                    cmd.Parameters.AddWithValue("@custom_field3", txtCustomField3.Text);
                    cmd.Parameters.AddWithValue("@custom_field4", txtCustomField4.Text);
                    cmd.Parameters.AddWithValue("@custom_field5", txtCustomField5.Text);
                }
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    cmd.Parameters.AddWithValue("@payment_terms_id", strPaymentTermsID);
                }
                // The affected row count decides the result; an insert or a matching update gives
                // 1.
                intRet = ExecuteCommand(cmd, strSql, transaction);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return intRet;
        }

        private bool SaveDetail(MySqlTransaction transaction, string strCustomerID, string strID, string strVoucherNo, int intCurrencyID, string strExRate)
        {
            var intGoodsLimitLength = 500;
            var intRowForNew = 0;
            var intRowForUpdate = 0;
            var strSqlInsert = "";
            var strSqlUpdate = "";
            var blnAddNew = false;
            MySqlCommand cmdInsert = null;
            MySqlCommand cmdUpdate = null;
            try
            {
                string strRemoveDetailIDList;
                int i;
                if (mintOPType == gConst.OP_TYPE_EDIT)
                {
                    // Removal IDs are joined into an IN list, for example "41,42,57". Rows without
                    // a DetailID were never saved and are skipped.
                    strRemoveDetailIDList = "";
                    for (i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID != null)
                        {
                            if (strRemoveDetailIDList.Length > 0)
                            {
                                strRemoveDetailIDList += ",";
                            }
                            strRemoveDetailIDList += mcolGoodsRemove[i].DetailID;
                        }
                    }
                    if (strRemoveDetailIDList.Length > 0)
                    {
                        if (MysqlClass.ExecuteSQL("delete from sq_detail where row_id in (" + strRemoveDetailIDList + ")", transaction, false) < 0)
                        {
                            return false;
                        }
                    }
                }
                var strSql = "insert into sq_detail(sqid,owner_id,goods_id,unit_id,qty,unit_price,discount_rate,price_after_discount,amount,remark,tax_rate,tax,taxed_price,taxed_disc_price,taxed_amount,currency_id,ex_rate,sort_id) values ";
                for (i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        // In add mode every row is new; in edit mode IsNewAdded chooses between
                        // insert and update.
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            blnAddNew = true;
                        }
                        else if (mintOPType == gConst.OP_TYPE_EDIT)
                        {
                            if (mcolGoodsChose[i].IsNewAdded)
                            {
                                blnAddNew = true;
                            }
                            else
                            {
                                blnAddNew = false;
                            }
                        }
                        var strTaxRateForCurRow = "0";
                        var strTax = "0";
                        var strTaxedUnitPrice = "0";
                        var strTaxedPrice = "0";
                        var strTaxedAmount = "0";
                        // Taxed-price mode stores the row's own tax values, and its three taxed
                        // prices must be numeric.
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if ((!gFun.IsDecimal(mcolGoodsChose[i].TaxedPrice) || !gFun.IsDecimal(mcolGoodsChose[i].TaxedDiscPrice) || !gFun.IsDecimal(mcolGoodsChose[i].TaxedAmount)))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                                return false;
                            }
                            strTaxRateForCurRow = mcolGoodsChose[i].TaxRate;
                            strTax = mcolGoodsChose[i].Tax;
                            strTaxedUnitPrice = mcolGoodsChose[i].TaxedPrice;
                            strTaxedPrice = mcolGoodsChose[i].TaxedDiscPrice;
                            strTaxedAmount = mcolGoodsChose[i].TaxedAmount;
                        }
                        else
                        {
                            if ((!gFun.IsDecimal(mcolGoodsChose[i].UnitPrice) || !gFun.IsDecimal(mcolGoodsChose[i].DiscPrice) || !gFun.IsDecimal(mcolGoodsChose[i].Amount)))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11629") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                                return false;
                            }
                            // Header-rate mode derives the row's taxed values. Example: unit price
                            // 10, discounted price 9, amount 90 at rate 8 give taxed unit 10.80,
                            // taxed discounted 9.72, taxed amount 97.20 and tax 7.20, rounded to
                            // PriceDP or AmountDP.
                            if (gVar.SysPara.EnabledSalesTax)
                            {
                                strTaxRateForCurRow = txtTaxRate.Text.Trim();
                                if (((strTaxRateForCurRow.Length <= 0)))
                                {
                                    strTaxRateForCurRow = "0";
                                }
                                decimal decTaxRate = decimal.Parse(strTaxRateForCurRow) / 100;
                                strTaxedUnitPrice = gFun.MyRound(decimal.Parse((mcolGoodsChose[i].UnitPrice)) * (1 + decTaxRate), gVar.SysPara.PriceDP).ToString();
                                strTaxedPrice = gFun.MyRound(decimal.Parse((mcolGoodsChose[i].DiscPrice)) * (1 + decTaxRate), gVar.SysPara.PriceDP).ToString();
                                strTaxedAmount = gFun.MyRound(decimal.Parse((mcolGoodsChose[i].Amount)) * (1 + decTaxRate), gVar.SysPara.AmountDP).ToString();
                                strTax = gFun.MyRound(decimal.Parse((mcolGoodsChose[i].Amount)) * decTaxRate, gVar.SysPara.AmountDP).ToString();

                            }
                            else
                            {
                                // Without tax, the taxed values equal the untaxed ones and the
                                // rate and tax are 0.
                                strTaxRateForCurRow = "0";
                                strTax = "0";
                                strTaxedUnitPrice = mcolGoodsChose[i].UnitPrice;
                                strTaxedPrice = mcolGoodsChose[i].DiscPrice;
                                strTaxedAmount = mcolGoodsChose[i].Amount;
                            }
                        }
                        // Each row needs a numeric quantity; the message names the row number.
                        if (((mcolGoodsChose[i].QTY == null || mcolGoodsChose[i].QTY.Length <= 0)))
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30345") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return false;
                        }
                        if (gFun.IsDecimal(mcolGoodsChose[i].QTY) == false)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                            return false;
                        }
                        var strQty = gFun.StandardSQLNumber(mcolGoodsChose[i].QTY);
                        var strUnitPrice = gFun.StandardSQLNumber(mcolGoodsChose[i].UnitPrice);
                        var strDiscPrice = gFun.StandardSQLNumber(mcolGoodsChose[i].DiscPrice);
                        var strAmount = gFun.StandardSQLNumber(mcolGoodsChose[i].Amount);
                        strTaxRateForCurRow = gFun.StandardSQLNumber(strTaxRateForCurRow);
                        strTax = gFun.StandardSQLNumber(strTax);
                        strTaxedUnitPrice = gFun.StandardSQLNumber(strTaxedUnitPrice);
                        strTaxedPrice = gFun.StandardSQLNumber(strTaxedPrice);
                        strTaxedAmount = gFun.StandardSQLNumber(strTaxedAmount);
                        var strDiscountRate = gFun.StandardSQLNumber(mcolGoodsChose[i].DiscountRate);
                        // The list index, not RowNo, makes the parameter names unique within one
                        // command; RowNo is stored as sort_id.
                        var strRow = i.ToString();
                        if (blnAddNew)
                        {
                            intRowForNew++;
                            // The first new row starts the statement and a fresh command that
                            // carries the shared @sqid, @owner_id, @currency_id and @ex_rate.
                            // Later rows append a comma-separated value group.
                            if (strSqlInsert.Length <= 0)
                            {
                                strSqlInsert = strSql;
                                cmdInsert = new MySqlCommand();
                                cmdInsert.Parameters.AddWithValue("@sqid", strID);
                                cmdInsert.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                                cmdInsert.Parameters.AddWithValue("@currency_id", moCSCurreny.CurrencyID);
                                cmdInsert.Parameters.AddWithValue("@ex_rate", strExRate);
                            }
                            else
                            {
                                strSqlInsert += ",";
                            }
                            strSqlInsert += "(@sqid,@owner_id,@goods_id" + strRow + ",@unit_id" + strRow + ",@qty" + strRow + ",@unit_price" + strRow + ",@discount_rate" + strRow + ",@price_after_discount" + strRow + ",@amount" + strRow + ",@remark" + strRow + ",@tax_rate" + strRow + ",@tax" + strRow + ",@taxed_price" + strRow + ",@taxed_disc_price" + strRow + ",@taxed_amount" + strRow + ",@currency_id,@ex_rate,@sort_id" + strRow + ")";
                            cmdInsert.Parameters.AddWithValue("@goods_id" + strRow, mcolGoodsChose[i].GoodsID);
                            cmdInsert.Parameters.AddWithValue("@unit_id" + strRow, mcolGoodsChose[i].UnitID);
                            cmdInsert.Parameters.AddWithValue("@qty" + strRow, strQty);
                            cmdInsert.Parameters.AddWithValue("@unit_price" + strRow, strUnitPrice);
                            cmdInsert.Parameters.AddWithValue("@discount_rate" + strRow, strDiscountRate);
                            cmdInsert.Parameters.AddWithValue("@price_after_discount" + strRow, strDiscPrice);
                            cmdInsert.Parameters.AddWithValue("@amount" + strRow, strAmount);
                            cmdInsert.Parameters.AddWithValue("@remark" + strRow, mcolGoodsChose[i].Remark ?? "");
                            cmdInsert.Parameters.AddWithValue("@tax_rate" + strRow, strTaxRateForCurRow);
                            cmdInsert.Parameters.AddWithValue("@tax" + strRow, strTax);
                            cmdInsert.Parameters.AddWithValue("@taxed_price" + strRow, strTaxedUnitPrice);
                            cmdInsert.Parameters.AddWithValue("@taxed_disc_price" + strRow, strTaxedPrice);
                            cmdInsert.Parameters.AddWithValue("@taxed_amount" + strRow, strTaxedAmount);
                            cmdInsert.Parameters.AddWithValue("@sort_id" + strRow, mcolGoodsChose[i].RowNo);
                            // Every 500 new rows the batch runs and must report exactly that many
                            // inserted rows, and a new statement then starts. Example: 1200 new
                            // rows run as 500, 500, then 200 after the loop.
                            if (intRowForNew >= intGoodsLimitLength)
                            {
                                if (ExecuteCommand(cmdInsert, strSqlInsert, transaction) != intRowForNew)
                                {
                                    return false;
                                }
                                intRowForNew = 0;
                                strSqlInsert = "";
                            }
                        }
                        else
                        {
                            intRowForUpdate++;
                            // Updates are joined with ";", so one command carries several
                            // statements, and each update matches its row by @row_id.
                            if (strSqlUpdate.Length > 0)
                            {
                                strSqlUpdate += ";";
                            }
                            else
                            {
                                cmdUpdate = new MySqlCommand();
                                cmdUpdate.Parameters.AddWithValue("@currency_id", moCSCurreny.CurrencyID);
                                cmdUpdate.Parameters.AddWithValue("@ex_rate", strExRate);
                            }
                            strSqlUpdate += "update sq_detail set unit_id=@unit_id" + strRow + ",qty=@qty" + strRow + ",unit_price=@unit_price" + strRow + ",discount_rate=@discount_rate" + strRow + ",price_after_discount=@price_after_discount" + strRow + ",amount=@amount" + strRow + ",remark=@remark" + strRow + ",tax_rate=@tax_rate" + strRow + ",tax=@tax" + strRow + ",taxed_price=@taxed_price" + strRow + ",taxed_disc_price=@taxed_disc_price" + strRow + ",taxed_amount=@taxed_amount" + strRow + ",currency_id=@currency_id,ex_rate=@ex_rate,sort_id=@sort_id" + strRow + " where row_id =@row_id" + strRow;
                            cmdUpdate.Parameters.AddWithValue("@unit_id" + strRow, mcolGoodsChose[i].UnitID);
                            cmdUpdate.Parameters.AddWithValue("@qty" + strRow, strQty);
                            cmdUpdate.Parameters.AddWithValue("@unit_price" + strRow, strUnitPrice);
                            cmdUpdate.Parameters.AddWithValue("@discount_rate" + strRow, strDiscountRate);
                            cmdUpdate.Parameters.AddWithValue("@price_after_discount" + strRow, strDiscPrice);
                            cmdUpdate.Parameters.AddWithValue("@amount" + strRow, strAmount);
                            cmdUpdate.Parameters.AddWithValue("@remark" + strRow, mcolGoodsChose[i].Remark ?? "");
                            cmdUpdate.Parameters.AddWithValue("@tax_rate" + strRow, strTaxRateForCurRow);
                            cmdUpdate.Parameters.AddWithValue("@tax" + strRow, strTax);
                            cmdUpdate.Parameters.AddWithValue("@taxed_price" + strRow, strTaxedUnitPrice);
                            cmdUpdate.Parameters.AddWithValue("@taxed_disc_price" + strRow, strTaxedPrice);
                            cmdUpdate.Parameters.AddWithValue("@taxed_amount" + strRow, strTaxedAmount);
                            cmdUpdate.Parameters.AddWithValue("@sort_id" + strRow, mcolGoodsChose[i].RowNo);
                            cmdUpdate.Parameters.AddWithValue("@row_id" + strRow, mcolGoodsChose[i].DetailID);
                            // An update batch fails only on a negative result; the count of
                            // updated rows is not compared.
                            if (intRowForUpdate >= intGoodsLimitLength)
                            {
                                if (ExecuteCommand(cmdUpdate, strSqlUpdate, transaction) < 0)
                                {
                                    return false;
                                }
                                intRowForUpdate = 0;
                                strSqlUpdate = "";
                            }
                        }
                    }
                }
                // The batches still open after the loop run here, inserts first.
                if (strSqlInsert.Length > 0)
                {
                    if (ExecuteCommand(cmdInsert, strSqlInsert, transaction) < 0)
                    {
                        return false;
                    }
                }
                if (strSqlUpdate.Length > 0)
                {
                    if (ExecuteCommand(cmdUpdate, strSqlUpdate, transaction) < 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return false;
        }

        /// <summary>
        /// Binds the text, the shared connection and the transaction to the command, runs it, and
        /// returns the affected row count.
        /// </summary>
        private static int ExecuteCommand(MySqlCommand cmd, string strSql, MySqlTransaction transaction)
        {
            cmd.CommandText = strSql;
            cmd.Connection = MysqlClass.Connection;
            cmd.Transaction = transaction;
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Validates the form, then saves the header and rows in one transaction and commits only
        /// when both succeed. Any return after BeginTransaction still passes through finally, which
        /// rolls back because blnRet is still false. Returns true on commit. The button flags
        /// choose what happens after the commit.
        /// </summary>
        private bool Save(bool blnShowMsgAfterSave, bool blnSetCursorToBeNull = true, bool blnIsClickedSaveAndNewButton = false, bool blnIsClickedSaveButton = false)
        {
            var intDeliveryWayID = 0;
            var strTaxRate = "0";
            string strDeliveryWayID;
            string strCustomerID;
            string strSalesID;
            string strVoucherDate;
            string strDesc = null;
            var strVoucherNo = "";
            string strStatusID;
            int intCurrencyID;
            string strExRate;
            var intStatusID = 0;
            strStatusID = intStatusID.ToString();
            MySqlTransaction transaction = null;
            var blnRet = false;
            var blnTransBegan = false;
            try
            {
                if (((cboCustomer.SelectedValue == null)))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                    return false;
                }
                strCustomerID = cboCustomer.SelectedValue.ToString();
                if (((cboSales.SelectedValue == null)))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30223"));
                    return false;
                }
                strSalesID = cboSales.SelectedValue.ToString();
                // Blank rows are dropped first, so a quotation made only of blank rows is refused.
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                if (((mcolGoodsChose.Count <= 0)) || ((mcolGoodsChose.Count == 1) && ((mcolGoodsChose[0].GoodsID == null))))
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }
                strVoucherDate = gFun.FormatDate(dateVoucher.SelectedDate.Value);
                strDesc = txtDesc.Text.Trim();
                // The totals are recomputed with the per-row checks before the limit checks and
                // SaveQtn read them from the footer.
                UpdateTotal(true);
                var decTotal = decimal.Parse(txtTotalAmountAfterDiscount.Text.Trim());
                // Stops when a price limit or the maximum amount is not met; the sysFun helpers
                // show their own messages.
                if (sysFun.IsLessThanLimitPrice(mcolGoodsChose, decTotal, true, false))
                {
                    return false;
                }
                if (sysFun.IsOverMaxAmount(decTotal, true))
                {
                    return false;
                }
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    // With multi-currency on, a zero rate is refused before any database work.
                    if (((moCSCurreny.ExRate == 0)))
                    {
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }
                    strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                }
                else
                {
                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSaveAndNew.IsEnabled = false;
                btnSave.IsEnabled = false;
                // Only the two buttons reset the connection before the transaction; HandlePrint's
                // calls do not.
                if (blnIsClickedSaveAndNewButton || blnIsClickedSaveButton)
                {
                    MysqlClass.CloseCnn(false);
                }
                transaction = MysqlClass.Connection.BeginTransaction();
                blnTransBegan = true;
                // Delivery way: the selected value, else typed text resolved through sysFun, else
                // 0.
                if (cboDeliveryWay.SelectedValue != null)
                {
                    intDeliveryWayID = int.Parse(cboDeliveryWay.SelectedValue.ToString());
                }
                else
                {
                    strDeliveryWayID = sysFun.GetDeliveryWayID(cboDeliveryWay, cboDeliveryWay.Text.Trim());
                    if (((strDeliveryWayID == null || strDeliveryWayID.Length <= 0)))
                    {
                        intDeliveryWayID = 0;
                    }
                    else
                    {
                        intDeliveryWayID = int.Parse(strDeliveryWayID);
                    }
                }
                // A new quotation gets status 0 and a new voucher number for its date. An empty
                // number returns false, and finally rolls back.
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    intStatusID = 0;
                    strStatusID = intStatusID.ToString();
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, gConst.DOC_TYPE_QTN, false);
                    if (((strVoucherNo == null || strVoucherNo.Length <= 0)))
                    {
                        return false;
                    }
                }
                else
                {
                    // When editing, the status comes from the combo when it is shown; when the
                    // fixed status-1 label is shown instead, status 1 is kept.
                    if ((cboStatus.Visibility == System.Windows.Visibility.Visible))
                    {
                        if (cboStatus.SelectedValue != null)
                        {
                            strStatusID = cboStatus.SelectedValue.ToString();
                        }
                    }
                    else
                    {
                        intStatusID = 1;
                        strStatusID = intStatusID.ToString();
                    }
                }
                if (SaveQtn(transaction, strCustomerID, strSalesID, strVoucherDate, strDesc, strVoucherNo, intDeliveryWayID, strStatusID, intCurrencyID, strExRate) > 0)
                {
                    string strID;
                    if (mintOPType == gConst.OP_TYPE_ADD)
                    {
                        // The new header is found by owner, customer and voucher number, and its
                        // sqid keys the detail rows.
                        strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select sqid from sq where owner_id= " + gVar.gstrOwnerID + " and customer_id=" + strCustomerID + " and voucher_no=" + gFun.SngQuote(strVoucherNo), false);
                        if (((strID == null || strID.Length <= 0)))
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30252"));
                            return false;
                        }
                    }
                    else
                    {
                        strID = mstrCurQtnID;
                    }
                    if (SaveDetail(transaction, strCustomerID, strID, strVoucherNo, intCurrencyID, strExRate) == false)
                    {
                        return false;
                    }
                    // The tax rate used is remembered per user, from the first row in taxed-price
                    // mode or from the header box otherwise.
                    if (gVar.SysPara.EnabledSalesTax)
                    {
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            strTaxRate = mcolGoodsChose[0].TaxRate;
                        }
                        else
                        {
                            strTaxRate = txtTaxRate.Text.Trim();
                        }
                        sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALE, "TAX_RATE_SALES", strTaxRate);
                    }
                    blnRet = true;
                }
                else
                {
                    blnRet = false;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            finally
            {
                if (blnSetCursorToBeNull)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                btnSaveAndNew.IsEnabled = true;
                btnSave.IsEnabled = true;
                // Commit or rollback happens only when a transaction was begun; validation
                // failures before that need neither.
                if (blnTransBegan)
                {
                    if ((blnRet))
                    {
                        transaction.Commit();
                        gVar.NeedRefreshQtnList = true;
                        // The address is remembered only when the combo holds more than two
                        // entries and both combos have a selection.
                        if (((cboCustomerAddr.SelectedValue != null)) && ((cboCustomerAddr.Items.Count > 2)) && ((cboCustomer.SelectedValue != null)))
                        {
                            sysFun.WriteIniByIDAndUser("CUSTOMER_ADDR", cboCustomer.SelectedValue.ToString(), cboCustomerAddr.SelectedValue.ToString());
                        }
                        if (mintOPType == gConst.OP_TYPE_ADD)
                        {
                            // Save-and-new clears the form and stays in add mode; the plain Save
                            // button switches the tab to edit mode for the quotation just added.
                            if (blnIsClickedSaveAndNewButton)
                            {
                                ClearData();
                                cboCustomer.Focus();
                            }
                            else if (blnIsClickedSaveButton)
                            {
                                mstrCurQtnID = GetLatestIDAfterAddNew();
                                ChangeFromAddToEdit();
                            }
                        }
                        else if (mintOPType == gConst.OP_TYPE_EDIT)
                        {
                            mcolGoodsRemove.Clear();
                            // When SalesClass reports a row without a detail row ID, the rows are
                            // reloaded from the database so the next save can update them.
                            if (seltalor.MyClass.SalesClass.ExistNullRowIDOfDocDetail(mcolGoodsChose))
                            {
                                sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_QTN, mintOPType, ref mintSN, mstrCurQtnID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, false);
                            }
                            // The new baseline makes the saved state count as unchanged.
                            mstrOldFlagSave = GetFlagForNeedSave();
                            mstrNewFlagSave = mstrOldFlagSave;
                        }
                        if (blnShowMsgAfterSave)
                        {
                            System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        }
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
            }
            return blnRet;
        }

        /// <summary>
        /// Sets the flag, strips separators so the number can be edited, and selects the text.
        /// </summary>
        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusQty = true;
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
        /// Unlike the price cells, the discount rate has no separators to strip.
        /// </summary>
        private void txtDiscountRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtDiscountRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscRate = false;
            UpdateTotal(true);
        }

        private void txtDisplayedDiscPrice_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedDiscPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDiscPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        private void txtDisplayedAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        private void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusAmount = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            UpdateTotal(true);
        }

        /// <summary>
        /// Passes true as the last argument, the one txtQty_KeyDown fills from AllowMinusQtyQtn, so
        /// the adjustment may be negative.
        /// </summary>
        private void txtAdjustment_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, true);
        }

        /// <summary>
        /// Returns the highest sqid for the current owner that was created by the current user;
        /// HandlePrint and Save use it right after inserting a quotation.
        /// </summary>
        private string GetLatestIDAfterAddNew()
        {
            string strID = null;
            try
            {
                strID = seltalor.MyClass.MysqlClass.GetOneFieldValue("select max(sqid) as max_id from sq  where owner_id=" + gVar.gstrOwnerID + " and created_by=" + gVar.gUser.UserID.ToString(), false);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return strID;
        }

        /// <summary>
        /// Builds one string from the header fields and from the rows that have a GoodsID, and
        /// returns its 32-character MD5. Only the equality of two hashes is used, by NeedSave.
        /// Fields behind a feature are added only when the feature is on, so both hashes must be
        /// taken under the same settings.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strRet = null;
            var strContent = "";
            try
            {
                if (cboCustomer.SelectedValue != null)
                {
                    strContent = cboCustomer.SelectedValue.ToString();
                }
                if (gVar.SysPara.EnableMCurrencySales)
                {
                    if (moCSCurreny != null)
                    {
                        strContent += moCSCurreny.ExRate.ToString();
                    }
                }
                else
                {
                    // Without multi-currency a constant "1" stands for the rate, so the hash is
                    // laid out the same way in both cases.
                    strContent += "1";
                }
                strContent += cboCustomerAddr.Text.Trim();
                strContent += cboCustomerContact.Text.Trim();
                strContent += txtCustomerTel.Text.Trim();
                strContent += txtCustomerFax.Text.Trim();
                if (gVar.SysPara.EnabledPaymentTerms)
                {
                    strContent += cboPaymentTerms.Text.Trim();
                }
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    strContent += cboDeliveryWay.Text.Trim();
                }
                if (cboStatus.SelectedValue != null)
                {
                    strContent += cboStatus.SelectedValue.ToString();
                }
                if (cboSales.SelectedValue != null)
                {
                    strContent += cboSales.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate.HasValue)
                {
                    strContent += gFun.FormatDate(dateVoucher.SelectedDate.Value);
                }
                strContent += txtSubtotal.Text.Trim();
                // The header rate is part of the hash only when taxed prices are not in use;
                // otherwise the row tax values below cover it.
                if (!sysFun.CanUseTaxedPrice())
                {
                    strContent += txtTaxRate.Text.Trim();
                }
                strContent += txtTotalTax.Text.Trim();
                strContent += txtTaxedSubtotal.Text.Trim();
                strContent += txtShipping.Text.Trim();
                strContent += txtOtherFees.Text.Trim();
                if (gVar.SysPara.EnabledAdjustment)
                {
                    strContent += txtAdjustment.Text.Trim();
                }
                strContent += txtTotalAmountAfterDiscount.Text.Trim();
                strContent += txtDesc.Text.Trim();
                strContent += mintIsTaxInclusive.ToString();
                for (var i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        if (mcolGoodsChose[i].QTY != null)
                        {
                            strContent += mcolGoodsChose[i].QTY;
                        }
                        if (mcolGoodsChose[i].UnitPrice != null)
                        {
                            strContent += mcolGoodsChose[i].UnitPrice;
                        }
                        if (mcolGoodsChose[i].DiscPrice != null)
                        {
                            strContent += mcolGoodsChose[i].DiscPrice;
                        }
                        if (mcolGoodsChose[i].Amount != null)
                        {
                            strContent += mcolGoodsChose[i].Amount;
                        }
                        if (mcolGoodsChose[i].Remark != null)
                        {
                            strContent += mcolGoodsChose[i].Remark;
                        }
                        if (gVar.SysPara.SeparateShipDateSO)
                        {
                            strContent += mcolGoodsChose[i].ShipDate.ToString();
                        }
                        if (gVar.SysPara.EnabledSalesTaxedPrice)
                        {
                            if (mcolGoodsChose[i].Tax != null)
                            {
                                strContent += mcolGoodsChose[i].Tax;
                            }
                            if (mcolGoodsChose[i].TaxRate != null)
                            {
                                strContent += mcolGoodsChose[i].TaxRate;
                            }
                            if (mcolGoodsChose[i].TaxedPrice != null)
                            {
                                strContent += mcolGoodsChose[i].TaxedPrice;
                            }
                            if (mcolGoodsChose[i].TaxedDiscPrice != null)
                            {
                                strContent += mcolGoodsChose[i].TaxedDiscPrice;
                            }
                            if (mcolGoodsChose[i].TaxedAmount != null)
                            {
                                strContent += mcolGoodsChose[i].TaxedAmount;
                            }
                        }
                    }
                }
                strRet = seltalor.MyClass.EncryptClass.GetMd5(strContent, 32);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return strRet;
        }

        /// <summary>
        /// True when the current hash differs from mstrOldFlagSave; HandlePrint uses it in edit
        /// mode to offer saving before printing.
        /// </summary>
        private bool NeedSave()
        {
            var blnRet = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnRet = false;
                }
                else
                {
                    blnRet = true;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return blnRet;
        }

        /// <summary>
        /// Reads the voucher number of a saved quotation by sqid; HandlePrint uses it after saving
        /// a new quotation.
        /// </summary>
        private string GetVoucherNo(string strID)
        {
            string strRet = null;
            try
            {
                strRet = seltalor.MyClass.MysqlClass.GetOneFieldValue("select voucher_no from sq where sqid=" + strID, false);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return strRet;
        }

        /// <summary>
        /// Renames the tab and reruns ReceiveData in edit mode with mstrCurQtnID, reloading the
        /// quotation from the database.
        /// </summary>
        private void ChangeFromAddToEdit()
        {
            try
            {
                var mw = (MainWindow)System.Windows.Window.GetWindow(this);
                var header = gFun.ReadTextFromLanguage("10468");
                mw.TabIsOpened(gConst.MSG_ID_QTN).Header = header;
                ReceiveData(gConst.OP_TYPE_EDIT, mstrCurQtnID);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Prints, previews or exports the quotation, saving it first where needed. Add mode saves
        /// and looks up the new ID; edit mode offers to save when the hash changed. A missing
        /// printer opens printer settings afterwards, and printing a new quotation clears the form.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            var blnNeedPrinterSetup = false;
            var blnNeedClearAfterPrint = false;
            var blnNeedOrignalList = false;
            string strVoucherNo = null;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;
                // Only a real print needs a configured printer that still exists; preview and
                // export skip this check.
                if (intPrintType == gConst.PRINT_TYPE_PRINT)
                {
                    var strPrinterName = gVar.giniLocal.ReadString("active_printer", "1", "");
                    if (strPrinterName.Length <= 0)
                    {
                        blnNeedPrinterSetup = true;
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    if (!seltalor.MyClass.PrinterClass.ExistedPrinterName(strPrinterName))
                    {
                        blnNeedPrinterSetup = true;
                        System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                        return;
                    }
                }
                sysFun.RemoveEmptyRows(mcolGoodsChose);
                switch (mintOPType)
                {
                    // Add mode must save before output. Printing then clears the form in finally,
                    // while preview and export switch the tab to edit mode. Users without add
                    // rights or admin rights get no output.
                    case gConst.OP_TYPE_ADD:
                        if ((gVar.gUser.SqAdd == 1 | gVar.gUser.IsAdmin == 1))
                        {
                            if ((Save(false, false) == false))
                            {
                                return;
                            }
                            mstrCurQtnID = GetLatestIDAfterAddNew();
                            if (((mstrCurQtnID == null)))
                            {
                                System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30252"));
                                return;
                            }
                            strVoucherNo = GetVoucherNo(mstrCurQtnID);
                            if (intPrintType == gConst.PRINT_TYPE_PRINT)
                            {
                                blnNeedClearAfterPrint = true;
                            }
                            else
                            {
                                ChangeFromAddToEdit();
                            }
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case gConst.OP_TYPE_EDIT:
                        // In edit mode with changes, Yes saves first and No prints the rows as
                        // loaded, from mcolGoodsOriginal. Users without edit rights or admin
                        // rights print the current rows without a prompt.
                        if (gVar.gUser.SqEdit == 1 | gVar.gUser.IsAdmin == 1)
                        {
                            if ((NeedSave()))
                            {
                                MessageBoxResult result = System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo);
                                if (result == MessageBoxResult.Yes)
                                {
                                    if (Save(false, false) == false)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    blnNeedOrignalList = true;
                                }
                            }
                        }
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                    // View mode prints as is.
                    default:
                        strVoucherNo = txtVoucherNo.Text;
                        break;
                }
                if ((blnNeedOrignalList))
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_QTN, mcolGoodsOriginal, mstrCurQtnID, intPrintType, moCSCurreny, strVoucherNo, false, "[qty]", null, null, null);
                }
                else
                {
                    ExcelHelper.PrintDoc(gConst.MSG_ID_QTN, mcolGoodsChose, mstrCurQtnID, intPrintType, moCSCurreny, strVoucherNo, false, "[qty]", null, null, null);
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
                if ((blnNeedPrinterSetup))
                {
                    // The printer settings button is clicked through the dispatcher after the
                    // cursor and buttons have been reset.
                    btnPrint.Dispatcher.Invoke(new System.Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                    }));
                }
                else if ((blnNeedClearAfterPrint))
                {
                    ClearData();
                }
            }
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, gConst.PRINT_TYPE_PREVIEW);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, gConst.PRINT_TYPE_PRINT);
        }

        /// <summary>
        /// Opens the printer setup dialog for quotations, owned by the main window.
        /// </summary>
        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            var win = new PrinterSetupWindow();
            win.Owner = (MainWindow)System.Windows.Window.GetWindow(this);
            win.ReceiverData(gConst.MSG_ID_QTN);
            win.ShowDialog();
        }

        /// <summary>
        /// Opens the quotation list tab.
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            var mw = (MainWindow)System.Windows.Window.GetWindow(this);
            mw.OpenTab(sender, e, gConst.MSG_ID_QTN_LIST, -1, null, null, null, null, null, null);
        }

        /// <summary>
        /// Limits the header rate to TaxRateDP decimals.
        /// </summary>
        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP, false);
        }

        private void txtTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// The flag is cleared before "0" is written, so that write skips the update;
        /// txtTaxRate_TextChanged already treats blank text as 0.
        /// </summary>
        private void txtTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusTaxRate = false;
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
        }

        /// <summary>
        /// While the box has focus, the header rate is copied into every row through
        /// SalesClass.UpdateAllTaxRate, and the totals are then redone with the per-row checks.
        /// </summary>
        private void txtTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusTaxRate)
                {
                    return;
                }
                var strTaxRate = txtTaxRate.Text.Trim();
                if (strTaxRate.Length <= 0)
                {
                    strTaxRate = "0";
                }
                SalesClass.UpdateAllTaxRate(strTaxRate, ref mcolGoodsChose);
                UpdateTotal(true);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Export goes through HandlePrint and is skipped unless Microsoft Office is installed.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (seltalor.MyClass.ExcelHelper.HasInstalledMsOffice() == false)
                {
                    return;
                }
                HandlePrint(sender, e, gConst.PRINT_TYPE_EXPORT);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Not gated by focus, so writes made by code after the first load, such as the "0" from
        /// ClearData, also recompute the totals.
        /// </summary>
        private void txtOtherFees_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((mblnFirstTimeLoad))
            {
                return;
            }
            UpdateTotal(true);
        }

        /// <summary>
        /// ItemsSource is detached before Items.Clear, because WPF does not allow changing Items
        /// while ItemsSource is set.
        /// </summary>
        private void ClearAddrAndContact()
        {
            try
            {
                cboCustomerAddr.ItemsSource = null;
                cboCustomerAddr.Items.Clear();
                cboCustomerContact.ItemsSource = null;
                cboCustomerContact.Items.Clear();
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Drives the customer search as the user types. Enter searches when nothing is selected or
        /// the text does not match; any other key searches only when the text is empty. Customers
        /// are loaded first if the list is empty.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            var blnNeedLoadCS = false;
            try
            {
                mLastKeyEventSearchCustomer = e;
                if (e.Key == Key.Return)
                {
                    if (((sender as ComboBox).SelectedValue == null) || !sysFun.cboCSTextMatch(sender,mcolCustomers))
                    {
                        blnNeedLoadCS = true;
                    }
                }
                else
                {
                    if (((sender as ComboBox).Text.Trim().Length <= 0))
                    {
                        blnNeedLoadCS = true;
                    }
                    else
                    {
                        blnNeedLoadCS = false;
                    }
                }
                if (blnNeedLoadCS)
                {
                    ClearAddrAndContact();
                    if (mcolCustomers.Count == 0)
                    {
                        LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                    }
                    if (mcolCustomers.Count > 0)
                    {
                        sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolCustomers);
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void imgSettingsCustomerAddr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Reloads customers when the shared list or the local list is empty or a refresh flag is
        /// set, rebinds an empty combo, and repeats the last non-Enter search when nothing is
        /// selected.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (((gVar.gcolCustomers.Count == 0) || (mcolCustomers.Count == 0) || gVar.NeedRefreshCustomer_Qtn || gVar.NeedReloadCustomerComboBox))
                {
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                if (((cboCustomer.ItemsSource == null) || ((cboCustomer.Items.Count == 0) && (cboCustomer.Text.Trim().Length <= 0))))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
                if (((cboCustomer.SelectedValue == null) && ((mLastKeyEventSearchCustomer != null) && (mLastKeyEventSearchCustomer.Key != Key.Return))))
                {
                    sysFun.SearchCustomerSupplierOnComboBox(cboCustomer, mLastKeyEventSearchCustomer,mcolCustomers);
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Enter adds goods by code or scan. A GS1 string is reduced to its GTIN first. A matching
        /// code is added with quantity 1 without a duplicate prompt; any other text opens the goods
        /// window with it as keywords.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            string strGoodsID;
            GS1Class oGS1 = null;
            string strKeywords;
            string strInputForScanSearch;
            try
            {
                if (e.Key == Key.Return)
                {
                    strKeywords = txtKeywords.Text.Trim();
                    if (((strKeywords.Length <= 0)))
                    {
                        return;
                    }
                    if ((IsValidCSAndExRate() == false))
                    {
                        return;
                    }
                    strInputForScanSearch = strKeywords;
                    if (gVar.SysPara.enabled_gs1_databar_expanded_composite)
                    {
                        oGS1 = sysFun.ParseGS1(strInputForScanSearch);
                        if (oGS1 != null)
                        {
                            strInputForScanSearch = oGS1.GTIN;
                        }
                    }
                    strGoodsID = sysFun.GetGoodsIDFromCode(strInputForScanSearch);
                    if (strGoodsID != null)
                    {
                        // The box is cleared and refocused for the next scan, and the page scrolls
                        // to the new row.
                        AddToCart(strGoodsID, 1, false, 1, false, -1, false, oGS1);
                        gFun.ScrollToEnd(scrMain);
                        txtKeywords.Text = "";
                        txtKeywords.Focus();
                    }
                    else
                    {
                        SelectGoods(strKeywords);
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Opens the customer setup dialog in add mode. If it signals a reload, the customers are
        /// reloaded and the new customer is selected; the change logic is called directly because
        /// the combo lacks focus.
        /// </summary>
        private void imgAddCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                gVar.gstrCustomerIDLastAdded = null;
                var win = new Sales.CustomerSetupWindow();
                win.Owner = System.Windows.Window.GetWindow(this);
                win.ReceiveData(gConst.OP_TYPE_ADD, null);
                win.ShowDialog();
                if (gVar.NeedReloadCustomerComboBox)
                {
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
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Phone and fax are cleared first, so they never show values from a previous contact, then
        /// refilled for the selected customer and contact.
        /// </summary>
        private void cboCustomerContact_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                txtCustomerTel.Text = "";
                txtCustomerFax.Text = "";
                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }
                String strCustomerID = cboCustomer.SelectedValue.ToString();
                if (cboCustomerContact.SelectedValue == null)
                {
                    return;
                }
                String strCustomerContactID = cboCustomerContact.SelectedValue.ToString();
                sysFun.ShowTelFax(txtCustomerTel, txtCustomerFax, strCustomerID, strCustomerContactID);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Strips separators for editing; LostFocus writes "0" for blank text and formats the
        /// number again.
        /// </summary>
        private void txtOtherFees_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtOtherFees_LostFocus(object sender, RoutedEventArgs e)
        {
            if ((sender as TextBox).Text.Trim().Length <= 0)
            {
                (sender as TextBox).Text = "0";
            }
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Clears the flag before formatting to PriceDP, then redoes the totals with the per-row
        /// checks.
        /// </summary>
        private void txtDisplayedPrice_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusUnitPrice = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.PriceDP);
            UpdateTotal(true);
        }

        /// <summary>
        /// The first run sizes the grid, places the description, focuses the customer and clears
        /// mblnFirstTimeLoad. Later runs reload payment terms or delivery ways that other screens
        /// flagged for refresh.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            if ((mblnFirstTimeLoad))
            {
                sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
                gFun.PlaceAbove(txtDesc, srcBottom, 0d);
                cboCustomer.Focus();
                mblnFirstTimeLoad = false;
                return;
            }
            if (gVar.NeedRefreshPaymentTerms_qtn)
            {
                sysFun.LoadPaymentTerms(cboPaymentTerms);
                gVar.NeedRefreshPaymentTerms_qtn = false;
            }
            if (gVar.NeedRefreshDeliveryMethods_Qtn)
            {
                sysFun.LoadDeliveryWay(gConst.MSG_ID_QTN, cboDeliveryWay, true, true);
                gVar.NeedRefreshDeliveryMethods_Qtn = false;
            }
        }

        /// <summary>
        /// Strips separators for editing; LostFocus formats to AmountDP again.
        /// </summary>
        private void txtShipping_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtShipping_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void txtShipping_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, false);
        }

        /// <summary>
        /// Like other fees, it is not gated by focus, so any change after the first load recomputes
        /// the totals.
        /// </summary>
        private void txtShipping_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((mblnFirstTimeLoad))
            {
                return;
            }
            UpdateTotal(true);
        }

        /// <summary>
        /// Row tax-rate cell: while it has focus, the change goes to DispalyedPriceClass with the
        /// tax mode, then the totals follow.
        /// </summary>
        private void txtItemTaxRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if ((!mblnFocusItemTaxRate))
                {
                    return;
                }
                DispalyedPriceClass.txtItemTaxRate_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive,gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void txtItemTaxRate_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = true;
            GridClass.SelectAllText(sender, e);
        }

        private void txtItemTaxRate_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusItemTaxRate = false;
            UpdateTotal(true);
        }

        /// <summary>
        /// Remembers the chosen delivery way for this user under the quotation settings.
        /// </summary>
        private void cboDeliveryWay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((mblnFirstTimeLoad))
                {
                    return;
                }
                if (cboDeliveryWay.SelectedValue != null)
                {
                    sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_QTN, "DELIVERY_WAY", cboDeliveryWay.SelectedValue.ToString());
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Clears this form, then opens a quotation tab in add mode through the main window.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                dateVoucher.SelectedDate = System.DateTime.Now;
                gFun.PlaceAbove(txtDesc, srcBottom, 0d);
                var intTabForSQ = gConst.MSG_ID_QTN;
                var mw = (MainWindow)System.Windows.Window.GetWindow(this);
                mw.OpenTab(sender, e, intTabForSQ, gConst.OP_TYPE_ADD, null, null, null, null, null, null);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Remembers the chosen salesman for this user under the sales settings.
        /// </summary>
        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALE, "SALESMAN", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        #region "Grid"

        /// <summary>
        /// Inserts a blank row at the clicked row's tag, focuses its txtQty cell and gives it
        /// quantity "1".
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, gConst.DOC_CATEGORY_SALES, "txtQty", txtTotalRows, "1");
        }

        /// <summary>
        /// While the cell has focus after the first load, and once the customer and rate checks
        /// pass, typing a goods name runs the popup search for that row.
        /// </summary>
        private void txtGoodsName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoad)
                {
                    return;
                }
                if (!mblnFoucusGoodsName)
                {
                    return;
                }
                if(IsValidCSAndExRate()==false)
                {
                    return;
                }
                mtxtCurGoodsName = (TextBox)sender;
                var strMapIndexInGoodsList = (sender as TextBox).Tag.ToString();
                var intIndexOnList = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strMapIndexInGoodsList);
                GridClass.SearchTextBox_TextChanged((sender as TextBox), grd, intIndexOnList, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, false);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// The page scrolls only when neither the goods popup nor a combo drop-down is open, so
        /// those keep the wheel.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!popSearchGoods.IsOpen && !IsDropDownOpen())
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// True when any of the form's seven combos has its drop-down open.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnRet = false;

            try
            {
                if (cboCustomer.IsDropDownOpen)
                {
                    return true;
                }
                if (cboSales.IsDropDownOpen)
                {
                    return true;
                }
                if (cboPaymentTerms.IsDropDownOpen)
                {
                    return true;
                }
                if (cboDeliveryWay.IsDropDownOpen)
                {
                    return true;
                }
                if (cboCustomerAddr.IsDropDownOpen)
                {
                    return true;
                }
                if (cboCustomerContact.IsDropDownOpen)
                {
                    return true;
                }
                if (cboStatus.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
            return blnRet;
        }

        /// <summary>
        /// Routes keys in a goods-name cell to the popup logic, once the customer and rate checks
        /// pass.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(IsValidCSAndExRate()==false)
            {
                return;
            }
            int intIndexOnList = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndexOnList, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, false);
        }

        /// <summary>
        /// Records the cell and its Tag as the popup target; AddToCart later uses mintSNPopup to
        /// find the row.
        /// </summary>
        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            mtxtCurGoodsName = (TextBox)sender;
            if (((sender as TextBox).Tag != null))
            {
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                mintSNPopup = -1;
            }
            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }

        /// <summary>
        /// Puts the goods chosen in the popup into the target row. Choosing the goods the row
        /// already holds just closes the popup. A successful add fills the row and moves focus on;
        /// a failed add reopens the popup at its first entry.
        /// </summary>
        private void HandleConfirmGoodsPopup()
        {
            string strMapIndexInGoodsList;
            int intIndexOnList;
            bool blnCurRowIsNotNullRow = false;
            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    strMapIndexInGoodsList = mtxtCurGoodsName.Tag.ToString();
                    intIndexOnList = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strMapIndexInGoodsList);
                    blnCurRowIsNotNullRow = (mcolGoodsChose[intIndexOnList].GoodsID != null);
                    if (blnCurRowIsNotNullRow)
                    {
                        // IDs are compared as integers, so "007" and "7" count as the same goods.
                        if ((int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndexOnList].GoodsID)))
                        {
                            popSearchGoods.IsOpen = false;
                            // The row's name is restored only when the cell is blank or already
                            // shows that name.
                            if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndexOnList].GoodsName.Equals(mtxtCurGoodsName.Text.Trim()))
                            {
                                mtxtCurGoodsName.Text = mcolGoodsChose[intIndexOnList].GoodsName;
                            }
                            mtxtCurGoodsName.Focus();
                            return;
                        }
                    }
                    if (AddToCart(mstrGoodsIDOnListView, decQtyToAdd: 1, blnIsFromPopup: true, intSNPopup: mintSNPopup))
                    {
                        // When a blank row was filled, a new blank row is appended and focus moves
                        // to the quantity cell of the row found by the current serial.
                        if (!blnCurRowIsNotNullRow)
                        {
                            if (mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                            {
                                intIndexOnList = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                                sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_SALES, txtTotalRows, 1, false);
                                sysFun.FocusTextBoxOnGrid(grd, intIndexOnList, "txtQty");
                            }
                            else
                            {
                                mtxtCurGoodsName.Focus();
                            }
                        }
                        else
                        {
                            mtxtCurGoodsName.Focus();
                        }
                        sysFun.UpdateAllRowNo(mcolGoodsChose);
                        lsvSearchGoods.ItemsSource = null;
                        popSearchGoods.IsOpen = false;
                    }
                    else
                    {
                        popSearchGoods.IsOpen = true;
                        GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                    }
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Keys in the popup list go to GridClass with the target cell, so it can move between the
        /// list and the cell.
        /// </summary>
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }

        private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HandleConfirmGoodsPopup();
        }

        private void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                HandleConfirmGoodsPopup();
            }
        }

        /// <summary>
        /// Tracks the goods ID under the popup selection, which HandleConfirmGoodsPopup uses.
        /// </summary>
        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }

        /// <summary>
        /// Shows the previous page of popup results for the current search text.
        /// </summary>
        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Shows the next page of popup results for the current search text.
        /// </summary>
        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Grid key navigation runs only while the popup is closed, so those keys reach the popup
        /// list.
        /// </summary>
        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (!popSearchGoods.IsOpen)
                {
                    GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        /// <summary>
        /// Shows the goods picture through GridClass, using the popup state and the current search
        /// text.
        /// </summary>
        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        #endregion

        #region "Buttons"
        /// <summary>
        /// Copies the voucher number and shows a tooltip.
        /// </summary>
        private void txtVoucherNo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip((sender as TextBlock).Text);
        }

        /// <summary>
        /// Plain save with a message. After the commit in add mode, the tab switches to edit mode.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save(true, true, false, true);
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e,grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the mouse leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }
        /// <summary>
        /// Typing opens the customer drop-down, so matches are visible as the search runs.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!((ComboBox)sender).IsDropDownOpen)
            {
                ((ComboBox)sender).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Switches between tax-inclusive and exclusive entry after the first load. The subtotal
        /// panels change, each row's stored values are recomputed from its displayed values, and
        /// the totals follow.
        /// </summary>
        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((mblnFirstTimeLoad))
            {
                return;
            }
            if (cboIsTaxInclusive.SelectedValue != null)
            {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                SetVisibleSubtotal();
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal();
            }
        }
        private void imgViewPriceHistory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The Tag is the row's GoodsCode (SalesDetail filters by code), which is null for blank rows. Price history needs
                // a selected customer, and without one ToString throws and the catch reports it.
                if ((sender as Image).Tag == null)
                {
                    return;
                }
                var strGoodsID = (sender as Image).Tag.ToString();
                if (strGoodsID == null)
                {
                    return;
                }
                else
                {
                    var mw = (MainWindow)System.Windows.Window.GetWindow(this);
                    // Opens the sales detail tab for the selected customer and the row's tag.
                    mw.OpenTab(sender, e, gConst.MSG_ID_SALES_DETAIL, -1, cboCustomer.SelectedValue.ToString(), strGoodsID, null, null, null, null);
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Quantity keys allow QtyDP decimals and a minus sign only when negative quantities are
        /// allowed on quotations.
        /// </summary>
        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = seltalor.MyClass.gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, gVar.SysPara.AllowMinusQtyQtn);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show(exception.Message);
            }
        }

        private void txtDisplayedPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        /// <summary>
        /// The discount rate allows two decimals and no minus sign.
        /// </summary>
        private void txtDiscountRate_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 2, false);
        }

        private void txtDisplayedDiscPrice_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP, false);
        }

        private void txtDisplayedAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, false);
        }


        #endregion

    }
}
