/*
 * Holds one customer's record fields and a set of static helpers that read and write customer data
 * through the shared MysqlClass helpers and connection. The checks ask whether a customer, address
 * or contact appears in quotes (sq), orders (so), returns (sb), receipts or money_io rows.
 * Balances are built from initial_due plus summed due_added, WPF combo boxes are filled from
 * address and contact tables, and a goods price column is chosen by price level and unit size. Ids
 * are normalised by SqlInt and SqlDecimal before being joined into SQL text, so bad input throws
 * inside each method's try. Every public method catches its exceptions, shows the message and
 * returns a default, and many queries are scoped by the global gVar.gstrOwnerID.
 */
using System;
using System.Globalization;
using System.Linq;

using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Serializable record of a customer, with its contact, pricing, payment, delivery, reserved
    /// and currency settings; the static helpers below neither read nor fill these properties.
    /// </summary>
    [Serializable]
    public class CSClass
    {
        public string id { get; set; }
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

        public string contact_combanation { get; set; }
        public string code_and_name { get; set; }

        /// <summary>
        /// The two price-level ints and discount_rate sit beside the price_level_id,
        /// price_level_for_not_set and discount_rate_percentage columns that SaveCustomer writes.
        /// </summary>
        public int price_level_id { get; set; }
        public int price_level_for_not_set { get; set; }
        public decimal discount_rate { get; set; }

        public int payment_terms_id { get; set; }

        public int delivery_way_id { get; set; }

        public int is_reserved { get; set; }

        public int CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyCodeAndSymbol { get; set; }
        public int FormatID { get; set; }
        public int IsPrimary { get; set; }
        public decimal ExRate { get; set; }
        public string ExRateUpdatedDate { get; set; }

        /// <summary>
        /// Normalises an integer id before it is concatenated into SQL: trims, parses as a long
        /// with only an optional leading sign, and prints it back in invariant form, so " 007 "
        /// becomes "7" and "-1" stays "-1". Decimals, thousands separators, empty text and
        /// out-of-range values throw, and null throws on Trim; callers rely on their own catch
        /// blocks for these cases.
        /// </summary>
        private static string SqlInt(string strValue)
        {
            return long.Parse(strValue.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same idea for amounts: NumberStyles.Float accepts surrounding spaces, a sign, a decimal
        /// point and an exponent, but not thousands separators, so "1,234.5" throws. Decimal keeps
        /// scale, so "12.50" comes back as "12.50".
        /// </summary>
        private static string SqlDecimal(string strValue)
        {
            return decimal.Parse(strValue.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True once any quote, order, return or money_io row refers to the customer; unlike
        /// IsUsingCustomer it checks money_io instead of receipt and applies no is_valid filter. An
        /// error, including a non-numeric id rejected by SqlInt, is shown and yields false.
        /// </summary>
        public static bool IsTransactedCustomer(string strCustomerID)
        {
            bool blnIsTransactedCustomer = false;
            // Tables are probed in the order sq, so, sb, money_io, and the first hit returns at
            // once; "limit 0,1" lets each probe stop at the first matching row.
            try
            {
                //exist in sq
                if (MysqlClass.ExistedData("select owner_id from sq where customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ")) { blnIsTransactedCustomer = true; return blnIsTransactedCustomer; }

                //exist in so
                if (MysqlClass.ExistedData("select owner_id from so where customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ")) { blnIsTransactedCustomer = true; return blnIsTransactedCustomer; }

                //exist in sb
                if (MysqlClass.ExistedData("select owner_id from sb where customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ")) { blnIsTransactedCustomer = true; return blnIsTransactedCustomer; }

                //exist in money_io
                if (MysqlClass.ExistedData("select owner_id from money_io where customer_supplier_id=" + SqlInt(strCustomerID) + " limit 0,1 ")) { blnIsTransactedCustomer = true; return blnIsTransactedCustomer; }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return blnIsTransactedCustomer;
        }

        /// <summary>
        /// Builds one text block of every stored address for the customer, ordered by address_id.
        /// Each row is "contact", then " mobile" if present, then " " plus the tel label and tel if
        /// present, then a line break or space plus the address if present. Rows are joined by
        /// ";\n". For example, rows (A, 123, no tel, X) and (B with nothing else) give "A
        /// 123\nX;\nB", or "A 123 X;\nB" when blnNewLineForAddr is false. No rows, or an error,
        /// returns "".
        /// </summary>
        public static string GetAllAddress(string strCustomerID, bool blnNewLineForAddr = true)
        {
            string strAddr = "";
            MySqlDataReader rst = null;
            try
            {
                // Uses the shared MysqlClass.Connection with a bound parameter, so the id is not
                // parsed by SqlInt here. The reader must be closed, which the finally block does,
                // before another command can use the same connection.
                MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select * from customer_supplier_addr where customer_supplier_id=@customer_id order by address_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@customer_id", strCustomerID);
                rst = cmd.ExecuteReader();
                while (rst.Read())
                {
                    // The separator goes before every row except the first, so the result never
                    // ends with ";\n".
                    if (strAddr.Length > 0) { strAddr += ";\n"; }
                    strAddr += rst["contact"].ToString();
                    //mobile
                    if (rst["mobile"].ToString().Length > 0)
                    {
                        strAddr = strAddr + " " + rst["mobile"].ToString();
                    }

                    //tel
                    if (rst["tel"].ToString().Length > 0)
                    {
                        // The label comes from language resource "10615" and is placed directly
                        // before the number with no space.
                        strAddr = strAddr + " " + gFun.ReadTextFromLanguage("10615") + rst["tel"].ToString();
                    }

                    //address
                    if (rst["address"].ToString().Length > 0)
                    {
                        // blnNewLineForAddr only decides what separates the address from the
                        // contact details; rows are still joined by ";\n".
                        if (blnNewLineForAddr) { strAddr += "\n"; } else { strAddr += " "; }
                        strAddr += rst["address"].ToString();
                    }
                }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            finally
            {
                if (rst != null)
                {
                    if (rst.IsClosed == false)
                    {
                        rst.Close();
                    }
                    rst = null;
                }
            }
            return strAddr;
        }

        /// <summary>
        /// get balance before date
        /// </summary>
        /// <param name="strCustomerID"></param>
        /// <param name="strSatementDateFrom"></param>
        /// <returns></returns>
        public static string GetStatementInitialBalance(string strCustomerID, string strSatementDateFrom)
        {
            // Opening balance for a statement: initial_due plus the sum of valid money_io
            // due_added dated strictly before strSatementDateFrom. Each part is rounded to
            // AmountDP before they are added, and gFun.Thousands formats the total. For example,
            // 1000 and -250.5 add to 749.5 before formatting. On error "" is returned.
            string strBalance = "";
            try
            {
                string strInitialDue = MysqlClass.GetOneFieldValue("select initial_due from customer_supplier where row_id=" + SqlInt(strCustomerID));
                // A missing customer row or a sum over no rows can come back null or empty.
                // Treating that as "0" keeps decimal.Parse below from throwing.
                if (strInitialDue == null || strInitialDue.Length <= 0) { strInitialDue = "0"; }

                // The comparison is strict, so vouchers dated on the start date itself are not
                // part of this opening balance.
                string strApplied = MysqlClass.GetOneFieldValue("select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + SqlInt(strCustomerID) + " and voucher_date<" + gFun.SngQuote(strSatementDateFrom));
                if (strApplied == null || strApplied.Length <= 0) { strApplied = "0"; }

                strBalance = gFun.Thousands(gFun.MyRound(decimal.Parse(strInitialDue), gVar.SysPara.AmountDP) + gFun.MyRound(decimal.Parse(strApplied), gVar.SysPara.AmountDP), gVar.SysPara.AmountDP);
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return strBalance;
        }

        /// <summary>
        /// Outstanding amount: initial_due plus the sum of valid money_io due_added, optionally
        /// limited by inclusive begin and end voucher dates. With both dates null it covers all
        /// records. The initial due is always added whatever range is given, and unlike
        /// GetStatementInitialBalance the parts are not rounded before they are summed.
        /// </summary>
        public static string GetTotalDue(string strCustomerID, string strBeginDate = null, string strEndDate = null)
        {
            string strSQL; string strBalance = "";
            try
            {
                //query initial_due;
                strSQL = "select initial_due from customer_supplier where row_id=" + SqlInt(strCustomerID);
                string strInitialDue = MysqlClass.GetOneFieldValue(strSQL);
                if (strInitialDue == null || strInitialDue.Length <= 0) { strInitialDue = "0"; }

                //query applied
                strSQL = "select sum(due_added) as total from money_io where is_valid=1 and customer_supplier_id=" + SqlInt(strCustomerID);
                // Each bound is appended only when supplied, so a begin date alone gives "from
                // that date on" and an end date alone gives "up to and including that date".
                if (strBeginDate != null) { strSQL = strSQL + " and voucher_date>=" + gFun.SngQuote(strBeginDate); }
                if (strEndDate != null) { strSQL = strSQL + " and voucher_date<=" + gFun.SngQuote(strEndDate); }
                string strApplied = MysqlClass.GetOneFieldValue(strSQL);
                if (strApplied == null || strApplied.Length <= 0) { strApplied = "0"; }

                // The total is formatted with AmountDP via gFun.Thousands. The result is display
                // text, and any null or empty part was already replaced by "0" above.
                strBalance = gFun.Thousands(decimal.Parse(strInitialDue) + decimal.Parse(strApplied), gVar.SysPara.AmountDP);
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return strBalance;
        }

        /// <summary>
        /// Clears the combo box text, then loads the customer's addresses (address_id, address,
        /// is_default) through sysFun.cboLoadFromDB, sorted by is_default ascending and then by
        /// address text. Rows with a smaller is_default value are listed first.
        /// </summary>
        public static void cboLoadCustomerAddr(System.Windows.Controls.ComboBox cbo, string strCustomerID,string strAddresID=null)
        {
            try
            {
                string strSQL;
                cbo.Text = "";
                strSQL = "select address_id,address,is_default "; //is_default
                strSQL = strSQL + " from customer_supplier_addr ";
                strSQL = strSQL + " where customer_supplier_id=" + SqlInt(strCustomerID);
                strSQL = strSQL + " order by is_default asc,address asc ";
                sysFun.cboLoadFromDB(cbo, strSQL, true, false, 0);

                // An explicit address id is selected when given. If it matches no item,
                // SelectedValue stays null and the fallback below applies.
                if (strAddresID != null && strAddresID.Length > 0) { cbo.SelectedValue = strAddresID; }
                // With nothing selected and at least two items, index 1 is chosen and index 0 is
                // passed over.
                if (cbo.SelectedValue == null && cbo.Items.Count > 1) { cbo.SelectedIndex = 1; }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Loads the current owner's contacts for the customer, highest is_default first and then
        /// by name. When blnShowFirstItem is set and there are at least two items, index 1 is
        /// selected. Unlike the address loader there is no explicit id to preselect.
        /// </summary>
        public static void cboLoadCustomerContact(System.Windows.Controls.ComboBox cbo, string strCustomerID, bool blnShowFirstItem = true)
        {
            try
            {
                string strSQL;
                cbo.Text = "";
                strSQL = "select row_id,contact,is_default "; //is_default
                strSQL = strSQL + " from customer_supplier_contact ";
                strSQL = strSQL + " where owner_id= " + gVar.gstrOwnerID + " and customer_supplier_id=" + SqlInt(strCustomerID);
                strSQL = strSQL + " order by is_default desc,contact asc ";
                sysFun.cboLoadFromDB(cbo, strSQL, true, false, 0);

                if (blnShowFirstItem && cbo.Items.Count > 1) { cbo.SelectedIndex = 1; }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// True if any order, valid return or quote uses the address. Returns that are not valid
        /// (is_valid other than 1) are ignored, while quotes and orders count whatever their state.
        /// The result is true after an error, so the address is not deleted.
        /// </summary>
        public static bool IsUsingCustomerAddress(string strAddressID)
        {
            bool blnIsUsing = false;
            try
            {
                // Checks run in the order orders, valid returns, quotes. The quote probe's result
                // is returned as is, so false here means none of the three tables matched.
                blnIsUsing = MysqlClass.ExistedData("select * from so where customer_address_id=" + SqlInt(strAddressID) + " limit 0,1 ");
                if (blnIsUsing) { return true; }

                blnIsUsing = MysqlClass.ExistedData("select * from sb where is_valid=1 and customer_address_id=" + SqlInt(strAddressID) + " limit 0,1 ");
                if (blnIsUsing) { return true; }

                blnIsUsing = MysqlClass.ExistedData("select * from sq where customer_address_id=" + SqlInt(strAddressID) + " limit 0,1 ");
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); blnIsUsing = true; }
            return blnIsUsing;
        }

        public static bool IsUsingCustomerContact(string strID)
        {
            // Mirrors IsUsingCustomerAddress for a contact id: orders and quotes count in any
            // state, returns only when is_valid=1. A hit anywhere, or any exception, yields true,
            // so a failed check blocks removal instead of allowing it.
            bool blnIsUsing = false;
            try
            {
                blnIsUsing = MysqlClass.ExistedData("select * from so where customer_contact_id=" + SqlInt(strID) + " limit 0,1 ");
                if (blnIsUsing) { return true; }

                blnIsUsing = MysqlClass.ExistedData("select * from sb where is_valid=1 and customer_contact_id=" + SqlInt(strID) + " limit 0,1 ");
                if (blnIsUsing) { return true; }

                blnIsUsing = MysqlClass.ExistedData("select * from sq where customer_contact_id=" + SqlInt(strID) + " limit 0,1 ");
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); blnIsUsing = true; }
            return blnIsUsing;
        }

        /// <summary>
        /// Checks quotes, orders, valid returns and receipts in turn. The finally block runs on
        /// every early return, so the "in use" message appears whenever a hit is found and
        /// blnShowMsg is set. After an exception blnIsUsing is true, so the customer is not deleted.
        /// </summary>
        public static bool IsUsingCustomer(string strCustomerID, bool blnShowMsg)
        {
            bool blnIsUsing = false;

            // The receipt table is checked here but money_io is not, whereas IsTransactedCustomer
            // checks money_io but not receipt.
            try
            {
                //查询客户有没有报价单
                blnIsUsing = MysqlClass.ExistedData("select sqid from sq where customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ");
                if (blnIsUsing) { return blnIsUsing; }

                //查询客户有没有订单
                blnIsUsing = MysqlClass.ExistedData("select soid from so where customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ");
                if (blnIsUsing) { return blnIsUsing; }

                //查询客户有没有退货单
                blnIsUsing = MysqlClass.ExistedData("select sbid from sb where is_valid=1 and customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ");
                if (blnIsUsing) { return blnIsUsing; }

                //收款单
                blnIsUsing = MysqlClass.ExistedData("select receipt_id from receipt where customer_id=" + SqlInt(strCustomerID) + " limit 0,1 ");
                if (blnIsUsing) { return blnIsUsing; }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); blnIsUsing = true; }
            finally
            {
                // Because blnIsUsing is set to true in the catch, an error followed by blnShowMsg
                // shows two boxes: the exception text first, then the in-use message from resource
                // "30233".
                if (blnIsUsing && blnShowMsg)
                {
                    System.Windows.MessageBox.Show(gFun.ReadTextFromLanguage("30233"));
                }
            }
            return blnIsUsing;
        }

        /// <summary>
        /// Exact match on cs_name among customer-type rows of the current owner. Suppliers sharing
        /// the name do not count. Errors yield false.
        /// </summary>
        public static bool ExistedCustomerName(string strCustomerName)
        {
            bool blnExisted = false;
            try
            {
                blnExisted = MysqlClass.ExistedData("select row_id " + 
                                                    " from customer_supplier " + 
                                                    " where cs_name=" + gFun.SngQuote(strCustomerName) + " and type=" + gConst.TYPE_CUSTOMER.ToString() + " and owner_id=" + gVar.gstrOwnerID +
                                                    " limit 0,1 ");
                if (blnExisted) { return blnExisted; }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return blnExisted;
        }

        /// <summary>
        /// True if the current owner already has a customer category with exactly this name; errors
        /// yield false.
        /// </summary>
        public static bool ExistedCustomerCategory(string strCategoryName)
        {
            bool blnExisted = false;
            try
            {
              blnExisted = MysqlClass.ExistedData("select * from customer_category where category_name=" + gFun.SngQuote(strCategoryName) + 
                                                    " and owner_id=" + gVar.gstrOwnerID + " limit 0,1 ");
                if (blnExisted) { return blnExisted; }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return blnExisted;
        }

        /// <summary>
        /// Returns the category_id for the name within the current owner, as text. If several
        /// categories share the name, the query has no ORDER BY, so which one is returned is not
        /// fixed. On error the result stays null.
        /// </summary>
        public static string GetCustomerCategoryID(string strCategoryName)
        {
            string strCategotyID=null; 
            try
            {
                strCategotyID = MysqlClass.GetOneFieldValue("select category_id from customer_category where category_name=" + gFun.SngQuote(strCategoryName) + 
                                                    " and owner_id=" + gVar.gstrOwnerID);
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return strCategotyID;
        }

        /// <summary>
        /// In-memory lookup over gVar.lstPriceType with no database access. The first entry whose
        /// text equals strName (ordinal, case-sensitive) supplies its id as text. No match or a
        /// null name gives null, and a null text in the list throws, which is shown and also gives
        /// null.
        /// </summary>
        public static string GetPriceLevelID(string strName)
        {
            string strLevelID = null;
            try
            {
                for (int i = 0; i < gVar.lstPriceType.Count; i++)
                {
                    if (gVar.lstPriceType[i].text.Equals(strName))
                    {
                        strLevelID = gVar.lstPriceType[i].id.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return strLevelID;
        }


        /// <summary>
        /// Reads the goods row by bound parameter and picks the price column for the given level.
        /// The base column is used for the small unit and the _big_unit column otherwise; for
        /// example, the wholesale level with blnIsSmallUnit false reads wholesale_price_big_unit.
        /// An unknown level or a missing goods row gives null. A NULL column gives "" because
        /// DBNull prints as empty, and that is returned without rounding.
        /// </summary>
        public static string GetEPWhenNotSet(string strGoodsID,int intPriceLevelForNotSet,bool blnIsSmallUnit)
        {
            string strEP = null; MySqlDataReader myda=null;
            try
            {
                MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select * from goods where goods_id=@goods_id", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                myda = cmd.ExecuteReader();
                if (myda.Read())
                {
                       // The case labels must be compile-time constants, so every
                       // gConst.PRICE_LEVEL_* value used here is a const. PRICE_LEVEL_PERSONALISED
                       // has no case and falls to default.
                       switch (intPriceLevelForNotSet)
                       {
                            case gConst.PRICE_LEVEL_RETAIL:
                                if (blnIsSmallUnit) { strEP = myda["retail_price"].ToString(); } else { strEP = myda["retail_price_big_unit"].ToString(); }
                                break;
                            case gConst.PRICE_LEVEL_WHOLESALE:
                                if (blnIsSmallUnit) { strEP = myda["wholesale_price"].ToString(); } else { strEP = myda["wholesale_price_big_unit"].ToString(); }
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM1:
                                if (blnIsSmallUnit) { strEP = myda["udf_price1"].ToString(); } else { strEP = myda["udf_price1_big_unit"].ToString(); }
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM2:
                                if (blnIsSmallUnit) { strEP = myda["udf_price2"].ToString(); } else { strEP = myda["udf_price2_big_unit"].ToString(); }
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM3:
                                if (blnIsSmallUnit) { strEP = myda["udf_price3"].ToString(); } else { strEP = myda["udf_price3_big_unit"].ToString(); }
                                break;
                            case gConst.PRICE_LEVEL_CUSTOM4:
                                if (blnIsSmallUnit) { strEP = myda["udf_price4"].ToString(); } else { strEP = myda["udf_price4_big_unit"].ToString(); }
                                break; 
                            case gConst.PRICE_LEVEL_CUSTOM5:
                                if (blnIsSmallUnit) { strEP = myda["udf_price5"].ToString(); } else { strEP = myda["udf_price5_big_unit"].ToString(); }
                                break; 
                            default: strEP = null; break;
                       }

                       // A non-empty price is rounded to PriceDP and turned back into text.
                       if (strEP != null && strEP.Length > 0) { strEP = gFun.MyRound(decimal.Parse(strEP), gVar.SysPara.PriceDP).ToString(); }
                }
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            finally
            {
                // Closing the reader frees the shared connection for the caller's next command,
                // even after an exception.
                if (myda != null)
                {
                    if (myda.IsClosed == false)
                    {
                        myda.Close();
                    }
                    myda = null;
                }
            }
          return strEP;
        }

        /// <summary>
        /// True when the customer row's price_level_id is the personalised level. There is no owner
        /// filter, and a null or non-numeric id throws in SqlInt, which is shown and gives false.
        /// </summary>
        public static bool IsExclusivePrice(string strCustomerID )
        {
            bool blnTag = false;
            try
            {
                blnTag = MysqlClass.ExistedData("select cs_name from customer_supplier where row_id=" + SqlInt(strCustomerID) + " and price_level_id=" + gConst.PRICE_LEVEL_PERSONALISED.ToString());
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return blnTag;
        }

        public static bool IsReservedCustomer(string strCustomerID)
        {
            bool blnTag = false;
            try
            {
                // A null or empty id returns false without a query. Any other non-numeric id still
                // throws in SqlInt and ends as false through the catch.
                if (strCustomerID != null && strCustomerID.Length > 0)
                {
                    blnTag = MysqlClass.ExistedData("select cs_name from customer_supplier where row_id=" + SqlInt(strCustomerID) + " and is_reserved!=0 ");
                }
               
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return blnTag;
        }

        /// <summary>
        /// Looks up the current owner's customer-type row by exact name and returns its row_id as
        /// text. If the name repeats, which row comes back is not fixed. Errors leave null.
        /// </summary>
        public static string GetCustomerID(string strCustomerName)
        {
            string strCustomerID=null;
            try
            {
                strCustomerID = MysqlClass.GetOneFieldValue("select row_id from customer_supplier where cs_name=" + gFun.SngQuote(strCustomerName) + " and owner_id=" + gVar.gstrOwnerID + " and type=" + gConst.TYPE_CUSTOMER.ToString());
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return strCustomerID;
        }

        /// <summary>
        /// Inserts a new customer when intOPType is OP_TYPE_ADD; any other value updates the row
        /// strCustomerID within the current owner. The statement runs through MysqlClass.ExecuteSQL
        /// with the caller's transaction, and its result is returned. Any parse or database error
        /// shows a message and returns -1. The update leaves owner, status, type, created_by and
        /// currency_id unchanged. The insert sets currency_id, which defaults to -1.
        /// </summary>
        public static int SaveCustomer(MySqlTransaction transaction,int intOPType, string strCustomerCode, string strCustomerName, 
                                         string strCategoryID, string strPriceLevelID, string strPriceLevelForNotSetExclusive, string strDiscountRatePercentage,
                                         string strDesc, 
                                         string strInitialDue, 
                                         string strTaxNo,
                                         string strPaymentTermsID,
                                         string strCustomerID,
                                         int intDeliveryWayID,
                                         int intCurrencyID=-1, decimal decExRate=1)
        {
            int intResult = -1;
            string strSQL = null;
            try
            {
                // The due amount passes through gFun.StandardSQLNumber and then SqlDecimal. Text
                // that still is not a plain number throws here, before any SQL is built, and the
                // result is -1.
                strInitialDue = SqlDecimal(gFun.StandardSQLNumber(strInitialDue));

                if (strTaxNo == null) { strTaxNo = ""; }

                // Only the category has a default (-1) for null. A null price level, not-set level
                // or payment terms id makes SqlInt throw and the save return -1.
                if (strCategoryID == null) { strCategoryID = "-1"; }
                strCategoryID = SqlInt(strCategoryID);
                strPriceLevelID = SqlInt(strPriceLevelID);
                strPriceLevelForNotSetExclusive = SqlInt(strPriceLevelForNotSetExclusive);
                strPaymentTermsID = SqlInt(strPaymentTermsID);

                if (strDesc == null) { strDesc = ""; }

                // The discount is a percentage and goes through the same two-step number
                // normalisation as the initial due.
                strDiscountRatePercentage = SqlDecimal(gFun.StandardSQLNumber(strDiscountRatePercentage));


                // MySQL accepts "value(" as a synonym of "values(". The column list and the value
                // list must stay in the same order, 17 entries each.
                if (intOPType == gConst.OP_TYPE_ADD)
                {
                    //add record
                    strSQL = "insert into customer_supplier(owner_id,cs_name,status_id,type,category_id,price_level_id,price_level_for_not_set,discount_rate_percentage,description,initial_due,invoice_tax_no,created_by,cs_code,payment_terms_id,delivery_way_id,currency_id,initial_ex_rate)" +
                                            "value(" + gVar.gstrOwnerID + "," +
                                                    gFun.SngQuote(strCustomerName) + "," +
                                                    gConst.CS_STATUS_ACTIVE.ToString() + "," +
                                                    gConst.TYPE_CUSTOMER.ToString() + "," +
                                                    strCategoryID + "," +
                                                    strPriceLevelID + "," +
                                                    strPriceLevelForNotSetExclusive + "," +
                                                    strDiscountRatePercentage + "," +
                                                    gFun.SngQuote(strDesc) + "," +
                                                    strInitialDue + "," +
                                                    gFun.SngQuote(strTaxNo) + "," +
                                                    gVar.gUser.UserID.ToString() + "," +
                                                    gFun.SngQuote(strCustomerCode)+ "," +
                                                    strPaymentTermsID+ "," +
                                                    intDeliveryWayID.ToString() + "," +
                                                    intCurrencyID.ToString() + "," +                
                                                    gFun.StandardSQLNumber(decExRate.ToString())+
                                                 ")";
                }
                else
                {
                    //update record
                    strSQL = "update customer_supplier set  category_id=" + strCategoryID +
                                                          ",price_level_id=" + strPriceLevelID +
                                                          ",price_level_for_not_set=" + strPriceLevelForNotSetExclusive +
                                                          ",discount_rate_percentage=" + strDiscountRatePercentage +
                                                          ",description=" + gFun.SngQuote(strDesc) +
                                                          ",initial_due=" + strInitialDue +
                                                          ",invoice_tax_no=" + gFun.SngQuote(strTaxNo) +
                                                          ",modified_by=" + gVar.gUser.UserID.ToString() +
                                                          ",modified_datetime =" + gFun.SngQuote(gFun.GetNowDateTime()) +
                                                          ",cs_name=" + gFun.SngQuote(strCustomerName) +
                                                          ",cs_code=" + gFun.SngQuote(strCustomerCode) +
                                                          ",payment_terms_id =" + strPaymentTermsID +
                                                         ",delivery_way_id =" + intDeliveryWayID.ToString()+ 
                                                          ",initial_ex_rate="+gFun.StandardSQLNumber(decExRate.ToString())+
                                                    " where row_id = " + SqlInt(strCustomerID) + " and owner_id=" + gVar.gstrOwnerID;
                }

                // strCustomerID is only parsed for the update, so an insert works with a null id.
                intResult = MysqlClass.ExecuteSQL(strSQL, transaction);
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return intResult;
        }

        /// <summary>
        /// Returns the four statement document types in the form "(a,b,c,d)", which is the
        /// parenthesised comma list an SQL IN clause takes. For example, constants 1, 2, 3, 4 would
        /// give "(1,2,3,4)".
        /// </summary>
        public static string GetAllVoucherTypeForCustomerStatement()
        {
            string strAllVoucherType =null;
            try
            {
                strAllVoucherType = "("+
                                 gConst.DOC_TYPE_SB.ToString() + "," +
                                 gConst.DOC_TYPE_SR.ToString() + "," +
                                 gConst.DOC_TYPE_RECEIVE_PAYMENT.ToString() + "," +
                                 gConst.DOC_TYPE_SO_DEPOSITE.ToString()+")";
            }
            catch (System.Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
            return strAllVoucherType;
        }
    }
}
