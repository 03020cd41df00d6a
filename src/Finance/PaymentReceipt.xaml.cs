/*
 * Runs a WPF screen that enters, edits or views one customer payment receipt and splits its amount
 * over that customer's sales documents (rows of the sb table), or over a sales-order deposit. The
 * host creates the control and then calls ReceiveData, which sets the mode. For edit or view,
 * LoadRP reads the receipt header and its money_io row, and LoadSB(TAG_EDIT) loads the stored
 * allocations into mcolChose, which is bound to the grid. Searching, adding by keyword and the row
 * buttons change mcolChose (stored rows that are removed go into mcolRemoved), and UpdateTotal
 * keeps the totals in step. Save writes the header, then the allocations or the deposit, then
 * refreshes the received amounts of every touched sales document, all in one transaction on the
 * shared MysqlClass.Connection. An MD5 fingerprint of the form, taken after loading and after
 * saving, tells HandlePrint whether there are unsaved edits.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using seltalor.MyClass;
using seltalor.Settings;
using MySql.Data.MySqlClient;

namespace seltalor.Finance
{
    /// <summary>
    /// Interaction logic for PaymentReceipt.xaml
    /// </summary>
    public partial class PaymentReceipt : UserControl 
    {
        /// <summary>
        /// Rows shown in grd; InitCtrls and LoadSB set this collection as the grid's ItemsSource,
        /// and totals, saving, the SBID list and the fingerprint all read it.
        /// </summary>
        private ObservableCollection<DocPaymentClass> mcolChose = new ObservableCollection<DocPaymentClass> { };
        /// <summary>
        /// Rows already stored in receive_payement_vs_invoice (non-empty RowIDOfVSDoc) that the
        /// user dropped in edit mode; SaveInvoicePayment deletes their rows and GetAllSBID adds
        /// their SBIDs for recalculation, and a successful edit save clears it.
        /// </summary>
        private ObservableCollection<DocPaymentClass> mcolRemoved = new ObservableCollection<DocPaymentClass> { };
        private ObservableCollection<DocPaymentClass> mcolOringal = new ObservableCollection<DocPaymentClass> { };
        /// <summary>
        /// Customer list behind cboCustomer, filled by LoadCustomers from the in-memory customer
        /// cache and searched by the combo's key and mouse handlers.
        /// </summary>
        private ObservableCollection<CSClass> mcolCustomers = new ObservableCollection<CSClass> { };
        /// <summary>
        /// Mode of the screen, compared with OP_TYPE_ADD, OP_TYPE_EDIT and OP_TYPE_VIEW everywhere;
        /// -1 until ReceiveData sets it.
        /// </summary>
        private int mintOPType = -1;
        /// <summary>
        /// Source document type read from the receipt by LoadRP; stays -1 for a plain receipt. A
        /// positive value hides row remove buttons, and DOC_TYPE_SO_DEPOSITE switches saving from
        /// allocations to UpdateSO.
        /// </summary>
        private int mintFromDocType = -1;
        /// <summary>
        /// Id of the source document (sbid or soid) matching mintFromDocType, used by
        /// ShowFromDocType, UpdateSO and GetAllSBIDOfSO.
        /// </summary>
        private int mintFromDocID = -1;
        /// <summary>
        /// Positions of grid columns whose headers InitCtrls replaces with language text on
        /// non-international installs.
        /// </summary>
        private const int INDEX_DATE = 2;
        private const int INDEX_NO = 3;
        private const int INDEX_AMOUNT = 4;
        /// <summary>
        /// Customer/supplier type code passed to the CurrencyClass helpers so they treat
        /// cboCustomer as a customer list.
        /// </summary>
        private const int CS_TYPE_CUSTOMER = 1;
        /// <summary>
        /// True until uc_Loaded first runs; while true the payment, date and checkbox handlers do
        /// nothing and UpdateTotal leaves txtAmountReceived alone.
        /// </summary>
        private bool mblnFirstTimeLoading = true;
        /// <summary>
        /// Id of the receipt on screen, set by ReceiveData in edit/view and by HandlePrint right
        /// after an add save.
        /// </summary>
        private string mstrRPID;
        /// <summary>
        /// row_id of the money_io row paired with this receipt, found by LoadRP and used as the
        /// WHERE key when SaveReceivePayment updates it.
        /// </summary>
        private string mstrRowIDMoneyIO;
        /// <summary>
        /// Comma list of sbids under the source sales order, filled once by GetAllSBIDOfSO and
        /// reused afterwards.
        /// </summary>
        private string mstrAllSBIDOfSO;
        private DateTime mDateTimePayment;
        /// <summary>
        /// Currency of the document; HandleCurrency replaces or fills it, the exchange-rate dialog
        /// works on it, and Save takes the currency id and rate from it.
        /// </summary>
        private CurrencyClass moCSCurreny = new CurrencyClass();
        private CSClass moCS;
        /// <summary>
        /// Modes of LoadSB: TAG_SEARCH reloads by date range, TAG_ADD appends documents matching a
        /// keyword, TAG_EDIT loads the allocations stored for a receipt.
        /// </summary>
        private const int TAG_SEARCH = 1;
        private const int TAG_ADD = 2;
        private const int TAG_EDIT = 3;
        /// <summary>
        /// MD5 fingerprints from GetFlagForNeedSave: the old one is taken after loading or saving,
        /// and NeedSave compares a fresh one with it.
        /// </summary>
        private string mstrOldFlagSave;
        private string mstrNewFlagSave;
        /// <summary>
        /// True while a payment cell has focus, so txtPayment_TextChanged recalculates only on user
        /// typing and not on programmatic updates.
        /// </summary>
        private bool mblnGotFocusPayment;
        /// <summary>
        /// True while dateFrom or dateTo has focus; then a date change switches the range combo to
        /// custom, and the range combo handler skips recalculating the dates.
        /// </summary>
        private bool mblnGotFocusDate;
        /// <summary>
        /// Last key event from the customer combo, replayed by
        /// cboCustomer_PreviewMouseLeftButtonDown to run the same search again.
        /// </summary>
        private KeyEventArgs mLastKeyEventSearchCustomer;
       
        /// <summary>
        /// Returns the id of the loaded or last added receipt; it is null until ReceiveData runs in
        /// edit/view or an add is saved through HandlePrint.
        /// </summary>
        public string GetRPID()
        {
            return mstrRPID;
        }

        /// <summary>
        /// Returns the mode passed to ReceiveData, or -1 before that call.
        /// </summary>
        public int GetOPType()
        {
            return mintOPType;
        }

        /// <summary>
        /// Forces a reload of the customer list from the database and shows the wait cursor
        /// meanwhile.
        /// </summary>
        private void mnuitemRefreshCS_Click(object sender, RoutedEventArgs e)
        {
            LoadCustomers(true, true);
        }

        /// <summary>
        /// Sets Handled to false so later handlers of this wheel event still run.
        /// </summary>
        private void grd_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Scrolls the outer viewer through sysFun only when no drop-down list is open; with one
        /// open, the wheel is left to the list.
        /// </summary>
        private void scrMain_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (IsDropDownOpen() == false)
            {
                sysFun.ScrollViewerPreviewMouseWheel(sender, e);
            }
            
        }
        /// <summary>
        /// Returns true at the first of the six combos that has its drop-down open, and false when
        /// none is open or a check throws.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnDropDownOpen = false;
            try
            {
               
                if (cboCustomer.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboYear.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboMonth.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboDateRangeType.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboPaymentMode.IsDropDownOpen == true)
                {
                    return true;
                }

                if (cboPayee.IsDropDownOpen == true)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnDropDownOpen;
        }
        /// <summary>
        /// Only users with EditExRate or admin rights get the dialog. After the modal dialog
        /// closes, the shown rate is read back from moCSCurreny. A rate of 0 is shown as empty
        /// text, the same empty state HandleCurrency uses and Save rejects.
        /// </summary>
        private void HandleModfiyExRate()
        {
            Settings.CurrencyChangeExRateFromDoc frm = null;
            try
            {
                if (gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1)
                {
                    frm = new Settings.CurrencyChangeExRateFromDoc();
                    frm.Owner = Window.GetWindow(this) as MainWindow;
                    frm.ReceiveData(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, moCSCurreny, moCS, null);
                    frm.ShowDialog();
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
        /// <summary>
        /// Forwards the click on the edit icon to HandleModfiyExRate.
        /// </summary>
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


        /// <summary>
        /// Builds the controls, closes the shared connection, clears the receipt-list refresh flag
        /// and fills the static controls; data is loaded only when ReceiveData is called
        /// afterwards.
        /// </summary>
        public PaymentReceipt()
        {
            try
            {
                this.InitializeComponent();
                MysqlClass.CloseCnn(false);
                gVar.NeedRefreshReceivePaymentQuery = false;
                InitCtrls();
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Deep-copies each row field by field into a new collection and then points the ref
        /// argument at it. Returns true on success. The parameter names hide the fields of the same
        /// names, so the copy comes from whatever collection the caller passes.
        /// </summary>
        private bool CopyData(ObservableCollection<DocPaymentClass> mcolChose, ref ObservableCollection<DocPaymentClass> mcolOriginal)
        {
            bool blnResult = false;
            try
            {
                ObservableCollection<DocPaymentClass> colCopy = new ObservableCollection<DocPaymentClass>();
                foreach (DocPaymentClass oSource in mcolChose)
                {
                    DocPaymentClass oDP = new DocPaymentClass();
                    oDP.SN = oSource.SN;
                    oDP.Date = oSource.Date;
                    oDP.DocNo = oSource.DocNo;
                    oDP.SBID = oSource.SBID;
                    oDP.IsReturn = oSource.IsReturn;
                    oDP.RowIDOfVSDoc = oSource.RowIDOfVSDoc;
                    oDP.Amount = oSource.Amount;
                    oDP.AmountReceived = oSource.AmountReceived;
                    oDP.BalanceDue = oSource.BalanceDue;
                    oDP.Payment = oSource.Payment;
                    oDP.IsEnabled = oSource.IsEnabled;
                    oDP.IsNewAdded = oSource.IsNewAdded;
                    oDP.IsVisibleRemoveBtn = oSource.IsVisibleRemoveBtn;
                    oDP.CurrencySymbol = oSource.CurrencySymbol;
                    colCopy.Add(oDP);
                }
                mcolOriginal = colCopy;
                blnResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        /// <summary>
        /// Fills the time, year, month, range and payment-mode combos, selects the current year,
        /// month and day, binds the empty grid, and restores this user's saved range type and
        /// full-payment default.
        /// </summary>
        private void InitCtrls()
        {
            try
            {
                mcolChose.Clear();
                mcolRemoved.Clear();
                gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);
                sysFun.cboLoadYearAccountPeriod(cboYear);
                sysFun.cboLoadMoth(cboMonth);
                cboYear.SelectedValue = gFun.GetCurYear();
                cboMonth.SelectedValue = DateTime.Now.Month.ToString();
                dateVoucher.SelectedDate = DateTime.Now; 
                grd.ItemsSource = null;
                grd.ItemsSource = mcolChose;
                sysFun.cboLoadDateRangeForStatement(cboDateRangeType);
                // The stored range type is parsed with int.Parse, so a non-numeric stored value
                // throws and the catch skips the rest of this setup.
                int intRangeType = int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "DATE_RANGE_TYPE", MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH.ToString()));
                cboDateRangeType.SelectedValue = intRangeType.ToString();
                // A stored value that is not among the combo's items leaves SelectedValue null, so
                // both the combo and the working value fall back to this month.
                if (cboDateRangeType.SelectedValue ==null)
                {
                    cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                    intRangeType = MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                }                
                // A custom range has no stored bounds, so the dates are computed as this month
                // while the combo still shows custom.
                if(intRangeType==MyClass.gConst.DATE_RANGE_TYPE_CUSTOM)
                {
                    intRangeType=MyClass.gConst.DATE_RANGE_TYPE_THIS_MONTH;
                }
                sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, intRangeType, dateFrom, dateTo);
                MyClass.PaymentModeClass.cboLoadPaymentMode(cboPaymentMode, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT,"PAYMENT_MODE",false,false);
                string strPaymentTypeText;
                string strHintText;
                // International and local installs use different language ids for the
                // unpaid-document label and the keyword hint.
                if(gVar.gblnIsInstalledInternationalSW)
                {
                    strPaymentTypeText = gFun.ReadTextFromLanguage("11232");
                    strHintText = gFun.ReadTextFromLanguage("11287");
                }
                else
                {
                    strPaymentTypeText = gFun.ReadTextFromLanguage("11233");
                    strHintText = gFun.ReadTextFromLanguage("11288");
                }
                txtUnpaidInvoice.Text = strPaymentTypeText;
                MaterialDesignThemes.Wpf.HintAssist.SetHint(txtKeywords, strHintText);
                txtAccountsReceivable.Text = null;
                // The full-payment default comes from the per-user ini file and counts as checked
                // when nothing is stored (default "1").
                if (int.Parse(sysFun.ReadIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "DEF_RECEIVE_FULL_PAYMENT", "1")) == 1)
                {
                    chkDefaultReceiveFullPayment.IsChecked = true;
                }
                else
                {
                    chkDefaultReceiveFullPayment.IsChecked = false;
                }
                if (gVar.gblnIsInstalledInternationalSW == false)
                {
                    grd.Columns[INDEX_DATE].Header = gFun.ReadTextFromLanguage("11337");
                    grd.Columns[INDEX_NO].Header = gFun.ReadTextFromLanguage("10787");
                    grd.Columns[INDEX_AMOUNT].Header = gFun.ReadTextFromLanguage("11338");
                }

                txtPrimary.Text = gVar.PrimaryCurrency.CurrencyCode;
                // At this point mintOPType is still -1, because ReceiveData has not run yet.
                CurrencyClass.SetVisibleCurrency(mintOPType, CS_TYPE_CUSTOMER, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Sums the Payment strings of every row, writes the row count and the total formatted with
        /// AmountDP decimals, and, after first loading, copies the total into txtAmountReceived
        /// when it changed. For example, payments "100", "" and "-20.5" give a total of 79.5, and
        /// if the old total was 0 the amount received becomes that formatted total too.
        /// </summary>
        private void UpdateTotal()
        {
            int i;
            decimal curReceiveTotalAmount;
            decimal curOldAmount;
            curReceiveTotalAmount = 0;
            try
            {
                curOldAmount = decimal.Parse(txtTotalPayment.Text);
                for (i = 0; i < mcolChose.Count; i++)
                {
                    // Empty or null payments count as zero; a non-numeric payment makes
                    // decimal.Parse throw, so the totals are left as they were and a message
                    // shows.
                    if(mcolChose[i].Payment!=null && mcolChose[i].Payment.Length>0)
                    {
                        curReceiveTotalAmount = curReceiveTotalAmount + decimal.Parse(mcolChose[i].Payment);
                    }
                }
                txtTotalRows.Text = mcolChose.Count.ToString();
                txtTotalPayment.Text = gFun.Thousands(curReceiveTotalAmount, gVar.SysPara.AmountDP);
                // While loading, the amount received read from the stored receipt must not be
                // replaced by the allocation total.
                if (mblnFirstTimeLoading==false)
                {
                    if (curOldAmount != curReceiveTotalAmount)
                    {
                        txtAmountReceived.Text = txtTotalPayment.Text;
                    }
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
      
        /// <summary>
        /// Builds one query over sb for the selected customer and owner and turns each row into a
        /// DocPaymentClass. Returns at once if no customer is selected. strRPID is used only in
        /// TAG_EDIT, where it limits the join to that receipt's allocations.
        /// </summary>
        private void LoadSB(int intTag,string strRPID=null,bool blnNeedCloseCnn=false)
        {
            string strSQL;
            string strCSID;
            string strKeywords;
            MySqlDataReader dr = null;
            MySqlCommand cmd = new MySqlCommand();
            bool blnIsInstalledInternationalSW;
            bool blnExistedInvoice=false;
            bool blnNeed;
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }
                strCSID = cboCustomer.SelectedValue.ToString();
                // Callers that pass true get the shared connection closed with CloseCnn(false)
                // before this query runs.
                if(blnNeedCloseCnn)
                {
                    MysqlClass.CloseCnn(false);
                }
                // TAG_ADD appends to the rows already listed; the other modes start from an empty
                // list.
                if (intTag != TAG_ADD)
                {
                    mcolChose.Clear();
                }
                // voucher_date_new is formatted as yyyy-mm-dd so that gFun.StrToDate can parse it
                // before it is shown as a short date.
                strSQL = "select distinct sb.sbid,sb.voucher_date,is_return,DATE_FORMAT(sb.voucher_date, '%Y-%m-%d') as voucher_date_new";
                // International installs show the invoice number for sales and the voucher number
                // for returns (is_return non-zero); local installs always show the voucher number.
                if (gVar.gblnIsInstalledInternationalSW == true)
                {
                    blnIsInstalledInternationalSW = true;
                    strSQL += ",if(is_return=0,sb.invoice_no,sb.voucher_no) as doc_no ";
                    
                }
                else
                {
                    blnIsInstalledInternationalSW = false;
                    strSQL += ",sb.voucher_no as doc_no ";
                }
                

                // MySQL FORMAT renders the amounts with AmountDP decimals and the app's locale.
                // The balance is rounded total minus rounded received: with AmountDP 2, a total of
                // 150 and 50 received give balance_due 100.00.
                strSQL = strSQL +  " ,FORMAT(sb.total_amount_after_discount,"+gVar.SysPara.AmountDP.ToString()  + ","+gFun.GetMySQLLocale()+")"+ " as total_amount_new ,FORMAT(sb.amount_received," + gVar.SysPara.AmountDP.ToString()  + ","+gFun.GetMySQLLocale()+")" + " as total_paid_new ,FORMAT(round(sb.total_amount_after_discount," + gVar.SysPara.AmountDP.ToString()  + ")-round(sb.amount_received," + gVar.SysPara.AmountDP.ToString()  + ")," + gVar.SysPara.AmountDP.ToString()  + "," + gFun.GetMySQLLocale() + ")" + " as balance_due";
                // Only TAG_EDIT reads the stored payment and the allocation row id; the other
                // modes get payment 0 and an empty row id, which marks the row for insertion
                // later.
                if (intTag == TAG_EDIT)
                {
                    strSQL += ",FORMAT(receive_payement_vs_invoice.payment,"+gVar.SysPara.AmountDP.ToString()+","+gFun.GetMySQLLocale() +")" + " as payment_new,receive_payement_vs_invoice.row_id as row_id_for_rs_invoice";
                }
                else
                {
                    strSQL += ", 0 as payment_new,'' as row_id_for_rs_invoice";
                }

                strSQL += " from sb  ";
                // The inner join keeps only sales documents allocated by this receipt, under the
                // receipt's source document type, or under the plain receive-payment type when
                // there is no source.
                if(intTag==TAG_EDIT)
                {
                    strSQL +=" inner join receive_payement_vs_invoice  on receive_payement_vs_invoice.sbid=sb.sbid and receive_payement_vs_invoice.from_doc_type_id=";
                    if(mintFromDocType>0)
                    {
                        strSQL+=mintFromDocType.ToString();
                    }
                    else
                    {
                        strSQL+=MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString();
                    }
                    

                }
                strSQL += " where sb.customer_id=" + strCSID + " and sb.owner_id=" + gVar.gstrOwnerID;
                if(intTag==TAG_EDIT)
                {
                    strSQL = strSQL + " and receive_payement_vs_invoice.rpid=" + strRPID;
                }
                else if(intTag==TAG_SEARCH)
                {

                    // Search mode applies each date bound only when it is set, and both bounds are
                    // inclusive.
                    if (dateFrom.SelectedDate != null)
                    {
                        strSQL = strSQL  + " and sb.voucher_date>=" + gFun.SngQuote(gFun.FormatDateTime((DateTime)dateFrom.SelectedDate, false, true));
                    }
                    if (dateTo.SelectedDate != null)
                    {
                        strSQL = strSQL  + " and sb.voucher_date<=" + gFun.SngQuote(gFun.FormatDateTime((DateTime)dateTo.SelectedDate, true, false));
                    }
                }
                else if(intTag==TAG_ADD)
                {
                    // The keyword is trimmed, lowercased, wrapped in % and bound as @keywords, so
                    // it matches anywhere in the document number.
                    strKeywords = txtKeywords.Text.Trim().ToLower();
                    if(strKeywords.Length>0)
                    {
                        cmd.Parameters.AddWithValue("@keywords", "%" + strKeywords + "%");
                        if (blnIsInstalledInternationalSW == true)
                        {
                            strSQL = strSQL + " and (sb.invoice_no like @keywords or sb.voucher_no like @keywords )";
                        }
                        else
                        {
                            strSQL = strSQL + " and sb.voucher_no like @keywords";
                        }
                    }
                }


                // New receipts list only documents with something outstanding. abs lets returns
                // count too: a total of -50 with -20 received gives 50 - 20 = 30 > 0, so the
                // return is listed.
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    strSQL += " and  (abs(sb.total_amount_after_discount)-abs(sb.amount_received))>0 ";
                }
                strSQL = strSQL + " order by sb.voucher_date asc ";
                cmd.CommandText = strSQL;
                cmd.Connection = MysqlClass.Connection;
                cmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                dr = cmd.ExecuteReader();

                
                // Serial numbers continue from the current row count, so rows appended in add mode
                // follow the existing ones.
                int intNumber = mcolChose.Count;
                while (dr.Read())
                {
                    blnNeed = true;
                    // Set for any fetched row, duplicates included, so the no-document message
                    // appears only when the query itself matched nothing.
                    if(blnExistedInvoice==false)
                    {
                        blnExistedInvoice = true;
                    }
                    // In add mode, documents already in the grid are skipped by comparing sbid.
                    if (intTag==TAG_ADD)
                    {
                        if (ExistSBID(dr["sbid"].ToString()) == true)
                        {
                            blnNeed = false;
                        }
                        
                    }
                    if(blnNeed==true)
                    {
                        intNumber++;
                        DocPaymentClass oDP = new DocPaymentClass();
                        oDP.SN = intNumber;
                        oDP.Date = gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                        oDP.DocNo = dr["doc_no"].ToString();
                        oDP.SBID = dr["sbid"].ToString();
                        oDP.IsReturn = int.Parse(dr["is_return"].ToString());
                        if (intTag == TAG_EDIT)
                        {
                            oDP.RowIDOfVSDoc = dr["row_id_for_rs_invoice"].ToString();
                        }
                        else
                        {
                            oDP.RowIDOfVSDoc = null;
                        }


                        oDP.Amount = dr["total_amount_new"].ToString();
                        oDP.AmountReceived = dr["total_paid_new"].ToString();
                        oDP.BalanceDue = dr["balance_due"].ToString();
                        // Edit mode keeps the stored payment. New rows start at the full balance
                        // due when the default-full-payment box is checked, otherwise at "0".
                        if(intTag==TAG_EDIT)
                        {
                            oDP.Payment = dr["payment_new"].ToString();
                        }
                        else
                        {
                            if (chkDefaultReceiveFullPayment.IsChecked == true)
                            {
                                oDP.Payment = oDP.BalanceDue;
                            }
                            else
                            {
                                oDP.Payment = "0";
                            }
                            
                        }
                        // In view mode every row is read-only.
                        oDP.IsEnabled = !(mintOPType == MyClass.gConst.OP_TYPE_VIEW);
                       
                        if(intTag==TAG_EDIT)
                        {
                            oDP.IsNewAdded = false;
                        }
                        else
                        {
                            oDP.IsNewAdded = true;

                        }


                        // Receipts created from another document never show the remove button;
                        // otherwise the button follows the row's editability.
                        if (mintFromDocType > 0)
                        {
                            oDP.IsVisibleRemoveBtn = false;
                        }
                        else
                        {
                            oDP.IsVisibleRemoveBtn = oDP.IsEnabled;
                        }
                        oDP.CurrencySymbol = moCSCurreny.CurrencySymbol;
                        mcolChose.Add(oDP);
                    }
                }
                // An add search that matched nothing shows a message and returns before rebinding
                // and totaling; the finally block still closes the reader and selects the keyword.
                if(intTag==TAG_ADD)
                {
                    if (blnExistedInvoice == false)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30239"));
                        return;
                    }
                }

                grd.ItemsSource = mcolChose;
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (!(dr == null))
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                }
                // Selects the keyword text so the next typing replaces it.
                if(intTag==TAG_ADD)
                {
                    txtKeywords.SelectAll();
                }
            }
        }
        /// <summary>
        /// Reads the receipt header joined to its money_io row (plus the currency row when
        /// multi-currency sales are on) into the controls and the source-document fields, then
        /// reads the money_io row id and remark in a second query. Last, it loads customers and
        /// selects the receipt's customer. An empty id skips both queries, so no customer is
        /// selected.
        /// </summary>
        private void LoadRP(string strRPID,bool blnNeedCloseCnn=true)
        {
            string strSQL;
            string strCSID=null;
            MySqlDataReader dr = null;
            try
            {
                if(!(strRPID ==null || strRPID.Length == 0))
                {
                    strSQL = "select receipt.*,money_io.remark as desc_new,receipt.ex_rate as ex_rate_new ";
                    if (gVar.SysPara.EnableMCurrencySales == true)
                    {
                        strSQL += ",currency.*,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d %H:%i:%s') as date_new ";
                    }
                    strSQL = strSQL + " from receipt  inner join money_io on money_io.voucher_id=receipt.receipt_id and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString();
                    if (gVar.SysPara.EnableMCurrencySales == true)
                    {
                        strSQL += " left join currency on currency.row_id=receipt.currency_id ";
                    }
                    strSQL = strSQL + " where receipt.receipt_id=" + strRPID;
                    // The reader holds the shared connection, so it has to be closed before the
                    // next command runs on that connection; the blocks below close it after each
                    // query.
                    dr = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                    if (dr.Read() == true)
                    {
                        mintFromDocType = int.Parse(dr["from_doc_type"].ToString());
                        mintFromDocID = int.Parse(dr["from_doc_id"].ToString());
                        DateTime dtDate;
                        dtDate = Convert.ToDateTime(dr["voucher_date"]);
                        gFun.ShowTime(cboHour, cboMinute, cboSecond, dtDate);
                        dateVoucher.SelectedDate = dtDate;
                        // account_period is stored as a date, and only its year and month are
                        // shown.
                        dtDate = Convert.ToDateTime(dr["account_period"]);
                        cboYear.SelectedValue = dtDate.Year.ToString();
                        cboMonth.SelectedValue = dtDate.Month.ToString();
                        txtVoucherNo.Text = dr["voucher_no"].ToString();
                        strCSID = dr["customer_id"].ToString();
                        txtAmountReceived.Text = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                        cboPaymentMode.SelectedValue = dr["payment_mode_id"].ToString();
                        cboPayee.SelectedValue = dr["payee_id"].ToString();
                        // A DBNull remark leaves txtDesc unchanged; the second query below writes
                        // the remark again in any case.
                        if (!(dr["desc_new"] is DBNull))
                        {
                            txtDesc.Text = dr["desc_new"].ToString();
                        }

                        CurrencyClass.SetCurrencyOfDocByDr(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, dr, moCSCurreny);

                    }
                    if (!(dr == null))
                    {
                        if (dr.IsClosed == false)
                        {
                            dr.Close();
                        }
                        dr = null;
                    }
                    // Reset first so that a missing money_io row leaves no row id from an earlier
                    // receipt behind.
                    mstrRowIDMoneyIO = null;
                    strSQL = "select row_id,remark,voucher_date  from money_io ";
                    strSQL = strSQL + " where owner_id = " + gVar.gstrOwnerID;
                    strSQL = strSQL + " and voucher_type_id="+MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString();
                    strSQL = strSQL + " and voucher_id=" + strRPID;
                    dr = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                    if (dr.Read() == true)
                    {
                        mDateTimePayment = Convert.ToDateTime(dr["voucher_date"]);
                        txtDesc.Text = dr["remark"].ToString();
                        mstrRowIDMoneyIO = dr["row_id"].ToString();

                    }
                    if (!(dr == null))
                    {
                        if (dr.IsClosed == false)
                        {
                            dr.Close();
                        }
                        dr = null;
                    }
                }

                // Customers must be loaded before setting SelectedValue, because the value can
                // only match a loaded item; CheckIfNeedReloadCS retries with a forced reload if it
                // did not match.
                LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                cboCustomer.SelectedValue = strCSID;
                CheckIfNeedReloadCS(strCSID);
                
                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (!(dr == null))
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
        }
        /// <summary>
        /// Saves with the defaults, so a new receipt clears the form and a success message is
        /// shown.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }
        /// <summary>
        /// Resets the debt, terms, totals and description and empties both row lists; customer,
        /// dates, payment mode and payee stay as they are.
        /// </summary>
        private void ClearData()
        {
            try
            {
                txtAccountsReceivable.Text = "";
                txtPaymentTerms.Text = "";
                mcolChose.Clear();
                mcolRemoved.Clear();
                txtTotalRows.Text = "0";
                txtAmountReceived.Text = "0";
                txtTotalPayment.Text = "0";
                txtDesc.Text = "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// With multi-currency sales on, it optionally takes the customer's default currency from
        /// the combo; if the currency id is still -1 it loads it from the database, and a failed
        /// load shows a message and returns before any label changes. The rate shows "1" for the
        /// primary currency, empty for 0, otherwise the rate. With multi-currency off, the primary
        /// currency is copied into moCSCurreny with rate 1. Then the labels and the symbol on every
        /// row are refreshed.
        /// </summary>
        private void HandleCurrency(string strCSID, bool blnLoadDefaultCSCurrency)
        {
            try
            {
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    if (blnLoadDefaultCSCurrency == true)
                    {
                        CurrencyClass.GetCSCurrencyFromComboBox(CS_TYPE_CUSTOMER, cboCustomer, ref moCSCurreny);
                    }
                    if (moCSCurreny.CurrencyID == -1)
                    {
                        CurrencyClass oLoadedCurrency = CurrencyClass.LoadCurrencyOfCustomer(strCSID);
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
                CurrencyClass.SetVisibleCurrency(mintOPType, CS_TYPE_CUSTOMER, imgModifyExRate, spExRateAndEdit, spWholeExRate, cboCustomer, moCSCurreny);
                txtSymbolTotalPayment.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolAR.Text = moCSCurreny.CurrencySymbol;
                txtCodeAndSymbolAmountReceived.Text = moCSCurreny.CurrencySymbol;
                int i;
                for(i= 0;i<mcolChose.Count;i++)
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
        /// A customer change runs the edit-mode confirmation, then sets the currency before LoadSB
        /// so new rows take the right currency symbol, then shows debt and terms and reloads
        /// documents by date range.
        /// </summary>
        private void cboCustomer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    return;
                }
                // Passing -1 instead of TAG_SEARCH selects the second confirmation text.
                if (CheckBeforeReloadInvoicesForEdit(-1) == false)
                {
                    return;
                }
                string strCS_ID = cboCustomer.SelectedValue.ToString();
                HandleCurrency(strCS_ID, true);
                CustomerDebt(strCS_ID);
                GetPaymentTerms(strCS_ID);
                LoadSB(TAG_SEARCH);

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows the debt panel with CSClass.GetTotalDue for a non-empty customer id; an empty or
        /// null id collapses the panel.
        /// </summary>
        private void CustomerDebt(string strCustomerID)
        {
            try
            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    spDebt.Visibility = Visibility.Visible;
                    txtAccountsReceivable.Text = CSClass.GetTotalDue(strCustomerID, null, null);


                }
                else
                {
                    spDebt.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// strSQL is reused to hold the query result, so an empty customer id leaves it null and
        /// clears the terms text.
        /// </summary>
        private void GetPaymentTerms(string strCustomerID)
        {
            string strSQL = null;
            try
            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    strSQL = "select  payment_terms.note from customer_supplier";
                    strSQL = strSQL + " inner join payment_terms on payment_terms.row_id=customer_supplier.payment_terms_id";
                    strSQL = strSQL + " where customer_supplier.owner_id=" + gVar.gstrOwnerID;
                    strSQL = strSQL + " and customer_supplier.row_id=" + strCustomerID;
                    strSQL = MysqlClass.GetOneFieldValue(strSQL, false);
                }
                txtPaymentTerms.Text = strSQL;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// The clicked Image's Tag holds the row's SN. In edit mode a stored row is recorded in
        /// mcolRemoved once, the row is dropped, and the rest are renumbered and totaled; removing
        /// SN 2 of 3 leaves SN 1 and 2.
        /// </summary>
        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int i;
                int intSN = int.Parse((sender as System.Windows.Controls.Image).Tag.ToString());
                for(i=0;i<mcolChose.Count;i++)
                {
                    if(mcolChose[i].SN==intSN)
                    {
                        if(mintOPType== MyClass.gConst.OP_TYPE_EDIT && mcolChose[i].RowIDOfVSDoc!=null && mcolChose[i].RowIDOfVSDoc.Length>0 && ExistInvoiceInRemoveList(mcolChose[i].RowIDOfVSDoc)==false)
                        {
                            mcolRemoved.Add(mcolChose[i]);
                        }
                        mcolChose.RemoveAt(i);
                        UpdateSN();
                        UpdateTotal();
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Renumbers the rows 1..n in list order so SN stays equal to position plus one, which the
        /// remove icon's Tag lookup relies on.
        /// </summary>
        private void UpdateSN()
        {
            int i = 0;
            try
            {
                for (i = 0; i < mcolChose.Count; i++)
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
        /// The customer is editable in add mode, and in edit mode only when the receipt has no
        /// source document. Payee, period, date and time are editable outside view mode except for
        /// sales-order deposits; amount, payment mode and description only need a non-view mode.
        /// </summary>
        private void SetEnable(int intFromDocType, int intOPType)
        {
            try
            {
                if(intOPType== MyClass.gConst.OP_TYPE_ADD)
                {
                    cboCustomer.IsEnabled = true;
                }
                else if (intFromDocType < 0 && intOPType != MyClass.gConst.OP_TYPE_VIEW)
                {
                    cboCustomer.IsEnabled = true;
                }
                else
                {
                    cboCustomer.IsEnabled = false;
                }

                bool blnOperationIsNotView;
                if(intOPType== MyClass.gConst.OP_TYPE_VIEW)
                {
                    blnOperationIsNotView= false;
                }
                else
                {
                    blnOperationIsNotView = true;
                }


                txtAmountReceived.IsEnabled = blnOperationIsNotView;
                cboPaymentMode.IsEnabled = blnOperationIsNotView;
                cboPayee.IsEnabled = blnOperationIsNotView && intFromDocType != MyClass.gConst.DOC_TYPE_SO_DEPOSITE;
                cboYear.IsEnabled = cboPayee.IsEnabled;
                cboMonth.IsEnabled = cboPayee.IsEnabled;
                dateVoucher.IsEnabled = cboPayee.IsEnabled;
                cboHour.IsEnabled = cboPayee.IsEnabled;
                cboMinute.IsEnabled = cboPayee.IsEnabled;
                cboSecond.IsEnabled = cboPayee.IsEnabled;
                txtDesc.IsEnabled = blnOperationIsNotView;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The document-number panel and time appear only outside add mode; the full-payment
        /// checkbox appears only in add. Receipts from SB or SR hide the edit buttons; deposits
        /// hide the operation bar and use Hidden for the grid and totals, so those keep their
        /// layout space.
        /// </summary>
        private void SetVisible(int intFromDocType, int intOPType)
        {
            try
            {
                if(intOPType== MyClass.gConst.OP_TYPE_ADD)
                {
                    spDocumentNo.Visibility = Visibility.Collapsed;
                    chkDefaultReceiveFullPayment.Visibility = Visibility.Visible;
                }
                else
                {
                    spDocumentNo.Visibility = Visibility.Visible;
                    chkDefaultReceiveFullPayment.Visibility = Visibility.Collapsed;
                }

               

                if(intFromDocType== MyClass.gConst.DOC_TYPE_SB || intFromDocType== MyClass.gConst.DOC_TYPE_SR)
                {
                    spEditButtons.Visibility = Visibility.Collapsed;
                }
                else if(intFromDocType== MyClass.gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    spOperationBar.Visibility = Visibility.Collapsed;
                    grd.Visibility = Visibility.Hidden;
                    spTotalPayment.Visibility = Visibility.Hidden;
                    spTotalRows.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (intOPType== MyClass.gConst.OP_TYPE_VIEW)
                    {
                        spEditButtons.Visibility = Visibility.Collapsed;

                    }
                    else
                    {
                        spEditButtons.Visibility = Visibility.Visible;
                    }
                }
                if (intOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    spTime.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spTime.Visibility = Visibility.Visible;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Entry point after construction: stores the mode, sets the save caption, loads payees and
        /// works out whether customers need reloading. Add mode can preselect a customer and, with
        /// an invoice number, runs an add search and copies its total into the amount received.
        /// Edit/view loads the receipt, currency, terms, allocations (not for deposits) and debt,
        /// then takes the baseline fingerprint. Permissions, visibility and enabling run last
        /// because they depend on the mode and the source type.
        /// </summary>
        public void ReceiveData(int intOPType, string strRPID = null, string strCustomerID = null, string strInvoiceNo = null)
        {
            try
            {
                mintOPType = intOPType;
                sysFun.SetSaveButtonContent(btnSave, intOPType);
                EmployeeClass.cboLoadEmployee(cboPayee, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "EMPLOYEE", mintOPType == MyClass.gConst.OP_TYPE_ADD,true,true,false,false,false,true);
                // sysFun is asked only when the flag is not already set, so a pending reload
                // request is never cleared here.
                if (gVar.NeedReloadCustomerComboBox == false)
                {
                    gVar.NeedReloadCustomerComboBox = sysFun.NeedReloadCS(true);
                }
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                    if (strCustomerID != null)
                    {
                        LoadCustomers(false, gVar.NeedReloadCustomerComboBox);
                        cboCustomer.SelectedValue = strCustomerID;
                        // If strCustomerID is not among the loaded customers, SelectedValue stays
                        // null, ToString throws, and the catch skips the rest of ReceiveData.
                        HandleCurrency(cboCustomer.SelectedValue.ToString(), true);
                        CustomerDebt(strCustomerID);
                        GetPaymentTerms(strCustomerID);
                    }

                    // Only the invoice-number path overwrites txtAmountReceived directly, because
                    // UpdateTotal does not copy the total during first loading.
                    if (strInvoiceNo != null)
                    {
                        txtKeywords.Text = strInvoiceNo;
                        LoadSB(TAG_ADD);
                        txtAmountReceived.Text = txtTotalPayment.Text;
                    }
                }
                else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT || mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    mstrRPID = strRPID;
                    LoadRP(strRPID, false);
                    
                    if(cboCustomer.SelectedValue!=null)
                    {
                        // Passing false keeps the currency that LoadRP read from the stored
                        // receipt instead of the customer's default.
                        HandleCurrency(cboCustomer.SelectedValue.ToString(), false);
                        GetPaymentTerms(cboCustomer.SelectedValue.ToString());
                    }
                   

                    // Deposits have no invoice allocations to show.
                    if (mintFromDocType != MyClass.gConst.DOC_TYPE_SO_DEPOSITE)
                    {
                        LoadSB(TAG_EDIT, strRPID);
                    }

                    if (cboCustomer.SelectedValue != null)
                    {
                        CustomerDebt(cboCustomer.SelectedValue.ToString());
                    }
                    // The baseline is taken after everything is loaded, so NeedSave reports only
                    // the user's later changes.
                    mstrOldFlagSave = GetFlagForNeedSave();
                }
                Permission();
                SetVisible(mintFromDocType, intOPType);
                SetEnable(mintFromDocType, intOPType);
                ShowFromDocType(mintFromDocType);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// When the customer id did not match any item, the customer flag is set, the list is
        /// reloaded from the database, and the id is selected again.
        /// </summary>
        private void CheckIfNeedReloadCS(string strCSID)
        {
            try
            {
                if (cboCustomer.SelectedValue == null)
                {
                    sysFun.SetFlagOfCustomer(true);
                    LoadCustomers(false, true);
                    cboCustomer.SelectedValue = strCSID;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// For an SB source it shows the invoice or voucher number of that sb row (by install
        /// type). For an SO deposit it shows the order's voucher number. Any other value collapses
        /// the source panel.
        /// </summary>
        private void ShowFromDocType(int intFromDocTypeID)
        {
            try
            {
                string strSQL;
                if (intFromDocTypeID == MyClass.gConst.DOC_TYPE_SB)
                {
                    spSONo.Visibility = Visibility.Collapsed;
                    spSBNo.Visibility = Visibility.Visible;
                    txtDocFrom.Text = sysFun.GetSBName();
                    strSQL = "select ";
                    if (gVar.gblnIsInstalledInternationalSW == true)
                    {
                        strSQL += " invoice_no ";
                        txtSBNoTitle.Text = gFun.ReadTextFromLanguage("11268");
                    }
                    else
                    {
                        strSQL += " voucher_no ";
                        txtSBNoTitle.Text = gFun.ReadTextFromLanguage("11267");
                    }
                    strSQL = strSQL + " from sb  where owner_id=" + gVar.gstrOwnerID + " and sbid=" + mintFromDocID.ToString();
                    txtSBNo.Text = MysqlClass.GetOneFieldValue(strSQL, false);
                }
                else if (intFromDocTypeID == MyClass.gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    spSONo.Visibility = Visibility.Visible;
                    spSBNo.Visibility = Visibility.Collapsed;
                    txtDocFrom.Text = gFun.ReadTextFromLanguage("20412");
                    strSQL = "select voucher_no from so ";
                    strSQL = strSQL + " where owner_id=" + gVar.gstrOwnerID + " and soid=" + mintFromDocID.ToString();
                    txtSONo.Text = MysqlClass.GetOneFieldValue(strSQL, false);
                }
                else
                {
                    spFromDocTypeInfo.Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows or hides save, payment terms, print/preview/export/printer settings, query and new
        /// buttons from the mode, system settings and the user's rights; admin unlocks every
        /// button.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (mintOPType == MyClass.gConst.OP_TYPE_VIEW)
                {
                    btnSave.Visibility = Visibility.Hidden;
                }
                else
                {
                    btnSave.Visibility = Visibility.Visible;
                }

                if (gVar.SysPara.EnabledPaymentTerms == true)
                {
                    spPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    spPaymentTerms.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.ReceivePaymentPrint == 1 || gVar.gUser.IsAdmin == 1)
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

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ReceivePaymentView == 1)
                {
                    btnQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    btnQuery.Visibility = Visibility.Collapsed;
                }

                // The new-receipt button uses the same ReceivePaymentView right as the query
                // button.
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ReceivePaymentView == 1)
                {
                    btnNew.Visibility = Visibility.Visible;
                }
                else
                {
                    btnNew.Visibility = Visibility.Collapsed;
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Add mode inserts the receipt, reads back its id into strRPID, and inserts a money_io row
        /// with amount 0, paid equal to the amount and due_added its negation. Edit mode updates
        /// both rows in one command. Returns the affected-row count, -1, or for a failed first
        /// insert whatever that insert returned.
        /// </summary>
        private int SaveReceivePayment(MySqlTransaction transaction,string strCustomerID, string strPayeeID, string strVoucherDate, string strAccountPeriod,
            string strDesc, string strVoucherNo, string strAmountReceived, string strPaymentModeID, ref string strRPID,int intCurrencyID,string strExRate)
        {
            int intResult = 0;
            string strSQL;
            string strAmount;
            try
            {

                // The due change is the amount with a leading minus: "250.00" gives "-250.00".
                strAmount = "-" + strAmountReceived;
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {

                    strSQL = "insert into receipt(owner_id,customer_id,payee_id,voucher_no,voucher_date,description,total_amount,";
                    strSQL = strSQL + "payment_mode_id,created_by,account_period,currency_id,ex_rate)values ";
                    strSQL = strSQL + "(" + gVar.gstrOwnerID + "," + strCustomerID + "," + strPayeeID + "," + gFun.SngQuote(strVoucherNo);
                    strSQL = strSQL + "," + gFun.SngQuote(strVoucherDate) + ",@description," + strAmountReceived;
                    strSQL = strSQL + "," + strPaymentModeID + "," + gVar.gUser.UserID.ToString() + "," + gFun.SngQuote(strAccountPeriod) + "," + intCurrencyID.ToString()+","+strExRate+")";
                    intResult = ExecuteWithDescription(strSQL, strDesc, transaction);
                    // Returns early when the receipt insert affected no row.
                    if (intResult <= 0)
                    {
                        return intResult;
                    }
                    // The new id is found again by owner, customer and voucher number, taking the
                    // highest id when several rows match.
                    strSQL = "select receipt_id from receipt where owner_id= " + gVar.gstrOwnerID;
                    strSQL = strSQL + " and customer_id=" + strCustomerID;
                    strSQL = strSQL + " and voucher_no=" + gFun.SngQuote(strVoucherNo);
                    strSQL = strSQL + " order by receipt_id desc limit 0,1";
                    strRPID = MysqlClass.GetOneFieldValue(strSQL, false);
                    strSQL = "insert into money_io(owner_id,customer_supplier_id,voucher_type_id,voucher_id,";
                    strSQL = strSQL + "voucher_date,amount,paid,due_added,settlement_account_id,created_by,remark,currency_id,ex_rate)";
                    strSQL = strSQL + "values(" + gVar.gstrOwnerID + "," + strCustomerID + "," + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," + strRPID + ",";
                    strSQL = strSQL + gFun.SngQuote(strVoucherDate) + ",0," + strAmountReceived + "," + strAmount + "," + strPaymentModeID + "," + gVar.gUser.UserID.ToString() + ",@description," + intCurrencyID.ToString() + "," + strExRate + ")";
                    intResult = ExecuteWithDescription(strSQL, strDesc, transaction);
                    if (intResult <= 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    strSQL = "update receipt set  customer_id=" + strCustomerID + ",payee_id=" + strPayeeID + ",voucher_date=" + gFun.SngQuote(strVoucherDate);
                    strSQL = strSQL + ",description=@description,total_amount=" + strAmountReceived;
                    strSQL = strSQL + ",payment_mode_id=" + strPaymentModeID + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false, false)) + ",account_period=" + gFun.SngQuote(strAccountPeriod);
                    strSQL = strSQL + ",currency_id=" + intCurrencyID.ToString()+",ex_rate="+strExRate;
                    strSQL = strSQL + " where receipt_id=" + strRPID;
                    strSQL = strSQL + ";";
                    // Both statements go to the server in one command, joined by ";", with
                    // @description bound once for both.
                    strSQL = strSQL + "update money_io set customer_supplier_id=" + strCustomerID + ",voucher_date=" + gFun.SngQuote(strVoucherDate) + ",paid=" + strAmountReceived + ",due_added=" + strAmount + ",settlement_account_id=" + strPaymentModeID + ",modified_by=" + gVar.gUser.UserID.ToString() + ",modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false, false)) + ",remark=@description,currency_id=" + intCurrencyID.ToString() + ",ex_rate=" + strExRate + " where row_id=" + mstrRowIDMoneyIO;
                    intResult = ExecuteWithDescription(strSQL, strDesc, transaction);
                    // The pair has to report exactly two affected rows, one receipt and one
                    // money_io row; any other count returns -1.
                    if (intResult != 2)
                    {
                        return -1;
                    }
                }
                return intResult;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }
            return intResult;
        }
        private int ExecuteWithDescription(string strSQL, string strDesc, MySqlTransaction transaction)
        {
            try
            {
                using (MySqlCommand cmd = new MySqlCommand(strSQL, MysqlClass.Connection, transaction))
                {
                    cmd.CommandTimeout = MyClass.gConst.TIMEOUT_CMD;
                    cmd.Parameters.AddWithValue("@description", strDesc);
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return -1;
        }
        /// <summary>
        /// Writes the deposit amount and settlement account into the sales order, then the same
        /// amount into its deposit allocation row(s). Returns -1 if the first update fails,
        /// otherwise the second update's result.
        /// </summary>
        private int UpdateSO(MySqlTransaction transaction, int intSOID, string strAmountReceived, string strPaymentModeID)
        {
            int intResult = -1;
            try
            {
                intResult = MysqlClass.ExecuteSQL("update so set deposit=" + strAmountReceived + ",settlement_account_id=" + strPaymentModeID + " where owner_id=" + gVar.gstrOwnerID + " and soid=" + intSOID.ToString());
                if (intResult < 0)
                {
                    return -1;
                }
                intResult = MysqlClass.ExecuteSQL("update receive_payement_vs_invoice set payment=" + strAmountReceived + " where owner_id=" + gVar.gstrOwnerID + " and from_doc_type_id=" + MyClass.gConst.DOC_TYPE_SO_DEPOSITE.ToString() + " and soid=" + intSOID.ToString());

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        
        
        
        /// <summary>
        /// In edit mode it first deletes the allocation rows of removed documents. Then each row's
        /// payment is checked as a decimal (an error names the row's SN), normalized, and either
        /// inserted (add mode or no stored row id) or updated by row id. Inserts are collected into
        /// one multi-row INSERT and updates into ";"-joined statements, each flushed in batches.
        /// Returns the last result or -1.
        /// </summary>
        private int SaveInvoicePayment(MySqlTransaction transaction, string strRPID,int intCurrencyID,string strExRate)
        {
            int intResult = 0;
            int intCount = 0;
            int intCountInsert = 0;
            int intCountUpdate = 0;
            string strSQLInsert="";
            string strSQLUpdate="";
            string strPayment;
            string strRowIDOfRemovedInvoice;
            bool blnIsForInsert = false;
            try
            {
                if(mintOPType==MyClass.gConst.OP_TYPE_EDIT)
                {
                    strRowIDOfRemovedInvoice = "";
                    // Row ids are joined into an IN list: removed rows with ids 7 and 9 give
                    // "(7,9)".
                    for (intCount = 0; intCount < mcolRemoved.Count; intCount++)
                    {
                        if (mcolRemoved[intCount].RowIDOfVSDoc != null)
                        {
                            if (strRowIDOfRemovedInvoice.Length > 0)
                            {
                                strRowIDOfRemovedInvoice += ",";
                            }
                            strRowIDOfRemovedInvoice += mcolRemoved[intCount].RowIDOfVSDoc;
                        }
                    }
                    if(strRowIDOfRemovedInvoice.Length>0)
                    {
                        strRowIDOfRemovedInvoice = "(" + strRowIDOfRemovedInvoice + ")";
                        intResult = MysqlClass.ExecuteSQL("delete from receive_payement_vs_invoice where row_id in " + strRowIDOfRemovedInvoice);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }
                for (intCount = 0; intCount < mcolChose.Count; intCount++)
                {
                    
                    if (gFun.IsDecimal(mcolChose[intCount].Payment) == false)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11595") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolChose[intCount].SN.ToString());
                        return -1;
                    }
                    strPayment = gFun.StandardSQLNumber(mcolChose[intCount].Payment);
                    // Insert versus update is decided only in add and edit modes.
                    if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                    {
                        blnIsForInsert = true;
                    }
                    else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        if (mcolChose[intCount].RowIDOfVSDoc == null || mcolChose[intCount].RowIDOfVSDoc.Length <= 0)
                        {
                            blnIsForInsert = true;
                        }
                        else
                        {
                            blnIsForInsert = false;
                        }
                    }

                    if (blnIsForInsert == true)
                    {
                        intCountInsert++;
                        if (strSQLInsert.Length <= 0)
                        {
                            strSQLInsert = "insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,payment,created_by,currency_id,ex_rate) values ";
                        }
                        else
                        {
                            strSQLInsert += ",";
                        }

                        strSQLInsert = strSQLInsert + "(" + gVar.gstrOwnerID + "," + strRPID + ","
                                                          + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + ","
                                                          + mcolChose[intCount].SBID + ","
                                                          + strPayment + ","
                                                          + gVar.gUser.UserID.ToString()
                                                          + "," + intCurrencyID.ToString() 
                                                          + "," + strExRate + ")";
                       
                        // A batch is flushed once MAX_NUMBER_OF_SQL rows are collected and must
                        // affect that many rows; with a limit of 2 and 5 new rows, batches of 2
                        // and 2 run in the loop and the last row after it.
                        if (intCountInsert >= MyClass.gConst.MAX_NUMBER_OF_SQL)
                        {
                            intResult = MysqlClass.ExecuteSQL(strSQLInsert, transaction);
                            if (intResult != intCountInsert)
                            {
                                return -1;
                            }
                            intCountInsert = 0;
                            strSQLInsert = "";
                        }
                        
                    }
                    else
                    {
                        intCountUpdate++;
                        if (strSQLUpdate.Length > 0)
                        {
                            strSQLUpdate = strSQLUpdate + ";";
                        }
                        strSQLUpdate = strSQLUpdate + "update receive_payement_vs_invoice set payment=" + strPayment
                            + ",modified_by=" + gVar.gUser.UserID.ToString()
                            + ",modified_datetime=" + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false, false))
                            + ",currency_id="+intCurrencyID.ToString() 
                            +",ex_rate=" + strExRate
                            +" where owner_id=" + gVar.gstrOwnerID + " and row_id=" + mcolChose[intCount].RowIDOfVSDoc;

                        if (intCountUpdate >= MyClass.gConst.MAX_NUMBER_OF_SQL)
                        {
                            intResult = MysqlClass.ExecuteSQL(strSQLUpdate, transaction);
                            if (intResult != intCountUpdate)
                            {
                                return -1;
                            }
                            intCountUpdate = 0;
                            strSQLUpdate = "";
                        }
                        
                    }
                }

                // The leftover partial batches run here, and only a negative result counts as
                // failure.
                if(strSQLInsert.Length>0)
                {
                    intResult = MysqlClass.ExecuteSQL(strSQLInsert);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                if(strSQLUpdate.Length>0)
                {
                    intResult = MysqlClass.ExecuteSQL(strSQLUpdate);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intResult;
        }
        /// <summary>
        /// Renames the open tab and reloads this control as an edit of mstrRPID, which HandlePrint
        /// sets just before calling it.
        /// </summary>
        private void ChangeFromAddToEdit(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                string strTabText = gFun.ReadTextFromLanguage("10497");
                mainWindow.TabIsOpened(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT).Header = strTabText;
                ReceiveData(MyClass.gConst.OP_TYPE_EDIT, mstrRPID);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shows a message and returns false when no customer is selected.
        /// </summary>
        private bool IsValidCustomer()
        {
            
            if(cboCustomer.SelectedValue==null)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("30034"));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks the input, then saves header, allocations or deposit, and received-amount refresh
        /// in one transaction; the finally block commits or rolls back. blnSetCursorToBeNull false
        /// lets HandlePrint keep the wait cursor, and blnIsClickedSaveAndNewButton false skips the
        /// clear and the success message after an add.
        /// </summary>
        private bool Save(bool blnSetCursorToBeNull = true,bool blnIsClickedSaveAndNewButton=true)
        {
            string strRPID = null;
            string strSBID;
            string strCSID;
            string strPayeeID = null;
            string strVoucherDate;
            string strAccountPeriod;
            string strDesc = null;
            string strVoucherNo = null;
            string strAmountReceived;
            string strPaymentModeID;
            MySqlTransaction oraTrans = null;
            bool blnCommitedTrans = false;
            bool blnHandledTrans = false;
            string strExRate;
            int intCurrencyID;
            try
            {
                

                if (!IsValidCustomer())
                {
                    return false;
                }
                strCSID = cboCustomer.SelectedValue.ToString();
                strAmountReceived = txtAmountReceived.Text.Trim();
                if(strAmountReceived.Length<=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11249"));
                    return false;
                }
                if(cboPaymentMode.SelectedValue==null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30334"));
                    return false;
                }
                strPaymentModeID = cboPaymentMode.SelectedValue.ToString();
                // Payee is optional and is stored as -1 when none is selected.
                if (cboPayee.SelectedValue == null)
                {
                    strPayeeID = "-1";
                }
                else
                {
                    strPayeeID = cboPayee.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate == null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30026"));
                    return false;
                }

                // A new receipt uses the picked date without the time combos and must pass the
                // voucher quota check; an edit combines the date with the hour, minute and second
                // combos.
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    strVoucherDate = gFun.FormatDateTime((DateTime)dateVoucher.SelectedDate, false, false);
                    if (sysFun.IsOverRestrictedQtyOfVoucher("receipt", (DateTime)dateVoucher.SelectedDate, true) == true)
                    {
                        return false;
                    }
                }
                else
                {
                    strVoucherDate = sysFun.AddSpecifyTimeToDate((DateTime)dateVoucher.SelectedDate, cboHour, cboMinute, cboSecond);
                }


                if(cboYear.SelectedValue==null || cboMonth.SelectedValue==null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("10871"));
                    return false;
                }
                // The period is the first day of the chosen month, with the month padded to two
                // digits: month "3" gives year-03-01.
                strAccountPeriod = cboYear.SelectedValue.ToString() + "-" + string.Format("{0:D2}",int.Parse(cboMonth.SelectedValue.ToString()))+ "-" + "01";
                // The allocated total may not exceed a positive amount received: 300 allocated
                // against 250 received is rejected, while a received amount of 0 or less skips the
                // check.
                if ((decimal.Parse(txtTotalPayment.Text) > decimal.Parse(strAmountReceived)) && decimal.Parse(strAmountReceived) > 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11250"));
                    return false;
                }
                strDesc = txtDesc.Text.Trim();
                
                // With multi-currency sales on, a rate of 0 is rejected; otherwise the primary
                // currency with rate 1 is used.
                if(gVar.SysPara.EnableMCurrencySales==true)
                {
                    intCurrencyID = moCSCurreny.CurrencyID;
                    if(moCSCurreny.ExRate==0)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11382"));
                        return false;
                    }
                    strExRate = gFun.StandardSQLNumber(moCSCurreny.ExRate.ToString());
                }
                else
                {
                    intCurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    strExRate = "1";
                }

                Mouse.OverrideCursor = Cursors.Wait;
                btnSave.IsEnabled = false;
                // The transaction starts on the shared connection, and blnHandledTrans tells the
                // finally block it must commit or roll back; every return false from here on ends
                // in a rollback.
                MysqlClass.CloseCnn(false);
                oraTrans = MysqlClass.Connection.BeginTransaction();
                blnHandledTrans = true;
                
                if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                {
                    // The voucher number is drawn only for new receipts; an empty number aborts
                    // the save.
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, (DateTime)dateVoucher.SelectedDate, MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }
                else
                {
                    strRPID = mstrRPID;
                }
                strAmountReceived = gFun.StandardSQLNumber(strAmountReceived);
                if (SaveReceivePayment(oraTrans,strCSID, strPayeeID, strVoucherDate, strAccountPeriod, strDesc, strVoucherNo, strAmountReceived, strPaymentModeID, ref strRPID,intCurrencyID,strExRate) < 0)
                {
                    return false;
                }

                if (mintFromDocType!=MyClass.gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    if (SaveInvoicePayment(oraTrans, strRPID,intCurrencyID,strExRate) < 0)
                    {
                        return false;
                    }
                }
                if (mintFromDocType == MyClass.gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    if (UpdateSO(oraTrans, mintFromDocID, strAmountReceived, strPaymentModeID) < 0)
                    {
                        return false;
                    }
                }
                // The sbids touched by this receipt (current and removed rows, or the sales
                // order's invoices) are recalculated inside the same transaction so their received
                // amounts match the new allocations.
                strSBID = GetAllSBID(mintFromDocType, mintFromDocID);
                if (strSBID != null && strSBID.Length > 0)
                {
                    if (sysFun.UpdateSalesAmountReceived(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT,strSBID, oraTrans) < 0)
                    {
                        return false;
                    }

                }



                // Success is only marked here; the commit and the screen refresh happen in
                // finally.
                blnCommitedTrans = true;
                return blnCommitedTrans;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if(blnSetCursorToBeNull)
                {
                    Mouse.OverrideCursor = null;
                }
                btnSave.IsEnabled = true;
                // After a commit, an add clears the form, and an edit reloads the stored
                // allocations and resets both fingerprints so the form counts as saved;
                // mcolRemoved is cleared first because those rows are now deleted. Other screens
                // are flagged for refresh.
                if (blnHandledTrans == true)
                {
                    if (blnCommitedTrans == true)
                    {
                        oraTrans.Commit();
                        if (mintOPType == MyClass.gConst.OP_TYPE_ADD)
                        {
                            if(blnIsClickedSaveAndNewButton)
                            {
                                ClearData();
                            }
                        }
                        else if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                        {
                            mcolRemoved.Clear();
                            LoadSB(TAG_EDIT, mstrRPID);
                            mstrNewFlagSave = GetFlagForNeedSave();
                            mstrOldFlagSave = mstrNewFlagSave;
                        }
                        if (cboCustomer.SelectedValue != null)
                        {
                            CustomerDebt(cboCustomer.SelectedValue.ToString());
                        }
                        gVar.NeedRefreshReceivePaymentQuery = true;
                        gVar.NeedRefreshInvoiceList = true;
                        gVar.NeedRefreshPaymentSB = true;
                        gVar.NeedRefreshRunningAccount = true;
                        gVar.NeedRefreshData_CustomerDue = true;
                        gVar.NeedRefreshStatement_CustomerStatement = true;
                        if(blnIsClickedSaveAndNewButton)
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                        }

                    }
                    else
                    {
                        oraTrans.Rollback();
                    }
                }
            }
            return blnCommitedTrans;
        }
        /// <summary>
        /// Returns the highest receipt id this user created for the owner, which HandlePrint reads
        /// right after an add save to find the new receipt.
        /// </summary>
        private string GetLatestIDAfterAddNew()
        {
            string strSQL = null;
            try
            {
                strSQL = "select max(receipt_id) as max_id from receipt ";
                strSQL = strSQL + " where owner_id=" + gVar.gstrOwnerID;
                strSQL = strSQL + " and created_by=" + gVar.gUser.UserID.ToString();
                strSQL = MysqlClass.GetOneFieldValue(strSQL, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strSQL;
        }
        /// <summary>
        /// Compares sbids as integers against every row; a non-numeric sbid throws, shows a message
        /// and gives false.
        /// </summary>
        private bool ExistSBID(string strSBID)
        {
            int i;
            int intSBID;
            bool blnResult = false;
            try
            {
                intSBID = int.Parse(strSBID);
                for(i=0;i<mcolChose.Count;i++)
                {
                    if(int.Parse(mcolChose[i].SBID)==intSBID)
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
       
        /// <summary>
        /// Queries the order's distinct sbids once and caches the comma list for the life of the
        /// control.
        /// </summary>
        private string GetAllSBIDOfSO(int intSOID)
        {
            try
            {
                if (mstrAllSBIDOfSO == null)
                {
                    string strSQL = "select group_concat(distinct sbid separator ',') from sb where soid=" + intSOID.ToString() + " and owner_id=" + gVar.gstrOwnerID;

                    mstrAllSBIDOfSO = gFun.RemoveExtraChar(MysqlClass.GetOneFieldValue(strSQL, false), ",");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return mstrAllSBIDOfSO;
        }
        /// <summary>
        /// Builds the comma list of sbids whose received amounts need recalculating. For a deposit
        /// this is every invoice of the order; otherwise it is every row plus, in edit, removed
        /// rows that are not in the grid again. Rows 11 and 12 with removed 12 and 15 give
        /// "11,12,15".
        /// </summary>
        private string GetAllSBID(int intFromDocTypeID, int intFromDocID)
        {
            int i;
            string strSBID = "";
            try
            {
                if (intFromDocTypeID == MyClass.gConst.DOC_TYPE_SO_DEPOSITE)
                {
                    strSBID = GetAllSBIDOfSO(intFromDocID);
                }
                else
                {
                    for (i = 0; i < mcolChose.Count; i++)
                    {
                        if (strSBID.Length > 0)
                        {
                            strSBID += ",";
                        }
                        strSBID += mcolChose[i].SBID;
                    }
                    if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                    {
                        for (i = 0; i < mcolRemoved.Count; i++)
                        {
                            if (ExistSBID(mcolRemoved[i].SBID) == false)
                            {
                                if (strSBID.Length > 0)
                                {
                                    strSBID += ",";
                                }
                                strSBID += mcolRemoved[i].SBID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strSBID;
        }
        /// <summary>
        /// Printing needs a configured printer that still exists, otherwise a message shows and
        /// finally opens printer settings. In add mode it needs the add right, saves quietly and
        /// finds the new id; preview and export then switch the control to edit, while print clears
        /// the form afterwards. In edit mode it offers to save unsaved changes. The receipt is then
        /// reread from the database and passed to ExcelHelper.
        /// </summary>
        private void HandlePrint(object sender,RoutedEventArgs e,int intPrintType)
        {
            PaymentClass oPay;
            string strPrinterName;
            int intResult;
            bool blnShowConfigureWindow=false;
            bool blnIsClickSaveAndNewButton=false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                btnPrint.IsEnabled = false;
                btnPreview.IsEnabled = true;
               
                if(intPrintType==MyClass.gConst.PRINT_TYPE_PRINT)
                {
                    strPrinterName = gVar.giniLocal.ReadString("active_printer", MyClass.gConst.MSG_ID_PAYMENT_RECEIPT.ToString(), "");
                    if (strPrinterName.Length <= 0)
                    {
                        blnShowConfigureWindow = true;
                        MessageBox.Show(gFun.ReadTextFromLanguage("30030"));
                        return;
                    }
                    else
                    {
                        if (PrinterClass.ExistedPrinterName(strPrinterName) == false)
                        {
                            blnShowConfigureWindow = true;
                            MessageBox.Show(gFun.ReadTextFromLanguage("30031"));
                            return;
                        }
                    }
                }
                switch (mintOPType)
                {
                    case MyClass.gConst.OP_TYPE_ADD:
                        if (gVar.gUser.ReceivePaymentAdd == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            intResult = Save(false,false) ? 1 : 0;
                            
                            if (intResult == 0)
                            {
                                return;
                            }
                            mstrRPID = GetLatestIDAfterAddNew();
                            if (mstrRPID == null)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("30228"));
                                return;
                            }
                            if(intPrintType!=MyClass.gConst.PRINT_TYPE_PRINT)
                            {
                                ChangeFromAddToEdit(sender, e);
                            }
                            else
                            {
                                blnIsClickSaveAndNewButton = true;
                               
                            }

                        }
                        else
                        {
                            // Without the add right it returns without a message.
                            return;
                        }
                        break;
                    case MyClass.gConst.OP_TYPE_EDIT:
                        if (gVar.gUser.ReceivePaymentEdit == 1 || gVar.gUser.IsAdmin == 1)
                        {
                            if (NeedSave() == true)
                            {
                                if (MessageBox.Show(gFun.ReadTextFromLanguage("30215"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    intResult = Save(false, false) ? 1 : 0;
                                    if (intResult == 0)
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        break;
                }
                // A null result (no receipt row found) ends the call without output.
                oPay = GetPaymentInfoFromDB(mstrRPID);
                if (oPay == null)
                {
                    return;
                }
                ExcelHelper.PrintPayment(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, intPrintType, oPay,moCSCurreny);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                btnPrint.IsEnabled = true;
                btnPreview.IsEnabled = true;
                Mouse.OverrideCursor = null;
                if(blnShowConfigureWindow==true)
                {
                    // The printer-settings click is raised only after the cursor is reset and the
                    // buttons are enabled again.
                    btnPrint.Dispatcher.Invoke(new Action(delegate { btnPrinterSettings.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); }));
                }
                else if(blnIsClickSaveAndNewButton == true)
                {
                    ClearData();
                }

            }
        }
        /// <summary>
        /// Reads the receipt with customer, payment-mode and payee names for printing; the balance
        /// due is the debt text on screen, not a database value. Returns null when no row matches.
        /// </summary>
        private PaymentClass GetPaymentInfoFromDB(string strRPID)
        {
            string strSQL;
            MySqlDataReader dr = null;
            PaymentClass oPay = null;
            try
            {
                strSQL = "select receipt.*,money_io.remark as desc_new  ,DATE_FORMAT(receipt.voucher_date,'%Y-%m-%d') as voucher_date_new,customer_supplier.cs_name ";
                strSQL = strSQL + " ,settlement_account.account_name as payment_mode ,employee.fullname as payee  from receipt ";
                strSQL = strSQL + " inner join money_io on money_io.voucher_id=receipt.receipt_id";
                strSQL = strSQL + " and money_io.voucher_type_id=" + MyClass.gConst.DOC_TYPE_RECEIVE_PAYMENT;
                strSQL = strSQL + " inner join customer_supplier on customer_supplier.row_id=receipt.customer_id ";
                strSQL = strSQL + " left join settlement_account on settlement_account.account_id=receipt.payment_mode_id ";
                strSQL = strSQL + " left join employee on employee.row_id=receipt.payee_id ";
                strSQL = strSQL + " where receipt.receipt_id=" + strRPID;
                dr = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = MyClass.gConst.TIMEOUT_CMD }.ExecuteReader();
                if(dr.Read())
                {
                    oPay = new PaymentClass();
                    oPay.DocDate = gFun.StrToDate(dr["voucher_date_new"].ToString()).ToShortDateString();
                    oPay.DocNo = dr["voucher_no"].ToString();
                    oPay.CSName = dr["cs_name"].ToString();
                    oPay.Amount = gFun.Thousands(decimal.Parse(dr["total_amount"].ToString()), gVar.SysPara.AmountDP);
                    oPay.PaymentMode = dr["payment_mode"].ToString();
                    oPay.Payee = dr["payee"].ToString();
                    oPay.Description = dr["desc_new"].ToString();
                    oPay.BalanceDue = txtAccountsReceivable.Text;
                }

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (!(dr == null))
                {
                    if (dr.IsClosed == false)
                    {
                        dr.Close();
                    }
                    dr = null;
                }
            }
            return oPay;
        }
        /// <summary>
        /// Joins customer, payee, period, date, totals, amount, description, payment mode and every
        /// row's DocNo and Payment into one string and returns its MD5; it returns null if building
        /// the string throws.
        /// </summary>
        private string GetFlagForNeedSave()
        {
            string strResult = null;
            string strContent = "";
            int i;
            try
            {
                
                if (cboCustomer.SelectedValue != null)
                {
                    strContent = cboCustomer.SelectedValue.ToString();
                }
                if(cboPayee.SelectedValue!=null)
                {
                    strContent += cboPayee.SelectedValue.ToString();
                }
                if (cboYear.SelectedValue != null)
                {
                    strContent += cboYear.SelectedValue.ToString();
                }
                if (cboMonth.SelectedValue != null)
                {
                    strContent += cboMonth.SelectedValue.ToString();
                }
                if (dateVoucher.SelectedDate != null)
                {
                    strContent += gFun.FormatDate((DateTime)dateVoucher.SelectedDate);
                }

                strContent += txtTotalRows.Text.Trim();
                strContent += txtTotalPayment.Text.Trim();
                strContent += txtAmountReceived.Text.Trim();
                strContent += txtDesc.Text.Trim();
                if (cboPaymentMode.SelectedValue != null)
                {
                    strContent += cboPaymentMode.SelectedValue.ToString();
                }
                for (i = 0; i < mcolChose.Count; i++)
                {
                    if(mcolChose[i].DocNo!=null)
                    {
                        strContent += mcolChose[i].DocNo;
                    }
                    if(mcolChose[i].Payment!=null)
                    {
                        strContent += mcolChose[i].Payment;
                    }
                }
                strResult = EncryptClass.GetMd5(strContent);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strResult;
        }
        /// <summary>
        /// Compares a fresh fingerprint with the baseline; if the fingerprint could not be built,
        /// Equals throws and the catch leaves the result false.
        /// </summary>
        private bool NeedSave()
        {
            bool blnResult = false;
            try
            {
                mstrNewFlagSave = GetFlagForNeedSave();
                if (mstrNewFlagSave.Equals(mstrOldFlagSave))
                {
                    blnResult = false;
                }
                else
                {
                    blnResult = true;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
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
            PrinterSetupWindow frm = new PrinterSetupWindow();
            frm.Owner = Window.GetWindow(this) as MainWindow;
            frm.ReceiverData(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT);
            frm.ShowDialog();
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
            mainWindow.OpenTab(sender, e, MyClass.gConst.MSG_ID_PAYMENT_RECEIPT_LIST);
        }

        /// <summary>
        /// Filters typed keys to a decimal with AmountDP places, passing true as the last flag as
        /// txtAmountReceived_KeyDown does.
        /// </summary>
        private void txtAmount_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP,true);
        }
        /// <summary>
        /// Loads customers into the shared cache, then copies them into mcolCustomers and the
        /// combo; the refresh flag is cleared only when the load succeeds.
        /// </summary>
        private void LoadCustomers(bool blnShowWaitCursors, bool blnReloadData = false)
        {
            try
            {
                if (blnShowWaitCursors)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                // blnReloadData true makes sysFun load the customers from the database again
                // rather than reusing the cached list.
                if (sysFun.LoadCSToCollectionFromDB(true, blnReloadData))
                {
                    sysFun.CopyToColCSFromMem(cboCustomer, ref mcolCustomers, true, false, false, true);
                    gVar.NeedRefreshCustomer_ReceivePayment = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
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
        /// On the first Loaded event only, it sizes the grid, places the description box, turns off
        /// first-time mode so the change handlers become active, and focuses the customer combo.
        /// </summary>
        private void uc_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                if (mblnFirstTimeLoading==true)
                {
                    sysFun.SetMinHeightGrid(grd, txtDesc, srcBottom);
                    gFun.PlaceAbove(txtDesc, srcBottom, 0);
                    mblnFirstTimeLoading = false;
                    cboCustomer.TabIndex = 0;
                    cboCustomer.Focus();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter searches when nothing is selected or the text does not match a customer; other
        /// keys search only when the text is empty. The list is loaded first if it is still empty.
        /// </summary>
        private void cboCustomer_KeyUp(object sender, KeyEventArgs e)
        {
            bool blnLoadData = false;
            try
            {
                mLastKeyEventSearchCustomer = e;
                if(e.Key==Key.Return)
                {
                    if ((sender as System.Windows.Controls.ComboBox).SelectedValue == null || sysFun.cboCSTextMatch(sender, mcolCustomers) == false)
                    {
                        blnLoadData = true;
                    }
                }
                else
                {
                    if ((sender as System.Windows.Controls.ComboBox).Text.Trim().Length <= 0)
                    {
                        blnLoadData = true;
                    }
                    else
                    {
                        blnLoadData = false;
                    }
                }
                if (blnLoadData)
                {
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
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads customers when any cache is empty or a reload flag is set, rebinds ItemsSource
        /// if it is missing or empty with blank text, and replays the last non-Enter search when
        /// nothing is selected.
        /// </summary>
        private void cboCustomer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (gVar.gcolCustomers.Count==0 || mcolCustomers.Count==0 || gVar.NeedRefreshCustomer_ReceivePayment==true || gVar.NeedReloadCustomerComboBox == true)
                {
                    LoadCustomers(true, gVar.NeedReloadCustomerComboBox);
                }
                if(cboCustomer.ItemsSource==null || (cboCustomer.Items.Count==0 && cboCustomer.Text.Trim().Length<=0))
                {
                    cboCustomer.ItemsSource = mcolCustomers;
                }
                if(cboCustomer.SelectedValue==null && mLastKeyEventSearchCustomer!=null && mLastKeyEventSearchCustomer.Key!=Key.Return)
                {
                    sysFun.SearchCustomerSupplierOnComboBox(sender, mLastKeyEventSearchCustomer, mcolCustomers);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes group separators on focus so the raw number can be edited.
        /// </summary>
        private void txtAmountReceived_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// Puts the group separators back with AmountDP decimals when focus leaves.
        /// </summary>
        private void txtAmountReceived_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
        }

        private void txtAmountReceived_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, true);
        }
        /// <summary>
        /// Returns true when a removed row already carries this allocation row id, so a stored row
        /// is never queued twice.
        /// </summary>
        private bool ExistInvoiceInRemoveList(string strRowID)
        {
            int i;
            bool blnResult = false;
            try
            {
                for(i=0;i<mcolRemoved.Count;i++)
                {
                    if(strRowID.Equals(mcolRemoved[i].RowIDOfVSDoc))
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        /// <summary>
        /// Outside edit mode, or with no rows, it always allows the reload. In edit mode it asks
        /// first; on Yes every stored row is queued in mcolRemoved so the reload does not lose the
        /// pending deletes, and on No it returns false so the caller keeps the current rows.
        /// </summary>
        private bool CheckBeforeReloadInvoicesForEdit(int intTag)
        {
            int i;
            string strMsg;
            bool blnAllow = true;
            try
            {
                if (mintOPType == MyClass.gConst.OP_TYPE_EDIT)
                {
                    if (mcolChose.Count > 0)
                    {
                        if (intTag == TAG_SEARCH)
                        {
                            strMsg = gFun.ReadTextFromLanguage("11264");
                        }
                        else
                        {
                            strMsg = gFun.ReadTextFromLanguage("11265");
                        }
                        if (MessageBox.Show(strMsg, gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            for (i = 0; i < mcolChose.Count; i++)
                            {
                                if (mcolChose[i].RowIDOfVSDoc != null && mcolChose[i].RowIDOfVSDoc.Length > 0 && ExistInvoiceInRemoveList(mcolChose[i].RowIDOfVSDoc) == false)
                                {
                                    mcolRemoved.Add(mcolChose[i]);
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
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnAllow;
        }
        /// <summary>
        /// Needs a selected customer and, in edit mode, the user's confirmation before it reloads
        /// documents by date range.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsValidCustomer() == false)
                {
                    return;
                }
                if (CheckBeforeReloadInvoicesForEdit(TAG_SEARCH) == false)
                {
                    return;
                }
                LoadSB(TAG_SEARCH);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Enter in the keyword box runs the same path as clicking Add.
        /// </summary>
        private void txtKeywords_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Return)
            {
                btnAdd.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        

        /// <summary>
        /// Recalculates totals only after first loading and while the cell has user focus, and
        /// skips a lone "-" or other partial text that is not yet a decimal.
        /// </summary>
        private void txtPayment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoading== true)
                {
                    return;
                }
                if(mblnGotFocusPayment==false)
                {
                    return;
                }
                string strQty = (sender as System.Windows.Controls.TextBox).Text.Trim();
                if (strQty.Equals("-") == true)
                {
                    return;
                }
                if (gFun.IsDecimal(strQty) == false)
                {
                    return;
                }
                UpdateTotal();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A Tag value of 1 allows a minus sign in this cell; for other rows the setting
        /// AllowMinusQtyInv decides. An empty Tag leaves the key unfiltered.
        /// </summary>
        private void txtPayment_KeyDown(object sender, KeyEventArgs e)
        {
            
            try
            {
                string strValue = ((sender as System.Windows.Controls.TextBox).Tag).ToString();
                if (strValue == null || strValue.Length <= 0)
                {
                    return;
                }

                bool blnNegative;
                if (int.Parse(strValue) == 1)
                {
                    blnNegative = true;
                }
                else
                {
                    blnNegative = false;
                }

                e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.AmountDP, blnNegative || gVar.SysPara.AllowMinusQtyInv);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// In cells whose Tag is 1, a non-zero value typed without a sign gets a leading minus
        /// ("40" becomes "-40") and the totals update; a lone "-" is left as it is. Group
        /// separators are then shown again.
        /// </summary>
        private void txtPayment_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnGotFocusPayment = false;
                string strQty = (sender as System.Windows.Controls.TextBox).Text.Trim();
                if (strQty.Length <= 0)
                {
                    return;
                }
                if (int.Parse((sender as System.Windows.Controls.TextBox).Tag.ToString()) == 1)
                {
                    if (strQty.Equals("-") == true)
                    {
                        return;
                    }
                    if (strQty.Contains("-") == false && decimal.Parse(strQty) != 0)
                    {
                        strQty = "-" + strQty;
                        (sender as System.Windows.Controls.TextBox).Text = strQty;
                        UpdateTotal();

                    }
                }
                gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ignored while a date picker has focus, because that is the picker switching the combo to
        /// custom. A non-custom choice recomputes both dates. Every choice is saved to the ini file
        /// for the next opening.
        /// </summary>
        private void cboDateRangeType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if(mblnGotFocusDate)
                {
                    return;
                }
                if (cboDateRangeType.SelectedValue == null)
                {
                    return;
                }


                int intRangeType = int.Parse(cboDateRangeType.SelectedValue.ToString());
                if(intRangeType!= MyClass.gConst.DATE_RANGE_TYPE_CUSTOM)
                {
                    sysFun.GetDateRangeByTypeForStatement(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, intRangeType, dateFrom, dateTo);
                }
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "DATE_RANGE_TYPE", (sender as System.Windows.Controls.ComboBox).SelectedValue.ToString());
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, removes every row whose payment is exactly zero, queuing stored rows
        /// in edit mode. The index moves on only when the row stays: payments [0, 5, 0] become [5,
        /// 0] with i still 0, then i becomes 1, then [5].
        /// </summary>
        private void btnRemoveDocsWithZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            bool blnNeedUpdateSN=false;
            try
            {
                if (ExistDoc(true) == false)
                {
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11245"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                while (i <= mcolChose.Count-1)
                {
                   
                    if (mcolChose[i].Payment!=null && mcolChose[i].Payment.Length>0 && decimal.Parse(mcolChose[i].Payment) == 0)
                    {
                        if(mintOPType== MyClass.gConst.OP_TYPE_EDIT && mcolChose[i].RowIDOfVSDoc!=null && mcolChose[i].RowIDOfVSDoc.Length>0 && ExistInvoiceInRemoveList(mcolChose[i].RowIDOfVSDoc)==false)
                        {
                            mcolRemoved.Add(mcolChose[i]);
                        }
                        mcolChose.RemoveAt(i);
                        if(blnNeedUpdateSN==false)
                        {
                            blnNeedUpdateSN = true;
                        }
                    }
                    else
                    {
                        i = i + 1;
                    }
                }
                if(blnNeedUpdateSN==true)
                {
                    UpdateSN();
                    UpdateTotal();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sets every payment to its balance due and copies the total into the amount received
        /// directly, because UpdateTotal copies it only when the total changed.
        /// </summary>
        private void btnReceiveAllBalanceDue_Click(object sender, RoutedEventArgs e)
        {
            int i;
            try
            {
                for (i = 0; i < mcolChose.Count; i++)
                {
                    mcolChose[i].Payment = mcolChose[i].BalanceDue;
                }
                UpdateTotal();
                txtAmountReceived.Text = txtTotalPayment.Text;

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, queues every stored row for deletion in edit mode, then empties the
        /// grid and resets the totals.
        /// </summary>
        private void btnRemoveAllDocs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExistDoc(true) == false)
                {
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11244"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                foreach (DocPaymentClass oDP in mcolChose)
                {
                    if (mintOPType == MyClass.gConst.OP_TYPE_EDIT && oDP.RowIDOfVSDoc != null && oDP.RowIDOfVSDoc.Length > 0 && ExistInvoiceInRemoveList(oDP.RowIDOfVSDoc) == false)
                    {
                        mcolRemoved.Add(oDP);
                    }
                }
                mcolChose.Clear();
                UpdateTotal();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns whether any rows are listed, showing a message when there are none and
        /// blnShowMsg is true.
        /// </summary>
        private bool ExistDoc(bool blnShowMsg)
        {
            bool blnResult = false;
            try
            {
                blnResult = (mcolChose.Count > 0);
                if(blnResult==false && blnShowMsg==true)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11259"));
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        /// <summary>
        /// After confirmation, sets every payment to "0" and updates the totals.
        /// </summary>
        private void btnZeroAmount_Click(object sender, RoutedEventArgs e)
        {
            int i;
            try
            {
                if (ExistDoc(true)==false)
                {
                    return;
                }
                if (MessageBox.Show(gFun.ReadTextFromLanguage("11243"), gFun.ReadTextFromLanguage("30021"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }
                for(i=0;i<mcolChose.Count;i++)
                {
                    mcolChose[i].Payment = "0";
                }
                UpdateTotal();

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks the cell as user-focused and selects its text; unless it is empty or a lone "-",
        /// the separators are removed and the text is selected again, since removing them replaces
        /// it.
        /// </summary>
        private void txtPayment_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusPayment = true;
            GridClass.SelectAllText(sender, e);
            string strQty = (sender as System.Windows.Controls.TextBox).Text.Trim();
            if (strQty.Length <= 0)
            {
                return;
            }
            if (strQty.Equals("-") == true)
            {
                return;
            }
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
            GridClass.SelectAllText(sender, e);
        }

        /// <summary>
        /// Stores the chosen payment mode under PAYMENT_MODE, the key InitCtrls passes when it
        /// loads the combo.
        /// </summary>
        private void cboPaymentMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as System.Windows.Controls.ComboBox).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "PAYMENT_MODE", (sender as System.Windows.Controls.ComboBox).SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Stores the chosen payee under EMPLOYEE, the key ReceiveData passes when it loads the
        /// payee combo.
        /// </summary>
        private void cboPayee_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as System.Windows.Controls.ComboBox).SelectedValue != null)
            {
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "EMPLOYEE", (sender as System.Windows.Controls.ComboBox).SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Ignored during first loading, when the ini restore sets the box. Afterwards it fills
        /// every payment with its balance due, copies the total into the amount received, and
        /// stores "1".
        /// </summary>
        private void chkDefaultReceiveFullPayment_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mblnFirstTimeLoading == true)
                {
                    return;
                }
                
                int i;
                for(i=0;i<mcolChose.Count;i++)
                {
                    mcolChose[i].Payment = mcolChose[i].BalanceDue;
                }
                UpdateTotal();
                txtAmountReceived.Text = txtTotalPayment.Text;
                sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "DEF_RECEIVE_FULL_PAYMENT", "1");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only stores the "0" default; payments already entered stay as they are.
        /// </summary>
        private void chkDefaultReceiveFullPayment_Unchecked(object sender, RoutedEventArgs e)
        {
            sysFun.WriteIniByMsgIDAndUser(MyClass.gConst.MSG_ID_PAYMENT_RECEIPT, "DEF_RECEIVE_FULL_PAYMENT", "0");

        }

        /// <summary>
        /// A date the user picks in dateFrom switches the range combo to custom; programmatic
        /// changes have no focus and are ignored.
        /// </summary>
        private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if(mblnFirstTimeLoading==true)
            {
                return;
            }
            if(mblnGotFocusDate==false)
            {
                return;
            }
            cboDateRangeType.SelectedValue=MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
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

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            HandlePrint(sender, e, MyClass.gConst.PRINT_TYPE_EXPORT);
        }

        /// <summary>
        /// Clears this form, resets its date and asks MainWindow to open the receipt screen in add
        /// mode.
        /// </summary>
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearData();
                dateVoucher.SelectedDate = DateTime.Now;
                gFun.PlaceAbove(txtDesc, srcBottom, 0);
                int intDocMsgID = MyClass.gConst.MSG_ID_PAYMENT_RECEIPT;
                MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
                mainWindow.OpenTab(sender, e, intDocMsgID,MyClass.gConst.OP_TYPE_ADD);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void mnuitemCopyCell_Click(object sender, RoutedEventArgs e)
        {
            sysFun.CopyGridCell(e, grd);
        }

        /// <summary>
        /// Closes the shared small tooltip when the mouse leaves the grid.
        /// </summary>
        private void grd_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;

        }

        /// <summary>
        /// Opens the customer drop-down as soon as the user starts typing.
        /// </summary>
        private void cboCustomer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if((sender as System.Windows.Controls.ComboBox).IsDropDownOpen==false)
            {
                (sender as System.Windows.Controls.ComboBox).IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Same as dateFrom: a user-picked end date switches the range combo to custom.
        /// </summary>
        private void dateTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mblnFirstTimeLoading == true)
            {
                return;
            }
            if (mblnGotFocusDate == false)
            {
                return;
            }
            cboDateRangeType.SelectedValue = MyClass.gConst.DATE_RANGE_TYPE_CUSTOM;
        }

        private void txtAmountReceived_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Needs a selected customer and a keyword, then appends the matching documents that are
        /// not yet in the grid.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(IsValidCustomer()==false)
                {
                    return;
                }
                if(txtKeywords.Text.Trim().Length<=0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11248"));
                    return;
                }
                LoadSB(TAG_ADD);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
