/*
 * Handles the invoice screen's events for payment fields, payment-receipt tabs, the goods search
 * popup, grid rows, discount and tax fields, and the inventory display toggle. Most handlers read
 * or update the shared goods collection mcolGoodsChose and then call UpdateTotal, or open another
 * tab through MainWindow.OpenTab with the customer and a reference number taken from the form. The
 * popup works in a fixed order: txtGoodsName_GotFocus records the current name textbox and its row
 * serial, lsv_SelectionChanged stores the highlighted goods id, and HandleConfirmGoodsPopup uses
 * both to fill the row. Flags such as mblnFirstTimeLoad and the focus flags stop TextChanged and
 * SelectionChanged handlers from recalculating during loading or programmatic updates.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using seltalor.MyClass;

namespace seltalor.Sale
{
    public partial class Invoice : UserControl
    {
        /// <summary>
        /// Saves the chosen payment mode in the per-user ini under MSG_ID_SB and "PAYMENT_MODE". A
        /// null selection writes nothing, so the last saved value stays.
        /// </summary>
        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboPaymentMode.SelectedValue != null) sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SB, "PAYMENT_MODE", cboPaymentMode.SelectedValue.ToString());
        }

        /// <summary>
        /// Saves the chosen salesman in the per-user ini under MSG_ID_SALE. The value is read
        /// through sender, so this works for whichever ComboBox is wired to it.
        /// </summary>
        private void cboSales_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null) sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SALE, "SALESMAN", (sender as ComboBox).SelectedValue.ToString());
        }

        /// <summary>
        /// Opens a new payment receipt tab filled in with this document's customer and reference
        /// number. Users with SbEdit or admin rights are first asked to save pending changes:
        /// answering Yes and then failing to save cancels the tab, while No opens it anyway. Users
        /// without those rights are never asked.
        /// </summary>
        private void btnAddReceivePayment_Click(object sender, RoutedEventArgs e)
        {
            string strCustID = null;
            try
            {
                if (gVar.gUser.SbEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (NeedSave())
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            if (!Save(sender, false, false, false, false)) return;
                }

                // With no customer selected, strCustID stays null and is passed to OpenTab as
                // null.
                if (cboCustomer.SelectedValue != null) strCustID = cboCustomer.SelectedValue.ToString();
                string strAP = null;
                // The reference number depends on gblnIsInstalledInternationalSW: the invoice
                // number text when it is set, otherwise the voucher number text. The other payment
                // handlers make the same choice.
                if (gVar.gblnIsInstalledInternationalSW) strAP = txtInvoiceNo.Text;
                else strAP = txtVoucherNo.Text;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PAYMENT_RECEIPT, OPTYPE_ADD, null, strCustID, strAP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the rpid linked to the given id for this owner, matching DOC_TYPE_SR when
        /// mblnIsReturn is set and DOC_TYPE_SB otherwise. If the query throws, a message box is
        /// shown and null is returned.
        /// </summary>
        private string GetRelateRPID(string strSBID)
        {
            string strRPID = null;
            try
            {
                int intDocType = gConst.DOC_TYPE_SB;
                if (mblnIsReturn) intDocType = gConst.DOC_TYPE_SR;
                strRPID = MysqlClass.GetOneFieldValue("select rpid from receive_payement_vs_invoice where owner_id=" + gVar.gstrOwnerID + " and from_doc_type_id=" + intDocType.ToString() + " and sbid=" + strSBID, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRPID;
        }

        /// <summary>
        /// Opens the receipt list filtered by customer, reference number and a start date. It
        /// returns at once while mstrSBID is null, because there is no saved document to match
        /// receipts against.
        /// </summary>
        private void btnEditReceivePayment_Click(object sender, RoutedEventArgs e)
        {
            string strCustID = null;
            string strApDate = null;
            try
            {
                if (mstrSBID == null) return;

                if (cboCustomer.SelectedValue != null) strCustID = cboCustomer.SelectedValue.ToString();
                string strAP = null;
                if (gVar.gblnIsInstalledInternationalSW) strAP = txtInvoiceNo.Text;
                else strAP = txtVoucherNo.Text;
                // Takes the newest receipt voucher date linked to this document (order by desc,
                // limit 1), formatted as yyyy-mm-dd.
                strApDate = MysqlClass.GetOneFieldValue("select  DATE_FORMAT(receipt.voucher_date, '%Y-%m-%d')  as voucher_date_new from receive_payement_vs_invoice  inner join receipt on receipt.receipt_id=receive_payement_vs_invoice.rpid  where receive_payement_vs_invoice.owner_id=" + gVar.gstrOwnerID + " and receive_payement_vs_invoice.sbid=" + mstrSBID + " order by receipt.voucher_date desc  limit 0,1", false);
                // With no linked receipt, the start date falls back to the first day of the
                // current month. For example, on the 17th, AddDays(1 - 17) goes back 16 days to
                // the 1st.
                if (strApDate == null || strApDate.Length <= 0)
                {
                    DateTime dtTemp = DateTime.Now;
                    strApDate = gFun.FormatDate(dtTemp.AddDays(1 - DateTime.Now.Day));
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PAYMENT_RECEIPT_LIST, -1, strCustID, strAP, strApDate);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads payment terms lazily on click, before the dropdown opens. It loads when the list
        /// is empty or when the global NeedRefreshPaymentTerms_sb flag is set, then clears the flag
        /// so later clicks reuse the loaded items.
        /// </summary>
        private void cboPaymentTerms_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (cboPaymentTerms.Items.Count <= 0 || gVar.NeedRefreshPaymentTerms_sb)
            {
                sysFun.LoadPaymentTerms(cboPaymentTerms);
                gVar.NeedRefreshPaymentTerms_sb = false;
            }
        }

        /// <summary>
        /// Works out this payment and small change from the typed payment and the total after
        /// discount. It does nothing during first load or while txtSmallChange is still null, which
        /// can happen when TextChanged fires during XAML initialisation.
        /// </summary>
        private void txtPaymentReceived_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strPayment;
            decimal decPayment, decAmount, decSmallChange = 0, decThisPayment = 0;
            try
            {
                if (mblnFirstTimeLoad) return;
                if (txtSmallChange == null) return;
                strPayment = (sender as TextBox).Text.Trim();
                // A lone "-" is skipped so the user can keep typing a number without both fields
                // being reset.
                if (strPayment.Equals("-")) return;
                // Empty, non-decimal or zero input leaves both values at 0, and both fields are
                // then overwritten with 0.
                if (strPayment.Length > 0 && gFun.IsDecimal(strPayment) && decimal.Parse(strPayment) != 0)
                {
                    // The sign comes from the document kind, not from the input: the absolute
                    // value is taken and negated for returns. For example, with a total of 100, a
                    // payment of 150 gives change 50 and this payment 100, while a payment of 80
                    // gives change 0 and this payment 80.
                    decPayment = Math.Abs(decimal.Parse(strPayment));
                    if (mblnIsReturn) decPayment = -decPayment;
                    // An empty or non-numeric total makes decimal.Parse throw, and the catch shows
                    // the message.
                    decAmount = decimal.Parse(txtTotalAmountAfterDiscount.Text);
                    decSmallChange = decPayment - decAmount;
                    if (decSmallChange < 0)
                        decSmallChange = 0;

                    if (decPayment >= decAmount)
                        decThisPayment = decAmount;
                    else
                        decThisPayment = decPayment;
                }
                txtThisPayment.Text = decThisPayment.ToString();
                txtSmallChange.Text = decSmallChange.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Starts the inventory read in the background, with at most one run at a time. It returns
        /// while mblnIsThreadRunning is true or during first load. The flag is set here after
        /// BeginInvoke and cleared by the callback that DoBackgroudWork posts to the dispatcher.
        /// </summary>
        private void BeginThreadDelegateReadInventory()
        {
            try
            {
                if (mblnIsThreadRunning) return;
                if (mblnFirstTimeLoad) return;
                ThreadDelegate worker = DoBackgroudWork;
                worker.BeginInvoke(null, null);
                mblnIsThreadRunning = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears every goods row after confirmation, then recalculates totals and returns focus to
        /// the keyword box. It does nothing when the list is empty or holds a single row with no
        /// goods id.
        /// </summary>
        private void mnuitemClearList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mcolGoodsChose.Count <= 0 || (mcolGoodsChose.Count == 1 && mcolGoodsChose[0].GoodsID == null)) return;
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11373"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    mcolGoodsChose.Clear();
                    UpdateTotal(false);
                    txtKeywords.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the payments linked to this document. If more than one distinct rpid is found, it
        /// opens the receipt list starting from the earliest voucher date. With one rpid or none,
        /// it opens that single receipt: in edit mode for users with ReceivePaymentEdit or admin
        /// rights, show-only otherwise. With no rows, strRPID stays null.
        /// </summary>
        private void imgEditPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCustID = null;
            string strDate = null;
            string strAp;
            string strRPID = null;
            int intCount = 0;
            MySql.Data.MySqlClient.MySqlDataReader dr = null;
            try
            {
                if (mstrSBID == null) return;
                if (cboCustomer.SelectedValue != null) strCustID = cboCustomer.SelectedValue.ToString();

                if (gVar.gblnIsInstalledInternationalSW) strAp = txtInvoiceNo.Text;
                else strAp = txtVoucherNo.Text;

                // Owner and id are bound as parameters. Rows with rpid 0 and rows from the
                // deposit-deduction and SO-deposit document types are left out.
                string strSql = "select distinct receive_payement_vs_invoice.rpid,receipt.voucher_date,DATE_FORMAT(receipt.voucher_date, '%Y-%m-%d')  as voucher_date_new  from receive_payement_vs_invoice inner join receipt on receipt.receipt_id=receive_payement_vs_invoice.rpid   where receive_payement_vs_invoice.owner_id=@owner_id and receive_payement_vs_invoice.sbid=@sbid and receive_payement_vs_invoice.rpid>0 and receive_payement_vs_invoice.from_doc_type_id not in (" + gConst.DOC_TYPE_DEPOSIT_DEDUCTION.ToString() + "," + gConst.DOC_TYPE_SO_DEPOSITE.ToString() + ") order by receipt.voucher_date asc ";
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSql, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@sbid", mstrSBID);
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    intCount++;
                    // Rows come in ascending date order, so the first non-null date kept is the
                    // earliest. strRPID ends up as the last row's id, which is only used when
                    // exactly one row was read.
                    if (strDate == null && !(dr["voucher_date_new"] is DBNull)) strDate = dr["voucher_date_new"].ToString();
                    strRPID = dr["rpid"].ToString();
                }
                // The reader is closed before the tab opens so the shared MysqlClass.Connection is
                // not left with an open reader. The finally block does the same if an exception
                // occurs.
                if (dr != null) { if (!dr.IsClosed) dr.Close(); dr = null; }

                MainWindow mw = (MainWindow)Window.GetWindow(this);
                if (intCount > 1)
                {
                    // With no usable date, the first day of the current month is used, as in
                    // btnEditReceivePayment_Click.
                    if (strDate == null || strDate.Length <= 0)
                    {
                        DateTime dtTemp = DateTime.Now;
                        strDate = gFun.FormatDate(dtTemp.AddDays(1 - DateTime.Now.Day));
                    }
                    mw.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_RECEIPT_LIST, -1, strCustID, strAp, strDate);
                }
                else
                {
                    int intOPType;
                    // The receipt opens editable only for users with ReceivePaymentEdit or admin
                    // rights; everyone else gets OPTYPE_SHOW.
                    if (gVar.gUser.ReceivePaymentEdit == 1 || gVar.gUser.IsAdmin == 1) intOPType = OPTYPE_EDIT;
                    else intOPType = OPTYPE_SHOW;
                    mw.OpenTab(sender, e, gConst.MSG_ID_PAYMENT_RECEIPT, intOPType, strRPID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null) { if (!dr.IsClosed) dr.Close(); dr = null; }
            }
        }

        /// <summary>
        /// Same flow as btnAddReceivePayment_Click, for the image shortcut: optional save for users
        /// with edit rights, then a new receipt tab with customer and reference number.
        /// </summary>
        private void imgAddPayment_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string strCustID = null;
            try
            {
                if (gVar.gUser.SbEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    if (NeedSave())
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            if (!Save(sender, false, false, false, false)) return;
                }

                // A null customer is passed through to the new receipt tab.
                if (cboCustomer.SelectedValue != null) strCustID = cboCustomer.SelectedValue.ToString();
                string strAP = null;
                if (gVar.gblnIsInstalledInternationalSW) strAP = txtInvoiceNo.Text;
                else strAP = txtVoucherNo.Text;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PAYMENT_RECEIPT, OPTYPE_ADD, null, strCustID, strAP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Clears the focus flag so later programmatic text changes do not recalculate, then shows
        /// the amount with group separators and AmountDP decimals.
        /// </summary>
        private void txtDepositDeduction_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDepositDeduction = false;
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        /// <summary>
        /// Sets the flag that lets txtDepositDeduction_TextChanged recalculate while the user
        /// types, and removes group separators for plain editing.
        /// </summary>
        private void txtDepositDeduction_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusDepositDeduction = true;
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// The SB and DN buttons share HandlePrint and HandlePrinterSetting and differ only in the
        /// message id passed.
        /// </summary>
        private void btnPrintSB_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, gConst.MSG_ID_SB);
        }

        private void btnPrinterSB_Click(object sender, RoutedEventArgs e)
        {
            HandlePrinterSetting(gConst.MSG_ID_SB);
        }

        private void btnPrinterDN_Click(object sender, RoutedEventArgs e)
        {
            HandlePrinterSetting(gConst.MSG_ID_DN);
        }

        private void btnPrintDN_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, gConst.MSG_ID_DN);
        }

        /// <summary>
        /// Opens the sales detail tab for the goods id held in the image Tag and the selected
        /// customer. With no Tag it returns. With no customer selected, the SelectedValue.ToString
        /// call throws and the catch shows the message.
        /// </summary>
        private void imgViewPriceHistory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((sender as Image).Tag == null) return;
                string strGoodsID = (sender as Image).Tag.ToString();
                if (strGoodsID == null) return;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_SALES_DETAIL, -1, cboCustomer.SelectedValue.ToString(), strGoodsID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtRemark_GotFocus(object sender, RoutedEventArgs e)
        {
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Puts the goods highlighted in the search popup into the row being edited, and does
        /// nothing until a popup row has been selected. If the row already holds the same goods,
        /// the popup just closes. Otherwise AddToCart adds the goods for row serial mintSNPopup. On
        /// success, the grid may get a new blank row and the popup closes; if adding fails, the
        /// popup stays open and scrolls back to its first row.
        /// </summary>
        private void HandleConfirmGoodsPopup()
        {
            string strTagSn;
            int intIndex;
            bool hasGoodsID = false; //為何使用此flat?因為如果已有goodsid的話,反而應該往後進一行

            try
            {
                if (mstrGoodsIDOnListView != null)
                {
                    // The row is found through the serial stored in the current name textbox's
                    // Tag, which txtGoodsName_GotFocus sets up.
                    strTagSn = mtxtCurGoodsName.Tag.ToString();
                    intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, strTagSn);
                    hasGoodsID = !(mcolGoodsChose[intIndex].GoodsID == null);
                    // Ids are compared as integers, so strings such as "07" and "7" count as the
                    // same goods. A non-numeric id throws, and the catch shows the message.
                    if (hasGoodsID && int.Parse(mstrGoodsIDOnListView) == int.Parse(mcolGoodsChose[intIndex].GoodsID))
                    {
                        popSearchGoods.IsOpen = false;
                        // The stored name is restored only when the textbox is blank or already
                        // matches it after trimming; other typed text is left as it is.
                        if (mtxtCurGoodsName.Text.Trim().Length <= 0 || mcolGoodsChose[intIndex].GoodsName.Equals(mtxtCurGoodsName.Text.Trim())) mtxtCurGoodsName.Text = mcolGoodsChose[intIndex].GoodsName;
                        mtxtCurGoodsName.Focus();
                    }
                    else
                    {
                        if (AddToCart(mstrGoodsIDOnListView, 1, false, 1, true, true, null, true, mintSNPopup, null))
                        {
                            //如果原來的一行是空白行,那加入不增一行,若原來就有資料那麼此時要加一空白行
                            if (!hasGoodsID && mcolGoodsChose[mcolGoodsChose.Count - 1].GoodsID != null)
                            {
                                // The index of the row whose serial equals mintSN is read before
                                // mintSN is handed by ref to AddEmptyGoodsItem. Focus then moves
                                // to that row's txtQty cell.
                                intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, mintSN.ToString());
                                sysFun.AddEmptyGoodsItem(mcolGoodsChose, ref mintSN, gConst.DOC_CATEGORY_SALES, txtTotalRows, 1, mblnIsReturn);
                                sysFun.FocusTextBoxOnGrid(grd, intIndex, "txtQty");
                            }
                            else
                            {
                                mtxtCurGoodsName.Focus();
                            }

                            // Row numbers are renumbered after any add so the visible sequence
                            // stays continuous.
                            sysFun.UpdateAllRowNo(mcolGoodsChose);
                            //最後清空lsv綁定
                            lsvSearchGoods.ItemsSource = null;
                            popSearchGoods.IsOpen = false;
                        }
                        else
                        {
                            // On failure the list stays open for another choice, scrolled back to
                            // its first row.
                            popSearchGoods.IsOpen = true;
                            GridClass.ListViewScrollIntoRow(lsvSearchGoods, 0, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grdPopup_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        private void grdPopup_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void grdPopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hands popup keyboard navigation to GridClass, together with the popup and the current
        /// name textbox so focus can move back to it.
        /// </summary>
        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GridClass.ListViewPreviewKeyDown(lsvSearchGoods, popSearchGoods, mtxtCurGoodsName, e);
        }


        /// <summary>
        /// Key handling in the goods name box is ignored until IsValidCSAndExRate passes. The row
        /// index comes from the textbox Tag, and GridClass gets the popup, list and paging fields
        /// so it can run the search.
        /// </summary>
        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsValidCSAndExRate()) return;
            int intIndex = sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            GridClass.HandletxtGoodsNamePreviewDown(sender, e, grd, intIndex, popSearchGoods, lsvSearchGoods, spResult, txtCurPage, txtTotalPage, txtTotalRecords, false);
        }

        private void btnShowPopup_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Double-click and Return (lsv_KeyDown) both confirm through HandleConfirmGoodsPopup.
        /// </summary>
        private void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HandleConfirmGoodsPopup();
        }

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the highlighted goods id; HandleConfirmGoodsPopup reads it on confirm.
            mstrGoodsIDOnListView = GridClass.lsv_SelectionChanged(sender);
        }
        private void txtDepositDeduction_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing by the user, while the focus flag is set, triggers the recalculation.
            // Reformatting done in LostFocus does not.
            if (!mblnFocusDepositDeduction) return;
            ShowAmountReceived(mintOPType);
        }

        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the customer list on demand from the context menu.
            LoadCustomers(true, true);
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Leaves the wheel event marked as not handled so the other handlers on its route
            // still receive it.
            e.Handled = false;
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The page scrolls with the wheel only while the popup and every dropdown are closed,
            // so the wheel over an open list scrolls that list instead of the page.
            if (!popSearchGoods.IsOpen && !IsDropDownOpen()) sysFun.ScrollViewerPreviewMouseWheel(sender, e);
        }

        /// <summary>
        /// 檢測是否有任一下拉框被打開了
        /// </summary>
        private bool IsDropDownOpen()
        {
            // Returns true at the first of the twelve listed ComboBoxes whose dropdown is open,
            // and false when none are open. A ComboBox added to the form has to be added here, or
            // the page will scroll under its open list.
            bool blnResult = false;
            try
            {
                if (cboCustomer.IsDropDownOpen) return true;
                if (cboSales.IsDropDownOpen) return true;
                if (cboDeliveryWay.IsDropDownOpen) return true;
                if (cboDeliveryStatus.IsDropDownOpen) return true;
                if (cboHour.IsDropDownOpen) return true;
                if (cboMinute.IsDropDownOpen) return true;
                if (cboSecond.IsDropDownOpen) return true;
                if (cboCustomerAddr.IsDropDownOpen) return true;
                if (cboCustomerContact.IsDropDownOpen) return true;
                if (cboPaymentTerms.IsDropDownOpen) return true;
                if (cboRoute.IsDropDownOpen) return true;
                if (cboPaymentMode.IsDropDownOpen) return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the goods picture through GridClass, passing the popup, list, current search
            // text and paging fields.
            GridClass.ShowPic(sender as Image, popSearchGoods, lsvSearchGoods, mtxtCurGoodsName.Text, txtCurPage, txtTotalPage, txtTotalRecords);
        }

        private void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) HandleConfirmGoodsPopup();
        }

        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = true;
            // Records which goods-name textbox the popup is serving and its row serial from Tag,
            // or -1 when there is no Tag. Confirm and paging read these fields. A non-numeric Tag
            // makes int.Parse throw here, with no catch.
            mtxtCurGoodsName = sender as TextBox;

            if ((sender as TextBox).Tag != null)
                mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            else
                mintSNPopup = -1;
            GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFoucusGoodsName = false;
        }

        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passes the clicked row's serial from the image Tag, and mintSN by ref, to
            // sysFun.InsertRow, along with the txtQty column name and the txtTotalRows counter.
            sysFun.InsertRow(grd, mcolGoodsChose, (sender as Image).Tag.ToString(), ref mintSN, gConst.DOC_CATEGORY_SALES, "txtQty", txtTotalRows, "1");
        }     

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Grid key navigation is skipped while the popup is open, so arrow keys stay with
                // the popup list.
                if (!popSearchGoods.IsOpen)
                    GridClass.HandleGridPreviewKeyDown(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            popSearchGoods.IsOpen = false;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Passes fixed flag values to Save; the payment handlers call Save with all flags
            // false.
            Save(sender, true, true, false, true);
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Paging code 2 moves to the previous page and 3 to the next, both using the current
            // goods-name text as the search term.
            GridClass.ListViewPaging(2, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GridClass.ListViewPaging(3, sender, lsvSearchGoods, txtCurPage, txtTotalPage, txtTotalRecords, mtxtCurGoodsName.Text);
        }

        /// <summary>
        /// Runs on the thread that BeginInvoke started, but posts the inventory read to the UI
        /// dispatcher because it changes mcolGoodsChose, which the UI thread also edits. The
        /// running flag is cleared inside the posted lambda, so no new read starts until this one
        /// has finished on the UI thread.
        /// </summary>
        private void DoBackgroudWork()
        {
            try
            {
                ThreadDelegate uiUpdater = () =>
                {
                    InventoryClass.ReadAllInventoryForChoseGoods(mcolGoodsChose, false, null, null);
                    mblnIsThreadRunning = false;
                };
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, uiUpdater);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnReceivePayment_Click(object sender, RoutedEventArgs e)
        {
            //流程：
            //1.view或edit單據
            //2.查詢此單據的receivepayment,如果沒有那加入receivepayment列表時選擇單筆表,如果已存在那隻開啟receivepayment列表
            //3.在receivepayment列表時顯示此單據的金額情況,
            string strSql;
            string strPayRec = null;
            string strCustSp = null;
            int intOpType = -1;
            try
            {
                // The receipt lookup result is cached in mResultRP on the first click. Later
                // clicks reuse it, even if a receipt has been created since then.
                if (mResultRP == null)
                {
                    mResultRP = new ResultClass();
                    // Matches receipts whose from_doc_type is either DOC_TYPE_SB or DOC_TYPE_SR
                    // and whose from_doc_id is mstrSBID.
                    strSql = "select receipt_id from receipt where owner_id=" + gVar.gstrOwnerID + " and from_doc_type in (" + gConst.DOC_TYPE_SB + "," + gConst.DOC_TYPE_SR + ") and from_doc_id=" + mstrSBID;
                    mResultRP = MysqlClass.GetOneValue(strSql);
                }
                if (cboCustomer.SelectedValue != null) strCustSp = cboCustomer.SelectedValue.ToString();
                // FOUND opens that receipt for editing, NOT_FOUND opens a new one, and ERROR opens
                // nothing. Any other code opens the tab with operation type -1 and no receipt id.
                switch (mResultRP.Code)
                {
                    case gConst.RESULT_CODE_FOUND: //exist,show receivepayment list
                        intOpType = OPTYPE_EDIT;
                        strPayRec = mResultRP.Result;
                        break;
                    case gConst.RESULT_CODE_NOT_FOUND: //not exist,add a new receivepayment record
                        intOpType = OPTYPE_ADD;
                        break;
                    case gConst.RESULT_CODE_ERROR: //some error
                        return;
                    default:
                        break;
                }
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, gConst.MSG_ID_PAYMENT_RECEIPT, intOpType, strPayRec, strCustSp, mstrSBID);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing in the customer box opens its dropdown so the matching entries are visible.
            if (!(sender as ComboBox).IsDropDownOpen)
                (sender as ComboBox).IsDropDownOpen = true;
        }

        private void scrMain_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// 顯示AmountReceived
        /// </summary>		
        private void ShowAmountReceived(int intOPType, bool blnRefreshDeposit = false, bool blnRefreshAmountReceived = false)
        {
            // Works out total paid and balance due, choosing the case from the field mintOPType
            // rather than the intOPType parameter. ADD uses this payment alone. ADD_FROM_VO adds
            // the deposit deduction to this payment. Otherwise it uses the stored totals from the
            // database, after optional reloads. For example, under ADD_FROM_VO, a total of 1000,
            // this payment 300 and deduction 200 give paid 500 and balance 500.
            string strTemp;
            decimal decAmount, decAmountReceived=0;
            decimal decDepositDeduction = 0;
            try
            {
                if (txtThisPayment == null) return;
                strTemp = txtTotalAmountAfterDiscount.Text;
                // A blank total counts as zero instead of making decimal.Parse throw.
                if (strTemp.Length <= 0) strTemp = "0";
                decAmount = decimal.Parse(strTemp);
                if (mintOPType == OPTYPE_ADD)
                {
                    strTemp = txtThisPayment.Text;
                    if (strTemp.Length <= 0) strTemp = "0";
                    decAmountReceived = decimal.Parse(strTemp);
                }
                else if (mintOPType == OPTYPE_ADD_FROM_VO)
                {
                    strTemp = txtThisPayment.Text;
                    if (strTemp.Length <= 0) strTemp = "0";
                    decimal decTemp = decimal.Parse(strTemp);
                    // When blnRefreshDeposit is set, the deposit for mstrSOID is reloaded before
                    // the deduction textbox is read.
                    if (blnRefreshDeposit) LoadDepositFromDB(mstrSOID);
                    if (txtDepositDeduction.Text.Trim().Length > 0) decDepositDeduction = decimal.Parse(txtDepositDeduction.Text.Trim());
                    else decDepositDeduction = 0;
                    decAmountReceived = decTemp + decDepositDeduction;
                }
                else
                {
                    if (blnRefreshDeposit) LoadDepositFromDB(mstrSOID);
                    if (blnRefreshAmountReceived)
                    {
                        // Both stored totals for this document are reloaded before the case below
                        // reads them.
                        GetAmountReceivedFromDB(mstrSBID);
                        GetTotalPaidExceptDepositDeduction(mstrSBID);
                    }
                    // When IsValidSOID passes, the deduction comes from the editable textbox and
                    // is added to the paid total that excludes deductions; otherwise
                    // mdecTotalAmountReceived is used as it stands.
                    if (IsValidSOID())
                    {
                        if (txtDepositDeduction.Text.Trim().Length > 0) decDepositDeduction = decimal.Parse(txtDepositDeduction.Text.Trim());
                        else decDepositDeduction = 0;
                        decAmountReceived = mdecTotalPaidExceptDepositDeduction + decDepositDeduction;
                    }
                    else
                        decAmountReceived = mdecTotalAmountReceived;
                }
                // Both results are formatted with group separators and AmountDP decimals.
                txtTotalPaid.Text = gFun.Thousands(decAmountReceived, gVar.SysPara.AmountDP);
                txtBalanceDue.Text = gFun.Thousands(decAmount - decAmountReceived, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the picked expiration date from the DatePicker into the goods collection.
            sysFun.UpdateDisplayedExpirationToColGoodsChose((sender as DatePicker), mcolGoodsChose);
        }

        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, and only when the GS1 DataBar expanded composite setting is on, the
            // scanned text is parsed as GS1. Blank text is ignored. A null parse result changes
            // nothing; otherwise batch number and expiration are updated for the row whose serial
            // is in Tag.
            if (e.Key == Key.Return && gVar.SysPara.enabled_gs1_databar_expanded_composite)
            {
                string scanner_code = (sender as TextBox).Text.Trim();
                if (scanner_code.Length <= 0) return;
                GS1Class g = sysFun.ParseGS1(scanner_code);
                if (g != null) sysFun.UpdateBatchNoAndExpiration(mcolGoodsChose, g, (sender as TextBox).Tag.ToString());
            }
        }

        private void chkShowInventory_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the inventory and batch columns, saves the choice, then starts a
                // background inventory read for the rows already chosen.
                SetVisibleInventory();
                SetVisibleBatchNo();
                SaveINIShowInventory(1);
                BeginThreadDelegateReadInventory();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboIsTaxInclusive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during first load. mintIsTaxInclusive must be set before the real prices are
            // recalculated from the displayed prices, because the new value is passed in; totals
            // are updated last.
            if (mblnFirstTimeLoad) return;
            if (cboIsTaxInclusive.SelectedValue != null)
            {
                mintIsTaxInclusive = int.Parse(cboIsTaxInclusive.SelectedValue.ToString());
                SetVisibleSubtotal();
                DispalyedPriceClass.UpdateAllRealDataFromDisplayedData(mcolGoodsChose, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal(false);
            }
        }

        private void SaveINIShowInventory(int intValue)
        {
            // The preference is saved only for new documents (ADD or ADD_FROM_VO), so viewing or
            // editing an existing one leaves it unchanged.
            if (mintOPType == OPTYPE_ADD || mintOPType == OPTYPE_ADD_FROM_VO)
                sysFun.WriteIniByMsgIDAndUser(gConst.MSG_ID_SB, "SHOW_INVENTORY", intValue.ToString());
        }

        private void uc_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void chkShowInventory_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves 0 and hides the inventory and batch columns. Unlike the checked handler,
                // it starts no inventory read.
                SaveINIShowInventory(0);
                SetVisibleInventory();
                SetVisibleBatchNo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtOff_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only runs while mblnFocusDiscRate is set, so programmatic updates do not loop.
                // It passes whether chkSynDiscountRate is checked, then recalculates totals.
                if (!mblnFocusDiscRate) return;
                DispalyedPriceClass.txtOff_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDiscountRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Uses the same focus gate and update order as txtOff_TextChanged, for the
                // discount rate field.
                if (!mblnFocusDiscRate) return;
                DispalyedPriceClass.txtDiscountRate_TextChanged(sender, ref mcolGoodsChose, chkSynDiscountRate.IsChecked == true, mintIsTaxInclusive, gConst.DOC_CATEGORY_SALES);
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtTaxRate_KeyDown(object sender, KeyEventArgs e)
        {
            // e.Handled takes the result of AllowTextBoxDecimal, called with TaxRateDP, so a true
            // result stops the key from reaching the textbox.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.TaxRateDP, false);
        }
    }
}
