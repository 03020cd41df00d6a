/*
 * Edits one other-income voucher whose lines live in an ObservableCollection bound to the grid.
 * ReceiveData prepares the screen for add, edit or view and enables controls from the user's
 * income rights. Row add and remove and amount typing keep txtTotalAmount up to date through
 * IncomeExpenseClass. Save discards blank new lines, validates the others and writes the header
 * and lines inside one MySQL transaction on the shared connection, committed only when every step
 * succeeds. A successful save reloads the voucher in edit mode.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Finance
{
    /// <summary>
    /// Other income voucher: add, edit or view; each line has a category, a settlement account, an
    /// amount and a remark. The voucher is saved to `income` and its lines to money_io
    /// (voucher_type_id gConst.DOC_TYPE_INCOME), which IncomeList and Journals read. Opened by MainWindow (260)
    /// from the menu and from IncomeList.
    /// </summary>
    public partial class Income : UserControl
    {
        /// <summary>
        /// Static, so these values are shared by every Income instance. ReceiveData sets both, and
        /// Save and the remove handler read them.
        /// </summary>
        public static int mintOPType = -1;
        public static string mstrVoucherID = null;

        /// <summary>
        /// Handed to every IncomeExpenseClass call to pick the income side.
        /// </summary>
        private const bool IS_INCOME = true;
        private ObservableCollection<IncomeExpenseClass> mcol = new ObservableCollection<IncomeExpenseClass>();
        /// <summary>
        /// Collects lines removed from the grid so SaveMoneyIOForOtherIncomeExpense receives them
        /// next to the kept lines; ReceiveData clears it along with mcol.
        /// </summary>
        private ObservableCollection<IncomeExpenseClass> mcolRemove = new ObservableCollection<IncomeExpenseClass>();

        public Income()
        {
            try
            {
                InitializeComponent();
                // Bound once; mcol is observable, so later Clear and Add calls reach the grid
                // without rebinding.
                grd.ItemsSource = mcol;
                IncomeExpenseClass.LoadCategoryToApp(IS_INCOME);
                PaymentModeClass.LoadDataToRes(false);
                txtSymbolTotalAmount.Text = gVar.PrimaryCurrency.CurrencySymbol;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void ReceiveData(int intOPType, string strVoucherID)
        {
            try
            {
                mintOPType = intOPType;
                mstrVoucherID = strVoucherID;
                mcol.Clear();
                mcolRemove.Clear();
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    txtVoucherNo.Text = "";
                    dateVoucher.SelectedDate = DateTime.Now;
                    IncomeExpenseClass.AddNewRow(mcol);
                }
                else
                {
                    IncomeExpenseClass.LoadDocInfo(strVoucherID, txtVoucherNo, dateVoucher, IS_INCOME);
                    IncomeExpenseClass.LoadDetail(mcol, strVoucherID, intOPType, IS_INCOME);
                }
                // View mode always disables and admins are always enabled; otherwise add checks
                // IncomeAdd and edit checks IncomeEdit. A non-admin with IncomeAdd 1 and
                // IncomeEdit 0 can save a new voucher, but the edit-mode reload after saving turns
                // saving off.
                bool blnEnabled = intOPType != gConst.OP_TYPE_VIEW
                    && (gVar.gUser.IsAdmin == 1 || (intOPType == gConst.OP_TYPE_ADD ? gVar.gUser.IncomeAdd == 1 : gVar.gUser.IncomeEdit == 1));
                dateVoucher.IsEnabled = blnEnabled;
                btnAddRow.IsEnabled = blnEnabled;
                btnSave.IsEnabled = blnEnabled;
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private bool Save()
        {
            bool blnRet = false;
            MySqlTransaction trans = null;
            try
            {
                if (dateVoucher.SelectedDate == null)
                {
                    dateVoucher.SelectedDate = DateTime.Now;
                }
                // Walks from the end so RemoveAt cannot skip a line. Only lines added in this
                // session are dropped; loaded lines with empty fields remain and fail the check
                // below.
                for (int i = mcol.Count - 1; i >= 0; i--)
                {
                    // Lines left completely empty are dropped before checking.
                    if ((mcol[i].CategoryID == null || mcol[i].CategoryID.Length <= 0) && (mcol[i].Amount == null || mcol[i].Amount.Trim().Length <= 0) && mcol[i].IsNewAdded)
                    {
                        mcol.RemoveAt(i);
                    }
                }
                // Happens before a transaction exists. A blank line is re-added so the grid is
                // never left without a row.
                if (mcol.Count <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30027"));
                    IncomeExpenseClass.AddNewRow(mcol);
                    return false;
                }
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].CategoryID == null || mcol[i].CategoryID.Length <= 0 || mcol[i].SettlementAccountID == null || mcol[i].SettlementAccountID.Length <= 0
                        || !gFun.IsDecimal(mcol[i].Amount))
                    {
                        // The line number shown is 1-based: a fault in the first line shows 1.
                        MessageBox.Show(gFun.ReadTextFromLanguage("11596") + "\n" + gFun.ReadTextFromLanguage("30089") + (i + 1).ToString());
                        return false;
                    }
                }
                // The voucher quota applies only to new vouchers, checked against the income table
                // for the chosen date.
                if (mintOPType == gConst.OP_TYPE_ADD && sysFun.IsOverRestrictedQtyOfVoucher(IncomeExpenseClass.GetTableNameOfDoc(IS_INCOME), dateVoucher.SelectedDate.Value, true))
                {
                    return false;
                }
                // Recomputed so the header total equals the sum of the lines that remain after the
                // cleanup.
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
                string strTotalAmount = gFun.StandardSQLNumber(txtTotalAmount.Text);
                string strDate = gFun.FormatDateTime(dateVoucher.SelectedDate.Value, false, false);

                Mouse.OverrideCursor = Cursors.Wait;
                MysqlClass.CloseCnn(false);
                // Any return after this point leaves trans non-null, so finally rolls the partial
                // writes back.
                trans = MysqlClass.Connection.BeginTransaction();
                string strVoucherNo = txtVoucherNo.Text;
                string strDocID = mstrVoucherID;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // Only add takes a fresh number; edit keeps the one on screen. An empty number
                    // stops the save.
                    strVoucherNo = sysFun.GetNewDocNo(gVar.gstrOwnerID, gVar.gUser.UserID, dateVoucher.SelectedDate.Value, gConst.DOC_TYPE_INCOME, false);
                    if (strVoucherNo == null || strVoucherNo.Length <= 0)
                    {
                        return false;
                    }
                }
                if (IncomeExpenseClass.SaveDoc(trans, IS_INCOME, mintOPType, strDate, strVoucherNo, strTotalAmount, strDocID) < 0)
                {
                    return false;
                }
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // LAST_INSERT_ID is tracked per MySQL connection, so here it gives the id of
                    // the last insert on this connection, which the lines are then tied to.
                    MySqlCommand cmd = new MySqlCommand("select LAST_INSERT_ID()", MysqlClass.Connection, trans);
                    strDocID = cmd.ExecuteScalar().ToString();
                }
                if (IncomeExpenseClass.SaveMoneyIOForOtherIncomeExpense(trans, IS_INCOME, mintOPType, mcol, mcolRemove, strDocID, strDate) < 0)
                {
                    return false;
                }
                // Screen state is updated only after all writes succeeded; finally commits
                // afterwards.
                mstrVoucherID = strDocID;
                txtVoucherNo.Text = strVoucherNo;
                blnRet = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                if (trans != null)
                {
                    // Commit runs only when blnRet is true; a false return or an exception rolls
                    // back instead.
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

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (Save())
            {
                gVar.NeedRefreshOtherIncomeQuery = true;
                gVar.NeedRefreshRunningAccount = true;
                MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                // Shown again in edit mode so the saved lines carry their money_io row ids.
                ReceiveData(gConst.OP_TYPE_EDIT, mstrVoucherID);
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            ReceiveData(gConst.OP_TYPE_ADD, null);
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            MainWindow w = Window.GetWindow(this) as MainWindow;
            w.OpenTab(sender, e, gConst.MSG_ID_INCOME_QUERY, -1, null, null, null, null, null, null);
        }

        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            IncomeExpenseClass.AddNewRow(mcol);
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ignored in view mode. The total is recomputed only when Remove says a line was
            // removed.
            if (mintOPType == gConst.OP_TYPE_VIEW)
            {
                return;
            }
            if (IncomeExpenseClass.Remove(sender, mcol, mcolRemove, mintOPType))
            {
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
        }

        private void txtAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only user typing triggers a recount. Text set without keyboard focus, as during
            // loading, does not, and ReceiveData recounts once at its end.
            if ((sender as TextBox).IsKeyboardFocused)
            {
                IncomeExpenseClass.UpdateTotalAmount(mcol, txtTotalAmount);
            }
        }
    }
}
