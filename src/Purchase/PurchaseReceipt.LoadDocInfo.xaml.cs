/*
 * Sets up the purchase receipt form: what each user may see and edit, the default values of its
 * inputs, and the header, currency and total fields read from MySQL for a saved receipt or the
 * purchase order it is drawn from. Permission, SetVisibleForShipping and SetVisibleBatchNo each
 * collapse their controls first and then show them again only when user rights and system settings
 * allow it, so calling them again recomputes the layout from scratch. LoadDocInfo and
 * LoadDocInfoFromPO fill the header fields and moCSCurreny from one row, close the reader, and
 * only then set the supplier, purchaser and tax-inclusive combos; LoadAmount fills the totals and
 * LoadCurrencyShippingFromDB fills moCurrencyFreight. They share the form's fields, such as
 * mintIsTaxInclusive, mdecOrderDeposit and the mcolGoodsChose row collection that the grid is
 * bound to. Most methods catch any exception and show its message, so a failure leaves the form
 * filled only up to the step that threw.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using seltalor.MyClass;

namespace seltalor.Purchase
{
    public partial class PurchaseReceipt : UserControl

    {
        /// <summary>
        /// Sets what the user may change, from CanAddEdit for the given operation type and the
        /// current user's rights. The single | and &amp; here are non-short-circuit boolean
        /// operators: both sides are always evaluated, and the results match || and &amp;&amp;.
        /// </summary>
        private void Permission(int intOPType)
        {
            bool blnCanAdd = false;
            try
            {
                blnCanAdd = CanAddEdit(intOPType);
                // The add-supplier icon needs the supplier-add right or admin, and also an
                // editable document; for example SupplierAdd 1, IsAdmin 0 and blnCanAdd false
                // gives Collapsed.
                if ((gVar.gUser.SupplierAdd == 1 | gVar.gUser.IsAdmin == 1) & blnCanAdd)
                {
                    imgAddSupplier.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAddSupplier.Visibility = Visibility.Collapsed;
                }

                cboSupplier.IsEnabled = blnCanAdd;
                cboPurchaser.IsEnabled = blnCanAdd;
                dateVoucher.IsEnabled = blnCanAdd;
                txtDepositDeduction.IsEnabled = blnCanAdd;
                txtThisPayment.IsEnabled = blnCanAdd;
                cboPaymentMode.IsEnabled = blnCanAdd;
                txtDesc.IsEnabled = blnCanAdd;
                txtCustomField1.IsEnabled = blnCanAdd;
                txtCustomField2.IsEnabled = blnCanAdd;
                txtCustomField3.IsEnabled = blnCanAdd;
                txtCustomField4.IsEnabled = blnCanAdd;
                txtCustomField5.IsEnabled = blnCanAdd;
                cboHour.IsEnabled = blnCanAdd;
                cboMinute.IsEnabled = blnCanAdd;
                cboSecond.IsEnabled = blnCanAdd;
                // Both save buttons start hidden and are shown again only in the editable branch
                // below. btnSave uses Hidden, which keeps its layout space, while btnSaveAndNew
                // uses Collapsed.
                btnSaveAndNew.Visibility = Visibility.Collapsed;
                btnSave.Visibility = Visibility.Hidden;
                if (blnCanAdd)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                    // The hint text comes from the language table, and the key depends on whether
                    // barcode entry is switched on.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10088"));
                    }
                    else
                    {
                        HintAssist.SetHint(txtKeywords, gFun.ReadTextFromLanguage("10863"));
                    }

                    btnSelectGoods.Visibility = Visibility.Visible;
                    btnSave.Visibility = Visibility.Visible;
                    // Save and New is offered only when a new receipt is being added, not when an
                    // existing one is edited.
                    if (intOPType == gConst.OP_TYPE_ADD)
                    {
                        btnSaveAndNew.Visibility = Visibility.Visible;
                    }
                    
                    chkSynWarehouse.Visibility = Visibility.Visible;
                    // The quantity sync check box stays collapsed in both branches.
                    chkSynQTY.Visibility = Visibility.Collapsed;
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        imgPayShipping.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        imgPayShipping.Visibility = Visibility.Collapsed;
                    }

                    btnPayInFull.IsEnabled = true;
                }
                else
                {
                    // In the read-only branch every entry and sync control is hidden, including
                    // the batch-number and tracking-number check boxes. The editable branch leaves
                    // those two to SetVisibleBatchNo and SetVisibleForShipping.
                    txtKeywords.Visibility = Visibility.Collapsed;
                    btnSelectGoods.Visibility = Visibility.Collapsed;
                    chkSynWarehouse.Visibility = Visibility.Collapsed;
                    chkSynQTY.Visibility = Visibility.Collapsed;
                    chkSynBatchNo.Visibility = Visibility.Collapsed;
                    chkSynTackingNo.Visibility = Visibility.Collapsed;
                    imgPayShipping.Visibility = Visibility.Collapsed;
                    btnPayInFull.IsEnabled = false;
                }

                // Preview, print, export and printer settings go together and depend only on the
                // print right or admin, not on whether the document is editable.
                if (gVar.gUser.PiPrint == 1 | gVar.gUser.IsAdmin == 1)
                {
                    btnPreview.Visibility = Visibility.Visible;
                    btnPrint.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPreview.Visibility = Visibility.Collapsed;
                    btnPrint.Visibility = Visibility.Collapsed;
                    btnExport.Visibility = Visibility.Collapsed;
                    btnPrinterSettings.Visibility = Visibility.Collapsed;
                }

                SetVisibleInventory();

                // New needs the add right (or admin) and any operation type other than view. A
                // user with the right who is editing a receipt still sees it.
                if ((gVar.gUser.PiAdd == 1 | gVar.gUser.IsAdmin == 1) & intOPType != gConst.OP_TYPE_VIEW)
                {
                    btnNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnNew.Visibility = Visibility.Collapsed;
                }

                // The tax, express company and price columns are collapsed first and reopened only
                // under the cost-view right below. A user without that right therefore never sees
                // prices, amounts or tax, whatever the system settings are.
                chkSameTaxRate.Visibility = Visibility.Collapsed;
                spTax.Visibility = Visibility.Collapsed;
                spExpressCompany.Visibility = Visibility.Collapsed;

                grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TAX].Visibility = Visibility.Collapsed;

                chkSameTaxRate.Visibility = Visibility.Collapsed;
                // Example: CanViewCost true, EnabledPurchaseTax true and blnCanAdd false shows
                // spTax and both tax columns, but the same-tax-rate check box stays collapsed
                // because it is only for editing.
                if (gVar.gUser.CanViewCost())
                {
                    grd.Columns[INDEX_UNIT_PRICE].Visibility = Visibility.Visible;
                    grd.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        spTax.Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX_RATE].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TAX].Visibility = Visibility.Visible;
                        if (blnCanAdd)
                        {
                            chkSameTaxRate.Visibility = Visibility.Visible;
                        }
                    }

                    // The express company panel needs both the cost-view right and shipping in
                    // purchasing.
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        spExpressCompany.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure part way through leaves the controls as far as they were set before
                // the exception.
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Fills cboSupplier and mcolSuppliers from the supplier list that sysFun loads, passing
        /// blnReloadData through to that loader. Only when the load reports success is the matching
        /// refresh flag cleared: the return flag when mblnIsReturn is set, otherwise the normal
        /// one. On a false result the combo and both flags are left as they were.
        /// </summary>
        private void LoadSuppliers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    // The wait cursor is set only on request, and the finally block restores it
                    // under the same condition, so an exception still puts the cursor back.
                    Mouse.OverrideCursor = Cursors.Wait;
                }

                if (sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false, false, false, true);
                    if (mblnIsReturn)
                    {
                        gVar.NeedRefreshSupplier_PI_RETURN = false;
                    }
                    else
                    {
                        gVar.NeedRefreshSupplier_PI = false;
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Puts the form into its starting state: lookup combos loaded, default date and time, the
        /// grid bound to an empty row collection, and the currency and tax-inclusive controls
        /// prepared.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                sysFun.LoadPaymentTerms(cboPaymentTerms);

                // The shared helpers get the purchase receipt message id. The custom-field,
                // payment-mode and currency calls in this file all use it.
                sysFun.InitCustomFiled(gConst.MSG_ID_PURCHASE_RECEIPT, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                dateVoucher.SelectedDate = DateTime.Now;
                GridClass.SetListViewVisible(lsvSearchGoods);

                // Caps the description at 1000 characters; the payment amount box gets its cap
                // from a shared helper below.
                txtDesc.MaxLength = 1000;
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                txtThisPayment.MaxLength = sysFun.GetMaxLengthAmount();
                // The row collection is cleared before the grid is rebound to it further down, so
                // the form starts with no goods.
                mcolGoodsChose.Clear();
                // When barcode entry is off the box is Hidden here, keeping its space; Permission
                // later sets this box again from the edit rights.
                if (gVar.SysPara.EnabledBarcode)
                {
                    txtKeywords.Visibility = Visibility.Visible;
                }
                else
                {
                    txtKeywords.Visibility = Visibility.Hidden;
                }

                // Base item columns such as barcode, model and spec are shown or hidden by a
                // shared helper; -1 is passed in one of the column positions.
                sysFun.SetVisibleGridForItemBase(grd, INDEX_BARCODE, -1, INDEX_MODEL, INDEX_SPEC);
                // Batch-number, inventory batch and PO number columns start collapsed;
                // SetVisibleBatchNo can reopen the batch columns once rows are known.
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_PO_NO].Visibility = Visibility.Collapsed;
                dateVoucher.SelectedDate = DateTime.Now;

                // The payment mode combo is filled but kept collapsed; LoadAmount can still set
                // its selected value.
                PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, gConst.MSG_ID_PURCHASE_RECEIPT, "PAYMENT_MODE", false, false);
                cboPaymentMode.Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    // The shipping payment mode combo is filled only when shipping in purchasing
                    // is on, and is collapsed either way.
                    PaymentModeClass.cboLoadPaymentMode(cboPaymentModeShipping, gConst.MSG_ID_PURCHASE_RECEIPT, "PAYMENT_MODE", false, false);
                }

                cboPaymentModeShipping.Visibility = Visibility.Collapsed;
                // Clearing ItemsSource before assigning mcolGoodsChose makes the grid rebind even
                // if it was already bound to the same collection.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolGoodsChose;
                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                txtPrimaryShipping.Text = gVar.PrimaryCurrency.CurrencyCode;
                // The currency panels and exchange-rate edit icon are shown or hidden from the
                // operation type and the purchase category, working with cboSupplier and
                // moCSCurreny.
                CurrencyClass.SetVisibleCurrency(mintOPType, gConst.DOC_CATEGORY_PURCHASE, imgModifyExRate, spExRateAndEdit, spCurrency, cboSupplier, moCSCurreny);
                if (!gVar.gUser.CanViewCost())
                {
                    spCSCurrencyCode.Visibility = Visibility.Collapsed;
                }

                sysFun.InitcboIsTaxInclusive(cboIsTaxInclusive, gConst.DOC_CATEGORY_PURCHASE);
                // The starting tax-inclusive value is taken from the combo only when it is visible
                // and has a selection; "is object" is a non-null test. A selected value of "1"
                // gives mintIsTaxInclusive 1, and a value that is not an integer throws and is
                // caught below.
                if (cboIsTaxInclusive.Visibility == Visibility.Visible & cboIsTaxInclusive.SelectedValue is object)
                {
                    mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Freight columns, the tracking-number sync box and the freight panel are reset to
        /// collapsed, then reopened only when the user can view cost and shipping in purchasing is
        /// on. spAllAmount follows the cost-view right alone.
        /// </summary>
        private void SetVisibleForShipping(bool blnIsReturn)
        {
            try
            {
                chkSynTackingNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_UNIT_PRICE_FREIGHT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_AMOUNT_FREIGHT].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_TRACKING_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_PAID_FREIGHT].Visibility = Visibility.Collapsed;
                spFreight.Visibility = Visibility.Collapsed;
                if (gVar.gUser.CanViewCost())
                {
                    spAllAmount.Visibility = Visibility.Visible;
                    if (gVar.SysPara.EnabledShippingInPurchasing)
                    {
                        chkSynTackingNo.Visibility = Visibility.Visible;
                        grd.Columns[INDEX_UNIT_PRICE_FREIGHT].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_AMOUNT_FREIGHT].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_TRACKING_NO].Visibility = Visibility.Visible;
                        grd.Columns[INDEX_PAID_FREIGHT].Visibility = Visibility.Visible;
                        spFreight.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    spAllAmount.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Loads one saved receipt's header by its id into the form. The column list grows with the
        /// multi-currency and custom-field settings, and the same flags decide the joins and which
        /// columns are read back. If no row matches, the text fields keep their values, while the
        /// supplier and purchaser selections are set to null.
        /// </summary>
        private void LoadDocInfo(string strPIID, bool blnNeedCloseCnn = true)
        {
            string mySQL;
            string strSupplierID = null;
            string strBuyerID = null;
            string strPONo = null;
            MySqlDataReader dr = null;
            try
            {
                // The deposit is reset before the query, so a failed or empty read leaves zero
                // rather than a value from an earlier receipt.
                mdecOrderDeposit = 0m;
                // ex_rate is aliased ex_rate_new here, and with multi-currency the rate date
                // becomes date_new. The shipping-currency and purchase-order queries below use the
                // same aliases, so one helper, SetCurrencyOfDocByDr, can read all three results.
                mySQL = "select pi.voucher_no, pi.supplier_id,pi.buyer_id,pi.voucher_date,pi.description,pi.poid,pi.amount_paid,pi.currency_id,pi.deposit_deduction,pi.currency_id ,date(pi.voucher_date) as voucher_date_short,pi.payment_terms_id,pi.ex_rate as ex_rate_new,pi.is_tax_inclusive,po.voucher_no as po_no  ,po.deposit ";
                // currency.* is selected only together with the currency join added after the from
                // clause; the two checks must stay in step or the query fails.
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    mySQL = mySQL + ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }

                // Custom-field columns are selected under the same receipt custom-field flag that
                // later guards reading them, so the reader never asks for a column that was not
                // selected.
                if (gVar.SysPara.EnabledRiCustomFileds)
                {
                    mySQL = mySQL + ",pi.custom_field1,pi.custom_field2,pi.custom_field3,pi.custom_field4,pi.custom_field5";
                }

                // The purchase order is a left join, so a receipt without an order still returns a
                // row with NULL po_no and deposit.
                mySQL = mySQL + " from pi  left join po on po.poid=pi.poid ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    mySQL = mySQL + " left join currency on currency.row_id=pi.currency_id ";
                }

                mySQL = mySQL + " where pi.piid=@piid";
                var cmd = new MySqlCommand(mySQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@piid", strPIID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // A NULL column reads as an empty string through ToString, which int.Parse
                    // rejects. The catch then shows the message and the remaining fields are not
                    // filled.
                    mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                    txtVoucherNo.Text = dr["voucher_no"].ToString();
                    strSupplierID = dr["supplier_id"].ToString();
                    strBuyerID = dr["buyer_id"].ToString();
                    // The date-only alias goes to the date picker, while the full timestamp is
                    // split over the hour, minute and second combos and its formatted form is kept
                    // in mstrOldDateTime.
                    dateVoucher.SelectedDate = Convert.ToDateTime(dr["voucher_date_short"]);
                    cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                    var dteVoucher = Convert.ToDateTime(dr["voucher_date"]);
                    gFun.ShowTime(cboHour, cboMinute, cboSecond, dteVoucher);
                    mstrOldDateTime = gFun.FormatDateTime(dteVoucher, false, false);
                    mintOldCurrencyID = int.Parse(dr["currency_id"].ToString());
                    txtDesc.Text = dr["description"].ToString();
                    // With no linked order po_no is NULL, ToString gives an empty string, and the
                    // order-number panel is collapsed.
                    strPONo = dr["po_no"].ToString();
                    if (strPONo != null && strPONo.Length > 0)
                    {
                        spPONo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spPONo.Visibility = Visibility.Collapsed;
                    }

                    // mstrPOID is set only when the receipt has an order, so otherwise it keeps
                    // whatever value it held before.
                    if (!(dr["poid"] is DBNull))
                    {
                        mstrPOID = dr["poid"].ToString();
                    }

                    // The order's deposit becomes mdecOrderDeposit; with no linked order the left
                    // join yields NULL and zero is used.
                    if (!(dr["deposit"] is DBNull))
                    {
                        mdecOrderDeposit = decimal.Parse(dr["deposit"].ToString());
                    }
                    else
                    {
                        mdecOrderDeposit = 0m;
                    }

                    if (gVar.SysPara.EnabledRiCustomFileds)
                    {
                        txtCustomField1.Text = dr["custom_field1"].ToString();
                        txtCustomField2.Text = dr["custom_field2"].ToString();
                        txtCustomField3.Text = dr["custom_field3"].ToString();
                        txtCustomField4.Text = dr["custom_field4"].ToString();
                        txtCustomField5.Text = dr["custom_field5"].ToString();
                    }

                    // Deposit deduction and total paid are shown with the amount decimal places
                    // from system settings, and the paid total is also kept in mdecTotalPaid.
                    txtDepositDeduction.Text = gFun.Thousands(decimal.Parse(dr["deposit_deduction"].ToString()), gVar.SysPara.AmountDP);
                    mdecTotalPaid = decimal.Parse(dr["amount_paid"].ToString());
                    txtTotalPaid.Text = gFun.Thousands(mdecTotalPaid, gVar.SysPara.AmountDP);
                    // Currency code, symbol and exchange rate of the document are copied from the
                    // current row into moCSCurreny.
                    CurrencyClass.SetCurrencyOfDocByDr(gConst.MSG_ID_PURCHASE_RECEIPT, dr, moCSCurreny);
                }

                // The reader is closed before the combos are set because those steps share
                // MysqlClass.Connection, and MySql.Data allows only one open reader per
                // connection.
                if (dr is object)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }

                    dr = null;
                }

                // strSupplierID is still null when no row was read, which clears the supplier
                // selection.
                cboSupplier.SelectedValue = strSupplierID;
                CheckIfNeedReloadSupplier(strSupplierID);
                cboPurchaser.SelectedValue = strBuyerID;
                // The tax-inclusive combo is given an int, while the supplier and purchaser combos
                // are given strings.
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                // Closes the reader here only when an exception skipped the close in the try
                // block; otherwise dr is already null.
                if (dr is object)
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
        /// Fills moCurrencyFreight, the currency used for freight amounts. With both shipping and
        /// multi-currency on, it reads the receipt's shipping currency, aliased to the same column
        /// names as the document currency so SetCurrencyOfDocByDr can read it. In every other case
        /// it copies the primary currency with rate 1 and no rate update date, and if no row
        /// matches it is left unchanged.
        /// </summary>
        private void LoadCurrencyShippingFromDB(string strPIID)
        {
            string mySQL;
            MySqlDataReader dr = null;
            try
            {
                if (gVar.SysPara.EnabledShippingInPurchasing & gVar.SysPara.EnableMCurrencyPurchase)
                {
                    mySQL = "select pi.currency_id_shipping as currency_id,pi.ex_rate_shipping as ex_rate_new,currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new  from pi  left join currency on currency.row_id=pi.currency_id_shipping " + " where pi.piid=@piid";
                    var cmd = new MySqlCommand(mySQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                    cmd.Parameters.AddWithValue("@piid", strPIID);
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        CurrencyClass.SetCurrencyOfDocByDr(gConst.MSG_ID_PURCHASE_RECEIPT, dr, moCurrencyFreight);
                    }
                }
                else
                {
                    moCurrencyFreight.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCurrencyFreight.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCurrencyFreight.CurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    moCurrencyFreight.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    moCurrencyFreight.IsPrimary = 1;
                    moCurrencyFreight.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCurrencyFreight.ExRate = decimal.One;
                    moCurrencyFreight.ExRateUpdatedDate = null;
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (dr is object)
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
        /// Fills a new receipt from a purchase order, restricted to the current owner id: order
        /// number, supplier, purchaser, description, deposit, payment terms, custom fields and
        /// currency. The steps after the read follow LoadDocInfo: close the reader, then set the
        /// combos.
        /// </summary>
        private void LoadDocInfoFromPO(string strPOID, bool blnNeedCloseCnn = true)
        {
            string mySQL;
            string strSupplierID = null;
            string strBuyerID = null;
            MySqlDataReader dr = null;
            try
            {
                mySQL = "select po.voucher_no, po.supplier_id,po.buyer_id,po.description,po.currency_id ,po.deposit,po.payment_terms_id,po.ex_rate as ex_rate_new,po.is_tax_inclusive ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    mySQL = mySQL + ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                }

                if (gVar.SysPara.EnabledPoCustomFileds)
                {
                    // These custom-field columns are not table-qualified; only the po table is in
                    // the query, plus currency when multi-currency is on.
                    mySQL = mySQL + ",custom_field1,custom_field2,custom_field3,custom_field4,custom_field5";
                }

                mySQL = mySQL + " from po ";
                if (gVar.SysPara.EnableMCurrencyPurchase)
                {
                    mySQL = mySQL + " left join currency on currency.row_id=po.currency_id ";
                }

                mySQL = mySQL + " where po.poid=@poid and po.owner_id=@ownerid";
                var cmd = new MySqlCommand(mySQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@poid", strPOID);
                cmd.Parameters.AddWithValue("@ownerid", gVar.gstrOwnerID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    mintIsTaxInclusive = int.Parse(dr["is_tax_inclusive"].ToString());
                    txtPONo.Text = dr["voucher_no"].ToString();
                    strSupplierID = dr["supplier_id"].ToString();
                    txtDesc.Text = dr["description"].ToString();
                    strBuyerID = dr["buyer_id"].ToString();
                    // The whole order deposit is offered as the deduction; a deposit of 500 puts
                    // 500 in both mdecOrderDeposit and the deduction box, formatted to the amount
                    // decimal places.
                    mdecOrderDeposit = decimal.Parse(dr["deposit"].ToString());
                    txtDepositDeduction.Text = gFun.Thousands(decimal.Parse(dr["deposit"].ToString()), gVar.SysPara.AmountDP);
                    cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                    // Order custom fields must be both selected (PO flag) and shown on the receipt
                    // (receipt flag) before any value is copied.
                    if (gVar.SysPara.EnabledPoCustomFileds && gVar.SysPara.EnabledRiCustomFileds)
                    {
                        // Each of the five order fields is checked in turn with its own enabled
                        // flag, name and value. A value is copied only when that order field is
                        // enabled.
                        for (int i = 1; i <= 5; i++)
                        {
                            bool blnShow = false;
                            string customsName, customsValue;
                            switch (i)
                            {
                                case 1:
                                    {
                                        blnShow = gVar.SysPara.EnabledPoCustomFiled1;
                                        customsName = gVar.SysPara.PoCustomFiledName1;
                                        customsValue = dr["custom_field1"].ToString();
                                        break;
                                    }

                                case 2:
                                    {
                                        blnShow = gVar.SysPara.EnabledPoCustomFiled2;
                                        customsName = gVar.SysPara.PoCustomFiledName2;
                                        customsValue = dr["custom_field2"].ToString();
                                        break;
                                    }

                                case 3:
                                    {
                                        blnShow = gVar.SysPara.EnabledPoCustomFiled3;
                                        customsName = gVar.SysPara.PoCustomFiledName3;
                                        customsValue = dr["custom_field3"].ToString();
                                        break;
                                    }

                                case 4:
                                    {
                                        blnShow = gVar.SysPara.EnabledPoCustomFiled4;
                                        customsName = gVar.SysPara.PoCustomFiledName4;
                                        customsValue = dr["custom_field4"].ToString();
                                        break;
                                    }

                                case 5:
                                    {
                                        blnShow = gVar.SysPara.EnabledPoCustomFiled5;
                                        customsName = gVar.SysPara.PoCustomFiledName5;
                                        customsValue = dr["custom_field5"].ToString();
                                        break;
                                    }

                                default:
                                    {
                                        return;
                                    }
                            }

                            if (blnShow)
                            {
                                // The helper gets the order field's name and the five receipt text
                                // boxes and returns one of them or null. With a null result the
                                // value is dropped.
                                TextBox txtFound = sysFun.FoundMatchTextBoxCustomFiled(customsName, gConst.MSG_ID_PURCHASE_RECEIPT, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);
                                if (txtFound is object)
                                {
                                    txtFound.Text = customsValue;
                                }
                            }
                        }
                    }

                    CurrencyClass.SetCurrencyOfDocByDr(gConst.MSG_ID_PURCHASE_RECEIPT, dr, moCSCurreny);
                }

                if (dr is object)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }

                    dr = null;
                }

                cboSupplier.SelectedValue = strSupplierID;
                CheckIfNeedReloadSupplier(strSupplierID);
                cboPurchaser.SelectedValue = strBuyerID;
                cboIsTaxInclusive.SelectedValue = mintIsTaxInclusive;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (dr is object)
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
        /// Fills the quantity, subtotal, tax, total, payment and freight totals from the stored
        /// receipt row. When blnNeedCloseCnn is true, MysqlClass.CloseCnn(false) is called first.
        /// Quantity uses the quantity decimal places and money uses the amount decimal places.
        /// </summary>
        private void LoadAmount(string strPIID, bool blnNeedCloseCnn = true)
        {
            string mySQL;
            MySqlDataReader dr = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }

                mySQL = "select * from pi  where piid=@piid";
                var cmd = new MySqlCommand(mySQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@piid", strPIID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    txtTotalQty.Text = gFun.Thousands(decimal.Parse(dr["total_qty"].ToString()), gVar.SysPara.QtyDP);
                    txtSubtotal.Text = gFun.Thousands(decimal.Parse(dr["subtotal"].ToString()), gVar.SysPara.AmountDP);
                    txtTax.Text = gFun.Thousands(decimal.Parse(dr["tax"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalAmount.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    txtThisPayment.Text = gFun.Thousands(decimal.Parse(dr["this_payment"].ToString()), gVar.SysPara.AmountDP);
                    // The settlement account id stored on the receipt selects the payment mode,
                    // even though that combo is collapsed.
                    cboPaymentMode.SelectedValue = dr["settlement_account_id"].ToString();
                    txtTotalShipping.Text = gFun.Thousands(decimal.Parse(dr["total_freight"].ToString()), gVar.SysPara.AmountDP);
                    txtTotalPaidShipping.Text = gFun.Thousands(decimal.Parse(dr["paid_freight"].ToString()), gVar.SysPara.AmountDP).ToString();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            finally
            {
                if (dr is object)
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
        /// Shows batch columns only if batch numbers are on in the system and at least one row has
        /// goods with batch tracking. Example: three rows where the second has a GoodsID and
        /// EnabledBatchNo true stops the loop at index 1 and shows the batch column. The expiration
        /// column also needs the expiration setting, and the inventory batch column needs
        /// chkShowInventory checked. Rows with a null GoodsID are ignored, and because the check
        /// reads mcolGoodsChose it reflects only the rows present when called.
        /// </summary>
        private void SetVisibleBatchNo()
        {
            int loopIndex;
            bool hasBatchNoBusiness = false;
            try
            {
                chkSynBatchNo.Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_EXPIRATION_DATE].Visibility = Visibility.Collapsed;
                grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Collapsed;
                DataGridColumn col = grd.Columns[INDEX_BATCH_NO];
                DataGridColumn colExpiration = grd.Columns[INDEX_EXPIRATION_DATE];
                if (gVar.SysPara.EnabledBatchNo)
                {
                    for (loopIndex = 0; loopIndex < mcolGoodsChose.Count; loopIndex++)
                    {
                        if (mcolGoodsChose[loopIndex].GoodsID is object && mcolGoodsChose[loopIndex].EnabledBatchNo)
                        {
                            hasBatchNoBusiness = true;
                            break;
                        }
                    }

                    if (hasBatchNoBusiness)
                    {
                        chkSynBatchNo.Visibility = Visibility.Visible;
                        col.Visibility = Visibility.Visible;
                        if (gVar.SysPara.EnabledExpirationDate)
                        {
                            colExpiration.Visibility = Visibility.Visible;
                        }

                        if (chkShowInventory.IsChecked == true)
                        {
                            grd.Columns[INDEX_BATCH_NO_INVENTORY].Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Counts the rows through the shared GetTotalRows helper. Unlike the other methods here it
        /// has no catch, so any exception reaches the caller.
        /// </summary>
        public int GetTotalSelectedGoods()
        {
            return sysFun.GetTotalRows(mcolGoodsChose);
        }
    }
}
