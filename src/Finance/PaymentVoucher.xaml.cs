/*
 * Lets the user record a payment to one supplier against that supplier's documents in the pi
 * table, then writes it to payment_bill, money_io and make_payment_vs_receive_items inside one
 * transaction. ReceiveData must be called after construction to set the mode (add, edit or view);
 * it loads the voucher and its linked rows, then sets permissions, visibility and enabled state
 * from mintOPType and the mintFromDocType read by LoadPayment. The grid is bound to mcolChose, and
 * edits keep SN numbering, the total, and the actual-pay box in step through UpdateSN and
 * UpdateTotal. In edit mode, saved rows the user drops go into mcolRemoved, so Save can delete
 * their link rows and have their amount paid recalculated. Save calls SavePayment, then UpdatePO
 * or SaveRIPayment, then UpdatePurchaseAmountPaid, and commits or rolls back in its finally block;
 * an MD5 fingerprint from GetFlagForNeedSave detects unsaved edits before printing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace seltalor.Finance 
{
    public partial class PaymentVoucher : UserControl
    {
        /// <summary>
        /// Rows shown in the grid, which is bound to this collection. SN runs from 1 to Count in
        /// order. Appends continue the numbering, and UpdateSN renumbers after a removal, so one SN
        /// matches one row when imgRemove looks it up.
        /// </summary>
        private ObservableCollection<MyClass.DocPaymentClass> mcolChose=new ObservableCollection<MyClass.DocPaymentClass>();
        /// <summary>
        /// Edit mode only: rows removed from the grid that already have a saved link row
        /// (RowIDOfVSDoc). SaveRIPayment deletes those link rows, and GetAllPIID adds their PIIDs
        /// so their amount paid is recalculated. Entries are kept unique by RowIDOfVSDoc through
        /// ExistDocInRemoveList and cleared after a successful edit save.
        /// </summary>
        private ObservableCollection<MyClass.DocPaymentClass> mcolRemoved = new ObservableCollection<MyClass.DocPaymentClass>();
        private ObservableCollection<MyClass.DocPaymentClass> mcolOringal = new ObservableCollection<MyClass.DocPaymentClass>();
        /// <summary>
        /// Supplier list bound to cboSupplier, filled by LoadCS from the shared cache. An empty
        /// list makes the key and mouse handlers reload before searching.
        /// </summary>
        private ObservableCollection<MyClass.CSClass> mcolSuppliers = new ObservableCollection<MyClass.CSClass>();
        /// <summary>
        /// Id of the payment being edited or viewed, set by ReceiveData. In add mode it stays null
        /// until HandlePrint saves and reads the newest id back through GetLatestIDAfterAddNew.
        /// </summary>
        private string mstrPaymentID;
        /// <summary>
        /// Stays -1 until ReceiveData stores the operation type. Nearly every branch in this
        /// control reads it, so ReceiveData sets it before doing anything else.
        /// </summary>
        private int mintOPType = -1; 
        /// <summary>
        /// Source document type from payment_bill.from_doc_type, read by LoadPayment; -1 for a new
        /// payment. A value above zero hides the per-row remove buttons and picks the doc type used
        /// to join link rows. The PO deposit value switches saving to UpdatePO and hides the grid.
        /// </summary>
        private int mintFromDocType = -1;
        /// <summary>
        /// Id of the source document, paired with mintFromDocType. It is used to look up the PO or
        /// pi number for display, to update the PO deposit, and to collect the PO's PIIDs.
        /// </summary>
        private int mintFromDocID = -1;
        /// <summary>
        /// Row id of the money_io entry that belongs to the loaded payment. SavePayment's edit
        /// branch updates money_io by this id alone, so it must be loaded by LoadPayment before an
        /// edit save.
        /// </summary>
        private string mstrRowIDMoneyIO;
        /// <summary>
        /// True until the first Loaded event. While it is set, the checkbox, payment-text and date
        /// handlers do nothing, and UpdateTotal leaves the actual-pay box alone. This stops changes
        /// made during setup from acting as user edits.
        /// </summary>
        private bool mblnFirstTimeLoading = true;
        /// <summary>
        /// Cache for GetAllPIIDOfPO, filled on first use and reused for the life of the control.
        /// </summary>
        private string mstrAllPIID;
        private DateTime mDateTimePayment;
        /// <summary>
        /// Tags for LoadReceiveItems. Search replaces the rows with the supplier's documents in the
        /// date range. Add appends the documents whose number matches the keyword. Edit reloads the
        /// rows already linked to the saved payment.
        /// </summary>
        private const int TAG_SEARCH = 1;
        private const int TAG_ADD = 2;
        private const int TAG_EDIT = 3;
        /// <summary>
        /// MD5 fingerprints from GetFlagForNeedSave. The old one is taken after loading or saving,
        /// and the new one when checking; NeedSave reports a difference as unsaved changes.
        /// </summary>
        private string mstrOldFlagSave;
        private string mstrNewFlagSave;
        /// <summary>
        /// Set while a payment cell has focus, so txtPayment_TextChanged recomputes totals only for
        /// typing and not for text set from code, such as when the rows are filled.
        /// </summary>
        private bool mblnGotFocusPayment = false;
        /// <summary>
        /// True while either date picker has focus. A date change then switches the range type to
        /// custom, and cboDateRangeType_SelectionChanged skips recomputing the dates, so the date
        /// the user picked is kept.
        /// </summary>
        private bool mblnGotFocusDate = false;
        /// <summary>
        /// True while the supplier combo has focus. cboSupplier_SelectionChanged acts only then, so
        /// SelectedValue assignments from ReceiveData, LoadPayment and CheckIfNeedReloadCS do not
        /// reload rows or ask questions.
        /// </summary>
        private bool mblnFocusCS = false;
        /// <summary>
        /// Last key event on the supplier combo, replayed by the mouse-down handler to repeat a
        /// search typed before the dropdown was clicked.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchSupplier =null;
        private MyClass.CSClass moCS = null;
        /// <summary>
        /// Currency of the current supplier or of the loaded document. HandleCurrency or
        /// SetCurrencyOfDocByDr fills it. Its symbol is copied onto every row and label, and Save
        /// rejects an ExRate of zero when multi-currency purchasing is on.
        /// </summary>
        MyClass.CurrencyClass moCSCurreny = new MyClass.CurrencyClass();

        /// <summary>
        /// Returns null for a new voucher until it has been saved through HandlePrint.
        /// </summary>
        public string GetPaymentID()
        {
            return mstrPaymentID;
        }
        public int GetOPType()
        {
            return mintOPType;
        }
        /// <summary>
        /// InitializeComponent must run before InitCtrls, because InitCtrls fills named controls.
        /// Any failure is shown in a message box, and the control may be left half set up.
        /// </summary>
        public PaymentVoucher()
        {
            try
            {
                this.InitializeComponent();
                this.InitVar();
                this.InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Context-menu refresh: reloads suppliers from the database (second argument true) with a
        /// wait cursor, instead of reusing the cached list.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            this.LoadCS(true, true);
        }
        private void InitVar()
        {
            try
            {
                // Clears the shared flag that Save sets to true after every successful commit, so
                // payment queries refresh only after a new save.
                MyClass.gVar.NeedRefreshMakePaymentQuery = false;
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        private void InitCtrls()
        {
            try
            {
                // Both row collections start empty; ReceiveData fills them for edit and view.
                mcolChose.Clear();
                mcolRemoved.Clear();
                MyClass.gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                MyClass.sysFun.cboLoadYearAccountPeriod(cboYear);
                MyClass.sysFun.cboLoadMoth(cboMonth);
                // Account period defaults to the current year and month. The month value is the
                // unpadded number (for example "3"), which Save pads to two digits.
                cboYear.SelectedValue = MyClass.gFun.GetCurYear();
                cboMonth.SelectedValue = DateTime.Now.Month.ToString();
                this.dateVoucher.SelectedDate = DateTime.Now;
                // Setting ItemsSource to null first forces the grid to rebind to mcolChose.
                grd.ItemsSource = null;
                grd.ItemsSource = mcolChose;

                MyClass.sysFun.cboLoadDateRangeForStatement(cboDateRangeType, 1);
                // Reads this user's saved date-range choice for the module, defaulting to the
                // 7-day type. A stored value that is not a number makes int.Parse throw, and the
                // catch below shows it.
                int intDateRangeType = int.Parse(MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "DATE_RANGE_TYPE", MyClass.gConst.DATE_RANGE_TYPE_7DAYS.ToString()));
                cboDateRangeType.SelectedValue = intDateRangeType.ToString();
                // If the saved type is not among the combo's items, SelectedValue stays null, so
                // both the combo and the local value fall back to 7 days.
                if (cboDateRangeType.SelectedValue == null)
                {
                    cboDateRangeType.SelectedValue = (MyClass.gConst.DATE_RANGE_TYPE_7DAYS);
                    intDateRangeType = (MyClass.gConst.DATE_RANGE_TYPE_7DAYS);
                }
                // A custom range has no stored dates, so the pickers get this month's range while
                // the combo still shows custom.
                if (intDateRangeType == (MyClass.gConst.DATE_RANGE_TYPE_CUSTOM))
                {
                    intDateRangeType = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                }
                MyClass.sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, intDateRangeType, dateFrom, dateTo);
                MyClass.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "PAYMENT_MODE", false, false);
                txtAccountsPayable.Text = null;
                // The pay-in-full default comes from the ini key DEF_PAY_FULL_PAYMENT, with "1"
                // (checked) when the key is missing. LoadReceiveItems reads the checkbox to decide
                // each new row's starting payment.
                if (int.Parse(MyClass.sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "DEF_PAY_FULL_PAYMENT", "1")) == 1)
                {
                    this.chkPayInFull.IsChecked = true;
                }
                else
                {
                    this.chkPayInFull.IsChecked = false;
                }

                this.txtPrimary.Text = MyClass.gVar.PrimaryCurrency.CurrencyCode;
                // mintOPType is still -1 here; HandleCurrency calls SetVisibleCurrency again once
                // the supplier's currency is known.
                MyClass.CurrencyClass.SetVisibleCurrency(mintOPType, MyClass.gConst.DOC_CATEGORY_PURCHASE, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboSupplier, moCSCurreny );
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sums Payment over all rows, skipping empty or non-numeric values, then writes the row
        /// count and the formatted total. Example: payments "-100", "abc", "-50.5" give a total of
        /// -150.5, shown with AmountDP decimals and group separators. A failed parse is caught and
        /// leaves the totals as they were.
        /// </summary>
        private void UpdateTotal()
        {
            int i;
            decimal decTotal = 0;
            try
            {
                // The old total is read before it is overwritten, so the actual-pay box is changed
                // only when the sum really changes.
                decimal decTotalOld = decimal.Parse(txtTotalPayment.Text);
                for (i = 0; i < mcolChose.Count; i++)
                {
                    if (mcolChose[i].Payment != null && mcolChose[i].Payment.Length > 0 && MyClass.gFun.IsDecimal(mcolChose[i].Payment))
                    {
                        decTotal += decimal.Parse(mcolChose[i].Payment);
                    }
                }
                this.txtTotalRows.Text = mcolChose.Count.ToString();
                this.txtTotalPayment.Text = MyClass.gFun.Thousands(decTotal, MyClass.gVar.SysPara.AmountDP);
                // After first load, a new total replaces the actual pay. A manual actual pay
                // therefore survives recalculations that leave the total unchanged, but is
                // overwritten once any row's payment changes the sum.
                if (!mblnFirstTimeLoading && decTotal != decTotalOld)
                {
                    this.txtActualPay.Text = txtTotalPayment.Text;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }  
        /// <summary>
        /// Fills mcolChose from the pi table for the selected supplier. The amounts come back
        /// already formatted by MySQL FORMAT with AmountDP decimals and the app's locale, so they
        /// are display strings. balance_due is round(total) minus round(paid); for example, total
        /// 500 and paid 200 give "300.00" with two decimals.
        /// </summary>
        private void LoadReceiveItems(int intTag, string strPaymentID=null, bool blnNeedCloseCnn=false)
        {
            string strSql, strSupplierID, strKeywords;
            MySqlDataReader dr = null;
            bool blnCanAdd;
            bool blnAddSuccesss = false;

            try
            {
                // No supplier chosen: nothing is loaded and the grid is left as it is.
                if (cboSupplier.SelectedValue == null) return;
                strSupplierID = cboSupplier.SelectedValue.ToString();
                // Save and LoadPayment also call CloseCnn before working on the shared connection;
                // here the caller decides.
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                // Only Add appends; search and edit loads start from an empty grid.
                if (intTag != TAG_ADD)
                {
                    mcolChose.Clear();
                }
                strSql = "select distinct pi.piid,pi.voucher_date,is_return,DATE_FORMAT(pi.voucher_date, '%Y-%m-%d') as voucher_date_new,pi.voucher_no as doc_no  " +
                    ",FORMAT(pi.total_amount," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as total_amount_new " +
                    ",FORMAT(pi.amount_paid," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as amount_paid_new " +
                    ",FORMAT(round(pi.total_amount," + MyClass.gVar.SysPara.AmountDP.ToString() + ")-round(pi.amount_paid," + MyClass.gVar.SysPara.AmountDP.ToString() + ")," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as balance_due";

                // Only edit mode reads saved payments and link-row ids from the join. The other
                // modes return a constant 0 and an empty id, so every mode reads the same column
                // names.
                if (intTag == TAG_EDIT)
                {
                    strSql += ",FORMAT(make_payment_vs_receive_items.payment," + MyClass.gVar.SysPara.AmountDP.ToString() + "," + MyClass.gFun.GetMySQLLocale() + ") as payment_new,make_payment_vs_receive_items.row_id as row_id_for_vs_receive_items";
                }
                else
                {
                    strSql += ", 0 as payment_new,'' as row_id_for_vs_receive_items";
                }

                strSql += " from pi  ";
                if (intTag == TAG_EDIT)
                {
                    // The link rows are matched by the payment's source doc type, or by
                    // DOC_TYPE_MAKE_PAYMENT when the payment has no source. SaveRIPayment writes
                    // new links with DOC_TYPE_MAKE_PAYMENT.
                    strSql += " inner join make_payment_vs_receive_items  on make_payment_vs_receive_items.piid=pi.piid and make_payment_vs_receive_items.from_doc_type_id=";
                    if (mintFromDocType > 0)
                    {
                        strSql += mintFromDocType.ToString();
                    }
                    else
                    {
                        strSql += MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString();
                    }
                }
                strSql += " where pi.supplier_id=" + strSupplierID + " and pi.owner_id=" + MyClass.gVar.gstrOwnerID;
                if (intTag == TAG_EDIT)
                {
                    strSql += " and make_payment_vs_receive_items.payment_id=" + strPaymentID;
                }
                else if (intTag == TAG_ADD)
                {
                    // The keyword is trimmed and lowercased before being used in a LIKE match on
                    // voucher_no; SqlLike builds the pattern.
                    strKeywords = txtKeywords.Text.Trim().ToLower();
                    if (strKeywords.Length > 0)
                    {
                        strSql += " and pi.voucher_no like " + MyClass.gFun.SqlLike(strKeywords);
                    }
                }
                else
                {
                    // A search uses the date pickers as inclusive bounds. A bound that is left
                    // empty is not applied.
                    if (dateFrom.SelectedDate != null)
                    {
                        strSql += " and pi.voucher_date>=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDateTime((System.DateTime)dateFrom.SelectedDate, false, true));
                    }
                    if (dateTo.SelectedDate != null)
                    {
                        strSql += " and pi.voucher_date<=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDateTime((System.DateTime)dateTo.SelectedDate, true, false));
                    }
                }
                // New payments offer only documents with something left to pay, judged on absolute
                // values so that negative (return) documents qualify. Example: total -80, paid -30
                // gives 80-30=50 and is included; a document with total 100 and paid 100 is left
                // out.
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    strSql += " and (abs(pi.total_amount)-abs(pi.amount_paid))>0";
                }
                strSql += " order by pi.voucher_date asc ";
                dr = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                // Numbering continues after the rows already shown, so appended rows follow the
                // existing SNs.
                int intNextSN = mcolChose.Count;
                while (dr.Read())
                {
                    blnCanAdd = true;
                    // Becomes true as soon as any row is read, even a duplicate that is skipped.
                    // The "nothing found" message therefore appears only when the query itself
                    // returned no rows.
                    if (!blnAddSuccesss)
                    {
                        blnAddSuccesss = true;
                    }
                    // In add mode a document already in the grid is not added again; ExistPIID
                    // compares the ids as integers.
                    if (intTag == TAG_ADD && ExistPIID(dr["piid"].ToString()))
                    {
                        blnCanAdd = false;
                    }
                    if (blnCanAdd)
                    {
                        intNextSN++;
                        MyClass.DocPaymentClass oClass = new MyClass.DocPaymentClass();
                        oClass.SN = intNextSN;
                        // Converts the yyyy-mm-dd string back to a date and shows it in the local
                        // short date format.
                        oClass.Date = MyClass.gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                        oClass.DocNo = dr["doc_no"].ToString();
                        oClass.PIID = dr["piid"].ToString();
                        oClass.IsReturn = int.Parse(dr["is_return"].ToString());
                        // Only rows loaded from a saved payment carry a link-row id. SaveRIPayment
                        // updates rows that have one and inserts rows that do not.
                        if (intTag == TAG_EDIT)
                        {
                            oClass.RowIDOfVSDoc = dr["row_id_for_vs_receive_items"].ToString();
                        }
                        else
                        {
                            oClass.RowIDOfVSDoc = null;
                        }
                        oClass.Amount = dr["total_amount_new"].ToString();
                        oClass.Paid = dr["amount_paid_new"].ToString();
                        oClass.BalanceDue = dr["balance_due"].ToString();
                        // Starting payment: edit mode shows the saved amount; otherwise the full
                        // balance due when pay-in-full is checked, else "0".
                        if (intTag == TAG_EDIT)
                        {
                            oClass.Payment = dr["payment_new"].ToString();
                        }
                        else if (chkPayInFull.IsChecked == true)
                        {
                            oClass.Payment = oClass.BalanceDue;
                        }
                        else
                        {
                            oClass.Payment = "0";
                        }
                        // In view mode rows are read-only, and the remove button is hidden with
                        // them (see the IsVisibleRemoveBtn branch).
                        if (mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                        {
                            oClass.IsEnabled = false;
                        }
                        else
                        {
                            oClass.IsEnabled = true;
                        }
                        if (intTag == TAG_EDIT)
                        {
                            oClass.IsNewAdded = false;
                        }
                        else
                        {
                            oClass.IsNewAdded = true;
                        }
                        // Payments created from another document cannot have rows removed.
                        if (mintFromDocType > 0)
                        {
                            oClass.IsVisibleRemoveBtn = false;
                        }
                        else
                        {
                            oClass.IsVisibleRemoveBtn = oClass.IsEnabled;
                        }
                        // Rows take the symbol of the currency that is current when they are
                        // loaded; HandleCurrency updates existing rows when the currency changes.
                        oClass.CurrencySymbol = moCSCurreny.CurrencySymbol;
                        mcolChose.Add(oClass);
                    }
                }
                // An add that finds nothing shows a message and returns before the rebind and
                // total update. The finally block still selects the keyword text.
                if (intTag == TAG_ADD)
                {
                    if (blnAddSuccesss == false)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30239")); //没有符合的数据被找到。
                        return;
                    }
                }
                // Reassigned to the same collection, so the grid shows the new contents.
                grd.ItemsSource = mcolChose;
                UpdateTotal();
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // The reader must be closed, because the shared MySQL connection can hold only one
                // open reader at a time.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                }
                // Selecting the keyword lets the next typed number replace it, for adding several
                // documents one after another.
                if (intTag == TAG_ADD)
                {
                    txtKeywords.SelectAll();
                }
            }
        }

        private void cboSupplier_GotFocus(object sender, RoutedEventArgs e)
        {
            // Marks a user interaction, so cboSupplier_SelectionChanged acts on the change.
            mblnFocusCS = true;
        }

        private void cboSupplier_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnFocusCS = false;
        }
        /// <summary>
        /// Loads a saved payment's header into the form: the payment_bill row joined with its
        /// money_io row, plus currency columns when multi-currency purchasing is on. It then reads
        /// the money_io row again for its row id and remark. Last it loads the supplier list and
        /// selects the payment's supplier, reloading from the database if that supplier is not in
        /// the cached list.
        /// </summary>
        private void LoadPayment(string strPaymentID, bool blnNeedCloseCnn = true)
        {
            string strSql, strSupplierID=null;
            MySqlDataReader dr = null;
            try
            {
                if (blnNeedCloseCnn)
                {
                    MyClass.MysqlClass.CloseCnn();
                }
                // A null or empty id skips both queries. The supplier list is still loaded and the
                // selection set to null.
                if (strPaymentID != null && strPaymentID.Length > 0)
                {
                    strSql = "select payment_bill.*,money_io.remark as desc_new,payment_bill.ex_rate as ex_rate_new ";
                    if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSql += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                    }
                    strSql += " from payment_bill  inner join money_io on money_io.voucher_id=payment_bill.payment_id and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString();
                    if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        strSql += " left join currency on currency.row_id=payment_bill.currency_id ";
                    }
                    strSql += " where payment_bill.payment_id=" + strPaymentID;
                    dr = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                    DateTime datePayment;
                    if (dr.Read())
                    {
                        // These two fields drive later behaviour: SetVisible, SetEnable,
                        // ShowFromDocType, Save and LoadReceiveItems all branch on them.
                        mintFromDocType = int.Parse(dr["from_doc_type"].ToString());
                        mintFromDocID = int.Parse(dr["from_doc_id"].ToString());
                        // voucher_date supplies the date picker and the hour, minute and second
                        // combos; account_period (loaded next) supplies only its year and month.
                        datePayment = Convert.ToDateTime(dr["voucher_date"]);
                        MyClass.gFun.ShowTime(cboHour, cboMinute, cboSecond, datePayment);
                        dateVoucher.SelectedDate = datePayment;
                        datePayment = Convert.ToDateTime(dr["account_period"]);
                        cboYear.SelectedValue = datePayment.Year.ToString();
                        cboMonth.SelectedValue = datePayment.Month.ToString();
                        txtVoucherNo.Text = dr["voucher_no"].ToString();
                        strSupplierID = dr["supplier_id"].ToString();
                        // The stored total is shown as the actual pay, with group separators and
                        // AmountDP decimals.
                        txtActualPay.Text = MyClass.gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), MyClass.gVar.SysPara.AmountDP);
                        cboPaymentMode.SelectedValue = dr["payment_mode_id"].ToString();
                        cboPayer.SelectedValue = dr["payer_id"].ToString();
                        if (!(dr["desc_new"] is System.DBNull))
                        {
                            txtDesc.Text = dr["desc_new"].ToString();
                        }
                        // Takes the document's own currency and rate from this row into
                        // moCSCurreny, so editing keeps the saved currency instead of the
                        // supplier's default.
                        MyClass.CurrencyClass.SetCurrencyOfDocByDr(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, dr, moCSCurreny);
                    }
                    // Closed before the second command, because the connection cannot run a new
                    // reader while this one is open.
                    if (dr != null)
                    {
                        if (!dr.IsClosed)
                        {
                            dr.Close();
                        }
                        dr = null;
                    }
                    // Cleared first, so a missing money_io row leaves it null instead of the id of
                    // a payment loaded earlier.
                    mstrRowIDMoneyIO = null;
                    strSql = "select row_id,remark,voucher_date  from money_io  where owner_id = " + MyClass.gVar.gstrOwnerID + " and voucher_type_id=" + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString() + " and voucher_id=" + strPaymentID;
                    dr = new MySqlCommand(strSql, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                    if (dr.Read())
                    {
                        mDateTimePayment = Convert.ToDateTime(dr["voucher_date"]);
                        // The remark from this query overwrites the description set from the first
                        // query.
                        txtDesc.Text = dr["remark"].ToString();
                        mstrRowIDMoneyIO = dr["row_id"].ToString(); //需要保存在内存里，否则更新时就没法找到这个row_id
                    }
                    if (dr != null)
                    {
                        if (!dr.IsClosed)
                        {
                            dr.Close();
                        }
                        dr = null;
                    }
                }
                // Supplier selection comes after the header fields. Setting SelectedValue here
                // does not trigger a reload, because mblnFocusCS is false.
                LoadCS(false, MyClass.gVar.NeedReloadSupplier);
                cboSupplier.SelectedValue = strSupplierID;
                CheckIfNeedReloadCS(strSupplierID);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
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
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Save();
        }

        /// <summary>
        /// Clears rows, removed rows, totals, payable, terms and description. It leaves the
        /// supplier, currency, payment mode and dates as they are.
        /// </summary>
        private void ClearData()
        {
            try
            {
                txtAccountsPayable.Text = "";//清除以前客户时，设为空格，以便能找到以前cs，好让 recall combo去清空
                txtPaymentTerms.Text = "";
                mcolChose.Clear();
                mcolRemoved.Clear();
                this.txtTotalRows.Text = "0";
                this.txtActualPay.Text = "0";
                this.txtTotalPayment.Text = "0";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles a supplier picked by the user. It refreshes the currency first, so rows loaded
        /// afterwards carry the new symbol. It then shows the payable balance and payment terms and
        /// loads the supplier's documents for the current date range.
        /// </summary>
        private void cboSupplier_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!mblnFocusCS)
                {
                    return;
                }
                // Clearing the supplier marks the currency as unknown (id -1). HandleCurrency
                // treats -1 as a signal to look the currency up again.
                if (cboSupplier.SelectedValue == null)
                {
                    moCSCurreny.CurrencyID = -1;
                    moCSCurreny.CurrencyCode ="";
                    moCSCurreny.CurrencySymbol = "";
                    return;
                }
                // -1 is not TAG_SEARCH, so the edit-mode prompt uses the non-search message.
                // Declining keeps the current rows and skips the reload.
                if (!CheckBeforeReLoadReceiveItemsForEdit(-1))
                {
                    return;
                }
                string strCSID = (sender as ComboBox).SelectedValue.ToString();
                HandleCurrency(strCSID);
                GetAccountsPayable(strCSID);
                GetPaymentTerms(strCSID);
                LoadReceiveItems(TAG_SEARCH);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts the supplier's currency into moCSCurreny and the exchange-rate box. When
        /// multi-currency purchasing is on, the currency comes from the selected combo item, or, if
        /// that leaves the id at -1, from LoadCurrencyOfCustomer. Passing false keeps a currency
        /// already loaded from a saved document. When the option is off, the primary currency with
        /// rate 1 is used. Labels and every row's symbol are updated at the end.
        /// </summary>
        private void HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency=true)
        {
            try
            {
                
                if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                {                    
                    if (blnLoadDefaultCSCurrency)
                    {
                        MyClass.CurrencyClass.GetCSCurrencyFromComboBox(MyClass.gConst.DOC_CATEGORY_PURCHASE, cboSupplier, ref moCSCurreny);
                    }
                    if (moCSCurreny.CurrencyID == -1)
                    {
                        // If the lookup finds nothing, a message is shown and the method returns
                        // early, so labels and row symbols keep their old values.
                        MyClass.CurrencyClass oLoadedCurrency = MyClass.CurrencyClass.LoadCurrencyOfCustomer(strCSID);
                        if (oLoadedCurrency == null)
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11685")); //找不到客户对应的币种。
                            return;
                        }
                        moCSCurreny = oLoadedCurrency;
                    }
                    
                    // Primary currency shows rate 1. A rate of zero means it is not known yet, so
                    // the box is cleared; Save refuses to proceed until it is set.
                    if (moCSCurreny.CurrencyID == MyClass.gVar.PrimaryCurrency.CurrencyID)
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
                    moCSCurreny.CurrencyID = MyClass.gVar.PrimaryCurrency.CurrencyID;
                    moCSCurreny.CurrencyCode = MyClass.gVar.PrimaryCurrency.CurrencyCode;
                    moCSCurreny.CurrencySymbol = MyClass.gVar.PrimaryCurrency.CurrencySymbol;
                    moCSCurreny.CurrencyName = MyClass.gVar.PrimaryCurrency.CurrencyName;
                    moCSCurreny.FormatID = MyClass.gVar.PrimaryCurrency.FormatID;
                    moCSCurreny.ExRate =1;
                    txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                }
                txtCSCurrencyCode1.Text = moCSCurreny.CurrencyCode;
                txtCSCurrencyCode2.Text = txtCSCurrencyCode1.Text;
                // Shows or hides the rate controls now that the currency is known.
                MyClass.CurrencyClass.SetVisibleCurrency(mintOPType, MyClass.gConst.DOC_CATEGORY_PURCHASE, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboSupplier, moCSCurreny);

                txtSymbolTotalPayment.Text = moCSCurreny.CurrencySymbol;             
                txtCodeAndSymbolAP.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolAcutalPay.Text = moCSCurreny.CurrencySymbol;
                int i;
                // Existing rows are updated in place so the grid shows the new symbol without a
                // reload.
                for(i=0;i< mcolChose.Count;i++)
                {
                    mcolChose[i].CurrencySymbol = moCSCurreny.CurrencySymbol;                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows the supplier's total due from CSClass.GetTotalDue as text, or hides the panel when
        /// there is no supplier id. Save calls this again after commit so the figure reflects the
        /// new payment.
        /// </summary>
        private void GetAccountsPayable(string strCSID)
        {
            try
            {
                if (strCSID != null && strCSID.Length > 0)
                {
                    this.spDebt.Visibility = Visibility.Visible;
                    txtAccountsPayable.Text = MyClass.CSClass.GetTotalDue(strCSID, null, null);
                }
                else
                {
                    this.spDebt.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows the note of the supplier's payment terms. With no id the box is cleared, since
        /// strNote stays null.
        /// </summary>
        private void GetPaymentTerms(string strCSID)
        {
            string strNote = null;
            try
            {
                if (strCSID != null && strCSID.Length > 0)
                {
                    strNote = MyClass.MysqlClass.GetOneFieldValue("select  payment_terms.note from customer_supplier inner join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id  where customer_supplier.owner_id=" + MyClass.gVar.gstrOwnerID + " and customer_supplier.row_id=" + strCSID, false);
                }                
                txtPaymentTerms.Text = strNote;
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        /// <summary>
        /// The remove icon's Tag holds the row's SN. In edit mode a row with a saved link row is
        /// queued once in mcolRemoved so Save deletes the link. The row is then removed and the
        /// grid renumbered and re-totalled. The loop stops at the first match because SNs are
        /// unique after UpdateSN.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int i, intSN = int.Parse((sender as Image).Tag.ToString());
                for (i = 0; i < mcolChose.Count; i++)
                {
                    if (mcolChose[i].SN == intSN)
                    {
                        if (mintOPType == MyClass.gConst.OP_TYPE_EDIT && mcolChose[i].RowIDOfVSDoc != null && mcolChose[i].RowIDOfVSDoc.Length > 0)
                        {
                            //由于用户去掉一行，存起来，然后点保存时会删除vs表里对应的行
                            if (!this.ExistDocInRemoveList(mcolChose[i].RowIDOfVSDoc))
                            {
                                this.mcolRemoved.Add(mcolChose[i]);
                            }
                        }
                        mcolChose.RemoveAt(i);
                        this.UpdateSN();
                        this.UpdateTotal();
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
        /// Renumbers rows from 1 in grid order; for example, SNs 1,2,3 with row 2 removed become
        /// 1,2.
        /// </summary>
        private void UpdateSN()
        {
            int i = 0;
            try
            {
                for (i = 0; i < mcolChose.Count; i++) //重新排序
                {
                    mcolChose[i].SN = i + 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets which inputs can be changed. The supplier can be changed in add mode, and in edit
        /// mode only when the payment has no source document. Other fields are locked only in view
        /// mode. Payer, account period, date and time are also locked when the payment came from a
        /// PO deposit.
        /// </summary>
        private void SetEnable(int intFromDocType, int intOPType)
        {
            try
            {
                if (intOPType == MyClass.gConst.OP_TYPE_ADD)//编辑时，cboSupplier.Text不会message
                {
                    cboSupplier.IsEnabled =true;
                }
                else
                {
                    if (intFromDocType < 0 && intOPType != MyClass.gConst.OP_TYPE_VIEW)
                    {
                        cboSupplier.IsEnabled = true;
                    }
                    else
                    {
                        cboSupplier.IsEnabled = false;
                    }
                }
                bool blnEnabled;
                if (intOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    blnEnabled = false;
                }
                else
                {
                    blnEnabled = true;
                }
                txtActualPay.IsEnabled = blnEnabled;
                cboPaymentMode.IsEnabled = blnEnabled;
                cboPayer.IsEnabled = blnEnabled && (intFromDocType != MyClass.gConst.DOC_TYPE_PO_DEPOSITE); //是由PO产生而来，不能够修改下列日期
                // The period and date controls follow the payer combo's state, so they are locked
                // under the same conditions.
                cboYear.IsEnabled = cboPayer.IsEnabled;
                cboMonth.IsEnabled = cboPayer.IsEnabled;
                dateVoucher.IsEnabled = cboPayer.IsEnabled;
                cboHour.IsEnabled = dateVoucher.IsEnabled;
                cboMinute.IsEnabled = dateVoucher.IsEnabled;
                cboSecond.IsEnabled = dateVoucher.IsEnabled;
                txtDesc.IsEnabled = blnEnabled;
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        /// <summary>
        /// Add mode hides the document number and time and shows the pay-in-full option. A PO
        /// deposit payment hides the grid, totals and operation bar, since it has no document rows.
        /// Source types 3 or 4 hide the edit buttons. Otherwise the edit buttons are hidden only in
        /// view mode.
        /// </summary>
        private void SetVisible(int intFromDocType, int intOPType)
        {
            try
            {
                if (intOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    this.spDocumentNo.Visibility = Visibility.Collapsed;
                    this.chkPayInFull.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spDocumentNo.Visibility = Visibility.Visible;
                    this.chkPayInFull.Visibility = Visibility.Collapsed;
                }

                if(intFromDocType ==MyClass.gConst.DOC_TYPE_PO_DEPOSITE)
                {
                    this.spOperationBar.Visibility = Visibility.Collapsed;
                    this.grd.Visibility = Visibility.Hidden;
                    this.spTotalPayment.Visibility = Visibility.Hidden;
                    this.spTotalRows.Visibility = Visibility.Hidden;
                }              
                else if (intFromDocType == 3 || intFromDocType == 4)
                {
                    this.spEditButtons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (intOPType == MyClass.gConst.OP_TYPE_VIEW)
                    {
                        this.spEditButtons.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.spEditButtons.Visibility = Visibility.Visible;
                    }
                }
                if (intOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    this.spTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.spTime.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Entry point after construction: sets the mode and loads data, then applies permissions
        /// and UI state. In add mode it can preselect a supplier and add a document by number. In
        /// edit and view it loads the payment and its rows and records the baseline fingerprint.
        /// The visibility and enable steps run last because they depend on mintFromDocType, which
        /// LoadPayment sets.
        /// </summary>
        public void ReceiveData(int intOPType, string strPaymentID = null, string strCSID = null, string strRINo = null)
        {
            try
            {
                mintOPType = intOPType;
                MyClass.sysFun.SetSaveButtonContent(btnSave, intOPType);
                // Loads payers, passing whether this is a new voucher. cboPayer_SelectionChanged
                // saves the chosen payer under the same EMPLOYEE key.
                MyClass.EmployeeClass.cboLoadEmployee(cboPayer, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "EMPLOYEE", intOPType ==MyClass.gConst.OP_TYPE_ADD, true, true, false, false, false, true);
                // Once the shared reload flag is set it stays set; NeedReloadCS is asked only
                // while it is false.
                if (!MyClass.gVar.NeedReloadSupplier)
                {
                    MyClass.gVar.NeedReloadSupplier = MyClass.sysFun.NeedReloadCS(false);
                }
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    this.dateVoucher.SelectedDate = DateTime.Now;
                    // A preselected supplier gets the same currency, payable and terms setup that
                    // a user pick would. The row search is skipped; the steps below handle adding
                    // rows.
                    if(strCSID != null)
                    {
                        LoadCS(false, MyClass.gVar.NeedReloadSupplier);
                        this.cboSupplier.SelectedValue = strCSID;
                        HandleCurrency(this.cboSupplier.SelectedValue.ToString());
                        GetAccountsPayable(strCSID);
                        GetPaymentTerms(strCSID);
                    }    
                    // The document number goes into the keyword box and is appended as an Add.
                    // Actual pay is copied here because UpdateTotal copies it only after first
                    // load.
                    if (strRINo != null)
                    {
                        this.txtKeywords.Text = strRINo;
                        LoadReceiveItems(TAG_ADD);
                        txtActualPay.Text = txtTotalPayment.Text;
                    }
                }
                else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT|| mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    mstrPaymentID = strPaymentID;
                    // false: the connection is not closed before loading.
                    LoadPayment(strPaymentID, false);
                    if(this.cboSupplier.SelectedValue !=null)
                    {
                        strCSID = cboSupplier.SelectedValue.ToString();
                        GetPaymentTerms(strCSID);
                        // false keeps the currency that LoadPayment read from the saved document.
                        HandleCurrency(strCSID, false);
                    }
                    // PO deposit payments have no document rows to show.
                    if (mintFromDocType != MyClass.gConst.DOC_TYPE_PO_DEPOSITE)
                    {
                        LoadReceiveItems(TAG_EDIT, strPaymentID);
                    }        
                    if (this.cboSupplier.SelectedValue !=null)
                    {
                        GetAccountsPayable(strCSID);
                    }
                    // Baseline for NeedSave, taken after all fields and rows are filled.
                    mstrOldFlagSave = GetFlagForNeedSave();
                }
                this.Permission();
                this.SetVisible(mintFromDocType, intOPType);
                this.SetEnable(mintFromDocType, intOPType);
                ShowFromDocType(mintFromDocType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// After a supplier is assigned, a null SelectedValue means the id was not in the cached
        /// list. The supplier flag is set, the list reloaded from the database, and the id assigned
        /// again.
        /// </summary>
        private void CheckIfNeedReloadCS(string strCSID)
        {
            try
            {
                if(cboSupplier.SelectedValue ==null)
                {
                    MyClass.sysFun.SetFlagOfSupplier(true);
                    LoadCS(false, true);
                    cboSupplier.SelectedValue = strCSID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows where the payment came from. A PO deposit shows the PO's voucher number, a
        /// purchase receipt shows the pi voucher number, and any other type hides the panel.
        /// </summary>
        private void ShowFromDocType(int intFromDocTypeID)
        {
            try
            {
                string strSql;
                switch (intFromDocTypeID)
                {
                    case MyClass.gConst.DOC_TYPE_PO_DEPOSITE:
                        this.spPONo.Visibility = Visibility.Visible;
                        this.spRINo.Visibility = Visibility.Collapsed;
                        this.txtDocFrom.Text = MyClass.gFun.ReadTextFromLanguage("20504"); //采购单
                        strSql = "select voucher_no from po  where owner_id=" + MyClass.gVar.gstrOwnerID + " and poid=" + mintFromDocID.ToString();
                        txtPONo.Text = MyClass.MysqlClass.GetOneFieldValue(strSql, false);
                        break;
                    case MyClass.gConst.DOC_TYPE_PURCHASE_RECEIPT:
                        this.spPONo.Visibility = Visibility.Collapsed;
                        this.spRINo.Visibility = Visibility.Visible;
                        this.txtDocFrom.Text = MyClass.gFun.ReadTextFromLanguage("20506"); //欠款
                        this.txtRINoTitle.Text = MyClass.gFun.ReadTextFromLanguage("11291"); //欠款号
                        strSql = "select  voucher_no from pi  where owner_id=" + MyClass.gVar.gstrOwnerID + " and piid=" + mintFromDocID.ToString();
                        txtRINo.Text = MyClass.MysqlClass.GetOneFieldValue(strSql, false);
                        break;
                    default:
                        this.spFromDocTypeInfo.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sets button visibility from the mode and user rights. Save is hidden in view. Print,
        /// preview, export and printer settings need MakePaymentPrint or admin, and the query
        /// button needs MakePaymentView or admin. Payment terms follow the system setting.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    this.btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.btnSave.Visibility = Visibility.Visible;
                }

                if (MyClass.gVar.SysPara.EnabledPaymentTerms)
                {
                    this.spPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    this.spPaymentTerms.Visibility = Visibility.Collapsed;
                }

                if (MyClass.gVar.gUser.MakePaymentPrint == 1 || MyClass.gVar.gUser.IsAdmin == 1)
                {
                    this.btnPreview.Visibility = Visibility.Visible;
                    this.btnPrint.Visibility = Visibility.Visible;
                    this.btnExport.Visibility = Visibility.Visible;
                    this.btnPrinterSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnPreview.Visibility = Visibility.Collapsed;
                    this.btnPrint.Visibility = Visibility.Collapsed;
                    this.btnExport.Visibility = Visibility.Collapsed;
                    this.btnPrinterSettings.Visibility = Visibility.Collapsed;
                }

                if (MyClass.gVar.gUser.IsAdmin == 1 || MyClass.gVar.gUser.MakePaymentView == 1)
                {
                    this.btnQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnQuery.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes the payment header and its money_io entry. In add mode it inserts payment_bill,
        /// reads back the new id by owner, supplier and voucher number (newest first), returns it
        /// through strPaymentID, and inserts money_io. In edit mode both rows are updated in one
        /// multi-statement call. The result is negative or zero on failure; exceptions give -1.
        /// </summary>
        private int SavePayment(MySqlTransaction transaction, string strCSID, string strPayerID, string strVoucherDate
            , string strAccountPeriod, string strDesc, string strVoucherNo
            , string strPayment, string strPaymentModeID, ref string strPaymentID, int intCurrencyID, string strExRate) 
        {
            int intRlt = 0;
            try
            {
                // money_io records the payment as paid and its negation as due_added; for example,
                // a payment of "250.00" writes paid 250.00 and due_added -250.00.
                string strSegPayment = "-" + strPayment;
                string strSql, strSql2;

                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    strSql = "insert into payment_bill(owner_id,supplier_id,payer_id,voucher_no,voucher_date,description,total_amount" +
                        ",payment_mode_id,created_by,account_period,currency_id,ex_rate)"+
                        "values (" +
                        MyClass.gVar.gstrOwnerID +
                        "," + strCSID +
                        "," + strPayerID +
                        "," + MyClass.gFun.SngQuote(strVoucherNo) +
                        "," + MyClass.gFun.SngQuote(strVoucherDate) +
                        "," + MyClass.gFun.SngQuote(strDesc) +
                        "," + strPayment +
                        "," + strPaymentModeID +
                        "," + MyClass.gVar.gUser.UserID.ToString() +
                        "," + MyClass.gFun.SngQuote(strAccountPeriod) +
                        "," + intCurrencyID.ToString()+ "," + strExRate +")";

                    intRlt = MyClass.MysqlClass.ExecuteSQL(strSql);

                    // A failed header insert returns its own result (zero or negative); Save
                    // treats only negatives as failure.
                    if (intRlt <= 0)
                    {
                        return intRlt;
                    }

                    strSql2 = "select payment_id from payment_bill where owner_id= " + MyClass.gVar.gstrOwnerID + " and supplier_id=" + strCSID + " and voucher_no=" + MyClass.gFun.SngQuote(strVoucherNo) + " order by payment_id desc limit 0,1";

                    // The id read here becomes the payment_id of the money_io row and of every
                    // link row SaveRIPayment writes.
                    strPaymentID = MyClass.MysqlClass.GetOneFieldValue(strSql2, false);

                    strSql = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added,settlement_account_id,created_by,remark,currency_id,ex_rate)"+
                         "values(" +
                         MyClass.gVar.gstrOwnerID +
                         "," + strCSID +
                         "," + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString() +
                         "," + strPaymentID +
                         "," + MyClass.gFun.SngQuote(strVoucherDate) +
                         ",0," + strPayment + "," + strSegPayment + "," + strPaymentModeID +
                         "," + MyClass.gVar.gUser.UserID.ToString() +
                         "," + MyClass.gFun.SngQuote(strDesc) +
                         "," + intCurrencyID.ToString() + "," + strExRate+")";

                    intRlt = MyClass.MysqlClass.ExecuteSQL(strSql);
                    if (intRlt <= 0)
                    {
                        return -1;
                    }
                }
                else //编辑
                {
                    // The header and money_io updates are joined with ";" and sent as one call.
                    // Only a negative result counts as failure, so zero affected rows still counts
                    // as success.
                    strSql = "update payment_bill set " +
                        " supplier_id=" + strCSID +
                        ",payer_id=" + strPayerID + 
                        ",voucher_date=" + MyClass.gFun.SngQuote(strVoucherDate)+
                        ",description=" + MyClass.gFun.SngQuote(strDesc) +
                        ",total_amount=" + strPayment +
                        ",payment_mode_id=" + strPaymentModeID +
                        ",modified_by=" + MyClass.gVar.gUser.UserID.ToString() +
                        ",modified_datetime=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDateTime(DateTime.Now, false, false)) +
                        ",account_period=" + MyClass.gFun.SngQuote(strAccountPeriod) +
                        ",currency_id=" + intCurrencyID.ToString() +
                        ",ex_rate=" + strExRate +
                        " where payment_id=" + strPaymentID;

                    strSql += ";";

                    strSql += "update money_io set customer_supplier_id=" + strCSID +
                        ",voucher_date=" + MyClass.gFun.SngQuote(strVoucherDate) +
                        ",paid=" + strPayment +
                        ",due_added=" + strSegPayment +
                        ",settlement_account_id=" + strPaymentModeID +
                        ",modified_by=" + MyClass.gVar.gUser.UserID.ToString() +
                        ",modified_datetime=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDateTime(DateTime.Now, false, false)) +
                        ",remark=" + MyClass.gFun.SngQuote(strDesc) +
                        ",currency_id=" + intCurrencyID.ToString() +
                        ",ex_rate=" + strExRate +
                        " where row_id=" + mstrRowIDMoneyIO;

                    intRlt = MyClass.MysqlClass.ExecuteSQL(strSql);
                    if (intRlt < 0)
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intRlt = -1;
            }
            return intRlt; 
        }
        /// <summary>
        /// For a PO deposit payment, stores the paid amount as the PO's deposit with the settlement
        /// account. It then sets the same amount on the link rows of that PO's deposit type. It
        /// returns the last update's result, or -1 when the PO update fails.
        /// </summary>
        private int UpdatePO(MySqlTransaction transaction, int intPOID, string strPaid, string strPaymentModeID)
        {
            int intRlt = -1;
            try
            {
                intRlt = MyClass.MysqlClass.ExecuteSQL("update po set deposit=" + strPaid +",settlement_account_id="+strPaymentModeID+ " where owner_id=" + MyClass.gVar.gstrOwnerID + " and poid=" + intPOID.ToString(), null, false);
                if (intRlt < 0)
                {
                    return -1;
                }
                intRlt = MyClass.MysqlClass.ExecuteSQL("update make_payment_vs_receive_items set payment=" + strPaid + " where owner_id=" + MyClass.gVar.gstrOwnerID + " and from_doc_type_id=" + MyClass.gConst.DOC_TYPE_PO_DEPOSITE.ToString() + " and poid=" + intPOID.ToString(), null, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intRlt;
        }
        /// <summary>
        /// Writes the link rows between the payment and each grid row. In edit mode it first
        /// deletes the link rows of removed rows. Rows without a link id are inserted in multi-row
        /// INSERTs, and rows with one are updated. Each kind is sent in batches of
        /// MAX_NUMBER_OF_SQL, a full batch having to report exactly that many affected rows. With a
        /// batch size of 100 and 250 new rows, batches go out at 100 and 200, and the last 50 after
        /// the loop. It returns -1 on failure.
        /// </summary>
        private int SaveRIPayment(MySqlTransaction transaction, string strPaymentID, int intCurrencyID, string strExRate)
        {
            int intRlt = 0;
            int intAddingRows = 0,intUpdatingRows=0, intDeletedRows=0;
            string strDeleteRowIDs="";
            string strSqlAdding = "";
            string strSqlUpdating = "";
            string strAmount;
            string strSql1;
            bool blnAdd = false;

            try
            {
                if (mintOPType != MyClass.gConst.OP_TYPE_ADD)//编辑时
                {
                    if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        strDeleteRowIDs = "";
                        intDeletedRows = 0;
                        // Builds an IN list such as "(12,15)" from the removed rows' link ids and
                        // deletes them in one statement.
                        for (int i = 0; i < mcolRemoved.Count; i++)
                        {
                            if (mcolRemoved[i].RowIDOfVSDoc != null)
                            {
                                if (strDeleteRowIDs.Length > 0)
                                {
                                    strDeleteRowIDs += ",";
                                }
                                strDeleteRowIDs += mcolRemoved[i].RowIDOfVSDoc;
                            }
                        }
                        if (strDeleteRowIDs.Length > 0)
                        {
                            strDeleteRowIDs = "(" + strDeleteRowIDs + ")";
                            intDeletedRows = MyClass.MysqlClass.ExecuteSQL("delete from make_payment_vs_receive_items where row_id in " + strDeleteRowIDs, null, false);
                            if (intDeletedRows < 0)
                            {
                                return -1;
                            }
                        }
                    }  
                }
                strSql1 = "insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id,piid,payment,created_by,currency_id,ex_rate) values ";
                for (var i = 0; i < mcolChose.Count; i++)
                {
                    // A payment that is not a number stops the save with a message naming the
                    // row's SN, and Save rolls back.
                    if (!MyClass.gFun.IsDecimal(mcolChose[i].Payment))
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11596") + "\n" + MyClass.gFun.ReadTextFromLanguage("30089") + mcolChose[i].SN.ToString());
                        return -1;
                    }
                    strAmount = MyClass.gFun.StandardSQLNumber(mcolChose[i].Payment);
                    // In add mode every row is inserted; in edit mode the choice is made per row
                    // by whether a link id exists.
                    if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        blnAdd = true;
                    }  
                    else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        if (mcolChose[i].RowIDOfVSDoc == null || mcolChose[i].RowIDOfVSDoc.Length <= 0)
                        {
                            blnAdd = true;
                        }
                        else
                        {
                            blnAdd = false;
                        }
                    }
                    if (blnAdd)
                    {
                        intAddingRows++;
                        if (strSqlAdding.Length <= 0)
                        {
                            strSqlAdding = strSql1;
                        }
                        else
                        {
                            strSqlAdding += ",";
                        }
                        // New links are always written with DOC_TYPE_MAKE_PAYMENT as their source
                        // type, and with the document's currency and rate.
                        strSqlAdding += "(" + MyClass.gVar.gstrOwnerID + "," + strPaymentID +
                            "," + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString() + "," + mcolChose[i].PIID + "," + strAmount + "," +
                            MyClass.gVar.gUser.UserID.ToString() + "," + intCurrencyID.ToString() + "," + strExRate +
                            ")";

                        if (intAddingRows >= MyClass.gConst.MAX_NUMBER_OF_SQL)
                        {                            
                            intRlt = MyClass.MysqlClass.ExecuteSQL(strSqlAdding, transaction);
                            if (intRlt != intAddingRows)
                            {
                                return -1;
                            }
                            intAddingRows = 0;
                            strSqlAdding = "";
                        }
                    }
                    else
                    {
                        intUpdatingRows++;
                        if (strSqlUpdating.Length > 0)
                        {
                            strSqlUpdating += ";";
                        }
                        strSqlUpdating += "update make_payment_vs_receive_items set payment=" + strAmount +
                            ",modified_by=" + MyClass.gVar.gUser.UserID.ToString() +
                            ",modified_datetime=" + MyClass.gFun.SngQuote(MyClass.gFun.FormatDateTime(DateTime.Now, false, false)) + 
                            ",currency_id=" + intCurrencyID.ToString() +
                            ",ex_rate=" + strExRate +
                            " where owner_id=" + MyClass.gVar.gstrOwnerID + " and row_id=" + mcolChose[i].RowIDOfVSDoc;
                        if (intUpdatingRows >= MyClass.gConst.MAX_NUMBER_OF_SQL)
                        {
                            intRlt = MyClass.MysqlClass.ExecuteSQL(strSqlUpdating, transaction);
                            if (intRlt != intUpdatingRows)
                            {
                                return -1;
                            }
                            intUpdatingRows = 0;
                            strSqlUpdating = "";
                        }

                    }
                }
                // Leftover partial batches count as failed only when the result is negative.
                if (strSqlAdding.Length > 0)
                {
                    intRlt = MyClass.MysqlClass.ExecuteSQL(strSqlAdding,null, false);
                    if (intRlt < 0)
                    {
                        return -1;
                    }
                }
                if (strSqlUpdating.Length > 0)
                {
                    intRlt = MyClass.MysqlClass.ExecuteSQL(strSqlUpdating, null, false);
                    if (intRlt < 0)
                    {
                        return -1;
                    }
                }
                // Returns the last batch's result, or 0 when there were no rows, which Save
                // accepts.
                return intRlt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return intRlt;
            }
        }
        /// <summary>
        /// Switches a just-saved new voucher to edit mode: renames the main window's tab for this
        /// module and reruns ReceiveData with mstrPaymentID. It needs the control to be hosted in
        /// the MainWindow.
        /// </summary>
        private void ChangeFromAddToEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                string strShortTabName = MyClass.gFun.ReadTextFromLanguage("10500"); //付款
                mainWindow.TabIsOpened(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER).Header = strShortTabName;
                ReceiveData(MyClass.gConst.OP_TYPE_EDIT, mstrPaymentID);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }
        /// <summary>
        /// Save, Search and Add call this first; it shows a message when no supplier is selected.
        /// </summary>
        private bool IsValidSupplier()
        {
            if (cboSupplier.SelectedValue == null)
            {
                MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30039")); //供应综合不能为空
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates the form, then writes everything in one transaction: the header, then either
        /// the PO deposit or the document links, then the amount paid of every affected pi
        /// document. The finally block commits or rolls back. After a commit it clears the form for
        /// a new voucher or reloads the rows for an edit, and sets the shared refresh flags.
        /// HandlePrint passes false, false, which keeps the wait cursor and skips the clear and the
        /// success message.
        /// </summary>
        private bool Save(bool blnSetCursorToBeNull=true, bool blnIsClickedSaveAndNewButton=true)
        {
            int intCurrencyID;
            string strCSID, strActualPay, strVoucherDate, strAccountPeriod, strPiids, strVoucherNo=null, strPaymentID=null
                , strPaymentModeID, strPayerID, strDesc=null, strExRate;
            MySqlTransaction transaction = null;
            bool blnRlt = false;
            bool blnIsOpenedTransaction = false;

            try
            {
                if (!IsValidSupplier())
                {
                    return false;
                }                  
                
                strCSID =cboSupplier.SelectedValue.ToString();
                strActualPay = txtActualPay.Text.Trim();

                if (strActualPay.Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11312")); //实付金额不能为空。
                    return false;
                }
                if (cboPaymentMode.SelectedValue == null)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30334")); //请选择结算账户。
                    return false;
                }
                strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
                // No payer selected is saved as "-1".
                if (cboPayer.SelectedValue == null)
                {
                    strPayerID = "-1";
                }
                else
                {
                    strPayerID = cboPayer.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate==null)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30026")); //请选择日期。
                    return blnRlt;
                }
                // New vouchers use the picker date and must pass the per-date voucher limit. Edits
                // add the hour, minute and second from the time combos.
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    strVoucherDate = MyClass.gFun.FormatDateTime((System.DateTime)dateVoucher.SelectedDate, false, false);

                    if (MyClass.sysFun.IsOverRestrictedQtyOfVoucher("payment_bill", (System.DateTime)dateVoucher.SelectedDate, true))
                    {
                        return false;
                    }                 
                }
                else
                {
                    strVoucherDate = MyClass.sysFun.AddSpecifyTimeToDate((DateTime)dateVoucher.SelectedDate, cboHour, cboMinute, cboSecond);                    
                }
                if(cboYear.SelectedValue ==null || cboMonth.SelectedValue ==null)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("10871")); //会计周期不能为空。
                    return blnRlt;
                }
                // The account period is the first of the chosen month; for example, month "3"
                // becomes "<year>-03-01".
                strAccountPeriod = cboYear.SelectedValue.ToString() + "-" + String.Format("{0:D2}", int.Parse(cboMonth.SelectedValue.ToString())) + "-" + "01";
                
                // Rejects a positive actual pay smaller than the rows' total; for example, total
                // 500 with actual pay 400 fails. An actual pay of 0 or less skips this check.
                if (decimal.Parse(txtTotalPayment.Text) > decimal.Parse(strActualPay) && decimal.Parse(strActualPay) > 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11313")); //实付金额不能大于金额合计。
                    return false;
                }
                strDesc = txtDesc.Text.Trim();
                if (MyClass.gVar.SysPara.EnableMCurrencyPurchase)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    // With multi-currency purchasing a known exchange rate is required. Without it
                    // the primary currency and rate "1" are used.
                    if (moCSCurreny.ExRate == 0)
                    {
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }
                    strExRate = MyClass.gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                }
                else
                {
                    intCurrencyID = MyClass.gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }
                // The UI is locked, the shared connection closed, and a transaction begun. From
                // here on, every return passes through finally, which commits only when blnRlt is
                // true.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                btnSave.IsEnabled = false;
                MyClass.MysqlClass.CloseCnn();
                transaction = MyClass.MysqlClass.Connection.BeginTransaction();
                blnIsOpenedTransaction = true;
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    // The voucher number is generated only for new payments; an empty number
                    // returns false and the transaction is rolled back.
                    strVoucherNo = MyClass.sysFun.GetNewDocNo(MyClass.gVar.gstrOwnerID, MyClass.gVar.gUser.UserID, (System.DateTime)dateVoucher.SelectedDate, MyClass.gConst.DOC_TYPE_MAKE_PAYMENT, false);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }
                else
                {
                    strPaymentID = mstrPaymentID;
                }
                // Converts the user's amount to a SQL number string before it goes into the
                // statements.
                strActualPay = MyClass.gFun.StandardSQLNumber(strActualPay);
                if (this.SavePayment(transaction, strCSID, strPayerID, strVoucherDate, strAccountPeriod, strDesc, strVoucherNo, strActualPay, strPaymentModeID, ref strPaymentID, intCurrencyID, strExRate) < 0)
                {
                    //由this.SavePayment()负责弹出提示
                    return false;
                }
                if (mintFromDocType == MyClass.gConst.DOC_TYPE_PO_DEPOSITE)
                {
                    if (this.UpdatePO(transaction, mintFromDocID, strActualPay, strPaymentModeID) < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    if (this.SaveRIPayment(transaction, strPaymentID, intCurrencyID, strExRate) < 0)
                    {
                        return false;
                    }
                }
                // Collects the pi documents whose amount paid must be recalculated: the PO's
                // documents for a deposit, otherwise current and removed rows.
                strPiids = this.GetAllPIID(mintFromDocType, mintFromDocID);
                if (strPiids != null && strPiids.Length > 0)
                {
                    if (MyClass.sysFun.UpdatePurchaseAmountPaid(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, strPiids, transaction) < 0)
                    {
                        return false;
                    }
                }
                // Set only after every step succeeded; the finally block uses it to choose between
                // commit and rollback.
                blnRlt = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally //不论try裏的return 语句是否执行，finally裏的语句都会执行，然后控制返回至调用了该函数的地方
            {
                if (blnSetCursorToBeNull)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                btnSave.IsEnabled = true;
                // The commit or rollback happens only if a transaction was actually begun, since
                // validation failures return before BeginTransaction.
                if (blnIsOpenedTransaction)
                {
                    if (blnRlt)
                    {
                        transaction.Commit();
                        if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                        {
                            if (blnIsClickedSaveAndNewButton)
                            {                               
                                ClearData();
                            }
                        }
                        else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                        {
                            // After an edit save, removed rows are cleared and the rows reloaded
                            // from the database, so new link ids are known. The fingerprint is
                            // then reset to the saved state.
                            mcolRemoved.Clear();
                            LoadReceiveItems(TAG_EDIT, mstrPaymentID);
                            mstrNewFlagSave = GetFlagForNeedSave();
                            mstrOldFlagSave = mstrNewFlagSave;
                        }
                        if (cboSupplier.SelectedValue !=null)
                        {
                            GetAccountsPayable(cboSupplier.SelectedValue.ToString());
                        }                        

                        // Shared flags tell other views (payment lists, documents, POs, running
                        // account, supplier statements and dues) to reload.
                        MyClass.gVar.NeedRefreshMakePaymentQuery = true;
                        MyClass.gVar.NeedRefreshReceiveItemsQuery = true;
                        MyClass.gVar.NeedRefreshPaymentReceiveItems = true;
                        MyClass.gVar.NeedRefreshPOQuery = true;
                        MyClass.gVar.NeedRefreshRunningAccount = true;
                        MyClass.gVar.NeedRefreshStatement_SupplierStatement = true;
                        MyClass.gVar.NeedRefreshData_SupplierDue = true;
                        if (blnIsClickedSaveAndNewButton)
                        {
                            MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30014")); //成功保存指定的数据。
                        }
                    }
                    else
                    {
                        transaction.Rollback();
                    }
                }
                
            }
            return blnRlt;
        }

        /// <summary>
        /// Returns the highest payment id created by the current user for this owner, or the
        /// lookup's result when there is none. HandlePrint uses it to find the voucher it just
        /// saved.
        /// </summary>
        private string GetLatestIDAfterAddNew()
        {
            string strRlt = null;
            try
            {
                strRlt = MyClass.MysqlClass.GetOneFieldValue("select max(payment_id) as max_id from payment_bill  where owner_id=" + MyClass.gVar.gstrOwnerID + " and created_by=" + MyClass.gVar.gUser.UserID.ToString(), false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRlt;
        }
        /// <summary>
        /// Reports whether a document id is already in the grid. Ids are compared as integers, so
        /// "007" matches "7"; a non-numeric id is caught and gives false.
        /// </summary>
        private bool ExistPIID(string strPIID)
        {
            bool blnRlt = false;
            try
            {
                int i, intPIID = int.Parse(strPIID);
                for (i = 0; i < mcolChose.Count; i++)
                {
                    if (int.Parse(mcolChose[i].PIID) == intPIID)
                    {
                        blnRlt = true;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRlt;
        }

        /// <summary>
        /// Comma list of the distinct pi ids linked to a PO, with stray commas removed. It is
        /// computed once and cached, so later calls skip the query even if the argument differs.
        /// </summary>
        private string GetAllPIIDOfPO(int intPOID)
        {
            try
            {
                if (mstrAllPIID == null)
                {
                    string strSql = "select group_concat(distinct piid separator ',') from pi where poid=" + intPOID.ToString() + " and owner_id=" + MyClass.gVar.gstrOwnerID;
                    mstrAllPIID = MyClass.MysqlClass.GetOneFieldValue(strSql, false);
                    mstrAllPIID = MyClass.gFun.RemoveExtraChar(mstrAllPIID, ",");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return mstrAllPIID;
        }
        /// <summary>
        /// Builds the comma list of pi ids whose amount paid must be recalculated. For a PO deposit
        /// it is the PO's documents. Otherwise it is every current row plus, in edit mode, removed
        /// rows not still present. Example: current 5,8 and removed 8,9 give "5,8,9".
        /// </summary>
        private string GetAllPIID( int intFromDocTypeID, int intFromDocID)
        {
            string strPiids = "";
            try
            {
                if (intFromDocTypeID == MyClass.gConst.DOC_TYPE_PO_DEPOSITE)
                {
                    strPiids = GetAllPIIDOfPO(intFromDocID);
                }
                else
                {
                    int i;
                    for (i = 0; i < this.mcolChose.Count; i++)
                    {
                        if (strPiids.Length > 0)
                        {
                            strPiids += ",";
                        }
                        strPiids += this.mcolChose[i].PIID;
                    }
                    if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        for (i = 0; i < this.mcolRemoved.Count; i++)
                        {
                            if (!ExistPIID(this.mcolRemoved[i].PIID))
                            {
                                if (strPiids.Length > 0)
                                {
                                    strPiids += ",";
                                }
                                strPiids += this.mcolRemoved[i].PIID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
            return strPiids;
        }
        /// <summary>
        /// Shared by print, preview and export. Printing first checks that the chosen printer is
        /// set and exists, and otherwise opens printer settings in the finally block. A new voucher
        /// is saved silently, its id read back, and then either the tab turns into edit mode
        /// (preview or export) or the form is cleared after printing. In edit mode the user is
        /// asked to save when the fingerprint changed. The payment is then read from the database
        /// and passed to ExcelHelper.
        /// </summary>
        private void HandlePrint(object sender, RoutedEventArgs e, int intPrintType)
        {
            bool blnNeedSwitchToPrinterSetting = false;
            bool blnNeedClearData = false;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;                
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;

                if (intPrintType == MyClass.gConst.PRINT_TYPE_PRINT)
                {
                    string strSelectedPrinter = MyClass.gVar.giniLocal.ReadString("active_printer", MyClass.gConst.MSG_ID_PAYMENT_VOUCHER.ToString(), "");
                    if (strSelectedPrinter.Length <= 0)
                    {
                        blnNeedSwitchToPrinterSetting = true;
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    if (!MyClass.PrinterClass.ExistedPrinterName(strSelectedPrinter))
                    {
                        blnNeedSwitchToPrinterSetting = true;
                        MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30031"));  //指定的打印机不存在。
                        return;
                    }
                }
                switch (mintOPType)
                {
                    case MyClass.gConst.OP_TYPE_ADD:
                        {
                            // Without add rights nothing is saved or printed.
                            if (MyClass.gVar.gUser.MakePaymentAdd == 1 || MyClass.gVar.gUser.IsAdmin == 1)
                            {
                                if (!Save(false, false))
                                {
                                    return;
                                }
                                // Saving an add does not return the new id, so it is read back as
                                // the newest id by this user.
                                mstrPaymentID = GetLatestIDAfterAddNew(); // 再取一次 ID， 看新加是否成功 
                                if (mstrPaymentID == null)
                                {
                                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30228")); //新增付款失败，可能用此付款追踪的发票已经被其它付款追踪了，无法完成本次付款。
                                    return;
                                }
                                if (intPrintType != MyClass.gConst.PRINT_TYPE_PRINT)
                                {
                                    ChangeFromAddToEdit(sender, e);
                                }
                                else
                                {
                                    blnNeedClearData = true;
                                }
                            }
                            else
                            {
                                return;
                            }
                            break;
                        }
                    case MyClass.gConst.OP_TYPE_EDIT:
                        // Without edit rights, or when the user declines, the last saved data is
                        // printed, not the on-screen edits.
                        if (MyClass.gVar.gUser.MakePaymentEdit == 1 || MyClass.gVar.gUser.IsAdmin == 1)
                        {
                            if (NeedSave() && MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("30215"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                if (!Save(false, false))
                                {
                                    return;
                                }
                            }
                        }
                        break;
                }
                // Printing uses the database copy, so a failed lookup prints nothing.
                MyClass.PaymentClass oClass = GetPaymentInfoFromDB(mstrPaymentID);
                if (oClass == null)
                {
                    return;
                }
                MyClass.ExcelHelper.PrintPayment(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, intPrintType, oClass, moCSCurreny);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                System.Windows.Input.Mouse.OverrideCursor = null;
                if (blnNeedSwitchToPrinterSetting)
                {
                    // The printer settings window is opened by raising its button's click, after
                    // the cursor and buttons have been restored.
                    btnPrint.Dispatcher.Invoke(new Action(() =>
                    {
                        btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    }));
                }
                else
                {
                    if (blnNeedClearData)
                    {
                        ClearData();
                    }
                }
            }
        }
        /// <summary>
        /// Reads a payment with its supplier name, settlement account name, payer name and
        /// description into a PaymentClass for printing. The balance due is taken from the
        /// on-screen payable box, not from the database. It returns null when no row matches or the
        /// query fails.
        /// </summary>
        private MyClass.PaymentClass GetPaymentInfoFromDB(string strPaymentID)
        {
            MySqlDataReader dr = null;
            MyClass.PaymentClass oClass =null;
            try
            {
                dr = new MySqlCommand("select payment_bill.*,money_io.remark as desc_new " +
                    " ,DATE_FORMAT(payment_bill.voucher_date,'%Y-%m-%d') as voucher_date_new" +
                    ",customer_supplier.cs_name " +
                    ",settlement_account.account_name as payment_mode " +
                    ",employee.fullname as payer " +
                    " from payment_bill " +
                    " inner join money_io on money_io.voucher_id=payment_bill.payment_id and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_MAKE_PAYMENT.ToString() +
                    " inner join customer_supplier on customer_supplier.row_id=payment_bill.supplier_id " +
                    " left join settlement_account on settlement_account.account_id=payment_bill.payment_mode_id " + 
                    " left join employee on employee.row_id=payment_bill.payer_id " +
                    " where payment_bill.payment_id=" + strPaymentID, MyClass.MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                if (dr.Read())
                {
                    oClass = new MyClass.PaymentClass();
                    oClass.DocDate = MyClass.gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                    oClass.DocNo = dr["voucher_no"].ToString();
                    oClass.CSName = dr["cs_name"].ToString();
                    oClass.Amount = MyClass.gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), MyClass.gVar.SysPara.AmountDP);
                    oClass.PaymentMode = dr["payment_mode"].ToString();
                    oClass.Payer = dr["payer"].ToString();
                    oClass.Description = dr["desc_new"].ToString();
                    oClass.BalanceDue = txtAccountsPayable.Text;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
            return oClass;
        }

        /// <summary>
        /// Builds a change fingerprint: supplier, payer, period, date, totals, actual pay,
        /// description, payment mode and each row's number and payment are joined in fixed order,
        /// then hashed to a 32-character MD5. Any change to these values changes the hash; a null
        /// field is skipped.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strRlt = null, strOri = "";
            try
            {
                if (cboSupplier.SelectedValue != null)
                {
                    strOri += cboSupplier.SelectedValue.ToString();
                }
                if (cboPayer.SelectedValue != null)
                {
                    strOri += cboPayer.SelectedValue.ToString();
                }
                if (cboYear.SelectedValue != null)
                {
                    strOri += cboYear.SelectedValue.ToString();
                }
                if (cboMonth.SelectedValue != null)
                {
                    strOri += cboMonth.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate != null)
                {
                    strOri += MyClass.gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                }
                strOri += txtTotalRows.Text.Trim();
                strOri += txtTotalPayment.Text.Trim();
                strOri += txtActualPay.Text.Trim();
                strOri += txtDesc.Text.Trim();
                if (cboPaymentMode.SelectedValue != null)
                {
                    strOri += cboPaymentMode.SelectedValue.ToString();
                }
                for(int i=0;i<mcolChose.Count;i++)
                {
                    if(mcolChose[i].DocNo !=null)
                    {
                        strOri += mcolChose[i].DocNo;
                    }
                    if (mcolChose[i].Payment != null)
                    {
                        strOri += mcolChose[i].Payment;
                    }
                }
                strRlt = MyClass.EncryptClass.GetMd5(strOri, 32);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strRlt;
        }

        /// <summary>
        /// Compares a fresh fingerprint with the baseline. A null baseline, as in add mode, counts
        /// as a change.
        /// </summary>
        private bool NeedSave()
        {
            bool blnRlt = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnRlt = false;
                }
                else
                {
                    blnRlt = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRlt;
        }
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_PREVIEW);
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_PRINT);
        }

        private void btnPrinterSettings_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this); 
            Settings.PrinterSetupWindow printerSetupWindows = new Settings.PrinterSetupWindow();
            printerSetupWindows.Owner = mainWindow;
            printerSetupWindows.ReceiverData(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER);
            printerSetupWindows.ShowDialog();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
            mainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_VOUCHER_LIST);
        }

        /// <summary>
        /// Lets only decimal input with up to AmountDP decimals into amount boxes; the last
        /// argument allows a minus sign.
        /// </summary>
        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, MyClass.gVar.SysPara.AmountDP, true);
        }

        /// <summary>
        /// Refreshes the shared supplier cache (from the database when blnReloadData is true) and
        /// copies it into mcolSuppliers for the combo. When that succeeds it clears
        /// NeedRefreshSupplier_MakePayment, which cboSupplier_PreviewMouseLeftButtonDown checks.
        /// The wait cursor, if used, is reset in finally.
        /// </summary>
        private void LoadCS(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
                if (MyClass.sysFun.LoadCSToCollectionFromDB(false, blnReloadData))
                {
                    MyClass.sysFun.CopyToColCSFromMem(cboSupplier, ref mcolSuppliers, false ,false, false, true  );
                    MyClass.gVar.NeedRefreshSupplier_MakePayment = false;
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                if (blnShowWaitCursors)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
            }
        }
        /// <summary>
        /// Loaded can fire again when the tab is shown again, so the layout setup and first focus
        /// run only the first time. Clearing mblnFirstTimeLoading here turns on the handlers that
        /// skip setup-time events.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoading)
                {
                    MyClass.sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
                    MyClass.gFun.PlaceAbove(txtDesc, srcBottom);

                    mblnFirstTimeLoading = false;
                    cboSupplier.TabIndex = 0;
                    cboSupplier.Focus();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }            
        }

        /// <summary>
        /// Searches suppliers only on Enter when the typed text does not match a supplier, or when
        /// the box is empty; other keys are left to the combo's own typing. The list is loaded
        /// first if it is still empty.
        /// </summary>
        private void cboSupplier_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnSearchCSOnKeyUp = false;
            try
            {
                mLastKeyEventSearchSupplier = e;
                if (e.Key == Key.Return) //表示选中choose 或按了回车键，但 combo中没有指定的客户资料时
                {
                    if ((sender as ComboBox).SelectedValue == null ||
                        MyClass.sysFun.cboCSTextMatch(sender, mcolSuppliers) == false)
                    {
                        blnSearchCSOnKeyUp = true;
                    }
                }
                else if ((sender as ComboBox).Text.Trim().Length <= 0)
                {
                    blnSearchCSOnKeyUp = true;
                }
                else //还在输入客户资料的搜索值
                {
                    blnSearchCSOnKeyUp = false;
                }
                if (blnSearchCSOnKeyUp)
                {
                    if (mcolSuppliers.Count == 0)
                    {
                        LoadCS(true, MyClass.gVar.NeedReloadCustomerComboBox);
                    }
                    if (mcolSuppliers.Count > 0)
                    {
                        MyClass.sysFun.SearchCustomerSupplierOnComboBox(sender, e, mcolSuppliers);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Before the dropdown opens, reloads suppliers when either list is empty or a refresh flag
        /// is set, and rebinds the list if the combo has lost it. It then repeats the last
        /// non-Enter search, so the dropdown shows matches for text typed earlier.
        /// </summary>
        private void cboSupplier_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if ((MyClass.gVar.gcolSuppliers.Count == 0 || mcolSuppliers.Count == 0 || 
                    MyClass.gVar.NeedRefreshSupplier_MakePayment || 
                    MyClass.gVar.NeedReloadCustomerComboBox))//需要更新从服务器取回的客户数据
                {
                    LoadCS(true, MyClass.gVar.NeedReloadCustomerComboBox);
                }
                if (cboSupplier.ItemsSource == null || (cboSupplier.Items.Count == 0 && cboSupplier.Text.Trim().Length <= 0))
                {
                    cboSupplier.ItemsSource = mcolSuppliers;
                }

                if (cboSupplier.SelectedValue == null && mLastKeyEventSearchSupplier != null
                    && mLastKeyEventSearchSupplier.Key != Key.Return)//表示选中choose 或按了回车键，但 combo中没有指定的客户资料时
                {
                    MyClass.sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchSupplier, mcolSuppliers);
                }

                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Group separators are removed while editing so the box holds a plain number, and put back
        /// on leaving.
        /// </summary>
        private void txtActualPay_GotFocus(object sender, RoutedEventArgs e)
        {
            MyClass.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtActualPay_LostFocus(object sender, RoutedEventArgs e)
        {
            MyClass.gFun.ShowNumberGroupSeparatorOnTextBox(sender, MyClass.gVar.SysPara.AmountDP);
        }

        private void txtActualPay_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, MyClass.gVar.SysPara.AmountDP, true);
        }
        /// <summary>
        /// Reports whether a link-row id is already queued for deletion, so the same row is not
        /// queued twice. Callers check strRowID for null before calling.
        /// </summary>
        private bool ExistDocInRemoveList(string strRowID)  
        {
            int i;
            bool blnRlt = false;
            try
            {
                for (i = 0; i < mcolRemoved.Count; i++)
                {
                    if (strRowID.Equals(mcolRemoved[i].RowIDOfVSDoc))
                    {
                        blnRlt = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRlt;
        }

        /// <summary>
        /// Only in edit mode with rows present: asks whether the current rows may be replaced. Yes
        /// queues each saved row in mcolRemoved, since the reload will drop them from the grid. No
        /// returns false to cancel. Other modes return true without asking.
        /// </summary>
        private bool CheckBeforeReLoadReceiveItemsForEdit(int intTag)
        {
            //如果明细表不为空，询问，明细表当前内容是否要保留。
            int i;
            string strMsg;
            bool blnRlt = true;
            try
            {
                if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {
                    if (mcolChose.Count > 0)
                    {
                        if (intTag == TAG_SEARCH)
                        {
                            strMsg = MyClass.gFun.ReadTextFromLanguage("11264");
                        }
                        else
                        {
                            strMsg = MyClass.gFun.ReadTextFromLanguage("11405");
                        }

                        if (MessageBox.Show(strMsg, MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            for (i = 0; i < mcolChose.Count; i++)
                            {
                                if (mcolChose[i].RowIDOfVSDoc != null && mcolChose[i].RowIDOfVSDoc.Length > 0
                                    && !this.ExistDocInRemoveList(mcolChose[i].RowIDOfVSDoc))
                                {
                                    this.mcolRemoved.Add(mcolChose[i]);
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRlt;
        }

        /// <summary>
        /// Reloads the grid with the supplier's documents in the date range, after the edit-mode
        /// confirmation.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValidSupplier())
                {
                    return;
                }
                if (!CheckBeforeReLoadReceiveItemsForEdit(TAG_SEARCH))
                {
                    return;
                }
                LoadReceiveItems(TAG_SEARCH);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box acts as the Add button.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Recomputes totals while the user types a payment, but not during setup, not for
        /// programmatic changes, and not for a lone minus sign or non-numeric text.
        /// </summary>
        private void txtPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoading)
                {
                    return;
                }
                if (!mblnGotFocusPayment)
                {
                    return;
                }
                string strVal = (sender as TextBox).Text.Trim();
                if (strVal.Equals("-"))
                {
                    return; //-- 正在輸入負號, 跳過 
                }
                if (!MyClass.gFun.IsDecimal(strVal))
                {
                    return;
                }
                this.UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The cell's Tag chooses whether a minus sign is allowed: "1" allows it.
        /// </summary>
        private void txtPayment_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                string strTag = (sender as TextBox).Tag.ToString();
                if (strTag == null || strTag.Length <= 0)
                {
                    return;
                }
                string strValue = (sender as TextBox).Text.Trim();
                bool blnAllowMinusSign;
                if (int.Parse(strTag) == 1)
                {
                    blnAllowMinusSign = true;                   
                }
                else
                {
                    blnAllowMinusSign = false;
                }
                e.Handled = MyClass.gFun.AllowTextBoxDecimal(sender, e, MyClass.gVar.SysPara.AmountDP, blnAllowMinusSign);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// On leaving a payment cell with Tag "1", a positive non-zero value is made negative and
        /// the totals recomputed; for example, "120" becomes "-120". Zero and values already
        /// negative are unchanged. Group separators are then shown again.
        /// </summary>
        private void txtPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusPayment = false;
                string strVal = (sender as TextBox).Text.Trim();
                if (strVal.Length <= 0)
                {
                    return;
                }
                if (!MyClass.gFun.IsDecimal(strVal))
                {
                    return;
                }
                if (int.Parse((sender as TextBox).Tag.ToString()) == 1) //付款栏
                {
                    if (strVal.Equals("-"))
                    {
                        return;
                    }
                    if (!strVal.Contains("-") && decimal.Parse(strVal)!=0)
                    {
                        strVal = "-" + strVal; //付款值都是负值
                        (sender as TextBox).Text = strVal;
                        UpdateTotal();
                    }
                    
                }
                MyClass.gFun.ShowNumberGroupSeparatorOnTextBox(sender, MyClass.gVar.SysPara.AmountDP);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Applies a preset date range to the pickers and saves the choice for this user. Custom
        /// leaves the dates as they are. Changes made while a picker has focus are skipped, because
        /// they come from dateFrom or dateTo switching the range to custom.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnGotFocusDate)
                {
                    return;
                }
                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }
                int intDateRangeType = int.Parse(cboDateRangeType.SelectedValue.ToString());
                if (intDateRangeType != MyClass.gConst.DATE_RANGE_TYPE_CUSTOM)//selfdefined time
                {
                    MyClass.sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, intDateRangeType, dateFrom, dateTo);
                }
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "DATE_RANGE_TYPE", (sender as ComboBox).SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes every row whose payment is zero, after confirmation. The index advances only
        /// when a row is kept, since RemoveAt shifts the next row into place. For example, payments
        /// 0, -5, 0 leave one row. In edit mode saved rows are queued for link deletion, and SN and
        /// totals are updated only if something was removed.
        /// </summary>
        private void btnRemoveDocsWithZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            bool blnDeleted = false;
            try
            {
                if (!ExistDoc())
                {
                    return;
                }
                //如果已有明细表已经存在数据，提示 确定要清除吗？
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11315"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    while (i <= mcolChose.Count - 1)
                    {
                        //考虑 负数。
                        if (mcolChose[i].Payment != null && mcolChose[i].Payment.Length>0 && decimal.Parse(mcolChose[i].Payment) == 0)
                        {
                            if (mintOPType == MyClass.gConst.OP_TYPE_EDIT && mcolChose[i].RowIDOfVSDoc != null && mcolChose[i].RowIDOfVSDoc.Length > 0
                                && !this.ExistDocInRemoveList(mcolChose[i].RowIDOfVSDoc))
                            {
                                this.mcolRemoved.Add(mcolChose[i]);
                            }
                            mcolChose.RemoveAt(i);
                            if (!blnDeleted)
                            {
                                blnDeleted = true;
                            }
                        }
                        else
                        {
                            i++;
                        }                        
                    }
                    if (blnDeleted)
                    {
                        this.UpdateSN();
                        this.UpdateTotal();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets every row's payment to its balance due, then sets actual pay to the new total.
        /// </summary>
        private void btnReceiveAllBalanceDue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < mcolChose.Count; i++)
                {
                    mcolChose[i].Payment = mcolChose[i].BalanceDue;
                }
                this.UpdateTotal();
                this.txtActualPay.Text = this.txtTotalPayment.Text;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Empties the grid after confirmation. Payments are zeroed and saved rows queued for link
        /// deletion before the clear. No renumbering is needed because no rows remain.
        /// </summary>
        private void btnRemoveAllDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ExistDoc())
                {
                    return;
                }
                //如果已有明细表已经存在数据，提示 确定要清除吗？
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11244"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < mcolChose.Count; i++)
                    {
                        mcolChose[i].Payment = "0";
                        if (mintOPType == MyClass.gConst.OP_TYPE_EDIT && mcolChose[i].RowIDOfVSDoc != null && mcolChose[i].RowIDOfVSDoc.Length > 0
                            && !this.ExistDocInRemoveList(mcolChose[i].RowIDOfVSDoc))
                        {
                            this.mcolRemoved.Add(mcolChose[i]);
                        }
                    }
                    mcolChose.Clear();
                    this.UpdateTotal();                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// True when the grid has rows; otherwise false, with a message unless blnShowMsg is false.
        /// </summary>
        private bool ExistDoc(bool blnShowMsg=true)
        {
            bool blnRlt = false;
            try
            {
                if (mcolChose.Count <= 0)
                {
                    blnRlt = false;
                }
                else
                {
                    blnRlt = true;
                }
                if (!blnRlt && blnShowMsg)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11259")); //没有明细表数据。
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRlt;
        }
        /// <summary>
        /// Sets every row's payment to "0" after confirmation. Rows stay in the grid, and
        /// UpdateTotal then copies the zero total into actual pay once loading has finished.
        /// </summary>
        private void btnZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ExistDoc())
                {
                    return;
                }
                //如果已有明细表已经存在数据，提示 确定要清除吗？
                if (MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11243"), MyClass.gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < mcolChose.Count; i++)
                    {
                        mcolChose[i].Payment = "0";
                    }
                    this.UpdateTotal();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks a payment cell as being edited for txtPayment_TextChanged. Once separators are
        /// removed, the text is selected again because it has changed.
        /// </summary>
        private void txtPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusPayment = true;
            MyClass.GridClass.SelectAllText(sender, e);

            string strVal = (sender as TextBox).Text.Trim();
            if (strVal.Length <= 0)
            {
                return;
            }
            if (strVal.Equals("-"))
            {
                return; //-- 正在輸入負號, 跳過 
            }
            MyClass.gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            MyClass.GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Remembers the chosen payment mode for this user under PAYMENT_MODE, the key InitCtrls
        /// passes to cboLoadPaymentMode.
        /// </summary>
        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "PAYMENT_MODE", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Remembers the chosen payer under EMPLOYEE, the key ReceiveData passes to
        /// cboLoadEmployee.
        /// </summary>
        private void cboPayer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "EMPLOYEE", (sender as ComboBox).SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Ticking the box sets every row's payment to its balance due, copies the total into
        /// actual pay, and stores "1" under DEF_RECEIVE_FULL_PAYMENT.
        /// </summary>
        private void chkDefaultReceiveFullPayment_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                //初始化时会触发这个函数，所以，要指定这里不执行的条件
                if(mblnFirstTimeLoading)
                {
                    return;
                }
                for (int i = 0; i < mcolChose.Count; i++)
                {
                    mcolChose[i].Payment = mcolChose[i].BalanceDue;
                }
                this.UpdateTotal();
                this.txtActualPay.Text = this.txtTotalPayment.Text;
                MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "DEF_RECEIVE_FULL_PAYMENT", "1");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unticking only stores "0"; payments already entered are not changed.
        /// </summary>
        private void chkDefaultReceiveFullPayment_Unchecked(object sender, RoutedEventArgs e)
        {           
             MyClass.sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, "DEF_RECEIVE_FULL_PAYMENT", "0");
        }

        /// <summary>
        /// A date chosen by the user (after load, while the picker has focus) switches the range
        /// type to custom.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {            
            if(mblnFirstTimeLoading)
            {
                return;
            }
            if (!mblnGotFocusDate)
            {
                return;
            }
            cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
        }

        private void dateFrom_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateFrom_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }

        private void dateTo_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = true;
        }

        private void dateTo_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusDate = false;
        }

        /// <summary>
        /// With exchange-rate rights, opens a dialog on moCSCurreny. After the dialog closes, the
        /// box shows moCSCurreny.ExRate, or is empty when it is zero.
        /// </summary>
        private void HandleModfiyExRate()
        {
            try
            {
                if ((MyClass.gVar.gUser.EditExRate == 1 || MyClass.gVar.gUser.IsAdmin == 1))
                {
                    Settings.CurrencyChangeExRateFromDoc win = new Settings.CurrencyChangeExRateFromDoc();
                    
                    win.Owner = (MainWindow)Window.GetWindow(this);
                    win.ReceiveData(MyClass.gConst.MSG_ID_PAYMENT_VOUCHER, moCSCurreny, moCS, null, 0);
                    win.ShowDialog();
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
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Leaves the wheel event unhandled so it continues to the outer scroll viewer's
            // handler.
            e.Handled = false;
        }

        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The page scrolls only when no dropdown is open, so the wheel over an open list
            // scrolls the list.
            if (!IsDropDownOpen())
            {
                MyClass.sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
        }

        /// <summary>
        /// True when any of the six combo boxes on the form has its dropdown open; otherwise false.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnRlt = false;

            try
            {
                if (this.cboSupplier.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboYear.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboMonth.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboDateRangeType.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboPaymentMode.IsDropDownOpen)
                {
                    return true;
                }
                if (this.cboPayer.IsDropDownOpen)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRlt;
        }

        /// <summary>
        /// Clears this form, then asks the main window to open this module in add mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                this.dateVoucher.SelectedDate = DateTime.Now;
                MyClass.gFun.PlaceAbove(txtDesc, srcBottom);
                int intModuleID = MyClass.gConst.MSG_ID_PAYMENT_VOUCHER;
                MainWindow mainWindow = (MainWindow)Window.GetWindow(this);
                mainWindow.OpenTab(sender, e, intModuleID, MyClass.gConst.OP_TYPE_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            MyClass.sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Hides the shared tooltip once the pointer leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            MyClass.gVar.SmallTooltip.IsOpen = false;
        }

        /// <summary>
        /// Opens the dropdown as soon as the user types, so matching suppliers are visible.
        /// </summary>
        private void cboSupplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(!(sender as ComboBox).IsDropDownOpen)
            {
                (sender as ComboBox).IsDropDownOpen = true;
            }
        }

        private void imgModifyExRate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                HandleModfiyExRate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Same as dateFrom: a user-chosen end date switches the range type to custom.
        /// </summary>
        private void dateTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoading)
            {
                return;
            }
            if (!mblnGotFocusDate)
            {
                return;
            }
            cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
        }

        /// <summary>
        /// Needs a supplier and a keyword. It appends the matching documents without clearing the
        /// rows already in the grid.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsValidSupplier())
                {
                    return;
                }
                if (txtKeywords.Text.Trim().Length <= 0)
                {
                    MessageBox.Show(MyClass.gFun.ReadTextFromLanguage("11248")); //请输入付款单号，然后再点添加
                    return;
                }
                LoadReceiveItems(TAG_ADD);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
