/*
 * Represents one detail row of an income or expense document for WPF binding, and holds the static
 * helpers that load, edit and save such documents in MySQL. Only CategoryID, SettlementAccountID
 * and Amount raise PropertyChanged, so only those refresh bound controls when set from code. A
 * document header lives in the income or expense table chosen by a bool flag, and its rows live in
 * money_io keyed by voucher_id and voucher_type_id. A screen loads with LoadDocInfo and
 * LoadDetail, edits rows with AddNewRow and Remove, then saves with SaveDoc and
 * SaveMoneyIOForOtherIncomeExpense inside one transaction the caller supplies. Most methods catch
 * exceptions and show the message in a MessageBox instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    public class IncomeExpenseClass : INotifyPropertyChanged
    {
        /// <summary>
        /// True for rows made by AddNewRow that are not yet stored, and false for rows read by
        /// LoadDetail. In edit mode it decides whether Remove queues the row for deletion and
        /// whether the save inserts or updates it.
        /// </summary>
        public bool IsNewAdded { get; set; }
        /// <summary>
        /// Set to false by LoadDetail when the document is opened in view mode, and true for every
        /// row that AddNewRow creates.
        /// </summary>
        public bool IsEnabled { get; set; }
        public string SN { get; set; }
        public string Remark { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// Filled from sysFun when a row is created, so bindings can limit the length of the typed
        /// amount.
        /// </summary>
        public int MaxLengthAmount { get; set; }
        private string mstrCategoryID;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, because the
        /// setter does not compare the old and new values.
        /// </summary>
        public string CategoryID
        {
            get { return mstrCategoryID; }
            set
            {
                mstrCategoryID = value;
                // The null check avoids invoking the event when nothing is subscribed, such as for
                // rows built before they are added to a bound collection.
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("CategoryID"));
                }
            }
        }
        public string CategoryName { get; set; }
        
        private string mstrSettlementAccountID;
        /// <summary>
        /// Works like CategoryID: it stores the value and notifies on every set.
        /// </summary>
        public string SettlementAccountID
        {
            get { return mstrSettlementAccountID; }
            set
            {
                mstrSettlementAccountID = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("SettlementAccountID"));
                }
            }
        }
        public string SettlementAccountName { get; set; }
        /// <summary>
        /// Amount is kept as text, either as the user typed it or as formatted by LoadDetail.
        /// UpdateTotalAmount parses it with decimal.Parse, and the save path converts it with
        /// gFun.StandardSQLNumber.
        /// </summary>
        private string mstrAmount;
        public string Amount
        {
            get { return mstrAmount; }
            set
            {
                mstrAmount = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Amount"));
                }
            }
        }
        /// <summary>
        /// Raised only by the three notifying setters above.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// 当有金额更改时，需要调用此方法，才能统计总金额 方法
        /// </summary>
        public static void UpdateTotalAmount(ObservableCollection<IncomeExpenseClass> mcol, TextBlock txtTotalAmount)
        {
            // Callers must run this after any amount changes, because no property setter triggers
            // it.
            try
            {
                // Sums Amount over every row and skips null or empty values, so the rows "12.5",
                // "" and "7" give 19.5. decimal.Parse's default number style accepts group
                // separators in the current culture, so amounts that LoadDetail formatted parse
                // back. Any value it cannot read throws, the catch shows the message, and the
                // TextBlock keeps its previous text.
                decimal decTotalQty = 0;
                for (int i = 0; i < mcol.Count; i++)
                {
                    if (mcol[i].Amount != null && mcol[i].Amount.Length > 0)
                    {
                        decTotalQty += decimal.Parse(mcol[i].Amount);
                    }
                }
                // The total is formatted with the same gVar.SysPara.AmountDP setting that
                // LoadDetail uses for row amounts, so the total and the row amounts display alike.
                txtTotalAmount.Text = gFun.Thousands(decTotalQty, gVar.SysPara.AmountDP);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// 获得对应表名
        /// </summary>
        /// <param name="blnIsIncome"></param>
        /// <returns></returns>
        public static string GetTableNameOfDoc(bool blnIsIncome)
        {
            // Maps the flag to the header table. GetDocID, SaveDoc and LoadDocInfo paste this name
            // and the one from GetFieldNameOfDocID straight into their SQL, so the two methods
            // must always name a matching table and key column.
            string strTableName;
            if (blnIsIncome)
            {
                strTableName = "income";
            }
            else
            {
                strTableName = "expense";
            }
            return strTableName;
        }

        /// <summary>
        /// Returns the key column of the table that GetTableNameOfDoc chose for the same flag. For
        /// example, true gives income and income_id.
        /// </summary>
        public static string GetFieldNameOfDocID(bool blnIsIncome)
        {
            string strFieldName;
            if (blnIsIncome)
            {
                strFieldName = "income_id";
            }
            else
            {
                strFieldName = "expense_id";
            }
            return strFieldName;
        }

        /// <summary>
        /// 根据单据编号,获得对应的ID
        /// </summary>
        /// <param name="blnIsIncome"></param>
        /// <param name="strDocNo"></param>
        /// <returns></returns>
        public static string GetDocID(bool blnIsIncome, string strDocNo, bool blnShowMsg = true)
        {
            string strSQL;
            string strTableName, strFieldName;
            
            string strID = null;
            try
            {
                strTableName = GetTableNameOfDoc(blnIsIncome);
                strFieldName = GetFieldNameOfDocID(blnIsIncome);
                // Looks up the header by voucher number within the current owner. The voucher
                // number is bound as a parameter, and the owner id is pasted into the SQL as text.
                strSQL = "select " + strFieldName + " from " + strTableName + " where owner_id= " + gVar.gstrOwnerID +
                    " and voucher_no=@voucher_no";
                using (MySqlCommand myCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD })
                {
                    myCmd.Parameters.AddWithValue("@voucher_no", strDocNo);
                    // ExecuteScalar returns the first column of the first row, null when no row
                    // matches, or DBNull when the column is NULL. The next line maps both null and
                    // DBNull to a null result.
                    object objID = myCmd.ExecuteScalar();
                    strID = (objID == null || objID == DBNull.Value) ? null : objID.ToString();
                }
                // When nothing is found the method returns null and shows language text 30025 only
                // if blnShowMsg is true. On a database error it shows the exception message
                // instead, and strID normally stays null.
                if (strID == null || strID.Length <= 0)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30025"));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strID;
        }



        /// <summary>
        /// 删除行
        /// </summary>
        /// <param name="sender"></param>
        public static bool Remove(object sender, ObservableCollection<IncomeExpenseClass> mcol,
            ObservableCollection<IncomeExpenseClass> mcolRemove, int intOPType)
        {
            int intIndex;
            string strTagSN;
            bool blnRemoved = false;
            try
            {
                // Refuses to remove the last remaining row, so through this method a document
                // always keeps at least one detail row.
                if (mcol.Count <= 1)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30027"));
                    return false;
                }
                // sender must be the Image that was clicked, with the row's SN in its Tag. Any
                // other sender makes the cast yield null, and the exception goes to the catch, so
                // the method returns false.
                strTagSN = (sender as System.Windows.Controls.Image).Tag.ToString();
                for (intIndex = 0; intIndex < mcol.Count; intIndex++)
                {
                    if (mcol[intIndex].SN.Equals(strTagSN))
                    {
                        // The user is asked for confirmation only when a matching row is found.
                        // Any answer other than Yes leaves the loop without changing either
                        // collection.
                        if (MessageBox.Show(gFun.ReadTextFromLanguage("30028"), "", MessageBoxButton.YesNo)
                         != MessageBoxResult.Yes)
                        {
                            break;
                        }
                        // In edit mode, rows already stored are copied into mcolRemove so the save
                        // can delete them by row_id. Rows added in this session, and every row in
                        // add mode, are dropped without being recorded, because they have no
                        // database row.
                        if (intOPType == gConst.OP_TYPE_EDIT)
                        {
                            if (mcol[intIndex].IsNewAdded == false)
                            {
                                mcolRemove.Add(mcol[intIndex]);
                            }
                        }
                        mcol.RemoveAt(intIndex);
                        break;
                    }
                }
                // blnRemoved becomes true once the loop finishes. It stays false only when the
                // single-row guard returns early or an exception is caught.
                blnRemoved = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnRemoved;
        }


        /// <summary>
        /// 保存单据-(income,expense)
        /// </summary>
        /// <param name="blnIsIncome"></param>
        /// <param name="intOPType"></param>
        /// <param name="strDocDate"></param>
        /// <param name="strDocNo"></param>
        /// <param name="strTotalAmount"></param>
        /// <param name="strDocID"></param>
        /// <returns></returns>
        public static int SaveDoc(MySqlTransaction trans, bool blnIsIncome, int intOPType, string strDocDate
            , string strDocNo, string strTotalAmount, string strDocID = null)
        {
            // Returns the affected-row count from ExecuteSQLWithParameters, or -1 after an error,
            // so callers should treat any value below 1 as a failed header save.
            int intRes = -1;
            try
            {
                string strSQL;
                string strTableName = GetTableNameOfDoc(blnIsIncome);
                string strFieldName = GetFieldNameOfDocID(blnIsIncome);
                List<MySqlParameter> lstParameters = new List<MySqlParameter>();

                // The add branch inserts owner, voucher number, date, total and creator. The new
                // document id is not read back here, but GetDocID can find it by its voucher
                // number within the same owner.
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    strSQL = "insert into " + strTableName + "(owner_id,voucher_no" +
                    ",voucher_date,total_amount" +
                    ",created_by)" +
                    "value(" + gVar.gstrOwnerID + ",@voucher_no" +
                    ",@voucher_date,@total_amount" +
                    "," + gVar.gUser.UserID.ToString() +
                    ")";
                    lstParameters.Add(new MySqlParameter("@voucher_no", strDocNo));
                    lstParameters.Add(new MySqlParameter("@voucher_date", strDocDate));
                    lstParameters.Add(new MySqlParameter("@total_amount", strTotalAmount));
                }
                else
                {
                    // The update branch never changes voucher_no. It stamps the modifier and the
                    // current local time, quoted through gFun.SngQuote. The row must match both
                    // the id and the current owner, otherwise 0 rows are affected.
                    strSQL = "update " + strTableName + " set  voucher_date=@voucher_date" +
                    ",total_amount =@total_amount" +
                    ",modified_by=" + gVar.gUser.UserID.ToString() +
                    ",modified_datetime =" + gFun.SngQuote(gFun.FormatDateTime(DateTime.Now, false, false)) +
                    " where " + strFieldName + "=@doc_id and owner_id=" + gVar.gstrOwnerID;
                    lstParameters.Add(new MySqlParameter("@voucher_date", strDocDate));
                    lstParameters.Add(new MySqlParameter("@total_amount", strTotalAmount));
                    lstParameters.Add(new MySqlParameter("@doc_id", strDocID));
                }

                // Runs inside the caller's transaction, which the caller commits or rolls back
                // together with the detail rows.
                intRes = ExecuteSQLWithParameters(strSQL, trans, lstParameters);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intRes;
        }


        /// <summary>
        /// 装载表头信息
        /// </summary>
        /// <param name="txtDocNo">单据编号控件</param>
        /// <param name="dateDoc">单据日期控件</param>
        /// <param name="blnIsIncome"></param>
        public static void LoadDocInfo(string strDocID, TextBlock txtDocNo, DatePicker dateDoc,
            bool blnIsIncome)
        {
            string strSQL, strTableName, strIDFieldName;
            MySqlCommand myCmd = null;
            MySqlDataReader myReader = null;
            try
            {
                strTableName = GetTableNameOfDoc(blnIsIncome);
                strIDFieldName = GetFieldNameOfDocID(blnIsIncome);
                // Reads the header by document id and copies only the voucher number and date into
                // the controls.
                strSQL = "select * from " + strTableName + " where " + strIDFieldName + "=@doc_id";
                myCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                myCmd.Parameters.AddWithValue("@doc_id", strDocID);
                myReader = myCmd.ExecuteReader();
                // Only the first row is used. If no row matches, both controls keep whatever they
                // showed before.
                if (myReader.Read())
                {
                    txtDocNo.Text = myReader["voucher_no"].ToString();
                    // A NULL or unreadable voucher_date makes Convert.ToDateTime throw. That
                    // happens after txtDocNo has already been set, so the controls can end up
                    // showing a mix of old and new values.
                    dateDoc.SelectedDate = Convert.ToDateTime(myReader["voucher_date"]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed in finally because every helper shares
                // MysqlClass.Connection. MySql.Data allows only one open reader per connection, so
                // a reader left open would make the next command fail.
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 装载进账明细到列表
        /// </summary>
        /// <param name="mcol"></param>
        /// <param name="strVoucherID"></param>
        /// <param name="intOPType"></param>
        /// <param name="blnIncome">是否进账</param>
        public static void LoadDetail(ObservableCollection<IncomeExpenseClass> mcol, string strVoucherID, int intOPType, bool blnIncome)
        {
            int intVoucherType;
            string strSQL;
            MySqlCommand myCmd = null;
            MySqlDataReader myReader = null;
            try
            {

                // The voucher type keeps income rows and expense rows apart in money_io even when
                // their voucher ids are equal.
                if (blnIncome)
                {
                    intVoucherType = gConst.DOC_TYPE_INCOME;
                }
                else
                {
                    intVoucherType = gConst.DOC_TYPE_EXPENSE;
                }

                // Rows come back ordered by row_id, so SN increases down the list. AddNewRow
                // relies on this when it takes the last row's SN plus one.
                strSQL = "select row_id, income_expense_category_id,settlement_account_id,paid,remark"
                    + " from money_io "
                        + " where voucher_id=@voucher_id"
                        + " and owner_id = " + gVar.gstrOwnerID
                        + " and voucher_type_id=" + intVoucherType.ToString()
                        + " order by row_id asc";
                myCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                myCmd.Parameters.AddWithValue("@voucher_id", strVoucherID);
                myReader = myCmd.ExecuteReader();
                // mcol is cleared only after the query has started, so a failing query leaves the
                // old rows in place. An error partway through reading leaves only the rows read so
                // far.
                mcol.Clear();

                while (myReader.Read())
                {
                    IncomeExpenseClass oItem = new IncomeExpenseClass();
                    oItem.MaxLengthAmount = sysFun.GetMaxLengthQty();
                    oItem.SN = myReader["row_id"].ToString();
                    oItem.CategoryID = myReader["income_expense_category_id"].ToString();
                    oItem.SettlementAccountID = myReader["settlement_account_id"].ToString();
                    oItem.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    // The paid column is parsed and then reformatted, so Amount holds display
                    // text. That text is later passed through gFun.StandardSQLNumber before it is
                    // saved.
                    oItem.Amount = gFun.Thousands(decimal.Parse(myReader["paid"].ToString()), gVar.SysPara.AmountDP);
                    oItem.Remark = myReader["remark"].ToString();
                    oItem.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    // Rows are read-only in view mode and editable in every other mode.
                    oItem.IsEnabled = intOPType == gConst.OP_TYPE_VIEW ? false : true;
                    // Marks loaded rows as stored, so in edit mode they are updated rather than
                    // inserted, and Remove queues them for deletion.
                    oItem.IsNewAdded = false;
                    mcol.Add(oItem);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// 增加新行
        /// </summary>
        public static void AddNewRow(ObservableCollection<IncomeExpenseClass> mcol)
        {
            // The row is created before the try block. If anything below fails, the row is not
            // added to mcol.
            IncomeExpenseClass oItem = new IncomeExpenseClass();
            try
            {
                oItem.MaxLengthAmount = sysFun.GetMaxLengthAmount();
                // The first row gets SN "1", and any later row gets the last SN plus one; for
                // example, a last SN of "42" gives "43". A non-numeric last SN makes int.Parse
                // throw, and no row is added. Inserts never bind SN, so a new row's SN only
                // identifies it in the grid until the document is saved.
                if (mcol.Count == 0)
                {
                    oItem.SN = "1";
                }
                else
                {
                    oItem.SN = (int.Parse(mcol[mcol.Count - 1].SN) + 1).ToString();
                }
                oItem.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                oItem.IsNewAdded = true;
                oItem.IsEnabled = true;
                if (mcol.Count > 0)
                {
                    // Copies the category of the previous row so that repeated entries start
                    // prefilled. The settlement account and amount start empty.
                    oItem.CategoryID = mcol[mcol.Count - 1].CategoryID;
                }
                mcol.Add(oItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 装载进账科目到app
        /// </summary>
        public static void LoadIncomeCategoryToApp()
        {
            string strSQL;
            MySqlCommand myCmd = null;
            MySqlDataReader myReader = null;
            try
            {
                // The application resource must already exist as an IncomeCollection. Otherwise
                // the as-cast gives null and Clear throws into the catch.
                IncomeCollection List = Application.Current.Resources["KeyIncomeCategory"] as IncomeCollection;
                // The list is cleared before the query runs, so a failed query leaves it empty
                // rather than stale.
                List.Clear();
                strSQL = "select * from income_category where owner_id="
                    + gVar.gstrOwnerID + " order by category_name ";
                myCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    IncomeExpenseClass categoryclass = new IncomeExpenseClass();
                    categoryclass.CategoryID = myReader["category_id"].ToString();
                    categoryclass.CategoryName = myReader["category_name"].ToString();
                    List.Add(categoryclass);
                }
                // Stores the same instance back under its key. The bindings that hold this object
                // see the changes made to it in place.
                Application.Current.Resources["KeyIncomeCategory"] = List;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                }
            }
        }

        public static void cboLoadCategory(ComboBox cbo,bool blnIsIncome,bool blnAddEmptyItem=true)
        {
            string strSQL, strTableName;
            try
            {
                if(blnIsIncome)
                {
                    strTableName = "income_category";
                }
                else
                {
                    strTableName = "expense_category";
                }

                // Only the id and name columns are selected, and they are handed to
                // sysFun.cboLoadFromDB. blnAddEmptyItem is passed through, and the other two
                // arguments are fixed.
                strSQL = "select category_id,category_name from  " + strTableName + " where owner_id="
                    + gVar.gstrOwnerID + " order by category_name ";
                sysFun.cboLoadFromDB(cbo, strSQL, blnAddEmptyItem, false, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 加载收入或支出科目到app
        /// </summary>
        /// <param name="blnIsIncome"></param>
        public static void LoadCategoryToApp(bool blnIsIncome)
        {
            string strSQL,strTableName,strResourceKeyName;
            MySqlCommand myCmd = null;
            MySqlDataReader myReader = null;
            try
            {
                // The flag chooses both the category table and the application resource key to
                // refill, so income and expense categories each have their own shared list.
                if (blnIsIncome)
                {
                    strTableName = "income_category";
                    strResourceKeyName = "KeyIncomeCategory";
                }
                else
                {
                    strTableName = "expense_category";
                    strResourceKeyName = "KeyExpenseCategory";
                }
                // The resource must be an ObservableCollection of IncomeExpenseClass. Otherwise
                // the as-cast gives null, Clear throws, and the message is shown.
                ObservableCollection<IncomeExpenseClass> List = Application.Current.Resources[strResourceKeyName] as ObservableCollection<IncomeExpenseClass>;
                List.Clear();
                strSQL = "select * from " + strTableName + " where owner_id ="
                    + gVar.gstrOwnerID + " order by category_name ";
                myCmd = new MySqlCommand(strSQL, MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                myReader = myCmd.ExecuteReader();
                // Each category becomes an IncomeExpenseClass with only CategoryID and
                // CategoryName set, in category_name order, so it can serve as the source list for
                // row category pickers.
                while (myReader.Read())
                {
                    IncomeExpenseClass categoryClass = new IncomeExpenseClass();
                    categoryClass.CategoryID = myReader["category_id"].ToString();
                    categoryClass.CategoryName = myReader["category_name"].ToString();
                    List.Add(categoryClass);
                }
                Application.Current.Resources[strResourceKeyName] = List;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                }
            }
        }


        /// <summary>
        /// 保存其它进账/支出
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="blnIsIncome"></param>
        /// <param name="intOPType"></param>
        /// <param name="mcol"></param>
        /// <param name="mcolRemove"></param>
        /// <param name="strDocID"></param>
        /// <param name="strDocDate"></param>
        /// <returns></returns>
        public static int SaveMoneyIOForOtherIncomeExpense(MySqlTransaction trans,bool blnIsIncome,
            int intOPType, ObservableCollection<IncomeExpenseClass> mcol,
            ObservableCollection<IncomeExpenseClass> mcolRemove
            , string strDocID, string strDocDate)
        {
            // Returns 1 when every statement succeeds and -1 otherwise. On -1, earlier statements
            // may already have run inside trans, so the caller must roll back.
            int intRes = -1;
            int intIndex;
            string strFilterRowID;
            int intVoucherType;
            bool blnIsNewDetail;
            string strRemark, strAmount, strSQL;
            int intBatchInsertRows = 0;
            int intBatchUpdateRows = 0;
            string strBatchInsertSQL = "";
            string strBatchUpdateSQL = "";
            List<MySqlParameter> lstInsertParameters = new List<MySqlParameter>();
            List<MySqlParameter> lstUpdateParameters = new List<MySqlParameter>();
            // The multi-row insert prefix. Each new row appends a values tuple with amount 0, paid
            // and due_added both set to the row amount, customer_supplier_id -1, the primary
            // currency and ex_rate 1.
            string strBatchSQL = "insert into money_io(owner_id,income_expense_category_id,voucher_type_id,voucher_id,voucher_date,amount,paid,due_added"
                       + ",settlement_account_id,created_by,remark,customer_supplier_id,currency_id,ex_rate)values ";
            try
            {
                //删除行
                if (intOPType == gConst.OP_TYPE_EDIT)
                {
                    // Deletes run first and only in edit mode. Placeholders are named after each
                    // row's index in mcolRemove, and rows with a null SN are skipped. For example,
                    // SNs 5, null and 9 produce "@row_id0,@row_id2".
                    strFilterRowID = "";
                    List<MySqlParameter> lstDeleteParameters = new List<MySqlParameter>();
                    for (intIndex = 0; intIndex < mcolRemove.Count; intIndex++)
                    {
                        if (mcolRemove[intIndex].SN != null)
                        {
                            if (strFilterRowID.Length > 0)
                            {
                                strFilterRowID += ",";
                            }
                            strFilterRowID += "@row_id" + intIndex.ToString();
                            lstDeleteParameters.Add(new MySqlParameter("@row_id" + intIndex.ToString(), mcolRemove[intIndex].SN));
                        }
                    }
                    if (strFilterRowID.Length > 0)
                    {
                        intRes = ExecuteSQLWithParameters("delete from money_io where row_id in (" + strFilterRowID +
                            ") and owner_id=" + gVar.gstrOwnerID, trans, lstDeleteParameters);
                        // The whole deletion is a single statement. A negative result stops the
                        // save before any insert or update is sent.
                        if (intRes < 0)
                        {
                            return -1;
                        }
                    }
                }
                
                if (blnIsIncome)
                {
                    intVoucherType = gConst.DOC_TYPE_INCOME;
                }
                else
                {
                    intVoucherType = gConst.DOC_TYPE_EXPENSE;
                }

                for (intIndex = 0; intIndex < mcol.Count; intIndex++)
                {
                    // Every row is inserted in add mode. In edit mode IsNewAdded chooses between
                    // insert and update, and any other op type treats every row as an update.
                    if (intOPType == gConst.OP_TYPE_ADD)
                    {
                        blnIsNewDetail = true;
                    }
                    else if (intOPType == gConst.OP_TYPE_EDIT)
                    {
                        //判断是否为新增行
                        if (mcol[intIndex].IsNewAdded)
                        {
                            blnIsNewDetail = true;
                        }
                        else
                        {
                            blnIsNewDetail = false;
                        }
                    }
                    else
                    {
                        blnIsNewDetail = false;
                    }
                    strRemark = mcol[intIndex].Remark;
                    // The amount text is normalised by gFun.StandardSQLNumber before it is bound,
                    // and a null remark becomes an empty string.
                    strAmount = gFun.StandardSQLNumber(mcol[intIndex].Amount);
                    if (strRemark == null)
                    {
                        strRemark = "";
                    }

                    if (blnIsNewDetail)
                    {
                        intBatchInsertRows++;
                        if (strBatchInsertSQL.Length <= 0)
                        {
                            strBatchInsertSQL = strBatchSQL;
                        }
                        else
                        {
                            strBatchInsertSQL += ",";
                        }
                        // The parameter suffix is the row's index in mcol, so names stay unique
                        // across both batches and across flushes; for example, row 3 binds
                        // @amount3 and @remark3.
                        string strSuffix = intIndex.ToString();
                        strBatchInsertSQL += " (" + gVar.gstrOwnerID
                             + ",@category_id" + strSuffix + "," + intVoucherType.ToString()
                             + ",@voucher_id" + strSuffix + ",@voucher_date" + strSuffix
                             + ",0,@amount" + strSuffix + ",@amount" + strSuffix
                             + ",@settlement_account_id" + strSuffix + "," + gVar.gUser.UserID.ToString()
                             + ",@remark" + strSuffix + ",-1," + gVar.PrimaryCurrency.CurrencyID.ToString()
                             + ",1)";
                        lstInsertParameters.Add(new MySqlParameter("@category_id" + strSuffix, mcol[intIndex].CategoryID));
                        lstInsertParameters.Add(new MySqlParameter("@voucher_id" + strSuffix, strDocID));
                        lstInsertParameters.Add(new MySqlParameter("@voucher_date" + strSuffix, strDocDate));
                        lstInsertParameters.Add(new MySqlParameter("@amount" + strSuffix, strAmount));
                        lstInsertParameters.Add(new MySqlParameter("@settlement_account_id" + strSuffix, mcol[intIndex].SettlementAccountID));
                        lstInsertParameters.Add(new MySqlParameter("@remark" + strSuffix, strRemark));

                        // The insert batch is flushed every 500 rows. A multi-row INSERT reports
                        // one affected row per tuple, so any count other than the number of
                        // batched rows means failure. The SQL text and parameter list are then
                        // reset for the next batch.
                        if (intBatchInsertRows >= 500)
                        {
                            //批量插入行
                            intRes = ExecuteSQLWithParameters(strBatchInsertSQL, trans, lstInsertParameters);
                            if (intRes != intBatchInsertRows)
                            {
                                return -1;
                            }
                            intBatchInsertRows = 0;
                            strBatchInsertSQL = "";
                            lstInsertParameters = new List<MySqlParameter>();
                        }
                    }
                    else
                    {
                        // Each update is a separate statement. They are joined with ';' and sent
                        // together as one command. Updates never touch voucher_id, voucher_type_id
                        // or the amount column; they set paid and due_added to the row amount.
                        intBatchUpdateRows++;
                        if (strBatchUpdateSQL.Length > 0)
                        {
                            strBatchUpdateSQL += ";";
                        }
                        string strSuffix = intIndex.ToString();
                        strBatchUpdateSQL += "update money_io set " +
                        " income_expense_category_id=@category_id" + strSuffix +
                        ",voucher_date=@voucher_date" + strSuffix +
                        ",paid=@amount" + strSuffix +
                        ",due_added=@amount" + strSuffix +
                        ",settlement_account_id=@settlement_account_id" + strSuffix +
                        ",modified_by=" + gVar.gUser.UserID.ToString() +
                        ",modified_datetime=" + gFun.SngQuote(gFun.GetNowDateTime()) +
                        ",remark=@remark" + strSuffix +
                        " where row_id =@row_id" + strSuffix + " and owner_id=" + gVar.gstrOwnerID;
                        lstUpdateParameters.Add(new MySqlParameter("@category_id" + strSuffix, mcol[intIndex].CategoryID));
                        lstUpdateParameters.Add(new MySqlParameter("@voucher_date" + strSuffix, strDocDate));
                        lstUpdateParameters.Add(new MySqlParameter("@amount" + strSuffix, strAmount));
                        lstUpdateParameters.Add(new MySqlParameter("@settlement_account_id" + strSuffix, mcol[intIndex].SettlementAccountID));
                        lstUpdateParameters.Add(new MySqlParameter("@remark" + strSuffix, strRemark));
                        lstUpdateParameters.Add(new MySqlParameter("@row_id" + strSuffix, mcol[intIndex].SN));

                        // Update batches are flushed every gConst.MAX_NUMBER_OF_SQL rows. Here
                        // only a negative result counts as failure, not the affected-row count.
                        if (intBatchUpdateRows >= gConst.MAX_NUMBER_OF_SQL)
                        {
                            //批量更新行
                            intRes = ExecuteSQLWithParameters(strBatchUpdateSQL, trans, lstUpdateParameters);
                            if (intRes < 0)
                            {
                                return -1;
                            }
                            intBatchUpdateRows = 0;
                            strBatchUpdateSQL = "";
                            lstUpdateParameters = new List<MySqlParameter>();
                        }
                    }
                }

                // Rows left over after the loop are flushed, with inserts sent before updates, on
                // the same transaction.
                if (strBatchInsertSQL.Length > 0)
                {
                    //批量插入剩下的行
                    intRes = ExecuteSQLWithParameters(strBatchInsertSQL, trans, lstInsertParameters);
                    if (intRes < 0)
                    {
                        return -1;
                    }
                }

                if (strBatchUpdateSQL.Length > 0)
                {
                    //批量更新剩下的行
                    intRes = ExecuteSQLWithParameters(strBatchUpdateSQL, trans, lstUpdateParameters);
                    if (intRes < 0)
                    {
                        return -1;
                    }
                }

                // Success is reported as 1 whatever the affected-row counts were, including when
                // there was nothing to send.
                intRes = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return intRes;
        }

        /// <summary>
        /// Binds the given parameters and runs the statement on the shared connection inside trans.
        /// It returns the affected-row count, or shows the error and returns -1, so every caller
        /// tests for a negative result instead of catching.
        /// </summary>
        private static int ExecuteSQLWithParameters(string strSQL, MySqlTransaction trans, List<MySqlParameter> lstParameters)
        {
            try
            {
                using (MySqlCommand myCmd = new MySqlCommand(strSQL, MysqlClass.Connection, trans) { CommandTimeout = gConst.TIMEOUT_CMD })
                {
                    myCmd.Parameters.AddRange(lstParameters.ToArray());
                    return myCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return -1;
            }
        }

    }
}
