/*
 * Provides the customer-side data access for the app: static helpers that read customer rows,
 * addresses, balances and sale prices from MySQL through the shared MysqlClass connection, plus a
 * single insert-or-update for the customer table. Queries either bind MySqlCommand parameters or
 * splice values into the SQL text through ToSqlInteger, gFun.SngQuote or raw gVar values. Each
 * public method catches its own exceptions and shows the message in a MessageBox. Where it returns
 * a value, it then returns its fallback, so callers get an empty string, null, false or -1 instead
 * of an exception. GetSalePrice chooses a price path from the customer's price level and hands
 * level-based prices to the private GetPrice, which applies the discount.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Every method is static and works directly against the database, so callers never need an
    /// instance to use them; only the properties below are per-instance.
    /// </summary>
    class CustomerClass
    {
        /// <summary>
        /// 其它获取的字段
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// These plain properties carry customer fields for binding or display; none of the static
        /// methods in this class reads or sets them.
        /// </summary>
        public string code { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string contact { get; set; }
        public string mobile { get; set; }
        public string tel { get; set; }
        public string wechat { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string remark { get; set; }
        public string addr_and_contact_combanation { get; set; }
        public string code_and_name { get; set; }

        /// <summary>
        /// Joins all address rows of one customer into one display string, ordered by address_id.
        /// Each row becomes the contact, then the mobile and the labelled tel when those are
        /// non-empty, then the address after a newline, or after a space when blnNewLineForAddr is
        /// false. Rows are separated by ";\n". Example with two rows, the first with contact C1,
        /// mobile M1 and address A1, the second with only contact C2: "C1 M1\nA1;\nC2". No rows
        /// gives "".
        /// </summary>
        public static string GetAllAddress(string strCustomerID, bool blnNewLineForAddr = true)
        {
            string strRetValue = "";
            // Declared outside try so the finally block can close it on every path out of the
            // method.
            MySqlDataReader myReader = null;
            try
            {
                string strSQL = "select * from ";
                strSQL += "customer_supplier_addr ";
                strSQL += "where customer_supplier_id=@customer_supplier_id order by address_id";

                // The command runs on the shared connection, so this reader has to be closed,
                // which finally does, before another command on that connection can open its own
                // reader.
                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // The separator goes in only before the second and later rows, so the result
                    // never starts or ends with ";\n".
                    if (strRetValue.Length > 0)
                    {
                        strRetValue += ";\n";
                    }
                    // A NULL column becomes an empty string through ToString, which is why the
                    // Length checks below treat NULL and blank alike.
                    strRetValue += myReader["contact"].ToString();
                    if (myReader["mobile"].ToString().Length > 0)
                    {
                        strRetValue += " " + myReader["mobile"].ToString();
                    }
                    if (myReader["tel"].ToString().Length > 0)
                    {
                        // The tel value is prefixed by a localized label read through
                        // gFun.ReadTextFromLanguage, while the mobile value gets no label.
                        strRetValue += " " + gFun.ReadTextFromLanguage("10615") + myReader["tel"].ToString();
                    }
                    if (myReader["address"].ToString().Length > 0)
                    {
                        if (blnNewLineForAddr)
                        {
                            strRetValue += "\n";
                        }
                        else
                        {
                            strRetValue += " ";
                        }
                        strRetValue += myReader["address"].ToString();
                    }
                }
                return strRetValue;
            }
            catch (Exception e)
            {
                // On a failure partway through the rows, the text already built for earlier rows
                // is what gets returned.
                MessageBox.Show(e.Message);
                return strRetValue;
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
            }
        }
        //从期初欠款和每次对帐金额找出截止到某开始日期的期初余额
        public static string GetStatementInitialBalance(string strCustomerID, string strSatementDateFrom)
        {
            // Opening balance for a statement starting on strSatementDateFrom. It adds the
            // customer's initial_due to the sum of due_added over valid money_io rows dated
            // strictly before that date, then rounds to gVar.SysPara.AmountDP. Because the
            // comparison is <, entries dated on the start date belong to the statement period, not
            // to the opening balance.
            string strRetValue = "";
            try
            {
                string strSQL = "";

                // ToSqlInteger turns the id into plain digits or throws, so a non-numeric id ends
                // in the catch and the method returns "".
                strSQL = "select initial_due from customer_supplier where row_id=" + ToSqlInteger(strCustomerID);
                string strInitialDue = MysqlClass.GetOneFieldValue(strSQL);
                // A null or empty value from GetOneFieldValue counts as zero, so the addition
                // below always has two numbers to parse.
                if (strInitialDue == null || strInitialDue.Length <= 0)
                {
                    strInitialDue = "0";
                }

                // In SQL, sum() gives NULL when no rows match; only a null or empty string coming
                // back from GetOneFieldValue is turned into zero below.
                strSQL = "select sum(due_added) as total from money_io"
                    + " where is_valid=1 and customer_supplier_id=" + ToSqlInteger(strCustomerID)
                    +" and voucher_date<" + gFun.SngQuote(strSatementDateFrom);
                string strIODueAdded = MysqlClass.GetOneFieldValue(strSQL);
                if (strIODueAdded == null || strIODueAdded.Length <= 0)
                {
                    strIODueAdded = "0";
                }
                // decimal.Parse uses the current culture, and Math.Round on a decimal rounds
                // midpoints to even. Example with AmountDP 2: initial_due 100 plus earlier
                // due_added of -30.456 gives 69.544, returned as "69.54", while 2.345 would give
                // 2.34.
                strRetValue = Math.Round(decimal.Parse(strInitialDue) + decimal.Parse(strIODueAdded), gVar.SysPara.AmountDP).ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            // Stays "" if an id, a query or a parse threw.
            return strRetValue;
        }
        //获取某个欠款金额，根据客户ID(总欠款，或期初到某一开始日期)
        public static string GetTotalDue(string strCustomerID, string strBeginDate = null, string strEndDate = null)
        {
            // Customer balance: initial_due plus the sum of due_added over valid money_io rows,
            // optionally limited to voucher dates from strBeginDate through strEndDate, with both
            // bounds inclusive. With both dates null it covers every valid row. Passing only
            // strEndDate includes entries dated on that day, unlike GetStatementInitialBalance,
            // which stops strictly before its date. initial_due is added in every case, including
            // when strBeginDate is set.
            string strRetValue = "";
            try
            {
                string strSQL = "";

                strSQL = "select initial_due from customer_supplier where row_id=" + ToSqlInteger(strCustomerID);
                string strInitialDue = MysqlClass.GetOneFieldValue(strSQL);
                if (strInitialDue == null || strInitialDue.Length <= 0)
                {
                    strInitialDue = "0";
                }
                
                strSQL = "select sum(due_added) as total from money_io"
                        + " where is_valid=1 and customer_supplier_id=" + ToSqlInteger(strCustomerID);
                // Each bound is appended only when given; null leaves that side of the date range
                // open.
                if (strBeginDate != null)
                {
                    strSQL = strSQL + " and voucher_date>=" + gFun.SngQuote(strBeginDate);
                }
                if (strEndDate != null)
                {
                    strSQL = strSQL + " and voucher_date<=" + gFun.SngQuote(strEndDate);
                }
                
                string strIODueAdded = MysqlClass.GetOneFieldValue(strSQL);
                if (strIODueAdded == null || strIODueAdded.Length <= 0)
                {
                    strIODueAdded = "0";
                }
                // Rounded the same way as the statement balance: to AmountDP decimals, with
                // midpoints to even.
                strRetValue = Math.Round(decimal.Parse(strInitialDue) + decimal.Parse(strIODueAdded), gVar.SysPara.AmountDP).ToString();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strRetValue;
        }
        /// <summary>
        /// Fills cbo with the customer's addresses keyed by address_id. Each entry shows the
        /// contact, then the mobile if its trimmed length is positive or else the tel, then the
        /// address, joined by single spaces. concat_ws skips NULL parts but not empty strings, so
        /// contact C, a blank mobile, tel T and address A show as "C T A".
        /// </summary>
        public static void cboLoadCustomerAddr(ComboBox cbo, string strCustomerID, bool blnShowFirstItem = true)
        {
            try
            {
                string strSQL = "select address_id,concat_ws(' ',contact, if(LENGTH(trim(mobile))>0, mobile, tel),address) as address_detail " +
                    " from customer_supplier_addr where customer_supplier_id=" + ToSqlInteger(strCustomerID);
                // Sorting by is_default descending puts the default address first among the
                // database rows.
                strSQL += " order by is_default desc ";
                
                sysFun.cboLoadFromDB(cbo, strSQL, true, false);

                // The count must exceed one so that index 1 exists before it is selected.
                if (blnShowFirstItem && cbo.Items.Count > 1)
                {
                    // Picks index 1 on the assumption above. With only one item in the combo, no
                    // item is selected.
                    cbo.SelectedIndex = 1;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// True when any document still refers to this address. It checks so rows first, valid or
        /// not, then only sb rows with is_valid=1. The first hit returns at once, and an exception
        /// ends in false after the message.
        /// </summary>
        public static bool IsUsingCustomerAddress(string strAddressID)
        {
            bool blnRetValue = false;
            try
            {
                string strSQL;
                //相应主要检查是否有用到该客户地址的单据，如果没有则可以删除
                strSQL = "select * from so where customer_address_id=" + ToSqlInteger(strAddressID) + " limit 0,1 ";
                blnRetValue = MysqlClass.ExistedData(strSQL);
                if (blnRetValue)
                {
                    return blnRetValue;
                }
                // Only valid sb rows count here, whereas the so check above has no is_valid
                // filter.
                strSQL = "select * from sb where is_valid=1 and customer_address_id=" + ToSqlInteger(strAddressID) + " limit 0,1 ";
                blnRetValue = MysqlClass.ExistedData(strSQL);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnRetValue;
        }
        /// <summary>
        /// Works like IsUsingCustomerAddress but is keyed on the customer and also checks receipt,
        /// in the order so, valid sb, receipt. On the first match it returns true. When blnShowMsg
        /// is set, it first shows the text for code 30015, followed in parentheses by a second
        /// localized text chosen for the table that matched.
        /// </summary>
        public static bool IsUsingCustomer(string strCustomerID, bool blnShowMsg)
        {
            string strMoreMsg;
            bool blnRetValue = false;
            try
            {
                // Read before the queries so every branch can reuse it; a failure here also ends
                // in the catch and the method returns false.
                strMoreMsg = gFun.ReadTextFromLanguage("30015");
                string strSQL;
                //相应主要检查是否有用到该客户的单据，如果没有则可以删除该客户
                strSQL = "select * from so where customer_id=" + ToSqlInteger(strCustomerID) + " limit 0,1 ";
                // Each table ends the search at its first hit, so later tables are queried only
                // when earlier ones had no matching row.
                blnRetValue = MysqlClass.ExistedData(strSQL);
                if (blnRetValue)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(strMoreMsg + "\n(" + gFun.ReadTextFromLanguage("20412") + ")");
                    }
                    return blnRetValue;
                }
                strSQL = "select * from sb where is_valid=1 and customer_id=" + ToSqlInteger(strCustomerID) + " limit 0,1 ";
                blnRetValue = MysqlClass.ExistedData(strSQL);
                if (blnRetValue)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(strMoreMsg + "\n(" + gFun.ReadTextFromLanguage("20414") + ")");
                    }
                    return blnRetValue;
                }
                // receipt rows are checked without an is_valid filter, like the so rows.
                strSQL = "select * from receipt where customer_id=" + ToSqlInteger(strCustomerID) + " limit 0,1 ";
                blnRetValue = MysqlClass.ExistedData(strSQL);
                if (blnRetValue)
                {
                    if (blnShowMsg)
                    {
                        MessageBox.Show(strMoreMsg + "\n(" + gFun.ReadTextFromLanguage("20700") + ")");
                    }
                    return blnRetValue;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            // Reached with false when no table matched or when an exception was shown, since every
            // match returns earlier.
            return blnRetValue;
        }
        /// <summary>
        /// Looks for a customer_supplier row with exactly this cs_name under the current
        /// gVar.gstrOwnerID. There is no filter on type, so a supplier row with the same name also
        /// counts. Any exception yields false.
        /// </summary>
        public static bool ExistedCustomerName(string strCustomerName)
        {
            bool blnRetValue = false;
            try
            {
                string strSQL;

                // The name comparison happens in MySQL, so case and trailing-space handling follow
                // the column's collation.
                strSQL = "select * from customer_supplier "
                    + " where cs_name=" + gFun.SngQuote(strCustomerName)
                    +" and owner_id=" + gVar.gstrOwnerID
                    + " limit 0,1 ";

                blnRetValue = MysqlClass.ExistedData(strSQL);

                if (blnRetValue)
                {
                    return blnRetValue;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnRetValue;
        }
        /// <summary>
        /// Same pattern for customer_category: true if category_name already exists for the current
        /// owner, false if not or on error.
        /// </summary>
        public static bool ExistedCustomerCategory(string strCategoryName)
        {
            bool blnRetValue = false;
            try
            {
                string strSQL;

                strSQL = "select * from customer_category "
                    + " where category_name=" + gFun.SngQuote(strCategoryName)
                    + " and owner_id=" + gVar.gstrOwnerID
                    + " limit 0,1 ";

                blnRetValue = MysqlClass.ExistedData(strSQL);

                if (blnRetValue)
                {
                    return blnRetValue;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnRetValue;
        }
        /// <summary>
        /// Returns the category_id for a name under the current owner, or null on error; whatever
        /// GetOneFieldValue gives for no match is passed back unchanged.
        /// </summary>
        public static string GetCustomerCategoryID(string strCategoryName)
        {
            string strID = null;
            try
            {
                string strSQL;
                strSQL = "select category_id from customer_category "
                    + " where category_name=" + gFun.SngQuote(strCategoryName)
                    + " and owner_id=" + gVar.gstrOwnerID;
                strID = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strID;
        }
        /// <summary>
        /// Searches the in-memory gVar.lstPriceType list rather than the database. It returns the
        /// id of the first entry whose text equals strName exactly, using ordinal, case-sensitive
        /// comparison, or null when none matches.
        /// </summary>
        public static string GetPriceLevelID(string strName)
        {
            string strID = null;
            try
            {
                for (int intIndex = 0; intIndex < gVar.lstPriceType.Count; intIndex++)
                {
                    if (gVar.lstPriceType[intIndex].text.Equals(strName))
                    {
                        strID = (gVar.lstPriceType[intIndex].id).ToString();
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strID;
        }
        /// <summary>
        /// Reads one price column of a goods row, chosen by price level and unit: the small unit
        /// uses the base column, otherwise the _big_unit column. Unlike GetPrice it applies no
        /// discount and gives null, not "0", for an unknown level. A non-empty value is rounded to
        /// gVar.SysPara.PriceDP, a NULL column comes back as "", and a missing goods row as null.
        /// </summary>
        public static string GetEPWhenNotSet(string strGoodsID, int intPriceLevelForNotSet, bool blnIsSmallUnit)
        {
            string strValue = null;
            MySqlDataReader myReader = null;
            try
            {
                string strSQL;
                strSQL = "select * from goods where goods_id=@goods_id";
                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                myReader = myCommand.ExecuteReader();
                // No goods row skips the switch and the method returns null.
                if (myReader.Read())
                {
                    // Each level constant maps to one pair of columns, and GetPrice holds the same
                    // mapping in its own switch.
                    switch (intPriceLevelForNotSet)
                    {
                        case gConst.PRICE_LEVEL_RETAIL:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["retail_price"].ToString();
                            }
                            else
                            {
                                strValue = myReader["retail_price_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_WHOLESALE:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["wholesale_price"].ToString();
                            }
                            else
                            {
                                strValue = myReader["wholesale_price_big_unit"].ToString();
                            }
                            break;

                        case gConst.PRICE_LEVEL_CUSTOM1:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["udf_price1"].ToString();
                            }
                            else
                            {
                                strValue = myReader["udf_price1_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM2:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["udf_price2"].ToString();
                            }
                            else
                            {
                                strValue = myReader["udf_price2_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM3:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["udf_price3"].ToString();
                            }
                            else
                            {
                                strValue = myReader["udf_price3_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM4:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["udf_price4"].ToString();
                            }
                            else
                            {
                                strValue = myReader["udf_price4_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM5:
                            if (blnIsSmallUnit)
                            {
                                strValue = myReader["udf_price5"].ToString();
                            }
                            else
                            {
                                strValue = myReader["udf_price5_big_unit"].ToString();
                            }
                            break;

                        default:
                            strValue = null;
                            break;
                    }
                    // Rounding is skipped for null and empty values so that a NULL column never
                    // reaches decimal.Parse.
                    if (strValue != null && strValue.Length > 0)
                    {
                        strValue = Math.Round(decimal.Parse(strValue), gVar.SysPara.PriceDP).ToString();
                    }
                }
                return strValue;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return strValue;
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
            }
        }
        /// <summary>
        /// True when the customer's price_level_id is PRICE_LEVEL_PERSONALISED, the level for which
        /// GetSalePrice looks in customer_exclusive_price first. False for other levels, a missing
        /// customer or an error.
        /// </summary>
        public static bool IsExclusivePrice(string strCustomerID)
        {
            bool blnRetValue = false;
            try
            {
                string strSQL;
                strSQL = "select cs_name from customer_supplier where row_id=" + ToSqlInteger(strCustomerID) + " and price_level_id=" + gConst.PRICE_LEVEL_PERSONALISED.ToString();
                blnRetValue = MysqlClass.ExistedData(strSQL);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnRetValue;
        }
        /// <summary>
        /// True when the customer row has a non-zero is_reserved; a null or empty id returns false
        /// without querying.
        /// </summary>
        public static bool IsReservedCustomer(string strCustomerID)
        {
            bool blnRetValue = false;
            try
            {
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    string strSQL;
                    strSQL = "select cs_name from customer_supplier where row_id=" + ToSqlInteger(strCustomerID) + " and is_reserved!=0 ";
                    blnRetValue = MysqlClass.ExistedData(strSQL);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return blnRetValue;
        }
        /// <summary>
        /// Finds the row_id for an exact cs_name under the current owner. Only rows whose type is
        /// customer or customer-and-supplier qualify, so a supplier-only row with the same name is
        /// not returned. Returns null on error.
        /// </summary>
        public static string GetCustomerID(string strCustomerName)
        {
            string strRetValue = null;
            try
            {
                string strSQL;
                strSQL = "select row_id from customer_supplier where cs_name=" + gFun.SngQuote(strCustomerName)
                    + " and owner_id=" + gVar.gstrOwnerID
                    //修改客户则一定是自己的客户
                    + " and (type=" + gConst.TYPE_CUSTOMER.ToString() + " or type=" + gConst.TYPE_CUSTOMER_AND_SUPPLIER.ToString() + ")";
                strRetValue = MysqlClass.GetOneFieldValue(strSQL);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strRetValue;
        }
        //保存客户主表
        public static int SaveCustomer(MySqlTransaction transaction, int intOPType, string strCustomerCode, string strCustomerName, string strCategoryID,
                                        string strPriceLevelID, string strPriceLevelForNotSetExclusive, string strDiscountRatePercentage,
                                        string strRemark,
                                        string strInitialDue,
                                        string strInvoiceTitle, string strInvoiceTaxNo, string strInvoiceAddrTel, string strInvoiceBank,
                                        string strCustomerID)
        {
            // Inserts a customer when intOPType equals gConst.OP_TYPE_ADD and updates the row
            // whose row_id is strCustomerID for any other value. The command joins the caller's
            // transaction, so commit and rollback stay with the caller. Returns the count from
            // ExecuteNonQuery, or -1 if building or running the command threw, in which case the
            // message has already been shown.
            MySqlCommand myCommand;

            int intResult = -1;
            string strSQL = null;
            try
            {
                myCommand = new MySqlCommand();
                myCommand.Connection = MysqlClass.Connection;
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    //insert
                    strSQL = "insert customer_supplier(owner_id,cs_name,status_id,type,category_id"
                    + ",price_level_id,price_level_for_not_set,discount_rate_percentage"
                    + ",description"
                    + ",initial_due"
                    + ",invoice_company_name,invoice_tax_no,invoice_addr_tel,invoice_bank"
                    + ",created_by,cs_code"
                    + ")value(@owner_id,@cs_name,@status_id,@type,@category_id"
                    + ",@price_level_id,@price_level_for_not_set,@discount_rate_percentage"
                    + ",@description"
                    + ",@initial_due"
                    + ",@invoice_company_name,@invoice_tax_no,@invoice_addr_tel,@invoice_bank"
                    + ",@created_by,@cs_code"
                    + ")";

                    // Parameters are added in this order because values are assigned below by
                    // index: 0 must be @owner_id, 1 @cs_name and so on, and adding one in the
                    // middle shifts every later index.
                    myCommand.Parameters.Add("@owner_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@cs_name", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@status_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@type", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@category_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@price_level_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@price_level_for_not_set", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@discount_rate_percentage", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@description", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@initial_due", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@invoice_company_name", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@invoice_tax_no", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@invoice_addr_tel", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@invoice_bank", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@created_by", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@cs_code", MySqlDbType.VarChar);

                    // Owner, status and type come from globals and constants, not from the
                    // arguments, so a row inserted here belongs to the current owner, starts as
                    // CS_STATUS_ACTIVE and has type TYPE_CUSTOMER.
                    myCommand.Parameters[0].Value = gVar.gstrOwnerID;
                    myCommand.Parameters[1].Value = strCustomerName;
                    myCommand.Parameters[2].Value = gConst.CS_STATUS_ACTIVE;
                    myCommand.Parameters[3].Value = gConst.TYPE_CUSTOMER;
                    myCommand.Parameters[4].Value = strCategoryID;
                    myCommand.Parameters[5].Value = strPriceLevelID;
                    myCommand.Parameters[6].Value = strPriceLevelForNotSetExclusive;
                    myCommand.Parameters[7].Value = strDiscountRatePercentage;
                    myCommand.Parameters[8].Value = strRemark;
                    myCommand.Parameters[9].Value = strInitialDue;                    
                    myCommand.Parameters[10].Value = strInvoiceTitle;
                    myCommand.Parameters[11].Value = strInvoiceTaxNo;
                    myCommand.Parameters[12].Value = strInvoiceAddrTel;
                    myCommand.Parameters[13].Value = strInvoiceBank;
                    // created_by is the logged-in user's id from gVar.gUser.
                    myCommand.Parameters[14].Value = gVar.gUser.UserID;
                    myCommand.Parameters[15].Value = strCustomerCode;
                }
                else
                {
                    //update
                    strSQL = "update customer_supplier set "
                        + " category_id=@category_id,price_level_id=@price_level_id,price_level_for_not_set=@price_level_for_not_set"
                        + ",discount_rate_percentage=@discount_rate_percentage"
                        + ",description=@description"
                        + ",initial_due=@initial_due"
                        + ",invoice_company_name=@invoice_company_name"
                        + ",invoice_tax_no=@invoice_tax_no"
                        + ",invoice_addr_tel=@invoice_addr_tel"
                        + ",invoice_bank=@invoice_bank"
                        + ",modified_by=@modified_by,modified_datetime=@modified_datetime"
                        + ",cs_name=@cs_name,cs_code=@cs_code "
                        + " where row_id = @row_id";

                    // The update leaves owner_id, status_id, type and created_by untouched and
                    // stamps modified_by and modified_datetime. As in the insert branch, the order
                    // of the Add calls fixes the indexes used below, with @row_id last at 14.
                    myCommand.Parameters.Add("@category_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@price_level_id", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@price_level_for_not_set", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@discount_rate_percentage", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@description", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@initial_due", MySqlDbType.Decimal);
                    myCommand.Parameters.Add("@invoice_company_name", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@invoice_tax_no", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@invoice_addr_tel", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@invoice_bank", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@modified_by", MySqlDbType.Int32);
                    myCommand.Parameters.Add("@modified_datetime", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@cs_name", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@cs_code", MySqlDbType.VarChar);
                    myCommand.Parameters.Add("@row_id", MySqlDbType.Int32);

                    myCommand.Parameters[0].Value = strCategoryID;
                    myCommand.Parameters[1].Value = strPriceLevelID;
                    myCommand.Parameters[2].Value = strPriceLevelForNotSetExclusive;
                    myCommand.Parameters[3].Value = strDiscountRatePercentage;
                    myCommand.Parameters[4].Value = strRemark;
                    myCommand.Parameters[5].Value = strInitialDue;
                    myCommand.Parameters[6].Value = strInvoiceTitle;
                    myCommand.Parameters[7].Value = strInvoiceTaxNo;
                    myCommand.Parameters[8].Value = strInvoiceAddrTel;
                    myCommand.Parameters[9].Value = strInvoiceBank;
                    myCommand.Parameters[10].Value = gVar.gUser.UserID;
                    // modified_datetime is sent as VarChar text formatted by gFun.FormatDateTime
                    // from local time, not as a DateTime parameter.
                    myCommand.Parameters[11].Value = gFun.FormatDateTime(DateTime.Now);
                    myCommand.Parameters[12].Value = strCustomerName;
                    myCommand.Parameters[13].Value = strCustomerCode;
                    myCommand.Parameters[14].Value = strCustomerID;
                }

                myCommand.CommandText = strSQL;
                // The command runs on MysqlClass.Connection inside the transaction passed in.
                myCommand.Transaction = transaction;
                intResult = myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return intResult;
        }
        //销售价,根据客户和商品,按价格小数位数返回
        public static string GetSalePrice(string strCustomerID, string strGoodsID, string strUnitID, bool blnIsSmallUnit)
        {
            // Sale price of one goods item for one customer, rounded to gVar.SysPara.PriceDP. With
            // no customer id it uses the goods retail price. Otherwise it reads the customer's
            // level, fallback level and discount. A personalised customer gets the exclusive price
            // from customer_exclusive_price as stored when one is set, else the discounted price
            // at the fallback level. Any other customer gets the discounted price at its own level
            // through GetPrice.
            string strPrice = null;
            MySqlDataReader myReader = null;
            MySqlCommand myCommand;
            string strSQL;
            int intPriceLevelID = 0, intPriceLevelForNotSet = 0;
            // Defaults kept when no customer row is found: level 0, fallback level 0 and a
            // multiplier of 1.
            decimal decDiscountRate = decimal.One;
            try
            {
                if (strCustomerID == null || strCustomerID.Length <= 0)
                {
                    // Path with no customer: only the retail columns and the unit conversion rate
                    // are read.
                    strSQL = "select retail_price,retail_price_big_unit,unit_conversion_rate from goods where goods_id=@goods_id";
                    myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                    myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        if (blnIsSmallUnit)
                        {
                            strPrice = myReader["retail_price"].ToString();
                        }
                        else
                        {
                            strPrice = myReader["retail_price_big_unit"].ToString();
                            // A blank big-unit retail price is derived as the conversion rate,
                            // rounded to ConversationRateDP, times the small-unit retail price.
                            // Example: retail_price 2.50 and unit_conversion_rate 12 give 30.00.
                            if (strPrice == null || strPrice.Length <= 0)
                            {
                                decimal decConversionRate = Math.Round(decimal.Parse(myReader["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                                decimal decRetailPrice = decimal.Parse(myReader["retail_price"].ToString());
                                strPrice = (decConversionRate * decRetailPrice).ToString();
                            }
                        }
                    }
                    // Closed before the early return; finally then finds the field null and does
                    // nothing.
                    if (myReader != null)
                    {
                        if (!myReader.IsClosed)
                        {
                            myReader.Close();
                        }
                        myReader = null;
                    }
                    // No empty check precedes this parse: a missing goods row (null) or a blank
                    // price throws, and the catch returns strPrice as it stood.
                    strPrice = Math.Round(decimal.Parse(strPrice), gVar.SysPara.PriceDP).ToString();
                    return strPrice;
                }

                strSQL = "select * from customer_supplier where row_id=@row_id";
                myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@row_id", strCustomerID);
                myReader = myCommand.ExecuteReader();
                // With no matching customer row the defaults above stay in place for the
                // level-based path.
                if (myReader.Read())
                {
                    intPriceLevelID = int.Parse(myReader["price_level_id"].ToString());
                    intPriceLevelForNotSet = int.Parse(myReader["price_level_for_not_set"].ToString());
                    // The stored percentage becomes a multiplier rounded to 2 decimals, with
                    // midpoints to even. For example, 95 gives 0.95, 100 gives 1, and 87.5 gives
                    // 0.875, which rounds to 0.88.
                    decDiscountRate = Math.Round(decimal.Parse(myReader["discount_rate_percentage"].ToString()) / 100, 2);
                }
                // A MySqlConnection allows only one open reader, so this one is closed before the
                // next query runs on the same shared connection.
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
                // For a personalised customer, an exclusive price that is present is used as
                // stored, with no discount multiplier.
                if (intPriceLevelID == gConst.PRICE_LEVEL_PERSONALISED)
                {

                    strPrice = null;
                    strSQL = "select * from customer_exclusive_price " 
                    + " where customer_id=@customer_id and goods_id=@goods_id";
                    myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                    myCommand.Parameters.AddWithValue("@customer_id", strCustomerID);
                    myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        if (blnIsSmallUnit)
                        {
                            strPrice = myReader["exclusive_price_small_unit"].ToString();
                        }
                        else
                        {
                            strPrice = myReader["exclusive_price_big_unit"].ToString();
                        }
                    }
                    if (myReader != null)
                    {
                        if (!myReader.IsClosed)
                        {
                            myReader.Close();
                        }
                        myReader = null;
                    }
                    // With no exclusive row, or a NULL or blank column, the price falls back to
                    // the customer's price_level_for_not_set level with the discount applied.
                    if (strPrice == null || strPrice.Length<=0)
                    {
                        // Going through GetPrice means the discount applies on this fallback and
                        // in the else branch below, never to an exclusive price.
                        strPrice = GetPrice(intPriceLevelForNotSet, decDiscountRate, strGoodsID, blnIsSmallUnit);
                    }
                }
                else
                {
                    strPrice = GetPrice(intPriceLevelID, decDiscountRate, strGoodsID, blnIsSmallUnit);
                }

                // GetPrice already rounds to PriceDP, so this second rounding only changes values
                // from the exclusive-price path.
                if (strPrice != null && strPrice.Length > 0)
                {
                    strPrice = Math.Round(decimal.Parse(strPrice), gVar.SysPara.PriceDP).ToString();
                }
                return strPrice;
            }
            catch (Exception e)
            {
                // On any failure the price built so far is returned, which may be null, empty or
                // not yet rounded.
                MessageBox.Show(e.Message);
                return strPrice;
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
            }
        }
        /// <summary>
        /// Reads the goods row and picks the price column for intPriceLevelID and the unit, using
        /// the same mapping as GetEPWhenNotSet. It then multiplies by decDiscountRate and rounds to
        /// PriceDP. Example with PriceDP 2: wholesale_price 12.35 and a rate of 0.95 give 11.7325,
        /// returned as "11.73".
        /// </summary>
        private static string GetPrice(int intPriceLevelID, decimal decDiscountRate, string strGoodsID, bool blnIsSmallUnit)
        {
            string strPrice = null;
            MySqlDataReader myReader = null;
            try
            {
                string strSQL;
                strSQL = "select * from goods where goods_id=@goods_id";
                MySqlCommand myCommand = new MySqlCommand(strSQL, MysqlClass.Connection);
                myCommand.Parameters.AddWithValue("@goods_id", strGoodsID);
                myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    switch (intPriceLevelID)
                    {
                        case gConst.PRICE_LEVEL_RETAIL:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["retail_price"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["retail_price_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_WHOLESALE:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["wholesale_price"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["wholesale_price_big_unit"].ToString();
                            }
                            break;

                        case gConst.PRICE_LEVEL_CUSTOM1:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["udf_price1"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["udf_price1_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM2:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["udf_price2"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["udf_price2_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM3:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["udf_price3"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["udf_price3_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM4:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["udf_price4"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["udf_price4_big_unit"].ToString();
                            }
                            break;
                        case gConst.PRICE_LEVEL_CUSTOM5:
                            if (blnIsSmallUnit)
                            {
                                strPrice = myReader["udf_price5"].ToString();
                            }
                            else
                            {
                                strPrice = myReader["udf_price5_big_unit"].ToString();
                            }
                            break;

                        // An unknown level returns "0" here, skipping the discount and the
                        // rounding; finally still closes the reader.
                        default:
                            return "0";
                    }
                }
                // A missing goods row leaves strPrice null and a NULL column leaves it ""; either
                // makes decimal.Parse throw, so the catch shows the message and returns that null
                // or "".
                strPrice = Math.Round(decimal.Parse(strPrice) * decDiscountRate, gVar.SysPara.PriceDP).ToString();
                return strPrice;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return strPrice;
            }
            finally
            {
                if (myReader != null)
                {
                    if (!myReader.IsClosed)
                    {
                        myReader.Close();
                    }
                    myReader = null;
                }
            }
        }
        /// <summary>
        /// Turns an id into canonical integer text before it is spliced into SQL.
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 42 " becomes
        /// "42" and "-7" stays "-7". "12a" throws FormatException, null throws
        /// ArgumentNullException, and a value beyond long throws OverflowException; the calling
        /// methods catch these and return their fallback.
        /// </summary>
        private static string ToSqlInteger(string strID)
        {
            return long.Parse(strID, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Builds text of the form "(a,b,c,d)" from DOC_TYPE_SB, DOC_TYPE_SR,
        /// DOC_TYPE_RECEIVE_PAYMENT and DOC_TYPE_SO_DEPOSITE, in that order, which is the shape an
        /// SQL IN (...) list takes. Null only if building the text threw.
        /// </summary>
        public static string GetAllVoucherTypeForCustomerStatement()
        {
            string strRetValue = null;
            try
            {
                strRetValue = "(" + gConst.DOC_TYPE_SB.ToString() + "," + gConst.DOC_TYPE_SR.ToString() + "," + gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," + gConst.DOC_TYPE_SO_DEPOSITE.ToString() + ")";
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return strRetValue;
        }
    }
}
