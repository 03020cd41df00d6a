/*
 * Builds part of the purchase-receipt editing control: it sets which panels, grid columns and
 * payment icons show for add, edit, view and create-from-order modes. It loads an existing receipt
 * or a source order into the form through ReceiveData. It writes the receipt header, cost-log rows
 * and the money_io row inside a transaction passed in by the caller. ReceiveData sets the shared
 * fields mintOPType, mblnIsReturn, mstrPOID and mstrPIID first, and the save methods read them
 * later to choose insert or update and purchase or return types. Errors are caught and shown in a
 * message box, so the write methods report failure only by returning -1.
 */
using seltalor.MyClass;
using seltalor.Sale;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Purchase
{
    /// <summary>
    /// PurchaseReceipt.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseReceipt : UserControl
    {
        #region Control Event

        /// <summary>
        /// The switch tests the argument, while the grid-column block tests the field mintOPType;
        /// ReceiveData assigns that field from the same argument before calling, so both agree on
        /// that path.
        /// </summary>
        private void SetCtrlsVisible(int intOPType)
        {
            try
            {
                switch (intOPType)
                {
                    case gConst.OP_TYPE_ADD:
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spPONo.Visibility = Visibility.Collapsed;
                        break;
                    // Edit and view leave spPONo as it is, because ReceiveData has already shown
                    // or hidden it by whether the receipt has a source order.
                    case gConst.OP_TYPE_EDIT:
                    case gConst.OP_TYPE_VIEW:
                        spSaleVoucherNo.Visibility = Visibility.Visible;
                        break;
                    case gConst.OP_TYPE_ADD_FROM_ORDER:   //订单转采购单
                        spSaleVoucherNo.Visibility = Visibility.Collapsed;
                        spPONo.Visibility = Visibility.Visible;
                        break;
                    default:
                        break;
                }
                if (mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)  //订单转采购单
                {
                    // Columns are addressed by position, so columns 7 to 9 show only while
                    // converting an order, and column 6 switches between two language texts;
                    // reordering grid columns would change which ones these lines affect.
                    grd.Columns[7].Visibility = Visibility.Visible;
                    grd.Columns[8].Visibility = Visibility.Visible;
                    grd.Columns[9].Visibility = Visibility.Visible;
                    grd.Columns[6].Header = gFun.ReadTextFromLanguage("10580");
                }
                else
                {
                    grd.Columns[7].Visibility = Visibility.Collapsed;
                    grd.Columns[8].Visibility = Visibility.Collapsed;
                    grd.Columns[9].Visibility = Visibility.Collapsed;
                    grd.Columns[6].Header = gFun.ReadTextFromLanguage("10100");
                }

                // The time panel is hidden for both add modes and shown for edit, view and any
                // other op type.
                if (intOPType == gConst.OP_TYPE_ADD || intOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    spTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spTime.Visibility = Visibility.Visible;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Holding only the edit permission is enough to add, so a user with MakePaymentEdit gets
        /// true from both this check and CanEditPayment.
        /// </summary>
        private bool CanAddPayment()
        {
            if (gVar.gUser.IsAdmin == 1 || gVar.gUser.MakePaymentAdd == 1 || gVar.gUser.MakePaymentEdit == 1) return true;

            return false;
        }

        /// <summary>
        /// A user with only MakePaymentAdd can add payments but gets false here, so the edit icon
        /// stays hidden for them.
        /// </summary>
        private bool CanEditPayment()
        {
            if (gVar.gUser.IsAdmin == 1 || gVar.gUser.MakePaymentEdit == 1) return true;

            return false;
        }

        /// <summary>
        /// Resets every payment control to a baseline and then reveals icons by mode and
        /// permission. Passing blnRefreshExistPayment re-queries the database; the default reuses
        /// mblnExistPayment cached by ReceiveData.
        /// </summary>
        private void SetVisiblePaymentBtns(int intOPType, bool blnRefreshExistPayment = false)
        {
            try
            {
                spTotalPaid.Visibility = Visibility.Visible;
                spBalanceDue.Visibility = Visibility.Visible;

                spFastPayment.Visibility = Visibility.Collapsed;

                btnPayInFull.Visibility = Visibility.Visible;
                imgAddPayment.Visibility = Visibility.Collapsed;
                imgEditPayment.Visibility = Visibility.Collapsed;

                if (!CanAddPayment() && !CanEditPayment())
                {
                    spFastPayment.Visibility = Visibility.Collapsed;
                    imgAddPayment.Visibility = Visibility.Collapsed;
                    imgEditPayment.Visibility = Visibility.Collapsed;
                }

                // For new documents only the fast-payment panel depends on permission; the early
                // return keeps both payment icons collapsed.
                if (intOPType == gConst.OP_TYPE_ADD || intOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    //新建|订单转销售 的情况
                    //有全付操作 -- 不需判断是否第一次付款
                    if (CanAddPayment())
                        spFastPayment.Visibility = Visibility.Visible;

                    return;
                }
                //编辑操作
                //修改权限有编辑操作的 -- 需判断是否第一次付款，是则只能显示添加按钮，否则显示编辑按钮。按钮有添加权限的每次显示。
                if (CanEditPayment())
                {
                    // Absolute values make negative totals compare by magnitude. decimal.Parse
                    // throws on empty or non-numeric text, and the catch below then only shows the
                    // message.
                    decimal decAmount = Math.Abs(decimal.Parse(txtTotalAmount.Text));  //金额
                    decimal decTotalPaid = Math.Abs(decimal.Parse(txtTotalPaid.Text));     //结算总额

                    //是否已付款到最大值
                    if (decTotalPaid >= decAmount && decTotalPaid != 0)
                        imgAddPayment.Visibility = Visibility.Collapsed;
                    else if (CanAddPayment() && decAmount != 0 && decTotalPaid < decAmount)
                        //可以添加付款 且 单据总额不为0 --- 必须添加更多付款，可显示添加按钮
                        imgAddPayment.Visibility = Visibility.Visible;

                    if (blnRefreshExistPayment)
                        mblnExistPayment = ExistPayment(mstrPIID);

                    //是否已存在付款记录
                    if (mblnExistPayment)
                    {
                        //有付款记录 --显示编辑按钮，否则显示添加按钮。
                        //如果付款金额异常，允许打开编辑付款页面修改
                        imgEditPayment.Visibility = Visibility.Visible;
                    }
                    else if (CanAddPayment() && decAmount != 0 && decTotalPaid < decAmount)
                        //可以添加付款 且 单据总额不为0 --- 必须添加更多付款，可显示添加按钮
                        imgAddPayment.Visibility = Visibility.Visible;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Counts a receipt as paid only through rows whose source document type is neither the
        /// purchase order nor the order deposit, so a deposit on the order alone does not count.
        /// Returns false when the query throws.
        /// </summary>
        private bool ExistPayment(string strPIID)
        {
            bool blnExist = false;

            try
            {
                blnExist = MysqlClass.ExistedData("select row_id from make_payment_vs_receive_items where piid=" + strPIID + "  and owner_id=" + gVar.gstrOwnerID + " and from_doc_type_id not in (" + gConst.DOC_TYPE_PO.ToString()
                    + "," + gConst.DOC_TYPE_PO_DEPOSITE.ToString() + ")", false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnExist;
        }

        #endregion Control Event
        #region IStockFunction Members

        /// <summary>
        /// Entry point that prepares the form: it resets state and the purchaser list, loads data
        /// for the mode, then deposit, totals and visibility. strID is the receipt ID in edit and
        /// view, the order ID in create-from-order, and unused in plain add.
        /// </summary>
        public void ReceiveData(int intOPType, string strID, bool blnIsReturn = false)
        {
            try
            {
                mintOPType = intOPType;
                mintOPType = intOPType;
                mblnIsReturn = blnIsReturn;
                // Clearing the order ID keeps a previous document's order from carrying into plain
                // add; SavePI then writes "-1" as the source order.
                mstrPOID = null;

                SetVisibleForShipping(blnIsReturn);
                SetVisibleCurrency(true);
                ClearData();
                EmployeeClass.cboLoadEmployee(cboPurchaser, gConst.MSG_ID_PURCHASE, "PURCHASER", (intOPType == gConst.OP_TYPE_ADD || intOPType == gConst.OP_TYPE_ADD_FROM_ORDER), true, true, false, true);
                // With exactly two entries the second is selected directly; otherwise the entry
                // matching the logged-in user is chosen.
                if (cboPurchaser.Items.Count == 2)
                    cboPurchaser.SelectedIndex = 1;
                else
                    EmployeeClass.SelectEmployeeByUser(cboPurchaser);

                // The reload check runs only when the flag is not already set, so a pending reload
                // request is never cleared here.
                if (!gVar.NeedReloadSupplier)
                    gVar.NeedReloadSupplier = sysFun.NeedReloadCS(false);

                // The checkbox is first set true and then overwritten by the ini value, which
                // defaults to "1". A non-numeric ini value makes int.Parse throw, and the catch
                // then skips all remaining setup.
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    chkSameTaxRate.IsChecked = true;

                    if (int.Parse(sysFun.ReadIniByMsgIDAndUser(gConst.MSG_ID_PURCHASE_RECEIPT, "SAME_TAX_RATE_PURCHASE", "1")) == 1)
                        chkSameTaxRate.IsChecked = true;
                    else
                        chkSameTaxRate.IsChecked = false;

                    chkShowInventory.IsChecked = true;
                    cboPaymentMode.Visibility = Visibility.Collapsed;
                }
                else if (mintOPType == gConst.OP_TYPE_EDIT || mintOPType == gConst.OP_TYPE_VIEW)
                {
                    chkShowInventory.IsChecked = false;

                    LoadSuppliers(false, gVar.NeedReloadSupplier);

                    mstrPIID = strID;
                    // A non-empty order ID means the receipt came from an order; the order-number
                    // panel and, for non-returns, the order-number grid column are then shown.
                    mstrPOID = PurchaseClass.GetPOIDByPIID(strID);

                    spPONo.Visibility = Visibility.Collapsed;
                    grd.Columns[INDEX_PO_NO].Visibility = Visibility.Collapsed;
                    if (mstrPOID != null && mstrPOID.Length > 0)   //有订单的 采购单
                    {
                        spPONo.Visibility = Visibility.Visible;
                        string strSql = "select voucher_no from po where poid=" + mstrPOID;
                        txtPONo.Text = MysqlClass.GetOneFieldValue(strSql, false);
                        if (!mblnIsReturn)
                            grd.Columns[INDEX_PO_NO].Visibility = Visibility.Visible;
                    }

                    // The header is loaded before currency and line details, and amounts and paid
                    // totals after them. SetVisiblePaymentBtns later parses the total and paid
                    // text boxes, so this loading comes first.
                    LoadDocInfo(mstrPIID);
                    HandleCurrency(mstrSupplierID, false);
                    LoadCurrencyShippingFromDB(mstrPIID);

                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_PURCHASE_RECEIPT, mintOPType, ref mintSN, mstrPIID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, blnIsReturn);

                    LoadAmount(mstrPIID);
                    GetTotalPaidExceptDepositDeduction(mstrPIID);
                    GetTotalPaidExceptThisPayAndDepositDeduction(mstrPIID);

                    mblnExistPayment = ExistPayment(mstrPIID);

                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        // Shipping company, freight mode and shipping exchange rate are read from
                        // the first line item. With no loaded lines the index throws, and the
                        // catch skips the rest of the setup.
                        cboExpressCompany.SelectedValue = mcolGoodsChose[0].ShippingCompanyID;
                        cboPaymentModeShipping.SelectedValue = mcolGoodsChose[0].SAIDFreight;
                    }
                    HandleCurrencyShippingCompany(false);
                    txtExRateShipping.Text = mcolGoodsChose[0].ExRateShipping;

                    // A snapshot for later change detection is taken only when editing, after all
                    // data is loaded.
                    if (mintOPType == gConst.OP_TYPE_EDIT)
                        mstrOldFlagSave = GetFlagForNeedSave();
                }
                else if (mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)   //订单转采购单
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    chkShowInventory.IsChecked = false;
                    cboPaymentMode.Visibility = Visibility.Collapsed;
                    // In order conversion strID is the order, and mstrPIID is null, so SavePI and
                    // SaveMoneyInAndOutData take their insert branch.
                    mstrPOID = strID;
                    mstrPIID = null;

                    LoadSuppliers(false, gVar.NeedReloadSupplier);

                    LoadDocInfoFromPO(mstrPOID);
                    HandleCurrency(mstrSupplierID, false);
                    sysFun.LoadDocDetailsFromDB(gConst.MSG_ID_CREATE_PURCHASE_RECEIPT_FROM_PO, mintOPType, ref mintSN, mstrPOID, moCSCurreny, mcolGoodsChose, mcolGoodsRemove, ref mcolGoodsOriginal, false);
                    grd.Columns[INDEX_PO_NO].Visibility = Visibility.Visible;
                }

                // Deposit balance is fetched in every mode using whichever of the order and
                // receipt IDs are set.
                GetDepositeBalance(intOPType, mstrPOID, mstrPIID);
                SetVisibleDeposit();

                // When a supplier is selected, its ID is stored as both the current and the old
                // supplier before totals are recomputed.
                if (cboSupplier.SelectedValue != null)
                {
                    mstrSupplierID = cboSupplier.SelectedValue.ToString();
                    mstrOldSupplierID = mstrSupplierID;
                    UpdateTotal(false);
                }

                SetCtrlsVisible(intOPType);
                SetVisibleBatchNo();
                Permission(intOPType);
                SetVisiblePaymentBtns(intOPType);

                // Price and amount column titles follow mintIsTaxInclusive; -1 is passed for the
                // column index between them.
                DispalyedPriceClass.ChangeGridTitleForIsTaxInclusive(gConst.DOC_CATEGORY_PURCHASE, grd, INDEX_UNIT_PRICE, -1, INDEX_AMOUNT, mintIsTaxInclusive);
                txtTotalRows.Text = sysFun.GetTotalRows(mcolGoodsChose).ToString();
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Handles a supplier missing from the list (null SelectedValue) by raising the supplier
        /// reload flag, reloading the list, and reselecting the given ID.
        /// </summary>
        private void CheckIfNeedReloadSupplier(string strCSID)
        {
            try
            {
                if (cboSupplier.SelectedValue == null)
                {
                    sysFun.SetFlagOfSupplier(true);
                    LoadSuppliers(false, true);
                    cboSupplier.SelectedValue = strCSID;
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Writes the pi header row, inserting in both add modes and updating by mstrPIID
        /// otherwise. Returns 1 on success and -1 on any failure.
        /// </summary>
        private int SavePI(MySqlTransaction trans, string strCSID, string strBuyerID, string strVoucherDate, string strDesc,
            string strVoucherNo, string strTotalQty, string strTotalAmount, string strTotalDisAmount, string strPayment,
            string strAccountID, string strTotalShipping, string strTotalPaidShipping, int intCurrencyID, string strExRate, int intCurrencyIDShipping, string strExRateShipping, string strDepositDeduction)
        {
            int result = -1;
            string strSql = null;
            string strReturn = "0";
            string strFromPOID;
            string strSubTotal;
            string strTax;
            string strPaymentTermsID = "-1";

            try
            {
                if (mblnIsReturn) strReturn = "1";
                else strReturn = "0";
                strFromPOID = mstrPOID;
                // With no source order the literal "-1" is written, quoted like other text values.
                if (strFromPOID == null) strFromPOID = "-1";
                // A selected payment term wins; typed text is looked up by name; with neither,
                // "-1" is stored.
                if (cboPaymentTerms.SelectedValue != null)
                {
                    strPaymentTermsID = cboPaymentTerms.SelectedValue.ToString();
                }
                else if (cboPaymentTerms.Text.Trim().Length > 0)
                {
                    strPaymentTermsID = sysFun.GetPaymentTermsID(cboPaymentTerms.Text.Trim());
                }

                strTotalQty = gFun.StandardSQLNumber(strTotalQty);
                strSubTotal = gFun.StandardSQLNumber(txtSubtotal.Text);
                strTax = gFun.StandardSQLNumber(txtTax.Text);
                // Tax is written as 0 whenever purchase tax is disabled, whatever the tax box
                // shows.
                if (!gVar.SysPara.EnabledPurchaseTax)
                    strTax = "0";

                strTotalAmount = gFun.StandardSQLNumber(strTotalAmount);
                // Total after discount is stored equal to the total and the whole-document
                // discount rate as 100, so no document-level discount is recorded; the
                // strTotalDisAmount argument is replaced here.
                strTotalDisAmount = strTotalAmount;
                string strTotalDiscountRateForWhole = "100";

                strTotalShipping = gFun.StandardSQLNumber(strTotalShipping);
                strTotalPaidShipping = gFun.StandardSQLNumber(strTotalPaidShipping);
                strExRate = gFun.StandardSQLNumber(strExRate);
                strExRateShipping = gFun.StandardSQLNumber(strExRateShipping);
                strDepositDeduction = gFun.StandardSQLNumber(strDepositDeduction);

                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    // The column list and value list are built in parallel, and each custom-field
                    // block is added to both under the same flag ahead of payment_terms_id; their
                    // order has to match.
                    strSql = "insert into pi(owner_id,is_tax_inclusive,supplier_id,is_valid,voucher_no,voucher_date,description,this_payment,settlement_account_id,total_qty,total_amount,total_amount_after_discount," +
                    "discount_rate_for_whole,created_by,poid,is_return,buyer_id,total_freight,paid_freight,subtotal,tax,currency_id,ex_rate,currency_id_shipping,ex_rate_shipping,deposit_deduction";

                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        strSql = strSql + ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                    }
                    strSql += ",payment_terms_id";

                    strSql = strSql + ") values(" + gVar.gstrOwnerID + "," + mintIsTaxInclusive + "," + strCSID + ",1," +
                    gFun.SngQuote(strVoucherNo) + "," + gFun.SngQuote(strVoucherDate) + "," + gFun.SngQuote(strDesc) + "," +
                    gFun.StandardSQLNumber(strPayment) + "," + strAccountID + "," + strTotalQty + "," +
                    strTotalAmount + "," + strTotalAmount + "," + strTotalDiscountRateForWhole + "," + gVar.gUser.UserID + "," + gFun.SngQuote(strFromPOID) + "," + strReturn + "," + strBuyerID + "," + strTotalShipping + "," + strTotalPaidShipping
                     + "," + strSubTotal + "," + strTax + "," + intCurrencyID + "," + strExRate + "," + intCurrencyIDShipping + "," + strExRateShipping + "," + strDepositDeduction;
                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        strSql = strSql + "," + gFun.SngQuote(txtCustomField1.Text) + "," + gFun.SngQuote(txtCustomField2.Text) + "," + gFun.SngQuote(txtCustomField3.Text) +
                            "," + gFun.SngQuote(txtCustomField4.Text) + "," + gFun.SngQuote(txtCustomField5.Text);
                    }

                    strSql = strSql + "," + strPaymentTermsID + ")";
                }
                else
                {
                    // Editing without a receipt ID shows a message and returns -1 before any SQL
                    // runs.
                    if (mstrPIID == null || mstrPIID.Length <= 0) { result = -1; MessageBox.Show(gFun.ReadTextFromLanguage("30214")); return result; }

                    strSql = "update pi set  supplier_id=" + strCSID + ",is_tax_inclusive=" + mintIsTaxInclusive + ",payment_terms_id=" + strPaymentTermsID +
                        ",voucher_date=" + gFun.SngQuote(strVoucherDate) + ",description=" + gFun.SngQuote(strDesc) + ",this_payment =" + gFun.StandardSQLNumber(strPayment) +
                        ",settlement_account_id=" + strAccountID + ",total_qty=" + strTotalQty + ",subtotal=" + strSubTotal + ",tax=" + strTax + ",total_amount=" + strTotalAmount +
                        ",total_amount_after_discount=" + strTotalAmount + ",discount_rate_for_whole=" + strTotalDiscountRateForWhole + ",modified_by=" + gVar.gUser.UserID + ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) +
                        ",buyer_id=" + strBuyerID + ",currency_id=" + intCurrencyID + ",ex_rate=" + strExRate + ",deposit_deduction=" + strDepositDeduction + ",currency_id_shipping=" + intCurrencyIDShipping + ",ex_rate_shipping=" + strExRateShipping;

                    // On update, freight columns change only when shipping is enabled, while the
                    // insert always writes them.
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        strSql = strSql + ",total_freight=" + strTotalShipping + ",paid_freight=" + strTotalPaidShipping;
                    }

                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        strSql = strSql + ",custom_field1=" + gFun.SngQuote(txtCustomField1.Text) + ",custom_field2=" + gFun.SngQuote(txtCustomField2.Text) + ",custom_field3=" + gFun.SngQuote(txtCustomField3.Text)
                            + ",custom_field4=" + gFun.SngQuote(txtCustomField4.Text) + ",custom_field5=" + gFun.SngQuote(txtCustomField5.Text);
                    }

                    strSql = strSql + " where piid = " + mstrPIID + " and owner_id=" + gVar.gstrOwnerID;
                }

                // Only a negative result from ExecuteSQL counts as failure, so an update matching
                // zero rows still returns 1.
                if (MysqlClass.ExecuteSQL(strSql, trans, false) < 0) { result = -1; return result; }
                result = 1;
            }
            catch (Exception e)
            {
                result = -1;
                MessageBox.Show(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Builds one multi-row cost_log insert, one row per line with a goods ID, storing the cost
        /// per small unit. Example: price 120 per box with a conversion rate of 12 gives 10,
        /// rounded to UnitCostDP.
        /// </summary>
        private int InsertInBatchCostLog(MySqlTransaction trans, string strVoucherID, string strVoucherDate)
        {
            int result = -1;

            try
            {
                string strSql = "insert into cost_log(goods_id,voucher_date,voucher_id,in_cost_small_unit,need_update_balance_cost,need_update_cost_after_now,owner_id) values ";

                for (int intN = 0; intN < mcolGoodsChose.Count; intN++)
                {
                    // Lines without a goods ID are skipped and produce no cost row.
                    if (mcolGoodsChose[intN].GoodsID == null) continue;

                    string strGoodsID = mcolGoodsChose[intN].GoodsID;

                    decimal decUnitPrice;
                    if (mcolGoodsChose[intN].UsingSmallUnit)
                        decUnitPrice = decimal.Parse(mcolGoodsChose[intN].UnitPrice);
                    else
                        decUnitPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[intN].UnitPrice) / mcolGoodsChose[intN].UnitConversionRate, gVar.SysPara.UnitCostDP);

                    // A comma goes before every row but the first; the first row is detected while
                    // the text still ends in " values ".
                    if (!strSql.EndsWith(" values ")) strSql += ",";

                    strSql += "(" + strGoodsID + "," + gFun.SngQuote(strVoucherDate) + "," + strVoucherID + "," + decUnitPrice.ToString() + ",1,1," + gVar.gstrOwnerID + ")";

                    //Update the cost log for all the records whose voucher date more than the date of current voucher
                    //only if the goods whose cost log entry exists.
                    if (ExistCostLogMoreThanVoucherDate(strGoodsID, strVoucherDate))
                    {
                        // Later cost entries for the goods are flagged inside the same transaction
                        // before the insert runs; a failed flag update returns -1 at once.
                        result = SetFlagOfCostingMoreThanVoucherDate(trans, strGoodsID, strVoucherDate, 1);

                        if (result < 0)
                        {
                            return -1;
                        }
                    }
                }

                result = MysqlClass.ExecuteSQL(strSql, trans, false);
                // The affected-row count must equal the number of lines with a goods ID, for
                // example 2 of 3 lines when one is blank; any other count returns -1.
                if (result != mcolGoodsChose.Count(g => g.GoodsID != null))
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                result = -1;
                MessageBox.Show(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Checks for any cost entry of the goods dated strictly after the voucher date; entries on
        /// the same date do not count, and limit 0,1 stops at the first match.
        /// </summary>
        private bool ExistCostLogMoreThanVoucherDate(string strGoodsID, string strVoucherDate)
        {
            bool blnExist = false;

            try
            {
                blnExist = MysqlClass.ExistedData("select row_id from cost_log where owner_id=" + gVar.gstrOwnerID + " and goods_id =" + strGoodsID + " and voucher_date>" + gFun.SngQuote(strVoucherDate) + " limit 0,1", false);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return blnExist;
        }

        /// <summary>
        /// Sets both recalculation flags to intFlag on every cost entry of the goods dated after
        /// the voucher date. Returns the affected-row count, or -1 if the update throws.
        /// </summary>
        private int SetFlagOfCostingMoreThanVoucherDate(MySqlTransaction trans, string strGoodsID, string strVoucherDate, int intFlag = 1)
        {
            int result;

            try
            {
                result = MysqlClass.ExecuteSQL("update cost_log set need_update_balance_cost=" + intFlag + ",need_update_cost_after_now =" + intFlag + " where owner_id=" + gVar.gstrOwnerID + " and goods_id =" + strGoodsID + " and voucher_date>" + gFun.SngQuote(strVoucherDate), trans, false);
            }
            catch (Exception err)
            {
                result = -1;
                MessageBox.Show(err.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes the money_io row for the receipt with paid set to 0. Example: a purchase of 80
        /// gives due_added 80, while a return of -50 gives type PR and due_added -50.
        /// </summary>
        private int SaveMoneyInAndOutData(MySqlTransaction trans, string strCSID, string strPIID, string strVoucherDate, string strAmount, string strAccountID, int intCurrencyId, string strExRate)
        {
            int result = 0;
            int intIOType;
            string strSql = null;
            string strDueAdded;
            string strPaid = "0";

            try
            {
                decimal decAmount = Math.Abs(decimal.Parse(strAmount));
                strExRate = gFun.StandardSQLNumber(strExRate);

                if (mblnIsReturn)
                {
                    intIOType = gConst.DOC_TYPE_PR;

                    // A zero return amount is written as plain "0" instead of "-0".
                    if (decAmount == 0)
                    {
                        strDueAdded = decAmount.ToString();
                    }
                    else
                    {
                        strDueAdded = "-" + decAmount.ToString();
                    }
                }
                else
                {
                    intIOType = gConst.DOC_TYPE_PURCHASE_RECEIPT;
                    strDueAdded = decAmount.ToString();
                }


                // Both add modes insert; otherwise the row is updated by receipt ID and voucher
                // type, so a return updates only its PR row.
                if (mintOPType == gConst.OP_TYPE_ADD || mintOPType == gConst.OP_TYPE_ADD_FROM_ORDER)
                {
                    strSql = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,settlement_account_id,due_added,created_by,currency_id,ex_rate) values (" + gVar.gstrOwnerID + "," + strCSID + "," + intIOType + "," + strPIID + "," +
                    gFun.SngQuote(strVoucherDate) + "," + gFun.StandardSQLNumber(strAmount) + "," + gFun.StandardSQLNumber(strPaid) + "," + strAccountID + "," + gFun.StandardSQLNumber(strDueAdded) + "," + gVar.gUser.UserID +
                        "," + intCurrencyId + "," + strExRate + ")";
                }
                else
                {
                    strSql = "update money_io set  customer_supplier_id=" + strCSID + ",voucher_date=" + gFun.SngQuote(strVoucherDate) +
                        ",amount=" + gFun.StandardSQLNumber(strAmount) + ",paid=" + gFun.StandardSQLNumber(strPaid) + ",settlement_account_id=" + strAccountID +
                        ",due_added =" + gFun.StandardSQLNumber(strDueAdded) + ",modified_by=" + gVar.gUser.UserID + ",modified_datetime =" + gFun.SngQuote(gFun.GetNowDateTime()) +
                        ",currency_id=" + intCurrencyId + ",ex_rate=" + strExRate + " where voucher_id =" + strPIID + " and voucher_type_id=" + intIOType;
                }

                // Returns the affected-row count from ExecuteSQL, or -1 when an exception was
                // caught.
                result = MysqlClass.ExecuteSQL(strSql, trans, false);
            }
            catch (Exception err)
            {
                result = -1;
                MessageBox.Show(err.Message);
            }

            return result;
        }


        #endregion
    }
}
