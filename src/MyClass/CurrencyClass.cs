/*
 * Holds one currency's display and rate data, and provides static helpers that read and write
 * currency settings in a MySQL database, each query scoped by owner_id to gVar.gstrOwnerID. The
 * helpers share state in gVar: the cached list colCurrencies, the PrimaryCurrency object and the
 * multi-currency switches in SysPara. LoadCurrencies fills that cache and the primary currency, so
 * it must run before the lookups and primary-currency getters that read them give useful results.
 * Document helpers decide whether a sales or purchase document uses a customer or supplier
 * currency or falls back to the primary currency at rate 1, and set the matching WPF controls.
 * Every method catches its own exceptions, shows the message in a MessageBox and returns whatever
 * result it had reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    /// <summary>
    /// Instances are plain value holders filled by the static helpers below; the entries
    /// LoadCurrencies adds to gVar.colCurrencies are created as this type.
    /// </summary>
    public class CurrencyClass
    {
        /// <summary>
        /// Database row_id of the currency; the helpers treat gConst.CURRENCY_ID_UNSPECIFIED as
        /// "fall back to the primary currency".
        /// </summary>
        public Int32 CurrencyID { get; set; }
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// Display text built by GetCSCurrencyCodeAndSymbol or GetPrimaryCurrencyCodeAndSymbol, or
        /// copied from a dataset column. When code and symbol are equal, the two builders differ:
        /// the primary version keeps a trailing space and the other does not.
        /// </summary>
        public string CurrencyCodeAndSymbol { get; set; }
        public string CurrencyName { get; set; }

        public Int32 FormatID { get; set; }
        /// <summary>
        /// Set from the is_primary column or to gConst.YES; GetCSCurrencyFromComboBox and
        /// LoadCurrencies test it against 1 to recognise the primary currency.
        /// </summary>
        public int IsPrimary { get; set; }
        /// <summary>
        /// Rates read from the database are rounded with gFun.MyRound to
        /// gVar.SysPara.ExchangeRateDP places; wherever the primary currency is substituted the
        /// helpers store 1.
        /// </summary>
        public decimal ExRate { get; set; }
        /// <summary>
        /// Kept as display text rather than a DateTime: LoadCurrencies stores a short-date string
        /// and SetCurrencyOfDocByDr a system-formatted one, and null means no date is known.
        /// </summary>
        public String ExRateUpdatedDate { get; set; }

        /// <summary>
        /// Set by GetUnifiedCurrencyFromDataSet: true when a query's rows did not reduce to exactly
        /// one currency, in which case the other fields hold the primary currency.
        /// </summary>
        public Boolean HasMultiCurrenciesInQuery { get; set; }

        /// <summary>
        /// 获得货币代码
        /// </summary> 
        /// <returns></returns>
        public static string GetDataSourceOfCurrencyCodeForValidation()
        {
            // Builds one string of every cached currency code, with the system list separator
            // placed before each code except the first. For example, codes USD and EUR with
            // separator ',' give 'USD,EUR', and an empty cache gives an empty string.
            string strValue = "";
            string strListSeparator;
            try
            {

                // Loads only when gVar.colCurrencies is empty, so an already filled cache is
                // reused as it stands.
                LoadCurrencies();

                strListSeparator = gFun.GetListSeparator();

                for (int i = 0; i < gVar.colCurrencies.Count; i++)
                {
                    if (strValue.Length > 0)
                    {
                        strValue = strValue + strListSeparator;
                    }
                    strValue = strValue + gVar.colCurrencies[i].CurrencyCode;

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strValue;

        }

        /// <summary>
        /// 是否使用了采购货币
        /// </summary>
        /// <returns></returns>
        public static Boolean IsInUseMCurrencyPurchase()
        {
            // Reports whether purchase-side data already uses a foreign currency: a supplier, or a
            // goods purchase currency, that is neither the primary currency nor unspecified. When
            // purchase multi-currency is off it returns false without querying.
            Boolean blnValue = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencyPurchase == true)
                {
                    // Suppliers are picked by type=gConst.TYPE_SUPPLIER, and the NOT IN list
                    // excludes the primary and unspecified IDs, so only other currencies count;
                    // limit 0,1 keeps the probe to one row.
                    blnValue = MysqlClass.ExistedData("select row_id from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and " +
                            "type=" + gConst.TYPE_SUPPLIER.ToString() + " and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ") " +
                            "limit 0,1", false);


                    // The goods probe runs only when no supplier matched, so a supplier hit skips
                    // the second query; either hit gives true.
                    if (blnValue == false)
                    {
                        blnValue = MysqlClass.ExistedData("select goods_id from goods " +
                                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id_purchase not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ") limit 0,1", false);
                    }

                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;

        }


        /// <summary>
        /// 是否使用了销售货币
        /// </summary>
        /// <returns></returns>
        public static Boolean IsInUseMCurrencySales()
        {

            // Sales counterpart of IsInUseMCurrencyPurchase: probes non-reserved customers
            // (is_reserved=0), then the sb, sq and so tables, and returns at the first table
            // holding a row whose currency is neither primary nor unspecified.
            Boolean blnValue = false;
            try
            {
                if (gVar.SysPara.EnableMCurrencySales == true)
                {
                    blnValue = MysqlClass.ExistedData("select row_id from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and " +
                            "type=" + gConst.TYPE_CUSTOMER.ToString() + " and is_reserved=0 and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ") limit 0,1", false);

                    if (blnValue == true) { return blnValue; }
                    blnValue = MysqlClass.ExistedData("select owner_id from sb where owner_id=" + gVar.gstrOwnerID +
                                            " and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ") limit 0,1", false);

                    if (blnValue == true) { return blnValue; }
                    blnValue = MysqlClass.ExistedData("select owner_id from sq where owner_id=" + gVar.gstrOwnerID +
                                            " and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ") limit 0,1", false);

                    if (blnValue == true) { return blnValue; }
                    blnValue = MysqlClass.ExistedData("select owner_id from so where owner_id=" + gVar.gstrOwnerID +
                                            " and currency_id not in (" + gVar.PrimaryCurrency.CurrencyID.ToString() + "," + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ") limit 0,1", false);



                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;

        }


        /// <summary>
        /// 更新currency表
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="intCurrencyID"></param>
        /// <param name="decExRate"></param>
        /// <returns></returns>
        public static int UpdateExRateIfIsZero(MySqlTransaction trans, int intCurrencyID, decimal decExRate)
        {
            // Starts at -1, which is what the caller gets if the probe or the update throws.
            // Returns 1 when no row for this ID still has a zero rate, including when the ID does
            // not exist; otherwise it returns the value MysqlClass.ExecuteSQL gives for the
            // update.
            Int32 lrow = -1;

            try
            {
                // The probe is not given trans, while the update runs inside it. The update
                // repeats ex_rate=0 in its WHERE, so a rate set in between is not overwritten.
                if ((MysqlClass.ExistedData("select row_id from currency where owner_id=" + gVar.gstrOwnerID +
                        " and row_id=" + intCurrencyID.ToString() + " and ex_rate=0", false) == true))
                {

                    // Writes the rate after passing it through gFun.StandardSQLNumber, and stamps
                    // updated_date_ex_rate with gFun.GetNowDateTime in the same statement.
                    lrow = MysqlClass.ExecuteSQL("update currency set ex_rate=" + gFun.StandardSQLNumber(decExRate.ToString()) + "," +
                                "updated_date_ex_rate=" + gFun.SngQuote(gFun.GetNowDateTime()) + " where row_id=" + intCurrencyID.ToString() + " and owner_id=" + gVar.gstrOwnerID + " and ex_rate=0", trans, false);

                }
                else
                {
                    lrow = 1;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return lrow;

        }



        /// <summary>
        /// Maps a document category to its switch: sales reads EnableMCurrencySales, purchase reads
        /// EnableMCurrencyPurchase, and any other category gets false. Most document helpers below
        /// call this first to choose between the customer or supplier currency and the primary one.
        /// </summary>
        public static Boolean HasMultiCurrency(Int32 intDocCategory)
        {
            Boolean blnValue = false;

            try
            {
                switch (intDocCategory)
                {
                    case gConst.DOC_CATEGORY_SALES:

                        blnValue = gVar.SysPara.EnableMCurrencySales;
                        break;
                    case gConst.DOC_CATEGORY_PURCHASE:
                        blnValue = gVar.SysPara.EnableMCurrencyPurchase;
                        break;
                    default:
                        blnValue = false;
                        break;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;
        }

        /// <summary>
        /// 设置汇率面板和图标的显示效果
        /// </summary>
        /// <param name="intOPType"></param>
        /// <param name="intDocCategory"></param>
        /// <param name="imgModifyExRate"></param>
        /// <param name="spExRateAndEdit"></param>
        /// <param name="spWholeExRate"></param>
        /// <param name="cboCS"></param>
        /// <param name="moCSCurreny"></param>
        public static void SetVisibleCurrency(Int32 intOPType, Int32 intDocCategory, Image imgModifyExRate, StackPanel spExRateAndEdit,
            StackPanel spWholeExRate, ComboBox cboCS, CurrencyClass moCSCurreny)
        {
            // The edit icon is hidden first, so only the innermost branch can show it. Purchase
            // documents for users without cost rights hide the rate panel. With multi-currency on
            // and an item selected, the whole panel shows, and the rate panel shows only for a
            // currency that is neither unspecified nor primary. Every other case hides the rate
            // panel. This method only ever makes spWholeExRate visible and never hides it.
            Boolean blnHasMCurrency = false;
            try
            {
                blnHasMCurrency = HasMultiCurrency(intDocCategory);

                imgModifyExRate.Visibility = Visibility.Hidden;

                if ((intDocCategory == gConst.DOC_CATEGORY_PURCHASE) && (gVar.gUser.CanViewCost() == false))
                {
                    spExRateAndEdit.Visibility = Visibility.Hidden;
                }
                else if ((blnHasMCurrency == true) && (cboCS.SelectedValue != null))
                {
                    spWholeExRate.Visibility = Visibility.Visible;
                    if ((moCSCurreny.CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED) || (moCSCurreny.CurrencyID == gVar.PrimaryCurrency.CurrencyID))
                    {
                        spExRateAndEdit.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        spExRateAndEdit.Visibility = Visibility.Visible;
                        // The icon needs a non-view operation and also EditExRate or IsAdmin equal
                        // to 1. For example, an editing user who has neither sees the rate but no
                        // icon.
                        if (intOPType != gConst.OP_TYPE_VIEW)
                        {
                            if ((gVar.gUser.EditExRate == 1 || gVar.gUser.IsAdmin == 1))
                            {
                                imgModifyExRate.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                else
                {

                    spExRateAndEdit.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        public static DataTable GetDataTableOfAllCurrencyCode()
        {
            // Returns null if the query throws. Each row pairs row_id with currency_code, the two
            // columns GetCurrencyIDFromDataTable and IsValidCurrencyCodeInDataTable read.
            DataTable dtValue = null;
            try
            {
                dtValue = MysqlClass.GetDataTable("select distinct row_id,currency_code from currency where owner_id=" + gVar.gstrOwnerID + " order by currency_code asc ");
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return dtValue;

        }

        /// <summary>
        /// Linear search for an exact, case-sensitive code match that returns the first match's
        /// row_id parsed as an integer, or -1 when nothing matches. A null code or table throws
        /// inside the try, so the user sees a message and -1 comes back.
        /// </summary>
        public static Int32 GetCurrencyIDFromDataTable(DataTable dtbl, string strCurrencyCode)
        {
            Int32 intValue = -1;

            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (strCurrencyCode.Equals(dtbl.Rows[i]["currency_code"].ToString()))
                    {
                        intValue = Int32.Parse(dtbl.Rows[i]["row_id"].ToString());
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intValue;

        }

        /// <summary>
        /// Same search as GetCurrencyIDFromDataTable, but it only reports whether a match exists;
        /// string.Equals is ordinal here, so 'usd' does not match 'USD'.
        /// </summary>
        public static Boolean IsValidCurrencyCodeInDataTable(DataTable dtbl, string strCurrencyCode)
        {
            Boolean blnValue = false;

            try
            {
                for (int i = 0; i < dtbl.Rows.Count; i++)
                {
                    if (strCurrencyCode.Equals(dtbl.Rows[i]["currency_code"].ToString()))
                    {
                        blnValue = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;

        }

        /// <summary>
        /// 是否已经使用了币种
        /// </summary>
        /// <returns></returns>
        public static Boolean HasAnyCurrencyBeingUsed()
        {
            // Unlike IsInUseMCurrencySales, the primary currency counts as used here: any row
            // whose currency is anything but unspecified gives true. The probes run on
            // customer_supplier (non-reserved only), goods purchase currency, stock_io and
            // money_io, in that order, and stop at the first hit.
            Boolean blnValue = false;
            try
            {
                // strWhere ends with the WHERE conditions and strWhere2 supplies the one-row
                // limit, so extra conditions such as is_reserved fit between them.
                string strWhere = " where owner_id=" + gVar.gstrOwnerID + " and currency_id not in (" + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + ")";
                string strWhere2 = " limit 0,1";
                blnValue = MysqlClass.ExistedData("select owner_id from customer_supplier " + strWhere + " and  is_reserved=0 " + strWhere2, false);

                if (blnValue == true) { return true; }
                // goods is checked on currency_id_purchase, so this probe builds its own WHERE
                // instead of reusing strWhere.
                blnValue = MysqlClass.ExistedData("select owner_id from goods where owner_id=" + gVar.gstrOwnerID +
                                                                    " and currency_id_purchase!=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString() + strWhere2, false);

                if (blnValue == true) { return true; }
                blnValue = MysqlClass.ExistedData("select owner_id from stock_io " + strWhere + strWhere2, false);

                if (blnValue == true) { return true; }
                blnValue = MysqlClass.ExistedData("select owner_id from money_io " + strWhere + strWhere2, false);

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;

        }

        /// <summary>
        /// 是否已经使用了币种
        /// </summary>
        /// <returns></returns>
        public static Boolean IsCurrencyUsed(string strCurrencyID)
        {
            // Checks whether one currency ID appears in customer_supplier, the goods purchase
            // currency, stock_io or money_io, and stops at the first hit. A non-integer input
            // returns false before any query runs.
            Boolean blnValue = false;
            try
            {
                Int32 intCurrencyID;
                if (!Int32.TryParse(strCurrencyID, out intCurrencyID)) { return false; }
                // Only the canonical integer text of the parsed value reaches the SQL, e.g. ' 007'
                // becomes '7'.
                strCurrencyID = intCurrencyID.ToString();

                // Here the limit is already inside strWhere, so strWhere is reused only where
                // nothing is appended; customer_supplier is not filtered by is_reserved in this
                // method.
                string strWhere = " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + strCurrencyID + " limit 0,1";
                blnValue = MysqlClass.ExistedData("select owner_id from customer_supplier " + strWhere, false);

                if (blnValue == true) { return true; }
                blnValue = MysqlClass.ExistedData("select owner_id from goods where owner_id=" + gVar.gstrOwnerID +
                                                                " and currency_id_purchase=" + strCurrencyID + " limit 0,1", false);

                if (blnValue == true) { return true; }
                blnValue = MysqlClass.ExistedData("select owner_id from stock_io " + strWhere, false);

                if (blnValue == true) { return true; }
                blnValue = MysqlClass.ExistedData("select owner_id from money_io " + strWhere, false);

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;

        }

        /// <summary>
        /// 如果存在由旧货币改为新货币的情况，则把旧数据的currency_id更新为主货币的currency_id
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="strPrimaryCurrencyID"></param>
        /// <returns></returns>
        public static bool UpdateOldDataToPrimaryCurrency(MySqlTransaction trans, string strPrimaryCurrencyID)
        {
            // Builds one semicolon-separated batch of UPDATE statements and runs it with a single
            // ExecuteSQL call inside trans, so the caller's commit or rollback covers all the
            // tables together. Returns false for a non-integer ID, for a negative ExecuteSQL
            // result or when an exception is caught, and true otherwise.
            Boolean blnValue = false;
            string strSQL;
            try
            {
                Int32 intPrimaryCurrencyID;
                if (!Int32.TryParse(strPrimaryCurrencyID, out intPrimaryCurrencyID)) { return false; }
                // Normalises the ID as IsCurrencyUsed does, e.g. '12 ' becomes '12', before the
                // value is placed in SQL text.
                strPrimaryCurrencyID = intPrimaryCurrencyID.ToString();

                // Most statements move the owner's rows whose currency is unspecified onto the
                // given primary currency.
                strSQL = "update goods set currency_id_purchase=" + strPrimaryCurrencyID +
                                        " where owner_id=" + gVar.gstrOwnerID + " and currency_id_purchase=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update customer_supplier set currency_id=" + strPrimaryCurrencyID +
                            " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                // Reserved customer_supplier rows (is_reserved>=1) are reassigned whatever
                // currency they held, not only unspecified ones.
                strSQL += "update customer_supplier set currency_id=" + strPrimaryCurrencyID +
                            " where owner_id=" + gVar.gstrOwnerID + " and is_reserved>=1";

                strSQL += ";";
                strSQL += "update stock_io set currency_id=" + strPrimaryCurrencyID +
                            " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";

                strSQL += "update money_io set currency_id=" + strPrimaryCurrencyID +
                            " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();

                strSQL += ";";
                strSQL += "update po set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update po_detail set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update po_detail_merge set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";

                strSQL += "update pi set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update pi set currency_id_shipping=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";

                strSQL += "update payment_bill set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update make_payment_vs_receive_items set currency_id=" + strPrimaryCurrencyID +
                                                            " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";

                strSQL += "update sq set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update sq_detail set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update so set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update so_detail set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";
                strSQL += "update sb set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();

                strSQL += ";";
                strSQL += "update receipt set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                strSQL += ";";

                strSQL += "update receive_payement_vs_invoice set currency_id=" + strPrimaryCurrencyID +
                    " where owner_id=" + gVar.gstrOwnerID + " and currency_id=" + gConst.CURRENCY_ID_UNSPECIFIED.ToString();
                // Only a negative result is treated as failure; a batch that changes zero rows
                // still counts as success.
                if (MysqlClass.ExecuteSQL(strSQL, trans, false) < 0)
                {
                    return false;
                }
                blnValue = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return blnValue;


        }


        /// <summary>
        /// 获得统一的币种
        /// </summary>
        /// <param name="oCurrency"></param>
        /// <param name="oDataSet"></param>
        public static void GetUnifiedCurrencyFromDataSet(ref CurrencyClass oCurrency, DataSet oDataSet)
        {
            // Changes the passed object in place. When the distinct currencies of the first table
            // come to exactly one, the object takes that currency; otherwise it gets the primary
            // currency and HasMultiCurrenciesInQuery is set. Zero rows also counts as "not exactly
            // one", so an empty result sets the flag too.
            try
            {

                // Reset first so that a reused object does not keep a flag from an earlier query.
                oCurrency.HasMultiCurrenciesInQuery = false;


                ObservableCollection<CurrencyClass> colTemp = GetAllCurrencyFromDataSet(oDataSet);

                if (colTemp.Count == 1)
                {
                    // A single unspecified currency also resolves to the primary currency, but
                    // leaves the multi-currency flag false.
                    if (colTemp[0].CurrencyID == gConst.CURRENCY_ID_UNSPECIFIED)
                    {
                        /* if not exist in customer_supplier  then the currency_id is -1 which is for retail */
                        oCurrency.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                        oCurrency.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        oCurrency.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                        oCurrency.CurrencyCodeAndSymbol = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                    }
                    else
                    {
                        oCurrency.CurrencyID = colTemp[0].CurrencyID;
                        oCurrency.CurrencySymbol = colTemp[0].CurrencySymbol;
                        oCurrency.CurrencyCode = colTemp[0].CurrencyCode;
                        oCurrency.CurrencyCodeAndSymbol = colTemp[0].CurrencyCodeAndSymbol;
                    }
                }
                else
                {
                    oCurrency.HasMultiCurrenciesInQuery = true;
                    oCurrency.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    oCurrency.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    oCurrency.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    oCurrency.CurrencyCodeAndSymbol = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Upper-cases the input but compares it with cached codes as stored, so 'usd' matches a
        /// cached 'USD' and never a cached 'usd'. It reads gVar.colCurrencies without loading it,
        /// so LoadCurrencies must have run first.
        /// </summary>
        public static Boolean ExistCurrencyCodeInCol(string strCurrencyCode)
        {
            int i;
            Boolean blnValue = false;
            try
            {
                strCurrencyCode = strCurrencyCode.ToUpper();
                for (i = 0; i < gVar.colCurrencies.Count; i++)
                {
                    if (strCurrencyCode.Equals(gVar.colCurrencies[i].CurrencyCode))
                    {

                        blnValue = true;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnValue;
        }

        /// <summary>
        /// Same lookup as ExistCurrencyCodeInCol; returns the cached CurrencyID of the first match,
        /// or -1 when nothing matches or the cache is empty.
        /// </summary>
        public static Int32 GetCurrencyIDFromCol(string strCurrencyCode)
        {
            int i;
            Int32 intValue = -1;
            try
            {
                strCurrencyCode = strCurrencyCode.ToUpper();
                for (i = 0; i < gVar.colCurrencies.Count; i++)
                {
                    if (strCurrencyCode.Equals(gVar.colCurrencies[i].CurrencyCode))
                    {
                        intValue = gVar.colCurrencies[i].CurrencyID;

                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intValue;
        }

        /// <summary>
        /// 获得所有的CurrencyIDList
        /// </summary>
        /// <param name="oDataSet"></param>
        /// <returns></returns>
        public static ObservableCollection<CurrencyClass> GetAllCurrencyFromDataSet(DataSet oDataSet)
        {
            // Reduces the first table of the dataset to distinct currencies by currency_id,
            // keeping the first row seen for each; e.g. row IDs 3, 5, 3 give two entries, 3 then
            // 5. Rows must carry currency_id, currency_code_new, currency_symbol_new and
            // currency_code_and_symbol. A parse failure, such as a DBNull currency_id, stops the
            // scan and returns the entries gathered so far.
            int i, j;
            Int32 intCurrencyID;
            Boolean blnHasInList;

            ObservableCollection<CurrencyClass> colTemp = new ObservableCollection<CurrencyClass>();
            try
            {
                colTemp.Clear();
                for (i = 0; i < oDataSet.Tables[0].Rows.Count; i++)
                {
                    intCurrencyID = Int32.Parse(oDataSet.Tables[0].Rows[i]["currency_id"].ToString());

                    blnHasInList = false;
                    // Linear scan of the list built so far, so the work grows with rows times
                    // distinct currencies.
                    for (j = 0; j < colTemp.Count; j++)
                    {
                        if (intCurrencyID == colTemp[j].CurrencyID)
                        {
                            blnHasInList = true;
                            break;
                        }
                    }
                    if (blnHasInList == false)
                    {
                        /*add to list */
                        CurrencyClass oNew = new CurrencyClass();
                        oNew.CurrencyID = intCurrencyID;

                        oNew.CurrencyCode = oDataSet.Tables[0].Rows[i]["currency_code_new"].ToString();
                        oNew.CurrencySymbol = oDataSet.Tables[0].Rows[i]["currency_symbol_new"].ToString();
                        oNew.CurrencyCodeAndSymbol = oDataSet.Tables[0].Rows[i]["currency_code_and_symbol"].ToString();

                        colTemp.Add(oNew);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return colTemp;
        }



        /// <summary>
        /// Gives a goods line the document currency's rate and symbol when the category has
        /// multi-currency on, and otherwise rate 1 with the primary symbol. Purchase lines then
        /// copy that symbol into CurrencySymbolShipping, so the purchase step must stay after the
        /// branch that sets CurrencySymbol.
        /// </summary>
        public static void SetCurrencyToGoodsObject(Int32 intDocCategory, GoodsChoseClass oGoods, CurrencyClass moCSCurreny)
        {
            try
            {


                if (CurrencyClass.HasMultiCurrency(intDocCategory))
                {

                    oGoods.ExRate = moCSCurreny.ExRate;
                    oGoods.CurrencySymbol = moCSCurreny.CurrencySymbol;


                }
                else
                {
                    oGoods.ExRate = 1;
                    oGoods.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;

                }

                if (intDocCategory == gConst.DOC_CATEGORY_PURCHASE)
                {
                    oGoods.CurrencySymbolShipping = oGoods.CurrencySymbol;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        /// <summary>
        /// Shows the selected CSClass item's currency code and returns its name through strCSName;
        /// with no selection both are emptied. An item of another type makes the cast throw, so a
        /// message box appears and txt and strCSName keep their old values.
        /// </summary>
        public static void ShowCurrencyCodeOnTextBlock(ComboBox cbo, TextBlock txt, ref String strCSName)
        {
            try
            {
                if (cbo.SelectedItem != null)
                {
                    CSClass moCS = (CSClass)cbo.SelectedItem;
                    txt.Text = moCS.CurrencyCode;
                    strCSName = moCS.name;
                }
                else
                {
                    txt.Text = "";
                    strCSName = "";
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 加载客户的币种
        /// </summary>
        /// <param name="strCSID"></param>
        /// <returns></returns>
        public static CurrencyClass LoadCurrencyOfCustomer(String strCSID)
        {
            // Returns null when no customer_supplier row for this owner matches strCSID, which is
            // passed as the @cs_id parameter. Because of the left join, a currency_id with no
            // matching currency row yields DBNull code, symbol and rate columns.
            CurrencyClass oValue = null;
            MySqlDataReader dr = null;
            try
            {

                MySqlCommand cmd = new MySqlCommand("select customer_supplier.currency_id,currency.currency_code,currency.currency_symbol,currency.ex_rate " +
                        " from customer_supplier " +
                        " left join currency on customer_supplier.currency_id=currency.row_id " +
                         " where customer_supplier.owner_id=" + gVar.gstrOwnerID + " and customer_supplier.row_id=@cs_id", MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD };
                cmd.Parameters.AddWithValue("@cs_id", strCSID);
                dr = cmd.ExecuteReader();

                if ((dr.Read()))
                {
                    oValue = new CurrencyClass();
                    // An unspecified currency yields a full copy of the primary currency at rate
                    // 1. Otherwise the stored rate is rounded to ExchangeRateDP places; a DBNull
                    // ex_rate turns into empty text that decimal.Parse rejects, and after the
                    // message the partly filled object is returned.
                    if (Int32.Parse(dr["currency_id"].ToString()) == gConst.CURRENCY_ID_UNSPECIFIED)
                    {
                        oValue.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                        oValue.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                        oValue.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                        oValue.CurrencyCodeAndSymbol = GetPrimaryCurrencyCodeAndSymbol();
                        oValue.IsPrimary = gConst.YES;
                        oValue.FormatID = gVar.PrimaryCurrency.FormatID;
                        oValue.ExRate = 1;
                        oValue.ExRateUpdatedDate = null;
                    }
                    else
                    {
                            oValue.CurrencyID = Int32.Parse(dr["currency_id"].ToString());
                            oValue.CurrencySymbol = dr["currency_symbol"].ToString();
                            oValue.CurrencyCode = dr["currency_code"].ToString();
                            // Built from the code and symbol set just above, so it has to stay
                            // after those two assignments.
                            oValue.CurrencyCodeAndSymbol = GetCSCurrencyCodeAndSymbol(oValue);
                            oValue.ExRate = gFun.MyRound(decimal.Parse(dr["ex_rate"].ToString()), gVar.SysPara.ExchangeRateDP);

                    }

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                // The reader is closed on every path because a MySqlConnection allows only one
                // open reader at a time, and MysqlClass.Connection is shared.
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return oValue;

        }

        /// <summary>
        /// 获得供应商或者客户的币种
        /// </summary>
        /// <param name="intDocCategory"></param>
        /// <param name="cbo"></param>
        /// <param name="oCSCurreny"></param>
        public static void GetCSCurrencyFromComboBox(Int32 intDocCategory, ComboBox cbo, ref CurrencyClass oCSCurreny)
        {
            // With multi-currency on, copies the selected CSClass item's currency into oCSCurreny,
            // and leaves the object as it was when nothing is selected. With it off, writes the
            // primary currency at rate 1 with no date, whatever is selected.
            try
            {
                if (CurrencyClass.HasMultiCurrency(intDocCategory))
                {



                    if (cbo.SelectedItem != null)
                    {
                        CSClass moCS = (CSClass)cbo.SelectedItem;
                        oCSCurreny.CurrencyID = moCS.CurrencyID;
                        oCSCurreny.CurrencyCode = moCS.CurrencyCode;
                        oCSCurreny.CurrencySymbol = moCS.CurrencySymbol;
                        oCSCurreny.CurrencyCodeAndSymbol = GetCSCurrencyCodeAndSymbol(oCSCurreny);
                        oCSCurreny.IsPrimary = moCS.IsPrimary;
                        oCSCurreny.FormatID = moCS.FormatID;
                        decimal decValue;
                        // A primary currency always gets rate 1, whatever the item holds; other
                        // currencies take the item's rate. Either value is then rounded to
                        // ExchangeRateDP places.
                        if (oCSCurreny.IsPrimary == 1)
                        {
                            decValue = 1;
                        }
                        else
                        {
                            decValue = moCS.ExRate;
                        }

                        oCSCurreny.ExRate = gFun.MyRound(decValue, gVar.SysPara.ExchangeRateDP);

                    }
                }
                else
                {
                    oCSCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    oCSCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    oCSCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    oCSCurreny.CurrencyCodeAndSymbol = GetPrimaryCurrencyCodeAndSymbol();
                    oCSCurreny.IsPrimary = gConst.YES;
                    oCSCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    oCSCurreny.ExRate = 1;
                    oCSCurreny.ExRateUpdatedDate = null;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 加载货币表
        /// </summary>
        public static void LoadCurrencies(Boolean blnNeedRefresh = false)
        {
            // Refills gVar.colCurrencies and the primary currency when the cache is empty or
            // blnNeedRefresh is true, and otherwise does nothing. The query orders by is_primary
            // descending and then currency_code, so the primary currency comes first in the list,
            // followed by the other codes alphabetically.
            MySqlDataReader dr = null;

            try
            {

                if (gVar.colCurrencies.Count <= 0 | blnNeedRefresh == true)
                {
                    if (gVar.colCurrencies.Count > 0)
                    {
                        gVar.colCurrencies.Clear();
                    }
                    // Reset before reading, so if no row has is_primary=1 the primary currency
                    // stays at ID -1 with empty code and symbol; its FormatID and
                    // CurrencyCodeAndSymbol are not reset here.
                    gVar.PrimaryCurrency.CurrencyID = -1;
                    gVar.PrimaryCurrency.CurrencyCode = "";
                    gVar.PrimaryCurrency.CurrencySymbol = "";

                    // date_new is the rate date already cut to yyyy-mm-dd by MySQL's DATE_FORMAT,
                    // and it is turned into a short-date string below; a NULL date leaves
                    // ExRateUpdatedDate null.
                    dr = new MySqlCommand("select * ,DATE_FORMAT(updated_date_ex_rate, '%Y-%m-%d') as date_new from currency " +
                                " where owner_id = " + gVar.gstrOwnerID +
                                " order by is_primary desc,currency_code asc", MysqlClass.Connection)
                    { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();

                    while (dr.Read())
                    {
                        CurrencyClass oNew = new CurrencyClass();
                        oNew.CurrencyID = Int32.Parse(dr["row_id"].ToString());
                        oNew.IsPrimary = Int32.Parse(dr["is_primary"].ToString());
                        oNew.FormatID = Int32.Parse(dr["format_id"].ToString());
                        oNew.CurrencyCode = dr["currency_code"].ToString();
                        oNew.CurrencySymbol = dr["currency_symbol"].ToString();
                        oNew.CurrencyName = dr["currency_name"].ToString();

                        if (!(dr["date_new"] is DBNull))
                        {
                            oNew.ExRateUpdatedDate = gFun.StrToDate(dr["date_new"].ToString()).ToShortDateString();

                        }
                        else
                        {
                            oNew.ExRateUpdatedDate = null;
                        }


                        // Each primary row overwrites the global, so if several rows are marked
                        // primary the last one read wins.
                        if (oNew.IsPrimary == 1)
                        {
                            /* primary currency */
                            gVar.PrimaryCurrency.CurrencyID = oNew.CurrencyID;
                            gVar.PrimaryCurrency.CurrencyCode = oNew.CurrencyCode;
                            gVar.PrimaryCurrency.CurrencySymbol = oNew.CurrencySymbol;
                            // GetPrimaryCurrencyCodeAndSymbol reads the global fields just
                            // assigned, so this call must come after them.
                            gVar.PrimaryCurrency.CurrencyCodeAndSymbol = CurrencyClass.GetPrimaryCurrencyCodeAndSymbol();
                        }

                        gVar.colCurrencies.Add(oNew);

                    }

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }

            }

        }

        /// <summary>
        /// 获得主货币代码
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryCurrencyCode()
        {
            // Returns the cached primary code, or an empty string when it is null; it never loads
            // the cache itself.
            string strValue = "";
            try
            {
                if (gVar.PrimaryCurrency.CurrencyCode != null)
                {
                    strValue = gVar.PrimaryCurrency.CurrencyCode;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strValue;
        }

        /// <summary>
        /// 获得主货币符号
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryCurrencySymbol()
        {
            // Same as GetPrimaryCurrencyCode for the cached symbol: a null symbol gives an empty
            // string, and the cache is not loaded.
            string strValue = "";
            try
            {
                if (gVar.PrimaryCurrency.CurrencySymbol != null)
                {
                    strValue = gVar.PrimaryCurrency.CurrencySymbol;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strValue;
        }



        /// <summary>
        /// 获得主货币代码和符号
        /// </summary>
        /// <returns></returns>
        public static string GetPrimaryCurrencyCodeAndSymbol()
        {
            // Joins the primary code and symbol with a space, e.g. 'USD' and '$' give 'USD $'.
            // When the two are equal only the code is kept but the space remains, e.g. 'CHF '. A
            // null code throws, and after the message box the result is empty.
            string strValue = "";
            try
            {

                if (gVar.PrimaryCurrency.CurrencyCode.Equals(gVar.PrimaryCurrency.CurrencySymbol))
                {
                    strValue = gVar.PrimaryCurrency.CurrencyCode + " ";

                }
                else
                {
                    strValue = gVar.PrimaryCurrency.CurrencyCode + " " + gVar.PrimaryCurrency.CurrencySymbol;

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strValue;
        }


        /// <summary>
        /// Same rule as GetPrimaryCurrencyCodeAndSymbol applied to the given values, including the
        /// trailing space when they match. A null code gives an empty string after the message box,
        /// while a null symbol gives 'USD ' for code 'USD'.
        /// </summary>
        public static string CombineCurrencyCodeAndSymbol(string strCurrencyCode, string strCurrencySymbol)
        {
            string strValue = "";
            try
            {

                if (strCurrencyCode.Equals(strCurrencySymbol))
                {
                    strValue = strCurrencyCode + " ";
                }
                else
                {
                    strValue = strCurrencyCode + " " + strCurrencySymbol;

                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return strValue;

        }

        /// <summary>
        /// 获得币种符号
        /// </summary>
        /// <param name="oCurreny"></param>
        /// <param name="blnIsForPrint"></param>
        /// <returns></returns>
        public static string GetCSCurrencySymbol(CurrencyClass oCurreny, bool blnIsForPrint = true)
        {
            // Defaults to print mode, where a disabled ShowCurrencySymbolForPrint suppresses the
            // symbol entirely. Otherwise it returns the symbol, or an empty string when the object
            // is null or the symbol is null or only whitespace.
            string strValue = "";
            try
            {


                if (blnIsForPrint && gVar.SysPara.ShowCurrencySymbolForPrint == false)
                {
                    return "";
                }


                if ((oCurreny != null && oCurreny.CurrencySymbol != null && oCurreny.CurrencySymbol.Trim().Length > 0))
                {
                    strValue = oCurreny.CurrencySymbol;
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return strValue;

        }

        /// <summary>
        /// 获得币种的代码和符号
        /// </summary>
        /// <param name="oCSCurreny"></param>
        /// <param name="blnIsForPrint"></param>
        /// <returns></returns>
        public static string GetCSCurrencyCodeAndSymbol(CurrencyClass oCSCurreny, bool blnIsForPrint = false)
        {
            // Defaults to screen mode, the reverse of GetCSCurrencySymbol. Returns empty when the
            // code is missing, and the code alone when the symbol is missing or equals it (with no
            // trailing space, unlike the primary version); otherwise 'code symbol', e.g. 'USD $'.
            // A null oCSCurreny throws and yields an empty result.
            string strValue = "";
            try
            {
                if (blnIsForPrint && gVar.SysPara.ShowCurrencySymbolForPrint == false)
                {
                    return "";
                }
                if (oCSCurreny.CurrencyCode != null && oCSCurreny.CurrencyCode.Length > 0)
                {
                    if (oCSCurreny.CurrencySymbol == null || oCSCurreny.CurrencySymbol.Length <= 0)
                    {
                        strValue = oCSCurreny.CurrencyCode;
                    }
                    else
                    {
                        if (oCSCurreny.CurrencyCode.Equals(oCSCurreny.CurrencySymbol))
                        {
                            strValue = oCSCurreny.CurrencyCode;

                        }
                        else
                        {
                            strValue = oCSCurreny.CurrencyCode + " " + oCSCurreny.CurrencySymbol;

                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return strValue;
        }

        /// <summary>
        /// 直接从数据库中加载主币种
        /// </summary>
        public static void LoadPrimaryCurrencyFromDB()
        {
            // Reads the primary currency straight from the database into gVar.PrimaryCurrency
            // without touching gVar.colCurrencies, and sets only ID, code, symbol and name. With
            // no primary row the fields stay at -1 and empty strings; with several, only the first
            // row read is used.
            MySqlDataReader dr = null;

            try
            {
                gVar.PrimaryCurrency.CurrencyID = -1;
                gVar.PrimaryCurrency.CurrencyCode = "";
                gVar.PrimaryCurrency.CurrencySymbol = "";
                gVar.PrimaryCurrency.CurrencyName = "";

                dr = new MySqlCommand("select *  from currency " +
                            " where owner_id = " + gVar.gstrOwnerID +
                            " and is_primary=" + gConst.YES.ToString() + " ", MysqlClass.Connection)
                { CommandTimeout = gConst.TIMEOUT_CMD }.ExecuteReader();

                if (dr.Read())
                {
                    gVar.PrimaryCurrency.CurrencyID = Int32.Parse(dr["row_id"].ToString());
                    gVar.PrimaryCurrency.CurrencyCode = dr["currency_code"].ToString();
                    gVar.PrimaryCurrency.CurrencySymbol = dr["currency_symbol"].ToString();
                    gVar.PrimaryCurrency.CurrencyName = dr["currency_name"].ToString();
                }

            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                }

            }

        }

        /// <summary>
        /// 更新currency表的默认的汇率
        /// </summary>
        /// <param name="intCurrencyID"></param>
        /// <param name="decExRate"></param>
        public static Boolean UpdateDefaultExRateToDB(Int32 intCurrencyID, decimal decExRate)
        {
            // Writes the rate and the current time unconditionally and outside any transaction
            // (null is passed), whereas UpdateExRateIfIsZero only fills a zero rate. Any
            // non-negative ExecuteSQL result counts as success, so an ID with no matching row
            // still returns true.
            Boolean blnValue = false;

            try
            {

                if (MysqlClass.ExecuteSQL(
                        "update currency set ex_rate=" + gFun.StandardSQLNumber(decExRate.ToString()) + "," +
                        "updated_date_ex_rate=" + gFun.SngQuote(gFun.FormatDateTime(System.DateTime.Now, false, false)) + " where owner_id=" + gVar.gstrOwnerID + " and row_id=" + intCurrencyID.ToString(), null, false) >= 0)
                {
                    blnValue = true;
                }



            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            return blnValue;

        }

        /// <summary>
        /// Fills moCurreny from the current reader row of a loaded document, taking the category
        /// from intMsgID through sysFun.GetDocCateogry. When that category has multi-currency off,
        /// or the row's currency is unspecified, the primary currency at rate 1 is used instead.
        /// The row must carry currency_id, currency_code, currency_symbol, currency_name,
        /// is_primary, format_id, ex_rate_new and date_new.
        /// </summary>
        public static void SetCurrencyOfDocByDr(Int32 intMsgID, MySqlDataReader dr, CurrencyClass moCurreny)
        {
            try
            {

                // The && short-circuits, so currency_id is parsed only when the category has
                // multi-currency on.
                if (CurrencyClass.HasMultiCurrency(sysFun.GetDocCateogry(intMsgID))
                    && Int32.Parse(dr["currency_id"].ToString()) != gConst.CURRENCY_ID_UNSPECIFIED)
                {
                    moCurreny.CurrencyID = Int32.Parse(dr["currency_id"].ToString());
                    moCurreny.CurrencyCode = dr["currency_code"].ToString();
                    moCurreny.CurrencySymbol = dr["currency_symbol"].ToString();
                    // Reads code and symbol back from moCurreny, so it must follow the two
                    // assignments above it.
                    moCurreny.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(moCurreny);
                    moCurreny.CurrencyName = dr["currency_name"].ToString();
                    moCurreny.IsPrimary = Int32.Parse(dr["is_primary"].ToString());
                    moCurreny.FormatID = Int32.Parse(dr["format_id"].ToString());
                    moCurreny.ExRate = gFun.MyRound(decimal.Parse(dr["ex_rate_new"].ToString()), gVar.SysPara.ExchangeRateDP);
                    moCurreny.ExRateUpdatedDate = null;
                    // The date is formatted only when it is present and non-empty; otherwise it
                    // stays null as set on the previous line.
                    if (!(dr["date_new"] is DBNull) && dr["date_new"].ToString().Length > 0)
                    {
                        moCurreny.ExRateUpdatedDate = gFun.FoarmatDateTimeWithSysFormat(dr["date_new"].ToString());
                    }

                }
                else
                {
                    /* retail*/
                    moCurreny.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                    moCurreny.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                    moCurreny.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                    moCurreny.CurrencyName = gVar.PrimaryCurrency.CurrencyName;
                    // Built from the primary code and symbol copied just above, using the
                    // screen-mode rule without a trailing space.
                    moCurreny.CurrencyCodeAndSymbol = CurrencyClass.GetCSCurrencyCodeAndSymbol(moCurreny);
                    moCurreny.IsPrimary = gConst.YES;
                    moCurreny.FormatID = gVar.PrimaryCurrency.FormatID;
                    moCurreny.ExRate = 1;
                    moCurreny.ExRateUpdatedDate = null;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
    }
}
