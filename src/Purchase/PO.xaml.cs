/*
 * Lets a user add, edit or view a purchase order and its lines, and writes the header to po and
 * the lines to po_detail in one transaction. ReceiveData is the entry point: it raises
 * mblnLoading, resets every field through ClearData and reloads suppliers. For edit or view it
 * then reads the order from the database; otherwise it starts a fresh order, optionally picking a
 * supplier and adding lines taken from sales orders. The grid is bound to mcolGoodsChose, which
 * AddToCart, the price handlers and imgRemove change, and UpdateTotal recomputes the totals after
 * each change. Save checks the input, writes the header and then SaveDetail writes the lines, and
 * btnSave_Click reloads the saved order in edit mode.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// Purchase order (采购订单): add, edit or view an order and its lines, saved to po/po_detail.
    /// Opened by MainWindow (101), POList, POQuery and MainWindow.CreatePOFromSO (lines picked in
    /// CreatePOFromSO); PurchaseReceipt receives goods against it (op 5, lines read back by
    /// sysFun.LoadDocDetailsFromDB 108).
    /// </summary>
    public partial class PO : UserControl
    {
        /// <summary>
        /// Static, so every PO instance shares these two fields. Save reads mintOPType to choose
        /// between insert and update, and reads mstrPOID as the row to update.
        /// </summary>
        public static int mintOPType = -1;
        public static string mstrPOID = null;

        /// <summary>
        /// Lines bound to the grid. It may hold one placeholder row whose GoodsID is null;
        /// UpdateTotal, SaveDetail and the validation in Save skip such rows.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsChose = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Lines that already existed in the database and that the user removed. On an edit, Save
        /// deletes each one that has a DetailID, and btnSave_Click passes them on for the sales
        /// order recount.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsRemove = new ObservableCollection<GoodsChoseClass>();
        /// <summary>
        /// Filled by sysFun.LoadDocDetailsFromDB through ref and emptied by ClearData.
        /// </summary>
        private ObservableCollection<GoodsChoseClass> mcolGoodsOriginal = new ObservableCollection<GoodsChoseClass>();
        private ObservableCollection<CSClass> mcolSuppliers = new ObservableCollection<CSClass>();
        /// <summary>
        /// Running serial number that the sysFun line helpers advance through ref. imgRemove finds
        /// a line by matching this SN against the image's Tag.
        /// </summary>
        private int mintSN = 0;
        /// <summary>
        /// Supplier chosen in cboSupplier. While it is null, AddToCart and btnSelectGoods refuse to
        /// add goods.
        /// </summary>
        private CSClass moCS = null;
        /// <summary>
        /// Currency of the order. ClearData resets it to the primary currency with rate 1, and
        /// HandleSupplierChange or LoadPOFromDB may replace it.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();
        /// <summary>
        /// Tax-inclusive flag passed to every price helper and saved as is_tax_inclusive. It stays
        /// 0 unless the combo supplies a value.
        /// </summary>
        private int mintIsTaxInclusive = 0;
        /// <summary>
        /// True for op type 6 (add from sales orders) or when a loaded order has is_from_so = 1. It
        /// makes btnSave_Click recount the sales order quantities after a save.
        /// </summary>
        private bool mblnIsFromSO = false;
        /// <summary>
        /// True while ReceiveData fills the controls. The SelectionChanged and TextChanged handlers
        /// return early, so changes made by code do not run supplier or price logic.
        /// </summary>
        private bool mblnLoading = false;

        public PO()
        {
            try
            {
                InitializeComponent();
                // Bound once. ClearData empties this same collection instead of creating a new
                // one, so the grid binding stays valid across reloads.
                grd.ItemsSource = mcolGoodsChose;
                WarehouseClass.LoadWarehouseToAppRes(gVar.NeedReloadWarehouse, false);
                sysFun.LoadPaymentTerms(cboPaymentTerms);
                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
                // The flag is read only when the combo is shown and has a selection; otherwise
                // mintIsTaxInclusive keeps 0.
                if (cboIsTaxInclusive.Visibility == Visibility.Visible && cboIsTaxInclusive.SelectedValue != null)
                {
                    mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                }
                EmployeeClass.cboLoadEmployee(cboPurchaser, gConst.MSG_ID_PURCHASE, "PURCHASER", true, true, true, false, true);
            }
            catch (Exception ex)
            {
                // Setup errors are shown as a message and not rethrown, so the control is still
                // created with whatever loaded.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// intOPType: 1 add, 2 edit, 3 view, 6 add from sales orders (col holds the picked lines and
        /// strSupplierID the chosen supplier).
        /// </summary>
        public void ReceiveData(int intOPType, string strPOID, ObservableCollection<PurchaseToSOClass> col, string strSupplierID = null)
        {
            try
            {
                mblnLoading = true;
                mintOPType = intOPType;
                mstrPOID = strPOID;
                mblnIsFromSO = intOPType == gConst.OP_TYPE_ADD_FROM_SO;
                // ClearData runs before the suppliers and the order are loaded, so nothing from a
                // previous order remains when the same control is reused after a save or New.
                ClearData();
                LoadSuppliers();

                if (intOPType == gConst.OP_TYPE_EDIT || intOPType == gConst.OP_TYPE_VIEW)
                {
                    // Edit and view read the header and lines from the database. Any col or
                    // strSupplierID passed in is ignored.
                    LoadPOFromDB(strPOID);
                }
                else
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    if (strSupplierID != null && strSupplierID.Length > 0)
                    {
                        // The supplier is set before AddLinesFromSO runs, because AddToCart
                        // rejects every line while moCS is null.
                        cboSupplier.SelectedValue = strSupplierID;
                        HandleSupplierChange();
                    }
                    if (col != null)
                    {
                        AddLinesFromSO(col);
                    }
                }
                // Runs after the lines are loaded, because locking the supplier combo depends on
                // the lines' received quantities.
                SetCtrlsEnabled(intOPType != gConst.OP_TYPE_VIEW);
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Cleared in finally, so the handlers work again even when loading failed partway.
                mblnLoading = false;
            }
        }

        public bool AddToCart(string strGoodsID)
        {
            // Public entry that adds a goods item without a chosen unit. The small-unit value is
            // passed, but with blnSpecifyUnit false the helper decides the unit.
            return AddToCart(strGoodsID, false, (int)gVar.IsUsingSU.SmallUnit);
        }

        private bool AddToCart(string strGoodsID, bool blnSpecifyUnit, int intIsUsingSU)
        {
            bool blnRes = false;
            try
            {
                // Without a supplier no line is added. The supplier's currency and prices feed
                // sysFun.AddItemToListFromDB.
                if (moCS == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    return false;
                }
                // A lone empty row (added when the supplier was picked) is replaced.
                if (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)
                {
                    mcolGoodsChose.Clear();
                }
                // Appends the goods as a new line, advances mintSN through ref and prices the line
                // with the supplier, currency and tax-inclusive flag.
                blnRes = sysFun.AddItemToListFromDB(gConst.MSG_ID_PO, mcolGoodsChose, strGoodsID, ref mintSN, moCS, moCSCurreny, grd, null, false,
                    false, false, -1, 1, blnSpecifyUnit, intIsUsingSU, null, mintIsTaxInclusive);
                if (blnRes && mcolGoodsChose.Count > 0)
                {
                    // The new line is taken to be the last one in the collection. A line without a
                    // warehouse gets the default that GetDefaultWarehouseID returns for purchase
                    // receipts.
                    GoodsChoseClass oLast = mcolGoodsChose[mcolGoodsChose.Count - 1];
                    if (oLast.WarehouseID == null || oLast.WarehouseID.Length <= 0)
                    {
                        oLast.WarehouseID = sysFun.GetDefaultWarehouseID(gConst.MSG_ID_PURCHASE_RECEIPT, mcolGoodsChose).ToString();
                    }
                }
                // Row numbers are recalculated after every add, so they stay consecutive and
                // SaveDetail can store them as sort_id.
                sysFun.UpdateAllRowNo(mcolGoodsChose);
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRes;
        }

        private void AddLinesFromSO(ObservableCollection<PurchaseToSOClass> col)
        {
            for (int i = 0; i < col.Count; i++)
            {
                // Each line keeps the unit the sales order line was picked in.
                int intIsUsingSU = col[i].IsSmallUnit ? (int)gVar.IsUsingSU.SmallUnit : (int)gVar.IsUsingSU.BigUnit;
                // A sales order line with no goods, or one AddToCart rejects, is skipped, and the
                // loop goes on with the next line.
                if (col[i].GoodsID == null || !AddToCart(col[i].GoodsID, true, intIsUsingSU))
                {
                    continue;
                }
                // AddToCart appended this line, so it is the last one. It is linked back to its
                // sales order line through RowIDOfSODetail, which SaveDetail writes as
                // row_id_of_so_detail.
                GoodsChoseClass oLine = mcolGoodsChose[mcolGoodsChose.Count - 1];
                oLine.RowIDOfSODetail = col[i].RowIDOfSODetail;
                oLine.SONo = col[i].SONo;
                oLine.Remark = col[i].Remark;
                // The quantity to buy now replaces the default quantity. decimal.Parse throws on
                // text that is not a number, and the exception goes to ReceiveData's catch, which
                // stops adding the remaining lines.
                decimal decQty = decimal.Parse(col[i].ThisTimePurchaseQTY);
                oLine.QTY = gFun.Thousands(decQty, gVar.SysPara.QtyDP);
                // The line's amount, tax and taxed amount are recalculated for the new quantity,
                // found by the line's SN. For example, picking 12.5 sets QTY from 12.5 and prices
                // 12.5 units.
                DispalyedPriceClass.HandleQtyChange(decQty, oLine.SN, ref mcolGoodsChose, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
            }
        }

        private void LoadSuppliers()
        {
            // The supplier combo is refilled only when the suppliers loaded from the database or
            // from memory successfully.
            if (sysFun.LoadCSToCollectionFromDB(false, gVar.NeedReloadSupplier))
            {
                sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false, false, true);
            }
        }

        private void ClearData()
        {
            // Runs while mblnLoading is true, so clearing the selection does not call
            // HandleSupplierChange.
            cboSupplier.SelectedIndex = -1;
            moCS = null;
            mcolGoodsChose.Clear();
            mcolGoodsRemove.Clear();
            mcolGoodsOriginal.Clear();
            mintSN = 0;
            txtVoucherNo.Text = "";
            txtDesc.Text = "";
            txtDeposit.Text = "0";
            txtKeywords.Text = "";
            dateShip.SelectedDate = null;
            txtCustomField1.Text = "";
            txtCustomField2.Text = "";
            txtCustomField3.Text = "";
            txtCustomField4.Text = "";
            txtCustomField5.Text = "";
            // A new CurrencyClass, so the previous order's currency object is not changed. The
            // primary currency with rate 1 is the default for both new and loaded orders.
            moCSCurreny = new CurrencyClass();
            moCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
            moCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
            moCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
            moCSCurreny.ExRate = 1;
            txtCurrency.Text = moCSCurreny.CurrencyCode;
            txtExRate.Text = "1";
        }

        private void SetCtrlsEnabled(bool blnEnabled)
        {
            // The supplier can only be changed when editing is allowed and the order is new, has
            // no lines, or no line has a received quantity. For example, in edit mode with one
            // line whose ShippedQTY is "3", the combo is disabled.
            cboSupplier.IsEnabled = blnEnabled && (mintOPType != gConst.OP_TYPE_EDIT || mcolGoodsChose.Count == 0 || !HasReceivedQty());
            cboPurchaser.IsEnabled = blnEnabled;
            cboPaymentTerms.IsEnabled = blnEnabled;
            cboIsTaxInclusive.IsEnabled = blnEnabled;
            dateVoucher.IsEnabled = blnEnabled;
            dateShip.IsEnabled = blnEnabled;
            txtDesc.IsEnabled = blnEnabled;
            txtKeywords.IsEnabled = blnEnabled;
            btnSelectGoods.IsEnabled = blnEnabled;
            btnSave.IsEnabled = blnEnabled;
            // Read-only grid for view mode. Each line's IsEnabled flag is set as well, so the
            // controls inside the line follow the same state.
            grd.IsReadOnly = !blnEnabled;
            for (int i = 0; i < mcolGoodsChose.Count; i++)
            {
                mcolGoodsChose[i].IsEnabled = blnEnabled;
            }
        }

        private bool HasReceivedQty()
        {
            for (int i = 0; i < mcolGoodsChose.Count; i++)
            {
                // A ShippedQTY that is not a number, or is 0, counts as nothing received.
                if (gFun.IsDecimal(mcolGoodsChose[i].ShippedQTY) && decimal.Parse(mcolGoodsChose[i].ShippedQTY) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        private void LoadPOFromDB(string strPOID)
        {
            MySqlDataReader dr = null;
            try
            {
                // Filtered by the current owner as well as the PO id. The left join still returns
                // an order with no currency row, with null code and symbol.
                MySqlCommand cmd = new MySqlCommand("select po.*,currency.currency_code,currency.currency_symbol from po left join currency on currency.row_id=po.currency_id where po.poid=@poid and po.owner_id=@owner_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@poid", strPOID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                dr = cmd.ExecuteReader();
                // When no row matches, the header keeps the cleared values, and the lines are
                // still requested for strPOID.
                if (dr.Read())
                {
                    txtVoucherNo.Text = dr["voucher_no"].ToString();
                    dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date"]);
                    if (!(dr["ship_date"] is DBNull))
                    {
                        dateShip.SelectedDate = Convert.ToDateTime(dr["ship_date"]);
                    }
                    // Set while mblnLoading is true, so HandleSupplierChange does not run. moCS is
                    // taken directly, and the saved payment terms are not overwritten by the
                    // supplier's default.
                    cboSupplier.SelectedValue = dr["supplier_id"].ToString();
                    moCS = cboSupplier.SelectedItem as CSClass;
                    cboPurchaser.SelectedValue = dr["buyer_id"].ToString();
                    cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                    txtDesc.Text = dr["description"].ToString();
                    // A null deposit shows as "0"; otherwise the value is formatted to AmountDP
                    // decimals.
                    txtDeposit.Text = dr["deposit"] is DBNull ? "0" : gFun.Thousands(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP);
                    mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                    cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
                    // The stored is_from_so flag decides the sales order recount after later
                    // saves, whatever op type opened the form.
                    mblnIsFromSO = dr["is_from_so"].ToString() == "1";
                    txtCustomField1.Text = dr["custom_field1"].ToString();
                    txtCustomField2.Text = dr["custom_field2"].ToString();
                    txtCustomField3.Text = dr["custom_field3"].ToString();
                    txtCustomField4.Text = dr["custom_field4"].ToString();
                    txtCustomField5.Text = dr["custom_field5"].ToString();
                    // When currency_id is null, the primary currency with rate 1 set by ClearData
                    // is kept.
                    if (!(dr["currency_id"] is DBNull))
                    {
                        moCSCurreny.CurrencyID = int.Parse(dr["currency_id"].ToString());
                        moCSCurreny.CurrencyCode = dr["currency_code"].ToString();
                        moCSCurreny.CurrencySymbol = dr["currency_symbol"].ToString();
                        moCSCurreny.ExRate = decimal.Parse(dr["ex_rate"].ToString());
                    }
                    txtCurrency.Text = moCSCurreny.CurrencyCode;
                    txtExRate.Text = moCSCurreny.ExRate.ToString();
                }
                // The reader is closed before the line details are read, because a MySQL
                // connection can have only one open reader at a time.
                dr.Close();
                // Fills the grid lines, advances mintSN and fills mcolGoodsOriginal for this
                // order.
                sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_PO, mintOPType, ref mintSN, strPOID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false, mblnIsFromSO);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        private void HandleSupplierChange()
        {
            // Clearing the combo clears moCS, which stops goods from being added.
            if (cboSupplier.SelectedValue == null)
            {
                moCS = null;
                return;
            }
            moCS = cboSupplier.SelectedItem as CSClass;
            if (moCS != null)
            {
                // A newly chosen supplier sets the payment terms to that supplier's default.
                cboPaymentTerms.SelectedValue = moCS.payment_terms_id;
            }
            if (gVar.SysPara.EnableMCurrencyPurchase)
            {
                // Currency is looked up only when multi-currency purchasing is on; otherwise the
                // order keeps the primary currency.
                CurrencyClass.GetCSCurrencyFromComboBox(gConst.DOC_CATEGORY_PURCHASE, cboSupplier, ref moCSCurreny);
                if (moCSCurreny.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED)
                {
                    // When the combo item has no currency, the supplier's currency is loaded by
                    // id. If that fails, a message is shown, moCSCurreny becomes empty and the
                    // method returns before the placeholder row is added.
                    moCSCurreny = CurrencyClass.LoadCurrencyOfCustomer(cboSupplier.SelectedValue.ToString());
                    if (moCSCurreny == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11685"));
                        moCSCurreny = new CurrencyClass();
                        return;
                    }
                }
                // The primary currency always gets rate 1, whatever rate the lookup returned.
                if (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID)
                {
                    moCSCurreny.ExRate = 1;
                }
                txtCurrency.Text = moCSCurreny.CurrencyCode;
                txtExRate.Text = moCSCurreny.ExRate.ToString();
            }
            if (mcolGoodsChose.Count == 0)
            {
                // Gives an empty order one placeholder row. AddToCart removes it when the first
                // real goods is added.
                sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_PURCHASE, txtTotalRows, 1, false);
            }
        }

        private void UpdateTotal()
        {
            decimal decTotalQty = 0, decSubtotal = 0, decTax = 0, decTotal = 0;
            try
            {
                // Sums only real lines and ignores any value that is not a number. For example,
                // QTY "2" and "3.5" with Amount "10" and "7" give a total quantity of 5.5 and a
                // subtotal of 17.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID == null)
                    {
                        continue;
                    }
                    if (gFun.IsDecimal(mcolGoodsChose[i].QTY))
                    {
                        decTotalQty += decimal.Parse(mcolGoodsChose[i].QTY);
                    }
                    if (gFun.IsDecimal(mcolGoodsChose[i].Amount))
                    {
                        decSubtotal += decimal.Parse(mcolGoodsChose[i].Amount);
                    }
                    if (gFun.IsDecimal(mcolGoodsChose[i].Tax))
                    {
                        decTax += decimal.Parse(mcolGoodsChose[i].Tax);
                    }
                    if (gFun.IsDecimal(mcolGoodsChose[i].TaxedAmount))
                    {
                        decTotal += decimal.Parse(mcolGoodsChose[i].TaxedAmount);
                    }
                }
                // The row count comes from sysFun.GetTotalRows, which Save also uses to reject an
                // order with no lines.
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
                txtTotalQty.Text = gFun.Thousands(decTotalQty, gVar.SysPara.QtyDP);
                txtSubtotal.Text = gFun.Thousands(decSubtotal, gVar.SysPara.AmountDP);
                txtTax.Text = gFun.Thousands(decTax, gVar.SysPara.AmountDP);
                txtTotalAmount.Text = gFun.Thousands(decTotal, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private static string SQLNumber(string strValue)
        {
            // Blank text becomes "0". Any other text goes through gFun.StandardSQLNumber before it
            // is bound as a parameter; the totals and line values are formatted display text.
            if (strValue == null || strValue.Trim().Length <= 0)
            {
                return "0";
            }
            return gFun.StandardSQLNumber(strValue);
        }

        private bool Save()
        {
            bool blnRet = false;
            MySqlTransaction trans = null;
            try
            {
                // Checks run before any database work, and each failure returns false before a
                // transaction exists.
                if (cboSupplier.SelectedValue == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                    cboSupplier.Focus();
                    return false;
                }
                if (dateVoucher.SelectedDate == null)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                }
                // An order whose only row is the placeholder has no rows to save.
                if (sysFun.GetTotalRows(mcolGoodsChose) <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30218"));
                    return false;
                }
                // Every real line needs a numeric QTY, because SaveDetail parses it without
                // another check. The message names the line's RowNo.
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && !gFun.IsDecimal(mcolGoodsChose[i].QTY))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11594") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].RowNo);
                        return false;
                    }
                }
                // The per-date limit on the number of vouchers applies only to new orders, not to
                // edits.
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_SO)
                {
                    if (sysFun.IsOverRestrictedQtyOfVoucher("po", dateVoucher.SelectedDate.Value, true))
                    {
                        return false;
                    }
                }
                // Recomputed so the total text boxes bound below match the current lines.
                UpdateTotal();
                Mouse.OverrideCursor = Cursors.Wait;
                string strDate = gFun.FormatDateTime(dateVoucher.SelectedDate.Value, false, false);
                // With multi-currency purchasing off, the order is saved in the primary currency
                // with rate "1", whatever moCSCurreny holds.
                int intCurrencyID = gVar.SysPara.EnableMCurrencyPurchase ? moCSCurreny.CurrencyID : gVar.PrimaryCurrency.CurrencyID;
                string strExRate = gVar.SysPara.EnableMCurrencyPurchase ? gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString()) : "1";

                MysqlClass.CloseCnn(false);
                // The header, the removed lines, the detail lines and the received-quantity update
                // all share this transaction, so the finally block commits all of them or none.
                trans = MysqlClass.Connection.BeginTransaction();

                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Transaction = trans;
                // Parameters shared by insert and update. A missing buyer or payment terms is
                // saved as "-1".
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@supplier_id", cboSupplier.SelectedValue.ToString());
                cmd.Parameters.AddWithValue("@buyer_id", cboPurchaser.SelectedValue == null ? "-1" : cboPurchaser.SelectedValue.ToString());
                cmd.Parameters.AddWithValue("@voucher_date", strDate);
                // When no ship date is picked, the voucher date is used.
                cmd.Parameters.AddWithValue("@ship_date", gFun.FormatDate((dateShip.SelectedDate ?? dateVoucher.SelectedDate).Value));
                cmd.Parameters.AddWithValue("@payment_terms_id", cboPaymentTerms.SelectedValue == null ? "-1" : cboPaymentTerms.SelectedValue.ToString());
                cmd.Parameters.AddWithValue("@description", txtDesc.Text.Trim());
                cmd.Parameters.AddWithValue("@currency_id", intCurrencyID);
                cmd.Parameters.AddWithValue("@ex_rate", strExRate);
                cmd.Parameters.AddWithValue("@is_tax_inclusive", mintIsTaxInclusive);
                cmd.Parameters.AddWithValue("@total_qty", SQLNumber(txtTotalQty.Text));
                cmd.Parameters.AddWithValue("@subtotal", SQLNumber(txtSubtotal.Text));
                cmd.Parameters.AddWithValue("@tax", SQLNumber(txtTax.Text));
                cmd.Parameters.AddWithValue("@total_amount", SQLNumber(txtTotalAmount.Text));
                cmd.Parameters.AddWithValue("@custom_field1", txtCustomField1.Text.Trim());
                cmd.Parameters.AddWithValue("@custom_field2", txtCustomField2.Text.Trim());
                cmd.Parameters.AddWithValue("@custom_field3", txtCustomField3.Text.Trim());
                cmd.Parameters.AddWithValue("@custom_field4", txtCustomField4.Text.Trim());
                cmd.Parameters.AddWithValue("@custom_field5", txtCustomField5.Text.Trim());
                cmd.Parameters.AddWithValue("@user_id", gVar.gUser.UserID);

                string strPOID;
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_SO)
                {
                    // The new voucher number is taken only at save time. An empty result returns
                    // false, which rolls back the transaction.
                    string strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, gConst.DOC_TYPE_PO, false);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                    cmd.Parameters.AddWithValue("@voucher_no", strVoucherNo);
                    cmd.Parameters.AddWithValue("@is_from_so", mblnIsFromSO ? 1 : 0);
                    // A new order starts with received quantity 0, deposit 0, the not-started
                    // status and is_return 0. The update branch leaves these columns as they are.
                    cmd.CommandText = "insert into po(owner_id,voucher_no,supplier_id,buyer_id,voucher_date,ship_date,payment_terms_id,description,currency_id,ex_rate,is_tax_inclusive" +
                        ",total_qty,total_rec_qty,subtotal,tax,total_amount,deposit,status_id,is_from_so,is_return,custom_field1,custom_field2,custom_field3,custom_field4,custom_field5,created_by)" +
                        " values(@owner_id,@voucher_no,@supplier_id,@buyer_id,@voucher_date,@ship_date,@payment_terms_id,@description,@currency_id,@ex_rate,@is_tax_inclusive" +
                        ",@total_qty,0,@subtotal,@tax,@total_amount,0," + gConst.STATUS_NOT_STARTED_YET + ",@is_from_so,0,@custom_field1,@custom_field2,@custom_field3,@custom_field4,@custom_field5,@user_id)";
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        return false;
                    }
                    // LAST_INSERT_ID is read on the same connection inside the transaction, so it
                    // gives this insert's poid.
                    cmd.CommandText = "select LAST_INSERT_ID()";
                    strPOID = cmd.ExecuteScalar().ToString();
                    txtVoucherNo.Text = strVoucherNo;
                }
                else
                {
                    strPOID = mstrPOID;
                    cmd.Parameters.AddWithValue("@poid", strPOID);
                    cmd.CommandText = "update po set supplier_id=@supplier_id,buyer_id=@buyer_id,voucher_date=@voucher_date,ship_date=@ship_date,payment_terms_id=@payment_terms_id" +
                        ",description=@description,currency_id=@currency_id,ex_rate=@ex_rate,is_tax_inclusive=@is_tax_inclusive,total_qty=@total_qty,subtotal=@subtotal,tax=@tax" +
                        ",total_amount=@total_amount,custom_field1=@custom_field1,custom_field2=@custom_field2,custom_field3=@custom_field3,custom_field4=@custom_field4" +
                        ",custom_field5=@custom_field5,modified_by=@user_id where poid=@poid and owner_id=@owner_id";
                    // Zero affected rows is not treated as a failure; only a negative result
                    // aborts.
                    if (cmd.ExecuteNonQuery() < 0)
                    {
                        return false;
                    }
                    // Removed lines with no DetailID were never saved, so there is nothing to
                    // delete for them.
                    for (int i = 0; i < mcolGoodsRemove.Count; i++)
                    {
                        if (mcolGoodsRemove[i].DetailID == null)
                        {
                            continue;
                        }
                        MySqlCommand cmdDel = new MySqlCommand("delete from po_detail where row_id=@row_id and poid=@poid and owner_id=@owner_id", MysqlClass.Connection, trans);
                        cmdDel.Parameters.AddWithValue("@row_id", mcolGoodsRemove[i].DetailID);
                        cmdDel.Parameters.AddWithValue("@poid", strPOID);
                        cmdDel.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmdDel.ExecuteNonQuery();
                    }
                }

                // A false result from the lines or from the received-quantity update rolls
                // everything back.
                if (!SaveDetail(trans, strPOID, intCurrencyID))
                {
                    return false;
                }
                // Changed quantities of an order that has received goods change its status.
                if (mintOPType == gConst.OP_TYPE_EDIT && !PurchaseClass.UpdateRecQty(trans, strPOID))
                {
                    return false;
                }
                // The new id is stored so btnSave_Click can reopen this order in edit mode.
                mstrPOID = strPOID;
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Each return false after BeginTransaction reaches this block with blnRet false,
                // and the transaction is rolled back.
                Mouse.OverrideCursor = null;
                if (trans != null)
                {
                    if (blnRet)
                    {
                        trans.Commit();
                    }
                    else
                    {
                        trans.Rollback();
                    }
                }
            }
            return blnRet;
        }

        private bool SaveDetail(MySqlTransaction trans, string strPOID, int intCurrencyID)
        {
            for (int i = 0; i < mcolGoodsChose.Count; i++)
            {
                GoodsChoseClass o = mcolGoodsChose[i];
                if (o.GoodsID == null)
                {
                    continue;
                }
                // The QTY was checked as numeric in Save, then normalised by StandardSQLNumber
                // before parsing.
                decimal decQty = decimal.Parse(gFun.StandardSQLNumber(o.QTY));
                // The quantity is stored in the small unit as well. For example, 2 in a big unit
                // with UnitConversionRate 12 gives qty_small_unit 24.
                decimal decQtySmallUnit = o.UsingSmallUnit ? decQty : decQty * o.UnitConversionRate;
                // Every line is inserted when adding. When editing, only new lines or lines
                // without a DetailID are inserted; the rest are updated in place.
                bool blnNew = mintOPType != gConst.OP_TYPE_EDIT || o.IsNewAdded || o.DetailID == null;

                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Transaction = trans;
                cmd.Parameters.AddWithValue("@poid", strPOID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@goods_id", o.GoodsID);
                cmd.Parameters.AddWithValue("@unit_id", o.UnitID);
                cmd.Parameters.AddWithValue("@qty", decQty);
                cmd.Parameters.AddWithValue("@qty_small_unit", decQtySmallUnit);
                cmd.Parameters.AddWithValue("@unit_price", SQLNumber(o.UnitPrice));
                cmd.Parameters.AddWithValue("@amount", SQLNumber(o.Amount));
                cmd.Parameters.AddWithValue("@tax_rate", SQLNumber(o.TaxRate));
                cmd.Parameters.AddWithValue("@tax", SQLNumber(o.Tax));
                cmd.Parameters.AddWithValue("@taxed_price", SQLNumber(o.TaxedPrice));
                cmd.Parameters.AddWithValue("@taxed_amount", SQLNumber(o.TaxedAmount));
                // A line without a warehouse is saved with warehouse "-1".
                cmd.Parameters.AddWithValue("@warehouse_id", o.WarehouseID == null || o.WarehouseID.Length <= 0 ? "-1" : o.WarehouseID);
                cmd.Parameters.AddWithValue("@remark", o.Remark ?? "");
                cmd.Parameters.AddWithValue("@currency_id", intCurrencyID);
                cmd.Parameters.AddWithValue("@sort_id", o.RowNo);
                if (blnNew)
                {
                    // Lines not linked to a sales order store "-1".
                    cmd.Parameters.AddWithValue("@row_id_of_so_detail", o.RowIDOfSODetail == null || o.RowIDOfSODetail.Length <= 0 ? "-1" : o.RowIDOfSODetail);
                    cmd.CommandText = "insert into po_detail(poid,owner_id,goods_id,unit_id,qty,qty_small_unit,rec_qty,rec_qty_small_unit,unit_price,amount,tax_rate,tax,taxed_price,taxed_amount" +
                        ",warehouse_id,remark,currency_id,row_id_of_so_detail,sort_id) values(@poid,@owner_id,@goods_id,@unit_id,@qty,@qty_small_unit,0,0,@unit_price,@amount,@tax_rate,@tax" +
                        ",@taxed_price,@taxed_amount,@warehouse_id,@remark,@currency_id,@row_id_of_so_detail,@sort_id)";
                }
                else
                {
                    cmd.Parameters.AddWithValue("@row_id", o.DetailID);
                    // The update leaves rec_qty, rec_qty_small_unit and row_id_of_so_detail
                    // unchanged, so received amounts and sales order links remain.
                    cmd.CommandText = "update po_detail set goods_id=@goods_id,unit_id=@unit_id,qty=@qty,qty_small_unit=@qty_small_unit,unit_price=@unit_price,amount=@amount" +
                        ",tax_rate=@tax_rate,tax=@tax,taxed_price=@taxed_price,taxed_amount=@taxed_amount,warehouse_id=@warehouse_id,remark=@remark,currency_id=@currency_id" +
                        ",sort_id=@sort_id where row_id=@row_id and poid=@poid and owner_id=@owner_id";
                }
                // As in Save, only a negative result counts as a failure and stops the loop.
                if (cmd.ExecuteNonQuery() < 0)
                {
                    return false;
                }
            }
            return true;
        }

        #region Control events
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (Save())
            {
                // As DeleteClass.DeletePO does, the sales order lines an order made from sales
                // orders serves get their purchased quantities recounted after the commit.
                if (mblnIsFromSO)
                {
                    // Both kept and removed lines are passed, so sales order lines dropped from
                    // this order are recounted as well.
                    PurchaseToSOClass.UpdatePurchaedQtyForSO(mcolGoodsChose);
                    PurchaseToSOClass.UpdatePurchaedQtyForSO(mcolGoodsRemove);
                }
                MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                // The saved order is shown again in edit mode, so its lines carry their row ids.
                ReceiveData(gConst.OP_TYPE_EDIT, mstrPOID, null);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // Resets the form to a blank new order with today's date and no supplier.
            ReceiveData(gConst.OP_TYPE_ADD, null, null);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The tab is opened through the MainWindow that hosts this control.
            MainWindow w = Window.GetWindow(this) as MainWindow;
            w.OpenTab(sender, e, gConst.MSG_ID_PO_LIST, -1, null, null, null, null, null, null);
        }

        private void btnSelectGoods_Click(object sender, RoutedEventArgs e)
        {
            // The selection window is not opened until a supplier is chosen, the same rule
            // AddToCart applies.
            if (moCS == null)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30039"));
                return;
            }
            // Shown as a modal dialog owned by the host window. This control and the keyword text
            // are passed in, so lines can be added while the dialog is open.
            var oGoodsSelectWindow = new GoodsFolder.SelectGoodsWindow
            {
                Owner = Window.GetWindow(this)
            };
            oGoodsSelectWindow.ReceiveData(this, gConst.MSG_ID_PO, txtKeywords.Text.Trim());
            oGoodsSelectWindow.ShowDialog();
            // Runs after the dialog closes, so the totals include everything that was added.
            UpdateTotal();
        }

        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter with non-blank text starts a lookup.
            if (e.Key != Key.Return || txtKeywords.Text.Trim().Length <= 0)
            {
                return;
            }
            // The text is tried as an exact goods code first. If no goods is found, the selection
            // window opens with the same text as its filter, and the keyword box keeps its text.
            string strGoodsID = sysFun.GetGoodsIDFromCode(txtKeywords.Text.Trim());
            if (strGoodsID != null)
            {
                AddToCart(strGoodsID);
                txtKeywords.Text = "";
            }
            else
            {
                btnSelectGoods_Click(sender, e);
            }
        }

        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made by ReceiveData are ignored here; it calls HandleSupplierChange
            // itself when needed.
            if (mblnLoading)
            {
                return;
            }
            HandleSupplierChange();
        }

        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnLoading || cboIsTaxInclusive.SelectedValue == null)
            {
                return;
            }
            // When the flag changes, each line's stored values are recalculated from the values
            // shown for it, and then the totals.
            mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
            DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
            UpdateTotal();
        }

        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Reacts only to typing in a focused box, so text set by binding or by code does not
            // trigger another recalculation.
            if (mblnLoading || !(sender as TextBox).IsKeyboardFocused)
            {
                return;
            }
            // Recalculates the edited line's amount and tax from the new quantity.
            DispalyedPriceClass.txtQty_TextChanged(sender, ref mcolGoodsChose, false, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
            UpdateTotal();
        }

        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mblnLoading || !(sender as TextBox).IsKeyboardFocused)
            {
                return;
            }
            // Recalculates the edited line's values from the price the user typed.
            DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
            UpdateTotal();
        }

        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mblnLoading || !(sender as TextBox).IsKeyboardFocused)
            {
                return;
            }
            // Recalculates the edited line's values from the amount the user typed.
            DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
            UpdateTotal();
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In view mode no line can be removed.
            if (mintOPType == gConst.OP_TYPE_VIEW)
            {
                return;
            }
            // The image's Tag holds the line's SN, which identifies the line to remove.
            string strSN = (sender as Image).Tag.ToString();
            for (int i = 0; i < mcolGoodsChose.Count; i++)
            {
                if (mcolGoodsChose[i].SN == strSN)
                {
                    if (gFun.IsDecimal(mcolGoodsChose[i].ShippedQTY) && decimal.Parse(mcolGoodsChose[i].ShippedQTY) != 0)
                    {
                        // Lines that have received goods stay on the order.
                        return;
                    }
                    // Only lines already saved are queued for deletion. New lines and the
                    // placeholder row are just dropped.
                    if (mcolGoodsChose[i].GoodsID != null && !mcolGoodsChose[i].IsNewAdded)
                    {
                        mcolGoodsRemove.Add(mcolGoodsChose[i]);
                    }
                    mcolGoodsChose.RemoveAt(i);
                    // SNs are unique, so the loop stops after the first match.
                    break;
                }
            }
            // Rows are renumbered and the totals recomputed, even when the loop removed nothing.
            sysFun.UpdateAllRowNo(mcolGoodsChose);
            UpdateTotal();
        }
        #endregion
    }
}
