/*
 * Adds, edits or views one supplier record. The caller sets the mode with ReceiveData after
 * construction: add mode proposes a new code and a zero initial due, while edit and view modes
 * fill the fields through LoadSupplier. btnSave_Click first checks the name, the initial due and
 * name uniqueness without a transaction. It then writes the supplier row, resolves or creates the
 * category and updates or inserts the default address, all inside one transaction. That
 * transaction is committed only when every write completed.
 */
using MySql.Data.MySqlClient;
using seltalor.MyClass;
using System;
using System.Windows;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// Add, edit or view one supplier: a customer_supplier row of type supplier with its default
    /// customer_supplier_addr row (contact, tel, mobile, email, address). Opened by Supplier and
    /// PurchaseReceipt; after a save the supplier lists reload (SetFlagOfSupplier, Feedback) and
    /// a new supplier's id is left in gVar.gstrSupplierIDLastAdded.
    /// </summary>
    public partial class SupplierSetupWindow : Window
    {
        /// <summary>
        /// Defaults to add, so a window shown without ReceiveData saves a new supplier, and
        /// mstrSupplierID stays null.
        /// </summary>
        private int mintOPType = gConst.OP_TYPE_ADD;
        private string mstrSupplierID = null;

        public SupplierSetupWindow()
        {
            try
            {
                InitializeComponent();
                sysFun.LoadPaymentTerms(cboPaymentTerms);
                sysFun.cboLoadFromDB(cboCategory, "select category_id,category_name from supplier_category where owner_id=" + gVar.gstrOwnerID + " order by category_name ", true, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Call this once after construction and before showing the window. Edit and view both load
        /// the stored supplier, and view differs only in that Save is disabled afterwards.
        /// </summary>
        public void ReceiveData(int intOPType, string strSupplierID)
        {
            try
            {
                mintOPType = intOPType;
                mstrSupplierID = strSupplierID;
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    // The proposed code is only prefilled text; the user may change it before
                    // saving.
                    txtSupplierCode.Text = sysFun.GetNewCSCode(false);
                    txtInitialDue.Text = "0";
                }
                else
                {
                    LoadSupplier(strSupplierID);
                }
                if (intOPType == gConst.OP_TYPE_VIEW)
                {
                    btnSave.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void LoadSupplier(string strSupplierID)
        {
            MySqlDataReader dr = null;
            try
            {
                // The default-address condition sits in the ON clause of the left join, so a
                // supplier with no default address still returns one row with null address
                // columns, and those show as empty strings. The owner filter means an id belonging
                // to another owner reads no row and leaves every field blank.
                MySqlCommand cmd = new MySqlCommand("select customer_supplier.*,customer_supplier_addr.contact,customer_supplier_addr.tel,customer_supplier_addr.mobile" +
                    ",customer_supplier_addr.email,customer_supplier_addr.address from customer_supplier left join customer_supplier_addr" +
                    " on customer_supplier_addr.customer_supplier_id=customer_supplier.row_id and customer_supplier_addr.is_default=1" +
                    " where customer_supplier.row_id=@row_id and customer_supplier.owner_id=@owner_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@row_id", strSupplierID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    txtSupplierCode.Text = dr["cs_code"].ToString();
                    txtSupplierName.Text = dr["cs_name"].ToString();
                    cboCategory.SelectedValue = dr["supplier_category_id"].ToString();
                    cboPaymentTerms.SelectedValue = dr["payment_terms_id"].ToString();
                    txtDesc.Text = dr["description"].ToString();
                    // A null initial due shows as 0. Otherwise it is formatted with thousands
                    // grouping at AmountDP decimals, and save later normalises this text with
                    // StandardSQLNumber before parsing.
                    txtInitialDue.Text = dr["initial_due"] is DBNull ? "0" : gFun.Thousands(decimal.Parse(dr["initial_due"].ToString()), gVar.SysPara.AmountDP);
                    // Only a status_id of 1 checks Enabled; any other value leaves it unchecked.
                    chkEnabled.IsChecked = dr["status_id"].ToString() == "1";
                    txtContact.Text = dr["contact"].ToString();
                    txtTel.Text = dr["tel"].ToString();
                    txtMobile.Text = dr["mobile"].ToString();
                    txtEmail.Text = dr["email"].ToString();
                    txtAddress.Text = dr["address"].ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed in finally because it holds the shared connection, and
                // later commands on MysqlClass.Connection cannot run while it stays open.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }
        }

        /// <summary>
        /// A selected list item wins. Otherwise the typed name is looked up for this owner and
        /// inserted when absent. Example: typing a name not yet in the list inserts it and returns
        /// the new category_id. An empty box returns -1. Because this runs on the save transaction,
        /// a category created here is rolled back if the save fails.
        /// </summary>
        private string GetCategoryID(MySqlTransaction trans)
        {
            if (cboCategory.SelectedValue != null)
            {
                return cboCategory.SelectedValue.ToString();
            }
            string strName = cboCategory.Text.Trim();
            if (strName.Length <= 0)
            {
                return "-1";
            }
            MySqlCommand cmd = new MySqlCommand("select category_id from supplier_category where owner_id=@owner_id and category_name=@name", MysqlClass.Connection, trans);
            cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
            cmd.Parameters.AddWithValue("@name", strName);
            object objID = cmd.ExecuteScalar();
            if (objID != null && objID != DBNull.Value)
            {
                return objID.ToString();
            }
            // The same command is reused, so the owner and name parameters bound for the lookup
            // also serve the insert.
            cmd.CommandText = "insert into supplier_category(owner_id,category_name) values(@owner_id,@name)";
            cmd.ExecuteNonQuery();
            return cmd.LastInsertedId.ToString();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            MySqlTransaction trans = null;
            bool blnOK = false;
            try
            {
                string strName = txtSupplierName.Text.Trim();
                // Validation returns before any transaction starts, so the finally block finds
                // trans null and has nothing to roll back.
                if (strName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30240"));
                    txtSupplierName.Focus();
                    return;
                }
                decimal decInitialDue = 0;
                if (txtInitialDue.Text.Trim().Length > 0)
                {
                    if (!gFun.IsDecimal(txtInitialDue.Text.Trim()))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11596"));
                        txtInitialDue.Focus();
                        return;
                    }
                    // An empty initial due box leaves the value at 0 rather than failing.
                    decInitialDue = decimal.Parse(gFun.StandardSQLNumber(txtInitialDue.Text.Trim()));
                }

                // Names must be unique among this owner's rows of type supplier or
                // customer-and-supplier. Excluding row_id keeps an edited supplier from matching
                // itself; in add mode mstrSupplierID is null and -1 is bound. This check runs
                // outside the transaction.
                MySqlCommand cmdCheck = new MySqlCommand("select row_id from customer_supplier where owner_id=@owner_id and (type=@type or type=@type_both) and cs_name=@name and row_id<>@row_id", MysqlClass.Connection);
                cmdCheck.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmdCheck.Parameters.AddWithValue("@type", gConst.TYPE_SUPPLIER);
                cmdCheck.Parameters.AddWithValue("@type_both", gConst.TYPE_CUSTOMER_AND_SUPPLIER);
                cmdCheck.Parameters.AddWithValue("@name", strName);
                cmdCheck.Parameters.AddWithValue("@row_id", mstrSupplierID ?? "-1");
                if (cmdCheck.ExecuteScalar() != null)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30241"));
                    txtSupplierName.Focus();
                    return;
                }

                // The wait cursor is set only after validation, so the early returns above leave
                // the cursor unchanged.
                Mouse.OverrideCursor = Cursors.Wait;
                trans = MysqlClass.Connection.BeginTransaction();
                MySqlCommand cmd = new MySqlCommand();
                cmd.Connection = MysqlClass.Connection;
                cmd.Transaction = trans;
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmd.Parameters.AddWithValue("@code", txtSupplierCode.Text.Trim());
                cmd.Parameters.AddWithValue("@name", strName);
                // Evaluating GetCategoryID here runs its lookup or insert inside the transaction,
                // before the supplier row is written.
                cmd.Parameters.AddWithValue("@category_id", GetCategoryID(trans));
                // With no payment term selected, -1 is stored.
                cmd.Parameters.AddWithValue("@payment_terms_id", cboPaymentTerms.SelectedValue == null ? "-1" : cboPaymentTerms.SelectedValue.ToString());
                cmd.Parameters.AddWithValue("@desc", txtDesc.Text.Trim());
                cmd.Parameters.AddWithValue("@initial_due", decInitialDue);
                cmd.Parameters.AddWithValue("@status_id", chkEnabled.IsChecked == true ? 1 : 0);
                cmd.Parameters.AddWithValue("@user_id", gVar.gUser.UserID);
                string strID;
                // Only add sets the row type, the primary currency, an initial exchange rate of 1
                // and created_by. Edit leaves type and currency as stored and records modified_by
                // with the current time.
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    cmd.Parameters.AddWithValue("@type", gConst.TYPE_SUPPLIER);
                    cmd.Parameters.AddWithValue("@currency_id", gVar.PrimaryCurrency.CurrencyID);
                    cmd.CommandText = "insert into customer_supplier(owner_id,type,cs_code,cs_name,supplier_category_id,payment_terms_id,description,initial_due,initial_ex_rate,currency_id,status_id,created_by)" +
                        " values(@owner_id,@type,@code,@name,@category_id,@payment_terms_id,@desc,@initial_due,1,@currency_id,@status_id,@user_id)";
                    cmd.ExecuteNonQuery();
                    strID = cmd.LastInsertedId.ToString();
                }
                else
                {
                    strID = mstrSupplierID;
                    cmd.Parameters.AddWithValue("@row_id", strID);
                    cmd.CommandText = "update customer_supplier set cs_code=@code,cs_name=@name,supplier_category_id=@category_id,payment_terms_id=@payment_terms_id" +
                        ",description=@desc,initial_due=@initial_due,status_id=@status_id,modified_by=@user_id,modified_datetime=now() where row_id=@row_id and owner_id=@owner_id";
                    cmd.ExecuteNonQuery();
                }

                // The default address is updated first. When no row is affected, meaning the
                // supplier has no default address yet, a new one is inserted with is_default set
                // to 1, so each save leaves a default address in place.
                MySqlCommand cmdAddr = new MySqlCommand("update customer_supplier_addr set contact=@contact,tel=@tel,mobile=@mobile,email=@email,address=@address" +
                    " where customer_supplier_id=@cs_id and is_default=1", MysqlClass.Connection, trans);
                cmdAddr.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                cmdAddr.Parameters.AddWithValue("@cs_id", strID);
                cmdAddr.Parameters.AddWithValue("@contact", txtContact.Text.Trim());
                cmdAddr.Parameters.AddWithValue("@tel", txtTel.Text.Trim());
                cmdAddr.Parameters.AddWithValue("@mobile", txtMobile.Text.Trim());
                cmdAddr.Parameters.AddWithValue("@email", txtEmail.Text.Trim());
                cmdAddr.Parameters.AddWithValue("@address", txtAddress.Text.Trim());
                if (cmdAddr.ExecuteNonQuery() <= 0)
                {
                    cmdAddr.CommandText = "insert into customer_supplier_addr(owner_id,customer_supplier_id,contact,tel,mobile,email,address,is_default)" +
                        " values(@owner_id,@cs_id,@contact,@tel,@mobile,@email,@address,1)";
                    cmdAddr.ExecuteNonQuery();
                }

                // Set only after every write succeeded. Any exception above leaves it false, and
                // finally then rolls back all writes, including a newly created category.
                blnOK = true;
                if (mintOPType == gConst.OP_TYPE_ADD)
                {
                    // The new id is published only for an add, for callers that select the
                    // supplier just created.
                    gVar.gstrSupplierIDLastAdded = strID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                // Commit or rollback happens here so the transaction is always ended, even when a
                // message box reported an error.
                if (trans != null)
                {
                    if (blnOK)
                    {
                        trans.Commit();
                    }
                    else
                    {
                        trans.Rollback();
                    }
                }
            }
            // Lists are refreshed and the window is closed only after a commit. On failure the
            // window stays open with the user's input intact.
            if (blnOK)
            {
                sysFun.SetFlagOfSupplier(true);
                Supplier.Feedback(true);
                MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                this.Close();
            }
        }

        /// <summary>
        /// Closes without writing anything.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
