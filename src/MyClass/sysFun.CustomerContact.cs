/*
 * Static helpers behind the customer, supplier and document windows. They keep per-user settings
 * in an INI file, set groups of refresh flags, and turn free text typed into combo boxes into
 * database row IDs, inserting a new row when no match exists. They also rebuild customer and
 * supplier combo lists and check amounts and prices against limits. The Param* helpers build
 * parameterized commands on the shared MysqlClass.Connection, and every lookup and insert is
 * scoped by gVar.gstrOwnerID. Most methods catch any exception, show its message in a MessageBox
 * and return a fallback (false, null, -1 or the starting default) instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.MyClass
{
    partial class sysFun
    {
        /// <param name="strDateFrom">could be null</param>
        /// <param name="strDateTo">could be null</param>
        public static bool WriteIniDateRange(int intMsgID, string strDateRangeID, string strDateFrom = null, string strDateTo = null)
        {
            // Saves a date-range choice for the current user in section "USER_ID<userId>" with
            // keys suffixed by the message ID; for example, user 7 and message 12 write key
            // DATE_RANGE_TYPE-MSGID12 in section USER_ID7. The result is true once the type key is
            // written, and false when strDateRangeID is null or a step throws.
            bool blnReturn = false;
            try
            {
                if (strDateRangeID != null)
                {
                    // The type key is written before strDateRangeID is parsed. A non-numeric ID
                    // therefore leaves this key saved while int.Parse throws and the method
                    // returns false.
                    gVar.giniLocal.WriteString("USER_ID" + gVar.gUser.UserID.ToString(), "DATE_RANGE_TYPE-MSGID" + intMsgID.ToString(),strDateRangeID);
                    // Only the custom range type stores explicit start and end keys; for any other
                    // type the existing date keys are left unchanged.
                    if (int.Parse(strDateRangeID) == gConst.DATE_RANGE_TYPE_CUSTOM)
                    {
                        if (strDateFrom != null)
                        {
                            gVar.giniLocal.WriteString("USER_ID" + gVar.gUser.UserID.ToString(), "START_DATE-MSGID" + intMsgID.ToString(), strDateFrom);
                        }
                        // The end date is written only when it parses as a date, so an invalid
                        // string keeps whatever end date was stored before.
                        if (strDateTo != null && gFun.IsDate(strDateTo))
                        {
                            // An end date on today's date is stored as an empty string instead of
                            // the date. Comparing short date strings ignores any time part of
                            // either value.
                            if (gFun.StrToDate(strDateTo).ToShortDateString().Equals(DateTime.Now.Date.ToShortDateString()))
                            {
                                strDateTo = "";
                            }
                            gVar.giniLocal.WriteString("USER_ID" + gVar.gUser.UserID.ToString(), "END_DATE-MSGID" + intMsgID.ToString(), strDateTo);
                        }
                    }
                    blnReturn = true;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }

        //strID could be goods_id ; brand_id ; goods_category_id ; each ini file will separate by  USER_ID1  or  USER_ID2,USER_ID3
        public static string ReadIniByIDAndUser (string strIniFieldName, string strID, string strDefault = "")
        {
            // Reads a per-user value whose key joins the field name and item ID; field "X" with ID
            // "5" reads key X-ID5 from section USER_ID<userId>. strDefault is returned when the
            // key is absent, but an exception returns "".
            string strReturn = "";
            try
            {

                strReturn = gVar.giniLocal.ReadString("USER_ID" + gVar.gUser.UserID.ToString(), strIniFieldName + "-ID" + strID, strDefault);

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strReturn;

        }

        //strID could be goods_id ; brand_id ; goods_category_id ; each ini file will separate by  USER_ID1  or  USER_ID2,USER_ID3
        public static bool WriteIniByIDAndUser(string strIniFieldName, string strID, string strValue)
        {
            bool blnReturn = false;
            try
            {
                // A null value writes nothing, yet the method still reports true; only an
                // exception from the write gives false.
                if (strValue != null)
                {
                    gVar.giniLocal.WriteString("USER_ID" + gVar.gUser.UserID.ToString(), strIniFieldName + "-ID" + strID, strValue);
                }
                blnReturn = true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }

        public static int ReadIniByID(string strIniFieldName, string strID, int intDefault = 0)
        {
            // Unlike the per-user helpers, strIniFieldName is the section name and strID is the
            // key, so the value is shared by all users of this INI. An exception returns -1, not
            // intDefault.
            int intReturn = -1;
            try
            {
                intReturn = gVar.giniLocal.ReadInt(strIniFieldName, strID, intDefault);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intReturn;
        }

        public static bool WriteIniByID(string strIniFieldName, string strID, int intValue)
        {
            bool blnReturn = false;
            try
            {
                // Same layout as ReadIniByID: section is strIniFieldName, key is strID.
                gVar.giniLocal.WriteInt(strIniFieldName, strID, intValue);
                blnReturn = true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }

        /// <summary>
        /// true if matched
        /// </summary>
        public static bool cboCSTextMatch(object sender, ObservableCollection<CSClass> col)
        {
            // Checks that a combo box's selected ID and its typed text still agree. It finds the
            // first item of col with the selected ID and compares that item's code_and_name with
            // the trimmed text. It returns false when nothing is selected, the text is blank, the
            // ID is not in col or the text differs. A sender that is not a ComboBox gives null
            // from the cast, and the exception is caught and shown.
            int intIndex;
            string strIDSelected, strTextSeelcied;
            bool blnReturn = false;
            try
            {
                if ((sender as ComboBox).SelectedValue != null && (sender as ComboBox).Text.Trim().Length > 0)
                {

                    strIDSelected = (sender as ComboBox).SelectedValue.ToString();
                    strTextSeelcied = (sender as ComboBox).Text.Trim();
                    for (intIndex = 0; intIndex < col.Count; intIndex++)
                    {
                        // Items with a null id are skipped. The loop stops at the first ID match,
                        // so later items with the same ID are never compared.
                        if (col [intIndex].id != null && col[intIndex].id.Equals(strIDSelected))
                        {

                            //same id(same name)
                            if (col[intIndex].code_and_name.Equals(strTextSeelcied))
                            {
                                blnReturn = true;
                            }
                            break;
                        }
                    }
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }


        public static void SetFlagOfSupplier(bool blnNeedRefresh)
        {
            try
            {
                // Assigns the same value to each supplier refresh flag, so one call marks or
                // clears them all together.
                gVar.NeedReloadSupplier = blnNeedRefresh;
                gVar.NeedRefreshSupplier_Supplier=blnNeedRefresh;
                gVar.NeedRefreshSupplier_PO = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI_RETURN = blnNeedRefresh;
                gVar.NeedRefreshSupplier_SupplierStatement = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI_ExpressCompany = blnNeedRefresh;
                gVar.NeedRefreshSupplier_SupplierDue = blnNeedRefresh;
                gVar.NeedRefreshSupplier_MakePayment = blnNeedRefresh;
                gVar.NeedRefreshSupplier_MakePaymentQuery = blnNeedRefresh;
                gVar.NeedRefreshSupplier_POQuery = blnNeedRefresh;
                gVar.NeedRefreshSupplier_RIQuery = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PurchaseAdviser = blnNeedRefresh;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

        }

        public static void SetFlagOfDeliveryMethods(bool blnNeedRefresh)
        {
            try
            {
                // Same value for each delivery-method flag.
                gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_Qtn = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_QtnList = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_SO = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_Invoice = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_Picking = blnNeedRefresh;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

        }


        public static void SetFlagOfDeliveryStatus(bool blnNeedRefresh)
        {
            try
            {
                // Same value for each delivery-status flag.
                gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow = blnNeedRefresh;
                gVar.NeedRefreshDeliveryStatus_Invoice = blnNeedRefresh;
                gVar.NeedRefreshDeliveryStatus_InvoiceList = blnNeedRefresh;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

        }

        public static void SetFlagOfPaymentMode(bool blnNeedRefresh)
        {
            try { 
            // Same value for each payment-mode flag.
            gVar.NeedRefreshPaymentMode = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_sb = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_so = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_po = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_ri = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_ReceivePayment = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_MakePayment = blnNeedRefresh;
            // This flag is also set by SetFlagOfSupplier, so calling either method changes it.
            gVar.NeedRefreshSupplier_MakePaymentQuery = blnNeedRefresh;
            gVar.NeedRefreshPaymentMode_RunningAccount = blnNeedRefresh;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

        }

        public static void ShowTelFax(TextBox txtTel, TextBox txtFax, string strCustomerID, string strContactID)
        {
            // Loads tel, mobile and fax for one contact of one customer or supplier and shows them
            // in the two text boxes. If either ID is null, no query runs and both boxes are set to
            // "". The owner ID is concatenated into the SQL text; the customer and contact IDs are
            // bound as parameters.
            string strTel = "";
            string strMobile = "";
            string strFax = "";
            MySql.Data.MySqlClient.MySqlDataReader mdr = null;
            try
            {

                if (strCustomerID != null && strContactID != null)
                {
                    MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("select  tel,mobile,fax  from customer_supplier_contact" +
                        "  where owner_id=" + gVar.gstrOwnerID + " and customer_supplier_id=@customer_supplier_id"
                        + " and row_id=@row_id", MysqlClass.Connection);
                    cmd.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                    cmd.Parameters.AddWithValue("@row_id", strContactID);
                    mdr = cmd.ExecuteReader();
                    // Only the first row is read; when no row matches, the boxes receive "".
                    if (mdr.Read())
                    {
                        if (!(mdr["tel"] is DBNull))
                        {
                            strTel = mdr["tel"].ToString();
                        }
                        if (!(mdr["mobile"] is DBNull))
                        {
                            strMobile = mdr["mobile"].ToString();
                        }
                        // Mobile stands in for an empty telephone number; for example, tel NULL
                        // and mobile "123" shows "123" in the Tel box. Fax has no such fallback.
                        if (strTel.Length <= 0 && strMobile.Length > 0)
                        {
                            strTel = strMobile;
                        }
                        if (!(mdr["fax"] is DBNull))
                        {
                            strFax = mdr["fax"].ToString();
                        }
                    }
                    // The reader is closed as soon as the row is read because a MySQL connection
                    // serves only one open reader at a time. The finally block covers the path
                    // where an exception is thrown.
                    if (mdr != null && !mdr.IsClosed)
                    {
                        mdr.Close();
                    }
                }
                // When an exception is thrown before this point, the text boxes keep their
                // previous contents.
                txtTel.Text = strTel;
                txtFax.Text = strFax;


            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            finally
            {
                if (mdr != null && !mdr.IsClosed)
                {
                    mdr.Close();
                }
            }

        }

        private static MySql.Data.MySqlClient.MySqlCommand ParamCommand(string strSql, object[] objNameValues)
        {
            // objNameValues holds name/value pairs: even indexes are parameter names and odd
            // indexes are their values. A null value is bound as DBNull.Value.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(strSql, MysqlClass.Connection);
            // The intLoop + 1 < Length test drops a trailing unpaired name; for example, {"@a", 1,
            // "@b"} binds only @a.
            for (int intLoop = 0; intLoop + 1 < objNameValues.Length; intLoop += 2)
            {
                cmd.Parameters.AddWithValue((string)objNameValues[intLoop], objNameValues[intLoop + 1] ?? DBNull.Value);
            }
            return cmd;
        }

        private static string ParamFieldValue(string strSql, params object[] objNameValues)
        {
            // Returns the first column of the first row as text, or null when there is no row or
            // the value is SQL NULL.
            object objValue = ParamCommand(strSql, objNameValues).ExecuteScalar();
            return (objValue == null || objValue is DBNull) ? null : objValue.ToString();
        }

        private static bool ParamExisted(string strSql, params object[] objNameValues)
        {
            // True whenever a row comes back, even if its first column is NULL, because only a
            // null scalar (no row) counts as absent.
            return ParamCommand(strSql, objNameValues).ExecuteScalar() != null;
        }

        private static int ParamExecute(string strSql, params object[] objNameValues)
        {
            // Returns the affected-row count from ExecuteNonQuery.
            return ParamCommand(strSql, objNameValues).ExecuteNonQuery();
        }

        public static bool UpdateCustomerTelFax(string strCustomerID, string strContactID, string strTel, string strFax)
        {
            // Writes tel and fax to one contact row unless that row already holds exactly these
            // values.
            bool blnReturn = false;

            try
            {
                // Because this is an SQL equality test, a NULL column or a null argument never
                // matches, so such cases always go on to the update.
                if (!ParamExisted("select row_id from customer_supplier_contact" +
                    "  where owner_id=@owner_id and customer_supplier_id=@customer_supplier_id"
                    + " and row_id=@row_id and tel=@tel and fax=@fax",
                    "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID, "@row_id", strContactID,
                    "@tel", strTel, "@fax", strFax))
                {
                    // Any non-negative count counts as success, including 0 when the keys match no
                    // row.
                    if(ParamExecute("update customer_supplier_contact set " +
                     " tel=@tel ,fax=@fax" +
                        " where owner_id=@owner_id and customer_supplier_id=@customer_supplier_id"
                    + " and row_id=@row_id",
                    "@tel", strTel, "@fax", strFax, "@owner_id", gVar.gstrOwnerID,
                    "@customer_supplier_id", strCustomerID, "@row_id", strContactID) >= 0)
                    {
                        blnReturn = true;
                    }

                }
                else
                {
                    // Row already holds these values: nothing to write, report success.
                    blnReturn = true;
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }


            return blnReturn;


        }

        public static string GetDeliveryWayID(ComboBox cbo , string strDeliveryType)
        {

            // Resolves the delivery way shown in a combo box to a row ID. Blank text returns null.
            // A selected item's value is used as is. Otherwise the typed text is looked up as a
            // note and inserted when missing. Null is also returned when the insert affects no
            // rows or an exception is thrown.
            string strDeliveryWayID = null;
            try
            {
                string strDeliveryWayNote = cbo.Text.Trim();
                if (strDeliveryWayNote.Length <= 0)
                {
                    return null;
                }
                // A non-null SelectedValue is taken without comparing it to the typed text.
                if (cbo.SelectedValue != null)
                {
                    strDeliveryWayID = cbo.SelectedValue.ToString();
                }
                else
                {
                    strDeliveryWayID = ParamFieldValue("select row_id  from delivery_way where note=@note"
                        + " and owner_id=@owner_id", "@note", strDeliveryWayNote, "@owner_id", gVar.gstrOwnerID);
                    if (strDeliveryWayID == null || strDeliveryWayID.Length <= 0)
                    {
                        if (ParamExecute("insert into delivery_way(owner_id,note) values(@owner_id,@note)",
                            "@owner_id", gVar.gstrOwnerID, "@note", strDeliveryWayNote) > 0)
                        {
                            // Reads the new ID back as the largest row_id with this owner and
                            // note.
                            strDeliveryWayID = ParamFieldValue("SELECT max(row_id) as maxid from delivery_way  where owner_id=@owner_id"
                                + " and note=@note", "@owner_id", gVar.gstrOwnerID, "@note", strDeliveryWayNote);

                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strDeliveryWayID;

        }

        public static string GetDeliveryWayIDFromText(string strDeliveryWayNote)
        {

            // The "-1" start value is replaced by the first lookup, so it is returned only if that
            // lookup throws; a failed insert after a missed lookup returns null.
            string strDeliveryWayID = "-1";
            try
            {
                strDeliveryWayID = ParamFieldValue("select row_id  from delivery_way where note=@note"
                        + " and owner_id=@owner_id", "@note", strDeliveryWayNote, "@owner_id", gVar.gstrOwnerID);
                // There is no blank-text check here: an empty note is looked up and, if absent,
                // inserted like any other.
                if (strDeliveryWayID == null || strDeliveryWayID.Length <= 0)
                {
                    if (ParamExecute("insert into delivery_way(owner_id,note) values(@owner_id,@note)",
                        "@owner_id", gVar.gstrOwnerID, "@note", strDeliveryWayNote) > 0)
                    {
                        strDeliveryWayID = ParamFieldValue("SELECT max(row_id) as maxid from delivery_way  where owner_id=@owner_id"
                            + " and note=@note", "@owner_id", gVar.gstrOwnerID, "@note", strDeliveryWayNote);
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strDeliveryWayID;
        }

        public static string GetRouteIDFromText(string strNote)
        {

            // Same lookup-or-insert pattern as GetDeliveryWayIDFromText, applied to the route
            // table.
            string strID ="-1";
            try
            {
                strID = ParamFieldValue("select row_id  from route " +
                    " where  note=@note and owner_id=@owner_id", "@note", strNote, "@owner_id", gVar.gstrOwnerID);
                if (strID == null || strID.Length <= 0)
                {
                    if (ParamExecute("insert into route(owner_id,note) values(@owner_id,@note)",
                        "@owner_id", gVar.gstrOwnerID, "@note", strNote) > 0)
                    {
                        strID = ParamFieldValue("SELECT max(row_id) as maxid from route  where owner_id=@owner_id"
                            + " and note=@note", "@owner_id", gVar.gstrOwnerID, "@note", strNote);
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strID;
        }


        public static string GetCustomerAddrID(ComboBox cbo,string strCustomerID)
        {

            // Resolves a customer address from a combo box to an address_id, using the same steps
            // as GetDeliveryWayID and inserting the typed address when it is new.
            string strAddressID = null;
            int intDefault;
            try
            {
                string strAddress = cbo.Text.Trim();
                if (strAddress.Length <= 0)
                {
                    return null;
                }
                if (cbo.SelectedValue != null)
                {
                    strAddressID = cbo.SelectedValue.ToString();
                }
                else
                {
                    strAddressID = ParamFieldValue("select address_id from customer_supplier_addr " +
                        " where  address=@address and owner_id=@owner_id"
                        + " and customer_supplier_id=@customer_supplier_id",
                        "@address", strAddress, "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID);
                    // Matching is exact on the trimmed address text for this customer and owner.
                    if (strAddressID == null || strAddressID.Length <= 0)
                    {
                        if (ParamExisted("select address_id from customer_supplier_addr " +
                            "  where  owner_id=@owner_id and customer_supplier_id=@customer_supplier_id",
                            "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID))
                        {
                          // The customer already has addresses, so the new one is not default. A
                          // customer's first address gets is_default 1.
                          intDefault = 0;
                        }
                        else
                        {
                            intDefault=1;
                        }
                        // intDefault is always 0 or 1 and is concatenated into the VALUES list;
                        // the other values are bound.
                        if (ParamExecute("insert into customer_supplier_addr(owner_id,customer_supplier_id,address,is_default) values("
                            + "@owner_id,@customer_supplier_id,@address," + intDefault.ToString() + ")",
                            "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID, "@address", strAddress) > 0)
                        {
                            // Reads back the largest address_id for this customer without
                            // filtering on the address text.
                            strAddressID = ParamFieldValue("SELECT max(address_id) as maxid from customer_supplier_addr  where owner_id=@owner_id"
                                + " and customer_supplier_id=@customer_supplier_id",
                                "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID);

                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strAddressID;

        }

        public static string GetCustomerContactID(ComboBox cboContact,string strTel , string strCustomerID,string strFax)
        {

            // Resolves a contact to a row_id and keeps its tel and fax in step. It returns null
            // when both the contact text and strTel are blank. strTel and strFax are read with
            // .Length, so a null in either throws, and the exception is caught and shown.
            string strContactID = null;
            string strContact;
            int intDefault;
            try
            {
                strContact = cboContact.Text.Trim();
                // A blank contact name is allowed when a telephone number is given; in that case
                // the name lookup below searches for an empty contact.
                if (strContact.Length <= 0 && strTel.Length <= 0)
                {
                    return null;
                }
                if (cboContact.SelectedValue != null)
                {

                    strContactID = cboContact.SelectedValue.ToString();
                    // With both tel and fax empty, the stored values are left untouched. Otherwise
                    // both columns are overwritten together, so an empty fax replaces a stored one
                    // when only tel is given.
                    if (strTel.Length > 0 || strFax.Length>0)
                    {
                        // The update is skipped when the row already holds these exact tel and fax
                        // values.
                        if (!ParamExisted("select row_id from customer_supplier_contact" +
                        "  where owner_id=@owner_id and tel=@tel and fax=@fax" +
                        " and customer_supplier_id=@customer_supplier_id and row_id=@row_id",
                        "@owner_id", gVar.gstrOwnerID, "@tel", strTel, "@fax", strFax,
                        "@customer_supplier_id", strCustomerID, "@row_id", strContactID))
                        {
                            // Only a negative affected count returns null; zero rows still returns
                            // the selected ID.
                            if(ParamExecute("update customer_supplier_contact set "+
                                " tel=@tel ,fax=@fax"+
                                " where owner_id=@owner_id" + 
                                " and customer_supplier_id=@customer_supplier_id and row_id=@row_id",
                                "@tel", strTel, "@fax", strFax, "@owner_id", gVar.gstrOwnerID,
                                "@customer_supplier_id", strCustomerID, "@row_id", strContactID)<0)
                            {
                                return null;
                            }

                        }

                    }
                }
                else
                {
                    // Contacts that are not selected are matched by exact name within this
                    // customer and owner.
                    strContactID = ParamFieldValue("select row_id from customer_supplier_contact" +
                        " where contact=@contact and owner_id=@owner_id" +
                        " and customer_supplier_id=@customer_supplier_id",
                        "@contact", strContact, "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID);
                    if (strContactID == null || strContactID.Length <= 0)
                    {
                        // Same default rule as addresses: the first contact of a customer gets
                        // is_default 1.
                        if (ParamExisted("select row_id from customer_supplier_contact " +
                            "  where  owner_id=@owner_id and customer_supplier_id=@customer_supplier_id",
                            "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID))
                        {
                            intDefault = 0;
                        }
                        else
                        {
                            intDefault = 1;
                        }
                        if (ParamExecute("insert into customer_supplier_contact(owner_id,customer_supplier_id,contact,tel,fax,is_default) values("
                            + "@owner_id,@customer_supplier_id,@contact,@tel,@fax," + intDefault.ToString() + ")",
                            "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID, "@contact", strContact,
                            "@tel", strTel, "@fax", strFax) > 0)
                        {
                            // Reads back the largest row_id with this customer and contact name,
                            // which is then returned at once.
                            strContactID = ParamFieldValue("SELECT max(row_id) as maxid from customer_supplier_contact  where owner_id=@owner_id"
                                + " and customer_supplier_id=@customer_supplier_id and contact=@contact",
                                "@owner_id", gVar.gstrOwnerID, "@customer_supplier_id", strCustomerID, "@contact", strContact);
                            return strContactID;
                        }
                    }

                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strContactID;
        }

        public static void LoadReservedCustomer()
        {
            // Fills gVar.CustomerIDReservedRetail and gVar.CustomerIDReservedWholesale from
            // reserved customer rows. It queries only while either ID is still -1, so once both
            // are found later calls do not touch the database.
            MySql.Data.MySqlClient.MySqlDataReader mdr = null;
            try
            {
                if (gVar.CustomerIDReservedRetail==-1 || gVar.CustomerIDReservedWholesale==-1)
                {
                    mdr = (new MySql.Data.MySqlClient.MySqlCommand("select row_id,is_reserved from " +
                    "customer_supplier  where owner_id = " + gVar.gstrOwnerID + " and type=" + gConst.TYPE_CUSTOMER.ToString() +
                    " and is_reserved>0", MysqlClass.Connection) { CommandTimeout = gConst.TIMEOUT_CMD }).ExecuteReader();
                    while (mdr.Read() )
                    {
                        // Rows whose is_reserved code matches neither constant are ignored. If no
                        // row matches a code, that ID stays -1. A NULL value makes int.Parse
                        // throw, and the exception is caught and shown.
                        if (int.Parse((mdr["is_reserved"].ToString()))==gConst.RESERVED_CUSTOMER_RETAIL)
                        {
                            gVar.CustomerIDReservedRetail = int.Parse(mdr["row_id"].ToString());
                        }
                        else if (int.Parse((mdr["is_reserved"].ToString())) == gConst.RESERVED_CUSTOMER_WHOLESALE)
                        {
                            gVar.CustomerIDReservedWholesale= int.Parse(mdr["row_id"].ToString());
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed on every path so the shared connection can run its next
                // reader.
                if (mdr != null)
                {
                    if (!(mdr.IsClosed))
                    { mdr.Close(); }
                    mdr = null;
                }

            }
        }

        /// <returns>empty string if data not loaded</returns>
        public static string GetCustomerName(string strCustomerID)
        {
            // Looks up a customer name by a linear scan of gVar.gcolCustomers, returning "" when
            // the ID is absent or the list is empty.
            string strReturn = "";
            try
            {

                for (int intLoop = 0; intLoop < gVar.gcolCustomers.Count; intLoop++)
                {
                    // A cached customer with a null id makes Equals throw. The exception is shown
                    // and "" is returned.
                    if (gVar.gcolCustomers[intLoop].id.Equals(strCustomerID ))
                    {
                        strReturn = gVar.gcolCustomers[intLoop].name;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strReturn;
        }

        /// <param name="cbo">combox filled with All customer from mysql table</param>
        /// <param name="col">customer/supplier collection </param>
        public static bool CopyToColCSFromMem(ComboBox cbo, ref ObservableCollection<CSClass> col, bool blnIsCustomer, 
            bool blnShowReserved=false,bool blnOnlyForExclusivePrice=false,bool blnAddEmptyItem=true )
        {
            // Rebuilds a combo box's item list from the cached customers or suppliers and restores
            // the previous selection. Optionally it adds two reserved customers and a leading
            // empty item. It returns false after any exception.
            bool blnReturn = false;
            DataContractSerializer dcs;
            MemoryStream ms;
            string strSelectedID = null;
            string strRetailText;
            string strWholesaleText ;

            try
            {
                // The selected ID is saved before the list is cleared, because clearing and
                // replacing ItemsSource drops the selection.
                if (cbo.SelectedValue != null)
                {
                    strSelectedID = cbo.SelectedValue.ToString();
                }

                col.Clear();

                // Exclusive-price mode keeps only customers with the personalised price level and
                // adds the cached objects themselves to col.
                if ( blnIsCustomer && blnOnlyForExclusivePrice)
                {
                    for (int intLoop = 0; intLoop < gVar.gcolCustomers.Count; intLoop++)
                    {
                        if (gVar.gcolCustomers[intLoop].price_level_id == gConst.PRICE_LEVEL_PERSONALISED)
                        {
                            col.Add(gVar.gcolCustomers[intLoop]);
                            
                        }
                    }
                }
                else
                {
                    // Otherwise the global list is written to a memory stream and read back with
                    // DataContractSerializer. col receives new objects, so edits to its items do
                    // not reach gVar.gcolCustomers or gVar.gcolSuppliers. Because col is passed by
                    // ref, the caller's variable now points to this new collection.
                    ms = new MemoryStream();
                    dcs = new DataContractSerializer(typeof(ObservableCollection<CSClass>));
                    if (blnIsCustomer)
                    {
                        dcs.WriteObject(ms, gVar.gcolCustomers);
                    }
                    else
                    {
                        dcs.WriteObject(ms, gVar.gcolSuppliers);
                    }
                    // The stream must be rewound to the start before ReadObject, or it would read
                    // from the end.
                    ms.Position = 0;
                    col = (ObservableCollection<CSClass>)dcs.ReadObject(ms);
                }

                if (blnIsCustomer)
                {
                    if (blnShowReserved)
                    {
                        strRetailText = gFun.ReadTextFromLanguage("10518", "内部零售");
                        strWholesaleText = gFun.ReadTextFromLanguage("10519", "内部批发");
                        LoadReservedCustomer();
                        // Two synthetic entries are inserted at positions 0 and 1: retail, then
                        // wholesale. Their IDs come from LoadReservedCustomer and are "-1" when no
                        // reserved row was found. Each uses discount rate 1 and the primary
                        // currency.
                        for (int intLoop = 0; intLoop <= 1; intLoop++)
                        {
                            CSClass objCS = new CSClass();
                            if (intLoop == 0)
                            {
                                objCS.id = gVar.CustomerIDReservedRetail.ToString();
                                objCS.price_level_id = gConst.PRICE_LEVEL_RETAIL;
                                objCS.name = strRetailText ;
                            }
                            else
                            {
                                objCS.id = gVar.CustomerIDReservedWholesale.ToString();
                                objCS.price_level_id = gConst.PRICE_LEVEL_WHOLESALE;
                                objCS.name = strWholesaleText;

                            }
                            objCS.is_reserved =1;
                            objCS.discount_rate = 1;
                            objCS.code = null;
                            objCS.code_and_name = objCS.name ;

                            objCS.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                            objCS.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                            objCS.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            objCS.CurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;

                            col.Insert(intLoop, objCS);
                        }
                    }

                }
                // The empty item goes in at index 0 after the reserved ones, giving the order
                // [empty, retail, wholesale, customers...] when both options are on.
                if (blnAddEmptyItem)
                {
                    CSClass objItemEmpty = new CSClass();
                    objItemEmpty.id = null;
                    objItemEmpty.code = null;
                    objItemEmpty.name = null;
                    objItemEmpty.code_and_name = objItemEmpty.name;

                    col.Insert(0, objItemEmpty);
                }

                cbo.ItemsSource = col;


                // Reapplies the remembered selection against the new ItemsSource.
                if (strSelectedID != null)
                {
                    cbo.SelectedValue = strSelectedID;

                }

                blnReturn = true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            return blnReturn;
        }

        /// <summary>
        /// int 0 mean  not check new veresion ; 1 mean check new veresion
        /// </summary>
        /// <returns></returns>
        public static int GetAutoCheckNewVersionFromINI()
        {

            // The value comes from section "settings", key auto_check_new_version_when_startup. It
            // falls back to gConst.YES when the key is missing or reading throws.
            int intRetVal = gConst.YES;
            try
            {
                intRetVal = gVar.giniLocal.ReadInt("settings", "auto_check_new_version_when_startup", gConst.YES);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intRetVal;


        }

        public static void WriteAutoCheckNewVersionFromINI(int intValue)
        {

            try
            {
                // Writes the same key that GetAutoCheckNewVersionFromINI reads.
                gVar.giniLocal.WriteInt("settings", "auto_check_new_version_when_startup", intValue);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

        }

        /// <summary>
        /// int 1 mean show otherwise 0
        /// </summary>
        /// <returns></returns>
        public static int GetShowUpgradeBtnFromINI()
        {

            // Same pattern for key show_upgrade_btn_on_about: gConst.YES when the key is absent or
            // reading fails.
            int intRetVal = gConst.YES;
            try
            {
                intRetVal = gVar.giniLocal.ReadInt("settings", "show_upgrade_btn_on_about", gConst.YES);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intRetVal;


        }

        public static void WriteShowUpgradeBtnFromINI(int intValue)
        {

            try
            {
                gVar.giniLocal.WriteInt("settings", "show_upgrade_btn_on_about", intValue);
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            

        }
        public static void SetRefreshFlagPaymentTerms(bool blnNeedRefresh=true)
        {
            // Sets each payment-terms flag to the same value. This method has no exception
            // handling.
            gVar.NeedRefreshPaymentTerms_PaymentTerms = blnNeedRefresh;

            gVar.NeedRefreshPaymentTerms_po =blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_ri = blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_qtn =blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_so =blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_sb = blnNeedRefresh;
        }

        public static string GetPaymentTermsID(string strPermentTerms)
        {
            // Resolves payment terms text to a row ID, inserting a row when the text is new. Blank
            // text returns null. A null argument throws, and the exception is caught and shown, so
            // the result is null.
            string strPermentTermsID = null;
            try
            {
                if (strPermentTerms.Length<= 0)
                {
                    return null;
                }

                strPermentTermsID = ParamFieldValue("select row_id  from payment_terms where note=@note"
                        + " and owner_id=@owner_id", "@note", strPermentTerms, "@owner_id", gVar.gstrOwnerID);
                if (strPermentTermsID == null || strPermentTermsID.Length <= 0)
                {
                    if (ParamExecute("insert into payment_terms(owner_id,note) values(@owner_id,@note)",
                        "@owner_id", gVar.gstrOwnerID, "@note", strPermentTerms) > 0)
                    {
                        // The read-back takes the largest row_id for the owner, without filtering
                        // on the note.
                        strPermentTermsID = ParamFieldValue("SELECT max(row_id) as maxid from payment_terms  where owner_id=@owner_id",
                            "@owner_id", gVar.gstrOwnerID);
                        // The payment-terms refresh flags are set only when a new row was
                        // inserted, not when an existing one was found.
                        SetRefreshFlagPaymentTerms(true);

                    }
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return strPermentTermsID;
        }

        /// <summary>
        /// true if cloud db internal use
        /// </summary>
        /// <returns></returns>
        public static bool IsCloudDB(string strServer)
        {
            // True only when online-trial mode is off and the server name contains ".com" in any
            // letter case. A null server throws, the exception is shown and the result is false.
            bool blnReturn = false ;

            try
            {
                if (!gVar.gblnIsUsingOnlineTrial && strServer.ToLower().Contains(".com"))
                {
                    blnReturn = true;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }

        /// <returns>true if exceed</returns>
        public static bool IsOverMaxAmount(Decimal decAmount, bool blnShowMsg = true)
        {
            // The test is strictly greater than: an amount equal to gConst.MAX_AMOUNT passes. The
            // message is shown only when blnShowMsg is true, but the return value does not depend
            // on it.
            bool blnReturn = false;

            try
            {
                if (decAmount > gConst.MAX_AMOUNT)
                {
                    blnReturn = true;
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10711", "超出系统最大金额") + "\n" + gFun.ReadTextFromLanguage("10712", "最大金额为:") + gFun.Thousands(gConst.MAX_AMOUNT, Const.MAX_DP));
                    }
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }

        public static bool IsOverMaxPrice(Decimal decPrice, bool blnShowMsg = true)
        {
            // Same strict comparison against gConst.MAX_PRICE. The message reuses the "maximum
            // amount" label text for its second line.
            bool blnReturn = false;

            try
            {
                if (decPrice > gConst.MAX_PRICE)
                {
                    blnReturn = true;
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10795", "超出系统最大价格") + "\n" + gFun.ReadTextFromLanguage("10712", "最大金额为:") + gFun.Thousands(gConst.MAX_PRICE, Const.MAX_DP));
                    }
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }
        

        public static int GetMaxLengthPrice()
        {
            // Maximum input length for a price: integer digits plus decimal places, plus one for
            // the decimal point when PriceDP > 0. With PriceDP 2 that is MAX_LEN_OF_INT_PRICE + 3;
            // with PriceDP 0 no point is counted. 16 is returned only if the calculation throws.
            int intReturn = 16;

            try
            {
                intReturn = gConst.MAX_LEN_OF_INT_PRICE + gVar.SysPara.PriceDP;
                if (gVar.SysPara.PriceDP > 0)
                {
                    intReturn++;
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intReturn;
        }

        public static int GetMaxLengthQty()
        {
            // Same formula for quantities, using QtyDP.
            int intReturn = 16;
            try
            {
                intReturn = gConst.MAX_LEN_OF_INT_QTY + gVar.SysPara.QtyDP;
                if (gVar.SysPara.QtyDP > 0)
                {
                    intReturn++;
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intReturn;
        }

        public static int GetMaxLengthAmount()
        {
            // Same formula for amounts, using AmountDP.
            int intReturn = 16;

            try
            {
                intReturn = gConst.MAX_LEN_OF_INT_AMOUNT + gVar.SysPara.AmountDP;
                if (gVar.SysPara.AmountDP > 0)
                {
                    intReturn++;
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intReturn;
        }

        /// <returns> true if it is less the limit price(exclude 进出差异单)</returns>
        public static bool IsLessThanLimitPrice(ObservableCollection<GoodsChoseClass> mcolGoodsChose, decimal decTotalAmountAfterDisc,
            bool blnShowMsg = true, bool blnIsSalesReturn = false)
        {
            // Returns true when a document's prices fall below the sales limit price. It first
            // checks each row, then checks the document total against the sum of the rows' limit
            // prices.
            bool blnReturn = false;
            decimal decPrice;
            decimal decTotalLimitPrice = 0;
            try
            {
                // The check is skipped entirely when the feature is off, and also for admins and
                // users allowed to sell below the limit.
                if (!gVar.SysPara.EnabledSalesLimitPrice)
                {
                    return false;
                }

                if (gVar.gUser.IsAdmin == gConst.YES ||
                         gVar.gUser.AllowBelowLimitPriceSales == gConst.YES)
                {
                    return false;
                }

                // Rows with a null GoodsID, such as blank grid lines, take no part in either test.
                for (int intLoop = 0; intLoop < mcolGoodsChose.Count; intLoop++)
                {
                    if (mcolGoodsChose[intLoop].GoodsID != null)
                    {
                          
                        // Both the discounted price and the limit are rounded to PriceDP before
                        // comparing, so differences finer than that precision are ignored. A null
                        // or non-numeric price makes decimal.Parse throw; the exception is shown
                        // and false is returned.
                        decimal decPriceRound = gFun.MyRound(decimal.Parse (mcolGoodsChose[intLoop].DiscPrice), gVar.SysPara.PriceDP);

                        // The big-unit limit applies only when double units are enabled and the
                        // small unit is not in use; every other case uses the small-unit limit.
                        if (mcolGoodsChose[intLoop].EnabledDoubleUnits)
                        {
                            if (mcolGoodsChose[intLoop].UsingSmallUnit)
                            {
                                decPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[intLoop].LimitPriceSmallUnit), gVar.SysPara.PriceDP);
                            }
                            else
                            {
                                decPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[intLoop].LimitPriceBigUnit), gVar.SysPara.PriceDP);
                            }
                        }
                        else
                        {
                            decPrice = gFun.MyRound(decimal.Parse(mcolGoodsChose[intLoop].LimitPriceSmallUnit), gVar.SysPara.PriceDP);
                        }
                                // Each row adds its unit limit price once, without multiplying by
                                // quantity.
                                decTotalLimitPrice += decPrice;
                                // The first row below its limit ends the check at once; for
                                // example, a discounted price of 9.99 against a limit of 10.00
                                // returns true here.
                                if (decPriceRound < decPrice)
                                {
                                    blnReturn = true;
                                    if (blnShowMsg)
                                    {
                                        string strMsg = gFun.ReadTextFromLanguage("11067", "商品低于低折扣价格!")
                                            + "\n" + gFun.ReadTextFromLanguage("30089", "序号") + mcolGoodsChose[intLoop].SN
                                            + "\n" + gFun.ReadTextFromLanguage("30213", "代码") + mcolGoodsChose[intLoop].GoodsCode;
                                        if (mcolGoodsChose[intLoop].EnabledDoubleUnits && !mcolGoodsChose[intLoop].UsingSmallUnit)
                                        {
                                            strMsg += "\n" + gFun.ReadTextFromLanguage("11071", "折扣价格:") + mcolGoodsChose[intLoop].LimitPriceBigUnit;
                                        }
                                        else
                                        {
                                            strMsg += "\n" + gFun.ReadTextFromLanguage("11071", "折扣价格:") + mcolGoodsChose[intLoop].LimitPriceSmallUnit;
                                        }

                                        MessageBox.Show(strMsg);
                                    }
                                    return blnReturn;
                                }

                      

                    }
                }
                // The total check runs only when no row failed, and never for sales returns. For
                // example, limits 10 and 10 give a total limit of 20, so a document total of 18
                // after discount returns true.
                if ( !blnIsSalesReturn && decTotalAmountAfterDisc < decTotalLimitPrice)
                {
                    blnReturn = true;
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("11069", "单据总金额低于低折扣价格!") + "\n" + gFun.ReadTextFromLanguage("11070", "低折扣总价格:")
                            + gFun.Thousands(decTotalLimitPrice, gVar.SysPara.AmountDP));
                    }
                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return blnReturn;
        }

        public static int GetDefaultWarehouseID(int intMsgID, ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {

            // Picks a warehouse ID in three steps: the first goods row that has a warehouse, then
            // ReadIniByMsgIDAndUser for key DEF_WAREHOUSE_ID with "-1" as default, then
            // WarehouseClass.GetReservedWarehouseID. It returns -1 if every step gives nothing or
            // a parse throws.
            int intReturn = -1;
            try
            {
                // Rows without goods are skipped, so an empty first line does not decide the
                // warehouse.
                for (int intLoop = 0; intLoop < mcolGoodsChose.Count; intLoop++)
                {
                    if (mcolGoodsChose[intLoop].GoodsID != null && mcolGoodsChose[intLoop].WarehouseID != null)
                    {
                        intReturn = int.Parse (mcolGoodsChose[intLoop].WarehouseID);
                        break;
                    }
                }

                //当grid中第一行的仓库没有值时 则必须读取Ini中的默认设置
                if (intReturn == -1)
                {
                    intReturn = int.Parse(ReadIniByMsgIDAndUser(intMsgID, "DEF_WAREHOUSE_ID", "-1"));

                    //Ini中也没有 则读取系统第一个仓库
                    if (intReturn == -1)
                    {
                        // A null result leaves -1 as the answer.
                        string strWarehouseID = MyClass.WarehouseClass.GetReservedWarehouseID();
                        if ( strWarehouseID!= null)
                        {
                            intReturn = int.Parse(strWarehouseID);
                        }
                    }

                }

            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }

            return intReturn;
        }

     
        public static DataTable GetDataTableAllBatchNo( string strAllGoodsIDs)
        {
            DataTable dtReturn = null;
            try
            {
                //注意 这一步和 GetBatchNoIDQtyStr 重复了 因为这一步要用到 goods_id 找到这个goods_id 下所有的batch_no
                string[] strGoodsIDs = strAllGoodsIDs.Split(',');
                // Queries distinct batch rows for a comma-separated list of goods IDs, with one
                // parameter per ID. For example, "3, 8" gives IN (@goods_id0,@goods_id1) bound to
                // "3" and "8". An empty input still yields one parameter bound to "". A null input
                // throws, and the method returns null.
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(
                    "select distinct batch_id,batch_no,goods_id from goods_batch_no where owner_id=@owner_id" +
                    " and goods_id in  (" + string.Join(",", strGoodsIDs.Select((s, i) => "@goods_id" + i.ToString())) + ") order by goods_id ",
                    MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                // Each ID is trimmed before binding, so spaces after the commas do not affect
                // matching.
                for (int intLoop = 0; intLoop < strGoodsIDs.Length; intLoop++)
                {
                    cmd.Parameters.AddWithValue("@goods_id" + intLoop.ToString(), strGoodsIDs[intLoop].Trim());
                }
                DataTable dtBatchNo = new DataTable();
                // The adapter opens and fills a new table. Rows are ordered by goods_id so each
                // goods item's batches stay together.
                new MySql.Data.MySqlClient.MySqlDataAdapter(cmd).Fill(dtBatchNo);
                dtReturn = dtBatchNo;
              
                  
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message);
            }
            return dtReturn;
        }
    }
}
